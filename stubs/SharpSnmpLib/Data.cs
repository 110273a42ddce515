// Stand-in for Lextm.SharpSnmpLib (not served here): SNMP values (integer, octet string, object
// identifier, ...) and the variable binding that pairs an object identifier with its value.
using System.Net;
using System.Text;

namespace Lextm.SharpSnmpLib
{
    /// <summary>An SNMP value.</summary>
    public interface ISnmpData
    {
        SnmpType TypeCode { get; }

        /// <summary>The value's BER encoding (tag, length and content).</summary>
        byte[] ToBytes();
    }

    public sealed class Integer32 : ISnmpData, IEquatable<Integer32>
    {
        public static readonly Integer32 Zero = new(0);

        private readonly int value;

        public Integer32(int value) => this.value = value;

        public SnmpType TypeCode => SnmpType.Integer32;

        public int ToInt32() => value;

        public byte[] ToBytes() => Ber.Tlv((byte)SnmpType.Integer32, Ber.EncodeSigned(value));

        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        public bool Equals(Integer32? other) => other is not null && other.value == value;

        public override bool Equals(object? obj) => Equals(obj as Integer32);

        public override int GetHashCode() => value;

        public static bool operator ==(Integer32? left, Integer32? right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(Integer32? left, Integer32? right) => !(left == right);
    }

    public sealed class OctetString : ISnmpData
    {
        public static readonly OctetString Empty = new(Array.Empty<byte>());

        private readonly byte[] raw;

        public OctetString(string text) => raw = Encoding.UTF8.GetBytes(text);

        public OctetString(byte[] raw) => this.raw = raw;

        public SnmpType TypeCode => SnmpType.OctetString;

        /// <summary>The bytes as sent, for binary values such as a MAC address.</summary>
        public byte[] GetRaw() => (byte[])raw.Clone();

        public byte[] ToBytes() => Ber.Tlv((byte)SnmpType.OctetString, raw);

        /// <summary>The bytes read as UTF-8 text.</summary>
        public override string ToString() => Encoding.UTF8.GetString(raw);
    }

    public sealed class ObjectIdentifier : ISnmpData, IEquatable<ObjectIdentifier>
    {
        private readonly uint[] numbers;

        /// <summary>From dotted form, e.g. "1.3.6.1.2.1.1.1.0".</summary>
        public ObjectIdentifier(string dotted)
            : this(dotted.Trim('.').Split('.').Select(uint.Parse).ToArray())
        {
        }

        public ObjectIdentifier(uint[] numbers)
        {
            if (numbers.Length < 2)
            {
                throw new ArgumentException("An object identifier has at least two parts.", nameof(numbers));
            }
            this.numbers = numbers;
        }

        public SnmpType TypeCode => SnmpType.ObjectIdentifier;

        public uint[] ToNumerical() => (uint[])numbers.Clone();

        /// <summary>True when this identifier lies below parent (and is not parent itself).</summary>
        public bool IsUnder(ObjectIdentifier parent) =>
            numbers.Length > parent.numbers.Length && numbers.Take(parent.numbers.Length).SequenceEqual(parent.numbers);

        public byte[] ToBytes()
        {
            var content = new List<byte> { (byte)(numbers[0] * 40 + numbers[1]) };
            foreach (var n in numbers.Skip(2))
            {
                var part = new List<byte> { (byte)(n & 0x7F) };
                for (var rest = n >> 7; rest > 0; rest >>= 7)
                {
                    part.Insert(0, (byte)(0x80 | (rest & 0x7F)));
                }
                content.AddRange(part);
            }
            return Ber.Tlv((byte)SnmpType.ObjectIdentifier, content.ToArray());
        }

        internal static ObjectIdentifier FromBer(byte[] content)
        {
            if (content.Length == 0)
            {
                return new ObjectIdentifier([0, 0]);
            }
            var list = new List<uint> { (uint)Math.Min(content[0] / 40, 2), 0 };
            list[1] = content[0] - list[0] * 40;
            uint current = 0;
            foreach (var b in content.Skip(1))
            {
                current = (current << 7) | (uint)(b & 0x7F);
                if ((b & 0x80) == 0)
                {
                    list.Add(current);
                    current = 0;
                }
            }
            return new ObjectIdentifier(list.ToArray());
        }

        public override string ToString() => string.Join('.', numbers);

        public bool Equals(ObjectIdentifier? other) => other is not null && numbers.SequenceEqual(other.numbers);

        public override bool Equals(object? obj) => Equals(obj as ObjectIdentifier);

        public override int GetHashCode() => ToString().GetHashCode();

        public static bool operator ==(ObjectIdentifier? left, ObjectIdentifier? right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(ObjectIdentifier? left, ObjectIdentifier? right) => !(left == right);
    }

    /// <summary>An empty value: NULL in requests, or an agent's noSuchObject, noSuchInstance and
    /// endOfMibView.</summary>
    public sealed class Null : ISnmpData
    {
        public Null() : this(SnmpType.Null)
        {
        }

        internal Null(SnmpType typeCode) => TypeCode = typeCode;

        public SnmpType TypeCode { get; }

        public byte[] ToBytes() => Ber.Tlv((byte)TypeCode, Array.Empty<byte>());

        public override string ToString() => TypeCode == SnmpType.Null ? "Null" : TypeCode.ToString();
    }

    /// <summary>An IPv4 address value.</summary>
    public sealed class IP : ISnmpData
    {
        private readonly byte[] raw;

        public IP(byte[] raw) => this.raw = raw;

        public SnmpType TypeCode => SnmpType.IPAddress;

        public byte[] ToBytes() => Ber.Tlv((byte)SnmpType.IPAddress, raw);

        public override string ToString() => raw.Length == 4 ? new IPAddress(raw).ToString() : Convert.ToHexString(raw);
    }

    /// <summary>Counter32, Gauge32, TimeTicks and Counter64 values.</summary>
    public sealed class UnsignedNumber : ISnmpData
    {
        private readonly ulong value;

        /// <summary>
        /// Counter32, Gauge32, TimeTicks and Counter64 all share this one class here and differ
        /// only by typeCode, where SharpSnmpLib has a separate class for each.
        /// </summary>
        public UnsignedNumber(SnmpType typeCode, ulong value)
        {
            TypeCode = typeCode;
            this.value = value;
        }

        public SnmpType TypeCode { get; }

        public ulong ToUInt64() => value;

        public byte[] ToBytes() => Ber.Tlv((byte)TypeCode, Ber.EncodeUnsigned(value));

        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>Any other value, kept as its bytes.</summary>
    public sealed class RawData : ISnmpData
    {
        private readonly byte[] raw;

        public RawData(SnmpType typeCode, byte[] raw)
        {
            TypeCode = typeCode;
            this.raw = raw;
        }

        public SnmpType TypeCode { get; }

        public byte[] ToBytes() => Ber.Tlv((byte)TypeCode, raw);

        public override string ToString() => Convert.ToHexString(raw);
    }

    /// <summary>A variable binding: an object identifier and its value (NULL when asked for).</summary>
    public sealed class Variable
    {
        public Variable(ObjectIdentifier id) : this(id, new Null())
        {
        }

        public Variable(ObjectIdentifier id, ISnmpData data)
        {
            Id = id;
            Data = data;
        }

        public ObjectIdentifier Id { get; }

        public ISnmpData Data { get; }

        internal byte[] ToBytes() => Ber.Sequence((byte)SnmpType.Sequence, [Id.ToBytes(), Data.ToBytes()]);

        public override string ToString() => $"Variable: Id: {Id}; Data: {Data}";
    }
}
