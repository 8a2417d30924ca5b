// Stand-in for the host's shared thermal library (CalroVex.ThermalCommon, .Calibration, .Interface), its UI helpers
// (CalroVex.ThermalCommonUI) and thermal test elements (CalroVex.Thermal.TestElements): notification group id, ramp
// types, the thermal variables loader, the k-cell report interface, data import support, auto-calibration results
// and their texts, and the temperature/enthalpy verification of a calibration.
namespace CalroVex.ThermalCommon
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using CalroVex.CommonComponents.General;
    using CalroVex.CommonComponents.ResultsHandler;
    using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
    using CalroVex.CommonComponents.Variables;

    /// <summary>Notification group ids of the thermal instruments.</summary>
    public static class EventId
    {
        public const int InstrumentNotificationGroupId = 2500;
    }

    /// <summary>Generic ramp types of a results zone (ResultsZone.RampType is an int).</summary>
    public static class RampType
    {
        public const int Dynamic = 100;
        public const int Modulated = 101;
    }

    /// <summary>
    /// Registers the thermal variables (ThermalVariableConstants, MercuryMDSCVariableConstants,
    /// MultiSampleVariableConstants) with the variables manager once per process: a display name made from the member
    /// name and units guessed from it.
    /// </summary>
    public class ThermalCommonVariablesLoader
    {
        private static readonly ThermalCommonVariablesLoader instance = new ThermalCommonVariablesLoader();
        private readonly object _sync = new object();

        public static ThermalCommonVariablesLoader Instance => instance;

        public bool IsLoaded { get; private set; }

        public void EnsureLoaded()
        {
            lock (_sync)
            {
                if (IsLoaded)
                    return;
                foreach (var table in new[] { typeof(ThermalVariableConstants), typeof(MercuryMDSCVariableConstants), typeof(MultiSampleVariableConstants) })
                {
                    foreach (var field in table.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(Guid)))
                    {
                        var id = (Guid)field.GetValue(null);
                        if (VariablesManager.Instance.FindVariable(id) != null)
                            continue;
                        VariablesManager.Instance.Register(CreateVariable(id, field.Name));
                    }
                }
                IsLoaded = true;
            }
        }

        /// <summary>"Modulated_SampleHeatFlowFilt" -> "Modulated Sample Heat Flow Filt", "HeatFlowT4P" -> "Heat Flow T4P"; a leading "Id" is dropped.</summary>
        internal static string DisplayName(string member)
        {
            var name = member.StartsWith("Id") && member.Length > 2 && char.IsUpper(member[2]) ? member.Substring(2) : member;
            name = Regex.Replace(name.Replace('_', ' '), "(?<=[a-z])(?=[A-Z0-9])|(?<=[0-9A-Z])(?=[A-Z][a-z])", " ");
            return Regex.Replace(name, " +", " ").Trim();
        }

        /// <summary>
        /// The variable with units guessed from the member name. Values are kept in base units (W, V, J) and shown in
        /// the usual ones (mW, µV, mV), as the general heat flow is. Heat flows (not amplitudes or phases) change sign
        /// with the exotherm direction.
        /// </summary>
        private static Variable CreateVariable(Guid id, string n)
        {
            var v = new Variable(id, DisplayName(n), "");
            Action<string, string, double> set = (units, display, scale) =>
            {
                v.Units = units;
                v.DisplayUnits = display;
                v.DisplayScale = scale;
            };
            if (n.StartsWith("Is") || n.Contains("FilterConst") || n.Contains("Ratio") || n.Contains("CalFactor") || n.StartsWith("Coefficient"))
                set("", "", 1.0);
            else if (n.Contains("Phase") || n.Contains("Angle"))
                set("°", "°", 1.0);
            else if (n.Contains("Normalized") && n.Contains("HeatFlow"))
                set("W/g", "W/g", 1.0);
            else if (n.Contains("HeatCap"))
                set(n.Contains("Normalized") ? "J/(g·°C)" : "J/°C", n.Contains("Normalized") ? "J/(g·°C)" : "J/°C", 1.0);
            else if (n.Contains("HeatFlow"))
                set("W", "mW", 1000.0);
            else if (n.EndsWith("UV") || n.Contains("UVUnc") || n.Contains("UVFilt") || n.Contains("UncUV"))
                set("V", "µV", 1e6);
            else if (n.EndsWith("MV"))
                set("V", "mV", 1000.0);
            else if (n.EndsWith("ADC"))
                set("ADC", "ADC", 1.0);
            else if (n.Contains("Rate"))
                set("°C/min", "°C/min", 1.0);
            else if (n.Contains("PurgeFlow"))
                set("mL/min", "mL/min", 1.0);
            else if (n.Contains("Temp") || n.EndsWith("TC") || n.EndsWith("C") || n.Contains("TCUnc") || n.Contains("CFilt"))
                set("°C", "°C", 1.0);
            v.IsHeatFlow = n.Contains("HeatFlow") && !n.Contains("Amplitude") && !n.Contains("Phase") && !n.Contains("FilterConst");
            return v;
        }
    }

    /// <summary>An instrument that can create results files for imported data (text import).</summary>
    public interface IInstrumentDataImportSupport
    {
        List<Guid> AllowedVariablesForImport { get; }

        ResultsFile CreateResultsFileForImport();

        void SetProcedureAndRampTypeForImport(ResultsZone step, List<Guid> variables);
    }

    /// <summary>A results file that can report its cell constant (k-cell) calibration as text.</summary>
    public interface IThermalKCellResults
    {
        void WriteKCell(TextWriter writer, SampleThermal sample);
    }
}

namespace CalroVex.ThermalCommon.Interface
{
}

namespace CalroVex.ThermalCommon.Calibration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CalroVex.CommonComponents.General;
    using CalroVex.CommonComponents.ResultsHandler;
    using CalroVex.CommonComponents.Variables;
    using CalroVex.InstrumentSupport;
    using CalroVex.Mercury.General;
    using CalroVex.Mercury.General.Transformations;

    /// <summary>Outcome of a calibration analysis or of its automatic run.</summary>
    public enum AutoCalResult
    {
        NotSet,
        Success,
        OK,
        Noerror,
        Unknown,
        Fail,
        Fail_VisuallyVerifyResults,
        FailedCalAnalysis,
        Failure_InvalidFileMissingRampSegment,
        ErrorDataRangeFailure,
        ErrorDscOnly,
        ErrorMissingRequiredSignals,
        ErrorMissingRequiredSignalsCp,
        ErrorMissingTestObject,
        ErrorSelectDscCalFilesOnly,
        ErrorSelectHeatCpFilesOnly,
        FileHeatflowMismatch,
        FileInstrumentMismatch,
        FileInvalid,
        FileLacksSignal,
        FileLacksTestObject,
        FileMissingT1,
        FileT1GuidMismatch,
        FileTZGuidMismatch,
        FileWrongInstrumentType,
        FileWrongTestType,
        FilesCoolerTypeMismatch,
        FilesPanTypeMismatch,
        InstrumentMismatch,
        MissingRequiredFileVariable,
        MissingVariables,
        MultipleFilesNotSupported,
        NonCalFileMissingDataOrAnalysis,
        NonCalProcMissing,
        Not2Runs,
        NotEnoughCalPoints,
        SecondaryFileCreationError,
        TestObjectBadType,
        TzExtraFiles,
        WrongNumberOfFiles,
        WrongType,
    }

    /// <summary>
    /// What a calibration transformation does with its result (the transformation's Parameter, e.g. the part after
    /// '#' of the requested transformation type): only analyze, commit the calibration file, or commit and apply.
    /// </summary>
    public enum AutoCalAction
    {
        Analyze,
        Commit,
        CommitApply,
    }

    /// <summary>Texts for auto-calibration results.</summary>
    public static class AutoCalStates
    {
        public static string GetLocalizedAutoCalResult(AutoCalResult result)
        {
            switch (result)
            {
                case AutoCalResult.NotSet: return "No result";
                case AutoCalResult.Success:
                case AutoCalResult.OK:
                case AutoCalResult.Noerror: return "Success";
                case AutoCalResult.Fail_VisuallyVerifyResults: return "Verification failed, check the results visually";
                case AutoCalResult.Not2Runs: return "Two runs are required";
                case AutoCalResult.TzExtraFiles: return "Too many files for a Tzero calibration";
            }

            // Other results: the member name as a sentence, e.g. FileMissingT1 -> "File missing T1".
            var words = ThermalCommonVariablesLoader.DisplayName(result.ToString()).Split(' ');
            for (int i = 1; i < words.Length; i++)
            {
                if (words[i].Length > 1 && words[i].Skip(1).All(char.IsLower))
                    words[i] = words[i].ToLowerInvariant();
            }
            return string.Join(" ", words);
        }
    }
    /// <summary>
    /// Checks a calibration against verification runs: each run melts a temperature/enthalpy standard (the test's
    /// standard) after the calibration was applied; the melt onset of the calibrated temperature and the enthalpy of the
    /// calibrated heat flow must match the standard's values within the tolerances.
    /// </summary>
    public class CalValidator
    {
        private static readonly Guid[] temperatureVariables = { VariableConstants.Temperature, ThermalVariableConstants.SampleTC };

        private static readonly Guid[] heatFlowVariables =
        {
            VariableConstants.HeatFlow, ThermalVariableConstants.HeatFlowT4P, ThermalVariableConstants.HeatFlowT4, ThermalVariableConstants.HeatFlowT1
        };

        /// <summary>Largest accepted difference between measured onset and the standard's temperature, °C.</summary>
        public double TemperatureTolerance { get; set; } = 1.0;

        /// <summary>Largest accepted relative difference between measured and known enthalpy.</summary>
        public double EnthalpyTolerance { get; set; } = 0.05;

        /// <summary>Onset (°C) and enthalpy (J/g) found in each checked file by the last verification.</summary>
        public List<Tuple<double, double>> Measured { get; } = new List<Tuple<double, double>>();

        /// <summary>
        /// Success when every file passes; Fail_VisuallyVerifyResults when a melt was analysed but is out of
        /// tolerance; another result when a file cannot be analysed at all.
        /// </summary>
        public virtual AutoCalResult VerifyTempEnthalpyCalibration(List<ResultsFile> validationFiles)
        {
            Measured.Clear();
            if (validationFiles == null || validationFiles.Count == 0)
                return AutoCalResult.WrongNumberOfFiles;

            var helper = new MercuryTempCalKCellAnalysisHelper();
            bool pass = true;
            foreach (var file in validationFiles)
            {
                var rf = file as ResultsFileMercury;
                if (rf == null)
                    return AutoCalResult.WrongType;
                var standard = rf.TestObject?.Standard as MercuryTemperatureKCellStandard;
                if (standard == null)
                    return AutoCalResult.FileLacksTestObject;
                if (file.Count == 0)
                    return AutoCalResult.NonCalFileMissingDataOrAnalysis;

                var matrix = file[file.Count - 1].Matrix;
                var temperature = temperatureVariables.Where(matrix.ContainsVariable).DefaultIfEmpty(Guid.Empty).First();
                var heatFlow = heatFlowVariables.Where(matrix.ContainsVariable).DefaultIfEmpty(Guid.Empty).First();
                if (temperature == Guid.Empty || heatFlow == Guid.Empty)
                    return AutoCalResult.MissingVariables;

                var melt = helper.GetEnthalpyAndTempOnset(rf, heatFlow, temperature);
                if (float.IsNaN(melt.Enthalpy) || float.IsNaN(melt.TemperatureOnset) || melt.Enthalpy == 0)
                    return AutoCalResult.FailedCalAnalysis;
                Measured.Add(Tuple.Create((double)melt.TemperatureOnset, (double)melt.Enthalpy));

                bool temperatureOk = Math.Abs(melt.TemperatureOnset - standard.UserTemperature) <= TemperatureTolerance;
                bool enthalpyOk = standard.UserEnthalpy <= 0 ||
                                  Math.Abs(melt.Enthalpy / standard.UserEnthalpy - 1.0) <= EnthalpyTolerance;
                pass &= temperatureOk && enthalpyOk;
                CalroVex.Utils.MainAppNotify.NotifyNoDialog(CalroVex.PublicInterfaces.Utils.Enums.NotificationLevel.Information, 0,
                    $"Verification of {standard.UserName}: onset {melt.TemperatureOnset:F2} °C (standard {standard.UserTemperature:G4} ± {TemperatureTolerance:G3}), " +
                    $"enthalpy {melt.Enthalpy:F2} J/g (standard {standard.UserEnthalpy:G4} ± {EnthalpyTolerance:P0}): {(temperatureOk && enthalpyOk ? "passed" : "failed")}");
            }

            return pass ? AutoCalResult.Success : AutoCalResult.Fail_VisuallyVerifyResults;
        }
    }
}

namespace CalroVex.ThermalCommonUI
{
    using System;
    using CalroVex.CommonComponents.ResultsHandler;

    /// <summary>Text of scalars for display.</summary>
    public static class ScalarFormHelper
    {
        /// <summary>The scalar's value as text, or an empty string when the bucket lacks it.</summary>
        public static string FromScalarStr(ScalarBucket bucket, Guid id)
        {
            if (bucket == null || !bucket.Contains(id))
                return string.Empty;
            return bucket[id]?.GetString() ?? string.Empty;
        }
    }
}

namespace CalroVex.Thermal.TestElements
{
}
