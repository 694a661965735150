using CalroVex.MercuryCommonCalibrationService;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.AutoCalibrations
{
    /// <summary>
    /// DTA automatic calibration contract: the tab's manual DTA test.
    /// </summary>
    public interface IDtaAutoCalViewModel : IViewModel<ICalibrationService>
    {
    }
}
