// Stand-in for the instrument support library (CalroVex.InstrumentSupport): its enums and the small
// value types that the instrument hands out. Where sibling view models spell one state two ways, the
// second spelling is an alias of the first.
using System;
using System.Collections.Generic;
using System.Linq;
using CalroVex.MercuryCommonTestService.Model;

namespace CalroVex.InstrumentSupport
{
    public enum MercuryFurnacePositionState
    {
        IsClosed,
        IsOpen,
        IsInMotion,
        Closed = IsClosed,
        Open = IsOpen,
        InMotion = IsInMotion,
    }

    public enum MercuryMotionState
    {
        NotInMotion,
        IsInDown,
        IsInUp,
        Stopped = NotInMotion,
        Opening = IsInDown,
        Closing = IsInUp,
    }

    [Flags]
    public enum MercuryProgressModeEnum
    {
        None = 0,
        TestSequenceRunning = 0x01,
        AutoSamplerInMotion = 0x02,
        reserved_7 = 0x80,
        TareInProgress = None,
        Disabled = TestSequenceRunning,
        IDL_PGRS_OPER_CHECK = reserved_7,
    }

    public enum MercuryProcedureRunStatus { IsRunningNot, IsRunning }

    public enum MercuryTareState { None, InvalidCancelled, InvalidError, InvalidIncomplete, InvalidNoTare, Valid }

    public enum MercuryTareSequenceState { Idle, TareInProgress }

    public enum CalibrationTypes { RoomTemperatureCal, DtaBaseLine9, MagnetTempCal, Temperature7, Curie, DtaRange }

    public enum MercuryInstrumentTypes { TGA }

    public enum MercuryProcedureType { Pdsc, Dsc, DTAawaManual }

    public enum MercuryTestStatus { NotSpecified, Specified }

    public enum MercuryTestMode { Standard }

    public enum InstrumentCommandResult { Success, NodeOffline, NotSupported }

    public enum ApplicationUserLevel { User, Simulation }

    /// <summary>The progress flags the Cortex reports; no flag set means idle.</summary>
    public class MercuryProgressMode
    {
        private static readonly (MercuryProgressModeEnum Flag, string Name)[] Names =
        {
            (MercuryProgressModeEnum.TestSequenceRunning, "TestSequenceRunning"),
            (MercuryProgressModeEnum.AutoSamplerInMotion, "AutoSamplerInMotion"),
            (MercuryProgressModeEnum.reserved_7, "reserved_7"),
        };

        public MercuryProgressMode(MercuryProgressModeEnum flags)
        {
            Flags = flags;
        }

        public MercuryProgressModeEnum Flags { get; }

        public bool isSet(MercuryProgressModeEnum flag) =>
            flag == MercuryProgressModeEnum.None ? Flags == MercuryProgressModeEnum.None : (Flags & flag) == flag;

        public override string ToString() =>
            Flags == MercuryProgressModeEnum.None ? "None" : string.Join(", ", Names.Where(n => isSet(n.Flag)).Select(n => n.Name));
    }

    public class MercuryTareStatusItem
    {
        public MercuryTareStatusItem(uint trayLocation)
        {
            TrayLocation = trayLocation;
        }

        public uint TrayLocation { get; }
        public bool SelectForTare { get; set; }
        public MercuryTareState TareState { get; internal set; }
        public double TareWeight { get; internal set; }

        internal void CopyFrom(MercuryTareStatusItem other)
        {
            SelectForTare = other.SelectForTare;
            TareState = other.TareState;
            TareWeight = other.TareWeight;
        }
    }

    /// <summary>What SendCommand answers: the outcome and, on success, the response.</summary>
    public class MercuryCommandResult
    {
        public MercuryCommandResult(InstrumentCommandResult result, object response = null)
        {
            Result = result;
            Response = response;
        }

        public InstrumentCommandResult Result { get; }
        public object Response { get; }
    }

    /// <summary>A procedure as the instrument describes it: its signals and segments between two limits.</summary>
    public class MercuryProcedure
    {
        public float UpperLimit { get; set; }
        public float LowerLimit { get; set; }
        public KeyValuePair<int, string>[] Signals { get; set; }
        public List<SegmentType1> Segments { get; } = new List<SegmentType1>();
    }
}
