/*
 * Checks that the shared host registers exactly 17 view model interfaces. Each must resolve to a
 * class named as the interface without its first character, so IGeneralViewModel resolves to
 * GeneralViewModel, and view models over the instrument must hold the host's own instrument.
 */
using CalroVex.InstrumentSupport;
using CalroVex.PrismUtility;
using Xunit;

namespace CalroVex.MercuryTgaViewModels.Tests
{
    public class ModuleTests
    {
        [Fact]
        public void EveryRegisteredInterfaceResolvesToItsClassOverTheInstrument() => Ui.Run(() =>
        {
            Assert.Equal(17, Ui.Host.ViewModelInterfaces.Count);
            foreach (var viewModelInterface in Ui.Host.ViewModelInterfaces)
            {
                var viewModel = Ui.Host.Resolve(viewModelInterface);

                Assert.Equal(viewModelInterface.Name.Substring(1), viewModel.GetType().Name);
                if (viewModel is ViewModel<IMercuryInstrument> overInstrument)
                {
                    Assert.Same(Ui.Host.Instrument, overInstrument.Model);
                }
            }
        });
    }
}
