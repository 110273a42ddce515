/*
 * Edit model for a custom column definition: it loads a tColumn row, adapts its type and length
 * for the form, validates input and saves it. Saving an existing column copies only its editable
 * fields onto the stored row and may rebuild localized copies of its values. Creating one
 * normalizes type-dependent flags, calls the spCustomColumn_Add stored procedure and then reloads
 * the new id. ExistsColumn, ExistsTitle and GetName serve both validation and naming, and each
 * save clears the table's column caches.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.Common;
using Mimerex.WebApp.Resources;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mimerex.WebApp.Models.CustomItems
{   
    public class CustomItemEditModel : tColumn
    {
        public string SelectedTable { get; set; }

        public override string sTitle { get => base.sTitle; set => base.sTitle = value; }

        public override string sColumn { get => base.sColumn; set => base.sColumn = value; }

        [Display(Name = nameof(Localization.Order2), ResourceType = typeof(Resources.Localization))]
        public override double nOrder { get; set; }

        [Display(Name = nameof(Localization.SourceGroup), ResourceType = typeof(Resources.Localization))]
        public override int? RoleId { get => base.RoleId; set => base.RoleId = value; }

        /// <summary>
        /// A fixed list of seven types with nvarchar preselected; a new list is built on every
        /// read.
        /// </summary>
        public IEnumerable<SelectListItem> DbTypeList
        {
            get
            {
                List<SelectListItem> items = new List<SelectListItem>
                {                    
                    new SelectListItem() { Text = "bit", Value = "bit" },
                    new SelectListItem() { Text = "date", Value = "date" },
                    new SelectListItem() { Text = "datetime", Value = "datetime" },
                    new SelectListItem() { Text = "float", Value = "float" },
                    new SelectListItem() { Text = "int", Value = "int" },
                    new SelectListItem() { Text = "nvarchar", Value = "nvarchar", Selected = true },
                    new SelectListItem() { Text = "user", Value = "user" },
                };

                return items;
            }
        }      

        public IEnumerable<SelectListItem> TableList
        {
            get
            {                
                List<SelectListItem> items = new List<SelectListItem>();

                foreach (var c in CustomTables.KeyMapping)
                {
                    // With no SelectedTable the tHdTicketCust entry is preselected; otherwise the
                    // entry whose key equals SelectedTable is.
                    bool selected = string.IsNullOrEmpty(SelectedTable) ? c.Key == "tHdTicketCust" : c.Key == SelectedTable;
                    items.Add(new SelectListItem() { Text = c.Key, Value = c.Key, Selected = selected });
                }

                return items;
            }
        }

        /// <summary>
        /// Data item type name to be displayed in select box
        /// </summary>
        [Display(Name = nameof(Localization.Type), ResourceType = typeof(Resources.Localization))]
        public virtual string DbTypeName { get; set; }

        /// <summary>
        /// Data item length to be displayed in select box
        /// </summary>
        [Display(Name = nameof(Localization.Length), ResourceType = typeof(Resources.Localization))]
        public virtual int? Length { get; set; }

        public virtual bool MaximumLength { get; set; }

        /// <summary>
        /// Any id below 1, including the default 0, counts as new.
        /// </summary>
        public bool IsNew => iColumnId < 1;

        public CustomItemEditModel()
        {

        }

        public static CustomItemEditModel GetById(int id)
        {
            using (var connectScope = ConnectionScope.Get())
            {
                var conn = connectScope.Connection;
                var model = conn.Query<CustomItemEditModel>("select * from tColumn where iColumnId = @id", new { id = id }, connectScope.Transaction, true).FirstOrDefault();
                model.DbTypeName = model.Type;
                // Maps the stored length to the form: null or -1 means maximum (Length null,
                // MaximumLength true); 0 or another negative gives Length null and MaximumLength
                // false; a positive value such as 50 becomes Length 50.
                int length = model.DbLength ?? -1;
                model.Length = length <= 0 ? null : length;
                model.MaximumLength = length == -1;
                return model;
            }
        }

        /// <summary>
        /// Each failed check adds an error and validation continues, so one field can collect
        /// several messages; checkColName turns on the stricter identifier pattern.
        /// </summary>
        internal void Validate(ModelStateDictionary modelState, bool checkColName = false)
        {
            int iMaxLength = 255;
            int iMaxColumnLength = 128;
            // Name clashes are checked only for new columns, since CreateOrUpdate never copies
            // sColumn onto an existing row.
            if (IsNew && ExistsColumn(sColumn) != 0)
            {
                modelState.AddModelError(nameof(sColumn), Resources.Localization.ColumnExists);
            }

            // An nvarchar needs a length unless the maximum-length option is set.
            if (Length == null && DbTypeName == "nvarchar" && !MaximumLength)
            {
                modelState.AddModelError(nameof(Length), Localization.FillInThisField);
            }

            if (string.IsNullOrEmpty(sColumn))
            {
                modelState.AddModelError(nameof(sColumn), Localization.FillInThisField);
            }

            // The name must start with a letter; with checkColName it may also hold only ASCII
            // letters, digits and underscores, so Col_1 passes while 1Col or Col-1 fail.
            if (string.IsNullOrEmpty(sColumn) || !Char.IsLetter(sColumn.FirstOrDefault())
                || (checkColName && !Regex.Match(sColumn, @"^[a-zA-Z_][a-zA-Z0-9_]*$").Success))
            {
                modelState.AddModelError(nameof(sColumn), Localization.InvalidFormat);
            }

            if (string.IsNullOrEmpty(this.sTitle))
            {
                modelState.AddModelError(nameof(sTitle), Localization.FillInThisField);
            }

            // Runs even for an empty title; ExistsTitle exempts the column's own unchanged title.
            if (ExistsTitle(this.sTitle))
            {
                modelState.AddModelError(nameof(sTitle), Localization.TitleExists);
            }

            if (DbTypeName == "user" && RoleId == null)
            {
                modelState.AddModelError(nameof(RoleId), Localization.FillInThisField);
            }

            if (sTitle != null && sTitle.Length > iMaxLength)
            {
                modelState.AddModelError(nameof(sTitle), string.Format(Localization.StringMaxLength, Localization.CustomItemName, iMaxLength));
            }

            if (sColumn != null && sColumn.Length > iMaxColumnLength)
            {
                modelState.AddModelError(nameof(sColumn), string.Format(Localization.StringMaxLength, Localization.Column, iMaxColumnLength));
            }

            // Precision is checked only for float and only when given; 0 to 14 inclusive is
            // accepted.
            if (DbTypeName == "float" && Precision != null && (Precision < 0 || Precision > 14))
            {
                modelState.AddModelError(nameof(Precision), Localization.DecimalPlacesError);
            }

        }

        public void PrepareNewItem()
        {
            // Defaults for a new column: order one past the highest across all rows of tColumn,
            // and length 256.
            nOrder = getNextOrder();
            Length = 256;
        }

        private double getNextOrder()
        {
            using (var connectScope = ConnectionScope.Get())
            {

                return connectScope.Connection.ExecuteScalar<double>("SELECT ISNULL(MAX(nOrder), 0) + 1 FROM tColumn", transaction: connectScope.Transaction);
            }
        }

        public void CreateOrUpdate(bool generateName = false)
        {
            using var connectScope = ConnectionScope.Get();
            // For an existing column the stored row is reloaded and only the fields listed here
            // are copied onto it, so table, column name, type, length and Multiline keep their
            // stored values.
            if (iColumnId != 0)
            {
                tColumn t = tColumn.GetById(iColumnId, false);
                // Compared before Localize is overwritten so that the change is still visible.
                bool localeChange = t.Localize != Localize;
                t.bUseColumnValue = bUseColumnValue;
                t.Localize = Localize;
                t.mDescription = mDescription;
                t.nOrder = nOrder;
                t.sTitle = sTitle;
                t.RoleId = RoleId;
                t.Precision = Precision;
                t.IncludeInIntegrations = IncludeInIntegrations;
                connectScope.Connection.Update(t, connectScope.Transaction);

                if (localeChange)
                {                    
                    // Rebuilds ColumnValueLoc for this column: when it is localized, each value
                    // gets one row per locale, using the tLocalization text if present and the
                    // base text otherwise, and rows no longer produced are deleted. It runs in the
                    // same transaction as the update, so when localization was just turned off the
                    // source is empty and every row of this column is removed.
                    string sQuery = @"
MERGE ColumnValueLoc AS t
USING
(
    SELECT
        cv.iColumnValueId AS ColumnValueId,
        cv.liColumnId AS ColumnId,
        loc.iLocaleId AS LocaleId,
        ISNULL(l1.mLocalization, cv.mColumnValue) AS ColumnValue,
        ISNULL(l2.mLocalization, cv.ColumnValueShort) AS ColumnValueShort
    FROM tColumnValue AS cv
    INNER JOIN tColumn c ON c.iColumnId = cv.liColumnId AND c.Localize = 1
    CROSS JOIN tLocale AS loc
    LEFT JOIN tLocalization AS l1 ON l1.sTable = 'tColumnValue' AND l1.sAttribute = 'mColumnValue' AND l1.iRecordId = cv.iColumnValueId AND l1.iLocaleId = loc.iLocaleId
    LEFT JOIN tLocalization AS l2 ON l2.sTable = 'tColumnValue' AND l2.sAttribute = 'ColumnValueShort' AND l2.iRecordId = cv.iColumnValueId AND l2.iLocaleId = loc.iLocaleId
    WHERE cv.liColumnId = @iColumnId
) AS s
ON s.ColumnId = t.ColumnId AND s.ColumnValueId = t.ColumnValueId AND s.LocaleId = t.LocaleId
WHEN MATCHED THEN UPDATE SET ColumnValue = s.ColumnValue, ColumnValueShort = s.ColumnValueShort
WHEN NOT MATCHED BY target THEN INSERT (ColumnValueId, ColumnId, LocaleId, ColumnValue, ColumnValueShort)
    VALUES (s.ColumnValueId, s.ColumnId, s.LocaleId, s.ColumnValue, s.ColumnValueShort)
WHEN NOT MATCHED BY source AND t.ColumnId = @iColumnId THEN DELETE
;";
                    connectScope.Connection.Query(sQuery, new { iColumnId }, connectScope.Transaction, true);
                }

            }
            else
            {
                // Length goes to the procedure only for nvarchar, as -1 for maximum or the entered
                // value, and precision only for float. Example: nvarchar with Length 100 and no
                // maximum sends 100; int sends null for both.
                int? length = DbTypeName == "nvarchar" ? (MaximumLength ? -1 : Length) : null;
                int? precision = DbTypeName == "float" ? Precision : null;
                // Clears flags the chosen type cannot use before inserting: multiline nvarchar
                // drops localization and the value list, localization survives only for nvarchar
                // and int on tHdTicketCust, and RoleId is cleared for every listed type except
                // user.
                switch (DbTypeName)
                {
                    case "nvarchar":
                        if (Multiline)
                        {
                            Localize = false;
                            bUseColumnValue = false;
                        }
                        if (sTable != "tHdTicketCust")
                        {
                            Localize = false; // Disable localization for other then tHdTicketCust
                        }
                        RoleId = null;
                        break;
                    case "datetime":
                    case "bit":
                    case "float":
                    case "date":
                        Multiline = false;
                        Localize = false;
                        bUseColumnValue = false;
                        RoleId = null;
                        break;
                    case "user":
                        Multiline = false;
                        Localize = false;
                        bUseColumnValue = false;
                        break;
                    case "int":
                        Multiline = false;
                        if (sTable != "tHdTicketCust")
                        {
                            Localize = false; // Disable localization for other then tHdTicketCust
                        }
                        RoleId = null;
                        break;
                    default: break;
                }

                var parameters = new DynamicParameters();
                // With generateName the entered text is converted to a database column name and
                // made unique through GetName; the same name is then used to find the new row.
                string columnName = generateName ? GetName(sColumn) : sColumn;
                parameters.Add("@sTable", sTable, System.Data.DbType.String);
                parameters.Add("@sColumn", columnName, System.Data.DbType.String);
                parameters.Add("@sTitle", sTitle, System.Data.DbType.String);
                parameters.Add("@mDescription", mDescription, System.Data.DbType.String);
                parameters.Add("@nOrder", nOrder, System.Data.DbType.Double);
                parameters.Add("@bUseColumnValue", bUseColumnValue, System.Data.DbType.Boolean);
                parameters.Add("@sType", DbTypeName, System.Data.DbType.String);
                parameters.Add("@nLength", length, System.Data.DbType.Int32);
                parameters.Add("@Multiline", Multiline, System.Data.DbType.Boolean);
                parameters.Add("@Localize", Localize, System.Data.DbType.Boolean);
                parameters.Add("@RoleId", RoleId, System.Data.DbType.Int32);
                parameters.Add("@Precision", precision, System.Data.DbType.Int32);
                parameters.Add("@IncludeInIntegrations", IncludeInIntegrations, System.Data.DbType.Boolean);
                connectScope.Connection.Execute("spCustomColumn_Add", parameters, commandType: CommandType.StoredProcedure);

                // Set IdColumn after new column insert to database
                iColumnId = tColumn.GetByTableName(columnName, sTable).iColumnId;
                // Drops the cache entry keyed by the table and the new column name so the next
                // read loads it again.
                CacheUtil.RemoveItem(tColumn.MakeColumnSchemaCacheId(sTable, columnName));
            }

            // Runs after both updates and inserts so the table's list of custom columns is loaded
            // again.
            CacheUtil.RemoveItem($"CustomColumnsCache:{sTable}");
        }

        /// <summary>
        /// Example: if ExistsColumn finds the converted name and the current tColumn identity is
        /// 41, it returns 42 and the name gets 42 appended; if the name is not found, the converted
        /// name is returned as is.
        /// </summary>
        public string GetName(string name)
        {
            string columnName = name.ToDbColumnName();
            int num = ExistsColumn(columnName);

            if (num == 0) return columnName;
            return $"{columnName}{num}";
        }

        public int ExistsColumn(string columnName) // existuje tento column v DB???
        {
            using (var connectScope = ConnectionScope.Get())
            {
                // Returns 0 when no live column of this table has the name, compared case- and
                // accent-insensitively; otherwise one more than the current tColumn identity,
                // which callers use both as a flag and as a suffix.
                return connectScope.Connection.ExecuteScalar<int>(
                    "SELECT (Select IDENT_CURRENT('tColumn') + 1) FROM tColumn WHERE sColumn = @columnName COLLATE Latin1_General_CI_AI AND sTable = @tableName AND Removed IS NULL",
                    new { columnName, tableName = sTable },
                    transaction: connectScope.Transaction);
            }
        }

        public bool ExistsTitle(string titleItem) // existuje tento title v DB???
        {
            // The stored title of this column is compared with the sTitle property, so keeping an
            // unchanged title never counts as a clash.
            var currentTcolumn = tColumn.GetById(iColumnId, false);
            if (currentTcolumn != null)
            {
                if (currentTcolumn.sTitle == sTitle)
                {
                    return false;
                }
            }

            using (var connectScope = ConnectionScope.Get())
            {
                // Titles are compared case- and accent-sensitively among live columns of the same
                // table, leaving out this column.
                var nCount = connectScope.Connection.ExecuteScalar<int>(
                    "SELECT COUNT(1) FROM tColumn WHERE sTitle = @titleItem COLLATE Latin1_General_CS_AS AND sTable = @tableName AND Removed IS NULL and iColumnId != @columnId",
                    new { titleItem, tableName = sTable, columnId = iColumnId },
                    transaction: connectScope.Transaction);

                if (nCount > 0)
                {
                    return true;
                }
            }

            // A title also counts as taken when the repository reports a matching column in any
            // query view of the table.
            CustomItemRepository customItemRepository = new CustomItemRepository();
            return customItemRepository.ExistsColumnInAnyQueryView(sTable, sTitle);
        }
    }
}
