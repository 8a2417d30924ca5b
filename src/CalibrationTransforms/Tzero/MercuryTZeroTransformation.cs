/*
 * Builds a TZero calibration results document from two DSC runs on a single-sample Mercury
 * instrument, treating one run as the baseline and the other as the sapphire run. CanTransform
 * checks the selection, instrument, test type, calibration-zone data and required signals, and
 * records the reason for any rejection in LastResult. Transform then calls BuildMercuryTZeroCalDoc
 * and turns any exception into an empty result list. The builder fits a deltaT and deltaT0 line
 * between two isothermal holds of the baseline and subtracts it from both runs' ramp matrices,
 * which are then smoothed, differentiated and combined by TZCalResults into the coefficient
 * columns. Those columns are written to a one-zone document along with the fit parameters, the
 * sapphire mass and the file references, and the document's file name and summaries are then set.
 */
namespace CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms.Tzero
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;

    using CalroVex.AppCommonContainer;
    using CalroVex.CommonComponents.Analysis;
    using CalroVex.CommonComponents.General;
    using CalroVex.CommonComponents.ResultsHandler;
    using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
    using CalroVex.CommonComponents.Variables;
    using CalroVex.InstrumentMercuryDSC;
    using CalroVex.InstrumentMercuryTypes.Segments;
    using CalroVex.InstrumentMercuryTypesDsc;
    using CalroVex.InstrumentSupport;
    using CalroVex.MercuryCommonCalibrationService;
    using CalroVex.MercuryDeviceSupport;
    using CalroVex.Mercury.General;
    using CalroVex.Mercury.General.Transformations;
    using CalroVex.ThermalCommon;
    using CalroVex.ThermalCommon.Calibration;
    using CalroVex.ThermalResources.Properties;
    using CalroVex.Utils;
    using CalroVex.PublicInterfaces.Utils.Enums;
    #endregion

    /// <summary>
    /// The TZero calibration transformation over a pair of runs; the single-file overload of
    /// CanTransform always refuses, so the transformation is only offered for a list of files.
    /// </summary>
    public class MercuryTZeroTransformation : MercuryDSCBaseTransformation
    {
        #region static variables
        /// <summary>
        /// The results list.
        /// </summary>
        private static readonly List<Guid> resultsList = new List<Guid>
            {
                VariableConstants.Temperature,
                ThermalVariableConstants.CoefficientRr,
                ThermalVariableConstants.CoefficientRs,
                ThermalVariableConstants.CoefficientCr,
                ThermalVariableConstants.CoefficientCs,
            };
        #endregion

        private readonly Guid _timeGuid = VariableConstants.ExperimentTimeSeconds;
        private readonly Guid _sampleTemperature = ThermalVariableConstants.SampleTCUnc;
        /// <summary>
        /// Y axis of the first isothermal line fit, and the deltaT column that the fitted line is
        /// subtracted from.
        /// </summary>
        private readonly Guid _deltaT = ThermalVariableConstants.DeltaTUncUVFilt;
        /// <summary>
        /// Y axis of the second isothermal line fit, and the deltaT0 column that its line is
        /// subtracted from.
        /// </summary>
        private readonly Guid _deltaT0 = ThermalVariableConstants.DeltaT0UncUVFilt;
        /// <summary>
        /// X axis of both isothermal line fits.
        /// </summary>
        private readonly Guid _t0Guid = ThermalVariableConstants.T0UncorrectedCFilt;

        /// <summary>
        /// The min calibration points.
        /// </summary>
        public const int MinCalibrationPoints = 100;

        /// <summary>
        /// Gets the static required signals.
        /// </summary>
        public static List<Guid> StaticRequiredSignals =>
            new List<Guid>
            {
                VariableConstants.ExperimentTimeSeconds,
                ThermalVariableConstants.SampleTCUnc,
                ThermalVariableConstants.DeltaTUncUVFilt,
                ThermalVariableConstants.DeltaT0UncUVFilt,
                ThermalVariableConstants.T0UncorrectedCFilt
            };

        /// <summary>
        /// The type.
        /// </summary>
        public override string Type => MercuryDscTransformationTypes.TZero;

        /// <summary>
        /// The file name modifier.
        /// </summary>
        public override string FileNameModifier => Resources.FileNameModifierTZeroCalibration;

        /// <summary>
        /// The transformation name.
        /// </summary>
        public override string TransformationName => Resources.TransformationNameTZeroCalibration;

        /// <summary>
        /// The can transform.
        /// </summary>
        /// <param name="results">
        /// The results.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool CanTransform(List<ResultsFile> results)
        {
            // Reset first, so a failure code from an earlier call does not outlast a selection
            // that passes.
            LastResult = AutoCalResult.Noerror;
            if (!base.CanTransform(results))
            {
                return false;
            }

            // Exactly two files are needed, and the failure code tells too few (Not2Runs) apart
            // from too many (TzExtraFiles).
            if (results.Count != 2)
            {
                if (results.Count < 2)
                {
                    if (this.CanTransformLoggingEnabled)
                    {
                        MainAppNotify.NotifyNoDialogDebug(
                            "Calibration options disabled: Less than two files selected, TZero calibration must have 2 files selected ",
                            null);
                    }

                    LastResult = AutoCalResult.Not2Runs;
                }
                else
                {
                    if (this.CanTransformLoggingEnabled)
                    {
                        MainAppNotify.NotifyNoDialogDebug(
                            "Calibration options disabled: More than two files selected, TZero calibration must have 2 files selected ",
                            null);
                    }

                    LastResult = AutoCalResult.TzExtraFiles;
                }

                return false;
            }

            // Only the first file's instrument is checked; the loop below checks the test object
            // and data of each file.
            var instrument = results[0].Doc.Instrument as TriosMercuryDSCInstrument;
            if (instrument == null)
            {
                if (this.CanTransformLoggingEnabled)
                {
                    MainAppNotify.NotifyNoDialogDebug(
                        "Calibration options disabled: Data file instrumnet type does not match connected instrument",
                        null);
                }

                LastResult = AutoCalResult.FileWrongInstrumentType;
                return false;
            }

            // Multi-sample instruments are refused here without a new failure code, so LastResult
            // stays Noerror.
            if (((DSCInstrument)instrument.TheMercuryInstrument).IsMultiSample)
            {
                return false;
            }

            foreach (var result in results)
            {
                var definedFile = result as ResultsFileMercury;
                var testObject = definedFile.TestObject;
                if (testObject == null)
                {
                    if (this.CanTransformLoggingEnabled)
                    {
                        MainAppNotify.NotifyNoDialogDebug("Calibration options disabled: Failed to read test object", null);
                    }

                    LastResult = AutoCalResult.FileLacksTestObject;
                    return false;
                }

                // Each file must come from an INITTZERO procedure; a single file of another test
                // type rejects the whole pair.
                if (testObject.TestType != MercuryProcedureType.INITTZERO)
                {
                    if (this.CanTransformLoggingEnabled)
                    {
                        MainAppNotify.NotifyNoDialogDebug(
                            "Calibration options disabled: Test type is not TZero Calibration",
                            null);
                    }

                    LastResult = AutoCalResult.FileWrongTestType;
                    return false;
                }

                // The calibration ramp is taken to be the second-to-last zone. For example, a file
                // with 5 zones is checked at zone index 3.
                int calZone = result.Count - 2;
                if (!MercuryTransformationBase.HasCalData(result, calZone, MinCalibrationPoints))
                {
                    if (this.CanTransformLoggingEnabled)
                    {
                        MainAppNotify.NotifyNoDialogDebug(
                            "Calibration options disabled: Second to last zone is not a ramp or does not have 100 points",
                            null);
                    }

                    LastResult = AutoCalResult.NotEnoughCalPoints;
                    return false;
                }

                // The builder is replaced through the out parameter; it receives the names of any
                // missing signals for the error message.
                var notFoundList = new StringBuilder();
                if (
                    !MercuryTransformationBase.HasVariables(result, StaticRequiredSignals, calZone, out notFoundList))
                {
                    // Unlike the earlier checks, a missing signal is always reported to the user,
                    // whether or not CanTransform logging is enabled.
                    this.LastResult = AutoCalResult.FileLacksSignal;
                    MainAppNotify.NotifyNoDialog(NotificationLevel.Error, 10000,
                        "Failed TZero Analysis condition: " + notFoundList,
                        null);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The can transform.
        /// </summary>
        /// <param name="results">
        /// The results.
        /// </param>
        /// <param name="stepIndices">
        /// The step indices.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool CanTransform(ResultsFile results, List<int> stepIndices)
        {
            // Step-based transformation of a single file is not supported for TZero.
            return false;
        }

        /// <summary>
        /// The transform.
        /// </summary>
        /// <param name="results">
        /// The results.
        /// </param>
        /// <param name="baseFileIndex">
        /// The base file index.
        /// </param>
        /// <returns>
        /// The <see cref="List"/>.
        /// </returns>
        public override List<ResultsFile> Transform(List<ResultsFile> results, out int baseFileIndex)
        {
            // The output holds at most one file, so the base index is always 0.
            baseFileIndex = 0;
            AutoCalAction analysisMode;
            // If Parameter does not parse, analysisMode keeps its default value, and that value is
            // what gets stored in the AutoAnalysisMode scalar.
            Enum.TryParse(this.Parameter, out analysisMode);
            var collection = new List<ResultsFile>();
            var newResults = new ResultsFile();
            this.LogInputFiles(results);
            // Any exception from building the document is reported as a warning and sets
            // LastResult to Fail. The returned list is then empty, not null.
            try
            {
                newResults = this.BuildMercuryTZeroCalDoc(results, analysisMode);
                collection.Add(newResults);
            }
            catch (Exception exc)
            {
                MainAppNotify.NotifyNoDialog(NotificationLevel.Warning, 10804, exc.Message, null);
                this.LastResult = AutoCalResult.Fail;
            }

            return collection;
        }

        /// <summary>
        /// The default views.
        /// </summary>
        public override ResultsDocDefaultViews DefaultViews
        {
            get
            {
                // Opens the result with the calibration-dependent views plus the raw data view.
                return new ResultsDocDefaultViews(false, ResultsDocDefaultViewType.CalibrationDependent)
                            {
                                AdditionalViews = { AppViewType.RawData }
                            };
            }
        }

        /// <summary>
        /// The set analysis summarries.
        /// </summary>
        /// <param name="file">
        /// The file.
        /// </param>
        /// <param name="instrument">
        /// The instrument.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool SetAnalysisSummarries(ResultsFileMercuryCalAnalysis file, TriosMercuryCommonInstrument instrument)
        {
            // If the instrument gives no summary, the method returns false and leaves the file's
            // summaries unchanged.
            var cs = instrument.CreateSpecificCalSummary(CalibrationTypes.TZero, file);
            if (cs == null)
            {
                return false;
            }

            // The list is created only when missing, so summaries added earlier are kept, and the
            // new one goes at the end.
            if (file.AnalysisSummaries == null)
            {
                file.AnalysisSummaries = new List<ICalibrationSummaryBase>();
            }

            file.AnalysisSummaries.Add(cs);

            return true;
        }

        /// <summary>
        /// The build mercury t zero cal doc.
        /// </summary>
        /// <param name="results">
        /// The results.
        /// </param>
        /// <param name="analysisMode">
        /// The analysis Mode.
        /// </param>
        /// <returns>
        /// The <see cref="ResultsFile"/>.
        /// </returns>
        public ResultsFile BuildMercuryTZeroCalDoc(List<ResultsFile> results, AutoCalAction analysisMode)
        {
            // Swidth is the row count of the TZCalResults table written to the output zone. Width
            // is the number of points in each working TZCalMatrix.
            const int Swidth = 500;
            const int Width = 1000;
            const double BaselineSmooth = 8;
            const double SapphireSmooth = 8;
            // Arguments passed to ExtrapolateAwayHook for each coefficient column.
            const double R1 = 30.0;
            const double R2 = 30.0;
            var doc = new ResultsFileMercuryDscCalAnalysis();
            // Being false, this selects the bare-pan role test, the five-argument TZCalResults
            // constructor and a TZeroCalMode of 0.
            const bool IsMultipan = false;

            // Only the first file is classified. Anything other than BaselineBare, Invalid
            // included, makes results[0] the sapphire run and results[1] the baseline.
            var type = ResultsTypeFromSample(results[0]);

            ResultsFile baselineRF, sapphireRF;
            if (IsMultipan)
            {
                baselineRF = type == CalResultsType.BaselinePans ? results[0] : results[1];
                sapphireRF = type == CalResultsType.BaselinePans ? results[1] : results[0];
            }
            else
            {
                baselineRF = type == CalResultsType.BaselineBare ? results[0] : results[1];
                sapphireRF = type == CalResultsType.BaselineBare ? results[1] : results[0];
            }

            var sample = sapphireRF.Sample as SampleThermal;
            var s0Sample = baselineRF.Sample; // has no sample size

            // We need _sample size at this point to build the zone matrix.
            var sapphireSampleMass = sample.SampleSize > 1.0 ? (sample.SampleSize / 1E6) : sample.SampleSize;
            var sapphireReferenceMass = sample.ReferenceSize > 1.0 ? (sample.ReferenceSize / 1E6) : sample.ReferenceSize;

            var meta = sapphireRF.ScalarPool.MainBucket;

            double dtOffset, dtSlope, xOffset;

            // Find the _deltaT and _deltaT0 vs temperature line for the baseline.
            GetIsoRampIsoSlope(baselineRF, 20, this._t0Guid, this._deltaT, out dtSlope, out xOffset, out dtOffset);
            double dtOffset0, dtSlope0, xOffset0;
            GetIsoRampIsoSlope(baselineRF, 20, this._t0Guid, this._deltaT0, out dtSlope0, out xOffset0, out dtOffset0);

            // Built from the last ramp-segment zone of the baseline, with Width (1000) points and
            // the five required signals in the first columns.
            var baselineMatrix = TZCalMatrix.BuildMatrix(baselineRF, Width, CalResultsType.BaselineBare);

            // the baseline was acquired at varying bath temperatures, and this
            // correction corrects dt (my version) and dtz (edit version) for
            // that. In the c version, this is done for all the files, so we need
            // it here to.
            for (var i = 0; i < baselineMatrix.RowCount; i++)
            {
                var t = baselineMatrix[i, TZCalMatrix.iTemp];
                // Subtracts the fitted line from deltaT (column 2) and deltaT0 (column 3). For
                // example, dtSlope 0.01, xOffset 50 and dtOffset 0.2 at t = 150 remove 1.2.
                baselineMatrix[i, TZCalMatrix.iDeltaT] -= (dtSlope * (t - xOffset)) + dtOffset;
                baselineMatrix[i, TZCalMatrix.iDeltaTZ] -= (dtSlope0 * (t - xOffset0)) + dtOffset0;
            }

            // The raw columns are smoothed before CalcSignals, so the spline derivatives come from
            // smoothed data. The derivative columns are then smoothed again once they exist.
            if (BaselineSmooth > 0.0)
            {
                baselineMatrix.FFTSmooth(TZCalMatrix.iTemp, BaselineSmooth);
                baselineMatrix.FFTSmooth(TZCalMatrix.iTref, BaselineSmooth);
                baselineMatrix.FFTSmooth(TZCalMatrix.iDeltaT, BaselineSmooth);
                baselineMatrix.FFTSmooth(TZCalMatrix.iDeltaTZ, BaselineSmooth);
            }

            // Converts deltaT and deltaT0 to degrees with the Seebeck coefficient at each row's
            // temperature, and fills the time derivatives of temperature, of deltaT in degrees and
            // of the reference temperature.
            baselineMatrix.CalcSignals();

            if (BaselineSmooth > 0.0)
            {
                baselineMatrix.FFTSmooth(TZCalMatrix.iDTdt, BaselineSmooth);
                baselineMatrix.FFTSmooth(TZCalMatrix.iDDtdt, BaselineSmooth);
                // The baseline pass also smooths the reference-temperature derivative, which the
                // sapphire pass below leaves as computed.
                baselineMatrix.FFTSmooth(TZCalMatrix.iDTrefdt, BaselineSmooth);
            }

            // Built from the sapphire run's last ramp-segment zone, with the same point count as
            // the baseline so the two can be combined.
            var sapphireMatrix = TZCalMatrix.BuildMatrix(sapphireRF, Width, CalResultsType.SapphireBare);

            // the baseline was acquired at varying bath temperatures, and this
            // correction corrects dt (my version) and dtz (edit version) for
            // that. In the c version, this is done for all the files, so we need
            // it here to.
            for (var i = 0; i < sapphireMatrix.RowCount; i++)
            {
                var t = sapphireMatrix[i, TZCalMatrix.iTemp];
                // Uses the slopes and offsets fitted on the baseline, not a fit from the sapphire
                // run, so both matrices get the same correction.
                sapphireMatrix[i, TZCalMatrix.iDeltaT] -= (dtSlope * (t - xOffset)) + dtOffset;
                sapphireMatrix[i, TZCalMatrix.iDeltaTZ] -= (dtSlope0 * (t - xOffset0)) + dtOffset0;
            }

            // Both smoothing constants are 8, so this block and the one after CalcSignals both
            // run.
            if (SapphireSmooth > 1.0E-6)
            {
                sapphireMatrix.FFTSmooth(TZCalMatrix.iTemp, SapphireSmooth);
                sapphireMatrix.FFTSmooth(TZCalMatrix.iDeltaT, SapphireSmooth);
                sapphireMatrix.FFTSmooth(TZCalMatrix.iDeltaTZ, SapphireSmooth);
                sapphireMatrix.FFTSmooth(TZCalMatrix.iTref, SapphireSmooth);
            }

            sapphireMatrix.CalcSignals();

            // Do not call CalcSignals twice here. It performs an excessive smoothing.
            if (SapphireSmooth > 0.0)
            {
                sapphireMatrix.FFTSmooth(TZCalMatrix.iDTdt, SapphireSmooth);
                sapphireMatrix.FFTSmooth(TZCalMatrix.iDDtdt, SapphireSmooth);
            }

            TZCalResults calResults;
            if (IsMultipan)
            {
                var samplePanMass = (sapphireRF.Sample as SampleThermal).SamplePanMass;
                var referencePanMass = (sapphireRF.Sample as SampleThermal).ReferencePanMass;

                calResults = new TZCalResults(Swidth, sapphireSampleMass, sapphireReferenceMass, samplePanMass, referencePanMass, samplePanMass, referencePanMass, baselineMatrix, sapphireMatrix);
            }
            else
            {
                // The five-argument constructor takes no pan masses, matching the bare
                // classification used above.
                calResults = new TZCalResults(Swidth, sapphireSampleMass, sapphireReferenceMass, baselineMatrix, sapphireMatrix);
            }

            // Applied to each of the four coefficient columns before they are smoothed, so the
            // smoothing works on the extrapolated values.
            calResults.ExtrapolateAwayHook(R1, R2, TZCalResults.iCr);
            calResults.ExtrapolateAwayHook(R1, R2, TZCalResults.iCs);
            calResults.ExtrapolateAwayHook(R1, R2, TZCalResults.iRr);
            calResults.ExtrapolateAwayHook(R1, R2, TZCalResults.iRs);

            if (BaselineSmooth > 0.0)
            {
                calResults.FFTSmooth(TZCalResults.iCs, BaselineSmooth);
                calResults.FFTSmooth(TZCalResults.iCr, BaselineSmooth);
                calResults.FFTSmooth(TZCalResults.iRs, BaselineSmooth);
                calResults.FFTSmooth(TZCalResults.iRr, BaselineSmooth);
            }

            // The output document has a single zone, marked as a ramp with an unknown procedure
            // type.
            var zone = doc.AddZone();
            zone.Name = Resources.TZeroCalResultsFactory_BuildTZeroCalDoc_TZero_Cal;
            zone.ProcedureType = ProcedureType.Unknown;
            zone.RampType = 1;
            var matrix = zone.Matrix;

            // The variables and all points are added inside one transaction on the matrix, which
            // ends when the using block exits.
            using (Transaction.On(matrix))
            {
                foreach (var variable in resultsList)
                {
                    matrix.AddVariable(variable);
                }

                // Writes Swidth rows. Column i of calResults is stored as variable i of resultsList,
                // so the column order must match that list.
                matrix.AddPoint(Swidth);
                for (var j = 0; j < Swidth; j++)
                {
                    // calResults must have at least Swidth rows and no more columns than
                    // resultsList has variables, since both are indexed directly here.
                    for (var i = 0; i < calResults.ColumnCount; i++)
                    {
                        matrix.SetValue(i, j, calResults[j, i]);
                    }
                }
            }

            var scalars = doc.ScalarPool.MainBucket;

            scalars[ThermalScalarIds.TZeroCalMode].SetValue(IsMultipan ? 1 : 0);

            scalars[ThermalScalarIds.AutoAnalysisMode].SetValue((int)analysisMode);

            // Variable 0 is Temperature, so the limits are the temperatures at the first and last
            // written points.
            scalars[ThermalScalarIds.LowerTempLimit].SetNumericValue(matrix.GetDouble(0, 0));

            scalars[ThermalScalarIds.UpperTempLimit].SetNumericValue(matrix.GetDouble(0, matrix.PointCount - 1));

            // The deltaT fit is stored as slope, y offset and x offset. The deltaT0 fit below
            // stores only its slope and y offset.
            scalars[ThermalScalarIds.DeltaTCalSlope].SetNumericValue(dtSlope);

            scalars[ThermalScalarIds.DeltaTCalOffset].SetNumericValue(dtOffset);

            scalars[ThermalScalarIds.DeltaTCalOffsetC].SetNumericValue(xOffset);

            scalars[ThermalScalarIds.DeltaTZeroCalSlope].SetNumericValue(dtSlope0);

            scalars[ThermalScalarIds.DeltaTZeroCalOffset].SetNumericValue(dtOffset0);

            scalars[ScalarIds.HeatingRate].SetNumericValue(calResults.RampRate);

            scalars[ScalarIds.ThermalSampleSize].SetNumericValue(sapphireSampleMass);

            scalars[ThermalScalarIds.CalibrationType].SetValue(CalibrationTypes.TZero.ToString());

            // Falls back to the results file name when the sample carries an empty file name.
            scalars[ThermalScalarIds.TZeroBaselineRefFile].SetValue(baselineRF.Sample.FileName.Length == 0
                                                     ? baselineRF.Name
                                                     : baselineRF.Sample.FileName);

            scalars[ThermalScalarIds.TZeroSapphireRefFile].SetValue(sapphireRF.Sample.FileName.Length == 0
                                                     ? sapphireRF.Name
                                                     : sapphireRF.Sample.FileName);

            // A new identifier for each built document; it is also copied onto the T1 result below
            // so the two summaries share it.
            scalars[ThermalScalarIds.ExperimentId].SetValue(Guid.NewGuid().ToString());

            // Runs after the scalars are set. In this class it also replaces the document's
            // FullFileName.
            this.SetAnalysisScalarsAndMeta(results, doc);

            // If the first file's instrument is not a TriosMercuryCommonInstrument, no summaries
            // are attached and the document is returned without them.
            var instrument = results[0].Doc.Instrument as TriosMercuryCommonInstrument;
            if (instrument != null)
            {
                // Only when the user level compares at or below Service is a T1 transformation run
                // on the baseline file. Its first result becomes the first summary.
                if (MainApp.App.UserLevel <= UserLevel.Service)
                {
                    var transform = new MercuryT1Transformation();
                    var i = 0;
                    var t1Results =
                        transform.Transform(new List<ResultsFile> { baselineRF }, out i)[0];
                    t1Results.ScalarPool.MainBucket[ThermalScalarIds.ExperimentId]
                        .SetValue(scalars[ThermalScalarIds.ExperimentId].GetString());
                    var summaryBase = instrument.CreateSpecificCalSummary(CalibrationTypes.T1, t1Results);
                    // Replaces any existing summaries, so SetAnalysisSummarries then appends the
                    // TZero summary after the T1 one.
                    doc.AnalysisSummaries = new List<ICalibrationSummaryBase> { summaryBase };
                }

                this.SetAnalysisSummarries(doc, instrument);
            }

            return doc;
        }

        /// <summary>
        /// The set analysis scalars and meta.
        /// </summary>
        /// <param name="inputFiles">
        /// The input files.
        /// </param>
        /// <param name="analysisFile">
        /// The analysis file.
        /// </param>
        public override void SetAnalysisScalarsAndMeta(List<ResultsFile> inputFiles, ResultsFileMercuryCalAnalysis analysisFile)
        {
            // The base behaviour runs first; the file name set afterwards overrides whatever name
            // it produced.
            base.SetAnalysisScalarsAndMeta(inputFiles, analysisFile);

            //// These file names do not have the base name of the input file (ie EHC_2023a) since this name will be 
            //// immediately used by the TZeroForm and must be worked around
            var metaBucket = analysisFile.ScalarPool.MainBucket;

            var sDate = DateTime.Now;
            // Local time formatted as the year, the zero-padded month and day, an underscore, and
            // the zero-padded hour and minute.
            var s = $"{sDate.Year}{sDate.Month:D2}{sDate.Day:D2}_{sDate.Hour:D2}{sDate.Minute:D2}";
            var filename = string.Format(
                Resources.TZeroFileNameTemplate,
                this.GetSerialNumber(analysisFile),
                s);
            // The template result is stored with a literal "[override]" prefix in front of it.
            analysisFile.FullFileName = "[override]" + filename;
        }

        /// <summary>
        /// The get iso ramp iso slope.
        /// </summary>
        /// <param name="rf">
        /// The rf.
        /// </param>
        /// <param name="width">
        /// The width.
        /// </param>
        /// <param name="xId">
        /// The x id.
        /// </param>
        /// <param name="yId">
        /// The y id.
        /// </param>
        /// <param name="slope">
        /// The slope.
        /// </param>
        /// <param name="xOffset">
        /// The x offset.
        /// </param>
        /// <param name="yOffset">
        /// The y offset.
        /// </param>
        private static void GetIsoRampIsoSlope(
            ResultsFile rf,
            int width,
            Guid xId,
            Guid yId,
            out double slope,
            out double xOffset,
            out double yOffset)
        {
            var got1 = false;
            ResultsMatrix mat0 = null, mat1 = null;
            // The first isothermal zone found is kept in mat0. Every later isothermal zone
            // overwrites mat1, so the last one is used.
            for (var z = 0; z < rf.Count; z++)
            {
                var zone = rf[z];
                if (zone == null)
                {
                    continue;
                }

                // The cast requires rf to be a ResultsFileMercury; zones that have no procedure
                // segment are skipped.
                var ms = ((ResultsFileMercury)rf).GetProcedureSegment(zone);
                if (ms == null)
                {
                    continue;
                }

                if (ms.Id != MercurySegmentIds.IsothermalSegment)
                {
                    continue;
                }

                if (!got1)
                {
                    got1 = true;
                    mat0 = zone.Matrix;
                    continue;
                }

                mat1 = zone.Matrix;
            }

            // Averages the last width points of each zone, starting at index PointCount - width.
            // With width 20 and 300 points, that is indices 280 to 299.
            var x0 = ThermalUtils.AverageRange(mat0, xId, mat0.PointCount - width, width);
            var y0 = ThermalUtils.AverageRange(mat0, yId, mat0.PointCount - width, width);
            var x1 = ThermalUtils.AverageRange(mat1, xId, mat1.PointCount - width, width);
            var y1 = ThermalUtils.AverageRange(mat1, yId, mat1.PointCount - width, width);
            // A two-point line through the averaged ends of the two isotherms, anchored at the
            // first one. For example, x0 40 and y0 0.5 with x1 140 and y1 0.7 give slope 0.002,
            // xOffset 40 and yOffset 0.5.
            slope = (y1 - y0) / (x1 - x0);
            yOffset = y0;
            xOffset = x0;
        }

        /// <summary>
        /// The results type from the sample.
        /// </summary>
        /// <param name="rf">
        /// The rf.
        /// </param>
        /// <returns>
        /// The <see cref="CalResultsType"/>.
        /// </returns>
        internal static CalResultsType ResultsTypeFromSample(ResultsFile rf)
        {
            CalResultsType res;
            var sample = rf.Sample as SampleThermal;
            // Files whose sample is not a SampleThermal are classified as Invalid.
            if (sample == null)
            {
                return CalResultsType.Invalid;
            }

            // A run counts as panned only when both pan masses are non-zero, and as a sapphire run
            // only when both sample and reference sizes are non-zero. For example, sizes 25 and 25
            // with zero pan masses give SapphireBare.
            var isPanned = sample.ReferencePanMass.NotZeroish() && sample.SamplePanMass.NotZeroish(); // Pan exists

            var isSample = sample.SampleSize.NotZeroish() && sample.ReferenceSize.NotZeroish(); // Has sample

            // Possible results:
            // BaselinePans, BaselineBare, SapphirePans, and SapphireBare
            if (isPanned)
            {
                res = isSample ? CalResultsType.SapphirePans : CalResultsType.BaselinePans;
            }
            else
            {
                res = isSample ? CalResultsType.SapphireBare : CalResultsType.BaselineBare;
            }

            return res;
        }

        /// <summary>
        /// The results type.
        /// </summary>
        /// <param name="rf">
        /// The rf.
        /// </param>
        /// <returns>
        /// The <see cref="CalResultsType"/>.
        /// </returns>
        internal static CalResultsType ResultsType(ResultsFile rf)
        {
            // Files with fewer than three zones are rejected before any zone is inspected.
            if (rf.Count < 3)
            {
                return CalResultsType.Invalid;
            }

            foreach (ResultsZone tzResults in rf)
            {
                // The first zone that holds all required signals decides the result, provided the
                // sample is a SampleThermal; the classification rule is the same as in
                // ResultsTypeFromSample.
                if (tzResults.Matrix.ContainsVariables(StaticRequiredSignals))
                {
                    if (!(rf.Sample is SampleThermal))
                    {
                        // A zone that has the signals but belongs to a non-thermal sample neither
                        // returns nor logs; the scan just moves on to the next zone.
                        continue;
                    }

                    var sample = rf.Sample as SampleThermal;
                    var isPanned = sample.ReferencePanMass.NotZeroish() && sample.SamplePanMass.NotZeroish(); // Pan exists

                    var isSample = sample.SampleSize.NotZeroish() && sample.ReferenceSize.NotZeroish(); // Has sample

                    // Possible results:
                    // BaselinePans, BaselineBare, SapphirePans, and SapphireBare
                    if (isPanned)
                    {
                        return isSample ? CalResultsType.SapphirePans : CalResultsType.BaselinePans;
                    }

                    return isSample ? CalResultsType.SapphireBare : CalResultsType.BaselineBare;
                }

                // Zones lacking any required signal trace each missing variable by id and name,
                // and the scan continues with the next zone.
                StaticRequiredSignals.ForEach(
                    index =>
                        {
                            if (!tzResults.Matrix.ContainsVariable(index))
                            {
                                var missingVariable =
                                    VariablesManager.Instance.FindVariable(index);

                                Trace.WriteLine("Missing TZero variable: " + index + " name: " + missingVariable.Name);
                            }
                        });
            }

            // Reached when no zone both holds all the signals and belongs to a thermal sample.
            return CalResultsType.Invalid;
        }
    }
}
