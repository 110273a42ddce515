// Stand-in for SQL Server: the T-SQL built-in functions, registered as SQLite functions.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn.Engine
{
	/// <summary>
	/// Each T-SQL function becomes a SQLite function named tsql_ plus its name, through one wrapper
	/// that turns DBNull arguments into null and a null result back into DBNull, and that records
	/// any SqlError on the session before rethrowing it. Many functions return fixed values or
	/// raise NotSupported where SQL Server would compute a result.
	/// </summary>
	public static class Functions
	{
		/// <summary>T-SQL functions that map one-to-one onto tsql_NAME.</summary>
		public static readonly HashSet<string> Known = new(StringComparer.OrdinalIgnoreCase)
		{
			"CHARINDEX", "PATINDEX", "STUFF", "REPLICATE", "SPACE", "STR", "CONCAT", "CONCAT_WS", "FORMAT", "QUOTENAME", "FLOOR", "CEILING", "ROUND",
			"POWER", "SQRT", "SQUARE", "LOG", "LOG10", "EXP", "PI", "RAND", "ISNUMERIC", "ISDATE", "EOMONTH", "DATEFROMPARTS", "DATETIMEFROMPARTS",
			"OBJECT_ID", "OBJECT_NAME", "OBJECT_DEFINITION", "OBJECT_SCHEMA_NAME", "COL_LENGTH", "DB_NAME", "DB_ID", "SUSER_SNAME", "SUSER_NAME", "USER_NAME", "HOST_NAME", "APP_NAME",
			"IDENT_CURRENT", "SCHEMA_NAME", "SCHEMA_ID", "SERVERPROPERTY", "DATABASEPROPERTYEX", "TRANSLATE", "STRING_ESCAPE", "ORIGINAL_LOGIN",
			"SUSER_ID", "USER_ID", "FORMATMESSAGE", "COLUMNPROPERTY", "OBJECTPROPERTY", "SYSTEM_USER", "CURRENT_USER", "IDENT_SEED", "IDENT_INCR",
			"TODATETIMEOFFSET", "SWITCHOFFSET", "COMPRESS", "DECOMPRESS", "CRYPT_GEN_RANDOM", "GREATEST", "LEAST", "SESSION_CONTEXT", "IS_MEMBER",
			"HAS_PERMS_BY_NAME", "TYPE_NAME", "TYPE_ID", "COL_NAME", "SOUNDEX", "DIFFERENCE", "VECTOR_DISTANCE", "VECTOR_NORM", "SIN", "COS", "TAN", "ATAN", "ATN2", "ASIN", "ACOS", "RADIANS", "DEGREES",
		};

		static object N(object v) => v is DBNull ? null : v;
		static string S(object v) => v == null || v is DBNull ? null : v is string s ? s : (string)Values.Coerce(v, SqlType.NVarCharMax);
		static long? L(object v) { v = N(v); if (v == null) return null; return (long)Values.Coerce(v, SqlType.BigInt); }
		static double? D(object v) { v = N(v); if (v == null) return null; return Convert.ToDouble(Values.Coerce(v, SqlType.Float), CultureInfo.InvariantCulture); }

		static void F(SqliteConnection c, Session s, string name, Func<object[], object> f, bool deterministic = false)
		{
			c.CreateFunction<object>("tsql_" + name, args =>
			{
				try
				{
					var r = f(args.Select(N).ToArray());
					return r ?? DBNull.Value;
				}
				catch (SqlError e)
				{
					s.PendingFunctionError = e;
					throw;
				}
			}, deterministic);
		}

		public static void Register(SqliteConnection c, Session s)
		{
			F(c, s, "getdate", a => Values.FormatDate(DateTime.Now));
			F(c, s, "getutcdate", a => Values.FormatDate(DateTime.UtcNow));
			F(c, s, "newid", a => Guid.NewGuid().ToString().ToUpperInvariant());
			F(c, s, "add", a => Add(a[0], a[1]), true);
			F(c, s, "sub", a => Sub(a[0], a[1]), true);
			F(c, s, "cast", a => Cast(a[0], S(a[1]), L(a[2]), L(a[3]) == 1), true);
			// Only converts the value to text, unlike SQL Server's STR, which rounds and
			// right-justifies it in a field of ten characters by default.
			F(c, s, "str", a => S(a[0]), true);
			F(c, s, "dateadd", a => DateAdd(S(a[0]), L(a[1]), a[2]), true);
			F(c, s, "datediff", a => DateDiff(S(a[0]), a[1], a[2]), true);
			F(c, s, "datepart", a => DatePart(S(a[0]), a[1]), true);
			F(c, s, "datename", a => DateName(S(a[0]), a[1]), true);
			F(c, s, "datetrunc", a => DateTrunc(S(a[0]), a[1]), true);
			// A negative length is clamped to zero and gives an empty string here, while SQL
			// Server raises an invalid length error.
			F(c, s, "left", a => { var t = S(a[0]); var n = L(a[1]); if (t == null || n == null) return null; return t.Substring(0, (int)Math.Clamp(n.Value, 0, t.Length)); }, true);
			F(c, s, "right", a => { var t = S(a[0]); var n = L(a[1]); if (t == null || n == null) return null; var k = (int)Math.Clamp(n.Value, 0, t.Length); return t.Substring(t.Length - k); }, true);
			F(c, s, "len", a => { var t = S(a[0]); return t == null ? null : (object)(long)t.TrimEnd(' ').Length; }, true);
			// Every string counts two bytes per character and every integer eight bytes, whereas
			// SQL Server gives one byte per character for varchar and four bytes for int.
			F(c, s, "datalength", a => a[0] switch { null => null, byte[] b => (long)b.Length, string t => (long)t.Length * 2, long => 8L, double => 8L, _ => null }, true);
			F(c, s, "upper", a => S(a[0])?.ToUpperInvariant(), true);
			F(c, s, "lower", a => S(a[0])?.ToLowerInvariant(), true);
			F(c, s, "ltrim", a => a.Length > 1 ? S(a[0])?.TrimStart(S(a[1]).ToCharArray()) : S(a[0])?.TrimStart(' '), true);
			F(c, s, "rtrim", a => a.Length > 1 ? S(a[0])?.TrimEnd(S(a[1]).ToCharArray()) : S(a[0])?.TrimEnd(' '), true);
			// The two-argument form reads the characters to strip from the first argument and the
			// text from the second.
			F(c, s, "trim", a => a.Length > 1 ? S(a[1])?.Trim(S(a[0]).ToCharArray()) : S(a[0])?.Trim(' '), true);
			F(c, s, "replace", a =>
			{
				var t = S(a[0]); var f = S(a[1]); var r = S(a[2]);
				if (t == null || f == null || r == null) return null;
				if (f.Length == 0) return t;
				return Regex.Replace(t, Regex.Escape(f), r.Replace("$", "$$"), RegexOptions.IgnoreCase);
			}, true);
			F(c, s, "reverse", a => { var t = S(a[0]); return t == null ? null : new string(t.Reverse().ToArray()); }, true);
			F(c, s, "abs", a => a[0] switch { null => null, long l => Math.Abs(l), _ => (object)Math.Abs(D(a[0]).Value) }, true);
			F(c, s, "sign", a => a[0] switch { null => null, long l => (long)Math.Sign(l), _ => (object)(double)Math.Sign(D(a[0]).Value) }, true);
			F(c, s, "charindex", a =>
			{
				var f = S(a[0]); var t = S(a[1]);
				if (f == null || t == null) return null;
				int start = a.Length > 2 && a[2] != null ? (int)Math.Max(1, L(a[2]).Value) - 1 : 0;
				if (start > t.Length) return 0L;
				return (long)(t.IndexOf(f, start, StringComparison.OrdinalIgnoreCase) + 1);
			}, true);
			F(c, s, "patindex", a =>
			{
				var p = S(a[0]); var t = S(a[1]);
				if (p == null || t == null) return null;
				var m = Regex.Match(t, LikeToRegex(p, false), RegexOptions.IgnoreCase | RegexOptions.Singleline);
				return m.Success ? (long)(m.Index + 1) : 0L;
			}, true);
			F(c, s, "like", a =>
			{
				var t = S(a[0]); var p = S(a[1]);
				if (t == null || p == null) return null;
				return Regex.IsMatch(t, "^" + LikeToRegex(p, true) + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline) ? 1L : 0L;
			}, true);
			F(c, s, "stuff", a =>
			{
				var t = S(a[0]); var st = L(a[1]); var len = L(a[2]); var r = S(a[3]) ?? "";
				if (t == null || st == null || len == null || st < 1 || st > t.Length + 1 || len < 0) return null;
				int i = (int)st.Value - 1;
				int l = (int)Math.Min(len.Value, t.Length - i);
				return t.Substring(0, i) + r + t.Substring(i + l);
			}, true);
			F(c, s, "replicate", a => { var t = S(a[0]); var n = L(a[1]); if (t == null || n == null || n < 0) return null; return string.Concat(Enumerable.Repeat(t, (int)n.Value)); }, true);
			F(c, s, "space", a => { var n = L(a[0]); return n == null || n < 0 ? null : new string(' ', (int)n.Value); }, true);
			F(c, s, "concat", a => string.Concat(a.Select(x => S(x) ?? "")), true);
			F(c, s, "concat_ws", a => string.Join(S(a[0]) ?? "", a.Skip(1).Where(x => x != null).Select(S)), true);
			F(c, s, "quotename", a =>
			{
				var t = S(a[0]); if (t == null) return null;
				var q = a.Length > 1 ? S(a[1]) : "[";
				// Any quote character other than a single or double quote falls back to brackets,
				// and there is no length limit, whereas SQL Server returns NULL for an unsupported
				// quote character or for input over 128 characters.
				return q switch { "'" => "'" + t.Replace("'", "''") + "'", "\"" => "\"" + t.Replace("\"", "\"\"") + "\"", _ => "[" + t.Replace("]", "]]") + "]" };
			}, true);
			F(c, s, "floor", a => a[0] switch { null => null, long l => l, _ => (object)Math.Floor(D(a[0]).Value) }, true);
			F(c, s, "ceiling", a => a[0] switch { null => null, long l => l, _ => (object)Math.Ceiling(D(a[0]).Value) }, true);
			F(c, s, "round", a =>
			{
				if (a[0] == null) return null;
				var n = (int)(L(a.Length > 1 ? a[1] : 0L) ?? 0);
				bool truncate = a.Length > 2 && L(a[2]) is long t && t != 0;
				if (a[0] is long l && n >= 0) return l;
				var m = (decimal)D(a[0]).Value;
				var factor = (decimal)Math.Pow(10, n);
				var r = truncate ? decimal.Truncate(m * factor) / factor : Math.Round(m * factor, MidpointRounding.AwayFromZero) / factor;
				return a[0] is long ? (object)(long)r : (double)r;
			}, true);
			F(c, s, "power", a => a[0] == null || a[1] == null ? null : a[0] is long b && a[1] is long e && e >= 0 ? (object)(long)Math.Pow(b, e) : Math.Pow(D(a[0]).Value, D(a[1]).Value), true);
			F(c, s, "sqrt", a => D(a[0]) is double d ? Math.Sqrt(d) : null, true);
			F(c, s, "square", a => D(a[0]) is double d ? d * d : null, true);
			F(c, s, "log", a => D(a[0]) is double d ? (a.Length > 1 && D(a[1]) is double b ? Math.Log(d, b) : Math.Log(d)) : null, true);
			F(c, s, "log10", a => D(a[0]) is double d ? Math.Log10(d) : null, true);
			F(c, s, "exp", a => D(a[0]) is double d ? Math.Exp(d) : null, true);
			F(c, s, "sin", a => D(a[0]) is double d ? Math.Sin(d) : null, true);
			F(c, s, "cos", a => D(a[0]) is double d ? Math.Cos(d) : null, true);
			F(c, s, "tan", a => D(a[0]) is double d ? Math.Tan(d) : null, true);
			F(c, s, "asin", a => D(a[0]) is double d ? Math.Asin(d) : null, true);
			F(c, s, "acos", a => D(a[0]) is double d ? Math.Acos(d) : null, true);
			F(c, s, "atan", a => D(a[0]) is double d ? Math.Atan(d) : null, true);
			F(c, s, "atn2", a => D(a[0]) is double y && D(a[1]) is double x ? Math.Atan2(y, x) : null, true);
			F(c, s, "radians", a => D(a[0]) is double d ? d * Math.PI / 180 : null, true);
			F(c, s, "degrees", a => D(a[0]) is double d ? d * 180 / Math.PI : null, true);
			F(c, s, "pi", a => Math.PI, true);
			// A seed gives a repeatable value, but later unseeded calls do not continue that
			// seeded sequence as they do in SQL Server.
			F(c, s, "rand", a => a.Length > 0 && L(a[0]) is long seed ? new Random((int)seed).NextDouble() : Random.Shared.NextDouble());
			F(c, s, "greatest", a => a.Where(x => x != null).OrderByDescending(x => x, ValueComparer.Instance).FirstOrDefault(), true);
			F(c, s, "least", a => a.Where(x => x != null).OrderBy(x => x, ValueComparer.Instance).FirstOrDefault(), true);
			F(c, s, "isnumeric", a => a[0] is long || a[0] is double ? 1L : a[0] is string t && double.TryParse(t.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out _) ? 1L : 0L, true);
			F(c, s, "isdate", a => a[0] is string t && Values.TryParseDate(t, out _) ? 1L : 0L, true);
			F(c, s, "eomonth", a =>
			{
				if (a[0] == null) return null;
				var d = Values.ToDate(a[0]);
				if (a.Length > 1 && L(a[1]) is long m) d = d.AddMonths((int)m);
				return new DateTime(d.Year, d.Month, DateTime.DaysInMonth(d.Year, d.Month)).ToString(Values.DateFormat, CultureInfo.InvariantCulture);
			}, true);
			F(c, s, "datefromparts", a => a.Any(x => x == null) ? null : new DateTime((int)L(a[0]), (int)L(a[1]), (int)L(a[2])).ToString(Values.DateFormat, CultureInfo.InvariantCulture), true);
			F(c, s, "datetimefromparts", a => a.Any(x => x == null) ? null : Values.FormatDate(new DateTime((int)L(a[0]), (int)L(a[1]), (int)L(a[2]), (int)L(a[3]), (int)L(a[4]), (int)L(a[5]), (int)L(a[6]))), true);
			// Any offset argument is ignored and the offset is always zero, while SQL Server
			// applies the offset that is passed in.
			F(c, s, "todatetimeoffset", a => a[0] == null ? null : Values.ToStorage(new DateTimeOffset(Values.ToDate(a[0]), TimeSpan.Zero)));
			// Returns its input unchanged and ignores the target offset, while SQL Server converts
			// the value to that offset.
			F(c, s, "switchoffset", a => a[0]);
			F(c, s, "translate", a =>
			{
				var t = S(a[0]); var f = S(a[1]); var r = S(a[2]);
				if (t == null || f == null || r == null) return null;
				var sb = new StringBuilder(t);
				// Replacements run one character at a time, so TRANSLATE('ab','ab','ba') yields
				// 'aa' here rather than SQL Server's 'ba'. Extra characters in the longer list are
				// ignored, where SQL Server raises an error.
				for (int i = 0; i < f.Length && i < r.Length; i++) sb.Replace(f[i], r[i]);
				return sb.ToString();
			}, true);
			F(c, s, "string_escape", a => S(a[0]) is string t ? System.Text.Json.JsonEncodedText.Encode(t).ToString() : null, true);
			F(c, s, "formatmessage", a => Session.Format(S(a[0]) ?? "", a.Skip(1).ToList()), true);
			F(c, s, "format", a => Format(a[0], S(a[1]), a.Length > 2 ? S(a[2]) : null), true);
			F(c, s, "xml_escape", a => S(a[0]) is string t ? t.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\r", "&#x0D;") : null, true);
			F(c, s, "xml_unescape", a => S(a[0]) is string t ? t.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&#x0D;", "\r").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&") : null, true);
			F(c, s, "split_json", a =>
			{
				var t = S(a[0]); var sep = S(a[1]);
				if (t == null) return "[]";
				var parts = string.IsNullOrEmpty(sep) ? new[] { t } : t.Split(sep);
				return System.Text.Json.JsonSerializer.Serialize(parts);
			}, true);
			// string.GetHashCode is randomized per process in .NET, so these checksums change from
			// one run to the next, unlike SQL Server's stable CHECKSUM values.
			F(c, s, "checksum", a => (long)string.Join("\u0001", a.Select(x => S(x)?.ToUpperInvariant() ?? "")).GetHashCode(), true);
			F(c, s, "hashbytes", a =>
			{
				var alg = S(a[0])?.ToUpperInvariant(); var v = a[1];
				if (v == null) return null;
				// Text is always hashed as UTF-16, so a varchar value hashes as SQL Server would
				// hash the matching nvarchar value. Only four algorithm names are accepted.
				var bytes = v is byte[] b ? b : Encoding.Unicode.GetBytes(S(v));
				return alg switch
				{
					"MD5" => MD5.HashData(bytes),
					"SHA1" => SHA1.HashData(bytes),
					"SHA2_256" => SHA256.HashData(bytes),
					"SHA2_512" => SHA512.HashData(bytes),
					_ => throw new SqlError(8116, $"Argument data type of hashbytes algorithm '{alg}' is invalid.")
				};
			}, true);
			F(c, s, "crypt_gen_random", a => RandomNumberGenerator.GetBytes((int)(L(a[0]) ?? 8)));
			// COMPRESS, DECOMPRESS, SOUNDEX and DIFFERENCE always raise NotSupported, while SQL
			// Server computes them.
			F(c, s, "compress", a => throw new NotSupported("COMPRESS"));
			F(c, s, "decompress", a => throw new NotSupported("DECOMPRESS"));
			F(c, s, "soundex", a => throw new NotSupported("SOUNDEX"));
			F(c, s, "difference", a => throw new NotSupported("DIFFERENCE"));
			// Always returns NULL, while SQL Server returns the value stored for that key.
			F(c, s, "session_context", a => null);
			// Membership and permission checks always report 1, while SQL Server evaluates them.
			F(c, s, "is_member", a => 1L);
			F(c, s, "has_perms_by_name", a => 1L);
			F(c, s, "db_name", a => s.Database);
			// The database id is fixed at 5, and the login and user functions below return fixed
			// names, while SQL Server reports the actual database and principals.
			F(c, s, "db_id", a => 5L);
			F(c, s, "suser_sname", a => "sa");
			F(c, s, "suser_name", a => "sa");
			F(c, s, "system_user", a => "sa");
			F(c, s, "current_user", a => "dbo");
			F(c, s, "original_login", a => "sa");
			F(c, s, "user_name", a => "dbo");
			F(c, s, "suser_id", a => 1L);
			F(c, s, "user_id", a => 1L);
			F(c, s, "host_name", a => Environment.MachineName);
			F(c, s, "app_name", a => "");
			// Server and database properties come from a fixed table, and any other property name
			// yields NULL.
			F(c, s, "serverproperty", a => (S(a[0]) ?? "").ToLowerInvariant() switch
			{
				"productversion" => "16.0.4000.0",
				"edition" => "Developer Edition (64-bit)",
				"engineedition" => 3L,
				"servername" or "machinename" => "MIMEREX-SQL",
				"collation" => "SQL_Latin1_General_CP1_CI_AS",
				"productlevel" => "RTM",
				"ishadrenabled" or "isclustered" or "isfulltextinstalled" => 0L,
				_ => null
			});
			F(c, s, "databasepropertyex", a => (S(a[1]) ?? "").ToLowerInvariant() switch
			{
				"collation" => "SQL_Latin1_General_CP1_CI_AS",
				"status" => "ONLINE",
				"updateability" => "READ_WRITE",
				"recovery" => "SIMPLE",
				_ => null
			});
			F(c, s, "object_id", a => s.ObjectId(S(a[0]), a.Length > 1 ? S(a[1]) : null));
			F(c, s, "object_name", a => s.ObjectName(L(a[0])));
			F(c, s, "object_definition", a => s.ObjectDefinition(L(a[0])));
			F(c, s, "object_schema_name", a => s.ObjectSchemaName(L(a[0])));
			F(c, s, "col_length", a => s.ColumnLength(S(a[0]), S(a[1])));
			F(c, s, "col_name", a => s.ColumnName(L(a[0]), L(a[1])));
			F(c, s, "columnproperty", a => s.ColumnProperty(L(a[0]), S(a[1]), S(a[2])));
			F(c, s, "objectproperty", a => s.ObjectProperty(L(a[0]), S(a[1])));
			F(c, s, "ident_current", a => s.IdentCurrent(S(a[0])));
			// Seed and increment are always 1, while SQL Server reads them from the table's
			// identity column.
			F(c, s, "ident_seed", a => 1L);
			F(c, s, "ident_incr", a => 1L);
			F(c, s, "schema_name", a => a.Length == 0 || a[0] == null ? "dbo" : s.SchemaName(L(a[0])));
			F(c, s, "schema_id", a => a.Length == 0 || a[0] == null ? 1L : Session.SchemaId(S(a[0])));
			F(c, s, "type_name", a => Catalogs.TypeName(L(a[0])));
			F(c, s, "type_id", a => Catalogs.TypeId(S(a[0])));
			F(c, s, "vector_distance", a =>
			{
				var metric = S(a[0])?.ToLowerInvariant(); var x = Vector(a[1]); var y = Vector(a[2]);
				if (x == null || y == null) return null;
				if (x.Length != y.Length) throw new SqlError(42204, "The vector dimensions do not match.");
				double dot = 0, nx = 0, ny = 0, diff = 0;
				for (int i = 0; i < x.Length; i++) { dot += x[i] * y[i]; nx += x[i] * x[i]; ny += y[i] * y[i]; diff += (x[i] - y[i]) * (x[i] - y[i]); }
				return metric switch
				{
					"cosine" => 1 - dot / (Math.Sqrt(nx) * Math.Sqrt(ny)),
					"euclidean" => Math.Sqrt(diff),
					"dot" => -dot,
					_ => throw new SqlError(42201, $"The distance metric '{metric}' is not valid.")
				};
			}, true);
			F(c, s, "vector_norm", a => Vector(a[0]) is double[] v ? Math.Sqrt(v.Sum(x => x * x)) : null, true);
			F(c, s, "udf", a => s.CallScalarFunction(S(a[0]), a.Skip(1).ToArray()));
		}

		static double[] Vector(object v) => S(v) is string t ? System.Text.Json.JsonSerializer.Deserialize<double[]>(t) : null;

		/// <summary>T-SQL "+": numbers add, strings concatenate, a date plus a number adds days.</summary>
		static object Add(object a, object b)
		{
			if (a == null || b == null) return null;
			if (a is long x && b is long y) return x + y;
			if ((a is long || a is double) && (b is long || b is double)) return Convert.ToDouble(a) + Convert.ToDouble(b);
			if (a is string sa && b is string sb) return sa + sb;
			if (a is byte[] ba && b is byte[] bb) return ba.Concat(bb).ToArray();
			if (a is string s1 && (b is long || b is double))
			{
				if (Regex.IsMatch(s1, @"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3}$")) return Values.FormatDate(Values.ToDate(s1).AddDays(Convert.ToDouble(b)));
				if (double.TryParse(s1.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var n)) return b is long lb && long.TryParse(s1.Trim(), out var ln) ? ln + lb : n + Convert.ToDouble(b);
				throw new SqlError(245, $"Conversion failed when converting the nvarchar value '{s1}' to data type int.");
			}
			if (b is string s2 && (a is long || a is double))
			{
				if (IsDateTimeText(s2)) return Values.FormatDate(Values.ToDate(s2).AddDays(Convert.ToDouble(a)));
				if (double.TryParse(s2.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var n)) return a is long la && long.TryParse(s2.Trim(), out var ln) ? la + ln : Convert.ToDouble(a) + n;
				throw new SqlError(245, $"Conversion failed when converting the nvarchar value '{s2}' to data type int.");
			}
			return S(a) + S(b);
		}

		/// <summary>
		/// a - b as SQL Server gives it: numbers (also in text) as numbers; a datetime minus a number is that
		/// many days earlier; one datetime minus another is the time between them as a datetime counted from
		/// 1900-01-01 (its float is the days between them).
		/// </summary>
		static object Sub(object a, object b)
		{
			if (a == null || b == null) return null;
			if (a is long x && b is long y) return x - y;
			if ((a is long || a is double) && (b is long || b is double)) return Convert.ToDouble(a) - Convert.ToDouble(b);
			if (a is string sa && IsDateTimeText(sa))
			{
				if (b is long || b is double) return Values.FormatDate(Values.ToDate(sa).AddDays(-Convert.ToDouble(b)));
				if (b is string sb && IsDateTimeText(sb)) return Values.FormatDate(new DateTime(1900, 1, 1) + (Values.ToDate(sa) - Values.ToDate(sb)));
			}
			var na = a is string ta ? ParseNumber(ta) : a;
			var nb = b is string tb ? ParseNumber(tb) : b;
			return na is long la && nb is long lb ? la - lb : Convert.ToDouble(na) - Convert.ToDouble(nb);
		}

		static bool IsDateTimeText(string s) => Regex.IsMatch(s, @"^\d{4}-\d{2}-\d{2}( \d{2}:\d{2}:\d{2}(\.\d+)?)?$") && Values.TryParseDate(s, out _);

		static object ParseNumber(string s)
		{
			if (long.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) return l;
			if (double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
			throw new SqlError(245, $"Conversion failed when converting the nvarchar value '{s}' to data type int.");
		}

		static readonly Dictionary<string, SqlType> CastTypes = new(StringComparer.OrdinalIgnoreCase);

		static object Cast(object v, string typeText, long? style, bool tryCast)
		{
			SqlType t;
			lock (CastTypes)
			{
				if (!CastTypes.TryGetValue(typeText, out t))
				{
					t = SqlType.Parse(typeText) ?? throw new NotSupported("CAST to " + typeText);
					if (!typeText.Contains('(') && (t.IsText || t.Kind is TypeKind.VarBinary or TypeKind.Binary)) t = new SqlType(t.Kind, 30);
					CastTypes[typeText] = t;
				}
			}
			try
			{
				if (v == null) return null;
				if (t.IsText && style != null && v is string sd && Values.TryParseDate(sd, out var dt) && Regex.IsMatch(sd, @"^\d{4}-\d{2}-\d{2}"))
				{
					var f = style.Value switch
					{
						100 or 0 => "MMM d yyyy h:mmtt", 101 => "MM/dd/yyyy", 102 => "yyyy.MM.dd", 103 => "dd/MM/yyyy", 104 => "dd.MM.yyyy", 105 => "dd-MM-yyyy",
						106 => "dd MMM yyyy", 107 => "MMM dd, yyyy", 108 or 8 => "HH:mm:ss", 110 => "MM-dd-yyyy", 111 => "yyyy/MM/dd", 112 => "yyyyMMdd",
						120 or 20 => "yyyy-MM-dd HH:mm:ss", 121 or 21 => "yyyy-MM-dd HH:mm:ss.fff", 126 or 127 => "yyyy-MM-ddTHH:mm:ss.fff", 23 => "yyyy-MM-dd",
						114 => "HH:mm:ss:fff", 1 => "MM/dd/yy", 3 => "dd/MM/yy", 4 => "dd.MM.yy", 103 + 1000 => "",
						_ => "yyyy-MM-dd HH:mm:ss.fff"
					};
					var text = dt.ToString(f, CultureInfo.InvariantCulture);
					if (t.Length > 0 && text.Length > t.Length) text = text.Substring(0, t.Length);
					return text;
				}
				if (t.IsDate && style != null && v is string ds && !Regex.IsMatch(ds, @"^\d{4}-\d{2}-\d{2}"))
				{
					var formats = style.Value switch
					{
						101 => new[] { "MM/dd/yyyy", "M/d/yyyy" }, 103 => new[] { "dd/MM/yyyy", "d/M/yyyy" }, 104 => new[] { "dd.MM.yyyy", "d.M.yyyy" },
						112 => new[] { "yyyyMMdd" }, 105 => new[] { "dd-MM-yyyy" }, _ => null
					};
					if (formats != null && DateTime.TryParseExact(ds.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var pd))
						return Values.Coerce(pd, t);
				}
				if (t.IsText && v is double d) return Values.Coerce(Values.FormatDouble(d), t);
				if ((t.Kind is TypeKind.Float or TypeKind.Real or TypeKind.Decimal or TypeKind.Int or TypeKind.BigInt) && v is string dv
					&& Regex.IsMatch(dv, @"^\d{4}-\d{2}-\d{2}( |T|$)") && Values.TryParseDate(dv, out var asDate))
				{
					// A datetime as a number is its days since 1900-01-01 (fraction is the time of day).
					var days = (asDate - new DateTime(1900, 1, 1)).TotalDays;
					return t.Kind is TypeKind.Int or TypeKind.BigInt ? (long)Math.Round(days) : Values.Coerce(days, t);
				}
				if (t.Kind is TypeKind.Int or TypeKind.BigInt or TypeKind.SmallInt or TypeKind.TinyInt && v is string si && si.Contains('.'))
					throw new SqlError(245, $"Conversion failed when converting the nvarchar value '{si}' to data type {t}.");
				return Values.Coerce(v, t);
			}
			catch (SqlError) when (tryCast)
			{
				return null;
			}
		}

		static string Unit(string part) => part?.ToLowerInvariant() switch
		{
			"year" or "yy" or "yyyy" => "year",
			"quarter" or "qq" or "q" => "quarter",
			"month" or "mm" or "m" => "month",
			"dayofyear" or "dy" or "y" => "dayofyear",
			"day" or "dd" or "d" => "day",
			"week" or "wk" or "ww" => "week",
			"weekday" or "dw" or "w" => "weekday",
			"hour" or "hh" => "hour",
			"minute" or "mi" or "n" => "minute",
			"second" or "ss" or "s" => "second",
			"millisecond" or "ms" => "millisecond",
			"microsecond" or "mcs" => "microsecond",
			"nanosecond" or "ns" => "nanosecond",
			"iso_week" or "isowk" or "isoww" => "iso_week",
			_ => throw new SqlError(155, $"'{part}' is not a recognized datepart option.", 15)
		};

		static object Shape(object original, DateTime d)
		{
			if (original is string s && s.Length == 10 && s[4] == '-') return d.ToString(Values.DateFormat, CultureInfo.InvariantCulture);
			return Values.FormatDate(d);
		}

		static object DateAdd(string part, long? n, object date)
		{
			if (n == null || date == null) return null;
			var d = Values.ToDate(date);
			int k = (int)n.Value;
			d = Unit(part) switch
			{
				"year" => d.AddYears(k),
				"quarter" => d.AddMonths(3 * k),
				"month" => d.AddMonths(k),
				"dayofyear" or "day" or "weekday" => d.AddDays(k),
				"week" => d.AddDays(7 * k),
				"hour" => d.AddHours(k),
				"minute" => d.AddMinutes(k),
				"second" => d.AddSeconds(k),
				"millisecond" => d.AddMilliseconds(k),
				"microsecond" => d.AddTicks(10L * k),
				"nanosecond" => d.AddTicks(k / 100),
				_ => throw new SqlError(9810, $"The datepart {part} is not supported by date function dateadd.")
			};
			return Shape(date, d);
		}

		static object DateDiff(string part, object a, object b)
		{
			if (a == null || b == null) return null;
			var x = Values.ToDate(a); var y = Values.ToDate(b);
			return Unit(part) switch
			{
				"year" => (long)(y.Year - x.Year),
				"quarter" => (long)((y.Year - x.Year) * 4 + (y.Month - 1) / 3 - (x.Month - 1) / 3),
				"month" => (long)((y.Year - x.Year) * 12 + y.Month - x.Month),
				"day" or "dayofyear" or "weekday" => (long)(y.Date - x.Date).TotalDays,
				"week" => (long)Math.Floor(((y.Date.AddDays(-(int)y.DayOfWeek)) - x.Date.AddDays(-(int)x.DayOfWeek)).TotalDays / 7),
				"hour" => (long)((Trunc(y, TimeSpan.TicksPerHour) - Trunc(x, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour),
				"minute" => (long)((Trunc(y, TimeSpan.TicksPerMinute) - Trunc(x, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute),
				"second" => (long)((Trunc(y, TimeSpan.TicksPerSecond) - Trunc(x, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond),
				"millisecond" => (long)((Trunc(y, TimeSpan.TicksPerMillisecond) - Trunc(x, TimeSpan.TicksPerMillisecond)) / TimeSpan.TicksPerMillisecond),
				"microsecond" => (y.Ticks - x.Ticks) / 10,
				"nanosecond" => (y.Ticks - x.Ticks) * 100,
				_ => throw new SqlError(9810, $"The datepart {part} is not supported by date function datediff.")
			};
		}

		static long Trunc(DateTime d, long unit) => d.Ticks / unit * unit;

		static object DatePart(string part, object date)
		{
			if (date == null) return null;
			var d = Values.ToDate(date);
			return Unit(part) switch
			{
				"year" => (long)d.Year,
				"quarter" => (long)((d.Month - 1) / 3 + 1),
				"month" => (long)d.Month,
				"dayofyear" => (long)d.DayOfYear,
				"day" => (long)d.Day,
				"week" => (long)CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday),
				"iso_week" => (long)ISOWeek.GetWeekOfYear(d),
				"weekday" => (long)d.DayOfWeek + 1,
				"hour" => (long)d.Hour,
				"minute" => (long)d.Minute,
				"second" => (long)d.Second,
				"millisecond" => (long)d.Millisecond,
				"microsecond" => d.Ticks % TimeSpan.TicksPerSecond / 10,
				"nanosecond" => d.Ticks % TimeSpan.TicksPerSecond * 100,
				_ => null
			};
		}

		static object DateName(string part, object date)
		{
			if (date == null) return null;
			var d = Values.ToDate(date);
			return Unit(part) switch
			{
				"month" => d.ToString("MMMM", CultureInfo.InvariantCulture),
				"weekday" => d.ToString("dddd", CultureInfo.InvariantCulture),
				_ => Convert.ToString(DatePart(part, date), CultureInfo.InvariantCulture)
			};
		}

		static object DateTrunc(string part, object date)
		{
			if (date == null) return null;
			var d = Values.ToDate(date);
			d = Unit(part) switch
			{
				"year" => new DateTime(d.Year, 1, 1),
				"quarter" => new DateTime(d.Year, (d.Month - 1) / 3 * 3 + 1, 1),
				"month" => new DateTime(d.Year, d.Month, 1),
				"day" or "dayofyear" => d.Date,
				"hour" => new DateTime(Trunc(d, TimeSpan.TicksPerHour)),
				"minute" => new DateTime(Trunc(d, TimeSpan.TicksPerMinute)),
				"second" => new DateTime(Trunc(d, TimeSpan.TicksPerSecond)),
				_ => d
			};
			return Shape(date, d);
		}

		static object Format(object v, string format, string culture)
		{
			if (v == null || format == null) return null;
			var ci = culture != null ? CultureInfo.GetCultureInfo(culture) : CultureInfo.GetCultureInfo("en-US");
			if (v is string s && Values.TryParseDate(s, out var d) && Regex.IsMatch(s, @"^\d{4}-\d{2}-\d{2}")) return d.ToString(format, ci);
			if (v is long l) return l.ToString(format, ci);
			if (v is double db) return db.ToString(format, ci);
			return S(v);
		}

		/// <summary>A T-SQL LIKE pattern (with [] classes) as a regular expression.</summary>
		public static string LikeToRegex(string pattern, bool anchored)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < pattern.Length; i++)
			{
				var ch = pattern[i];
				switch (ch)
				{
					case '%': sb.Append(".*"); break;
					case '_': sb.Append('.'); break;
					case '[':
						{
							int end = pattern.IndexOf(']', i + 1);
							if (end < 0) { sb.Append("\\["); break; }
							var cls = pattern.Substring(i + 1, end - i - 1);
							if (cls.StartsWith("^")) sb.Append("[^").Append(Regex.Escape(cls.Substring(1)).Replace("\\-", "-")).Append(']');
							else sb.Append('[').Append(Regex.Escape(cls).Replace("\\-", "-")).Append(']');
							i = end;
							break;
						}
					default: sb.Append(Regex.Escape(ch.ToString())); break;
				}
			}
			return sb.ToString();
		}

		sealed class ValueComparer : IComparer<object>
		{
			public static readonly ValueComparer Instance = new();
			public int Compare(object x, object y)
			{
				if ((x is long || x is double) && (y is long || y is double)) return Convert.ToDouble(x).CompareTo(Convert.ToDouble(y));
				return string.Compare(S(x), S(y), StringComparison.OrdinalIgnoreCase);
			}
		}
	}
}
