/*
 * Compares repeated Mercury DSC stability-verification runs and builds residual zones with an
 * overall pass/fail verdict. CanTransform accepts the runs only if every file is a
 * stability-verification run with the same zone count, that count is a multiple of 3, and every
 * zone has the required signals. Transform loads limits and run counts from preferences and the
 * online instrument, then sorts the runs by run date/time. It builds an x grid from each of the
 * earliest run's first three zones. For each pair of consecutive runs it stores the interpolated
 * signal difference on that grid as a named zone. The verdict is published through the static
 * Result property, and the zones go into an already open calibration-analysis document or into a
 * new file that is returned.
 */
using System;
using System.Collections.Generic;
using CalroVex.CommonComponents.Analysis;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentSupport;
using CalroVex.ThermalCommon;
using CalroVex.Utils;
using CalroVex.Utils.MainApp;

namespace CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms
{
    public class StabilityVerificationManufacturingTransformation : ResultsTransformation
    {
        /// <summary>
        /// When true, only the DeltaT ramp zone is compared. Transform sets it to the opposite of
        /// the "DSCStabilityAllInfo" setting, so a missing or unparsable setting gives ramp-only
        /// output.
        /// </summary>
        private bool _deltaTRampOnly;

        #region Constants

        #region Pass Criteria

        /// <summary>
        /// Residual limits indexed as (signal × 3) + zone, where signal 0 is DeltaT and 1 is
        /// DeltaT0, and zone 0 is low iso, 1 is ramp and 2 is high iso. Transform overwrites them
        /// with instrument nanovolt thresholds divided by 1e9, so the default 1e-8 matches a 10 nV
        /// setting.
        /// </summary>
        private readonly List<double> _passCriteria = new List<double>
        {
            0.000000010,
            0.000000010,
            0.000000010,
            0.000000010,
            0.000000010,
            0.000000010
        };

        #endregion

        #region Zone Names

        /// <summary>
        /// Uses the same (signal × 3) + zone indexing as _passCriteria and supplies the prefix of
        /// each generated zone name.
        /// </summary>
        private readonly List<string> _zoneNames = new List<string>
        {
            "DeltaT low iso",
            "DeltaT ramp",
            "DeltaT high iso",
            "DeltaT0 low iso",
            "DeltaT0 ramp",
            "DeltaT0 high iso"
        };

        #endregion

        #region Run Count

        /// <summary>
        /// With fewer runs than this, zones are labelled "Untested", data points never fail, and
        /// Result stays TooFewRuns.
        /// </summary>
        private int _minRunCount = 4;

        /// <summary>
        /// Once the run count reaches this value, a failing set reports MaxRunsExceeded instead of
        /// Fail.
        /// </summary>
        private int _maxRunCount = 16;

        #endregion

        #region Data columns

        /// <summary>
        /// Column positions in each TAMatrix built from _requiredSignals, so they must follow that
        /// list's order.
        /// </summary>
        private const int TimeColumn = 0;
        private const int TemperatureColumn = 1;
        private const int DeltaTColumn = 2;
        private const int DeltaT0Column = 3;

        #endregion

        /// <summary>
        /// Order defines the column constants above, and Transform also uses xColumn to pick a
        /// signal from this list.
        /// </summary>
        private readonly List<Guid> _requiredSignals = new List<Guid>
        {
            VariableConstants.ExperimentTimeSeconds,
            VariableConstants.Temperature,
            ThermalVariableConstants.DeltaTUV,
            ThermalVariableConstants.DeltaT0UV
        };

        #endregion

        public override bool CanTransform(List<ResultsFile> results)
        {
            var canTransform = false;
            if ((App.UserLevel == UserLevel.Factory) || (App.UserLevel == UserLevel.Engineer) ||
                (App.UserLevel == UserLevel.Service))
            {
                if (results.Count > 0)
                {
                    canTransform = true;
                    // -1 means no file has been checked yet. Each later file must match the first
                    // accepted zone count.
                    var zoneCount = -1;
                    foreach (var file in results)
                    {
                        // Once canTransform becomes false it is never set back to true, so one bad
                        // file rejects the whole set.
                        if ((!(file is ResultsFileMercuryDSC)) ||
                            (((file as ResultsFileMercuryDSC)).ProcedurePreamble == null) ||
                            (((file as ResultsFileMercuryDSC)).ProcedurePreamble.Test_TestType !=
                             MercuryProcedureType.StabilityVerification))
                        {
                            canTransform = false;
                        }

                        if (canTransform)
                        {
                            //ensure the number of zones is a mulitple of 3
                            var zoneCountCheck = file.Count;
                            // For example, 9 zones passes this test, but 7 zones rejects the set.
                            if (zoneCountCheck % 3 != 0)
                            {
                                canTransform = false;
                            }
                            else if ((zoneCount != -1) && (zoneCountCheck != zoneCount))
                            {
                                canTransform = false;
                            }
                            zoneCount = zoneCountCheck;
                        }

                        if (canTransform) // Make sure all results files have required signals
                        {
                            foreach (ResultsZone z in file)
                            {
                                if (!z.Matrix.ContainsVariables(_requiredSignals))
                                {
                                    canTransform = false;
                                }
                            }
                        }
                    }
                }
            }

            return canTransform;
        }

        public override bool CanTransform(ResultsFile results, List<int> stepIndices)
        {
            // Transforming selected steps of a single file is never supported.
            return false;
        }

        #region Transform

        public override List<ResultsFile> Transform(List<ResultsFile> results, out int baseFileIndex)
        {
            // get the setting to limit the output
            var allInfo = false;
            // If TryParse fails, allInfo stays false, which selects ramp-only mode.
            bool.TryParse((string) App.Prefs.GetUserSetting("Manufacturing",
                "DSCStabilityAllInfo"), out allInfo);
            _deltaTRampOnly = !allInfo;

            // Limits and run counts are refreshed only when the instrument is online and exposes
            // DSC settings. Otherwise the field values already held are used.
            var instrument = (App as IHasInstrument).Instrument as TriosMercuryDSCInstrument;
            if ((instrument != null) && instrument.IsOnline)
            {
                var settings = instrument.TheMercuryInstrument.Settings as DSCInstrumentSettings;
                if (settings != null)
                {
                    _passCriteria[0] = settings.MfgStabilizationThresholdDeltaTnVLowIso / 1e9;
                    _passCriteria[1] = settings.MfgStabilizationThresholdDeltaTnVRamp / 1e9;
                    _passCriteria[2] = settings.MfgStabilizationThresholdDeltaTnVHighIso / 1e9;
                    _passCriteria[3] = settings.MfgStabilizationThresholdDeltaT0nVLowIso / 1e9;
                    _passCriteria[4] = settings.MfgStabilizationThresholdDeltaT0nVRamp / 1e9;
                    _passCriteria[5] = settings.MfgStabilizationThresholdDeltaT0nVHighIso / 1e9;
                    _minRunCount = settings.MinMfgStabilizeRuns;
                    _maxRunCount = settings.MaxMfgStabilizationRuns;
                }
            }

            baseFileIndex = 0;

            ResultsFile transformationResults = null;

            // TooFewRuns remains the verdict when CanTransform rejects the input or there are
            // fewer runs than _minRunCount.
            Result = StabilityVerificationResult.TooFewRuns;

            var createDoc = true;
            if (CanTransform(results))
            {
                var allPassed = true;

                transformationResults = FindOrCreateTransformationFile(results, out createDoc);
                using (Transaction.On(transformationResults))
                {
                    var runCount = results.Count;
                    var runDateTimes = new DateTime[runCount];

                    // Clears zones left in a reused analysis file so it holds only this
                    // comparison.
                    transformationResults.RemoveAllZones();

                    for (var i = 0; i < runCount; i++)
                    {
                        runDateTimes[i] = results[i].ScalarPool[ScalarIds.RunDateTime].GetDateTime();
                    }

                    var sortedResults = results.ToArray();
                    // Sorts sortedResults in step with their run times, so each comparison pairs
                    // chronologically adjacent runs. The caller's list order is left unchanged.
                    Array.Sort(runDateTimes, sortedResults);

                    var xGrids = new TAVector[3];
                    var xColumns = new int[3];

                    for (var c = 0; c < 3; c++)
                    {
                        // Grids come only from the earliest run, and only zone indices 0 to 2 are
                        // ever compared.
                        var tamatrix = new TAMatrix(sortedResults[0][c].Matrix, _requiredSignals, false);
                        var time0 = (tamatrix.RowCount > 0) ? tamatrix[0, TimeColumn] : 0.0;
                        // Drops rows earlier than 120 seconds after the zone's first time value,
                        // so the grid starts 2 minutes into the zone.
                        tamatrix.RemoveLessThan(TimeColumn, time0 + 120);
                        // The ramp zone is compared against temperature, and the isothermal zones
                        // against time.
                        xColumns[c] = c == 1 ? TemperatureColumn : TimeColumn;
                        xGrids[c] = tamatrix.GetColumn(xColumns[c]);
                    }

                    // N runs give N − 1 pairs; for example, 5 runs give pairs 1-2 through 4-5. A
                    // single run produces no zones.
                    for (var fc = 0; fc < runCount - 1; fc++)
                    {
                        var firstZone = _deltaTRampOnly ? 1 : 0;
                        var lastZone = _deltaTRampOnly ? 1 : 2;
                        for (var i = firstZone; i <= lastZone; i++)
                        {
                            var xGrid = xGrids[i];
                            var xColumn = xColumns[i];
                            var numRows = xGrid.Count;
                            var tam1 = new TAMatrix(sortedResults[fc][i].Matrix, _requiredSignals, false);
                            var tam2 = new TAMatrix(sortedResults[fc + 1][i].Matrix, _requiredSignals, false);

                            {
                                // In ramp-only mode j takes only DeltaTColumn. Otherwise it also
                                // covers DeltaT0Column.
                                for (var j = DeltaTColumn; j <= ((_deltaTRampOnly) ? DeltaTColumn : DeltaT0Column); j++)
                                {
                                    // For example, j = DeltaT0Column (3) and i = 1 give (1 × 3) +
                                    // 1 = 4, the DeltaT0 ramp limit.
                                    var criteria = _passCriteria[((j - DeltaTColumn) * 3) + i];
                                    var residualVariableId = j == DeltaTColumn
                                        ? ThermalVariableConstants.DeltaTResidual
                                        : ThermalVariableConstants.DeltaT0Residual;
                                    var newZone =
                                        transformationResults.AddZone(ProcedureType.Resultant_Stability,
                                            false,
                                            false);
                                    {
                                        newZone.RampType = 15;
                                        newZone.Matrix.AddVariable(_requiredSignals[xColumn]);
                                        newZone.Matrix.AddVariable(residualVariableId);
                                        // Status starts as Pass with enough runs and Untested
                                        // otherwise. It becomes Fail only through an out-of-limit
                                        // point or an empty grid.
                                        var status = (results.Count >= _minRunCount) ? "Pass" : "Untested";
                                        if (numRows > 0)
                                        {
                                            newZone.Matrix.AddPoint(numRows);
                                            newZone.Matrix.SetValues(0, 0, numRows, xGrid.ToArray());
                                            var zoneData = new double[numRows];
                                            for (var k = 0; k < numRows; k++)
                                            {
                                                // Both runs are interpolated at the same grid x, so
                                                // the residual is a pointwise difference even when
                                                // their sample positions differ.
                                                var deltaT1 = tam1.LinearInterpolate(xColumn, j, xGrid[k]);
                                                var deltaT2 = tam2.LinearInterpolate(xColumn, j, xGrid[k]);
                                                zoneData[k] = deltaT1 - deltaT2;
                                                if ((results.Count >= _minRunCount) &&
                                                    (Math.Abs(zoneData[k]) > criteria))
                                                {
                                                    allPassed = false;
                                                        status = "Fail";
                                                }
                                            }

                                            newZone.Matrix.SetValues(1, 0, numRows, zoneData);
                                        }
                                        else
                                        {
                                            // An empty grid marks the zone Fail and clears
                                            // allPassed even below _minRunCount. Result is updated
                                            // only when there are at least _minRunCount runs.
                                            allPassed = false;
                                            status = "Fail";
                                        }

                                        // For example, the first pair's DeltaT ramp zone becomes
                                        // "DeltaT ramp 1-2 Pass".
                                        newZone.Name = $"{_zoneNames[(j - DeltaTColumn)*3 + i]} {fc + 1}-{fc + 2} {status}";
                                    }
                                }
                            }
                        }
                    }

                    // Rebuilds the document's views as an overlay so the open document shows the
                    // new residual zones.
                    if (transformationResults.Doc != null)
                    {
                        ((IViewableDoc) transformationResults.Doc).RemoveAllViews();
                        ((IResultsDocEx) transformationResults.Doc).CreateDefaultViews(
                            ResultsDocDefaultViewType.Overlay);
                    }
                }

                if (results.Count >= _minRunCount)
                {
                    // Every zone must pass. Otherwise reaching _maxRunCount gives MaxRunsExceeded
                    // rather than Fail.
                    Result = allPassed
                        ? StabilityVerificationResult.Pass
                        : (results.Count >= _maxRunCount)
                            ? StabilityVerificationResult.MaxRunsExceeded
                            : StabilityVerificationResult.Fail;
                }
            }

            if (transformationResults != null)
            {
                // A reused open document is updated in place and nothing is returned. Null is also
                // returned when the runs are rejected.
                if (createDoc)
                {
                    return new List<ResultsFile> {transformationResults};
                }
            }

            return null;
        }

        #endregion

        #region miscellaneous

        /// <summary>
        /// Scans every open results document. If several hold a calibration-analysis file, the last
        /// one found is used and createDoc is cleared; otherwise a new file is created.
        /// </summary>
        private ResultsFile FindOrCreateTransformationFile(List<ResultsFile> results, out bool createDoc)
        {
            ResultsFile transformationResults = null;
            createDoc = true;
            if (App is IDocViewApp)
            {
                var docs = (App as IDocViewApp).DocumentManager.GetDocuments();
                foreach (var appDoc in docs)
                {
                    if (appDoc is IResultsDoc)
                    {
                        if (((appDoc as IResultsDoc).Results) is
                            ResultsFileMercuryDscCalAnalysis calAnalysisFile)
                        {
                            transformationResults = calAnalysisFile;
                            createDoc = false;
                        }
                    }
                }
            }

            if (transformationResults == null)
            {
                transformationResults = new ResultsFileMercuryDscCalAnalysis();
            }

            return transformationResults;
        }

        #region Transform type & extension

        public override string Type => MercuryDscTransformationTypes.MfgStability;

        public override string FileNameModifier => "-mstability";

        public override string TransformationName => "Stability Verification";

        /// <summary>
        /// Static, so the verdict from the latest Transform call is shared by all instances.
        /// </summary>
        public static StabilityVerificationResult Result { get; private set; }

        public enum StabilityVerificationResult
        {
            Undefined,
            Pass,
            Fail,
            TooFewRuns,
            MaxRunsExceeded
        }

        #endregion

        public override ResultsDocDefaultViews DefaultViews
        {
            get { return new ResultsDocDefaultViews(false, ResultsDocDefaultViewType.Overlay); }
        }

        #endregion
    }
}
