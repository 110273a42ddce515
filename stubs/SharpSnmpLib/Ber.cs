// Stand-in for Lextm.SharpSnmpLib (not served here): BER (X.690) encoding and decoding of the
// tag-length-value triples SNMP messages are made of.
namespace Lextm.SharpSnmpLib
{
    internal static class Ber
    {
        public static byte[] Tlv(byte tag, byte[] content)
        {
            var length = content.Length;
            byte[] lengthBytes;
            if (length < 0x80)
            {
                lengthBytes = [(byte)length];
            }
            else
            {
                var digits = new List<byte>();
                for (var l = length; l > 0; l >>= 8)
                {
                    digits.Insert(0, (byte)(l & 0xFF));
                }
                lengthBytes = [(byte)(0x80 | digits.Count), .. digits];
            }
            return [tag, .. lengthBytes, .. content];
        }

        public static byte[] Sequence(byte tag, IEnumerable<byte[]> items) => Tlv(tag, items.SelectMany(i => i).ToArray());

        /// <summary>Reads one element at position and moves position past it.</summary>
        public static (byte Tag, byte[] Content) Read(byte[] buffer, ref int position)
        {
            var tag = buffer[position++];
            int length = buffer[position++];
            if ((length & 0x80) != 0)
            {
                var count = length & 0x7F;
                length = 0;
                for (var i = 0; i < count; i++)
                {
                    length = (length << 8) | buffer[position++];
                }
            }
            if (length < 0 || position + length > buffer.Length)
            {
                throw new InvalidDataException("Malformed BER length in SNMP message.");
            }
            var content = buffer.AsSpan(position, length).ToArray();
            position += length;
            return (tag, content);
        }

        /// <summary>Splits the content of a constructed element into its elements.</summary>
        public static List<(byte Tag, byte[] Content)> Children(byte[] content)
        {
            var list = new List<(byte, byte[])>();
            var position = 0;
            while (position < content.Length)
            {
                list.Add(Read(content, ref position));
            }
            return list;
        }

        public static byte[] EncodeSigned(long value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)(value & 0xFF));
                value >>= 8;
            }
            while (!(value == 0 && (bytes[0] & 0x80) == 0) && !(value == -1 && (bytes[0] & 0x80) != 0));
            return bytes.ToArray();
        }

        public static byte[] EncodeUnsigned(ulong value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)(value & 0xFF));
                value >>= 8;
            }
            while (value > 0);
            if ((bytes[0] & 0x80) != 0)
            {
                bytes.Insert(0, 0);
            }
            return bytes.ToArray();
        }

        public static long DecodeSigned(byte[] content)
        {
            long value = content.Length > 0 && (content[0] & 0x80) != 0 ? -1 : 0;
            foreach (var b in content)
            {
                value = (value << 8) | b;
            }
            return value;
        }

        public static ulong DecodeUnsigned(byte[] content)
        {
            ulong value = 0;
            foreach (var b in content)
            {
                value = (value << 8) | b;
            }
            return value;
        }

        /// <summary>Builds the value object for a decoded element.</summary>
        public static ISnmpData ToData(byte tag, byte[] content)
        {
            var type = (SnmpType)tag;
            // Here, noSuchObject, noSuchInstance and endOfMibView come back as Null objects that
            // carry their tag, and an Opaque value falls through to RawData like any unknown tag;
            // SharpSnmpLib has its own class for each of these.
            return type switch
            {
                SnmpType.Integer32 => new Integer32((int)DecodeSigned(content)),
                SnmpType.OctetString => new OctetString(content),
                SnmpType.ObjectIdentifier => ObjectIdentifier.FromBer(content),
                SnmpType.Null or SnmpType.NoSuchObject or SnmpType.NoSuchInstance or SnmpType.EndOfMibView => new Null(type),
                SnmpType.IPAddress => new IP(content),
                SnmpType.Counter32 or SnmpType.Gauge32 or SnmpType.TimeTicks or SnmpType.Counter64 => new UnsignedNumber(type, DecodeUnsigned(content)),
                _ => new RawData(type, content),
            };
        }
    }
}
