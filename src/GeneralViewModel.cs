/*
 * Drives the general control panel of a TGA instrument: it exposes nine commands for the furnace,
 * event output, air cooling, settings, heat exchanger, sample load, unload, tare and autosampler
 * reset, plus the tooltip and reading strings the view binds to. The constructor subscribes to
 * change events on the cortex, gas devices, autosampler, PCU, transducer and units service, and
 * most handlers start a task that raises property changes and calls AssertCanExecuteChanges. That
 * method re-evaluates every command through the dispatcher. Two of the can-execute checks also
 * refresh display state: CanFurnace raises FurnaceState and CanFan writes AirCoolState, so each
 * re-evaluation updates those tooltips. The GdmRegion shows BlendingGdmView while the blending gas
 * device is online and BalanceGdmView otherwise. _lastMotionState is shared by OnFurnace and
 * FurnaceState to decide which way a halted furnace moves next.
 */
using System;
using System.Windows.Forms;
using System.Windows.Input;
using System.Linq;
using System.Threading.Tasks;
using Prism.Regions;
using CalroVex.InstrumentSupport;
using CalroVex.InstrumentMercuryTga.Nodes;
using CalroVex.InstrumentMercuryTga.Nodes.Transducer;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.PCU;
using CalroVex.InstrumentMercuryTypes.Statuses;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryCommonSignalsService;
using CalroVex.CommonComponents.Variables;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonUnitsService;
using CalroVex.MercuryCommonViewModels.ViewModels.Settings;
using CalroVex.PrismUtility;
using CalroVex.ThermalCommon;
using CalroVex.ThermalResources.Properties;

namespace CalroVex.MercuryTgaViewModels.ViewModels
{
    internal class GeneralViewModel : ViewModel<IMercuryInstrument>, IGeneralViewModel
    {
        /// <summary>
        /// Cached run status, written from background tasks when the cortex reports a
        /// ProcedureRunStatus change and read only by CanFurnace; null makes CanFurnace return true
        /// before any other check.
        /// </summary>
        private MercuryProcedureRunStatus? _procedureStatus = null;
        private INotificationService _notificationService;
        /// <summary>
        /// Comes from Model.PCU through an 'as' cast, so it is null when the PCU does not implement
        /// ITGAASNode; OnLoad, OnUnload, OnReset and CanUnload call through it with no null check.
        /// </summary>
        private ITGAASNode _tgaAutoSampler;
        private ISignalsService _signalsService;
        private readonly IApplicationService _applicationService;
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Used only to look up the display units for the flow rate; no value is read from it here.
        /// </summary>
        private readonly IMercuryVariable _flowRateVariable;
        /// <summary>
        /// Supplies the variable id that TemperatureReading uses both to convert the raw cortex
        /// temperature and to fetch its unit label.
        /// </summary>
        private readonly IMercuryVariable _temperatureVariable;
        private ITestService _testService;
        private IUnitsService _unitsService;

        /// <summary>
        /// Model is dereferenced all through this constructor, so the base constructor must already
        /// have set it, or the first access to Model.Cortex throws.
        /// </summary>
        public GeneralViewModel(
            IApplicationService applicationService,
            INotificationService notificationService,
            IRegionManager regionManager,
            ISignalsService signalsService,
            ITestService testService,
            IUnitsService unitsService)
                : base()
        {
            // Each dependency is checked in parameter order, and the first null one throws an
            // ArgumentNullException that names that parameter, so no event handlers get attached.
            _applicationService = applicationService ?? throw new ArgumentNullException(nameof(applicationService));
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
            _regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
            _signalsService = signalsService ?? throw new ArgumentNullException(nameof(signalsService));
            _testService = testService ?? throw new ArgumentNullException(nameof(testService));
            _unitsService = unitsService ?? throw new ArgumentNullException(nameof(unitsService));
            // Seeded as in the autosampler panel; refreshed when the Cortex raises ProcedureRunStatus.
            _procedureStatus = Model.Cortex.ProcedureRunStatus;

            // Both variables are built from the application's variables handler, and a
            // VariableConstants or ThermalVariableConstants key selects the signal each one
            // tracks.
            _temperatureVariable = _signalsService.Factory.Create(
                _applicationService.VariablesHandler,
                VariableConstants.Temperature);

            _flowRateVariable = _signalsService.Factory.Create(
                _applicationService.VariablesHandler,
                ThermalVariableConstants.mLPerMinOnly);

            // LoadCommand and ResetCommand share CanMove. CanFurnace and CanFan also change
            // display state, so re-evaluating these commands refreshes the furnace and air-cool
            // tooltips.
            FurnaceCommand = new StrongDelegateCommand<object>(
                OnFurnace,
                CanFurnace);
            EventCommand = new StrongDelegateCommand<object>(
                OnClock,
                CanClock);
            AirCoolCommand = new StrongDelegateCommand<object>(
                OnAirCool,
                CanFan);
            SettingsCommand = new StrongDelegateCommand<object>(
                OnSettings,
                CanSettings);
            HeatExchangerCommand = new StrongDelegateCommand<object>(
                OnHeatExchanger,
                CanHeatExchanger);
            LoadCommand = new StrongDelegateCommand<object>(
                OnLoad,
                CanMove);
            UnloadCommand = new StrongDelegateCommand<object>(
                OnUnload,
                CanUnload);
            TareCommand = new StrongDelegateCommand<object>(
                OnTare,
                CanTare);
            ResetCommand = new StrongDelegateCommand<object>(
                OnReset,
                CanMove);

            // Posted to the dispatcher so that navigation runs on the UI thread after the
            // constructor; the first view depends on whether the blending gas device is online.
            Dispatcher.BeginInvoke(new MethodInvoker(() =>
            {
                _regionManager.RequestNavigate("GdmRegion", Model.BlendingGdm.IsOnline ? "BlendingGdmView" : "BalanceGdmView");
            }), null);

            // Refresh page when cortex status changes
            Model.Cortex.RealTimeSignalStatusChanged += (sender, args) =>
            {
                // The work runs on a pool task rather than the thread that raised the event;
                // AssertCanExecuteChanges sends each command re-evaluation back through the
                // dispatcher.
                Task.Factory.StartNew(() =>
                    {
                        // These two notifications are raised by literal name, so renaming a bound
                        // property needs the same change here.
                        RaisePropertyChanged("GasFlow");
                        RaisePropertyChanged("BalanceFlow");
                        RaisePropertyChanged(nameof(TemperatureReading));
                        AssertCanExecuteChanges();
                        // AirCoolState is also set inside CanFan, so this raise makes bindings
                        // re-read the tooltip even when the setter saw no change.
                        RaisePropertyChanged(nameof(AirCoolState));
                    });
            };

            Model.Cortex.PropertyChanged += (sender, args) =>
            {
                Task.Factory.StartNew(() =>
                    {
                        // The names compared below are all distinct, so each change runs at most
                        // one of these branches.
                        if (args.PropertyName == nameof(IMercuryCortex.ProcedureRunStatus))
                        {
                            // The status is cached because CanFurnace checks nothing at all while
                            // no status is known.
                            _procedureStatus = Model.Cortex.ProcedureRunStatus;
                            AssertCanExecuteChanges();
                        }

                        if (args.PropertyName == nameof(ITGACortexNode.HeatExchangerOn))
                        {
                            RaisePropertyChanged(nameof(HeatExchangerLocalizedState));
                            AssertCanExecuteChanges();
                        }

                        if (args.PropertyName == nameof(IMercuryCortex.Event1On))
                        {
                            RaisePropertyChanged(nameof(EventToolTip));
                            AssertCanExecuteChanges();
                        }

                        if (args.PropertyName == nameof(IMercuryCortex.InstrumentIsBusy))
                        {
                            AssertCanExecuteChanges();
                        }

                        if (args.PropertyName == nameof(IMercuryNode.HasActiveErrors))
                        {
                            AssertCanExecuteChanges();
                        }

                        // Only FurnaceCommand depends on the control temperature, through the
                        // limit in CanFurnace, so the other commands are not re-evaluated.
                        if (args.PropertyName == nameof(IMercuryCortex.CurrentControlTemperature))
                        {
                            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(FurnaceCommand, Dispatcher);
                        }
                    });
            };

            // nameof yields only the member name, so the ITGAASNode case below matches the gas
            // device's "AirCool" property even though the label names another interface.
            Model.GDM.PropertyChanged += (sender, args) =>
            {
                Task.Factory.StartNew(() =>
                {
                    switch (args.PropertyName)
                    {
                        case nameof(IMercuryGeneralDeviceComponent.Gas1Type):
                        case nameof(IMercuryGeneralDeviceComponent.Gas2Type):
                        case nameof(IMercuryGeneralDeviceComponent.SampleGasInputState):
                            RaisePropertyChanged("GasLabel");
                            break;

                        case nameof(ITGAASNode.AirCool):
                            RaisePropertyChanged(nameof(AirCoolState));
                            break;

                        // The view choice follows the blending device's online state, not that of
                        // the device raising the event; a null blending device counts as offline
                        // and selects the balance view.
                        case nameof(ITGAASNode.IsOnline):
                            RaisePropertyChanged(nameof(AirCoolState));
                            RaisePropertyChanged("GasLabel");
                            if ((Model.BlendingGdm != null) && Model.BlendingGdm.IsOnline)
                            {
                                Dispatcher.BeginInvoke(new MethodInvoker(() =>
                                {
                                    _regionManager.RequestNavigate("GdmRegion", "BlendingGdmView");
                                }), null);
                            }
                            else
                            {
                                Dispatcher.BeginInvoke(new MethodInvoker(() =>
                                {
                                    _regionManager.RequestNavigate("GdmRegion", "BalanceGdmView");
                                }), null);
                            }

                            break;
                    }
                });
            };

            // Applies the same view choice as the GDM handler whenever the blending device's own
            // online state changes.
            Model.BlendingGdm.PropertyChanged += (sender, args) =>
                {
                    Task.Factory.StartNew(() =>
                        {
                            switch (args.PropertyName)
                            {
                                case nameof(IMercuryGeneralDeviceComponent.IsOnline):
                                    {
                                        if ((Model.BlendingGdm != null) && Model.BlendingGdm.IsOnline)
                                        {
                                            Dispatcher.BeginInvoke(new MethodInvoker(() =>
                                            {
                                                _regionManager.RequestNavigate("GdmRegion", "BlendingGdmView");
                                            }), null);
                                        }
                                        else
                                        {
                                            Dispatcher.BeginInvoke(new MethodInvoker(() =>
                                            {
                                                _regionManager.RequestNavigate("GdmRegion", "BalanceGdmView");
                                            }), null);
                                        }

                                        break;
                                    }
                            }
                        });
                };

            // Availability, return location and motion feed the can-execute checks, CanUnload most
            // directly; a change of autosampler option changes only the reset tooltip.
            Model.AutoSampler.PropertyChanged += (sender, args) =>
            {
                Task.Factory.StartNew(() =>
                {
                    switch (args.PropertyName)
                    {
                        case nameof(IMercuryAutoSampler.IsAvailable):
                        case nameof(IMercuryAutoSampler.SampleReturnLocation):
                        case nameof(IMercuryAutoSampler.IsInMotion):
                            AssertCanExecuteChanges();
                            break;
                        case nameof(ITGAASNode.SelectedAutoSamplerOption):
                            RaisePropertyChanged(nameof(ResetToolTip));
                            break;
                    }
                });
            };

            // Taken once at construction; a PCU swapped out later is not picked up.
            _tgaAutoSampler = Model.PCU as ITGAASNode;

            // The PCU and transducer handlers are attached only when those nodes exist, and
            // otherwise no change on them refreshes the commands.
            if (Model.PCU != null)
            {
                Model.PCU.PropertyChanged += (sender, args) =>
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Either furnace state changes the label FurnaceState builds and can
                        // switch whether CanFurnace passes.
                        if (args.PropertyName == nameof(IMercuryPCU.FurnacePositionState) ||
                            args.PropertyName == nameof(IMercuryPCU.FurnaceMotionState))
                        {
                            RaisePropertyChanged(nameof(FurnaceState));
                            AssertCanExecuteChanges();
                        }

                        if (args.PropertyName == nameof(IMercuryNodeBase.IsOnline) ||
                            args.PropertyName == nameof(IMercuryNode.HasActiveErrors))
                        {
                            AssertCanExecuteChanges();
                        }
                    });
                };
            }

            // Calibration and tare sequence changes can flip Model.CanTare, which is the whole of
            // the tare command's check.
            if (Model.Transducer != null)
            {
                Model.Transducer.PropertyChanged += (sender, args) =>
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (args.PropertyName == nameof(IMercuryTransducer.CurrentCalibrationState)
                            || args.PropertyName == nameof(IMercuryTransducer.TareSequenceState))
                        {
                            AssertCanExecuteChanges();
                        }

                    });
                };

                // Pre-weigh changes reach the commands only for a TGATransducerNode, and the
                // property is matched by the literal name "PreWeighActive".
                if (Model.Transducer is TGATransducerNode transducer)
                {
                    transducer.PreWeigh.PropertyChanged += (sender, arg) =>
                        {
                            Task.Factory.StartNew(() =>
                                {
                                    if (arg.PropertyName == "PreWeighActive")
                                    {
                                        AssertCanExecuteChanges();
                                    }
                                });

                        };
                }
            }

            // Refresh the page when the units service changes
            _unitsService.PropertyChanged += (sender, args) =>
                {
                    // Unlike the other handlers this runs on the raising thread with no task. Only
                    // FlowRateUnits is refreshed, so TemperatureReading updates on the next cortex
                    // signal event.
                    if (args.PropertyName == nameof(IUnitsService.VariablesHandler))
                    {
                        RaisePropertyChanged(nameof(FlowRateUnits));
                    }
                };
        } // Method Constructor

        /// <summary>
        /// The protected setter stores the value through the base helper that raises a change for
        /// TestService; the constructor writes the field directly.
        /// </summary>
        public ITestService TestService
        {
            get => _testService;
            protected set => RaisePropertyChanged(value, ref _testService, () => TestService);
        }

        public IUnitsService UnitsService
        {
            get => _unitsService;
            protected set => RaisePropertyChanged(value, ref _unitsService, () => UnitsService);
        }

        /// <summary>
        /// Re-evaluates all nine commands, which also re-runs the display side effects in
        /// CanFurnace and CanFan. SettingsCommand always evaluates to true but is included anyway.
        /// </summary>
        private void AssertCanExecuteChanges()
        {
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(FurnaceCommand, Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(EventCommand, Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(AirCoolCommand, Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(SettingsCommand, Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(HeatExchangerCommand, Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(LoadCommand, Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(UnloadCommand, Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(ResetCommand, Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(TareCommand, Dispatcher);

        }

        #region Commands

        public ICommand FurnaceCommand
        {
            get; private set;
        }

        public ICommand EventCommand
        {
            get; private set;
        }

        public ICommand AirCoolCommand
        {
            get; private set;
        }

        public ICommand SettingsCommand
        {
            get; private set;
        }

        public ICommand HeatExchangerCommand
        {
            get; private set;
        }

        public ICommand LoadCommand
        {
            get; private set;
        }

        public ICommand UnloadCommand
        {
            get; private set;
        }

        public ICommand TareCommand
        {
            get; private set;
        }

        public ICommand ResetCommand
        {
            get; private set;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Records which way the furnace was moving when OnFurnace last stopped it. Until a stop is
        /// recorded it holds the enum's default value, and anything other than IsInDown leads a
        /// halted furnace to open.
        /// </summary>
        private MercuryMotionState _lastMotionState;

        /// <summary>
        /// Re-evaluated on each read, so a new unit selection shows as soon as the FlowRateUnits
        /// change is raised.
        /// </summary>
        public string FlowRateUnits => _unitsService.GetDisplayUnits(_flowRateVariable.VariableDisplay.Id);

        public string TemperatureReading
        {
            get
            {
                // Converts the raw cortex temperature to the selected display unit and appends
                // that unit's label after a single space.
                return $"{_unitsService.ConvertToDisplay(_temperatureVariable.VariableDisplay.Id, Model.Cortex.CurrentTemperature)} {_unitsService.GetDisplayUnits(_temperatureVariable.VariableDisplay.Id)}";
            }
        }

        /// <summary>
        /// Sends the opposite of the current position: open goes to close and closed goes to open,
        /// while a moving furnace is stopped and its direction saved. For example, pressing while
        /// it moves down stops it with _lastMotionState set to IsInDown, and the next press on the
        /// halted furnace closes it. furnaceState is used only in the debug log, and the completion
        /// callbacks passed to the PCU do nothing.
        /// </summary>
        private void OnFurnace(object arg)
        {
            string furnaceState = "";

            // A PCU that is not an ITGAPCU makes the press do nothing, not even log.
            if (!(Model.PCU is ITGAPCU pcu))
            {
                return;
            }

            switch (pcu.FurnacePositionState)
            {
                case MercuryFurnacePositionState.IsOpen:

                    furnaceState = Resources.Close;
                    Model.PCU.CloseFurnace((b) => { });
                    break;
                case MercuryFurnacePositionState.IsClosed:

                    furnaceState = Resources.Open;
                    Model.PCU.OpenFurnace((b) => { });
                    break;
                case MercuryFurnacePositionState.IsInMotion:
                    // A furnace state of in-motion with a motion state of NotInMotion means it was
                    // halted partway; it then continues in the direction it had when stopped.
                    switch (pcu.FurnaceMotionState)
                    {
                        case MercuryMotionState.IsInDown:
                            _lastMotionState = MercuryMotionState.IsInDown;
                            furnaceState = Resources.stop;
                            Model.PCU.StopMotion(null);
                            break;
                        case MercuryMotionState.IsInUp:
                            furnaceState = Resources.stop;
                            _lastMotionState = MercuryMotionState.IsInUp;
                            Model.PCU.StopMotion(null);
                            break;
                        case MercuryMotionState.NotInMotion:
                            if (_lastMotionState == MercuryMotionState.IsInDown)
                            {
                                furnaceState = Resources.Close;

                                Model.PCU.CloseFurnace((b) => { });
                            }
                            else
                            {
                                furnaceState = Resources.Open;
                                Model.PCU.OpenFurnace((b) => { });
                            }

                            break;
                    }
                    break;
            }
            // A position state outside the three handled cases sends no command and logs an empty
            // target.
            _notificationService.LogDebugButtonPressMessage("Furnace toggled to: " + furnaceState  + " from control panel general view");
        }

        /// <summary>
        /// FurnaceState is raised before any check so its label refreshes on every re-evaluation,
        /// including the early returns below.
        /// </summary>
        private bool CanFurnace(object arg)
        {
            RaisePropertyChanged(nameof(FurnaceState));
            // With no run status known, the furnace is allowed, and no PCU, busy or temperature
            // check runs. The status is seeded at construction, so this holds only without one.
            if (!_procedureStatus.HasValue)
            {
                return true;
            }

            // Model.PCU is used with no null check once a run status is known.
            if (!Model.PCU.IsOnline)
                return false;

            // A busy instrument blocks the command unless its progress mode has the reserved_7
            // flag set; FurnaceState shows the furnace-in-motion text for that same flag.
            if (Model.Cortex.InstrumentIsBusy &&
                !Model.Cortex.ProgressMode.isSet(MercuryProgressModeEnum.reserved_7))
            {
                return false;
            }

            // Closing is always allowed once the PCU is online and the instrument is not busy. The
            // temperature limit below applies only to a furnace that is not open.
            if (Model.PCU.FurnacePositionState == MercuryFurnacePositionState.IsOpen)
            {
                return true;
            }

            // Furnaces other than IG1000 are blocked above a control temperature of 500. For
            // example, at 501 a closed furnace cannot be opened. IG1000 has no limit here.
            if (Model.PCU is ITGAPCU tgaPcu && tgaPcu.FurnaceType != TgaFurnaceTypes.IG1000 &&
                Model.Cortex.CurrentControlTemperature > 500)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Bound text for the furnace button, which names the next action instead of the current
        /// state: a closed furnace reads as "open the furnace". Busy takes priority, showing the
        /// progress mode's own text unless the reserved_7 flag marks furnace motion.
        /// </summary>
        public string FurnaceState
        {
            get
            {
                if (Model.Cortex.InstrumentIsBusy)
                {
                    if (Model.Cortex.ProgressMode.isSet(MercuryProgressModeEnum.reserved_7))
                    {
                        return Resources.FurnaceInMotion;
                    }
                    else
                    {
                        return Model.Cortex.ProgressMode.ToString();
                    }
                }
                else
                {
                    // The case order and the _lastMotionState rule match OnFurnace, so the label
                    // names the action a press would take.
                    if (Model.PCU is ITGAPCU pcu)
                    {
                        switch (pcu.FurnacePositionState)
                        {
                            case MercuryFurnacePositionState.IsClosed:
                            {
                                return Resources.OpenTheFurnace;
                            }
                            case MercuryFurnacePositionState.IsOpen:
                            {
                                return Resources.CloseTheFurnace;
                            }
                            case MercuryFurnacePositionState.IsInMotion:
                            {
                                switch (pcu.FurnaceMotionState)
                                {
                                    case MercuryMotionState.IsInDown:
                                    {
                                        return Resources.StopTheFurnace;
                                    }
                                    case MercuryMotionState.IsInUp:
                                    {
                                        return Resources.StopTheFurnace;
                                    }
                                    case MercuryMotionState.NotInMotion:
                                    {
                                        if (_lastMotionState == MercuryMotionState.IsInDown)
                                        {
                                            return Resources.CloseTheFurnace;
                                        }
                                        else
                                        {
                                            return Resources.OpenTheFurnace;
                                        }
                                    }
                                    // Any motion state other than the three handled ones shows the
                                    // generic in-motion text.
                                    default:
                                    {
                                        return Resources.FurnaceInMotion;
                                    }
                                }
                            }
                            default:
                            {
                                return Resources.Unknown;
                            }
                        }
                    }
                    else
                    {
                        // Returns a literal rather than the Resources.Unknown string used above.
                        return "Unknown";
                    }
                }
            }
        }

        /// <summary>
        /// The log text is built before the toggle, so it names the new state: "On" while the event
        /// is currently off. The toggle reads the flag and writes back its opposite.
        /// </summary>
        private void OnClock(object arg)
        {
            _notificationService.LogDebugButtonPressMessage("Event 1 toggled to " + (Model.Cortex.Event1On ? "Off" : "On") + " From control panel general view");
            Model.Cortex.Event1On = !Model.Cortex.Event1On;
        }

        /// <summary>
        /// Only the cortex's online state gates this command; neither busy state nor errors are
        /// checked.
        /// </summary>
        private bool CanClock(object arg)
        {
            return Model.Cortex.IsOnline;
        }

        /// <summary>
        /// Any air-cool state other than IsOff, including an unknown one, is switched to IsOff;
        /// only IsOff switches to IsOn.
        /// </summary>
        private void OnAirCool(object arg)
        {
            if (Model != null && Model.GDM != null)
            {
                MercurySolenoidState newAirCoolState =
                    Model.GDM.AirCool == MercurySolenoidState.IsOff ? MercurySolenoidState.IsOn : MercurySolenoidState.IsOff;
                _notificationService.LogDebugButtonPressMessage("Air Cool toggle pressed from control panel general view. Toggled to: " + newAirCoolState);
                Model.GDM.AirCool = newAirCoolState;
            }
        }

        /// <summary>
        /// The checks run in a fixed order and the first failure sets the tooltip and returns
        /// false, so the tooltip always gives the highest-priority reason. For example, a busy
        /// instrument shows InstrumentNotIdle even if the furnace is also moving.
        /// </summary>
        private bool CanFan(object arg)
        {
            if (Model.Cortex.InstrumentIsBusy)
            {
                AirCoolState = Resources.InstrumentNotIdle;
                return false;
            }

            // Model.PCU and Model.GDM are used here with no null check.
            if (Model.PCU.FurnaceMotionState != MercuryMotionState.NotInMotion)
            {
                AirCoolState = Resources.FurnaceInMotion;
                return false;
            }

            if (!Model.GDM.IsOnline)
            {
                AirCoolState = Resources.GDMOffline;
                return false;
            }


            var pcu = Model.PCU as ITGAPCU;
            // For IG1000 and AirCoolSCEnabled furnaces, air cooling needs an open furnace. The
            // cast assumes the PCU is an ITGAPCU, and otherwise this line throws.
            if (pcu.FurnaceType == TgaFurnaceTypes.IG1000 || pcu.FurnaceType == TgaFurnaceTypes.AirCoolSCEnabled)
            {
                if (Model.PCU.FurnacePositionState != MercuryFurnacePositionState.IsOpen)
                {
                    AirCoolState = Resources.FurnaceNotOpen;
                    return false;
                }
            }

            // The limit reads CurrentTemperature, not the control temperature used by CanFurnace.
            // IG1000 allows up to 1000 and other furnaces up to 500, both inclusive, so 1001
            // blocks an IG1000 and 501 blocks the others.
            if (pcu.FurnaceType == TgaFurnaceTypes.IG1000)
            {
                if (Model.Cortex.CurrentTemperature > 1000)
                {
                    AirCoolState = String.Format(Resources.TemperatureOverX, 1000);
                    return false;
                }
            }
            else
            {
                if (Model.Cortex.CurrentTemperature > 500)
                {
                    AirCoolState = String.Format(Resources.TemperatureOverX, 500);
                    return false;
                }
            }

            // When every check passes the tooltip names the action a press would take, so IsOff
            // reads as "turn on air cool".
            switch (Model.GDM.AirCool)
            {
                case MercurySolenoidState.IsOff:
                    AirCoolState = Resources.TurnOnAirCool;
                    break;
                case MercurySolenoidState.IsOn:
                    AirCoolState = Resources.TurnOffAirCool;
                    break;
                default:
                    AirCoolState = Resources.Unknown;
                    break;
            }

            return true;
        }

        private string _airCoolState;
        /// <summary>
        /// Written mainly by CanFan during command re-evaluation, and read by the view as the
        /// air-cool tooltip.
        /// </summary>
        public string AirCoolState
        {
            get => _airCoolState;
            private set
            {
                // An unchanged value raises nothing, so the repeated CanFan calls on each
                // re-evaluation do not flood bindings with change events.
                if (AirCoolState == value)
                {
                    return;
                }

                _airCoolState = value;
                RaisePropertyChanged(nameof(AirCoolState));
            }
        }

        /// <summary>
        /// The options page is requested by the member name of OptionsGlobal, through the test
        /// service's application service, not the one injected here.
        /// </summary>
        private void OnSettings(object arg)
        {
            _notificationService.LogDebugButtonPressMessage("Settings button pressed from control panel general view");
            _testService.ApplicationService.RequestOptions(nameof(OptionsControl.EnumOptionsPage.OptionsGlobal));
        }

        /// <summary>
        /// Always enabled, so re-evaluation never changes this command.
        /// </summary>
        private bool CanSettings(object arg)
        {
            return true;
        }

        /// <summary>
        /// A cortex that is not a TGACortexNode always gets the enable text, matching
        /// OnHeatExchanger doing nothing for such a cortex.
        /// </summary>
        public string HeatExchangerLocalizedState
        {
            get
            {
                if (Model.Cortex is TGACortexNode cortex && cortex.HeatExchangerOn)
                {
                    return Resources.StringDisable_Heat_Exchanger;
                }
                else
                {
                    return Resources.StringEnable_Heat_Exchanger;
                }
            }
        }

        /// <summary>
        /// Names the next action: the enable text while Event1 is off and the disable text while it
        /// is on.
        /// </summary>
        public string EventToolTip
        {
            get
            {
                if (!Model.Cortex.Event1On)
                {
                    return Resources.String_Enable_Event;
                }
                else
                {
                    return Resources.Disable_Disable_Event;
                }
            }
        }

        /// <summary>
        /// Reads the live run status from the cortex rather than the cached _procedureStatus, so it
        /// is blocked only while a procedure is running.
        /// </summary>
        private bool CanHeatExchanger(object arg)
        {
            return Model.Cortex.IsOnline
                && (Model.Cortex.ProcedureRunStatus != MercuryProcedureRunStatus.IsRunning);
        }

        /// <summary>
        /// A cortex that is not a TGACortexNode makes this a no-op with no log; otherwise the log
        /// names the new state before the flag is inverted.
        /// </summary>
        private void OnHeatExchanger(object obj)
        {
            var cortex = Model.Cortex as TGACortexNode;
            if (cortex == null)
            {
                return;
            }

            _notificationService.LogDebugButtonPressMessage("Heat Exchanger toggled to " + (cortex.HeatExchangerOn ? "Off" : "On") + " From control panel general view");
            cortex.HeatExchangerOn = !cortex.HeatExchangerOn;
        }

        /// <summary>
        /// Requests a load from the loader position, passed as the enum's integer value.
        /// </summary>
        private void OnLoad(object obj)
        {
            _notificationService.LogDebugButtonPressMessage("Load Sample pressed from General Control Panel view");
            _tgaAutoSampler.LoadSample((int)TGAAutoloaderLocation.Loader);
        }

        /// <summary>
        /// Passes null where the other autosampler calls pass a position or nothing else.
        /// </summary>
        private void OnUnload(object obj)
        {
            _notificationService.LogDebugButtonPressMessage("Unload Sample pressed from General Control Panel view");
            _tgaAutoSampler.UnloadSample(null);
        }

        /// <summary>
        /// Tares only the sample pan, passed as the scale type's integer value; other pans are left
        /// as they are.
        /// </summary>
        private void OnTare(object obj)
        {
            _notificationService.LogDebugButtonPressMessage("Tare Sample pressed from General Control Panel view");
            Model.Transducer.TareSinglePan((int)MercuryTGAScaleTypes.SamplePan);
        }

        private void OnReset(object obj)
        {
            _notificationService.LogDebugButtonPressMessage("Reset Autosampler pressed from General Control Panel view");
            _tgaAutoSampler.Reset(null);
        }

        /// <summary>
        /// Shared by load and reset: the instrument must be idle and the PCU online with no active
        /// errors.
        /// </summary>
        private bool CanMove(object arg)
        {
            return !Model.Cortex.InstrumentIsBusy && 
                    Model.PCU.IsOnline &&
                    !Model.PCU.HasActiveErrors;
        }

        private bool CanTare(object arg)
        {
            return Model.CanTare;
        }

        /// <summary>
        /// Adds to the CanMove rule that the autosampler's return location must be the loader; the
        /// handler for SampleReturnLocation changes re-evaluates this.
        /// </summary>
        private bool CanUnload(object arg)
        {
            return !Model.Cortex.InstrumentIsBusy &&
                   _tgaAutoSampler.SampleReturnLocation == (int)TGAAutoloaderLocation.Loader &&
                    Model.PCU.IsOnline &&
                    !Model.PCU.HasActiveErrors;
        }

        /// <summary>
        /// The explicit cast requires the autosampler to implement ITGAASNode, or reading this
        /// tooltip throws. Option None gives the autoloader text, and any other option gives the
        /// autosampler text.
        /// </summary>
        public string ResetToolTip
        {
            get
            {
                if (((ITGAASNode)Model.AutoSampler).SelectedAutoSamplerOption != TGAAutoSamplerOption.None)
                {
                    return Resources.ResetAutosampler;
                }

                return Resources.ResetAutoloader;
            }
        }
        #endregion
    }
}
