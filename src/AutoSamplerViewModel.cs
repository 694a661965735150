/*
 * Drives the autosampler and furnace controls of a TGA control panel. The constructor pairs each
 * command with its execute and can-execute methods. It then subscribes to change events on Cortex,
 * Transducer, the autosampler node and the PCU. Each handler runs its work through
 * Task.Factory.StartNew and either re-evaluates the commands or raises a change for FurnaceState
 * or UnloadSampleTooltip. Reset, unload and load set a progress flag and re-evaluate the commands
 * before the device call, then clear the flag in the completion callback. The furnace button
 * opens, closes or stops the furnace, and _lastMotionState records the direction of a stopped move
 * so the button text and the next press both choose the reverse direction.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using CalroVex.InstrumentMercuryTga.Nodes;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.PCU;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.PrismUtility;
using CalroVex.ThermalResources.Properties;

namespace CalroVex.MercuryTgaViewModels.ViewModels
{

    /// <summary>
    /// Tga Control Panel Auto Sampler View Model
    /// </summary>
    class AutoSamplerViewModel : ViewModel<IMercuryInstrument>,IAutoSamplerViewModel
    {
        public IApplicationService ApplicationService { get; set; }
        public AutoSamplerViewModel(IApplicationService applicationService,
            INotificationService notificationService, ITestService testService) {
            this.ApplicationService = applicationService ?? throw new ArgumentNullException(nameof(applicationService));
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
            _testService = testService ?? throw new ArgumentNullException(nameof(testService));
            // Takes a snapshot of the procedure status before any handler is attached. From then
            // on, the Cortex handler below refreshes it whenever ProcedureRunStatus changes, and
            // CanFurnace reads it.
            _procedureStatus = this.Model.Cortex.ProcedureRunStatus;

            ResetCommand = new StrongDelegateCommand<object>(this.OnReset, this.CanReset);
            UnloadSampleCommand = new StrongDelegateCommand<object>(this.OnUnloadSample, this.CanUnloadSample);
            LoadSamplePanNumberCommand =
                new StrongDelegateCommand<object>(this.OnLoadSamplePanNumber, this.CanLoadSamplePanNumber);
            FurnaceCommand = new StrongDelegateCommand<object>(this.OnFurnace, this.CanFurnace);
            SettingsCommand = new StrongDelegateCommand<object>(this.OnSettings, this.CanSettings);
            TarePageCommand = new StrongDelegateCommand<object>(this.OnTarePageCommand);
            PreweighPageCommand = new StrongDelegateCommand<object>(this.OnPreweighPageCommand);
            TareCommand = new StrongDelegateCommand<object>(this.OnTareCommand, this.CanTareCommand);
            TrayConfigCommand = new StrongDelegateCommand<object>(this.OnTrayConfigCommand);
            PanToFrontCommand = new StrongDelegateCommand<object>(this.OnPanToFrontCommand, this.CanPanToFrontCommand);

            // Each handler hands its checks to Task.Factory.StartNew, so they run off the thread
            // that raised the event. Re-evaluation therefore passes this.Dispatcher to the command
            // helper.
            this.Model.Cortex.PropertyChanged += (sender, args) =>
            {
                Task.Factory.StartNew(() =>
                {
                    if (args.PropertyName == "ProcedureRunStatus")
                    {
                        _procedureStatus = this.Model.Cortex.ProcedureRunStatus;
                        this.AssertCanExecuteChanges();
                    }

                    if (args.PropertyName == "InstrumentIsBusy")
                    {
                        this.AssertCanExecuteChanges();
                    }

                    if (args.PropertyName == "CurrentControlTemperature")
                    {
                        // Only FurnaceCommand reads the control temperature, through CanFurnace's
                        // 500 degree limit, so a temperature change re-evaluates that command
                        // alone.
                        StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(this.FurnaceCommand, this.Dispatcher);
                    }
                });
            };

            this.Model.Transducer.PropertyChanged += (sender, args) =>
            {
                Task.Factory.StartNew(() =>
                {
                    // A change in the transducer calibration state re-evaluates all six
                    // state-dependent commands.
                    if ("CurrentCalibrationState" == args.PropertyName)
                    {
                        this.AssertCanExecuteChanges();
                    }
                });
            };

            // Null when the PCU is not a TGAPCUNode; the handlers below are then never attached,
            // no pan reads as loaded, and the unload, reset and load actions stay disabled.
            _tgaAutoSampler = this.Model.PCU as TGAPCUNode;

            if (_tgaAutoSampler != null)
            {
                _tgaAutoSampler.PropertyChanged += (sender, args) =>
                {
                    Task.Factory.StartNew(() =>
                    {
                        // For SampleReturnLocation, the tooltip text is refreshed and the command
                        // re-evaluation below also runs, because SamplePanLoaded feeds
                        // CanUnloadSample. IsAvailable and AutoSamplerIsMoving only trigger the
                        // re-evaluation. Any other property returns before it.
                        switch (args.PropertyName)
                        {
                            case "SampleReturnLocation":
                                {
                                    RaisePropertyChanged(nameof(this.UnloadSampleTooltip));
                                    break;
                                }

                            case "IsAvailable":
                            case "AutoSamplerIsMoving":
                                {
                                    break;
                                }

                            default:
                                return;
                        }

                        this.AssertCanExecuteChanges();
                    });
                };
            }

            this.Model.Cortex.ModeChanged += (sender, args) =>
            {
                // A mode change may alter InstrumentIsBusy or the progress mode, which most
                // can-execute checks read, so every state-dependent command is re-evaluated.
                Task.Factory.StartNew(this.AssertCanExecuteChanges);
            };

            if (this.Model.PCU != null)
            {
                // The autosampler node above is this same PCU object when it is a TGAPCUNode, so
                // both handlers fire for its events. This handler refreshes only the furnace label
                // and reacts to IsOnline.
                this.Model.PCU.PropertyChanged += (sender, args) =>
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (args.PropertyName == "FurnacePositionState" || args.PropertyName == "FurnaceMotionState" || args.PropertyName == "IsInMotion")
                        {
                            this.RaisePropertyChanged(nameof(this.FurnaceState));
                        }

                        if (args.PropertyName == "IsOnline")
                        {
                            // CanFurnace returns false while the PCU is offline, so an online
                            // change must re-evaluate the commands.
                            this.AssertCanExecuteChanges();
                        }
                    });
                };
            }
        }
        /// <summary>
        /// The pan numbers start at 1. Their properties store any bound value without a range
        /// check, and the commands pass the value on unchanged.
        /// </summary>
        int _requestedSampleLocation = 1;
        int _panToFrontNumber = 1;
        int _tarePanNumber = 1;
        public ITestService TestService
        {
            get
            {
                return this._testService;
            }

            protected set
            {
                this.RaisePropertyChanged(value, ref _testService, () => this.TestService);
            }
        }
        /// <summary>
        /// Acts only when the PCU implements ITGAPCU. Open closes the furnace, Closed opens it, and
        /// a move in progress is stopped with its direction recorded. furnaceState holds the label
        /// of the action taken and is used only in the debug log. The device callbacks are empty,
        /// so completion is seen through the PCU change events.
        /// </summary>
        private void OnFurnace(object arg)
        {
            string furnaceState = "";
            if (this.Model.PCU is ITGAPCU)
            {
                switch (this.Model.PCU.FurnacePositionState)
                {
                    case MercuryFurnacePositionState.Open:
                        furnaceState = Resources.Close;
                        this.Model.PCU.CloseFurnace(b => { });
                        break;
                    case MercuryFurnacePositionState.Closed:
                        furnaceState = Resources.Open;
                        this.Model.PCU.OpenFurnace(b => { });
                        break;
                    case MercuryFurnacePositionState.InMotion:
                        switch (this.Model.PCU.FurnaceMotionState)
                        {
                            case MercuryMotionState.Opening:
                                furnaceState = Resources.stop;
                                _lastMotionState = MercuryMotionState.Opening;
                                this.Model.PCU.StopMotion();
                                break;

                            case MercuryMotionState.Closing:
                                furnaceState = Resources.stop;
                                _lastMotionState = MercuryMotionState.Closing;
                                this.Model.PCU.StopMotion();
                                break;

                            // A stopped mid-motion furnace reverses its recorded direction. If the
                            // last recorded move was Opening, it closes; any other recorded value
                            // opens it. FurnaceState applies the same rule to the button text.
                            case MercuryMotionState.Stopped:
                                if (_lastMotionState == MercuryMotionState.Opening)
                                {
                                    furnaceState = Resources.Close;
                                    this.Model.PCU.CloseFurnace(b => { });
                                }
                                else
                                {
                                    furnaceState = Resources.Open;
                                    this.Model.PCU.OpenFurnace(b => { });
                                }
                                break;
                        }
                        break;
                }
                _notificationService.LogDebugButtonPressMessage($"Furnace toggled to: {furnaceState} from control panel general view");
            }
        }


        /// <summary>
        /// Raises FurnaceState on every evaluation, so the button text follows each re-evaluation.
        /// The checks run in order: a null procedure status allows the action immediately; after
        /// that, offline, busy, open and temperature are tested. Example: a closed, non-external
        /// furnace at 520 degrees returns false, the same furnace at 480 returns true, and an open
        /// furnace at 520 returns true.
        /// </summary>
        private bool CanFurnace(object arg)
        {
            this.RaisePropertyChanged(nameof(this.FurnaceState));

            // Busy check
            if (this._procedureStatus == null)
            {
                return true;
            }
            //connect check
            if (!this.Model.PCU.IsOnline)
            {
                return false;
            }
            if (this.Model.Cortex.InstrumentIsBusy)
            {
                // While the instrument is busy, evaluation continues only if the progress mode has
                // the IDL_PGRS_OPER_CHECK flag set.
                if (this.Model.Cortex.InstrumentIsBusy && !this.Model.Cortex.ProgressMode.isSet(MercuryProgressModeEnum.IDL_PGRS_OPER_CHECK))
                    return false;
            }
            // if the applications has procedure is in executing, or the current temperature, or section temperature is above 500 degrees.
            // disallow furnace motion.

            if (this.Model.PCU.FurnacePositionState == MercuryFurnacePositionState.Open)
            {
                // when furnace is open, allow action.
                return true;
            }
            // if external special cool furnace type, then "no open furnace" check
            if ((this.Model.PCU is ITGAPCU) && (this.Model.PCU as ITGAPCU).FurnaceType != TgaFurnaceTypes.EXTERNAL)
                if (this.Model.Cortex.CurrentControlTemperature > 500f)
                {
                    return false;
                }

            return true;
        }

        private void OnTrayConfigCommand(object arg)
        {
            this.ApplicationService.DisplayTrayConfig();
        }

        /// <summary>
        /// The flag is set and the commands re-evaluated before Reset is called, so ResetCommand
        /// disables at once. The callback ignores its argument, so the flag clears whatever result
        /// is reported.
        /// </summary>
        private void OnReset(object arg)
        {
            this._isResetting = true;
            this.AssertCanExecuteChanges();
            this._tgaAutoSampler.Reset(b =>
            {
                this._isResetting = false;
                this.AssertCanExecuteChanges();
            });
        }

        private bool CanReset(object arg)
        {
            // Requires that no reset is in progress, that an autosampler node exists and that the
            // instrument is not busy.
            return !this._isResetting && this._tgaAutoSampler != null && BaseCanMoveAutosampler();
        }

        private void OnUnloadSample(object arg)
        {
            this._unloadingSample = true;
            this.AssertCanExecuteChanges();
            // The logged pan is the current SampleReturnLocation, the same value the tooltip
            // shows.
            this._notificationService.LogDebugButtonPressMessage(string.Format(Resources.UnloadSamplePan, this._tgaAutoSampler.SampleReturnLocation));
            this._tgaAutoSampler.UnloadSample(b =>
            {
                _unloadingSample = false;
                this.AssertCanExecuteChanges();
            });
        }

        private bool CanUnloadSample(object arg)
        {
            // if we are currently unloading a sample return false
            if (_unloadingSample)
            {
                return false;
            }

            // if we don't have a sample to unload, return false.
            if (this.SamplePanLoaded == 0)
            {
                return false;
            }

            return BaseCanMoveAutosampler();
        }

        private void OnSettings(object arg)
        {
            this.ApplicationService.RequestOptions("OptionsAutoSampler");
        }

        private bool CanSettings(object arg)
        {
            return true;
        }

        /// <summary>
        /// Loads whichever pan number LoadSamplePanNumber holds at the moment of the press. The
        /// flag keeps the command disabled until the callback runs.
        /// </summary>
        private void OnLoadSamplePanNumber(object arg)
        {
            this._loadingSample = true;
            this.AssertCanExecuteChanges();
            this._tgaAutoSampler.LoadSample(this.LoadSamplePanNumber, b =>
            {
                this._loadingSample = false;
                this.AssertCanExecuteChanges();
            });
        }

        private bool CanLoadSamplePanNumber(object arg)
        {
            if (this._loadingSample || this._tgaAutoSampler == null)
            {
                return false;
            }
            return BaseCanMoveAutosampler();
        }

        /// <summary>
        /// The only shared precondition for reset, unload, load, tare and pan-to-front is that
        /// Cortex does not report the instrument as busy.
        /// </summary>
        private bool BaseCanMoveAutosampler()
        {
            return (!this.Model.Cortex.InstrumentIsBusy);
        }

        private void OnTarePageCommand(object arg)
        {
            this.ApplicationService.MakeTarePreweighVisible(TarePreweigh.Tare);
        }
        private void OnPreweighPageCommand(object arg)
        {
            this.ApplicationService.MakeTarePreweighVisible(TarePreweigh.Preweigh);
        }
        private void OnTareCommand(object arg)
        {
            // The log line is written even when Transducer is null. In that case the
            // null-conditional call skips the tare.
            _notificationService.LogDebugButtonPressMessage("Tare pan " + TarePanNumber + " pressed from control panel");
            this.Model.Transducer?.TareSinglePan(TarePanNumber);
        }
        
        private bool CanTareCommand(object arg)
        {
            return BaseCanMoveAutosampler();
        }


        private void OnPanToFrontCommand(object arg)
        {
            // If the PCU is not a TGAPCUNode, only the log line takes effect. CanPanToFrontCommand
            // does not test the PCU type.
            this._notificationService.LogDebugButtonPressMessage("Pan to front pressed from control panel");
            (this.Model.PCU as TGAPCUNode)?.PanToFront(this.PanToFrontNumber);
        }

        private bool CanPanToFrontCommand(object arg)
        {
            return this.BaseCanMoveAutosampler();
        }

        public ICommand ResetCommand { get; private set; }

        public ICommand UnloadSampleCommand { get; private set; }

        public ICommand FurnaceCommand { get; private set; }

        public ICommand SettingsCommand { get; private set; }

        public ICommand LoadSamplePanNumberCommand { get; private set; }

        public ICommand TareCommand { get; private set; }

        public ICommand TarePageCommand { get; private set; }

        public ICommand TrayConfigCommand { get; private set; }

        public ICommand PreweighPageCommand { get; private set; }

        public ICommand PanToFrontCommand { get; private set; }
        /// <summary>
        /// Returns 0 when there is no autosampler node, and CanUnloadSample treats 0 as no pan
        /// loaded.
        /// </summary>
        public int SamplePanLoaded => this._tgaAutoSampler?.SampleReturnLocation ?? 0;
        /// <summary>
        /// A busy instrument takes precedence: it shows FurnaceInMotion when the operation-check
        /// flag is set, and otherwise the progress mode's ToString text. Otherwise the text names
        /// the next action, matching OnFurnace; for example, Closed shows OpenTheFurnace. A PCU
        /// that is not ITGAPCU returns the literal "Unknown", not the resource.
        /// </summary>
        public string FurnaceState
        {
            get
            {
                if (this.Model.Cortex.InstrumentIsBusy)
                {
                    if (this.Model.Cortex.ProgressMode.isSet(MercuryProgressModeEnum.IDL_PGRS_OPER_CHECK))
                        return Resources.FurnaceInMotion;
                    return this.Model.Cortex.ProgressMode.ToString();
                }
                if (this.Model.PCU is ITGAPCU)
                {
                    switch (this.Model.PCU.FurnacePositionState)
                    {
                        case MercuryFurnacePositionState.Closed:
                            return Resources.OpenTheFurnace;
                        case MercuryFurnacePositionState.Open:
                            return Resources.CloseTheFurnace;
                        case MercuryFurnacePositionState.InMotion:
                            switch (this.Model.PCU.FurnaceMotionState)
                            {
                                case MercuryMotionState.Opening:
                                    return Resources.StopTheFurnace;
                                case MercuryMotionState.Closing:
                                    return Resources.StopTheFurnace;
                                case MercuryMotionState.Stopped:
                                    return _lastMotionState == MercuryMotionState.Opening ? Resources.CloseTheFurnace : Resources.OpenTheFurnace;
                                default:
                                    return Resources.FurnaceInMotion;
                            }
                        default:
                            return Resources.Unknown;
                    }
                }
                return "Unknown";
            }
        }

        /// <summary>
        /// These pan-number properties raise no change notification. Each command reads the current
        /// value only when it runs.
        /// </summary>
        public int LoadSamplePanNumber
        {
            get
            {
                return this._requestedSampleLocation;
            }
            set
            {
                this._requestedSampleLocation = value;
            }
        }

        public int PanToFrontNumber
        {
            get
            {
                return this._panToFrontNumber;
            }
            set
            {
                this._panToFrontNumber = value;
            }
        }

        public int TarePanNumber
        {
            get { return _tarePanNumber; }
            set { _tarePanNumber = value; }
        }

        /// <summary>
        /// Formats with the invariant culture. For example, a loaded pan 3 formats UnloadSamplePan
        /// with "3", and no autosampler formats it with "0".
        /// </summary>
        public string UnloadSampleTooltip => string.Format(Resources.UnloadSamplePan, this.SamplePanLoaded.ToString(CultureInfo.InvariantCulture));

        /// <summary>
        /// Each flag is set to true by its On method before the device call and back to false in
        /// that call's completion callback. While set, it disables its own command.
        /// </summary>
        private bool _isResetting;
        private bool _unloadingSample;
        private bool _loadingSample;

        /// <summary>
        /// Make sure that each of the command is chekced in the can execute after.
        /// </summary>
        private void AssertCanExecuteChanges()
        {
            // Re-evaluates the six commands whose can-execute depends on instrument state.
            // Settings always returns true, and the tare page, preweigh page and tray
            // configuration commands have no can-execute, so they are left out.
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(this.UnloadSampleCommand, this.Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(this.FurnaceCommand, this.Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(this.LoadSamplePanNumberCommand, this.Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(this.ResetCommand, this.Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(this.PanToFrontCommand, this.Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(this.TareCommand, this.Dispatcher);
        }

        private INotificationService _notificationService;
        private ITestService _testService;
        /// <summary>
        /// Stays null until Cortex reports a status. While it is null, CanFurnace allows furnace
        /// motion without its other checks.
        /// </summary>
        private MercuryProcedureRunStatus? _procedureStatus;
        /// <summary>
        /// Written only when a stop is requested during Opening or Closing, and read to choose the
        /// reverse direction once the motion reports Stopped.
        /// </summary>
        private MercuryMotionState _lastMotionState;
        private TGAPCUNode _tgaAutoSampler;
    }
}
