/*
 * Contract for an auto-calibration tab view model over ICalibrationService, exposing the
 * instrument type, three bindable commands and the services it works with.
 */
using System.Windows.Input;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.AutoCalibrations
{
    public interface IAutoCalibrationTabViewModel : IViewModel<ICalibrationService>
    {
        MercuryInstrumentTypes InstrumentType { get; }
        ICommand DefaultCommand { get; }
        ICommand SelectFilePath { get; }
        ICommand ViewLoaded { get; }

        /// <summary>
        /// All four services are get-only here, so consumers of the interface can use them but
        /// cannot swap them.
        /// </summary>
        IMercuryInstrument InstrumentService { get; }
        INotificationService NotificationService { get; }
        ITestService TestService { get; }
        IApplicationService AppService { get; }
    }
}
