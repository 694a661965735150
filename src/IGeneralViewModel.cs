/*
 * Contract for a general instrument view model over an IMercuryInstrument. It has nine commands
 * covering furnace, event, air cooling, settings, heat exchanger, reset, load, unload and tare,
 * plus strings for temperature, component states and tooltips, all of them get-only.
 */
using System.Windows.Input;
using CalroVex.InstrumentSupport;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryTgaViewModels.ViewModels
{
    public interface IGeneralViewModel : IViewModel<IMercuryInstrument>
    {
        ICommand FurnaceCommand { get; }
        ICommand EventCommand { get; }
        ICommand AirCoolCommand { get; }
        ICommand SettingsCommand { get; }
        ICommand HeatExchangerCommand { get; }
        ICommand ResetCommand { get; }

        ICommand LoadCommand { get; }
        ICommand UnloadCommand { get; }
        ICommand TareCommand { get; }
        string TemperatureReading { get; }
        string FurnaceState { get; }
        string AirCoolState { get; }
        string HeatExchangerLocalizedState { get; }
        string EventToolTip { get; }
        string ResetToolTip { get; }
    }
}
