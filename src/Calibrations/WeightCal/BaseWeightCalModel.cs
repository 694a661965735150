/*
 * Base view model for weight calibration screens. The constructor resolves the notification and
 * application services, takes the instrument's transducer node and builds Start/Stop commands. It
 * then subscribes to property changes from the cortex, the transducer node and its weight-cal
 * object, so that command enablement and the bound status and step strings refresh. Only the first
 * instance created in the process also reports calibration outcomes. On Failed or Finish states it
 * chooses a message by calibration mode, and for verification it queries the instrument for low
 * and high percent errors first. Subclasses supply OnStart.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using CalroVex.InstrumentMercury;
using CalroVex.InstrumentMercury.Nodes;
using CalroVex.InstrumentMercuryTga.Nodes;
using CalroVex.InstrumentMercuryTga.Nodes.Transducer;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.Transducer;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.Transducer.WeightCal;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryDeviceSupport;
using CalroVex.MercuryTGATestService;
using CalroVex.PrismUtility;
using CalroVex.ThermalResources.Properties;

using ViewModel = CalroVex.PrismUtility.ViewModel<CalroVex.InstrumentSupport.IMercuryInstrument>;

namespace CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.WeightCal {
	internal abstract class BaseWeightCalModel : ViewModel, IBaseWeightCalModel
    {
	    /// <summary>
	    ///  Count used to insure that only one instance of this model is ever listening to sample parameterrelated events. This is ONLY used for debugging.
	    /// </summary>
	    private  static int _count;

	    protected readonly INotificationService                           NotificationService;
	    /// <summary>
	    /// Null when the instrument's transducer is not a TGATransducerNode; InitializeListeners
	    /// then skips every transducer subscription.
	    /// </summary>
	    protected readonly TGATransducerNode         TransducerNode;
	    private            IApplicationService                            _applicationService;
	    /// <summary>
	    /// Set when a Verify state is observed, so that a Failed or Finish in Verify mode can tell
	    /// whether a verification pass actually ran; cleared once the outcome is reported.
	    /// </summary>
	    private bool                                                      _verifySeen;
	    /// <summary>
	    /// Filled only by UpdateLowHighVerValues; if the instrument gives no usable response, the
	    /// previous values stay and are what the outcome messages format.
	    /// </summary>
	    private float                                                     _lowError;
	    private float                                                     _highError;


	    /// <summary>
	    ///     Base state constructor. This constructor is manditory since
	    ///     <see cref="OnStart" /> must be implemented.
	    /// </summary>
	    protected BaseWeightCalModel()
	    {
		    // Model must already be available from the base ViewModel here. InitializeListeners
		    // runs last because it reads TransducerNode and the commands that the handlers
		    // re-evaluate.
		    NotificationService = Resolve<INotificationService>();
		    TransducerNode      = Model.Transducer as TGATransducerNode;
		    ApplicationService  = Resolve<IApplicationService>();
		    StartCommand        = new StrongDelegateCommand<object>(OnStart, CanStart);
		    StopCommand         = new StrongDelegateCommand<object>(OnStop, CanStop);
            
		    InitializeListeners();
	    }


	    #region HANDLERS

	    /// <summary>
	    /// Start is disabled while the instrument is busy; OnCortexChanged re-evaluates this
	    /// whenever InstrumentIsBusy changes.
	    /// </summary>
	    protected virtual bool CanStart(object arg)
	    {
		    return !Model.Cortex.InstrumentIsBusy;
	    }

	    /// <summary>
	    /// Always true, so Stop stays available even while the instrument is busy.
	    /// </summary>
	    private bool CanStop(object arg)
	    {
		    return true;
	    }

	    private void OnStop(object obj)
	    {
                // The button press is logged before the stop request goes to the weight-cal
                // object.
                NotificationService.LogDebugButtonPressMessage("Stop Weight Cal", thermalMessage: false); 
	            TransducerNode.WeightCal.StopWeightCal();
	    }

	    #endregion


	    #region WPF INPUT BINDINGS

	    public IApplicationService ApplicationService
	    {
		    get { return _applicationService; }
		    // Raises the change on every assignment, including when the same service is set again.
		    set
		    {
			    _applicationService = value;
			    RaisePropertyChanged(nameof(ApplicationService));
		    }
	    }

	    public ICommand StopCommand { get; private set; }
	    public ICommand StartCommand { get; private set; }

	    #endregion

	    #region BINDINGS

	    /// <summary>
	    /// Maps the transducer's current calibration state to display text and is refreshed when
	    /// the transducer raises CurrentCalibrationState.
	    /// </summary>
	    public string LocalizedStatus {
		    get {
			    switch ( TransducerNode.CurrentCalibrationState ) {

				    case WeightCalibrationStates.Ready:
					    return Resources.StringReady;

				    case WeightCalibrationStates.Failed:
					    return Resources.FailedWeightCal;

				    case WeightCalibrationStates.Step: {
					    if ( TransducerNode.WeightCal.CurrentCalMode == WeightCalibrationModes.Cal ) {
						    return $"{Resources.LoadingPan} {1}";
					    }

					    // Outside Cal mode, the text names the pan location configured for the
					    // current automatic point; for example, AutoLow with AutoLowLocation 3
					    // appends 3 to the loading text. A point that is none of the three
					    // automatic points gives an empty string.
					    if ( TransducerNode.WeightCal.CurrentCalibrationPoint == WeightCalStep.AutoEmpty ) {
						    return $"{Resources.LoadingPan} {TransducerNode.WeightCal.AutoWeightParameters.AutoEmptyLocation}";
					    }

					    if ( TransducerNode.WeightCal.CurrentCalibrationPoint == WeightCalStep.AutoLow ) {
						    return $"{Resources.LoadingPan} {TransducerNode.WeightCal.AutoWeightParameters.AutoLowLocation}";
					    }

					    if ( TransducerNode.WeightCal.CurrentCalibrationPoint == WeightCalStep.AutoHigh ) {
						    return $"{Resources.LoadingPan} {TransducerNode.WeightCal.AutoWeightParameters.AutoHighLocation}";
					    }
					    return "";
				    }
				    case WeightCalibrationStates.WaitWeightStable:
					    return Resources.WeightCalForm_GetStatusText_The_instrument_is_calibrating_the_weight_range___;

				    case WeightCalibrationStates.Stabilizing:
					    return Resources.WeightStabilizing;

				    case WeightCalibrationStates.Unload:
					    return Resources.WeightCalForm_GetStatusText_Unloading_pan___;

				    case WeightCalibrationStates.Ask:
					    return Resources.WaitingForUser;

				    case WeightCalibrationStates.Close:
					    return Resources.FurnaceClosing;

				    case WeightCalibrationStates.Finish:
					    return Resources.Complete;

				    case WeightCalibrationStates.PeriodCompleted:
					    return Resources.CycleComplete;

				    case WeightCalibrationStates.Open:
					    return Resources.FurnaceOpening;

				    case WeightCalibrationStates.Verify:
					    return Resources.Verifying;

				    case WeightCalibrationStates.PanReposition:
					    return Resources.PanNumberToFront;

				    case WeightCalibrationStates.RangeSetWait:
					    return Resources.SettingWeightRange;

				    // Any state not listed above shows as unknown rather than throwing.
				    default:
					    return Resources.Unknown;
			    }
		    }
	    }

	    /// <summary>
	    /// In Cal mode this names the pan point (empty, lower, upper); in other modes it names
	    /// fixture 1, 2 or 3. Any point other than AutoEmpty or AutoLow falls through to the last
	    /// choice. It is refreshed when the weight-cal object changes CurrentCalibrationPoint or
	    /// CurrentCalibrationRange.
	    /// </summary>
	    public string LocalizedStep {
		    get {
			    if ( TransducerNode.WeightCal.CurrentCalMode == WeightCalibrationModes.Cal ) {
				    if ( TransducerNode.WeightCal.CurrentCalibrationPoint == WeightCalStep.AutoEmpty ) {
					    return Resources.EmptyPan;
				    }

				    if ( TransducerNode.WeightCal.CurrentCalibrationPoint == WeightCalStep.AutoLow ) {
					    return Resources.Lower;
				    }

				    return Resources.Upper;
			    }

			    if ( TransducerNode.WeightCal.CurrentCalibrationPoint == WeightCalStep.AutoEmpty ) {
				    return Resources.CalibrationFixture1;
			    }

			    if ( TransducerNode.WeightCal.CurrentCalibrationPoint == WeightCalStep.AutoLow ) {
				    return Resources.CalibrationFixture2;
			    }

			    return Resources.CalibrationFixture3;
		    }
	    }

	    #endregion

	    #region MODEL FUNCTIONS

	    /// <summary>
	    /// Every instance listens to the cortex and the weight-cal object, but only the instance
	    /// that takes the count to 1 gets the logging handler. Later instances get the plain
	    /// handler, which does the same UI refresh but posts no outcome messages.
	    /// </summary>
	    private void InitializeListeners()
	    {
		    //Increment the count for instances of this model
		    _count++;
		    Model.Cortex.PropertyChanged += OnCortexChanged;
		    if ( TransducerNode != null ) {
			    TransducerNode.WeightCal.PropertyChanged += WeightCalOnPropertyChanged;
			    if ( _count <= 1 ) {
				    TransducerNode.PropertyChanged += TransducerNodeOnPropertyChangedLoggingOutcome;
			    }else
				    TransducerNode.PropertyChanged += TransducerNodeOnPropertyChanged;//If an instance of this node already exists, we attach these changes here
		    }
	    }

	    private void UpdateLowHighVerValues()
	    {
		    // A synchronous round trip to the instrument; it is only called from pool tasks, so
		    // the wait does not hold the UI thread.
		    var response = Model.SendCommand(new TGATransducerGetWeightCalResultsCommand()).Response as TGATransducerGetWeightCalResultsResponse;
		    // Results of an unexpected type also arrive as null through the as-cast and leave both
		    // error fields unchanged.
		    if (response == null ) {
			    return;
		    }

		    this._lowError  = response.LowRangePercentError;
		    this._highError = response.HighRangePercentError;
	    }
	    /// <summary>
	    /// Virtual so that subclasses can re-evaluate their own commands too; both commands are
	    /// re-evaluated through the Dispatcher.
	    /// </summary>
	    protected virtual void AssertCanExecuteChanges()
	    {
		    StopCommand.ReEvaluateCanExecutCommand(Dispatcher);
		    StartCommand.ReEvaluateCanExecutCommand(Dispatcher);
	    }

	    #endregion



	    #region EVENT HANDLERS

	    private void OnCortexChanged(object sender, PropertyChangedEventArgs args)
	    {
		    if ( args.PropertyName == "InstrumentIsBusy" ) {
			    AssertCanExecuteChanges();
		    }
	    }

	    private void WeightCalOnPropertyChanged(object sender, PropertyChangedEventArgs args)
	    {
		    // Every weight-cal property change re-evaluates the commands, but only point or range
		    // changes alter the step text.
		    AssertCanExecuteChanges();
		    if ( args.PropertyName == "CurrentCalibrationPoint" || args.PropertyName == "CurrentCalibrationRange" ) {
			    RaisePropertyChanged("LocalizedStep");
		    }
	    }

	    private void TransducerNodeOnPropertyChanged(object sender, PropertyChangedEventArgs args)
	    {
		    if ( args.PropertyName == "CurrentCalibrationState" ) {
			    AssertCanExecuteChanges();
			    RaisePropertyChanged("LocalizedStatus");
		    }
	    }
	    private void TransducerNodeOnPropertyChangedLoggingOutcome(object sender, PropertyChangedEventArgs args)
        {
            // The whole handler runs on a pool thread, not the thread that raised the event, so the
            // state is taken when the event is raised. AssertCanExecuteChanges passes Dispatcher
            // so the command refresh happens on the UI thread.
            var state = TransducerNode.CurrentCalibrationState;
            Task.Factory.StartNew(() => {
				if ( args.PropertyName == "CurrentCalibrationState" ) {
					AssertCanExecuteChanges();
					RaisePropertyChanged("LocalizedStatus");

					this.NotificationService.LogDebugMessage($"CurrentCalState status seen: Value = {state.ToString()}", thermalMessage: false);

					// Remembers that verification ran, so a later Failed or Finish in Verify mode
					// reports the percent errors instead of the generic message.
					if ( state == WeightCalibrationStates.Verify ) {
						_verifySeen = true;
					}

					// The outcome is worked out on a further pool task. The state is the value
					// captured when the event was raised, but the mode is read live when that task
					// runs.
					if ( state == WeightCalibrationStates.Failed ) {
						Task.Factory.StartNew( () => {
							// Range and calibration runs report the generic calibration error
							// 4011.
							if ( this.TransducerNode.WeightCal.CurrentCalMode == WeightCalibrationModes.Ranges ||
								 this.TransducerNode.WeightCal.CurrentCalMode == WeightCalibrationModes.Cal ) {
								this.NotificationService.LogErrorMessage( 4011, Resources.WeightCalibrationError, true );
								this.NotificationService.LogDebugMessage("Weight Cal Failed: Weight Cal State returned Failed.", thermalMessage: false);
								
							} else if ( this.TransducerNode.WeightCal.CurrentCalMode == WeightCalibrationModes.Verify ) {
								// If Verify was seen, fresh errors are fetched and error 4010 is
								// raised with both values formatted N4 (0.123456 shows as 0.1235).
								// If not, the generic 4011 is logged with thermalMessage false.
								if ( _verifySeen ) {
									_verifySeen = false;
									UpdateLowHighVerValues();
									this.NotificationService.LogErrorMessage( 4010,
																			  string.Format( Resources.VerificationFailedRange, this._lowError.ToString("N4"), this._highError.ToString("N4") ),
																			  true );
                                    NotificationService.LogDebugMessage($"Weight Verification Failed: Weight Cal State returned Failed. Low Range Percent Error = {this._lowError}, High Range Percent Error = {this._highError}", thermalMessage: false);
								} else {
									NotificationService.LogErrorMessage( 4011, Resources.WeightCalibrationError, thermalMessage: false );
									NotificationService.LogDebugMessage("Weight Cal Failed: Weight Cal State returned Failed.", thermalMessage: false);
								}
							} else {
								_verifySeen = false;
								UpdateLowHighVerValues();
								this.NotificationService.LogErrorMessage( 4010,
																		  string.Format( Resources.VerificationFailedRange, this._lowError.ToString("N4"), this._highError.ToString("N4") ),
																		  true );
								NotificationService.LogDebugMessage($"Weight Verification Failed: Weight Cal State returned Failed. Low Range Percent Error = {this._lowError}, High Range Percent Error = {this._highError}", thermalMessage: false);
							}
						} );
					}

					// Mirrors the Failed branch for success: 4013 for ranges, calibration and
					// Verify mode without a seen Verify state; 4012 with N4-formatted percent
					// errors when verification ran or the mode is another one.
					if ( state == WeightCalibrationStates.Finish ) {
						Task.Factory.StartNew( () => {
							if ( this.TransducerNode.WeightCal.CurrentCalMode == WeightCalibrationModes.Ranges ||
								 this.TransducerNode.WeightCal.CurrentCalMode == WeightCalibrationModes.Cal ) {
								NotificationService.LogInfoMessage( 4013,
																  Resources.WeightCalibrationHasSuccessfullyCompleted,
																  true );
                                NotificationService.LogDebugMessage("Weight Cal Success: Weight Cal State returned Finish.", thermalMessage: false);
							} else if ( this.TransducerNode.WeightCal.CurrentCalMode == WeightCalibrationModes.Verify ) {
								if ( _verifySeen ) {
									// Here the errors are fetched before the flag is cleared, the
									// reverse of the Failed branch; both finish before the message
									// is built.
									UpdateLowHighVerValues();
									_verifySeen = false;
									NotificationService.LogInfoMessage( 4012,
													string.Format(Resources.VerificationCompletedRange, this._lowError.ToString("N4"), this._highError.ToString("N4")),
													thermalMessage: true );

									NotificationService.LogDebugMessage($"Weight Verification Success: Weight Cal State returned Finished. Low Range Percent Error = {this._lowError}, High Range Percent Error = {this._highError}", thermalMessage: false);
								}
								else {
									NotificationService.LogInfoMessage( 4013,
															 Resources.WeightCalibrationHasSuccessfullyCompleted,
															  thermalMessage: true );
                                    NotificationService.LogDebugMessage("Weight Cal Success: Weight Cal State returned Finish.", thermalMessage: false);
								}
							} else {
								_verifySeen = false;
								UpdateLowHighVerValues();
								NotificationService.LogInfoMessage( 4012,
												string.Format(Resources.VerificationCompletedRange, this._lowError.ToString("N4"), this._highError.ToString("N4")),
												thermalMessage: true );

								NotificationService.LogDebugMessage($"Weight Verification Success: Weight Cal State returned Finished. Low Range Percent Error = {this._lowError}, High Range Percent Error = {this._highError}", thermalMessage: false);
							}
						} );
					}
				}
			} );
		}
        #endregion

        
        /// <summary>
        /// Called by StartCommand only when CanStart allows it, that is, when the instrument is not
        /// busy.
        /// </summary>
        protected abstract void OnStart(object obj);
    }
}
