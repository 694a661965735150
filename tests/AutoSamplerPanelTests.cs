/*
 * Drives the autosampler panel view model against the simulated instrument on Ui.Host. A command
 * is pressed through Ui.Press, then Ui.PumpUntil waits for the PCU or Cortex node to reach the
 * state named in its message. Between the press and completion the tests check CanExecute, showing
 * which buttons stay off while the instrument is busy. Instrument settings a test changes, such as
 * step time, furnace type and temperature, are set back in finally blocks.
 */
using System.Linq;
using CalroVex.InstrumentMercuryTga.Nodes;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.PCU;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryTgaViewModels.ViewModels;
using CalroVex.ThermalResources.Properties;
using Xunit;

namespace CalroVex.MercuryTgaViewModels.Tests
{
    public class AutoSamplerPanelTests
    {
        /// <summary>
        /// Both nodes are read from the host on every use.
        /// </summary>
        private static TGAPCUNode Pcu => Ui.Host.Instrument.PCU;
        private static TGACortexNode Cortex => Ui.Host.Instrument.Cortex;

        /// <summary>
        /// Unload is off with no pan loaded, and loading pan 3 turns load off until the pan is
        /// loaded; the unload tooltip then names pan 3. Unloading turns unload off, and it stays
        /// off once no pan is loaded.
        /// </summary>
        [Fact]
        public void LoadsAPanThenUnloadsIt() => Ui.Run(() =>
        {
            var panel = Ui.Host.Resolve<IAutoSamplerViewModel>();
            Assert.False(panel.UnloadSampleCommand.CanExecute(null));

            panel.LoadSamplePanNumber = 3;
            Ui.Press(panel.LoadSamplePanNumberCommand);
            Assert.False(panel.LoadSamplePanNumberCommand.CanExecute(null));
            Ui.PumpUntil(() => panel.SamplePanLoaded == 3 && panel.LoadSamplePanNumberCommand.CanExecute(null), "pan 3 is loaded");
            Assert.Equal(string.Format(Resources.UnloadSamplePan, 3), panel.UnloadSampleTooltip);

            Ui.Press(panel.UnloadSampleCommand);
            Assert.False(panel.UnloadSampleCommand.CanExecute(null));
            Ui.PumpUntil(() => panel.SamplePanLoaded == 0 && !Cortex.InstrumentIsBusy, "the pan is unloaded");
            // The notification log records the unload as "Button: " followed by the same text as
            // the tooltip.
            Assert.Contains("Button: " + string.Format(Resources.UnloadSamplePan, 3), Ui.Host.Notifications.Lines);
            Assert.False(panel.UnloadSampleCommand.CanExecute(null));
        });

        /// <summary>
        /// All four movement commands go off while pan 7 turns to the front and come back on once
        /// the instrument is idle. The wait also needs at least two CanExecuteChanged events from
        /// tare, so the buttons are known to have been re-evaluated.
        /// </summary>
        [Fact]
        public void MovementAndTareWaitWhileTheInstrumentIsBusy() => Ui.Run(() =>
        {
            var panel = Ui.Host.Resolve<IAutoSamplerViewModel>();
            var movements = new[] { panel.LoadSamplePanNumberCommand, panel.ResetCommand, panel.PanToFrontCommand, panel.TareCommand };
            var reEvaluations = 0;
            panel.TareCommand.CanExecuteChanged += (sender, args) => reEvaluations++;
            try
            {
                // A longer step keeps the instrument busy long enough to check the commands right
                // after the press; the finally sets the step back to 30.
                Ui.Host.Instrument.StepMilliseconds = 300;
                panel.PanToFrontNumber = 7;
                Ui.Press(panel.PanToFrontCommand);
                Assert.All(movements, command => Assert.False(command.CanExecute(null)));
                Ui.PumpUntil(() => Pcu.PanAtFront == 7 && !Cortex.InstrumentIsBusy && reEvaluations >= 2, "pan 7 is at the front, the instrument idle and the buttons re-evaluated");
                Assert.All(movements, command => Assert.True(command.CanExecute(null)));
            }
            finally
            {
                Ui.Host.Instrument.StepMilliseconds = 30;
            }

            Ui.Press(panel.ResetCommand);
            // Reset is done once pan 1 is at the front and reset can run again.
            Ui.PumpUntil(() => Pcu.PanAtFront == 1 && panel.ResetCommand.CanExecute(null), "the autosampler is home");
            panel.TarePanNumber = 5;
            Ui.Press(panel.TareCommand);
            // TareItems is zero-based, so index 4 holds pan 5. The tare turns valid before the
            // instrument stops being busy, so the end of the tare is awaited separately.
            Ui.PumpUntil(() => Ui.Host.Instrument.Transducer.TareItems[4].TareState == MercuryTareState.Valid, "pan 5 is tared");
            Ui.PumpUntil(() => !Cortex.InstrumentIsBusy, "the tare ends");
        });

        /// <summary>
        /// The button text names the next action: open while the furnace is closed, close once it
        /// is open.
        /// </summary>
        [Fact]
        public void FurnaceButtonTogglesTheFurnace() => Ui.Run(() =>
        {
            var panel = Ui.Host.Resolve<IAutoSamplerViewModel>();
            Assert.Equal(Resources.OpenTheFurnace, panel.FurnaceState);
            Ui.Press(panel.FurnaceCommand);
            Ui.WaitForFurnace(MercuryFurnacePositionState.Open);
            Assert.Equal(Resources.CloseTheFurnace, panel.FurnaceState);
            Ui.Press(panel.FurnaceCommand);
            Ui.WaitForFurnace(MercuryFurnacePositionState.Closed);
        });

        /// <summary>
        /// At 501 degrees the furnace command is off for the standard and IG1000 furnaces and on
        /// only for the external one; the finally puts back the standard furnace at 25 degrees.
        /// </summary>
        [Fact]
        public void AboveFiveHundredDegreesOnlyAnExternalFurnaceOpens() => Ui.Run(() =>
        {
            var panel = Ui.Host.Resolve<IAutoSamplerViewModel>();
            try
            {
                Cortex.CurrentControlTemperature = 501;
                Assert.False(panel.FurnaceCommand.CanExecute(null));
                Pcu.FurnaceType = TgaFurnaceTypes.IG1000;
                Assert.False(panel.FurnaceCommand.CanExecute(null));
                Pcu.FurnaceType = TgaFurnaceTypes.EXTERNAL;
                Assert.True(panel.FurnaceCommand.CanExecute(null));
            }
            finally
            {
                Pcu.FurnaceType = TgaFurnaceTypes.Standard;
                Cortex.CurrentControlTemperature = 25;
            }
        });

        [Fact]
        public void PageButtonsAskTheApplication() => Ui.Run(() =>
        {
            var panel = Ui.Host.Resolve<IAutoSamplerViewModel>();
            Ui.Press(panel.SettingsCommand);
            Ui.Press(panel.TrayConfigCommand);
            Ui.Press(panel.TarePageCommand);
            Ui.Press(panel.PreweighPageCommand);
            // Only the last four requests are compared, so requests from earlier tests on the
            // shared host do not count; their order follows the presses.
            Assert.Equal(
                new[] { "Options page OptionsAutoSampler", "Tray configuration", "Tare page", "Preweigh page" },
                Ui.Host.ApplicationService.Requests.Skip(Ui.Host.ApplicationService.Requests.Length - 4));
        });
    }
}
