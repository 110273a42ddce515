/*
 * Runs the export's SQL Server queries over one static connection that every method shares. The
 * connection string is set first, either explicitly or from a server and database name. The
 * connection opens lazily on the first query and stays open for the rest of the process. Callers
 * check the database version and resolve template folders and property names into class ids and
 * PropertyKind records. GetData then builds and runs one select that returns the rows to export.
 * SqlExceptions are wrapped in a plain Exception headed "Database error:", while other errors pass
 * through unchanged.
 */
using System;
using System.Linq;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Text.RegularExpressions;


namespace Mimerex.ExportUtil
{
    public class Db
    {
        private static SqlConnection _Con;
        private static String _ConnectionString;
        private static String _Server;
        private static String _DbName;

        /// <summary>
        /// The connection is opened once and cached, so changing the connection settings after the
        /// first query has no effect.
        /// </summary>
        private static SqlConnection Con
        {
            get
            {
                if (_Con == null)
                {
                    if (ConnectionString == null)
                        throw new Exception("Error oppening connection. Reason: bad connection string.");

                    _Con = new SqlConnection(ConnectionString);
                    _Con.Open();
                }
                return _Con;
            }
        }

        /// <summary>
        /// An explicit string wins. Otherwise, when both server and database are set, an
        /// integrated-security string is built; failing both, the result is null and Con throws.
        /// </summary>
        public static string ConnectionString
        {
            get 
            {
                if (_ConnectionString == null && _Server != null && _DbName != null)
                    return String.Format("Data source={0};Initial catalog={1};Integrated security=True;TrustServerCertificate=True", _Server, _DbName);
                else
                    return _ConnectionString;
            }
            set { _ConnectionString = value; }
        }
        public static string Server { set { _Server = value; } }
        public static string Name { set { _DbName = value; } }

        public static void CheckDbVersion()
        {
            try
            {
                string err;

                // When the check returns false, the text it puts in err becomes the exception
                // message.
                if (!GarteMex.CheckDbVersion(Con, out err))
                    throw new Exception(err);
            }
            catch (SqlException ex)
            {
                throw new Exception("Database error:\r\n", ex);
            }
        }

        public static string GetTemplateClasses(string folderName)
        {
            String res = "";
            try
            {
                // Finds the nodes whose lintClassId is 3 that have a child named folderName,
                // matched ignoring case and accents. It then returns the class id of each of that
                // child's own children, skipping self-links.
                using (SqlCommand cmd = new SqlCommand(@"select o.lintClassId
from tblNode n
	join tblNodeParent np on np.lintParentNodeId=n.intNodeId and n.lintClassId=3
	join tblNode nf on nf.intNodeId=np.lintNodeId and nf.txtName=@name collate Latin1_General_CI_AI
	join tblNodeParent nfp on nfp.lintParentNodeId=nf.intNodeId
	join tblNode o on o.intNodeId=nfp.lintNodeId
where nfp.lintNodeId!=nfp.lintParentNodeId", Con))
                {
                    cmd.Parameters.Add("name", SqlDbType.NVarChar, 255).Value = folderName;
                    using (SqlDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                            res += r["lintClassId"] + ",";
                        // Ids are not de-duplicated: rows 12, 15, 15 build "12,15,15," and
                        // trimming leaves "12,15,15".
                        if (res.Length == 0)
                            throw new Exception(String.Concat("Error: Template \"", folderName, "\" not exists or contains no subobjects."));
                        res = res.TrimEnd(',');
                        return res;
                    }
                }
            }
            catch (SqlException ex)
            {
                throw new Exception("Database error:\r\n", ex);
            }
        }

        public static PropertyKind GetPropertyKindByName(string name)
        {
            try
            {
                // Because of LIKE, % and _ in the name act as wildcards, and the collation ignores
                // case and accents. Exactly one matching row is required.
                using (SqlCommand cmd = new SqlCommand("select intKindId,txtName,ColumnName from tblKind where txtName like @name collate Latin1_General_CI_AI", Con))
                {
                    cmd.Parameters.Add("name", SqlDbType.NVarChar, 255).Value = name;
                    using (SqlDataReader r = cmd.ExecuteReader())
                    {
                        if (!r.Read())
                            throw new Exception("Error: Property '" + name + "' not found.");
                        // A DBNull or non-int id becomes 0 and is rejected.
                        int id = r["intKindId"] as int? ?? 0;
                        if (id == 0)
                            throw new Exception("Error: Can't determine ID of '" + name + "' property.");
                        string realName = r["txtName"].ToString();
                        string colName = r["ColumnName"].ToString();
                        if (r.Read())
                            throw new Exception("Error: Multiple property definiton for '" + name + "'.");

                        return new PropertyKind(id, realName, colName);
                    }
                }
            }
            catch (SqlException ex)
            {
                throw new Exception("Database error:\r\n", ex);
            }
        }

        /// <summary>
        /// csvProps lists the exported columns in order. notEmptyKind and where may be null, and an
        /// empty classIdList means no class filter.
        /// </summary>
        public static DataTable GetData(Properties csvProps, PropertyKind notEmptyKind, string classIdList, string where)
        {
            Properties otherProps = new Properties();
            string sqlWhere = "";

            // Rewrites the filter. Each [name] that is not an @ attribute is resolved through
            // GetPropertyKindByName and replaced by its stored name, and that property joins the
            // inner select if it is not exported. For example, "[serial number]='x' and [@class]
            // like 'P%'" becomes "[Serial Number]='x' and [@class] like 'P%'".
            if (where != null && where.Length > 0)
            {
                Regex rPattern = new Regex(@"[[](?<column>[^]]*)]");
                Match mMatch = rPattern.Match(@where);
                int charIndex = 0;
                while (true)
                {
                    if (!mMatch.Success)
                    {
                        sqlWhere += @where.Substring(charIndex);
                        break;
                    }

                    string reference = mMatch.Groups["column"].Value;
                    if (reference.StartsWith("@"))
                    {
                        // Copies the text up to and including [@...] unchanged, because those
                        // names are the fixed aliases of the inner select.
                        sqlWhere += @where.Substring(charIndex, mMatch.Index + mMatch.Length - charIndex);
                        charIndex = mMatch.Index + mMatch.Length;
                        mMatch = mMatch.NextMatch();
                        continue;
                    }

                    PropertyKind prop = GetPropertyKindByName(reference);
                    if (!csvProps.ContainsKey(prop.Id) && !otherProps.ContainsKey(prop.Id))
                        otherProps.Add(prop);

                    // Text between the previous match and this one is copied verbatim, and
                    // charIndex then moves past the closing bracket.
                    sqlWhere += @where.Substring(charIndex, mMatch.Index - charIndex);
                    sqlWhere += "[" + prop.Name + "]";
                    charIndex = mMatch.Index + mMatch.Length;

                    mMatch = mMatch.NextMatch();
                }
            }


            Properties allProps = new Properties();
            foreach (var p in csvProps) allProps.Add(p);
            foreach (var p in otherProps) allProps.Add(p);

            // This is allProps itself, not a copy; the not-empty property joins it only when it is
            // not already in it.
            var propsToSearch = allProps;
            if (notEmptyKind != null)
            {
                if (!propsToSearch.Any(p => p.Id == notEmptyKind.Id))
                    propsToSearch.Add(notEmptyKind);
            }

            string custom = "";
            // Entries with Id 0 are the @ attributes, which the fixed aliases below already
            // select. Only stored properties get an nc column aliased with their name.
            foreach (PropertyKind prop in propsToSearch)
            {
                if (prop.Id > 0)
                    custom += $"        nc.[{prop.ColumnName}] [{prop.Name}],";
            }
            // Removes the last comma so the list can follow the fixed columns after a leading
            // comma.
            custom = custom.TrimEnd(',', '\r', '\n');

            // The inner query exposes every needed column by alias. The outer select returns only
            // the csvProps columns, in their order, so filter-only and not-empty columns are not
            // exported.
            string sql = $@"select
{csvProps.GetAsSqlSelectNameList()}
from (
    select
        n.intNodeId [@id],
        n.txtName [@name],
        n.txtPath [@path],
        n.txtClass [@class],
        n.AdGuid [@adguid]
{(custom.Length > 0 ? "," + custom : "")}
    from vNodeClass n
		join NodeCust nc on nc.NodeId = n.intNodeId";
            sql += "\r\n    where n.IsActive = 1";
            if (classIdList.Length > 0)
                sql += "\r\n        and n.lintClassId in (" + classIdList + ")";
            // Rows whose not-empty property is null or an empty string are dropped inside the
            // derived table.
            if (notEmptyKind != null)
                sql += "\r\n        and isnull(nc.[" + notEmptyKind.ColumnName + "],'')!=''";
            sql += "\r\n) t";
            // The rewritten filter applies to derived table t, so it addresses columns by their
            // aliases.
            if (sqlWhere.Length > 0)
                sql += "\r\nwhere " + sqlWhere;
 
            try
            {
                using (SqlDataAdapter ad = new SqlDataAdapter(sql, Con))
                {
                    DataTable dt = new DataTable();
                    ad.Fill(dt);
                    return dt;
                }
            }
            catch (SqlException ex)
            {
                throw new Exception("Database error:\r\n", ex);
            }
        }
    }
}
