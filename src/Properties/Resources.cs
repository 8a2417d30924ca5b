// The plug-in's own display strings (normally generated from Properties/Resources.resx), plain English.
namespace CalroVex.InstrumentTriosMercuryDSC.Properties
{
    /// <summary>
    /// Strings of the DSC plug-in itself. Inside CalroVex.InstrumentTriosMercuryDSC the partial name
    /// Properties.Resources binds here, so the print and file-token helpers use it.
    /// </summary>
    internal static class Resources
    {
        internal static string CalibrationFailedToApplyCheckValues => "the calibration could not be applied to the instrument; check the calculated values";
        internal static string DiscardPanInWasteBin => "Discard Pan in Waste Bin";
        internal static string EndOfTestUseStandbyTemperature => "End of Test: Use Standby Temperature";
        internal static string FailedToPerformVerificationAnalysis => "The verification analysis could not be performed: {0}";
        internal static string FileName => "File Name";
        internal static string FilePath => "File Path";
        internal static string MaxLoadTemperature => "Maximum Load Temperature";
        internal static string MaxUnloadTemperature => "Maximum Unload Temperature";
        internal static string mg => "mg";
        internal static string MinLoadTemperature => "Minimum Load Temperature";
        internal static string MinUnloadTemperature => "Minimum Unload Temperature";
        internal static string Notes => "Notes";
        internal static string Operator => "Operator";
        internal static string PanType => "Pan Type";
        internal static string project => "Project";
        internal static string ReferencePanMass => "Reference Pan Mass";
        internal static string ReferencePanNumber => "Reference Pan Number";
        internal static string ReferenceSize => "Reference Size";
        internal static string SampleMass => "Sample Mass";
        internal static string SampleName => "Sample Name";
        internal static string SamplePanMass => "Sample Pan Mass";
        internal static string SamplePanNumber => "Sample Pan Number";
        internal static string Token_cellserialnumber => "Cell Serial Number";
        internal static string UseDefaultCalibrations => "Use Default Calibrations";
        internal static string UseStandbyTemperature => "Use Standby Temperature";
    }
}

namespace CalroVex.InstrumentTriosMercuryDSC
{
    using ThermalText = CalroVex.ThermalResources.Properties.Resources;
    using PluginText = CalroVex.InstrumentTriosMercuryDSC.Properties.Resources;

    /// <summary>
    /// Inside CalroVex.InstrumentTriosMercuryDSC.* the simple name Resources would bind to the namespace
    /// CalroVex.Resources before any using directive of a file. This type is found first, and gives the names that
    /// the calibration summaries, T1 transformation and auto-calibrations read through it: the plug-in's own texts
    /// and the shared thermal texts.
    /// </summary>
    internal static class Resources
    {
        internal static string CalibrationFailedToApplyCheckValues => PluginText.CalibrationFailedToApplyCheckValues;
        internal static string FailedToPerformVerificationAnalysis => PluginText.FailedToPerformVerificationAnalysis;
        internal static string Analyzing => ThermalText.Analyzing;
        internal static string AutoCalFailed => ThermalText.AutoCalFailed;
        internal static string AutoCalibration => ThermalText.AutoCalibration;
        internal static string FileNameModifierTZeroCalibration => ThermalText.FileNameModifierTZeroCalibration;
        internal static string Successfull => ThermalText.Successfull;
        internal static string T1CalResultsFactory_BuildT1CalDoc_T1_Cal => ThermalText.T1CalResultsFactory_BuildT1CalDoc_T1_Cal;
        internal static string T1FileNameTemplate => ThermalText.T1FileNameTemplate;
        internal static string TemperatureCalibrationTransform => ThermalText.TemperatureCalibrationTransform;
        internal static string TransformationNameCpCal => ThermalText.TransformationNameCpCal;
        internal static string TransformationNameT1Calibration => ThermalText.TransformationNameT1Calibration;
        internal static string TransformationNameTZeroCalibration => ThermalText.TransformationNameTZeroCalibration;
        internal static string Unknown => ThermalText.Unknown;
    }
}
