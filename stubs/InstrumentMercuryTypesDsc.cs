// Stand-in for the DSC command/reply type library (CalroVex.InstrumentMercuryTypesDsc and sub-namespaces): the
// DSC GET command ids (GET record substatus), extended signal lists, the DSC set/get-procedure commands with their
// setup section, the cortex and front-end processor GET replies (calibrations, heat-flow type, cell, cooler, lid...)
// and the front-end processor segments. Binary forms follow CalroVex.MercuryDeviceSupport.MercuryInstrumentItem.
using System;
using System.Collections.Generic;
using CalroVex.InstrumentMercury;
using CalroVex.InstrumentMercuryTypes;
using CalroVex.InstrumentMercuryTypes.Segments;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryDeviceSupport;

namespace CalroVex.InstrumentMercuryTypesDsc
{
    /// <summary>DSC GET command ids (the substatus of the GET record carrying the reply).</summary>
    public enum TA_DSC_CMD_EXTID : uint
    {
        GET_PROCEDURE = 0x1000000,
        GET_TZERO_CALIBRATION = 0x1000002,
        GET_TEMPERATURE_CALIBRATION = 0x1000003,
        GET_KCELL_CALIBRATION = 0x1000004,
        GET_HEAT_CAPACITY_CALIBRATION = 0x1000005,
        GET_HEAT_CAPACITY_REV_CALIBRATION = 0x1000006,
        GET_EXO_DIRECTION = 0x1000007,
        GET_LID_TYPE = 0x1000008,
        GET_LEAVE_COOLER_ON_BETWEEN_RUNS = 0x1000009,
        GET_HEATFLOW = 0x100000A,
        GET_SECONDARY_PURGE = 0x100000B,
        GET_LICENSED_HEATFLOW = 0x100000C,
        GET_T1_CALIBRATION = 0x100000D,
        GET_MULTI_TZERO = 0x100000E,
        GET_MULTI_TEMP_CAL = 0x100000F,
        GET_MULTI_KCELL = 0x1000010,
        GET_CP_MULTI_CAL = 0x1000011,
        GET_REV_CP_MULTI_CAL = 0x1000012,
        GDM_GET_SAMPLE_FLOW_SETTING = 0x1000013,
        FEP_GET_COOLER_TYPE = 0x1010000,
        FEP_GET_CELL_INFO = 0x1010001,
        FEP_GET_FW_REV = 0x1010002,
        FEP_GET_ECAL = 0x1010003
    }

    /// <summary>Further DSC command ids.</summary>
    public enum DSCCommandIds : uint
    {
        GET_T1_CORRECTION_METHOD = 0x1000020
    }

    /// <summary>Signals the instrument adds to the extended signal list, by heat-flow type and modulation.</summary>
    public static class SignalLists
    {
        public static List<int> ExtendedT1Signals => Ids(DSCSignalIds.KEY_HEATFLOWT1, DSCSignalIds.KEY_HEATFLOWT1FILT,
            DSCSignalIds.KEY_HEATFLOWT1UNC, DSCSignalIds.KEY_DELTA_T1_C, DSCSignalIds.KEY_DELTA_T1_UV);

        public static List<int> ExtendedT4Signals => Ids(DSCSignalIds.KEY_HEATFLOW_T4, DSCSignalIds.KEY_HEATFLOWT4FILT,
            DSCSignalIds.KEY_HEATFLOWT4UNC, DSCSignalIds.KEY_DELTAT0UV);

        public static List<int> ExtendedT4PSignals => Ids(DSCSignalIds.KEY_HEATFLOW_T4P, DSCSignalIds.KEY_HEAT_FLOW_T4P_FILT,
            DSCSignalIds.KEY_HEATFLOWT4P_UNC, DSCSignalIds.KEY_DELTAT0UV, DSCSignalIds.KEY_REFPAN_TCRATE);

        public static List<int> ModulatedExtendedSignals => Ids(DSCSignalIds.KEY_AMPLITUDE_MDSC, DSCSignalIds.KEY_PHASE_MDSC,
            DSCSignalIds.KEY_HEATCAPMDSC, DSCSignalIds.KEY_MDSCMODAMP, DSCSignalIds.KEY_TEMP_AMPLITUDE_MDSC,
            DSCSignalIds.KEY_UNDERLYING_HEATING_RATE);

        public static List<int> MsModulatedExtendedSignals => Ids(DSCSignalIds.KEY_AMPLITUDE_MDSC_SAMPLE,
            DSCSignalIds.KEY_PHASE_MDSC_SAMPLE, DSCSignalIds.KEY_AMPLITUDE_MDSC_REFERENCE, DSCSignalIds.KEY_PHASE_MDSC_REFERENCE);

        private static List<int> Ids(params DSCSignalIds[] ids) => new List<int>(Array.ConvertAll(ids, x => (int)x));
    }
}

namespace CalroVex.InstrumentMercuryTypesDsc.Actions.Commands
{
    /// <summary>Purge gas flow setting of the gas delivery module (mL/min).</summary>
    public class DSCCmdGDMGetSampleFlowSetting : MercuryResponse
    {
        public float FlowRatemLmin { get; set; }
    }
}

namespace CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX
{
    using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.FEP.Segments;

    public enum MercuryExothermDirectionEnum { EXOTHERM_UP = 0, EXOTHERM_DOWN }

    public enum MercuryLeaveCoolerOnBetweenRunsEnum { LEAVE_COOLER_ON_BETWEEN_RUNS_OFF = 0, LEAVE_COOLER_ON_BETWEEN_RUNS_ON }

    public enum MercurySecondaryPurgeWhenLidOpenEnum { PURGE_ON_WHEN_LID_IS_OPEN_OFF = 0, PURGE_ON_WHEN_LID_IS_OPEN_ON }

    public enum T1CorrectionMode { LINEAR = 0, QUADRATIC }

    /// <summary>Setup section of the DSC procedure: identity, masses (mg), pans and load/unload limits (°C).</summary>
    public class DSCSetupSectionData
    {
        public Guid ProcedureID { get; set; }
        public float SampleSize { get; set; }
        public float SamplePanMass { get; set; }
        public float ReferenceSize { get; set; }
        public float ReferencePanMass { get; set; }
        public uint SamplePanNumberToLoad { get; set; }
        public uint ReferencePanNumberToLoad { get; set; }
        public MercuryPanType MercuryPanType { get; set; }
        public float MaxUnloadTemperature { get; set; }
        public float MinUnloadTemperature { get; set; }
        public float MaxLoadTemperature { get; set; }
        public float MinLoadTemperature { get; set; }
        public DSCCmdSetProcedureAction.CoolerEndOfRun FillCoolerAtEndOfRun { get; set; }
    }

    /// <summary>The DSC set-procedure command (also the GET_PROCEDURE reply, same binary form).</summary>
    public class DSCCmdSetProcedureAction : MercuryProcedure
    {
        public enum CoolerEndOfRun { CoolerNone = 0, CoolerFill }

        /// <param name="isReply">true when the object receives a GET reply; the layout is the same either way.</param>
        public DSCCmdSetProcedureAction(bool isReply) : base(new DSCSetupSectionData())
        {
            SegmentFactory = new DSCDeviceSegmentFactory();
        }

        public DSCSetupSectionData Setup => (DSCSetupSectionData)SetupSection;

        public override Guid ProcedureGuid => Setup.ProcedureID;
    }

    /// <summary>The GET_PROCEDURE reply: the procedure the instrument is running.</summary>
    public class DSCCmdGetProcedureAction : DSCCmdSetProcedureAction
    {
        public DSCCmdGetProcedureAction(bool isReply) : base(isReply)
        {
        }
    }

    public class DSCCmdGetHeatFlowTypeResponse : MercuryResponse
    {
        public MercuryHeatFlowType HeatFlowType { get; set; }
    }

    public class DSCCmdGetExothermDownResponse : MercuryResponse
    {
        public MercuryExothermDirectionEnum ExothermDirection { get; set; }
    }

    public class DSCCmdGetPanResistanceFactorResponse : MercuryResponse
    {
        public bool IsApplied { get; set; }
    }

    public class DSCCmdGetInterpanFactorResponse : MercuryResponse
    {
        public bool IsApplied { get; set; }
    }

    public class DSCCmdGetLidTypeResponse : MercuryResponse
    {
        public MercuryLidTypeEnum LidType { get; set; }
    }

    public class DSCCmdGetLeaveCoolerOnBetweenRunsResponse : MercuryResponse
    {
        public MercuryLeaveCoolerOnBetweenRunsEnum LeaveCoolerOnBetweenRuns { get; set; }
    }

    public class DSCCmdGetSecondaryPurgeOnWhenLidIsOpenResponse : MercuryResponse
    {
        public MercurySecondaryPurgeWhenLidOpenEnum SecondaryPurgeWhenLidOpen { get; set; }
    }

    public class DSCCmdGetT1CorrectionMethodResponse : MercuryResponse
    {
        public T1CorrectionMode Mode { get; set; }
    }

    /// <summary>T1 calibration: ΔT correction line (and optional quadratic) from the initial temperature on.</summary>
    public class DSCCmdGetT1CalibrationResponse : MercuryCalibrationResponse
    {
        public override CalibrationTypes CalibrationType => CalibrationTypes.T1;
        public float Slope { get; set; }
        public float Offset { get; set; }
        public float InitTemp { get; set; }
        public float QuadraticA { get; set; }
        public float QuadraticB { get; set; }
        public float QuadraticC { get; set; }
    }

    /// <summary>One row of the T-zero coefficient table (thermal resistances and capacitances at a temperature).</summary>
    public class TzeroCoefficients
    {
        public float Temp { get; set; }
        public float Rr { get; set; }
        public float Rs { get; set; }
        public float Cr { get; set; }
        public float Cs { get; set; }
    }

    /// <summary>T-zero calibration: ΔT and ΔT0 offsets/slopes (µV) and the coefficient table.</summary>
    public class DSCCmdGetTZeroCalibrationResponse : MercuryCalibrationResponse
    {
        public override CalibrationTypes CalibrationType => CalibrationTypes.TZero;
        public float DeltaTuVSlope { get; set; }
        public float DeltaTuVOffset { get; set; }
        public float DeltaTuVInitialTemperature { get; set; }
        public float DeltaT0uVSlope { get; set; }
        public float DeltaT0uVOffset { get; set; }
        public float DeltaT0uVInitialTemperature { get; set; }
        public int NumberOfCalibrationPoint { get; set; }
        public List<TzeroCoefficients> TZeroCoefficientsTable { get; private set; } = new List<TzeroCoefficients>();

        public void SetTzeroCoefficientsTable(List<TzeroCoefficients> table) => TZeroCoefficientsTable = table;
    }

    /// <summary>ΔT0 line of one sensor of a multi-sample cell.</summary>
    public class TZeroMultiDeltaT0
    {
        public float Slope { get; set; }
        public float Offset { get; set; }
        public float InitialTemp { get; set; }
    }

    /// <summary>One row of the multi-sample T-zero coefficient table (reference R, samples A, B, C).</summary>
    public class TZeroMultiCoefficients
    {
        public float Temp { get; set; }
        public float RrR { get; set; }
        public float CrR { get; set; }
        public float RsA { get; set; }
        public float CsA { get; set; }
        public float RsB { get; set; }
        public float CsB { get; set; }
        public float RsC { get; set; }
        public float CsC { get; set; }
    }

    public class DSCCmdGetMultiTZeroResponse : MercuryCalibrationResponse
    {
        public override CalibrationTypes CalibrationType => CalibrationTypes.TZero;
        public TZeroMultiDeltaT0 DeltaT0uVR { get; private set; } = new TZeroMultiDeltaT0();
        public TZeroMultiDeltaT0 DeltaT0uVA { get; private set; } = new TZeroMultiDeltaT0();
        public TZeroMultiDeltaT0 DeltaT0uVB { get; private set; } = new TZeroMultiDeltaT0();
        public TZeroMultiDeltaT0 DeltaT0uVC { get; private set; } = new TZeroMultiDeltaT0();
        public int NumberOfCalibrationPoint { get; set; }
        public List<TZeroMultiCoefficients> TZeroCoefficientsTable { get; private set; } = new List<TZeroMultiCoefficients>();

        public void SetTzeroCoefficientsTable(List<TZeroMultiCoefficients> table) => TZeroCoefficientsTable = table;
    }

    /// <summary>One point of the temperature calibration: measured onset and the standard's known temperature.</summary>
    public class DSCTemperatureOffsetTable
    {
        public float Measured { get; set; }
        public float Correct { get; set; }
    }

    /// <summary>Temperature calibration table (the single- and multi-sample replies share this form).</summary>
    public abstract class DSCTemperatureCalibrationResponseBase : MercuryCalibrationResponse
    {
        public override CalibrationTypes CalibrationType => CalibrationTypes.TempTransform;
        public uint NumberOfPoints { get; set; }
        public List<DSCTemperatureOffsetTable> TemperatureTableList { get; set; } = new List<DSCTemperatureOffsetTable>();
    }

    public class DSCCmdGetTemperatureCalibrationResponse : DSCTemperatureCalibrationResponseBase
    {
        public DSCCmdGetTemperatureCalibrationResponse()
        {
        }

        /// <param name="createTables">asks for the tables to exist; here they always do.</param>
        public DSCCmdGetTemperatureCalibrationResponse(bool createTables)
        {
        }
    }

    public class DSCCmdGetMultiTemperatureCalibrationResponse : DSCTemperatureCalibrationResponseBase
    {
        public DSCCmdGetMultiTemperatureCalibrationResponse()
        {
        }

        public DSCCmdGetMultiTemperatureCalibrationResponse(bool createTables)
        {
        }
    }

    /// <summary>Cell constants (1 = not applied) and onset slopes (W/°C) per heat-flow type, at a known melt temperature.</summary>
    public class KCellEntry
    {
        public float KCellT4P { get; set; } = 1;
        public float KCellT4 { get; set; } = 1;
        public float KCellT1 { get; set; } = 1;
        public float KnownMeltTemp { get; set; }
        public float OnsetSlopeT4P { get; set; }
        public float OnsetSlopeT4 { get; set; }
        public float OnsetSlopeT1 { get; set; }
    }

    /// <summary>A further cell-constant point (one per standard).</summary>
    public class KCellPoint
    {
        public float KcellT4P { get; set; } = 1;
        public float KcellT4 { get; set; } = 1;
        public float KcellT1 { get; set; } = 1;
        public float KnownMeltTemp { get; set; }
        public float OnsetSlopeT4P { get; set; }
        public float OnsetSlopeT4 { get; set; }
        public float OnsetSlopeT1 { get; set; }
    }

    /// <summary>Cell-constant calibration (the single- and multi-sample replies share this form).</summary>
    public abstract class DSCCellConstantCalibrationResponseBase : MercuryCalibrationResponse
    {
        public override CalibrationTypes CalibrationType => CalibrationTypes.KCell;
        public KCellEntry KcellEntry { get; private set; } = new KCellEntry();
        public List<KCellPoint> AdditionalEntries { get; set; } = new List<KCellPoint>();
    }

    public class DSCCmdGetCellConstantCalibrationResponse : DSCCellConstantCalibrationResponseBase
    {
        public DSCCmdGetCellConstantCalibrationResponse()
        {
        }

        /// <param name="createTables">asks for the entries to exist; here they always do.</param>
        public DSCCmdGetCellConstantCalibrationResponse(bool createTables)
        {
        }
    }

    public class DSCCmdGetMultiCellConstantCalibrationResponse : DSCCellConstantCalibrationResponseBase
    {
        public DSCCmdGetMultiCellConstantCalibrationResponse()
        {
        }

        public DSCCmdGetMultiCellConstantCalibrationResponse(bool createTables)
        {
        }
    }

    /// <summary>Heat-capacity calibration factor at a temperature.</summary>
    public class HeatCapacityValues
    {
        private HeatCapacityValues()
        {
        }

        public HeatCapacityValues(float temp, float cp)
        {
            Temp = temp;
            Cp = cp;
        }

        public float Temp { get; set; }
        public float Cp { get; set; }
    }

    /// <summary>Heat-capacity calibration factors of the three sample positions at a temperature.</summary>
    public class MultiSampleHeatCapacityValues
    {
        private MultiSampleHeatCapacityValues()
        {
        }

        public MultiSampleHeatCapacityValues(float temp, float cpA, float cpB, float cpC)
        {
            Temp = temp;
            CpA = cpA;
            CpB = cpB;
            CpC = cpC;
        }

        public float Temp { get; set; }
        public float CpA { get; set; }
        public float CpB { get; set; }
        public float CpC { get; set; }
    }

    public class DSCCmdGetHeatCapacityCalibrationResponse : MercuryCalibrationResponse
    {
        public override CalibrationTypes CalibrationType => CalibrationTypes.DirectCp;
        public int HeatCapacityTableRows { get; set; }
        public List<HeatCapacityValues> HeatCapacityTable { get; set; } = new List<HeatCapacityValues>();
    }

    public class DSCCmdGetRevHeatCapacityCalibrationResponse : MercuryCalibrationResponse
    {
        public override CalibrationTypes CalibrationType => CalibrationTypes.RevCp;
        public int RevHeatCapacityTableRows { get; set; }
        public List<HeatCapacityValues> RevHeatCapacityTable { get; set; } = new List<HeatCapacityValues>();
    }

    public class DSCCmdGetMultiSampleHeatCapacityCalibrationResponse : MercuryCalibrationResponse
    {
        public override CalibrationTypes CalibrationType => CalibrationTypes.DirectCp;
        public int HeatCapacityTableRows { get; set; }
        public List<MultiSampleHeatCapacityValues> HeatCapacityTable { get; set; } = new List<MultiSampleHeatCapacityValues>();
    }

    public class DSCCmdGetMultiSampleRevHeatCapacityCalibrationResponse : MercuryCalibrationResponse
    {
        public override CalibrationTypes CalibrationType => CalibrationTypes.RevCp;
        public int HeatCapacityTableRows { get; set; }
        public List<MultiSampleHeatCapacityValues> HeatCapacityTable { get; set; } = new List<MultiSampleHeatCapacityValues>();
    }
}

namespace CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.FEP
{
    public enum CellTypes { TA_UNKNOWN = 0, TA_TZERO, CC25 }

    public class DSCCmdGetFEPCoolerTypeResponse : MercuryResponse
    {
        public MercuryCoolerTypeEnum CoolerType { get; set; }
    }

    public class DSCCmdGetFEPCellInfoResponse : MercuryResponse
    {
        public string CellSerialNumber { get; set; }
        public CellTypes CellType { get; set; }
    }

    public class DSCCmdGetFEPFWRevResponse : MercuryResponse
    {
        public int Rev { get; set; }
    }

    /// <summary>Electronic calibration of the front-end processor (factory biases and slopes).</summary>
    public class DSCCmdGetFEPEcalResponse : MercuryResponse
    {
        public Guid GUID { get; set; }
        public float T0Bias { get; set; }
        public float HeaterBias { get; set; }
        public float FlangeBias { get; set; }
        public float DeltaTBias { get; set; }
        public float DeltaTSlope { get; set; } = 1;
        public float DeltaT0Bias { get; set; }
        public float DeltaT0Slope { get; set; } = 1;
        public float PressureBias { get; set; }
    }
}

namespace CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.FEP.Segments
{
    /// <summary>Segment factory of the device itself: generic Mercury segments plus the FEP segments.</summary>
    internal class DSCDeviceSegmentFactory : MercuryInstrumentItemSegmentFactory
    {
        public override InstrumentItemSegment CreateSegmentForId(uint id)
        {
            switch (id)
            {
                case 0x01030000: return new DSCCmdFEPIsothermalSegment();
                case 0x01030001: return new DSCCmdFEPEquilibrateSegment();
                case 0x01030002: return new DSCCmdFEPRampSegment();
                case 0x01030003: return new DSCCmdFEPInitialTemperatureSegment();
                case 0x01030004: return new DSCCmdFEPJumpSegment();
                case 0x01030005: return new DSCCmdFEPModulateTemperatureSegment();
                case 0x01030006: return new DSCCmdFEPStepSegment();
                case 0x01030007: return new DSCCmdFEPIncrementSegment();
                default: return base.CreateSegmentForId(id);
            }
        }
    }

    public class DSCCmdFEPIsothermalSegment : MercuryIsothermalSegment
    {
        public override uint Id => 0x01030000;
    }

    public class DSCCmdFEPEquilibrateSegment : MercuryEquilibrateSegment
    {
        public override uint Id => 0x01030001;
    }

    public class DSCCmdFEPRampSegment : MercuryRampSegment
    {
        public override uint Id => 0x01030002;
    }

    /// <summary>Start the procedure at a temperature (°C).</summary>
    public class DSCCmdFEPInitialTemperatureSegment : InstrumentItemSegment
    {
        public override uint Id => 0x01030003;

        public double InitialTemperature { get; set; }

        protected internal override void DescribeData(IList<double> timeSeconds, IList<double> temperatures)
        {
            if (temperatures.Count > 0)
                InitialTemperature = temperatures[0];
        }
    }

    /// <summary>Jump to a temperature (°C) at the furnace's fastest rate.</summary>
    public class DSCCmdFEPJumpSegment : InstrumentItemSegment
    {
        public override uint Id => 0x01030004;

        public double Temperature { get; set; }

        protected internal override void DescribeData(IList<double> timeSeconds, IList<double> temperatures)
        {
            if (temperatures.Count > 0)
                Temperature = temperatures[temperatures.Count - 1];
        }
    }

    /// <summary>Modulate the temperature: amplitude (°C) and period (s).</summary>
    public class DSCCmdFEPModulateTemperatureSegment : InstrumentItemSegment
    {
        public override uint Id => 0x01030005;

        public double Amplitude { get; set; }

        public double Period { get; set; }

        protected internal override void DescribeData(IList<double> timeSeconds, IList<double> temperatures)
        {
            if (temperatures.Count > 0)
                Amplitude = (System.Linq.Enumerable.Max(temperatures) - System.Linq.Enumerable.Min(temperatures)) / 2;
        }
    }

    /// <summary>Temperature step (°C) followed by an isothermal time (min).</summary>
    public class DSCCmdFEPStepSegment : InstrumentItemSegment
    {
        public override uint Id => 0x01030006;

        public double Step { get; set; }

        public double Time { get; set; }

        protected internal override void DescribeData(IList<double> timeSeconds, IList<double> temperatures)
        {
            if (temperatures.Count > 1)
                Step = temperatures[temperatures.Count - 1] - temperatures[0];
            if (timeSeconds.Count > 1)
                Time = (timeSeconds[timeSeconds.Count - 1] - timeSeconds[0]) / 60.0;
        }
    }

    /// <summary>Increment the set temperature (°C).</summary>
    public class DSCCmdFEPIncrementSegment : InstrumentItemSegment
    {
        public override uint Id => 0x01030007;

        public double Increment { get; set; }

        protected internal override void DescribeData(IList<double> timeSeconds, IList<double> temperatures)
        {
            if (temperatures.Count > 1)
                Increment = temperatures[temperatures.Count - 1] - temperatures[0];
        }
    }
}
