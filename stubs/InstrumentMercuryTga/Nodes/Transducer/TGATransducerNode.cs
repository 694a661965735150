// Stand-in for the TGA instrument's transducer node (a device: not rebuilt here): the balance with its
// tray of 25 positions, the tare and pre-weigh runs over that tray, the magnet calibration and the
// furnace hours. Runs advance one step every StepMilliseconds of the instrument.
using System;
using System.Collections.Generic;
using System.Linq;
using CalroVex.InstrumentMercury.Nodes;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.Transducer;
using CalroVex.InstrumentMercuryTypesTga.Statuses;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryDeviceSupport;

namespace CalroVex.InstrumentMercuryTga.Nodes.Transducer
{
    public enum BalanceStates { Uncalibrated, Auto, Manual, AutoZeroing }

    public interface ITGATransducer : IMercuryTransducer
    {
        TGAPreWeigh PreWeigh { get; }
        void ResetFurnaceLifespan();
        void RefreshFurnaceHours();
    }

    public class TGATransducerNode : TGANode, ITGATransducer
    {
        public const int TrayPositions = 25;

        // Reported as the pan being tared while none is.
        private static readonly MercuryTareStatusItem NoPan = new MercuryTareStatusItem(0);

        // The tare state held on the instrument; TareItems is that state as last read.
        private readonly List<MercuryTareStatusItem> _stored = new List<MercuryTareStatusItem>();
        private readonly Sequence _tare = new Sequence();
        private MercuryTareSequenceState _tareSequenceState;
        private MercuryTareStatusItem _currentSamplePanTaring = NoPan;
        private WeightCalibrationStates _calibrationState;
        private BalanceStates _balanceState = BalanceStates.Auto;
        private IMercuryCalibration _magnetCal = new TGATransducerGetMagnetCalResponse
        {
            GUID = Guid.NewGuid(), MagnetTemperatureAdcOffset = 12.5f, MagnetTemperatureFactor = 0.982f,
        };
        private DateTime _furnaceFitted = DateTime.Now.AddHours(-1234.5);
        private double _furnaceHours;

        public TGATransducerNode(TGAInstrument instrument) : base(instrument)
        {
            for (var position = 1; position <= TrayPositions; position++)
            {
                _stored.Add(new MercuryTareStatusItem((uint)position));
                TareItems.Add(new MercuryTareStatusItem((uint)position));
                TrayMasses[position] = 45 + position / 8.0;
            }

            WeightCal = new TGAWeightCal(this);
            PreWeigh = new TGAPreWeigh(this);
            var parameters = WeightCal.AutoWeightParameters;
            TrayMasses[(int)parameters.AutoEmptyLocation] = parameters.AutoEmptyWeight;
            TrayMasses[(int)parameters.AutoLowLocation] = parameters.AutoLowWeight;
            TrayMasses[(int)parameters.AutoHighLocation] = parameters.AutoHighWeight;
            RefreshFurnaceHours();
        }

        public event EventHandler TareItemChanged;

        /// <summary>The true mass, in mg, of what stands at each tray position: empty pans, and the weight fixtures.</summary>
        public Dictionary<int, double> TrayMasses { get; } = new Dictionary<int, double>();

        public TGAWeightCal WeightCal { get; }

        public TGAPreWeigh PreWeigh { get; }

        public WeightCalibrationStates CurrentCalibrationState { get => _calibrationState; internal set => Set(ref _calibrationState, value); }

        public BalanceStates BalanceState { get => _balanceState; internal set => Set(ref _balanceState, value); }

        public MercuryTareSequenceState TareSequenceState { get => _tareSequenceState; private set => Set(ref _tareSequenceState, value); }

        public List<MercuryTareStatusItem> TareItems { get; } = new List<MercuryTareStatusItem>();

        public MercuryTareStatusItem CurrentSamplePanTaring { get => _currentSamplePanTaring; private set => Set(ref _currentSamplePanTaring, value); }

        /// <summary>Furnace hours as last read from the instrument.</summary>
        public double FurnaceHours { get => _furnaceHours; private set => Set(ref _furnaceHours, value); }

        /// <summary>Sends the selection of the tare items to the instrument.</summary>
        public void ApplyTrayConfiguration()
        {
            for (var i = 0; i < TrayPositions; i++)
            {
                _stored[i].SelectForTare = TareItems[i].SelectForTare;
            }
        }

        /// <summary>Reads the tare items back from the instrument.</summary>
        public void RefreshTareItems()
        {
            for (var i = 0; i < TrayPositions; i++)
            {
                TareItems[i].CopyFrom(_stored[i]);
            }
        }

        public void ClearTares()
        {
            foreach (var pan in _stored)
            {
                pan.TareState = MercuryTareState.None;
                pan.TareWeight = 0;
            }
        }

        public void StartTareCalibration() => RunTare(_stored.Where(pan => pan.SelectForTare).ToList());

        /// <summary>Tares one tray position; the sample pan (0) is the pan last loaded onto the balance.</summary>
        public void TareSinglePan(int pan)
        {
            var position = pan == (int)MercuryTGAScaleTypes.SamplePan ? Instrument.PCU.SampleReturnLocation : pan;
            RunTare(_stored.Where(item => item.TrayLocation == position).ToList());
        }

        public void StopTareCalibration()
        {
            _tare.Stop();
            EndTare();
        }

        public IMercuryCalibration GetCalibration(CalibrationTypes type) =>
            IsOnline && type == CalibrationTypes.MagnetTempCal ? (IMercuryCalibration)_magnetCal.Clone() : null;

        public bool SetCalibration(IMercuryCalibration calibration, Action<bool> callback)
        {
            var accepted = IsOnline && calibration?.CalibrationType == CalibrationTypes.MagnetTempCal;
            if (accepted)
            {
                _magnetCal = (IMercuryCalibration)calibration.Clone();
                // The magnet temperature is reported through the new calibration.
                Raise("MagnetTemperature");
            }

            callback?.Invoke(accepted);
            return accepted;
        }

        public void ResetFurnaceLifespan() => _furnaceFitted = DateTime.Now;

        public void RefreshFurnaceHours() => FurnaceHours = Math.Round((DateTime.Now - _furnaceFitted).TotalHours, 2);

        private void RunTare(List<MercuryTareStatusItem> pans)
        {
            if (!IsOnline || TareSequenceState == MercuryTareSequenceState.TareInProgress)
            {
                return;
            }

            Instrument.PCU.SelectedAutoSamplerOption = TGAAutoSamplerOption.Tare;
            Instrument.Cortex.SetProgress(MercuryProgressModeEnum.TestSequenceRunning, true);
            TareSequenceState = MercuryTareSequenceState.TareInProgress;
            _tare.Start(Instrument, TareSteps(pans));
        }

        private IEnumerable<Action> TareSteps(List<MercuryTareStatusItem> pans)
        {
            foreach (var pan in pans)
            {
                var item = TareItems[(int)pan.TrayLocation - 1];
                yield return () => CurrentSamplePanTaring = item;
                yield return () =>
                {
                    pan.TareState = MercuryTareState.Valid;
                    pan.TareWeight = WeightCal.Measure(TrayMasses[(int)pan.TrayLocation]);
                    pan.SelectForTare = false;
                    item.CopyFrom(pan);
                    TareItemChanged?.Invoke(item, EventArgs.Empty);
                };
            }

            yield return () =>
            {
                // The balance reads zero with the tared pan on it.
                Instrument.Cortex.CurrentWeightValue = 0;
                EndTare();
            };
        }

        private void EndTare()
        {
            CurrentSamplePanTaring = NoPan;
            TareSequenceState = MercuryTareSequenceState.Idle;
            Instrument.PCU.SelectedAutoSamplerOption = TGAAutoSamplerOption.None;
            Instrument.Cortex.SetProgress(MercuryProgressModeEnum.TestSequenceRunning, false);
        }
    }

    public class TGAPreWeighPan
    {
        public TGAPreWeighPan(int trayNumber)
        {
            TrayNumber = trayNumber;
        }

        public int TrayNumber { get; }
        public bool IsSelected { get; set; }

        /// <summary>Whether a pan stands at this position.</summary>
        public bool Available { get; set; } = true;

        public double Weight { get; internal set; }
    }

    /// <summary>The pre-weigh run: weighs each selected pan of the tray in turn.</summary>
    public class TGAPreWeigh : TGAState
    {
        private readonly TGATransducerNode _transducer;
        private readonly Sequence _run = new Sequence();
        private int _currentPan;
        private PreWeightState _state;
        private bool _active;

        public TGAPreWeigh(TGATransducerNode transducer)
        {
            _transducer = transducer;
            PreWeighPans = Enumerable.Range(1, TGATransducerNode.TrayPositions).Select(n => new TGAPreWeighPan(n)).ToList();
        }

        public List<TGAPreWeighPan> PreWeighPans { get; }

        /// <summary>The tray number being weighed; 0 for none.</summary>
        public int CurrentPanPreWeighing { get => _currentPan; private set => Set(ref _currentPan, value, nameof(CurrentPanPreWeighing)); }

        public PreWeightState PreWeighState { get => _state; private set => Set(ref _state, value, nameof(PreWeighState)); }

        public bool PreWeighActive { get => _active; private set => Set(ref _active, value, nameof(PreWeighActive)); }

        public void StartPreWeigh()
        {
            if (PreWeighActive || !_transducer.IsOnline)
            {
                return;
            }

            var pans = PreWeighPans.Where(pan => pan.IsSelected && pan.Available).ToList();
            _transducer.Instrument.Cortex.SetProgress(MercuryProgressModeEnum.TestSequenceRunning, true);
            PreWeighActive = true;
            _run.Start(_transducer.Instrument, Steps(pans));
        }

        public void StopPreWeigh()
        {
            _run.Stop();
            End();
        }

        private IEnumerable<Action> Steps(List<TGAPreWeighPan> pans)
        {
            foreach (var pan in pans)
            {
                yield return () =>
                {
                    CurrentPanPreWeighing = pan.TrayNumber;
                    PreWeighState = PreWeightState.Weighing;
                };
                yield return () =>
                {
                    pan.Weight = _transducer.WeightCal.Measure(_transducer.TrayMasses[pan.TrayNumber]);
                    PreWeighState = PreWeightState.Done;
                };
            }

            yield return End;
        }

        private void End()
        {
            CurrentPanPreWeighing = 0;
            PreWeighState = PreWeightState.Idle;
            PreWeighActive = false;
            _transducer.Instrument.Cortex.SetProgress(MercuryProgressModeEnum.TestSequenceRunning, false);
        }
    }
}
