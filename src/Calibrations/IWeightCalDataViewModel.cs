/*
 * Contract for a weight calibration data view model over an IMercuryInstrument that adds only read
 * access to the application service.
 */
using CalroVex.MercuryCommonApplicationService;
using CalroVex.InstrumentSupport;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryTgaViewModels.ViewModels.Calibrations
{
    public interface IWeightCalDataViewModel : IViewModel<IMercuryInstrument>
    {
        IApplicationService ApplicationService { get; }
    }
}
