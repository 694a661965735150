/*
 * Contract for a semi-automatic weight calibration view model over an IMercuryInstrument. It has
 * start and stop commands, separate low and high calibrate commands, and validatable low and high
 * weight inputs.
 */
using CalroVex.InstrumentSupport;
using CalroVex.PrismUtility;
using CalroVex.TAResourcesXAML.SupportClasses.Validators;
using System.Windows.Input;

namespace CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.WeightCal
{
    public interface ISemiWeightCalViewModel : IViewModel<IMercuryInstrument>
    {
        ICommand StartCommand { get; }
        ICommand StopCommand { get; }
        ICommand CalibrateLowCommand { get; }
        ICommand CalibrateHighCommand { get; }

        IValidatableProperty SemiLowWeight { get; set; }
        IValidatableProperty SemiHighWeight { get; set; }
    }
}
