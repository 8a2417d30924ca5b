// Stand-in for the host's general library (CalroVex.CommonComponents.General and .FastSerialization):
// scalar ids, deep-copy and fast binary serialization contracts with framed (id, version, size)
// records, transactions on results objects, parameter checks and file-name tokens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CalroVex.CommonComponents.General.FastSerialization;

namespace CalroVex.CommonComponents.General
{
    /// <summary>Copies the whole content of another object of the same type into this one.</summary>
    public interface IDeepCopyableFrom
    {
        void CopyFrom(object o);
    }

    /// <summary>Ids of the general scalars of results files, samples and summaries.</summary>
    public static class ScalarIds
    {
        public static readonly Guid GenericString = new Guid("5ca1a000-0000-4000-8000-000000000001");
        public static readonly Guid HeatingRate = new Guid("5ca1a000-0000-4000-8000-000000000002");
        public static readonly Guid IsExothermDown = new Guid("5ca1a000-0000-4000-8000-000000000003");
        public static readonly Guid KCellOnsetSlope1 = new Guid("5ca1a000-0000-4000-8000-000000000004");
        public static readonly Guid Material = new Guid("5ca1a000-0000-4000-8000-000000000005");
        public static readonly Guid RunDateTime = new Guid("5ca1a000-0000-4000-8000-000000000006");
        public static readonly Guid ThermalPanType = new Guid("5ca1a000-0000-4000-8000-000000000007");
        public static readonly Guid ThermalReferencePanMass = new Guid("5ca1a000-0000-4000-8000-000000000008");
        public static readonly Guid ThermalReferencePanNumber = new Guid("5ca1a000-0000-4000-8000-000000000009");
        public static readonly Guid ThermalSamplePanMass = new Guid("5ca1a000-0000-4000-8000-00000000000a");
        public static readonly Guid ThermalSamplePanNumber = new Guid("5ca1a000-0000-4000-8000-00000000000b");
        public static readonly Guid ThermalSampleSize = new Guid("5ca1a000-0000-4000-8000-00000000000c");
        public static readonly Guid SampleName = new Guid("5ca1a000-0000-4000-8000-00000000000d");
    }

    /// <summary>Argument checks that throw the usual exceptions.</summary>
    public static class CheckParameter
    {
        public static void ForNull(object value, string name = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name ?? "value");
            }
        }

        /// <summary>Checks the result of an "as" cast.</summary>
        public static void ForAsFailure(object value, string name = null)
        {
            if (value == null)
            {
                throw new InvalidCastException((name ?? "value") + " is not of the expected type");
            }
        }
    }

    /// <summary>Object that owns a lock used by <see cref="Transaction"/>.</summary>
    public interface ITransactionTarget
    {
        object Key { get; }
        void TransactionEnded();
    }

    /// <summary>
    /// A change transaction on a results object: holds the object's lock until disposed and tells the
    /// object when the outermost transaction ends.
    /// </summary>
    public sealed class Transaction : IDisposable
    {
        private readonly object _lock;
        private readonly ITransactionTarget _target;
        private bool _done;

        private Transaction(object target)
        {
            _target = target as ITransactionTarget;
            _lock = _target?.Key ?? target ?? new object();
            Monitor.Enter(_lock);
        }

        public static IDisposable On(object target)
        {
            return new Transaction(target);
        }

        public void Dispose()
        {
            if (_done)
            {
                return;
            }
            _done = true;
            try
            {
                _target?.TransactionEnded();
            }
            finally
            {
                Monitor.Exit(_lock);
            }
        }
    }

    public static class DoubleExtensions
    {
        /// <summary>Tolerance below which a value counts as zero.</summary>
        public const double Zeroish = 1e-12;

        /// <summary>True when the value is a real number clearly different from zero.</summary>
        public static bool NotZeroish(this double value)
        {
            return !double.IsNaN(value) && Math.Abs(value) > Zeroish;
        }
    }

    /// <summary>A token that can be used in generated file names.</summary>
    public class FileNameToken
    {
        public string MetadataName { get; set; }
        public string DisplayName { get; set; }
        public string AlternativeDisplayName { get; set; }

        public override string ToString()
        {
            return "{" + MetadataName + "}";
        }
    }

    /// <summary>File-name tokens (metadata keys of a results file) and their expansion.</summary>
    public class FileTokenHelper
    {
        public static string HolderDisplayName => "Token";

        private static readonly List<FileNameToken> _generalTokens = new List<FileNameToken>
        {
            new FileNameToken { MetadataName = "samplename", DisplayName = "Sample name" },
            new FileNameToken { MetadataName = "operator", DisplayName = "Operator" },
            new FileNameToken { MetadataName = "project", DisplayName = "Project" },
            new FileNameToken { MetadataName = "rundate", DisplayName = "Run date" },
            new FileNameToken { MetadataName = "instrumenttype", DisplayName = "Instrument type" },
        };

        public virtual List<FileNameToken> Tokens => new List<FileNameToken>(_generalTokens);

        /// <summary>Replaces every {metadataName} token in the pattern with the metadata value.</summary>
        public string Expand(string pattern, IDictionary<string, string> metadata)
        {
            var result = pattern ?? "";
            foreach (var token in Tokens)
            {
                string value;
                if (metadata != null && metadata.TryGetValue(token.MetadataName, out value))
                {
                    result = result.Replace("{" + token.MetadataName + "}", value ?? "");
                }
            }
            return result;
        }
    }
}

namespace CalroVex.CommonComponents.General.FastSerialization
{
    /// <summary>Receives messages about problems found while reading.</summary>
    public interface IFastSerializationLog
    {
        void Log(string message);
    }

    /// <summary>Binary serialization, framed by the helpers below.</summary>
    public interface IVeryFastSerializable
    {
        void FastWrite(BinaryWriter writer, object o);
        bool FastRead(BinaryReader reader, IFastSerializationLog log, object o);
    }

    /// <summary>
    /// Writes the frame of one object: type id (short), version (byte), content size (int), filled in
    /// by PostWrite. The stream must be seekable.
    /// </summary>
    public class FastSerializationWriteHelper2
    {
        private readonly short _objectTypeId;
        private readonly byte _version;
        private readonly BinaryWriter _writer;
        private long _sizePosition;

        public FastSerializationWriteHelper2(short objectTypeId, byte version, BinaryWriter writer)
        {
            _objectTypeId = objectTypeId;
            _version = version;
            _writer = writer;
        }

        public void PreWrite()
        {
            _writer.Write(_objectTypeId);
            _writer.Write(_version);
            _writer.Flush();
            _sizePosition = _writer.BaseStream.Position;
            _writer.Write(0);
        }

        public void PostWrite()
        {
            _writer.Flush();
            var stream = _writer.BaseStream;
            var end = stream.Position;
            stream.Position = _sizePosition;
            _writer.Write((int)(end - _sizePosition - 4));
            _writer.Flush();
            stream.Position = end;
        }
    }

    /// <summary>
    /// Reads the frame written by <see cref="FastSerializationWriteHelper2"/>. PreRead fails (and
    /// restores the position) when the type id differs or the version is newer than supported;
    /// PostRead moves to the end of the frame, skipping content the reader did not know.
    /// </summary>
    public class FastSerializationReadHelper2
    {
        private readonly short _objectTypeId;
        private readonly byte _version;
        private readonly BinaryReader _reader;
        private readonly IFastSerializationLog _log;
        private readonly object _owner;
        private long _contentStart;
        private int _size;

        public FastSerializationReadHelper2(short objectTypeId, byte version, BinaryReader reader, IFastSerializationLog log, object owner)
        {
            _objectTypeId = objectTypeId;
            _version = version;
            _reader = reader;
            _log = log;
            _owner = owner;
        }

        public bool PreRead(out byte version, out int size)
        {
            var stream = _reader.BaseStream;
            var start = stream.Position;
            version = 0;
            size = 0;
            if (stream.Length - start < 7)
            {
                _log?.Log("Unexpected end of data reading " + _owner?.GetType().Name);
                return false;
            }
            var id = _reader.ReadInt16();
            version = _reader.ReadByte();
            size = _reader.ReadInt32();
            if (id != _objectTypeId || version > _version || size < 0 || stream.Position + size > stream.Length)
            {
                _log?.Log($"Wrong frame for {_owner?.GetType().Name}: id {id} (expected {_objectTypeId}), version {version}");
                stream.Position = start;
                return false;
            }
            _contentStart = stream.Position;
            _size = size;
            return true;
        }

        public void PostRead()
        {
            _reader.BaseStream.Position = _contentStart + _size;
        }
    }
}
