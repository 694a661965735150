/*
 * Exercises the auto-calibration view models against the shared TgaCalibrationService of Ui.Host:
 * the tab, the Curie calibration and verification page, and the DTA page. Each test runs through
 * one of three runners. A runner reads the service and host state the test may change, runs the
 * test inside Ui.Run, and writes that state back in a finally block, so later tests on the same
 * host start from the same values. Most tests drive the view model through its commands and bound
 * properties, then check the calibration and verification test lists the service holds, including
 * how follow-up options build one list from the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonTestService.Model;
using CalroVex.MercuryTGATestService;
using CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.AutoCalibrations;
using Xunit;

namespace CalroVex.MercuryTgaViewModels.Tests
{
    public class AutoCalibrationTests
    {
        /// <summary>
        /// Name of the calibration grid as the add and remove commands receive it; the grid test
        /// shows that another grid name adds to the same calibration list.
        /// </summary>
        private const string CalGrid = "CalibrationRadioDataGrid";

        /// <summary>
        /// Read from the host on every use, so each test sees the state the runners put back.
        /// </summary>
        private static TgaCalibrationService Service => Ui.Host.CalibrationService;

        /// <summary>
        /// The Default command resets the folder to the application's default save path, whatever
        /// it held. The Curie view is shown on the first ViewLoaded only: after the region is
        /// cleared, a second ViewLoaded leaves it empty.
        /// </summary>
        [Fact]
        public void TabDefaultSetsTheFolderAndTheFirstLoadShowsTheCurieViewOnce() => RunTab(tab =>
        {
            Service.FileDirectory = "elsewhere";
            tab.DefaultCommand.Execute(null);
            Assert.Equal(Ui.Host.ApplicationService.DefaultSavePath, Service.FileDirectory);

            tab.ViewLoaded.Execute(null);
            Assert.Equal("CurieAutoCalView", Ui.Host.RegionManager.ViewIn("CurieRegion"));
            // Empties the region so that a second navigation, if there were one, would show up in
            // ViewIn.
            Ui.Host.RegionManager.RequestNavigate("CurieRegion", null);
            tab.ViewLoaded.Execute(null);
            Assert.Null(Ui.Host.RegionManager.ViewIn("CurieRegion"));
        });

        /// <summary>
        /// With the instrument disconnected, the first load navigates nowhere; RunTab restores the
        /// connection afterwards.
        /// </summary>
        [Fact]
        public void TabFirstLoadedWhileDisconnectedShowsNoView() => RunTab(tab =>
        {
            Ui.Host.Instrument.IsConnected = false;
            tab.ViewLoaded.Execute(null);
            Assert.Null(Ui.Host.RegionManager.ViewIn("CurieRegion"));
        });

        /// <summary>
        /// Checking verification nulls the calibration list and leaves one verification test set up
        /// as Dsc. Checking calibration does the reverse, with one Pdsc test. Each time the new
        /// radio is checked before the other is unchecked.
        /// </summary>
        [Fact]
        public void CurieRadiosSwitchBetweenTheCalibrationAndVerificationLists() => RunCurie(curie =>
        {
            curie.VerificationRadioChecked = true;
            curie.CalibrationRadioChecked = false;
            Assert.Null(Service.CurieCalTests);
            AssertSetUpAs(MercuryProcedureType.Dsc, Assert.Single(Service.CurieVerifyTests));

            curie.CalibrationRadioChecked = true;
            curie.VerificationRadioChecked = false;
            Assert.Null(Service.CurieVerifyTests);
            AssertSetUpAs(MercuryProcedureType.Pdsc, Assert.Single(Service.CurieCalTests));
        });

        [Fact]
        public void FollowUpOptionsBuildTheOtherListOneForOneAndUncheckingRemovesIt() => RunCurie(curie =>
        {
            curie.DataGridAddCommand.Execute(CalGrid);
            // The second row gets a standard other than the default, so the comparison below
            // proves each verification test takes its own row's standard.
            Service.CurieCalTests[1].Standard = Service.CurieCalTests[1].StandardList[1];
            curie.VerifyAfterCalChecked = true;

            Assert.True(Service.CurieCalVerifyAfterCal);
            // The verification list matches the calibration list row for row by standard, while
            // the next check shows none of its tests is one of the calibration test objects.
            Assert.Equal(Service.CurieCalTests.Select(test => test.Standard), Service.CurieVerifyTests.Select(test => test.Standard));
            Assert.All(Service.CurieVerifyTests, test => Assert.DoesNotContain(test, Service.CurieCalTests));
            Assert.All(Service.CurieVerifyTests, test => AssertSetUpAs(MercuryProcedureType.Dsc, test, test.Standard));
            Assert.All(Service.CurieCalTests, test => AssertSetUpAs(MercuryProcedureType.Pdsc, test, test.Standard));
            curie.VerifyAfterCalChecked = false;
            Assert.Null(Service.CurieVerifyTests);

            curie.VerificationRadioChecked = true;
            curie.CalibrationRadioChecked = false;
            // With verification chosen, the calibrate-if-verification-fails option builds a single
            // Pdsc calibration test, not one per row.
            curie.CalIfVerifyFailsChecked = true;
            Assert.True(Service.CurieVerifyCalIfFail);
            AssertSetUpAs(MercuryProcedureType.Pdsc, Assert.Single(Service.CurieCalTests));
            curie.CalIfVerifyFailsChecked = false;
            Assert.Null(Service.CurieCalTests);
        });

        /// <summary>
        /// Ramp rate and isotherm time land as n3 text in every test's ramp and isothermal
        /// segments. TemplateMinutes becomes the ramp time plus the hold: for limits 600 and 100 it
        /// is (600 - 100) / 10 + 5 = 55.
        /// </summary>
        [Fact]
        public void RampRateAndIsothermValueReachEveryTestAndItsTemplate() => RunCurie(curie =>
        {
            curie.DataGridAddCommand.Execute(CalGrid);
            curie.VerifyAfterCalChecked = true;
            // The tests are captured before the values change, so the checks read the same objects
            // the view model updates.
            var tests = Service.CurieCalTests.Concat(Service.CurieVerifyTests).Cast<TgaTest>().ToList();

            curie.RampRate = 10;
            curie.IsothermChecked = true;
            curie.IsothermValue = 5;

            // Two calibration rows after the add, plus their two verification copies.
            Assert.Equal(4, tests.Count);
            Assert.All(tests, test =>
            {
                Assert.Equal(10f.ToString("n3"), Segment<RampSegment>(test).Value);
                Assert.Equal(5f.ToString("n3"), Segment<IsoThermalSegment>(test).Value);
                // Compared to three decimal places.
                Assert.Equal((test.UpperLimit - test.LowerLimit) / 10 + 5, test.TemplateMinutes, 3);
            });
        });

        [Fact]
        public void GridAddCopiesTheSelectedElseLastRowAndRemoveTakesItElseTheLast() => RunCurie(curie =>
        {
            // Two removes leave the calibration list empty, so only the rows added below are in
            // it; a remove on a list that is already empty has to pass without throwing.
            curie.DataGridRemoveCommand.Execute(CalGrid);
            curie.DataGridRemoveCommand.Execute(CalGrid);
            Assert.Empty(Service.CurieCalTests);

            curie.DataGridAddCommand.Execute(CalGrid);
            var first = Assert.Single(Service.CurieCalTests);
            first.Standard = first.StandardList[2];
            // A different grid name adds to the same calibration list; with nothing selected, the
            // new row copies the last row, which is first.
            curie.DataGridAddCommand.Execute("CalibrationCheckBoxDataGrid");
            var second = Service.CurieCalTests[1];
            Assert.Equal(first.StandardList[2], second.Standard);
            second.Standard = first.StandardList[3];

            // With first selected, the add copies first's standard rather than that of the last
            // row, second.
            Select(curie, first);
            curie.DataGridAddCommand.Execute(CalGrid);
            var third = Service.CurieCalTests[2];
            Assert.Equal(first.StandardList[2], third.Standard);
            // Three distinct objects: each add creates a new test rather than adding the copied
            // one again.
            Assert.Equal(3, Service.CurieCalTests.Distinct().Count());

            // Removes the selected row, first; with the selection cleared, the next remove takes
            // the last row, third, leaving only second.
            curie.DataGridRemoveCommand.Execute(CalGrid);
            Select(curie, null);
            curie.DataGridRemoveCommand.Execute(CalGrid);
            Assert.Equal(new[] { second }, Service.CurieCalTests);
        });

        /// <summary>
        /// Sample name and operator set on CommonTest reach every test in both lists, including the
        /// verification copies made before the change.
        /// </summary>
        [Fact]
        public void CommonTestChangeCopiesTheSampleDetailsToEveryTest() => RunCurie(curie =>
        {
            curie.VerifyAfterCalChecked = true;
            curie.CommonTest.SampleName = "Sample";
            curie.CommonTest.Operator = "Operator";

            Assert.All(Service.CurieCalTests.Concat(Service.CurieVerifyTests), test =>
            {
                Assert.Equal("Sample", test.SampleName);
                Assert.Equal("Operator", test.Operator);
            });
        });

        /// <summary>
        /// Settings come from the first calibration test (7, not the verification test's 8), and
        /// from the first verification test when the calibration list is empty (9). The ramp also
        /// lands in CommonTest's ramp segment as n3 text.
        /// </summary>
        [Fact]
        public void LastUsedLoadedTakesTheSettingsFromTheFirstCalibrationElseVerificationTest() => RunCurie(curie =>
        {
            // Tests made by WithRamp differ from CommonTest only in ramp rate, so the rate shows
            // which list was read.
            Service.LoadLastUsed(new List<ITest> { WithRamp(curie, 7) }, new List<ITest> { WithRamp(curie, 8) });
            Assert.Equal(7f, curie.RampRate);
            Assert.Equal(7f.ToString("n3"), Segment<RampSegment>(curie.CommonTest).Value);

            Service.LoadLastUsed(new List<ITest>(), new List<ITest> { WithRamp(curie, 9) });
            Assert.Equal(9f, curie.RampRate);
        });

        /// <summary>
        /// Resolving the view model with no DTA test on the service creates one manual DTA test for
        /// pan 1, set to update its template; resolving again keeps that same object.
        /// </summary>
        [Fact]
        public void DtaViewModelPutsOneManualDtaTestOnTheService() => RunDta(() =>
        {
            // Cleared first so the creation can be seen; RunDta puts back the earlier test.
            Service.DtaTest = null;
            Ui.Host.Resolve<IDtaAutoCalViewModel>();
            var test = Assert.IsAssignableFrom<ITgaTest>(Service.DtaTest);
            Assert.Equal(MercuryProcedureType.DTAawaManual, test.TestType);
            Assert.Equal(MercuryTestStatus.Specified, test.Status);
            Assert.Equal(MercuryTestMode.Standard, test.TestMode);
            Assert.Equal(1, test.SamplePanNumber);
            Assert.True(test.UpdateTemplate);

            Ui.Host.Resolve<IDtaAutoCalViewModel>();
            Assert.Same(test, Service.DtaTest);
        });

        /// <summary>
        /// ReInitialize keeps an existing DTA test and creates a new manual one only when the
        /// service holds none.
        /// </summary>
        [Fact]
        public void ReInitializeRecreatesTheDtaTestOnlyOnceCleared() => RunDta(() =>
        {
            Ui.Host.Resolve<IDtaAutoCalViewModel>();
            var test = Service.DtaTest;
            Service.ReInitialize();
            Assert.Same(test, Service.DtaTest);

            Service.DtaTest = null;
            Service.ReInitialize();
            Assert.Equal(MercuryProcedureType.DTAawaManual, Assert.IsAssignableFrom<ITgaTest>(Service.DtaTest).TestType);
        });

        /// <summary>A test as a radio or follow-up option sets it up: type, name, standard and signals of the procedure.</summary>
        private static void AssertSetUpAs(MercuryProcedureType type, ITest test, string standard = null)
        {
            Assert.Equal(type, test.TestType);
            Assert.Equal(Ui.Host.TestService.TriosPluginDelegate.GetTestTypeName(type), test.ProcedureName);
            // Without a given standard, the first entry of the test's own standard list is
            // expected.
            Assert.Equal(standard ?? test.StandardList[0], test.Standard);
            // Signals are compared with a procedure the instrument builds for the same type and
            // the test's own limits.
            Assert.Equal(Ui.Host.Instrument.GetProcedureOfType(type, test.UpperLimit, test.LowerLimit).Signals, test.Procedure.Signals);
        }

        /// <summary>
        /// Takes the first segment of type T in the procedure and reads it through SegmentType1 for
        /// its text Value; a procedure without such a segment throws, which fails the test.
        /// </summary>
        private static SegmentType1 Segment<T>(ITest test) => test.Procedure.Segments.OfType<T>().Cast<SegmentType1>().First();

        private static ITest WithRamp(ICurieAutoCalViewModel curie, float rate)
        {
            // Cloning CommonTest gives a test with the view model's own settings, so only the ramp
            // rate differs.
            var test = (ITest)curie.CommonTest.Clone();
            Segment<RampSegment>(test).Value = rate.ToString("n3");
            return test;
        }

        /// <summary>Sets the calibration grid's selection, as the grid's binding does.</summary>
        private static void Select(ICurieAutoCalViewModel curie, ITest row) =>
            curie.GetType().GetProperty("SelectedItemGrid1").SetValue(curie, row);

        private static void RunTab(Action<IAutoCalibrationTabViewModel> test) => Ui.Run(() =>
        {
            // Folder, shown view and connection are read first and written back in finally, even
            // when the test fails.
            var folder = Service.FileDirectory;
            var shown = Ui.Host.RegionManager.ViewIn("CurieRegion");
            var connected = Ui.Host.Instrument.IsConnected;
            try
            {
                // Clears the region before the test, so ViewIn reports only where the test's loads
                // navigate.
                Ui.Host.RegionManager.RequestNavigate("CurieRegion", null);
                test(Ui.Host.Resolve<IAutoCalibrationTabViewModel>());
            }
            finally
            {
                Ui.Host.Instrument.IsConnected = connected;
                Ui.Host.RegionManager.RequestNavigate("CurieRegion", shown);
                Service.FileDirectory = folder;
            }
        });

        private static void RunCurie(Action<ICurieAutoCalViewModel> test) => Ui.Run(() =>
        {
            // The two lists and the two follow-up flags are saved and set back afterwards, because
            // the tests replace or null them on the shared service.
            var calibration = Service.CurieCalTests;
            var verification = Service.CurieVerifyTests;
            var verifyAfterCal = Service.CurieCalVerifyAfterCal;
            var calIfFail = Service.CurieVerifyCalIfFail;
            try
            {
                test(Ui.Host.Resolve<ICurieAutoCalViewModel>());
            }
            finally
            {
                Service.CurieCalTests = calibration;
                Service.CurieVerifyTests = verification;
                Service.CurieCalVerifyAfterCal = verifyAfterCal;
                Service.CurieVerifyCalIfFail = calIfFail;
            }
        });

        private static void RunDta(Action test) => Ui.Run(() =>
        {
            // Saved because the tests null the DTA test or let the view model create one.
            var dtaTest = Service.DtaTest;
            try
            {
                test();
            }
            finally
            {
                Service.DtaTest = dtaTest;
            }
        });
    }
}
