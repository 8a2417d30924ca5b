// Stand-in for the host's instrument support library (CalroVex.InstrumentSupport, .TrayAndPans): the enums shared by
// the instrument layer, the instrument/procedure/calibration interfaces the device stand-in implements, the
// calibration standards (with their binary round trip) and the thermal pan.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using CalroVex.InstrumentSupport.TrayAndPans;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.Mercury.General;
using CalroVex.MercuryDeviceSupport;

namespace CalroVex.InstrumentSupport
{
    /// <summary>Heat-flow types. T1 &lt; T4 &lt; T4P &lt; T4PX (the files compare with &gt;= T4P), T4P = 3.</summary>
    public enum MercuryHeatFlowType
    {
        Unknown = 0, T1 = 1, T4 = 2, T4P = 3, T4PX = 4,
        Standard, FastStatic, FastDynamic, FastStep, Cp, Conventional, RawSample
    }

    /// <summary>Test (procedure) types.</summary>
    public enum MercuryProcedureType
    {
        Unknown = 0, INITT1, INITTZERO, MS_HEATCAP_STABILITY_EDIT, MS_HEATCAP_FAST_EDIT, MS_HEATCAP_MODULATED_EDIT,
        MS_HEATCAP_MANUAL_EDIT, TempRamp, ModulatedRamp, HeatCool, MS_METHOD, TgaBaselineFast, BaselineVerification,
        ReactionTemperatureCalibration, TGA, TempJump, ConstRate, TgaTemperatureCalibration, DscTemperatureCalibration,
        TgaBaselineIsothermal, DscBaselineFast, StabilityVerification, MeasureEnthalpy, MeasureTemperature,
        Shrinkage, KCell, SaphireTzero, TriosBaseline, TriosBaseline2, DSC_ADJUST, DSC_VERIFY, DSC_KCELL_VERIFY,
        DSC_KCELL_REVERIFY
    }

    public enum MercuryTestMode { STANDARD = 0, CALIBRATION, SPECIALTY, VERIFICATION }

    public enum MercuryTestStatus { UNDEFINED = 0, TestQueue, RunningQueue, Running, Completed, Incomplete, PriorityRepeat }

    public enum MercuryCoolerTypeEnum
    {
        Unknown = 0, None, FinedAirCooler, RCS90, RCS40, LNPCooler, QuenchCooler, RCS120, WaterCooler
    }

    public enum MercuryLidTypeEnum { Std = 0, STANDARD, HIGH_TEMP_520_MAX_RATED }

    public enum DefaultStandardsEnum
    {
        Unknown = 0, CUSTOM, Sapphire, Polystyrene, Indium, Cyclopentane, Adamantane, Mercury, Water, Tin, Lead, Zinc,
        Aluminum, TZeroConstantKCell
    }

    public enum MercuryInstrumentModels { Unknown = 0, DSC25, DSC25P, DSC25H, QSDT, DMA2980, DSC250, DSC2500, X3DSC }

    /// <summary>Instrument types. DscDtaMercury (the signal registrations) and DSC (the instrument's report) name the
    /// same DSC instrument type, so they are one value.</summary>
    public enum MercuryInstrumentTypes { Unknown = 0, DSC = 1, DscDtaMercury = DSC }

    public enum MercuryProcedureRunStatus { IDLE = 0, RUNNING, COMPLETE, STOPPED }

    public enum MercuryMoveLidState { lidUp = 0, lidDown = 1 }

    public enum MercurySolenoidState { Off = 0, On = 1 }

    public enum MercuryPanTypesEnum { Sample = 0, Reference }

    public enum MercurySensorLocation { Sample = 0, Reference }

    public enum MercuryPanType { Unknown = 0, TzeroAluminum, TzeroHermetic, Aluminum, Platinum }

    public enum MercuryNodeRole { None = 0, Qsh, Calorimeter, BufferCircuitBoard, Heater, UVLight, PressureControl }

    public enum MercurySampleGasInputState { SampleGasSource = 0, SourceOne, SourceTwo }

    public enum MercurySourceTwoGasType { N2 = 0, Air, Gas2Invalid }

    public enum InstrumentConnectionState { Disconnected = 0, Connecting, Connected }

    /// <summary>The host's plug-in interface (marker).</summary>
    public interface IInstrument
    {
    }

    /// <summary>An item of the instrument layer (procedure, preamble, epilogue).</summary>
    public interface IInstrumentItem
    {
    }

    /// <summary>A calibration as the instrument reports it (a GET reply).</summary>
    public interface IMercuryCalibration
    {
        CalibrationTypes CalibrationType { get; }
        Guid GUID { get; set; }
    }

    /// <summary>The procedure sent to the instrument (DSCCmdSetProcedureAction implements it).</summary>
    public interface IMercuryProcedure : IInstrumentItem, IEnumerable<InstrumentMercuryTypes.Segments.IMercurySegment>
    {
        Guid ProcedureGuid { get; }
        List<int> SignalSection { get; }
        MercuryProcedureType TemplateType { get; set; }
        bool IsCalibration { get; }
        object SetupSection { get; }
    }

    public interface IMercuryNode : INotifyPropertyChanged
    {
    }

    public interface IMercuryCortexNode : IMercuryNode
    {
        int CommonIDDVersion { get; }
        Dictionary<CalibrationTypes, IMercuryCalibration> Calibrations { get; }
        IMercuryCalibration GetCalibration(CalibrationTypes type);
        MercuryInstrumentModels Model { get; }
        List<int> GetExtendedSignals();
        double CurrentControlTemperature { get; }
        MercuryProcedureRunStatus ProcedureRunStatus { get; }
    }

    public interface IMercuryAutoSampler : IMercuryNode
    {
        bool IsAvailable { get; }
        bool IsInMotion { get; }
        bool IsOnline { get; }
    }

    public interface IMercuryGDMNode : IMercuryNode
    {
        MercurySolenoidState AirCool { get; set; }
    }

    public class MercuryPanTypeInfo
    {
        public MercuryPanType PanType { get; set; }
        public string UserDescription { get; set; }
    }

    /// <summary>The instrument model the plug-in talks to (DSCInstrument implements it).</summary>
    public interface IMercuryInstrument
    {
        object Log { get; set; }
        IMercuryCortexNode Cortex { get; }
        IMercuryNode FEP { get; }
        IMercuryAutoSampler AutoSampler { get; }
        IMercuryGDMNode GDM { get; }
        object Settings { get; }
        int InstrumentProtocolVersion { get; }
        MercuryInstrumentTypes GetInstrumentType { get; }
        bool IsConnected { get; }
        MercuryPanTypeInfo GetDefaultPanType();
        bool Connect();
        /// <summary>Builds the procedure that runs the test (the instrument's set-procedure command).</summary>
        IMercuryProcedure CreateProcedure(ITest test);
        /// <summary>Runs the procedure and yields the records the instrument sends.</summary>
        IEnumerable<IMercuryRecord> PlayBack(IMercuryProcedure procedure);
        /// <summary>Sends a calibration to the instrument; true when the instrument holds it afterwards.</summary>
        bool ApplyCalibration(IMercuryCalibration calibration);
    }

    /// <summary>Access rights the host hands to a plug-in.</summary>
    public class INST_ACCESS
    {
        public string userLevel = "Normal";
        public bool offline;
    }

    /// <summary>Common part of the calibration standards: the standard and the name shown to the user.</summary>
    public abstract class MercuryStandardBase : ICloneable
    {
        public DefaultStandardsEnum Standard { get; set; }
        public string UserName { get; set; } = "";

        public object Clone() => MemberwiseCloneDeep();

        protected virtual object MemberwiseCloneDeep() => MemberwiseClone();

        public override string ToString() => UserName;
    }

    /// <summary>Temperature / cell-constant standard: melting temperature (°C) and enthalpy (J/g).</summary>
    public class MercuryTemperatureKCellStandard : MercuryStandardBase
    {
        public MercuryTemperatureKCellStandard()
        {
        }

        public MercuryTemperatureKCellStandard(DefaultStandardsEnum std, string name, float temperature, float enthalpy)
        {
            Standard = std;
            UserName = name;
            DefaultTemperature = UserTemperature = temperature;
            DefaultEnthalpy = UserEnthalpy = enthalpy;
        }

        public float DefaultTemperature { get; set; }
        public float DefaultEnthalpy { get; set; }
        public float UserTemperature { get; set; }
        public float UserEnthalpy { get; set; }

        public void WriteToBinary(BinaryWriter writer, int version = 0)
        {
            writer.Write((int)Standard);
            writer.Write(UserName ?? "");
            writer.Write(DefaultTemperature);
            writer.Write(DefaultEnthalpy);
            writer.Write(UserTemperature);
            writer.Write(UserEnthalpy);
        }

        public void ReadFromBinary(BinaryReader reader, int version = 0)
        {
            Standard = (DefaultStandardsEnum)reader.ReadInt32();
            UserName = reader.ReadString();
            DefaultTemperature = reader.ReadSingle();
            DefaultEnthalpy = reader.ReadSingle();
            UserTemperature = reader.ReadSingle();
            UserEnthalpy = reader.ReadSingle();
        }
    }

    /// <summary>Heat-capacity standard: temperature (°C) to specific heat (J/(g·°C)) table with its limits.</summary>
    public class MercuryHeatCpStandard : MercuryStandardBase
    {
        public MercuryHeatCpStandard()
        {
        }

        public MercuryHeatCpStandard(DefaultStandardsEnum std, string name, double highLimit, double lowLimit,
            Dictionary<float, float> table)
        {
            Standard = std;
            UserName = name;
            HighLimit = highLimit;
            LowLimit = lowLimit;
            foreach (var p in table.OrderBy(x => x.Key))
            {
                Temps.Add(p.Key);
                CPs.Add(p.Value);
            }
        }

        public double HighLimit { get; set; }
        public double LowLimit { get; set; }
        public List<double> Temps { get; private set; } = new List<double>();
        public List<double> CPs { get; private set; } = new List<double>();

        protected override object MemberwiseCloneDeep()
        {
            var c = (MercuryHeatCpStandard)MemberwiseClone();
            c.Temps = new List<double>(Temps);
            c.CPs = new List<double>(CPs);
            return c;
        }

        public void WriteToBinary(BinaryWriter writer, int version)
        {
            writer.Write((int)Standard);
            writer.Write(UserName ?? "");
            writer.Write(HighLimit);
            writer.Write(LowLimit);
            writer.Write(Temps.Count);
            for (int i = 0; i < Temps.Count; i++)
            {
                writer.Write(Temps[i]);
                writer.Write(CPs[i]);
            }
        }

        public void ReadFromBinary(BinaryReader reader, int version)
        {
            Standard = (DefaultStandardsEnum)reader.ReadInt32();
            UserName = reader.ReadString();
            HighLimit = reader.ReadDouble();
            LowLimit = reader.ReadDouble();
            int n = reader.ReadInt32();
            Temps = new List<double>(n);
            CPs = new List<double>(n);
            for (int i = 0; i < n; i++)
            {
                Temps.Add(reader.ReadDouble());
                CPs.Add(reader.ReadDouble());
            }
        }
    }
}

namespace CalroVex.InstrumentSupport.TrayAndPans
{
    /// <summary>A mass entry of a pan (mg).</summary>
    public class PanMassValue
    {
        public double DoubleValue { get; set; }
        public double Value { get => DoubleValue; set => DoubleValue = value; }
        public override string ToString() => DoubleValue.ToString();
    }

    public interface IThermalPan
    {
        int PanNumber { get; set; }
        PanMassValue PanMass { get; }
        PanMassValue SampleMass { get; }
        MercuryPanType PanType { get; set; }
    }

    public class ThermalPan : IThermalPan
    {
        public ThermalPan()
        {
        }

        public ThermalPan(int panNumber, MercuryPanTypesEnum type, MercurySensorLocation location, double panMass,
            double sampleMass)
        {
            PanNumber = panNumber;
            Type = type;
            Location = location;
            PanMass.DoubleValue = panMass;
            SampleMass.DoubleValue = sampleMass;
        }

        public int PanNumber { get; set; }
        public MercuryPanTypesEnum Type { get; set; }
        public MercurySensorLocation Location { get; set; }
        public PanMassValue PanMass { get; } = new PanMassValue();
        public PanMassValue SampleMass { get; } = new PanMassValue();
        public MercuryPanType PanType { get; set; }
    }
}
