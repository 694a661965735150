/*
 * Drives a tray control where the user picks sample pans, starts or stops a tare run on the
 * instrument, and watches per-pan state and an estimated progress bar. Tray events copy the user's
 * selection into the transducer's tare items and apply it. Instrument PropertyChanged and
 * TareItemChanged events flow the other way, repainting pans and the start/stop button. Those
 * instrument events are handled on Task.Factory worker tasks, so most tray work is queued through
 * Dispatcher.BeginInvoke. While the tare sequence is in progress, a one-second timer polls the
 * transducer to track the pan being tared; its first tick after the run ends resets the tray.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Forms;
using CalroVex.InstrumentMercury;
using CalroVex.InstrumentMercuryTypes.Statuses;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonViewModels.ViewModel;
using CalroVex.MercuryCommonViewModels.WinFormControlsFromDiscovery;
using CalroVex.PrismUtility;
using CalroVex.MercuryCommonApplicationService;
using MercuryTareState = CalroVex.InstrumentSupport.MercuryTareState;
using CalroVex.InstrumentMercuryTga;
using CalroVex.InstrumentMercuryTga.Nodes;

namespace CalroVex.MercuryTgaViewModels.ViewModels
{
    internal class TGATareViewModel : TrayConfigViewModel, ITGATareViewModel
    {
        #region Fields

        private INotificationService _notificationService;
        private IApplicationService _applicationService;
        /// <summary>
        /// Estimated seconds per selected pan. Remaining time is CheckedItems times this, so 3
        /// checked pans show 480 seconds.
        /// </summary>
        private const int EstmateCycleSeconds = 160;

        private Timer _runTimerUpdate;
        /// <summary>
        /// Set on the first tick that sees a run in progress. It lets the end-of-run branch of the
        /// tick handler run once, and is cleared there.
        /// </summary>
        private bool _tickedOnce = false;

        /// <summary>
        /// One-based tray location of the pan tared on the previous tick; 0 means none remembered
        /// yet.
        /// </summary>
        private int _lastTaredPan = 0;

        /// <summary>
        /// Start and expected end of the current run. Both stay MaxValue until
        /// StartTrayControlProgress sets them.
        /// </summary>
        private DateTime _timeStarted = DateTime.MaxValue;
        private DateTime _timeToComplete = DateTime.MaxValue;

        private TGAInstrument _tgaInstrument;
        private ProgressTrayControl _trayProgressControl;

        #endregion
        #region Constructors

        /// <summary>
        /// Builds the tray from the current tare items and subscribes to tray and instrument
        /// events. It then calls OnTareSeqStateChanged so that a tare already running when this is
        /// created still starts the progress timer.
        /// </summary>
        public TGATareViewModel()
        {
            // Null when the instrument service is not a TGAInstrument; OnClearAllTareCommand
            // checks for that.
            TgaInstrument = Model.InstrumentService as TGAInstrument;

            TrayProgressControl = new ProgressTrayControl { BackColor = System.Drawing.Color.Transparent, Progress = 0 };

            foreach (MercuryTareStatusItem tarestatItem in Model.InstrumentService.Transducer.TareItems)
            {
                SetTrayControlPanState(tarestatItem);

                // Here the pan index comes from the item's position in TareItems, whereas the
                // other methods use TrayLocation minus one.
                if (tarestatItem.SelectForTare)
                    TrayProgressControl.Tray.Pans[Model.InstrumentService.Transducer.TareItems.IndexOf(tarestatItem)].SelectedState = PanState.Selectedstate.Enabled;
            }

            TrayProgressControl.Tray.CenterButtonPressed += OnStartStopFromTray;
            TrayProgressControl.Tray.ItemCheckStateChanged += Tray_ItemCheckStateChanged;
            TrayProgressControl.Tray.SelectAllStateChanged += TraySelectAllStateChanged;

            _notificationService = Resolve<INotificationService>();
            _applicationService = Resolve<IApplicationService>();

            // Runs on a worker task. Work that touches the tray is marshalled back through
            // Dispatcher.BeginInvoke inside the called methods.
            Model.InstrumentService.Transducer.PropertyChanged += (sender, args) => Task.Factory.StartNew(() =>
                {
                    if (args.PropertyName == "TareSequenceState")
                        OnTareSeqStateChanged();
                });

            Model.InstrumentService.Transducer.TareItemChanged += (sender, args) => Task.Factory.StartNew(() =>
                {
                    var statitem = (MercuryTareStatusItem)sender;

                    SetTraySelection(statitem);
                    SetTrayControlPanState(statitem);

                    // Refresh is queued to the dispatcher as well, because this lambda runs off
                    // the UI thread.
                    Dispatcher.BeginInvoke((Action)(() => TrayProgressControl.Refresh()));
                });

            Model.InstrumentService.PCU.PropertyChanged += PcuOnPropertyChanged;
            Model.InstrumentService.Cortex.PropertyChanged += CortexOnPropertyChanged;

            ClearAllTareCommand = new StrongDelegateCommand<object>(OnClearAllTareCommand, CanClearAll);

            OnTareSeqStateChanged();
            UpdateButtonState();
        }

        /// <summary>
        /// Mirrors the Cortex busy flag onto the tray and recomputes the start/stop button.
        /// </summary>
        private void CortexOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (propertyChangedEventArgs.PropertyName == "InstrumentIsBusy")
                {
                    TrayProgressControl.Tray.InstrumentIsBusy = Model.InstrumentService.Cortex.InstrumentIsBusy;
                    UpdateButtonState();
                }
            }));
        }

        /// <summary>
        /// Recomputes the start/stop button when the PCU's online or active-error flags change;
        /// other PCU properties are ignored.
        /// </summary>
        private void PcuOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (propertyChangedEventArgs.PropertyName == "IsOnline" ||
                    propertyChangedEventArgs.PropertyName == "HasActiveErrors")
                    UpdateButtonState();
            }));
        }

        /// <summary>
        /// Button mapping, in order of precedence. If CanTare is false, the button shows
        /// MoveToTareEnabled. If the TareInProgress mode bit is set, it shows StartTareEnabled when
        /// any item is selected, otherwise Disabled. If the Disabled mode bit is set, it shows
        /// StopTareEnabled. In every other case it shows MoveToTareEnabled when any item is
        /// selected, otherwise Disabled.
        /// </summary>
        private void UpdateButtonState()
        {
            if (!Model.InstrumentService.CanTare)
                TrayProgressControl.Tray.ButtonState = TrayControl.StartButtonState.MoveToTareEnabled;

            else
            if (Model.InstrumentService.Cortex.ProgressMode.isSet(MercuryProgressModeEnum.TareInProgress))
                TrayProgressControl.Tray.ButtonState = Model.InstrumentService.Transducer.TareItems.Any(x => x.SelectForTare) ? TrayControl.StartButtonState.StartTareEnabled : TrayControl.StartButtonState.Disabled;

            else
            if (Model.InstrumentService.Cortex.ProgressMode.isSet(MercuryProgressModeEnum.Disabled))
                TrayProgressControl.Tray.ButtonState = TrayControl.StartButtonState.StopTareEnabled;

            else
                TrayProgressControl.Tray.ButtonState = Model.InstrumentService.Transducer.TareItems.Any(x => x.SelectForTare) ? TrayControl.StartButtonState.MoveToTareEnabled : TrayControl.StartButtonState.Disabled;
        }

        /// <summary>
        /// Syncs one pan's check mark with its SelectForTare flag and recomputes the time estimate
        /// from the tray's checked count. TrayLocation is one-based and Pans is indexed from zero,
        /// so location 1 is Pans[0].
        /// </summary>
        private void SetTraySelection(MercuryTareStatusItem pan)
        {
            Dispatcher.BeginInvoke((Action) (() =>
            {
                TrayProgressControl.Tray.Pans[(int)pan.TrayLocation - 1].SelectedState = pan.SelectForTare
                    ? PanState.Selectedstate.Enabled
                    : PanState.Selectedstate.Disabled;

                TrayProgressControl.Tray.TimeRemaining = TimeSpan.FromSeconds(TrayProgressControl.Tray.CheckedItems * EstmateCycleSeconds);
            }));

        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// The action depends on the button state last set by UpdateButtonState or the timer.
        /// MoveToTareEnabled does nothing here, and StopTareEnabled stops a running tare. Any other
        /// state applies the selection and starts a tare.
        /// </summary>
        private void OnStartStopFromTray(object sender, EventArgs e)
        {
            if (TrayProgressControl.Tray.ButtonState == TrayControl.StartButtonState.MoveToTareEnabled)
                return;

            if (TrayProgressControl.Tray.ButtonState == TrayControl.StartButtonState.StopTareEnabled)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    // The stop acts only if the transducer still reports a run; otherwise the
                    // click has no effect.
                    if (Model.InstrumentService.Transducer.TareSequenceState == MercuryTareSequenceState.TareInProgress)
                    {
                        // stop the tare - if this was called while instrument connected
                        if (Model.InstrumentService.IsConnected)
                            Model.InstrumentService.Transducer.StopTareCalibration();

                        // reset everything
                        foreach (MercuryTareStatusItem statusItem in Model.InstrumentService.Transducer.TareItems)
                        {
                            // Every pan is unchecked, and then its action icon is rebuilt from its
                            // tare state.
                            TrayProgressControl.Tray.Pans[(int)statusItem.TrayLocation - 1].SelectedState = PanState.Selectedstate.Disabled;
                            SetTrayControlPanState(statusItem);
                        }
                    }
                }));

                return;
            }

            // we select the not in sync items as auto tare cycle
            Model.InstrumentService.Transducer.ApplyTrayConfiguration();

            // Without a connection the configuration is still applied, but no calibration is
            // started.
            if (Model.InstrumentService.IsConnected)
                Model.InstrumentService.Transducer.StartTareCalibration();
        }

        private void Tray_ItemCheckStateChanged(object sender, TrayCheckChangedArgs e)
        {
            Dispatcher.BeginInvoke(new MethodInvoker(
                () =>
                {
                    // update time first to hold off other events from triggering a timer restart
                    TrayProgressControl.Tray.TimeRemaining = TimeSpan.FromSeconds(TrayProgressControl.Tray.CheckedItems * EstmateCycleSeconds);

                    // SelectedItems holds zero-based pan indexes, so each item is matched by
                    // TrayLocation minus one.
                    foreach (MercuryTareStatusItem statusItem in Model.InstrumentService.Transducer.TareItems)
                        statusItem.SelectForTare = TrayProgressControl.Tray.SelectedItems.Contains((int)statusItem.TrayLocation - 1);
                    // we select the not in sync items as auto tare cycle
                    Model.InstrumentService.Transducer.ApplyTrayConfiguration();

                    // A finished run leaves Progress at 500, so the first selection change
                    // afterwards puts the bar back to 0.
                    if (TrayProgressControl.Progress >= 100)
                    {
                        TrayProgressControl.Progress = 0;
                    }

                    UpdateButtonState();

                }));
        }
        /// <summary>
        /// Same sequence as the single-item handler, for select-all changes. The selection is read
        /// once into sel before the loop.
        /// </summary>
        private void TraySelectAllStateChanged(object sender)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // update time first to hold off other events from triggering a timer restart
                TrayProgressControl.Tray.TimeRemaining = TimeSpan.FromSeconds(TrayProgressControl.Tray.CheckedItems * EstmateCycleSeconds);

                var sel = TrayProgressControl.Tray.SelectedItems;
                foreach (MercuryTareStatusItem statusItem in Model.InstrumentService.Transducer.TareItems)
                    statusItem.SelectForTare = sel.Contains((int)statusItem.TrayLocation - 1);

                Model.InstrumentService.Transducer.ApplyTrayConfiguration();

                if (TrayProgressControl.Progress >= 100)
                {
                    TrayProgressControl.Progress = 0;
                }

                UpdateButtonState();
            }));
        }

        /// <summary>
        /// Starts progress tracking only when a tare is in progress and the autosampler option is
        /// Tare. Other sequence changes are left to the timer to notice.
        /// </summary>
        private void OnTareSeqStateChanged()
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (Model.InstrumentService.Transducer.TareSequenceState == MercuryTareSequenceState.TareInProgress &&
                    ((ITGAASNode)Model.InstrumentService.PCU).SelectedAutoSamplerOption == TGAAutoSamplerOption.Tare)
                {
                    StartTrayControlProgress();
                }
            }));
        }

        // Fires off every second we are tracking this process
        private void runTimerUpdate_Tick(object sender, EventArgs e)
        {
            // Queued to the dispatcher, so the tick's body runs after any tray updates already
            // queued.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (Model.InstrumentService.Transducer.TareSequenceState == MercuryTareSequenceState.TareInProgress)
                {
                    // The timer is stopped while the tick works and restarted at the end, so no
                    // further ticks are raised until this one finishes. It is restarted only while
                    // a run is in progress.
                    _runTimerUpdate.Stop();

                    _tickedOnce = true;

                    TrayProgressControl.Tray.ButtonState = TrayControl.StartButtonState.StopTareEnabled;

                    // CurrentSamplePanTaring may be null between pans; that case maps to 0.
                    int pan = (int)(Model.InstrumentService.Transducer.CurrentSamplePanTaring?.TrayLocation ?? 0);

                    // Zero, or no pan reported, means no pan is being tared right now. It is also
                    // the "nothing remembered yet" value of _lastTaredPan.
                    if (pan != 0)
                    {
                        // remember last pan for deselect
                        if (_lastTaredPan == 0)
                            // first tick of a run
                            _lastTaredPan = pan;

                        // When the tared pan changes, the previous pan is unchecked and repainted
                        // from its new tare state. TareItems is indexed by location minus one
                        // here, which relies on the items being in tray order.
                        if (_lastTaredPan != pan)
                        {
                            TrayProgressControl.Tray.Pans[_lastTaredPan - 1].SelectedState = PanState.Selectedstate.Disabled;
                            SetTrayControlPanState(Model.InstrumentService.Transducer.TareItems[_lastTaredPan - 1]);

                            _lastTaredPan = pan;
                        }

                        SetTrayControlPanState(Model.InstrumentService.Transducer.TareItems[pan - 1]);
                    }

                    // Once the estimate runs out, the end is pushed 20 seconds past now. As a
                    // result, the shown remaining time hovers just under 20 seconds while the run
                    // continues.
                    if (_timeToComplete > DateTime.Now)
                        TrayProgressControl.Tray.TimeRemaining = _timeToComplete - DateTime.Now;
                    else
                        _timeToComplete = DateTime.Now.AddSeconds(20);

                    // Elapsed share of the expected span, capped at 99 so that only the end-of-run
                    // branch shows completion. Example: start T, end T+480 s and now T+120 s give
                    // 120*100/480 = 25. After the branch above, the end always lies after now and
                    // hence after the start, so the divisor stays positive.
                    TrayProgressControl.Progress = (int)Math.Min(99, (DateTime.Now.Ticks - _timeStarted.Ticks) * 100 /
                                                                     (_timeToComplete.Ticks - _timeStarted.Ticks));

                    TrayProgressControl.Refresh();
                    _runTimerUpdate.Start();
                }
                else if (_tickedOnce)
                {
                    // First tick after a run ends. It unchecks all pans, disables the button, and
                    // rereads the tare items so each pan shows its final state.
                    _runTimerUpdate.Stop();

                    TrayProgressControl.Tray.SelectAll(false, false);
                    TrayProgressControl.Tray.ButtonState = TrayControl.StartButtonState.Disabled;
                    // 500 is above the 100 that the selection handlers test for, so the next
                    // selection resets the bar.
                    TrayProgressControl.Progress = 500;
                    TrayProgressControl.Tray.TimeRemaining = TimeSpan.FromSeconds(0);

                    Model.InstrumentService.Transducer.RefreshTareItems();
                    foreach (MercuryTareStatusItem statusItem in Model.InstrumentService.Transducer.TareItems )
                    {
                        SetTrayControlPanState(statusItem);
                    }

                    TrayProgressControl.Refresh();
                    // Clearing the flag makes later ticks outside a run do nothing until a new run
                    // ticks again; the next run's first tick starts with no pan remembered.
                    _tickedOnce = false;
                    // Cleared so the next run's first in-progress tick starts with no pan
                    // remembered.
                    _lastTaredPan = 0;
                }

            }));
        }
        #endregion

        #region Implementation of ITGATareViewModel

        public TGAInstrument TgaInstrument
        {
            get { return _tgaInstrument; }
            set
            {
                _tgaInstrument = value;
                RaisePropertyChanged("TgaInstrument");
            }
        }

        public ProgressTrayControl TrayProgressControl
        {
            get { return _trayProgressControl; }
            set
            {
                _trayProgressControl = value;
                RaisePropertyChanged("TrayProgressControl");
            }
        }

        /// <summary>
        /// Recomputes the button when the view becomes visible; hiding it changes nothing.
        /// </summary>
        public void VisibleChanged(bool visible)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (visible)
                {
                    UpdateButtonState();
                }
            }));
        }

        public ICommand ClearAllTareCommand { get; set; }

        /// <summary>
        /// Creates the one-second timer on first use and reuses it afterwards. Each call resets the
        /// start and the expected end from the checked pan count; for example, 2 pans give 320
        /// seconds.
        /// </summary>
        private void StartTrayControlProgress()
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (_runTimerUpdate == null)
                {
                    _runTimerUpdate = new Timer();
                    _runTimerUpdate.Tick += runTimerUpdate_Tick;
                    _runTimerUpdate.Interval = 1000;
                }

                _timeStarted = DateTime.Now;
                _timeToComplete = _timeStarted.AddSeconds(TrayProgressControl.Tray.CheckedItems * EstmateCycleSeconds);

                _runTimerUpdate.Start();

                TrayProgressControl.Tray.ButtonState = TrayControl.StartButtonState.StopTareEnabled;
            }));
        }

        /// <summary>
        /// Clears tares on the instrument, rereads the items and repaints every pan. Does nothing
        /// when the service is not a TGAInstrument.
        /// </summary>
        private void OnClearAllTareCommand(object arg)
        {
            if (TgaInstrument != null)
            {
                TgaInstrument.Transducer.ClearTares();

                TgaInstrument.Transducer.RefreshTareItems();

                foreach (MercuryTareStatusItem statusItem in Model.InstrumentService.Transducer.TareItems)
                    SetTrayControlPanState(statusItem);

                TrayProgressControl.Refresh();
            }
        }

        /// <summary>
        /// Enables the command only while the Cortex reports the instrument as not busy.
        /// </summary>
        private bool CanClearAll(object arg)
        {
            return !TgaInstrument.Cortex.InstrumentIsBusy;
        }

        /// <summary>
        /// Repaints one pan's action icon. A pan being tared right now shows Taring whatever its
        /// stored tare state. Otherwise the state maps as below, and tare states not listed leave
        /// the pan unchanged.
        /// </summary>
        private void SetTrayControlPanState(MercuryTareStatusItem pan)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // see if we are currently taring
                MercuryTareStatusItem currentTaringOverride = Model.InstrumentService.Transducer.CurrentSamplePanTaring;

                if (currentTaringOverride != null && Model.InstrumentService.Transducer.TareSequenceState == MercuryTareSequenceState.TareInProgress)
                {
                    if (currentTaringOverride.TrayLocation == pan.TrayLocation)
                    {
                        TrayProgressControl.Tray.Pans[(int)pan.TrayLocation - 1].ActionState = PanState.Actionstate.Taring;
                        return;
                    }
                }

                switch (pan.TareState)
                {
                    case MercuryTareState.None:
                    case MercuryTareState.InvalidCancelled:
                        TrayProgressControl.Tray.Pans[(int)pan.TrayLocation - 1].ActionState = PanState.Actionstate.None;
                        break;
                    case MercuryTareState.InvalidError:
                        TrayProgressControl.Tray.Pans[(int)pan.TrayLocation - 1].ActionState = PanState.Actionstate.InvalidError;
                        break;
                    // An incomplete tare is shown the same way as one in progress.
                    case MercuryTareState.InvalidIncomplete:
                        TrayProgressControl.Tray.Pans[(int)pan.TrayLocation - 1].ActionState = PanState.Actionstate.Taring;
                        break;
                    case MercuryTareState.InvalidNoTare:
                        TrayProgressControl.Tray.Pans[(int)pan.TrayLocation - 1].ActionState = PanState.Actionstate.Complete;
                        break;
                    // A valid tare also unchecks the pan on the tray.
                    case MercuryTareState.Valid:
                        TrayProgressControl.Tray.Pans[(int)pan.TrayLocation - 1].ActionState = PanState.Actionstate.None;
                        TrayProgressControl.Tray.Pans[(int)pan.TrayLocation - 1].SelectedState = PanState.Selectedstate.Disabled;
                        break;
                }
            }));
        }
        #endregion

    }
}
