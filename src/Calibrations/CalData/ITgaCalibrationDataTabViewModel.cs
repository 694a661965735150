/*
 * Extends the base calibration data tab contract with two pairs of members. Each pair holds a list
 * of available calibration summaries and the one selected from it, one pair for Curie data and one
 * for Dta.
 */
using CalroVex.MercuryCommonViewModels.ViewModel.CalibrationViewModels;
using System.Collections.Generic;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.CalData
{
    public interface ITgaCalibrationDataTabViewModel: IBaseCalibrationDataTabViewModel
    { 
        ICalibrationSummaryBase SelectedCurieCalData { get; set; }
        List<ICalibrationSummaryBase> AvailableCurieCalData { get; set; }

        ICalibrationSummaryBase SelectedDtaCalibration { get; set; }
        List<ICalibrationSummaryBase> AvailableDtaCalibration { get; set; }
    }
}
