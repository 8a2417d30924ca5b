namespace CalroVex.InstrumentTriosMercuryDSC
{
    /// <summary>
    /// Various constants representing Commands for the TZeroContainer
    /// </summary>
    public class DSCCommands
    {
        /// <summary>
        /// Open or close the furnace lid.
        /// </summary>
        public const string LidAction = "LidAction";

        /// <summary>
        /// Represents the name of the ResultsManagerTransformation for the TZero Calibration
        /// </summary>
        public const string ResultsManagerTZeroCalibrationTransformation = "ResultsManagerTZeroCalibrationTransformation";

        /// <summary>
        /// ResultsManagerTransformation for the setting temperature calibration
        /// </summary>
        public const string ResultsManagerTempCalSetTransformation = "ResultsManagerTempCalSetTransformation";

        /// <summary>
        /// ResultsManagerTransformation for the heat capacity calibration
        /// </summary>
        public const string ResultsManagerHeatCapCalTransformation = "ResultsManagerHeatCapCalTransformation";

        /// <summary>
        /// Generic calibration command
        /// </summary>
        public const string Calibrate = "Calibrate";
    }
}
