// Stand-in for the host's analysis library (CalroVex.CommonComponents.Analysis, .Models, .ThermalTransforms):
// the transformation base class and registry, the working matrix (TAMatrix) with interpolation, limits and FFT
// smoothing, cubic-spline derivatives, least-squares polynomials, linear statistics, thermal property functions
// (type E thermocouple, sapphire and aluminium heat capacity from published NIST data), the straight-line
// analysis model and the interpolating heat-capacity standard. Numerics use MathNet.Numerics.
using System;
using System.Collections.Generic;
using System.Linq;
using CalroVex.CommonComponents.Analysis.Models;
using CalroVex.CommonComponents.ResultsHandler;

namespace CalroVex.CommonComponents.Analysis
{
    /// <summary>Base of every results transformation; the registry looks transformations up by Type.</summary>
    public abstract class ResultsTransformation
    {
        public abstract string Type { get; }

        public virtual string FileNameModifier => "-" + Type;

        public virtual string TransformationName => Type;

        /// <summary>Free text parameter handed over by the caller (e.g. an AutoCalAction name).</summary>
        public string Parameter { get; set; }

        /// <summary>The running application (user level, preferences, documents, instrument).</summary>
        protected static CalroVex.Utils.IMainApp App => CalroVex.MainApp.App;

        public virtual bool CanTransform(List<ResultsFile> results)
        {
            return results != null && results.Count > 0 && results.All(r => r != null);
        }

        public virtual bool CanTransform(ResultsFile results, List<int> stepIndices)
        {
            return false;
        }

        /// <summary>Default transformation: a copy of every input file (the source file is left untouched).</summary>
        public virtual List<ResultsFile> Transform(List<ResultsFile> results, out int baseFileIndex)
        {
            baseFileIndex = 0;
            var output = new List<ResultsFile>();
            foreach (var file in results)
            {
                if (file.Clone() is ResultsFile copy)
                    output.Add(copy);
            }
            return output;
        }

        public virtual ResultsDocDefaultViews DefaultViews => new ResultsDocDefaultViews(false);

        public override string ToString() => Type;
    }

    /// <summary>Registry of the transformations, keyed by each transformation's Type; also creates analysis models.</summary>
    public class AnalysisManager
    {
        private static readonly AnalysisManager _instance = new AnalysisManager();
        private readonly Dictionary<string, ResultsTransformation> _transformations = new Dictionary<string, ResultsTransformation>();

        public static AnalysisManager Instance => _instance;

        public void RegisterTransformation(ResultsTransformation transformation)
        {
            if (transformation == null) throw new ArgumentNullException(nameof(transformation));
            lock (_transformations) _transformations[transformation.Type] = transformation;
        }

        /// <summary>The transformation registered under this type ("#suffix" is ignored), or null.</summary>
        public ResultsTransformation GetTransformation(string type)
        {
            if (string.IsNullOrEmpty(type)) return null;
            int hash = type.IndexOf('#');
            if (hash >= 0) type = type.Substring(0, hash);
            lock (_transformations) return _transformations.TryGetValue(type, out var t) ? t : null;
        }

        public IAnalysisModel Create(AnalysisModels model)
        {
            switch (model)
            {
                case AnalysisModels.StraightLine: return new StraightLineModel();
                default: return null;
            }
        }
    }

    public enum AnalysisAxesType { Xy }

    public enum AnalysisModelThreading { BlockThread }

    /// <summary>Variables an analysis runs on: index 0 = x, 1 = y.</summary>
    public class AnalysisVariables
    {
        private readonly Guid[] _ids;

        public AnalysisVariables(AnalysisAxesType axes)
        {
            _ids = new Guid[2];
        }

        public Guid this[int index]
        {
            get => _ids[index];
            set => _ids[index] = value;
        }
    }

    /// <summary>An input limit or an output value of an analysis.</summary>
    public class AnalysisParameter
    {
        public AnalysisParameter(string name, double value = double.NaN)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public double Value { get; set; }
        public double OutputValue => Value;
    }

    public abstract class AnalysisStep
    {
        public List<AnalysisParameter> LimitParameters { get; } = new List<AnalysisParameter>
        {
            new AnalysisParameter("Start"),
            new AnalysisParameter("End")
        };
    }

    public interface IAnalysisModel
    {
        AnalysisStep Step { get; }
        List<AnalysisParameter> Parameters { get; }
        List<AnalysisParameter> LimitParameters { get; }
        void SetInputData(object document, ResultsZone zone, object view, object selection, AnalysisVariables variables);
        void Start(AnalysisModelThreading threading);
    }

    /// <summary>Least-squares line y = Offset + Slope x over the points whose x lies between the two limits.</summary>
    internal class StraightLineModel : IAnalysisModel
    {
        private readonly StraightLineStep _step = new StraightLineStep();
        private ResultsZone _zone;
        private AnalysisVariables _variables;

        public AnalysisStep Step => _step;

        /// <summary>[0] offset (intercept), [1] slope, [2] coefficient of determination, [3] points used.</summary>
        public List<AnalysisParameter> Parameters { get; } = new List<AnalysisParameter>
        {
            new AnalysisParameter("Offset"),
            new AnalysisParameter("Slope"),
            new AnalysisParameter("RSquared"),
            new AnalysisParameter("Points")
        };

        public List<AnalysisParameter> LimitParameters => _step.LimitParameters;

        public void SetInputData(object document, ResultsZone zone, object view, object selection, AnalysisVariables variables)
        {
            _zone = zone;
            _variables = variables;
        }

        public void Start(AnalysisModelThreading threading)
        {
            foreach (var p in Parameters) p.Value = double.NaN;
            if (_zone == null || _variables == null) return;
            var m = _zone.Matrix;
            if (!m.ContainsVariable(_variables[0]) || !m.ContainsVariable(_variables[1])) return;
            double lo = LimitParameters[0].Value, hi = LimitParameters[1].Value;
            if (double.IsNaN(lo)) lo = double.NegativeInfinity;
            if (double.IsNaN(hi)) hi = double.PositiveInfinity;
            if (lo > hi) { var t = lo; lo = hi; hi = t; }
            var xs = new List<double>();
            var ys = new List<double>();
            for (int i = 0; i < m.PointCount; i++)
            {
                double x = m.GetDouble(_variables[0], i), y = m.GetDouble(_variables[1], i);
                if (double.IsNaN(x) || double.IsNaN(y) || x < lo || x > hi) continue;
                xs.Add(x);
                ys.Add(y);
            }
            Parameters[3].Value = xs.Count;
            if (xs.Count < 2) return;
            var line = LinearFit.Fit(xs, ys);
            Parameters[0].Value = line.Intercept;
            Parameters[1].Value = line.Slope;
            Parameters[2].Value = line.RSquared;
        }
    }

    /// <summary>Ordinary least-squares straight line.</summary>
    internal struct LinearFit
    {
        public double Intercept, Slope, RSquared;

        public static LinearFit Fit(IList<double> x, IList<double> y)
        {
            int n = x.Count;
            double mx = 0, my = 0;
            for (int i = 0; i < n; i++) { mx += x[i]; my += y[i]; }
            mx /= n;
            my /= n;
            double sxx = 0, sxy = 0, syy = 0;
            for (int i = 0; i < n; i++)
            {
                double dx = x[i] - mx, dy = y[i] - my;
                sxx += dx * dx;
                sxy += dx * dy;
                syy += dy * dy;
            }
            var f = new LinearFit();
            f.Slope = sxx > 0 ? sxy / sxx : double.NaN;
            f.Intercept = my - f.Slope * mx;
            f.RSquared = sxx > 0 && syy > 0 ? sxy * sxy / (sxx * syy) : 1.0;
            return f;
        }
    }

    /// <summary>A vector of doubles (a TAMatrix column).</summary>
    public class TAVector
    {
        private readonly double[] _values;

        public TAVector(double[] values)
        {
            _values = values ?? new double[0];
        }

        public double this[int index] => _values[index];

        public int Count => _values.Length;

        public double[] ToArray() => (double[])_values.Clone();
    }

    /// <summary>
    /// Dense working matrix (rows = points, columns = signals) used by the calibration algorithms.
    /// </summary>
    public class TAMatrix
    {
        private List<double[]> _columns = new List<double[]>();
        private int _rows;

        public TAMatrix()
        {
        }

        public TAMatrix(int rows, int cols)
        {
            Allocate(Math.Max(rows, 0), Math.Max(cols, 0));
        }

        /// <summary>
        /// One column per signal (Guid.Empty or a signal the matrix lacks gives a column of zeros), one row per point.
        /// With <paramref name="removeInvalidRows"/> rows holding NaN in a read signal are dropped.
        /// </summary>
        public TAMatrix(ResultsMatrix rm, List<Guid> signals, bool removeInvalidRows)
        {
            if (rm == null) throw new ArgumentNullException(nameof(rm));
            Allocate(rm.PointCount, signals.Count);
            for (int c = 0; c < signals.Count; c++)
                ReadColumn(rm, signals[c], _columns[c], rm.PointCount, 1.0);
            if (removeInvalidRows)
            {
                var read = Enumerable.Range(0, signals.Count).Where(c => signals[c] != Guid.Empty && rm.ContainsVariable(signals[c])).ToList();
                KeepRows(r => read.All(c => !double.IsNaN(_columns[c][r])));
            }
        }

        /// <summary>
        /// Like the signal-list constructor, but a matrix with more than <paramref name="pts"/> points is resampled
        /// (linear interpolation over the point index) onto <paramref name="pts"/> evenly spaced rows.
        /// </summary>
        public TAMatrix(ResultsMatrix rm, List<Guid> signals, int pts)
        {
            if (rm == null) throw new ArgumentNullException(nameof(rm), "No data matrix to build the working matrix from");
            int n = rm.PointCount;
            int rows = pts > 1 && n > pts ? pts : n;
            double step = rows > 1 ? (n - 1) / (double)(rows - 1) : 1.0;
            Allocate(rows, signals.Count);
            for (int c = 0; c < signals.Count; c++)
                ReadColumn(rm, signals[c], _columns[c], rows, step);
        }

        private static void ReadColumn(ResultsMatrix rm, Guid id, double[] target, int rows, double step)
        {
            if (id == Guid.Empty || !rm.ContainsVariable(id)) return;
            int n = rm.PointCount;
            var src = new double[n];
            for (int i = 0; i < n; i++) src[i] = rm.GetDouble(id, i);
            for (int r = 0; r < rows; r++)
            {
                double pos = r * step;
                int i0 = Math.Min((int)Math.Floor(pos), n - 1);
                double f = pos - i0;
                target[r] = f > 1e-12 && i0 + 1 < n ? src[i0] + f * (src[i0 + 1] - src[i0]) : src[i0];
            }
        }

        private void Allocate(int rows, int cols)
        {
            _rows = rows;
            _columns = new List<double[]>();
            for (int c = 0; c < cols; c++) _columns.Add(new double[rows]);
        }

        public double this[int row, int col]
        {
            get => _columns[col][row];
            set => _columns[col][row] = value;
        }

        public int RowCount => _rows;

        public int ColumnCount => _columns.Count;

        public TAVector GetColumn(int col) => new TAVector((double[])_columns[col].Clone());

        public void CopyColumnFrom(int col, double[] values)
        {
            int n = Math.Min(values.Length, _rows);
            Array.Copy(values, _columns[col], n);
        }

        /// <summary>Smallest and largest value of a column (NaN skipped; +inf/-inf when there is none).</summary>
        public void GetRange(int col, out double min, out double max)
        {
            min = double.PositiveInfinity;
            max = double.NegativeInfinity;
            foreach (var v in _columns[col])
            {
                if (double.IsNaN(v)) continue;
                if (v < min) min = v;
                if (v > max) max = v;
            }
        }

        /// <summary>Row whose value in <paramref name="col"/> is closest to <paramref name="value"/> (-1 when empty).</summary>
        public int FindNearestIndex(int col, double value)
        {
            int best = -1;
            double bestDist = double.PositiveInfinity;
            var data = _columns[col];
            for (int i = 0; i < _rows; i++)
            {
                double d = Math.Abs(data[i] - value);
                if (d < bestDist)
                {
                    bestDist = d;
                    best = i;
                }
            }
            return best;
        }

        public double LinearInterpolate(int xCol, int yCol, double x)
        {
            return LinearInterpolate(xCol, yCol, x, false);
        }

        /// <summary>
        /// y at x by linear interpolation on the first pair of consecutive rows whose x values bracket x.
        /// Outside the data the end segments are extended when <paramref name="extrapolate"/> is set; otherwise the
        /// y value of the nearest end is returned. NaN when there is no data.
        /// </summary>
        public double LinearInterpolate(int xCol, int yCol, double x, bool extrapolate)
        {
            var xs = _columns[xCol];
            var ys = _columns[yCol];
            if (_rows == 0 || double.IsNaN(x)) return double.NaN;
            if (_rows == 1) return ys[0];
            for (int i = 0; i < _rows - 1; i++)
            {
                double x0 = xs[i], x1 = xs[i + 1];
                if ((x0 <= x && x <= x1) || (x1 <= x && x <= x0))
                    return x1 == x0 ? ys[i] : ys[i] + (x - x0) * (ys[i + 1] - ys[i]) / (x1 - x0);
            }
            // x lies outside the data: use the end (first or last row) that is closer in x
            bool atStart = Math.Abs(x - xs[0]) <= Math.Abs(x - xs[_rows - 1]);
            int a = atStart ? 0 : _rows - 1;
            int b = atStart ? 1 : _rows - 2;
            if (!extrapolate || xs[a] == xs[b]) return ys[a];
            return ys[a] + (x - xs[a]) * (ys[b] - ys[a]) / (xs[b] - xs[a]);
        }

        /// <summary>Keeps only the rows whose value in <paramref name="col"/> lies within [min, max].</summary>
        public void ApplyLimits(int col, double min, double max)
        {
            if (min > max)
            {
                var t = min;
                min = max;
                max = t;
            }
            var data = _columns[col];
            KeepRows(r => data[r] >= min && data[r] <= max);
        }

        /// <summary>Removes every row whose value in <paramref name="col"/> is less than <paramref name="value"/>.</summary>
        public void RemoveLessThan(int col, double value)
        {
            var data = _columns[col];
            KeepRows(r => !(data[r] < value));
        }

        private void KeepRows(Func<int, bool> keep)
        {
            var rows = Enumerable.Range(0, _rows).Where(keep).ToArray();
            for (int c = 0; c < _columns.Count; c++)
            {
                var old = _columns[c];
                _columns[c] = rows.Select(r => old[r]).ToArray();
            }
            _rows = rows.Length;
        }

        /// <summary>
        /// Low-pass filters a column in the frequency domain with a Gaussian whose width equals a moving average of
        /// <paramref name="window"/> points (sigma = window / sqrt(12)). The column is detrended and mirrored at both
        /// ends before the transform so the ends do not wrap into each other.
        /// </summary>
        public void FFTSmooth(int col, double window)
        {
            int n = _rows;
            if (n < 4 || !(window > 1.0)) return;
            var y = (double[])_columns[col].Clone();
            FillNaN(y);
            if (y.Any(double.IsNaN)) return;
            // remove the straight line through the end points
            double a = y[0], b = (y[n - 1] - y[0]) / (n - 1);
            for (int i = 0; i < n; i++) y[i] -= a + b * i;
            // odd mirror extension: [-rev(y), y, -rev(y)] keeps the detrended signal continuous at the joins
            int m = 3 * n;
            var buf = new System.Numerics.Complex[m];
            for (int i = 0; i < n; i++)
            {
                buf[i] = -y[n - 1 - i];
                buf[n + i] = y[i];
                buf[2 * n + i] = -y[n - 1 - i];
            }
            MathNet.Numerics.IntegralTransforms.Fourier.Forward(buf, MathNet.Numerics.IntegralTransforms.FourierOptions.Matlab);
            double sigma = window / Math.Sqrt(12.0);
            for (int k = 0; k < m; k++)
            {
                double f = (k <= m / 2 ? k : k - m) / (double)m;
                buf[k] *= Math.Exp(-2.0 * Math.PI * Math.PI * sigma * sigma * f * f);
            }
            MathNet.Numerics.IntegralTransforms.Fourier.Inverse(buf, MathNet.Numerics.IntegralTransforms.FourierOptions.Matlab);
            var target = _columns[col];
            for (int i = 0; i < n; i++) target[i] = buf[n + i].Real + a + b * i;
        }

        /// <summary>Replaces NaN entries by linear interpolation between valid neighbours (ends take the nearest valid value).</summary>
        private static void FillNaN(double[] y)
        {
            int n = y.Length, last = -1;
            for (int i = 0; i < n; i++)
            {
                if (double.IsNaN(y[i])) continue;
                if (last < 0)
                    for (int j = 0; j < i; j++) y[j] = y[i];
                else
                    for (int j = last + 1; j < i; j++) y[j] = y[last] + (y[i] - y[last]) * (j - last) / (i - last);
                last = i;
            }
            if (last >= 0)
                for (int j = last + 1; j < n; j++) y[j] = y[last];
        }
    }

    /// <summary>Natural cubic spline through (x, y) of two matrix columns; Derivatives holds dy/dx at every row.</summary>
    public class CubicSpline
    {
        public CubicSpline(TAMatrix m, int xCol, int yCol)
        {
            int n = m.RowCount;
            var x = new double[n];
            var y = new double[n];
            for (int i = 0; i < n; i++)
            {
                x[i] = m[i, xCol];
                y[i] = m[i, yCol];
            }
            Derivatives = new double[n];
            if (n < 2) return;
            bool increasing = true;
            for (int i = 1; i < n && increasing; i++) increasing = x[i] > x[i - 1];
            if (increasing && n >= 3 && !x.Any(double.IsNaN) && !y.Any(double.IsNaN))
            {
                var spline = MathNet.Numerics.Interpolation.CubicSpline.InterpolateNaturalSorted(x, y);
                for (int i = 0; i < n; i++) Derivatives[i] = spline.Differentiate(x[i]);
                return;
            }
            // x not strictly increasing: finite differences (central inside, one-sided at the ends)
            for (int i = 0; i < n; i++)
            {
                int a = Math.Max(i - 1, 0), b = Math.Min(i + 1, n - 1);
                Derivatives[i] = x[b] != x[a] ? (y[b] - y[a]) / (x[b] - x[a]) : double.NaN;
            }
        }

        public double[] Derivatives { get; }
    }

    /// <summary>
    /// Least-squares polynomial y = c0 + c1 x + ... over <paramref name="rowCount"/> rows from <paramref name="startRow"/>.
    /// <paramref name="order"/> is the number of coefficients (2 = straight line). With fewer usable rows than
    /// coefficients the degree is lowered (missing coefficients 0); with no usable rows all coefficients are NaN.
    /// </summary>
    public class Polynomial
    {
        public Polynomial(TAMatrix m, int xCol, int yCol, int order, int startRow, int rowCount)
        {
            int terms = Math.Max(order, 1);
            var xs = new List<double>();
            var ys = new List<double>();
            int start = Math.Max(startRow, 0), end = Math.Min(startRow + rowCount, m.RowCount);
            for (int i = start; i < end; i++)
            {
                double x = m[i, xCol], y = m[i, yCol];
                if (double.IsNaN(x) || double.IsNaN(y)) continue;
                xs.Add(x);
                ys.Add(y);
            }
            Coefficients = new double[terms];
            if (xs.Count == 0)
            {
                for (int i = 0; i < terms; i++) Coefficients[i] = double.NaN;
                return;
            }
            int degree = Math.Min(terms, xs.Distinct().Count()) - 1;
            var c = degree == 0 ? new[] { ys.Average() } : MathNet.Numerics.Fit.Polynomial(xs.ToArray(), ys.ToArray(), degree);
            Array.Copy(c, Coefficients, c.Length);
        }

        /// <summary>Coefficients in ascending power: [0] constant, [1] linear, ...</summary>
        public double[] Coefficients { get; }
    }

    /// <summary>Linear regression y = Intercept + Slope x over a block of matrix rows (NaN rows skipped).</summary>
    public class Statistics
    {
        public Statistics(TAMatrix m, int xCol, int yCol, int count, int startRow)
        {
            var xs = new List<double>();
            var ys = new List<double>();
            int start = Math.Max(startRow, 0), end = Math.Min(startRow + count, m.RowCount);
            for (int i = start; i < end; i++)
            {
                double x = m[i, xCol], y = m[i, yCol];
                if (double.IsNaN(x) || double.IsNaN(y)) continue;
                xs.Add(x);
                ys.Add(y);
            }
            Count = xs.Count;
            if (Count == 0)
            {
                Slope = Intercept = double.NaN;
                return;
            }
            var fit = Count > 1 ? LinearFit.Fit(xs, ys) : new LinearFit { Slope = double.NaN };
            // a single point or a constant x gives a horizontal line through the mean
            Slope = double.IsNaN(fit.Slope) ? 0 : fit.Slope;
            Intercept = double.IsNaN(fit.Slope) ? ys.Average() : fit.Intercept;
        }

        public int Count { get; }
        public double Slope { get; }
        public double Intercept { get; }

        public double GetYAt(double x) => Intercept + Slope * x;
    }

    /// <summary>Thermal property functions from published reference data (NIST).</summary>
    public static class ThermalUtils
    {
        // NIST ITS-90 type E (chromel-constantan) reference functions E(t) in microvolts, t in deg C
        // (NIST Monograph 175): -270..0 C and 0..1000 C.
        private static readonly double[] TypeENegative =
        {
            0.0, 5.8665508708E+01, 4.5410977124E-02, -7.7998048686E-04, -2.5800160843E-05, -5.9452583057E-07,
            -9.3214058667E-09, -1.0287605534E-10, -8.0370123621E-13, -4.3979497391E-15, -1.6414776355E-17,
            -3.9673619516E-20, -5.5827328721E-23, -3.4657842013E-26
        };

        private static readonly double[] TypeEPositive =
        {
            0.0, 5.8665508710E+01, 4.5032275582E-02, 2.8908407212E-05, -3.3056896652E-07, 6.5024403270E-10,
            -1.9197495504E-13, -1.2536600497E-15, 2.1489217569E-18, -1.4388041782E-21, 3.5960899481E-25
        };

        /// <summary>Seebeck coefficient dE/dT of a type E thermocouple at <paramref name="tempC"/>, in V/deg C.</summary>
        public static double SeebeckCoeff(double tempC)
        {
            double t = Math.Max(-270.0, Math.Min(1000.0, tempC));
            var c = t < 0 ? TypeENegative : TypeEPositive;
            double d = 0;
            for (int i = c.Length - 1; i >= 1; i--) d = d * t + i * c[i];
            return d * 1e-6;
        }

        // Shomate equation Cp = A + B t + C t^2 + D t^3 + E / t^2 (J/mol/K, t = T/1000 K), NIST Chemistry WebBook.
        private static double Shomate(double[] k, double kelvin)
        {
            double t = kelvin / 1000.0;
            return k[0] + k[1] * t + k[2] * t * t + k[3] * t * t * t + k[4] / (t * t);
        }

        private static readonly double[] SapphireShomate = { 102.4290, 38.74980, -15.91090, 2.628181, -3.007551 }; // Al2O3 corundum, 298-2327 K
        private const double Al2O3MolarMass = 101.961;
        // Low-temperature Cp of alpha-Al2O3 (JANAF tables), J/mol/K, joined to the Shomate fit at 298.15 K and above.
        private static readonly Lazy<MathNet.Numerics.Interpolation.CubicSpline> SapphireLow = new Lazy<MathNet.Numerics.Interpolation.CubicSpline>(() =>
            MathNet.Numerics.Interpolation.CubicSpline.InterpolateNaturalSorted(
                new[] { 100.0, 200.0, 250.0, 298.15, 350.0, 400.0 },
                new[] { 12.855, 51.120, 67.007, Shomate(SapphireShomate, 298.15), Shomate(SapphireShomate, 350), Shomate(SapphireShomate, 400) }));

        /// <summary>Specific heat capacity of synthetic sapphire (alpha-Al2O3) at <paramref name="tempC"/>, in J/(kg K)
        /// (the plug-in multiplies it by masses in kg).</summary>
        public static double SapphireCp(double tempC)
        {
            double k = Math.Max(100.0, Math.Min(2300.0, tempC + 273.15));
            double molar = k >= 298.15 ? Shomate(SapphireShomate, k) : SapphireLow.Value.Interpolate(k);
            return 1000 * molar / Al2O3MolarMass;
        }

        private static readonly double[] AluminumShomate = { 28.08920, -5.414849, 8.560423, 3.427370, -0.277375 }; // Al solid, 298-933 K
        private const double AlMolarMass = 26.9815;
        // Low-temperature Cp of aluminium, J/(g K) (100, 200, 250 K), joined to the Shomate fit at 298.15 K and above.
        private static readonly Lazy<MathNet.Numerics.Interpolation.CubicSpline> AluminumLow = new Lazy<MathNet.Numerics.Interpolation.CubicSpline>(() =>
            MathNet.Numerics.Interpolation.CubicSpline.InterpolateNaturalSorted(
                new[] { 100.0, 200.0, 250.0, 298.15, 350.0, 400.0 },
                new[] { 0.481, 0.797, 0.859, Shomate(AluminumShomate, 298.15) / AlMolarMass, Shomate(AluminumShomate, 350) / AlMolarMass, Shomate(AluminumShomate, 400) / AlMolarMass }));

        /// <summary>Specific heat capacity of aluminium at <paramref name="tempC"/>, in J/(kg K) (solid, up to the melting point).</summary>
        public static double AluminumSpecificHeat(double tempC)
        {
            double k = Math.Max(100.0, Math.Min(933.45, tempC + 273.15));
            return 1000 * (k >= 298.15 ? Shomate(AluminumShomate, k) / AlMolarMass : AluminumLow.Value.Interpolate(k));
        }

        /// <summary>Mean of a variable over points [start, start + count) of a matrix (clipped to the matrix, NaN skipped).</summary>
        public static double AverageRange(ResultsMatrix m, Guid variable, int start, int count)
        {
            int from = Math.Max(start, 0), to = Math.Min(start + count, m.PointCount);
            double sum = 0;
            int n = 0;
            for (int i = from; i < to; i++)
            {
                double v = m.GetDouble(variable, i);
                if (double.IsNaN(v)) continue;
                sum += v;
                n++;
            }
            return n > 0 ? sum / n : double.NaN;
        }
    }
}

namespace CalroVex.CommonComponents.Analysis.Models
{
    public enum AnalysisModels { StraightLine }

    /// <summary>Step of the straight-line model; LimitParameters [0] start x, [1] end x.</summary>
    public class StraightLineStep : CalroVex.CommonComponents.Analysis.AnalysisStep
    {
    }
}

namespace CalroVex.CommonComponents.Analysis.ThermalTransforms
{
    using CalroVex.CommonComponents.Analysis;
    using CalroVex.CommonComponents.General;
    using CalroVex.CommonComponents.ResultsHandler;
    using CalroVex.CommonComponents.Variables;
    using CalroVex.ThermalCommon;

    /// <summary>A heat-capacity standard: Cp (J/(g K)) as a function of temperature (deg C).</summary>
    public interface ICpStandardEx
    {
        double Cp(double temperature);
    }

    /// <summary>Heat-capacity standard given as a table; Cp is interpolated linearly and the temperature is clamped to [low, high].</summary>
    public class CpTempToCpStandard : ICpStandardEx
    {
        private readonly double[] _temps;
        private readonly double[] _cps;

        public CpTempToCpStandard(double lowLimit, double highLimit, IEnumerable<double> temps, IEnumerable<double> cps)
        {
            LowLimit = Math.Min(lowLimit, highLimit);
            HighLimit = Math.Max(lowLimit, highLimit);
            var pairs = temps.Zip(cps, (t, c) => new { t, c }).Where(p => !double.IsNaN(p.t) && !double.IsNaN(p.c)).OrderBy(p => p.t).ToList();
            _temps = pairs.Select(p => p.t).ToArray();
            _cps = pairs.Select(p => p.c).ToArray();
        }

        public double LowLimit { get; }
        public double HighLimit { get; }

        public double Cp(double temperature)
        {
            int n = _temps.Length;
            if (n == 0 || double.IsNaN(temperature)) return double.NaN;
            double t = Math.Max(LowLimit, Math.Min(HighLimit, temperature));
            if (n == 1 || t <= _temps[0]) return _cps[0];
            if (t >= _temps[n - 1]) return _cps[n - 1];
            int i = Array.BinarySearch(_temps, t);
            if (i >= 0) return _cps[i];
            i = ~i;
            return _cps[i - 1] + (t - _temps[i - 1]) * (_cps[i] - _cps[i - 1]) / (_temps[i] - _temps[i - 1]);
        }
    }

    /// <summary>
    /// Specific heat capacity by the three-run method (ASTM E1269): an empty-pan baseline run, a sapphire run and a
    /// sample run on the same heating programme. Cp(T) = CpSapphire(T) * (mSapphire / mSample)
    /// * (HFsample - HFbaseline) / (HFsapphire - HFbaseline), on a grid over the temperature range the three runs share.
    /// Input order: baseline, sapphire, sample (the runs are recognised by their sample size and name if in another order).
    /// </summary>
    public class HeatCapacityThreeRunsTransformation : ResultsTransformation
    {
        private const int PtCount = 500;

        public override string Type => "HeatCapacityThreeRunsTransformation";

        public override string FileNameModifier => "-cp3";

        public override string TransformationName => "Heat Capacity (three runs)";

        public override bool CanTransform(List<ResultsFile> results)
        {
            if (!base.CanTransform(results) || results.Count != 3) return false;
            return results.All(r => FindRampZone(r) != null && r.Sample is SampleThermal) && Order(results) != null;
        }

        public override bool CanTransform(ResultsFile results, List<int> stepIndices) => false;

        public override List<ResultsFile> Transform(List<ResultsFile> results, out int baseFileIndex)
        {
            baseFileIndex = 0;
            var ordered = Order(results) ?? throw new ArgumentException("Three runs needed: baseline, sapphire and sample");
            var signals = new List<Guid> { VariableConstants.Temperature, VariableConstants.HeatFlow };
            var mats = ordered.Select(r => new TAMatrix(FindRampZone(r).Matrix, signals, true)).ToList();
            baseFileIndex = results.IndexOf(ordered[2]);
            double lo = double.NegativeInfinity, hi = double.PositiveInfinity;
            foreach (var m in mats)
            {
                m.GetRange(0, out var min, out var max);
                lo = Math.Max(lo, min);
                hi = Math.Min(hi, max);
            }
            if (!(hi > lo)) throw new InvalidOperationException("The three runs share no temperature range");
            double mSapphire = MassKg(ordered[1]), mSample = MassKg(ordered[2]);

            var output = new ResultsFile();
            var zone = output.AddZone();
            zone.Name = TransformationName;
            var matrix = zone.Matrix;
            matrix.AddVariable(VariableConstants.Temperature);
            matrix.AddVariable(ThermalVariableConstants.NormalizedDirectHeatCapacity);
            matrix.AddPoint(PtCount);
            for (int i = 0; i < PtCount; i++)
            {
                double t = lo + (hi - lo) * i / (PtCount - 1);
                double hfBase = mats[0].LinearInterpolate(0, 1, t), hfSapphire = mats[1].LinearInterpolate(0, 1, t), hfSample = mats[2].LinearInterpolate(0, 1, t);
                double cp = ThermalUtils.SapphireCp(t) / 1000 * (mSapphire / mSample) * (hfSample - hfBase) / (hfSapphire - hfBase);
                matrix.SetValue(0, i, t);
                matrix.SetValue(1, i, cp);
            }
            return new List<ResultsFile> { output };
        }

        /// <summary>Sample mass in kg (the results file keeps masses in kg; a value above 1 is taken as mg).</summary>
        private static double MassKg(ResultsFile file)
        {
            double size = ((SampleThermal)file.Sample).SampleSize;
            return size > 1.0 ? size * 1e-6 : size;
        }

        /// <summary>The runs as [baseline, sapphire, sample], or null when they cannot be told apart.</summary>
        private static List<ResultsFile> Order(List<ResultsFile> results)
        {
            var baseline = results.Where(r => ((SampleThermal)r.Sample).SampleSize <= 0).ToList();
            if (baseline.Count != 1) return null;
            var rest = results.Where(r => r != baseline[0]).ToList();
            var sapphire = rest.Where(r => (((CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral.Sample)r.Sample).Name ?? "")
                .IndexOf("sapph", StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            var sapphireRun = sapphire.Count == 1 ? sapphire[0] : results.IndexOf(baseline[0]) == 0 ? results[1] : null;
            if (sapphireRun == null) return null;
            return new List<ResultsFile> { baseline[0], sapphireRun, rest.First(r => r != sapphireRun) };
        }

        /// <summary>The heating-ramp zone: the one tagged with the ramp segment id, else the zone with most points.</summary>
        private static ResultsZone FindRampZone(ResultsFile file)
        {
            ResultsZone best = null;
            foreach (ResultsZone zone in file)
            {
                if (!zone.Matrix.ContainsVariable(VariableConstants.Temperature) || !zone.Matrix.ContainsVariable(VariableConstants.HeatFlow)) continue;
                var bucket = zone.ScalarPool.MainBucket;
                if (bucket.Contains(ThermalScalarIds.SegmentId) && bucket[ThermalScalarIds.SegmentId].GetUInt() == CalroVex.InstrumentMercuryTypes.Segments.MercurySegmentIds.RampSegment)
                    return zone;
                if (best == null || zone.Matrix.PointCount > best.Matrix.PointCount) best = zone;
            }
            return best;
        }
    }
}

namespace CalroVex.ThermalCommon.Analysis
{
}

namespace CalroVex.CalibrationAnalysis
{
}

namespace CalroVex.Calibration
{
}
