// Stand-ins for the application's common view-model library (CalroVex.MercuryCommonViewModels): the
// bases that the module's tray, auto-calibration and calibration-data view models derive from, the
// options page names, and the shared view models that the module registers without holding them.
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonTestService.Model;
using CalroVex.MercuryCommonUnitsService;
using CalroVex.MercuryTGATestService;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryCommonViewModels.ViewModels.Settings
{
    public class OptionsControl
    {
        public enum EnumOptionsPage { OptionsGlobal }
    }
}

namespace CalroVex.MercuryCommonViewModels.ViewModel
{
    public interface ITrayConfigViewModel
    {
    }

    /// <summary>What the tray screens work on: the instrument.</summary>
    public class TrayConfigModel
    {
        public TrayConfigModel(IMercuryInstrument instrumentService)
        {
            InstrumentService = instrumentService;
        }

        public IMercuryInstrument InstrumentService { get; }
    }

    public abstract class TrayConfigViewModel : ViewModel<TrayConfigModel>, ITrayConfigViewModel
    {
    }

    public interface ISignalViewModel
    {
    }

    public class SignalViewModel : ISignalViewModel
    {
    }

    public interface IStatusViewModel
    {
    }

    public class StatusViewModel : IStatusViewModel
    {
    }

    public interface IFormViewModel
    {
    }

    public class FormViewModel : IFormViewModel
    {
    }

    public interface IQueuedViewModel
    {
    }

    public class QueuedViewModel : IQueuedViewModel
    {
    }
}

namespace CalroVex.MercuryCommonViewModels.ViewModel.CalibrationViewModels
{
    public class AutoCalibrationBase<T> : ViewModel<T>
    {
        protected AutoCalibrationBase(IMercuryInstrument instrumentService, ITestService testService, IUnitsService unitsService)
        {
            InstrumentService = instrumentService;
            TestService = testService;
            UnitsService = unitsService;
        }

        public IMercuryInstrument InstrumentService { get; }

        public ITestService TestService { get; }

        public IUnitsService UnitsService { get; }

        /// <summary>
        /// Fills the screen's settings from a test: CommonTest becomes a copy of it, and the isotherm
        /// choice, ramp rate and isotherm value are taken from it.
        /// </summary>
        protected void LoadPropAndCommonWithTest(ITgaTest test)
        {
            SetProperty("CommonTest", test.Clone());
            SetProperty("IsothermChecked", test.CheckBox1);
            if (float.TryParse(test.Procedure.Segments.OfType<RampSegment>().FirstOrDefault()?.Value, out var rampRate))
            {
                SetProperty("RampRate", rampRate);
            }

            if (float.TryParse(test.Procedure.Segments.OfType<IsoThermalSegment>().FirstOrDefault()?.Value, out var isotherm))
            {
                SetProperty("IsothermValue", isotherm);
            }
        }

        private void SetProperty(string name, object value) => GetType().GetProperty(name)?.SetValue(this, value);
    }

    public interface IBaseCalibrationDataTabViewModel
    {
    }

    /// <summary>
    /// The calibration data tab: lists the stored calibrations (refreshed when the store changes),
    /// keeps the last selection, applies calibration sets and deletes the selected calibration.
    /// </summary>
    public abstract class BaseCalibrationDataTabViewModel : ViewModel<ICalibrationService>, IBaseCalibrationDataTabViewModel
    {
        private ICalibrationSummaryBase _lastSelectedCalData;
        private CalibrationSet _selectedCalSet;

        protected BaseCalibrationDataTabViewModel()
        {
            InstrumentService = Resolve<IMercuryInstrument>();
            DeleteCalData = new StrongDelegateCommand<object>(_ => Model.DeleteCalibration(LastSelectedCalData), _ => LastSelectedCalData != null);
            RefreshLists();
        }

        public IMercuryInstrument InstrumentService { get; }

        public ICommand DeleteCalData { get; }

        /// <summary>The last calibration chosen that is not the one in use on the instrument.</summary>
        public ICalibrationSummaryBase LastUnsetCal { get; private set; }

        public ICalibrationSummaryBase LastSelectedCalData
        {
            get => _lastSelectedCalData;
            set
            {
                _lastSelectedCalData = value;
                if (value != null && !InUse(value))
                {
                    LastUnsetCal = value;
                }
            }
        }

        public CalibrationSet SelectedCalSet
        {
            get => _selectedCalSet;
            set
            {
                _selectedCalSet = value;
                RaisePropertyChanged(nameof(SelectedCalSet));
                UpdateSelectedCalSets();
            }
        }

        /// <summary>Whether the last unset choice is of this kind and still stored.</summary>
        public bool ValidateLastUnsetCal(CalibrationTypes type) =>
            LastUnsetCal != null && LastUnsetCal.InstrumentResponse.CalibrationType == type && Model.AllCalibrations?.Contains(LastUnsetCal) == true;

        protected abstract void UpdateSelectedCalibrations();

        protected abstract void UpdateLists();

        protected abstract void InitializeSelected();

        protected abstract void UpdateSelectedCalSets();

        protected override void Model_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ICalibrationService.AllCalibrations))
            {
                RefreshLists();
            }
        }

        private void RefreshLists()
        {
            if (Model.AllCalibrations != null)
            {
                UpdateLists();
                InitializeSelected();
            }
        }

        private bool InUse(ICalibrationSummaryBase calibration) =>
            InstrumentService.Cortex.Calibrations.TryGetValue(calibration.InstrumentResponse.CalibrationType, out var inUse) &&
            inUse.GUID == calibration.InstrumentResponse.GUID;
    }
}
