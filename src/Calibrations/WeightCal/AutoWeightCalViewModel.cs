/*
 * Lets the user configure and start an automatic weight calibration of the transducer. Six fixture
 * inputs (three pan numbers, three weights) and a validation criterion are ValidatableProperty
 * objects built from the matching TransducerNode.WeightCal.AutoWeightParameters values. Each
 * setter wires its input to AutoWeightInputChanged, which writes valid edits back to those
 * parameters. The constructor derives the radio and checkbox state from the current calibration
 * mode. CanStart enables Start only when every input is valid, and OnStart turns the radio and
 * checkbox choice into one of three calibration modes.
 */
using System.ComponentModel;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.Transducer.WeightCal;
using CalroVex.MercuryCommonSchedulingService;
using CalroVex.TAResourcesXAML.SupportClasses.Validators;

namespace CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.WeightCal
{
 internal class AutoWeightCalViewModel : BaseWeightCalModel, IAutoWeightCalViewModel
 {
  private bool _verifyAfterCheckBox;
  private IValidatableProperty _autoFixture1PanNumber;
  private IValidatableProperty _autoFixture2PanNumber;
  private IValidatableProperty _autoFixture3PanNumber;
  private IValidatableProperty _autoFixture1Weight;
  private IValidatableProperty _autoFixture2Weight;
  private IValidatableProperty _autoFixture3Weight;
  private IValidatableProperty _validationCriteria;
  /// <summary>
  /// Starts true, but the constructor always overwrites it from the current calibration mode.
  /// </summary>
  private bool _autoCalRadio = true;
  private ISchedulingService _schedulingService;
  #region Initialization

  public AutoWeightCalViewModel()
  {
   SchedulingService = Resolve<ISchedulingService>();
   // These go through the property setters rather than the fields, because the setters subscribe
   // AutoWeightInputChanged; without that, edits would never reach AutoWeightParameters.
   AutoFixture1PanNumber = new ValidatableProperty(1, 25, TransducerNode.WeightCal.AutoWeightParameters.AutoEmptyLocation, 0);
   AutoFixture2PanNumber = new ValidatableProperty(1, 25, TransducerNode.WeightCal.AutoWeightParameters.AutoLowLocation, 0);
   AutoFixture3PanNumber = new ValidatableProperty(1, 25, TransducerNode.WeightCal.AutoWeightParameters.AutoHighLocation, 0);
            AutoFixture1Weight = new ValidatableProperty(0, 1500, TransducerNode.WeightCal.AutoWeightParameters.AutoEmptyWeight, 3);
            AutoFixture2Weight = new ValidatableProperty(0, 1500, TransducerNode.WeightCal.AutoWeightParameters.AutoLowWeight, 3);
            AutoFixture3Weight = new ValidatableProperty(0, 1500, TransducerNode.WeightCal.AutoWeightParameters.AutoHighWeight, 3);
            ValidationCriteria =  new ValidatableProperty(0.010, 1.00, TransducerNode.WeightCal.AutoWeightParameters.ValidationCriteria, 2);
   // Runs once every input exists, so CanStart reflects the starting values before the user edits
   // anything.
   this.ValidateAllValidatableProperties();
   // True for WEIGHT_CAL_NORMAL or WEIGHT_CAL_NORMAL_VERIFY; any other mode, such as
   // WEIGHT_CAL_VERIFY, selects the verify-only choice.
   AutoCalRadio = TransducerNode.WeightCal.CurrentCalMode == WeightCalibrationModes.WEIGHT_CAL_NORMAL ||
                     TransducerNode.WeightCal.CurrentCalMode == WeightCalibrationModes.WEIGHT_CAL_NORMAL_VERIFY;
   VerifyAfterCheckBox = TransducerNode.WeightCal.CurrentCalMode == WeightCalibrationModes.WEIGHT_CAL_NORMAL_VERIFY;
   // Refreshes command state now that the inputs are validated and the mode-derived flags are set.
   AssertCanExecuteChanges();
  }

  protected override bool CanStart(object arg)
  {
   // The argument is ignored and null is passed to the base check; both conditions must hold for
   // Start to be enabled.
   return base.CanStart(null) && this.AllValidatablePropertiesValid();
  }

  /// <summary>
  /// Radio on with checkbox gives WEIGHT_CAL_NORMAL_VERIFY, radio on alone gives WEIGHT_CAL_NORMAL,
  /// and radio off gives WEIGHT_CAL_VERIFY whatever the checkbox says.
  /// </summary>
  protected override void OnStart(object obj)
  {
   if (AutoCalRadio)
   {
    if (VerifyAfterCheckBox)
    {
     NotificationService.LogDebugButtonPressMessage("Start Auto Weight Cal and Verify");
     TransducerNode.WeightCal.StartWeightCal(WeightCalibrationModes.WEIGHT_CAL_NORMAL_VERIFY);
    }
    else
    {
     NotificationService.LogDebugButtonPressMessage("Start Auto Weight Cal");
     TransducerNode.WeightCal.StartWeightCal(WeightCalibrationModes.WEIGHT_CAL_NORMAL);
    }
   }
   else
   {
    NotificationService.LogDebugButtonPressMessage("Start Auto Verify");
    TransducerNode.WeightCal.StartWeightCal(WeightCalibrationModes.WEIGHT_CAL_VERIFY);
   }
  }
  /// <summary>
  /// Shared handler for all seven inputs; it matches the sender by reference against the instance
  /// currently held in each property.
  /// </summary>
  private void AutoWeightInputChanged(object sender, PropertyChangedEventArgs e)
  {
   // An invalid value is not written, so the instrument keeps its last valid parameter; only
   // command state is refreshed.
   if ((sender as ValidatableProperty).HasErrors)
   {
    AssertCanExecuteChanges();
    return;
   }

   if (sender == AutoFixture1Weight)
   {
    TransducerNode.WeightCal.AutoWeightParameters.AutoEmptyWeight = AutoFixture1Weight.DoubleValue;
   }
   if (sender == AutoFixture2Weight)
   {
    TransducerNode.WeightCal.AutoWeightParameters.AutoLowWeight = AutoFixture2Weight.DoubleValue;
   }
            if (sender == ValidationCriteria)
            {
                // The parameter is a float, so the double value is narrowed here.
                TransducerNode.WeightCal.AutoWeightParameters.ValidationCriteria = (float)ValidationCriteria.DoubleValue;
            }
            
            if (sender == AutoFixture3Weight)
   {
    TransducerNode.WeightCal.AutoWeightParameters.AutoHighWeight = AutoFixture3Weight.DoubleValue;
   }
   if (sender == AutoFixture1PanNumber)
   {
    // Pan numbers are held as doubles and cast to uint, e.g. 12.0 becomes 12.
    TransducerNode.WeightCal.AutoWeightParameters.AutoEmptyLocation = (uint)AutoFixture1PanNumber.DoubleValue;
   }
   if (sender == AutoFixture2PanNumber)
   {
    TransducerNode.WeightCal.AutoWeightParameters.AutoLowLocation = (uint)AutoFixture2PanNumber.DoubleValue;
   }
   if (sender == AutoFixture3PanNumber)
   {
    TransducerNode.WeightCal.AutoWeightParameters.AutoHighLocation = (uint)AutoFixture3PanNumber.DoubleValue;
   }
   // Runs after a valid write as well, so Start re-enables once the last error is cleared.
   AssertCanExecuteChanges();
  }
  #endregion

  #region Properties
  public bool AutoCalRadio
  {
   get { return _autoCalRadio; }
   // Turning auto calibration off also clears the verify checkbox, which matches OnStart ignoring
   // that checkbox when the radio is off.
   set
   {
    _autoCalRadio = value;
    if (!value)
    {
     VerifyAfterCheckBox = false;
    }
    RaisePropertyChanged(nameof(AutoCalRadio));
   }
  }

  public bool VerifyAfterCheckBox
  {
   get { return _verifyAfterCheckBox; }
   set
   {
    _verifyAfterCheckBox = value;
    RaisePropertyChanged(nameof(VerifyAfterCheckBox));
   }
  }

  public IValidatableProperty AutoFixture1PanNumber
  {
   get { return _autoFixture1PanNumber; }
   // A replaced instance is unsubscribed and disposed before the new one is adopted, so it can no
   // longer write parameters. The new value must not be null, since the handler is attached
   // unconditionally. The other five input properties and ValidationCriteria follow the same
   // pattern.
   set
   {
    if (_autoFixture1PanNumber != null)
    {
     _autoFixture1PanNumber.PropertyChanged -= AutoWeightInputChanged;
     _autoFixture1PanNumber.Dispose();
    }
    _autoFixture1PanNumber = value;
    _autoFixture1PanNumber.PropertyChanged += AutoWeightInputChanged;
    RaisePropertyChanged(nameof(AutoFixture1PanNumber));
   }
  }
  public IValidatableProperty AutoFixture2PanNumber
  {
   get { return _autoFixture2PanNumber; }
   set
   {
    if (_autoFixture2PanNumber != null)
    {
     _autoFixture2PanNumber.PropertyChanged -= AutoWeightInputChanged;
     _autoFixture2PanNumber.Dispose();
    }
    _autoFixture2PanNumber = value;
    _autoFixture2PanNumber.PropertyChanged += AutoWeightInputChanged;
    RaisePropertyChanged(nameof(AutoFixture2PanNumber));
   }
  }
  public IValidatableProperty AutoFixture3PanNumber
  {
   get { return _autoFixture3PanNumber; }
   set
   {
    if (_autoFixture3PanNumber != null)
    {
     _autoFixture3PanNumber.PropertyChanged -= AutoWeightInputChanged;
     _autoFixture3PanNumber.Dispose();
    }
    _autoFixture3PanNumber = value;
    _autoFixture3PanNumber.PropertyChanged += AutoWeightInputChanged;
    RaisePropertyChanged(nameof(AutoFixture3PanNumber));
   }
  }

  public IValidatableProperty AutoFixture1Weight
  {
   get { return _autoFixture1Weight; }
   set
   {
    if (_autoFixture1Weight != null)
    {
     _autoFixture1Weight.PropertyChanged -= AutoWeightInputChanged;
     _autoFixture1Weight.Dispose();
    }
    _autoFixture1Weight = value;
    _autoFixture1Weight.PropertyChanged += AutoWeightInputChanged;
    RaisePropertyChanged(nameof(AutoFixture1Weight));
   }
  }

  public IValidatableProperty AutoFixture2Weight
  {
   get { return _autoFixture2Weight; }
   set
   {
    if (_autoFixture2Weight != null)
    {
     _autoFixture2Weight.PropertyChanged -= AutoWeightInputChanged;
     _autoFixture2Weight.Dispose();
    }
    _autoFixture2Weight = value;
    _autoFixture2Weight.PropertyChanged += AutoWeightInputChanged;
    RaisePropertyChanged(nameof(AutoFixture2Weight));
   }
  }
  public IValidatableProperty AutoFixture3Weight
  {
   get { return _autoFixture3Weight; }
   set
   {
    if (_autoFixture3Weight != null)
    {
     _autoFixture3Weight.PropertyChanged -= AutoWeightInputChanged;
     _autoFixture3Weight.Dispose();
    }
    _autoFixture3Weight = value;
    _autoFixture3Weight.PropertyChanged += AutoWeightInputChanged;
    RaisePropertyChanged(nameof(AutoFixture3Weight));
   }
  }
  public IValidatableProperty ValidationCriteria
  {
   get { return _validationCriteria; }
   set
   {
    if (_validationCriteria != null)
    {
     _validationCriteria.PropertyChanged -= AutoWeightInputChanged;
     _validationCriteria.Dispose();
    }
    _validationCriteria = value;
    _validationCriteria.PropertyChanged += AutoWeightInputChanged;
    RaisePropertyChanged(nameof(ValidationCriteria));
   }
  }
  /// <summary>
  /// Assigned from the resolved ISchedulingService in the constructor; setting it raises a change
  /// notification.
  /// </summary>
  public ISchedulingService SchedulingService
  {
   get { return _schedulingService;}
   set
   {
    _schedulingService = value;
    RaisePropertyChanged(nameof(SchedulingService));
   }
  }
  #endregion
 }
}
