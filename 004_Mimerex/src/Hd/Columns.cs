/*
 * Reads and writes single column values of helpdesk tickets, persons, roles and their
 * custom-column tables, passing every value in or out as a string. Writes first check the column
 * against a fixed list or against the tColumn registry joined to INFORMATION_SCHEMA.COLUMNS.
 * ConvertFromString then turns the string into a typed value, and WriteValue binds that value as a
 * parameter of an UPDATE. Reads get the column's SQL type from GetColumnType or the same registry,
 * fetch the value and hand it to FormatDBResultToString, whose formats (invariant floats,
 * yyyy-MM-dd HH:mm dates, True/False bits) are ones the write path parses again. Role columns go
 * through reflection on a tRole object from Role.GetById instead of SQL, and the two
 * ForeignKeyInfo readers return display values from joined tables by alias.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using System.Globalization;
using System.Reflection;
using Mimerex.Helpdesk;
using Mimerex.Hd;

namespace Mimerex.Hd
{
    /// <summary>
    /// Holds no state. Each method that takes a SqlConnection creates and disposes its own commands
    /// on it, so the caller must open the connection first and remains its owner.
    /// </summary>
    public static class Columns
    {
        /// <summary>
        /// Writes one of a fixed set of ticket columns and stores null as SQL NULL. The value is
        /// not converted or length-checked here, so the database's own conversion rules decide what
        /// fits.
        /// </summary>
        public static void Write_tHdTicket(SqlConnection con, int TicketId, string column, string value)
        {
            // This check runs first because an UPDATE for a missing id would simply affect zero
            // rows without raising an error.
            if (!HdTicket.IsExistingTicket(con, TicketId))
                throw new InvalidOperationException("Ticket must exist.");

            using (SqlCommand com = new SqlCommand())
            {
                //An attacker can use sql injection by taking control of the column parameter
                //To prevent this, column can only be equal to one of the cases in the switch statement
                //It also prevents editing of operator controlled columns
                switch (column)
                {
                    case ("mHdTicketNotice"):
                    case ("sHdTicketGroup"):
                    case ("sHdTicketDeviceCode"):
                    case ("sHdTicketUserPhone"):
                    case ("mHdTicketUserContact"):
                    case ("sHdTicketUserMobile"):
                    case ("sHdTicketUserOffice"):
                    case ("sHdTicketUserDepartment"):
                    case ("sHdTicketUserWorkPosition"):
                    case ("sHdTicketUserCompany"):
                        // Only the names listed above reach the UPDATE. The string switch compares
                        // ordinally, so the same name in different casing also goes to the default
                        // branch and throws.
                        break;
                    default:
                        throw new InvalidOperationException("Unrecognized or forbidden column.");

                }
                com.Connection = con;
                // Only the column name is spliced into the text; the new value and the ticket id
                // are bound as parameters.
                com.CommandText = "UPDATE tHdTicket SET " + column + " = @Value WHERE iHdTicketId = @TicketId";
                com.Parameters.AddWithValue("@TicketId", TicketId);
                // The value parameter is typed NVarChar up front, so it is sent the same way
                // whether it holds text or DBNull, and SQL Server converts it to the column's type
                // on assignment.
                var p = com.Parameters.Add("@Value", System.Data.SqlDbType.NVarChar);
                if (value != null)
                    p.Value = value;
                else
                    p.Value = DBNull.Value;
                com.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Confirms the ticket exists, then leaves registry validation, type conversion and the
        /// UPDATE keyed on tHdTicketCust.liHdTicketId to CheckAndWriteValue.
        /// </summary>
        public static void Write_tHdTicketCust(SqlConnection con, int ticketId, string column, string value)
        {
            if (!HdTicket.IsExistingTicket(con, ticketId))
                throw new InvalidOperationException("Ticket must exist.");

            CheckAndWriteValue(con, ticketId, "tHdTicketCust", "liHdTicketId", column, value);
        }

        /// <summary>
        /// Writes only when the column has a non-removed registration in tColumn for this table.
        /// The metadata row supplies the column id, SQL type, maximum length, list flag and
        /// nullability that ConvertFromString needs.
        /// </summary>
        private static void CheckAndWriteValue(SqlConnection con, int entityId, string table, string keyColumn, string column, string value)
        {
            using (SqlCommand colInfoCom = new SqlCommand(
                @"
                SELECT TOP 1
                    C.iColumnId,
                    Info.DATA_TYPE AS sType,
                    ISNULL(Info.CHARACTER_MAXIMUM_LENGTH, -1) AS nLength,
                    C.bUseColumnValue,
                    Nullable = CAST(CASE WHEN Info.IS_NULLABLE = 'YES' THEN 1 ELSE 0 END AS BIT)
                FROM tColumn C
                INNER JOIN INFORMATION_SCHEMA.COLUMNS Info ON
                    Info.TABLE_NAME = C.sTable
                    AND Info.COLUMN_NAME = C.sColumn
                WHERE C.sTable = @TableName AND C.sColumn = @ColumnName AND C.Removed IS NULL", con))
            {
                // Table and column names are bound as data in this lookup, so an unregistered or
                // misspelled name simply yields no row.
                colInfoCom.Parameters.AddWithValue("@TableName", table);
                colInfoCom.Parameters.AddWithValue("@ColumnName", column);
                using (SqlDataReader reader = colInfoCom.ExecuteReader())
                {
                    // No row means one of three things: the column is not registered, it is marked
                    // removed, or it no longer exists in the physical table. The inner join drops
                    // it in each of these cases.
                    if (!reader.Read())
                        throw new InvalidOperationException("Unrecognized or forbidden column.");

                    int columnId = (int)reader["iColumnId"];
                    string colType = (string)reader["sType"];
                    // nLength is -1 both for nvarchar(max) and for non-character types. SQL Server
                    // reports -1 for max types and NULL for non-character ones, and ISNULL maps
                    // that NULL to -1.
                    int length = (int)reader["nLength"];
                    bool useColumnValue = (bool)reader["bUseColumnValue"];
                    bool nullableColumn = (bool)reader["Nullable"];

                    // WriteValue runs while this reader is still open on the same connection. The
                    // connection must therefore allow multiple active result sets for the list
                    // lookup and the UPDATE to execute.
                    WriteValue(con, entityId, table, keyColumn, column, value, columnId, colType, length, nullableColumn, useColumnValue);
                }
            }
        }
        /// <summary>
        /// The string is converted first, so a conversion error aborts before any UPDATE runs.
        /// Table, key column and column are spliced in as names, taken from the calling methods
        /// after their checks.
        /// </summary>
        private static void WriteValue(SqlConnection con, int entityId, string table, string keyColumn, string column, string value, int columnId, string columnType, int length, bool nullableColumn, bool useColumnValue)
        {
            object valueToWrite = ConvertFromString(con, entityId, value, columnId, columnType, length, nullableColumn, useColumnValue);

            using (SqlCommand com = new SqlCommand())
            {
                com.Connection = con;
                // The parameter is named @TicketId for every table but carries whatever entity id
                // was passed, such as a person id for tPerson and tPersonCust. A missing row makes
                // the UPDATE affect nothing without an error.
                com.CommandText = "UPDATE " + table + " SET " + column + " = @Value WHERE " + keyColumn + " = @TicketId";
                com.Parameters.AddWithValue("@TicketId", entityId);
                // AddWithValue infers the SQL type from the converted object: int, bool, double,
                // string, DateTime or DBNull.
                com.Parameters.AddWithValue("@Value", valueToWrite);
                com.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Null is accepted only for nullable columns and becomes DBNull. Any SQL type other than
        /// int, bit, float, nvarchar or datetime is rejected, so for example varchar, decimal or
        /// date columns cannot be written through here.
        /// </summary>
        private static object ConvertFromString(SqlConnection con, int entityId, string value, int columnId, string columnType, int length, bool nullableColumn, bool useColumnValue)
        {
            if (value is null)
            {
                if (!nullableColumn)
                    throw new InvalidOperationException("Value for this column can not be null.");

                return DBNull.Value;
            }

            object valueToWrite;
            // DATA_TYPE is lowered so that differently cased type names still match these cases.
            switch (columnType.ToLower())
            {
                case "int":
                    // List columns store the id of an allowed value rather than a number. The id
                    // is resolved from the given string for this column and entity, and a result
                    // of 0 is treated as not allowed.
                    if (useColumnValue)
                    {
                        int columnValueId = Helpdesk.CustomColumn.FindColumnValueId(con, null, columnId, entityId, value);
                        if (columnValueId == 0)
                            throw new InvalidOperationException("Value is not in list of allowed column values.");

                        valueToWrite = columnValueId;
                    }
                    else
                    {
                        // Non-numeric text throws FormatException and a number outside the int
                        // range throws OverflowException; neither is turned into
                        // InvalidOperationException.
                        valueToWrite = Convert.ToInt32(value);
                    }
                    break;
                case "bit":
                    // "0" and "1" are mapped here because Convert.ToBoolean accepts only
                    // "True"/"False" text in any casing, which is what FormatDBResultToString
                    // produces. Any other text, for example "yes", throws FormatException.
                    switch (value)
                    {
                        case "0":
                            valueToWrite = false;
                            break;
                        case "1":
                            valueToWrite = true;
                            break;
                        default:
                            valueToWrite = Convert.ToBoolean(value);
                            break;
                    }
                    break;
                case "float":
                    // The invariant culture makes "1.5" mean one and a half whatever the process
                    // culture is, matching the text FormatDBResultToString writes for float.
                    valueToWrite = double.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case "nvarchar":
                    // Text longer than the column is cut, not rejected: with length 10, a
                    // 12-character value keeps its first 10 characters, and -1 (nvarchar(max))
                    // never truncates.
                    if (length != -1 && value.Length > length)
                        valueToWrite = value.Substring(0, length);
                    else
                        valueToWrite = value;
                    break;
                case "datetime":
                    try
                    {
                        // Only minute precision on a 24-hour clock is accepted. Seconds or any
                        // other layout fail, and the FormatException is rethrown with the expected
                        // format in the message.
                        valueToWrite = DateTime.ParseExact(value, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                    }
                    catch (FormatException)
                    {
                        throw new InvalidOperationException("Only format YYYY-MM-DD HH:MM allowed for datetime column.");
                    }
                    break;
                default:
                    throw new InvalidOperationException("Unexpected type of custom column.");
            }

            return valueToWrite;
        }

        /// <summary>
        /// Takes the column's SQL type, length and nullability from INFORMATION_SCHEMA and adds
        /// extra checks for delegate and manager changes before using the shared WriteValue path.
        /// </summary>
        public static void Write_tPerson(SqlConnection con, int personId, string column, string value)
        {
            switch (column)
            {
                case ("sPerson"):

                case ("sPersonLogin"):
                case ("sPersonAdGuid"):
                case ("sPersonEmail"):
                case ("sPersonPhone"):
                case ("sPersonMobile"):
                case ("sPersonOffice"):
                case ("sPersonDepartment"):
                case ("sPersonWorkPosition"):
                case ("bHidden"):
                case ("sPersonPswd"):
                case ("bPersonShared"):
                case ("bPersonAccountDisabled"):
                case ("mPersonContact"):
                case ("sPersonCalendarWebDAVUri"):
                case ("sPersonUrgentEmail"):
                case ("dPersonRemoved"):
                case ("sPersonCountry"):
                case ("sPersonCountryAbbr"):
                case ("iPersonCountryCode"):
                case ("sPersonCity"):
                case ("sPersonAdPath"):
                case ("dPersonAdCreated"):
                case ("sPersonSID"):
                case ("liPersonManagerPersonId"):
                case ("sPersonPersonalNumber"):
                case ("liPersonDelegatePersonId"):
                case ("OutOfOfficeSince"):
                case ("iPersonLocaleId"):
                case ("sPersonAdName"):
                case ("liAccountId"):
                case ("sFirstName"):
                case ("sLastName"):
                case ("sAdDisplayName"):
                case ("TimeZone"):
                case ("Email2"):
                case ("Phone2"):
                case ("OutOfOfficeUntil"):
                case ("ImportAdLastFound"):
                case ("SamAccountName"):

                    break;
                default:
                    // Any name outside the list, or one in different casing, is refused before the
                    // database is touched.
                    throw new InvalidOperationException("Unrecognized or forbidden column.");
            }

            string colType;
            int colMaxLength;
            bool nullableColumn;
            using (SqlCommand colInfoCom = new SqlCommand(
                @"
                SELECT Info.DATA_TYPE AS sType,
                    ISNULL(Info.CHARACTER_MAXIMUM_LENGTH, -1) AS nLength,
                    Nullable = CAST(CASE WHEN Info.IS_NULLABLE = 'YES' THEN 1 ELSE 0 END AS BIT)
                FROM INFORMATION_SCHEMA.COLUMNS Info
                WHERE Info.TABLE_NAME = 'tPerson' AND Info.COLUMN_NAME = @ColumnName", con))
            {
                colInfoCom.Parameters.AddWithValue("@ColumnName", column);
                using (SqlDataReader reader = colInfoCom.ExecuteReader())
                {
                    // A listed name that is not an actual column of tPerson still fails here.
                    if (!reader.Read())
                        throw new InvalidOperationException("Unrecognized or forbidden column.");

                    colType = (string)reader["sType"];
                    colMaxLength = (int)reader["nLength"];
                    nullableColumn = (bool)reader["Nullable"];
                }
            }

            // The flag is captured before the write because it also decides whether the stored
            // procedure runs afterwards.
            bool setManager = (column == "liPersonManagerPersonId");

            // int.Parse throws FormatException for a non-numeric id, and a person cannot be their
            // own delegate. A null value clears the delegate without these checks.
            if (column == "liPersonDelegatePersonId" && value != null && personId.CompareTo(int.Parse(value)) == 0)
                throw new InvalidOperationException("Cannot set the same person as a person delegate.");

            if (setManager && value != null)
            {
                if (personId.CompareTo(int.Parse(value)) == 0)
                    throw new InvalidOperationException("Cannot set the same person as a person manager.");
                // Argument order matters: the call asks whether the proposed manager already
                // reports to personId. For example, if person 7's manager is 5, setting 5's
                // manager to 7 returns true and is refused, because it would close a loop.
                if (IsPersonSubordinate(personId, int.Parse(value), con))
                    throw new InvalidOperationException("Cannot set the subordinate person as a person manager.");
            }

            // Passing columnId -1 with useColumnValue false means ConvertFromString never does a
            // list lookup for tPerson; each listed column goes through the plain type conversion.
            WriteValue(con, personId, "tPerson", "iPersonId", column, value, -1, colType, colMaxLength, nullableColumn, false);

            // The stored procedure is called without parameters after each manager write,
            // including one that clears the manager with null, and only after the UPDATE has run.
            if (setManager)
                using (SqlCommand com = new SqlCommand("spUpdatePersonManager", con))
                {
                    com.CommandType = CommandType.StoredProcedure;
                    com.ExecuteNonQuery();
                }
        }

        /// <summary>
        /// Unlike the ticket variant, this makes no existence check on the person. A missing
        /// tPersonCust row makes the UPDATE affect no rows without an error.
        /// </summary>
        public static void Write_tPersonCust(SqlConnection con, int personId, string column, string value)
        {
            CheckAndWriteValue(con, personId, "tPersonCust", "liPersonId", column, value);
        }

        /// <summary>
        /// Works through the object model rather than SQL. A whitelisted name must also be a public
        /// writable property of tRole, whose type decides how SetObjectPropertyValue parses the
        /// string, and Role.Update then saves the whole object.
        /// </summary>
        public static void Write_tRole(int roleId, string column, string value)
        {
            switch (column)
            {
                case ("sRole"):
                case ("sRoleAdGuid"):
                case ("dRoleCreated"):
                case ("sDesc"):
                case ("AdDistributionGroup"):
                case ("AdPath"):
                case ("DistributionEmail"):
                case ("LastImport"):
                case ("AdCreated"):
                    break;
                default:
                    throw new InvalidOperationException("Unrecognized or forbidden column.");
            }

            tRole role = Role.GetById(roleId);
            SetObjectPropertyValue(role, column, value);
            Role.Update(role);
        }

        //Reads value in a ticket column and returns the value as a string.
        public static string Read_tHdTicket(SqlConnection con, int TicketId, string Column)
        {
            if (!HdTicket.IsExistingTicket(con, TicketId))
                throw new InvalidOperationException("Ticket must exist.");

            // GetColumnType throws when Column is not a column of tHdTicket; the type it returns
            // also chooses the output format.
            string Type = GetColumnType(con, "tHdTicket", Column);

            using (SqlCommand test = new SqlCommand("SELECT " + Column + " FROM tHdTicket WHERE iHdTicketId = @TicketId", con))
            {
                test.Parameters.AddWithValue("@TicketId", TicketId);
                // Since the ticket exists, a DBNull here is a stored NULL and comes back as a null
                // string.
                var result = test.ExecuteScalar();
                return FormatDBResultToString(Type, result);
            }
        }

        //Reads value from a custom column and returns the value as a string.
        public static string Read_tHdTicketCust(SqlConnection con, int TicketId, string Column)
        {
            if (!HdTicket.IsExistingTicket(con, TicketId))
                throw new InvalidOperationException("Ticket must exist.");

            // The returned type is discarded. The call only makes an unknown column name throw
            // before the query text is built.
            GetColumnType(con, "tHdTicketCust", Column);

            using (SqlCommand com = new SqlCommand())
            {
                com.Connection = con;
                // The subquery reads registry metadata for the column, and CROSS JOIN attaches it
                // to the ticket's row. A missing registration, a removed column or no
                // tHdTicketCust row for the ticket all give zero rows. For a list column the
                // stored int is an iColumnValueId, and its mColumnValue text is fetched alongside.
                com.CommandText =
                    string.Format(@"
                    SELECT {0} AS ColumnValue, ColumnInfo.bUseColumnValue, ColumnInfo.sType,
                      mColumnValue = CASE WHEN ColumnInfo.bUseColumnValue = 1 AND ColumnInfo.sType = 'int' THEN (SELECT mColumnValue FROM tColumnValue WHERE iColumnValueId = {0}) ELSE NULL END
                    FROM tHdTicketCust
                    CROSS JOIN
                    (
	                    SELECT TOP 1
		                    C.iColumnId,
		                    C.bUseColumnValue,
		                    LOWER(Info.DATA_TYPE) AS sType
	                    FROM tColumn C
	                    JOIN INFORMATION_SCHEMA.COLUMNS Info ON
		                    Info.TABLE_NAME = C.sTable
		                    AND Info.COLUMN_NAME = C.sColumn
	                    WHERE C.sTable = 'tHdTicketCust' AND C.sColumn = '{0}' AND C.Removed IS NULL
                    ) AS ColumnInfo
                    WHERE liHdTicketId = @TicketId", Column);

                com.Parameters.AddWithValue("@TicketId", TicketId);

                using (SqlDataReader reader = com.ExecuteReader())
                {
                    if (!reader.Read())
                        throw new InvalidOperationException("Unrecognized or forbidden column.");

                    // sType is compared with lowercase "int" because the query applies LOWER. A
                    // list value comes back as its text, or as null when the stored id is NULL or
                    // has no tColumnValue row.
                    if (reader["sType"].Equals("int") && (bool)reader["bUseColumnValue"]) // List
                        return FormatDBResultToString("nvarchar", reader["mColumnValue"]);
                    else // All other types
                        return FormatDBResultToString((string)reader["sType"], reader["ColumnValue"]);
                }
            }
        }

        //Reads a value from a section column and returns the value as a string.
        public static string Read_tHdSection(SqlConnection con, int SectionId, string Column)
        {
            // These mailbox columns are refused by name; any other tHdSection column can be read.
            if (Column == "sHdSectionMailboxLogin" || Column == "sHdSectionMailboxPassword" || Column == "bHdSectionImapSsl")
                throw new InvalidOperationException("Forbidden column.");

            string Type = GetColumnType(con, "tHdSection", Column);

            using (SqlCommand test = new SqlCommand("SELECT " + Column + " FROM tHdSection WHERE iHdSectionId = @SectionId", con))
            {
                test.Parameters.AddWithValue("@SectionId", SectionId);
                var result = test.ExecuteScalar();
                // ExecuteScalar returns null only when no row matched, which is how a missing
                // section is told apart from a stored NULL. A stored NULL arrives as DBNull and
                // becomes a null string.
                if (result == null)
                    throw new InvalidOperationException("Section does not exist");
                return FormatDBResultToString(Type, result);
            }
        }

        //Reads a value from a person column and returns the value as a string.
        public static string Read_tPerson(SqlConnection con, int personId, string column, bool checkAllowedColumns = true)
        {
            // Passing false skips this block list and lets the caller read these four columns.
            if (checkAllowedColumns)
                if (column == "sPersonPswd" || column == "PersonPortrait" || column == "PersonPortraitHash" || column == "WebAppLoginGUID")
                    throw new InvalidOperationException("Forbidden column.");

            string Type = GetColumnType(con, "tPerson", column);

            using (SqlCommand test = new SqlCommand("SELECT " + column + " FROM tPerson WHERE iPersonId = @PersonId", con))
            {
                test.Parameters.AddWithValue("@PersonId", personId);
                var result = test.ExecuteScalar();
                // Null means no tPerson row; a stored NULL comes back as DBNull instead.
                if (result == null)
                    throw new InvalidOperationException("Person does not exist");
                return FormatDBResultToString(Type, result);
            }
        }

        //Reads a value from a custom column and returns the value as a string.
        public static string Read_tPersonCust(SqlConnection con, int personId, string column)
        {
            // Called only so that a name that is not a tPersonCust column throws; the type itself
            // is not used.
            GetColumnType(con, "tPersonCust", column);

            using (SqlCommand com = new SqlCommand())
            {
                com.Connection = con;
                // Same query shape as Read_tHdTicketCust, keyed on liPersonId. No row for the
                // person, or an unregistered or removed column, ends in the exception below.
                com.CommandText =
                    string.Format(@"
                    SELECT {0} AS ColumnValue, ColumnInfo.bUseColumnValue, ColumnInfo.sType,
                      mColumnValue = CASE WHEN ColumnInfo.bUseColumnValue = 1 AND ColumnInfo.sType = 'int' THEN (SELECT mColumnValue FROM tColumnValue WHERE iColumnValueId = {0}) ELSE NULL END
                    FROM tPersonCust
                    CROSS JOIN
                    (
	                    SELECT TOP 1
		                    C.iColumnId,
		                    C.bUseColumnValue,
		                    LOWER(Info.DATA_TYPE) AS sType
	                    FROM tColumn C
	                    JOIN INFORMATION_SCHEMA.COLUMNS Info ON
		                    Info.TABLE_NAME = C.sTable
		                    AND Info.COLUMN_NAME = C.sColumn
	                    WHERE C.sTable = 'tPersonCust' AND C.sColumn = '{0}' AND C.Removed IS NULL
                    ) AS ColumnInfo
                    WHERE liPersonId = @PersonId", column);

                com.Parameters.AddWithValue("@PersonId", personId);

                using (SqlDataReader reader = com.ExecuteReader())
                {
                    if (!reader.Read())
                        throw new InvalidOperationException("Unrecognized or forbidden column.");

                    if (reader["sType"].Equals("int") && (bool)reader["bUseColumnValue"]) // List
                        return FormatDBResultToString("nvarchar", reader["mColumnValue"]);
                    else // All other types
                        return FormatDBResultToString((string)reader["sType"], reader["ColumnValue"]);
                }
            }
        }

        //Reads a value from a role column and returns the value as a string.
        public static string Read_tRole(int roleId, string Column)
        {
            // No allow or block list applies: any public readable property of tRole can be read.
            // Values use their default ToString, so dates and numbers follow the current culture
            // rather than the fixed formats of FormatDBResultToString.
            tRole role = Role.GetById(roleId);
            return GetObjectPropertyValue(role, Column);
        }

        /// <summary>
        /// Produces the text forms that the write path parses: bit becomes "True"/"False", float
        /// uses the invariant culture, and datetime is cut to minutes, dropping seconds. DBNull
        /// becomes null, and any type outside the five listed, such as varchar, throws.
        /// </summary>
        public static string FormatDBResultToString(string type, object value)
        {
            if (value is DBNull)
                return null;

            switch (type.ToLower())
            {
                case ("int"):
                case ("bit"):
                case ("nvarchar"):
                    return value.ToString();
                case ("float"):
                    // SqlClient returns SQL float as double, so the unboxing cast matches that
                    // type.
                    return ((double)value).ToString(CultureInfo.InvariantCulture);
                case ("datetime"):
                    return ((DateTime)value).ToString("yyyy-MM-dd HH:mm");
            }

            throw new InvalidOperationException("Unexpected type of column.");
        }

        //Finds the type of a column.
        public static string GetColumnType(SqlConnection con, string Table, string Column)
        {
            // Returns INFORMATION_SCHEMA's DATA_TYPE (for example "nvarchar" or "datetime"). The
            // match uses table and column name only, with no schema filter, and no row means the
            // column does not exist there.
            using (SqlCommand test = new SqlCommand(
                @"
                    SELECT Info.DATA_TYPE AS sType
                    FROM INFORMATION_SCHEMA.COLUMNS Info
                    WHERE Info.TABLE_NAME = @TableName AND Info.COLUMN_NAME = @ColumnName", con))
            {
                test.Parameters.AddWithValue("@TableName", Table);
                test.Parameters.AddWithValue("@ColumnName", Column);
                var result = test.ExecuteScalar();
                if (result == null)
                    throw new InvalidOperationException("Unrecognized or forbidden column.");
                return (string)result;
            }
        }

        /// <summary>
        /// Returns one display value from the ticket's related rows, chosen by alias: SolverName,
        /// SolverEmail, TicketPriority, SectionName, RoomName, SLAname or FirstActText.
        /// </summary>
        public static string Read_TicketForeignKeyInfo(SqlConnection con, int TicketId, string Column)
        {
            //just incase
            if (!HdTicket.IsExistingTicket(con, TicketId))
                throw new InvalidOperationException("Ticket must exist.");

            // LEFT JOINs keep the ticket row when a reference is empty. The missing field is then
            // DBNull, whose ToString gives an empty string rather than null. TicketPriority is the
            // text of the tColumnValue row that the ticket's Priority id points at.
            using (SqlCommand com = new SqlCommand(
                @"
                    SELECT
                        tPerson.sPerson AS SolverName,
                        tPerson.sPersonEmail AS SolverEmail ,
                        PRI.mColumnValue AS TicketPriority,
                        tHdSection.sHdSection AS SectionName,
                        tRoom.sRoom AS RoomName,
                        tSla.sSla AS SLAname,
                        tAct.mActNotice AS FirstActText
                    FROM tHdTicket T
                        LEFT JOIN tPerson ON tPerson.iPersonId = T.liHdTicketSolverPersonId
                        LEFT JOIN tColumnValue AS PRI ON PRI.iColumnValueId=T.Priority
                        LEFT JOIN tHdSection ON tHdSection.iHdSectionId = T.liHdTicketHdSectionId
                        LEFT JOIN tRoom ON tRoom.iRoomId = T.liHdTicketRoomId
                        LEFT JOIN tSla ON tSla.iSlaId = T.liHdTicketSlaId
                        LEFT JOIN tAct ON tAct.iActId = T.liHdTicketStartingActId
                    WHERE T.iHdTicketId = @TicketId", con))
            {
                com.Parameters.AddWithValue("@TicketId", TicketId);

                using (SqlDataReader reader = com.ExecuteReader())
                {
                    if (!reader.Read())
                        throw new InvalidOperationException("Ticket must exist.");
                    try
                    {
                        // SqlDataReader's indexer throws IndexOutOfRangeException for a name that
                        // is not in the select list, and this is turned into the usual column
                        // error.
                        return reader[Column].ToString();
                    }
                    catch (IndexOutOfRangeException)
                    {
                        throw new InvalidOperationException("Unrecognized or forbidden column.");
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same pattern for a person: AccountName, ManagerName or DelegateName, with
        /// manager and delegate taken from two further joins on tPerson. There is no separate
        /// existence check; a missing person shows up as no row.
        /// </summary>
        public static string Read_PersonForeignKeyInfo(SqlConnection con, int personId, string column)
        {
            using (SqlCommand com = new SqlCommand(
                @"
                    SELECT
	                    A.sAccount AS AccountName,
	                    M.sPerson AS ManagerName,
	                    D.sPerson AS DelegateName
                    FROM tPerson P
                    LEFT JOIN tAccount A ON P.liAccountId = A.iAccountId
                    LEFT JOIN tPerson M ON P.liPersonManagerPersonId = M.iPersonId
                    LEFT JOIN tPerson D ON P.liPersonDelegatePersonId = D.iPersonId
                    WHERE P.iPersonId = @PersonId", con))
            {
                com.Parameters.AddWithValue("@PersonId", personId);

                using (SqlDataReader reader = com.ExecuteReader())
                {
                    if (!reader.Read())
                        throw new InvalidOperationException("Person must exist.");
                    try
                    {
                        return reader[column].ToString();
                    }
                    catch (IndexOutOfRangeException)
                    {
                        throw new InvalidOperationException("Unrecognized or forbidden column.");
                    }
                }
            }
        }

        /// <summary>
        /// Property lookup by name is case-sensitive, and a missing or read-only property throws
        /// the column error. Null is stored directly for nullable value types and strings.
        /// Properties of any other type than string, DateTime, bool, int and double (or their
        /// nullable forms) are left unchanged, without an error.
        /// </summary>
        public static void SetObjectPropertyValue<T>(T obj, string propertyName, string value) where T : class
        {
            PropertyInfo property = obj.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);

            if (property != null && property.CanWrite)
            {
                if ((Nullable.GetUnderlyingType(property.PropertyType) != null) && (value == null))
                {
                    property.SetValue(obj, null);
                }
                else
                {
                    if (property.PropertyType == typeof(string))
                    {
                        property.SetValue(obj, value);
                    }
                    else if (property.PropertyType == typeof(DateTime) || property.PropertyType == typeof(DateTime?))
                    {
                        // Uses the same minute format as the datetime columns, but a
                        // FormatException here is not translated.
                        property.SetValue(obj, DateTime.ParseExact(value, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
                    }
                    else if (property.PropertyType == typeof(bool) || property.PropertyType == typeof(bool?))
                    {
                        // bool.Parse takes only "True"/"False" in any casing, so "1" fails here
                        // even though the SQL bit path accepts it.
                        property.SetValue(obj, bool.Parse(value));
                    }
                    else if (property.PropertyType == typeof(int) || property.PropertyType == typeof(int?))
                    {
                        // A null string for a non-nullable int reaches int.Parse and throws
                        // ArgumentNullException.
                        property.SetValue(obj, int.Parse(value));
                    }
                    else if (property.PropertyType == typeof(double) || property.PropertyType == typeof(double?))
                    {
                        // double.Parse uses the current culture here, unlike the invariant parse
                        // in ConvertFromString, so the decimal separator depends on the process
                        // culture.
                        property.SetValue(obj, double.Parse(value));
                    }
                }
            }
            else
                throw new InvalidOperationException("Unrecognized or forbidden column.");
        }

        /// <summary>
        /// Whether <paramref name="subordinateId"/> reports to <paramref name="managerId"/>, directly
        /// or through a chain of managers (tPerson.liPersonManagerPersonId). A chain that already
        /// loops is followed only as far as the recursion limit allows.
        /// </summary>
        private static bool IsPersonSubordinate(int managerId, int subordinateId, SqlConnection con)
        {
            // Anchor rows are the direct reports of @ManagerId, and each recursive step adds their
            // reports. Leaving out @ManagerId at every level stops the walk at the manager, and
            // Depth < 100 ends other loops before SQL Server's default MAXRECURSION of 100 is
            // reached. For example, if 5 manages 7 and 7 manages 9, the rows are (7,1) and (9,2),
            // so asking about 9 returns true.
            using (SqlCommand com = new SqlCommand(
                @"
                WITH Subordinates (PersonId, Depth) AS
                (
                    SELECT iPersonId, 1 FROM tPerson WHERE liPersonManagerPersonId = @ManagerId AND iPersonId <> @ManagerId
                    UNION ALL
                    SELECT p.iPersonId, s.Depth + 1
                    FROM tPerson p
                        JOIN Subordinates s ON p.liPersonManagerPersonId = s.PersonId
                    WHERE p.iPersonId <> @ManagerId AND s.Depth < 100
                )
                SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM Subordinates WHERE PersonId = @SubordinateId) THEN 1 ELSE 0 END AS BIT)", con))
            {
                com.Parameters.AddWithValue("@ManagerId", managerId);
                com.Parameters.AddWithValue("@SubordinateId", subordinateId);
                return (bool)com.ExecuteScalar();
            }
        }

        /// <summary>
        /// Returns the property's value via its default ToString, or null when the property holds
        /// null. An unknown or write-only property throws the column error.
        /// </summary>
        public static string GetObjectPropertyValue<T>(T obj, string propertyName) where T : class
        {
            PropertyInfo property = obj.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);

            if (property != null && property.CanRead)
            {
                return property.GetValue(obj)?.ToString();
            }
            throw new InvalidOperationException("Unrecognized or forbidden column.");
        }
    }
}
