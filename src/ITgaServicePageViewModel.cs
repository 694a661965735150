/*
 * Contract for a service page view model over an IMercuryInstrument. Most calibration values come
 * in pairs, one held as on the instrument and one to set or send, with apply and sometimes get
 * commands. Furnace time reset and time refresh commands are also exposed.
 */
using CalroVex.InstrumentSupport;
using CalroVex.PrismUtility;
using CalroVex.MercuryDeviceSupport;
using System.Windows.Input;

namespace CalroVex.MercuryTgaViewModels.ViewModels
{
    public interface ITgaServicePageViewModel : IViewModel<IMercuryInstrument>
    {
        IMercuryCalibration CurieCalOnInstrument { get; }
        IMercuryCalibration CurieCalToSet { get; set; }
        ICommand ApplyCurieCalibration { get; }
        ICommand GetCurieCalibration { get; }
        ICommand AddCurieCalibrationRow { get; }
        ICommand ApplyMagnetCal { get; }
        ICommand ApplyRoomTemp { get; }
        ICommand ApplyPanPunchCal { get; }
        ICommand ResetFurnaceTime { get; }
        ICommand RefreshTime { get; }
        /// <summary>
        /// Unlike the Curie and Dta pairs, the room temperature and magnet values are settable on
        /// the instrument side as well.
        /// </summary>
        IMercuryCalibration RoomTemperature { get; set; }
        IMercuryCalibration RoomTemperatureOnInstrument { get; set; }
        IMercuryCalibration MagnetCalToSend { get; set; }
        IMercuryCalibration MagnetCalOnInstrument { get; set; }

        /// <summary>
        /// The pan punch pair uses MercuryResponse instead of IMercuryCalibration, and its
        /// instrument-side value is get-only.
        /// </summary>
        MercuryResponse PanPunchCalibrationOnInstrument { get; }
        MercuryResponse PanPunchCalibrationToSend { get; set; }

        IMercuryCalibration DtaCalOnInstrument { get; }
        IMercuryCalibration DtaCalToSet { get; set; }
        ICommand ApplyDtaCalibration { get; }
        ICommand GetDtaCalibration { get; }
    }
}
