/*
 * Loads the custom column definitions for one table and ticket type from SQL Server, and looks up
 * stored column values. GetCustomColumns reads each row into a CustomColumn and turns its type
 * text into a CustomColumnType, keeping a length only for nvarchar. Both query methods run on the
 * connection and transaction the caller passes in. CustomTables pairs each custom table name with
 * a localized description, and TableIndex gives the positions of those pairs. CustomColumnType
 * compares by type name alone, ignoring case.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;

namespace Mimerex.Helpdesk
{
    [Serializable]
    public class CustomColumn
    {
        int _id;
        string _table;
        string _column;
        string _title;
        string _description;
        bool _usesValueList;
        bool _isMultiline;
        CustomColumnType _type;

        public int Id { get { return _id; } set { _id = value; } }
        public string Table { get { return _table; } set { _table = value; } }
        public string Column { get { return _column; } set { _column = value; } }
        public string Title { get { return _title; } set { _title = value; } }
        public string Description { get { return _description; } set { _description = value; } }
        public bool UsesValueList { get { return _usesValueList; } set { _usesValueList = value; } }
        public bool IsMultiline { get { return _isMultiline; } set { _isMultiline = value; } }
        public CustomColumnType Type { get { return _type; } set { _type = value; } }

        /// <summary>
        /// Two columns are equal when their non-default ids match, or when both column name and table match, so
        /// an unsaved column with a default id can still match a stored one by name.
        /// </summary>
        public override bool Equals(object obj)
        {
            // The as cast yields null for a null argument or one of another type, and both count
            // as unequal.
            CustomColumn column = obj as CustomColumn;
            if (column == null)
                return false;
            // Id 0 is the default and never matches by id; for example, two unsaved columns with
            // Id 0 fall through to comparing Column and Table.
            if (_id != default(int) && _id == column._id)
                return true;
            if (_column == column._column && _table == column._table)
                return true;
            return false;
        }

        /// <summary>
        /// A constant hash keeps equal columns on equal hashes, because Equals can match on either
        /// the id or the name and no single field covers both.
        /// </summary>
        public override int GetHashCode() => 0;

        public static List<CustomColumn> GetCustomColumns(SqlConnection connection, SqlTransaction transaction, string table, int TicketType)
        {
            List<CustomColumn> columns = new List<CustomColumn>();

            // Returns only the columns linked to the ticket type through TicketTypeColumn, skips
            // rows with Removed set, and orders them by nOrder so the list follows the configured
            // order.
            using (SqlCommand command = new SqlCommand(
                @"
                    SELECT
                        tColumn.iColumnId,
                        tColumn.sColumn,
                        tColumn.sTitle,
                        tColumn.mDescription,
                        tColumn.Type AS sType, 
                        tColumn.MaxLength AS nLength, 
                        tColumn.bUseColumnValue, 
                        tColumn.Multiline,
                        tColumn.nOrder
                    FROM tColumn
                    WHERE tColumn.sTable = @sTable AND tColumn.iColumnId IN (SELECT TicketTypeColumn.ColumnId FROM TicketTypeColumn WHERE TicketTypeColumn.TicketTypeId = @TicketType) AND tColumn.Removed IS NULL
                    ORDER BY tColumn.nOrder",
                connection, transaction))
            {
                // Both values are passed as parameters, so the table and the ticket type never
                // become part of the SQL text.
                command.Parameters.AddWithValue("@sTable", table);
                command.Parameters.AddWithValue("@TicketType", TicketType);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        CustomColumn column = new CustomColumn();
                        // Table is taken from the argument because the query does not select
                        // sTable.
                        column.Table = table;
                        column.Id = Convert.ToInt32(reader["iColumnId"]);
                        column.Column = Convert.ToString(reader["sColumn"]);
                        column.Description = Convert.ToString(reader["mDescription"]);
                        column.Title = Convert.ToString(reader["sTitle"]);
                        column.UsesValueList = Convert.ToBoolean(reader["bUseColumnValue"]);
                        column.IsMultiline = Convert.ToBoolean(reader["Multiline"]);
                        // The type text is trimmed and lowercased first; for example, "NVarChar "
                        // becomes "nvarchar".
                        CustomColumnType columnType = new CustomColumnType(reader["sType"].ToString().Trim().ToLower());
                        // Only nvarchar keeps the stored length, so nLength 100 gives Length 100;
                        // every other type keeps length 0 from the one-argument constructor.
                        if (columnType.Equals(CustomColumnType.NVarchar))
                            columnType.Length = Convert.ToInt32(reader["nLength"]);
                        column.Type = columnType;
                        columns.Add(column);
                    }
                }
            }

            return columns;
        }

        /// <summary>
        /// Each entry is a pair: index 0 holds the table name and index 1 its localized
        /// description.
        /// </summary>
        public static string[][] CustomTables
        {
            get { return _customTables; }
        }

        static string[][] _customTables = new[] { 
            new [] { "tHdTicketCust", Mimerex.Hd.Resources.Localization.DescriptionTicketCust }, 
            new [] { "tPersonCust", Mimerex.Hd.Resources.Localization.DescriptionPersonCust }, 
            new [] { "tAccountCust", Mimerex.Hd.Resources.Localization.DescriptionAccountCust },
            new [] { "tHdSectionCust", Mimerex.Hd.Resources.Localization.DescriptiontSectionCust },
            new [] { "tSlaCust", Mimerex.Hd.Resources.Localization.DescriptiontSlaCust },
            new [] { "LicHistCust", Mimerex.Hd.Resources.Localization.DescriptiontLicCust },
            new [] { "ProductCust", Mimerex.Hd.Resources.Localization.DescriptionProductCust }
        };

        /// <summary>
        /// Each value is a position in CustomTables; for example,
        /// CustomTables[(int)TableIndex.tSlaCust][0] is "tSlaCust".
        /// </summary>
        public enum TableIndex
        {
            tHdTicketCust = 0,
            tPersonCust = 1,
            tAccountCust = 2,
            tHdSectionCust = 3,
            tSlaCust = 4,
            LicHistCust = 5,
            ProductCust = 6
        }

        public static int FindColumnValueId(SqlConnection con, SqlTransaction trans, int ColumnId, int TicketId, string Value)
        {
            // Picks one value row for the column whose text equals Value and which either has no
            // section or has the ticket's section.
            using (SqlCommand com = new SqlCommand(@"
                SELECT TOP 1 iColumnValueId
                FROM tColumnValue
                WHERE liColumnId = @ColumnId AND mColumnValue = @Value
                AND (liHdSectionId IS NULL OR liHdSectionId = (SELECT liHdTicketHdSectionId FROM tHdTicket WHERE iHdTicketId = @TicketId))", con, trans))
            {
                com.Parameters.AddWithValue("@ColumnId", ColumnId);
                com.Parameters.AddWithValue("@Value", Value);
                com.Parameters.AddWithValue("@TicketId", TicketId);
                // ExecuteScalar returns null when no row matches, so the method returns 0 for "not
                // found".
                return (int)(com.ExecuteScalar() ?? 0);
            }
        }

    }

    [Serializable]
    public struct CustomColumnType
    {
        string _type;
        int _length;

        public string Type { get { return _type; } set { _type = value; } }
        public int Length { get { return _length; } set { _length = value; } }

        public CustomColumnType(string type, int length)
        {
            _type = type;
            _length = length;
        }

        /// <summary>
        /// Types built this way get Length 0.
        /// </summary>
        public CustomColumnType(string type) : this(type, 0)
        {
        }

        public override bool Equals(object obj)
        {
            // A null argument, or one that is not a CustomColumnType (including a different boxed
            // struct), is rejected here before the cast.
            if (!GetType().IsInstanceOfType(obj))
                return false;
            CustomColumnType ct = (CustomColumnType)obj;
            // Only the type name is compared, ignoring case and Length, so
            // CustomColumnType("NVARCHAR", 50) equals NVarchar.
            if (String.Compare(_type, ct._type, true) == 0)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return _type.GetHashCode();
        }

        public static readonly CustomColumnType Bit = new CustomColumnType("bit");
        public static readonly CustomColumnType Int = new CustomColumnType("int");
        public static readonly CustomColumnType Float = new CustomColumnType("float");
        /// <summary>
        /// 255 is the preset length for NVarchar, and it does not affect equality.
        /// </summary>
        public static readonly CustomColumnType NVarchar = new CustomColumnType("nvarchar", 255);
        public static readonly CustomColumnType Datetime = new CustomColumnType("datetime");

        /// <summary>
        /// The five predefined types must be declared above this line, because static fields are
        /// initialized in textual order and would otherwise still be default structs here.
        /// </summary>
        public static readonly CustomColumnType[] SupportedTypes = new[] { Bit, Int, Float, NVarchar, Datetime };
    }


}
