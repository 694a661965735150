/*
 * Contract for a view model over ICalibrationService that holds a shared test, add and remove
 * commands for a data grid, five option flags and two float settings.
 */
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.PrismUtility;
using System.Windows.Input;

namespace CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.AutoCalibrations
{
    public interface ICurieAutoCalViewModel : IViewModel<ICalibrationService>
    {
        ITest CommonTest { set; get; }

        ICommand DataGridAddCommand { set; get; }
        ICommand DataGridRemoveCommand { set; get; }

        bool CalibrationRadioChecked { get; set; }
        bool VerificationRadioChecked { get; set; }
        bool VerifyAfterCalChecked { get; set; }
        bool CalIfVerifyFailsChecked { get; set; }
        bool IsothermChecked { get; set; }

        /// <summary>
        /// Both floats are plain settable values, and the interface puts no unit or range on them.
        /// </summary>
        float RampRate { get; set; }
        float IsothermValue { get; set; }

    }
}
