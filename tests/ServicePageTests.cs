/*
 * Tests the service page view model against the shared simulated instrument. Each test resolves
 * the page, edits a calibration object it offers for sending and applies it through the page's
 * commands. It then checks the values read back and the host's message boxes or notification log.
 * Failures are forced by taking a node offline, and finally blocks restore the node and any
 * changed calibration, because later tests reuse the same instrument. The page's response
 * properties are cast to concrete response types to reach their fields.
 */
using System;
using System.ComponentModel;
using System.Linq;
using CalroVex.InstrumentMercuryTga.Nodes;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.CORTEX;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.PCU.AutoSamplerAndFurnaceCommands;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.Transducer;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryTgaViewModels.ViewModels;
using Xunit;

namespace CalroVex.MercuryTgaViewModels.Tests
{
    public class ServicePageTests
    {
        private static TGACortexNode Cortex => Ui.Host.Instrument.Cortex;

        [Fact]
        public void AppliesACurieTableWithAnAddedRow() => Ui.Run(() =>
        {
            // The Cortex's Temperature7 calibration is saved first and put back in finally, since
            // applying a Curie table replaces it on the shared instrument.
            var factoryCurie = Cortex.Calibrations[CalibrationTypes.Temperature7];
            try
            {
                var page = Ui.Host.Resolve<ITgaServicePageViewModel>();
                // Adding one row and applying gives a one-point table on the instrument, with
                // exactly one entry in its temperature list, and a success message box.
                Ui.Press(page.AddCurieCalibrationRow);
                Ui.Press(page.ApplyCurieCalibration);

                var onInstrument = (TGACmdGetTemperatureCalibrationResponse)page.CurieCalOnInstrument;
                Assert.Equal(1u, onInstrument.NumberOfPoints);
                Assert.Single(onInstrument.TemperatureTableList);
                Assert.Equal("Information: Calibration Applied - Successfully Applied Curie Cal", Ui.Host.ApplicationService.MessageBoxes.Last());

                // The flag records a change notice for CurieCalOnInstrument, so the wait shows
                // that the Get command reads the table again.
                var reread = false;
                ((INotifyPropertyChanged)page).PropertyChanged += (sender, args) => reread |= args.PropertyName == nameof(page.CurieCalOnInstrument);
                Ui.Press(page.GetCurieCalibration);
                Ui.PumpUntil(() => reread, "the page reads the Curie table again");
            }
            finally
            {
                Cortex.Calibrations[CalibrationTypes.Temperature7] = factoryCurie;
            }
        });

        [Fact]
        public void ValuesToSendAreSeededFromCopiesOfTheInstrumentValues() => Ui.Run(() =>
        {
            // Cast to the concrete class, which this test uses to read the serial number and the
            // values on and to send.
            var page = (TgaServicePageViewModel)Ui.Host.Resolve<ITgaServicePageViewModel>();
            Assert.Equal(Cortex.SerialNumber, page.InstrumentSerialNumber);
            Assert.Equal(((TGACmdGetRoomTemperatureResponse)page.RoomTemperatureOnInstrument).Correct, ((TGACmdGetRoomTemperatureResponse)page.RoomTemperature).Correct);
            Assert.Equal(page.DtaCalOnInstrument.GUID, page.DtaCalToSet.GUID);
            Assert.Equal(((TGATransducerGetMagnetCalResponse)page.MagnetCalOnInstrument).MagnetTemperatureFactor, ((TGATransducerGetMagnetCalResponse)page.MagnetCalToSend).MagnetTemperatureFactor);

            // Changing the value to send by 0.5 leaves the on-instrument value as it was, so the
            // two are separate objects; only applying makes the instrument value follow.
            var onInstrument = ((TGAPCUGetPanPunchCalResponse)page.PanPunchCalibrationOnInstrument).PunchDepth;
            var toSend = (TGAPCUGetPanPunchCalResponse)page.PanPunchCalibrationToSend;
            Assert.Equal(onInstrument, toSend.PunchDepth);
            toSend.PunchDepth = onInstrument + 0.5f;
            Assert.Equal(onInstrument, ((TGAPCUGetPanPunchCalResponse)page.PanPunchCalibrationOnInstrument).PunchDepth);

            Ui.Press(page.ApplyPanPunchCal);
            Assert.Equal(onInstrument + 0.5f, ((TGAPCUGetPanPunchCalResponse)page.PanPunchCalibrationOnInstrument).PunchDepth);
            // The original depth is restored for sending, but with the PCU offline the apply fails
            // and is reported as a debug notification naming NodeOffline.
            toSend.PunchDepth = onInstrument;
            Ui.Host.Instrument.PCU.IsOnline = false;
            try
            {
                Ui.Press(page.ApplyPanPunchCal);
                Assert.Equal("Debug: Failed to send the Pan Punch calibration to the instrument: NodeOffline", Ui.Host.Notifications.Lines.Last());
            }
            finally
            {
                Ui.Host.Instrument.PCU.IsOnline = true;
            }

            // Applying once more while online sends the original depth back to the instrument.
            Ui.Press(page.ApplyPanPunchCal);
        });

        [Fact]
        public void RoomTemperatureIsAppliedOnlyWhileNoProcedureRunsAndReadBack() => Ui.Run(() =>
        {
            var page = Ui.Host.Resolve<ITgaServicePageViewModel>();
            var toSend = (TGACmdGetRoomTemperatureResponse)page.RoomTemperature;
            var factory = toSend.Correct;
            try
            {
                // While a procedure is running, the room temperature cannot be applied.
                Cortex.ProcedureRunStatus = MercuryProcedureRunStatus.IsRunning;
                Assert.False(page.ApplyRoomTemp.CanExecute(null));
                Cortex.ProcedureRunStatus = MercuryProcedureRunStatus.IsRunningNot;

                // 21.5 is sent; after the success message the page's read-back may lag, so the
                // test pumps until it matches.
                toSend.Correct = 21.5f;
                Ui.Press(page.ApplyRoomTemp);
                Assert.StartsWith("Information: Success", Ui.Host.ApplicationService.MessageBoxes.Last());
                Ui.PumpUntil(() => ((TGACmdGetRoomTemperatureResponse)page.RoomTemperatureOnInstrument).Correct == 21.5f, "the page reads the room temperature back");

                // With the Cortex offline, the same apply ends in a failure warning.
                Cortex.IsOnline = false;
                Ui.Press(page.ApplyRoomTemp);
                Assert.Equal("Warning: Failed - Failed to send the RoomTemperature to the instrument", Ui.Host.ApplicationService.MessageBoxes.Last());
            }
            finally
            {
                // The Cortex is brought online before the factory value is sent back; Execute is
                // called directly, so a disabled command cannot add an assert failure inside
                // finally.
                Cortex.IsOnline = true;
                toSend.Correct = factory;
                page.ApplyRoomTemp.Execute(null);
            }
        });

        [Fact]
        public void MagnetCalibrationIsAppliedAndReadBackAndARefusalIsLogged() => Ui.Run(() =>
        {
            var page = Ui.Host.Resolve<ITgaServicePageViewModel>();
            var toSend = (TGATransducerGetMagnetCalResponse)page.MagnetCalToSend;
            // Raising the ADC offset by one makes the sent value differ from the current one, so
            // the read-back match shows the new value arrived.
            toSend.MagnetTemperatureAdcOffset += 1;
            Ui.Press(page.ApplyMagnetCal);
            Ui.PumpUntil(() => ((TGATransducerGetMagnetCalResponse)page.MagnetCalOnInstrument).MagnetTemperatureAdcOffset == toSend.MagnetTemperatureAdcOffset, "the page reads the magnet calibration back");

            var transducer = Ui.Host.Instrument.Transducer;
            // With the transducer offline, the apply fails and a debug notification is logged.
            transducer.IsOnline = false;
            try
            {
                Ui.Press(page.ApplyMagnetCal);
                Assert.StartsWith("Debug: Failed to Send the calibration", Ui.Host.Notifications.Lines.Last());
            }
            finally
            {
                transducer.IsOnline = true;
            }
        });

        [Fact]
        public void DtaBaselineIsSentWithANewGuidAndReadBack() => Ui.Run(() =>
        {
            var page = Ui.Host.Resolve<ITgaServicePageViewModel>();
            // The test expects a new GUID on each apply: the read-back GUID differs from the
            // earlier one and equals the GUID on the values to set.
            var before = page.DtaCalOnInstrument.GUID;
            Ui.Press(page.ApplyDtaCalibration);
            Assert.Equal("Information: Success - Successfully sent the DTA values to the instrument", Ui.Host.ApplicationService.MessageBoxes.Last());
            Assert.NotEqual(before, page.DtaCalOnInstrument.GUID);
            Assert.Equal(page.DtaCalToSet.GUID, page.DtaCalOnInstrument.GUID);

            // With the Cortex offline the apply shows a warning and the page's on-instrument DTA
            // value becomes null; finally brings the node online and calls its Init for later
            // tests.
            Cortex.IsOnline = false;
            try
            {
                Ui.Press(page.ApplyDtaCalibration);
                Assert.Equal("Warning: Failed - Failed to send the DTA Baseline to the instrument", Ui.Host.ApplicationService.MessageBoxes.Last());
                Assert.Null(page.DtaCalOnInstrument);
            }
            finally
            {
                Cortex.IsOnline = true;
                Cortex.Init();
            }
        });

        [Fact]
        public void FurnaceHoursAreResetAndRefreshed() => Ui.Run(() =>
        {
            var page = (TgaServicePageViewModel)Ui.Host.Resolve<ITgaServicePageViewModel>();
            var transducer = Ui.Host.Instrument.Transducer;
            // ViewLoaded must be pressed first for the transducer to report non-zero furnace
            // hours; reset followed by refresh brings them to 0.
            Ui.Press(page.ViewLoaded);
            Assert.True(transducer.FurnaceHours > 0);
            Ui.Press(page.ResetFurnaceTime);
            Ui.Press(page.RefreshTime);
            Assert.Equal(0, transducer.FurnaceHours);
        });
    }
}
