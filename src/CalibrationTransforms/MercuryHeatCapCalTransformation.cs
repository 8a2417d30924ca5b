/*
 * Builds a heat capacity calibration curve from one DSC heat capacity run, either standard or
 * modulated. CanTransform checks the file's test type, that its second-to-last zone holds enough
 * ramp data, and that the needed signals exist. Transform then reads the ramp zone, narrows it to
 * the span with positive measured Cp, smooths it, and compares it with the reference Cp curve of
 * the standard stored in the procedure preamble. The result is one analysis file holding 500
 * evenly spaced points of temperature, cal factor, measured Cp and standard Cp, plus linked
 * calibration ids and naming metadata. Transform sets mDSCFlag and cpStd, which the summary and
 * file-name methods read afterwards, so those methods must run after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TA.Utils;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.CommonComponents.Analysis;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Analysis.ThermalTransforms;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.Variables;
using CalroVex.Mercury.General;
using CalroVex.Mercury.General.Transformations;
using CalroVex.Utils;
using CalroVex.Utils.IDEUtilities;
using CalroVex.ThermalResources.Helpers;
using CalroVex.ThermalCommon;
using CalroVex.ThermalCommon.Calibration;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonTestService;
using CalroVex.PublicInterfaces.Utils;
using CalroVex.PublicInterfaces.Utils.Enums;
using System.Runtime.CompilerServices;
using CalroVex.InstrumentMercuryTypes.Segments;


namespace CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms
{
    public class MercuryHeatCapCalTransformation : MercuryDSCBaseTransformation
    {
        public const int MinCalibrationPoints = 100;

        #region Private Member Data
        /// <summary>
        /// Column indices into the working matrix. They follow the order of the required-signal
        /// list used to build it: temperature signal first, then the measured Cp signal, then the
        /// extra slot that receives the standard's Cp.
        /// </summary>
        private const int iTemp = 0;
        private const int iCpMeas = 1;
        private const int iCpCalc = 2;
        /// <summary>
        /// Number of evenly spaced output rows written to the calibration zone, whatever the size
        /// of the input data.
        /// </summary>
        private const int PtCount = 500;
        /// <summary>
        /// Added to the equilibrate temperature, so the search for usable data starts this many
        /// degrees above it.
        /// </summary>
        private const double TempOffset = 10d;

        /// <summary>
        /// Signals read from a standard heat capacity run. Index 0 is the temperature column and
        /// index 1 is the Cp column.
        /// </summary>
        internal static List<Guid> RequiredSignalsStd = new List<Guid>
        {
            ThermalVariableConstants.SamplePanTC,
            ThermalVariableConstants.NormalizedDirectHeatCapacityUnc,
        };

        /// <summary>
        /// Signals read from a modulated run, in the same column order as the standard list.
        /// </summary>
        internal static List<Guid> RequiredSignalsMDSC = new List<Guid>
        {
            VariableConstants.Temperature,
            ThermalVariableConstants.NormalizedModulated_HeatCapacityReversingUncFinal,
        };

        /// <summary>
        /// Reference Cp curve of the standard, rebuilt on every Transform call from the standard's
        /// limits and its temperature/Cp table.
        /// </summary>
        private ICpStandardEx cpStd;
        /// <summary>
        /// True when the run's test type is the modulated heat capacity procedure. Transform sets
        /// it, and the summary and file-name methods read it later.
        /// </summary>
        private bool          mDSCFlag;
        #endregion

        #region Virtual property overrides
        public override string Type
        {
            get { return MercuryDscTransformationTypes.HeatCap; }
        }

        public override string FileNameModifier
        {
            get { return ThermalResources.Properties.Resources.FileNameModifierCpCal; }
        }

        public override string TransformationName
        {
            get { return ThermalResources.Properties.Resources.TransformationNameCpCal; }
        }
        #endregion

        #region public Method Overrides
        public override bool SetAnalysisSummarries(ResultsFileMercuryCalAnalysis file, TriosMercuryCommonInstrument instrument)
        {
            // Asks the instrument for a reversing-Cp or direct-Cp summary depending on the mode
            // recorded by Transform. A null result is reported as failure, and the file's
            // summaries are left unchanged.
            ICalibrationSummaryBase cs = instrument.CreateSpecificCalSummary(mDSCFlag ? CalibrationTypes.RevCp : CalibrationTypes.DirectCp, file);
            if (cs == null)
                return false;
            file.AnalysisSummaries = new List<ICalibrationSummaryBase> { cs };
            return true;
        }

        public override void SetAnalysisScalarsAndMeta(List<ResultsFile> inputFiles, ResultsFileMercuryCalAnalysis analysisFile)
        {
            // The base values are set first, and FullFileName is then overwritten with the
            // mode-specific name.
            base.SetAnalysisScalarsAndMeta(inputFiles, analysisFile);

            string fileNameTemplate = mDSCFlag ? ThermalResources.Properties.Resources.RevHeatCapFileNameTemplate : ThermalResources.Properties.Resources.HeatCapFileNameTemplate;
            DateTime t = DateTime.Now;
            // Builds a stamp shaped yyyyMMdd_HHmm from the local clock. The month, day, hour and
            // minute are zero-padded to two digits, and the year is concatenated as is.
            string date = t.Year + t.Month.ToString("D2") + t.Day.ToString("D2") + "_" + t.Hour.ToString("D2") + t.Minute.ToString("D2");

            string name = String.Format(fileNameTemplate, GetSerialNumber(analysisFile), date);
            analysisFile.FullFileName = "[override]" + name;
        }
        #endregion

        #region Transform Methods
        public override bool CanTransform(List<ResultsFile> results)
        {
            // LastResult is reset to OK up front, so each early return below leaves exactly one
            // error code behind.
            LastResult = AutoCalResult.OK;
            if (!base.CanTransform(results))
            {
                return false;
            }
            // Exactly one file is accepted. Zero files and several files are both rejected with
            // the same code.
            if (results.Count != 1)
            {
                if (CanTransformLoggingEnabled)
                    MainAppNotify.NotifyNoDialogDebug("Calibration options disabled: Only one file allowed for heat capacity calibrations", null, false);
                LastResult = AutoCalResult.ErrorSelectHeatCpFilesOnly;
                return false;
            }

            foreach (ResultsFileMercuryDSC resultsFile in results)
            {
                if (resultsFile.InstrumentType == InstrumentGeneral.InstrumentType.MercuryDsc)
                {
                    LastResult = AutoCalResult.ErrorSelectDscCalFilesOnly;
                    return false;
                }

                ITest test = resultsFile.TestObject;
                if (test == null)
                {
                    if (CanTransformLoggingEnabled)
                        MainAppNotify.NotifyNoDialogDebug("Calibration options disabled: Test object missing inside data file", null, false);
                    LastResult = AutoCalResult.ErrorMissingTestObject;
                    return false;
                }

                // Only the modulated-edit and manual-edit heat capacity procedures qualify. The
                // test type also selects which required-signal list is checked further down.
                if (test.TestType != MercuryProcedureType.MS_HEATCAP_MODULATED_EDIT && test.TestType != MercuryProcedureType.MS_HEATCAP_MANUAL_EDIT)
                {
                    if (CanTransformLoggingEnabled)
                        MainAppNotify.NotifyNoDialogDebug("Calibration options disabled: Test type is not Heat Capacity or Reversing Heat Capacity", null, false);
                    LastResult = AutoCalResult.ErrorDscOnly;
                    return false;
                }

                // Calibration data is expected in the second-to-last zone. For a file with 5
                // zones, that is zone index 3.
                int calZone = resultsFile.Count - 2;

                if (!MercuryTransformationBase.HasCalData(resultsFile, calZone, 200))
                {
                    if (CanTransformLoggingEnabled)
                        MainAppNotify.NotifyNoDialogDebug("Calibration options disabled: Second to last zone is not a ramp, or does not have at least 200 points", null, false);
                    LastResult = AutoCalResult.ErrorMissingRequiredSignals;
                    return false;
                }


                StringBuilder missingVariables = new StringBuilder();
                // Any non-modulated type passes this check with the standard signal list. Unlike
                // the other checks, this notification is raised whether or not logging is enabled.
                if (!MercuryTransformationBase.HasVariables(resultsFile, test.TestType != MercuryProcedureType.MS_HEATCAP_MODULATED_EDIT ? RequiredSignalsStd : RequiredSignalsMDSC, calZone, out missingVariables))
                {
                    MainAppNotify.NotifyNoDialog(NotificationLevel.Information, (UInt16)NotifyCodes.DirectCpFileMissingVariables, "Failed DirectCp Analysis condition: " + missingVariables?.ToString(), null);
                    LastResult = AutoCalResult.ErrorMissingRequiredSignalsCp;
                    return false;
                }
            }
            return true;
        }

        public override bool CanTransform(ResultsFile results, List<int> stepIndices)
        {
            // Step-selection transforms are not supported, so this overload always declines.
            return false;
        }

        public override List<ResultsFile> Transform(List<ResultsFile> results, out int baseFileIndex)
        {
            LogInputFiles(results);
            if (results.Count > 1)
            {
                throw new ArgumentOutOfRangeException("Mercury Heat Capacity Calibration only accepts one results file for now!");
            }
            baseFileIndex = 0;
            // Only the first file is used. The mode is taken here from the preamble's test type,
            // not from the test object checked in CanTransform.
            ResultsFileMercuryDSC file = results[0] as ResultsFileMercuryDSC;

            MercuryProcedurePreamble preamble    = file.ProcedurePreamble;
            MercuryHeatCpStandard standard = preamble.Test_Standard as MercuryHeatCpStandard;
            // The preamble's standard is wrapped so that Cp can be evaluated at any temperature of
            // the run.
            cpStd = new CpTempToCpStandard(standard.LowLimit, standard.HighLimit, standard.Temps, standard.CPs);

            mDSCFlag = preamble.Test_TestType == MercuryProcedureType.MS_HEATCAP_MODULATED_EDIT;
            // Guid.Empty is appended so the list has a third entry, matching iCpCalc. That column
            // is filled later with the standard's Cp.
            List<Guid> requiredSignals = new List<Guid>(mDSCFlag ? RequiredSignalsMDSC : RequiredSignalsStd)
            {Guid.Empty};

            IMercuryProcedure procedure = file.InstrumentLayerProcedure;
            bool isExo = (file.Sample as SampleThermal).IsExothermDown;

            IMercurySegment rampSeg = procedure.First(x => x.Id == MercurySegmentIds.RampSegment);
            if (rampSeg == null)
                throw new Exception("Ramp Segment Missing in Heat Cp Transform");
            double finalTemperature = (rampSeg as MercuryRampSegment).FinalTemperature;

            IMercurySegment equilibrateSegment = procedure.First(x => x.Id == MercurySegmentIds.EquilibrateSegment);
            if (equilibrateSegment == null)
                throw new Exception("Equilibrate missing in Heat Cp Transform");
            double initialTemperature = (equilibrateSegment as MercuryEquilibrateSegment).EquilibrateTemperature;
            // Example: with an equilibrate temperature of 0, the lower threshold becomes 10, and
            // only rows above 10 are considered below.
            initialTemperature += TempOffset;

            string refFileName = "";
            string sampleMaterial = "";
            double sampleSize = -1;
            TAMatrix mat = null;
            // Get the ramp zone so we can grab initial temp
            // Need our initial temp and final temp to calculate zero offset
            ResultsZone rz = new ResultsZone();
            // Every zone is scanned, and the last one whose SegmentId scalar equals the ramp
            // segment id wins. Zones without that scalar are skipped.
            foreach (ResultsZone zone in file)
            {
                if (zone.ScalarPool.MainBucket.Contains(ThermalScalarIds.SegmentId) && zone.ScalarPool.MainBucket[ThermalScalarIds.SegmentId].GetUInt() == MercurySegmentIds.RampSegment)
                {
                    rz = zone;
                }
            }
            if(results.Count == 1)
            {
                mat = new TAMatrix(rz.Matrix, requiredSignals, false);
                // Falls back to the results file's own name when the sample records no file name.
                refFileName = file.Sample.FileName.Length == 0 ? file.Name : file.Sample.FileName;
                sampleSize = (file.Sample as SampleThermal).SampleSize;
                sampleMaterial = file.Sample.Name;
            }

            //find the right temperature range
            for (int i = 0; i < mat.RowCount; i++)
            {
                // Takes the first row that is above the threshold and has a positive measured Cp.
                // If no row qualifies, the threshold itself stays the lower limit.
                if (mat[i, iTemp] > initialTemperature && mat[i, iCpMeas] > 0.0)
                {
                    initialTemperature = mat[i, iTemp];
                    break;
                }
            }
            //but going in reverse order to support isExoThermDown
            for (int i = mat.RowCount - 1; i > 0; i--)
            {
                // Scans backward from the last row down to row 1 (row 0 is never examined). It
                // takes the last row that is below the ramp's final temperature and has positive
                // Cp.
                if (mat[i, iTemp] < finalTemperature && mat[i, iCpMeas] > 0.0)
                {
                    finalTemperature = mat[i, iTemp];
                    break;
                }
            }


            // The temperature column is bounded to the located limits before smoothing, so the
            // smoothing window is sized from the row count that results.
            mat.ApplyLimits(iTemp, initialTemperature, finalTemperature);

            // The window grows with the data. With 1000 rows it is 0.04 × 1000 = 40.
            mat.FFTSmooth(iCpMeas, smoothingWindow(mat.RowCount));

            double maxTemperature = double.NegativeInfinity;
            double minTemperature = double.PositiveInfinity;

            //generate the compute fields for Cp Calibration curve
            for (int i = 0; i < mat.RowCount; i++)
            {
                // After this loop, maxTemperature holds the highest temperature and minTemperature
                // holds the lowest.
                double temperature = mat[i, iTemp];

                // The standard's accepted Cp at this row's temperature is written into the scratch
                // column.
                mat[i, iCpCalc] = cpStd.Cp(temperature);
                //while we are at it, gather the range of temperatures 

                if (temperature > maxTemperature)
                    maxTemperature = temperature;

                if (temperature < minTemperature)
                    minTemperature = temperature;

            }

            List<ResultsFile> outputFiles = new List<ResultsFile>();

            // Both bounds stay infinite only when no row was visited, for example when the matrix
            // is empty. In that case an error dialog is shown and an empty list is returned.
            if (double.IsInfinity(maxTemperature) || double.IsInfinity(minTemperature))
            {
                MainAppNotify.NotifyDialog(NotificationLevel.Error, (UInt16)NotifyCodes.CalCalculationToolShellTransformationDataRangeFailed, ThermalResources.Properties.Resources.HeatCapCal_DataRangeFailed);
                LastResult = AutoCalResult.ErrorDataRangeFailure;
                    
                return outputFiles;
            }


            ResultsFileMercuryDscCalAnalysis outputFile = new ResultsFileMercuryDscCalAnalysis();
            outputFiles.Add(outputFile);


            // The output file gets a single calibration zone, typed modulated or dynamic to match
            // the input mode.
            ResultsZone outZone = outputFile.AddZone(InstrumentGeneral.ProcedureType.Calibration, false, false);
            outZone.RampType = mDSCFlag ? RampType.Modulated : RampType.Dynamic;
            outZone.Name = ThermalResources.Properties.Resources.HeatCapCalTransformation_Transform_Calibration; 

            ResultsMatrix output = outZone.Matrix;
            // The column order set here must match the SetValue indices in the loop below: 0
            // temperature, 1 cal factor, 2 measured Cp, 3 standard Cp.
            output.AddVariable(requiredSignals[0]);
            output.AddVariable(ThermalVariableConstants.HeatCapacityCalFactor);
            output.AddVariable(requiredSignals[1]);
            output.AddVariable(ThermalVariableConstants.NormalizedHeatCapStd);


            output.AddPoint(PtCount);

            // setup the output
            double range = (maxTemperature - minTemperature) / PtCount;
            // Example: with a minimum of 20 and a maximum of 270, the step is 0.5. Rows then run
            // 20, 20.5, … 269.5, so the maximum itself is never written.
            for (int i = 0; i < PtCount; i++)
            {
                double temperature = (minTemperature + i * range);
                double heatCapMeasured = mat.LinearInterpolate(iTemp, iCpMeas, temperature, true);
                double heatCapAccepted = mat.LinearInterpolate(iTemp, iCpCalc, temperature, true);

                // The factor scales measured Cp onto the standard. An accepted value of 1.2
                // against a measured value of 1.0 gives 1.2.
                double calFactor = heatCapAccepted / heatCapMeasured;

                output.SetValue(0, i, temperature);
                output.SetValue(1, i, calFactor);
                output.SetValue(2, i, heatCapMeasured);
                output.SetValue(3, i, heatCapAccepted);
            }

            // Set the sample size scalar because older implementation did, not sure if it's needed.
            SampleThermal sampleForSize = results[0].Sample as SampleThermal;

            // This scalar is written only when the sample is a thermal sample.
            if (sampleForSize != null)
                outZone.ScalarPool.MainBucket[ScalarIds.ThermalSampleSize].SetValue(sampleForSize.SampleSize);

            // Set Analysis File Scalars
            string experimentId;

            ScalarBucket dataScalars = results[0].ScalarPool.MainBucket;
            experimentId = "";
            string tZeroCalId = dataScalars[ThermalScalarIds.TZereoCalId].GetString();
            string calId = outputFile.Id.ToString("D");
            string tempCalId = dataScalars[ThermalScalarIds.TempCalId].GetString();
            string kCellCalId = dataScalars[ThermalScalarIds.KCellCalId].GetString();
            // Missing linked ids are replaced by the text of Guid.Empty, so these scalars always
            // hold Guid-formatted text.
            if (tempCalId == "") tempCalId = Guid.Empty.ToString();
            if (tZeroCalId == "") tZeroCalId = Guid.Empty.ToString();
            if (kCellCalId == "") kCellCalId = Guid.Empty.ToString();

            ScalarBucket sb = outputFile.ScalarPool.MainBucket;

            #region Signals lower/upper limit, TZero, tempcal and kcell serial numbers from results files
            // These are the limits found by the row searches, not the raw equilibrate and ramp
            // temperatures.
            sb[ThermalScalarIds.LowerTempLimit].SetNumericValue(initialTemperature);
            sb[ThermalScalarIds.UpperTempLimit].SetNumericValue(finalTemperature);
            //set tZeroCalId
            string tZeroGuid = GetTzeroGuidFromFile((ResultsFileMercuryDSC)results[0]);
            string t1Guid = GetT1GuidFromFile((ResultsFileMercuryDSC)results[0]);
            // T1 heat flow links the T1 calibration id. Every other heat flow type links the
            // Tzero id.
            string tZeroSelection = GetHeatFlowFromFile((ResultsFileMercuryDSC)results[0]) == MercuryHeatFlowType.T1 ? t1Guid : tZeroGuid;
            // Which id is stored depends on the run's heat flow type.
            sb[ThermalScalarIds.TZereoCalId].SetValue(tZeroSelection);
            sb[ThermalScalarIds.ExperimentId].SetValue(experimentId);
            sb[ThermalScalarIds.CalibrationId].SetValue(calId);
            sb[ThermalScalarIds.TempCalId].SetValue(tempCalId);
            sb[ThermalScalarIds.KCellCalId].SetValue(kCellCalId);
            sb[ThermalScalarIds.HeatCapRefFile].SetValue(refFileName);
            sb[CommonComponents.General.ScalarIds.ThermalSampleSize].SetNumericValue(sampleSize);
            sb[CommonComponents.General.ScalarIds.Material].SetValue(sampleMaterial);
            // Called after mDSCFlag is set, so the name template matches the run's mode.
            SetAnalysisScalarsAndMeta(results, outputFile);
            TriosMercuryCommonInstrument ins = results[0].Doc.Instrument as TriosMercuryCommonInstrument;
            // The summary is added only when the owning document's instrument is the Mercury
            // instrument type. Otherwise the file has no summary.
            if (ins != null)
                SetAnalysisSummarries(outputFile, ins);


            #endregion

            return outputFiles;
        }

        public override ResultsDocDefaultViews DefaultViews
        {
            get
            {
                // Results open as a table, with the heat capacity view offered as an extra.
                ResultsDocDefaultViews views = new ResultsDocDefaultViews(false, ResultsDocDefaultViewType.Table);
                views.AdditionalViews.Add(AppViewType.HeatCap);
                return views;
            }
        }
        #endregion

        #region Helper Methods

        // Values determined empirically achieving smoothing while maintaining animates
        // in display and expected values for Cp.  Constant factor is range clock count
        // dependent.  If the range clock count parameter should change this number will
        // have to be adjusted.
        //
        const double smoothFactor = 0.04;
        const double secPerMin = 60;
        private double smoothingWindow(int npts)
        {
            // The window is linear in the number of rows after limiting.
            return smoothFactor * npts;
        }
        #endregion
    }
}
