/*
 * A view model for a TGA instrument service page that keeps several calibrations in pairs. One
 * copy is what was read from the instrument; the other is an editable copy that the page sends
 * back. The constructor resolves services and wires the commands. If the Cortex node is online, it
 * reads the current Cortex, PCU and Transducer calibrations and seeds the editable copies from
 * them. Cortex and Transducer property changes are handled on background tasks that re-read
 * calibrations and re-evaluate which commands are enabled. Apply handlers send the editable copy
 * and report through a message box or the debug log; get handlers call Cortex.Init and re-read.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CalroVex.InstrumentMercuryTga.Nodes;
using CalroVex.InstrumentMercuryTga.Nodes.Transducer;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.CORTEX;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.PCU.AutoSamplerAndFurnaceCommands;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.Transducer;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryDeviceSupport;
using CalroVex.PrismUtility;
using CalroVex.SystemWindowsForms;

namespace CalroVex.MercuryTgaViewModels.ViewModels
{
    /// <summary>
    /// Model comes from the base class as the instrument, and every member here reaches the
    /// hardware through its Cortex, PCU and Transducer nodes.
    /// </summary>
    public class TgaServicePageViewModel : ViewModel<IMercuryInstrument>,
                                           ITgaServicePageViewModel
    {
        private readonly IApplicationService _applicationService;

        /// <summary>
        /// Editable Curie table for the Curie calibration command; it starts empty and gains rows
        /// only through OnAddRow, never from the instrument.
        /// </summary>
        private IMercuryCalibration _curieCalToSet;  
        private IMercuryCalibration _roomTemperature;
        /// <summary>
        /// Null whenever the PCU node does not implement ITGAASNode, because it is assigned with an
        /// as-cast.
        /// </summary>
        private readonly ITGAASNode _tgaAutoNode;
        private readonly INotificationService _notificationService;
        /// <summary>
        /// Pan punch pair: the first is reread after each successful send, the second is the clone
        /// the page edits.
        /// </summary>
        private MercuryResponse     _panPunchCalibrationOnInstrument;
        private MercuryResponse     _panPunchCalibrationToSend;
        private IMercuryCalibration _roomTemperatureOnInstrument;

        public TgaServicePageViewModel()
        {           
            _tgaAutoNode = Model.PCU as ITGAASNode;


            _applicationService =
               Resolve<IApplicationService>();

            _notificationService = Resolve<INotificationService>();

            // Commands built with a predicate follow it; the others are always enabled. Only
            // ApplyCurieCalibration and ApplyRoomTemp are re-evaluated later, in
            // AssertCanExecuteChanges.
            ApplyCurieCalibration = new StrongDelegateCommand<object>(OnApplyTempCal, CanApplyTempCal);
            GetCurieCalibration = new StrongDelegateCommand<object>(OnGetTempCal, CanGetTempCal);
            ApplyDtaCalibration = new StrongDelegateCommand<object>(OnApplyDta, CanApplyDta);
            GetDtaCalibration = new StrongDelegateCommand<object>(OnGetDta);            
            AddCurieCalibrationRow = new StrongDelegateCommand<object>(OnAddRow);
            ApplyRoomTemp = new StrongDelegateCommand<object>(OnApplyRoomTemp, CanApplyRoomTemp);
            ApplyMagnetCal = new StrongDelegateCommand<object>(OnApplyMagnetCal);
            ApplyPanPunchCal = new StrongDelegateCommand<object>(OnApplyPanPunchCal);
            ResetFurnaceTime = new StrongDelegateCommand<object>(OnResetFurnaceTime);
            ViewLoaded = new StrongDelegateCommand<object>(OnViewLoaded);
            RefreshTime = new StrongDelegateCommand<object>(OnRefreshFurnaceTime);

            // CurieCalOnInstrument has no backing field, so raising it makes bound views call the
            // getter and read the Cortex again.
            if(Model.Cortex.IsOnline)
            {
                RaisePropertyChanged("CurieCalOnInstrument");
            }


            CurieCalToSet =
                new TGACmdGetTemperatureCalibrationResponse();

            if(Model.Cortex.IsOnline)
            {
                InstrumentSerialNumber = Model.Cortex.SerialNumber;
                RoomTemperatureOnInstrument = Model.Cortex.GetCalibration(CalibrationTypes.RoomTemperatureCal);

             // A direct cast, so a stored calibration of another type throws here, while a null
             // result passes through to the check below.
             var tgaCalibrationResponse = (TGACmdGetDtaCalibrationResponse)Model.Cortex.GetCalibration(CalibrationTypes.DtaBaseLine9);

                if(tgaCalibrationResponse != null)
                {
                    DtaCalOnInstrument = (TGACmdGetDtaCalibrationResponse)tgaCalibrationResponse.Clone();
                }

                if(Model.PCU.IsOnline)
                {
                    // A PCU that is not a TGAPCUNode makes the as-cast null before the call.
                    PanPunchCalibrationOnInstrument =
                        (Model.PCU as TGAPCUNode).GetPanPunchCalibration();
                }


                if(Model.Transducer.IsOnline)
                {
                    // The magnet calibration is read only when the Transducer is online as well as
                    // the Cortex.
                    MagnetCalOnInstrument =
                        Model.Transducer.GetCalibration(CalibrationTypes.MagnetTempCal);
                }

            }

            // Defaults are assigned before the null checks below, so every editable copy is
            // non-null even when the instrument is offline.
            RoomTemperature = new TGACmdGetRoomTemperatureResponse();

            MagnetCalToSend = new TGATransducerGetMagnetCalResponse();
            PanPunchCalibrationToSend = new TGAPCUGetPanPunchCalResponse();

            DtaCalToSet = new TGACmdGetDtaCalibrationResponse();



            // Only Correct is carried over from the instrument; with nothing read it is 0.0, and
            // the other room temperature fields keep their defaults.
            if (RoomTemperatureOnInstrument == null)
            {
                RoomTemperature = new TGACmdGetRoomTemperatureResponse
                {
                    Correct = 0.0F
                };
            }
            else
            {
                (RoomTemperature as TGACmdGetRoomTemperatureResponse).Correct =
                    (RoomTemperatureOnInstrument as TGACmdGetRoomTemperatureResponse).Correct;
            }

            // Only the ADC offset and the factor are copied into the fresh magnet object, not the
            // whole instrument response.
            if (MagnetCalOnInstrument == null)
            {
                MagnetCalToSend = new TGATransducerGetMagnetCalResponse();
            }
            else
            {
                (MagnetCalToSend as TGATransducerGetMagnetCalResponse).MagnetTemperatureAdcOffset = (MagnetCalOnInstrument as TGATransducerGetMagnetCalResponse).MagnetTemperatureAdcOffset;
                (MagnetCalToSend as TGATransducerGetMagnetCalResponse).MagnetTemperatureFactor = (MagnetCalOnInstrument as TGATransducerGetMagnetCalResponse).MagnetTemperatureFactor;
            }

            // The editable pan punch is a copy, as the DTA baseline is, so edits to
            // PanPunchCalibrationToSend leave PanPunchCalibrationOnInstrument as read.
            if (PanPunchCalibrationOnInstrument != null)
            {
                PanPunchCalibrationToSend = (MercuryResponse)PanPunchCalibrationOnInstrument.Clone();
            }


            // Cloning keeps DtaCalToSet separate from DtaCalOnInstrument, so page edits and later
            // rereads do not share one object.
            if (DtaCalOnInstrument != null)
            {
                DtaCalToSet = (TGACmdGetDtaCalibrationResponse) DtaCalOnInstrument.Clone();
            }
            else
            {
                DtaCalToSet = new TGACmdGetDtaCalibrationResponse();
            }

            // Each Cortex change starts its own task, so the handler body runs off the raising
            // thread and several tasks may overlap in any order. Events are ignored until the
            // Cortex reports NodeInitialized.
            Model.Cortex.PropertyChanged+= (sender, args) => Task.Factory.StartNew(() =>
                                            {
                                                if (!Model.Cortex.NodeInitialized)
                                                    return;

                                                // NodeInitialized matches both this test and the
                                                // room temperature test below, so one initialisation
                                                // refreshes the Curie view and also rereads room
                                                // temperature.
                                                if (args.PropertyName == "Temperature" ||
                                                    args.PropertyName == "NodeInitialized")
                                                {
                                                    RaisePropertyChanged("CurieCalOnInstrument");
                                                }

                                                if (args.PropertyName == "IsOnline")
                                                {
                                                    // Both predicates depend on Cortex state, IsOnline
                                                    // for the Curie apply and ProcedureRunStatus for the
                                                    // room temperature apply, so these events
                                                    // re-evaluate them.
                                                    AssertCanExecuteChanges();
                                                }

                                                if (args.PropertyName == "ProcedureRunStatus")
                                                {
                                                    AssertCanExecuteChanges();
                                                }



                                                if (args.PropertyName == "RoomTemperature" || 
                                                    args.PropertyName == "NodeInitialized")
                                                {
                                                    // On a failed read RoomTemperatureOnInstrument keeps
                                                    // its last value. The editable RoomTemperature is
                                                    // never refreshed here; it is seeded only in the
                                                    // constructor.
                                                    var commandResult = Model.SendCommand(new TGACmdGetRoomTemperatureCommand());
                                                    
                                                    if(commandResult.Result == InstrumentCommandResult.Success)
                                                    {
                                                        RoomTemperatureOnInstrument = commandResult.Response as IMercuryCalibration;
                                                    }
                                                }
                                                 



                                                if(args.PropertyName == "SerialNumber")
                                                {
                                                    InstrumentSerialNumber = Model.Cortex.SerialNumber;
                                                }

                                            });






            // Unlike the Cortex handler this one has no NodeInitialized guard. It rereads the
            // magnet calibration on every MagnetTemperature change and updates only
            // MagnetCalOnInstrument, not MagnetCalToSend.
            Model.Transducer.PropertyChanged += (sender, args) => Task.Factory.StartNew(() =>
                {
                    if (args.PropertyName == "MagnetTemperature")
                    {
                        var commandResult = Model.SendCommand(new TGATransducerGetMagnetCalCommand());

                        if (commandResult.Result == InstrumentCommandResult.Success)
                        {
                            MagnetCalOnInstrument = commandResult.Response as IMercuryCalibration;
                        }
                    }
                });
        }

        /// <summary>
        /// Called from background tasks, so it passes the Dispatcher to the helper to re-evaluate
        /// CanExecute for the two commands whose predicates read changing Cortex state.
        /// </summary>
        private void AssertCanExecuteChanges()
        {
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(ApplyCurieCalibration, Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(ApplyRoomTemp, Dispatcher);
        }

        private bool CanApplyTempCal(object arg)
        {
            return (Model.Cortex.IsOnline);
        }

        /// <summary>
        /// Before sending, NumberOfPoints is set to the row count; for example, three rows added
        /// with OnAddRow send NumberOfPoints 3. A new GUID is also assigned on every apply.
        /// </summary>
        private void OnApplyTempCal(object obj)
        {


            _notificationService.LogDebugButtonPressMessage("Apply Temp Cal button pressed from service page", false, null);

            (CurieCalToSet as TGACmdGetTemperatureCalibrationResponse).NumberOfPoints =
                (UInt32)(CurieCalToSet as TGACmdGetTemperatureCalibrationResponse).TemperatureTableList.Count;

            (CurieCalToSet as TGACmdGetTemperatureCalibrationResponse).GUID = Guid.NewGuid();

            // The boolean result decides the message box; nothing here refreshes
            // CurieCalOnInstrument after a set.
            bool success = Model.Cortex.SetCalibration(CurieCalToSet, null);

            if (success == true)
            {
                _applicationService.PostTAMessageBox("Calibration Applied",
                    "Successfully Applied Curie Cal",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            else
            {
                _applicationService.PostTAMessageBox("Calibration Failed",
                    "Failed to apply Curie Cal",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning,
                                                    "Instrument set failed");
            }



        }


        /// <summary>
        /// Leaves CurieCalToSet untouched; the displayed instrument table changes only when a
        /// CurieCalOnInstrument change is raised, as the Cortex handler does.
        /// </summary>
        private void OnGetTempCal(object obj)
        {
            _notificationService.LogDebugButtonPressMessage("Get Temp Cal button pressed from service page", false, null);

            Model.Cortex.Init();
        }

        /// <summary>
        /// Each new row starts with Correct and Measured at 0.0, to be edited on the page before
        /// applying.
        /// </summary>
        private void OnAddRow(object arg)
        {
            TGATemperatureOffsetTable row =
                new TGATemperatureOffsetTable();

            row.Correct = 0.0F;
            row.Measured = 0.0F;

            (CurieCalToSet as TGACmdGetTemperatureCalibrationResponse).TemperatureTableList.Add(row);

            // Raised so that bindings on CurieCalToSet reread the table after the list grows.
            RaisePropertyChanged("CurieCalToSet");
        }

        /// <summary>
        /// Sends the RoomTemperature object itself, not a clone as OnApplyDta does, after stamping
        /// a new GUID and zeroing MeasuredLFATemperature.
        /// </summary>
        private void OnApplyRoomTemp(object arg)
        {
            _notificationService.LogDebugButtonPressMessage("Apply Room Temperature button pressed from service page", false, null);

            var command = RoomTemperature as TGACmdGetRoomTemperatureResponse;

            // Null when RoomTemperature is not a TGACmdGetRoomTemperatureResponse, which stops the
            // handler before anything is sent.
            if (command == null)
            {
                _applicationService.PostTAMessageBox(
                            "Failed",
                            "Failed to Create the Room Temperature command from the Room Temp Interface",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning );

                return;
            }

            command.GUID = Guid.NewGuid();
            command.MeasuredLFATemperature = 0.0f;


            bool success = Model.Cortex.SetCalibration(RoomTemperature, null);

            if (success)
            {
                _applicationService.PostTAMessageBox(
                            "Success",
                            "Successfully sent the RoomTemperature values to the instrument",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);

                // Logged only on success, using the object's ToString.
                _notificationService.LogDebugMessage("Room Temp sent to instrument: " + RoomTemperature?.ToString(), false, null);
            }
            else
            {
                _applicationService.PostTAMessageBox(
                            "Failed",
                            "Failed to send the RoomTemperature to the instrument",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);

            }


        }

        /// <summary>
        /// Enabled only while no procedure is running; the Cortex handler re-evaluates it when
        /// ProcedureRunStatus changes.
        /// </summary>
        private bool CanApplyRoomTemp(object arg)
        {
            return Model.Cortex.ProcedureRunStatus == MercuryProcedureRunStatus.IsRunningNot;
        }

        /// <summary>
        /// Always true, so getting the Curie calibration is never disabled.
        /// </summary>
        private bool CanGetTempCal(object obj)
        {
            return (true);
        }


        /// <summary>
        /// Success is silent and failure goes only to the debug log with no message box.
        /// MagnetCalOnInstrument is refreshed only by the Transducer MagnetTemperature handler.
        /// </summary>
        private void OnApplyMagnetCal(object obj)
        {
            if (!Model.Transducer.SetCalibration(MagnetCalToSend, null))
            {
                _notificationService.LogDebugMessage("Failed to Send the calibration to the instrument.  Check logs for more info.", true, null);
            }
        }

        /// <summary>
        /// Sent as a PCU command rather than through SetCalibration. On success the instrument copy
        /// is reread, while PanPunchCalibrationToSend keeps the values as edited.
        /// </summary>
        private void OnApplyPanPunchCal(object obj)
        {
            var commandResult = Model.SendCommand(new TGAPCUSetPanPunchCalCommand(PanPunchCalibrationToSend));

            if (commandResult.Result == InstrumentCommandResult.Success)
            {
                PanPunchCalibrationOnInstrument = (Model.PCU as TGAPCUNode).GetPanPunchCalibration();
            }
            else
            {
                _notificationService.LogDebugMessage("Failed to send the Pan Punch calibration to the instrument: " + commandResult.Result.ToString(), true, null);
            }
        }

        /// <summary>
        /// Requires the Transducer node to implement ITGATransducer, since it is reached with an
        /// as-cast.
        /// </summary>
        private void OnResetFurnaceTime(object obj)
        {
            (Model.Transducer as ITGATransducer).ResetFurnaceLifespan();
        }

        /// <summary>
        /// Loading the view and the RefreshTime command both ask the Transducer to refresh the
        /// furnace hours.
        /// </summary>
        private void OnViewLoaded(object obj)
        {
            (Model.Transducer as ITGATransducer).RefreshFurnaceHours();
        }

        private void OnRefreshFurnaceTime(object obj)
        {
            (Model.Transducer as ITGATransducer).RefreshFurnaceHours();
        }

        /// <summary>
        /// The GUID is stamped on DtaCalToSet before Clone is called, and the clone is what
        /// SetCalibration receives, not the object the page edits.
        /// </summary>
        private void OnApplyDta(object obj)
        {
            _notificationService.LogDebugButtonPressMessage("Apply DTA Baseline Cal button pressed from service page", false, null);

            TGACmdGetDtaCalibrationResponse tgaCommand = DtaCalToSet as TGACmdGetDtaCalibrationResponse;

            // Null when DtaCalToSet is not a TGACmdGetDtaCalibrationResponse, which stops the
            // handler before anything is sent.
            if (tgaCommand == null)
            {
                _applicationService.PostTAMessageBox(
                    "Failed",
                    "Failed to Create the DTA Baseline command from the DTA Interface",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return;
            }

            tgaCommand.GUID = Guid.NewGuid();


            bool success = Model.Cortex.SetCalibration((IMercuryCalibration) DtaCalToSet.Clone(), null);

            if (success)
            {
                _applicationService.PostTAMessageBox(
                    "Success",
                    "Successfully sent the DTA values to the instrument",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                _notificationService.LogDebugMessage("DTA Baseline sent to instrument: " + DtaCalToSet?.ToString(), false, null);
            }
            else
            {
                _applicationService.PostTAMessageBox(
                    "Failed",
                    "Failed to send the DTA Baseline to the instrument",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

            }

            // Runs after both success and failure, so DtaCalOnInstrument always shows what the
            // Cortex holds after the attempt.
            OnGetDta(null);

        }


        /// <summary>
        /// Always true, and AssertCanExecuteChanges does not include this command.
        /// </summary>
        private bool CanApplyDta(object arg)
        {
            return true;
        }


        /// <summary>
        /// Also called from OnApplyDta with a null argument, so each apply logs this get button
        /// message too.
        /// </summary>
        private void OnGetDta(object obj)
        {
            _notificationService.LogDebugButtonPressMessage("Get DTA Cal button pressed from service page", false, null);

            Model.Cortex.Init();

            // This is a direct cast of a clone, so a calibration of any other type throws here. An
            // offline Cortex or a missing DtaBaseLine9 calibration leaves no instrument copy.
            DtaCalOnInstrument = (TGACmdGetDtaCalibrationResponse)Model.Cortex.GetCalibration(CalibrationTypes.DtaBaseLine9)?.Clone();
        }





        #region Properties

        /// <summary>
        /// Bound to the view's load event; ViewUnloaded is never assigned in this class.
        /// </summary>
        public ICommand ViewLoaded { get; protected set; }
        public ICommand ViewUnloaded { get; protected set; }

        /// <summary>
        /// Reads Temperature7 from the Cortex on every access instead of caching, so each raised
        /// change gives a fresh read.
        /// </summary>
        public IMercuryCalibration CurieCalOnInstrument
        {
            get
            {
                return Model.Cortex.GetCalibration(CalibrationTypes.Temperature7);
            }
        }
        /// <summary>
        /// Raises a change on every set, even when the same object is assigned again.
        /// </summary>
        public IMercuryCalibration CurieCalToSet
        {
            get { return _curieCalToSet; }
            set
            {
                _curieCalToSet = value;
                RaisePropertyChanged("CurieCalToSet");
            }
        }
        public ICommand ApplyCurieCalibration { get; set; }
        public ICommand GetCurieCalibration { get; set; }
        public ICommand AddCurieCalibrationRow { get; set; }
        public ICommand ApplyPanPunchCal { get; set; }
        public ICommand ResetFurnaceTime { get; set; }
        public ICommand RefreshTime { get; set; }

        /// <summary>
        /// The editable room temperature, seeded in the constructor and sent by OnApplyRoomTemp.
        /// </summary>
        public IMercuryCalibration RoomTemperature
        {
            get { return _roomTemperature; }
            set 
            { 
                _roomTemperature = value;
                RaisePropertyChanged("RoomTemperature");
            }
        }
        /// <summary>
        /// Set in the constructor and by the Cortex handler after a successful room temperature
        /// read, possibly on a background thread.
        /// </summary>
        public IMercuryCalibration RoomTemperatureOnInstrument
        {
            get
            {
                return _roomTemperatureOnInstrument;
            }
            set
            { 
                _roomTemperatureOnInstrument = value;
                RaisePropertyChanged("RoomTemperatureOnInstrument");
            }
        }

        /// <summary>
        /// Sent by OnApplyMagnetCal; only its offset and factor are seeded from the instrument.
        /// </summary>
        public IMercuryCalibration MagnetCalToSend
        {
            get { return _magnetCalToSend; }
            set 
            {
                _magnetCalToSend = value;
                RaisePropertyChanged("MagnetCalToSend"); 
            }
        }

        /// <summary>
        /// Set from background tasks by the Transducer handler whenever MagnetTemperature changes.
        /// </summary>
        public IMercuryCalibration MagnetCalOnInstrument
        {
            get { return _magnetCalOnInstrument; }
            set 
            {
                _magnetCalOnInstrument = value;
                RaisePropertyChanged("MagnetCalOnInstrument");
            }
        }

        /// <summary>
        /// Private setter: changed only in the constructor and after a successful pan punch send.
        /// </summary>
        public MercuryResponse PanPunchCalibrationOnInstrument
        {
            get
            {
                return _panPunchCalibrationOnInstrument;
            }
            private set
            {
                _panPunchCalibrationOnInstrument = value;
                RaisePropertyChanged("PanPunchCalibrationOnInstrument");
            }
        }

        public MercuryResponse PanPunchCalibrationToSend
        {
            get { return _panPunchCalibrationToSend; }
            set
            {
                _panPunchCalibrationToSend = value;
                RaisePropertyChanged("PanPunchCalibrationToSend");
            }
        }

        /// <summary>
        /// Private setter: changed only in the constructor and by OnGetDta, both times to a clone
        /// or null.
        /// </summary>
        public IMercuryCalibration DtaCalOnInstrument
        {
            get
            {
                return _dtaCalOnInstrument;
            }
            private set
            {
                _dtaCalOnInstrument = value;
                RaisePropertyChanged("DtaCalOnInstrument");
            }
        }

        /// <summary>
        /// The page edits this object; OnApplyDta sends a clone of it.
        /// </summary>
        public IMercuryCalibration DtaCalToSet
        {
            get { return _dtaCalToSet; }
            set
            {
                _dtaCalToSet = value;
                RaisePropertyChanged("DtaCalToSet");
            }
        }

        public ICommand ApplyDtaCalibration { get; set; }
        public ICommand GetDtaCalibration { get; set; }

        public ICommand ApplyMagnetCal { get; set; }



        public ICommand ApplyRoomTemp { get; set; }


        /// <summary>
        /// Taken from the Cortex in the constructor and again whenever the Cortex raises
        /// SerialNumber.
        /// </summary>
        public string InstrumentSerialNumber
        {
            get
            {
                return _instrumentSerialNumber;
            }
            set
            {
                _instrumentSerialNumber = value;
                RaisePropertyChanged("InstrumentSerialNumber");
            }
        }

        #endregion


        /// <summary>
        /// Backing fields for the properties above; each is written only through its property so
        /// that a change notification follows.
        /// </summary>
        private IMercuryCalibration _magnetCalToSend;

        private IMercuryCalibration _magnetCalOnInstrument;

        private IMercuryCalibration _dtaCalOnInstrument;

        private IMercuryCalibration _dtaCalToSet;

        private string _instrumentSerialNumber;
    }
}
