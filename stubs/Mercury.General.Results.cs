// Stand-in for the host's Mercury results layer (CalroVex.Mercury.General, results part): instrument
// records (GET/SGMT/DATA/STAT), the procedure preamble and epilogue, the Mercury results file
// (records, instrument procedure, test object, summary scalars, info tables, segment lookup) and its
// calibration-analysis variant, and the print helper.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.General.FastSerialization;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.InstrumentMercury;
using CalroVex.InstrumentMercuryTypes;
using CalroVex.InstrumentMercuryTypes.Segments;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonSignalsService;
using CalroVex.MercuryCommonTestService;
using CalroVex.ThermalCommon;
using CalroVex.Utils;

namespace CalroVex.Mercury.General
{
    #region Records

    /// <summary>One record sent by the instrument during a run (4-character tag and its bytes).</summary>
    public interface IMercuryRecord
    {
        string Tag { get; }
        List<byte> Data { get; }
    }

    public class MercuryRecord : IMercuryRecord
    {
        public MercuryRecord(string tag, List<byte> data)
        {
            Tag = tag;
            Data = data ?? new List<byte>();
        }

        public string Tag { get; }
        public List<byte> Data { get; }

        public virtual MercuryRecord Copy() => new MercuryRecord(Tag, new List<byte>(Data));

        public override string ToString() => $"{Tag} ({Data.Count} bytes)";
    }

    /// <summary>A GET reply: Data = 4-byte little-endian substatus, then the reply's binary form.</summary>
    public class MercuryGetRecord : MercuryRecord
    {
        public const string GetTag = "GET ";

        public MercuryGetRecord(uint substatus, List<byte> payload)
            : base(GetTag, BitConverter.GetBytes(substatus).Concat(payload ?? new List<byte>()).ToList())
        {
            Substatus = substatus;
        }

        public uint Substatus { get; }

        public List<byte> Payload => Data.GetRange(4, Data.Count - 4);

        public override MercuryRecord Copy() => new MercuryGetRecord(Substatus, Payload);

        public override string ToString() => $"GET 0x{Substatus:X} ({Data.Count - 4} bytes)";
    }

    /// <summary>
    /// Run status from the last "STAT" record (Data: 4-byte little-endian status, then optionally one
    /// byte that is non-zero when the run ended with an error).
    /// </summary>
    public class MercuryRunStatus
    {
        public MercuryRunStatus(uint status, bool errorEndStatus)
        {
            Status = status;
            ErrorEndStatus = errorEndStatus;
        }

        public uint Status { get; }
        public bool ErrorEndStatus { get; }
    }

    #endregion

    #region Preamble, epilogue

    /// <summary>Test information written at the start of a run.</summary>
    public class MercuryProcedurePreamble : IInstrumentItem
    {
        public MercuryProcedurePreamble(bool fromInstrument)
        {
            FromInstrument = fromInstrument;
        }

        public bool FromInstrument { get; set; }
        public string AbsoluteFilePath { get; set; } = "";
        public string Test_Name { get; set; } = "";
        public string Test_SampleName { get; set; } = "";
        public string Test_ProcedureName { get; set; } = "";
        public int Test_Id { get; set; }
        public MercuryProcedureType Test_TestType { get; set; }
        public object Test_Standard { get; set; }

        public MercuryProcedurePreamble Clone()
        {
            var copy = (MercuryProcedurePreamble)MemberwiseClone();
            copy.Test_Standard = (Test_Standard as ICloneable)?.Clone() ?? Test_Standard;
            return copy;
        }

        internal void Write(BinaryWriter w)
        {
            w.Write(FromInstrument);
            FastData.WriteString(w, AbsoluteFilePath);
            FastData.WriteString(w, Test_Name);
            FastData.WriteString(w, Test_SampleName);
            FastData.WriteString(w, Test_ProcedureName);
            w.Write(Test_Id);
            w.Write((int)Test_TestType);
            switch (Test_Standard)
            {
                case MercuryHeatCpStandard cp:
                    w.Write((byte)1);
                    cp.WriteToBinary(w, 0);
                    break;
                case MercuryTemperatureKCellStandard t:
                    w.Write((byte)2);
                    t.WriteToBinary(w, 0);
                    break;
                default:
                    w.Write((byte)0);
                    FastData.WriteObject(w, Test_Standard);
                    break;
            }
        }

        internal void Read(BinaryReader r)
        {
            FromInstrument = r.ReadBoolean();
            AbsoluteFilePath = FastData.ReadString(r);
            Test_Name = FastData.ReadString(r);
            Test_SampleName = FastData.ReadString(r);
            Test_ProcedureName = FastData.ReadString(r);
            Test_Id = r.ReadInt32();
            Test_TestType = (MercuryProcedureType)r.ReadInt32();
            switch (r.ReadByte())
            {
                case 1:
                    var cp = new MercuryHeatCpStandard();
                    cp.ReadFromBinary(r, 0);
                    Test_Standard = cp;
                    break;
                case 2:
                    var t = new MercuryTemperatureKCellStandard();
                    t.ReadFromBinary(r, 0);
                    Test_Standard = t;
                    break;
                default:
                    Test_Standard = FastData.ReadObject(r);
                    break;
            }
        }
    }

    /// <summary>Information written at the end of a run.</summary>
    public class MercuryProcedureEpilogue : IInstrumentItem
    {
        public DateTime EndTime { get; set; } = DateTime.Now;

        public MercuryProcedureEpilogue Clone() => (MercuryProcedureEpilogue)MemberwiseClone();
    }

    #endregion

    #region Results files

    /// <summary>
    /// Results file of a Mercury instrument run. Besides the zones it holds the instrument records
    /// (AddRecord), the instrument-layer procedure, preamble and epilogue, and the test object. The
    /// FastWrite/FastRead chain writes these after the base content; on reading, the procedure is rebuilt
    /// through GetDerivedSetProcedureCommand/GetDerivedSegmentFactory and the test through
    /// CreateEmptyTestForDeserializing (both overridden by the instrument plug-in).
    /// </summary>
    public abstract class ResultsFileMercury : ResultsFile
    {
        public const string SummaryBucketName = "Summary";
        private byte[] _testBytes;
        private bool _ownsTestObject;

        protected ResultsFileMercury()
        {
        }

        public int InstrumentProtocolVersion { get; set; }
        public int InstrumentCommonIDDVersion { get; set; }
        public IMercuryProcedure InstrumentLayerProcedure { get; set; }
        public IMercuryProcedure OriginalInstrumentLayerProcedure { get; set; }
        public MercuryProcedurePreamble ProcedurePreamble { get; set; }
        public MercuryProcedureEpilogue ProcedureEpilogue { get; set; }
        public ITest TestObject { get; set; }
        public List<IMercuryRecord> Records { get; } = new List<IMercuryRecord>();

        /// <summary>The GET replies of the file (the "get bucket" the info tables are built from).</summary>
        public List<MercuryGetRecord> GetRecords => Records.OfType<MercuryGetRecord>().ToList();

        /// <summary>Status of the last STAT record, or null when the file has none.</summary>
        public MercuryRunStatus LastStatusInFile
        {
            get
            {
                var rec = Records.LastOrDefault(r => r.Tag == "STAT");
                if (rec == null || rec.Data.Count < 4)
                {
                    return null;
                }
                var bytes = rec.Data.ToArray();
                return new MercuryRunStatus(BitConverter.ToUInt32(bytes, 0), bytes.Length > 4 && bytes[4] != 0);
            }
        }

        /// <summary>The summary scalars (filled by SetUniqueSummaryScalars whenever the file is written).</summary>
        public ScalarBucket SummaryScalars => ScalarPool.GetBucket(SummaryBucketName);

        public virtual ISignalsService SignalsService => null;

        public virtual ITestService TestService => null;

        protected override Sample CreateSample() => new SampleThermal();

        public override Dictionary<string, string> Metadata
        {
            get
            {
                var metadata = base.Metadata;
                metadata["instrumentprotocolversion"] = InstrumentProtocolVersion.ToString(CultureInfo.InvariantCulture);
                if (ProcedurePreamble != null)
                {
                    metadata["procedurename"] = ProcedurePreamble.Test_ProcedureName ?? "";
                    metadata["testtype"] = ProcedurePreamble.Test_TestType.ToString();
                }
                if (InstrumentLayerProcedure != null)
                {
                    metadata["procedureGUID"] = InstrumentLayerProcedure.ProcedureGuid.ToString();
                }
                // The file records the instrument's serial number in its cell-info reply (none recorded: "").
                var cellInfo = new CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.FEP.DSCCmdGetFEPCellInfoResponse();
                var record = GetRecords.FirstOrDefault(r => r.Substatus == (uint)CalroVex.InstrumentMercuryTypesDsc.TA_DSC_CMD_EXTID.FEP_GET_CELL_INFO);
                if (record != null)
                {
                    cellInfo.FromBinary(record.Payload, InstrumentProtocolVersion, out _);
                }
                metadata["serialnumber"] = metadata["cellserialnumber"] = cellInfo.CellSerialNumber ?? "";
                return metadata;
            }
        }

        #region Plug-in hooks

        /// <summary>An empty set-procedure command of the instrument (used to read the stored procedure).</summary>
        public virtual MercuryProcedure GetDerivedSetProcedureCommand() => null;

        public virtual MercuryInstrumentItemSegmentFactory GetDerivedSegmentFactory() => new MercuryInstrumentItemSegmentFactory();

        public virtual IEnumerable<string[]> GetProcedureParameters(List<MercuryGetRecord> getBucket) => new List<string[]>();

        public virtual IEnumerable<string[]> GetLocalizedSignalsList(List<MercuryGetRecord> getBucket) => new List<string[]>();

        public virtual IEnumerable<string[]> GetConfigurationParameters(List<MercuryGetRecord> getBucket)
        {
            return new List<string[]>
            {
                new[] { "Instrument Type", InstrumentType.ToString(), "InstrumentType" },
                new[] { "Instrument Protocol Version", InstrumentProtocolVersion.ToString(CultureInfo.CurrentCulture), "InstrumentProtocolVersion" },
            };
        }

        public virtual IEnumerable<string[]> GetVersionParameters(List<MercuryGetRecord> getBucket)
        {
            return new List<string[]>
            {
                new[] { "Common IDD Version", InstrumentCommonIDDVersion.ToString(CultureInfo.CurrentCulture), "CommonIDDVersion" },
            };
        }

        public virtual IEnumerable<string[]> GetCalibrationLog(List<MercuryGetRecord> getBucket) => new List<string[]>();

        /// <summary>Sets the instrument-specific summary scalars.</summary>
        protected virtual void SetUniqueSummaryScalars(ScalarBucket summaryScalars)
        {
        }

        /// <summary>Refills the summary bucket: general values, then the instrument-specific ones.</summary>
        public void UpdateSummaryScalars()
        {
            var summary = SummaryScalars;
            summary.Clear();
            summary[ScalarIds.SampleName].SetValue(Sample?.Name ?? "");
            if (ScalarPool.MainBucket.Contains(ScalarIds.RunDateTime))
            {
                summary[ScalarIds.RunDateTime].SetValue((SuperValue)ScalarPool.MainBucket[ScalarIds.RunDateTime]);
            }
            SetUniqueSummaryScalars(summary);
        }

        /// <summary>
        /// Keeps a record of the run. A SGMT record (4-byte segment id, 4-byte segment index) also
        /// tags the newest zone with its procedure segment.
        /// </summary>
        public virtual void AddRecord(IMercuryRecord record)
        {
            lock (Key)
            {
                Records.Add(record);
                if (record.Tag == "SGMT" && record.Data.Count >= 4 && Count > 0)
                {
                    var bytes = record.Data.ToArray();
                    var zone = this[Count - 1];
                    if (zone.SegmentId == 0)
                    {
                        SetProcedureSegment(zone, BitConverter.ToUInt32(bytes, 0), bytes.Length >= 8 ? BitConverter.ToInt32(bytes, 4) : -1);
                    }
                }
            }
        }

        /// <summary>Tags a zone with the procedure segment that produced it.</summary>
        public void SetProcedureSegment(ResultsZone zone, uint segmentId, int segmentIndex)
        {
            zone.SegmentId = segmentId;
            zone.SegmentIndex = segmentIndex;
            zone.ScalarPool.MainBucket[ThermalScalarIds.SegmentId].SetValue(segmentId);
        }

        /// <summary>The procedure segment of a zone (null when the zone has no segment).</summary>
        public IMercurySegment GetProcedureSegment(ResultsZone zone)
        {
            if (zone == null)
            {
                return null;
            }
            var id = zone.SegmentId;
            if (id == 0 && zone.ScalarPool.MainBucket.Contains(ThermalScalarIds.SegmentId))
            {
                id = zone.ScalarPool.MainBucket[ThermalScalarIds.SegmentId].GetUInt();
            }
            var segments = InstrumentLayerProcedure?.ToList() ?? new List<IMercurySegment>();
            if (zone.SegmentIndex >= 0 && zone.SegmentIndex < segments.Count && (id == 0 || segments[zone.SegmentIndex].Id == id))
            {
                return segments[zone.SegmentIndex];
            }
            if (id == 0)
            {
                return null;
            }
            return segments.FirstOrDefault(s => s.Id == id) ?? GetDerivedSegmentFactory()?.CreateSegmentForId(id) as IMercurySegment;
        }

        /// <summary>An empty test object of the instrument, filled when the file is read.</summary>
        protected virtual ITest CreateEmptyTestForDeserializing() => null;

        protected virtual MercuryPrintHelper GetPrintHelper() => null;

        /// <summary>The print helper of this file's instrument.</summary>
        public MercuryPrintHelper PrintHelper => GetPrintHelper();

        #endregion

        #region Copy, serialization, dispose

        public override void CopyFrom(object o)
        {
            base.CopyFrom(o);
            var src = o as ResultsFileMercury;
            if (src == null)
            {
                return;
            }
            lock (src.Key)
            {
                InstrumentProtocolVersion = src.InstrumentProtocolVersion;
                InstrumentCommonIDDVersion = src.InstrumentCommonIDDVersion;
                InstrumentLayerProcedure = CopyProcedure(src.InstrumentLayerProcedure);
                OriginalInstrumentLayerProcedure = ReferenceEquals(src.OriginalInstrumentLayerProcedure, src.InstrumentLayerProcedure)
                    ? InstrumentLayerProcedure
                    : CopyProcedure(src.OriginalInstrumentLayerProcedure);
                ProcedurePreamble = src.ProcedurePreamble?.Clone();
                ProcedureEpilogue = src.ProcedureEpilogue?.Clone();
                TestObject = src.TestObject;
                _testBytes = src._testBytes;
                Records.Clear();
                foreach (var r in src.Records)
                {
                    Records.Add((r as MercuryRecord)?.Copy() ?? new MercuryRecord(r.Tag, new List<byte>(r.Data)));
                }
            }
        }

        private IMercuryProcedure CopyProcedure(IMercuryProcedure procedure)
        {
            var bytes = ProcedureBytes(procedure);
            return bytes == null ? procedure : ReadProcedure(bytes) ?? procedure;
        }

        private static byte[] ProcedureBytes(IMercuryProcedure procedure)
        {
            return (procedure as CalroVex.MercuryDeviceSupport.MercuryInstrumentItem)?.ToBinary().ToArray();
        }

        private IMercuryProcedure ReadProcedure(byte[] bytes)
        {
            var procedure = GetDerivedSetProcedureCommand();
            if (procedure == null)
            {
                return null;
            }
            procedure.SegmentFactory = GetDerivedSegmentFactory();
            procedure.FromBinary(new List<byte>(bytes), InstrumentProtocolVersion, out var exception);
            return exception == null ? procedure : null;
        }

        protected override void FastWriteContent(BinaryWriter writer)
        {
            UpdateSummaryScalars();
            base.FastWriteContent(writer);
            writer.Write(InstrumentProtocolVersion);
            writer.Write(InstrumentCommonIDDVersion);
            WriteBlob(writer, ProcedureBytes(InstrumentLayerProcedure));
            var sameOriginal = ReferenceEquals(OriginalInstrumentLayerProcedure, InstrumentLayerProcedure);
            writer.Write(sameOriginal);
            if (!sameOriginal)
            {
                WriteBlob(writer, ProcedureBytes(OriginalInstrumentLayerProcedure));
            }
            writer.Write(ProcedurePreamble != null);
            ProcedurePreamble?.Write(writer);
            writer.Write(ProcedureEpilogue != null);
            if (ProcedureEpilogue != null)
            {
                writer.Write(ProcedureEpilogue.EndTime.ToBinary());
            }
            writer.Write(Records.Count);
            foreach (var r in Records)
            {
                writer.Write(r.Tag ?? "");
                WriteBlob(writer, r.Data.ToArray());
            }
            WriteTest(writer, TestObject, _testBytes);
        }

        /// <summary>Writes a test object: its type name and its FastWrite bytes (kept bytes when the test is absent).</summary>
        protected static void WriteTest(BinaryWriter writer, ITest test, byte[] keptBytes = null)
        {
            if (test == null)
            {
                FastData.WriteString(writer, keptBytes == null ? null : "");
                WriteBlob(writer, keptBytes);
                return;
            }
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                test.FastWrite(w, null);
                w.Flush();
                FastData.WriteString(writer, test.GetType().AssemblyQualifiedName);
                WriteBlob(writer, ms.ToArray());
            }
        }

        /// <summary>
        /// Reads a test written by WriteTest into CreateEmptyTestForDeserializing()'s object, or (when
        /// that gives none) into a new object of the written type. Returns null when it cannot be read.
        /// </summary>
        protected ITest ReadTest(BinaryReader reader, IFastSerializationLog log, out byte[] bytes)
        {
            var typeName = FastData.ReadString(reader);
            bytes = ReadBlob(reader);
            if (bytes == null)
            {
                return null;
            }
            ITest test = null;
            try
            {
                test = CreateEmptyTestForDeserializing();
            }
            catch (Exception e)
            {
                log?.Log("No test from the instrument: " + e.Message);
            }
            try
            {
                if (test == null && !string.IsNullOrEmpty(typeName))
                {
                    var type = FastData.ResolveType(typeName);
                    test = type == null ? null : Activator.CreateInstance(type, true) as ITest;
                }
                if (test != null)
                {
                    using (var ms = new MemoryStream(bytes))
                    using (var r = new BinaryReader(ms))
                    {
                        return test.FastRead(r, log, null) ? test : null;
                    }
                }
            }
            catch (Exception e)
            {
                // The bytes are kept and written again on save.
                log?.Log("Test object not restored: " + e.Message);
            }
            return null;
        }

        protected override void FastReadContent(BinaryReader reader, IFastSerializationLog log, byte version)
        {
            base.FastReadContent(reader, log, version);
            InstrumentProtocolVersion = reader.ReadInt32();
            InstrumentCommonIDDVersion = reader.ReadInt32();
            var procedureBytes = ReadBlob(reader);
            InstrumentLayerProcedure = procedureBytes == null ? null : ReadProcedure(procedureBytes);
            if (reader.ReadBoolean())
            {
                OriginalInstrumentLayerProcedure = InstrumentLayerProcedure;
            }
            else
            {
                var original = ReadBlob(reader);
                OriginalInstrumentLayerProcedure = original == null ? null : ReadProcedure(original);
            }
            ProcedurePreamble = null;
            if (reader.ReadBoolean())
            {
                ProcedurePreamble = new MercuryProcedurePreamble(false);
                ProcedurePreamble.Read(reader);
            }
            ProcedureEpilogue = reader.ReadBoolean() ? new MercuryProcedureEpilogue { EndTime = DateTime.FromBinary(reader.ReadInt64()) } : null;
            Records.Clear();
            var n = reader.ReadInt32();
            for (var i = 0; i < n; i++)
            {
                var tag = reader.ReadString();
                var data = ReadBlob(reader) ?? new byte[0];
                if (tag == MercuryGetRecord.GetTag && data.Length >= 4)
                {
                    Records.Add(new MercuryGetRecord(BitConverter.ToUInt32(data, 0), data.Skip(4).ToList()));
                }
                else
                {
                    Records.Add(new MercuryRecord(tag, data.ToList()));
                }
            }
            TestObject = ReadTest(reader, log, out _testBytes);
            _ownsTestObject = TestObject != null;
        }

        protected static void WriteBlob(BinaryWriter w, byte[] bytes)
        {
            w.Write(bytes?.Length ?? -1);
            if (bytes != null)
            {
                w.Write(bytes);
            }
        }

        protected static byte[] ReadBlob(BinaryReader r)
        {
            var n = r.ReadInt32();
            return n < 0 ? null : r.ReadBytes(n);
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && !AlreadyDisposed)
            {
                if (_ownsTestObject && TestObject is IDisposable disposable)
                {
                    disposable.Dispose();
                }
                TestObject = null;
                Records.Clear();
            }
            base.Dispose(isDisposing);
        }

        #endregion
    }

    /// <summary>Results file produced by a calibration analysis; holds the calibration summaries.</summary>
    public class ResultsFileMercuryCalAnalysis : ResultsFileMercury
    {
        public ResultsFileMercuryCalAnalysis()
        {
        }

        protected override short ObjectTypeId => 13616;

        public List<ICalibrationSummaryBase> AnalysisSummaries { get; set; }

        /// <summary>True once the summaries have been applied to the instrument.</summary>
        public bool CalIsApplied { get; set; }

        /// <summary>The tests of the runs the analysis was made from.</summary>
        public List<ITest> SourceTests { get; set; } = new List<ITest>();

        public override bool ShouldAddView(ResultsZone zone) => base.ShouldAddView(zone);

        public override void CopyFrom(object o)
        {
            base.CopyFrom(o);
            if (o is ResultsFileMercuryCalAnalysis src)
            {
                CalIsApplied = src.CalIsApplied;
                SourceTests = src.SourceTests == null ? null : new List<ITest>(src.SourceTests);
                AnalysisSummaries = src.AnalysisSummaries?.Select(s => (ICalibrationSummaryBase)((s as ICloneable)?.Clone() ?? s)).ToList();
            }
        }

        protected override void FastWriteContent(BinaryWriter writer)
        {
            base.FastWriteContent(writer);
            writer.Write(CalIsApplied);
            writer.Write(AnalysisSummaries?.Count ?? -1);
            foreach (var s in AnalysisSummaries ?? new List<ICalibrationSummaryBase>())
            {
                FastData.WriteObject(writer, s);
            }
            writer.Write(SourceTests?.Count ?? 0);
            foreach (var t in SourceTests ?? new List<ITest>())
            {
                WriteTest(writer, t);
            }
        }

        protected override void FastReadContent(BinaryReader reader, IFastSerializationLog log, byte version)
        {
            base.FastReadContent(reader, log, version);
            CalIsApplied = reader.ReadBoolean();
            var n = reader.ReadInt32();
            AnalysisSummaries = n < 0 ? null : new List<ICalibrationSummaryBase>();
            for (var i = 0; i < n; i++)
            {
                if (FastData.ReadObject(reader, log) is ICalibrationSummaryBase summary)
                {
                    AnalysisSummaries.Add(summary);
                }
            }
            SourceTests = new List<ITest>();
            n = reader.ReadInt32();
            for (var i = 0; i < n; i++)
            {
                var test = ReadTest(reader, log, out var bytes);
                if (test != null)
                {
                    SourceTests.Add(test);
                }
            }
        }
    }

    #endregion

    #region Printing

    /// <summary>One labelled value of a printed report.</summary>
    public interface IParameterInformation
    {
        string Label { get; }
        object Value { get; }
        string Units { get; }
    }

    public class ParameterInformation : IParameterInformation
    {
        public ParameterInformation(string label, object value, string units)
        {
            Label = label;
            Value = value;
            Units = units ?? "";
        }

        public string Label { get; }
        public object Value { get; }
        public string Units { get; }

        public override string ToString()
        {
            var value = Value is IFormattable f ? f.ToString(null, CultureInfo.CurrentCulture) : Convert.ToString(Value, CultureInfo.CurrentCulture);
            return string.IsNullOrEmpty(Units) ? $"{Label} : {value}" : $"{Label} : {value} {Units}";
        }
    }

    /// <summary>Builds the sample and procedure sections of a printed report for a results document.</summary>
    public class MercuryPrintHelper
    {
        public MercuryPrintHelper(IAppDoc appDoc)
        {
            AppDoc = appDoc;
        }

        public IAppDoc AppDoc { get; }

        public ResultsFileMercury ResultsFile => (AppDoc as IResults)?.Results as ResultsFileMercury;

        public ITest CurrentTest => ResultsFile?.TestObject;

        public Sample GetSample() => (AppDoc as IResults)?.Results?.Sample;

        protected void AppendParameter(List<IParameterInformation> list, string label, object value, object units = null)
        {
            list.Add(new ParameterInformation(label, value, units?.ToString()));
        }

        protected virtual string RetrieveSampleText()
        {
            var sample = GetSample();
            if (sample == null)
            {
                return "";
            }
            var text = new StringBuilder();
            text.AppendLine("Sample : " + sample.Name);
            text.AppendLine("Operator : " + sample.Operator);
            text.AppendLine("Project : " + sample.Project);
            text.AppendLine("Notes : " + sample.Notes);
            return text.ToString();
        }

        protected virtual List<IParameterInformation> RetrieveSampleParameters()
        {
            var list = new List<IParameterInformation>();
            var sample = GetSample();
            if (sample != null)
            {
                AppendParameter(list, "Sample", sample.Name);
                AppendParameter(list, "Operator", sample.Operator);
                AppendParameter(list, "Project", sample.Project);
                AppendParameter(list, "Notes", sample.Notes);
            }
            return list;
        }

        protected virtual List<IParameterInformation> RetrieveAdvancedProcedureParameters() => new List<IParameterInformation>();

        public string SampleText => RetrieveSampleText();

        public List<IParameterInformation> SampleParameters => RetrieveSampleParameters();

        public List<IParameterInformation> AdvancedProcedureParameters => RetrieveAdvancedProcedureParameters();

        /// <summary>The whole report: sample text, sample parameters, advanced procedure parameters.</summary>
        public string BuildReport()
        {
            var report = new StringBuilder();
            report.AppendLine("[Sample]");
            report.Append(SampleText);
            report.AppendLine("[Sample parameters]");
            foreach (var p in SampleParameters)
            {
                report.AppendLine(p.ToString());
            }
            report.AppendLine("[Advanced procedure parameters]");
            foreach (var p in AdvancedProcedureParameters)
            {
                report.AppendLine(p.ToString());
            }
            return report.ToString();
        }
    }

    #endregion
}
