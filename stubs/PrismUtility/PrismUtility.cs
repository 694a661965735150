// Stand-in for the application's Prism helper library (CalroVex.PrismUtility): the module base that
// registers view models into the one Unity container of the process, the view-model base that takes
// its Model from that container, and the commands whose re-evaluation goes through the dispatcher.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.Windows.Input;
using Unity;

namespace CalroVex.PrismUtility
{
    public abstract class Module
    {
        /// <summary>The container of the process: the host registers its services here.</summary>
        public static IUnityContainer Container { get; } = new UnityContainer();

        public abstract void Initialize();

        protected void Register<TInterface, TImplementation>() where TImplementation : TInterface
        {
            Container.RegisterType<TInterface, TImplementation>();
        }
    }

    public interface IViewModel<T>
    {
    }

    public class ViewModel<T> : IViewModel<T>, INotifyPropertyChanged
    {
        // One dispatcher per thread: a control whose handle belongs to the thread that builds the view
        // model, so BeginInvoke posts to that thread's message loop.
        [ThreadStatic] private static Control _threadDispatcher;

        public ViewModel()
        {
            if (_threadDispatcher == null)
            {
                _threadDispatcher = new Control();
                var handle = _threadDispatcher.Handle;
            }

            Dispatcher = _threadDispatcher;
            Model = Resolve<T>();
            if (Model is INotifyPropertyChanged model)
            {
                model.PropertyChanged += Model_OnPropertyChanged;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public T Model { get; }

        public Control Dispatcher { get; }

        protected TService Resolve<TService>() => Module.Container.Resolve<TService>();

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<TValue>(TValue value, ref TValue field, Expression<Func<TValue>> property)
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        protected virtual void Model_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public class StrongDelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public StrongDelegateCommand(Action<T> execute) : this(execute, null)
        {
        }

        public StrongDelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute((T)parameter);

        public void Execute(object parameter) => _execute((T)parameter);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public static class StrongDelegateCommandHelper
    {
        /// <summary>Raises CanExecuteChanged on the dispatcher's thread, so bound buttons query CanExecute there.</summary>
        public static void ReEvaluateCanExecutCommand(this ICommand command, Control dispatcher)
        {
            dispatcher.BeginInvoke((Action)(() => (command as StrongDelegateCommand<object>)?.RaiseCanExecuteChanged()));
        }
    }
}
