// Stand-in for the Mercury device support library (CalroVex.MercuryDeviceSupport): the base of every item exchanged
// with the instrument (commands, GET replies, segments) with its binary form, the calibration reply base, the
// binary writer/reader helpers the calibration summaries use, and the instrument logger.
// Binary layout (this stand-in's own, symmetric): the public properties that have a setter (of any visibility), base
// class first, each class in declaration order (except calibration replies: their own fields first, then GUID and
// TimeApplied, so replies of different calibrations do not share the GUID's place); bool/number as BinaryWriter writes them, enum as Int64, Guid as 16
// bytes, DateTime as DateTime.ToBinary(), string and nested objects with a leading "present" flag, List<T> as an
// Int32 count (-1 = null) followed by the elements. Nested objects that already exist are filled in place.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonCalibrationService;

namespace CalroVex.MercuryDeviceSupport
{
    /// <summary>Marks a property that is not part of an item's binary form.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NotInBinaryAttribute : Attribute
    {
    }

    /// <summary>An item exchanged with the instrument; ToBinary and FromBinary are exact inverses.</summary>
    public abstract class MercuryInstrumentItem : IInstrumentItem
    {
        public List<byte> ToBinary()
        {
            var ms = new MemoryStream();
            using (var writer = new BinaryWriter(ms))
            {
                WriteContent(writer);
            }
            return new List<byte>(ms.ToArray());
        }

        /// <summary>Decodes the item; on failure returns false and the exception (the item may be partly filled).</summary>
        public bool FromBinary(List<byte> data, int protocolVersion, out Exception exception)
        {
            exception = null;
            try
            {
                using (var reader = new BinaryReader(new MemoryStream(data.ToArray())))
                {
                    ReadContent(reader, protocolVersion);
                    if (reader.BaseStream.Position != reader.BaseStream.Length)
                        throw new InvalidDataException($"{GetType().Name}: {reader.BaseStream.Length - reader.BaseStream.Position} bytes left over");
                }
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }

        protected virtual void WriteContent(BinaryWriter writer) => ItemBinary.WriteProperties(writer, this);

        protected virtual void ReadContent(BinaryReader reader, int protocolVersion) => ItemBinary.ReadProperties(reader, this);
    }

    /// <summary>A reply of the instrument to a GET command.</summary>
    public abstract class MercuryResponse : MercuryInstrumentItem
    {
        /// <summary>A copy made through the binary form.</summary>
        public MercuryResponse CloneThroughBinary()
        {
            var copy = (MercuryResponse)Activator.CreateInstance(GetType(), true);
            if (!copy.FromBinary(ToBinary(), 0, out var ex))
                throw ex;
            return copy;
        }
    }

    /// <summary>A calibration reply: identity and time of application, plus the calibration's own table.</summary>
    public abstract class MercuryCalibrationResponse : MercuryResponse, IMercuryCalibration
    {
        public Guid GUID { get; set; }

        /// <summary>Set by the instrument when the calibration is applied; DateTime.MinValue when not recorded.</summary>
        public DateTime TimeApplied { get; set; } = DateTime.MinValue;

        public abstract CalibrationTypes CalibrationType { get; }

        /// <summary>The calibration's own fields, then its identity (GUID, TimeApplied): a reply read with another
        /// calibration's type does not give this reply's GUID.</summary>
        protected override void WriteContent(BinaryWriter writer) => ItemBinary.WriteProperties(writer, this, true);

        protected override void ReadContent(BinaryReader reader, int protocolVersion) => ItemBinary.ReadProperties(reader, this, true);
    }

    /// <summary>Writes a reply into a binary stream (length-prefixed binary form).</summary>
    public static class MercuryInstrumentItemBinaryWriter
    {
        public static void WriteToBinary(MercuryResponse item, BinaryWriter writer)
        {
            var bytes = item.ToBinary();
            writer.Write(bytes.Count);
            writer.Write(bytes.ToArray());
        }
    }

    /// <summary>Reads a reply written by MercuryInstrumentItemBinaryWriter.</summary>
    public static class MercuryInstrumentItemBinaryReader
    {
        public static bool ReadFromBinary(MercuryResponse item, BinaryReader reader)
        {
            int n = reader.ReadInt32();
            return item.FromBinary(new List<byte>(reader.ReadBytes(n)), 0, out _);
        }
    }

    /// <summary>Instrument logger: keeps the lines the device layer writes.</summary>
    public class MercuryLogger
    {
        public List<string> Lines { get; } = new List<string>();

        public void Log(string message) => Lines.Add($"{DateTime.Now:HH:mm:ss} {message}");
    }

    /// <summary>The reflective binary form described at the top of this file.</summary>
    internal static class ItemBinary
    {
        private static readonly Dictionary<Type, PropertyInfo[]> Cache = new Dictionary<Type, PropertyInfo[]>();

        private static PropertyInfo[] Properties(Type type)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue(type, out var props))
                    return props;
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    chain.Insert(0, t);
                props = chain.SelectMany(t => t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)
                        .Where(p => p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.GetSetMethod(true) != null
                                    && !p.IsDefined(typeof(NotInBinaryAttribute), true))
                        .OrderBy(p => p.MetadataToken))
                    .ToArray();
                Cache[type] = props;
                return props;
            }
        }

        /// <summary>The properties in binary order; identityLast moves the calibration reply's GUID and TimeApplied last.</summary>
        private static IEnumerable<PropertyInfo> Ordered(object item, bool identityLast)
        {
            var props = Properties(item.GetType());
            if (!identityLast)
                return props;
            bool IsIdentity(PropertyInfo p) => p.DeclaringType == typeof(MercuryCalibrationResponse);
            return props.Where(p => !IsIdentity(p)).Concat(props.Where(IsIdentity));
        }

        public static void WriteProperties(BinaryWriter w, object item, bool identityLast = false)
        {
            foreach (var p in Ordered(item, identityLast))
                Write(w, p.PropertyType, p.GetValue(item));
        }

        public static void ReadProperties(BinaryReader r, object item, bool identityLast = false)
        {
            foreach (var p in Ordered(item, identityLast))
                p.GetSetMethod(true).Invoke(item, new[] { Read(r, p.PropertyType, p.GetValue(item)) });
        }

        private static void Write(BinaryWriter w, Type type, object value)
        {
            if (type.IsEnum) w.Write(Convert.ToInt64(value));
            else if (type == typeof(bool)) w.Write((bool)value);
            else if (type == typeof(byte)) w.Write((byte)value);
            else if (type == typeof(short)) w.Write((short)value);
            else if (type == typeof(ushort)) w.Write((ushort)value);
            else if (type == typeof(int)) w.Write((int)value);
            else if (type == typeof(uint)) w.Write((uint)value);
            else if (type == typeof(long)) w.Write((long)value);
            else if (type == typeof(float)) w.Write((float)value);
            else if (type == typeof(double)) w.Write((double)value);
            else if (type == typeof(Guid)) w.Write(((Guid)value).ToByteArray());
            else if (type == typeof(DateTime)) w.Write(((DateTime)value).ToBinary());
            else if (type == typeof(string))
            {
                w.Write(value != null);
                if (value != null) w.Write((string)value);
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)value;
                w.Write(list?.Count ?? -1);
                if (list != null)
                    foreach (var e in list)
                        Write(w, type.GetGenericArguments()[0], e);
            }
            else if (!type.IsValueType)
            {
                w.Write(value != null);
                if (value != null) WriteProperties(w, value);
            }
            else throw new NotSupportedException("No binary form for " + type);
        }

        private static object Read(BinaryReader r, Type type, object existing)
        {
            if (type.IsEnum) return Enum.ToObject(type, r.ReadInt64());
            if (type == typeof(bool)) return r.ReadBoolean();
            if (type == typeof(byte)) return r.ReadByte();
            if (type == typeof(short)) return r.ReadInt16();
            if (type == typeof(ushort)) return r.ReadUInt16();
            if (type == typeof(int)) return r.ReadInt32();
            if (type == typeof(uint)) return r.ReadUInt32();
            if (type == typeof(long)) return r.ReadInt64();
            if (type == typeof(float)) return r.ReadSingle();
            if (type == typeof(double)) return r.ReadDouble();
            if (type == typeof(Guid)) return new Guid(r.ReadBytes(16));
            if (type == typeof(DateTime)) return DateTime.FromBinary(r.ReadInt64());
            if (type == typeof(string)) return r.ReadBoolean() ? r.ReadString() : null;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                int n = r.ReadInt32();
                if (n < 0) return null;
                var list = (IList)Activator.CreateInstance(type);
                var elementType = type.GetGenericArguments()[0];
                for (int i = 0; i < n; i++)
                    list.Add(Read(r, elementType, null));
                return list;
            }
            if (!type.IsValueType)
            {
                if (!r.ReadBoolean()) return null;
                var item = existing ?? Activator.CreateInstance(type, true);
                ReadProperties(r, item);
                return item;
            }
            throw new NotSupportedException("No binary form for " + type);
        }
    }
}

namespace CalroVex.Mercury.DeviceSupport
{
}

namespace CalroVex.Mercury.TypesLibrary
{
}
