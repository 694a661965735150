// Stand-in for the device support library (CalroVex.MercuryDeviceSupport): the base of the instrument's
// responses and the calibration contract that calibration responses fulfil.
using System;
using CalroVex.InstrumentSupport;

namespace CalroVex.MercuryDeviceSupport
{
    public interface IMercuryCalibration : ICloneable
    {
        Guid GUID { get; }
        CalibrationTypes CalibrationType { get; }
    }

    public class MercuryResponse : ICloneable
    {
        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>A response that is also a calibration: identified by its GUID and kind.</summary>
    public abstract class MercuryCalibrationResponse : MercuryResponse, IMercuryCalibration
    {
        protected MercuryCalibrationResponse(CalibrationTypes calibrationType)
        {
            CalibrationType = calibrationType;
        }

        public Guid GUID { get; set; }
        public CalibrationTypes CalibrationType { get; set; }
    }
}
