/*
 * Drives the pre-weigh screen's tray control against the shared simulated instrument, checking
 * that pan checks, the centre button and pan states stay in step with the transducer's pre-weigh
 * node. Each test opens the screen through OpenWithNothingSelected, because pan selections stay on
 * the shared instrument between tests. Runs happen inside Ui.RunSlowly, where each instrument step
 * takes 400 ms so the screen can see pans mid-run. ChangesFromOtherThreads confirms that every
 * tray update arrives on the test's own thread.
 */
using System;
using System.Linq;
using CalroVex.InstrumentMercuryTga.Nodes.Transducer;
using CalroVex.MercuryCommonViewModels.WinFormControlsFromDiscovery;
using CalroVex.MercuryTgaViewModels.ViewModels;
using CalroVex.ThermalResources.Properties;
using Xunit;

namespace CalroVex.MercuryTgaViewModels.Tests
{
    public class PreWeighScreenTests
    {
        private static TGAPreWeigh PreWeigh => Ui.Host.Instrument.Transducer.PreWeigh;

        [Fact]
        public void PreWeighsTheCheckedPansAndMarksThemPassed() => Ui.Run(() =>
        {
            var screen = OpenWithNothingSelected();
            var fromOtherThreads = Ui.ChangesFromOtherThreads(screen.TrayProgressControl);
            var tray = screen.TrayProgressControl.Tray;
            tray.Pans[0].Checked = true;
            tray.Pans[1].Checked = true;
            Ui.PumpUntil(() => tray.ButtonState == TrayControl.StartButtonState.Start, "Start is offered");
            // The expected estimate for two checked pans is 320 seconds.
            Assert.Equal(TimeSpan.FromSeconds(320), tray.TimeRemaining);

            Ui.RunSlowly(() =>
            {
                Ui.PressCentreButton(tray);
                // The run counts as over only when the tray has nothing checked and no instrument
                // pre-weigh pan is selected, so neither side is still catching up when the asserts
                // run.
                Ui.PumpUntil(() => tray.CheckedItems == 0 && !PreWeigh.PreWeighPans.Any(pan => pan.IsSelected), "the run ends and the selection is cleared");
            });

            Assert.False(PreWeigh.PreWeighActive);
            // Only the two checked pans become Passed; the unchecked third pan stays Available,
            // and the second pan has a weight above zero.
            Assert.All(tray.Pans.Take(2), pan => Assert.Equal(PanState.Actionstate.Passed, pan.ActionState));
            Assert.Equal(PanState.Actionstate.Available, tray.Pans[2].ActionState);
            Assert.True(PreWeigh.PreWeighPans[1].Weight > 0);
            // Zero means every repaint, button change and pan check change happened on this test's
            // thread.
            Assert.Equal(0, fromOtherThreads());
        });

        [Fact]
        public void StopEndsTheRun() => Ui.Run(() =>
        {
            var screen = OpenWithNothingSelected();
            var tray = screen.TrayProgressControl.Tray;
            tray.Pans[0].Checked = true;
            tray.Pans[1].Checked = true;
            tray.Pans[2].Checked = true;
            Ui.PumpUntil(() => tray.ButtonState == TrayControl.StartButtonState.Start, "Start is offered");

            Ui.RunSlowly(() =>
            {
                Ui.PressCentreButton(tray);
                // Pressed again once pan 2 has passed, the centre button acts as Stop: pre-weigh
                // ends at once and pan 3 is never weighed.
                Ui.PumpUntil(() => tray.Pans[1].ActionState == PanState.Actionstate.Passed, "the second pan is weighed");
                Ui.PressCentreButton(tray);
                Assert.False(PreWeigh.PreWeighActive);
                Ui.PumpUntil(() => tray.CheckedItems == 0, "the screen sees the run end");
            });

            Assert.Equal(PanState.Actionstate.Passed, tray.Pans[1].ActionState);
            Assert.Equal(PanState.Actionstate.Available, tray.Pans[2].ActionState);
        });

        [Fact]
        public void StartIsRefusedWhileThePcuHasActiveErrors() => Ui.Run(() =>
        {
            var screen = OpenWithNothingSelected();
            var tray = screen.TrayProgressControl.Tray;
            tray.Pans[4].Checked = true;
            Ui.PumpUntil(() => tray.ButtonState == TrayControl.StartButtonState.Start, "Start is offered");
            var pcu = Ui.Host.Instrument.PCU;
            try
            {
                // Errors are raised only around the press and cleared in finally, so a failing
                // press cannot leave the shared PCU in error.
                pcu.HasActiveErrors = true;
                Ui.PressCentreButton(tray);
            }
            finally
            {
                pcu.HasActiveErrors = false;
            }

            Assert.False(PreWeigh.PreWeighActive);
            // The refusal appears as the host's last message box, a warning built from the
            // not-ready title and note resources.
            Assert.Equal($"Warning: {Resources.InstrumentNotReadyTitle} - None ({Resources.InstrumentNotReadyNote})", Ui.Host.ApplicationService.MessageBoxes.Last());
        });

        [Fact]
        public void SelectNoneClearsTheInstrumentsSelection() => Ui.Run(() =>
        {
            var screen = OpenWithNothingSelected();
            var tray = screen.TrayProgressControl.Tray;
            tray.Pans[3].Checked = true;
            tray.Pans[8].Checked = true;
            // Checking pans 4 and 9 (indexes 3 and 8) selects them on the instrument; the wait is
            // on index 8, the later check.
            Ui.PumpUntil(() => PreWeigh.PreWeighPans[8].IsSelected, "pan 9 is selected");

            // Selecting none clears the tray, withdraws the Start offer and must also deselect
            // every instrument pre-weigh pan.
            tray.SelectAll(false);
            Ui.PumpUntil(() => tray.ButtonState == TrayControl.StartButtonState.None, "Start is no longer offered");
            Assert.DoesNotContain(PreWeigh.PreWeighPans, pan => pan.IsSelected);
        });

        [Fact]
        public void ShowingTheScreenShowsWhichPansAreAvailable() => Ui.Run(() =>
        {
            var screen = OpenWithNothingSelected();
            try
            {
                // Pan 6 (index 5) is made unavailable on the instrument, and the tray shows it
                // once the screen is told it became visible; its neighbour at index 6 stays
                // Available.
                PreWeigh.PreWeighPans[5].Available = false;
                screen.VisibleChanged(true);
                Ui.PumpUntil(() => screen.TrayProgressControl.Tray.Pans[5].ActionState == PanState.Actionstate.Disabled, "pan 6 shows disabled");
                Assert.Equal(PanState.Actionstate.Available, screen.TrayProgressControl.Tray.Pans[6].ActionState);
            }
            finally
            {
                PreWeigh.PreWeighPans[5].Available = true;
            }
        });

        /// <summary>
        /// Clears selections left on the shared instrument by earlier tests, then resolves the
        /// screen, so it starts with no pan checked.
        /// </summary>
        private static ITgaPreWeighViewModel OpenWithNothingSelected()
        {
            PreWeigh.PreWeighPans.ForEach(pan => pan.IsSelected = false);
            return Ui.Host.Resolve<ITgaPreWeighViewModel>();
        }
    }
}
