/*
 * Checks that a SQL Server database carries the expected schema marker and version, and caches
 * each success by connection string. CheckDbVersionMultitenant runs that check against every
 * tenant and reports all failures together rather than stopping at the first. The class also holds
 * small helpers for DBNull conversion, counting admins and reading typed values from tProperty by
 * name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Microsoft.Data.SqlClient;

using Mimerex.Global.Connection;

namespace Mimerex.Global
{
    public class Db
    {
        public const string DbName = "alc.hd";

        /// <summary>
        /// Advances the reader to its first row and leaves it there, so the caller reads further
        /// columns of that same row. Returns false if there is no row or if sDb differs from
        /// DbName.
        /// </summary>
        protected static bool CheckDbStruct(IDataReader dr)
        {
            if (!dr.Read())
                return false;
            if (dr["sDb"].ToString() != DbName)
                return false;
            return true;
        }

        /// <summary>
        /// Keyed by connection string. Only successes are stored, because a failed check throws
        /// before the entry is written, so a failing database is checked again on every call.
        /// </summary>
        private static Dictionary<string, bool> tenantDbVersionOK = new Dictionary<string, bool>();

        public static void CheckDbVersion(SqlConnection con, SqlTransaction trans = null)
        {
            bool isVersionOk = false;
            if (tenantDbVersionOK.TryGetValue(con.ConnectionString, out isVersionOk))
                if (isVersionOk) return;

            CheckInstanceDbVersion(con, trans);
            tenantDbVersionOK[con.ConnectionString] = true;
        }

        public static void CheckDbVersionMultitenant()
        {
            Dictionary<int, Exception> exceptions = new Dictionary<int, Exception>();

            foreach (var tenant in Multitenant.AllTenants)
            {
                // Each tenant gets its own connection, closed by the using block. A failure while
                // opening or checking is wrapped with the tenant's organization, stored under its
                // Id, and the loop moves on to the next tenant.
                using (var con = new SqlConnection(tenant.ConnectionString))
                {
                    try
                    {
                        con.Open();
                        CheckDbVersion(con);
                    }
                    catch (Exception e)
                    {
                        exceptions.Add(tenant.Id, new Exception("Can't open the database of tenant: " + tenant.Organization + ".", e));
                    }
                }
            }

            // Thrown only after all tenants have been tried, and it carries every collected
            // failure.
            if (exceptions.Any())
                throw new InvalidTenantConfigurationException(exceptions);
        }

        private static void CheckInstanceDbVersion(SqlConnection con, SqlTransaction trans = null)
        {
            using (var cmd = new SqlCommand("SELECT * FROM tDb", con, trans))
            using (var dr = cmd.ExecuteReader())
            {
                if (!CheckDbStruct(dr))
                    throw new Exception("The database has an unknown schema");
                // The value is parsed from its string form, so a non-numeric iDbVersion throws
                // FormatException.
                var iDbVersion = int.Parse(dr["iDbVersion"].ToString());

                string sDbVersion = "";

                // When iDbVersion is 100, the version text is taken from the Version column
                // instead. For example, iDbVersion 264 gives "264" and passes, and iDbVersion 100
                // with Version "264" also passes.
                if (iDbVersion == 100)
                    sDbVersion = dr["Version"].ToString();
                else
                    sDbVersion = string.Format("{0}", iDbVersion);

                // The comparison is exact text, so a Version value such as " 264" fails.
                if (sDbVersion != "264")
                {
                    throw new Exception("Can't open the database because it is in version " +
                    sDbVersion + ". This application is expecting version " + "264" + ".");
                }
            }
        }

        /// <summary>
        /// Returns DBNull.Value if given o is null or empty string
        /// </summary>
        public static object ObjectOrDBNull(object o)
        {
            if (o == null)
                return DBNull.Value;

            // Only a null reference or an empty string becomes DBNull; a string of spaces is
            // returned as is.
            if (o.GetType() == Type.GetType("System.String"))
                if (String.IsNullOrEmpty((string)o))
                    return DBNull.Value;
            if (o.GetType() == Type.GetType("System.Int"))
                if ((int)o == 0)
                    return DBNull.Value;

            return o;
        }

        /// <summary>
        /// Returns null if given object is DBNull.Value, otherwice returns the object itself
        /// </summary>
        public static object DBNullToNull(object o)
        {
            // Compares by reference against the single DBNull.Value instance.
            if (o == DBNull.Value)
                return null;
            else
                return o;
        }

        /// <summary>
        /// Return admin count in current database
        /// </summary>
        public static int AdminCount(SqlConnection con)
        {
            // COUNT(*) comes back as int, so the cast succeeds. Each matching role-person row is
            // counted, so a person holding two matching roles counts twice.
            return new SqlCommand(@"
                SELECT COUNT(*) 
                FROM  tRolePerson
                    INNER JOIN tRole ON liRolePersonRoleId = iRoleId
                WHERE RoleBehaviorId=3", con).ExecuteScalar() as int? ?? 0;
        }

        /// <summary>
        /// Return Web application URL from WebAppURL property
        /// </summary>
        public static string GetWebAppUrl(SqlConnection connection, SqlTransaction transaction)
        {
            // A missing row, DBNull and empty text all give null.
            using (SqlCommand cmd = new SqlCommand("select sPropertyValue from tProperty WHERE sProperty = 'WebAppURL' ", connection, transaction))
            {
                string result = cmd.ExecuteScalar() as string;
                return String.IsNullOrEmpty(result) ? null : result;
            }
        }

        /// <summary>
        /// Return Property value of given name
        /// </summary>
        public static string GetStringPropertyValue(string propertyName, SqlConnection connection, SqlTransaction transaction)
        {
            // Applies the same empty-to-null rule as GetWebAppUrl, with the property name passed
            // as a parameter rather than written into the query.
            using (SqlCommand cmd = new SqlCommand("select sPropertyValue from tProperty WHERE sProperty = @propertyName ", connection, transaction))
            {
                cmd.Parameters.Add(new SqlParameter("@propertyName", propertyName));
                string result = cmd.ExecuteScalar() as string;
                return String.IsNullOrEmpty(result) ? null : result;
            }
        }

        /// <summary>
        /// Return Property value of given name
        /// </summary>
        public static int? GetIntPropertyValue(string propertyName, SqlConnection connection, SqlTransaction transaction)
        {
            using (SqlCommand cmd = new SqlCommand("select iPropertyValue from tProperty WHERE sProperty = @propertyName ", connection, transaction))
            {
                cmd.Parameters.Add(new SqlParameter("@propertyName", propertyName));
                // The as-cast yields null for a missing row, for DBNull, or for a value whose type
                // is not int; GetBoolPropertyValue below behaves the same way for bool.
                return cmd.ExecuteScalar() as int?;
            }
        }

        /// <summary>
        /// Return Property value of given name
        /// </summary>
        public static bool? GetBoolPropertyValue(string propertyName, SqlConnection connection, SqlTransaction transaction)
        {
            using (SqlCommand cmd = new SqlCommand("select bPropertyValue from tProperty WHERE sProperty = @propertyName ", connection, transaction))
            {
                cmd.Parameters.Add(new SqlParameter("@propertyName", propertyName));
                return cmd.ExecuteScalar() as bool?;
            }
        }
    }
}
