// Stand-in for the application's resource library (CalroVex.ThermalResources): the texts the module
// shows, in plain English; {0} and {1} where the module formats them.
namespace CalroVex.ThermalResources.Properties
{
    /// <summary>
    /// Every text here is fixed English. A generated resource class instead reads each text from
    /// its resource manager for the current UI culture.
    /// </summary>
    public static class Resources
    {
        public static string CalibrationFixture1 => "Calibration fixture 1";
        public static string CalibrationFixture2 => "Calibration fixture 2";
        public static string CalibrationFixture3 => "Calibration fixture 3";
        public static string Close => "Close";
        public static string CloseTheFurnace => "Close the furnace";
        public static string Complete => "Complete";
        public static string CycleComplete => "Cycle complete";
        public static string Disable_Disable_Event => "Turn event 1 off";
        public static string EmptyPan => "Empty pan";
        public static string FailedWeightCal => "Weight calibration failed";
        public static string FurnaceClosing => "Closing the furnace";
        public static string FurnaceInMotion => "Furnace in motion";
        public static string FurnaceNotOpen => "The furnace is not open";
        public static string FurnaceOpening => "Opening the furnace";
        public static string GDMOffline => "The gas delivery module is offline";
        public static string InstrumentNotIdle => "The instrument is not idle";
        public static string InstrumentNotReadyNote => "Wait until the instrument is idle, online and free of errors.";
        public static string InstrumentNotReadyTitle => "Instrument not ready";
        public static string LoadingPan => "Loading pan";
        public static string Lower => "Lower";
        public static string Open => "Open";
        public static string OpenTheFurnace => "Open the furnace";
        public static string PanNumberToFront => "Turning the pan to the front";
        public static string ResetAutoloader => "Reset the autoloader";
        public static string ResetAutosampler => "Reset the autosampler";
        public static string SettingWeightRange => "Setting the weight range";
        public static string stop => "Stop";
        public static string StopTheFurnace => "Stop the furnace";
        public static string String_Enable_Event => "Turn event 1 on";
        public static string StringDisable_Heat_Exchanger => "Turn the heat exchanger off";
        public static string StringEnable_Heat_Exchanger => "Turn the heat exchanger on";
        public static string StringReady => "Ready";
        public static string TemperatureOverX => "The temperature is over {0}";
        public static string TurnOffAirCool => "Turn air cooling off";
        public static string TurnOnAirCool => "Turn air cooling on";
        public static string Unknown => "Unknown";
        public static string UnloadSamplePan => "Unload sample pan {0}";
        public static string Upper => "Upper";
        public static string VerificationCompletedRange => "Weight verification completed. Low range error {0} %, high range error {1} %";
        public static string VerificationFailedRange => "Weight verification failed. Low range error {0} %, high range error {1} %";
        public static string Verifying => "Verifying";
        public static string WaitingForUser => "Waiting for the user";
        public static string WeightCalForm_GetStatusText_The_instrument_is_calibrating_the_weight_range___ => "The instrument is calibrating the weight range...";
        public static string WeightCalForm_GetStatusText_Unloading_pan___ => "Unloading pan...";
        public static string WeightCalibrationError => "The weight calibration failed";
        public static string WeightCalibrationHasSuccessfullyCompleted => "The weight calibration has completed successfully";
        public static string WeightStabilizing => "Weight stabilizing";
    }
}
