// Stand-in for Prism (not served by the package registry here): the region manager and the command
// type that the module uses. The region manager records which view each region shows.
using System;
using System.Collections.Concurrent;
using System.Windows.Input;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        void RequestNavigate(string regionName, string source);
    }

    public class RegionManager : IRegionManager
    {
        private readonly ConcurrentDictionary<string, string> _views = new ConcurrentDictionary<string, string>();

        /// <summary>The view last shown in the region, or null.</summary>
        public string ViewIn(string regionName) => _views.TryGetValue(regionName, out var view) ? view : null;

        public void RequestNavigate(string regionName, string source)
        {
            _views[regionName] = source;
            Console.WriteLine($"Region {regionName} shows {source}");
        }
    }
}

namespace Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            _executeMethod = executeMethod;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _executeMethod((T)parameter);
    }
}
