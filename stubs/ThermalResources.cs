// Stand-in for the host's shared thermal resources (CalroVex.ThermalResources): the localized display strings of the
// thermal instruments (CalroVex.ThermalResources.Properties.Resources, plain English here) and the notification codes
// of the thermal analyses (CalroVex.ThermalResources.Helpers.NotifyCodes).
namespace CalroVex.ThermalResources
{
}

namespace CalroVex.ThermalResources.Helpers
{
    /// <summary>Notification codes raised by the thermal calibration analyses (fit in a UInt16).</summary>
    public enum NotifyCodes : ushort
    {
        DirectCpFileMissingVariables = 3101,
        CalCalculationToolShellTransformationDataRangeFailed = 3102,
    }
}

namespace CalroVex.ThermalResources.Properties
{
    /// <summary>
    /// Display strings. Format strings take {0} (and {1}) where callers format them; file-name templates take the
    /// serial number and a yyyyMMdd_HHmm time stamp; the two SendProcedure texts hold "singular|plural".
    /// </summary>
    public static class Resources
    {
        public static string Adamantane => "Adamantane";
        public static string Aluminum => "Aluminum";
        public static string Analyzing => "Analyzing {0}...";
        public static string AutoCalFailed => "Auto calibration failed: {0}";
        public static string AutoCalibration => "Auto calibration: {0}";
        public static string AutoSampler => "Autosampler";
        public static string AutoVersion => "Autosampler Version";
        public static string Bootloader => "Bootloader";
        public static string CellConstantCalibration => "Cell Constant Calibration";
        public static string CellSerialNumber => "Cell Serial Number";
        public static string Closed => "Closed";
        public static string Comments => "Comments";
        public static string CoolerType => "Cooler Type";
        public static string Cp => "Cp";
        public static string Cyclopentane => "Cyclopentane";
        public static string DateApplied => "Date Applied";
        public static string DegreesC => "°C";
        public static string DeltaT0Offset => "ΔT0 Offset";
        public static string DeltaT0Slope => "ΔT0 Slope";
        public static string DeltaTOffset => "ΔT Offset";
        public static string DeltaTSlope => "ΔT Slope";
        public static string Description => "Description";
        public static string DirectCpCalibration => "Direct Cp Calibration";
        public static string DoNotFill => "Do Not Fill";
        public static string Down => "Down";
        public static string ErrorReading => "Error reading value";
        public static string ExothermDirection => "Exotherm Direction";
        public static string FailedToLoadTempStandards => "The temperature calibration standards could not be loaded; the defaults are used.";
        public static string FailedToSaveHeatCpStandards => "The heat capacity standards could not be saved to {0}.";
        public static string FCM => "FCM";
        public static string FCMVersion => "FCM Version";
        public static string FEP => "FEP";
        public static string FEPVersion => "FEP Version";
        public static string FileNameModifierCpCal => "CpCal";
        public static string FileNameModifierTempCalSet => "TempCal";
        public static string FileNameModifierTZeroCalibration => "TzeroCal";
        public static string Fill => "Fill";
        public static string FillCooler => "Fill Cooler";
        public static string FinnedAirCooler => "Finned Air Cooler";
        public static string FlowRate => "Flow Rate";
        public static string Gas2Type => "Gas 2 Type";
        public static string GasSelected => "Gas Selected";
        public static string GasType => "Gas Type";
        public static string GUID => "GUID";
        public static string HeatCapCal_DataRangeFailed => "The heat capacity calibration could not find a valid data range in the selected files.";
        public static string HeatCapCalTransformation_Transform_Calibration => "Heat Capacity Calibration";
        public static string HeatCapFileNameTemplate => "HeatCapCal_{0}_{1}";
        public static string HeatFlowT1 => "T1";
        public static string HeatFlowT4 => "T4";
        public static string HeatFlowT4P => "T4P";
        public static string HighTemperature => "High Temperature";
        public static string Indium => "Indium";
        public static string InitialTemperature => "Initial Temperature";
        public static string InterpanHeatExchangeFactorApplied => "Interpan Heat Exchange Factor Applied";
        public static string KCellCalibration => "Cell Constant Calibration";
        public static string Known => "Known";
        public static string Lead => "Lead";
        public static string LeaveCoolerOnEndOfSequence => "Leave Cooler On at End of Sequence";
        public static string LicensedHeatFlow => "Licensed Heat Flow";
        public static string LidAbove400C => "The cell is above 400 °C. Opening the lid now may damage the cell or the lid. Open the lid anyway?";
        public static string LidBelowAmbient => "The cell is below ambient temperature. Opening the lid now lets moisture condense in the cell. Open the lid anyway?";
        public static string LidOpenPressedAbove400C => "Lid opened by the user while the cell was above 400 °C.";
        public static string LidOpenPressedBelowAmbient => "Lid opened by the user while the cell was below ambient temperature.";
        public static string LidOpenWhileRunning => "A test is running. Opening the lid will disturb the measurement. Open the lid anyway?";
        public static string LidType => "Lid Type";
        public static string LN2P => "LN2P";
        public static string LN2PVersion => "LN2P Version";
        public static string LNPCooler => "Liquid Nitrogen Pump";
        public static string LoadMaxTemperature => "Load Maximum Temperature";
        public static string LoadMinTemperature => "Load Minimum Temperature";
        public static string Measured => "Measured";
        public static string Mercury => "Mercury";
        public static string mg => "mg";
        public static string ModulationLicensed => "Modulation Licensed";
        public static string mW => "mW";
        public static string No => "No";
        public static string NoT1Applied => "No T1 calibration is applied to the instrument.";
        public static string NotApplied => "Not Applied";
        public static string NoTZeroApplied => "No Tzero calibration is applied to the instrument.";
        public static string OFF => "OFF";
        public static string Offset => "Offset";
        public static string ON => "ON";
        public static string OnsetSlope => "Onset Slope";
        public static string Open => "Open";
        public static string Operator => "Operator";
        public static string PanMassRatio => "The sample and reference pan masses differ by more than the allowed ratio.";
        public static string PanMassRatioMulti => "The pan masses of {0} and the reference differ by more than the allowed ratio.";
        public static string PanResistanceFactorApplied => "Pan Resistance Factor Applied";
        public static string PanType => "Pan Type";
        public static string Polystyrene => "Polystyrene";
        public static string ProcedureName => "Procedure Name";
        public static string ProjectName => "Project Name";
        public static string QuenchCooler => "Quench Cooler";
        public static string RCS120 => "RCS120";
        public static string RCS40 => "RCS40";
        public static string RCS90 => "RCS90";
        public static string ReferencePanMass => "Reference Pan Mass";
        public static string ReferencePanNumber => "Reference Pan Number";
        public static string ReferenceSize => "Reference Size";
        public static string RevCpCalibration => "Reversing Cp Calibration";
        public static string RevHeatCapFileNameTemplate => "RevHeatCapCal_{0}_{1}";
        public static string SampleA => "Sample A";
        public static string SampleB => "Sample B";
        public static string SampleC => "Sample C";
        public static string SampleMass => "Sample Mass";
        public static string SampleName => "Sample Name";
        public static string SamplePanMass => "Sample Pan Mass";
        public static string SamplePanNumber => "Sample Pan Number";
        public static string Sapphire => "Sapphire";
        public static string SecondaryPurge => "Secondary Purge";
        public static string SelectedHeatFlow => "Selected Heat Flow";
        public static string SendHistoryTitle => "Send Procedures";
        public static string SendProcedureToDesignView => "{0} procedure was sent to the test queue.|{0} procedures were sent to the test queue.";
        public static string SendProcedureToRunningQueue => "{0} procedure was sent to the running queue.|{0} procedures were sent to the running queue.";
        public static string Signal => "Signal {0}";
        public static string Slope => "Slope";
        public static string SourceFiles => "Source Files";
        public static string Standard => "Standard";
        public static string StopOnFlowError => "Stop on Flow Error";
        public static string String_Open_Lid => "Open Lid";
        public static string Successfull => "{0} completed successfully";
        public static string T1 => "T1";
        public static string T1Calibration => "T1 Calibration";
        public static string T1CalResultsFactory_BuildT1CalDoc_T1_Cal => "T1 Calibration";
        public static string T1FileNameTemplate => "T1Cal_{0}_{1}";
        public static string T1KCell => "T1 Cell Constant";
        public static string T4 => "T4";
        public static string T4KCell => "T4 Cell Constant";
        public static string T4P => "T4P";
        public static string T4PKCell => "T4P Cell Constant";
        public static string TempCalibration => "Temperature Calibration";
        public static string Temperature => "Temperature";
        public static string TemperatureCalibrationTransform => "Temperature Calibration";
        public static string TempKCellCalFileNameTemplate => "TempCal_{0}_{1}";
        public static string TestType => "Test Type";
        public static string Tin => "Tin";
        public static string TransformationNameBaselineVerificationManufacturing => "Baseline Verification (Manufacturing)";
        public static string TransformationNameBaselineVerificationUser => "Baseline Verification";
        public static string TransformationNameCpCal => "Heat Capacity Calibration";
        public static string TransformationNameT1Calibration => "T1 Calibration";
        public static string TransformationNameTempCalSet => "Temperature and Cell Constant Calibration";
        public static string TransformationNameTZeroCalibration => "Tzero Calibration";
        public static string TZeroCalibration => "Tzero Calibration";
        public static string TZeroCalResultsFactory_BuildTZeroCalDoc_TZero_Cal => "Tzero Calibration";
        public static string TZeroFileNameTemplate => "TzeroCal_{0}_{1}";
        public static string UnitMlperMin => "mL/min";
        public static string Unknown => "Unknown";
        public static string UnloadMaxTemperature => "Unload Maximum Temperature";
        public static string UnloadMinTemperature => "Unload Minimum Temperature";
        public static string Up => "Up";
        public static string Verification_Criteria => "Verification Criteria";
        public static string Verification_CriteriaEnthalpy => "Verification Criteria (Enthalpy)";
        public static string VerificationCriteria => "Verification Criteria";
        public static string Water => "Water";
        public static string Yes => "Yes";
        public static string Zinc => "Zinc";
    }
}
