/*
 * Backs the auto-calibration tab. The constructor resolves the instrument, test, notification and
 * application services from the container and sets up three commands. Two of them set the model's
 * FileDirectory, either to the application's default save path or to a folder picked in a dialog.
 * The third runs on view load: on the first load only, and only while the instrument is connected,
 * it has the region manager show CurieAutoCalView in CurieRegion.
 */
using Prism.Regions;
using System.Windows.Input;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.PrismUtility;
using CalroVex.UIComponents;

namespace CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.AutoCalibrations
{
    public class AutoCalibrationTabViewModel : ViewModel<MercuryCommonCalibrationService.ICalibrationService>, IAutoCalibrationTabViewModel
    {
        private readonly IRegionManager regionManager;
        private readonly IMercuryInstrument _instrument;

        private IMercuryInstrument _instrumentService;
        private IApplicationService _appService;
        private bool _userViewed;

        /// <summary>
        /// Resolve takes each service from the container used by the ViewModel base.
        /// IMercuryInstrument is resolved twice: once into the readonly _instrument, used for the
        /// connection check and InstrumentType, and once into the bindable InstrumentService.
        /// </summary>
        public AutoCalibrationTabViewModel()
        {
            TestService = Resolve<ITestService>();
            _instrument = Resolve<IMercuryInstrument>();
            regionManager = Resolve<IRegionManager>();
            NotificationService = Resolve<INotificationService>();
            AppService = Resolve<IApplicationService>();
            InstrumentService = Resolve<IMercuryInstrument>();

            DefaultCommand = new StrongDelegateCommand<object>(OnDefaultCommand);
            SelectFilePath = new StrongDelegateCommand<object>(OnSelectFilePathCommand);
            ViewLoaded = new StrongDelegateCommand<object>(OnViewLoaded);
        }

        public MercuryInstrumentTypes InstrumentType => _instrument.GetInstrumentType;

        public ICommand DefaultCommand { get; private set; }
        public ICommand SelectFilePath { get; private set; }
        public ICommand ViewLoaded { get; protected set; }

        public IMercuryInstrument InstrumentService
        {
            get => _instrumentService;
            set
            {
                _instrumentService = value;
                RaisePropertyChanged(nameof(InstrumentService));
            }
        }

        public INotificationService NotificationService { get; protected set; }
        public ITestService TestService { get; protected set; }

        public IApplicationService AppService
        {
            get => _appService;
            protected set
            {
                _appService = value;
                RaisePropertyChanged(nameof(AppService));
            }
        }

        private void OnDefaultCommand(object arg)
        {
            // Model is the calibration service typed by the base class; the default path replaces
            // whatever folder was set before.
            Model.FileDirectory = AppService.DefaultSavePath;
        }

        private void OnSelectFilePathCommand(object arg)
        {
            var folderBrowser = new TAFolderBrowser();
            var result = folderBrowser.ShowDialog();

            // Any result other than OK, such as a cancelled dialog, leaves FileDirectory
            // unchanged.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                Model.FileDirectory = folderBrowser.SelectedDirectory;
            }
        }

        private void OnViewLoaded(object arg)
        {
            if (_userViewed)
            {
                return;
            }

            // The flag is set before the connection check, so a first load while the instrument is
            // disconnected still uses up the one navigation, and every later load returns at the
            // first check.
            _userViewed = true;

            if (!_instrument.IsConnected)
            {
                return;
            }

            // Shows the view registered as CurieAutoCalView in the region named CurieRegion; both
            // names must match what the region manager has registered.
            regionManager.RequestNavigate("CurieRegion", "CurieAutoCalView");
        }
    }
}
