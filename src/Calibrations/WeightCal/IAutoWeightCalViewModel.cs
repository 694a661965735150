/*
 * Contract for the automatic weight calibration view model over an IMercuryInstrument. It carries
 * the scheduling and application services, the auto-calibration and verify-after options, and
 * localized status and step text. It also holds validatable inputs for three fixtures and a
 * validation criteria value.
 */
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonSchedulingService;
using CalroVex.InstrumentSupport;
using CalroVex.PrismUtility;
using CalroVex.TAResourcesXAML.SupportClasses.Validators;

namespace CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.WeightCal
{
    public interface IAutoWeightCalViewModel : IViewModel<IMercuryInstrument>
    {
        ISchedulingService SchedulingService { set; get; }

        bool AutoCalRadio { get; set; }
        bool VerifyAfterCheckBox { get; set; }
        IApplicationService ApplicationService { set; get; }
        string LocalizedStatus { get; }
        string LocalizedStep { get; }

        /// <summary>
        /// Pan numbers and weights come in parallel sets numbered 1 to 3, giving one pan number and
        /// one weight for each fixture.
        /// </summary>
        IValidatableProperty AutoFixture1PanNumber { get; set; }
        IValidatableProperty AutoFixture2PanNumber { get; set; }
        IValidatableProperty AutoFixture3PanNumber { get; set; }

        IValidatableProperty AutoFixture1Weight { get; set; }
        IValidatableProperty AutoFixture2Weight { get; set; }
        IValidatableProperty AutoFixture3Weight { get; set; }

        IValidatableProperty ValidationCriteria { get; set; }
    }
}
