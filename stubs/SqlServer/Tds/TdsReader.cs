// Stand-in for SQL Server: reads the typed parameter values a client sends in an RPC request.
using System.Buffers.Binary;
using System.Numerics;
using System.Text;
using SqlServerStandIn.Engine;

namespace SqlServerStandIn.Tds
{
	public sealed class TdsReader
	{
		readonly byte[] D;
		public int Pos;
		public bool BulkMode;

		public TdsReader(byte[] data, int pos) { D = data; Pos = pos; }

		public byte Byte() => D[Pos++];
		public ushort UShort() { var v = BinaryPrimitives.ReadUInt16LittleEndian(D.AsSpan(Pos)); Pos += 2; return v; }
		public int Int() { var v = BinaryPrimitives.ReadInt32LittleEndian(D.AsSpan(Pos)); Pos += 4; return v; }
		public long Long() { var v = BinaryPrimitives.ReadInt64LittleEndian(D.AsSpan(Pos)); Pos += 8; return v; }
		public byte[] Bytes(int n) { var b = D.AsSpan(Pos, n).ToArray(); Pos += n; return b; }
		public string Chars(int n) { var s = Encoding.Unicode.GetString(D, Pos, n * 2); Pos += n * 2; return s; }
		public string BVarChar() => Chars(Byte());
		/// <summary>Transaction names in TM requests carry their length in bytes.</summary>
		public string TmName() => Chars(Byte() / 2);

		/// <summary>Reads a TYPE_INFO and gives the matching SQL Server type.</summary>
		public SqlType TypeInfo(out byte type)
		{
			type = Byte();
			switch (type)
			{
				case 0x1F: return SqlType.Int;
				case 0x30: return new SqlType(TypeKind.TinyInt);
				case 0x32: return SqlType.Bit;
				case 0x34: return new SqlType(TypeKind.SmallInt);
				case 0x38: return SqlType.Int;
				case 0x7F: return SqlType.BigInt;
				case 0x3A: return new SqlType(TypeKind.SmallDateTime);
				case 0x3D: return SqlType.DateTime;
				case 0x3B: return new SqlType(TypeKind.Real);
				case 0x3E: return SqlType.Float;
				case 0x3C: return new SqlType(TypeKind.Money, 0, 19, 4);
				case 0x7A: return new SqlType(TypeKind.SmallMoney, 0, 10, 4);
				case 0x24: Byte(); return SqlType.Guid;
				case 0x26:
					{
						var len = Byte();
						return new SqlType(len == 1 ? TypeKind.TinyInt : len == 2 ? TypeKind.SmallInt : len == 4 ? TypeKind.Int : TypeKind.BigInt);
					}
				case 0x68: Byte(); return SqlType.Bit;
				case 0x6D: return Byte() == 4 ? new SqlType(TypeKind.Real) : SqlType.Float;
				case 0x6E: return Byte() == 4 ? new SqlType(TypeKind.SmallMoney, 0, 10, 4) : new SqlType(TypeKind.Money, 0, 19, 4);
				case 0x6F: return Byte() == 4 ? new SqlType(TypeKind.SmallDateTime) : SqlType.DateTime;
				case 0x6A: case 0x6C:
					{
						Byte();
						var p = Byte(); var s = Byte();
						return new SqlType(TypeKind.Decimal, 0, p, s);
					}
				case 0x28: return new SqlType(TypeKind.Date);
				case 0x29: return new SqlType(TypeKind.Time, 0, 0, Byte());
				case 0x2A: return new SqlType(TypeKind.DateTime2, 0, 0, Byte());
				case 0x2B: return new SqlType(TypeKind.DateTimeOffset, 0, 0, Byte());
				case 0xA5: case 0xAD:
					{
						var len = UShort();
						return new SqlType(type == 0xA5 ? TypeKind.VarBinary : TypeKind.Binary, len == 0xFFFF ? -1 : len);
					}
				case 0xA7: case 0xAF: case 0xE7: case 0xEF:
					{
						var len = UShort();
						Bytes(5);
						bool wide = type == 0xE7 || type == 0xEF;
						var kind = type switch { 0xA7 => TypeKind.VarChar, 0xAF => TypeKind.Char, 0xE7 => TypeKind.NVarChar, _ => TypeKind.NChar };
						return new SqlType(kind, len == 0xFFFF ? -1 : wide ? len / 2 : len);
					}
				case 0x22: case 0x23: case 0x63:
					{
						Int();
						if (type != 0x22) Bytes(5);
						return new SqlType(type == 0x22 ? TypeKind.VarBinary : type == 0x23 ? TypeKind.VarChar : TypeKind.NVarChar, -1);
					}
				case 0xF3:
					{
						BVarChar();
						var schema = BVarChar();
						var name = BVarChar();
						TvpTypeName = string.IsNullOrEmpty(schema) ? name : schema + "." + name;
						return new SqlType(TypeKind.Variant, -1);
					}
				case 0xF1:
					{
						var schemaPresent = Byte();
						if (schemaPresent != 0) { BVarChar(); BVarChar(); Chars(UShort()); }
						return new SqlType(TypeKind.Xml, -1);
					}
			}
			throw new SqlError(40517, $"Parameter type 0x{type:X2} is not supported by the stand-in.");
		}

		string TvpTypeName;

		/// <summary>Reads one value of the given TYPE_INFO, in the engine's storage form.</summary>
		public object Value(byte type, SqlType t)
		{
			switch (type)
			{
				case 0xF3: return TableValued();
				case 0x1F: return null;
				case 0x30: return (long)Byte();
				case 0x32: return Byte() != 0 ? 1L : 0L;
				case 0x34: return (long)(short)UShort();
				case 0x38: return (long)Int();
				case 0x7F: return Long();
				case 0x3B: { var v = BitConverter.ToSingle(D, Pos); Pos += 4; return (double)v; }
				case 0x3E: { var v = BitConverter.ToDouble(D, Pos); Pos += 8; return v; }
				case 0x3D: return DateTimeValue(8);
				case 0x3A: return DateTimeValue(4);
				case 0x3C: return MoneyValue(8);
				case 0x7A: return MoneyValue(4);
			}
			if (type is 0x22 or 0x23 or 0x63)
			{
				int len = Int();
				if (len == -1) return null;
				var raw = Bytes(len);
				return type == 0x22 ? raw : type == 0x63 ? Encoding.Unicode.GetString(raw) : Encoding.Latin1.GetString(raw);
			}
			if (type is 0xA5 or 0xAD or 0xA7 or 0xAF or 0xE7 or 0xEF or 0xF1)
			{
				byte[] raw;
				if (t.Length < 0 || type == 0xF1) raw = Plp();
				else
				{
					int len = UShort();
					raw = len == 0xFFFF ? null : Bytes(len);
				}
				if (raw == null) return null;
				if (type is 0xA5 or 0xAD) return raw;
				if (type is 0xE7 or 0xEF or 0xF1) return Encoding.Unicode.GetString(raw);
				return Encoding.Latin1.GetString(raw);
			}
			int n = Byte();
			if (n == 0) return null;
			switch (type)
			{
				case 0x24: return new Guid(Bytes(16)).ToString().ToUpperInvariant();
				case 0x26:
					switch (n)
					{
						case 1: return (long)Byte();
						case 2: return (long)(short)UShort();
						case 4: return (long)Int();
						default: return Long();
					}
				case 0x68: return Byte() != 0 ? 1L : 0L;
				case 0x6D:
					if (n == 4) { var f = BitConverter.ToSingle(D, Pos); Pos += 4; return (double)f; }
					{ var d = BitConverter.ToDouble(D, Pos); Pos += 8; return d; }
				case 0x6E: return MoneyValue(n);
				case 0x6F: return DateTimeValue(n);
				case 0x6A: case 0x6C:
					{
						var sign = Byte();
						// SqlClient's bulk load writes a decimal's full 16 bytes whatever length it announces.
						var mag = new BigInteger(Bytes(BulkMode ? 16 : n - 1), isUnsigned: true);
						var dec = (decimal)mag / (decimal)Math.Pow(10, t.Scale);
						if (sign == 0) dec = -dec;
						return Values.ToStorage(dec);
					}
				case 0x28: return Values.ToStorage(DateFrom3(Bytes(3)));
				case 0x29: return Values.FormatTime(TimeFrom(Bytes(n), t.Scale));
				case 0x2A:
					{
						var time = TimeFrom(Bytes(n - 3), t.Scale);
						var date = DateFrom3(Bytes(3));
						return Values.FormatDate(date + time);
					}
				case 0x2B:
					{
						var time = TimeFrom(Bytes(n - 5), t.Scale);
						var date = DateFrom3(Bytes(3));
						var offset = (short)UShort();
						var dto = new DateTimeOffset(date + time, TimeSpan.Zero).ToOffset(TimeSpan.FromMinutes(offset));
						return Values.ToStorage(dto);
					}
			}
			throw new SqlError(40517, $"Parameter type 0x{type:X2} is not supported by the stand-in.");
		}

		TableValue TableValued()
		{
			var tv = new TableValue { TypeName = TvpTypeName };
			int count = UShort();
			var columns = new List<(byte type, SqlType t)>();
			if (count != 0xFFFF)
			{
				for (int i = 0; i < count; i++)
				{
					Int(); UShort();
					var t = TypeInfo(out var tb);
					BVarChar();
					columns.Add((tb, t));
				}
			}
			tv.ColumnCount = columns.Count;
			while (true)
			{
				var token = Byte();
				if (token == 0x10) { int n = UShort(); Pos += n * 3; continue; }
				if (token == 0x11) { int n = UShort(); Pos += n * 2; continue; }
				break;
			}
			Pos--;
			while (true)
			{
				var token = Byte();
				if (token == 0x00) break;
				if (token != 0x01) throw new SqlError(40517, $"TVP token 0x{token:X2} is not supported by the stand-in.");
				var row = new object[columns.Count];
				for (int i = 0; i < columns.Count; i++) row[i] = Value(columns[i].type, columns[i].t);
				tv.Rows.Add(row);
			}
			return tv;
		}

		static DateTime DateFrom3(byte[] b) => DateTime.MinValue.AddDays(b[0] | (b[1] << 8) | (b[2] << 16));

		static TimeSpan TimeFrom(byte[] b, byte scale)
		{
			long v = 0;
			for (int i = b.Length - 1; i >= 0; i--) v = (v << 8) | b[i];
			return TimeSpan.FromTicks(v * (long)Math.Pow(10, 7 - scale));
		}

		object DateTimeValue(int n)
		{
			var baseDate = new DateTime(1900, 1, 1);
			if (n == 4)
			{
				var days = UShort(); var mins = UShort();
				return Values.FormatDate(baseDate.AddDays(days).AddMinutes(mins));
			}
			var d = Int(); var ticks = (uint)Int();
			return Values.FormatDate(baseDate.AddDays(d).AddMilliseconds(Math.Round(ticks * 10 / 3.0)));
		}

		object MoneyValue(int n)
		{
			if (n == 4) return Values.ToStorage(Int() / 10000m);
			long hi = (uint)Int(); long lo = (uint)Int();
			long v = (hi << 32) | lo;
			return Values.ToStorage(v / 10000m);
		}

		byte[] Plp()
		{
			ulong total = (ulong)Long();
			if (total == ulong.MaxValue) return null;
			var ms = new MemoryStream();
			while (true)
			{
				int chunk = Int();
				if (chunk == 0) break;
				ms.Write(D, Pos, chunk);
				Pos += chunk;
			}
			return ms.ToArray();
		}
	}
}
