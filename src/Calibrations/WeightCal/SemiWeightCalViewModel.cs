/*
 * Drives a manual weight calibration through TransducerNode.WeightCal. Two validated inputs, each
 * limited to 0 to 1500, start from the node's stored manual low and high weights. Each valid edit
 * is written back to ManualWeightInput. Start begins a calibration in Manual mode. The low and
 * high commands both call ContinueWeightCal and differ only in the step that enables them: the
 * node must be WaitingForLoad at ManualLowWeight or at ManualHighWeight. Each input change
 * re-evaluates all commands.
 */
using System.Windows.Input;
using CalroVex.InstrumentMercury.Nodes;
using CalroVex.InstrumentMercuryTga.Nodes.Transducer;
using CalroVex.InstrumentSupport;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.Transducer.WeightCal;
using CalroVex.PrismUtility;
using CalroVex.TAResourcesXAML.SupportClasses.Validators;

namespace CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.WeightCal
{
   internal class SemiWeightCalViewModel : BaseWeightCalModel, ISemiWeightCalViewModel
    {
        #region Properties
        public ICommand CalibrateLowCommand { get; private set; }
        public ICommand CalibrateHighCommand { get; private set; }

        private IValidatableProperty _semiLowWeight;
        public IValidatableProperty SemiLowWeight
        {
            get { return _semiLowWeight; }
            set
            {
                // Unsubscribing the outgoing input first stops a replaced property from writing to
                // the node. Assigning the same instance again does not leave it subscribed twice.
                if (_semiLowWeight != null) _semiLowWeight.PropertyChanged -= SemiWeightInputChanged;
                _semiLowWeight = value;
                _semiLowWeight.PropertyChanged += SemiWeightInputChanged;
                RaisePropertyChanged("SemiLowWeight");
            }
        }

        private IValidatableProperty _semiHighWeight;
        public IValidatableProperty SemiHighWeight
        {
            get { return _semiHighWeight; }
            set
            {
                if (_semiHighWeight != null) _semiHighWeight.PropertyChanged -= SemiWeightInputChanged;
                _semiHighWeight = value;
                _semiHighWeight.PropertyChanged += SemiWeightInputChanged;
                RaisePropertyChanged("SemiHighWeight");
            }
        }

        #endregion Properties

        #region Constructor
        public SemiWeightCalViewModel()
        {
            CalibrateLowCommand = new StrongDelegateCommand<object>(OnCalibrateLow, CanCalibrateLow);
            CalibrateHighCommand = new StrongDelegateCommand<object>(OnCalibrateHigh, CanCalibrateHigh);
            // The initial value is read from the node, so the field opens showing the weight the
            // transducer already holds.
            SemiLowWeight = new ValidatableProperty(0d, //MIN
                1500d, //MAX
                TransducerNode.WeightCal.ManualWeightInput.ManualLowWeight, //INITIAL
                3);
            SemiHighWeight = new ValidatableProperty(0d, //MIN
                1500d, //MAX
                TransducerNode.WeightCal.ManualWeightInput.ManualHighWeight, //INITIAL
                3);
            // Validation runs once after both inputs exist, so an out-of-range value read from the
            // node is flagged before any edit.
            ValidatablePropertyHelpers.ValidateAllValidatableProperties(this);
        }

        #endregion Constructor

        #region Methods

        #region Command Methods
        /// <summary>
        /// Enabled only while the node waits for a load at the low manual step. CanCalibrateHigh
        /// below has the same shape for the high step.
        /// </summary>
        private bool CanCalibrateLow(object arg)
        {
            return TransducerNode.CurrentCalibrationState == WeightCalibrationStates.WaitingForLoad &&
                   TransducerNode.WeightCal.CurrentCalibrationPoint == WeightCalStep.ManualLowWeight;
        }

        private void OnCalibrateLow(object obj)
        {
            NotificationService.LogDebugButtonPressMessage("Continue Manual Weight Cal");
            TransducerNode.WeightCal.ContinueWeightCal();
        }

        private bool CanCalibrateHigh(object arg)
        {
            return TransducerNode.CurrentCalibrationState == WeightCalibrationStates.WaitingForLoad &&
                   TransducerNode.WeightCal.CurrentCalibrationPoint == WeightCalStep.ManualHighWeight;
        }
        private void OnCalibrateHigh(object obj)
        {
            NotificationService.LogDebugButtonPressMessage("Continue Manual Weight Cal");
            TransducerNode.WeightCal.ContinueWeightCal();
        }

        /// <summary>
        /// Reached for every property change of either input, so anything other than Value is
        /// filtered out first.
        /// </summary>
        private void SemiWeightInputChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Value") return;
            // A value that fails validation is never written to the node, which keeps its last
            // valid weight.
            if ((sender as ValidatableProperty).HasErrors) return;

            // The sender is compared by reference to tell the two inputs apart.
            if (sender == SemiLowWeight)
                TransducerNode.WeightCal.ManualWeightInput.ManualLowWeight = SemiLowWeight.DoubleValue;
            if (sender == SemiHighWeight)
                TransducerNode.WeightCal.ManualWeightInput.ManualHighWeight = SemiHighWeight.DoubleValue;

            // Command states are refreshed even when only the displayed value changed.
            AssertCanExecuteChanges();
        }

        /// <summary>
        /// Replaces the base Start behaviour so the calibration always begins in Manual mode.
        /// </summary>
        protected override void OnStart(object obj)
        {
            NotificationService.LogDebugButtonPressMessage("Start Manual Weight Cal");
            TransducerNode.WeightCal.StartWeightCal(WeightCalibrationModes.Manual);
        }

        #endregion Command Methods

        #region Helpers

        protected override void AssertCanExecuteChanges()
        {
            // Start and Stop are re-evaluated by the base, then the two calibrate commands; each
            // goes through the Dispatcher because these calls can arrive off the UI thread.
            base.AssertCanExecuteChanges();
            CalibrateLowCommand.ReEvaluateCanExecutCommand(Dispatcher);
            CalibrateHighCommand.ReEvaluateCanExecutCommand(Dispatcher);
        }

        #endregion Helpers

        #endregion Methods
    }
}
