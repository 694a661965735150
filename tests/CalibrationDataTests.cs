/*
 * Checks how the calibration data tab view model lists, selects and deletes stored Curie and DTA
 * range calibrations. Each test builds summaries with fresh GUIDs and runs inside WithOnlyStored,
 * so the store holds just those. It then reads the tab's lists and selections and the calibration
 * service's SelectedCalibrations, which follows the tab's choices. Selections come from the
 * calibration in use on the Cortex, from a calibration set, or from what the tab keeps when the
 * store changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.CORTEX;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonViewModels.ViewModel.CalibrationViewModels;
using CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.CalData;
using Xunit;

namespace CalroVex.MercuryTgaViewModels.Tests
{
    public class CalibrationDataTests
    {
        [Fact]
        public void OpeningTheTabListsTheStoredCalibrationsAndSelectsTheOneInUse()
        {
            ICalibrationSummaryBase curieA = Curie(), curieB = Curie(), dta = Dta();
            WithOnlyStored(new[] { curieA, curieB, dta }, () =>
            {
                // Marks curieB as the Curie calibration in use on the Cortex before the tab
                // exists.
                Assert.True(Ui.Host.Instrument.Cortex.SetCalibration(curieB.InstrumentResponse, null));

                var tab = Ui.Host.Resolve<ITgaCalibrationDataTabViewModel>();

                // The Curie choice is awaited by pumping. The lists split by type in storing
                // order, and with no DTA calibration in use the only stored one is selected; the
                // service lists DTA before Curie.
                Ui.PumpUntil(() => tab.SelectedCurieCalData == curieB, "the Curie calibration in use is selected");
                Assert.Equal(new[] { curieA, curieB }, tab.AvailableCurieCalData);
                Assert.Equal(new[] { dta }, tab.AvailableDtaCalibration);
                Assert.Same(dta, tab.SelectedDtaCalibration);
                Assert.Equal(new[] { dta, curieB }, Ui.Host.CalibrationService.SelectedCalibrations);
            });
        }

        [Fact]
        public void ACalibrationSetSelectsByGuidAndTypeAndClearsAKindWithNoMatch()
        {
            ICalibrationSummaryBase curie = Curie(), dtaA = Dta(), dtaB = Dta();
            WithOnlyStored(new[] { curie, dtaA, dtaB }, () =>
            {
                var tab = Ui.Host.Resolve<ITgaCalibrationDataTabViewModel>();

                ((BaseCalibrationDataTabViewModel)tab).SelectedCalSet = Set(Guid.NewGuid(), dtaB.InstrumentResponse.GUID);
                Assert.Null(tab.SelectedCurieCalData);
                Assert.Same(dtaB, tab.SelectedDtaCalibration);
                // A cleared kind drops out of the service's selections.
                Assert.Equal(new[] { dtaB }, Ui.Host.CalibrationService.SelectedCalibrations);

                // The Curie calibration's GUID under DTA range matches nothing of that type.
                ((BaseCalibrationDataTabViewModel)tab).SelectedCalSet = Set(curie.InstrumentResponse.GUID, curie.InstrumentResponse.GUID);
                Assert.Same(curie, tab.SelectedCurieCalData);
                Assert.Null(tab.SelectedDtaCalibration);
            });
        }

        /// <summary>
        /// Deleting curieB takes it out of the store and the Curie list and moves the Curie
        /// selection to curieA. Clearing the DTA selection, the one set last, turns delete off
        /// although curieA is still selected.
        /// </summary>
        [Fact]
        public void DeleteRemovesTheSelectedCalibrationAndIsOffWhenNoneIsSelected()
        {
            ICalibrationSummaryBase curieA = Curie(), curieB = Curie(), dta = Dta();
            WithOnlyStored(new[] { curieA, curieB, dta }, () =>
            {
                var tab = Ui.Host.Resolve<ITgaCalibrationDataTabViewModel>();
                var delete = ((BaseCalibrationDataTabViewModel)tab).DeleteCalData;

                tab.SelectedCurieCalData = curieB;
                delete.Execute(null);

                Assert.Equal(new[] { curieA, dta }, Ui.Host.CalibrationService.AllCalibrations);
                Assert.Equal(new[] { curieA }, tab.AvailableCurieCalData);
                Assert.Same(curieA, tab.SelectedCurieCalData);
                Assert.True(delete.CanExecute(null));

                tab.SelectedDtaCalibration = null;
                Assert.False(delete.CanExecute(null));
            });
        }

        /// <summary>
        /// Storing a new Curie calibration keeps curieB chosen but resets the DTA choice to the
        /// first DTA calibration. With the Cortex offline, a new DTA calibration joins the list and
        /// the DTA choice stays dtaB.
        /// </summary>
        [Fact]
        public void AStoreChangeKeepsTheLastCurieChoiceResetsDtaToTheFirstAndOfflineLeavesBoth()
        {
            ICalibrationSummaryBase curieA = Curie(), curieB = Curie(), dtaA = Dta(), dtaB = Dta();
            WithOnlyStored(new[] { curieA, curieB, dtaA, dtaB }, () =>
            {
                var tab = Ui.Host.Resolve<ITgaCalibrationDataTabViewModel>();
                tab.SelectedDtaCalibration = dtaB;
                tab.SelectedCurieCalData = curieB;

                Ui.Host.CalibrationService.StoreCalibration(Curie());
                Assert.Same(curieB, tab.SelectedCurieCalData);
                Assert.Same(dtaA, tab.SelectedDtaCalibration);

                tab.SelectedDtaCalibration = dtaB;
                Ui.Host.Instrument.Cortex.IsOnline = false;
                Ui.Host.CalibrationService.StoreCalibration(Dta());
                Assert.Equal(3, tab.AvailableDtaCalibration.Count);
                Assert.Same(dtaB, tab.SelectedDtaCalibration);
            });
        }

        /// <summary>
        /// Each call gives a distinct summary with a new GUID, so no two stored calibrations can be
        /// confused.
        /// </summary>
        private static ICalibrationSummaryBase Curie() =>
            new CalibrationSummary(new TGACmdGetTemperatureCalibrationResponse { GUID = Guid.NewGuid(), CalibrationType = CalibrationTypes.Curie });

        private static ICalibrationSummaryBase Dta() =>
            new CalibrationSummary(new TGACmdGetDtaCalibrationResponse { GUID = Guid.NewGuid(), CalibrationType = CalibrationTypes.DtaRange });

        /// <summary>
        /// The index initializers fill the set's own Calibrations dictionary, one GUID per
        /// calibration type.
        /// </summary>
        private static CalibrationSet Set(Guid curie, Guid dta) =>
            new CalibrationSet { Calibrations = { [CalibrationTypes.Curie] = curie, [CalibrationTypes.DtaRange] = dta } };

        /// <summary>
        /// Runs the test with only these calibrations stored, no Curie or DTA range calibration in use and the
        /// Cortex online, then puts back the store and the Cortex as they were.
        /// </summary>
        private static void WithOnlyStored(ICalibrationSummaryBase[] stored, Action test) => Ui.Run(() =>
        {
            var service = Ui.Host.CalibrationService;
            var cortex = Ui.Host.Instrument.Cortex;
            // The Cortex online state and its in-use calibrations are saved before anything
            // changes.
            var online = cortex.IsOnline;
            // AllCalibrations may be null; the copy is a separate list, which deleting from the
            // store does not change.
            var earlier = service.AllCalibrations?.ToList() ?? new List<ICalibrationSummaryBase>();
            var earlierInUse = cortex.Calibrations.Where(pair => pair.Key == CalibrationTypes.Curie || pair.Key == CalibrationTypes.DtaRange).ToList();
            // Only the Curie and DTA range entries are taken out of use; other kinds on the Cortex
            // stay.
            earlierInUse.ForEach(pair => cortex.Calibrations.Remove(pair.Key));
            earlier.ForEach(service.DeleteCalibration);
            try
            {
                // Online for the test body; the store-change test turns it off itself to show the
                // offline case.
                cortex.IsOnline = true;
                Array.ForEach(stored, service.StoreCalibration);
                test();
            }
            finally
            {
                cortex.IsOnline = online;
                // Drops whatever Curie or DTA calibration the test put in use, then puts back the
                // earlier ones.
                cortex.Calibrations.Remove(CalibrationTypes.Curie);
                cortex.Calibrations.Remove(CalibrationTypes.DtaRange);
                earlierInUse.ForEach(pair => cortex.Calibrations[pair.Key] = pair.Value);
                // Empties the store of the test's calibrations, then stores the earlier ones
                // again.
                service.AllCalibrations.ForEach(service.DeleteCalibration);
                earlier.ForEach(service.StoreCalibration);
            }
        });
    }
}
