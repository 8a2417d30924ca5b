// Stand-in for the host's Mercury transformation layer (CalroVex.Mercury.General.Transformations): the base class of the
// calibration transformations (gate checks, LastResult, analysis scalars), the temperature / cell-constant peak analysis
// (onset and enthalpy of a melting peak), the calibration-summary row type TempCalKCellAnalysis
// (CalroVex.Mercury.General.CalibrationSummary).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using CalroVex.CommonComponents.Analysis;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.General.FastSerialization;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentSupport;
using CalroVex.Mercury.General.CalibrationSummary;
using CalroVex.ThermalCommon;
using CalroVex.ThermalCommon.Calibration;
using CalroVex.Utils;

namespace CalroVex.Mercury.General.Transformations
{
    public interface IMercuryTransformationBase
    {
        string Type { get; }
        AutoCalResult LastResult { get; }
        bool SetAnalysisSummarries(ResultsFileMercuryCalAnalysis file, TriosMercuryCommonInstrument instrument);
    }

    public interface IMercuryAutoCalCheck
    {
        bool CanTransform(List<ResultsFile> results, ref AutoCalResult result);
    }

    public interface IMercuryAutoCalCheckOut
    {
        bool CanTransform(List<ResultsFile> results, out AutoCalResult result);
    }

    /// <summary>A transformation the auto-calibration sequences can check (ref or out form) before they run it.</summary>
    public interface IMercuryAutoCalSupportedTransformation : IMercuryAutoCalCheck, IMercuryAutoCalCheckOut
    {
        AutoCalResult LastResult { get; }
    }

    /// <summary>Base of the Mercury calibration transformations.</summary>
    public abstract class MercuryTransformationBase : ResultsTransformation, IMercuryTransformationBase, IMercuryAutoCalSupportedTransformation
    {
        /// <summary>When set, the reasons a CanTransform check fails are logged.</summary>
        public bool CanTransformLoggingEnabled { get; set; } = true;

        /// <summary>Outcome of the last check or transformation.</summary>
        public AutoCalResult LastResult { get; set; }

        public override bool CanTransform(List<ResultsFile> results)
        {
            if (results == null || results.Any(r => r == null))
            {
                LastResult = AutoCalResult.FileInvalid;
                return false;
            }
            return true;
        }

        public bool CanTransform(List<ResultsFile> results, ref AutoCalResult result)
        {
            bool ok = CanTransform(results);
            result = LastResult;
            return ok;
        }

        bool IMercuryAutoCalCheckOut.CanTransform(List<ResultsFile> results, out AutoCalResult result)
        {
            bool ok = CanTransform(results);
            result = LastResult;
            return ok;
        }

        /// <summary>Creates the calibration summaries of an analysis file; false when none could be made.</summary>
        public virtual bool SetAnalysisSummarries(ResultsFileMercuryCalAnalysis file, TriosMercuryCommonInstrument instrument)
        {
            return false;
        }

        /// <summary>
        /// Common analysis-file scalars and metadata: run date, the names and tests (SourceTests) of the source files and
        /// a procedure GUID that identifies this calibration (kept if the file already has one).
        /// </summary>
        public virtual void SetAnalysisScalarsAndMeta(List<ResultsFile> inputFiles, ResultsFileMercuryCalAnalysis analysisFile)
        {
            var file = (ResultsFile)analysisFile;
            var bucket = file.ScalarPool.MainBucket;
            bucket[CalroVex.CommonComponents.General.ScalarIds.RunDateTime].SetValue(DateTime.Now);
            if (!file.Metadata.ContainsKey("procedureGUID"))
                file.Metadata["procedureGUID"] = file.Id.ToString();
            file.Metadata["transformation"] = Type;
            file.Metadata["sourceFiles"] = string.Join(";", inputFiles.Select(f => f.Name));
            if (analysisFile.SourceTests == null)
                analysisFile.SourceTests = new List<CalroVex.MercuryCommonTestService.ITest>();
            foreach (var input in inputFiles)
            {
                var test = (input as ResultsFileMercury)?.TestObject;
                if (test != null && !analysisFile.SourceTests.Contains(test))
                    analysisFile.SourceTests.Add(test);
            }
        }

        public void LogInputFiles(List<ResultsFile> results)
        {
            MainAppNotify.NotifyNoDialogDebug(TransformationName + " input files: " + string.Join(", ", results.Select(r => r?.Name ?? "<null>")));
        }

        /// <summary>The cell serial number held by the analysis file ("" when unknown).</summary>
        public string GetSerialNumber(ResultsFileMercuryCalAnalysis analysisFile)
        {
            var bucket = ((ResultsFile)analysisFile).ScalarPool.MainBucket;
            return bucket.Contains(ThermalScalarIds.CellSerialNumber) ? bucket[ThermalScalarIds.CellSerialNumber].GetString() ?? "" : "";
        }

        /// <summary>
        /// True when the zone exists, holds at least <paramref name="minPoints"/> points and, where the file says which
        /// segment produced it, is a ramp.
        /// </summary>
        public static bool HasCalData(ResultsFile file, int zoneIndex, int minPoints = 200)
        {
            if (file == null || zoneIndex < 0 || zoneIndex >= file.Count) return false;
            var zone = file[zoneIndex];
            if (zone == null || zone.Matrix.PointCount < minPoints) return false;
            var bucket = zone.ScalarPool.MainBucket;
            if (bucket.Contains(ThermalScalarIds.SegmentId))
                return bucket[ThermalScalarIds.SegmentId].GetUInt() == CalroVex.InstrumentMercuryTypes.Segments.MercurySegmentIds.RampSegment;
            var segment = (file as ResultsFileMercury)?.GetProcedureSegment(zone);
            return segment == null || (uint)segment.Id == CalroVex.InstrumentMercuryTypes.Segments.MercurySegmentIds.RampSegment;
        }

        /// <summary>True when the zone holds every variable; otherwise <paramref name="missing"/> names the absent ones.</summary>
        public static bool HasVariables(ResultsFile file, List<Guid> variables, int zoneIndex, out StringBuilder missing)
        {
            missing = new StringBuilder();
            if (file == null || zoneIndex < 0 || zoneIndex >= file.Count)
            {
                missing.Append("zone " + zoneIndex + " not found");
                return false;
            }
            var matrix = file[zoneIndex].Matrix;
            foreach (var id in variables)
            {
                if (matrix.ContainsVariable(id)) continue;
                if (missing.Length > 0) missing.Append(", ");
                missing.Append(VariablesManager.Instance.FindVariable(id)?.Name ?? id.ToString());
            }
            return missing.Length == 0;
        }
    }

    /// <summary>Onset temperature, enthalpy and leading-edge slope of a melting peak.</summary>
    public class EnthalpyOnsetResult
    {
        /// <summary>Peak area over the baseline per gram of sample, J/g.</summary>
        public float Enthalpy { get; set; }

        /// <summary>Extrapolated onset temperature, deg C.</summary>
        public float TemperatureOnset { get; set; }

        /// <summary>Slope of the leading-edge tangent, heat-flow units per deg C.</summary>
        public float OnsetSlope { get; set; }
    }

    /// <summary>
    /// Analysis of the melting peak of a temperature / cell-constant calibration run (the last zone of the file, a ramp
    /// through the melt of a standard). The integration limits found by the last analysis are kept in LeftTemp / RightTemp.
    /// </summary>
    public class MercuryTempCalKCellAnalysisHelper
    {
        public double LeftTemp { get; private set; } = double.NaN;

        public double RightTemp { get; private set; } = double.NaN;

        /// <summary>A summary row for the run, holding its standard; null when the file has no temperature standard.</summary>
        public TempCalKCellAnalysis CreateFileAnalysisObject(ResultsFileMercury rf)
        {
            var standard = rf?.TestObject?.Standard as MercuryTemperatureKCellStandard;
            if (standard == null) return null;
            var analysis = new TempCalKCellAnalysis { Standard = standard, ApplyTempOffset = true, ApplyKCell = true };
            var meta = ((ResultsFile)rf).Metadata;
            if (meta.ContainsKey("procedureGUID") && Guid.TryParse(meta["procedureGUID"], out var id))
                analysis.ResultFileProcedureGuid = id;
            return analysis;
        }

        /// <summary>
        /// Melting-peak analysis of heat flow against temperature in the last zone of the file.
        /// Pre- and post-melt lines are fitted to the first and last tenth of the points; the integration limits are
        /// where the signal returns to them, and the baseline runs from the pre-melt line at the left limit to the
        /// post-melt line at the right limit. Enthalpy (J/g): the area between signal and baseline over time; a normalised
        /// signal (W/g) gives J/g directly, a heat flow in W is divided by the sample mass (kg in the results file).
        /// Onset: the intersection of the pre-melt baseline with the tangent at the steepest point of the leading edge (deg C);
        /// OnsetSlope is that tangent's slope. All zero when no peak is found.
        /// </summary>
        public EnthalpyOnsetResult GetEnthalpyAndTempOnset(ResultsFileMercury rf, Guid heatFlowVar, Guid tempVar)
        {
            var result = new EnthalpyOnsetResult();
            LeftTemp = RightTemp = double.NaN;
            var file = (ResultsFile)rf;
            if (file == null || file.Count == 0) return result;
            var m = file[file.Count - 1].Matrix;
            if (!m.ContainsVariable(heatFlowVar) || !m.ContainsVariable(tempVar)) return result;
            bool hasTime = m.ContainsVariable(VariableConstants.ExperimentTimeSeconds);
            var T = new List<double>();
            var H = new List<double>();
            var t = new List<double>();
            for (int i = 0; i < m.PointCount; i++)
            {
                double x = m.GetDouble(tempVar, i), y = m.GetDouble(heatFlowVar, i);
                double s = hasTime ? m.GetDouble(VariableConstants.ExperimentTimeSeconds, i) : i;
                if (double.IsNaN(x) || double.IsNaN(y) || double.IsNaN(s)) continue;
                T.Add(x);
                H.Add(y);
                t.Add(s);
            }
            int n = T.Count;
            if (n < 20) return result;

            // pre- and post-melt lines from the first and last 10 % of the points
            int w = Math.Max(n / 10, 3);
            var pre = LinearFit(T, H, 0, w);
            var post = LinearFit(T, H, n - w, w);
            double noise = Math.Max(Residual(T, H, pre, 0, w), Residual(T, H, post, n - w, w));
            // trial baseline between the two lines' mid points -> peak = largest departure
            double xa = Mean(T, 0, w), xb = Mean(T, n - w, w);
            double ya = pre.Item1 + pre.Item2 * xa, yb = post.Item1 + post.Item2 * xb;
            Func<double, double> trial = x => xb == xa ? ya : ya + (x - xa) * (yb - ya) / (xb - xa);
            int p = 0;
            for (int i = 1; i < n; i++)
                if (Math.Abs(H[i] - trial(T[i])) > Math.Abs(H[p] - trial(T[p]))) p = i;
            double height = H[p] - trial(T[p]);
            double sign = Math.Sign(height);
            if (sign == 0 || Math.Abs(height) < 5 * noise) return result;

            // integration limits: where the signal comes back to its pre-/post-melt line (within 0.5 % of the peak height
            // or three times the noise)
            Func<int, double> preLine = i => pre.Item1 + pre.Item2 * T[i];
            Func<int, double> postLine = i => post.Item1 + post.Item2 * T[i];
            double tol = Math.Max(0.005 * Math.Abs(height), 3 * noise);
            int left = p, right = p;
            while (left > 0 && sign * (H[left] - preLine(left)) > tol) left--;
            while (right < n - 1 && sign * (H[right] - postLine(right)) > tol) right++;
            if (right - left < 3 || p - left < 2) return result;
            LeftTemp = T[left];
            RightTemp = T[right];

            // baseline: straight line (over time) from the pre-melt line at the left limit to the post-melt line at the
            // right limit; area between signal and baseline over time
            double yl = preLine(left), yr = postLine(right);
            Func<int, double> baseline = i => t[right] == t[left] ? yl : yl + (t[i] - t[left]) * (yr - yl) / (t[right] - t[left]);
            double area = 0;
            for (int i = left; i < right; i++)
                area += 0.5 * (sign * (H[i] - baseline(i)) + sign * (H[i + 1] - baseline(i + 1))) * (t[i + 1] - t[i]);
            if (!hasTime)
            {
                // no time signal: integrate over temperature and divide by the mean heating rate (deg C per point = per second)
                double rate = (T[right] - T[left]) / (right - left);
                area = 0;
                for (int i = left; i < right; i++)
                    area += 0.5 * (sign * (H[i] - baseline(i)) + sign * (H[i + 1] - baseline(i + 1))) * (T[i + 1] - T[i]);
                area = rate != 0 ? area / rate : 0;
            }
            bool normalised = heatFlowVar == ThermalVariableConstants.NormalizedHeatFlowT1Filt || heatFlowVar == ThermalVariableConstants.NormalizedHeatFlowT4Filt
                              || heatFlowVar == ThermalVariableConstants.NormalizedHeatFlowT4PFilt;
            double massKg = SampleMassKg(file);
            double enthalpy = normalised ? area : (massKg > 0 ? area / (massKg * 1000.0) : double.NaN);

            // leading edge: steepest point between the left limit and the peak; tangent by a least-squares line over
            // the points around it
            int steep = left + 1;
            for (int i = left + 1; i < p; i++)
            {
                double d = T[i + 1] != T[i - 1] ? sign * (H[i + 1] - H[i - 1]) / (T[i + 1] - T[i - 1]) : 0;
                double best = T[steep + 1] != T[steep - 1] ? sign * (H[steep + 1] - H[steep - 1]) / (T[steep + 1] - T[steep - 1]) : 0;
                if (d > best) steep = i;
            }
            int half = Math.Max((p - left) / 6, 1);
            int from = Math.Max(left, steep - half), to = Math.Min(p, steep + half);
            var edge = LinearFit(T, H, from, to - from + 1);
            // baseline tangent: the pre-melt line
            double bSlope = pre.Item2, bOffset = pre.Item1;
            double onset = edge.Item2 != bSlope ? (bOffset - edge.Item1) / (edge.Item2 - bSlope) : T[left];

            result.Enthalpy = (float)enthalpy;
            result.TemperatureOnset = (float)onset;
            result.OnsetSlope = (float)edge.Item2;
            return result;
        }

        /// <summary>Equilibrate (start) temperature of the run: the first temperature of the last zone.</summary>
        public static double GetStartTemp(ResultsFileMercury rf)
        {
            var temps = LastZoneTemperatures(rf);
            return temps.Count > 0 ? temps[0] : double.NaN;
        }

        /// <summary>Temperature at which the ramp stops: the last temperature of the last zone.</summary>
        public static double GetRampStopTemp(ResultsFileMercury rf)
        {
            var temps = LastZoneTemperatures(rf);
            return temps.Count > 0 ? temps[temps.Count - 1] : double.NaN;
        }

        private static List<double> LastZoneTemperatures(ResultsFileMercury rf)
        {
            var list = new List<double>();
            var file = (ResultsFile)rf;
            if (file == null || file.Count == 0) return list;
            var m = file[file.Count - 1].Matrix;
            Guid id = m.ContainsVariable(VariableConstants.Temperature) ? VariableConstants.Temperature : ThermalVariableConstants.SampleTCUncalib;
            if (!m.ContainsVariable(id)) return list;
            for (int i = 0; i < m.PointCount; i++)
            {
                double v = m.GetDouble(id, i);
                if (!double.IsNaN(v)) list.Add(v);
            }
            return list;
        }

        /// <summary>Sample mass in kg (the results file keeps masses in kg; a value above 1 is taken as mg).</summary>
        private static double SampleMassKg(ResultsFile file)
        {
            var sample = file.Sample as SampleThermal;
            if (sample == null) return double.NaN;
            return sample.SampleSize > 1.0 ? sample.SampleSize * 1e-6 : sample.SampleSize;
        }

        private static double Mean(List<double> v, int start, int count) => v.Skip(start).Take(count).Average();

        /// <summary>Least-squares line (offset, slope) of y against x over [start, start + count).</summary>
        private static Tuple<double, double> LinearFit(List<double> x, List<double> y, int start, int count)
        {
            double mx = Mean(x, start, count), my = Mean(y, start, count), sxx = 0, sxy = 0;
            for (int i = start; i < start + count; i++)
            {
                sxx += (x[i] - mx) * (x[i] - mx);
                sxy += (x[i] - mx) * (y[i] - my);
            }
            double slope = sxx > 0 ? sxy / sxx : 0;
            return Tuple.Create(my - slope * mx, slope);
        }

        private static double Residual(List<double> x, List<double> y, Tuple<double, double> line, int start, int count)
        {
            double s = 0;
            for (int i = start; i < start + count; i++)
            {
                double d = y[i] - (line.Item1 + line.Item2 * x[i]);
                s += d * d;
            }
            return Math.Sqrt(s / count);
        }
    }
}

namespace CalroVex.Mercury.General.CalibrationSummary
{
    /// <summary>A float that raises PropertyChanged when it changes (bound in the calibration tables).</summary>
    public class FloatPropertyChangeWrapper : INotifyPropertyChanged
    {
        private float _float;

        public float Float
        {
            get => _float;
            set
            {
                if (_float.Equals(value)) return;
                _float = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Float)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString() => _float.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>One temperature / cell-constant calibration run: its standard and the measured values per heat-flow type.</summary>
    public class TempCalKCellAnalysis : INotifyPropertyChanged, IVeryFastSerializable
    {
        private const short ObjectTypeId = 13581;
        private const byte Version = 1;
        private Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper> _tempMeasured = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>();
        private Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper> _kCellMeasured = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>();
        private Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper> _onsetSlope = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>();
        private MercuryTemperatureKCellStandard _standard;
        private bool _applyTempOffset;
        private bool _applyKCell;
        private Guid _resultFileProcedureGuid;

        public event PropertyChangedEventHandler PropertyChanged;

        public Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper> TempMeasured
        {
            get => _tempMeasured;
            set => Set(ref _tempMeasured, value, nameof(TempMeasured));
        }

        public Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper> KCellMeasured
        {
            get => _kCellMeasured;
            set => Set(ref _kCellMeasured, value, nameof(KCellMeasured));
        }

        public Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper> OnsetSlope
        {
            get => _onsetSlope;
            set => Set(ref _onsetSlope, value, nameof(OnsetSlope));
        }

        public MercuryTemperatureKCellStandard Standard
        {
            get => _standard;
            set => Set(ref _standard, value, nameof(Standard));
        }

        public bool ApplyTempOffset
        {
            get => _applyTempOffset;
            set => Set(ref _applyTempOffset, value, nameof(ApplyTempOffset));
        }

        public bool ApplyKCell
        {
            get => _applyKCell;
            set => Set(ref _applyKCell, value, nameof(ApplyKCell));
        }

        public Guid ResultFileProcedureGuid
        {
            get => _resultFileProcedureGuid;
            set => Set(ref _resultFileProcedureGuid, value, nameof(ResultFileProcedureGuid));
        }

        private void Set<T>(ref T field, T value, string name)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public void FastWrite(BinaryWriter writer, object o = null)
        {
            writer.Write(ObjectTypeId);
            writer.Write(Version);
            WriteTable(writer, TempMeasured);
            WriteTable(writer, KCellMeasured);
            WriteTable(writer, OnsetSlope);
            writer.Write(Standard != null);
            if (Standard != null)
            {
                Standard.WriteToBinary(writer);
            }
            writer.Write(ApplyTempOffset);
            writer.Write(ApplyKCell);
            writer.Write(ResultFileProcedureGuid.ToByteArray());
        }

        public bool FastRead(BinaryReader reader, IFastSerializationLog log = null, object o = null)
        {
            if (reader.ReadInt16() != ObjectTypeId || reader.ReadByte() > Version) return false;
            _tempMeasured = ReadTable(reader);
            _kCellMeasured = ReadTable(reader);
            _onsetSlope = ReadTable(reader);
            _standard = null;
            if (reader.ReadBoolean())
            {
                _standard = new MercuryTemperatureKCellStandard();
                _standard.ReadFromBinary(reader);
            }
            _applyTempOffset = reader.ReadBoolean();
            _applyKCell = reader.ReadBoolean();
            _resultFileProcedureGuid = new Guid(reader.ReadBytes(16));
            return true;
        }

        private static void WriteTable(BinaryWriter writer, Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper> table)
        {
            writer.Write(table?.Count ?? 0);
            if (table == null) return;
            foreach (var pair in table)
            {
                writer.Write((int)pair.Key);
                writer.Write(pair.Value?.Float ?? float.NaN);
            }
        }

        private static Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper> ReadTable(BinaryReader reader)
        {
            var table = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var key = (MercuryHeatFlowType)reader.ReadInt32();
                table[key] = new FloatPropertyChangeWrapper { Float = reader.ReadSingle() };
            }
            return table;
        }
    }
}
