// Stand-in for SQL Server: the column and parameter types it knows, and how values are held.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn.Engine
{
	public enum TypeKind { Int, BigInt, SmallInt, TinyInt, Bit, Decimal, Money, SmallMoney, Float, Real, NVarChar, VarChar, NChar, Char, VarBinary, Binary, DateTime, DateTime2, SmallDateTime, Date, Time, DateTimeOffset, Guid, Xml, Variant }

	/// <summary>A SQL Server type: kind plus length/precision/scale. Length -1 means (max).</summary>
	public sealed class SqlType
	{
		public TypeKind Kind;
		public int Length;
		public byte Precision;
		public byte Scale;

		public SqlType(TypeKind kind, int length = 0, byte precision = 0, byte scale = 0)
		{
			Kind = kind; Length = length; Precision = precision; Scale = scale;
		}

		public static readonly SqlType Int = new SqlType(TypeKind.Int);
		public static readonly SqlType BigInt = new SqlType(TypeKind.BigInt);
		public static readonly SqlType Float = new SqlType(TypeKind.Float);
		public static readonly SqlType Bit = new SqlType(TypeKind.Bit);
		public static readonly SqlType NVarCharMax = new SqlType(TypeKind.NVarChar, -1);
		public static readonly SqlType VarBinaryMax = new SqlType(TypeKind.VarBinary, -1);
		public static readonly SqlType DateTime = new SqlType(TypeKind.DateTime);
		public static readonly SqlType Guid = new SqlType(TypeKind.Guid);

		public bool IsText => Kind is TypeKind.NVarChar or TypeKind.VarChar or TypeKind.NChar or TypeKind.Char or TypeKind.Xml;
		public bool IsInteger => Kind is TypeKind.Int or TypeKind.BigInt or TypeKind.SmallInt or TypeKind.TinyInt or TypeKind.Bit;
		public bool IsDate => Kind is TypeKind.DateTime or TypeKind.DateTime2 or TypeKind.SmallDateTime or TypeKind.Date or TypeKind.Time or TypeKind.DateTimeOffset;

		/// <summary>Parses a T-SQL type name such as "nvarchar(50)", "decimal(18, 2)", "varbinary(max)".</summary>
		public static SqlType Parse(string text)
		{
			if (string.IsNullOrWhiteSpace(text)) return null;
			var t = text.Trim().Replace("[", "").Replace("]", "");
			string name = t, args = null;
			var p = t.IndexOf('(');
			if (p >= 0)
			{
				name = t.Substring(0, p).Trim();
				args = t.Substring(p + 1).TrimEnd(')', ' ');
			}
			var dot = name.LastIndexOf('.');
			if (dot >= 0) name = name.Substring(dot + 1);
			name = name.ToLowerInvariant().Trim();
			int a1 = 0, a2 = 0;
			bool max = false;
			if (args != null)
			{
				var parts = args.Split(',');
				if (parts[0].Trim().Equals("max", StringComparison.OrdinalIgnoreCase)) max = true;
				else int.TryParse(parts[0].Trim(), out a1);
				if (parts.Length > 1) int.TryParse(parts[1].Trim(), out a2);
			}
			switch (name)
			{
				case "int": case "integer": return new SqlType(TypeKind.Int);
				case "bigint": return new SqlType(TypeKind.BigInt);
				case "smallint": return new SqlType(TypeKind.SmallInt);
				case "tinyint": return new SqlType(TypeKind.TinyInt);
				case "bit": case "boolean": return new SqlType(TypeKind.Bit);
				case "decimal": case "numeric": case "dec":
					return new SqlType(TypeKind.Decimal, 0, (byte)(args == null ? 18 : a1), (byte)a2);
				case "money": return new SqlType(TypeKind.Money, 0, 19, 4);
				case "smallmoney": return new SqlType(TypeKind.SmallMoney, 0, 10, 4);
				case "float": case "double": return a1 > 0 && a1 <= 24 ? new SqlType(TypeKind.Real) : new SqlType(TypeKind.Float);
				case "real": return new SqlType(TypeKind.Real);
				case "nvarchar": case "sysname": case "national character varying":
					return new SqlType(TypeKind.NVarChar, max ? -1 : name == "sysname" ? 128 : args == null ? 1 : a1);
				case "varchar": case "character varying":
					return new SqlType(TypeKind.VarChar, max ? -1 : args == null ? 1 : a1);
				case "nchar": return new SqlType(TypeKind.NChar, args == null ? 1 : a1);
				case "char": case "character": return new SqlType(TypeKind.Char, args == null ? 1 : a1);
				// text and ntext both become nvarchar(max) here, so their values are held as
				// Unicode. SQL Server keeps them as types of their own, and text is non-Unicode.
				case "ntext": case "text": return new SqlType(TypeKind.NVarChar, -1);
				case "xml": return new SqlType(TypeKind.Xml, -1);
				case "varbinary": return new SqlType(TypeKind.VarBinary, max ? -1 : args == null ? 1 : a1);
				case "binary": return new SqlType(TypeKind.Binary, args == null ? 1 : a1);
				// timestamp and rowversion become a plain varbinary(max) here that nothing fills.
				// On SQL Server they are binary(8) values that the server sets on each insert and
				// update.
				case "image": case "blob": case "timestamp": case "rowversion": return new SqlType(TypeKind.VarBinary, -1);
				case "datetime": return new SqlType(TypeKind.DateTime);
				case "datetime2": return new SqlType(TypeKind.DateTime2, 0, 0, (byte)(args == null ? 7 : a1));
				case "smalldatetime": return new SqlType(TypeKind.SmallDateTime);
				case "date": return new SqlType(TypeKind.Date);
				case "time": return new SqlType(TypeKind.Time, 0, 0, (byte)(args == null ? 7 : a1));
				case "datetimeoffset": return new SqlType(TypeKind.DateTimeOffset, 0, 0, (byte)(args == null ? 7 : a1));
				case "uniqueidentifier": return new SqlType(TypeKind.Guid);
				case "sql_variant": return new SqlType(TypeKind.Variant);
				case "vector": return new SqlType(TypeKind.NVarChar, -1);
			}
			return null;
		}

		public override string ToString()
		{
			switch (Kind)
			{
				case TypeKind.Decimal: return $"decimal({Precision},{Scale})";
				case TypeKind.NVarChar: case TypeKind.VarChar: case TypeKind.VarBinary: case TypeKind.NChar: case TypeKind.Char: case TypeKind.Binary:
					return $"{Kind.ToString().ToLowerInvariant()}({(Length < 0 ? "max" : Length.ToString())})";
				case TypeKind.Guid: return "uniqueidentifier";
				case TypeKind.DateTime2: case TypeKind.Time: case TypeKind.DateTimeOffset: return $"{Kind.ToString().ToLowerInvariant()}({Scale})";
				default: return Kind.ToString().ToLowerInvariant();
			}
		}

		/// <summary>The type as declared in SQLite (which takes numbers only in parentheses: max is -1).</summary>
		public string Decl() => ToString().Replace("(max)", "(-1)");

		public static string DeclText(string typeText) => System.Text.RegularExpressions.Regex.Replace(typeText.Replace(" ", ""), @"\(\s*max\s*\)", "(-1)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

		/// <summary>Text types compare case-insensitively (NOCASE), as under SQL Server's default collation.</summary>
		public bool IsNoCaseText => IsText || Kind == TypeKind.Guid;
	}

	/// <summary>Conversions between the values the engine holds (long, double, string, byte[], null) and typed values.</summary>
	public static class Values
	{
		public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
		public const string DateFormat = "yyyy-MM-dd";

		static readonly string[] DateFormats =
		{
			"yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm", "yyyy-MM-dd", "yyyyMMdd", "yyyyMMdd HH:mm:ss.FFFFFFF",
			"yyyy-MM-ddTHH:mm:ss.FFFFFFFK", "yyyy-MM-dd HH:mm:ss.FFFFFFFK", "yyyy-MM-dd HH:mm:ss.FFFFFFF zzz",
		};

		public static bool TryParseDate(object v, out DateTime dt)
		{
			dt = default;
			if (v is string s)
			{
				s = s.Trim();
				if (DateTime.TryParseExact(s, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dt)) return true;
				if (DateTime.TryParseExact(s, "HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture, DateTimeStyles.None, out var t))
				{
					dt = new DateTime(1900, 1, 1) + t.TimeOfDay; return true;
				}
				return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dt);
			}
			if (v is DateTime d) { dt = d; return true; }
			if (v is long l) { dt = new DateTime(1900, 1, 1).AddDays(l); return true; }
			if (v is double db) { dt = new DateTime(1900, 1, 1).AddDays(db); return true; }
			return false;
		}

		public static DateTime ToDate(object v)
		{
			if (TryParseDate(v, out var dt)) return dt;
			throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
		}

		public static string FormatDate(DateTime d) => d.ToString(DateTimeFormat, CultureInfo.InvariantCulture);

		public static string FormatTime(TimeSpan t) => new DateTime(1900, 1, 1).Add(t).ToString("HH:mm:ss.fffffff", CultureInfo.InvariantCulture);

		/// <summary>Brings a .NET value into the form stored in SQLite.</summary>
		public static object ToStorage(object v)
		{
			switch (v)
			{
				case null: case DBNull: return null;
				case bool b: return b ? 1L : 0L;
				case byte or sbyte or short or ushort or int or uint or long: return Convert.ToInt64(v);
				case ulong ul: return (long)ul;
				case float f: return (double)f;
				case double d: return d;
				// A decimal with a fraction is held as a double here, so it keeps only about 15 to
				// 17 significant digits. SQL Server keeps decimal values exactly, up to 38 digits.
				case decimal m: return m == decimal.Truncate(m) && Math.Abs(m) < long.MaxValue ? (object)(long)m : (double)m;
				case DateTime dt: return FormatDate(dt);
				case DateTimeOffset dto: return dto.ToString("yyyy-MM-dd HH:mm:ss.fffffff zzz", CultureInfo.InvariantCulture);
				case TimeSpan ts: return FormatTime(ts);
				case Guid g: return g.ToString().ToUpperInvariant();
				case byte[] bytes: return bytes;
				case string s: return s;
				case char c: return c.ToString();
			}
			return Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		/// <summary>Converts a stored value to the given SQL Server type (as CAST would), in storage form.</summary>
		public static object Coerce(object v, SqlType t)
		{
			v = ToStorage(v);
			if (v == null || t == null) return v;
			try
			{
				switch (t.Kind)
				{
					case TypeKind.Int: case TypeKind.BigInt: case TypeKind.SmallInt: case TypeKind.TinyInt:
						if (v is long) return v;
						if (v is double d) return (long)Math.Truncate(d);
						if (v is string s)
						{
							s = s.Trim();
							if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) return l;
							if (s.Length == 0) return 0L;
							throw new SqlError(245, $"Conversion failed when converting the nvarchar value '{s}' to data type {t.Kind.ToString().ToLowerInvariant()}.");
						}
						return v;
					case TypeKind.Bit:
						if (v is long lb) return lb != 0 ? 1L : 0L;
						if (v is double db) return db != 0 ? 1L : 0L;
						if (v is string sb)
						{
							sb = sb.Trim();
							if (sb.Equals("true", StringComparison.OrdinalIgnoreCase)) return 1L;
							if (sb.Equals("false", StringComparison.OrdinalIgnoreCase)) return 0L;
							if (long.TryParse(sb, out var x)) return x != 0 ? 1L : 0L;
							throw new SqlError(245, $"Conversion failed when converting the nvarchar value '{sb}' to data type bit.");
						}
						return v;
					case TypeKind.Decimal: case TypeKind.Money: case TypeKind.SmallMoney: case TypeKind.Float: case TypeKind.Real:
						if (v is long || v is double)
						{
							if (t.Kind == TypeKind.Decimal && v is double dd) return Math.Round(dd, t.Scale);
							return v;
						}
						if (v is string sd)
						{
							if (double.TryParse(sd.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var r)) return t.Kind == TypeKind.Decimal ? Math.Round(r, t.Scale) : r;
							// a datetime's number is its days since 1900-01-01 (a difference of two datetimes: the days between them)
							if (t.Kind is TypeKind.Float or TypeKind.Real && Regex.IsMatch(sd, @"^\d{4}-\d{2}-\d{2} ") && TryParseDate(sd, out var dt)) return (dt - new DateTime(1900, 1, 1)).TotalDays;
							throw new SqlError(8114, $"Error converting data type nvarchar to {t.Kind.ToString().ToLowerInvariant()}.");
						}
						return v;
					case TypeKind.NVarChar: case TypeKind.VarChar: case TypeKind.NChar: case TypeKind.Char: case TypeKind.Xml:
						{
							string s2 = v switch
							{
								string s3 => s3,
								long l2 => l2.ToString(CultureInfo.InvariantCulture),
								double d2 => FormatDouble(d2),
								byte[] b2 => Encoding.Unicode.GetString(b2),
								_ => Convert.ToString(v, CultureInfo.InvariantCulture)
							};
							if (t.Length > 0 && s2.Length > t.Length) s2 = s2.Substring(0, t.Length);
							return s2;
						}
					case TypeKind.VarBinary: case TypeKind.Binary:
						// Every string becomes UTF-16 bytes here. SQL Server gives one byte per
						// character when a varchar value is cast.
						if (v is string sv) return Encoding.Unicode.GetBytes(sv);
						// Every integer is held as a long, so each one becomes 8 big-endian bytes
						// here. On SQL Server an int gives 4 bytes, a smallint 2 and a tinyint 1.
						if (v is long lv) return BitConverter.GetBytes(lv).Reverse().ToArray();
						return v;
					case TypeKind.DateTime: case TypeKind.DateTime2: case TypeKind.SmallDateTime:
						// datetime2 and smalldatetime are both written to the millisecond here.
						// SQL Server keeps up to seven fractional digits for datetime2, rounds
						// smalldatetime to the minute and rounds datetime to steps of 1/300
						// second.
						return FormatDate(ToDate(v));
					case TypeKind.Date:
						return ToDate(v).ToString(DateFormat, CultureInfo.InvariantCulture);
					case TypeKind.Time:
						return FormatTime(ToDate(v).TimeOfDay);
					case TypeKind.Guid:
						if (v is string sg)
						{
							if (System.Guid.TryParse(sg.Trim(), out var g)) return g.ToString().ToUpperInvariant();
							throw new SqlError(8169, "Conversion failed when converting from a character string to uniqueidentifier.");
						}
						if (v is byte[] bg && bg.Length == 16) return new Guid(bg).ToString().ToUpperInvariant();
						return v;
				}
			}
			catch (FormatException)
			{
				throw new SqlError(245, $"Conversion failed when converting the value to data type {t}.");
			}
			return v;
		}

		public static string FormatDouble(double d)
		{
			if (d == Math.Truncate(d) && Math.Abs(d) < 1e15) return ((long)d).ToString(CultureInfo.InvariantCulture);
			return d.ToString("R", CultureInfo.InvariantCulture);
		}

		public static bool IsTrue(object v) => v switch
		{
			null => false,
			long l => l != 0,
			double d => d != 0,
			string s => s != "0" && s.Length > 0,
			_ => true
		};
	}

	/// <summary>A table-valued parameter's rows as the client sent them.</summary>
	public sealed class TableValue
	{
		public string TypeName;
		public List<object[]> Rows = new();
		public int ColumnCount;
	}

	/// <summary>A table variable handed to a procedure (READONLY table-valued parameter).</summary>
	public sealed class TableArgument
	{
		public string Table;
	}

	/// <summary>An error the stand-in reports to the client as a SQL Server error.</summary>
	public class SqlError : Exception
	{
		public int Number;
		public byte Severity;
		public byte State;
		public string Procedure = "";
		public int LineNumber;

		public SqlError(int number, string message, byte severity = 16, byte state = 1) : base(message)
		{
			Number = number; Severity = severity; State = state;
		}
	}
}
