// Stand-in for the TGA instrument's nodes (a device: not rebuilt here): Cortex, PCU (also the
// autosampler) and gas delivery modules. State is kept in memory and every change is raised under the
// name the view models listen for.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CalroVex.InstrumentMercuryTypes.Statuses;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.CORTEX;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.PCU;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.PCU.AutoSamplerAndFurnaceCommands;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryDeviceSupport;

namespace CalroVex.InstrumentMercuryTga.Nodes
{
    public enum TGAAutoSamplerOption { None, Tare }

    public enum MercuryTGAScaleTypes { SamplePan }

    public interface ITGACortexNode : IMercuryCortex
    {
        bool HeatExchangerOn { get; set; }
    }

    public interface ITGAPCU : IMercuryPCU
    {
        TgaFurnaceTypes FurnaceType { get; }
    }

    public interface ITGAASNode : IMercuryAutoSampler
    {
        TGAAutoSamplerOption SelectedAutoSamplerOption { get; }
        MercurySolenoidState AirCool { get; }
        void LoadSample(int location, Action<bool> callback = null);
        void UnloadSample(Action<bool> callback);
        void Reset(Action<bool> callback);
    }

    /// <summary>Instrument state that raises PropertyChanged, under the property's name, when it changes.</summary>
    public abstract class TGAState : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Set<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            Raise(name);
        }

        protected void Raise(params string[] names)
        {
            foreach (var name in names)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>What every node has: online state and active errors.</summary>
    public abstract class TGANode : TGAState, IMercuryNode
    {
        private bool _isOnline = true;
        private bool _hasActiveErrors;

        protected TGANode(TGAInstrument instrument)
        {
            Instrument = instrument;
        }

        public bool IsOnline { get => _isOnline; set => Set(ref _isOnline, value); }

        public bool HasActiveErrors { get => _hasActiveErrors; set => Set(ref _hasActiveErrors, value); }

        internal TGAInstrument Instrument { get; }
    }

    public class TGACortexNode : TGANode, ITGACortexNode
    {
        private readonly object _progressLock = new object();
        private MercuryProgressModeEnum _progress;
        private MercuryProcedureRunStatus _procedureRunStatus;
        private float _controlTemperature = 25f;
        private float _temperature = 25f;
        private double _weight;
        private bool _event1On;
        private bool _heatExchangerOn;
        private bool _nodeInitialized = true;

        public TGACortexNode(TGAInstrument instrument) : base(instrument)
        {
            // Factory calibrations.
            var curie = new TGACmdGetTemperatureCalibrationResponse { GUID = Guid.NewGuid() };
            curie.TemperatureTableList.Add(new TGATemperatureOffsetTable { Measured = 152.6f, Correct = 154.2f });
            curie.TemperatureTableList.Add(new TGATemperatureOffsetTable { Measured = 355.1f, Correct = 358.0f });
            curie.NumberOfPoints = (uint)curie.TemperatureTableList.Count;
            Calibrations[curie.CalibrationType] = curie;
            Calibrations[CalibrationTypes.RoomTemperatureCal] = new TGACmdGetRoomTemperatureResponse { GUID = Guid.NewGuid(), Correct = 23.5f };
            Calibrations[CalibrationTypes.DtaBaseLine9] = new TGACmdGetDtaCalibrationResponse { GUID = Guid.NewGuid() };
        }

        public event EventHandler RealTimeSignalStatusChanged;
        public event EventHandler ModeChanged;

        public MercuryProcedureRunStatus ProcedureRunStatus { get => _procedureRunStatus; set => Set(ref _procedureRunStatus, value); }

        public bool InstrumentIsBusy => _progress != MercuryProgressModeEnum.None;

        public MercuryProgressMode ProgressMode => new MercuryProgressMode(_progress);

        public float CurrentControlTemperature
        {
            get => _controlTemperature;
            set { Set(ref _controlTemperature, value); RealTimeSignalStatusChanged?.Invoke(this, EventArgs.Empty); }
        }

        public float CurrentTemperature
        {
            get => _temperature;
            set { Set(ref _temperature, value); RealTimeSignalStatusChanged?.Invoke(this, EventArgs.Empty); }
        }

        public double CurrentWeightValue
        {
            get => _weight;
            set { Set(ref _weight, value); RealTimeSignalStatusChanged?.Invoke(this, EventArgs.Empty); }
        }

        public bool Event1On { get => _event1On; set => Set(ref _event1On, value); }

        public bool HeatExchangerOn { get => _heatExchangerOn; set => Set(ref _heatExchangerOn, value); }

        public string SerialNumber { get; } = "TGA-00417";

        public bool NodeInitialized { get => _nodeInitialized; private set => Set(ref _nodeInitialized, value); }

        /// <summary>The calibrations in use, by kind.</summary>
        public Dictionary<CalibrationTypes, IMercuryCalibration> Calibrations { get; } = new Dictionary<CalibrationTypes, IMercuryCalibration>();

        public IMercuryCalibration GetCalibration(CalibrationTypes type) =>
            IsOnline && Calibrations.TryGetValue(type, out var calibration) ? (IMercuryCalibration)calibration.Clone() : null;

        public bool SetCalibration(IMercuryCalibration calibration, Action<bool> callback)
        {
            var accepted = IsOnline && calibration != null;
            if (accepted)
            {
                Calibrations[calibration.CalibrationType] = (IMercuryCalibration)calibration.Clone();
                if (calibration.CalibrationType == CalibrationTypes.Temperature7)
                {
                    Raise("Temperature");
                }
                else if (calibration.CalibrationType == CalibrationTypes.RoomTemperatureCal)
                {
                    Raise("RoomTemperature");
                }
            }

            callback?.Invoke(accepted);
            return accepted;
        }

        /// <summary>Re-reads the node; it is initialized again only while online.</summary>
        public void Init()
        {
            NodeInitialized = false;
            NodeInitialized = IsOnline;
        }

        internal void SetProgress(MercuryProgressModeEnum flag, bool on)
        {
            MercuryProgressModeEnum before;
            lock (_progressLock)
            {
                before = _progress;
                _progress = on ? before | flag : before & ~flag;
            }

            if (before == _progress)
            {
                return;
            }

            Raise(nameof(ProgressMode));
            ModeChanged?.Invoke(this, EventArgs.Empty);
            if ((before == MercuryProgressModeEnum.None) != (_progress == MercuryProgressModeEnum.None))
            {
                Raise(nameof(InstrumentIsBusy));
            }
        }
    }

    /// <summary>The PCU: furnace drive and, as the autosampler, the sample tray and arm.</summary>
    public class TGAPCUNode : TGANode, ITGAPCU, ITGAASNode
    {
        /// <summary>Steps the furnace takes to travel from closed to open.</summary>
        public const int FurnaceTravel = 4;

        private readonly Sequence _furnace = new Sequence();
        private readonly Sequence _sampler = new Sequence();
        private MercuryFurnacePositionState _position = MercuryFurnacePositionState.IsClosed;
        private MercuryMotionState _motion = MercuryMotionState.NotInMotion;
        private int _travel;
        private int _sampleReturnLocation;
        private int _panAtFront = 1;
        private bool _isInMotion;
        private TGAAutoSamplerOption _option;
        private MercuryResponse _panPunch = new TGAPCUGetPanPunchCalResponse { PunchDepth = 1.25f };

        public TGAPCUNode(TGAInstrument instrument) : base(instrument)
        {
        }

        public TgaFurnaceTypes FurnaceType { get; set; }

        public MercuryFurnacePositionState FurnacePositionState => _position;

        public MercuryMotionState FurnaceMotionState => _motion;

        public bool IsAvailable { get; } = true;

        public int SampleReturnLocation { get => _sampleReturnLocation; private set => Set(ref _sampleReturnLocation, value); }

        /// <summary>Whether the autosampler arm or tray is moving.</summary>
        public bool IsInMotion
        {
            get => _isInMotion;
            private set { Set(ref _isInMotion, value); Raise("AutoSamplerIsMoving"); }
        }

        /// <summary>The tray position facing the front.</summary>
        public int PanAtFront { get => _panAtFront; private set => Set(ref _panAtFront, value); }

        public TGAAutoSamplerOption SelectedAutoSamplerOption { get => _option; internal set => Set(ref _option, value); }

        // The air-cool solenoid is wired on the gas delivery module.
        MercurySolenoidState ITGAASNode.AirCool => Instrument.GDM.AirCool;

        public void OpenFurnace(Action<bool> callback) => MoveFurnace(1, callback);

        public void CloseFurnace(Action<bool> callback) => MoveFurnace(-1, callback);

        /// <summary>Stops the furnace where it is; the position stays in motion (between open and closed).</summary>
        public void StopMotion(Action<bool> callback = null)
        {
            var moving = _motion != MercuryMotionState.NotInMotion;
            if (moving)
            {
                _furnace.Stop();
                SetFurnace(MercuryFurnacePositionState.IsInMotion, MercuryMotionState.NotInMotion);
            }

            callback?.Invoke(moving);
        }

        public void LoadSample(int location, Action<bool> callback = null) => MoveSampler(() => SampleReturnLocation = location, callback);

        public void UnloadSample(Action<bool> callback) => MoveSampler(() => SampleReturnLocation = 0, callback);

        /// <summary>Brings the autosampler home: arm up, first tray position at the front.</summary>
        public void Reset(Action<bool> callback) => MoveSampler(() => PanAtFront = 1, callback);

        public void PanToFront(int pan) => MoveSampler(() => PanAtFront = pan, null);

        public MercuryResponse GetPanPunchCalibration() => IsOnline ? (MercuryResponse)_panPunch.Clone() : null;

        internal MercuryResponse SetPanPunchCalibration(MercuryResponse calibration)
        {
            _panPunch = (MercuryResponse)calibration.Clone();
            return GetPanPunchCalibration();
        }

        private void MoveFurnace(int direction, Action<bool> callback)
        {
            if (!IsOnline)
            {
                callback?.Invoke(false);
                return;
            }

            SetFurnace(MercuryFurnacePositionState.IsInMotion, direction > 0 ? MercuryMotionState.IsInDown : MercuryMotionState.IsInUp);
            _furnace.Start(Instrument, FurnaceSteps(direction, callback));
        }

        private IEnumerable<Action> FurnaceSteps(int direction, Action<bool> callback)
        {
            while (direction > 0 ? _travel < FurnaceTravel : _travel > 0)
            {
                yield return () => _travel += direction;
            }

            yield return () =>
            {
                SetFurnace(direction > 0 ? MercuryFurnacePositionState.IsOpen : MercuryFurnacePositionState.IsClosed, MercuryMotionState.NotInMotion);
                callback?.Invoke(true);
            };
        }

        private void SetFurnace(MercuryFurnacePositionState position, MercuryMotionState motion)
        {
            _position = position;
            _motion = motion;
            Instrument.Cortex.SetProgress(MercuryProgressModeEnum.reserved_7, motion != MercuryMotionState.NotInMotion);
            Raise(nameof(FurnacePositionState), nameof(FurnaceMotionState));
        }

        private void MoveSampler(Action arrive, Action<bool> callback)
        {
            if (!IsOnline)
            {
                callback?.Invoke(false);
                return;
            }

            IsInMotion = true;
            Instrument.Cortex.SetProgress(MercuryProgressModeEnum.AutoSamplerInMotion, true);
            _sampler.Start(Instrument, new Action[]
            {
                () => { },
                () =>
                {
                    arrive();
                    IsInMotion = false;
                    Instrument.Cortex.SetProgress(MercuryProgressModeEnum.AutoSamplerInMotion, false);
                    callback?.Invoke(true);
                },
            });
        }
    }

    /// <summary>A gas delivery module, with the air-cool solenoid.</summary>
    public class TGAGdmNode : TGANode, IMercuryGeneralDeviceComponent
    {
        private MercurySolenoidState _airCool;

        public TGAGdmNode(TGAInstrument instrument) : base(instrument)
        {
        }

        public string Gas1Type { get; } = "Nitrogen";
        public string Gas2Type { get; } = "Air";
        public string SampleGasInputState { get; } = "Gas 1";

        /// <summary>Switched only while the module is online.</summary>
        public MercurySolenoidState AirCool
        {
            get => _airCool;
            set
            {
                if (IsOnline)
                {
                    Set(ref _airCool, value);
                }
            }
        }
    }
}
