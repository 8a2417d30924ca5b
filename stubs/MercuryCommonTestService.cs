// Stand-in for the host's test service (CalroVex.MercuryCommonTestService, .Enums, .Model, .Parameters) and its DSC
// part (CalroVex.MercuryDSCTestService): the test objects (procedure with segments, pans, standard, auto-calibration
// GUID, applied calibrations) with their binary round trip, the test service holding the test list, and the DSC test
// catalogue (test types and modes by user level, pan type names).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalroVex.CommonComponents.General.FastSerialization;
using CalroVex.InstrumentSupport;
using CalroVex.InstrumentSupport.TrayAndPans;
using CalroVex.Mercury.General;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryCommonSignalsService;
using CalroVex.MercuryCommonTestService.Enums;
using CalroVex.MercuryCommonTestService.Model;
using CalroVex.MercuryDSCTestService;
using CalroVex.PublicInterfaces.Utils.Enums;
using CalroVex.Utils.PyThunk.Units;

namespace CalroVex.MercuryCommonTestService.Enums
{
    /// <summary>Kind of a procedure segment (IsoMessage is the equilibrate segment).</summary>
    public enum SegmentType { Ramp = 0, IsoMessage, Isothermal }
}

namespace CalroVex.MercuryCommonTestService.Parameters { }

namespace CalroVex.MercuryCommonTestService.Model
{
    /// <summary>One segment of a test procedure: its instrument segment id, kind and start/end temperature (°C).</summary>
    public class Segment
    {
        public uint Id { get; set; }
        public SegmentType Type { get; set; }
        public double StartTemperature { get; set; }
        public double EndTemperature { get; set; }
    }

    /// <summary>The procedure of a test: its segments.</summary>
    public interface ITestProcedure
    {
        string Name { get; set; }
        List<Segment> Segments { get; }
        double GetLowestTempValue();
        double GetHighestTempValue();
    }

    public class TestProcedure : ITestProcedure
    {
        public string Name { get; set; } = "";
        public List<Segment> Segments { get; } = new List<Segment>();

        public double GetLowestTempValue() =>
            Segments.Count == 0 ? 0 : Segments.Min(s => Math.Min(s.StartTemperature, s.EndTemperature));

        public double GetHighestTempValue() =>
            Segments.Count == 0 ? 0 : Segments.Max(s => Math.Max(s.StartTemperature, s.EndTemperature));

        public virtual void Write(BinaryWriter writer)
        {
            writer.Write(Name ?? "");
            writer.Write(Segments.Count);
            foreach (var s in Segments)
            {
                writer.Write(s.Id);
                writer.Write((int)s.Type);
                writer.Write(s.StartTemperature);
                writer.Write(s.EndTemperature);
            }
        }

        public virtual void Read(BinaryReader reader)
        {
            Name = reader.ReadString();
            Segments.Clear();
            int n = reader.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                Segments.Add(new Segment
                {
                    Id = reader.ReadUInt32(), Type = (SegmentType)reader.ReadInt32(),
                    StartTemperature = reader.ReadDouble(), EndTemperature = reader.ReadDouble()
                });
            }
        }
    }
}

namespace CalroVex.MercuryCommonTestService
{
    /// <summary>A test (one run) as the test and execution services keep it.</summary>
    public interface ITest : IVeryFastSerializable
    {
        int Id { get; set; }
        string Name { get; set; }
        string SampleName { get; set; }
        MercuryProcedureType TestType { get; set; }
        ITestProcedure Procedure { get; set; }
        IThermalPan SamplePan { get; }
        int SamplePanNumber { get; set; }
        Guid AutoCalibrationGuid { get; set; }
        MercuryStandardBase Standard { get; set; }
        MercuryTestStatus Status { get; set; }
        string AbsoluteFilePath { get; set; }
        bool UseRunBasedCalibrations { get; set; }
        double VerificationCriteriaTemperature { get; set; }
        double VerificationCriteriaEnthalpy { get; set; }
        List<ICalibrationSummaryBase> AppliedCalibrations { get; }
        MercuryPanTypeInfo SelectedPanType { get; set; }
        string Operator { get; set; }
        string Project { get; set; }
        string Comments { get; set; }
        bool IsSelected { get; set; }
    }

    /// <summary>The test list of the application.</summary>
    public interface ITestService : IDisposable
    {
        object TriosPluginDelegate { get; set; }
        IApplicationService ApplicationService { get; }
        List<MercuryTemperatureKCellStandard> TemperatureStandardList { get; set; }
        List<MercuryHeatCpStandard> HeatCpStandardsList { get; set; }
        List<ITest> Tests { get; }
        ITest CurrentTest { get; set; }
        event EventHandler CurrentChanged;
        void AddTest(ITest test);
        void UnselectAll();
        void NotifyCurrent();
        ITest CreateEmptyTest();
    }

    /// <summary>
    /// A test with its binary round trip (the results file stores its test object this way), applied calibration
    /// summaries included (CalibrationSummaryBase.WriteSummary/ReadSummary).
    /// </summary>
    public class MercuryTest : ITest
    {
        private const short TypeId = 13600;
        private const byte Version = 1;

        /// <summary>FastWrite argument: write the test without its applied calibrations (summaries write their source
        /// tests so, which keeps test -> summary -> test chains finite).</summary>
        public static readonly object WithoutCalibrations = new object();

        protected ITestService _testService;

        public MercuryTest()
        {
        }

        public MercuryTest(ITestService testService, MercuryTestStatus status)
        {
            _testService = testService;
            Status = status;
        }

        /// <summary>Gives a test read back from a file the service it belongs to.</summary>
        public void AttachTestService(ITestService testService)
        {
            _testService = testService ?? _testService;
        }

        public int Id { get; set; }
        public string Name { get; set; } = "";
        public string SampleName { get; set; } = "";
        public MercuryProcedureType TestType { get; set; }
        public ITestProcedure Procedure { get; set; } = new TestProcedure();
        public IThermalPan SamplePan { get; } = new ThermalPan();
        public int SamplePanNumber { get; set; }
        public Guid AutoCalibrationGuid { get; set; }
        public MercuryStandardBase Standard { get; set; }
        public MercuryTestStatus Status { get; set; }
        public string AbsoluteFilePath { get; set; } = "";
        public bool UseRunBasedCalibrations { get; set; }
        public double VerificationCriteriaTemperature { get; set; }
        public double VerificationCriteriaEnthalpy { get; set; }
        public List<ICalibrationSummaryBase> AppliedCalibrations { get; } = new List<ICalibrationSummaryBase>();
        public MercuryPanTypeInfo SelectedPanType { get; set; } = new MercuryPanTypeInfo();
        public string Operator { get; set; } = "";
        public string Project { get; set; } = "";
        public string Comments { get; set; } = "";
        public bool IsSelected { get; set; }

        public void FastWrite(BinaryWriter writer, object o)
        {
            var helper = new FastSerializationWriteHelper2(TypeId, Version, writer);
            helper.PreWrite();
            WriteContent(writer, o != WithoutCalibrations);
            helper.PostWrite();
        }

        public bool FastRead(BinaryReader reader, IFastSerializationLog log, object o)
        {
            var helper = new FastSerializationReadHelper2(TypeId, Version, reader, log, this);
            if (!helper.PreRead(out byte version, out int size))
                return false;
            ReadContent(reader, log);
            helper.PostRead();
            return true;
        }

        protected static void WritePan(BinaryWriter w, IThermalPan pan)
        {
            w.Write(pan.PanNumber);
            w.Write(pan.PanMass.DoubleValue);
            w.Write(pan.SampleMass.DoubleValue);
            w.Write((int)pan.PanType);
        }

        protected static void ReadPan(BinaryReader r, IThermalPan pan)
        {
            pan.PanNumber = r.ReadInt32();
            pan.PanMass.DoubleValue = r.ReadDouble();
            pan.SampleMass.DoubleValue = r.ReadDouble();
            pan.PanType = (MercuryPanType)r.ReadInt32();
        }

        protected virtual void WriteContent(BinaryWriter w, bool withCalibrations)
        {
            w.Write(Id);
            w.Write(Name ?? "");
            w.Write(SampleName ?? "");
            w.Write((int)TestType);
            w.Write((int)Status);
            w.Write(AutoCalibrationGuid.ToByteArray());
            w.Write(AbsoluteFilePath ?? "");
            w.Write(UseRunBasedCalibrations);
            w.Write(VerificationCriteriaTemperature);
            w.Write(VerificationCriteriaEnthalpy);
            w.Write(Operator ?? "");
            w.Write(Project ?? "");
            w.Write(Comments ?? "");
            w.Write(SamplePanNumber);
            WritePan(w, SamplePan);
            w.Write((int)(SelectedPanType?.PanType ?? MercuryPanType.Unknown));
            w.Write(SelectedPanType?.UserDescription ?? "");
            switch (Standard)
            {
                case MercuryTemperatureKCellStandard t:
                    w.Write((byte)1);
                    t.WriteToBinary(w, 0);
                    break;
                case MercuryHeatCpStandard c:
                    w.Write((byte)2);
                    c.WriteToBinary(w, 0);
                    break;
                default:
                    w.Write((byte)0);
                    break;
            }
            w.Write(Procedure is DscProcedure);
            (Procedure as TestProcedure ?? new TestProcedure()).Write(w);
            var summaries = withCalibrations ? AppliedCalibrations.Where(x => x != null).ToList()
                : new List<ICalibrationSummaryBase>();
            w.Write(summaries.Count);
            foreach (var x in summaries)
                CalibrationSummaryBase.WriteSummary(w, x);
        }

        protected virtual void ReadContent(BinaryReader r, IFastSerializationLog log)
        {
            Id = r.ReadInt32();
            Name = r.ReadString();
            SampleName = r.ReadString();
            TestType = (MercuryProcedureType)r.ReadInt32();
            Status = (MercuryTestStatus)r.ReadInt32();
            AutoCalibrationGuid = new Guid(r.ReadBytes(16));
            AbsoluteFilePath = r.ReadString();
            UseRunBasedCalibrations = r.ReadBoolean();
            VerificationCriteriaTemperature = r.ReadDouble();
            VerificationCriteriaEnthalpy = r.ReadDouble();
            Operator = r.ReadString();
            Project = r.ReadString();
            Comments = r.ReadString();
            SamplePanNumber = r.ReadInt32();
            ReadPan(r, SamplePan);
            SelectedPanType = new MercuryPanTypeInfo { PanType = (MercuryPanType)r.ReadInt32(), UserDescription = r.ReadString() };
            switch (r.ReadByte())
            {
                case 1:
                    var t = new MercuryTemperatureKCellStandard();
                    t.ReadFromBinary(r, 0);
                    Standard = t;
                    break;
                case 2:
                    var c = new MercuryHeatCpStandard();
                    c.ReadFromBinary(r, 0);
                    Standard = c;
                    break;
                default:
                    Standard = null;
                    break;
            }
            var procedure = r.ReadBoolean() ? new DscProcedure() : new TestProcedure();
            procedure.Read(r);
            Procedure = procedure;
            AppliedCalibrations.Clear();
            int n = r.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                var summary = CalibrationSummaryBase.ReadSummary(r, TestInstrument, _testService, log);
                if (summary != null)
                    AppliedCalibrations.Add(summary);
            }
        }

        /// <summary>The instrument summaries of this test are read with.</summary>
        protected virtual IMercuryInstrument TestInstrument => null;

        public override string ToString() => $"{Name} ({TestType}, {Status})";
    }

    /// <summary>The test list: tests added (for example from history or a copied experiment), selection, current test.</summary>
    public class TestService : ITestService
    {
        private ITest _current;

        public TestService()
        {
        }

        public object TriosPluginDelegate { get; set; }
        public IApplicationService ApplicationService { get; protected set; } = new ApplicationService();
        public List<MercuryTemperatureKCellStandard> TemperatureStandardList { get; set; } = new List<MercuryTemperatureKCellStandard>();
        public List<MercuryHeatCpStandard> HeatCpStandardsList { get; set; } = new List<MercuryHeatCpStandard>();
        public List<ITest> Tests { get; } = new List<ITest>();
        public event EventHandler CurrentChanged;

        public ITest CurrentTest
        {
            get { return _current; }
            set
            {
                _current = value;
                NotifyCurrent();
            }
        }

        public void AddTest(ITest test)
        {
            lock (Tests)
            {
                if (test.Id == 0)
                    test.Id = Tests.Count == 0 ? 1 : Tests.Max(t => t.Id) + 1;
                Tests.Add(test);
            }
            test.IsSelected = true;
            _current = test;
        }

        public void UnselectAll()
        {
            lock (Tests)
            {
                foreach (var t in Tests)
                    t.IsSelected = false;
            }
        }

        public void NotifyCurrent()
        {
            CurrentChanged?.Invoke(this, EventArgs.Empty);
        }

        public virtual ITest CreateEmptyTest() => new MercuryTest(this, MercuryTestStatus.UNDEFINED);

        public virtual void Dispose()
        {
            CurrentChanged = null;
        }
    }
}

namespace CalroVex.MercuryDSCTestService
{
    using CalroVex.MercuryCommonTestService;

    /// <summary>A temperature entry of a DSC procedure (°C).</summary>
    public class TemperatureValue
    {
        public double Value { get; set; }
        public override string ToString() => Value.ToString();
    }

    public interface IDscProcedure : ITestProcedure
    {
        bool UseSampleA { get; }
        bool UseSampleB { get; }
        bool UseSampleC { get; }
        TemperatureValue MinLoadTemperature { get; }
        TemperatureValue MaxLoadTemperature { get; }
        TemperatureValue MinUnloadTemperature { get; }
        TemperatureValue MaxUnloadTemperature { get; }
        string TemperatureUnits { get; }
        bool EndOfTestDiscardPan { get; }
    }

    /// <summary>DSC procedure: segments plus sample positions used and the load/unload windows.</summary>
    public class DscProcedure : TestProcedure, IDscProcedure
    {
        public bool UseSampleA { get; set; } = true;
        public bool UseSampleB { get; set; }
        public bool UseSampleC { get; set; }
        public TemperatureValue MinLoadTemperature { get; } = new TemperatureValue { Value = 15 };
        public TemperatureValue MaxLoadTemperature { get; } = new TemperatureValue { Value = 60 };
        public TemperatureValue MinUnloadTemperature { get; } = new TemperatureValue { Value = 15 };
        public TemperatureValue MaxUnloadTemperature { get; } = new TemperatureValue { Value = 60 };
        public string TemperatureUnits { get; set; } = "°C";
        public bool EndOfTestDiscardPan { get; set; }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(UseSampleA);
            writer.Write(UseSampleB);
            writer.Write(UseSampleC);
            writer.Write(MinLoadTemperature.Value);
            writer.Write(MaxLoadTemperature.Value);
            writer.Write(MinUnloadTemperature.Value);
            writer.Write(MaxUnloadTemperature.Value);
            writer.Write(TemperatureUnits ?? "");
            writer.Write(EndOfTestDiscardPan);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            UseSampleA = reader.ReadBoolean();
            UseSampleB = reader.ReadBoolean();
            UseSampleC = reader.ReadBoolean();
            MinLoadTemperature.Value = reader.ReadDouble();
            MaxLoadTemperature.Value = reader.ReadDouble();
            MinUnloadTemperature.Value = reader.ReadDouble();
            MaxUnloadTemperature.Value = reader.ReadDouble();
            TemperatureUnits = reader.ReadString();
            EndOfTestDiscardPan = reader.ReadBoolean();
        }
    }

    public interface IDscTest : ITest
    {
        IThermalPan ReferencePan { get; }
        int ReferencePanNumber { get; set; }
        bool LoadWindowUseStandby { get; set; }
        bool EndOfTestuseStandby { get; set; }
    }

    /// <summary>Multi-sample DSC: the pans at positions B and C (A is the sample pan).</summary>
    public interface IDscMultiSampleSupport
    {
        IThermalPan SampleBPan { get; }
        IThermalPan SampleCPan { get; }
    }

    public class DscTest : MercuryTest, IDscTest, IDscMultiSampleSupport
    {
        public DscTest()
        {
            Procedure = new DscProcedure();
        }

        public DscTest(ITestService testService, object dispatcher, IUnitsService unitsService,
            IMercuryInstrument instrument, IApplicationService applicationService, MercuryTestStatus status)
            : base(testService, status)
        {
            Procedure = new DscProcedure();
            UnitsService = unitsService;
            Instrument = instrument;
        }

        public IUnitsService UnitsService { get; }
        public IMercuryInstrument Instrument { get; }
        protected override IMercuryInstrument TestInstrument => Instrument;
        public IThermalPan ReferencePan { get; } = new ThermalPan();
        public int ReferencePanNumber { get; set; }
        public bool LoadWindowUseStandby { get; set; }
        public bool EndOfTestuseStandby { get; set; }
        public IThermalPan SampleBPan { get; } = new ThermalPan();
        public IThermalPan SampleCPan { get; } = new ThermalPan();

        protected override void WriteContent(BinaryWriter w, bool withCalibrations)
        {
            base.WriteContent(w, withCalibrations);
            w.Write(ReferencePanNumber);
            WritePan(w, ReferencePan);
            WritePan(w, SampleBPan);
            WritePan(w, SampleCPan);
            w.Write(LoadWindowUseStandby);
            w.Write(EndOfTestuseStandby);
        }

        protected override void ReadContent(BinaryReader r, IFastSerializationLog log)
        {
            base.ReadContent(r, log);
            ReferencePanNumber = r.ReadInt32();
            ReadPan(r, ReferencePan);
            ReadPan(r, SampleBPan);
            ReadPan(r, SampleCPan);
            LoadWindowUseStandby = r.ReadBoolean();
            EndOfTestuseStandby = r.ReadBoolean();
        }
    }

    /// <summary>The DSC test service: creates DSC tests.</summary>
    public class DscTestService : TestService
    {
        private readonly IUnitsService _unitsService;
        private readonly IMercuryInstrument _instrument;

        public DscTestService()
        {
        }

        public DscTestService(IUnitsService unitsService, IMercuryInstrument instrument,
            IApplicationService applicationService, INotificationService notificationService,
            ISignalsService signalsService)
        {
            _unitsService = unitsService;
            _instrument = instrument;
            ApplicationService = applicationService ?? ApplicationService;
            NotificationService = notificationService;
            SignalsService = signalsService;
        }

        public INotificationService NotificationService { get; }
        public ISignalsService SignalsService { get; }

        public override ITest CreateEmptyTest() =>
            new DscTest(this, null, _unitsService, _instrument, ApplicationService, MercuryTestStatus.UNDEFINED);
    }

    /// <summary>One entry of the DSC test catalogue.</summary>
    public class DscTestTypeInfo
    {
        public DscTestTypeInfo(MercuryProcedureType type, string name, MercuryTestMode mode,
            ApplicationUserLevel minimumLevel = ApplicationUserLevel.Operator)
        {
            Type = type;
            Name = name;
            Mode = mode;
            MinimumLevel = minimumLevel;
        }

        public MercuryProcedureType Type { get; }
        public string Name { get; }
        public MercuryTestMode Mode { get; }
        public ApplicationUserLevel MinimumLevel { get; }
    }

    /// <summary>The DSC test catalogue: which test types a mode offers to a user level, and their names.</summary>
    public static class DscTestTypes
    {
        public static readonly List<DscTestTypeInfo> Catalogue = new List<DscTestTypeInfo>
        {
            new DscTestTypeInfo(MercuryProcedureType.TempRamp, "Ramp", MercuryTestMode.STANDARD),
            new DscTestTypeInfo(MercuryProcedureType.HeatCool, "Heat/Cool/Heat", MercuryTestMode.STANDARD),
            new DscTestTypeInfo(MercuryProcedureType.ModulatedRamp, "Modulated Ramp", MercuryTestMode.STANDARD),
            new DscTestTypeInfo(MercuryProcedureType.TempJump, "Temperature Jump", MercuryTestMode.STANDARD),
            new DscTestTypeInfo(MercuryProcedureType.ConstRate, "Constant Rate", MercuryTestMode.STANDARD),
            new DscTestTypeInfo(MercuryProcedureType.MS_METHOD, "Custom Method", MercuryTestMode.STANDARD),
            new DscTestTypeInfo(MercuryProcedureType.INITT1, "T1 Calibration", MercuryTestMode.CALIBRATION),
            new DscTestTypeInfo(MercuryProcedureType.INITTZERO, "Tzero Calibration", MercuryTestMode.CALIBRATION),
            new DscTestTypeInfo(MercuryProcedureType.SaphireTzero, "Tzero Sapphire", MercuryTestMode.CALIBRATION),
            new DscTestTypeInfo(MercuryProcedureType.DscBaselineFast, "Baseline (Tzero sequence)", MercuryTestMode.CALIBRATION),
            new DscTestTypeInfo(MercuryProcedureType.DscTemperatureCalibration, "Temperature/Cell Constant Calibration", MercuryTestMode.CALIBRATION),
            new DscTestTypeInfo(MercuryProcedureType.KCell, "Cell Constant Calibration", MercuryTestMode.CALIBRATION),
            new DscTestTypeInfo(MercuryProcedureType.MS_HEATCAP_STABILITY_EDIT, "Heat Capacity (stability)", MercuryTestMode.CALIBRATION),
            new DscTestTypeInfo(MercuryProcedureType.MS_HEATCAP_FAST_EDIT, "Heat Capacity (fast)", MercuryTestMode.CALIBRATION),
            new DscTestTypeInfo(MercuryProcedureType.MS_HEATCAP_MODULATED_EDIT, "Heat Capacity (modulated)", MercuryTestMode.CALIBRATION),
            new DscTestTypeInfo(MercuryProcedureType.MS_HEATCAP_MANUAL_EDIT, "Heat Capacity (manual)", MercuryTestMode.CALIBRATION),
            new DscTestTypeInfo(MercuryProcedureType.MeasureTemperature, "Measure Temperature", MercuryTestMode.SPECIALTY),
            new DscTestTypeInfo(MercuryProcedureType.MeasureEnthalpy, "Measure Enthalpy", MercuryTestMode.SPECIALTY),
            new DscTestTypeInfo(MercuryProcedureType.Shrinkage, "Shrinkage", MercuryTestMode.SPECIALTY),
            new DscTestTypeInfo(MercuryProcedureType.BaselineVerification, "Baseline Verification", MercuryTestMode.VERIFICATION),
            new DscTestTypeInfo(MercuryProcedureType.DSC_VERIFY, "Calibration Verification", MercuryTestMode.VERIFICATION),
            new DscTestTypeInfo(MercuryProcedureType.DSC_KCELL_VERIFY, "Cell Constant Verification", MercuryTestMode.VERIFICATION),
            new DscTestTypeInfo(MercuryProcedureType.DSC_KCELL_REVERIFY, "Cell Constant Re-verification", MercuryTestMode.VERIFICATION),
            new DscTestTypeInfo(MercuryProcedureType.DSC_ADJUST, "Calibration Adjustment", MercuryTestMode.VERIFICATION, ApplicationUserLevel.Service),
            new DscTestTypeInfo(MercuryProcedureType.StabilityVerification, "Stability Verification", MercuryTestMode.VERIFICATION, ApplicationUserLevel.Service),
            new DscTestTypeInfo(MercuryProcedureType.TriosBaseline, "Manufacturing Baseline", MercuryTestMode.VERIFICATION, ApplicationUserLevel.Factory),
            new DscTestTypeInfo(MercuryProcedureType.TriosBaseline2, "Manufacturing Baseline 2", MercuryTestMode.VERIFICATION, ApplicationUserLevel.Factory),
        };

        public static List<KeyValuePair<MercuryProcedureType, string>> GetFilteredList(MercuryTestMode mode,
            ApplicationUserLevel userLevel)
        {
            return Catalogue.Where(t => t.Mode == mode && userLevel <= t.MinimumLevel)
                .Select(t => new KeyValuePair<MercuryProcedureType, string>(t.Type, t.Name)).ToList();
        }

        public static List<KeyValuePair<MercuryProcedureType, string>> GetAllTypes()
        {
            return Catalogue.Select(t => new KeyValuePair<MercuryProcedureType, string>(t.Type, t.Name)).ToList();
        }

        public static string GetName(MercuryProcedureType type)
        {
            return Catalogue.FirstOrDefault(t => t.Type == type)?.Name ?? type.ToString();
        }
    }

    /// <summary>The test modes offered to a user level (T1 instruments have no separate calibration mode).</summary>
    public static class DscTestModes
    {
        public static List<KeyValuePair<MercuryTestMode, string>> GetModeList(ApplicationUserLevel userLevel,
            MercuryHeatFlowType heatFlowType)
        {
            var modes = new List<KeyValuePair<MercuryTestMode, string>>
            {
                new KeyValuePair<MercuryTestMode, string>(MercuryTestMode.STANDARD, "Standard")
            };
            if (heatFlowType != MercuryHeatFlowType.T1)
                modes.Add(new KeyValuePair<MercuryTestMode, string>(MercuryTestMode.CALIBRATION, "Calibration"));
            modes.Add(new KeyValuePair<MercuryTestMode, string>(MercuryTestMode.SPECIALTY, "Specialty"));
            if (userLevel <= ApplicationUserLevel.Engineer)
                modes.Add(new KeyValuePair<MercuryTestMode, string>(MercuryTestMode.VERIFICATION, "Verification"));
            return modes;
        }
    }

    /// <summary>Display names of the pan types.</summary>
    public static class MercuryPanTypes
    {
        public static string GetName(MercuryPanType panType)
        {
            switch (panType)
            {
                case MercuryPanType.TzeroAluminum:
                    return "Tzero Aluminum";
                case MercuryPanType.TzeroHermetic:
                    return "Tzero Hermetic";
                case MercuryPanType.Aluminum:
                    return "Aluminum";
                case MercuryPanType.Platinum:
                    return "Platinum";
                default:
                    return "Unknown";
            }
        }
    }
}
