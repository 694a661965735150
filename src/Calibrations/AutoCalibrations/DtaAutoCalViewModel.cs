/*
 * Extends the auto-calibration tab for DTA by making sure the calibration service holds a DtaTest.
 * When none exists, it builds a specified, standard-mode DTAawaManual test on sample pan 1 and
 * stores a clone of it. The same check runs again whenever the model raises ReInitialize.
 */
using System.ComponentModel;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryTGATestService;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.AutoCalibrations
{
    public class DtaAutoCalViewModel : AutoCalibrationTabViewModel, IDtaAutoCalViewModel
    {
        private ITgaCalibrationService _calService;
        
        public DtaAutoCalViewModel()
        {
            // The base constructor has already run, so Model is set here; it must be an
            // ITgaCalibrationService for Initialize to work.
            _calService = Model as ITgaCalibrationService;
            Initialize();
        }
        
        private void Initialize()
        {
            // An existing DtaTest is kept, so a ReInitialize notification creates a test only when
            // the service's DtaTest is null.
            if (_calService.DtaTest == null)
            {
                var tgaTest = (ITgaTest)Model.TestService.CreateTest(MercuryTestStatus.NotSpecified);
                tgaTest.Status = MercuryTestStatus.Specified;
                tgaTest.SamplePanNumber = 1;
                tgaTest.TestMode = MercuryTestMode.Standard;
                tgaTest.TestType = MercuryProcedureType.DTAawaManual;
                tgaTest.UpdateTemplate = true;

                _calService.DtaTest = (ITgaTest)tgaTest.Clone();
            }
        }
        
        protected override void Model_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Model_OnPropertyChanged(sender, e);
            switch (e.PropertyName)
            {
                case "ReInitialize":
                    Initialize();
                    break;
            }
        }
    }
}
