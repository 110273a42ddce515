// Stand-in for SQL Server: writes TDS 7.4 tokens (column metadata, rows, done, errors, env changes).
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;
using SqlServerStandIn.Engine;

namespace SqlServerStandIn.Tds
{
	/// <summary>Builds the token stream of one response; TdsConnection sends it in packets.</summary>
	public sealed class TdsWriter
	{
		public readonly MemoryStream Stream = new MemoryStream();
		readonly BinaryWriter W;

		public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

		public TdsWriter() { W = new BinaryWriter(Stream, Encoding.Unicode, true); }

		public void Byte(byte b) => W.Write(b);
		public void UShort(ushort v) => W.Write(v);
		public void Int(int v) => W.Write(v);
		public void Long(long v) => W.Write(v);
		public void Bytes(byte[] b) => W.Write(b);

		public void BVarChar(string s)
		{
			s ??= "";
			W.Write((byte)s.Length);
			W.Write(Encoding.Unicode.GetBytes(s));
		}

		public void USVarChar(string s)
		{
			s ??= "";
			W.Write((ushort)s.Length);
			W.Write(Encoding.Unicode.GetBytes(s));
		}

		public void EnvChange(byte type, string newValue, string oldValue)
		{
			var nb = Encoding.Unicode.GetBytes(newValue ?? "");
			var ob = Encoding.Unicode.GetBytes(oldValue ?? "");
			W.Write((byte)0xE3);
			W.Write((ushort)(1 + 1 + nb.Length + 1 + ob.Length));
			W.Write(type);
			W.Write((byte)(nb.Length / 2)); W.Write(nb);
			W.Write((byte)(ob.Length / 2)); W.Write(ob);
		}

		public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
		{
			newValue ??= Array.Empty<byte>();
			oldValue ??= Array.Empty<byte>();
			W.Write((byte)0xE3);
			W.Write((ushort)(1 + 1 + newValue.Length + 1 + oldValue.Length));
			W.Write(type);
			W.Write((byte)newValue.Length); W.Write(newValue);
			W.Write((byte)oldValue.Length); W.Write(oldValue);
		}

		public void Done(byte token, ushort status, ushort curCmd, long rowCount)
		{
			W.Write(token);
			W.Write(status);
			W.Write(curCmd);
			W.Write(rowCount);
		}

		public void Message(bool error, int number, byte state, byte severity, string text, string proc, int line)
		{
			var body = new TdsWriter();
			body.Int(number); body.Byte(state); body.Byte(severity);
			// The server name in every error and info message is this fixed text, whereas SQL
			// Server sends its own server name.
			body.USVarChar(text); body.BVarChar("MIMEREX-SQL"); body.BVarChar(proc ?? ""); body.Int(line);
			var b = body.Stream.ToArray();
			W.Write(error ? (byte)0xAA : (byte)0xAB);
			W.Write((ushort)b.Length);
			W.Write(b);
		}

		public void ReturnStatus(int value) { W.Write((byte)0x79); W.Write(value); }

		public void ColMetadata(IList<Column> columns)
		{
			W.Write((byte)0x81);
			W.Write((ushort)columns.Count);
			foreach (var c in columns)
			{
				W.Write(0); // user type
				// Every column gets these same flags whatever it really is, whereas SQL Server
				// reports each column's actual nullability and updatability.
				W.Write((ushort)(0x0001 | 0x0008)); // nullable, updatable unknown
				TypeInfo(c.Type);
				BVarChar(c.Name ?? "");
			}
		}

		public void Row(IList<Column> columns, object[] row)
		{
			W.Write((byte)0xD1);
			for (int i = 0; i < columns.Count; i++) Value(columns[i].Type, row[i]);
		}

		public void ReturnValue(int ordinal, string name, SqlType type, object value)
		{
			W.Write((byte)0xAC);
			W.Write((ushort)ordinal);
			BVarChar(name);
			W.Write((byte)0x01);
			W.Write(0);
			W.Write((ushort)0x0001);
			TypeInfo(type);
			Value(type, value);
		}

		static bool IsMax(SqlType t) => t.Length < 0 || t.Length > 4000 || t.Kind == TypeKind.Xml || t.Kind == TypeKind.Variant;

		public void TypeInfo(SqlType t)
		{
			switch (t.Kind)
			{
				case TypeKind.TinyInt: W.Write((byte)0x26); W.Write((byte)1); break;
				case TypeKind.SmallInt: W.Write((byte)0x26); W.Write((byte)2); break;
				case TypeKind.Int: W.Write((byte)0x26); W.Write((byte)4); break;
				case TypeKind.BigInt: W.Write((byte)0x26); W.Write((byte)8); break;
				case TypeKind.Bit: W.Write((byte)0x68); W.Write((byte)1); break;
				case TypeKind.Decimal:
					{
						var p = t.Precision == 0 ? (byte)18 : t.Precision;
						W.Write((byte)0x6A); W.Write(DecimalLength(p)); W.Write(p); W.Write(t.Scale); break;
					}
				case TypeKind.Money: W.Write((byte)0x6E); W.Write((byte)8); break;
				case TypeKind.SmallMoney: W.Write((byte)0x6E); W.Write((byte)4); break;
				case TypeKind.Float: W.Write((byte)0x6D); W.Write((byte)8); break;
				case TypeKind.Real: W.Write((byte)0x6D); W.Write((byte)4); break;
				case TypeKind.DateTime: W.Write((byte)0x6F); W.Write((byte)8); break;
				case TypeKind.SmallDateTime: W.Write((byte)0x6F); W.Write((byte)4); break;
				case TypeKind.Date: W.Write((byte)0x28); break;
				case TypeKind.Time: W.Write((byte)0x29); W.Write(t.Scale); break;
				case TypeKind.DateTime2: W.Write((byte)0x2A); W.Write(t.Scale); break;
				case TypeKind.DateTimeOffset: W.Write((byte)0x2B); W.Write(t.Scale); break;
				case TypeKind.Guid: W.Write((byte)0x24); W.Write((byte)16); break;
				case TypeKind.VarBinary: case TypeKind.Binary:
					// Binary and varbinary both go out as varbinary, 8000 or max long, whereas SQL
					// Server sends binary(n) as a fixed-length binary type with its declared
					// length.
					W.Write((byte)0xA5); W.Write(t.Length < 0 || t.Length > 8000 ? (ushort)0xFFFF : (ushort)8000); break;
				default:
					// Every kind not listed above goes out as nvarchar with one fixed collation
					// and a length of 8000 bytes unless it is max, whereas SQL Server sends each
					// character column with its own type, declared length and collation.
					W.Write((byte)0xE7); W.Write(IsMax(t) ? (ushort)0xFFFF : (ushort)8000); W.Write(Collation); break;
			}
		}

		static byte DecimalLength(byte precision) => precision <= 9 ? (byte)5 : precision <= 19 ? (byte)9 : precision <= 28 ? (byte)13 : (byte)17;

		static int TimeLength(byte scale) => scale <= 2 ? 3 : scale <= 4 ? 4 : 5;

		void TimeBytes(TimeSpan time, byte scale)
		{
			long units = time.Ticks / (long)Math.Pow(10, 7 - scale);
			var len = TimeLength(scale);
			for (int i = 0; i < len; i++) W.Write((byte)(units >> (8 * i)));
		}

		void DateBytes(DateTime d)
		{
			int days = (d.Date - DateTime.MinValue).Days;
			W.Write((byte)days); W.Write((byte)(days >> 8)); W.Write((byte)(days >> 16));
		}

		public void Value(SqlType t, object v)
		{
			if (v is DBNull) v = null;
			switch (t.Kind)
			{
				case TypeKind.TinyInt: case TypeKind.SmallInt: case TypeKind.Int: case TypeKind.BigInt:
					{
						if (v == null) { W.Write((byte)0); return; }
						long l = ToLong(v, t);
						switch (t.Kind)
						{
							case TypeKind.TinyInt: W.Write((byte)1); W.Write((byte)l); break;
							case TypeKind.SmallInt: W.Write((byte)2); W.Write((short)l); break;
							case TypeKind.Int: W.Write((byte)4); W.Write(checked((int)l)); break;
							default: W.Write((byte)8); W.Write(l); break;
						}
						return;
					}
				case TypeKind.Bit:
					if (v == null) { W.Write((byte)0); return; }
					W.Write((byte)1); W.Write(Values.IsTrue(Values.Coerce(v, SqlType.Bit)) ? (byte)1 : (byte)0); return;
				case TypeKind.Float: case TypeKind.Real:
					if (v == null) { W.Write((byte)0); return; }
					{
						var d = ToDouble(v);
						if (t.Kind == TypeKind.Real) { W.Write((byte)4); W.Write((float)d); }
						else { W.Write((byte)8); W.Write(d); }
						return;
					}
				case TypeKind.Money: case TypeKind.SmallMoney:
					if (v == null) { W.Write((byte)0); return; }
					{
						var m = decimal.Round(ToDecimal(v) * 10000m);
						if (t.Kind == TypeKind.SmallMoney) { W.Write((byte)4); W.Write((int)m); }
						else { long lm = (long)m; W.Write((byte)8); W.Write((int)(lm >> 32)); W.Write((int)(lm & 0xFFFFFFFF)); }
						return;
					}
				case TypeKind.Decimal:
					{
						if (v == null) { W.Write((byte)0); return; }
						var p = t.Precision == 0 ? (byte)18 : t.Precision;
						var len = DecimalLength(p);
						var m = ToDecimal(v);
						var scaled = decimal.Round(m * (decimal)Math.Pow(10, t.Scale));
						var big = new BigInteger(decimal.Truncate(scaled));
						W.Write(len);
						W.Write(big.Sign < 0 ? (byte)0 : (byte)1);
						var bytes = BigInteger.Abs(big).ToByteArray();
						for (int i = 0; i < len - 1; i++) W.Write(i < bytes.Length ? bytes[i] : (byte)0);
						return;
					}
				case TypeKind.DateTime: case TypeKind.SmallDateTime:
					{
						if (v == null) { W.Write((byte)0); return; }
						var d = Values.ToDate(v);
						var baseDate = new DateTime(1900, 1, 1);
						if (t.Kind == TypeKind.SmallDateTime)
						{
							var mins = (int)Math.Round(d.TimeOfDay.TotalMinutes);
							W.Write((byte)4); W.Write((ushort)(d.Date - baseDate).Days); W.Write((ushort)mins);
							return;
						}
						int days = (d.Date - baseDate).Days;
						long ticks = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
						if (ticks >= 300L * 86400) { days++; ticks = 0; }
						W.Write((byte)8); W.Write(days); W.Write((uint)ticks);
						return;
					}
				case TypeKind.Date:
					if (v == null) { W.Write((byte)0); return; }
					W.Write((byte)3); DateBytes(Values.ToDate(v)); return;
				case TypeKind.Time:
					if (v == null) { W.Write((byte)0); return; }
					W.Write((byte)TimeLength(t.Scale)); TimeBytes(Values.ToDate(v).TimeOfDay, t.Scale); return;
				case TypeKind.DateTime2:
					{
						if (v == null) { W.Write((byte)0); return; }
						var d = Values.ToDate(v);
						W.Write((byte)(TimeLength(t.Scale) + 3)); TimeBytes(d.TimeOfDay, t.Scale); DateBytes(d); return;
					}
				case TypeKind.DateTimeOffset:
					{
						if (v == null) { W.Write((byte)0); return; }
						DateTimeOffset dto;
						if (v is string s && DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var parsed)) dto = parsed;
						else dto = new DateTimeOffset(DateTime.SpecifyKind(Values.ToDate(v), DateTimeKind.Utc));
						var utc = dto.UtcDateTime;
						W.Write((byte)(TimeLength(t.Scale) + 5)); TimeBytes(utc.TimeOfDay, t.Scale); DateBytes(utc); W.Write((short)dto.Offset.TotalMinutes);
						return;
					}
				case TypeKind.Guid:
					{
						if (v == null) { W.Write((byte)0); return; }
						Guid g = v is byte[] gb && gb.Length == 16 ? new Guid(gb) : Guid.Parse(Convert.ToString(v, CultureInfo.InvariantCulture).Trim());
						W.Write((byte)16); W.Write(g.ToByteArray()); return;
					}
				case TypeKind.VarBinary: case TypeKind.Binary:
					{
						byte[] b = v == null ? null : v is byte[] bb ? bb : (byte[])Values.Coerce(v, SqlType.VarBinaryMax);
						if (t.Length < 0 || t.Length > 8000) Plp(b);
						else if (b == null) W.Write((ushort)0xFFFF);
						else { W.Write((ushort)b.Length); W.Write(b); }
						return;
					}
				default:
					{
						string s = v == null ? null : v as string ?? (string)Values.Coerce(v, SqlType.NVarCharMax);
						var b = s == null ? null : Encoding.Unicode.GetBytes(s);
						if (IsMax(t)) Plp(b);
						else if (b == null) W.Write((ushort)0xFFFF);
						else { W.Write((ushort)b.Length); W.Write(b); }
						return;
					}
			}
		}

		void Plp(byte[] b)
		{
			if (b == null) { W.Write(ulong.MaxValue); return; }
			W.Write((ulong)b.Length);
			for (int offset = 0; offset < b.Length; offset += 4000)
			{
				int n = Math.Min(4000, b.Length - offset);
				W.Write(n);
				W.Write(b, offset, n);
			}
			W.Write(0);
		}

		static long ToLong(object v, SqlType t)
		{
			var c = Values.Coerce(v, t);
			return c is long l ? l : Convert.ToInt64(c, CultureInfo.InvariantCulture);
		}

		static double ToDouble(object v)
		{
			var c = Values.Coerce(v, SqlType.Float);
			return Convert.ToDouble(c, CultureInfo.InvariantCulture);
		}

		static decimal ToDecimal(object v)
		{
			if (v is string s) return decimal.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
			var c = Values.Coerce(v, SqlType.Float);
			return Convert.ToDecimal(c, CultureInfo.InvariantCulture);
		}
	}

	public sealed class Column
	{
		public string Name;
		public SqlType Type;
		public Column(string name, SqlType type) { Name = name; Type = type; }
	}
}
