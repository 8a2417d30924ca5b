using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using CalroVex.Calibration;
using CalroVex.CalibrationAnalysis;
using CalroVex.CommonComponents.Analysis;
using CalroVex.CommonComponents.Analysis.Models;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentSupport;
using CalroVex.InstrumentTriosMercuryDSC;
using CalroVex.Mercury.General;
using CalroVex.Mercury.General.Transformations;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryDSCTestService;
using CalroVex.ThermalCommon;
using CalroVex.ThermalCommon.Calibration;
using CalroVex.ThermalResources.Properties;
using CalroVex.Utils;
using CalroVex.PublicInterfaces.ResultsHandler.Enums;
using CalroVex.PublicInterfaces.Utils.Enums;

namespace CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms
{
    /// <summary>
    /// This class (TZero) is based on the T1 transform class <see cref="T1CalResultsFactory"/> It covers a little more, basically utilized the same methods.
    /// Derived from: TriosTZeroTransformation, derived from T1CalTtransformation
    /// This class mimics T1CalTransformation...  But only for the TZero calculation
    /// </summary>
    public partial class MercuryT1Transformation : MercuryDSCBaseTransformation
    {
        private readonly Guid _timeGuid = VariableConstants.ExperimentTimeSeconds;
        private readonly Guid _deltaT = ThermalVariableConstants.DeltaTUncUVFilt;
        private readonly Guid _sampleSensorGuid = ThermalVariableConstants.SampleTCUnc;
        public const int MinCalibrationPoints = 100;

        /// <summary>
        /// These variables are by definition required for trios.
        /// </summary>
        public static List<Guid> StaticRequiredSignals => new List<Guid>
                                                              {
                                                                  VariableConstants.ExperimentTimeSeconds,
                                                                  ThermalVariableConstants.DeltaTUncUVFilt,
                                                                  ThermalVariableConstants.SampleTCUnc
                                                              };

        public override string Type => MercuryDscTransformationTypes.T1;

        public override string FileNameModifier => Resources.FileNameModifierTZeroCalibration;

        public override string TransformationName => Resources.TransformationNameTZeroCalibration;

        public override bool CanTransform(List<ResultsFile> results)
        {
            // LastResult is reset on every call so a rejection from an earlier call is not
            // reported again.
            LastResult = AutoCalResult.NotSet;

            if (!base.CanTransform(results)) return false;

            //Check if the number of selected files is appropriate since T1 analysis require only 1 file for execution
            if (results.Count != 1)
            {
                if (results.Count < 1)
                {
                    if (CanTransformLoggingEnabled)
                        MainAppNotify.NotifyNoDialogDebug("Calibration options disabled, No files selected");
                    LastResult = AutoCalResult.WrongNumberOfFiles;
                    return false;
                }

                //results.Count > 1
                if (CanTransformLoggingEnabled)
                    MainAppNotify.NotifyNoDialogDebug("Calibration options disabled, Only 1 files can be selected for T1 analysis ");
                LastResult = AutoCalResult.MultipleFilesNotSupported;
                return false;
            }

            //Check if the selected file is correct running the T1 Analysis
            if (!(results[0] is ResultsFileMercuryDSC))
            {
                if (CanTransformLoggingEnabled)
                {
                    MainAppNotify.NotifyNoDialogDebug("Calibration options disabled, Data file is not a DSC results file ");
                }

                LastResult = AutoCalResult.WrongType;
                return false;
            }

            var dscFile = (ResultsFileMercuryDSC)results[0];
            if (dscFile.TestObject == null)
            {
                if (CanTransformLoggingEnabled)
                {
                    MainAppNotify.NotifyNoDialogDebug("Calibration options disabled, Data file is missing the test object ");
                }

                LastResult = AutoCalResult.TestObjectBadType;
                return false;
            }

            if (dscFile.TestObject.TestType != MercuryProcedureType.INITT1)
            {
                //special compsite Handling to deal with sapphire tzero run
                if (dscFile.TestObject.TestType == MercuryProcedureType.SaphireTzero)
                {
                    var mercuryFile = results[0] as ResultsFileMercury;
                    if (mercuryFile.TestObject.SamplePan.SampleMass.DoubleValue != 0 && ((IDscTest)mercuryFile.TestObject).ReferencePan.SampleMass.DoubleValue != 0)
                    {
                        if (CanTransformLoggingEnabled)
                        {
                            MainAppNotify.NotifyNoDialogDebug("Calibration options disabled, Data file is the sapphire tzero run ");
                        }

                        LastResult = AutoCalResult.TestObjectBadType;
                        return false;
                    }
                }
                else
                {
                    if (CanTransformLoggingEnabled)
                    {
                        MainAppNotify.NotifyNoDialogDebug("Calibration options disabled, Data file is test type is not TZero cal ");
                    }

                    LastResult = AutoCalResult.TestObjectBadType;
                    return false;
                }
            }

            var mercury = results[0].Doc.Instrument as TriosMercuryDSCInstrument;
            if (mercury == null)
            {
                if (CanTransformLoggingEnabled)
                {
                    MainAppNotify.NotifyNoDialogDebug("Calibration options disabled: Data file instrumnet type does not match connected instrument");
                }

                LastResult = AutoCalResult.InstrumentMismatch;
                return false;
            }
            // Multi-sample instruments are rejected without setting LastResult and without
            // logging, so LastResult stays NotSet.
            if (((DSCInstrument)mercury.TheMercuryInstrument).IsMultiSample)
            {
                return false;
            }


            //Check that the Tzero file has a second to last zone that is a ramp (oscillating) and that it has at least 200 points
            var zone = results[0].Count - 2;  //second to last one.
            if (!MercuryTransformationBase.HasCalData(results[0], zone, 200))
            {
                if (CanTransformLoggingEnabled)
                {
                    MainAppNotify.NotifyNoDialogDebug("Calibration options disabled, Data file second to last zone is not a ramp or does not have at least 200 points ");
                }

                LastResult = AutoCalResult.NotEnoughCalPoints;
                return false;
            }

            //T1 does not have limits to check since it particular varidable requierement are alwasy examinded even during Quad-Fit mode
            var reason = new StringBuilder();
            // Unlike the other checks, a missing variable is always shown as a warning, even when
            // CanTransformLoggingEnabled is off.
            if (!MercuryTransformationBase.HasVariables(results[0], StaticRequiredSignals, zone, out reason))
            {
                MainAppNotify.NotifyNoDialog(NotificationLevel.Warning, 10000, "Failed T1 Analysis condition: " + reason);
                LastResult = AutoCalResult.MissingVariables;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Step-based transforms are never offered for this type.
        /// </summary>
        public override bool CanTransform(ResultsFile results, List<int> stepIndices)
        {
            return false;
        }

        public override List<ResultsFile> Transform(List<ResultsFile> results, out int baseFileIndex)
        {
            LogInputFiles(results);

            baseFileIndex = 0;

            AutoCalAction analysisMode;
            // If Parameter does not parse, analysisMode becomes the default AutoCalAction value.
            Enum.TryParse(Parameter, out analysisMode);

            var fileCollection = new List<ResultsFile>();
            try
            {
                //Begin analysis
                fileCollection.Add(BuildMercuryT1CalDoc(results[0] as ResultsFileMercuryDSC, analysisMode));
            }
            catch (Exception ex)
            {
                // During batch calibration these messages get blocked
                MainAppNotify.NotifyNoDialog(NotificationLevel.Error, 10804, ex.Message);
                LastResult = AutoCalResult.SecondaryFileCreationError;
            }

            // When building fails, this returns an empty list instead of throwing.
            return fileCollection;
        }

        public override ResultsDocDefaultViews DefaultViews => new ResultsDocDefaultViews(false)
                                                                    {
                                                                        AdditionalViews = {AppViewType.ComplexPlot}
                                                                    };

        //Analysis creates a new result file with a matrix.  Create the ICalibrationSummaryBase calsummary here
        public override bool SetAnalysisSummarries(ResultsFileMercuryCalAnalysis file, TriosMercuryCommonInstrument instrument)
        {
            //Create cal analyis summaries to be cached and then persisted in Xmlitem serialized object
            var calSummary = instrument.CreateSpecificCalSummary(CalibrationTypes.T1, file);

            // Return this implementation type to the BasicInformationDSC add-in for inclusion in cache & trace file in addition to the XmlItem
            if (calSummary == null) return false;

            file.AnalysisSummaries = new List<ICalibrationSummaryBase>() {calSummary};
            return true;
        }

        //Analysis needs its scalar values and variable initialized
        public override void SetAnalysisScalarsAndMeta(List<ResultsFile> inputFiles, ResultsFileMercuryCalAnalysis analysisFile)
        {
            base.SetAnalysisScalarsAndMeta(inputFiles, analysisFile);

            var dt = DateTime.Now;
            var timestamp = $"{dt.Year}{dt.Month:D2}{dt.Day:D2}_{dt.Hour:D2}{dt.Minute:D2}";

            var resultsFileName = String.Format(Resources.T1FileNameTemplate, GetSerialNumber(analysisFile), timestamp);
            // The "[override]" prefix is kept on the file name; the name itself is the template
            // filled with the serial number and a yyyyMMdd_HHmm local timestamp.
            analysisFile.FullFileName = "[override]" + resultsFileName;
        }

        public ResultsFile BuildMercuryT1CalDoc(ResultsFileMercuryDSC result, AutoCalAction analysisMode)
        {
            var dest = new ResultsFileMercuryDscCalAnalysis();

            GetT1IsoRampIsoSlope(result, ThermalVariableConstants.SampleTCUnc, ThermalVariableConstants.DeltaTUncUVFilt,
                out var T1Slope, out var x1, out var yintercept, out var x2);

            GetT1QuadraticCoefficients(result, out var A, out var B, out var C);

            var zone = dest.AddZone();
            zone.Name = Resources.T1CalResultsFactory_BuildT1CalDoc_T1_Cal;
            zone.ProcedureType = ProcedureType.T1Cal;
            zone.RampType = (int)SignalType.Oscillatory;

            // NOTE: Using different variables than original file since the original variable may or may not be there depending
            // on the settings in consoleX. The time and temperature used to be "Analysis" variables, making can transform difficult.
            // this was the fix besides accounting for this through the match for a unique signal.
            zone.Matrix.AddVariable(VariableConstants.ExperimentTimeSeconds);
            zone.Matrix.AddVariable(VariableConstants.Temperature);
            zone.Matrix.AddVariable(ThermalVariableConstants.SampleTCUnc);
            zone.Matrix.AddVariable(ThermalVariableConstants.DeltaTUncUVFilt);

            // Source points come from the second-to-last zone, the same zone the slope fit reads.
            // Each point is copied to the same index in the new single-zone matrix, so the indices
            // line up.
            var sourceMatrix = result[result.Count - 2].Matrix;
            for (var i = 0; i < sourceMatrix.PointCount; i++)
            {
                var idx = zone.Matrix.AddPoint();
                zone.Matrix.CopyPointFrom(sourceMatrix, i, i, new List<Guid>
                                                              {
                                                                 VariableConstants.ExperimentTimeSeconds,
                                                                 VariableConstants.Temperature,
                                                                 ThermalVariableConstants.SampleTCUnc,
                                                                 ThermalVariableConstants.DeltaTUncUVFilt
                                                              });
            }

            // This throws if the metadata has no "procedureGUID" or the value is not a valid Guid.
            // Transform catches the exception and reports SecondaryFileCreationError.
            zone.ProcedureStepId = Guid.Parse(result.Metadata["procedureGUID"]);
            // The limits are stored both as a zone comment in the form "Limits,x1,x2" and as the
            // scalars below.
            zone.AddComment($"Limits,{x1},{x2}");
            // This overwrites the resource name set when the zone was created, so the zone ends up
            // with the source file's name.
            zone.Name = result.Name;

            var bucket = dest.ScalarPool.MainBucket;
            bucket[ThermalScalarIds.LowerTempLimit].SetNumericValue(x1);
            bucket[ThermalScalarIds.UpperTempLimit].SetNumericValue(x2);

            bucket[ThermalScalarIds.DeltaTCalSlope].SetNumericValue(T1Slope);
            bucket[ThermalScalarIds.DeltaTCalOffset].SetNumericValue(yintercept);
            // DeltaTCalOffsetC is given x1, the temperature where the offset was read, not a
            // second offset value.
            bucket[ThermalScalarIds.DeltaTCalOffsetC].SetNumericValue(x1);
            bucket[ThermalScalarIds.T1QuadraticA].SetNumericValue(A);
            bucket[ThermalScalarIds.T1QuadraticB].SetNumericValue(B);
            bucket[ThermalScalarIds.T1QuadraticC].SetNumericValue(C);

            // An empty sample file name falls back to the results file name.
            bucket[ThermalScalarIds.TZeroBaselineRefFile].SetValue(result.Sample.FileName.Length == 0 ?
                                                                       result.Name : result.Sample.FileName);

            // The scalars must be set before this call, because it names the file using the
            // instrument serial number.
            SetAnalysisScalarsAndMeta(new List<ResultsFile> { result }, dest);

            var inst = result.Doc.Instrument as TriosMercuryCommonInstrument;
            if (inst != null)
            {
                SetAnalysisSummarries(dest, inst);
            }

            return dest;
        }



        public static void GetT1IsoRampIsoSlope(ResultsFile rf, Guid xId, Guid yId, out double slope, out double xOffset, out double yIntercept, out double xOffset2)
        {
            // The ramp is the second-to-last zone, the one CanTransform checks.
            var rm = rf[rf.Count - 2].Matrix;
            var av = new AnalysisVariables(AnalysisAxesType.Xy);
            av[0] = xId;
            av[1] = yId;


            // Sometimes TZERO ends with a ramp of only a few data points. This if statement is trying to catch this scenario.
            // The result is a very low slope being computed that leads to a real small, almost zero, THERMAL ZERO DATA. This can be
            // seen in the temperature transform results in the TEST_MANUFACTURING_PROCESS badge graph with very low slope range.
            var bucket = rf.ScalarPool.MainBucket;
            float defSampRate = float.NaN;
            if (bucket.Contains(ThermalScalarIds.DefaultSamplingRate))
            {
                defSampRate = bucket[ThermalScalarIds.DefaultSamplingRate].GetFloat();
            }
            // Trims trimPoints points off each end of the matrix to skip the short turn-in and
            // turn-out of the ramp. The count is 150 samples at the stored DefaultSamplingRate: at
            // a rate of 0.1 that gives 150 * 10 = 1500, and at 1.0 it gives 150. Without the
            // scalar it falls back to 1500.
            var trimPoints = float.IsNaN(defSampRate) ? 1500 : (int)(150f * (1f / defSampRate));


            var StLnModel = AnalysisManager.Instance.Create(AnalysisModels.StraightLine);

            // The trim is used as a point index at both ends. The fit only runs when PointCount is
            // greater than twice trimPoints, so the limits cannot cross. Otherwise every output
            // is 0, and that zero slope gets stored as the calibration result.
            if (StLnModel != null && 2 * trimPoints < rm.PointCount)
            {
                StLnModel.SetInputData(null, rm.Zone, null, null, av);
                var stepStLn = StLnModel.Step as StraightLineStep;
                if (stepStLn != null)
                {
                    // The fit limits are x (sample temperature) values read at point indices, not
                    // times. The start is point trimPoints and the end is point
                    // PointCount-1-trimPoints. With 2000 points and a trim of 150, the fit runs
                    // from point 150 to point 1849.
                    stepStLn.LimitParameters[0].Value = rm.GetDouble(xId, trimPoints); //Ramp start
                    stepStLn.LimitParameters[1].Value = rm.GetDouble(xId, rm.PointCount - 1 - trimPoints); //Ramp end
                }
                StLnModel.Start(AnalysisModelThreading.BlockThread);

                //The mercury and TRIOS scalars are in uV by default.  This is not the main app standard so these need to be set to returned to uV and not keep it as properyrly should be, in V!
                slope = StLnModel.Parameters[1].OutputValue * 1e6;

                xOffset = StLnModel.LimitParameters[0].Value; //StartofModel (xcord in C)
                MainAppNotify.NotifyNoDialogDebug("T1 Transformation X1 point = " + xOffset + " C");

                // The intercept is not the fitted line's offset. It is the measured y value at the
                // fit start point, also scaled to uV, and it pairs with xOffset as the point (x1,
                // y1).
                yIntercept = rm.GetDouble(yId, trimPoints) * 1e6; //Y1Value

                xOffset2 = StLnModel.LimitParameters[1].Value; //End of Model
                MainAppNotify.NotifyNoDialogDebug("T1 Transformation X2 point = " + xOffset2 + " C");

                MainAppNotify.NotifyNoDialogDebug("T1 Transformation slope = " + slope + " uV/C");
                MainAppNotify.NotifyNoDialogDebug("T1 Transformation y intercept = " + yIntercept + " uV");
                MainAppNotify.NotifyNoDialogDebug("T1 Transformation y2 = " + rm.GetDouble(yId, rm.PointCount - 1 - trimPoints) * 1e6 + " uV");
                MainAppNotify.NotifyNoDialogDebug("T1 Transformation Completed using TRIOS StraightLineStep analysis");
            }
            else
            {
                slope = 0;
                xOffset = 0;
                yIntercept = 0;
                xOffset2 = 0;
            }

        }

    }
}
