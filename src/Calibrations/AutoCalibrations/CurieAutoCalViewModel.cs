/*
 * Drives the Curie auto-calibration setup from one template test, CommonTest, and derives from it
 * calibration tests (Pdsc) and verification tests (Dsc), held as lists on the calibration service.
 * The radio properties decide which list is built from the template and drop the other. The
 * checkbox properties derive the missing list from the existing one by deep cloning and retyping
 * each test. Template edits, the ramp rate and the isotherm value are pushed into the tests, and
 * the grid commands replace a list with a grown or shrunk copy. Signal sets for each procedure
 * type are captured once and reapplied whenever a test changes type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonTestService.Model;
using CalroVex.MercuryCommonUnitsService;
using CalroVex.MercuryCommonViewModels.ViewModel.CalibrationViewModels;
using CalroVex.MercuryTGATestService;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.AutoCalibrations
{
    internal class CurieAutoCalViewModel : AutoCalibrationBase<MercuryCommonCalibrationService.ICalibrationService>,
        ICurieAutoCalViewModel
    {
        /// <summary>
        /// Model seen as the TGA calibration service; the calibration and verification lists and
        /// their flags live there rather than in this view model.
        /// </summary>
        private readonly ITgaCalibrationService _tgaCalibrationService;
        /// <summary>
        /// Written into CommonTest.VerificationCriteriaTemperature at start, and from there copied
        /// onto verification tests by CommonTestOnPropertyChanged.
        /// </summary>
        private readonly float _defaultDegreePlusMinusCriteria;
        private IApplicationService _applicationService;
        private bool _calibrationRadioChecked;
        /// <summary>
        /// Signal lists captured in Initialize for the Dsc and Pdsc procedures; each retyped test
        /// receives a new array made from them by ToArray.
        /// </summary>
        private List<KeyValuePair<int, string>> _verificationSignals;
        private List<KeyValuePair<int, string>> _calibrationSignals;
        private bool _calIfVerifyFailsChecked;
        private ITest _commonTest;
        private bool _isothermalChecked;
        private float _isoThermValue;
        private float _rampRate;
        private ITest _selectedItemGrid1;
        private ITest _selectedItemGrid2;
        private bool _verificationRadioChecked;
        private bool _verifyAfterCalChecked;


        public CurieAutoCalViewModel(IMercuryInstrument instrumentService, ITestService testService,
            IUnitsService unitsService)
            : base(instrumentService, testService, unitsService)
        {
            // Defaults are stored in fields before Initialize runs; the ramp and isotherm values
            // reach no segment until their setters are used.
            _defaultDegreePlusMinusCriteria = 3;
            _calibrationRadioChecked = true;
            _isoThermValue = 1.0f;
            _rampRate = 20f;
            // Initialize and every setter dereference this field, so Model must be an
            // ITgaCalibrationService; the as cast yields null otherwise.
            _tgaCalibrationService = Model as ITgaCalibrationService;
            Initialize();
        }

        private void Initialize()
        {
            _applicationService = Resolve<IApplicationService>();

            #region CommonTest Init

            // The template starts as a Pdsc test whose procedure comes from the instrument for the
            // test's own upper and lower limits; TestType is set after FromInstrument has loaded
            // that procedure.
            var commonTest = TestService.CreateTest(MercuryTestStatus.NotSpecified);
            commonTest.TestMode = MercuryTestMode.Standard;
            commonTest.VerificationCriteriaTemperature = _defaultDegreePlusMinusCriteria;
            commonTest.FromInstrument(
                InstrumentService.GetProcedureOfType(MercuryProcedureType.Pdsc, commonTest.UpperLimit,
                    commonTest.LowerLimit), null);
            commonTest.TestType = MercuryProcedureType.Pdsc;
            // Assigning through the property subscribes to the template's changes and picks its
            // first standard, so StandardList must not be empty.
            CommonTest = commonTest;
            // Calibration signals are read from a clone of the template and later restored onto
            // any test retyped to Pdsc.
            _calibrationSignals = new List<KeyValuePair<int, string>>(
                ((ITest) CommonTest.Clone()).Procedure.Signals);
            #endregion

            DataGridAddCommand = new DelegateCommand<object>(OnDataGridAddCommand);
            DataGridRemoveCommand = new DelegateCommand<object>(OnDataGridRemoveCommand);

            // Calibration mode is the default, matching _calibrationRadioChecked, so the
            // calibration list starts as one clone of the template; it is set here directly rather
            // than through CalibrationRadioChecked.
            _tgaCalibrationService.CurieCalTests = new List<ITest> {(ITest) CommonTest.Clone()};

            // This test is built only to read the Dsc procedure's signals for the same limits; it
            // is not kept.
            var verificationTest = TestService.CreateNew();

            verificationTest.FromInstrument(
                InstrumentService.GetProcedureOfType(MercuryProcedureType.Dsc, commonTest.UpperLimit,
                    commonTest.LowerLimit), null);
            
            _verificationSignals = new List<KeyValuePair<int, string>>(
                verificationTest.Procedure.Signals);
        }

        public ITest SelectedItemGrid1
        {
            get => _selectedItemGrid1;
            set
            {
                _selectedItemGrid1 = value;
                RaisePropertyChanged(nameof(SelectedItemGrid1));
            }
        }

        public ITest SelectedItemGrid2
        {
            get => _selectedItemGrid2;
            set
            {
                _selectedItemGrid2 = value;
                RaisePropertyChanged(nameof(SelectedItemGrid2));
            }
        }

        public ITest CommonTest
        {
            get => _commonTest;
            set
            {
                // Unhooking the old template before hooking the new one means only the current
                // CommonTest forwards its edits to the lists.
                if (_commonTest != null)
                    _commonTest.PropertyChanged -= CommonTestOnPropertyChanged;
                _commonTest = value;
                if (_commonTest != null)
                    CommonTest.PropertyChanged += CommonTestOnPropertyChanged;

                RaisePropertyChanged(nameof(CommonTest));
                // Every assignment resets the template's standard to the first entry of its
                // StandardList.
                CommonTest.Standard = CommonTest.StandardList[0];
            }
        }

        public ICommand DataGridAddCommand { get; set; }
        public ICommand DataGridRemoveCommand { get; set; }

        #region VIEW MODEL PROPERTIES TO USER INTERFACE

        #region STEP 1 PROPERTIES

        public bool CalibrationRadioChecked
        {
            get => _calibrationRadioChecked;
            set
            {
                _calibrationRadioChecked = value;
                RaisePropertyChanged(nameof(CalibrationRadioChecked));
                // Choosing calibration rebuilds the calibration list as one Pdsc clone of the
                // template with the calibration signals, and drops the verification list; setting
                // false only stores the flag.
                if (value)
                {
                    _tgaCalibrationService.CurieCalTests = new List<ITest> {(ITest) CommonTest.Clone()};

                    _tgaCalibrationService.CurieCalTests[0].TestTypeField(MercuryProcedureType.Pdsc);
                    _tgaCalibrationService.CurieCalTests[0].ProcedureName =
                        TestService.TriosPluginDelegate.GetTestTypeName(MercuryProcedureType.Pdsc);

                    _tgaCalibrationService.CurieCalTests[0].Standard = CommonTest.StandardList[0];

                    _tgaCalibrationService.CurieCalTests[0].Procedure.Signals =
                        _calibrationSignals.ToArray();

                    _tgaCalibrationService.CurieVerifyTests = null;

                    // The backing field is cleared directly because the CalIfVerifyFailsChecked
                    // setter, given false, would set CurieCalTests to null and undo the list built
                    // above.
                    _calIfVerifyFailsChecked = false;
                    RaisePropertyChanged(nameof(CalIfVerifyFailsChecked));
                    _tgaCalibrationService.CurieCalVerifyAfterCal = false;
                    _tgaCalibrationService.CurieVerifyCalIfFail = false;
                    
                }
            }
        }

        public bool VerificationRadioChecked
        {
            get => _verificationRadioChecked;
            set
            {
                _verificationRadioChecked = value;
                RaisePropertyChanged(nameof(VerificationRadioChecked));
                // Mirror of calibration mode: one Dsc clone of the template with the verification
                // signals, and the calibration list dropped.
                if (value)
                {
                    _tgaCalibrationService.CurieVerifyTests = new List<ITest> {(ITest) CommonTest.Clone()};

                    _tgaCalibrationService.CurieVerifyTests[0].TestTypeField(MercuryProcedureType.Dsc);
                    _tgaCalibrationService.CurieVerifyTests[0].ProcedureName =
                        TestService.TriosPluginDelegate.GetTestTypeName(MercuryProcedureType.Dsc);

                    _tgaCalibrationService.CurieVerifyTests[0].Standard = CommonTest.StandardList[0];

                    _tgaCalibrationService.CurieVerifyTests[0].Procedure.Signals =
                        _verificationSignals.ToArray();

                    _tgaCalibrationService.CurieCalTests = null;

                    // Cleared through the field for the same reason: the VerifyAfterCalChecked
                    // setter, given false, would null the verification list just built.
                    _verifyAfterCalChecked = false;
                    RaisePropertyChanged(nameof(VerifyAfterCalChecked));
                    _tgaCalibrationService.CurieCalVerifyAfterCal = false;
                    _tgaCalibrationService.CurieVerifyCalIfFail = false;
                }
            }
        }


        public bool VerifyAfterCalChecked
        {
            get => _verifyAfterCalChecked;
            set
            {
                _verifyAfterCalChecked = value;
                // Checking derives one verification test per calibration test, but only in
                // calibration mode with a calibration list present; otherwise the verification
                // list is left as it is. For example, three calibration tests with standards S1,
                // S2 and S3 give three Dsc tests carrying S1, S2 and S3 and the verification
                // signals.
                if (_verifyAfterCalChecked)
                {
                    if (_tgaCalibrationService.CurieCalTests != null && CalibrationRadioChecked)
                    {
                        _tgaCalibrationService.CurieVerifyTests =
                            TestService.DeepCloneTests(_tgaCalibrationService.CurieCalTests);
                        for (var index = 0; index < _tgaCalibrationService.CurieCalTests.Count; index++)
                        {
                            _tgaCalibrationService.CurieVerifyTests[index].TestTypeField(MercuryProcedureType.Dsc);
                            _tgaCalibrationService.CurieVerifyTests[index].ProcedureName =
                                TestService.TriosPluginDelegate.GetTestTypeName(MercuryProcedureType.Dsc);

                            // Copies the standard of the calibration test at the same index, so
                            // each pair keeps matching standards.
                            _tgaCalibrationService.CurieVerifyTests[index].StandardField(
                                _tgaCalibrationService.CurieCalTests[index].Standard);

                            _tgaCalibrationService.CurieVerifyTests[index].Procedure.Signals =
                                _verificationSignals.ToArray();
                        }
                    }
                }
                else
                {
                    // Unchecking drops the verification list whichever mode is active.
                    _tgaCalibrationService.CurieVerifyTests = null;
                }
                
                // The service flag follows the checkbox even when no list was derived.
                _tgaCalibrationService.CurieCalVerifyAfterCal = value;
                RaisePropertyChanged(nameof(VerifyAfterCalChecked));
            }
        }

        public bool CalIfVerifyFailsChecked
        {
            get => _calIfVerifyFailsChecked;
            set
            {
                _calIfVerifyFailsChecked = value;
                // Reverse of VerifyAfterCalChecked: in verification mode each verification test
                // yields a Pdsc copy with its standard and the calibration signals; outside
                // verification mode the calibration list is left as it is.
                if (_calIfVerifyFailsChecked)
                {
                    if (VerificationRadioChecked)
                    {
                        _tgaCalibrationService.CurieCalTests =
                            TestService.DeepCloneTests(_tgaCalibrationService.CurieVerifyTests);
                        for (var index = 0; index < _tgaCalibrationService.CurieVerifyTests.Count; index++)
                        {
                            _tgaCalibrationService.CurieCalTests[index].TestTypeField(MercuryProcedureType.Pdsc);
                            _tgaCalibrationService.CurieCalTests[index].ProcedureName =
                                TestService.TriosPluginDelegate.GetTestTypeName(MercuryProcedureType.Pdsc);

                            _tgaCalibrationService.CurieCalTests[index].StandardField(
                                _tgaCalibrationService.CurieVerifyTests[index].Standard);

                            _tgaCalibrationService.CurieCalTests[index].Procedure.Signals =
                                _calibrationSignals.ToArray();
                        }
                    }
                }
                else
                {
                    // Unchecking drops the calibration list whichever mode is active.
                    _tgaCalibrationService.CurieCalTests = null;
                }
                
_tgaCalibrationService.CurieVerifyCalIfFail = value;
                RaisePropertyChanged(nameof(CalIfVerifyFailsChecked));
            }
        }

        public bool IsothermChecked
        {
            get => _isothermalChecked;
            set
            {
                _isothermalChecked = value;
                RaisePropertyChanged(nameof(IsothermChecked));


                // The flag is set on the template and on every test in both lists; IsothermValue
                // later writes only to list tests whose CheckBox1 is set.
                CommonTest.CheckBox1 = value;

                if (_tgaCalibrationService.CurieCalTests != null)
                {
                    foreach (var test in _tgaCalibrationService.CurieCalTests)
                    {
                        test.CheckBox1 = value;
                    }
                }

                if (_tgaCalibrationService.CurieVerifyTests != null)
                {
                    foreach (var test in _tgaCalibrationService.CurieVerifyTests)
                    {
                        test.CheckBox1 = value;
                    }
                }
            }
        }


        #endregion

        #region STEP 2 PROPERTIES

        public float RampRate
        {
            get => _rampRate;
            set
            {
                _rampRate = value;
                RaisePropertyChanged(nameof(RampRate));

                ((SegmentType1) CommonTest.Procedure.Segments.OfType<RampSegment>().First()).Value =
                    _rampRate.ToString("n3");

                if (_tgaCalibrationService.CurieCalTests != null)
                {
                    foreach (var test in _tgaCalibrationService.CurieCalTests)
                    {
                        ((SegmentType1) test.Procedure.Segments.OfType<RampSegment>().First()).Value =
                            _rampRate.ToString("n3");
                        // List tests recalculate their template parameters after the ramp change;
                        // the template itself is not recalculated.
                        test.RecalculateTemplateParams.Execute(null);
                    }
                }

                if (_tgaCalibrationService.CurieVerifyTests != null)
                {
                    foreach (var test in _tgaCalibrationService.CurieVerifyTests)
                    {
                        ((SegmentType1) test.Procedure.Segments.OfType<RampSegment>().First()).Value =
                            _rampRate.ToString("n3");
                        test.RecalculateTemplateParams.Execute(null);
                    }
                }
            }
        }

        public float IsothermValue
        {
            get => _isoThermValue;
            set
            {
                _isoThermValue = value;
                RaisePropertyChanged(nameof(IsothermValue));

                // The template gets the isotherm value whenever it has an isothermal segment,
                // regardless of IsothermChecked.
                if (CommonTest.Procedure.Segments.OfType<IsoThermalSegment>().Any())
                {
                    ((SegmentType1) CommonTest.Procedure.Segments.OfType<IsoThermalSegment>().First()).Value =
                        _isoThermValue.ToString("n3");
                }

                if (_tgaCalibrationService.CurieCalTests != null)
                {
                    // Only tests with CheckBox1 set and an isothermal segment are updated; the
                    // others keep their previous value.
                    foreach (var test in _tgaCalibrationService.CurieCalTests.Where(test => test.CheckBox1)
                        .Where(test => test.Procedure.Segments.OfType<IsoThermalSegment>().Any()))
                    {
                        ((SegmentType1) test.Procedure.Segments.OfType<IsoThermalSegment>().First()).Value =
                            _isoThermValue.ToString("n3");
                        test.RecalculateTemplateParams.Execute(null);
                    }
                }

                // With no verification list there is nothing more to update.
                if (_tgaCalibrationService.CurieVerifyTests == null)
                    return;

                foreach (var test in _tgaCalibrationService.CurieVerifyTests.Where(test => test.CheckBox1)
                    .Where(test => test.Procedure.Segments.OfType<IsoThermalSegment>().Any()))
                {
                    ((SegmentType1) test.Procedure.Segments.OfType<IsoThermalSegment>().First()).Value =
                        _isoThermValue.ToString("n3");
                    test.RecalculateTemplateParams.Execute(null);
                }
            }
        }

        #endregion

        #endregion

        #region COMMAND FUNCTIONS

        private void OnDataGridAddCommand(object arg)
        {
            // The argument names the grid. Either calibration grid name selects the calibration
            // list and the first grid's selection; any other string selects the verification list
            // and the second grid's selection. Non-string arguments are ignored.
            if (!(arg is string data)) return;

            var testList = data == "CalibrationRadioDataGrid" || data == "CalibrationCheckBoxDataGrid"
                ? _tgaCalibrationService.CurieCalTests
                : _tgaCalibrationService.CurieVerifyTests;
            var selectedItem = data == "CalibrationRadioDataGrid" || data == "CalibrationCheckBoxDataGrid"
                ? SelectedItemGrid1
                : SelectedItemGrid2;

            var updatedList = new List<ITest>();
            // For an empty list, the template clone only serves as the source to copy from and
            // updatedList stays empty, so the result holds one test. Otherwise the new list starts
            // with all existing tests.
            if (testList.Count == 0)
            {
                testList = new List<ITest> {(ITest) CommonTest.Clone()};
            }
            else
            {
                updatedList = new List<ITest>(testList);
            }

            // if user has not selected anything default to last item
            var templateTest = selectedItem != null
                ? (ITest) selectedItem.Clone()
                : (ITest) testList.Last().Clone();

            // Example: with tests A and B and no selection the result is A, B and a clone of B;
            // with a selected test, the clone is taken from that test instead.
            updatedList.Add(templateTest);

            // A new list is assigned to the service rather than the old one being edited in place.
            if (data == "CalibrationRadioDataGrid" || data == "CalibrationCheckBoxDataGrid")
            {
                _tgaCalibrationService.CurieCalTests = updatedList;
            }
            else
            {
                _tgaCalibrationService.CurieVerifyTests = updatedList;
            }
        }

        private void OnDataGridRemoveCommand(object arg)
        {
            if (!(arg is string data)) return;
            var testList = data == "CalibrationRadioDataGrid" || data == "CalibrationCheckBoxDataGrid"
                ? _tgaCalibrationService.CurieCalTests
                : _tgaCalibrationService.CurieVerifyTests;

            var selectedItem = data == "CalibrationRadioDataGrid" || data == "CalibrationCheckBoxDataGrid"
                ? SelectedItemGrid1
                : SelectedItemGrid2;

            // The copy is edited and then assigned, leaving the old list object untouched.
            var updatedList = new List<ITest>(testList);

            if (updatedList.Count != 0)
            {
                // Removes the selected test, or the last one when nothing is selected. List.Remove
                // matches by equality, so a selection that is not in this list removes nothing.
                // Example: A, B, C with no selection becomes A, B; an empty list stays empty.
                updatedList.Remove(selectedItem ?? testList.Last());
            }

            if (data == "CalibrationRadioDataGrid" || data == "CalibrationCheckBoxDataGrid")
            {
                _tgaCalibrationService.CurieCalTests = updatedList;
            }
            else
            {
                _tgaCalibrationService.CurieVerifyTests = updatedList;
            }
        }

        #endregion

        protected override void Model_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // After the base handling, a LastUsedLoaded notification loads a stored test back into
            // this view; other property names need nothing here.
            base.Model_OnPropertyChanged(sender, e);
            switch (e.PropertyName)
            {
                case "LastUsedLoaded":
                    LoadInTests();
                    break;
                default:
                    break;
            }
        }


        private void CommonTestOnPropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Every change to the template copies its sample name, operator, project, comments and
            // pan type onto each test in both lists.
            if (_tgaCalibrationService.CurieCalTests != null)
            {
                foreach (var test in _tgaCalibrationService.CurieCalTests)
                {
                    test.SampleName = CommonTest.SampleName;
                    test.Operator = CommonTest.Operator;
                    test.Project = CommonTest.Project;
                    test.Comments = CommonTest.Comments;
                    test.SelectedPanType = CommonTest.SelectedPanType;

                    // Calibration tests take the template's ramp value only when the change was to
                    // Procedure.
                    if (propertyChangedEventArgs.PropertyName == nameof(CommonTest.Procedure))
                        ((SegmentType1) test.Procedure.Segments.OfType<RampSegment>().First()).Value =
                            ((SegmentType1) CommonTest.Procedure.Segments.OfType<RampSegment>().First()).Value;
                }
            }

            if (_tgaCalibrationService.CurieVerifyTests != null)
            {
                foreach (var test in _tgaCalibrationService.CurieVerifyTests)
                {
                    test.SampleName = CommonTest.SampleName;
                    test.Operator = CommonTest.Operator;
                    test.Project = CommonTest.Project;
                    test.Comments = CommonTest.Comments;
                    test.SelectedPanType = CommonTest.SelectedPanType;
                    // Verification tests also take the verification criteria, and they take the
                    // ramp value on every change, whatever property changed.
                    test.VerificationCriteriaTemperature = CommonTest.VerificationCriteriaTemperature;

                    ((SegmentType1) test.Procedure.Segments.OfType<RampSegment>().First()).Value =
                        ((SegmentType1) CommonTest.Procedure.Segments.OfType<RampSegment>().First()).Value;
                }
            }
        }

        private void LoadInTests()
        {
            // The first calibration test is preferred. The first verification test is used only
            // when the calibration list is null or empty, and nothing is loaded when both are. The
            // chosen test is cast to ITgaTest for the base helper.
            if (_tgaCalibrationService.CurieCalTests != null && _tgaCalibrationService.CurieCalTests.Count != 0)
            {
                LoadPropAndCommonWithTest((ITgaTest) _tgaCalibrationService.CurieCalTests[0]);
            }
            else if (_tgaCalibrationService.CurieVerifyTests != null &&
                     _tgaCalibrationService.CurieVerifyTests.Count != 0)
            {
                LoadPropAndCommonWithTest((ITgaTest) _tgaCalibrationService.CurieVerifyTests[0]);
            }
        }
    }
}
