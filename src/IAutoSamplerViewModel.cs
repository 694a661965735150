/*
 * Contract for an autosampler view model over an IMercuryInstrument. It exposes commands for
 * reset, furnace, unload, settings, load, tare, tray configuration, pan-to-front and the tare and
 * preweigh pages, along with pan numbers and furnace and tooltip text.
 */
using CalroVex.InstrumentSupport;
using CalroVex.PrismUtility;
using System.Windows.Input;

namespace CalroVex.MercuryTgaViewModels.ViewModels
{
    public interface IAutoSamplerViewModel : IViewModel<IMercuryInstrument>
    {
        ICommand ResetCommand { get; }
        ICommand FurnaceCommand { get; }
        ICommand UnloadSampleCommand { get; }
        ICommand SettingsCommand { get; }

        ICommand LoadSamplePanNumberCommand { get; }
        ICommand TareCommand { get; }
        ICommand TrayConfigCommand { get; }
        ICommand TarePageCommand { get; }
        ICommand PreweighPageCommand { get; }

        /// <summary>
        /// Get-only, unlike the three settable pan number properties that follow.
        /// </summary>
        int SamplePanLoaded { get; }

        int LoadSamplePanNumber { get; set; }
        int PanToFrontNumber { get; set; }
        int TarePanNumber { get; set; }

        string FurnaceState { get; }
        string UnloadSampleTooltip { get; }
        ICommand PanToFrontCommand { get; }
    }
}
