// Stand-in for the instrument support library (CalroVex.InstrumentSupport): the contracts of the
// instrument and its nodes, as the module reads them. TGAInstrument implements them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CalroVex.InstrumentMercury.Nodes;
using CalroVex.InstrumentMercuryTypes.Statuses;
using CalroVex.MercuryDeviceSupport;

namespace CalroVex.InstrumentSupport
{
    public interface IMercuryInstrument
    {
        IMercuryCortex Cortex { get; }
        IMercuryPCU PCU { get; }
        IMercuryTransducer Transducer { get; }
        IMercuryGeneralDeviceComponent GDM { get; }
        IMercuryGeneralDeviceComponent BlendingGdm { get; }
        IMercuryAutoSampler AutoSampler { get; }
        bool CanTare { get; }
        bool IsConnected { get; }
        MercuryInstrumentTypes GetInstrumentType { get; }
        MercuryCommandResult SendCommand(object command);
        MercuryProcedure GetProcedureOfType(MercuryProcedureType type, float upperLimit, float lowerLimit);
    }

    public interface IMercuryNodeBase : INotifyPropertyChanged
    {
        bool IsOnline { get; }
    }

    public interface IMercuryNode : IMercuryNodeBase
    {
        bool HasActiveErrors { get; }
    }

    public interface IMercuryCortex : IMercuryNode
    {
        event EventHandler RealTimeSignalStatusChanged;
        event EventHandler ModeChanged;
        MercuryProcedureRunStatus ProcedureRunStatus { get; }
        bool InstrumentIsBusy { get; }
        MercuryProgressMode ProgressMode { get; }
        float CurrentControlTemperature { get; }
        float CurrentTemperature { get; }
        bool Event1On { get; set; }
        double CurrentWeightValue { get; }
        string SerialNumber { get; }
        bool NodeInitialized { get; }
        Dictionary<CalibrationTypes, IMercuryCalibration> Calibrations { get; }
        IMercuryCalibration GetCalibration(CalibrationTypes type);
        bool SetCalibration(IMercuryCalibration calibration, Action<bool> callback);
        void Init();
    }

    public interface IMercuryPCU : IMercuryNode
    {
        MercuryFurnacePositionState FurnacePositionState { get; }
        MercuryMotionState FurnaceMotionState { get; }
        void OpenFurnace(Action<bool> callback);
        void CloseFurnace(Action<bool> callback);
        void StopMotion(Action<bool> callback = null);
    }

    public interface IMercuryTransducer : IMercuryNode
    {
        event EventHandler TareItemChanged;
        WeightCalibrationStates CurrentCalibrationState { get; }
        MercuryTareSequenceState TareSequenceState { get; }
        List<MercuryTareStatusItem> TareItems { get; }
        MercuryTareStatusItem CurrentSamplePanTaring { get; }
        void TareSinglePan(int pan);
        void ApplyTrayConfiguration();
        void StartTareCalibration();
        void StopTareCalibration();
        void RefreshTareItems();
        IMercuryCalibration GetCalibration(CalibrationTypes type);
        bool SetCalibration(IMercuryCalibration calibration, Action<bool> callback);
    }

    public interface IMercuryGeneralDeviceComponent : IMercuryNode
    {
        string Gas1Type { get; }
        string Gas2Type { get; }
        string SampleGasInputState { get; }
        MercurySolenoidState AirCool { get; set; }
    }

    public interface IMercuryAutoSampler : IMercuryNode
    {
        bool IsAvailable { get; }
        int SampleReturnLocation { get; }
        bool IsInMotion { get; }
    }
}
