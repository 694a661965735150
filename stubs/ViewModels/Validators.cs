// Stand-in for the application's XAML support library (CalroVex.TAResourcesXAML): an input value with
// its range and number of decimals, validated as the user types.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace CalroVex.TAResourcesXAML.SupportClasses.Validators
{
    public interface IValidatableProperty : INotifyPropertyChanged, IDisposable
    {
        /// <summary>The text entered.</summary>
        string Value { get; set; }
        double DoubleValue { get; }
        bool HasErrors { get; }
        void Validate();
    }

    public class ValidatableProperty : IValidatableProperty
    {
        private readonly double _min;
        private readonly double _max;
        private readonly int _decimals;
        private string _value;
        private bool _hasErrors;

        public ValidatableProperty(double min, double max, double initial, int decimals)
        {
            _min = min;
            _max = max;
            _decimals = decimals;
            _value = initial.ToString("F" + decimals, CultureInfo.CurrentCulture);
            Validate();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                Validate();
                Raise(nameof(Value));
            }
        }

        public double DoubleValue => double.TryParse(_value, NumberStyles.Float, CultureInfo.CurrentCulture, out var number) ? number : double.NaN;

        public bool HasErrors => _hasErrors;

        /// <summary>A number within the range, with no more decimals than allowed.</summary>
        public void Validate()
        {
            var number = DoubleValue;
            var valid = !double.IsNaN(number) && number >= _min && number <= _max && Math.Round(number, _decimals) == number;
            if (valid == !_hasErrors)
            {
                return;
            }

            _hasErrors = !valid;
            Raise(nameof(HasErrors));
        }

        public void Dispose() => PropertyChanged = null;

        private void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public static class ValidatablePropertyHelpers
    {
        public static void ValidateAllValidatableProperties(this object viewModel)
        {
            foreach (var property in ValidatableProperties(viewModel))
            {
                property.Validate();
            }
        }

        public static bool AllValidatablePropertiesValid(this object viewModel) =>
            ValidatableProperties(viewModel).All(property => !property.HasErrors);

        private static IValidatableProperty[] ValidatableProperties(object viewModel) =>
            viewModel.GetType().GetProperties()
                .Where(property => typeof(IValidatableProperty).IsAssignableFrom(property.PropertyType))
                .Select(property => (IValidatableProperty)property.GetValue(viewModel))
                .Where(property => property != null)
                .ToArray();
    }
}

namespace CalroVex.UIComponents
{
    /// <summary>The application's folder picker: the Windows Forms folder dialog.</summary>
    public class TAFolderBrowser
    {
        public string SelectedDirectory { get; private set; }

        public System.Windows.Forms.DialogResult ShowDialog()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                var result = dialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    SelectedDirectory = dialog.SelectedPath;
                }

                return result;
            }
        }
    }
}
