// Stand-in for the DSC device (CalroVex.InstrumentMercuryDSC, CalroVex.InstrumentMercuryDsc.Nodes): the DSC
// instrument model with its cortex, front-end processor, autosampler and gas delivery nodes. It holds the device state
// (heat-flow type, lid, events, cooler, standby and control temperature, run status, settings) and the calibrations
// applied to it, answers GET commands from that state, and plays back a prepared run (PreparedRun) as the records a
// real instrument sends: GET replies, then per segment one SGMT record and one DATA record per data row, then STAT.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CalroVex.InstrumentMercury;
using CalroVex.InstrumentMercury.Nodes;
using CalroVex.InstrumentMercuryDsc.Nodes;
using CalroVex.InstrumentMercuryTypes;
using CalroVex.InstrumentMercuryTypes.Actions.Commands;
using CalroVex.InstrumentMercuryTypes.Actions.Commands.GDM;
using CalroVex.InstrumentMercuryTypesDsc;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.FEP;
using CalroVex.InstrumentSupport;
using CalroVex.InstrumentSupport.TrayAndPans;
using CalroVex.Mercury.General;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryDeviceSupport;
using CalroVex.MercuryDSCTestService;

namespace CalroVex.InstrumentMercuryDSC
{
    /// <summary>The DSC instrument as the plug-in sees it.</summary>
    public interface IDSCInstrument : IMercuryInstrument
    {
        DSCCortexNode DscCortex { get; }
        bool IsMultiSample { get; }
    }

    /// <summary>Settings held by the instrument: autosampler load/unload window (°C), manufacturing limits (nV, runs).</summary>
    public class DSCInstrumentSettings
    {
        public float MinLoadTemperature { get; set; } = -10;
        public float MaxLoadTemperature { get; set; } = 60;
        public float MinUnloadTemperature { get; set; } = -10;
        public float MaxUnloadTemperature { get; set; } = 60;
        public double MfgStabilizationThresholdDeltaTnVLowIso { get; set; } = 10;
        public double MfgStabilizationThresholdDeltaTnVRamp { get; set; } = 10;
        public double MfgStabilizationThresholdDeltaTnVHighIso { get; set; } = 10;
        public double MfgStabilizationThresholdDeltaT0nVLowIso { get; set; } = 10;
        public double MfgStabilizationThresholdDeltaT0nVRamp { get; set; } = 10;
        public double MfgStabilizationThresholdDeltaT0nVHighIso { get; set; } = 10;
        public int MinMfgStabilizeRuns { get; set; } = 4;
        public int MaxMfgStabilizationRuns { get; set; } = 16;
    }

    /// <summary>The DSC device stand-in.</summary>
    public class DSCInstrument : IDSCInstrument
    {
        /// <summary>Templates whose procedure is flagged as a calibration (the plug-in gives them a calibration zone).</summary>
        private static readonly MercuryProcedureType[] CalibrationTemplates =
        {
            MercuryProcedureType.INITT1, MercuryProcedureType.INITTZERO, MercuryProcedureType.MS_HEATCAP_STABILITY_EDIT,
            MercuryProcedureType.MS_HEATCAP_FAST_EDIT, MercuryProcedureType.MS_HEATCAP_MODULATED_EDIT,
            MercuryProcedureType.MS_HEATCAP_MANUAL_EDIT
        };

        private readonly List<KeyValuePair<uint, Func<MercuryResponse>>> _replies;
        private bool _isMultiSample;

        public DSCInstrument()
        {
            DscCortex = new DSCCortexNode();
            DscFEP = new DSCFEPNode(DscCortex);
            DscAutoSampler = new DSCASNode();
            DscGDM = new MercuryGDMNode();
            DscCortex.ExtendedSignals.AddRange(new[] { DSCSignalIds.KEY_SAMPLEPANTC, DSCSignalIds.KEY_DELTATUV, DSCSignalIds.KEY_SET_TEMP,
                DSCSignalIds.KEY_PURGE_CELL }.Select(x => (int)x));
            _replies = BuildReplies();
        }

        public object Log { get; set; }

        public DSCCortexNode DscCortex { get; }

        public DSCFEPNode DscFEP { get; }

        public DSCASNode DscAutoSampler { get; }

        public MercuryGDMNode DscGDM { get; }

        public DSCInstrumentSettings DscSettings { get; } = new DSCInstrumentSettings();

        public IMercuryCortexNode Cortex => DscCortex;

        public IMercuryNode FEP => DscFEP;

        public IMercuryAutoSampler AutoSampler => DscAutoSampler;

        public IMercuryGDMNode GDM => DscGDM;

        public object Settings => DscSettings;

        public int InstrumentProtocolVersion { get; set; } = 10;

        public MercuryInstrumentTypes GetInstrumentType => MercuryInstrumentTypes.DSC;

        public bool IsConnected { get; private set; }

        /// <summary>A three-sample (A, B, C) cell; the cortex reports a multi-sample model.</summary>
        public bool IsMultiSample
        {
            get => _isMultiSample;
            set
            {
                _isMultiSample = value;
                DscCortex.Model = value ? MercuryInstrumentModels.X3DSC : MercuryInstrumentModels.DSC25P;
            }
        }

        /// <summary>The prepared run the device plays back.</summary>
        public PreparedRun Run { get; private set; }

        public bool Connect()
        {
            IsConnected = true;
            return true;
        }

        public MercuryPanTypeInfo GetDefaultPanType() =>
            new MercuryPanTypeInfo { PanType = MercuryPanType.TzeroAluminum, UserDescription = "Tzero Aluminum" };

        /// <summary>Loads a prepared run; its heat-flow type (when given) becomes the instrument's.</summary>
        public void LoadRun(PreparedRun run)
        {
            Run = run ?? throw new ArgumentNullException(nameof(run));
            if (run.HeatFlowType.HasValue)
                DscCortex.HeatFlowType = run.HeatFlowType.Value;
        }

        public void LoadRun(string path) => LoadRun(PreparedRun.Load(path));

        public bool ApplyCalibration(IMercuryCalibration calibration) => DscCortex.ApplyCalibration(calibration);

        /// <summary>
        /// The set-procedure command for the test and the loaded run: masses and pan numbers from the test (the run's
        /// values where the test has none), signals = the run's columns in order of first appearance, one segment per
        /// run segment (parameters from its data), template type from the run's Template (else the test, else the run's
        /// TestType), new procedure id.
        /// </summary>
        public IMercuryProcedure CreateProcedure(ITest test)
        {
            var run = Run;
            var procedure = new DSCCmdSetProcedureAction(false);
            var setup = procedure.Setup;
            var samplePan = test?.SamplePan as IThermalPan;
            var referencePan = (test as IDscTest)?.ReferencePan as IThermalPan;

            setup.ProcedureID = Guid.NewGuid();
            setup.SampleSize = (float)Pick(samplePan?.SampleMass.DoubleValue, run?.SampleMass);
            setup.SamplePanMass = (float)Pick(samplePan?.PanMass.DoubleValue, run?.SamplePanMass);
            setup.ReferenceSize = (float)Pick(referencePan?.SampleMass.DoubleValue, run?.ReferenceMass);
            setup.ReferencePanMass = (float)Pick(referencePan?.PanMass.DoubleValue, run?.ReferencePanMass);
            setup.SamplePanNumberToLoad = (uint)Math.Max(0, test?.SamplePanNumber ?? 0);
            setup.ReferencePanNumberToLoad = (uint)Math.Max(0, (test as IDscTest)?.ReferencePanNumber ?? 0);
            setup.MercuryPanType = samplePan?.PanType ?? GetDefaultPanType().PanType;
            setup.MinLoadTemperature = DscSettings.MinLoadTemperature;
            setup.MaxLoadTemperature = DscSettings.MaxLoadTemperature;
            setup.MinUnloadTemperature = DscSettings.MinUnloadTemperature;
            setup.MaxUnloadTemperature = DscSettings.MaxUnloadTemperature;
            setup.FillCoolerAtEndOfRun = DscFEP.CoolerType == MercuryCoolerTypeEnum.LNPCooler
                ? DSCCmdSetProcedureAction.CoolerEndOfRun.CoolerFill : DSCCmdSetProcedureAction.CoolerEndOfRun.CoolerNone;

            procedure.TemplateType = run?.Template ?? test?.TestType ?? run?.TestType ?? default(MercuryProcedureType);
            procedure.IsCalibration = CalibrationTemplates.Contains(procedure.TemplateType);

            if (run == null)
            {
                procedure.SignalSection.AddRange(new[] { DSCSignalIds.KEY_EXPT_APP_TIME, DSCSignalIds.KEY_TC, DSCSignalIds.KEY_HEATFLOW }
                    .Select(x => (int)x));
                return procedure;
            }

            foreach (var signal in run.Segments.SelectMany(s => s.Columns).Where(s => !procedure.SignalSection.Contains(s)))
                procedure.SignalSection.Add(signal);
            foreach (var s in run.Segments)
            {
                var segment = procedure.SegmentFactory.CreateSegmentForId(s.Id) ?? new MercuryRawSegment(s.Id);
                segment.DescribeData(s.Column((int)DSCSignalIds.KEY_EXPT_APP_TIME), s.Temperatures);
                procedure.Segments.Add(segment);
            }
            return procedure;
        }

        /// <summary>
        /// Runs the procedure over the loaded run: GET_PROCEDURE (the procedure), the other GET replies from the current
        /// state and calibrations, then per run segment an SGMT record (segment id, index) and a DATA record per row
        /// (one double per signal of the procedure's SignalSection; NaN where the segment has no such column), and a
        /// final STAT record (Int32 run status COMPLETE, byte 0 = no error). The control temperature follows the
        /// recorded temperature; the run status is RUNNING until the end.
        /// </summary>
        public IEnumerable<IMercuryRecord> PlayBack(IMercuryProcedure procedure)
        {
            var run = Run ?? throw new InvalidOperationException("No prepared run loaded in the DSC instrument.");
            var proc = (procedure ?? CreateProcedure(null)) as MercuryProcedure
                       ?? throw new ArgumentException("The procedure is not an instrument set-procedure command.");

            DscCortex.ProcedureRunStatus = MercuryProcedureRunStatus.RUNNING;
            yield return new MercuryGetRecord((uint)TA_DSC_CMD_EXTID.GET_PROCEDURE, proc.ToBinary());
            foreach (var reply in _replies)
            {
                var response = reply.Value();
                if (response != null)
                    yield return new MercuryGetRecord(reply.Key, response.ToBinary());
            }

            var signals = proc.SignalSection;
            for (int index = 0; index < run.Segments.Count; index++)
            {
                var segment = run.Segments[index];
                uint id = index < proc.Segments.Count ? proc.Segments[index].Id : segment.Id;
                yield return new MercuryRecord("SGMT", Bytes(w => { w.Write(id); w.Write(index); }));

                var map = signals.Select(s => segment.Columns.IndexOf(s)).ToArray();
                int temperatureColumn = segment.TemperatureColumn;
                foreach (var row in segment.Rows)
                {
                    if (temperatureColumn >= 0 && !double.IsNaN(row[temperatureColumn]))
                        DscCortex.CurrentControlTemperature = row[temperatureColumn];
                    yield return new MercuryRecord("DATA", Bytes(w =>
                    {
                        foreach (int column in map)
                            w.Write(column >= 0 ? row[column] : double.NaN);
                    }));
                }
            }
            DscCortex.ProcedureRunStatus = MercuryProcedureRunStatus.COMPLETE;
            yield return new MercuryRecord("STAT", Bytes(w => { w.Write((int)MercuryProcedureRunStatus.COMPLETE); w.Write((byte)0); }));
        }

        /// <summary>The reply to a GET command (substatus) from the current state; null for unknown commands.</summary>
        public MercuryResponse GetReply(uint substatus) => _replies.FirstOrDefault(r => r.Key == substatus).Value?.Invoke();

        /// <summary>Substatus numbers the instrument answers (besides GET_PROCEDURE), in the order it sends them.</summary>
        public IEnumerable<uint> ReplySubstatuses => _replies.Select(r => r.Key);

        private static double Pick(double? fromTest, double? fromRun) =>
            fromTest.HasValue && fromTest.Value != 0 ? fromTest.Value : fromRun ?? 0;

        private static List<byte> Bytes(Action<BinaryWriter> write)
        {
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms))
                write(w);
            return new List<byte>(ms.ToArray());
        }

        private T Calibration<T>(CalibrationTypes type) where T : MercuryResponse, new() =>
            DscCortex.GetCalibration(type) as T ?? new T();

        private List<KeyValuePair<uint, Func<MercuryResponse>>> BuildReplies()
        {
            var c = DscCortex;
            var list = new List<KeyValuePair<uint, Func<MercuryResponse>>>();
            void Add(object id, Func<MercuryResponse> reply) => list.Add(new KeyValuePair<uint, Func<MercuryResponse>>(Convert.ToUInt32(id), reply));

            Add(TA_DSC_CMD_EXTID.GET_HEATFLOW, () => new DSCCmdGetHeatFlowTypeResponse { HeatFlowType = c.HeatFlowType });
            Add(TA_DSC_CMD_EXTID.GET_LICENSED_HEATFLOW, () => new DSCCmdGetHeatFlowTypeResponse { HeatFlowType = c.LicensedHeatFlowType });
            Add(TA_DSC_CMD_EXTID.GET_EXO_DIRECTION, () => new DSCCmdGetExothermDownResponse { ExothermDirection = c.ExothermDirection });
            Add(TA_DSC_CMD_EXTID.GET_LID_TYPE, () => new DSCCmdGetLidTypeResponse { LidType = c.LidType });
            Add(TA_DSC_CMD_EXTID.GET_LEAVE_COOLER_ON_BETWEEN_RUNS, () => new DSCCmdGetLeaveCoolerOnBetweenRunsResponse { LeaveCoolerOnBetweenRuns = c.LeaveCoolerOnBetweenRuns });
            Add(TA_DSC_CMD_EXTID.GET_SECONDARY_PURGE, () => new DSCCmdGetSecondaryPurgeOnWhenLidIsOpenResponse { SecondaryPurgeWhenLidOpen = c.SecondaryPurgeWhenLidOpen });
            Add(TA_DSC_CMD_EXTID.GDM_GET_SAMPLE_FLOW_SETTING, () => new DSCCmdGDMGetSampleFlowSetting { FlowRatemLmin = DscGDM.FlowRate });
            Add(TA_DSC_CMD_EXTID.FEP_GET_COOLER_TYPE, () => new DSCCmdGetFEPCoolerTypeResponse { CoolerType = DscFEP.CoolerType });
            Add(TA_DSC_CMD_EXTID.FEP_GET_CELL_INFO, () => new DSCCmdGetFEPCellInfoResponse { CellSerialNumber = DscFEP.CellSerialNumber, CellType = DscFEP.CellType });
            Add(TA_DSC_CMD_EXTID.FEP_GET_FW_REV, () => new DSCCmdGetFEPFWRevResponse { Rev = DscFEP.FirmwareRevision });
            Add(TA_DSC_CMD_EXTID.FEP_GET_ECAL, () => DscFEP.Ecal);
            Add(DSCCommandIds.GET_T1_CORRECTION_METHOD, () => new DSCCmdGetT1CorrectionMethodResponse { Mode = c.T1CorrectionMode });
            Add(TA_DSC_CMD_EXTID.GET_T1_CALIBRATION, () => Calibration<DSCCmdGetT1CalibrationResponse>(CalibrationTypes.T1));
            Add(TA_DSC_CMD_EXTID.GET_TZERO_CALIBRATION, () => Calibration<DSCCmdGetTZeroCalibrationResponse>(CalibrationTypes.TZero));
            Add(TA_DSC_CMD_EXTID.GET_TEMPERATURE_CALIBRATION, () => Calibration<DSCCmdGetTemperatureCalibrationResponse>(CalibrationTypes.TempTransform));
            Add(TA_DSC_CMD_EXTID.GET_KCELL_CALIBRATION, () => Calibration<DSCCmdGetCellConstantCalibrationResponse>(CalibrationTypes.KCell));
            Add(TA_DSC_CMD_EXTID.GET_HEAT_CAPACITY_CALIBRATION, () => Calibration<DSCCmdGetHeatCapacityCalibrationResponse>(CalibrationTypes.DirectCp));
            Add(TA_DSC_CMD_EXTID.GET_HEAT_CAPACITY_REV_CALIBRATION, () => Calibration<DSCCmdGetRevHeatCapacityCalibrationResponse>(CalibrationTypes.RevCp));
            Add(TA_DSC_CMD_EXTID.GET_MULTI_TZERO, () => IsMultiSample ? Calibration<DSCCmdGetMultiTZeroResponse>(CalibrationTypes.TZero) : null);
            Add(TA_DSC_CMD_EXTID.GET_MULTI_TEMP_CAL, () => IsMultiSample ? Calibration<DSCCmdGetMultiTemperatureCalibrationResponse>(CalibrationTypes.TempTransform) : null);
            Add(TA_DSC_CMD_EXTID.GET_MULTI_KCELL, () => IsMultiSample ? Calibration<DSCCmdGetMultiCellConstantCalibrationResponse>(CalibrationTypes.KCell) : null);
            Add(TA_DSC_CMD_EXTID.GET_CP_MULTI_CAL, () => IsMultiSample ? Calibration<DSCCmdGetMultiSampleHeatCapacityCalibrationResponse>(CalibrationTypes.DirectCp) : null);
            Add(TA_DSC_CMD_EXTID.GET_REV_CP_MULTI_CAL, () => IsMultiSample ? Calibration<DSCCmdGetMultiSampleRevHeatCapacityCalibrationResponse>(CalibrationTypes.RevCp) : null);
            Add(MercuryCmdExtIds.TA_CMD_EXTID_GDM_GET_STOP_ON_FLOW_ERROR, () => new MercuryGDMGetStopOnFlowErrorResponse { StopOnFlowError = DscGDM.StopOnFlowError });
            Add(MercuryCmdExtIds.TA_CMD_EXTID_GDM_GET_SRC2_GAS_TYPE, () => new MercuryGDMGetSourceTwoGasTypeResponse { SourceTwoSampleGas = DscGDM.SourceTwoGasType });
            Add(MercuryCmdExtIds.TA_CMD_EXTID_GDM_GET_SAMPLE_GAS_INPUT, () => new MercuryGDMGetSampleGasInputResponse { SampleGasInput = DscGDM.SampleGasInput });
            Add(MercuryCmdExtIds.TA_CMD_EXTID_IS_MODULATION_ENABLED, () => new MercuryCmdIsModulatedEnabledCommandResponse { IsEnabled = c.ModulationEnabled });
            Add(MercuryCmdExtIds.TA_CMD_EXTID_DSC_GET_PAN_RESISTANCE_FACTOR, () => new DSCCmdGetPanResistanceFactorResponse { IsApplied = c.PanResistanceFactorApplied });
            Add(MercuryCmdExtIds.TA_CMD_EXTID_DSC_GET_HEAT_EXCHANGE_FACTOR, () => new DSCCmdGetInterpanFactorResponse { IsApplied = c.InterpanFactorApplied });
            Add(TA_MERCURY_CMD_EXTID.FEP_GET_VERSION, () => DscFEP.Version);
            Add(TA_MERCURY_CMD_EXTID.FEP_GET_REPAIR_BOOTLOADER_VERSION, () => DscFEP.BootloaderVersion);
            Add(TA_MERCURY_CMD_EXTID.AS_GET_VERSION, () => DscAutoSampler.Version);
            Add(TA_MERCURY_CMD_EXTID.AS_GET_REPAIR_BOOTLOADER_VERSION, () => DscAutoSampler.BootloaderVersion);
            Add(TA_MERCURY_CMD_EXTID.GDM_GET_VERSION, () => DscGDM.Version);
            Add(TA_MERCURY_CMD_EXTID.GDM_GET_REPAIR_BOOTLOADER_VERSION, () => DscGDM.BootloaderVersion);
            Add(TA_TRIOS_CMD_EXTID.TA_TRIOS_CMD_GET_VERSION, () => c.Version);
            Add(TA_TRIOS_CMD_EXTID.TA_TRIOS_CMD_REPAIR_BOOTLOADER_VERSION, () => c.BootloaderVersion);
            return list;
        }

    }

    /// <summary>
    /// A prepared run (plain text). Header lines "key: value" (keys: TestType, HeatFlowType, SampleMass,
    /// ReferenceMass, SamplePanMass, ReferencePanMass (mg), Standard, AutoCalGuid, Template (the procedure template the
    /// instrument runs, when it differs from the test's type); other keys are kept in Values),
    /// then blocks: "segment &lt;id hex&gt; &lt;Type&gt;", "columns &lt;DSCSignalIds names&gt;", rows of numbers
    /// (one per column), a blank line. Lines starting with '#' are comments.
    /// </summary>
    public class PreparedRun
    {
        public string Path { get; private set; }
        public MercuryProcedureType TestType { get; set; }
        public MercuryProcedureType? Template { get; set; }
        public MercuryHeatFlowType? HeatFlowType { get; set; }
        public double SampleMass { get; set; }
        public double ReferenceMass { get; set; }
        public double SamplePanMass { get; set; }
        public double ReferencePanMass { get; set; }
        public string Standard { get; set; } = "";
        public Guid AutoCalGuid { get; set; }
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public List<PreparedSegment> Segments { get; } = new List<PreparedSegment>();

        public static PreparedRun Load(string path)
        {
            var run = Parse(File.ReadAllLines(path), path);
            run.Path = path;
            return run;
        }

        public static PreparedRun Parse(IEnumerable<string> lines, string source = "run")
        {
            var run = new PreparedRun();
            var inv = CultureInfo.InvariantCulture;
            PreparedSegment segment = null;
            int lineNumber = 0;
            foreach (var raw in lines)
            {
                lineNumber++;
                var line = raw.Trim();
                if (line.StartsWith("#"))
                    continue;
                try
                {
                    var words = line.Split(new[] { ' ', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0)
                    {
                        segment = null;
                    }
                    else if (words[0].Equals("segment", StringComparison.OrdinalIgnoreCase))
                    {
                        if (words.Length < 2)
                            throw new FormatException("segment needs an id");
                        var hex = words[1].StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? words[1].Substring(2) : words[1];
                        segment = new PreparedSegment
                        {
                            Id = uint.Parse(hex, NumberStyles.HexNumber, inv),
                            Type = words.Length > 2 ? words[2] : ""
                        };
                        run.Segments.Add(segment);
                    }
                    else if (words[0].Equals("columns", StringComparison.OrdinalIgnoreCase))
                    {
                        if (segment == null)
                            throw new FormatException("columns outside a segment block");
                        segment.Columns.Clear();
                        segment.Columns.AddRange(words.Skip(1).Select(w => int.TryParse(w, NumberStyles.Integer, inv, out var n)
                            ? n : (int)(DSCSignalIds)Enum.Parse(typeof(DSCSignalIds), w, true)));
                    }
                    else if (segment != null)
                    {
                        if (segment.Columns.Count == 0)
                            throw new FormatException("data row before the columns line");
                        if (words.Length != segment.Columns.Count)
                            throw new FormatException($"{words.Length} values for {segment.Columns.Count} columns");
                        segment.Rows.Add(words.Select(w => double.Parse(w, NumberStyles.Float, inv)).ToArray());
                    }
                    else
                    {
                        int colon = line.IndexOf(':');
                        if (colon <= 0 || run.Segments.Count > 0)
                            throw new FormatException("expected 'key: value' before the segments, or 'segment <id> <type>'");
                        run.Set(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
                    }
                }
                catch (Exception e) when (!(e is FileNotFoundException))
                {
                    throw new FormatException($"{source}({lineNumber}): {e.Message}", e);
                }
            }
            return run;
        }

        private void Set(string key, string value)
        {
            var inv = CultureInfo.InvariantCulture;
            Values[key] = value;
            switch (key.ToLowerInvariant())
            {
                case "testtype": TestType = (MercuryProcedureType)Enum.Parse(typeof(MercuryProcedureType), value, true); break;
                case "template": Template = (MercuryProcedureType)Enum.Parse(typeof(MercuryProcedureType), value, true); break;
                case "heatflowtype": HeatFlowType = (MercuryHeatFlowType)Enum.Parse(typeof(MercuryHeatFlowType), value, true); break;
                case "samplemass": SampleMass = double.Parse(value, inv); break;
                case "referencemass": ReferenceMass = double.Parse(value, inv); break;
                case "samplepanmass": SamplePanMass = double.Parse(value, inv); break;
                case "referencepanmass": ReferencePanMass = double.Parse(value, inv); break;
                case "standard": Standard = value; break;
                case "autocalguid": AutoCalGuid = value.Length == 0 ? Guid.Empty : Guid.Parse(value); break;
            }
        }
    }

    /// <summary>One segment of a prepared run: segment id, type label, signal columns and data rows.</summary>
    public class PreparedSegment
    {
        public uint Id { get; set; }
        public string Type { get; set; }
        public List<int> Columns { get; } = new List<int>();
        public List<double[]> Rows { get; } = new List<double[]>();

        /// <summary>Column of the recorded temperature (KEY_TC, else the sample pan temperature), -1 if none.</summary>
        public int TemperatureColumn
        {
            get
            {
                int i = Columns.IndexOf((int)DSCSignalIds.KEY_TC);
                return i >= 0 ? i : Columns.IndexOf((int)DSCSignalIds.KEY_SAMPLEPANTC);
            }
        }

        public List<double> Temperatures => TemperatureColumn < 0 ? new List<double>() : Rows.Select(r => r[TemperatureColumn]).ToList();

        /// <summary>The values of a signal column (empty when the segment does not record it).</summary>
        public List<double> Column(int signal)
        {
            int i = Columns.IndexOf(signal);
            return i < 0 ? new List<double>() : Rows.Select(r => r[i]).ToList();
        }
    }
}

namespace CalroVex.InstrumentMercuryDSC.TestService
{
}

namespace CalroVex.InstrumentMercuryDSC.DesktopSupport.Results.Validations
{
}

namespace CalroVex.InstrumentMercuryDsc.ProcedureClasses
{
}

namespace CalroVex.InstrumentMercuryDsc.Nodes
{
    /// <summary>The DSC cortex as the plug-in's run proxy sees it.</summary>
    public interface IDSCCortexNode
    {
        MercuryHeatFlowType HeatFlowType { get; }
        bool CameraEnabled { get; }
        bool Event1On { get; set; }
        bool Event2On { get; set; }
        bool CoolerOn { get; set; }
    }

    /// <summary>The DSC autosampler as the plug-in's run proxy sees it.</summary>
    public interface IDSCAutoSampler
    {
        MercuryMoveLidState LidStatus { get; set; }
        void Reset(Action<bool> done);
        void UnloadSample(Action<bool> done, bool discard);
        void UnloadReference(Action<bool> done, bool discard);
    }

    /// <summary>The DSC cortex: heat-flow type, events, cooler, cell settings and the calibrations applied.</summary>
    public class DSCCortexNode : MercuryCortexNode, IDSCCortexNode
    {
        private MercuryHeatFlowType _heatFlowType = MercuryHeatFlowType.T4P;
        private bool _event1On, _event2On, _coolerOn, _cameraEnabled;

        public MercuryHeatFlowType HeatFlowType
        {
            get => _heatFlowType;
            set => Set(ref _heatFlowType, value);
        }

        /// <summary>The best heat-flow type the instrument is licensed for.</summary>
        public MercuryHeatFlowType LicensedHeatFlowType { get; set; } = MercuryHeatFlowType.T4PX;

        public bool CameraEnabled
        {
            get => _cameraEnabled;
            set => Set(ref _cameraEnabled, value);
        }

        public bool Event1On
        {
            get => _event1On;
            set => Set(ref _event1On, value);
        }

        public bool Event2On
        {
            get => _event2On;
            set => Set(ref _event2On, value);
        }

        public bool CoolerOn
        {
            get => _coolerOn;
            set => Set(ref _coolerOn, value);
        }

        public MercuryExothermDirectionEnum ExothermDirection { get; set; } = MercuryExothermDirectionEnum.EXOTHERM_UP;

        public MercuryLidTypeEnum LidType { get; set; } = MercuryLidTypeEnum.STANDARD;

        public MercuryLeaveCoolerOnBetweenRunsEnum LeaveCoolerOnBetweenRuns { get; set; } =
            MercuryLeaveCoolerOnBetweenRunsEnum.LEAVE_COOLER_ON_BETWEEN_RUNS_OFF;

        public MercurySecondaryPurgeWhenLidOpenEnum SecondaryPurgeWhenLidOpen { get; set; } =
            MercurySecondaryPurgeWhenLidOpenEnum.PURGE_ON_WHEN_LID_IS_OPEN_ON;

        public bool ModulationEnabled { get; set; } = true;

        public bool PanResistanceFactorApplied { get; set; }

        public bool InterpanFactorApplied { get; set; }

        public T1CorrectionMode T1CorrectionMode { get; set; } = T1CorrectionMode.LINEAR;
    }

    /// <summary>The DSC front-end processor: cell identity and electronic calibration.</summary>
    public class DSCFEPNode : MercuryFEPNode
    {
        public DSCFEPNode(MercuryCortexNode cortex) : base(cortex)
        {
        }

        public CellTypes CellType { get; set; } = CellTypes.TA_TZERO;

        public string CellSerialNumber { get; set; } = "DSC-CELL-0001";

        public DSCCmdGetFEPEcalResponse Ecal { get; set; } = new DSCCmdGetFEPEcalResponse { GUID = Guid.NewGuid() };
    }

    /// <summary>The DSC autosampler: lid, loaded pans; moves complete at once and report through the callback.</summary>
    public class DSCASNode : MercuryASNode, IDSCAutoSampler
    {
        private MercuryMoveLidState _lidStatus = MercuryMoveLidState.lidDown;

        public MercuryMoveLidState LidStatus
        {
            get => _lidStatus;
            set => Set(ref _lidStatus, value);
        }

        public bool SampleLoaded { get; set; }

        public bool ReferenceLoaded { get; set; }

        /// <summary>Pans put in the waste bin.</summary>
        public int PansDiscarded { get; private set; }

        /// <summary>Homes the arm, closes the lid.</summary>
        public void Reset(Action<bool> done)
        {
            IsInMotion = true;
            LidStatus = MercuryMoveLidState.lidDown;
            IsInMotion = false;
            done?.Invoke(true);
        }

        public void UnloadSample(Action<bool> done, bool discard)
        {
            bool had = SampleLoaded;
            Move(() => SampleLoaded = false, discard && had);
            done?.Invoke(true);
        }

        public void UnloadReference(Action<bool> done, bool discard)
        {
            bool had = ReferenceLoaded;
            Move(() => ReferenceLoaded = false, discard && had);
            done?.Invoke(true);
        }

        private void Move(Action change, bool discarded)
        {
            IsInMotion = true;
            change();
            if (discarded)
                PansDiscarded++;
            IsInMotion = false;
        }
    }
}
