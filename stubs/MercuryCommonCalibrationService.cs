// Stand-in for the host's calibration service (CalroVex.MercuryCommonCalibrationService): the calibration types,
// the calibration summary interface and the summary base class the plug-in's DscCalData family derives from (source
// tests, dates, dependencies, temperature range, binary write/read of the base part, copy).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.General.FastSerialization;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentSupport;
using CalroVex.Mercury.General;
using CalroVex.MercuryCommonTestService;

namespace CalroVex.MercuryCommonCalibrationService
{
    /// <summary>
    /// Calibration kinds, one name each. The signal-association names (TotalHeatFlow, ReversingHeatFlow,
    /// DirectHeatCapacity) are kinds of their own.
    /// </summary>
    public enum CalibrationTypes
    {
        None = 0, T1, TZero, TempTransform, KCell, DirectCp, RevCp,
        TotalHeatFlow, ReversingHeatFlow, DirectHeatCapacity
    }

    public interface ICalibrationSummaryBase : IVeryFastSerializable
    {
        IMercuryCalibration InstrumentResponse { get; }
        DateTime Date { get; }
        string Description { get; }
        string SerialNumber { get; }
        MercurySourceTwoGasType GasType { get; }
        MercuryPanType PanType { get; }
        List<ITest> SourceFiles { get; }
        Dictionary<CalibrationTypes, Guid> Dependencies { get; }
        float LowerTemp { get; }
        float UpperTemp { get; }
        string LocalizedType { get; }
    }

    /// <summary>
    /// Base of the calibration summaries: what the calibration came from (source tests, analysis file name, date,
    /// serial number, pan type, temperature range) and what it depends on. The derived summaries build and store
    /// the instrument response. FastWrite/FastRead write and read this base part in its own frame.
    /// </summary>
    public abstract class CalibrationSummaryBase : ICalibrationSummaryBase, INotifyPropertyChanged, IVeryFastSerializable,
        ICloneable, IDeepCopyableFrom, IDisposable
    {
        private const short BaseTypeId = 13570;
        private const byte BaseVersion = 1;

        protected object _instrumentService;
        protected ITestService _testService;
        private IMercuryCalibration _instrumentResponse;
        private MercurySourceTwoGasType _gasType;

        protected CalibrationSummaryBase()
        {
        }

        protected CalibrationSummaryBase(IMercuryInstrument instrumentService, ITestService testService)
        {
            _instrumentService = instrumentService;
            _testService = testService;
        }

        /// <summary>From an analysis file: its source tests, name and temperature range.</summary>
        protected CalibrationSummaryBase(IMercuryInstrument instrumentService, ITestService testService,
            ResultsFile analysisFile) : this(instrumentService, testService)
        {
            Date = DateTime.Now;
            Description = analysisFile.Name ?? "";
            var tests = (analysisFile as ResultsFileMercuryCalAnalysis)?.SourceTests;
            if (tests != null)
                SourceFiles.AddRange(tests.Where(t => t != null));
            else if ((analysisFile as ResultsFileMercury)?.TestObject is ITest own)
                SourceFiles.Add(own);
            PanType = SourceFiles.Select(t => t.SelectedPanType?.PanType ?? MercuryPanType.Unknown).FirstOrDefault();
            SetTemperatureRange(analysisFile);
        }

        /// <summary>From a calibration the instrument holds.</summary>
        protected CalibrationSummaryBase(IMercuryInstrument instrumentService, IMercuryCalibration instrumentResponse)
            : this(instrumentService, (ITestService)null)
        {
            Date = DateTime.Now;
            InstrumentResponse = instrumentResponse;
            Description = instrumentResponse?.CalibrationType.ToString() ?? "";
        }

        protected CalibrationSummaryBase(string serialNumber, IMercuryCalibration instrumentResponse)
        {
            SerialNumber = serialNumber ?? "";
            Date = DateTime.Now;
            InstrumentResponse = instrumentResponse;
            Description = instrumentResponse?.CalibrationType.ToString() ?? "";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Lock object of this summary.</summary>
        public object Key { get; } = new object();

        protected virtual short ObjectTypeId => BaseTypeId;

        public IMercuryCalibration InstrumentResponse
        {
            get { return _instrumentResponse; }
            set
            {
                _instrumentResponse = value;
                RaisePropertyChanged("InstrumentResponse");
            }
        }

        public DateTime Date { get; set; }
        public string Description { get; set; } = "";
        public string SerialNumber { get; set; } = "";
        public MercuryPanType PanType { get; set; }
        public List<ITest> SourceFiles { get; private set; } = new List<ITest>();
        public Dictionary<CalibrationTypes, Guid> Dependencies { get; set; } = new Dictionary<CalibrationTypes, Guid>();
        public float LowerTemp { get; set; }
        public float UpperTemp { get; set; }

        public MercurySourceTwoGasType GasType
        {
            get { return _gasType; }
            set
            {
                _gasType = value;
                RaisePropertyChanged("GasType");
            }
        }

        public virtual string LocalizedType => InstrumentResponse?.CalibrationType.ToString() ?? "";

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Temperature range (°C) of the analysis: its Temperature values, else the source procedures.</summary>
        private void SetTemperatureRange(ResultsFile analysisFile)
        {
            var temps = new List<double>();
            for (int z = 0; z < analysisFile.Count; z++)
            {
                var m = analysisFile[z].Matrix;
                if (m == null || !m.ContainsVariable(VariableConstants.Temperature))
                    continue;
                for (int i = 0; i < m.PointCount; i++)
                {
                    var t = m.GetDouble(VariableConstants.Temperature, i);
                    if (!double.IsNaN(t))
                        temps.Add(t);
                }
            }
            if (temps.Count == 0)
            {
                foreach (var p in SourceFiles.Select(t => t.Procedure).Where(p => p != null && p.Segments.Count > 0))
                {
                    temps.Add(p.GetLowestTempValue());
                    temps.Add(p.GetHighestTempValue());
                }
            }
            if (temps.Count > 0)
            {
                LowerTemp = (float)temps.Min();
                UpperTemp = (float)temps.Max();
            }
        }

        public abstract object Clone();

        public virtual void CopyFrom(object o)
        {
            if (!(o is CalibrationSummaryBase other))
                return;
            _instrumentService = other._instrumentService ?? _instrumentService;
            _testService = other._testService ?? _testService;
            InstrumentResponse = other.InstrumentResponse;
            Date = other.Date;
            Description = other.Description;
            SerialNumber = other.SerialNumber;
            PanType = other.PanType;
            GasType = other.GasType;
            LowerTemp = other.LowerTemp;
            UpperTemp = other.UpperTemp;
            SourceFiles = new List<ITest>(other.SourceFiles);
            Dependencies = new Dictionary<CalibrationTypes, Guid>(other.Dependencies ?? new Dictionary<CalibrationTypes, Guid>());
        }

        /// <summary>Writes the base part (the derived class writes the instrument response after it).</summary>
        public virtual void FastWrite(BinaryWriter writer, object o)
        {
            var helper = new FastSerializationWriteHelper2(BaseTypeId, BaseVersion, writer);
            helper.PreWrite();
            writer.Write(Date.ToBinary());
            writer.Write(Description ?? "");
            writer.Write(SerialNumber ?? "");
            writer.Write((int)PanType);
            writer.Write((int)GasType);
            writer.Write(LowerTemp);
            writer.Write(UpperTemp);
            writer.Write(Dependencies?.Count ?? 0);
            foreach (var d in Dependencies ?? new Dictionary<CalibrationTypes, Guid>())
            {
                writer.Write((int)d.Key);
                writer.Write(d.Value.ToByteArray());
            }
            writer.Write(SourceFiles.Count);
            foreach (var test in SourceFiles)
            {
                writer.Write(test.GetType().AssemblyQualifiedName);
                test.FastWrite(writer, MercuryTest.WithoutCalibrations);
            }
            helper.PostWrite();
        }

        /// <summary>Reads the base part. A summary read without an instrument gets the application's instrument.</summary>
        public virtual bool FastRead(BinaryReader reader, IFastSerializationLog log, object o)
        {
            var helper = new FastSerializationReadHelper2(BaseTypeId, BaseVersion, reader, log, this);
            if (!helper.PreRead(out byte version, out int size))
                return false;
            var plugin = AppInstrument;
            _instrumentService = _instrumentService ?? plugin?.TheMercuryInstrument;
            _testService = _testService ?? plugin?.TheTestService;
            Date = DateTime.FromBinary(reader.ReadInt64());
            Description = reader.ReadString();
            SerialNumber = reader.ReadString();
            PanType = (MercuryPanType)reader.ReadInt32();
            GasType = (MercurySourceTwoGasType)reader.ReadInt32();
            LowerTemp = reader.ReadSingle();
            UpperTemp = reader.ReadSingle();
            Dependencies = new Dictionary<CalibrationTypes, Guid>();
            int n = reader.ReadInt32();
            for (int i = 0; i < n; i++)
                Dependencies[(CalibrationTypes)reader.ReadInt32()] = new Guid(reader.ReadBytes(16));
            SourceFiles = new List<ITest>();
            n = reader.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                var type = Type.GetType(reader.ReadString());
                var test = (type != null ? Activator.CreateInstance(type) : _testService?.CreateEmptyTest()) as ITest;
                if (test is MercuryTest mt)
                    mt.AttachTestService(_testService);
                if (test == null || !test.FastRead(reader, log, null))
                {
                    log?.Log("Source test " + i + " could not be read");
                    break;
                }
                SourceFiles.Add(test);
            }
            helper.PostRead();
            return true;
        }

        public virtual void Dispose()
        {
            PropertyChanged = null;
        }

        /// <summary>The instrument plug-in of the application (null when none is loaded).</summary>
        public static TriosMercuryCommonInstrument AppInstrument =>
            (CalroVex.MainApp.App as CommonComponents.ResultsHandler.InstrumentGeneral.IHasInstrument)?.Instrument
                as TriosMercuryCommonInstrument;

        /// <summary>Writes a summary with its type, so that <see cref="ReadSummary"/> recreates the same class.</summary>
        public static void WriteSummary(BinaryWriter writer, ICalibrationSummaryBase summary)
        {
            using (var ms = new MemoryStream())
            {
                var w = new BinaryWriter(ms);
                summary.FastWrite(w, null);
                w.Flush();
                writer.Write(summary.GetType().AssemblyQualifiedName);
                writer.Write((int)ms.Length);
                writer.Write(ms.ToArray());
            }
        }

        /// <summary>
        /// Reads a summary written by <see cref="WriteSummary"/>: the class is built with its (instrument, test service)
        /// constructor, else its parameterless one, then reads itself. Null when it cannot be read.
        /// </summary>
        public static ICalibrationSummaryBase ReadSummary(BinaryReader reader, IMercuryInstrument instrument,
            ITestService testService, IFastSerializationLog log)
        {
            var type = Type.GetType(reader.ReadString());
            var bytes = reader.ReadBytes(reader.ReadInt32());
            if (type == null)
                return null;
            instrument = instrument ?? AppInstrument?.TheMercuryInstrument;
            try
            {
                var ctor = type.GetConstructors().FirstOrDefault(c =>
                {
                    var p = c.GetParameters();
                    return p.Length == 2 && instrument != null && p[0].ParameterType.IsInstanceOfType(instrument) &&
                           p[1].ParameterType == typeof(ITestService);
                });
                var summary = (ctor != null ? ctor.Invoke(new object[] { instrument, testService })
                    : Activator.CreateInstance(type, true)) as ICalibrationSummaryBase;
                using (var ms = new MemoryStream(bytes))
                {
                    return summary != null && summary.FastRead(new BinaryReader(ms), log, null) ? summary : null;
                }
            }
            catch (Exception e)
            {
                log?.Log("Calibration summary " + type.Name + " could not be read: " + e.Message);
                return null;
            }
        }
    }
}
