using System;
using System.Linq;
using System.Text;
using System.Windows.Input;
using CalroVex.InstrumentMercuryTypesTga.Statuses;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryCommonViewModels.ViewModel;
using CalroVex.MercuryCommonViewModels.WinFormControlsFromDiscovery;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using Prism.Commands;

namespace CalroVex.MercuryTgaViewModels.ViewModels
{
    using WinForms = System.Windows.Forms;

    /// <summary>
    /// Defines the <see cref="TgaPreWeighViewModel" />
    /// </summary>
    internal class TgaPreWeighViewModel : TrayConfigViewModel, ITgaPreWeighViewModel
    {
        /// <summary>
        /// Defines the _notificationService
        /// </summary>
        INotificationService _notificationService;

        /// <summary>
        /// Defines the _applicationService
        /// </summary>
        private readonly IApplicationService _applicationService;

        /// <summary>
        /// Defines the _transducerNode
        /// </summary>
        private readonly InstrumentMercuryTga.Nodes.Transducer.ITGATransducer _transducerNode;
        private const int EstmateCycleSeconds = 160;
        //variables for the estimate time remaing and progress bar fpr the tray control.
        private DateTime _timeStarted = DateTime.MaxValue;
        private DateTime _timeToComplete = DateTime.MaxValue;

        /// <summary>
        /// Defines the _runTimerUpdate
        /// </summary>
        private WinForms.Timer _runTimerUpdate;

        /// <summary>
        /// Defines the _tickedOnce
        /// </summary>
        private bool _tickedOnce;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TgaPreWeighViewModel"/> class.
        /// </summary>
        public TgaPreWeighViewModel()
        {
            TgaInstrument = Model.InstrumentService as InstrumentMercuryTga.TGAInstrument;
            TrayProgressControl = new ProgressTrayControl
            {
                BackColor = System.Drawing.Color.Transparent,
                Progress = 0
            };

            _transducerNode = Model.InstrumentService.Transducer as InstrumentMercuryTga.Nodes.Transducer.ITGATransducer;
            if (_transducerNode != null)
            {
                //Copy the selections from the transducer to this control
                foreach (var pan in _transducerNode.PreWeigh.PreWeighPans.Where(pan => pan.IsSelected))
                {
                    // The instrument's pan list and the tray's Pans are matched by position, so
                    // both must have the same order and length.
                    TrayProgressControl.Tray.Pans[_transducerNode.PreWeigh.PreWeighPans.IndexOf(pan)].SelectedState = PanState.Selectedstate.Selected;
                }

                //Attach  the event handler for the start/stop of the tray
                TrayProgressControl.Tray.CenterButtonPressed += OnStartStopFromTray;
                //Attach to the checkbox event handler
                TrayProgressControl.Tray.ItemCheckStateChanged += Tray_ItemCheckStateChanged;
                //Watch for select all / unselect all
                TrayProgressControl.Tray.SelectAllStateChanged += TraySelectAllStateChanged;

                //Get hold of the app and notification services
                _notificationService = Resolve<INotificationService>();
                _applicationService = Resolve<IApplicationService>();

                // The instrument notifies on its own thread, so the handler below runs through the
                // Dispatcher; pan indices use CurrentPanPreWeighing minus 1, because 0 means no pan
                // is being weighed.
                _transducerNode.PreWeigh.PropertyChanged += (sender, args) => Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (args.PropertyName == "PreWeighActive")
                    {
                        OnTareSeqStateChanged();
                    }

                    if (args.PropertyName == "PreWeighState")
                    {
                        var current = _transducerNode.PreWeigh.CurrentPanPreWeighing;

                        if (current == 0) return;

                        // A pan is marked Passed only when its weighing is Done while the run is
                        // still active, so a stopped run leaves the pan unmarked.
                        if (_transducerNode.PreWeigh.PreWeighState == PreWeightState.Done && _transducerNode.PreWeigh.PreWeighActive && current != 0)
                        {
                            TrayProgressControl.Tray.Pans[current - 1].SelectedState = PanState.Selectedstate.Unselected;
                            TrayProgressControl.Tray.Pans[current - 1].ActionState = PanState.Actionstate.Passed;
                        }
                    }

                    if (args.PropertyName == "CurrentPanPreWeighing")
                    {
                        // Before the new current pan is marked Testing, any pan still shown as
                        // Testing is reset from the instrument's Available flag, so only one pan
                        // shows Testing.
                        var current = TrayProgressControl.Tray.Pans.Where(x => x.ActionState == PanState.Actionstate.Testing).ToList();

                        if (current.Count != 0)
                        {
                            foreach (var panState in current)
                            {
                                // TrayNumber is 1-based; it is used as a 1-based index into
                                // PreWeighPans here.
                                panState.ActionState = _transducerNode.PreWeigh.PreWeighPans[panState.TrayNumber - 1].Available
                                    ? PanState.Actionstate.Available
                                    : PanState.Actionstate.Disabled;
                            }
                        }

                        if (_transducerNode.PreWeigh.CurrentPanPreWeighing != 0)
                        {
                            TrayProgressControl.Tray.Pans[_transducerNode.PreWeigh.CurrentPanPreWeighing - 1].SelectedState =
                                PanState.Selectedstate.Unselected;

                            TrayProgressControl.Tray.Pans[_transducerNode.PreWeigh.CurrentPanPreWeighing - 1].ActionState =
                                PanState.Actionstate.Testing;
                        }
                    }
                }));


                // If the screen opens while a run is active, the current pan is marked at once
                // rather than waiting for the next change event.
                var currentPan = _transducerNode.PreWeigh.CurrentPanPreWeighing;
                //If we are already running then update the progress display.
                if (_transducerNode.PreWeigh.PreWeighActive)
                {
                    if (currentPan != 0)
                    {
                        // The check keeps a pan that already shows Testing from being set again.
                        if (TrayProgressControl.Tray.Pans[currentPan - 1].ActionState != PanState.Actionstate.Testing)
                        {
                            TrayProgressControl.Tray.Pans[currentPan - 1].SelectedState = PanState.Selectedstate.Unselected;

                            TrayProgressControl.Tray.Pans[currentPan - 1].ActionState = PanState.Actionstate.Testing;
                        }
                    }
                }

                //Attach to property changed so we know to enabled/disable the Tray Control's button, through the Dispatcher as above
                Model.InstrumentService.PCU.PropertyChanged += (sender, args) => Dispatcher.BeginInvoke(new Action(() => PcuOnPropertyChanged(sender, args)));
                Model.InstrumentService.Cortex.PropertyChanged += (sender, args) => Dispatcher.BeginInvoke(new Action(() => CortexOnPropertyChanged(sender, args)));

                // Only with a transducer of this kind, which both of these read.
                OnTareSeqStateChanged();
                UpdateButtonState();
            }
        }

        /// <summary>
        /// The OnStartStopFromTray
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="EventArgs"/></param>
        private void OnStartStopFromTray(object sender, EventArgs e)
        {
            //  User wants to stop a testing sequence
            if (TrayProgressControl.Tray.ButtonState == TrayControl.StartButtonState.Stop)
            {
                // Stop is sent only while a run is active and the link is up; otherwise the press
                // does nothing.
                if (_transducerNode.PreWeigh.PreWeighActive && Model.InstrumentService.IsConnected)
                {
                    _transducerNode.PreWeigh.StopPreWeigh();
                }
            }
            else //  User wants to start a testing sequence
            {
                // The same readiness rules that grey out the button are checked again here,
                // because the state may change between the button update and the press.
                if (Model.InstrumentService.Cortex.InstrumentIsBusy ||
                    !Model.InstrumentService.PCU.IsOnline ||
                    Model.InstrumentService.PCU.HasActiveErrors)
                {
                    _applicationService.PostTAMessageBox(ThermalResources.Properties.Resources.InstrumentNotReadyTitle,
                        Model.InstrumentService.Cortex.ProgressMode.ToString(),
                        SystemWindowsForms.MessageBoxButtons.OK,
                        SystemWindowsForms.MessageBoxIcon.Warning,
                        ThermalResources.Properties.Resources.InstrumentNotReadyNote);

                    return;
                }

                if (Model.InstrumentService.IsConnected)
                {
                    _transducerNode.PreWeigh.StartPreWeigh();
                }
            }
        }

        /// <summary>
        /// The Tray_ItemCheckStateChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="TrayCheckChangedArgs"/></param>
        private void Tray_ItemCheckStateChanged(object sender, TrayCheckChangedArgs e)
        {
            // Tray events can come from the WinForms control; the work is queued on the dispatcher
            // so model and tray updates run on the UI thread.
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    //lets caclulate the estimated time
                    TrayProgressControl.Tray.TimeRemaining = TimeSpan.FromSeconds(TrayProgressControl.Tray.CheckedItems * EstmateCycleSeconds);

                    //We have change the state of one of the pans, update the PreWeighPans collection on the instrument with this information so the sequence knows to skip or not skip
                    var builder = new StringBuilder();
                    builder.Append("Selected Pre Weigh Pans changed, Selections: ");
                    foreach (var pan in _transducerNode.PreWeigh.PreWeighPans)
                    {
                        // Every pan is rewritten, so unchecked pans are cleared too; SelectedItems
                        // holds 0-based tray positions, hence the minus 1.
                        pan.IsSelected = TrayProgressControl.Tray.SelectedItems.Contains(pan.TrayNumber - 1);

                        if (pan.IsSelected)
                        {
                            builder.Append(pan.TrayNumber + ", ");
                        }
                    }
                    _notificationService.LogDebugMessage(builder.ToString());
                    // Progress of 100 or more is left from a finished run; it is reset so a new
                    // selection starts with an empty bar.
                    if (TrayProgressControl.Progress >= 100)
                    {
                        TrayProgressControl.Progress = 0;
                    }

                    UpdateButtonState();
                }));
        }

        private void TraySelectAllStateChanged(object sender)
        {
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    //update the IsSelected in the model from the tray, for checked and unchecked pans alike
                    foreach (var panItem in _transducerNode.PreWeigh.PreWeighPans)
                    {
                        // As in the single-item handler, every pan is rewritten, so unchecked pans
                        // are cleared too; SelectedItems holds 0-based tray positions.
                        panItem.IsSelected = TrayProgressControl.Tray.SelectedItems.Contains(panItem.TrayNumber - 1);
                    }

                    if (TrayProgressControl.Progress >= 100)
                    {
                        TrayProgressControl.Progress = 0;
                    }

                    UpdateButtonState();
                }));
        }


        /// <summary>
        /// The OnTareSeqStateChanged
        /// </summary>
        private void OnTareSeqStateChanged()
        {
            // Only starts progress; stopping is found by the timer tick when PreWeighActive turns
            // false.
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    if (_transducerNode.PreWeigh.PreWeighActive)
                    {
                        StartTrayControlProgress();
                    }
                }));
        }

        /// <summary>
        /// The runTimerUpdate_Tick
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="EventArgs"/></param>
        private void runTimerUpdate_Tick(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    if (_transducerNode.PreWeigh.PreWeighActive)
                    {
                        // The timer is stopped while this tick runs and restarted at the end, so
                        // queued dispatcher work cannot stack up ticks.
                        _runTimerUpdate.Stop();
                        // Marks that a run was seen, so the clean-up branch below runs once on the
                        // first tick after the run ends and not on every idle tick.
                        _tickedOnce = true;
                        TrayProgressControl.Tray.ButtonState = TrayControl.StartButtonState.Stop;
                        var pan = _transducerNode.PreWeigh.CurrentPanPreWeighing;

                        // Outside 1..25 the current pan is not yet known; the timer is restarted
                        // without touching progress so the next tick tries again.
                        if (pan < 1 || pan > 25)
                        {
                            _runTimerUpdate.Start();
                            return;
                        }

                        //update the time left.
                        if (_timeToComplete > DateTime.Now)
                        {
                            TrayProgressControl.Tray.TimeRemaining = _timeToComplete - DateTime.Now;
                        }
                        else
                        {
                            // Once the estimate runs out, the finish time is moved 20 s ahead on
                            // each tick, so the time left stops falling and the percentage creeps
                            // towards the cap instead of going past 100.
                            _timeToComplete = DateTime.Now.AddSeconds(20);
                        }

                        // Progress is elapsed over planned time, capped at 99 so the bar never
                        // shows done while the run is active. Example: started 100 s ago with 320
                        // s planned gives 31. The divisor cannot be zero here because
                        // _timeToComplete is pushed 20 s ahead whenever it is reached, but only
                        // for ticks that pass the pan range check.
                        TrayProgressControl.Progress =
                            (int)Math.Min(99, (DateTime.Now.Ticks - _timeStarted.Ticks) * 100 / (_timeToComplete.Ticks - _timeStarted.Ticks));

                        TrayProgressControl.Refresh();

                        _runTimerUpdate.Start();
                    }
                    else
                    {
                        //we have once been running, so clean up and reset to stopped.
                        if (_tickedOnce)
                        {
                            _runTimerUpdate.Stop();
                            // Clearing the tray selection raises the tray's selection events,
                            // which write the cleared choices back to the instrument's pan list.
                            TrayProgressControl.Tray.SelectAll(false);
                            TrayProgressControl.Tray.ButtonState = TrayControl.StartButtonState.None;
                            // Any value of 100 or more is treated as finished; the selection
                            // handlers reset it to 0 when the user picks pans again.
                            TrayProgressControl.Progress = 500;
                            TrayProgressControl.Tray.TimeRemaining = TimeSpan.FromSeconds(0);
                            foreach (var pan in _transducerNode.PreWeigh.PreWeighPans)
                            {
                                //Only remove the tit indicator if we didn't pass
                                if (TrayProgressControl.Tray.Pans[pan.TrayNumber - 1].ActionState != PanState.Actionstate.Passed)
                                {
                                    // Pans marked Passed keep their mark so the user can see which
                                    // pans were weighed; all others go back to Available or
                                    // Disabled from the instrument.
                                    TrayProgressControl.Tray.Pans[pan.TrayNumber - 1].ActionState = pan.Available
                                        ? PanState.Actionstate.Available
                                        : PanState.Actionstate.Disabled;
                                }
                            }
                            TrayProgressControl.Refresh();
                            _tickedOnce = false;
                        }
                    }
                }));
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Defines the _tgaInstrument
        /// </summary>
        InstrumentMercuryTga.TGAInstrument _tgaInstrument;

        /// <summary>
        /// Gets or sets the TgaInstrument
        /// </summary>
        public InstrumentMercuryTga.TGAInstrument TgaInstrument
        {
            get => _tgaInstrument;
            set
            {
                _tgaInstrument = value;
                RaisePropertyChanged(nameof(TgaInstrument));
            }
        }

        /// <summary>
        /// Defines the _trayProgressControl
        /// </summary>
        private ProgressTrayControl _trayProgressControl = null;

        /// <summary>
        /// Gets or sets the TrayProgressControl
        /// </summary>
        public ProgressTrayControl TrayProgressControl
        {
            get => _trayProgressControl;
            set
            {
                _trayProgressControl = value;
                RaisePropertyChanged(nameof(TrayProgressControl));
            }
        }


        #endregion Properties

        #region Methods

        /// <summary>
        /// The VisibleChanged
        /// </summary>
        /// <param name="visible">The visible<see cref="bool"/></param>
        public void VisibleChanged(bool visible)
        {
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    // If we are not connected to the MercuryIF program and we are not using the simulation mode we do not want to access the
                    // transducer node and try to get the Pre-Weigh pans. We will simply exit this function early and just go about our business
                    // The same holds when the instrument has no transducer of this kind.
                    if (_transducerNode == null || !Model.InstrumentService.IsConnected && _applicationService.UserLevel != InstrumentSupport.ApplicationUserLevel.Simulation)
                    {
                        return;
                    }

                    if (visible)
                    {
                        // TrayNumber 0 would give index -1 into Pans below, so the whole update is
                        // dropped and an error logged.
                        if (_transducerNode.PreWeigh.PreWeighPans.Any(x => x.TrayNumber == 0))
                        {
                            _notificationService.LogErrorMessage(9999,
                                "CANNOT UPDATE THE TARE UI: FOUND A PAN WITH THE NUMBER 0!", true);
                            return;
                        }
                        
                        foreach (var pan in _transducerNode.PreWeigh.PreWeighPans)
                        {
                            //Only adjust pans that aren't being pre weighed
                            if (_transducerNode.PreWeigh.CurrentPanPreWeighing != pan.TrayNumber)
                            {
                                TrayProgressControl.Tray.Pans[pan.TrayNumber - 1].ActionState = pan.Available ? PanState.Actionstate.Available : PanState.Actionstate.Disabled;
                            }

                        }

                        OnTareSeqStateChanged();
                        UpdateButtonState();
                    }
                }));
        }

        /// <summary>
        /// Gets or sets the ClearAllPreWeighCommand
        /// </summary>
        public ICommand ClearAllPreWeighCommand { get; set; }

        /// <summary>
        /// The StartTrayControlProgress
        /// </summary>
        private void StartTrayControlProgress()
        {
            // The timer is made once and reused, so starting again does not add a second Tick
            // handler.
            if (_runTimerUpdate == null)
            {
                //kick off the timer event to update the UI controls
                _runTimerUpdate = new WinForms.Timer();
                _runTimerUpdate.Tick += runTimerUpdate_Tick;
                _runTimerUpdate.Interval = 1000;
            }

            _timeStarted = DateTime.Now;
            // The plan is the number of checked pans times EstmateCycleSeconds, e.g. 2 pans give
            // 320 s. With no pans checked the plan equals the start time, which the tick handler
            // moves 20 s on before it divides.
            _timeToComplete = _timeStarted.AddSeconds(TrayProgressControl.Tray.CheckedItems * EstmateCycleSeconds);

            _runTimerUpdate.Start();
            TrayProgressControl.Tray.ButtonState = TrayControl.StartButtonState.Stop;
        }

        /// <summary>
        /// The CortexOnPropertyChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="propertyChangedEventArgs">The propertyChangedEventArgs<see cref="PropertyChangedEventArgs"/></param>
        private void CortexOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "InstrumentIsBusy")
            {
                // The busy flag goes to the tray and then the button is worked out again.
                TrayProgressControl.Tray.InstrumentIsBusy = Model.InstrumentService.Cortex.InstrumentIsBusy;
                UpdateButtonState();
            }
        }

        /// <summary>
        /// The PcuOnPropertyChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="propertyChangedEventArgs">The propertyChangedEventArgs<see cref="PropertyChangedEventArgs"/></param>
        private void PcuOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "IsOnline" || propertyChangedEventArgs.PropertyName == "HasActiveErrors")
            {
                UpdateButtonState();
            }
        }

        /// <summary>
        /// The UpdateButtonState
        /// </summary>
        private void UpdateButtonState()
        {
            //If you cannot tare set ButtonState to Disable
            if (!Model.InstrumentService.CanTare)
            {
                // CanTare takes priority over the progress mode and selection checks.
                TrayProgressControl.Tray.ButtonState = TrayControl.StartButtonState.Disable;
                return;
            }

            if (Model.InstrumentService.Cortex.ProgressMode.isSet(InstrumentSupport.MercuryProgressModeEnum.None))
            {
                // When idle, Start needs at least one selected pan; with none the button is
                // hidden.
                TrayProgressControl.Tray.ButtonState = _transducerNode.PreWeigh.PreWeighPans.Any(x => x.IsSelected) ? TrayControl.StartButtonState.Start : TrayControl.StartButtonState.None;
            }
            else if (Model.InstrumentService.Cortex.ProgressMode.isSet(InstrumentSupport.MercuryProgressModeEnum.TestSequenceRunning))
            {
                TrayProgressControl.Tray.ButtonState = TrayControl.StartButtonState.Stop;
            }
            else
            {
                // In any other mode a selection shows a disabled button rather than Start.
                TrayProgressControl.Tray.ButtonState = _transducerNode.PreWeigh.PreWeighPans.Any(x => x.IsSelected) ? TrayControl.StartButtonState.Disable : TrayControl.StartButtonState.None;
            }
        }

        #endregion Methods
    }
}
