/*
 * Builds a DSC calibration summary from one of three sources: a results file, an instrument's
 * current calibration, or a serial number with a calibration response. From a results file it
 * turns stored scalars and the coefficient matrix into a T-zero or T1 response and gives that
 * response a GUID. From an instrument it records the GUIDs of the calibrations the current one
 * depends on. Cooler type, lid type, heat flow type and the multi-sample flag are kept next to the
 * response. Binary writing stores base content, then those fields, then the response payload, and
 * reading uses the stored calibration type and flag to rebuild the matching response class.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.General.FastSerialization;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryDeviceSupport;
using CalroVex.Mercury.General.CalibrationSummary;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.ThermalCommonUI;
using CalroVex.ThermalCommon;

namespace CalroVex.InstrumentTriosMercuryDSC.CalibrationSummaryDsc
{
    /// <summary>
    /// Class holding data about a DSC calibration
    /// </summary>
    public class DscCalData : CalibrationSummaryBase, IDscCalData
    {
        /// <summary>
        /// Set once by each constructor and restored by FastRead and CopyFrom; FastReadContent uses
        /// it to choose between the single- and multi-sample response classes.
        /// </summary>
        private bool _isMultiSample;

        private MercuryLidTypeEnum _lidType;
        private MercuryCoolerTypeEnum _coolerType;
        private MercuryHeatFlowType _selectedHeatFlowType;

        /// <summary>
        /// instantiate and load data from a mercury instrument and a ResultsFile
        /// </summary>
        public DscCalData(IDSCInstrument instrumentService, ITestService testService, ResultsFile analysisFile, CalibrationTypes type)
            : base(instrumentService, testService, analysisFile)
        {
            // All header scalars below come from the main bucket of the results file's scalar
            // pool.
            ScalarBucket bucket = analysisFile.ScalarPool.MainBucket;

            // Each Enum.TryParse falls back when the text is absent or unparsable: cooler becomes
            // Unknown, lid becomes Std, and heat flow becomes the enum's zero-valued member.
            // Enum.TryParse also accepts a numeric string such as "2" as that enum value.
            CoolerType = Enum.TryParse(ScalarFormHelper.FromScalarStr(bucket, ThermalScalarIds.CoolerTypeId), out MercuryCoolerTypeEnum coolerType) ? coolerType : MercuryCoolerTypeEnum.Unknown;
            LidType = Enum.TryParse(ScalarFormHelper.FromScalarStr(bucket, ThermalScalarIds.LidType), out MercuryLidTypeEnum lidType) ? lidType : MercuryLidTypeEnum.Std;
            SelectedHeatFlowType = Enum.TryParse(ScalarFormHelper.FromScalarStr(bucket, ThermalScalarIds.SelectHeatFlow), out MercuryHeatFlowType selectHeatFlowType) ? selectHeatFlowType : default(MercuryHeatFlowType);

            // The gas source decides how GasType is chosen below; if the scalar is missing,
            // SampleGasSource is assumed.
            MercurySampleGasInputState inputState;
            if (bucket.Contains(ThermalScalarIds.GasSourceSelection))
            {
                // The stored integer is cast straight to the enum, so it is not checked against
                // the defined members.
                inputState = (MercurySampleGasInputState)bucket[ThermalScalarIds.GasSourceSelection].GetInt();
            }
            else
            {
                inputState = MercurySampleGasInputState.SampleGasSource;
            }

            // Source one always reports N2, even when a GasType2Id scalar is present. Every other
            // source state uses the stored gas type, or Gas2Invalid when there is none.
            if (inputState == MercurySampleGasInputState.SourceOne)
            {
                GasType = MercurySourceTwoGasType.N2;
            }
            else if (bucket.Contains(ThermalScalarIds.GasType2Id))
            {
                GasType = (MercurySourceTwoGasType)bucket[ThermalScalarIds.GasType2Id].GetInt();
            }
            else
            {
                GasType = MercurySourceTwoGasType.Gas2Invalid;
            }

            // Stays Guid.Empty unless the procedureGUID metadata parses, and then a fresh GUID is
            // generated at the end of the constructor.
            Guid analysisId = Guid.Empty;

            // Only TZero and T1 build a response here. Any other calibration type leaves
            // InstrumentResponse as it was after the base constructor.
            switch (type)
            {
                case CalibrationTypes.TZero:
                    IMercuryCalibration tZeroCalResponse = null;
                    // The instrument service must be a DSCInstrument for this cast, otherwise it
                    // throws InvalidCastException. Whether the file is treated as multi-sample
                    // comes from the live instrument, not from the file.
                    if (((DSCInstrument)instrumentService).IsMultiSample)
                    {
                        tZeroCalResponse = new DSCCmdGetMultiTZeroResponse();
                        var multiTZeroResponse = tZeroCalResponse as DSCCmdGetMultiTZeroResponse;
                        // The reference (R) and sample A, B and C channels each get slope, offset
                        // and initial temperature from their own scalars, without the 1E6 scaling
                        // used in the single-sample branch.
                        multiTZeroResponse.DeltaT0uVR.Slope = (float)bucket[ThermalScalarIds.DeltaT0RCalSlope].GetDouble();
                        multiTZeroResponse.DeltaT0uVR.Offset = (float)bucket[ThermalScalarIds.DeltaT0RCalOffset].GetDouble();
                        multiTZeroResponse.DeltaT0uVR.InitialTemp = (float)bucket[ThermalScalarIds.DeltaT0RCalTempOffset].GetDouble();

                        multiTZeroResponse.DeltaT0uVA.Slope = (float)bucket[ThermalScalarIds.DeltaT0ACalSlope].GetDouble();
                        multiTZeroResponse.DeltaT0uVA.Offset = (float)bucket[ThermalScalarIds.DeltaT0ACalOffset].GetDouble();
                        multiTZeroResponse.DeltaT0uVA.InitialTemp = (float)bucket[ThermalScalarIds.DeltaT0ACalTempOffset].GetDouble();

                        multiTZeroResponse.DeltaT0uVB.Slope = (float)bucket[ThermalScalarIds.DeltaT0BCalSlope].GetDouble();
                        multiTZeroResponse.DeltaT0uVB.Offset = (float)bucket[ThermalScalarIds.DeltaT0BCalOffset].GetDouble();
                        multiTZeroResponse.DeltaT0uVB.InitialTemp = (float)bucket[ThermalScalarIds.DeltaT0BCalTempOffset].GetDouble();

                        multiTZeroResponse.DeltaT0uVC.Slope = (float)bucket[ThermalScalarIds.DeltaT0CCalSlope].GetDouble();
                        multiTZeroResponse.DeltaT0uVC.Offset = (float)bucket[ThermalScalarIds.DeltaT0CCalOffset].GetDouble();
                        multiTZeroResponse.DeltaT0uVC.InitialTemp = (float)bucket[ThermalScalarIds.DeltaT0CCalTempOffset].GetDouble();

                        // Each matrix point becomes one row of reference and per-sample R and C
                        // coefficients at that point's temperature. An empty matrix gives an empty
                        // table and a point count of zero.
                        List<TZeroMultiCoefficients> coefficientsTable = new List<TZeroMultiCoefficients>();
                        ResultsMatrix matrix = analysisFile[0].Matrix;
                        for (int i = 0; i < matrix.PointCount; i++)
                        {
                            float temperature = matrix.GetFloat(VariableConstants.Temperature, i);
                            float rr = matrix.GetFloat(ThermalVariableConstants.CoefficientRr, i);
                            float rsA = matrix.GetFloat(ThermalVariableConstants.CoefficientRsA, i);
                            float cr = matrix.GetFloat(ThermalVariableConstants.CoefficientCr, i);
                            float csA = matrix.GetFloat(ThermalVariableConstants.CoefficientCsA, i);
                            float rsB = matrix.GetFloat(ThermalVariableConstants.CoefficientRsB, i);
                            float csB = matrix.GetFloat(ThermalVariableConstants.CoefficientCsB, i);
                            float rsC = matrix.GetFloat(ThermalVariableConstants.CoefficientRsC, i);
                            float csC = matrix.GetFloat(ThermalVariableConstants.CoefficientCsC, i);

                            coefficientsTable.Add(new TZeroMultiCoefficients
                            {
                                Temp = temperature,
                                RrR = rr,
                                CrR = cr,
                                RsA = rsA,
                                CsA = csA,
                                RsB = rsB,
                                CsB = csB,
                                RsC = rsC,
                                CsC = csC,
                            });
                        }

                        multiTZeroResponse.SetTzeroCoefficientsTable(coefficientsTable);
                        // The point count is read back from the response's table after
                        // SetTzeroCoefficientsTable, so it matches whatever the response holds.
                        multiTZeroResponse.NumberOfCalibrationPoint = multiTZeroResponse.TZeroCoefficientsTable.Count;

                        // Only this branch sets the flag; the single-sample branch leaves it
                        // false.
                        IsMultiSample = true;
                    }
                    else
                    {
                        // Stored values are multiplied by 1E6, so a stored slope of 2.5E-6 becomes
                        // 2.5. Both initial temperatures use LowerTemp rather than a scalar from
                        // the file.
                        tZeroCalResponse = new DSCCmdGetTZeroCalibrationResponse()
                        {
                            DeltaTuVSlope = (float)bucket[ThermalScalarIds.DeltaTCalSlope].GetDouble() * 1E6f,
                            DeltaTuVOffset = (float)bucket[ThermalScalarIds.DeltaTCalOffset].GetDouble() * 1E6f,
                            DeltaT0uVSlope = (float)bucket[ThermalScalarIds.DeltaTZeroCalSlope].GetDouble() * 1E6f,
                            DeltaT0uVOffset = (float)bucket[ThermalScalarIds.DeltaTZeroCalOffset].GetDouble() * 1E6f,
                            DeltaT0uVInitialTemperature = LowerTemp,
                            DeltaTuVInitialTemperature = LowerTemp
                        };

                        // Same point-by-point build as the multi-sample table, but with one sample
                        // channel (Rs, Cs) beside the reference.
                        List<TzeroCoefficients> coefficientsTable = new List<TzeroCoefficients>();
                        ResultsMatrix matrix = analysisFile[0].Matrix;
                        for (int i = 0; i < matrix.PointCount; i++)
                        {
                            float temperature = matrix.GetFloat(VariableConstants.Temperature, i);
                            float rr = matrix.GetFloat(ThermalVariableConstants.CoefficientRr, i);
                            float rs = matrix.GetFloat(ThermalVariableConstants.CoefficientRs, i);
                            float cr = matrix.GetFloat(ThermalVariableConstants.CoefficientCr, i);
                            float cs = matrix.GetFloat(ThermalVariableConstants.CoefficientCs, i);
                            coefficientsTable.Add(new TzeroCoefficients { Cr = cr, Cs = cs, Rr = rr, Rs = rs, Temp = temperature });
                        }

                        (tZeroCalResponse as DSCCmdGetTZeroCalibrationResponse).SetTzeroCoefficientsTable(coefficientsTable);
                        (tZeroCalResponse as DSCCmdGetTZeroCalibrationResponse).NumberOfCalibrationPoint = (tZeroCalResponse as DSCCmdGetTZeroCalibrationResponse).TZeroCoefficientsTable.Count;
                    }

                    InstrumentResponse = tZeroCalResponse;
                    break;
                case CalibrationTypes.T1:
                    // The presence of QuadraticA is taken to mean B and C are also present.
                    // Without it, all three quadratic terms are 0f.
                    bool hasQuad = bucket.Contains(ThermalScalarIds.T1QuadraticA);
                    var t1CalResponse = new DSCCmdGetT1CalibrationResponse
                    {
                        Slope = (float)bucket[ThermalScalarIds.DeltaTCalSlope].GetDouble(),
                        Offset = (float)bucket[ThermalScalarIds.DeltaTCalOffset].GetDouble(),
                        InitTemp = (float)bucket[ThermalScalarIds.DeltaTCalOffsetC].GetDouble(),
                        QuadraticA = hasQuad ? (float)bucket[ThermalScalarIds.T1QuadraticA].GetDouble() : 0f,
                        QuadraticB = hasQuad ? (float)bucket[ThermalScalarIds.T1QuadraticB].GetDouble() : 0f,
                        QuadraticC = hasQuad ? (float)bucket[ThermalScalarIds.T1QuadraticC].GetDouble() : 0f,
                    };
                    InstrumentResponse = t1CalResponse;
                    break;
            }

            // A GUID is assigned only when a response exists. A procedureGUID that is missing or
            // fails to parse leaves analysisId empty, so Guid.NewGuid supplies a new one.
            if (InstrumentResponse != null)
            {
                if (analysisFile.Metadata.ContainsKey("procedureGUID"))
                {
                    Guid.TryParse(analysisFile.Metadata["procedureGUID"], out analysisId);
                }
                InstrumentResponse.GUID = analysisId != Guid.Empty ? analysisId : Guid.NewGuid();
            }
        }

        /// <summary>
        /// Sets nothing beyond the base constructor, so the enum fields keep their zero values and
        /// IsMultiSample stays false.
        /// </summary>
        public DscCalData(IDSCInstrument instrumentService, ITestService testService)
            : base(instrumentService, testService)
        {

        }

        /// <summary>
        /// Initialize with values from instrument. Used for CalibrationStatus command.
        /// </summary>
        /// <param name="theMercuryInstrument"></param>
        /// <param name="instrumentResponse"></param>
        public DscCalData(IDSCInstrument theMercuryInstrument, IMercuryCalibration instrumentResponse)
            : base(theMercuryInstrument, instrumentResponse)
        {
            // Cooler and lid are not read from the instrument here; they get the same fallbacks
            // the results-file constructor uses.
            CoolerType = MercuryCoolerTypeEnum.Unknown;
            LidType = MercuryLidTypeEnum.Std;
            // Which heat flow type is active decides whether dependencies point at the T1 or the
            // TZero calibration.
            SelectedHeatFlowType = theMercuryInstrument.DscCortex.HeatFlowType;

            // check dependencies
            var dependencyType = SelectedHeatFlowType == MercuryHeatFlowType.T1 ? CalibrationTypes.T1 : CalibrationTypes.TZero;

            // TZero and T1 responses get no dependencies here. For example, with heat flow T1 and
            // a KCell response, Dependencies becomes {T1: stored T1 GUID} when the instrument
            // holds a T1 calibration.
            switch (instrumentResponse.CalibrationType)
            {
                case CalibrationTypes.KCell:
                case CalibrationTypes.TempTransform:
                    // If the needed baseline calibration is missing, Dependencies is not assigned
                    // and keeps the value it had after the base constructor.
                    if (theMercuryInstrument.Cortex.Calibrations.Any(x => x.Key == dependencyType))
                    {
                        Dependencies = new Dictionary<CalibrationTypes, Guid>() { { dependencyType, theMercuryInstrument.Cortex.Calibrations[dependencyType].GUID } };
                    }
                    break;
                case CalibrationTypes.DirectCp:
                case CalibrationTypes.RevCp:
                    // Heat capacity calibrations need all three: the baseline, TempTransform and
                    // KCell. If any one is missing, none of them is recorded.
                    if (theMercuryInstrument.Cortex.Calibrations.Any(x => x.Key == dependencyType))
                    {
                        if (theMercuryInstrument.Cortex.Calibrations.Any(x => x.Key == CalibrationTypes.TempTransform))
                        {
                            if (theMercuryInstrument.Cortex.Calibrations.Any(x => x.Key == CalibrationTypes.KCell))
                            {
                                Dependencies = new Dictionary<CalibrationTypes, Guid>()
                                        {
                                            { dependencyType, theMercuryInstrument.Cortex.Calibrations[dependencyType].GUID },
                                            { CalibrationTypes.TempTransform, theMercuryInstrument.Cortex.Calibrations[CalibrationTypes.TempTransform].GUID },
                                            { CalibrationTypes.KCell, theMercuryInstrument.Cortex.Calibrations[CalibrationTypes.KCell].GUID },
                                        };
                            }
                        }
                    }
                    break;
            }

            // The flag is taken from the response's concrete class, not from the instrument.
            IsMultiSample = IsMultiSampleResponse(instrumentResponse);
        }

        /// <summary>
        /// initialize a dummy cal. Used in CalSummaryViewModel's LoadCalResultFile
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="heatFlowType"></param>
        /// <param name="instrumentResponse"></param>
        public DscCalData(string serialNumber, MercuryHeatFlowType heatFlowType, IMercuryCalibration instrumentResponse)
            : base(serialNumber, instrumentResponse)
        {
            CoolerType = MercuryCoolerTypeEnum.Unknown;
            LidType = MercuryLidTypeEnum.Std;
            SelectedHeatFlowType = heatFlowType;

            // Unlike the instrument constructor, this one always leaves an empty, non-null
            // dependency map.
            Dependencies = new Dictionary<CalibrationTypes, Guid>();

            IsMultiSample = IsMultiSampleResponse(instrumentResponse);
        }

        /// <summary>
        /// Clone uses this constructor and then fills the copy through CopyFrom.
        /// </summary>
        public DscCalData()
        {
        }

        /// <summary>
        /// Multi-sample is inferred from the concrete response type.
        /// </summary>
        private static bool IsMultiSampleResponse(IMercuryCalibration instrumentResponse)
        {
            // Only the five multi-sample response classes count. T1 has no multi-sample class in
            // this list, so a T1 response, or null, always gives false.
            return instrumentResponse is DSCCmdGetMultiTZeroResponse ||
                   instrumentResponse is DSCCmdGetMultiTemperatureCalibrationResponse ||
                   instrumentResponse is DSCCmdGetMultiCellConstantCalibrationResponse ||
                   instrumentResponse is DSCCmdGetMultiSampleHeatCapacityCalibrationResponse ||
                   instrumentResponse is DSCCmdGetMultiSampleRevHeatCapacityCalibrationResponse;
        }

        /// <summary>
        /// Indicate a multi sample instrument.
        /// </summary>
        public bool IsMultiSample
        {
            get { return _isMultiSample; }
            // Each assignment raises the notification, even when the value does not change.
            protected set
            {
                _isMultiSample = value;
                RaisePropertyChanged("IsMultiSample");
            }
        }

        /// <summary>
        /// Changes through this setter notify listeners; FastReadContent writes the backing field
        /// directly and so raises nothing.
        /// </summary>
        public MercuryLidTypeEnum LidType
        {
            get
            {
                return _lidType;
            }
            set
            {
                _lidType = value;
                RaisePropertyChanged("LidType");
            }
        }

        public MercuryCoolerTypeEnum CoolerType
        {
            get
            {
                return _coolerType;
            }
            set
            {
                _coolerType = value;
                RaisePropertyChanged("CoolerType");
            }
        }

        public MercuryHeatFlowType SelectedHeatFlowType
        {
            get
            {
                return _selectedHeatFlowType;
            }
            set
            {
                _selectedHeatFlowType = value;
                RaisePropertyChanged("SelectedHeatFlowType");
            }
        }

        /// <summary>
        /// Needs InstrumentResponse to be set. Types without a resource string fall back to the
        /// enum member's name.
        /// </summary>
        public override string LocalizedType
        {
            get
            {
                switch (InstrumentResponse.CalibrationType)
                {
                    case CalibrationTypes.TZero:
                        return ThermalResources.Properties.Resources.TZeroCalibration;
                    case CalibrationTypes.T1:
                        return ThermalResources.Properties.Resources.T1Calibration;
                    case CalibrationTypes.TempTransform:
                        return ThermalResources.Properties.Resources.TemperatureCalibrationTransform;
                    case CalibrationTypes.KCell:
                        return ThermalResources.Properties.Resources.KCellCalibration;
                    case CalibrationTypes.DirectCp:
                        return ThermalResources.Properties.Resources.DirectCpCalibration;
                    case CalibrationTypes.RevCp:
                        return ThermalResources.Properties.Resources.RevCpCalibration;
                    default:
                        return InstrumentResponse.CalibrationType.ToString();
                }
            }
        }

        #region I/O

        /// <summary>
        /// BinarySerialize id unique for this class.
        /// </summary>
        private new Int16 ObjectTypeId
        {
            // Declared new and private, so FastWrite and FastRead here pass this id rather than
            // the base class's to both helpers.
            get
            {
                return 13576;
            }
        }

        /// <summary>
        /// Version of the serialized content written by this class.
        /// </summary>
        private byte Version
        {
            get
            {
                // Readers branch on this number: version 2 and later streams carry the
                // multi-sample flag.
                return 2;
            }
        }

        /// <summary>
        /// Append the fast serialized ourselves onto the specified Binary Writer
        /// </summary>
        /// <param name="writer">BinaryWriter we use to write</param>
        /// <param name="o">Optional nodeData, which may hold data we need to aid in serialization</param>
        public override void FastWrite(BinaryWriter writer, object o)
        {
            // The helper frames the record. PreWrite must come before the content and PostWrite
            // after it, and the base class's own record is nested inside that frame.
            FastSerializationWriteHelper2 helper = new FastSerializationWriteHelper2(ObjectTypeId, Version, writer);

            helper.PreWrite();

            FastWriteContent(writer, o);

            helper.PostWrite();
        }

        /// <summary>
        /// Unpack a previously fast serialized object from the specified BinaryReader
        /// </summary>
        /// <param name="reader">BinaryReader we use to read</param>
        /// <param name="log">Optional log object for debugging</param>
        /// <param name="o">Optional nodeData, which may hold data we need to aid in serialization</param>
        /// <returns>true if we read successfully; false if we could not due to ObjecTypeId or version mismatch</returns>
        public override bool FastRead(BinaryReader reader, IFastSerializationLog log, object o)
        {
            FastSerializationReadHelper2 helper = new FastSerializationReadHelper2(ObjectTypeId, Version, reader, log, this);

            byte foundVersion;
            Int32 originObjectSize;

            // Content is read only when PreRead accepts the id and version. The version found in
            // the stream, not the current Version, is passed on so older layouts are read
            // correctly.
            bool success = helper.PreRead(out foundVersion, out originObjectSize);
            if (success)
            {
                FastReadContent(reader, log, foundVersion, o);
                helper.PostRead();
            }
            return success;
        }

        /// <summary>
        /// Write the unique contents of this type to the BinaryWriter.
        /// </summary>
        /// <param name="writer">BinaryWriter we use to write</param>
        private void FastWriteContent(BinaryWriter writer, object o)
        {
            //write base class content
            base.FastWrite(writer, null);

            // The field order here (cooler, lid, heat flow, calibration type, multi-sample flag,
            // then payload) must match FastReadContent exactly. Changing it or adding a field means
            // raising Version.
            writer.Write((int)CoolerType); //4
            // Enums are written as 4-byte ints, so FastReadContent reads them back with ReadInt32
            // in the same order.
            writer.Write((int)LidType); //4
            writer.Write((int)SelectedHeatFlowType);
            // InstrumentResponse must be set before writing; the calibration type and the
            // multi-sample flag written here are what the reader uses to rebuild the response.
            writer.Write((int)InstrumentResponse.CalibrationType);
            // The bool is written as one byte; version 1 readers never see it.
            writer.Write(IsMultiSample);

            // Only a response derived from MercuryResponse writes a payload; any other response
            // writes nothing after the flag.
            if (InstrumentResponse is MercuryResponse calResponse)
            {
                MercuryInstrumentItemBinaryWriter.WriteToBinary(calResponse, writer);
            }
        }

        /// <summary>
        /// Extract the unique contents of this type from the BinaryReader.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="reader">BinaryReader we use to read</param>
        /// <param name="thisVersion">the version we wrote with</param>
        /// <param name="o">Optional nodeData, that may have information to aid in serialization</param>
        private void FastReadContent(BinaryReader reader, IFastSerializationLog log, byte thisVersion, object o)
        {
            //read base class content
            base.FastRead(reader, log, o);

            // Backing fields are set directly, so these three values raise no property-change
            // notifications while loading.
            _coolerType = (MercuryCoolerTypeEnum)reader.ReadInt32();
            _lidType = (MercuryLidTypeEnum)reader.ReadInt32();
            _selectedHeatFlowType = (MercuryHeatFlowType)reader.ReadInt32();
            // The type read here, together with the flag, picks the response class in the switch
            // below.
            CalibrationTypes calType = (CalibrationTypes)reader.ReadInt32();
            // Version 1 data holds no multi-sample flag, so the instrument service's current flag
            // stands in for it; that needs a service that is a DSCInstrument.
            bool isMultiSample = thisVersion >= 2 ? reader.ReadBoolean() : ((DSCInstrument)_instrumentService).IsMultiSample;

            // Stays null for a calibration type outside the six cases. In that case no payload is
            // read and InstrumentResponse keeps its previous value.
            MercuryResponse response = null;
            // The record type and the multi-sample flag read back from the stream choose the
            // concrete response class, so the payload is decoded in the layout it was written in.
            switch (calType)
            {
                case CalibrationTypes.TZero:
                    if (isMultiSample)
                    {
                        response = new DSCCmdGetMultiTZeroResponse();
                    }
                    else
                    {
                        response = new DSCCmdGetTZeroCalibrationResponse();
                    }
                    break;
                case CalibrationTypes.T1:
                    response = new DSCCmdGetT1CalibrationResponse();
                    break;
                case CalibrationTypes.KCell:
                    if (isMultiSample)
                    {
                        // The constructor argument is passed unchanged for the cell constant and
                        // temperature classes, both single- and multi-sample.
                        response = new DSCCmdGetMultiCellConstantCalibrationResponse(true);
                    }
                    else
                    {
                        response = new DSCCmdGetCellConstantCalibrationResponse(true);
                    }
                    break;
                case CalibrationTypes.TempTransform:
                    if (isMultiSample)
                    {
                        response = new DSCCmdGetMultiTemperatureCalibrationResponse(true);
                    }
                    else
                    {
                        response = new DSCCmdGetTemperatureCalibrationResponse(true);
                    }
                    break;
                case CalibrationTypes.DirectCp:
                    if (isMultiSample)
                    {
                        response = new DSCCmdGetMultiSampleHeatCapacityCalibrationResponse();
                    }
                    else
                    {
                        response = new DSCCmdGetHeatCapacityCalibrationResponse();
                    }
                    break;
                case CalibrationTypes.RevCp:
                    if (isMultiSample)
                    {
                        response = new DSCCmdGetMultiSampleRevHeatCapacityCalibrationResponse();
                    }
                    else
                    {
                        response = new DSCCmdGetRevHeatCapacityCalibrationResponse();
                    }
                    break;
            }

            if (response != null)
            {
                // The payload is decoded into the new instance, which must also implement
                // IMercuryCalibration or the cast throws InvalidCastException.
                MercuryInstrumentItemBinaryReader.ReadFromBinary(response, reader);
                InstrumentResponse = (IMercuryCalibration)response;
            }

            // IsMultiSample follows the same flag used to pick the class above.
            IsMultiSample = isMultiSample;
        }

        #endregion I/O

        /// <summary>
        /// copy operation
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Holds the lock on this object's Key while the copy is built.
            lock (Key)
            {
                DscCalData copy = new DscCalData();
                copy.CopyFrom(this);
                return copy;
            }
        }

        /// <summary>
        /// Copies properties from passed object
        /// </summary>
        /// <param name="o">object to copy from</param>
        public override void CopyFrom(object o)
        {
            // Runs under the same Key lock as Clone.
            lock (Key)
            {
                // Base content is copied first, then o is checked for null and for being a
                // DscCalData before the fields of this class are read.
                base.CopyFrom(o);

                CheckParameter.ForNull(o, null);

                var copyCalData = o as DscCalData;
                CheckParameter.ForAsFailure(copyCalData, null);

                // Assigning through the properties raises a change notification for each of the
                // four copied values.
                IsMultiSample = copyCalData.IsMultiSample;
                LidType = copyCalData.LidType;
                CoolerType = copyCalData.CoolerType;
                SelectedHeatFlowType = copyCalData.SelectedHeatFlowType;
            }
        }
    }
}
