/*
 * Drives the tare screen's tray control against the shared simulated transducer. It checks that
 * checked pans become tare selections on the transducer and that runs tare them. It also checks
 * how stopping, clearing and instrument readiness change the centre button. Tests that need a
 * clean slate first call ClearTares. Timing comes from the instrument's step time: RunSlowly's 400
 * ms, or 700 ms in one run, keeps each pan in progress long enough for the screen's progress
 * updates to see it.
 */
using System;
using System.Linq;
using CalroVex.InstrumentMercuryTga.Nodes.Transducer;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonViewModels.WinFormControlsFromDiscovery;
using CalroVex.MercuryTgaViewModels.ViewModels;
using Xunit;

namespace CalroVex.MercuryTgaViewModels.Tests
{
    public class TareScreenTests
    {
        private static TGATransducerNode Transducer => Ui.Host.Instrument.Transducer;

        [Fact]
        public void TaresTheCheckedPans() => Ui.Run(() =>
        {
            ClearTares();
            var screen = Ui.Host.Resolve<ITGATareViewModel>();
            var fromOtherThreads = Ui.ChangesFromOtherThreads(screen.TrayProgressControl);
            var tray = screen.TrayProgressControl.Tray;
            tray.Pans[0].Checked = true;
            tray.Pans[2].Checked = true;
            Ui.PumpUntil(() => tray.ButtonState == TrayControl.StartButtonState.StartTareEnabled, "Start is offered");
            // Pans 1 and 3 (indexes 0 and 2) give the same 320-second estimate, and checking index
            // 2 selects transducer tare item 2.
            Assert.Equal(TimeSpan.FromSeconds(320), tray.TimeRemaining);
            Assert.True(Transducer.TareItems[2].SelectForTare);

            Ui.RunSlowly(() =>
            {
                // Each pan then outlasts the screen's one-second progress tick.
                Ui.Host.Instrument.StepMilliseconds = 700;
                Ui.PressCentreButton(tray);
                // A progress of 100 or more marks the first run as finished.
                Ui.PumpUntil(() => screen.TrayProgressControl.Progress >= 100, "the run is complete");

                // A second run over the first run's last pan keeps it checked until it is tared.
                tray.Pans[0].Checked = true;
                tray.Pans[2].Checked = true;
                // The wait needs both the Start offer and progress back at 0, so the next press
                // starts a fresh run rather than acting on the finished one.
                Ui.PumpUntil(() => tray.ButtonState == TrayControl.StartButtonState.StartTareEnabled && screen.TrayProgressControl.Progress == 0, "Start is offered again");
                Ui.PressCentreButton(tray);
                // The wait ends either when taring reaches tray location 3 or when pan 3 loses its
                // check early; the assert then fails in the second case.
                Ui.PumpUntil(() => Transducer.CurrentSamplePanTaring.TrayLocation == 3 || !tray.Pans[2].Checked, "pan 3 is reached");
                Assert.True(tray.Pans[2].Checked, "pan 3 is still checked");
                Ui.PumpUntil(() => screen.TrayProgressControl.Progress >= 100, "the second run is complete");
            });

            // After both runs, pans 1 and 3 hold valid tares, nothing is checked, the instrument
            // is idle, and every tray update came from this thread.
            Assert.Equal(MercuryTareState.Valid, Transducer.TareItems[0].TareState);
            Assert.Equal(MercuryTareState.Valid, Transducer.TareItems[2].TareState);
            Assert.Equal(0, tray.CheckedItems);
            Assert.False(Ui.Host.Instrument.Cortex.InstrumentIsBusy);
            Assert.Equal(0, fromOtherThreads());
        });

        [Fact]
        public void StopEndsTheRunAndLeavesPansNotYetTared() => Ui.Run(() =>
        {
            ClearTares();
            var screen = Ui.Host.Resolve<ITGATareViewModel>();
            var tray = screen.TrayProgressControl.Tray;
            // Selecting all marks every transducer tare item for tare.
            tray.SelectAll(true);
            Ui.PumpUntil(() => tray.ButtonState == TrayControl.StartButtonState.StartTareEnabled, "Start is offered");
            Assert.All(Transducer.TareItems, item => Assert.True(item.SelectForTare));

            Ui.RunSlowly(() =>
            {
                Ui.PressCentreButton(tray);
                Ui.PumpUntil(() => Transducer.TareItems[0].TareState == MercuryTareState.Valid, "the first pan is tared");
                // Pressed again once pan 1 is tared, the centre button acts as Stop; the wait
                // covers the sequence returning to Idle.
                Ui.PressCentreButton(tray);
                Ui.PumpUntil(() => Transducer.TareSequenceState == MercuryTareSequenceState.Idle, "the run stops");
            });

            // Only items from index 2 onward must still be untared.
            Assert.All(Transducer.TareItems.Skip(2), item => Assert.Equal(MercuryTareState.None, item.TareState));
            Assert.False(Ui.Host.Instrument.Cortex.InstrumentIsBusy);
            // Clearing the tray selection must also deselect every transducer item, so no
            // selection is left for later tests.
            tray.SelectAll(false);
            Ui.PumpUntil(() => !Transducer.TareItems.Any(item => item.SelectForTare), "the selection is cleared");
        });

        [Fact]
        public void ClearAllRemovesEveryTareUnlessBusy() => Ui.Run(() =>
        {
            // Pan 4's tare is stored in item 3; the wait also needs the instrument idle before the
            // screen is resolved.
            Transducer.TareSinglePan(4);
            Ui.PumpUntil(() => Transducer.TareItems[3].TareState == MercuryTareState.Valid && !Ui.Host.Instrument.Cortex.InstrumentIsBusy, "pan 4 is tared");
            var screen = Ui.Host.Resolve<ITGATareViewModel>();

            Ui.RunSlowly(() =>
            {
                // While a slow tare of pan 5 runs, clear all is disabled; stopping it inside
                // RunSlowly frees the instrument for the clear-all press below.
                Transducer.TareSinglePan(5);
                Assert.False(screen.ClearAllTareCommand.CanExecute(null));
                Transducer.StopTareCalibration();
            });

            Ui.Press(screen.ClearAllTareCommand);
            // Clear all removes pan 4's tare along with any others, leaving every item at None.
            Assert.All(Transducer.TareItems, item => Assert.Equal(MercuryTareState.None, item.TareState));
        });

        [Fact]
        public void CentreButtonStartsOnlyWithPansCheckedAndTheInstrumentAbleToTare() => Ui.Run(() =>
        {
            var screen = Ui.Host.Resolve<ITGATareViewModel>();
            var fromOtherThreads = Ui.ChangesFromOtherThreads(screen.TrayProgressControl);
            var tray = screen.TrayProgressControl.Tray;
            // With nothing checked, the centre button starts out Disabled.
            Assert.Equal(TrayControl.StartButtonState.Disabled, tray.ButtonState);

            tray.Pans[6].Checked = true;
            Ui.PumpUntil(() => tray.ButtonState == TrayControl.StartButtonState.StartTareEnabled, "Start is offered");
            try
            {
                // With the PCU offline the button moves to the move-to-tare state, and it offers
                // Start again once the PCU is back.
                Ui.Host.Instrument.PCU.IsOnline = false;
                Ui.PumpUntil(() => tray.ButtonState == TrayControl.StartButtonState.MoveToTareEnabled, "the button is disabled with the PCU offline");
                Ui.Host.Instrument.PCU.IsOnline = true;
                Ui.PumpUntil(() => tray.ButtonState == TrayControl.StartButtonState.StartTareEnabled, "Start is offered again");

                // A disconnected instrument shows on the button only after VisibleChanged; a press
                // in that state starts no tare, so the sequence stays Idle.
                Ui.Host.Instrument.IsConnected = false;
                screen.VisibleChanged(true);
                Ui.PumpUntil(() => tray.ButtonState == TrayControl.StartButtonState.MoveToTareEnabled, "the button is disabled");
                Ui.PressCentreButton(tray);
                Assert.Equal(MercuryTareSequenceState.Idle, Transducer.TareSequenceState);
            }
            finally
            {
                Ui.Host.Instrument.PCU.IsOnline = true;
                Ui.Host.Instrument.IsConnected = true;
            }

            // Unchecking the only checked pan returns the button to Disabled and clears the
            // transducer's selection of item 6.
            tray.Pans[6].Checked = false;
            Ui.PumpUntil(() => tray.ButtonState == TrayControl.StartButtonState.Disabled && !Transducer.TareItems[6].SelectForTare, "the button is disabled");
            Assert.Equal(0, fromOtherThreads());
        });

        /// <summary>
        /// Wipes the shared transducer's tares, then refreshes its tare items, so the screen starts
        /// with no tare left from earlier tests.
        /// </summary>
        private static void ClearTares()
        {
            Transducer.ClearTares();
            Transducer.RefreshTareItems();
        }
    }
}
