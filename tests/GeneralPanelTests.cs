/*
 * Exercises the general panel view model against the one simulated instrument that every test
 * shares. Each test resolves the panel and drives its commands through Ui.Press, which fails
 * unless the command is enabled and then executes it. The test then checks both the panel's
 * localized text and the PCU or Cortex values that the command changed. Tests that change the
 * furnace type, temperatures, online flags or step time undo these in finally blocks, so later
 * tests start from a standard, 25-degree, online instrument. Waits use Ui.PumpUntil or
 * Ui.WaitForFurnace, which pump messages until a condition holds and fail after the timeout.
 */
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentMercuryTga.Nodes;
using CalroVex.InstrumentMercuryTypes.Statuses;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.PCU;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryTgaViewModels.ViewModels;
using CalroVex.ThermalResources.Properties;
using Xunit;

namespace CalroVex.MercuryTgaViewModels.Tests
{
    public class GeneralPanelTests
    {
        /// <summary>
        /// Shorthands for the shared host's PCU and Cortex nodes, which every test in this class
        /// reads and sets.
        /// </summary>
        private static TGAPCUNode Pcu => Ui.Host.Instrument.PCU;
        private static TGACortexNode Cortex => Ui.Host.Instrument.Cortex;

        [Fact]
        public void FurnaceButtonOpensStopsAndClosesTheFurnace() => Ui.Run(() =>
        {
            var panel = Ui.Host.Resolve<IGeneralViewModel>();
            // The test relies on the closed furnace left by earlier tests, for which the panel
            // offers opening.
            Assert.Equal(Resources.OpenTheFurnace, panel.FurnaceState);

            // Right after the press the motion has only begun: the PCU reports downward motion and
            // the panel shows the in-motion text, well before the position reaches open.
            Ui.Press(panel.FurnaceCommand);
            Assert.Equal(MercuryMotionState.IsInDown, Pcu.FurnaceMotionState);
            Assert.Equal(Resources.FurnaceInMotion, panel.FurnaceState);
            Ui.WaitForFurnace(MercuryFurnacePositionState.IsOpen);
            Assert.Equal(Resources.CloseTheFurnace, panel.FurnaceState);

            // Two presses in a row: the first starts closing and the second, as the asserts show,
            // halts it midway, leaving the position in motion with no movement and the panel
            // offering to open again.
            Ui.Press(panel.FurnaceCommand);
            Ui.Press(panel.FurnaceCommand);
            Assert.Equal(MercuryFurnacePositionState.IsInMotion, Pcu.FurnacePositionState);
            Assert.Equal(MercuryMotionState.NotInMotion, Pcu.FurnaceMotionState);
            Assert.Equal(Resources.OpenTheFurnace, panel.FurnaceState);

            // From the halted midway position one press opens fully and the next closes, returning
            // the panel to its starting text.
            Ui.Press(panel.FurnaceCommand);
            Ui.WaitForFurnace(MercuryFurnacePositionState.IsOpen);
            Ui.Press(panel.FurnaceCommand);
            Ui.WaitForFurnace(MercuryFurnacePositionState.IsClosed);
            Assert.Equal(Resources.OpenTheFurnace, panel.FurnaceState);
        });

        [Fact]
        public void AboveFiveHundredDegreesOnlyAnOpenOrIG1000FurnaceMoves() => Ui.Run(() =>
        {
            var panel = Ui.Host.Resolve<IGeneralViewModel>();
            try
            {
                // 501 is just above the 500-degree limit; with a standard, closed furnace the
                // command must be disabled.
                Cortex.CurrentControlTemperature = 501;
                Assert.False(panel.FurnaceCommand.CanExecute(null), "a hot closed furnace cannot be opened");

                // Changing only the furnace type to IG1000 re-enables the command at the same 501
                // degrees.
                Pcu.FurnaceType = TgaFurnaceTypes.IG1000;
                Assert.True(panel.FurnaceCommand.CanExecute(null));
                Pcu.FurnaceType = TgaFurnaceTypes.Standard;

                // Opened while cold, then heated to 501: the test expects an open furnace to stay
                // closable above the limit.
                Cortex.CurrentControlTemperature = 25;
                Ui.Press(panel.FurnaceCommand);
                Ui.WaitForFurnace(MercuryFurnacePositionState.IsOpen);
                Cortex.CurrentControlTemperature = 501;
                Ui.Press(panel.FurnaceCommand);
                Ui.WaitForFurnace(MercuryFurnacePositionState.IsClosed);
            }
            finally
            {
                // Restored even when an assert fails, because every later test uses the same
                // instrument.
                Pcu.FurnaceType = TgaFurnaceTypes.Standard;
                Cortex.CurrentControlTemperature = 25;
            }
        });

        [Fact]
        public void AirCoolGivesTheFirstFailingReasonThenToggles() => Ui.Run(() =>
        {
            var instrument = Ui.Host.Instrument;
            var panel = Ui.Host.Resolve<IGeneralViewModel>();
            // CanExecute is called before the state is read so that the reason text reflects the
            // checks for the current instrument state.
            string Reason()
            {
                panel.AirCoolCommand.CanExecute(null);
                return panel.AirCoolState;
            }

            try
            {
                // Opens at the normal step time, then makes each step last 60 seconds so the close
                // started next stays in progress, keeping the instrument busy while every other
                // check also fails.
                Pcu.OpenFurnace(null);
                Ui.WaitForFurnace(MercuryFurnacePositionState.IsOpen);
                instrument.StepMilliseconds = 60000;
                Pcu.CloseFurnace(null);
                instrument.GDM.IsOnline = false;
                Pcu.FurnaceType = TgaFurnaceTypes.IG1000;
                Cortex.CurrentTemperature = 1001;
                // With every condition failing at once (busy, GDM offline, furnace not open,
                // IG1000 at 1001 degrees), the busy reason is the one reported, so busy is checked
                // first.
                Assert.Equal(Resources.InstrumentNotIdle, Reason());

                // Stopping the motion clears busy and exposes the next reason, the offline GDM;
                // bringing the GDM online then exposes the unopened furnace.
                Pcu.StopMotion();
                Assert.Equal(Resources.GDMOffline, Reason());
                instrument.GDM.IsOnline = true;
                Assert.Equal(Resources.FurnaceNotOpen, Reason());

                // Back to the 30 ms step so that reopening ends well inside the 10-second pump
                // timeout, which a 60-second step would exceed.
                instrument.StepMilliseconds = 30;
                Pcu.OpenFurnace(null);
                Ui.WaitForFurnace(MercuryFurnacePositionState.IsOpen);
                // The limit depends on the furnace type: 1001 is over IG1000's 1000, and 600 is
                // over the standard furnace's 500; at 25 every check passes and the panel offers
                // to turn air cool on.
                Assert.Equal(string.Format(Resources.TemperatureOverX, 1000), Reason());
                Pcu.FurnaceType = TgaFurnaceTypes.Standard;
                Cortex.CurrentTemperature = 600;
                Assert.Equal(string.Format(Resources.TemperatureOverX, 500), Reason());
                Cortex.CurrentTemperature = 25;
                Assert.Equal(Resources.TurnOnAirCool, Reason());

                // Each press toggles the GDM air-cool solenoid, and the offered action flips
                // between on and off.
                Ui.Press(panel.AirCoolCommand);
                Assert.Equal(MercurySolenoidState.IsOn, instrument.GDM.AirCool);
                Assert.Equal(Resources.TurnOffAirCool, Reason());
                Ui.Press(panel.AirCoolCommand);
                Assert.Equal(MercurySolenoidState.IsOff, instrument.GDM.AirCool);
            }
            finally
            {
                // The step time is restored before the final close so that the wait for the closed
                // furnace ends within the timeout.
                instrument.StepMilliseconds = 30;
                instrument.GDM.IsOnline = true;
                Pcu.FurnaceType = TgaFurnaceTypes.Standard;
                Cortex.CurrentTemperature = 25;
                Pcu.CloseFurnace(null);
                Ui.WaitForFurnace(MercuryFurnacePositionState.IsClosed);
            }
        });

        [Fact]
        public void EventHeatExchangerAndSettingsButtonsReachTheInstrumentAndHost() => Ui.Run(() =>
        {
            var panel = Ui.Host.Resolve<IGeneralViewModel>();

            // The event command toggles Cortex event 1; while it is on, the tooltip offers
            // disabling, and taking the Cortex offline disables the command.
            Ui.Press(panel.EventCommand);
            Assert.True(Cortex.Event1On);
            Assert.Equal(Resources.Disable_Disable_Event, panel.EventToolTip);
            Ui.Press(panel.EventCommand);
            Assert.False(Cortex.Event1On);
            Cortex.IsOnline = false;
            Assert.False(panel.EventCommand.CanExecute(null));
            Cortex.IsOnline = true;

            // The heat exchanger toggles the same way but is refused while a procedure is running
            // and allowed again once it stops.
            Ui.Press(panel.HeatExchangerCommand);
            Assert.True(Cortex.HeatExchangerOn);
            Assert.Equal(Resources.StringDisable_Heat_Exchanger, panel.HeatExchangerLocalizedState);
            Cortex.ProcedureRunStatus = MercuryProcedureRunStatus.IsRunning;
            Assert.False(panel.HeatExchangerCommand.CanExecute(null));
            Cortex.ProcedureRunStatus = MercuryProcedureRunStatus.IsRunningNot;
            Ui.Press(panel.HeatExchangerCommand);
            Assert.False(Cortex.HeatExchangerOn);

            // The settings command reaches the host's application service, whose last recorded
            // request names the global options page.
            Ui.Press(panel.SettingsCommand);
            Assert.Equal("Options page OptionsGlobal", Ui.Host.ApplicationService.Requests[Ui.Host.ApplicationService.Requests.Length - 1]);
        });

        [Fact]
        public void UnloadIsOfferedOnlyForTheSampleFromTheLoader() => Ui.Run(() =>
        {
            var panel = Ui.Host.Resolve<IGeneralViewModel>();

            Ui.Press(panel.LoadCommand);
            // Waits for the load to finish with the loader as the return location and the
            // instrument idle; only then is unload offered, and active PCU errors disable both
            // load and unload.
            Ui.PumpUntil(() => Pcu.SampleReturnLocation == (int)TGAAutoloaderLocation.Loader && !Cortex.InstrumentIsBusy, "the sample is loaded");
            Assert.True(panel.UnloadCommand.CanExecute(null));
            Pcu.HasActiveErrors = true;
            Assert.False(panel.UnloadCommand.CanExecute(null));
            Assert.False(panel.LoadCommand.CanExecute(null));
            Pcu.HasActiveErrors = false;

            // A sample loaded from tray location 3 instead of the loader must not offer unload.
            Pcu.LoadSample(3);
            Ui.PumpUntil(() => Pcu.SampleReturnLocation == 3 && !Cortex.InstrumentIsBusy, "pan 3 is loaded");
            Assert.False(panel.UnloadCommand.CanExecute(null));
            // Tare items are indexed from zero, so item 2 is pan 3's tare.
            Ui.Press(panel.TareCommand);
            Ui.PumpUntil(() => Ui.Host.Instrument.Transducer.TareItems[2].TareState == MercuryTareState.Valid, "the sample pan is tared");

            // Pan 9 goes to the front, then reset homes the autosampler with pan 1 at the front;
            // the final unload returns the location to 0, so later tests start with no sample
            // loaded.
            Pcu.PanToFront(9);
            Ui.PumpUntil(() => Pcu.PanAtFront == 9 && !Cortex.InstrumentIsBusy, "pan 9 is at the front");
            Ui.Press(panel.ResetCommand);
            Ui.PumpUntil(() => Pcu.PanAtFront == 1, "the autosampler is home");
            Pcu.UnloadSample(null);
            Ui.PumpUntil(() => Pcu.SampleReturnLocation == 0 && !Cortex.InstrumentIsBusy, "the sample is unloaded");
        });

        [Fact]
        public void GdmRegionShowsTheBlendingViewWhileTheBlendingGdmIsOnline() => Ui.Run(() =>
        {
            var instrument = Ui.Host.Instrument;
            var regions = Ui.Host.RegionManager;
            try
            {
                // The region is first sent a null request and the blending GDM is brought online
                // before the panel is resolved, so the view awaited at start comes from the
                // panel's own choice.
                regions.RequestNavigate("GdmRegion", null);
                instrument.BlendingGdm.IsOnline = true;
                Ui.Host.Resolve<IGeneralViewModel>();
                Ui.PumpUntil(() => regions.ViewIn("GdmRegion") == "BlendingGdmView", "the blending view is shown at start");

                // Taking the blending GDM offline switches the region to the balance view.
                instrument.BlendingGdm.IsOnline = false;
                Ui.PumpUntil(() => regions.ViewIn("GdmRegion") == "BalanceGdmView", "the balance view is shown");

                // With the blending GDM online again and the region reset, the test expects a
                // change to the ordinary GDM's online state to bring back the blending view.
                instrument.BlendingGdm.IsOnline = true;
                regions.RequestNavigate("GdmRegion", null);
                instrument.GDM.IsOnline = false;
                Ui.PumpUntil(() => regions.ViewIn("GdmRegion") == "BlendingGdmView", "the GDM change shows the blending view");
            }
            finally
            {
                instrument.BlendingGdm.IsOnline = false;
                instrument.GDM.IsOnline = true;
            }
        });

        [Fact]
        public void ReadingsFollowTheUnitsAndTheAutosamplerOption() => Ui.Run(() =>
        {
            var panel = Ui.Host.Resolve<IGeneralViewModel>();
            try
            {
                // 100 °C becomes 212 °F (100 × 9/5 + 32) once the host's units service switches
                // the display unit for temperature.
                Cortex.CurrentTemperature = 100;
                Assert.Equal("100 °C", panel.TemperatureReading);
                Ui.Host.UnitsService.SetDisplayUnits(VariableConstants.Temperature, "°F");
                Assert.Equal("212 °F", panel.TemperatureReading);

                // The reset tooltip names the autoloader until a single-pan tare of pan 5 starts,
                // then names the autosampler; the wait lets the tare end before the finally block
                // restores units and temperature.
                Assert.Equal(Resources.ResetAutoloader, panel.ResetToolTip);
                Ui.Host.Instrument.Transducer.TareSinglePan(5);
                Assert.Equal(Resources.ResetAutosampler, panel.ResetToolTip);
                Ui.PumpUntil(() => !Cortex.InstrumentIsBusy, "the tare ends");
            }
            finally
            {
                Ui.Host.UnitsService.SetDisplayUnits(VariableConstants.Temperature, "°C");
                Cortex.CurrentTemperature = 25;
            }
        });
    }
}
