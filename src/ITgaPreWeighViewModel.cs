/*
 * Extends the tray configuration contract for preweighing with a TGAInstrument, a settable
 * progress tray control and a visibility change hook.
 */
using CalroVex.MercuryCommonViewModels.ViewModel;
using CalroVex.MercuryCommonViewModels.WinFormControlsFromDiscovery;

namespace CalroVex.MercuryTgaViewModels.ViewModels
{
    public interface ITgaPreWeighViewModel : ITrayConfigViewModel
    {
        InstrumentMercuryTga.TGAInstrument TgaInstrument { get; }

        ProgressTrayControl TrayProgressControl { get; set; }

        void VisibleChanged(bool visible);
    }
}
