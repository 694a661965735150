/*
 * Extends the tray configuration contract for tare work on a TGAInstrument, adding a read-only
 * progress tray control, a visibility change hook and a clear-all-tare command.
 */
using CalroVex.MercuryCommonViewModels.ViewModel;
using CalroVex.MercuryCommonViewModels.WinFormControlsFromDiscovery;
using System.Windows.Input;

namespace CalroVex.MercuryTgaViewModels.ViewModels
{
    public interface ITGATareViewModel : ITrayConfigViewModel
    {
        InstrumentMercuryTga.TGAInstrument TgaInstrument { get; } 

        ProgressTrayControl TrayProgressControl { get; }

        void VisibleChanged(bool visible);
        ICommand ClearAllTareCommand { set; get; }
    }
}
