// Stand-in for the host's results data model (CalroVex.CommonComponents.ResultsHandler): results
// files made of zones (steps), each a matrix of variables (Guid) by points; typed scalars in pools of
// buckets; documents; binary save/open through the FastWrite/FastRead chain with an
// ObjectTypeId-driven factory; matrix calculators with graph-axis and table defaults.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.General.FastSerialization;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.CommonComponents.Analysis.ThermalTransforms;

namespace CalroVex.CommonComponents.ResultsHandler
{
    #region Scalars

    public enum ScalarValueType : byte
    {
        Empty = 0,
        String,
        Int,
        UInt,
        Float,
        Double,
        DateTime,
        Guid,
        Bool,
    }

    /// <summary>A typed value (string, int, uint, float, double, DateTime, Guid or bool).</summary>
    public class SuperValue
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public ScalarValueType ValueType { get; private set; }
        public object Value { get; private set; }
        public bool IsEmpty => ValueType == ScalarValueType.Empty;

        public void SetValue(object value)
        {
            switch (value)
            {
                case null: ValueType = ScalarValueType.Empty; Value = null; break;
                case string s: Set(ScalarValueType.String, s); break;
                case int i: Set(ScalarValueType.Int, i); break;
                case short sh: Set(ScalarValueType.Int, (int)sh); break;
                case byte b: Set(ScalarValueType.Int, (int)b); break;
                case uint u: Set(ScalarValueType.UInt, u); break;
                case ushort us: Set(ScalarValueType.UInt, (uint)us); break;
                case float f: Set(ScalarValueType.Float, f); break;
                case double d: Set(ScalarValueType.Double, d); break;
                case decimal m: Set(ScalarValueType.Double, (double)m); break;
                case long l: Set(ScalarValueType.Double, (double)l); break;
                case DateTime dt: Set(ScalarValueType.DateTime, dt); break;
                case Guid g: Set(ScalarValueType.Guid, g); break;
                case bool bo: Set(ScalarValueType.Bool, bo); break;
                case Enum e: Set(ScalarValueType.Int, Convert.ToInt32(e, Inv)); break;
                case SuperValue sv: Set(sv.ValueType, sv.Value); break;
                default: Set(ScalarValueType.String, Convert.ToString(value, Inv)); break;
            }
        }

        public void SetValue(string value) => SetValue((object)value);
        public void SetValue(int value) => SetValue((object)value);
        public void SetValue(uint value) => SetValue((object)value);
        public void SetValue(float value) => SetValue((object)value);
        public void SetValue(double value) => SetValue((object)value);
        public void SetValue(bool value) => SetValue((object)value);
        public void SetValue(DateTime value) => SetValue((object)value);
        public void SetValue(Guid value) => SetValue((object)value);
        public void SetNumericValue(double value) => SetValue(value);

        private void Set(ScalarValueType type, object value)
        {
            ValueType = type;
            Value = value;
        }

        public string GetString()
        {
            switch (ValueType)
            {
                case ScalarValueType.Empty: return "";
                case ScalarValueType.DateTime: return ((DateTime)Value).ToString("o", Inv);
                default: return Convert.ToString(Value, Inv);
            }
        }

        public double GetDouble()
        {
            switch (ValueType)
            {
                case ScalarValueType.Empty: return double.NaN;
                case ScalarValueType.String: return double.TryParse((string)Value, NumberStyles.Float, Inv, out var d) ? d : double.NaN;
                case ScalarValueType.Bool: return (bool)Value ? 1 : 0;
                case ScalarValueType.DateTime: return ((DateTime)Value).ToOADate();
                case ScalarValueType.Guid: throw new InvalidCastException("A Guid scalar has no numeric value");
                default: return Convert.ToDouble(Value, Inv);
            }
        }

        public float GetFloat() => (float)GetDouble();

        public int GetInt()
        {
            if (ValueType == ScalarValueType.Int) return (int)Value;
            if (ValueType == ScalarValueType.String && int.TryParse((string)Value, NumberStyles.Integer, Inv, out var i)) return i;
            return (int)Math.Round(GetDouble());
        }

        public uint GetUInt()
        {
            if (ValueType == ScalarValueType.UInt) return (uint)Value;
            if (ValueType == ScalarValueType.Int) return unchecked((uint)(int)Value);
            if (ValueType == ScalarValueType.String && uint.TryParse((string)Value, NumberStyles.Integer, Inv, out var u)) return u;
            return (uint)Math.Round(GetDouble());
        }

        public bool GetBool()
        {
            switch (ValueType)
            {
                case ScalarValueType.Bool: return (bool)Value;
                case ScalarValueType.String: return bool.TryParse((string)Value, out var b) ? b : GetDouble() != 0;
                case ScalarValueType.Empty: return false;
                default: return GetDouble() != 0;
            }
        }

        public DateTime GetDateTime()
        {
            switch (ValueType)
            {
                case ScalarValueType.DateTime: return (DateTime)Value;
                case ScalarValueType.String: return DateTime.Parse((string)Value, Inv, DateTimeStyles.RoundtripKind);
                case ScalarValueType.Empty: return DateTime.MinValue;
                default: return DateTime.FromOADate(GetDouble());
            }
        }

        public override string ToString() => GetString();

        public override bool Equals(object obj)
        {
            return obj is SuperValue other && other.ValueType == ValueType && Equals(other.Value, Value);
        }

        public override int GetHashCode() => Value?.GetHashCode() ?? 0;

        internal void Write(BinaryWriter w)
        {
            w.Write((byte)ValueType);
            switch (ValueType)
            {
                case ScalarValueType.String: w.Write((string)Value); break;
                case ScalarValueType.Int: w.Write((int)Value); break;
                case ScalarValueType.UInt: w.Write((uint)Value); break;
                case ScalarValueType.Float: w.Write((float)Value); break;
                case ScalarValueType.Double: w.Write((double)Value); break;
                case ScalarValueType.DateTime: w.Write(((DateTime)Value).ToBinary()); break;
                case ScalarValueType.Guid: w.Write(((Guid)Value).ToByteArray()); break;
                case ScalarValueType.Bool: w.Write((bool)Value); break;
            }
        }

        internal void Read(BinaryReader r)
        {
            var type = (ScalarValueType)r.ReadByte();
            switch (type)
            {
                case ScalarValueType.Empty: Set(type, null); break;
                case ScalarValueType.String: Set(type, r.ReadString()); break;
                case ScalarValueType.Int: Set(type, r.ReadInt32()); break;
                case ScalarValueType.UInt: Set(type, r.ReadUInt32()); break;
                case ScalarValueType.Float: Set(type, r.ReadSingle()); break;
                case ScalarValueType.Double: Set(type, r.ReadDouble()); break;
                case ScalarValueType.DateTime: Set(type, DateTime.FromBinary(r.ReadInt64())); break;
                case ScalarValueType.Guid: Set(type, new Guid(r.ReadBytes(16))); break;
                case ScalarValueType.Bool: Set(type, r.ReadBoolean()); break;
                default: throw new InvalidDataException("Unknown scalar type " + type);
            }
        }
    }

    /// <summary>A value identified by a scalar id.</summary>
    public class Scalar : SuperValue
    {
        public Scalar(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        public Scalar Copy()
        {
            var copy = new Scalar(Id);
            copy.SetValue((SuperValue)this);
            return copy;
        }
    }

    /// <summary>
    /// An ordered set of scalars. Reading a missing id through the indexer adds an empty scalar (as
    /// the host does), so code can set values without adding first; use Contains to test.
    /// </summary>
    public class ScalarBucket : IEnumerable<Scalar>
    {
        private readonly Dictionary<Guid, Scalar> _scalars = new Dictionary<Guid, Scalar>();
        private readonly List<Guid> _order = new List<Guid>();

        public ScalarBucket(string name = "Main")
        {
            Name = name;
        }

        public string Name { get; }
        public int Count => _order.Count;
        public IEnumerable<Guid> Ids => _order;

        public Scalar this[Guid id]
        {
            get
            {
                lock (_scalars)
                {
                    return _scalars.TryGetValue(id, out var s) ? s : Add(id);
                }
            }
        }

        public bool Contains(Guid id)
        {
            lock (_scalars)
            {
                return _scalars.ContainsKey(id);
            }
        }

        public Scalar Add(Guid id)
        {
            lock (_scalars)
            {
                if (_scalars.TryGetValue(id, out var existing))
                {
                    return existing;
                }
                var scalar = new Scalar(id);
                _scalars.Add(id, scalar);
                _order.Add(id);
                return scalar;
            }
        }

        public bool Remove(Guid id)
        {
            lock (_scalars)
            {
                _order.Remove(id);
                return _scalars.Remove(id);
            }
        }

        public void Clear()
        {
            lock (_scalars)
            {
                _scalars.Clear();
                _order.Clear();
            }
        }

        public void CopyFrom(ScalarBucket source)
        {
            Clear();
            foreach (var s in source)
            {
                Add(s.Id).SetValue((SuperValue)s);
            }
        }

        public IEnumerator<Scalar> GetEnumerator()
        {
            List<Scalar> list;
            lock (_scalars)
            {
                list = _order.Select(id => _scalars[id]).ToList();
            }
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal void Write(BinaryWriter w)
        {
            var list = this.ToList();
            w.Write(list.Count);
            foreach (var s in list)
            {
                w.Write(s.Id.ToByteArray());
                s.Write(w);
            }
        }

        internal void Read(BinaryReader r)
        {
            Clear();
            var count = r.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var id = new Guid(r.ReadBytes(16));
                Add(id).Read(r);
            }
        }
    }

    /// <summary>Named scalar buckets; "Main" always exists. The indexer reads the main bucket.</summary>
    public class ScalarPool : IVeryFastSerializable
    {
        public const string MainBucketName = "Main";
        private readonly List<ScalarBucket> _buckets = new List<ScalarBucket> { new ScalarBucket(MainBucketName) };

        public ScalarBucket MainBucket => _buckets[0];

        public Scalar this[Guid id] => MainBucket[id];

        public bool ContainsScalar(Guid id) => _buckets.Any(b => b.Contains(id));

        /// <summary>Returns the bucket of that name, creating it when missing.</summary>
        public ScalarBucket GetBucket(string name)
        {
            var bucket = _buckets.FirstOrDefault(b => b.Name == name);
            if (bucket == null)
            {
                bucket = new ScalarBucket(name);
                _buckets.Add(bucket);
            }
            return bucket;
        }

        public void CopyFrom(ScalarPool source)
        {
            _buckets.RemoveRange(1, _buckets.Count - 1);
            foreach (var b in source._buckets)
            {
                GetBucket(b.Name).CopyFrom(b);
            }
        }

        public void FastWrite(BinaryWriter writer, object o)
        {
            var help = new FastSerializationWriteHelper2(13402, 1, writer);
            help.PreWrite();
            writer.Write(_buckets.Count);
            foreach (var b in _buckets)
            {
                writer.Write(b.Name);
                b.Write(writer);
            }
            help.PostWrite();
        }

        public bool FastRead(BinaryReader reader, IFastSerializationLog log, object o)
        {
            var help = new FastSerializationReadHelper2(13402, 1, reader, log, this);
            if (!help.PreRead(out var version, out var size))
            {
                return false;
            }
            _buckets.RemoveRange(1, _buckets.Count - 1);
            var count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                GetBucket(reader.ReadString()).Read(reader);
            }
            help.PostRead();
            return true;
        }
    }

    #endregion

    #region Matrix, zone

    [Flags]
    public enum ResultsColumnStoredFlags
    {
        None = 0,
        Internal = 1,
        Hidden = 2,
        Calculated = 4,
    }

    /// <summary>A table of variables (columns, by Guid) by points (rows). Missing values are NaN.</summary>
    public class ResultsMatrix : ITransactionTarget
    {
        private class Column
        {
            public Guid Id;
            public ResultsColumnStoredFlags Flags;
            public List<double> Values = new List<double>();
            public Dictionary<int, string> Texts;
        }

        private readonly List<Column> _columns = new List<Column>();
        private readonly Dictionary<Guid, int> _index = new Dictionary<Guid, int>();
        private readonly object _ownLock = new object();
        private ResultsMatrixCalculator _calculator;

        public ResultsMatrix(ResultsZone zone = null)
        {
            Zone = zone;
        }

        public ResultsZone Zone { get; internal set; }
        public ResultsFile File => Zone?.File;
        public object Key => File?.Key ?? _ownLock;
        public int PointCount { get; private set; }
        public int VariableCount => _columns.Count;
        public List<Guid> Variables => _columns.Select(c => c.Id).ToList();

        /// <summary>Raised when a transaction on this matrix ends.</summary>
        public event EventHandler Changed;

        void ITransactionTarget.TransactionEnded()
        {
            _calculator = null;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The calculator of the owning file's type (defaults, derived variables).</summary>
        public ResultsMatrixCalculator Calculator => _calculator ?? (_calculator = File != null ? File.CreateCalculator(this) : new ResultsMatrixCalculator(this));

        public int AddVariable(Guid id)
        {
            if (_index.TryGetValue(id, out var existing))
            {
                return existing;
            }
            var column = new Column { Id = id };
            column.Values.AddRange(Enumerable.Repeat(double.NaN, PointCount));
            _columns.Add(column);
            _index[id] = _columns.Count - 1;
            return _columns.Count - 1;
        }

        public void AddVariables(IEnumerable<Guid> ids)
        {
            foreach (var id in ids)
            {
                AddVariable(id);
            }
        }

        public bool ContainsVariable(Guid id) => _index.ContainsKey(id);

        public bool ContainsVariables(IEnumerable<Guid> ids) => ids.All(ContainsVariable);

        public int IndexOf(Guid id) => _index.TryGetValue(id, out var i) ? i : -1;

        /// <summary>Adds one point (all values NaN) and returns its index.</summary>
        public int AddPoint()
        {
            AddPoint(1);
            return PointCount - 1;
        }

        /// <summary>Adds count points (all values NaN) and returns the index of the first.</summary>
        public int AddPoint(int count)
        {
            var first = PointCount;
            foreach (var c in _columns)
            {
                c.Values.AddRange(Enumerable.Repeat(double.NaN, count));
            }
            PointCount += count;
            return first;
        }

        public void Clear()
        {
            foreach (var c in _columns)
            {
                c.Values.Clear();
                c.Texts = null;
            }
            PointCount = 0;
        }

        private Column ColumnOf(Guid id)
        {
            if (!_index.TryGetValue(id, out var i))
            {
                throw new KeyNotFoundException("Variable " + id + " is not in the matrix");
            }
            return _columns[i];
        }

        private void CheckPoint(int point)
        {
            if (point < 0 || point >= PointCount)
            {
                throw new ArgumentOutOfRangeException(nameof(point), point, "Point index outside the matrix (" + PointCount + " points)");
            }
        }

        public double GetDouble(Guid variable, int point)
        {
            CheckPoint(point);
            return ColumnOf(variable).Values[point];
        }

        public double GetDouble(int variableIndex, int point)
        {
            CheckPoint(point);
            return _columns[variableIndex].Values[point];
        }

        public float GetFloat(Guid variable, int point) => (float)GetDouble(variable, point);

        public int GetInt(Guid variable, int point) => (int)Math.Round(GetDouble(variable, point));

        public string GetString(Guid variable, int point)
        {
            CheckPoint(point);
            var c = ColumnOf(variable);
            if (c.Texts != null && c.Texts.TryGetValue(point, out var s))
            {
                return s;
            }
            return c.Values[point].ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns count values from start. A missing variable gives NaN values when allowMissing is
        /// true, otherwise throws.
        /// </summary>
        public double[] GetDoubles(Guid variable, int start, int count, bool allowMissing)
        {
            if (!ContainsVariable(variable))
            {
                if (allowMissing)
                {
                    return Enumerable.Repeat(double.NaN, count).ToArray();
                }
                throw new KeyNotFoundException("Variable " + variable + " is not in the matrix");
            }
            if (start < 0 || count < 0 || start + count > PointCount)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }
            return ColumnOf(variable).Values.GetRange(start, count).ToArray();
        }

        public double[] GetDoubles(Guid variable) => GetDoubles(variable, 0, PointCount, false);

        public void SetValue(Guid variable, int point, double value)
        {
            CheckPoint(point);
            var c = ColumnOf(variable);
            c.Values[point] = value;
            c.Texts?.Remove(point);
        }

        public void SetValue(Guid variable, int point, int value) => SetValue(variable, point, (double)value);

        public void SetValue(Guid variable, int point, float value) => SetValue(variable, point, (double)value);

        public void SetValue(Guid variable, int point, string value)
        {
            CheckPoint(point);
            var c = ColumnOf(variable);
            if (c.Texts == null)
            {
                c.Texts = new Dictionary<int, string>();
            }
            c.Texts[point] = value;
            c.Values[point] = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : double.NaN;
        }

        public void SetValue(int variableIndex, int point, double value)
        {
            CheckPoint(point);
            _columns[variableIndex].Values[point] = value;
            _columns[variableIndex].Texts?.Remove(point);
        }

        public void SetValues(int variableIndex, int start, int count, double[] values)
        {
            if (start < 0 || start + count > PointCount || values.Length < count)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }
            var c = _columns[variableIndex];
            for (var i = 0; i < count; i++)
            {
                c.Values[start + i] = values[i];
                c.Texts?.Remove(start + i);
            }
        }

        public void SetValues(Guid variable, int start, int count, double[] values) => SetValues(IndexOf(variable), start, count, values);

        /// <summary>Copies the listed variables of one source point to a point of this matrix.</summary>
        public void CopyPointFrom(ResultsMatrix source, int sourcePoint, int destinationPoint, List<Guid> variables)
        {
            foreach (var id in variables ?? source.Variables)
            {
                if (!source.ContainsVariable(id))
                {
                    continue;
                }
                AddVariable(id);
                var sc = source.ColumnOf(id);
                if (sc.Texts != null && sc.Texts.TryGetValue(sourcePoint, out var text))
                {
                    SetValue(id, destinationPoint, text);
                }
                else
                {
                    SetValue(id, destinationPoint, source.GetDouble(id, sourcePoint));
                }
            }
        }

        public bool GetColumnFlag(Guid variable, ResultsColumnStoredFlags flag)
        {
            return (ColumnOf(variable).Flags & flag) == flag && flag != ResultsColumnStoredFlags.None;
        }

        public void SetColumnFlag(Guid variable, ResultsColumnStoredFlags flag, bool value)
        {
            var c = ColumnOf(variable);
            c.Flags = value ? c.Flags | flag : c.Flags & ~flag;
        }

        /// <summary>Multiplies every value of the variable by the factor (if present).</summary>
        public void Scale(Guid variable, double factor)
        {
            if (!ContainsVariable(variable))
            {
                return;
            }
            var values = ColumnOf(variable).Values;
            for (var i = 0; i < values.Count; i++)
            {
                values[i] *= factor;
            }
        }

        public void CopyFrom(ResultsMatrix source)
        {
            _columns.Clear();
            _index.Clear();
            PointCount = source.PointCount;
            foreach (var sc in source._columns)
            {
                _columns.Add(new Column
                {
                    Id = sc.Id,
                    Flags = sc.Flags,
                    Values = new List<double>(sc.Values),
                    Texts = sc.Texts == null ? null : new Dictionary<int, string>(sc.Texts),
                });
                _index[sc.Id] = _columns.Count - 1;
            }
        }

        internal void Write(BinaryWriter w)
        {
            w.Write(_columns.Count);
            w.Write(PointCount);
            foreach (var c in _columns)
            {
                w.Write(c.Id.ToByteArray());
                w.Write((int)c.Flags);
                foreach (var v in c.Values)
                {
                    w.Write(v);
                }
                w.Write(c.Texts?.Count ?? 0);
                if (c.Texts != null)
                {
                    foreach (var kv in c.Texts.OrderBy(k => k.Key))
                    {
                        w.Write(kv.Key);
                        FastData.WriteString(w, kv.Value);
                    }
                }
            }
        }

        internal void Read(BinaryReader r)
        {
            _columns.Clear();
            _index.Clear();
            var columns = r.ReadInt32();
            PointCount = r.ReadInt32();
            for (var k = 0; k < columns; k++)
            {
                var c = new Column { Id = new Guid(r.ReadBytes(16)), Flags = (ResultsColumnStoredFlags)r.ReadInt32() };
                c.Values.Capacity = PointCount;
                for (var i = 0; i < PointCount; i++)
                {
                    c.Values.Add(r.ReadDouble());
                }
                var texts = r.ReadInt32();
                if (texts > 0)
                {
                    c.Texts = new Dictionary<int, string>();
                    for (var i = 0; i < texts; i++)
                    {
                        var p = r.ReadInt32();
                        c.Texts[p] = FastData.ReadString(r);
                    }
                }
                _columns.Add(c);
                _index[c.Id] = k;
            }
        }
    }

    /// <summary>One step of a results file: procedure type, ramp type, scalars and the data matrix.</summary>
    public class ResultsZone
    {
        private readonly List<string> _comments = new List<string>();

        public ResultsZone()
        {
            Matrix = new ResultsMatrix(this);
        }

        public ResultsFile File { get; internal set; }
        public ResultsMatrix Matrix { get; }
        public ScalarPool ScalarPool { get; } = new ScalarPool();
        public ProcedureType ProcedureType { get; set; }
        public int RampType { get; set; }
        public string Name { get; set; } = "";
        public Guid ProcedureStepId { get; set; }

        /// <summary>Id of the procedure segment that produced this zone (0 when unknown).</summary>
        public uint SegmentId { get; set; }

        /// <summary>Index of that segment in the procedure (-1 when unknown).</summary>
        public int SegmentIndex { get; set; } = -1;

        public IReadOnlyList<string> Comments => _comments;

        public int Index => File?.IndexOf(this) ?? -1;

        /// <summary>Adds one point with the given values (variables added as needed); returns its index.</summary>
        public int AddPoint(IDictionary<Guid, double> values)
        {
            using (Transaction.On(Matrix))
            {
                var index = Matrix.AddPoint();
                foreach (var kv in values)
                {
                    Matrix.AddVariable(kv.Key);
                    Matrix.SetValue(kv.Key, index, kv.Value);
                }
                return index;
            }
        }

        public void AddComment(string comment)
        {
            _comments.Add(comment ?? "");
        }

        public void CopyFrom(ResultsZone source)
        {
            ProcedureType = source.ProcedureType;
            RampType = source.RampType;
            Name = source.Name;
            ProcedureStepId = source.ProcedureStepId;
            SegmentId = source.SegmentId;
            SegmentIndex = source.SegmentIndex;
            _comments.Clear();
            _comments.AddRange(source._comments);
            ScalarPool.CopyFrom(source.ScalarPool);
            Matrix.CopyFrom(source.Matrix);
        }

        internal void Write(BinaryWriter w)
        {
            FastData.WriteString(w, Name);
            w.Write((int)ProcedureType);
            w.Write(RampType);
            w.Write(ProcedureStepId.ToByteArray());
            w.Write(SegmentId);
            w.Write(SegmentIndex);
            w.Write(_comments.Count);
            foreach (var c in _comments)
            {
                FastData.WriteString(w, c);
            }
            ScalarPool.FastWrite(w, null);
            Matrix.Write(w);
        }

        internal void Read(BinaryReader r, IFastSerializationLog log)
        {
            Name = FastData.ReadString(r);
            ProcedureType = (ProcedureType)r.ReadInt32();
            RampType = r.ReadInt32();
            ProcedureStepId = new Guid(r.ReadBytes(16));
            SegmentId = r.ReadUInt32();
            SegmentIndex = r.ReadInt32();
            _comments.Clear();
            var n = r.ReadInt32();
            for (var i = 0; i < n; i++)
            {
                _comments.Add(FastData.ReadString(r));
            }
            if (!ScalarPool.FastRead(r, log, null))
            {
                throw new InvalidDataException("Bad zone scalar pool");
            }
            Matrix.Read(r);
        }
    }

    #endregion

    #region Documents

    public enum RunningState
    {
        Idle = 0,
        Running,
        Completed,
        Aborted,
    }

    public enum ResultsDocDefaultViewType
    {
        Graph = 0,
        Overlay,
        Table,
        CalibrationDependent,
    }

    public enum AppViewType
    {
        Graph = 0,
        Table,
        HeatCap,
        ComplexPlot,
        TempCalActiveResults,
        RawData,
    }

    /// <summary>The views a document opens by default.</summary>
    public class ResultsDocDefaultViews
    {
        public ResultsDocDefaultViews(bool includeStandardViews)
            : this(includeStandardViews, ResultsDocDefaultViewType.Graph)
        {
        }

        public ResultsDocDefaultViews(bool includeStandardViews, ResultsDocDefaultViewType viewType)
        {
            IncludeStandardViews = includeStandardViews;
            ViewType = viewType;
        }

        public bool IncludeStandardViews { get; }
        public ResultsDocDefaultViewType ViewType { get; }
        public ICollection<AppViewType> AdditionalViews { get; } = new List<AppViewType>();
    }

    /// <summary>Anything that holds a results file.</summary>
    public interface IResults
    {
        ResultsFile Results { get; }
    }

    /// <summary>A document showing a results file, owned by an instrument.</summary>
    public interface IResultsDoc : IResults, CalroVex.Utils.IAppDoc, IHasInstrument
    {
        RunningState RunningState { get; }
    }

    public interface IResultsDocEx
    {
        void CreateDefaultViews(ResultsDocDefaultViewType viewType);
    }

    public interface IViewableDoc
    {
        IList<string> Views { get; }
        void RemoveAllViews();
    }

    /// <summary>
    /// Plain results document: the file, its instrument (when none is given, the application's
    /// instrument), run state and view names.
    /// </summary>
    public class ResultsDoc : IResultsDoc, IResultsDocEx, IViewableDoc
    {
        private readonly object _instrument;

        public ResultsDoc(ResultsFile results, object instrument)
        {
            Results = results;
            _instrument = instrument;
            if (results != null)
            {
                results.Doc = this;
            }
        }

        public ResultsFile Results { get; }
        public object Instrument => _instrument ?? (CalroVex.MainApp.App as IHasInstrument)?.Instrument;
        internal object ExplicitInstrument => _instrument;
        public RunningState RunningState { get; set; } = RunningState.Completed;
        public IList<string> Views { get; } = new List<string>();

        public void RemoveAllViews() => Views.Clear();

        public void CreateDefaultViews(ResultsDocDefaultViewType viewType)
        {
            Views.Add(viewType.ToString());
        }

        public override string ToString() => Results?.Name ?? "(empty)";
    }

    #endregion

    #region Results file

    /// <summary>
    /// A results file: zones, file scalars, sample, metadata. Saved with FastWrite (frame of
    /// ObjectTypeId, version, size; then the content written by the FastWriteContent chain) and
    /// recreated by Open through the ObjectTypeId factory.
    /// </summary>
    public class ResultsFile : IEnumerable<ResultsZone>, IDisposable, IDeepCopyableFrom, ICloneable, IVeryFastSerializable, ITransactionTarget
    {
        private const byte ContentVersion = 1;
        private static readonly Dictionary<short, Func<ResultsFile>> _factory = new Dictionary<short, Func<ResultsFile>>();
        private readonly List<ResultsZone> _zones = new List<ResultsZone>();
        private readonly object _key = new object();
        private readonly Dictionary<string, string> _metadata = new Dictionary<string, string>();
        private Sample _sample;
        private IResultsDoc _doc;

        /// <summary>Default variables a new zone starts with.</summary>
        public enum AddDefaultVariables
        {
            None = 0,
            Time,
            Temperature,
            Both,
        }

        public ResultsFile()
        {
            Id = Guid.NewGuid();
            Created = DateTime.Now;
        }

        public Guid Id { get; set; }
        public string Name { get; set; } = "";
        public string FullFileName { get; set; } = "";
        public DateTime Created { get; set; }
        public InstrumentType InstrumentType { get; set; }
        /// <summary>The document of the file (created on first use with the application's instrument).</summary>
        public IResultsDoc Doc
        {
            get { return _doc ?? new ResultsDoc(this, null); }
            set { _doc = value; }
        }
        public object Key => _key;
        public ScalarPool ScalarPool { get; } = new ScalarPool();
        public Dictionary<string, object> MetadataEx { get; } = new Dictionary<string, object>();
        public bool AlreadyDisposed { get; private set; }

        public Sample Sample
        {
            get { return _sample ?? (_sample = CreateSample()); }
            set { _sample = value; }
        }

        /// <summary>Type id written in the file frame; each concrete results file type has its own.</summary>
        protected virtual short ObjectTypeId => 13500;

        protected virtual byte Version => ContentVersion;

        /// <summary>The file's metadata (string keys, string values); derived types add their entries.</summary>
        public virtual Dictionary<string, string> Metadata
        {
            get
            {
                _metadata["name"] = Name ?? "";
                _metadata["fileid"] = Id.ToString();
                _metadata["instrumenttype"] = InstrumentType.ToString();
                _metadata["samplename"] = Sample?.Name ?? "";
                _metadata["operator"] = Sample?.Operator ?? "";
                _metadata["project"] = Sample?.Project ?? "";
                _metadata["rundate"] = Created.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                return _metadata;
            }
        }

        public virtual bool IsThermalResultsFile => Sample is CalroVex.ThermalCommon.SampleThermal;

        protected virtual Sample CreateSample() => new Sample();

        #region Zones

        public int Count => _zones.Count;

        public ResultsZone this[int zoneIndex] => _zones[zoneIndex];

        public int IndexOf(ResultsZone zone) => _zones.IndexOf(zone);

        public ResultsZone AddZone() => AddZone(ProcedureType.Unknown, AddDefaultVariables.None);

        public ResultsZone AddZone(ProcedureType procedureType) => AddZone(procedureType, AddDefaultVariables.None);

        public ResultsZone AddZone(ProcedureType procedureType, bool addTime, bool addTemperature)
        {
            var defaults = addTime ? (addTemperature ? AddDefaultVariables.Both : AddDefaultVariables.Time)
                                   : (addTemperature ? AddDefaultVariables.Temperature : AddDefaultVariables.None);
            return AddZone(procedureType, defaults);
        }

        public ResultsZone AddZone(ProcedureType procedureType, AddDefaultVariables defaultVariables)
        {
            var zone = new ResultsZone { ProcedureType = procedureType };
            if (defaultVariables == AddDefaultVariables.Time || defaultVariables == AddDefaultVariables.Both)
            {
                zone.Matrix.AddVariable(VariableConstants.ExperimentTimeSeconds);
            }
            if (defaultVariables == AddDefaultVariables.Temperature || defaultVariables == AddDefaultVariables.Both)
            {
                zone.Matrix.AddVariable(VariableConstants.Temperature);
            }
            AddZone(zone);
            return zone;
        }

        public void AddZone(ResultsZone zone)
        {
            lock (_key)
            {
                zone.File = this;
                zone.Name = string.IsNullOrEmpty(zone.Name) ? "Step " + (_zones.Count + 1) : zone.Name;
                _zones.Add(zone);
            }
        }

        public void RemoveAllZones()
        {
            lock (_key)
            {
                foreach (var z in _zones)
                {
                    z.File = null;
                }
                _zones.Clear();
            }
        }

        public IEnumerator<ResultsZone> GetEnumerator() => _zones.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion

        #region Plug-in hooks

        /// <summary>The calculator (defaults and derived variables) for a matrix of this file.</summary>
        public virtual ResultsMatrixCalculator CreateCalculator(ResultsMatrix matrix) => new ResultsMatrixCalculator(matrix);

        /// <summary>Makes a zone matrix consistent with the rest of the file; runs after reading.</summary>
        public virtual void MakeDataConsistent(ResultsMatrix matrix)
        {
        }

        /// <summary>Runs once a read has completed.</summary>
        public virtual void CompleteReloadData()
        {
        }

        /// <summary>A scalar for graph annotations: zone-independent value from the sample or the file.</summary>
        public virtual Scalar GetGraphTextItem(Guid scalarId)
        {
            if (Sample != null && Sample.ScalarPool.MainBucket.Contains(scalarId))
            {
                return Sample.ScalarPool.MainBucket[scalarId].Copy();
            }
            if (ScalarPool.MainBucket.Contains(scalarId))
            {
                return ScalarPool.MainBucket[scalarId].Copy();
            }
            return null;
        }

        /// <summary>Whether a view is created for the zone.</summary>
        public virtual bool ShouldAddView(ResultsZone zone) => zone != null && zone.Matrix.VariableCount > 0;

        void ITransactionTarget.TransactionEnded()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Changed;

        #endregion

        #region Copy

        public virtual object Clone()
        {
            lock (Key)
            {
                var clone = (ResultsFile)Activator.CreateInstance(GetType(), true);
                clone.CopyFrom(this);
                return clone;
            }
        }

        /// <summary>Deep copy of the source's content (zones, scalars, sample, metadata).</summary>
        public virtual void CopyFrom(object o)
        {
            var src = o as ResultsFile;
            CheckParameter.ForAsFailure(src, nameof(o));
            lock (src.Key)
            {
                Id = src.Id;
                Name = src.Name;
                FullFileName = src.FullFileName;
                Created = src.Created;
                InstrumentType = src.InstrumentType;
                Doc = new ResultsDoc(this, (src._doc as ResultsDoc)?.ExplicitInstrument ?? src._doc?.Instrument);
                _metadata.Clear();
                foreach (var kv in src._metadata)
                {
                    _metadata[kv.Key] = kv.Value;
                }
                MetadataEx.Clear();
                foreach (var kv in src.MetadataEx)
                {
                    MetadataEx[kv.Key] = FastData.DeepCopy(kv.Value);
                }
                ScalarPool.CopyFrom(src.ScalarPool);
                Sample = (Sample)src.Sample.Clone();
                RemoveAllZones();
                foreach (var z in src._zones)
                {
                    var zone = new ResultsZone();
                    zone.CopyFrom(z);
                    AddZone(zone);
                }
            }
        }

        /// <summary>True when both files serialize to the same bytes.</summary>
        public bool ContentEquals(ResultsFile other)
        {
            return other != null && ToBytes().SequenceEqual(other.ToBytes());
        }

        public byte[] ToBytes()
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                FastWrite(w, null);
                w.Flush();
                return ms.ToArray();
            }
        }

        #endregion

        #region Serialization

        public virtual void FastWrite(BinaryWriter writer, object o)
        {
            lock (Key)
            {
                var help = new FastSerializationWriteHelper2(ObjectTypeId, Version, writer);
                help.PreWrite();
                FastWriteContent(writer);
                help.PostWrite();
            }
        }

        public virtual bool FastRead(BinaryReader reader, IFastSerializationLog log, object o)
        {
            lock (Key)
            {
                var help = new FastSerializationReadHelper2(ObjectTypeId, Version, reader, log, this);
                if (!help.PreRead(out var version, out var size))
                {
                    return false;
                }
                FastReadContent(reader, log, version);
                help.PostRead();
            }
            foreach (var zone in _zones)
            {
                MakeDataConsistent(zone.Matrix);
            }
            CompleteReloadData();
            return true;
        }

        /// <summary>Writes this level's content; derived types write theirs after calling base.</summary>
        protected virtual void FastWriteContent(BinaryWriter writer)
        {
            var metadata = Metadata;
            writer.Write(Id.ToByteArray());
            FastData.WriteString(writer, Name);
            writer.Write(Created.ToBinary());
            writer.Write((int)InstrumentType);
            writer.Write(metadata.Count);
            foreach (var kv in metadata)
            {
                FastData.WriteString(writer, kv.Key);
                FastData.WriteString(writer, kv.Value);
            }
            writer.Write(MetadataEx.Count);
            foreach (var kv in MetadataEx)
            {
                FastData.WriteString(writer, kv.Key);
                FastData.WriteObject(writer, kv.Value);
            }
            ScalarPool.FastWrite(writer, null);
            FastData.WriteObject(writer, Sample);
            writer.Write(_zones.Count);
            foreach (var zone in _zones)
            {
                zone.Write(writer);
            }
        }

        protected virtual void FastReadContent(BinaryReader reader, IFastSerializationLog log, byte version)
        {
            Id = new Guid(reader.ReadBytes(16));
            Name = FastData.ReadString(reader);
            Created = DateTime.FromBinary(reader.ReadInt64());
            InstrumentType = (InstrumentType)reader.ReadInt32();
            _metadata.Clear();
            var n = reader.ReadInt32();
            for (var i = 0; i < n; i++)
            {
                var k = FastData.ReadString(reader);
                _metadata[k] = FastData.ReadString(reader);
            }
            MetadataEx.Clear();
            n = reader.ReadInt32();
            for (var i = 0; i < n; i++)
            {
                var k = FastData.ReadString(reader);
                MetadataEx[k] = FastData.ReadObject(reader, log);
            }
            if (!ScalarPool.FastRead(reader, log, null))
            {
                throw new InvalidDataException("Bad file scalar pool");
            }
            Sample = FastData.ReadObject(reader, log) as Sample ?? CreateSample();
            RemoveAllZones();
            n = reader.ReadInt32();
            for (var i = 0; i < n; i++)
            {
                var zone = new ResultsZone();
                zone.File = this;
                zone.Read(reader, log);
                _zones.Add(zone);
            }
        }

        /// <summary>Saves the file (FastWrite) and remembers the path.</summary>
        public virtual void Save(string path)
        {
            lock (Key)
            {
                FullFileName = path;
                if (string.IsNullOrEmpty(Name))
                {
                    Name = Path.GetFileNameWithoutExtension(path);
                }
                using (var stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                using (var writer = new BinaryWriter(stream))
                {
                    FastWrite(writer, null);
                }
            }
        }

        /// <summary>
        /// Opens a saved file: the ObjectTypeId at the start picks the results file type, whose
        /// FastRead chain then reads the content. The document (if any) is attached before reading.
        /// </summary>
        public static ResultsFile Open(string path, IResultsDoc doc = null, IFastSerializationLog log = null)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (var reader = new BinaryReader(stream))
            {
                var file = Read(reader, doc, log);
                file.FullFileName = path;
                return file;
            }
        }

        public static ResultsFile Read(BinaryReader reader, IResultsDoc doc = null, IFastSerializationLog log = null)
        {
            var start = reader.BaseStream.Position;
            var typeId = reader.ReadInt16();
            reader.BaseStream.Position = start;
            var file = CreateForObjectTypeId(typeId);
            if (file == null)
            {
                throw new InvalidDataException("No results file type has ObjectTypeId " + typeId);
            }
            file.Doc = doc;
            if (!file.FastRead(reader, log, null))
            {
                throw new InvalidDataException("Could not read results file of type " + file.GetType().Name);
            }
            return file;
        }

        /// <summary>Registers how to create an empty results file for an ObjectTypeId.</summary>
        public static void RegisterCreator(short objectTypeId, Func<ResultsFile> create)
        {
            lock (_factory)
            {
                _factory[objectTypeId] = create;
            }
        }

        /// <summary>
        /// Creates an empty results file of the type with that ObjectTypeId. Unknown ids make it scan
        /// the loaded assemblies for concrete ResultsFile types and register them all.
        /// </summary>
        public static ResultsFile CreateForObjectTypeId(short id)
        {
            Func<ResultsFile> create;
            lock (_factory)
            {
                if (!_factory.TryGetValue(id, out create))
                {
                    var known = new Dictionary<short, Type>();
                    foreach (var t in FastData.LoadedTypes())
                    {
                        try
                        {
                            // Types that cannot load (e.g. WPF ones under Mono) throw here and are skipped.
                            if (!typeof(ResultsFile).IsAssignableFrom(t) || t.IsAbstract
                                || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                            {
                                continue;
                            }
                            var f = (ResultsFile)Activator.CreateInstance(t, true);
                            if (!known.ContainsKey(f.ObjectTypeId) || t.IsSubclassOf(known[f.ObjectTypeId]))
                            {
                                known[f.ObjectTypeId] = t;
                            }
                        }
                        catch (Exception)
                        {
                            // A type that cannot be built empty cannot be opened either.
                        }
                    }
                    foreach (var kv in known.Where(k => !_factory.ContainsKey(k.Key)))
                    {
                        var type = kv.Value;
                        _factory[kv.Key] = () => (ResultsFile)Activator.CreateInstance(type, true);
                    }
                    if (!_factory.TryGetValue(id, out create))
                    {
                        return null;
                    }
                }
            }
            return create();
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (AlreadyDisposed)
            {
                return;
            }
            if (isDisposing)
            {
                RemoveAllZones();
                MetadataEx.Clear();
            }
            AlreadyDisposed = true;
        }

        #endregion

        public override string ToString() => $"{GetType().Name} '{Name}' ({Count} zones)";
    }

    /// <summary>
    /// Serialization of loose values (metadata, samples, summaries): a type tag, then the value.
    /// Objects of other types are recreated by type name with their parameterless constructor.
    /// </summary>
    public static class FastData
    {
        private enum Tag : byte
        {
            Null = 0, String, Int, UInt, Float, Double, DateTime, Guid, Bool, Long, Enum, Serializable, List, Dictionary, Short, Byte, Decimal, Array,
        }

        public static void WriteString(BinaryWriter w, string s)
        {
            w.Write(s != null);
            if (s != null)
            {
                w.Write(s);
            }
        }

        public static string ReadString(BinaryReader r) => r.ReadBoolean() ? r.ReadString() : null;

        public static IEnumerable<Type> LoadedTypes()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (var t in types)
                {
                    yield return t;
                }
            }
        }

        public static Type ResolveType(string name)
        {
            return Type.GetType(name,
                an => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == an.Name),
                (asm, n, ignoreCase) => asm != null ? asm.GetType(n, false, ignoreCase)
                                                    : Type.GetType(n, false, ignoreCase) ?? LoadedTypes().FirstOrDefault(t => SafeFullName(t) == n),
                false);
        }

        private static string TypeName(Type t) => t.AssemblyQualifiedName;

        private static string SafeFullName(Type t)
        {
            try
            {
                return t.FullName;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void WriteObject(BinaryWriter w, object value)
        {
            switch (value)
            {
                case null: w.Write((byte)Tag.Null); return;
                case string s: w.Write((byte)Tag.String); w.Write(s); return;
                case Enum e:
                    w.Write((byte)Tag.Enum);
                    w.Write(TypeName(e.GetType()));
                    w.Write(Convert.ToInt64(e, CultureInfo.InvariantCulture));
                    return;
                case int i: w.Write((byte)Tag.Int); w.Write(i); return;
                case uint u: w.Write((byte)Tag.UInt); w.Write(u); return;
                case float f: w.Write((byte)Tag.Float); w.Write(f); return;
                case double d: w.Write((byte)Tag.Double); w.Write(d); return;
                case DateTime dt: w.Write((byte)Tag.DateTime); w.Write(dt.ToBinary()); return;
                case Guid g: w.Write((byte)Tag.Guid); w.Write(g.ToByteArray()); return;
                case bool b: w.Write((byte)Tag.Bool); w.Write(b); return;
                case long l: w.Write((byte)Tag.Long); w.Write(l); return;
                case short sh: w.Write((byte)Tag.Short); w.Write(sh); return;
                case byte by: w.Write((byte)Tag.Byte); w.Write(by); return;
                case decimal m: w.Write((byte)Tag.Decimal); w.Write(m); return;
                case IVeryFastSerializable fs:
                {
                    w.Write((byte)Tag.Serializable);
                    w.Write(TypeName(fs.GetType()));
                    w.Flush();
                    var sizePos = w.BaseStream.Position;
                    w.Write(0);
                    fs.FastWrite(w, null);
                    w.Flush();
                    var end = w.BaseStream.Position;
                    w.BaseStream.Position = sizePos;
                    w.Write((int)(end - sizePos - 4));
                    w.Flush();
                    w.BaseStream.Position = end;
                    return;
                }
                case Array a:
                    w.Write((byte)Tag.Array);
                    w.Write(TypeName(a.GetType().GetElementType()));
                    w.Write(a.Length);
                    foreach (var item in a)
                    {
                        WriteObject(w, item);
                    }
                    return;
                case IDictionary dict:
                    w.Write((byte)Tag.Dictionary);
                    w.Write(TypeName(dict.GetType()));
                    w.Write(dict.Count);
                    foreach (DictionaryEntry kv in dict)
                    {
                        WriteObject(w, kv.Key);
                        WriteObject(w, kv.Value);
                    }
                    return;
                case IList list:
                    w.Write((byte)Tag.List);
                    w.Write(TypeName(list.GetType()));
                    w.Write(list.Count);
                    foreach (var item in list)
                    {
                        WriteObject(w, item);
                    }
                    return;
                default:
                    // Unknown types are kept as their text.
                    w.Write((byte)Tag.String);
                    w.Write(Convert.ToString(value, CultureInfo.InvariantCulture) ?? "");
                    return;
            }
        }

        public static object ReadObject(BinaryReader r, IFastSerializationLog log = null)
        {
            var tag = (Tag)r.ReadByte();
            switch (tag)
            {
                case Tag.Null: return null;
                case Tag.String: return r.ReadString();
                case Tag.Int: return r.ReadInt32();
                case Tag.UInt: return r.ReadUInt32();
                case Tag.Float: return r.ReadSingle();
                case Tag.Double: return r.ReadDouble();
                case Tag.DateTime: return DateTime.FromBinary(r.ReadInt64());
                case Tag.Guid: return new Guid(r.ReadBytes(16));
                case Tag.Bool: return r.ReadBoolean();
                case Tag.Long: return r.ReadInt64();
                case Tag.Short: return r.ReadInt16();
                case Tag.Byte: return r.ReadByte();
                case Tag.Decimal: return r.ReadDecimal();
                case Tag.Enum:
                {
                    var type = ResolveType(r.ReadString());
                    var raw = r.ReadInt64();
                    return type != null ? Enum.ToObject(type, raw) : (object)raw;
                }
                case Tag.Serializable:
                {
                    var typeName = r.ReadString();
                    var size = r.ReadInt32();
                    var end = r.BaseStream.Position + size;
                    object result = null;
                    try
                    {
                        var type = ResolveType(typeName);
                        var obj = type == null ? null : Activator.CreateInstance(type, true) as IVeryFastSerializable;
                        if (obj != null && obj.FastRead(r, log, null))
                        {
                            result = obj;
                        }
                    }
                    catch (Exception e)
                    {
                        log?.Log("Could not read " + typeName + ": " + e.Message);
                    }
                    r.BaseStream.Position = end;
                    return result;
                }
                case Tag.Array:
                {
                    var elementType = ResolveType(r.ReadString()) ?? typeof(object);
                    var n = r.ReadInt32();
                    var array = Array.CreateInstance(elementType, n);
                    for (var i = 0; i < n; i++)
                    {
                        array.SetValue(ReadObject(r, log), i);
                    }
                    return array;
                }
                case Tag.Dictionary:
                {
                    var type = ResolveType(r.ReadString());
                    var dict = (type != null ? Activator.CreateInstance(type, true) : new Hashtable()) as IDictionary;
                    var n = r.ReadInt32();
                    for (var i = 0; i < n; i++)
                    {
                        var k = ReadObject(r, log);
                        var v = ReadObject(r, log);
                        dict[k] = v;
                    }
                    return dict;
                }
                case Tag.List:
                {
                    var type = ResolveType(r.ReadString());
                    var list = (type != null ? Activator.CreateInstance(type, true) : new ArrayList()) as IList;
                    var n = r.ReadInt32();
                    for (var i = 0; i < n; i++)
                    {
                        list.Add(ReadObject(r, log));
                    }
                    return list;
                }
                default:
                    throw new InvalidDataException("Unknown value tag " + tag);
            }
        }

        /// <summary>Deep copy through a write/read round trip (values that cannot round-trip are shared).</summary>
        public static object DeepCopy(object value)
        {
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            try
            {
                using (var ms = new MemoryStream())
                using (var w = new BinaryWriter(ms))
                using (var r = new BinaryReader(ms))
                {
                    WriteObject(w, value);
                    w.Flush();
                    ms.Position = 0;
                    return ReadObject(r) ?? value;
                }
            }
            catch (Exception)
            {
                return value;
            }
        }
    }

    #endregion

    #region Calculators

    public enum AxisDefaultType
    {
        X = 0,
        MainYLeft,
        YRightPrimary,
        YRightSecondary,
        YRightTertiary,
    }

    /// <summary>Default graph variables, per axis, in the order added.</summary>
    public class GraphAxisDefaultsCollection : IEnumerable<KeyValuePair<int, Guid>>
    {
        private readonly List<KeyValuePair<int, Guid>> _items = new List<KeyValuePair<int, Guid>>();

        public int Count => _items.Count;

        public void AddVariable(int axisType, Guid variableId)
        {
            _items.Add(new KeyValuePair<int, Guid>(axisType, variableId));
        }

        public List<Guid> GetVariables(int axisType) => _items.Where(i => i.Key == axisType).Select(i => i.Value).ToList();

        public IEnumerator<KeyValuePair<int, Guid>> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Chooses the default graph axes, table columns and standard variables of a matrix, and knows
    /// which variables a derived variable needs.
    /// </summary>
    public class ResultsMatrixCalculator
    {
        private readonly Dictionary<Guid, List<Guid>> _requiredBy = new Dictionary<Guid, List<Guid>>();
        private bool _typesInitialized;
        private ProcedureType _procedureType;
        private int _rampType;
        private bool _initialized;

        public ResultsMatrixCalculator(ResultsMatrix matrix)
        {
            Matrix = matrix;
        }

        public ResultsMatrix Matrix { get; }
        public List<Guid> StandardVariables { get; set; } = new List<Guid>();

        public ProcedureType ProcedureType
        {
            get { CheckProcedureAndRampTypeInitialized(); return _procedureType; }
        }

        public int RampType
        {
            get { CheckProcedureAndRampTypeInitialized(); return _rampType; }
        }

        /// <summary>Reads the procedure and ramp types from the matrix's zone on first use.</summary>
        public void CheckProcedureAndRampTypeInitialized()
        {
            if (_typesInitialized)
            {
                return;
            }
            _procedureType = Matrix?.Zone?.ProcedureType ?? ProcedureType.Unknown;
            _rampType = Matrix?.Zone?.RampType ?? 0;
            _typesInitialized = true;
        }

        /// <summary>Runs the initialisation chain (standard variables, required-by table).</summary>
        public virtual void Initialize()
        {
            if (_initialized)
            {
                return;
            }
            _initialized = true;
            InitializeStandardVariables();
            PopulateInstrumentVariablesRequiredBy();
        }

        protected virtual void InitializeStandardVariables()
        {
            StandardVariables = new List<Guid> { VariableConstants.ExperimentTimeSeconds, VariableConstants.Temperature, VariableConstants.HeatFlow };
        }

        protected virtual void PopulateInstrumentVariablesRequiredBy()
        {
        }

        protected void PopulateVariablesRequiredBy(Guid variableId, IEnumerable<Guid> requiredVariableIds)
        {
            if (!_requiredBy.TryGetValue(variableId, out var list))
            {
                _requiredBy[variableId] = list = new List<Guid>();
            }
            list.AddRange(requiredVariableIds.Where(id => !list.Contains(id)));
        }

        public List<Guid> GetVariablesRequiredBy(Guid variableId)
        {
            Initialize();
            return _requiredBy.TryGetValue(variableId, out var list) ? new List<Guid>(list) : new List<Guid>();
        }

        /// <summary>A derived variable is available when the matrix holds everything it needs.</summary>
        public bool IsVariableAvailable(Guid variableId)
        {
            Initialize();
            return Matrix.ContainsVariable(variableId)
                   || (_requiredBy.TryGetValue(variableId, out var list) && Matrix.ContainsVariables(list));
        }

        public List<Guid> GetStandardVariables()
        {
            Initialize();
            return new List<Guid>(StandardVariables);
        }

        public GraphAxisDefaultsCollection DefaultGraphVariables
        {
            get { Initialize(); return GetDefaultGraphVariables(); }
        }

        public List<Guid> DefaultSpreadsheetVariables
        {
            get { Initialize(); return GetDefaultSpreadsheetVariables(); }
        }

        protected virtual GraphAxisDefaultsCollection GetDefaultGraphVariables()
        {
            var defaults = new GraphAxisDefaultsCollection();
            defaults.AddVariable((int)AxisDefaultType.X, VariableConstants.ExperimentTimeSeconds);
            defaults.AddVariable((int)AxisDefaultType.MainYLeft, VariableConstants.Temperature);
            defaults.AddVariable((int)AxisDefaultType.YRightPrimary, VariableConstants.HeatFlow);
            return defaults;
        }

        /// <summary>Time followed by the standard variables present in the matrix.</summary>
        protected virtual List<Guid> GetDefaultSpreadsheetVariables()
        {
            var list = new List<Guid> { VariableConstants.ExperimentTimeSeconds };
            list.AddRange(StandardVariables.Where(id => !list.Contains(id) && Matrix.ContainsVariable(id)));
            return list;
        }

        /// <summary>A scalar for graph annotations: from the zone, else from the file.</summary>
        public virtual Scalar GetGraphTextItem(Guid scalarId)
        {
            var zone = Matrix?.Zone;
            if (zone != null && zone.ScalarPool.MainBucket.Contains(scalarId))
            {
                return zone.ScalarPool.MainBucket[scalarId].Copy();
            }
            return Matrix?.File?.GetGraphTextItem(scalarId);
        }
    }

    /// <summary>Thermal calculator: temperature-data graph defaults, Cp standards, exotherm toggling.</summary>
    public class ResultsMatrixCalculatorThermal : ResultsMatrixCalculator
    {
        protected List<Guid> _userCpStandardVariableList = new List<Guid>();

        protected ResultsMatrixCalculatorThermal(ResultsMatrix matrix)
            : base(matrix)
        {
        }

        public override void Initialize()
        {
            InitializeUserCpStandardsVariables();
            base.Initialize();
        }

        protected virtual void InitializeUserCpStandardsVariables()
        {
            _userCpStandardVariableList = CpStandardVariableFactory.Instance.GetCpUserVariables();
        }

        protected virtual ICpStandardEx GetCpStandard(Guid variableId)
        {
            return CpStandardVariableFactory.Instance.FromVariable(variableId);
        }

        /// <summary>Cp of a standard at each point's temperature (NaN outside its range).</summary>
        public double[] CalculateCpStandard(Guid variableId)
        {
            var standard = GetCpStandard(variableId);
            if (standard == null || !Matrix.ContainsVariable(VariableConstants.Temperature))
            {
                return null;
            }
            return Matrix.GetDoubles(VariableConstants.Temperature).Select(standard.Cp).ToArray();
        }

        protected virtual void GetTemperatureDataDefaults(int rampTypeIn, ref GraphAxisDefaultsCollection defaultsList)
        {
            defaultsList.AddVariable((int)AxisDefaultType.MainYLeft, VariableConstants.Temperature);
            defaultsList.AddVariable((int)AxisDefaultType.YRightPrimary, VariableConstants.HeatFlow);
        }

        protected override GraphAxisDefaultsCollection GetDefaultGraphVariables()
        {
            var defaults = new GraphAxisDefaultsCollection();
            defaults.AddVariable((int)AxisDefaultType.X, VariableConstants.ExperimentTimeSeconds);
            GetTemperatureDataDefaults(RampType, ref defaults);
            return defaults;
        }

        /// <summary>Changes the sign of every heat-flow-like variable of the matrix.</summary>
        public static void ToggleExotherm(ResultsMatrix matrix)
        {
            using (Transaction.On(matrix))
            {
                foreach (var id in matrix.Variables)
                {
                    var variable = VariablesManager.Instance.FindVariable(id);
                    if (variable != null && variable.IsHeatFlow)
                    {
                        matrix.Scale(id, -1.0);
                    }
                }
            }
        }
    }

    #endregion
}
