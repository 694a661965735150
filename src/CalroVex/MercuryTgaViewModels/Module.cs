/*
 * Registers each TGA control panel and calibration view model interface with its concrete class
 * when the module initializes. Every Register call pairs one interface with one implementation
 * type, so resolving the interface produces that class.
 */
using CalroVex.MercuryCommonViewModels.ViewModel;
using CalroVex.MercuryTgaViewModels.ViewModels;
using CalroVex.MercuryTgaViewModels.ViewModels.Calibrations;
using CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.WeightCal;

namespace CalroVex.MercuryTgaViewModels
{
    /// <summary>
    ///     Module class for the MercuryTgaViewModels
    /// </summary>
    internal class Module : PrismUtility.Module
    {
        /// <summary>
        ///     The IOC container for view models
        /// </summary>
        public override void Initialize()
        {
            Register<ISignalViewModel, SignalViewModel>();
            Register<IStatusViewModel, StatusViewModel>();
            Register<IGeneralViewModel, GeneralViewModel>();
            // Resolving IAutoSamplerViewModel constructs AutoSamplerViewModel, whose constructor
            // throws ArgumentNullException if the application, notification or test service is
            // null.
            Register<IAutoSamplerViewModel, AutoSamplerViewModel>();
            Register<IFormViewModel, FormViewModel>();
            Register<IQueuedViewModel, QueuedViewModel>();
            Register<IWeightCalMainViewModel, WeightCalMainViewModel>();
            Register<ITgaServicePageViewModel, TgaServicePageViewModel>();
            Register<IWeightCalDataViewModel, WeightCalDataViewModel>();
            Register<ITGATareViewModel, TGATareViewModel>();
            // The auto-calibration and calibration-data types are written with full namespaces
            // because the using directives above do not import those namespaces.
            Register< CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.AutoCalibrations.IAutoCalibrationTabViewModel,
                CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.AutoCalibrations.AutoCalibrationTabViewModel >();
            Register<CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.AutoCalibrations.ICurieAutoCalViewModel,
                CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.AutoCalibrations.CurieAutoCalViewModel>();
            Register<ITgaPreWeighViewModel, TgaPreWeighViewModel>();
            Register<IAutoWeightCalViewModel, AutoWeightCalViewModel>();
            Register<ISemiWeightCalViewModel, SemiWeightCalViewModel>();
            Register<
                    CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.AutoCalibrations.IDtaAutoCalViewModel,
                    CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.AutoCalibrations.DtaAutoCalViewModel>();
            Register<CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.CalData.ITgaCalibrationDataTabViewModel,
                CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.CalData.TgaCalibrationDataTabViewModel>();
        }
    }
}
