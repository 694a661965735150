/*
 * A view model over an IMercuryInstrument that exposes the application service it resolves once at
 * construction.
 */
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryTgaViewModels.ViewModels.Calibrations
{
 internal class WeightCalDataViewModel : ViewModel<IMercuryInstrument>, IWeightCalDataViewModel
 {
  private IApplicationService _applicationService;

  #region Initialization

  public WeightCalDataViewModel()
  {
   ApplicationService = Resolve<IApplicationService>();
  }

  #endregion

  #region Properties

  public IApplicationService ApplicationService
  {
   get { return _applicationService; }
   // Private, so only the constructor assigns it.
   private set
   {
    _applicationService = value;
    RaisePropertyChanged(nameof(ApplicationService));
   }
  }

  #endregion
 }
}
