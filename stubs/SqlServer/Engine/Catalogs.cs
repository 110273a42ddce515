// Stand-in for SQL Server: the sys views and INFORMATION_SCHEMA, answered from the schema stored in SQLite.
using System.Globalization;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn.Engine
{
	public static class Catalogs
	{
		static readonly (string name, int id)[] Types =
		{
			("image", 34), ("text", 35), ("uniqueidentifier", 36), ("date", 40), ("time", 41), ("datetime2", 42), ("datetimeoffset", 43), ("tinyint", 48),
			("smallint", 52), ("int", 56), ("smalldatetime", 58), ("real", 59), ("money", 60), ("datetime", 61), ("float", 62), ("sql_variant", 98),
			("ntext", 99), ("bit", 104), ("decimal", 106), ("numeric", 108), ("smallmoney", 122), ("bigint", 127), ("varbinary", 165), ("varchar", 167),
			("binary", 173), ("char", 175), ("timestamp", 189), ("nvarchar", 231), ("nchar", 239), ("xml", 241), ("sysname", 256),
		};

		public static object TypeName(long? id) => id == null ? null : Types.Where(t => t.id == id).Select(t => t.name).FirstOrDefault();
		public static object TypeId(string name) => Types.Where(t => t.name.Equals(name, StringComparison.OrdinalIgnoreCase)).Select(t => (object)(long)t.id).FirstOrDefault();

		public static int SystemTypeId(string declType)
		{
			var name = (declType ?? "").Split('(')[0].Trim().ToLowerInvariant();
			if (name == "integer") name = "int";
			return Types.Where(t => t.name == name).Select(t => t.id).FirstOrDefault(231);
		}

		public static int MaxLength(SqlType t) => t.Kind switch
		{
			TypeKind.NVarChar or TypeKind.NChar => t.Length < 0 ? -1 : t.Length * 2,
			TypeKind.VarChar or TypeKind.Char or TypeKind.VarBinary or TypeKind.Binary => t.Length < 0 ? -1 : t.Length,
			TypeKind.Xml => -1,
			TypeKind.Int or TypeKind.Real or TypeKind.SmallDateTime or TypeKind.SmallMoney => 4,
			TypeKind.BigInt or TypeKind.Float or TypeKind.DateTime or TypeKind.Money or TypeKind.DateTime2 => 8,
			TypeKind.SmallInt => 2,
			TypeKind.TinyInt or TypeKind.Bit => 1,
			TypeKind.Date => 3,
			TypeKind.Time => 5,
			TypeKind.DateTimeOffset => 10,
			TypeKind.Guid => 16,
			TypeKind.Decimal => t.Precision <= 9 ? 5 : t.Precision <= 19 ? 9 : t.Precision <= 28 ? 13 : 17,
			_ => 8016
		};
	}

	public sealed partial class Session
	{
		sealed record CatalogObject(string Schema, string Name, string Type, string Table, string Definition);

		/// <summary>
		/// Object ids are a hash of the lowercased name. An object that is dropped and created
		/// again under the same name therefore keeps its object_id here, while SQL Server assigns a
		/// new id at creation.
		/// </summary>
		public static long StableId(string text)
		{
			uint h = 2166136261;
			foreach (var ch in text.ToLowerInvariant()) { h ^= ch; h *= 16777619; }
			return (h & 0x3FFFFFFF) + 1000;
		}

		public static object SchemaId(string schema) => schema == null ? null : schema.ToLowerInvariant() switch
		{
			"dbo" => 1L, "guest" => 2L, "information_schema" => 3L, "sys" => 4L, _ => StableId("schema:" + schema)
		};

		List<string> Schemas() => new[] { "dbo", "guest", "INFORMATION_SCHEMA", "sys" }.Concat(Query("SELECT name FROM __mx_schemas", null).Rows.Select(r => (string)r[0])).ToList();

		public object SchemaName(long? id) => id == null ? null : Schemas().FirstOrDefault(s => Equals(SchemaId(s), id));

		static (string schema, string name) SplitTable(string table)
		{
			var dot = table.IndexOf('.');
			return dot > 0 ? (table.Substring(0, dot), table.Substring(dot + 1)) : ("dbo", table);
		}

		List<CatalogObject> Objects()
		{
			var list = new List<CatalogObject>();
			foreach (var r in Query("SELECT m.type, m.name, COALESCE(v.definition, m.sql) FROM sqlite_master m LEFT JOIN __mx_viewtext v ON v.name = m.name WHERE m.type IN ('table', 'view') AND m.name NOT LIKE '\\_\\_mx\\_%' ESCAPE '\\' AND m.name NOT LIKE 'sqlite\\_%' ESCAPE '\\'", null).Rows)
			{
				var (schema, name) = SplitTable((string)r[1]);
				list.Add(new CatalogObject(schema, name, (string)r[0] == "table" ? "U" : "V", (string)r[1], (string)r[2]));
			}
			foreach (var r in Query("SELECT kind, name, definition FROM __mx_routines", null).Rows)
			{
				var (schema, name) = ParseObjectName((string)r[1]);
				list.Add(new CatalogObject(schema, name, (string)r[0], null, (string)r[2]));
			}
			return list;
		}

		static string TypeDesc(string type) => type switch
		{
			"U" => "USER_TABLE", "V" => "VIEW", "P" => "SQL_STORED_PROCEDURE", "FN" => "SQL_SCALAR_FUNCTION", "IF" => "SQL_INLINE_TABLE_VALUED_FUNCTION",
			"TF" => "SQL_TABLE_VALUED_FUNCTION", "PK" => "PRIMARY_KEY_CONSTRAINT", "UQ" => "UNIQUE_CONSTRAINT", _ => type
		};

		public object ObjectId(string name, string type)
		{
			if (name == null) return null;
			if (name.StartsWith("tempdb", StringComparison.OrdinalIgnoreCase) || name.StartsWith("#"))
			{
				var t = name.Substring(name.LastIndexOf('.') + 1);
				return Query("SELECT 1 FROM sqlite_temp_master WHERE type = 'table' AND name = @__g_arg0 COLLATE NOCASE", null, true, Rewriter.Unquote(t)).Rows.Count > 0 ? StableId("temp:" + t) : null;
			}
			var (schema, oname) = ParseObjectName(name);
			var o = Objects().FirstOrDefault(x => x.Schema.Equals(schema, StringComparison.OrdinalIgnoreCase) && x.Name.Equals(oname, StringComparison.OrdinalIgnoreCase));
			if (o == null) return null;
			if (type != null && !o.Type.Equals(type.Trim(), StringComparison.OrdinalIgnoreCase)) return null;
			return StableId(o.Schema + "." + o.Name);
		}

		CatalogObject ObjectById(long? id) => id == null ? null : Objects().FirstOrDefault(o => StableId(o.Schema + "." + o.Name) == id);

		public object ObjectName(long? id) => ObjectById(id)?.Name;
		public object ObjectDefinition(long? id) => ObjectById(id)?.Definition;
		public object ObjectSchemaName(long? id) => ObjectById(id)?.Schema;

		List<(string name, SqlType type, bool notNull, string dflt, bool identity, int id)> TableColumns(string table)
		{
			var identity = Query("SELECT col, type FROM __mx_identity WHERE tbl = @__g_arg0", null, true, table).Rows.Select(r => ((string)r[0], (string)r[1])).FirstOrDefault();
			var result = new List<(string, SqlType, bool, string, bool, int)>();
			foreach (var r in Query("SELECT cid, name, type, \"notnull\", dflt_value FROM pragma_table_info(@__g_arg0)", null, true, table).Rows)
			{
				var name = (string)r[1];
				bool isIdentity = identity.Item1 != null && identity.Item1.Equals(name, StringComparison.OrdinalIgnoreCase);
				var type = isIdentity ? SqlType.Parse(identity.Item2) : SqlType.Parse((string)r[2]) ?? SqlType.NVarCharMax;
				result.Add((name, type, isIdentity || (long)r[3] != 0, (r[4] as string)?.Replace("tsql_", "").Trim(), isIdentity, (int)(long)r[0] + 1));
			}
			return result;
		}

		public object ColumnLength(string table, string column)
		{
			if (table == null || column == null) return null;
			var (schema, name) = ParseObjectName(table);
			var col = TableColumns(TableName(schema, name)).FirstOrDefault(c => c.name.Equals(column, StringComparison.OrdinalIgnoreCase));
			return col.name == null ? null : (long)Catalogs.MaxLength(col.type);
		}

		public object ColumnName(long? objectId, long? columnId)
		{
			var o = ObjectById(objectId);
			if (o?.Table == null) return null;
			return TableColumns(o.Table).FirstOrDefault(c => c.id == columnId).name;
		}

		public object ColumnProperty(long? objectId, string column, string property)
		{
			var o = ObjectById(objectId);
			if (o?.Table == null || column == null) return null;
			var c = TableColumns(o.Table).FirstOrDefault(x => x.name.Equals(column, StringComparison.OrdinalIgnoreCase));
			if (c.name == null) return null;
			// COLUMNPROPERTY IsComputed always gives 0 here, even for a computed column, and
			// sys.columns is_computed does the same. SQL Server gives 1 for a computed column.
			return property?.ToLowerInvariant() switch
			{
				"isidentity" => c.identity ? 1L : 0L,
				"allowsnull" => c.notNull ? 0L : 1L,
				"precision" => (long)(c.type.Precision != 0 ? c.type.Precision : c.type.Length),
				"scale" => (long)c.type.Scale,
				"iscomputed" => 0L,
				_ => null
			};
		}

		public object ObjectProperty(long? objectId, string property)
		{
			var o = ObjectById(objectId);
			if (o == null) return null;
			return property?.ToLowerInvariant() switch
			{
				"isusertable" => o.Type == "U" ? 1L : 0L,
				"isview" => o.Type == "V" ? 1L : 0L,
				"isprocedure" => o.Type == "P" ? 1L : 0L,
				"istablefunction" => o.Type is "IF" or "TF" ? 1L : 0L,
				"isscalarfunction" => o.Type == "FN" ? 1L : 0L,
				"ismsshipped" => 0L,
				"tablehasidentity" => o.Table != null && HasIdentity(o.Table) ? 1L : 0L,
				_ => null
			};
		}

		public object IdentCurrent(string table)
		{
			if (table == null) return null;
			var (schema, name) = ParseObjectName(table);
			var t = TableName(schema, name);
			var r = Query("SELECT seq FROM sqlite_sequence WHERE name = @__g_arg0", null, true, t);
			// With no counter row this gives 1, not the declared seed. For a seed other than 1 the
			// stored counter is the seed minus 1 until the first insert, so a seed of 100 gives
			// 99. SQL Server's IDENT_CURRENT gives the seed itself before any row is inserted.
			return r.Rows.Count > 0 ? r.Rows[0][0] : HasIdentity(t) ? 1L : null;
		}

		/// <summary>Builds the temp table standing for a sys view or INFORMATION_SCHEMA view; returns its name.</summary>
		string Catalog(string schema, string view)
		{
			var key = (schema.Equals("sys", StringComparison.OrdinalIgnoreCase) ? "sys." : "INFORMATION_SCHEMA.") + view.ToLowerInvariant();
			key = key.ToLowerInvariant();
			var objects = Objects();
			string ddl;
			var rows = new List<object[]>();
			// create_date and modify_date are the time of the query, not the time the object was
			// created as on SQL Server.
			string Now(string created) => created ?? Values.FormatDate(DateTime.Now);
			switch (key)
			{
				case "sys.objects": case "sys.all_objects": case "sys.tables": case "sys.views": case "sys.procedures":
					{
						ddl = "name nvarchar(128) COLLATE NOCASE, object_id int, principal_id int, schema_id int, parent_object_id int, type char(2) COLLATE NOCASE, type_desc nvarchar(60) COLLATE NOCASE, create_date datetime, modify_date datetime, is_ms_shipped bit, is_published bit, is_schema_published bit";
						var filter = key switch { "sys.tables" => "U", "sys.views" => "V", "sys.procedures" => "P", _ => null };
						foreach (var o in objects.Where(o => filter == null || o.Type == filter))
						{
							var id = StableId(o.Schema + "." + o.Name);
							rows.Add(new object[] { o.Name, id, null, SchemaId(o.Schema), 0L, o.Type, TypeDesc(o.Type), Now(null), Now(null), 0L, 0L, 0L });
							if (filter == null && o.Type == "U")
								foreach (var ix in Indexes(o.Table).Where(i => i.pk || i.unique && i.constraint))
									rows.Add(new object[] { ix.name, StableId(o.Schema + "." + o.Name + "." + ix.name), null, SchemaId(o.Schema), id, ix.pk ? "PK" : "UQ", TypeDesc(ix.pk ? "PK" : "UQ"), Now(null), Now(null), 0L, 0L, 0L });
						}
						break;
					}
				case "sys.schemas":
					ddl = "name nvarchar(128) COLLATE NOCASE, schema_id int, principal_id int";
					foreach (var s in Schemas()) rows.Add(new object[] { s, SchemaId(s), 1L });
					break;
				case "sys.columns": case "sys.all_columns":
					ddl = "object_id int, name nvarchar(128) COLLATE NOCASE, column_id int, system_type_id tinyint, user_type_id int, max_length smallint, precision tinyint, scale tinyint, collation_name nvarchar(128), is_nullable bit, is_identity bit, is_computed bit, default_object_id int";
					foreach (var o in objects.Where(o => o.Table != null))
						foreach (var c in TableColumns(o.Table))
						{
							var tid = Catalogs.SystemTypeId(c.type.ToString());
							rows.Add(new object[] { StableId(o.Schema + "." + o.Name), c.name, (long)c.id, (long)tid, (long)tid, (long)Catalogs.MaxLength(c.type), (long)c.type.Precision, (long)c.type.Scale,
								c.type.IsText ? "SQL_Latin1_General_CP1_CI_AS" : null, c.notNull ? 0L : 1L, c.identity ? 1L : 0L, 0L, c.dflt != null ? StableId(o.Name + ".DF." + c.name) : 0L });
						}
					break;
				case "sys.types":
					ddl = "name nvarchar(128) COLLATE NOCASE, system_type_id tinyint, user_type_id int, schema_id int, max_length smallint, is_user_defined bit, is_nullable bit";
					foreach (var t in new[] { "image", "text", "uniqueidentifier", "date", "time", "datetime2", "datetimeoffset", "tinyint", "smallint", "int", "smalldatetime", "real", "money", "datetime", "float", "sql_variant", "ntext", "bit", "decimal", "numeric", "smallmoney", "bigint", "varbinary", "varchar", "binary", "char", "timestamp", "nvarchar", "nchar", "xml", "sysname" })
					{
						var id = Catalogs.TypeId(t);
						// max_length is 0 for every type here, while SQL Server gives each type's
						// size, such as 4 for int.
						rows.Add(new object[] { t, t == "sysname" ? 231L : id, id, 4L, 0L, 0L, 1L });
					}
					break;
				case "sys.indexes":
					ddl = "object_id int, name nvarchar(128) COLLATE NOCASE, index_id int, type tinyint, type_desc nvarchar(60), is_unique bit, is_primary_key bit, is_unique_constraint bit, has_filter bit, filter_definition nvarchar(max)";
					foreach (var o in objects.Where(o => o.Type == "U"))
					{
						int n = 1;
						var oid = StableId(o.Schema + "." + o.Name);
						var ixs = Indexes(o.Table);
						if (!ixs.Any(i => i.pk)) rows.Add(new object[] { oid, null, 0L, 0L, "HEAP", 0L, 0L, 0L, 0L, null });
						foreach (var ix in ixs.OrderByDescending(i => i.pk))
							rows.Add(new object[] { oid, ix.name, ix.pk ? 1L : (long)++n, ix.pk ? 1L : 2L, ix.pk ? "CLUSTERED" : "NONCLUSTERED", ix.unique ? 1L : 0L, ix.pk ? 1L : 0L, ix.constraint && !ix.pk ? 1L : 0L, 0L, null });
					}
					break;
				case "sys.index_columns":
					ddl = "object_id int, index_id int, index_column_id int, column_id int, key_ordinal tinyint, is_descending_key bit, is_included_column bit";
					foreach (var o in objects.Where(o => o.Type == "U"))
					{
						int n = 1;
						var oid = StableId(o.Schema + "." + o.Name);
						var cols = TableColumns(o.Table);
						foreach (var ix in Indexes(o.Table).OrderByDescending(i => i.pk))
						{
							long iid = ix.pk ? 1 : ++n;
							int k = 0;
							foreach (var c in ix.columns)
								rows.Add(new object[] { oid, iid, (long)++k, (long)cols.FirstOrDefault(x => x.name.Equals(c, StringComparison.OrdinalIgnoreCase)).id, (long)k, 0L, 0L });
						}
					}
					break;
				case "sys.key_constraints":
					ddl = "name nvarchar(128) COLLATE NOCASE, object_id int, parent_object_id int, schema_id int, type char(2), type_desc nvarchar(60), unique_index_id int";
					foreach (var o in objects.Where(o => o.Type == "U"))
						foreach (var ix in Indexes(o.Table).Where(i => i.pk || i.constraint))
							rows.Add(new object[] { ix.name, StableId(o.Schema + "." + o.Name + "." + ix.name), StableId(o.Schema + "." + o.Name), SchemaId(o.Schema), ix.pk ? "PK" : "UQ", TypeDesc(ix.pk ? "PK" : "UQ"), ix.pk ? 1L : 2L });
					break;
				case "sys.default_constraints":
					ddl = "name nvarchar(128) COLLATE NOCASE, object_id int, parent_object_id int, parent_column_id int, schema_id int, definition nvarchar(max)";
					foreach (var o in objects.Where(o => o.Type == "U"))
						foreach (var c in TableColumns(o.Table).Where(c => c.dflt != null))
							rows.Add(new object[] { "DF_" + o.Name + "_" + c.name, StableId(o.Name + ".DF." + c.name), StableId(o.Schema + "." + o.Name), (long)c.id, SchemaId(o.Schema), "(" + c.dflt + ")" });
					break;
				case "sys.sql_modules": case "sys.all_sql_modules":
					ddl = "object_id int, definition nvarchar(max)";
					foreach (var o in objects.Where(o => o.Type != "U")) rows.Add(new object[] { StableId(o.Schema + "." + o.Name), o.Definition });
					break;
				case "sys.databases":
					ddl = "name nvarchar(128) COLLATE NOCASE, database_id int, state_desc nvarchar(60), collation_name nvarchar(128), compatibility_level tinyint, create_date datetime";
					{
						long i = 5;
						foreach (var d in new[] { "master", "tempdb", "model", "msdb" }) rows.Add(new object[] { d, (long)Array.IndexOf(new[] { "master", "tempdb", "model", "msdb" }, d) + 1, "ONLINE", "SQL_Latin1_General_CP1_CI_AS", 160L, Now(null) });
						foreach (var d in Server.Databases().Where(d => d != "master")) rows.Add(new object[] { d, i++, "ONLINE", "SQL_Latin1_General_CP1_CI_AS", 160L, Now(null) });
					}
					break;
				case "sys.foreign_keys":
					ddl = "name nvarchar(128) COLLATE NOCASE, object_id int, parent_object_id int, referenced_object_id int, schema_id int, type char(2), delete_referential_action tinyint, update_referential_action tinyint, is_disabled bit";
					// This view is always empty here because foreign keys are not kept, while SQL
					// Server lists one row per foreign key.
					break;
				case "sys.foreign_key_columns":
					ddl = "constraint_object_id int, constraint_column_id int, parent_object_id int, parent_column_id int, referenced_object_id int, referenced_column_id int";
					break;
				// These views are always empty here and share one set of columns. On SQL Server
				// each has its own columns and lists the matching objects.
				case "sys.check_constraints": case "sys.triggers": case "sys.sequences": case "sys.synonyms": case "sys.extended_properties": case "sys.table_types": case "sys.computed_columns": case "sys.identity_columns":
					ddl = "name nvarchar(128) COLLATE NOCASE, object_id int, parent_object_id int, parent_id int, type char(2), definition nvarchar(max), value nvarchar(max), major_id int, minor_id int, is_disabled bit";
					break;
				case "information_schema.tables":
					ddl = "TABLE_CATALOG nvarchar(128) COLLATE NOCASE, TABLE_SCHEMA nvarchar(128) COLLATE NOCASE, TABLE_NAME nvarchar(128) COLLATE NOCASE, TABLE_TYPE varchar(10) COLLATE NOCASE";
					foreach (var o in objects.Where(o => o.Table != null)) rows.Add(new object[] { Database, o.Schema, o.Name, o.Type == "U" ? "BASE TABLE" : "VIEW" });
					break;
				case "information_schema.views":
					ddl = "TABLE_CATALOG nvarchar(128) COLLATE NOCASE, TABLE_SCHEMA nvarchar(128) COLLATE NOCASE, TABLE_NAME nvarchar(128) COLLATE NOCASE, VIEW_DEFINITION nvarchar(4000)";
					foreach (var o in objects.Where(o => o.Type == "V")) rows.Add(new object[] { Database, o.Schema, o.Name, o.Definition });
					break;
				case "information_schema.columns":
					ddl = "TABLE_CATALOG nvarchar(128) COLLATE NOCASE, TABLE_SCHEMA nvarchar(128) COLLATE NOCASE, TABLE_NAME nvarchar(128) COLLATE NOCASE, COLUMN_NAME nvarchar(128) COLLATE NOCASE, ORDINAL_POSITION int, COLUMN_DEFAULT nvarchar(4000), IS_NULLABLE varchar(3), DATA_TYPE nvarchar(128) COLLATE NOCASE, CHARACTER_MAXIMUM_LENGTH int, NUMERIC_PRECISION tinyint, NUMERIC_SCALE int, DATETIME_PRECISION smallint, COLLATION_NAME nvarchar(128)";
					foreach (var o in objects.Where(o => o.Table != null))
						foreach (var c in TableColumns(o.Table))
						{
							var typeName = c.type.ToString().Split('(')[0];
							object maxLen = c.type.IsText || c.type.Kind is TypeKind.VarBinary or TypeKind.Binary ? (object)(long)c.type.Length : null;
							object prec = c.type.Kind == TypeKind.Decimal ? (long)c.type.Precision : c.type.IsInteger ? (long)(c.type.Kind switch { TypeKind.BigInt => 19, TypeKind.Int => 10, TypeKind.SmallInt => 5, TypeKind.TinyInt => 3, _ => 1 }) : null;
							// DATETIME_PRECISION is 3 for every type whose IsDate holds. SQL
							// Server gives the type's own fractional precision, for instance 0 for
							// date and 7 for datetime2.
							rows.Add(new object[] { Database, o.Schema, o.Name, c.name, (long)c.id, c.dflt != null ? "(" + c.dflt + ")" : null, c.notNull ? "NO" : "YES", typeName, maxLen, prec, c.type.Kind == TypeKind.Decimal || c.type.IsInteger ? (long)c.type.Scale : null, c.type.IsDate ? 3L : null, c.type.IsText ? "SQL_Latin1_General_CP1_CI_AS" : null });
						}
					break;
				case "information_schema.routines":
					ddl = "ROUTINE_CATALOG nvarchar(128) COLLATE NOCASE, ROUTINE_SCHEMA nvarchar(128) COLLATE NOCASE, ROUTINE_NAME nvarchar(128) COLLATE NOCASE, ROUTINE_TYPE nvarchar(20) COLLATE NOCASE, ROUTINE_DEFINITION nvarchar(4000), SPECIFIC_NAME nvarchar(128) COLLATE NOCASE";
					foreach (var o in objects.Where(o => o.Table == null)) rows.Add(new object[] { Database, o.Schema, o.Name, o.Type == "P" ? "PROCEDURE" : "FUNCTION", o.Definition, o.Name });
					break;
				case "information_schema.schemata":
					ddl = "CATALOG_NAME nvarchar(128) COLLATE NOCASE, SCHEMA_NAME nvarchar(128) COLLATE NOCASE, SCHEMA_OWNER nvarchar(128)";
					foreach (var s in Schemas()) rows.Add(new object[] { Database, s, "dbo" });
					break;
				case "information_schema.table_constraints":
					ddl = "CONSTRAINT_CATALOG nvarchar(128), CONSTRAINT_SCHEMA nvarchar(128) COLLATE NOCASE, CONSTRAINT_NAME nvarchar(128) COLLATE NOCASE, TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128) COLLATE NOCASE, TABLE_NAME nvarchar(128) COLLATE NOCASE, CONSTRAINT_TYPE varchar(11) COLLATE NOCASE";
					foreach (var o in objects.Where(o => o.Type == "U"))
						foreach (var ix in Indexes(o.Table).Where(i => i.pk || i.constraint))
							rows.Add(new object[] { Database, o.Schema, ix.name, Database, o.Schema, o.Name, ix.pk ? "PRIMARY KEY" : "UNIQUE" });
					break;
				case "information_schema.key_column_usage": case "information_schema.constraint_column_usage":
					ddl = "CONSTRAINT_CATALOG nvarchar(128), CONSTRAINT_SCHEMA nvarchar(128) COLLATE NOCASE, CONSTRAINT_NAME nvarchar(128) COLLATE NOCASE, TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128) COLLATE NOCASE, TABLE_NAME nvarchar(128) COLLATE NOCASE, COLUMN_NAME nvarchar(128) COLLATE NOCASE, ORDINAL_POSITION int";
					foreach (var o in objects.Where(o => o.Type == "U"))
						foreach (var ix in Indexes(o.Table).Where(i => i.pk || i.constraint))
						{
							long k = 0;
							foreach (var c in ix.columns) rows.Add(new object[] { Database, o.Schema, ix.name, Database, o.Schema, o.Name, c, ++k });
						}
					break;
				case "information_schema.referential_constraints":
					ddl = "CONSTRAINT_CATALOG nvarchar(128), CONSTRAINT_SCHEMA nvarchar(128), CONSTRAINT_NAME nvarchar(128), UNIQUE_CONSTRAINT_NAME nvarchar(128)";
					break;
				default:
					throw new NotSupported(schema + "." + view);
			}
			var table = key;
			Query($"DROP TABLE IF EXISTS temp.{Q(table)}", null);
			Query($"CREATE TEMP TABLE {Q(table)} ({ddl.Replace("(max)", "(-1)")})", null);
			if (rows.Count > 0)
			{
				var n = rows[0].Length;
				var sql = $"INSERT INTO temp.{Q(table)} VALUES ({string.Join(", ", Enumerable.Range(0, n).Select(i => "@__g_arg" + i))})";
				foreach (var r in rows) Query(sql, null, false, r);
			}
			return table;
		}

		/// <summary>sys.dm_exec_describe_first_result_set: the first SELECT of a batch, prepared (not run) in SQLite.</summary>
		public string DescribeFirstResultSet(List<object> args)
		{
			var sql = Convert.ToString(args.Count > 0 ? args[0] : null) ?? "";
			var table = "sys.dm_exec_describe_first_result_set";
			Query($"DROP TABLE IF EXISTS temp.{Q(table)}", null);
			Query($"CREATE TEMP TABLE {Q(table)} (is_hidden bit, column_ordinal int, name nvarchar(128), is_nullable bit, system_type_id int, system_type_name nvarchar(256), max_length smallint, precision tinyint, scale tinyint, error_number int, error_severity int, error_state int, error_message nvarchar(4000), error_type int)", null);
			var rows = new List<object[]>();
			try
			{
				var script = Parse(sql);
				var sel = script.Batches.SelectMany(b => b.Statements).OfType<SelectStatement>().FirstOrDefault(x => x.Into == null && !(FirstSpec(x.QueryExpression)?.SelectElements.Any(e => e is SelectSetVariable) ?? false));
				if (sel != null)
				{
					var rw = new Rewriter(this, sel) { TopQuery = FirstSpec(sel.QueryExpression) };
					var text = (sel.WithCtesAndXmlNamespaces != null ? rw.Emit(sel.WithCtesAndXmlNamespaces) + " " : "") + rw.Emit(sel.QueryExpression);
					int rc = SQLitePCL.raw.sqlite3_prepare_v2(H, text, out SQLitePCL.sqlite3_stmt stmt, out string tail);
					if (rc != SQLitePCL.raw.SQLITE_OK) throw MapError(SQLitePCL.raw.sqlite3_errmsg(H).utf8_to_string(), text);
					try
					{
						int n = SQLitePCL.raw.sqlite3_column_count(stmt);
						for (int i = 0; i < n; i++)
						{
							var name = SQLitePCL.raw.sqlite3_column_name(stmt, i).utf8_to_string();
							var decl = SQLitePCL.raw.sqlite3_column_decltype(stmt, i).utf8_to_string();
							var t = rw.Hints.TryGetValue(name, out var h) ? h : SqlType.Parse(decl) ?? SqlType.NVarCharMax;
							if (name.StartsWith("__col")) name = null;
							var tid = Catalogs.SystemTypeId(t.ToString());
							// is_nullable is always 1 here, while SQL Server reports whether each
							// result column can be null.
							rows.Add(new object[] { 0L, (long)i + 1, name, 1L, (long)tid, t.ToString(), (long)Catalogs.MaxLength(t), (long)t.Precision, (long)t.Scale, null, null, null, null, null });
						}
					}
					finally { stmt.Dispose(); }
				}
			}
			catch (SqlError e)
			{
				rows.Clear();
				rows.Add(new object[] { 0L, 0L, null, null, null, null, null, null, null, (long)e.Number, (long)e.Severity, (long)e.State, e.Message, 1L });
			}
			foreach (var r in rows) Query($"INSERT INTO temp.{Q(table)} VALUES ({string.Join(", ", Enumerable.Range(0, r.Length).Select(i => "@__g_arg" + i))})", null, false, r);
			return table;
		}

		List<(string name, bool unique, bool pk, bool constraint, List<string> columns)> Indexes(string table)
		{
			var list = new List<(string, bool, bool, bool, List<string>)>();
			var (_, bare) = SplitTable(table);
			var identity = Query("SELECT col FROM __mx_identity WHERE tbl = @__g_arg0", null, true, table).Rows.Select(r => (string)r[0]).FirstOrDefault();
			// An identity column is always reported as the table's primary key, named PK_ plus the
			// table name, even where no key was declared. On SQL Server IDENTITY implies no key.
			if (identity != null) list.Add(("PK_" + bare, true, true, true, new List<string> { identity }));
			foreach (var r in Query("SELECT name, \"unique\", origin FROM pragma_index_list(@__g_arg0)", null, true, table).Rows)
			{
				var name = (string)r[0];
				var origin = (string)r[2];
				var cols = Query("SELECT name FROM pragma_index_info(@__g_arg0) ORDER BY seqno", null, true, name).Rows.Select(x => (string)x[0]).ToList();
				bool pk = origin == "pk";
				var display = name.StartsWith(table + ".", StringComparison.OrdinalIgnoreCase) ? name.Substring(table.Length + 1) : origin == "pk" ? "PK_" + bare : origin == "u" ? "UQ_" + bare + "_" + string.Join("_", cols) : name;
				list.Add((display, (long)r[1] != 0, pk, origin != "c" || display.StartsWith("PK_") || display.StartsWith("UQ_"), cols));
			}
			return list;
		}
	}
}
