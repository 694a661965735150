// Stand-in for the TGA instrument's weight calibration (a device: not rebuilt here). The automatic
// calibration weighs the three fixtures at their tray positions and sets the balance's calibration
// factor from the reference weights; verification compares fixture readings with the references.
// The manual calibration waits for the user to load the low, then the high weight.
using System;
using System.Collections.Generic;
using CalroVex.InstrumentMercury.Nodes;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.Transducer;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.Transducer.WeightCal;
using CalroVex.InstrumentSupport;

namespace CalroVex.InstrumentMercuryTga.Nodes.Transducer
{
    public class AutoWeightParameters
    {
        public uint AutoEmptyLocation { get; set; } = 1;
        public uint AutoLowLocation { get; set; } = 2;
        public uint AutoHighLocation { get; set; } = 3;
        public double AutoEmptyWeight { get; set; } = 50;
        public double AutoLowWeight { get; set; } = 100;
        public double AutoHighWeight { get; set; } = 1000;

        /// <summary>The largest error, in percent, that a verification accepts.</summary>
        public float ValidationCriteria { get; set; } = 0.1f;
    }

    public class ManualWeightInput
    {
        public double ManualLowWeight { get; set; } = 100;
        public double ManualHighWeight { get; set; } = 1000;
    }

    public class TGAWeightCal : TGAState
    {
        private readonly TGATransducerNode _transducer;
        private readonly Sequence _run = new Sequence();
        private WeightCalibrationModes _mode = WeightCalibrationModes.Cal;
        private WeightCalStep _point;
        private BalanceStates _calibratedAs = BalanceStates.Auto;
        private double _calibrationFactor = 1;
        private float _lowError;
        private float _highError;

        public TGAWeightCal(TGATransducerNode transducer)
        {
            _transducer = transducer;
        }

        public WeightCalibrationModes CurrentCalMode { get => _mode; private set => Set(ref _mode, value, nameof(CurrentCalMode)); }

        public WeightCalStep CurrentCalibrationPoint { get => _point; private set => Set(ref _point, value, nameof(CurrentCalibrationPoint)); }

        public AutoWeightParameters AutoWeightParameters { get; } = new AutoWeightParameters();

        public ManualWeightInput ManualWeightInput { get; } = new ManualWeightInput();

        /// <summary>The balance's own sensitivity, which drifts; calibration corrects for it.</summary>
        public double Sensitivity { get; set; } = 1.0;

        /// <summary>The balance reading, in mg, of a mass.</summary>
        public double Measure(double mass) => mass * Sensitivity * _calibrationFactor;

        public void StartWeightCal(WeightCalibrationModes mode)
        {
            if (!_transducer.IsOnline || _transducer.Instrument.Cortex.InstrumentIsBusy)
            {
                return;
            }

            CurrentCalMode = mode;
            _transducer.Instrument.Cortex.SetProgress(MercuryProgressModeEnum.TestSequenceRunning, true);
            if (mode == WeightCalibrationModes.Manual)
            {
                CurrentCalibrationPoint = WeightCalStep.ManualLowWeight;
                _transducer.CurrentCalibrationState = WeightCalibrationStates.WaitingForLoad;
                return;
            }

            _transducer.BalanceState = BalanceStates.AutoZeroing;
            _run.Start(_transducer.Instrument, AutoSteps(mode));
        }

        /// <summary>Goes on once the user has loaded the weight the manual calibration waits for.</summary>
        public void ContinueWeightCal()
        {
            if (CurrentCalMode == WeightCalibrationModes.Manual && _transducer.CurrentCalibrationState == WeightCalibrationStates.WaitingForLoad)
            {
                _run.Start(_transducer.Instrument, ManualSteps());
            }
        }

        public void StopWeightCal()
        {
            _run.Stop();
            _transducer.BalanceState = _calibratedAs;
            _transducer.CurrentCalibrationState = WeightCalibrationStates.Ready;
            _transducer.Instrument.Cortex.SetProgress(MercuryProgressModeEnum.TestSequenceRunning, false);
        }

        /// <summary>The range errors of the last verification.</summary>
        internal object Results() =>
            new TGATransducerGetWeightCalResultsResponse { LowRangePercentError = _lowError, HighRangePercentError = _highError };

        private IEnumerable<Action> AutoSteps(WeightCalibrationModes mode)
        {
            var parameters = AutoWeightParameters;
            var points = new[]
            {
                (WeightCalStep.AutoEmpty, parameters.AutoEmptyLocation),
                (WeightCalStep.AutoLow, parameters.AutoLowLocation),
                (WeightCalStep.AutoHigh, parameters.AutoHighLocation),
            };
            foreach (var (point, location) in points)
            {
                yield return () =>
                {
                    CurrentCalibrationPoint = point;
                    State(WeightCalibrationStates.PanReposition);
                };
                yield return () => State(WeightCalibrationStates.Step);
                yield return () =>
                {
                    State(WeightCalibrationStates.Stabilizing);
                    _transducer.Instrument.Cortex.CurrentWeightValue = Measure(Mass(location)) - parameters.AutoEmptyWeight;
                };
                yield return () => State(WeightCalibrationStates.Unload);
            }

            var passed = true;
            if (mode != WeightCalibrationModes.Verify)
            {
                yield return () =>
                {
                    State(WeightCalibrationStates.RangeSetWait);
                    passed = Calibrate(Mass(parameters.AutoLowLocation), Mass(parameters.AutoHighLocation), parameters.AutoLowWeight, parameters.AutoHighWeight);
                };
            }

            if (passed && (mode == WeightCalibrationModes.Verify || mode == WeightCalibrationModes.WEIGHT_CAL_NORMAL_VERIFY))
            {
                yield return () =>
                {
                    State(WeightCalibrationStates.Verify);
                    _lowError = PercentError(Mass(parameters.AutoLowLocation), parameters.AutoLowWeight);
                    _highError = PercentError(Mass(parameters.AutoHighLocation), parameters.AutoHighWeight);
                    passed = Math.Abs(_lowError) <= parameters.ValidationCriteria && Math.Abs(_highError) <= parameters.ValidationCriteria;
                };
            }

            yield return () => Finish(passed, BalanceStates.Auto);
        }

        private IEnumerable<Action> ManualSteps()
        {
            var input = ManualWeightInput;
            var low = CurrentCalibrationPoint == WeightCalStep.ManualLowWeight;
            yield return () =>
            {
                State(WeightCalibrationStates.Stabilizing);
                _transducer.Instrument.Cortex.CurrentWeightValue = Measure(low ? input.ManualLowWeight : input.ManualHighWeight);
            };
            if (low)
            {
                yield return () =>
                {
                    CurrentCalibrationPoint = WeightCalStep.ManualHighWeight;
                    State(WeightCalibrationStates.WaitingForLoad);
                };
            }
            else
            {
                // The user loaded the weights entered, so their masses are the references.
                yield return () => Finish(Calibrate(input.ManualLowWeight, input.ManualHighWeight, input.ManualLowWeight, input.ManualHighWeight), BalanceStates.Manual);
            }
        }

        private bool Calibrate(double lowMass, double highMass, double lowReference, double highReference)
        {
            var span = (highMass - lowMass) * Sensitivity;
            if (span <= 0 || highReference <= lowReference)
            {
                return false;
            }

            _calibrationFactor = (highReference - lowReference) / span;
            return true;
        }

        private float PercentError(double mass, double reference) => (float)((Measure(mass) - reference) / reference * 100);

        private double Mass(uint location) => _transducer.TrayMasses.TryGetValue((int)location, out var mass) ? mass : 0;

        private void Finish(bool passed, BalanceStates calibratedAs)
        {
            _calibratedAs = passed ? calibratedAs : BalanceStates.Uncalibrated;
            _transducer.BalanceState = _calibratedAs;
            State(passed ? WeightCalibrationStates.Finish : WeightCalibrationStates.Failed);
            _transducer.Instrument.Cortex.SetProgress(MercuryProgressModeEnum.TestSequenceRunning, false);
        }

        private void State(WeightCalibrationStates state) => _transducer.CurrentCalibrationState = state;
    }
}
