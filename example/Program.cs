// The start: does the host application's part. It starts the host stand-in, resolves every view model
// that the module registers, prints each with its class and a live value, and pumps the message loop.
using System;
using CalroVex.HostApplication;
using CalroVex.MercuryTgaViewModels.ViewModels;

internal static class Program
{
    [STAThread]
    private static int Main()
    {
        var host = Host.Start();
        foreach (var viewModelInterface in host.ViewModelInterfaces)
        {
            var viewModel = host.Resolve(viewModelInterface);
            Console.WriteLine($"{viewModelInterface.Name} -> {viewModel.GetType().FullName}{LiveValue(viewModel)}");
        }

        Host.PumpUntil(() => false, 500);
        return 0;
    }

    private static string LiveValue(object viewModel)
    {
        switch (viewModel)
        {
            case IGeneralViewModel general:
                return $": temperature {general.TemperatureReading}, furnace button \"{general.FurnaceState}\"";
            case IAutoSamplerViewModel autoSampler:
                return $": furnace button \"{autoSampler.FurnaceState}\", sample pan loaded {autoSampler.SamplePanLoaded}";
            case ITGATareViewModel tare:
                return $": {tare.TrayProgressControl.Tray.Pans.Count} pans on the tray";
            case ITgaServicePageViewModel servicePage:
                return $": {servicePage.RoomTemperatureOnInstrument} (room temperature on the instrument)";
            default:
                return "";
        }
    }
}
