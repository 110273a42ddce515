/*
 * Exports stored translations of selected database text columns to an Excel XML spreadsheet
 * (SpreadsheetML) and imports an edited copy back into tLocalization. Export reads the source
 * value of every record selected by a static list of table columns, attaches the existing
 * translations by AttributeKey, and writes one row per record with a status cell and a text cell
 * for each enabled locale. Import re-reads the same source values and maps sheet columns to locale
 * ids from the header row. For rows whose value column still matches the current source, it queues
 * delete, update or insert commands into one DbCommandList. The commands run together at the end,
 * and two stored procedures and cache removals follow when that run reports true.
 */
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Dapper;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;

namespace Mimerex.WebApp.Models.Settings
{
    /// <summary>
    /// Holds only static members; its state lives in the two static lists below and in the database
    /// tables it queries.
    /// </summary>
    public class ImportExportLanguagesModel
    {
        /// <summary>
        /// Entries are "table.column" pairs whose tLocalization rows the export query leaves out.
        /// ExcludeListString joins them into one comma-separated string.
        /// </summary>
        static string[] ExcludeList = new string[]{
            "tHdSection.sHdSection"
        };

        //Parameters to export and import, with 3 options:
        //1 - (table name and column to import and export).(Key column which uniquely identify each record of that table) 
        //2 - (table name and column to import and export).(Key column which uniquely identify each record of that table). (Condition when exporting. Note: note that it cannot have 2 records with the same Key!), 
        //3 - (table name and column to import and export).(Key column which uniquely identify each record of that table). (Condition when exporting. Note: note that it cannot have 2 records with the same Key!), (Alias table.column for the inner join when exporting)
        static List<ExportItem> ExportList = new List<ExportItem>{
            new ExportItem ("tHdSection.sHdSectionShort", "iHdSectionId", "WHERE dHdSectionRemoved IS NULL"),
            new ExportItem ("tHdSection.DescriptionHtml", "iHdSectionId", "WHERE dHdSectionRemoved IS NULL"),
            new ExportItem ("tHdSection.DescriptionFieldName", "iHdSectionId", "WHERE dHdSectionRemoved IS NULL"),
            new ExportItem ("tHdSection.ObjectsFieldName", "iHdSectionId", "WHERE dHdSectionRemoved IS NULL"),
            new ExportItem ("tHdSection.Keywords", "iHdSectionId", "WHERE dHdSectionRemoved IS NULL"),
            new ExportItem ("TicketType.TicketType", "id"),
            new ExportItem ("TicketState.TicketState", "id", "WHERE Removed IS NULL"),
            new ExportItem ("TicketState.Description", "id", "WHERE Removed IS NULL"),
            new ExportItem ("TicketState.CustomMessageForApproverTemplate", "id", "WHERE Removed IS NULL"),
            new ExportItem ("TicketState.CustomNotificationForRequesterTemplate", "id", "WHERE Removed IS NULL"),
            new ExportItem ("TicketState.SolverInstructions", "id", "WHERE Removed IS NULL"),
            new ExportItem ("tSla.sSla", "iSlaId", "WHERE dSlaRemoved IS NULL"),
            new ExportItem ("tSla.mSlaDesc", "iSlaId", "WHERE dSlaRemoved IS NULL"),
            new ExportItem ("tEmailTemplate.mSubject", "id", "WHERE liHdSectionId IS NOT NULL AND ISNULL(mSubject,'') != '' OR TransferConfirmAlertRuleId IS NOT NULL"),
            new ExportItem ("tEmailTemplate.mTextBody", "id", "WHERE liHdSectionId IS NOT NULL AND ISNULL(mTextBody,'') != '' OR TransferConfirmAlertRuleId IS NOT NULL"),
            new ExportItem ("tColumn.sTitle", "iColumnId", "WHERE sTable = 'tHdTicketCust' AND Removed IS NULL"),
            new ExportItem ("tColumn.mDescription", "iColumnId", "WHERE sTable = 'tHdTicketCust' AND Removed IS NULL"),
            new ExportItem ("tColumnValue.ColumnValueShort", "iColumnValueId", "WHERE liColumnId IN (SELECT iColumnId FROM tColumn WHERE sTable = 'tHdTicketCust' AND Removed IS NULL AND Localize = 1)"),
            new ExportItem ("tColumnValue.ColumnValueShort", "iColumnValueId", "WHERE liColumnId IN (SELECT iColumnId FROM tColumn WHERE sTable = 'tHdTicket' AND sColumn = N'Priority')"),
            new ExportItem ("tString.mString", "iStringId", "WHERE iStringId IN (44, 45, 50, 57, 58, 65, 66, 67, 68, 72, 76, 77, 78, 79)"),
            new ExportItem ("tHdTicketApprovalItemResult.sHdTicketApprovalItemResult", "iHdTicketApprovalItemResultId"),
            new ExportItem ("TicketRelationType.BeginName", "id"),
            new ExportItem ("TicketRelationType.EndName", "id"),
            new ExportItem ("tProperty.sPropertyValue", "id", "WHERE sProperty='AM.MyDocumentsWorkflowText'"),
            new ExportItem ("tblKind.txtName", "intKindId"),
            new ExportItem ("tblDict.txtText", "lintClassId", "WHERE lintClassId IS NOT NULL", "tblClass.ClassName"),
            new ExportItem ("TicketAlertSeverity.TicketAlertSeverity", "id"),
            new ExportItem ("TicketAlertType.MsgTemplateNoParams", "id"),
            new ExportItem ("TicketAlertType.MsgTemplateParam1", "id"),
            new ExportItem ("NewTicketFormSection.Name", "id"),
            new ExportItem ("NewTicketFormTextBlock.TextHtml", "id"),
            new ExportItem ("AssetAssignmentSettings.ReceptionConfirmationSubject", "id"),
            new ExportItem ("AssetAssignmentSettings.ReceptionConfirmationText", "id"),
            new ExportItem ("AssetAssignmentSettings.NotificationOfReturnedAssetSubject", "id"),
            new ExportItem ("AssetAssignmentSettings.NotificationOfReturnedAssetText", "id"),
            new ExportItem ("AssetCheckSettings.ConfirmationNotificationSubject", "id"),
            new ExportItem ("AssetCheckSettings.ConfirmationNotificationText", "id"),
            new ExportItem ("TicketStatusTransitionFormSection.Name", "Id"),
            new ExportItem ("TicketStatusTransitionFormTextBlock.TextHtml", "Id"),
        };
        /// <summary>
        /// Joins ExcludeList with ", " between entries, e.g. two entries "a.b" and "c.d" give "a.b,
        /// c.d"; an empty list gives an empty string.
        /// </summary>
        static string ExcludeListString
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (var value in ExcludeList)
                {
                    sb.AppendFormat(sb.Length == 0 ? "{0}" : ", {0}", value);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Reads one source column for every row that condition selects, returning the key column
        /// as iRecordId and the text column as sValue. sTable and sAttribute come from the alias
        /// parameters, not from the queried names. table, attribute, idfield and condition are
        /// formatted into the SQL text, so they must be valid SQL fragments; only the alias names
        /// and order are sent as parameters.
        /// </summary>
        public static List<ExportLocaleModel> GetObjectAttributes(string table, string attribute, int order, string idfield, string condition, string aliasTable, string aliasAttribute)
        {
            List<ExportLocaleModel> attributes = new();

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // Import passes -1 and gets sorted rows without an iOrder column. Export passes
                // the 1-based position of the item in ExportList, which every returned row carries
                // as a constant iOrder.
                if (order == -1)
                {
                    attributes = scope.Connection.Query<ExportLocaleModel>(String.Format(@"SELECT 
                                    @sTable sTable,
                                    {0} iRecordId,
                                    @sAttribute sAttribute,
                                    {1} sValue
                                FROM {2}
                                {3}
                                ORDER BY sTable, iRecordId, sAttribute", idfield, attribute, table, condition), new { sTable = aliasTable, sAttribute = aliasAttribute }, scope.Transaction).ToList();
                }
                else
                {
                    attributes = scope.Connection.Query<ExportLocaleModel>(String.Format(@"SELECT 
                        @sTable sTable,
                        {0} iRecordId,
                        @sAttribute sAttribute,
                        {1} sValue,
                        @iorder iOrder
                    FROM {2}
                    {3}", idfield, attribute, table, condition), new { sTable = aliasTable, sAttribute = aliasAttribute, iorder = order }, scope.Transaction).ToList();
                }
            }
            return attributes;
        }

        /// <summary>
        /// Loads every tLocalization row for every locale without filtering; Import keys them by
        /// RowKey to choose between insert, update and delete.
        /// </summary>
        public static List<LocaleChildModel> GetLocalization()
        {
            List<LocaleChildModel> localization = new();

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                localization = scope.Connection.Query<LocaleChildModel>(@"SELECT
iLocalizationId,
                        iRecordId,
                        sTable,
                        sAttribute,
                        iLocaleId,
                        NeedsUpdate, 
                        mLocalization
                    FROM tLocalization", new { }, scope.Transaction).ToList();
            }

            return localization;
        }

        /// <summary>
        /// Runs all queued statements through Dapper on the scope's connection and transaction.
        /// Only when the command list's Execute returns true are the two stored procedures run and
        /// the custom-column cache entries for the eight listed tables removed.
        /// </summary>
        private static void Execute(DbCommandList commands)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                if (commands.Execute((sql, parameters) => scope.Connection.Query<int>(sql, parameters, scope.Transaction)))
                {
                    scope.Connection.Query<int>("EXEC spHdSection_UpdateName NULL", new { }, scope.Transaction);
                    scope.Connection.Query<int>("EXEC spUpdateColumnValuePath NULL", new { }, scope.Transaction);

                    string[] cacheNames = { "tHdTicketCust", "tHdSectionCust", "tPersonCust", "tAccountCust", "tSlaCust", "LicHistCust", "ProductCust", "TicketStateCust" };
                    foreach (string cacheName in cacheNames)
                    {
                        // Keys are "CustomColumnsCache:" plus the table name, e.g.
                        // "CustomColumnsCache:tSlaCust".
                        CacheUtil.RemoveItem("CustomColumnsCache:" + cacheName);
                    }
                }
            }
        }

        /// <summary>
        /// Queues at most one statement for an imported cell by comparing it with the tLocalization
        /// row stored under its RowKey. Empty new text deletes an existing row, different text
        /// updates it and clears NeedsUpdate, and non-empty text with no existing row is inserted
        /// with NeedsUpdate 0. Unchanged text, or empty text with no row, queues nothing. Rows
        /// IsSystemRow reports are never deleted or updated, though they can still be inserted.
        /// </summary>
        private static void AddLocalizationCommands(DbCommandList commands, Dictionary<string, LocaleChildModel> rows, ImportLocaleModel local)
        {
            // TryGetValue leaves row null when no tLocalization entry has this RowKey.
            rows.TryGetValue(local.RowKey, out var row);
            if (row != null)
            {
                // IsSystemRow opens a scope and may query the database, and it is evaluated again
                // in the next branch when this test fails.
                if (String.IsNullOrEmpty(local.mLocalization) && !IsSystemRow(local))
                {
                    //Delete
                    commands.AddSql(String.Format("DELETE FROM tLocalization WHERE iLocalizationId = {0}; ", row.iLocalizationId));
                }
                else if (row.mLocalization != local.mLocalization && !IsSystemRow(local))
                {
                    //Update
                    string parameterName = commands.AddParameter(local.mLocalization);
                    // The text goes through a parameter while the numeric iLocalizationId is
                    // formatted into the SQL directly.
                    commands.AddSql(String.Format("UPDATE tLocalization SET mLocalization = {0}, NeedsUpdate = 0 WHERE iLocalizationId = {1}; ", parameterName, row.iLocalizationId));
                }
            }
            else if (!String.IsNullOrEmpty(local.mLocalization))
            {
                //Insert
                string sTableParameterName = commands.AddParameter(local.sTable);
                string sAttributeParameterName = commands.AddParameter(local.sAttribute);
                string mLocalizationParameterName = commands.AddParameter(local.mLocalization);
                // The three strings are passed as parameters named by AddParameter; iRecordId and
                // iLocaleId are ints written into the SQL text.
                commands.AddSql(String.Format("INSERT INTO tLocalization (sTable, sAttribute, iRecordId, iLocaleId, mLocalization, NeedsUpdate) VALUES ({0}, {1}, {2}, {3}, {4}, 0); ", sTableParameterName, sAttributeParameterName, local.iRecordId, local.iLocaleId, mLocalizationParameterName));
            }
        }

        /// <summary>
        /// Same columns as GetLocalization but filtered in SQL: iLocaleId must be in localesString,
        /// and "sTable.sAttribute" must not be in excludeListString. tfSplitString splits both on
        /// ','.
        /// </summary>
        public static List<LocaleChildModel> GetLocalizationWithParameters(string localesString, string excludeListString)
        {
            List<LocaleChildModel> localization = new();

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                localization = scope.Connection.Query<LocaleChildModel>(@"SELECT
iLocalizationId,
                        iRecordId,
                        sTable,
                        sAttribute,
                        iLocaleId,
                        NeedsUpdate, 
                        mLocalization
                    FROM tLocalization
                    WHERE 
                        iLocaleId IN (SELECT * FROM tfSplitString (@set, ','))
                        AND sTable + '.' + sAttribute NOT IN (SELECT * FROM tfSplitString(@exclude, ','))"
                    , new { set = localesString, exclude = excludeListString }, scope.Transaction).ToList();
            }

            return localization;
        }

        /// <summary>
        /// Reports a row as system-owned only for the six locales IsSystemLanguage accepts. A
        /// tColumnValue row counts when its value belongs to the tHdTicket columns Impact, Urgency
        /// or one of the four Feedback columns. A tColumn row counts when that column is on
        /// tHdTicket. Other tables, other locales and unmatched records give false.
        /// </summary>
        public static bool IsSystemRow(ImportLocaleModel row)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                if (row.sTable == "tColumnValue" && IsSystemLanguage(row.iLocaleId))
                {
                    var count = scope.Connection.Query<int>(@"select 1 as result 
                    from tColumnValue cv 
                    where cv.iColumnValueId = @recordId 
                    and cv.liColumnId in (
                        select iColumnId 
                        from tColumn 
                        where sTable = 'tHdTicket' 
                        and (
                            sColumn = 'Impact'
                            or sColumn = 'Urgency'
                            or sColumn = 'FeedbackGeneral'
                            or sColumn = 'FeedbackSolveSpeed'
                            or sColumn = 'FeedbackProfessionality'
                            or sColumn = 'FeedbackExpertise'
                        ))", new { recordId = row.iRecordId }, scope.Transaction).SingleOrDefault();

                    // SingleOrDefault yields 0 when the query returns no row, so only a match
                    // gives 1.
                    return count == 1;
                }
                else if (row.sTable == "tColumn" && IsSystemLanguage(row.iLocaleId))
                {
                    var columnId = scope.Connection.Query<int?>(@"select iColumnId 
                    from tColumn 
                    where sTable = 'tHdTicket' and iColumnId = @recordId", new { recordId = row.iRecordId }, scope.Transaction).SingleOrDefault();

                    // A missing column gives null, and null > 0 is false in C#, so the result is
                    // false.
                    return columnId > 0;
                }
            }

            return false;
        }

        /// <summary>
        /// The fixed set of six locale ids for which IsSystemRow and IsImportException restrict
        /// imports.
        /// </summary>
        public static bool IsSystemLanguage(int locale)
        {
            return locale == 1029 || locale == 1031 || locale == 1033 || locale == 1045 || locale == 1051 || locale == 1038;
        }

        /// <summary>
        /// Returns true for imported cells that must be skipped before validation, each case only
        /// in a system locale. These are tString rows except ids 76, 77 and 78, all
        /// tHdTicketApprovalItemResult rows, and TicketRelationType rows whose
        /// TicketRelationTypeBehaviorId is not 1. Every other table, and every non-system locale,
        /// gives false.
        /// </summary>
        public static bool IsImportException(string tableName, int locale, int recordId)
        {
            if (tableName == "tString")
            {
                if (IsSystemLanguage(locale) && recordId != 76 && recordId != 77 && recordId != 78)
                {
                    return true;
                }
            }
            
            if (tableName == "tHdTicketApprovalItemResult" && IsSystemLanguage(locale))
            {
                return true;
            }

            if (tableName == "TicketRelationType" && IsSystemLanguage(locale))
            {
                using (ScopeInfo scope = ConnectionScope.Get())
                {
                    // Query<int> with SingleOrDefault gives 0 for a missing record, so behaviorId
                    // always has a value here and a missing record returns true because 0 is not
                    // 1.
                    int? behaviorId = scope.Connection.Query<int>(@"select TicketRelationTypeBehaviorId from TicketRelationType where id = @id", new { id = recordId }, scope.Transaction).SingleOrDefault();
                    
                    if (behaviorId.HasValue)
                    {
                        return behaviorId.Value != 1;
                    }
                }
            }
            
            return false;
        }

        /// <summary>
        /// Builds the workbook in memory from enabled locales, source values and translations. It
        /// writes a single worksheet named "localization", the name Import looks for. The header
        /// has table, id, attribute and value, then two cells per locale, and each data row follows
        /// the same layout.
        /// </summary>
        public static MemoryStream Export()
        {
            MemoryStream stream = new();
            List<LocaleModel> locales = new ();
            List<LocaleChildModel> localization = new();

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // Enabled locales sorted by sLocale, minus the locale id in the first row
                // tblVersion returns; the order of locale columns in the sheet follows this list.
                locales = scope.Connection.Query<LocaleModel>(@"SELECT iLocaleId, sLocale FROM tLocale WHERE bLocaleEnabled = 1 AND iLocaleId NOT IN (SELECT TOP 1 intLangId FROM tblVersion) ORDER BY sLocale", null, scope.Transaction).ToList();

                string excludeListString = ExcludeListString;

                StringBuilder sb = new StringBuilder();
                foreach (LocaleModel locale in locales)
                {
                    // Gives e.g. "1031, 1045" for two locales, the form tfSplitString splits in
                    // GetLocalizationWithParameters.
                    sb.AppendFormat(sb.Length == 0 ? "{0}" : ", {0}", locale.iLocaleId);
                }
                string localesString = sb.ToString();

                List<ExportLocaleModel> attributes = new List<ExportLocaleModel>();
                int order = 0;
                foreach(ExportItem item in ExportList)
                {
                    // TableColumn and AliasTableColumn must each contain a '.' with a column part,
                    // otherwise indexing [1] throws.
                    var tacArray = item.TableColumn.Split('.');
                    string table = tacArray[0];
                    string attribute = tacArray[1];
                    string idfield = item.KeyColumn;
                    string condition = item.Condition;
                    var tacAliasArray = item.AliasTableColumn.Split('.');
                    string aliasTable = tacAliasArray[0];
                    string aliasAttribute = tacAliasArray[1];
                    // Incremented before the call, so the first ExportList item gets order 1.
                    order++;
                    attributes.AddRange(GetObjectAttributes(table, attribute, order, idfield, condition, aliasTable, aliasAttribute));
                }
                // Sorting comes before DistinctBy, which keeps the first row for each
                // AttributeKey. The sort is stable, so when one record appears under two items
                // with the same alias, such as the two tColumnValue.ColumnValueShort entries, the
                // earlier ExportList item wins. Removing duplicates is also needed because
                // ToDictionary throws on a repeated key.
                attributes = attributes
                    .OrderBy(x => x.sTable)
                    .ThenBy(x => x.iRecordId)
                    .DistinctBy(x => x.AttributeKey)
                    .ToList();
                // The dictionary holds the same objects as the attributes list, so translations
                // set through it appear when the rows are written.
                var dictAttributes = attributes.ToDictionary(a => a.AttributeKey);
                localization = GetLocalizationWithParameters(localesString, excludeListString);
                // Translations are grouped by the same AttributeKey as the source rows. Groups
                // with no matching source row, such as translations for records the export
                // conditions leave out, are dropped.
                var localizationTranslations = localization
                .GroupBy(loc => loc.AttributeKey);
                foreach (var localizationTranslation in localizationTranslations)
                {
                    dictAttributes.TryGetValue(localizationTranslation.Key, out var attribute);
                    if (attribute != null)
                    {
                        attribute.translations = localizationTranslation.ToList();
                    }
                }

                // Shared empty list for rows with no translations, so the locale loop below still
                // writes its cells.
                List<LocaleChildModel> empty = new List<LocaleChildModel>();

                // Writes SpreadsheetML: a Workbook root with the spreadsheet namespaces, a Styles
                // block, then one Worksheet holding a Table of Column and Row elements.
                using (XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8))
                {
                    writer.Namespaces = true;
                    writer.Formatting = Formatting.Indented;

                    writer.WriteStartDocument();

                    writer.WriteWhitespace(Environment.NewLine);
                    // This processing instruction makes the file open as an Excel spreadsheet
                    // rather than as generic XML.
                    writer.WriteRaw(@"<?mso-application progid=""Excel.Sheet""?>");
                    writer.WriteStartElement("Workbook");
                    writer.WriteAttributeString("xmlns", "urn:schemas-microsoft-com:office:spreadsheet");
                    writer.WriteAttributeString("xmlns", "o", null, "urn:schemas-microsoft-com:office:office");
                    writer.WriteAttributeString("xmlns", "x", null, "urn:schemas-microsoft-com:office:excel");
                    writer.WriteAttributeString("xmlns", "ss", null, "urn:schemas-microsoft-com:office:spreadsheet");
                    writer.WriteAttributeString("xmlns", "html", null, "http://www.w3.org/TR/REC-html40");

                    writer.WriteStartElement("ExcelWorkbook");
                    writer.WriteAttributeString("xmlns", "urn:schemas-microsoft-com:office:excel");
                    writer.WriteEndElement();

                    writer.WriteStartElement("Styles");

                    // s27 is the red fill for translations flagged NeedsUpdate, s28 the yellow
                    // fill for missing ones, and s62 only turns on wrap text. s27s62 and s28s62
                    // combine each fill with wrapping; WriteCell refers to all five IDs by name.
                    writer.WriteStartElement("Style");
                    writer.WriteAttributeString("ss", "ID", null, "s27");
                    writer.WriteStartElement("Font");
                    writer.WriteAttributeString("ss", "Color", null, "#9C0006");
                    writer.WriteEndElement();
                    writer.WriteStartElement("Interior");
                    writer.WriteAttributeString("ss", "Color", null, "#FFC7CE");
                    writer.WriteAttributeString("ss", "Pattern", null, "Solid");
                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    writer.WriteStartElement("Style");
                    writer.WriteAttributeString("ss", "ID", null, "s28");
                    writer.WriteStartElement("Font");
                    writer.WriteAttributeString("ss", "Color", null, "#9C6500");
                    writer.WriteEndElement();
                    writer.WriteStartElement("Interior");
                    writer.WriteAttributeString("ss", "Color", null, "#FFEB9C");
                    writer.WriteAttributeString("ss", "Pattern", null, "Solid");
                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    writer.WriteStartElement("Style");
                    writer.WriteAttributeString("ss", "ID", null, "s62");
                    writer.WriteStartElement("Alignment");
                    writer.WriteAttributeString("ss", "Vertical", null, "Bottom");
                    writer.WriteAttributeString("ss", "WrapText", null, "1");
                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    writer.WriteStartElement("Style");
                    writer.WriteAttributeString("ss", "ID", null, "s27s62");
                    writer.WriteStartElement("Font");
                    writer.WriteAttributeString("ss", "Color", null, "#9C0006");
                    writer.WriteEndElement();
                    writer.WriteStartElement("Interior");
                    writer.WriteAttributeString("ss", "Color", null, "#FFC7CE");
                    writer.WriteAttributeString("ss", "Pattern", null, "Solid");
                    writer.WriteEndElement();
                    writer.WriteStartElement("Alignment");
                    writer.WriteAttributeString("ss", "Vertical", null, "Bottom");
                    writer.WriteAttributeString("ss", "WrapText", null, "1");
                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    writer.WriteStartElement("Style");
                    writer.WriteAttributeString("ss", "ID", null, "s28s62");
                    writer.WriteStartElement("Font");
                    writer.WriteAttributeString("ss", "Color", null, "#9C6500");
                    writer.WriteEndElement();
                    writer.WriteStartElement("Interior");
                    writer.WriteAttributeString("ss", "Color", null, "#FFEB9C");
                    writer.WriteAttributeString("ss", "Pattern", null, "Solid");
                    writer.WriteEndElement();
                    writer.WriteStartElement("Alignment");
                    writer.WriteAttributeString("ss", "Vertical", null, "Bottom");
                    writer.WriteAttributeString("ss", "WrapText", null, "1");
                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    writer.WriteEndElement();

                    writer.WriteStartElement("Worksheet");
                    writer.WriteAttributeString("ss", "Name", null, "localization");

                    writer.WriteStartElement("Table");
                    // Four fixed columns plus two per locale, e.g. 3 locales give 10; rows are
                    // declared as 2 plus the attribute count, e.g. 100 attributes give 102.
                    writer.WriteAttributeString("ss", "ExpandedColumnCount", null, (4 + locales.Count() * 2).ToString());
                    writer.WriteAttributeString("ss", "ExpandedRowCount", null, (2 + attributes.Count()).ToString());
                    writer.WriteAttributeString("x", "FullColumns", null, "1");
                    writer.WriteAttributeString("x", "FullRows", null, "1");
                    writer.WriteAttributeString("ss", "DefaultRowHeight", null, "15");

                    // Widths of the four fixed columns, followed by two 200-wide columns per
                    // locale.
                    writer.WriteStartElement("Column");
                    writer.WriteAttributeString("ss", "AutoFitWidth", null, "0");
                    writer.WriteAttributeString("ss", "Width", null, "90");
                    writer.WriteEndElement();
                    writer.WriteStartElement("Column");
                    writer.WriteAttributeString("ss", "AutoFitWidth", null, "0");
                    writer.WriteAttributeString("ss", "Width", null, "30");
                    writer.WriteEndElement();
                    writer.WriteStartElement("Column");
                    writer.WriteAttributeString("ss", "AutoFitWidth", null, "0");
                    writer.WriteAttributeString("ss", "Width", null, "170");
                    writer.WriteEndElement();
                    writer.WriteStartElement("Column");
                    writer.WriteAttributeString("ss", "AutoFitWidth", null, "0");
                    writer.WriteAttributeString("ss", "Width", null, "200");
                    writer.WriteEndElement();
                    foreach (LocaleModel locale in locales)
                    {
                        writer.WriteStartElement("Column");
                        writer.WriteAttributeString("ss", "AutoFitWidth", null, "0");
                        writer.WriteAttributeString("ss", "Width", null, "200");
                        writer.WriteEndElement();
                        writer.WriteStartElement("Column");
                        writer.WriteAttributeString("ss", "AutoFitWidth", null, "0");
                        writer.WriteAttributeString("ss", "Width", null, "200");
                        writer.WriteEndElement();
                    }

                    writer.WriteStartElement("Row");
                    writer.WriteAttributeString("ss", "AutoFitHeight", null, "0");
                    WriteCell(writer, "table");
                    WriteCell(writer, "id");
                    WriteCell(writer, "attribute");
                    WriteCell(writer, "value");
                    foreach (LocaleModel locale in locales)
                    {
                        // The second header cell is sLocale followed by " - " and the id, e.g. " -
                        // 1031" at the end. Import takes the digits from these cells to map
                        // columns back to locales, so this format must keep the id as the first
                        // number.
                        WriteCell(writer, "To Do - " + locale.sLocale);
                        WriteCell(writer, locale.sLocale + " - " + locale.iLocaleId);
                    }
                    writer.WriteEndElement();

                    foreach (ExportLocaleModel mainlocale in attributes)
                    {
                        writer.WriteStartElement("Row");
                        WriteCell(writer, mainlocale.sTable);
                        // The id is written as a Number cell; Import parses it back with
                        // Int32.Parse.
                        WriteCell(writer, mainlocale.iRecordId);
                        WriteCell(writer, mainlocale.sAttribute);
                        WriteCell(writer, mainlocale.sValue ?? "");
                        // For each locale, the first translation with a matching iLocaleId decides
                        // the two cells. NeedsUpdate gives "update translation" and a red text
                        // cell, otherwise "-" and the plain text. With no match, "translate" and
                        // an empty yellow cell are written, so each locale always adds exactly two
                        // cells and the columns stay aligned with the header.
                        var localization2 = mainlocale.translations ?? empty;
                        foreach (LocaleModel locale in locales)
                        {
                            bool translationWritten = false;
                            foreach (LocaleChildModel child in localization2)
                            {
                                if (child.iLocaleId == locale.iLocaleId)
                                {
                                    translationWritten = true;
                                    if (child.NeedsUpdate)
                                    {
                                        WriteCell(writer, "update translation");
                                        WriteCell(writer, child.mLocalization, CellStyle.NeedsUpdate);
                                        break;
                                    }
                                    else
                                    {
                                        WriteCell(writer, "-");
                                        WriteCell(writer, child.mLocalization);
                                        break;
                                    }
                                }
                            }
                            if (!translationWritten)
                            {
                                WriteCell(writer, "translate");
                                WriteCell(writer, "", CellStyle.New); //Sets the background color
                            }
                        }
                        writer.WriteEndElement();
                    }

                    // WriteEndDocument closes every element still open, including Table, Worksheet
                    // and Workbook.
                    writer.WriteEndDocument();
                    writer.Flush();
                    return stream;
                }
            }
        }

        /// <summary>
        /// Chooses the fill WriteCell applies: red for NeedsUpdate, yellow for New, none for
        /// Normal.
        /// </summary>
        private enum CellStyle
        {
            NeedsUpdate,
            Normal,
            New
        }

        /// <summary>
        /// Writes one String cell whose value must not be null, since Contains is called on it; the
        /// caller replaces a null sValue with "". A value containing CRLF gets the wrap-text
        /// variant of its style, and a Normal cell without CRLF gets no StyleID at all.
        /// </summary>
        private static void WriteCell(XmlTextWriter writer, string value, CellStyle style = CellStyle.Normal)
        {
            // Only CRLF counts here; a bare "\n" still becomes a line break below but does not
            // pick a wrap style.
            bool lf = value.Contains("\r\n");

            writer.WriteStartElement("Cell");
            switch (style)
            {
                case CellStyle.NeedsUpdate:
                    writer.WriteAttributeString("ss", "StyleID", null, lf ? "s27s62" : "s27");
                    break;
                case CellStyle.New:
                    writer.WriteAttributeString("ss", "StyleID", null, lf ? "s28s62" : "s28");
                    break;
                case CellStyle.Normal:
                default:
                    if (lf)
                        writer.WriteAttributeString("ss", "StyleID", null, "s62");
                    break;
            }

            writer.WriteStartElement("Data");
            writer.WriteAttributeString("ss", "Type", null, "String");
            // Escaping is done by hand because WriteRaw writes the text unchanged. "&" is replaced
            // first so the entities added afterwards are not escaped again. Line breaks become
            // &#10;, which Excel shows as a break inside the cell. The character with code 61485
            // is written as a plain hyphen.
            writer.WriteRaw(value.Replace("&", "&#38;")
                                .Replace("\t", "&#9;")
                                .Replace("\r\n", "&#10;")
                                .Replace("\n", "&#10;")
                                .Replace("<", "&#60;")
                                .Replace(">", "&#62;")
                                .Replace((char)61485, '-'));
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns the inner text of the cell at a zero-based column position. SpreadsheetML may
        /// omit empty cells and mark the next one with a 1-based ss:Index, so the running position
        /// jumps to that index minus one. For example, two cells followed by one with ss:Index="6"
        /// put that cell at position 5. A position with no cell, or a cell without a child, gives
        /// "".
        /// </summary>
        private static string GetCellText(XmlNode row, int position)
        {
            int y = 0;
            foreach (XmlNode cell in row.ChildNodes)
            {
                // The null-conditional covers nodes with no attribute collection, such as
                // whitespace or comment nodes, whose Attributes is null.
                XmlAttribute att = cell.Attributes?["ss:Index"];
                if (att != null)
                {
                    y = Int32.Parse(att.Value) - 1;
                }
                if (y == position)
                {
                    return cell.FirstChild == null ? "" : cell.FirstChild.InnerText;
                }
                y++;
            }
            return "";
        }

        /// <summary>
        /// Writes a Number cell; WriteValue formats the int, so no hand escaping is needed.
        /// </summary>
        private static void WriteCell(XmlTextWriter writer, int value)
        {
            writer.WriteStartElement("Cell");

            writer.WriteStartElement("Data");
            writer.WriteAttributeString("ss", "Type", null, "Number");
            writer.WriteValue(value);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads an edited workbook and writes the changes to tLocalization. It returns 0 when no
        /// worksheet named "localization" or no Table in it is found. It returns 1 when every
        /// checked cell's source value matched and 2 when at least one did not. Commands for the
        /// matching cells are executed in both of those cases.
        /// </summary>
        public static int Import(Stream file)
        {
            bool success = true;

            XmlDocument doc = new XmlDocument();
            // External resources are not resolved and DTDs are prohibited, so a document that
            // declares a DTD makes Load throw.
            doc.XmlResolver = null;
            using (XmlTextReader reader = new XmlTextReader(file))
            {
                reader.DtdProcessing = DtdProcessing.Prohibit;
                reader.XmlResolver = null;
                doc.Load(reader);
            }

            XmlNode worksheet = null;
            // Only direct children of the root are searched, and the attribute is matched by its
            // literal qualified name "ss:Name", so the sheet must use the ss prefix as Export
            // writes it.
            foreach (XmlNode ws in doc.DocumentElement.ChildNodes)
            {
                if (ws.Name == "Worksheet")
                {
                    bool correctSheet = false;
                    foreach (XmlAttribute att in ws.Attributes)
                    {
                        if (att.Name == "ss:Name")
                        {
                            if (att.Value == "localization")
                            {
                                worksheet = ws;
                                correctSheet = true;
                            }
                        }
                    }

                    if (correctSheet)
                    {
                        break;
                    }
                }
            }
            if (worksheet == null)
            {
                return 0;
            }

            XmlNode table = null;
            // The first Table child of the worksheet is used; any later ones are ignored.
            foreach (XmlNode node in worksheet.ChildNodes)
            {
                if (node.Name == "Table")
                {
                    table = node;
                    break;
                }
            }
            if (table == null)
            {
                return 0;
            }

            // Maps a zero-based sheet column to the locale id parsed from its header cell; it is
            // filled once, from the first Row.
            Dictionary<int, int> localeIds = new Dictionary<int, int>();
            bool foundHeader = false;

            List<LocaleChildModel> localization = GetLocalization();
            // ToDictionary throws if two tLocalization rows share a RowKey.
            var rows = localization.ToDictionary(r => r.RowKey);

            bool validateSuccess = false;

            // Current source values are re-read from the same ExportList with order -1. Without a
            // sort, DistinctBy keeps the first row per AttributeKey in ExportList order.
            List<ExportLocaleModel> attributes = new List<ExportLocaleModel>();
            foreach(ExportItem item in ExportList)
            {
                var tacArray = item.TableColumn.Split('.');
                string table2 = tacArray[0];
                string attribute = tacArray[1];
                string idfield = item.KeyColumn;
                string condition = item.Condition;
                var tacAliasArray = item.AliasTableColumn.Split('.');
                string aliasTable = tacAliasArray[0];
                string aliasAttribute = tacAliasArray[1];
                attributes.AddRange(GetObjectAttributes(table2, attribute, -1, idfield, condition, aliasTable, aliasAttribute));
            }
            attributes = attributes
                .DistinctBy(x => x.AttributeKey)
                .ToList();
            // Lookup of current source values by AttributeKey, used to check each imported row
            // against the database.
            var dictAttributes = attributes.ToDictionary(a => a.AttributeKey);

            DbCommandList commands = new DbCommandList();
            for (int x = 0, m = table.ChildNodes.Count; x < m; x++)
            {
                XmlNode row = table.ChildNodes[x];
                if (row.Name == "Row")
                {
                    // The first Row element is the header; every later Row is data.
                    if (!foundHeader)
                    {
                        foundHeader = true;

                        StringBuilder sb = new StringBuilder();
                        for (int y = 0, n = row.ChildNodes.Count; y < n; y++)
                        {
                            XmlNode cell = row.ChildNodes[y];

                            XmlAttribute att = cell.Attributes["ss:Index"];
                            if (att != null)
                            {
                                // A cell after skipped columns carries a 1-based ss:Index, so the
                                // loop variable moves to that column and the loop's own increment
                                // continues from there.
                                y = Int32.Parse(att.Value) - 1;
                            }

                            // The first run of digits in the header text is taken as the locale
                            // id. Only positions above 4 are mapped, so a cell ending in " - 1031"
                            // at position 5 adds 5 → 1031. Cells with no digits add nothing.
                            string localeId = Regex.Match(cell.FirstChild.InnerText, @"\d+").Value;
                            if (y > 4 && !String.IsNullOrEmpty(localeId))
                            {
                                int id = Int32.Parse(localeId);
                                localeIds.Add(y, id);

                                sb.AppendFormat(sb.Length == 0 ? "{0}" : ", {0}", id);
                            }
                        }
                    }
                    else
                    {
                        // Each mapped locale column yields one ImportLocaleModel from this row.
                        // The first four cells are read by child index, so they must be present
                        // without ss:Index gaps, and the id cell must parse as an int.
                        foreach (KeyValuePair<int, int> localeKVP in localeIds)
                        {
                            ImportLocaleModel p = new ImportLocaleModel();
                            p.sTable = row.ChildNodes[0].FirstChild.InnerText;
                            p.iRecordId = Int32.Parse(row.ChildNodes[1].FirstChild.InnerText);
                            p.sAttribute = row.ChildNodes[2].FirstChild.InnerText;
                            p.sValue = row.ChildNodes[3].FirstChild.InnerText; ;
                            p.iLocaleId = localeKVP.Value;
                            // GetCellText honours ss:Index, so a skipped empty cell reads as "".
                            // AddLocalizationCommands then deletes an existing translation for it.
                            p.mLocalization = GetCellText(row, localeKVP.Key);
                            // Converting CRLF to LF and then every LF to CRLF avoids doubling,
                            // e.g. "a\nb\r\nc" becomes "a\r\nb\r\nc". The comparison and the
                            // stored text then use one form.
                            p.sValue = p.sValue.Replace("\r\n", "\n").Replace("\n", "\r\n"); // endings must be consistent
                            p.mLocalization = p.mLocalization.Replace("\r\n", "\n").Replace("\n", "\r\n"); // endings must be consistent

                            // Cells IsImportException rejects are skipped without affecting the
                            // result code.
                            if (!IsImportException(p.sTable, p.iLocaleId, p.iRecordId))
                            {
                                dictAttributes.TryGetValue(p.AttributeKey, out var atrib);
                                var cleanedValue = atrib?.GetCleanedValue();
                                // A cell is imported only when the row's value column equals the
                                // current source value or the value GetCleanedValue returns. A row
                                // whose key is not among the current source values has atrib null,
                                // which compares unequal to the string, so it is skipped and
                                // counts as a mismatch.
                                if (atrib?.sValue == p.sValue || cleanedValue == p.sValue)
                                {
                                    AddLocalizationCommands(commands, rows, p);

                                    // A DescriptionHtml translation is also stored under
                                    // mHdSectionDesc with every tag removed by the regex, e.g.
                                    // "<p>Hi</p>" becomes "Hi". Empty text becomes null, so that
                                    // second row follows the same delete or skip rules.
                                    if (p.sAttribute == "DescriptionHtml")
                                    {
                                        ImportLocaleModel p2 = new ImportLocaleModel
                                        {
                                            sTable = p.sTable,
                                            sAttribute = "mHdSectionDesc",
                                            iRecordId = p.iRecordId,
                                            iLocaleId = p.iLocaleId,
                                            mLocalization = String.IsNullOrEmpty(p.mLocalization) ? null : Regex.Replace(p.mLocalization, @"<[^>]*>", String.Empty),
                                            sValue = p.sValue
                                        };
                                        AddLocalizationCommands(commands, rows, p2);
                                    }
                                }
                                else
                                {
                                    // Set once any checked cell's value column differs from the
                                    // source and never cleared, so every later data row also sets
                                    // success to false.
                                    validateSuccess = true;
                                }
                            }
                        }

                        if (validateSuccess)
                        {
                            success = false;
                        }
                    }
                }
            }

            // All queued commands run in one call after the whole sheet is read, even when some
            // rows were skipped; a sheet with no data rows still reaches this call with nothing
            // queued.
            Execute(commands);

            if (success)
            {
                return 1; //All rows matched the current source values
            }
            else
            {
                return 2; //Some rows did not match the current source values and were skipped
            }
        }
    }
}
