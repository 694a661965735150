// Stand-in for the instrument's type libraries (CalroVex.InstrumentMercury*, CalroVex.InstrumentMercuryTypes*):
// the enums, commands and responses that the module names.
using System;
using System.Collections.Generic;
using System.Linq;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryDeviceSupport;

namespace CalroVex.InstrumentMercury.Nodes
{
    public enum WeightCalibrationStates
    {
        Ready, Step, Stabilizing, WaitWeightStable, Unload, Ask, Close, Finish, PeriodCompleted, Open, Verify,
        PanReposition, RangeSetWait, Failed,
        Idle = Ready,
        WaitingForLoad = Ask,
    }
}

namespace CalroVex.InstrumentMercuryTypes.Statuses
{
    public enum MercurySolenoidState { IsOff, IsOn }
}

namespace CalroVex.InstrumentMercuryTypesTga.Statuses
{
    public enum PreWeightState { Idle, Weighing, Done }
}

namespace CalroVex.InstrumentMercuryTypesTga.Actions.Commands.PCU
{
    public enum TgaFurnaceTypes { Standard, IG1000, AirCoolSCEnabled, EXTERNAL }

    public enum TGAAutoloaderLocation
    {
        /// <summary>The autoloader's loading position, after the 25 tray positions.</summary>
        Loader = 26,
    }
}

namespace CalroVex.InstrumentMercuryTypesTga.Actions.Commands.PCU.AutoSamplerAndFurnaceCommands
{
    public class TGAPCUGetPanPunchCalResponse : MercuryResponse
    {
        public float PunchDepth { get; set; }
    }

    public class TGAPCUSetPanPunchCalCommand
    {
        public TGAPCUSetPanPunchCalCommand(MercuryResponse calibration)
        {
            Calibration = calibration;
        }

        public MercuryResponse Calibration { get; }
    }
}

namespace CalroVex.InstrumentMercuryTypesTga.Actions.Commands.CORTEX
{
    public class TGATemperatureOffsetTable
    {
        public float Measured { get; set; }
        public float Correct { get; set; }
    }

    public class TGACmdGetTemperatureCalibrationResponse : MercuryCalibrationResponse
    {
        public TGACmdGetTemperatureCalibrationResponse() : base(CalibrationTypes.Temperature7)
        {
        }

        public uint NumberOfPoints { get; set; }
        public List<TGATemperatureOffsetTable> TemperatureTableList { get; private set; } = new List<TGATemperatureOffsetTable>();

        public override object Clone()
        {
            var clone = (TGACmdGetTemperatureCalibrationResponse)base.Clone();
            clone.TemperatureTableList = TemperatureTableList
                .Select(row => new TGATemperatureOffsetTable { Measured = row.Measured, Correct = row.Correct }).ToList();
            return clone;
        }
    }

    public class TGACmdGetDtaCalibrationResponse : MercuryCalibrationResponse
    {
        public TGACmdGetDtaCalibrationResponse() : base(CalibrationTypes.DtaBaseLine9)
        {
        }
    }

    public class TGACmdGetRoomTemperatureResponse : MercuryCalibrationResponse
    {
        public TGACmdGetRoomTemperatureResponse() : base(CalibrationTypes.RoomTemperatureCal)
        {
        }

        public float Correct { get; set; }
        public float MeasuredLFATemperature { get; set; }

        public override string ToString() => $"Correct {Correct}, measured LFA {MeasuredLFATemperature}";
    }

    public class TGACmdGetRoomTemperatureCommand
    {
    }
}

namespace CalroVex.InstrumentMercuryTypesTga.Actions.Commands.Transducer
{
    public class TGATransducerGetMagnetCalResponse : MercuryCalibrationResponse
    {
        public TGATransducerGetMagnetCalResponse() : base(CalibrationTypes.MagnetTempCal)
        {
        }

        public float MagnetTemperatureAdcOffset { get; set; }
        public float MagnetTemperatureFactor { get; set; }
    }

    public class TGATransducerGetMagnetCalCommand
    {
    }

    public class TGATransducerGetWeightCalResultsCommand
    {
    }

    public class TGATransducerGetWeightCalResultsResponse : MercuryResponse
    {
        public float LowRangePercentError { get; set; }
        public float HighRangePercentError { get; set; }
    }
}

namespace CalroVex.InstrumentMercuryTypesTga.Actions.Commands.Transducer.WeightCal
{
    public enum WeightCalibrationModes
    {
        Manual, Cal, Ranges, Verify, WEIGHT_CAL_NORMAL_VERIFY,
        WEIGHT_CAL_NORMAL = Cal,
        WEIGHT_CAL_VERIFY = Verify,
    }

    public enum WeightCalStep { AutoEmpty, AutoLow, AutoHigh, ManualLowWeight, ManualHighWeight }
}
