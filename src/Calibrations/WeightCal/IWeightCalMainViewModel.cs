/*
 * Contract for the main weight calibration view model, which exposes a read-only BalanceControl
 * over an IMercuryInstrument.
 */
using CalroVex.MercuryCommonViewModels.WinFormControlsFromDiscovery;
using CalroVex.InstrumentSupport;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.WeightCal
{
    public interface IWeightCalMainViewModel : IViewModel<IMercuryInstrument>
    {
        BalanceControl BalanceUiControl { get; }
    }
}
