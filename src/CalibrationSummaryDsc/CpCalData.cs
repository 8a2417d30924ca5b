/*
 * Turns a heat-capacity calibration analysis file into calibration data for the instrument, and
 * lets that data be cloned and binary-serialized. The main constructor reads the first result
 * set's matrix row by row into a heat-capacity table. It picks one of four response types by
 * whether the calibration is DirectCp and whether the instrument is multi-sample. It then records
 * the GUIDs of the calibrations this one depends on and stamps the response with a GUID. The
 * selected standard is the only field this class declares, and Clone, CopyFrom and the
 * FastWrite/FastRead pair carry it after the base content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.General.FastSerialization;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryDSCTestService;
using CalroVex.MercuryDeviceSupport;
using CalroVex.ThermalCommon;
using CalroVex.ThermalResources.Properties;

namespace CalroVex.InstrumentTriosMercuryDSC.CalibrationSummaryDsc
{
    public class CpCalData : DscCalData, ICpCalData
    {
        /// <summary>
        /// Backing field for SelectedStandard. FastReadContent assigns it directly, so a
        /// deserialized standard raises no property-changed notification.
        /// </summary>
        private MercuryHeatCpStandard _selectedStandard;

        /// <summary>
        /// Reads SourceFiles[0] and analysisFile[0] without checks. The instrument service must be
        /// a DSCInstrument, or the casts below throw InvalidCastException.
        /// </summary>
        public CpCalData(IDSCInstrument instrumentService, ITestService testService,
                        ResultsFile analysisFile, CalibrationTypes type)
            : base(instrumentService, testService, analysisFile, type)
        {
            // The main bucket supplies the dependency calibration IDs read further down.
            ScalarBucket scalarBucket = analysisFile.ScalarPool.MainBucket;

            //Use the standard of the source file when it is a heat capacity standard
            if (SourceFiles[0].Standard is MercuryHeatCpStandard)
            {
                SelectedStandard = SourceFiles[0].Standard as MercuryHeatCpStandard;
            }
            else
            {
                SelectedStandard = null;
            }

            // Stays Guid.Empty unless the procedureGUID metadata parses to a non-empty GUID.
            Guid instrumentResponseGUID;

            //build the instrument response
            if (type == CalibrationTypes.DirectCp)                   
            {
                // Only the multi-sample branches set IsMultiSample; the single-sample branches
                // leave whatever the base constructor set.
                if (((DSCInstrument)instrumentService).IsMultiSample)
                {
                    // Direct multi-sample response: one table row per matrix point, holding the
                    // temperature and three per-sample factors.
                    DSCCmdGetMultiSampleHeatCapacityCalibrationResponse response = new DSCCmdGetMultiSampleHeatCapacityCalibrationResponse();
                    List<MultiSampleHeatCapacityValues> valueList = new List<MultiSampleHeatCapacityValues>();
                    ResultsMatrix aMatrix = analysisFile[0].Matrix;
                    for (int jr = 0; jr < aMatrix.PointCount; jr++)
                    {
                        // Factors for samples the procedure does not use stay 1.0. For example,
                        // with only sample A in use and factor A reading 1.02, the row becomes
                        // (temp, 1.02, 1.0, 1.0).
                        double sample1pCp = 1.0;
                        double sample2pCp = 1.0;
                        double sample3pCp = 1.0;
                        double temp = aMatrix.GetDouble(VariableConstants.Temperature, jr);
                        if (((IDscProcedure)SourceFiles[0].Procedure).UseSampleA)
                        {
                            sample1pCp = aMatrix.GetDouble(MultiSampleVariableConstants.HeatCapacityCalFactorA, jr);
                        }
                        if (((IDscProcedure)SourceFiles[0].Procedure).UseSampleB)
                        {
                            sample2pCp = aMatrix.GetDouble(MultiSampleVariableConstants.HeatCapacityCalFactorB, jr);
                        }
                        if (((IDscProcedure)SourceFiles[0].Procedure).UseSampleC)
                        {
                            sample3pCp = aMatrix.GetDouble(MultiSampleVariableConstants.HeatCapacityCalFactorC, jr);
                        }
                        // Values are narrowed from double to float for the instrument table, so
                        // precision beyond float is dropped.
                        valueList.Add(new MultiSampleHeatCapacityValues((float)temp, (float)sample1pCp, (float)sample2pCp, (float)sample3pCp));
                    }
                    response.HeatCapacityTable = valueList;
                    // The row count is kept equal to the table length, so an empty matrix yields
                    // zero rows.
                    response.HeatCapacityTableRows = valueList.Count;
                    InstrumentResponse = response;
                    IsMultiSample = true;
                }
                else
                {
                    DSCCmdGetHeatCapacityCalibrationResponse response = new DSCCmdGetHeatCapacityCalibrationResponse();
                    List<HeatCapacityValues> valueList = new List<HeatCapacityValues>();
                    ResultsMatrix aMatrix = analysisFile[0].Matrix;
                    for (int jr = 0; jr < aMatrix.PointCount; jr++)
                    {
                        // The single-sample direct table is keyed by the sample pan temperature
                        // column. The reversing single-sample table below is keyed by the
                        // Temperature column instead.
                        double sp = aMatrix.GetDouble(ThermalVariableConstants.SamplePanTC, jr);
                        double val = aMatrix.GetDouble(ThermalVariableConstants.HeatCapacityCalFactor, jr);
                        valueList.Add(new HeatCapacityValues((float)sp, (float)val));
                    }
                    response.HeatCapacityTable = valueList;
                    response.HeatCapacityTableRows = valueList.Count;
                    InstrumentResponse = response;
                }
            }
            else
            {
                if (((DSCInstrument)instrumentService).IsMultiSample)
                {
                    // Uses the same row building as the direct multi-sample branch, but stores it
                    // in the reversing response type.
                    DSCCmdGetMultiSampleRevHeatCapacityCalibrationResponse response = new DSCCmdGetMultiSampleRevHeatCapacityCalibrationResponse();
                    List<MultiSampleHeatCapacityValues> valueList = new List<MultiSampleHeatCapacityValues>();
                    ResultsMatrix aMatrix = analysisFile[0].Matrix;
                    for (int jr = 0; jr < aMatrix.PointCount; jr++)
                    {
                        double sample1pCp = 1.0;
                        double sample2pCp = 1.0;
                        double sample3pCp = 1.0;
                        double temp = aMatrix.GetDouble(VariableConstants.Temperature, jr);
                        if (((IDscProcedure)SourceFiles[0].Procedure).UseSampleA)
                        {
                            sample1pCp = aMatrix.GetDouble(MultiSampleVariableConstants.HeatCapacityCalFactorA, jr);
                        }
                        if (((IDscProcedure)SourceFiles[0].Procedure).UseSampleB)
                        {
                            sample2pCp = aMatrix.GetDouble(MultiSampleVariableConstants.HeatCapacityCalFactorB, jr);
                        }
                        if (((IDscProcedure)SourceFiles[0].Procedure).UseSampleC)
                        {
                            sample3pCp = aMatrix.GetDouble(MultiSampleVariableConstants.HeatCapacityCalFactorC, jr);
                        }
                        valueList.Add(new MultiSampleHeatCapacityValues((float)temp, (float)sample1pCp, (float)sample2pCp, (float)sample3pCp));
                    }
                    response.HeatCapacityTable = valueList;
                    response.HeatCapacityTableRows = valueList.Count;
                    InstrumentResponse = response;
                    IsMultiSample = true;
                }
                else
                {
                    DSCCmdGetRevHeatCapacityCalibrationResponse response = new DSCCmdGetRevHeatCapacityCalibrationResponse();
                    List<HeatCapacityValues> valueList = new List<HeatCapacityValues>();
                    ResultsMatrix aMatrix = analysisFile[0].Matrix;
                    for (int jr = 0; jr < aMatrix.PointCount; jr++)
                    {
                        double temp = aMatrix.GetDouble(VariableConstants.Temperature, jr);
                        double val = aMatrix.GetDouble(ThermalVariableConstants.HeatCapacityCalFactor, jr);
                        valueList.Add(new HeatCapacityValues((float)temp, (float)val));
                    }
                    // The reversing single-sample response holds its table under the
                    // RevHeatCapacityTable names rather than HeatCapacityTable.
                    response.RevHeatCapacityTable = valueList;
                    response.RevHeatCapacityTableRows = valueList.Count;
                    InstrumentResponse = response;
                }
            }

            //fill in the dependencies
            if (type == CalibrationTypes.DirectCp)
            {
                // Each ID is parsed with new Guid(string), which throws if the scalar text is not
                // a valid GUID.
                Dependencies = new Dictionary<CalibrationTypes, Guid>()
                {
                    {CalibrationTypes.TZero, new Guid(scalarBucket[ThermalScalarIds.TZereoCalId].GetString())},
                    {CalibrationTypes.TempTransform, new Guid(scalarBucket[ThermalScalarIds.TempCalId].GetString())},
                    {CalibrationTypes.KCell, new Guid(scalarBucket[ThermalScalarIds.KCellCalId].GetString())}
                };
            }
            else
            {
                // Dependencies are added in this order: TZero or T1, then TempTransform, then
                // KCell.
                Dependencies = new Dictionary<CalibrationTypes, Guid>();
                // T1 heat flow depends on the T1 calibration instead of Tzero. Both read the
                // same scalar id.
                if (SelectedHeatFlowType != MercuryHeatFlowType.T1)
                {
                    Dependencies.Add(CalibrationTypes.TZero, new Guid(scalarBucket[ThermalScalarIds.TZereoCalId].GetString()));
                }
                else
                {
                    Dependencies.Add(CalibrationTypes.T1, new Guid(scalarBucket[ThermalScalarIds.TZereoCalId].GetString()));
                }
                Dependencies.Add(CalibrationTypes.TempTransform, new Guid(scalarBucket[ThermalScalarIds.TempCalId].GetString()));
                Dependencies.Add(CalibrationTypes.KCell, new Guid(scalarBucket[ThermalScalarIds.KCellCalId].GetString()));
            }

            instrumentResponseGUID = Guid.Empty;
            if (analysisFile.Metadata.ContainsKey("procedureGUID"))
            {
                // When the parse fails, TryParse leaves Guid.Empty, so the fallback below produces
                // a fresh GUID.
                Guid.TryParse(analysisFile.Metadata["procedureGUID"], out instrumentResponseGUID);
            }
            // For example, metadata holding a valid non-empty GUID is reused as it is. A missing
            // key, unparsable text or an empty GUID gives Guid.NewGuid() instead.
            InstrumentResponse.GUID = (instrumentResponseGUID != Guid.Empty) ? instrumentResponseGUID : Guid.NewGuid();
        }

        /// <summary>
        /// Leaves SelectedStandard null, unlike the constructor that takes an instrument response.
        /// </summary>
        public CpCalData(IDSCInstrument instrumentService, ITestService testService)
            : base(instrumentService, testService)
        {
        }

        /// <summary>
        /// The standard is set to the Unknown placeholder instead of being left null.
        /// </summary>
        public CpCalData(IDSCInstrument theMercuryInstrument, IMercuryCalibration instrumentResponse)
            : base(theMercuryInstrument, instrumentResponse)
        {
            SelectedStandard = UnknownStandard();
        }

        /// <summary>
        /// Parameterless form that Clone uses before CopyFrom fills the object.
        /// </summary>
        public CpCalData()
        {
        }

        /// <summary>
        /// The placeholder standard: Unknown, with zero values and an empty table.
        /// </summary>
        private static MercuryHeatCpStandard UnknownStandard()
        {
            return new MercuryHeatCpStandard(DefaultStandardsEnum.Unknown, Resources.Unknown, 0, 0, new Dictionary<float, float>());
        }

        /// <summary>
        /// Each assignment raises a SelectedStandard change notification, even when the value is
        /// unchanged.
        /// </summary>
        public MercuryHeatCpStandard SelectedStandard
        {
            get
            {
                return _selectedStandard;
            }
            set
            {
                _selectedStandard = value;
                RaisePropertyChanged("SelectedStandard");
            }
        }

        /// <summary>
        /// Holds Key while it creates an empty instance and copies into it, so the copy reads this
        /// object's state within one lock.
        /// </summary>
        public override object Clone()
        {
            lock (Key)
            {
                var newCpCalData = new CpCalData();
                newCpCalData.CopyFrom(this);
                return newCpCalData;
            }
        }

        /// <summary>
        /// Base fields are copied first. The argument must be a non-null CpCalData, which is
        /// checked through CheckParameter.
        /// </summary>
        public override void CopyFrom(object o)
        {
            lock (Key)
            {
                base.CopyFrom(o);
                CheckParameter.ForNull(o, null);

                var other = o as CpCalData;
                CheckParameter.ForAsFailure(other);

                // The standard is deep-copied so the clone does not share it with the source; a
                // null standard stays null.
                SelectedStandard = (MercuryHeatCpStandard)other.SelectedStandard?.Clone();
            }
        }

        #region FastSerialization

        /// <summary>
        /// Type tag passed to both serialization helpers to identify this record. FastWrite and
        /// FastRead use the same value.
        /// </summary>
        private short ObjectTypeId
        {
            get { return 13577; } /// CpCalData
        }

        /// <summary>
        /// Format version passed to both helpers together with ObjectTypeId.
        /// </summary>
        private byte Version
        {
            get { return 1; }
        }

        /// <summary>
        /// PreWrite and PostWrite frame the content that FastWriteContent writes between them.
        /// </summary>
        public override void FastWrite(BinaryWriter writer, object o)
        {
            FastSerializationWriteHelper2 help;

            help = new FastSerializationWriteHelper2(ObjectTypeId, Version, writer);

            help.PreWrite();
            FastWriteContent(writer, o);
            help.PostWrite();
        }

        /// <summary>
        /// Content is read only when PreRead succeeds, and the returned flag reports that. On
        /// failure, this method changes nothing in the object.
        /// </summary>
        public override bool FastRead(BinaryReader reader, IFastSerializationLog log, object o)
        {
            FastSerializationReadHelper2 help;
            bool result;

            help = new FastSerializationReadHelper2(ObjectTypeId, Version, reader, log, this);

            byte readVersion;
            int dataSize;
            result = help.PreRead(out readVersion, out dataSize);

            if (result)
            {
                FastReadContent(reader, log, readVersion, o);
                help.PostRead();
            }

            return result;
        }

        private void FastWriteContent(BinaryWriter writer, object o)
        {
            // Layout is the base content followed by the standard. FastReadContent must read in
            // this same order. Without a standard, the Unknown placeholder is written in its place.
            base.FastWrite(writer, null);
            (SelectedStandard ?? UnknownStandard()).WriteToBinary(writer, 0);
        }
        
        /// <summary>
        /// Always reads a standard back. An object written with a null standard therefore returns
        /// holding the Unknown placeholder rather than null.
        /// </summary>
        private void FastReadContent(BinaryReader reader, IFastSerializationLog log, 
                byte thisVersion, object o)
        {
            //discard the version since it is the same as this
            base.FastRead(reader, log, o);
            // A fresh standard is filled from the stream rather than the current one being reused,
            // so any standard held before is replaced.
            MercuryHeatCpStandard standards = new MercuryHeatCpStandard();
            standards.ReadFromBinary(reader, 0);
            _selectedStandard = standards;
        }
        #endregion FastSerialization


    }
}
