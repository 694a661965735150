/*
 * Shared shape for weight calibration view models over an IMercuryInstrument: a settable
 * application service, localized status and step text, and start and stop commands.
 */
using System.Windows.Input;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.InstrumentSupport;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.WeightCal
{
    public interface IBaseWeightCalModel : IViewModel<IMercuryInstrument>
    {
        IApplicationService ApplicationService { set; get; }
        string LocalizedStatus { get; }
        string LocalizedStep { get; }

        ICommand StopCommand { get; }
        ICommand StartCommand { get; }
    }
}
