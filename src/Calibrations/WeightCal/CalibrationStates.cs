/*
 * Lists the states of a weight calibration: idle, the manual empty-tare and weighing stages, and
 * an automatic run.
 */
namespace CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.WeightCal
{
    public enum CalibrationStates
    {
        Idle,
        ManualEmptyTaring,
        ManualEmptyComplete,
        ManualWeight1Weighing,
        ManualWeight1Complete,
        ManualWeight2Weighing,
        AutoInProcess,
    }
}
