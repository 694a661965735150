// Stand-ins for the host application's test and calibration services: tests are built from the
// instrument's procedures and deep cloned; the TGA calibration service holds the Curie and DTA test
// lists, the stored calibrations and the results folder, and raises its changes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonTestService.Model;
using CalroVex.MercuryDeviceSupport;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryCommonTestService.Model
{
    /// <summary>A procedure segment; Value is the text the user edits (a rate or a time).</summary>
    public class SegmentType1
    {
        public string Value { get; set; }

        public SegmentType1 Copy() => (SegmentType1)MemberwiseClone();
    }

    public class RampSegment : SegmentType1
    {
    }

    public class IsoThermalSegment : SegmentType1
    {
    }
}

namespace CalroVex.MercuryCommonTestService
{
    public interface ITestTypeNames
    {
        string GetTestTypeName(MercuryProcedureType type);
    }

    public interface ITestService
    {
        ITestTypeNames TriosPluginDelegate { get; }
        IApplicationService ApplicationService { get; }
        ITest CreateTest(MercuryTestStatus status);
        ITest CreateNew();
        List<ITest> DeepCloneTests(List<ITest> tests);
    }

    public interface ITest : INotifyPropertyChanged, ICloneable
    {
        MercuryTestMode TestMode { get; set; }
        MercuryProcedureType TestType { get; set; }
        float VerificationCriteriaTemperature { get; set; }
        float UpperLimit { get; }
        float LowerLimit { get; }
        TestProcedure Procedure { get; }
        string Standard { get; set; }
        List<string> StandardList { get; }
        string ProcedureName { get; set; }
        bool CheckBox1 { get; set; }
        ICommand RecalculateTemplateParams { get; }
        string SampleName { get; set; }
        string Operator { get; set; }
        string Project { get; set; }
        string Comments { get; set; }
        string SelectedPanType { get; set; }
        void FromInstrument(MercuryProcedure procedure, MercuryTestMode? mode);
        void TestTypeField(MercuryProcedureType type);
        void StandardField(string standard);
    }

    /// <summary>A test's procedure: the signals recorded and the segments run.</summary>
    public class TestProcedure
    {
        public KeyValuePair<int, string>[] Signals { get; set; }
        public List<SegmentType1> Segments { get; private set; }

        public static TestProcedure From(KeyValuePair<int, string>[] signals, IEnumerable<SegmentType1> segments) =>
            new TestProcedure
            {
                Signals = signals.ToArray(),
                Segments = segments.Select(segment => segment.Copy()).ToList(),
            };
    }
}

namespace CalroVex.MercuryTGATestService
{
    public interface ITgaTest : ITest
    {
        MercuryTestStatus Status { get; set; }
        int SamplePanNumber { get; set; }
        bool UpdateTemplate { get; set; }
    }

    public interface ITgaCalibrationService : ICalibrationService
    {
        ITest DtaTest { get; set; }
        List<ITest> CurieCalTests { get; set; }
        List<ITest> CurieVerifyTests { get; set; }
        bool CurieCalVerifyAfterCal { get; set; }
        bool CurieVerifyCalIfFail { get; set; }
    }

    public class TgaTestService : ITestService, ITestTypeNames
    {
        private readonly IMercuryInstrument _instrument;

        public TgaTestService(IApplicationService applicationService, IMercuryInstrument instrument)
        {
            ApplicationService = applicationService;
            _instrument = instrument;
        }

        public ITestTypeNames TriosPluginDelegate => this;

        public IApplicationService ApplicationService { get; }

        public string GetTestTypeName(MercuryProcedureType type) => type.ToString().ToUpperInvariant();

        public ITest CreateTest(MercuryTestStatus status) => new TgaTest(_instrument, this) { Status = status };

        public ITest CreateNew() => CreateTest(MercuryTestStatus.NotSpecified);

        public List<ITest> DeepCloneTests(List<ITest> tests) => tests.Select(test => (ITest)test.Clone()).ToList();
    }

    public class TgaTest : ITgaTest
    {
        private readonly IMercuryInstrument _instrument;
        private readonly ITestTypeNames _names;
        private MercuryProcedureType _testType;
        private string _standard;
        private TestProcedure _procedure;
        private bool _checkBox1;
        private string _sampleName;
        private string _operator;
        private string _project;
        private string _comments;
        private string _selectedPanType = "Platinum";
        private float _verificationCriteriaTemperature;

        public TgaTest(IMercuryInstrument instrument, ITestTypeNames names)
        {
            _instrument = instrument;
            _names = names;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public MercuryTestStatus Status { get; set; }
        public int SamplePanNumber { get; set; }
        public bool UpdateTemplate { get; set; }
        public MercuryTestMode TestMode { get; set; }
        public float VerificationCriteriaTemperature { get => _verificationCriteriaTemperature; set { _verificationCriteriaTemperature = value; Raise(nameof(VerificationCriteriaTemperature)); } }
        public float UpperLimit { get; set; } = 1000;
        public float LowerLimit { get; set; } = 25;
        public List<string> StandardList { get; } = new List<string> { "Alumel", "Nickel", "Perkalloy", "Iron" };
        public string ProcedureName { get; set; }
        public string Operator { get => _operator; set { _operator = value; Raise(nameof(Operator)); } }
        public string Project { get => _project; set { _project = value; Raise(nameof(Project)); } }
        public string Comments { get => _comments; set { _comments = value; Raise(nameof(Comments)); } }
        public string SelectedPanType { get => _selectedPanType; set { _selectedPanType = value; Raise(nameof(SelectedPanType)); } }

        /// <summary>Minutes the template takes: ramp from the lower to the upper limit, then the isotherm.</summary>
        public double TemplateMinutes { get; private set; }

        /// <summary>Setting the type loads its procedure from the instrument.</summary>
        public MercuryProcedureType TestType
        {
            get => _testType;
            set
            {
                _testType = value;
                FromInstrument(_instrument.GetProcedureOfType(value, UpperLimit, LowerLimit), null);
                ProcedureName = _names.GetTestTypeName(value);
                Raise(nameof(TestType));
            }
        }

        public string Standard { get => _standard; set { _standard = value; Raise(nameof(Standard)); } }

        public TestProcedure Procedure { get => _procedure; private set { _procedure = value; Raise(nameof(Procedure)); } }

        public bool CheckBox1 { get => _checkBox1; set { _checkBox1 = value; Raise(nameof(CheckBox1)); } }

        public string SampleName { get => _sampleName; set { _sampleName = value; Raise(nameof(SampleName)); } }

        public ICommand RecalculateTemplateParams => new StrongDelegateCommand<object>(_ => RecalculateTemplate());

        public void FromInstrument(MercuryProcedure procedure, MercuryTestMode? mode)
        {
            UpperLimit = procedure.UpperLimit;
            LowerLimit = procedure.LowerLimit;
            TestMode = mode ?? TestMode;
            Procedure = TestProcedure.From(procedure.Signals, procedure.Segments);
            RecalculateTemplate();
        }

        public void TestTypeField(MercuryProcedureType type) => _testType = type;

        public void StandardField(string standard) => _standard = standard;

        public object Clone()
        {
            var clone = (TgaTest)MemberwiseClone();
            clone.PropertyChanged = null;
            clone._procedure = _procedure == null ? null : TestProcedure.From(_procedure.Signals, _procedure.Segments);
            return clone;
        }

        private void RecalculateTemplate()
        {
            var rate = float.TryParse(Procedure.Segments.OfType<RampSegment>().FirstOrDefault()?.Value, out var r) ? r : 0;
            var isotherm = float.TryParse(Procedure.Segments.OfType<IsoThermalSegment>().FirstOrDefault()?.Value, out var i) ? i : 0;
            TemplateMinutes = (rate > 0 ? (UpperLimit - LowerLimit) / rate : 0) + isotherm;
        }

        private void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public class TgaCalibrationService : ITgaCalibrationService
    {
        private string _fileDirectory;
        private ITest _dtaTest;
        private List<ITest> _curieCalTests;
        private List<ITest> _curieVerifyTests;
        private bool _curieCalVerifyAfterCal;
        private bool _curieVerifyCalIfFail;
        private List<ICalibrationSummaryBase> _allCalibrations;
        private List<ICalibrationSummaryBase> _selectedCalibrations;

        public TgaCalibrationService(ITestService testService)
        {
            TestService = testService;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ITestService TestService { get; }

        public string FileDirectory { get => _fileDirectory; set => Set(ref _fileDirectory, value, nameof(FileDirectory)); }
        public ITest DtaTest { get => _dtaTest; set => Set(ref _dtaTest, value, nameof(DtaTest)); }
        public List<ITest> CurieCalTests { get => _curieCalTests; set => Set(ref _curieCalTests, value, nameof(CurieCalTests)); }
        public List<ITest> CurieVerifyTests { get => _curieVerifyTests; set => Set(ref _curieVerifyTests, value, nameof(CurieVerifyTests)); }
        public bool CurieCalVerifyAfterCal { get => _curieCalVerifyAfterCal; set => Set(ref _curieCalVerifyAfterCal, value, nameof(CurieCalVerifyAfterCal)); }
        public bool CurieVerifyCalIfFail { get => _curieVerifyCalIfFail; set => Set(ref _curieVerifyCalIfFail, value, nameof(CurieVerifyCalIfFail)); }

        /// <summary>The stored calibrations; null until any is stored.</summary>
        public List<ICalibrationSummaryBase> AllCalibrations { get => _allCalibrations; private set => Set(ref _allCalibrations, value, nameof(AllCalibrations)); }

        public List<ICalibrationSummaryBase> SelectedCalibrations { get => _selectedCalibrations; set => Set(ref _selectedCalibrations, value, nameof(SelectedCalibrations)); }

        public void StoreCalibration(ICalibrationSummaryBase calibration) =>
            AllCalibrations = new List<ICalibrationSummaryBase>(AllCalibrations ?? Enumerable.Empty<ICalibrationSummaryBase>()) { calibration };

        public void DeleteCalibration(ICalibrationSummaryBase calibration) =>
            AllCalibrations = AllCalibrations?.Where(stored => stored != calibration).ToList();

        /// <summary>Asks the views to set themselves up again, as after a change of instrument.</summary>
        public void ReInitialize() => Raise("ReInitialize");

        /// <summary>Loads the Curie test lists last used.</summary>
        public void LoadLastUsed(List<ITest> calibrationTests, List<ITest> verificationTests)
        {
            CurieCalTests = calibrationTests;
            CurieVerifyTests = verificationTests;
            Raise("LastUsedLoaded");
        }

        private void Set<T>(ref T field, T value, string name)
        {
            field = value;
            Raise(name);
        }

        private void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}

namespace CalroVex.MercuryCommonCalibrationService
{
    public interface ICalibrationService : INotifyPropertyChanged
    {
        string FileDirectory { get; set; }
        ITestService TestService { get; }
        List<ICalibrationSummaryBase> AllCalibrations { get; }
        List<ICalibrationSummaryBase> SelectedCalibrations { get; set; }
        void DeleteCalibration(ICalibrationSummaryBase calibration);
    }

    public interface ICalibrationSummaryBase
    {
        IMercuryCalibration InstrumentResponse { get; }
    }

    public class CalibrationSummary : ICalibrationSummaryBase
    {
        public CalibrationSummary(IMercuryCalibration instrumentResponse)
        {
            InstrumentResponse = instrumentResponse;
        }

        public IMercuryCalibration InstrumentResponse { get; }
    }

    /// <summary>A choice of one calibration per kind, by GUID.</summary>
    public class CalibrationSet
    {
        public Dictionary<CalibrationTypes, Guid> Calibrations { get; } = new Dictionary<CalibrationTypes, Guid>();
    }
}
