// Stand-in for the TGA instrument (a device: not rebuilt here). It keeps its state in memory; each
// command changes that state and raises the property names the view models listen for. Sequences that
// take time on the instrument advance by themselves, one step every StepMilliseconds, on a pool thread.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalroVex.InstrumentMercuryTga.Nodes;
using CalroVex.InstrumentMercuryTga.Nodes.Transducer;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.CORTEX;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.PCU.AutoSamplerAndFurnaceCommands;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.Transducer;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonTestService.Model;

namespace CalroVex.InstrumentMercuryTga
{
    public class TGAInstrument : IMercuryInstrument
    {
        public TGAInstrument()
        {
            Cortex = new TGACortexNode(this);
            PCU = new TGAPCUNode(this);
            Transducer = new TGATransducerNode(this);
            GDM = new TGAGdmNode(this);
            BlendingGdm = new TGAGdmNode(this) { IsOnline = false };
        }

        /// <summary>How long each step of a timed sequence (furnace travel, tare, pre-weigh, weight calibration) takes.</summary>
        public int StepMilliseconds { get; set; } = 500;

        public bool IsConnected { get; set; } = true;

        public TGACortexNode Cortex { get; }
        public TGAPCUNode PCU { get; }
        public TGATransducerNode Transducer { get; }
        public TGAGdmNode GDM { get; }
        public TGAGdmNode BlendingGdm { get; }

        IMercuryCortex IMercuryInstrument.Cortex => Cortex;
        IMercuryPCU IMercuryInstrument.PCU => PCU;
        IMercuryTransducer IMercuryInstrument.Transducer => Transducer;
        IMercuryGeneralDeviceComponent IMercuryInstrument.GDM => GDM;
        IMercuryGeneralDeviceComponent IMercuryInstrument.BlendingGdm => BlendingGdm;

        // The PCU is also the autosampler node.
        IMercuryAutoSampler IMercuryInstrument.AutoSampler => PCU;

        public bool CanTare => IsConnected && Transducer.IsOnline && PCU.IsOnline;

        public MercuryInstrumentTypes GetInstrumentType => MercuryInstrumentTypes.TGA;

        public MercuryCommandResult SendCommand(object command)
        {
            switch (command)
            {
                case TGACmdGetRoomTemperatureCommand _:
                    return Answer(Cortex, () => Cortex.GetCalibration(CalibrationTypes.RoomTemperatureCal));
                case TGATransducerGetMagnetCalCommand _:
                    return Answer(Transducer, () => Transducer.GetCalibration(CalibrationTypes.MagnetTempCal));
                case TGAPCUSetPanPunchCalCommand setPanPunch:
                    return Answer(PCU, () => PCU.SetPanPunchCalibration(setPanPunch.Calibration));
                case TGATransducerGetWeightCalResultsCommand _:
                    return Answer(Transducer, Transducer.WeightCal.Results);
                default:
                    return new MercuryCommandResult(InstrumentCommandResult.NotSupported);
            }
        }

        public MercuryProcedure GetProcedureOfType(MercuryProcedureType type, float upperLimit, float lowerLimit)
        {
            var procedure = new MercuryProcedure { UpperLimit = upperLimit, LowerLimit = lowerLimit };
            var signals = new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(1, "Time"),
                new KeyValuePair<int, string>(2, "Temperature"),
            };
            switch (type)
            {
                case MercuryProcedureType.Pdsc:
                    signals.Add(new KeyValuePair<int, string>(3, "Weight"));
                    signals.Add(new KeyValuePair<int, string>(4, "Heat Flow"));
                    break;
                case MercuryProcedureType.Dsc:
                    signals.Add(new KeyValuePair<int, string>(4, "Heat Flow"));
                    break;
                default:
                    signals.Add(new KeyValuePair<int, string>(5, "DTA"));
                    break;
            }

            procedure.Signals = signals.ToArray();
            procedure.Segments.Add(new RampSegment { Value = 20f.ToString("n3") });
            if (type == MercuryProcedureType.Pdsc)
            {
                procedure.Segments.Add(new IsoThermalSegment { Value = 1f.ToString("n3") });
            }

            return procedure;
        }

        private MercuryCommandResult Answer(TGANode node, Func<object> response) =>
            IsConnected && node.IsOnline
                ? new MercuryCommandResult(InstrumentCommandResult.Success, response())
                : new MercuryCommandResult(InstrumentCommandResult.NodeOffline);
    }

    /// <summary>One of the instrument's timed sequences: a step every StepMilliseconds; Stop ends it before its next step.</summary>
    internal sealed class Sequence
    {
        private CancellationTokenSource _run;

        public void Start(TGAInstrument instrument, IEnumerable<Action> steps)
        {
            Stop();
            var run = _run = new CancellationTokenSource();
            Task.Run(async () =>
            {
                try
                {
                    foreach (var step in steps)
                    {
                        await Task.Delay(instrument.StepMilliseconds);
                        if (run.IsCancellationRequested)
                        {
                            return;
                        }

                        step();
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Instrument sequence failed: " + e);
                }
            });
        }

        public void Stop() => _run?.Cancel();
    }
}
