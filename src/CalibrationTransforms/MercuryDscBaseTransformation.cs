/*
 * Checks whether a set of DSC results files can feed a calibration transformation, and copies
 * instrument scalars from the first input file onto the analysis file. CanTransform runs the base
 * check, then requires every file to be a DSC results file, with one shared cooler type and pan
 * type, and a ramp segment in each file that carries a test object. Each rejection stores its
 * reason in LastResult. Three protected readers find a file's first get-record with a given
 * substatus, decode its data past four leading elements, and return an empty GUID or Unknown when
 * anything is absent or fails. A static class holds transformation type names as strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.Mercury.General;
using CalroVex.Mercury.General.Transformations;
using CalroVex.Utils;
using CalroVex.ThermalCommon.Calibration;
using CalroVex.ThermalCommon;
using CalroVex.CommonComponents.General;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonTestService.Enums;
using CalroVex.InstrumentMercuryTypesDsc;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.InstrumentSupport;

namespace CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms
{
    /// <summary>
    /// Gives subclasses the DSC-specific input check, the scalar copy and the record readers.
    /// </summary>
    public abstract class MercuryDSCBaseTransformation : MercuryTransformationBase
    {
        public override bool CanTransform(List<ResultsFile> results)
        {
            // A base rejection returns at once, leaving LastResult as the base check set it.
            if (!base.CanTransform(results)) return false;

            // For an empty list All is true and the loop below runs zero times, so the outcome
            // rests on the base check alone.
            if (!results.All(file => file is ResultsFileMercuryDSC))
            {
                if (CanTransformLoggingEnabled)
                    MainAppNotify.NotifyNoDialogDebug("Calibration options disabled, All selected files are not DSC files");

                LastResult = AutoCalResult.FileInvalid;
                return false;
            }

            // Null means no value seen yet, so the first file's cooler and pan types become the
            // values later files must match.
            string coolerType = null;
            string panType = null;

            foreach (ResultsFile file in results)
            {
                ScalarBucket scalars = file.ScalarPool.MainBucket;

                if (coolerType == null)
                {
                    coolerType = scalars[ThermalScalarIds.CoolerTypeId].GetString();
                }
                else
                {
                    // The comparison is exact and case-sensitive: "A" and "a" count as a mismatch
                    // and end the check with FilesCoolerTypeMismatch.
                    if (scalars[ThermalScalarIds.CoolerTypeId].GetString() != coolerType)
                    {
                        MainAppNotify.NotifyNoDialogDebug("Calibration options disabled, Selected Files cooler type mismatch");
                        LastResult = AutoCalResult.FilesCoolerTypeMismatch;
                        return false;
                    }
                    else
                        coolerType = scalars[ThermalScalarIds.CoolerTypeId].GetString();
                }

                if (panType == null)
                {
                    panType = scalars[ThermalScalarIds.PanTypeId].GetString();
                }
                else
                {
                    if (scalars[ThermalScalarIds.PanTypeId].GetString() != panType)
                    {
                        MainAppNotify.NotifyNoDialogDebug("Calibration options disabled, Selected Files pan type mismatch");
                        LastResult = AutoCalResult.FilesPanTypeMismatch;
                        return false;
                    }
                    else
                        panType = scalars[ThermalScalarIds.PanTypeId].GetString();
                }

                // Files with no test object skip the ramp check and can still pass.
                if (file is ResultsFileMercuryDSC && ((ResultsFileMercuryDSC)file).TestObject != null)
                {
                    // A procedure whose segments include no Ramp type is rejected; an empty
                    // segment list is rejected too, since All is true on it.
                    if (((ResultsFileMercuryDSC)file).TestObject.Procedure.Segments.All(x => x.Type != SegmentType.Ramp))
                    {
                        if (CanTransformLoggingEnabled)
                            MainAppNotify.NotifyNoDialogDebug("Selected File missing a ramp segment, calibration options disabled");
                        LastResult = AutoCalResult.Failure_InvalidFileMissingRampSegment;
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Set the specified scalars and meta-data on an analysis file.
        /// </summary>
        /// <param name="inputFiles">List of input files.</param>
        /// <param name="analysisFile">Analysis file.</param>
        public override void SetAnalysisScalarsAndMeta(List<ResultsFile> inputFiles, ResultsFileMercuryCalAnalysis analysisFile)
        {
            // The base call runs first, so the values copied below override any it set for the
            // same scalars.
            base.SetAnalysisScalarsAndMeta(inputFiles, analysisFile);

            ScalarBucket analysisScalars = analysisFile.ScalarPool.MainBucket;
            // Only the first input file is read, which CanTransform's matching cooler and pan
            // checks support; an empty list throws ArgumentOutOfRangeException here.
            ScalarBucket fileScalars = inputFiles[0].ScalarPool.MainBucket;

            analysisScalars[ThermalScalarIds.CellSerialNumber].SetValue(fileScalars[ThermalScalarIds.CellSerialNumber].GetString());
            analysisScalars[ThermalScalarIds.CoolerTypeId].SetValue(fileScalars[ThermalScalarIds.CoolerTypeId].GetString());
            analysisScalars[ThermalScalarIds.SelectHeatFlow].SetValue(fileScalars[ThermalScalarIds.SelectHeatFlow].GetString());

            analysisScalars[ThermalScalarIds.LidType].SetValue(fileScalars[ThermalScalarIds.LidType].GetString());
            // The two gas scalars are copied as integers, the rest as strings.
            analysisScalars[ThermalScalarIds.GasSourceSelection].SetValue(fileScalars[ThermalScalarIds.GasSourceSelection].GetInt());
            analysisScalars[ThermalScalarIds.GasType2Id].SetValue(fileScalars[ThermalScalarIds.GasType2Id].GetInt());
        }

        /// <summary>
        /// Returns the empty GUID as a string for a null file, a missing TZero record or a decode
        /// exception, so callers cannot tell these cases apart. Subclasses may override this
        /// reader.
        /// </summary>
        protected virtual string GetTzeroGuidFromFile(ResultsFileMercuryDSC file)
        {
            if (file == null) return System.Guid.Empty.ToString();

            List<MercuryGetRecord> records = file.Records.OfType<MercuryGetRecord>().ToList();
            DSCCmdGetTZeroCalibrationResponse response = new DSCCmdGetTZeroCalibrationResponse();

            // Only the first record with the TZero substatus is decoded; later ones are ignored.
            MercuryGetRecord tZeroRecord = records.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_TZERO_CALIBRATION);
            if (tZeroRecord == null) return System.Guid.Empty.ToString();

            // The first four data elements are skipped and the rest decoded: with 10 elements,
            // elements 4 to 9 (six) are passed. Data with fewer than four elements makes GetRange
            // throw, which the out exception does not catch.
            response.FromBinary(tZeroRecord.Data.GetRange(4, tZeroRecord.Data.Count() - 4), file.InstrumentProtocolVersion, out Exception exception);

            if (exception != null) return System.Guid.Empty.ToString();

            return response.GUID.ToString();
        }

        /// <summary>
        /// Same steps as the TZero reader, keyed on the T1 substatus, and not overridable.
        /// </summary>
        protected string GetT1GuidFromFile(ResultsFileMercuryDSC file)
        {
            if (file == null) return System.Guid.Empty.ToString();

            List<MercuryGetRecord> records = file.Records.OfType<MercuryGetRecord>().ToList();
            DSCCmdGetT1CalibrationResponse response = new DSCCmdGetT1CalibrationResponse();

            MercuryGetRecord t1Record = records.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_T1_CALIBRATION);
            if (t1Record == null) return System.Guid.Empty.ToString();

            response.FromBinary(t1Record.Data.GetRange(4, t1Record.Data.Count() - 4), file.InstrumentProtocolVersion, out Exception exception);

            if (exception != null) return System.Guid.Empty.ToString();

            return response.GUID.ToString();
        }

        /// <summary>
        /// Unknown stands for every failure: null file, no heat-flow record or a decode error.
        /// </summary>
        protected MercuryHeatFlowType GetHeatFlowFromFile(ResultsFileMercuryDSC file)
        {
            if (file == null) return MercuryHeatFlowType.Unknown;

            List<MercuryGetRecord> records = file.Records.OfType<MercuryGetRecord>().ToList();
            DSCCmdGetHeatFlowTypeResponse response = new DSCCmdGetHeatFlowTypeResponse();

            MercuryGetRecord hfRecord = records.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_HEATFLOW);
            if (hfRecord == null) return MercuryHeatFlowType.Unknown;

            // As in the GUID readers, a decode exception gives the failure value.
            response.FromBinary(hfRecord.Data.GetRange(4, hfRecord.Data.Count() - 4), file.InstrumentProtocolVersion, out Exception exception);
            if (exception != null) return MercuryHeatFlowType.Unknown;

            // On success the decoded heat-flow type is returned as is, with no further check.
            return response.HeatFlowType;
        }
    }

    /// <summary>
    /// Names of the DSC transformation types, kept as plain strings so they can be compared with
    /// type names given as text.
    /// </summary>
    public static class MercuryDscTransformationTypes
    {
        /// <summary>
        /// Each name has single- and multi-sample forms where both exist.
        /// </summary>
        public static string TZero = "TZeroCalibrationTransformation";

        public static string TZeroMultiSample = "TZeroMultiSampleCalibrationTransformation";

        public static string T1 = "T1CalibrationTransformation";

        public static string Temperature = "MercuryTempCalSetTransformationDsc";
        public static string TemperatureMultiSample = "TemperatureMultiSampleCalibrationTransformationDsc";

        public static string HeatCap = "HeatCapCalTransformation";
        public static string HeatCapMultiSample = "HeatCapMultiSampleCalTransformation";

        public static string UserBaseline = "BaselineVerificationUserTransformation";

        public static string MfgBaseline = "BaselineVerificationManufacturingTransformation";

        public static string MfgStability = "StabilityVerificationManufacturingTransformation";
    }

}
