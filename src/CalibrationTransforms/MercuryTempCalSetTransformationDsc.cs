/*
 * Checks whether a set of DSC result files can feed a combined temperature and cell-constant
 * calibration, then builds one calibration analysis file from them. CanTransform walks every file
 * and stops at the first failed rule, recording the reason in LastResult. Transform sorts the
 * files by user temperature and runs the shared analysis helper on each file for each heat flow
 * signal its type allows. It groups the resulting rows by standard and copies seven signals into a
 * new zone per file. SetAnalysisScalarsAndMeta then fills the calibration ID, temperature limits
 * and a generated file name, and SetAnalysisSummarries attaches both calibration summaries when
 * the instrument type matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentMercuryTypesDsc;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonTestService.Enums;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.Mercury.General;
using CalroVex.Mercury.General.CalibrationSummary;
using CalroVex.Mercury.General.Transformations;
using CalroVex.Utils;
using CalroVex.PublicInterfaces.Utils.Enums;
using CalroVex.ThermalCommon;
using CalroVex.ThermalCommon.Calibration;

namespace CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms
{
    /// <summary>
    /// Transformation that turns equilibrated temperature or cell-constant calibration runs into
    /// one analysis file carrying a row per run and a zone per run.
    /// </summary>
    public class MercuryTempCalSetTransformationDsc : MercuryDSCBaseTransformation
    {
        #region CanTransform Common Component Implementation

        public override string FileNameModifier
        {
            get
            {
                return ThermalResources.Properties.Resources.FileNameModifierTempCalSet;
            }
        }

        [Localizable(false)]
        public override string Type
        {
            get
            {
                return MercuryDscTransformationTypes.Temperature;
            }
        }

        public override string TransformationName
        {
            get { return ThermalResources.Properties.Resources.TransformationNameTempCalSet; }
        }
        /// <summary>
        /// LastResult is reset to Unknown before anything else, so a reason left over from an
        /// earlier call is not reported for this one. Every file must pass every check; the first
        /// failure returns false at once.
        /// </summary>
        public override bool CanTransform(List<ResultsFile> results)
        {
            LastResult = AutoCalResult.Unknown;
            if (!base.CanTransform(results))
                return false;

            // Only the first file's instrument is checked against the connected instrument type;
            // the loop below does not repeat this for the other files.
            var instrument = results[0].Doc.Instrument as TriosMercuryDSCInstrument;
            if (instrument == null)
            {
                if (CanTransformLoggingEnabled)
                    MainAppNotify.NotifyNoDialogDebug("Calibration options disabled: Data file instrumnet type does not match connected instrument");
                LastResult = AutoCalResult.FileInstrumentMismatch;
                return false;
            }
            // A multi-sample instrument is rejected without setting LastResult, so it stays
            // Unknown for this case.
            if (((DSCInstrument)instrument.TheMercuryInstrument).IsMultiSample)
                return false;

            Exception error;
            // heatFlowType and calibrationGuid carry across loop iterations: the first file seeds
            // them and each later file must match them.
            var heatFlowType = MercuryHeatFlowType.Unknown;
            string calibrationGuid = null;
            //Are all selected files equillibriated ramps?
            foreach (ResultsFile file in results)
            {
                var castFile = file as ResultsFileMercury;
                if (castFile == null || castFile.TestObject == null)
                {
                    // A file that is not a Mercury results file, or that has no test object,
                    // throws instead of returning false, so callers must be ready to catch.
                    throw new Exception("DSC Temperarure Cal input file not a correct Results File type");
                }
                var records = castFile.Records.OfType<MercuryGetRecord>().ToList();
                if ((castFile.TestObject.TestType != MercuryProcedureType.KCell &&
                     castFile.TestObject.TestType != MercuryProcedureType.DscTemperatureCalibration))
                {
                    if (CanTransformLoggingEnabled)
                        MainAppNotify.NotifyNoDialogDebug("Calibration options disabled: Test type is not KCell or Temperature calibration ");
                    LastResult = AutoCalResult.NonCalProcMissing;
                    return false;
                }

                // All() is true when no segment is IsoMessage, which includes a procedure with no
                // segments at all, so such a file is rejected here.
                if (castFile.TestObject.Procedure.Segments.All(x => x.Type != SegmentType.IsoMessage)) // Isomessage maps to the legacy Equilibrate
                {
                    MainAppNotify.NotifyNoDialogDebug("Calibration options disabled: Selected Files missing equilibrate segment");
                    LastResult = AutoCalResult.NonCalFileMissingDataOrAnalysis;
                    return false;
                }

                //Are all selected files the same heat flow
                DSCCmdGetHeatFlowTypeResponse heatFlowResponse = new DSCCmdGetHeatFlowTypeResponse();
                // Only the first record with the heat flow substatus is used; any later duplicates
                // are ignored.
                var heatFlowRecord = records.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_HEATFLOW);

                // The first four bytes of the record data are skipped before decoding, so the
                // record must hold at least four bytes or GetRange throws.
                if (heatFlowRecord != null)
                    heatFlowResponse.FromBinary(heatFlowRecord.Data.GetRange(4, heatFlowRecord.Data.Count() - 4), castFile.InstrumentProtocolVersion, out error);
                else
                {
                    MainAppNotify.NotifyNoDialogDebug("Calibration options disabled: Selected Files missing heat flow selection");
                    LastResult = AutoCalResult.NonCalFileMissingDataOrAnalysis;
                    return false;
                }

                // Unknown works as the "not yet seen" marker: the first file sets the type and
                // every later file is compared against it.
                if (heatFlowType == MercuryHeatFlowType.Unknown)
                {
                    heatFlowType = heatFlowResponse.HeatFlowType;
                }
                else
                {
                    if (heatFlowType != heatFlowResponse.HeatFlowType)
                    {
                        MainAppNotify.NotifyNoDialogDebug("Calibration options disabled: Selected Files not run on same heat flow type");
                        LastResult = AutoCalResult.FileHeatflowMismatch;
                        return false;
                    }
                    heatFlowType = heatFlowResponse.HeatFlowType;
                }

                //Are all selected files on same T1 or TZero?
                if (heatFlowResponse.HeatFlowType == MercuryHeatFlowType.T1)
                {
                    DSCCmdGetT1CalibrationResponse t1CalResponse = new DSCCmdGetT1CalibrationResponse();
                    var t1CalRecord = records.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_T1_CALIBRATION);

                    if (t1CalRecord != null)
                        t1CalResponse.FromBinary(t1CalRecord.Data.GetRange(4, t1CalRecord.Data.Count() - 4), castFile.InstrumentProtocolVersion, out error);
                    else
                    {
                        MainAppNotify.NotifyNoDialogDebug("Calibration options disabled: Selected Files missing T1 calibration");
                        LastResult = AutoCalResult.FileMissingT1;
                        return false;
                    }

                    // GUIDs are compared as strings; the first file's GUID becomes the reference
                    // for all the others.
                    if (calibrationGuid == null)
                    {
                        calibrationGuid = t1CalResponse.GUID.ToString();
                    }
                    else
                    {
                        if (calibrationGuid != t1CalResponse.GUID.ToString())
                        {
                            MainAppNotify.NotifyNoDialogDebug("Calibration options disabled: Selected Files not run on same T1 calibration");
                            LastResult = AutoCalResult.FileT1GuidMismatch;
                            return false;
                        }
                        calibrationGuid = t1CalResponse.GUID.ToString();
                    }
                }
                else
                {
                    DSCCmdGetTZeroCalibrationResponse tZeroCalResponse = new DSCCmdGetTZeroCalibrationResponse();
                    // The same first-match lookup is used for the TZero record, with the same
                    // four-byte skip before decoding.
                    var tZeroCalRecord = records.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_TZERO_CALIBRATION);

                    if (tZeroCalRecord != null)
                        tZeroCalResponse.FromBinary(tZeroCalRecord.Data.GetRange(4, tZeroCalRecord.Data.Count() - 4), castFile.InstrumentProtocolVersion, out error);
                    else
                    {
                        MainAppNotify.NotifyNoDialogDebug("Calibration options disabled: Selected Files missing TZero calibration");
                        LastResult = AutoCalResult.FileMissingT1;
                        return false;
                    }

                    // Works the same way as the T1 branch: the first file seeds the GUID and later
                    // files must match it.
                    if (calibrationGuid == null)
                    {
                        calibrationGuid = tZeroCalResponse.GUID.ToString();
                    }
                    else
                    {
                        if (calibrationGuid != tZeroCalResponse.GUID.ToString())
                        {
                            MainAppNotify.NotifyNoDialogDebug("Calibration options disabled: Selected Files not run on same TZero calibration");
                            LastResult = AutoCalResult.FileTZGuidMismatch;
                            return false;
                        }
                        calibrationGuid = tZeroCalResponse.GUID.ToString();
                    }
                }

                //Do all of the files contain data for their type of analysis?
                int lastZone = castFile.Count - 1;
                // Only the last zone of each file is checked for calibration data and required
                // signals, and that zone is also the one Transform copies.
                if (!HasCalData(castFile, lastZone))
                {
                    MainAppNotify.NotifyNoDialogDebug("Calibration options disabled: Selected Files missing data in the ramp or ramp has less than 200 points");
                    LastResult = AutoCalResult.NonCalFileMissingDataOrAnalysis;
                    return false;
                }
                StringBuilder requiredVariablesFailedMessages = new StringBuilder();
                // Each file must contain all five signals in RequiredSignals; the collected
                // failure text is logged at debug level only.
                if (!HasVariables(castFile, RequiredSignals, lastZone, out requiredVariablesFailedMessages))
                {
                    MainAppNotify.NotifyNoDialog(NotificationLevel.DebugOnly, 10000, ("Failed TempCal Analysis condition: " + requiredVariablesFailedMessages));
                    LastResult = AutoCalResult.MissingRequiredFileVariable;
                    return false;
                }
            }
            return true; //HF & HR Type same in all files; HF selection is equilibrated; and HF heat flow type is also all the same
        }
        #endregion

        #region Transform Methods

        /// <summary>
        /// These five signal IDs are required of every input in CanTransform and are copied, with
        /// time and temperature, into each zone of the analysis file.
        /// </summary>
        private readonly System.Guid _t4PHeatFlow = ThermalVariableConstants.NormalizedHeatFlowT4PFilt;

        private readonly System.Guid _t4HeatFlow = ThermalVariableConstants.NormalizedHeatFlowT4Filt;

        private readonly System.Guid _t1HeatFlow = ThermalVariableConstants.NormalizedHeatFlowT1Filt;

        private readonly System.Guid _samplePanTempUncalibrated = ThermalVariableConstants.SamplePanTCUncalib;
        
        private readonly System.Guid _sampleSensorTempUncalibrated = ThermalVariableConstants.SampleTCUncalib;

        /// <summary>
        /// A single helper instance is shared across all files in Transform; its LeftTemp and
        /// RightTemp are read after the per-file analysis calls.
        /// </summary>
        private MercuryTempCalKCellAnalysisHelper analysisHelper = new MercuryTempCalKCellAnalysisHelper();

        /// <summary>
        /// A new list is built on every get, so a caller that changes it does not change the fields
        /// or later results.
        /// </summary>
        public List<Guid> RequiredSignals {
            get {
                return new List<Guid> () {
                    _t4PHeatFlow,
                    _t4HeatFlow,
                    _t1HeatFlow,
                    _samplePanTempUncalibrated,
                    _sampleSensorTempUncalibrated
                };
            }
        }

        /// <summary>
        /// Holds the same five IDs as RequiredSignals but needs no instance; the two lists must be
        /// kept in step by hand.
        /// </summary>
        public static List<Guid> StaticRequiredSignals {
            get {
                return new List<Guid> () {
                    ThermalVariableConstants.NormalizedHeatFlowT4PFilt,
                    ThermalVariableConstants.NormalizedHeatFlowT4Filt,
                    ThermalVariableConstants.NormalizedHeatFlowT1Filt,
                    ThermalVariableConstants.SamplePanTCUncalib,
                    ThermalVariableConstants.SampleTCUncalib
                };
            }
        }

        /// <summary>
        /// Both summaries must be created, or the file is left unchanged and false is returned. The
        /// cell-constant (KCell) summary comes first, then the temperature (TempCal) one.
        /// </summary>
        public override bool SetAnalysisSummarries(ResultsFileMercuryCalAnalysis file, TriosMercuryCommonInstrument instrument)
        {
            // A null summary from the instrument stops the method before AnalysisSummaries is
            // touched.
            ICalibrationSummaryBase kCellSummary;
            kCellSummary= instrument.CreateSpecificCalSummary(CalibrationTypes.KCell, file);
            if (kCellSummary == null)
            {
                return false;
            }

            ICalibrationSummaryBase tempCalSummary;
            tempCalSummary= instrument.CreateSpecificCalSummary(CalibrationTypes.TempTransform, file);
            if (tempCalSummary == null)
            {
                return false;
            }

            // Any earlier summary list is replaced only once both summaries exist, so the file
            // never gets only one of them.
            file.AnalysisSummaries = new List<ICalibrationSummaryBase> { kCellSummary, tempCalSummary };
            return true;
        }

        /// <summary>
        /// baseFileIndex is always 0. Files that are not DSC results are dropped by OfType. A
        /// failed row analysis returns an empty list with LastResult set to FailedCalAnalysis.
        /// </summary>
        public override List<ResultsFile> Transform(List<ResultsFile> results, out int baseFileIndex)
        {
            LogInputFiles(results);
            baseFileIndex = 0;
            var analysisFile = new ResultsFileMercuryDscCalAnalysis();
            List<ResultsFileMercuryDSC> files = results.OfType<ResultsFileMercuryDSC>().ToList();
            //sort by target temp
            files.Sort((x, y) => (((MercuryTemperatureKCellStandard)x.TestObject.Standard).UserTemperature.CompareTo(((MercuryTemperatureKCellStandard)y.TestObject.Standard).UserTemperature)));
            Dictionary<DefaultStandardsEnum, List<TempCalKCellAnalysis>> tableRows = new Dictionary<DefaultStandardsEnum, List<TempCalKCellAnalysis>>();
            foreach (ResultsFileMercuryDSC rf in files)
            {
                // The heat flow type is parsed from the file's scalar string, and Enum.Parse
                // throws if the string names no MercuryHeatFlowType.
                var heatFlowType = (MercuryHeatFlowType)Enum.Parse(typeof(MercuryHeatFlowType), rf.ScalarPool.MainBucket[ThermalScalarIds.SelectHeatFlow].GetString());

                #region Set Up Selection Table
                //Set up the Calibration Summary rows, we set these up here in case we get a cal that was not good enough to analyze
                var rowSummary = analysisHelper.CreateFileAnalysisObject(rf);

                // A null row skips only the selection table; the file still gets its own zone
                // below.
                if (rowSummary != null)
                {
                    UpdateFileAnalysisOffsetsAndEnthalpy(heatFlowType, rowSummary, rf);
                    // Only the entries for the file's own heat flow type are checked, and those
                    // entries are always written by UpdateFileAnalysisOffsetsAndEnthalpy for T4P,
                    // T4 and T1, so a zero means the helper's analysis returned zero.
                    if (rowSummary.KCellMeasured[heatFlowType].Float == 0 || rowSummary.TempMeasured[heatFlowType].Float == 0)
                    {
                        LastResult = AutoCalResult.FailedCalAnalysis;
                        return new List<ResultsFile>();
                    }

                    // Rows are grouped by standard, so several runs of one standard share a list,
                    // kept in the sorted temperature order.
                    if (tableRows.ContainsKey(rowSummary.Standard.Standard))
                    {
                        tableRows[rowSummary.Standard.Standard].Add(rowSummary);
                    }
                    else
                    {
                        tableRows.Add(rowSummary.Standard.Standard, new List<TempCalKCellAnalysis> { rowSummary });
                    }
                }

                #endregion
                // One zone is added per input file, in sorted order, whether or not that file
                // produced a table row.
                var singleZone = analysisFile.AddZone(CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral.ProcedureType.Modulated);
                singleZone.Matrix.AddVariable(VariableConstants.ExperimentTimeSeconds);
                singleZone.Matrix.AddVariable(VariableConstants.Temperature);
                singleZone.Matrix.AddVariable(_t4PHeatFlow);
                singleZone.Matrix.AddVariable(_t4HeatFlow);
                singleZone.Matrix.AddVariable(_t1HeatFlow);
                singleZone.Matrix.AddVariable(_samplePanTempUncalibrated);
                singleZone.Matrix.AddVariable(_sampleSensorTempUncalibrated);
                // Points come from the source file's last zone, the same zone CanTransform
                // checked, and are copied index for index so point j lands at j.
                var srcMatrix = rf[rf.Count - 1].Matrix;
                for (int j = 0; j < srcMatrix.PointCount; j++)
                {
                    singleZone.Matrix.AddPoint();
                    singleZone.Matrix.CopyPointFrom(srcMatrix, j, j, new List<Guid> { VariableConstants.ExperimentTimeSeconds, VariableConstants.Temperature, _t4PHeatFlow, _t4HeatFlow, _t1HeatFlow, _samplePanTempUncalibrated, _sampleSensorTempUncalibrated });
                }
                // The sample size is copied only when the file's sample is a thermal sample;
                // otherwise the zone scalar is left as created.
                var sample = rf.Sample as SampleThermal;
                if (sample != null)
                {
                    singleZone.ScalarPool.MainBucket[CalroVex.CommonComponents.General.ScalarIds.ThermalSampleSize].SetValue(sample.SampleSize);
                }
                // Guid.Parse throws if the procedureGUID metadata is missing or not a valid GUID.
                singleZone.ProcedureStepId = Guid.Parse(rf.Metadata["procedureGUID"]);
                // Each zone gets three comments with the same limits, one per signal, written in
                // invariant culture, e.g. "T4P,150.5,160.2", whichever heat flow type the file was
                // run on.
                singleZone.AddComment(string.Format("{0},{1},{2}", "T4P", analysisHelper.LeftTemp.ToString(CultureInfo.InvariantCulture), analysisHelper.RightTemp.ToString(CultureInfo.InvariantCulture)));
                singleZone.AddComment(string.Format("{0},{1},{2}", "T4", analysisHelper.LeftTemp.ToString(CultureInfo.InvariantCulture), analysisHelper.RightTemp.ToString(CultureInfo.InvariantCulture)));
                singleZone.AddComment(string.Format("{0},{1},{2}", "T1", analysisHelper.LeftTemp.ToString(CultureInfo.InvariantCulture), analysisHelper.RightTemp.ToString(CultureInfo.InvariantCulture)));
                singleZone.Name = rf.Name;
            }
            // The grouped rows travel with the analysis file in its metadata.
            analysisFile.MetadataEx["TempCalRows"] = tableRows;
            SetAnalysisScalarsAndMeta(results, analysisFile);
            // Summaries are attached only when the instrument casts to the common Mercury type.
            // Their result is not checked, so LastResult is set to Success either way.
            var instrument = results[0].Doc.Instrument as TriosMercuryCommonInstrument;
            if (instrument != null)
            {
                SetAnalysisSummarries(analysisFile, instrument);
            }

            LastResult = AutoCalResult.Success;
            return new List<ResultsFile> { analysisFile };
        }

        /// <summary>
        /// A new views object is returned on each get, adding the temperature calibration results
        /// view.
        /// </summary>
        public override ResultsDocDefaultViews DefaultViews
        {
            get
            {
                return new ResultsDocDefaultViews(false) { AdditionalViews = { AppViewType.TempCalActiveResults } };
            }
        }

        /// <summary>
        /// All three dictionaries are rebuilt for T4P, T4 and T1 with defaults: onset 0, slope 0
        /// and enthalpy NaN. The checks then cascade: T4P fills all three signals, T4 fills T4 and
        /// T1, and T1 fills only T1. Entries that are not computed keep their defaults, which is
        /// why Transform checks only the file's own type.
        /// </summary>
        private void UpdateFileAnalysisOffsetsAndEnthalpy(MercuryHeatFlowType heatFlowType, TempCalKCellAnalysis rowSummary, ResultsFileMercury rf)
        {
            rowSummary.TempMeasured = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>
                                          {
                                              {
                                                  MercuryHeatFlowType.T4P, new FloatPropertyChangeWrapper
                                                                                   {
                                                                                       Float = 0.0f
                                                                                   }
                                                  },
                                              {
                                                  MercuryHeatFlowType.T4, new FloatPropertyChangeWrapper
                                                                      {
                                                                          Float = 0.0f
                                                                      }
                                                  },
                                              {
                                                  MercuryHeatFlowType.T1, new FloatPropertyChangeWrapper
                                                                     {
                                                                         Float = 0.0f
                                                                     }
                                                  }
                                          };

            rowSummary.KCellMeasured = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>
                                           {
                                               { MercuryHeatFlowType.T4P, new FloatPropertyChangeWrapper { Float = float.NaN } },
                                               { MercuryHeatFlowType.T4, new FloatPropertyChangeWrapper { Float = float.NaN } },
                                               { MercuryHeatFlowType.T1, new FloatPropertyChangeWrapper { Float = float.NaN } }
                                           };

            rowSummary.OnsetSlope = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>
                                            {
                                                { MercuryHeatFlowType.T4P, new FloatPropertyChangeWrapper { Float = 0.0f } },
                                                { MercuryHeatFlowType.T4, new FloatPropertyChangeWrapper { Float = 0.0f } },
                                                { MercuryHeatFlowType.T1, new FloatPropertyChangeWrapper { Float = 0.0f } }
                                            };
            if (heatFlowType == MercuryHeatFlowType.T4P)
            {
                MainAppNotify.NotifyNoDialogDebug("Performing Analysis On T4P for kcell/temp");
                // T4P is the only signal analysed against the sample pan temperature; T4 and T1
                // use the sample sensor temperature.
                var analysisResult = analysisHelper.GetEnthalpyAndTempOnset(rf, _t4PHeatFlow, _samplePanTempUncalibrated);
                rowSummary.KCellMeasured[MercuryHeatFlowType.T4P].Float = analysisResult.Enthalpy;
                rowSummary.TempMeasured[MercuryHeatFlowType.T4P].Float = analysisResult.TemperatureOnset;
                rowSummary.OnsetSlope[MercuryHeatFlowType.T4P].Float = analysisResult.OnsetSlope;
                MainAppNotify.NotifyNoDialogDebug(string.Format("Calculated T4P for kcell/temp = enthalpy: {0}, onset {1}, slope {2}", analysisResult.Enthalpy, analysisResult.TemperatureOnset, analysisResult.OnsetSlope));
            }
            // This also runs for T4P files, so one T4P run yields values for T4 as well.
            if (heatFlowType == MercuryHeatFlowType.T4P || heatFlowType == MercuryHeatFlowType.T4)
            {
                MainAppNotify.NotifyNoDialogDebug("Performing Analysis On T4 for kcell/temp");
                var analysisResult = analysisHelper.GetEnthalpyAndTempOnset(rf, _t4HeatFlow, _sampleSensorTempUncalibrated);
                rowSummary.KCellMeasured[MercuryHeatFlowType.T4].Float = analysisResult.Enthalpy;
                rowSummary.TempMeasured[MercuryHeatFlowType.T4].Float = analysisResult.TemperatureOnset;
                rowSummary.OnsetSlope[MercuryHeatFlowType.T4].Float = analysisResult.OnsetSlope;
                MainAppNotify.NotifyNoDialogDebug(string.Format("Calculated T4 for kcell/temp = enthalpy: {0}, onset {1}, slope {2}", analysisResult.Enthalpy, analysisResult.TemperatureOnset, analysisResult.OnsetSlope));
            }
            // This runs for all three types, so every analysed file has a T1 result.
            if (heatFlowType == MercuryHeatFlowType.T4P || heatFlowType == MercuryHeatFlowType.T4 || heatFlowType == MercuryHeatFlowType.T1)
            {
                MainAppNotify.NotifyNoDialogDebug("Performing Analysis On T1 for kcell/temp");
                var analysisResult = analysisHelper.GetEnthalpyAndTempOnset(rf, _t1HeatFlow, _sampleSensorTempUncalibrated);
                rowSummary.KCellMeasured[MercuryHeatFlowType.T1].Float = analysisResult.Enthalpy;
                rowSummary.TempMeasured[MercuryHeatFlowType.T1].Float = analysisResult.TemperatureOnset;
                rowSummary.OnsetSlope[MercuryHeatFlowType.T1].Float = analysisResult.OnsetSlope;
                MainAppNotify.NotifyNoDialogDebug(string.Format("Calculated T1 for kcell/temp = enthalpy: {0}, onset {1}, slope {2}", analysisResult.Enthalpy, analysisResult.TemperatureOnset, analysisResult.OnsetSlope));
            }
        }

        /// <summary>
        /// The base values are written first and the scalars below are written after them.
        /// </summary>
        public override void SetAnalysisScalarsAndMeta(List<ResultsFile> inputFiles, ResultsFileMercuryCalAnalysis analysisFile)
        {
            base.SetAnalysisScalarsAndMeta(inputFiles, analysisFile);
            var scalarBucket = analysisFile.ScalarPool.MainBucket;

            //We know all files are run at the same TZero guid and T1, we just take the guid of the first file
            var tzeroGuid = GetTzeroGuidFromFile((ResultsFileMercuryDSC)inputFiles[0]);
            var t1Guid = GetT1GuidFromFile((ResultsFileMercuryDSC)inputFiles[0]);
            var guidToUse = GetHeatFlowFromFile((ResultsFileMercuryDSC)inputFiles[0]) == MercuryHeatFlowType.T1 ? t1Guid : tzeroGuid;
            scalarBucket[ThermalScalarIds.TZereoCalId].SetValue(guidToUse);

            // The temperature limits span all files, whatever order inputFiles keeps.
            scalarBucket[ThermalScalarIds.LowerTempLimit].SetNumericValue(inputFiles.Min(file => MercuryTempCalKCellAnalysisHelper.GetStartTemp(file as ResultsFileMercury)));
            scalarBucket[ThermalScalarIds.UpperTempLimit].SetNumericValue(inputFiles.Max(file => MercuryTempCalKCellAnalysisHelper.GetRampStopTemp(file as ResultsFileMercury)));

            // Local time is formatted as a year, then two-digit month and day, an underscore, and
            // two-digit hour and minute, giving a stamp that sorts by time.
            DateTime now = DateTime.Now;
            string dateTime = string.Format("{0}{1}{2}_{3}{4}", now.Year, now.Month.ToString("D2"), now.Day.ToString("D2"), now.Hour.ToString("D2"), now.Minute.ToString("D2"));
            var filename = string.Format(ThermalResources.Properties.Resources.TempKCellCalFileNameTemplate, GetSerialNumber(analysisFile), dateTime);
            // The "[override]" prefix is added in front of the name built from the serial number
            // and the time stamp.
            analysisFile.FullFileName = "[override]" + filename;
        }

        #endregion
    }
}
