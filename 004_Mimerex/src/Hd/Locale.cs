/*
 * Moves translations between the tLocalization table and an Excel XML Spreadsheet workbook, in
 * both directions. Export reads every source text listed in ExportList and the existing
 * translations for the chosen locales, then writes one worksheet named "localization". That sheet
 * has four fixed columns (table, id, attribute, value) followed by a status column and a text
 * column for each locale. Import reads a sheet of that shape, takes the locale ids from the header
 * row and checks each data row's source text against the database. It then edits, deletes or adds
 * rows in a LocalizationDataSet and saves them through the caller's connection and transaction.
 * Entries in ExcludeList are left out of both directions.
 */
using Mimerex.Hd.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace Mimerex.Hd
{
    public class Locale
    {
        /// <summary>
        /// Each entry is a "table.column" pair. ExcludeListString joins them, and that string goes
        /// to FillBy on import and to the tfSplitString filter on export.
        /// </summary>
        private static string[] ExcludeList = new string[] {
            "tHdSection.sHdSection"
        };

        // hlavni sestava pro export
        private static List<ExportItem> ExportList = new List<ExportItem> {
            new ExportItem("tHdSection.sHdSectionShort", "iHdSectionId", "WHERE dHdSectionRemoved IS NULL"),
            new ExportItem("tHdSection.mHdSectionDesc", "iHdSectionId", "WHERE dHdSectionRemoved IS NULL"),
            new ExportItem("tHdSection.Keywords", "iHdSectionId", "WHERE dHdSectionRemoved IS NULL"),
            new ExportItem("TicketType.TicketType", "id", ""),
            new ExportItem("TicketState.TicketState", "id", "WHERE Removed IS NULL"),
            new ExportItem("TicketState.Description", "id", "WHERE Removed IS NULL"),
            new ExportItem("TicketState.CustomMessageForApproverTemplate", "id", "WHERE Removed IS NULL"),
            new ExportItem("TicketState.SolverInstructions", "id", "WHERE Removed IS NULL"),
            new ExportItem("tSla.sSla", "iSlaId", "WHERE dSlaRemoved IS NULL"),
            new ExportItem("tSla.mSlaDesc", "iSlaId", "WHERE dSlaRemoved IS NULL"),
            new ExportItem("tEmailTemplate.mSubject", "id", "WHERE liHdSectionId IS NOT NULL AND ISNULL(mSubject,'') != '' OR TransferConfirmAlertRuleId IS NOT NULL"), // sablony notifikaci
            new ExportItem("tEmailTemplate.mTextBody", "id", "WHERE liHdSectionId IS NOT NULL AND ISNULL(mTextBody,'') != '' OR TransferConfirmAlertRuleId IS NOT NULL"), // sablony notifikaci
            new ExportItem("tColumn.sTitle", "iColumnId", "WHERE sTable = 'tHdTicketCust' AND Removed IS NULL"), // custom fields
            new ExportItem("tColumn.mDescription", "iColumnId", "WHERE sTable = 'tHdTicketCust' AND Removed IS NULL"), // custom fields
            new ExportItem("tColumnValue.ColumnValueShort", "iColumnValueId", "WHERE liColumnId IN (SELECT iColumnId FROM tColumn WHERE sTable = 'tHdTicketCust' AND Removed IS NULL AND Localize = 1)"), // custom fields list
            new ExportItem("tColumnValue.ColumnValueShort", "iColumnValueId", "WHERE liColumnId IN (SELECT iColumnId FROM tColumn WHERE sTable = 'tHdTicket' AND sColumn = N'Priority')"), // ticket priority
            new ExportItem("tString.mString", "iStringId", "WHERE iStringId IN (44, 45, 50, 57, 58, 65, 66, 67, 68, 72)"),
            new ExportItem("tHdTicketApprovalItemResult.sHdTicketApprovalItemResult", "iHdTicketApprovalItemResultId", ""),
            new ExportItem("TicketRelationType.BeginName", "id", ""),
            new ExportItem("TicketRelationType.EndName", "id", ""),
            new ExportItem("tProperty.sPropertyValue", "id", "WHERE sProperty='AM.MyDocumentsWorkflowText'")
        };

        /// <summary>
        /// Describes one exported source text. TableColumn is split at '.', with the first part
        /// used as the table and the second as the column. KeyColumn becomes iRecordId. Condition
        /// is pasted after FROM as it stands, so it must be either empty or a complete WHERE
        /// clause.
        /// </summary>
        public class ExportItem
        {
            /// <summary>
            /// Import and Export format these three strings straight into the SQL text, so they
            /// must hold valid SQL identifiers or clauses.
            /// </summary>
            public string TableColumn { get; set; }
            public string KeyColumn { get; set; }
            public string Condition { get; set; }

            public ExportItem(string tableColumn, string keyColumn, string condition) {
                TableColumn = tableColumn;
                KeyColumn = keyColumn;
                Condition = condition;
            }
        }

        /// <summary>
        /// WriteCell turns these into workbook styles: NeedsUpdate becomes s27 and New becomes s28.
        /// Normal adds a style only for multiline text.
        /// </summary>
        private enum CellStyle
        {
            NeedsUpdate,
            Normal,
            New
        }

        /// <summary>
        /// Joins ExcludeList with ", " between items. For example, {"a.b", "c.d"} gives "a.b, c.d",
        /// and a single entry gives that entry alone.
        /// </summary>
        private static string ExcludeListString {
            get {
                StringBuilder sb = new StringBuilder();
                foreach (string s in ExcludeList) {
                    sb.AppendFormat(sb.Length == 0 ? "{0}" : ", {0}", s);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Returns true only for the six locale ids listed. Import uses it to keep built-in
        /// translations from being overwritten or deleted.
        /// </summary>
        public static bool IsSystemLanguage(int locale) {
            if (locale == 1033 || locale == 1031 || locale == 1029 || locale == 1038 || locale == 1051 || locale == 1045) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Decides whether an existing translation keeps its database text during Import. Rows of
        /// tString and tHdTicketApprovalItemResult are protected for every system language. For
        /// TicketRelationType, a system-language row is protected when its
        /// TicketRelationTypeBehaviorId is not 1. For example, behavior 1 returns false, so the
        /// sheet text is saved, while behavior 2 returns true. Every other table returns false.
        /// </summary>
        public static bool IsImportException(string tableName, int locale, int recordId, SqlConnection connection, SqlTransaction transaction) {
            if (tableName == "tString" && Locale.IsSystemLanguage(locale)) {
                return true;
            } else if (tableName == "tHdTicketApprovalItemResult" && Locale.IsSystemLanguage(locale)) {
                return true;
            } else if (tableName == "TicketRelationType" && Locale.IsSystemLanguage(locale)) {
                // exception if local name is of BeginName type (see Mimerex.SystemDbScript\Database\Data\HD\07_TicketRelationType.sql)
                using (SqlCommand cmd = new SqlCommand(@"
                    select TicketRelationTypeBehaviorId from TicketRelationType where id = @id", connection, transaction)) {
                    // The query runs inside the caller's transaction, so it sees any uncommitted
                    // changes made by that transaction.
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = recordId;
                    // ExecuteScalar gives null when there is no row and DBNull when the column is
                    // null. The 'as int?' cast turns both into null, and the method then returns
                    // false.
                    int? beginNameRecId = cmd.ExecuteScalar() as int?;
                    if (beginNameRecId.HasValue)
                        return beginNameRecId.Value != 1;
                }
            }
            return false;
        }

        /// <summary>
        /// Called only for loaded rows that the sheet left unchanged. A true result keeps the row
        /// instead of deleting it. For a system language it keeps tColumnValue rows of the listed
        /// tHdTicket columns and tColumn rows belonging to tHdTicket. All other rows return false.
        /// </summary>
        public static bool IsSystemRow(LocalizationDataSet.tLocalizationRow row, SqlConnection connection, SqlTransaction transaction) {
            if (row.sTable == "tColumnValue" && Locale.IsSystemLanguage(row.iLocaleId)) {
                using (SqlCommand cmd = new SqlCommand(@"
                    select 1 as result 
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
                        ))", connection, transaction)) {
                    cmd.Parameters.Add("@recordId", SqlDbType.Int).Value = row.iRecordId;
                    // ExecuteScalar returns null when the query yields no row, so any non-null
                    // result means the record matches.
                    return cmd.ExecuteScalar() != null;
                }
            }
            if (row.sTable == "tColumn" && Locale.IsSystemLanguage(row.iLocaleId)) {
                using (SqlCommand cmd = new SqlCommand(@"
                    select iColumnId 
                    from tColumn 
                    where sTable = 'tHdTicket' and iColumnId = @recordId", connection, transaction)) {
                    cmd.Parameters.Add("@recordId", SqlDbType.Int).Value = row.iRecordId;
                    return cmd.ExecuteScalar() != null;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the workbook from the stream and updates tLocalization in the given transaction.
        /// It returns without changes if the "localization" worksheet or its Table is missing. A
        /// data row that reaches a locale column without a table, an attribute or a non-zero id
        /// throws, which leaves the decision to roll back with the caller. Rows whose source text
        /// no longer matches the database are skipped, and a warning box is shown after everything
        /// else is saved.
        /// </summary>
        public static void Import(SqlConnection connection, SqlTransaction transaction, Stream stream) {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external references in the document are not fetched while it
            // loads.
            doc.XmlResolver = null;
            using (XmlTextReader reader = new XmlTextReader(stream)) {
                reader.XmlResolver = null;
                doc.Load(reader);
            }

            XmlNode xWorksheet = null;
            // Only top-level Worksheet elements are searched. The attribute is matched by its
            // literal prefixed name "ss:Name", so the sheet must use the ss prefix as Export
            // writes it. The first sheet named "localization" wins.
            foreach (XmlNode xnSheet in doc.DocumentElement.ChildNodes) {
                if (xnSheet.Name == "Worksheet") {
                    bool bIsLocalizationSheet = false;
                    foreach (XmlAttribute xa in xnSheet.Attributes) {
                        if (xa.Name == "ss:Name" && xa.Value == "localization") {
                            xWorksheet = xnSheet;
                            bIsLocalizationSheet = true;
                        }
                    }
                    if (bIsLocalizationSheet)
                        break;
                }
            }
            if (xWorksheet == null)
                return; // chybny XML

            // Only the first Table element of the sheet is read.
            XmlNode xTable = null;
            foreach (XmlNode xnTable in xWorksheet.ChildNodes) {
                if (xnTable.Name == "Table") {
                    xTable = xnTable;
                    break;
                }
            }
            if (xTable == null)
                return; // chybny XML

            // Maps each zero-based sheet column to the locale id found in its header cell. Only
            // columns listed here are imported.
            Dictionary<int, int> headerMapping = new Dictionary<int, int>();
            // The first Row element is taken as the header, and every later Row as data.
            bool isHeader = false;
            // The adapter is bound to the caller's connection and transaction, so FillBy and
            // Update run inside that transaction.
            LocalizationDataSetTableAdapters.tLocalizationTableAdapter adapter = new LocalizationDataSetTableAdapters.tLocalizationTableAdapter();
            adapter.Connection = connection;
            adapter.Transaction = transaction;
            LocalizationDataSet ds = new LocalizationDataSet();
            // Set when any row's source text differs from the database. It triggers the warning at
            // the end.
            bool systemRowCantImportChanges = false;

            // Column definitions and other non-Row children of Table are skipped.
            for (int i = 0; i < xTable.ChildNodes.Count; i++) {
                XmlNode xRow = xTable.ChildNodes[i];
                if (xRow.Name != "Row")
                    continue;

                if (!isHeader) {
                    isHeader = true;
                    StringBuilder sb = new StringBuilder();
                    for (int j = 0, n = 0; n < xRow.ChildNodes.Count; j++, n++) {
                        XmlNode xCell = xRow.ChildNodes[n];

                        XmlAttribute indexAttribute = xCell.Attributes["ss:Index"];
                        if (indexAttribute != null) {
                            // Excel leaves out empty cells and puts a 1-based ss:Index on the next
                            // cell it writes. j jumps to that column, so j is always the sheet
                            // column, while n is the node position.
                            j = int.Parse(indexAttribute.Value) - 1;
                        }
                        // Takes the first run of digits in the header text. For example, a header
                        // "Name - 1234" yields 1234, which is mapped to its column j, such as 5. A
                        // "To Do - name" header gives an empty match unless the name contains
                        // digits, and an empty match is skipped.
                        string headerValue = Regex.Match(xCell.FirstChild.InnerText, @"\d+").Value;
                        if (j > 4 && !string.IsNullOrEmpty(headerValue)) { // zacatek tabulky s preklady (ocekavaji se pouze preklady)
                            int locale = int.Parse(headerValue);
                            headerMapping.Add(j, locale);
                            sb.AppendFormat(sb.Length == 0 ? "{0}" : ", {0}", locale);
                        }
                    }
                    // FillBy receives the locale list built above, such as "1234, 5678". If no
                    // locale header was found, it receives an empty string.
                    adapter.FillBy(ds.tLocalization, sb.ToString(), ExcludeListString); // nacitani pouze potrebnych prekladu (kvuli rychlosti)
                } else {

                    // Columns 0 to 3 fill these fields. value starts empty because Excel omits
                    // empty cells.
                    string table = null; int record = 0; string attribute = null; string value = String.Empty;
                    // Holds the database's current source text for every ExportList entry, using
                    // the same queries as Export but without iOrder. It is rebuilt for each data
                    // row, and the check further down compares the row's column 3 with it.
                    DataTable changedRecords = new DataTable();
                    foreach (ExportItem exItem in ExportList) {
                        string[] split = exItem.TableColumn.Split('.');
                        string exTable = split[0];
                        string exColumn = split[1];
                        string exValue = exItem.KeyColumn;
                        string exCondition = exItem.Condition;

                        // Zmene mame zaznamenavat pouze ve vime, co se meni. Takze nacitam nejenom text prekladu, ktere se ma ulozit, ale i stavajici text prekladu.
                        // ANO - pokud se ma ulozit prazdny text, je to vnimano na zmenu (takze se zaznamena nactena hodnota a pri importu se provadi UPDATE)
                        // NE - pokud se ma ulozit prazdny text a zaroven je prazdny i nacteny - je to vnimano jako NEZMENENO (kontroluje se pri importu - na konci metody) 
                        using (SqlCommand cmd = new SqlCommand(String.Format(@"
                                SELECT 
                                    @sTable sTable,
                                    {0} iRecordId,
                                    @sAttribute sAttribute,
                                    {1} sValue
                                FROM {2}
                                {3}
                                ORDER BY sTable, iRecordId, sAttribute", exValue, exColumn, exTable, exCondition), connection, transaction)) {

                            // Only the constant output values are parameters. Table and column
                            // identifiers go into the command text because SQL parameters cannot
                            // name tables or columns.
                            cmd.Parameters.Add("@sTable", SqlDbType.NVarChar, 128).Value = exTable;
                            cmd.Parameters.Add("@sAttribute", SqlDbType.NVarChar, 128).Value = exColumn;

                            SqlDataAdapter da = new SqlDataAdapter(cmd);
                            da.Fill(changedRecords);
                        }
                    }
                    // These remember the last (table, record, attribute, value) that was compared,
                    // so the source-text check runs once per row instead of once for every locale
                    // column. isPreviousSameLikeCurrent stays true after a mismatch, and the row's
                    // later locale cells are then skipped.
                    string currentSTableValue = "";
                    string currentSAttributeValue = "";
                    string currentSValue = "";
                    int currentIRecordIdValue = 0;
                    bool isPreviousSameLikeCurrent = false;
                    // Uses the same column counting as the header row, so j here matches the keys
                    // in headerMapping.
                    for (int j = 0, n = 0; n < xRow.ChildNodes.Count; j++, n++) {
                        XmlNode xCell = xRow.ChildNodes[n];

                        XmlAttribute indexAttribute = xCell.Attributes["ss:Index"];
                        if (indexAttribute != null) {
                            j = int.Parse(indexAttribute.Value) - 1;
                        }

                        switch (j) {
                            case 0: table = xCell.FirstChild.InnerText; break;
                            // A non-numeric id cell makes int.Parse throw, which ends the whole
                            // import.
                            case 1: record = int.Parse(xCell.FirstChild.InnerText); break;
                            case 2: attribute = xCell.FirstChild.InnerText; break;
                            // An empty value cell is skipped by Excel, so value stays empty unless
                            // column 3 is present.
                            case 3: value = xCell.FirstChild.InnerText ?? String.Empty; break;
                            default: break;						// ignorovat sloupce 'to do' a 'send to translator'
                        }
                        // Columns 0 to 3 only fill the fields above. Locale cells begin at column
                        // 4.
                        if (j < 4) // pouze od pátého sloupce (u préklada)
                            continue;

                        // Rows with neither a table nor an attribute, such as blank rows, are
                        // skipped.
                        if (String.IsNullOrEmpty(table) && String.IsNullOrEmpty(attribute))
                            continue;

                        // pro jeden zaznam a jeden preklad jsou tri zaznamy - protoze se aktualni reportuje skupina prikazu (ktera by predtim adresovala pouze jeden ze zazmau v adresari) 
                        // Vsechny 3 zaznam jsou zaznam oriznut od mezer  z jedne radky v excelu !!!  (overeni pomoci IndexOf puvodniho zaznamu) 
                        if (!currentSAttributeValue.Equals(attribute) || !currentSTableValue.Equals(table) || !currentSValue.Equals(value) || currentIRecordIdValue != record) {
                            // value is escaped in place before it is stored in currentSValue.
                            // Later cells of the same row therefore compare equal and do not
                            // repeat the check.
                            currentSTableValue = table;
                            // DataTable.Select filters use single-quoted literals, so quotes are
                            // doubled. For example, O'Neil becomes O''Neil.
                            if (value.Contains("'")) {
                                value = value.Replace("'", "''");
                            }
                            currentSValue = value;
                            currentIRecordIdValue = record;
                            currentSAttributeValue = attribute;
                            // Line endings are brought to CRLF to match the stored text. "a\nb"
                            // becomes "a\r\nb", and "a\r\nb" first becomes "a\nb" and then
                            // "a\r\nb" again, so no CR is doubled.
                            string comp = String.Format("sTable = '{0}' AND iRecordId = {1} AND sAttribute = '{2}' AND sValue = '{3}'", table, record, attribute, value.Replace("\r\n", "\n").Replace("\n", "\r\n")); // vsechny EOL convertovany na crlf (jinak by se promenna ihned neoverila pres IndexOf metodu)
                            // When no database row matches exactly and the sheet value is not
                            // empty, the source text has changed since export. The whole row is
                            // then skipped and the warning flag is set. An empty sheet value
                            // always passes the check.
                            if (changedRecords.Select(comp).Length == 0 && !string.IsNullOrEmpty(value)) {	// pokud je prazdna je to puvodne oznaceno jako pro smazani a ma se tahle komunikace vyhodnocovat vzdy
                                systemRowCantImportChanges = true;
                                isPreviousSameLikeCurrent = true;
                                continue;
                            } else {
                                isPreviousSameLikeCurrent = false;
                            }
                        }
                        // Reached only when the row's source text matched the database or the
                        // check was not repeated for this row.
                        if (isPreviousSameLikeCurrent == false) {
                            // A record id of 0 counts as missing, as does a null table or
                            // attribute. The exception has no message.
                            if (table == null || attribute == null || record == 0)
                                throw new Exception();

                            // Status columns and any other columns without a locale header fall
                            // through here and are ignored.
                            if (headerMapping.ContainsKey(j)) {
                                int locale = headerMapping[j];
                                string text = string.Empty;
                                // The text is trimmed, so a cell holding only whitespace counts as
                                // empty.
                                if ((xCell != null) && (xCell.FirstChild != null)) {
                                    text = xCell.FirstChild.InnerText.Trim();
                                }
                                DataView dv = new DataView(ds.tLocalization);
                                // Finds this record's existing translation for the column's locale
                                // among the rows that FillBy loaded.
                                dv.RowFilter = string.Format("sTable = '{0}' AND iRecordId = '{1}' AND sAttribute = '{2}' AND iLocaleId = {3}", table, record, attribute, locale);
                                DataTable dt = dv.ToTable();
                                if (dt.Rows.Count > 0) {
                                    // ToTable makes a copy, so the row is looked up again by its
                                    // key. That way the edit lands in ds.tLocalization, which
                                    // adapter.Update saves.
                                    LocalizationDataSet.tLocalizationRow row = ds.tLocalization.FindByiLocalizationId((int)dt.Rows[0]["iLocalizationId"]);
                                    // Clears the update flag on every existing translation that
                                    // the sheet reaches.
                                    row.NeedsUpdate = 0;
                                    if (text.Length == 0) { // pokud je prazdny, preklad se smaze
                                        row.Delete();
                                    } else if (IsImportException(table, locale, record, connection, transaction)) { // kontrola, zda se nejedna o zakladni jazyky
                                        // For protected translations the database text is kept, so
                                        // the sheet text for this cell is not saved.
                                        row.mLocalization = row.mLocalization; // import neprochazi
                                    } else {
                                        row.mLocalization = text;
                                    }
                                } else if (text.Length > 0) {
                                    // A new translation is added only when the cell has text. New
                                    // rows are stored with NeedsUpdate set to 1.
                                    LocalizationDataSet.tLocalizationRow row = ds.tLocalization.NewtLocalizationRow();
                                    row.sTable = table;
                                    row.iRecordId = record;
                                    row.sAttribute = attribute;
                                    row.iLocaleId = locale;
                                    row.mLocalization = text;
                                    row.NeedsUpdate = 1;
                                    ds.tLocalization.AddtLocalizationRow(row);
                                }
                            }
                        }
                    }
                }
            }

            // Loaded rows that no sheet cell assigned are still Unchanged. They are deleted unless
            // IsSystemRow keeps them, so an imported locale loses the translations that are
            // missing from the sheet. Delete on an Unchanged row only marks it Deleted, so the
            // loop can keep enumerating Rows.
            foreach (LocalizationDataSet.tLocalizationRow row in ds.tLocalization.Rows) {
                if (row.RowState == DataRowState.Unchanged) { // not modified
                    if (!IsSystemRow(row, connection, transaction)) {
                        row.Delete();
                    }
                }
            }

            // Sends the inserts, updates and deletes in one call through the transaction-bound
            // adapter.
            adapter.Update(ds);

            // update HD_SECTION.sHdSection from translated HD_SECTION.sHdSectionShort (HDORG-364)
            using (SqlCommand cmd = new SqlCommand("EXEC spHdSection_UpdateName NULL", connection, transaction)) {
                // Both procedures run after adapter.Update, so they read the translations just
                // saved in the same transaction. Each gets NULL as its argument.
                cmd.ExecuteNonQuery();
            }

            // update TraderCard, TransportCard, StorageCard
            using (SqlCommand cmd = new SqlCommand("EXEC spUpdateColumnValuePath NULL", connection, transaction)) {
                cmd.ExecuteNonQuery();
            }
            // The warning comes after the save, and the rows that did match are already written.
            if (systemRowCantImportChanges) {
                MessageBox.Show(Mimerex.Hd.Resources.Localization.TranslationsWerentImported, "MIMEREX Administator", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Exports every enabled locale except the one in tblVersion.intLangId, passing the ids in
        /// the order the query returns them.
        /// </summary>
        public static void Export(SqlConnection connection, SqlTransaction transaction, Stream stream) {
            using (SqlCommand cmd = new SqlCommand(@"SELECT iLocaleId FROM tLocale WHERE bLocaleEnabled = 1 AND iLocaleId != (SELECT TOP 1 intLangId FROM tblVersion)", connection, transaction)) {
                DataTable dt = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(dt);
                int[] locales = new int[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++) {
                    // The cast requires iLocaleId to be an int column. A different type throws
                    // InvalidCastException.
                    locales[i] = (int)dt.Rows[i][0];
                }
                Export(connection, transaction, stream, locales);
            }
        }

        /// <summary>
        /// Builds two tables: the source texts (dtRecords) and the translations for the given
        /// locales (dtLocalizations). It links them by table, record and attribute, then writes the
        /// workbook, one sheet row per source text. Every exported locale id must exist in tLocale,
        /// because the header query calls ToString on its result.
        /// </summary>
        public static void Export(SqlConnection connection, SqlTransaction transaction, Stream stream, int[] locales) {
            DataSet ds = new DataSet();
            DataTable dtRecords = new DataTable();
            DataTable dtLocalizations = new DataTable();

            // Read once here, because the same string is passed to the translation query below.
            string excludeListString = ExcludeListString;

            // Produces the comma-joined id list for tfSplitString. For example, {1234, 5678} gives
            // "1234, 5678", and an empty array gives "".
            StringBuilder sb = new StringBuilder();
            foreach (int l in locales) {
                sb.AppendFormat(sb.Length == 0 ? "{0}" : ", {0}", l);
            }
            string localesString = sb.ToString();
            // index becomes iOrder, the entry's position in ExportList. This lets the sort below
            // keep a record's attributes in ExportList order.
            int index = 0;
            foreach (ExportItem exItem in ExportList) {
                string[] split = exItem.TableColumn.Split('.');
                string exTable = split[0];
                string exColumn = split[1];
                string exValue = exItem.KeyColumn;
                string exCondition = exItem.Condition;
                using (SqlCommand cmd = new SqlCommand(String.Format(@"
                    SELECT 
                        @sTable sTable,
                        {0} iRecordId,
                        @sAttribute sAttribute,
                        {1} sValue,
                        @order iOrder
                    FROM {2}
                    {3}
                    ORDER BY sTable, iRecordId, sAttribute", exValue, exColumn, exTable, exCondition), connection, transaction)) {

                    cmd.Parameters.Add("@sTable", SqlDbType.NVarChar, 128).Value = exTable;
                    cmd.Parameters.Add("@sAttribute", SqlDbType.NVarChar, 128).Value = exColumn;
                    cmd.Parameters.Add("@order", SqlDbType.Int).Value = index++;

                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    // Every query fills the same table, so it gets its columns from the first Fill
                    // and its rows from all of them.
                    da.Fill(dtRecords);
                }
            }

            // Groups all attributes of one record next to each other. For example, tHdSection
            // record 5 yields sHdSectionShort (iOrder 0), mHdSectionDesc (1) and Keywords (2) as
            // three adjacent rows.
            DataView view = new DataView(dtRecords);
            view.Sort = "sTable, iRecordId, iOrder";
            dtRecords = view.ToTable();

            // Both lists are passed as single strings and split on ',' by tfSplitString in the
            // database.
            using (SqlCommand cmd = new SqlCommand(@"
                    SELECT
                        sTable,
                        iRecordId,
                        sAttribute,
                        iLocaleId,
                        NeedsUpdate, 
                        mLocalization
                    FROM tLocalization
                    WHERE 
                        iLocaleId IN (SELECT * FROM tfSplitString (@set, ','))
                        AND sTable + '.' + sAttribute NOT IN (SELECT * FROM tfSplitString(@exclude, ','))", connection, transaction)) {

                // The parameters hold at most 1024 characters, which limits how many locale ids
                // and exclude entries can be passed.
                cmd.Parameters.Add("@set", SqlDbType.NVarChar, 1024).Value = localesString;
                cmd.Parameters.Add("@exclude", SqlDbType.NVarChar, 1024).Value = excludeListString;

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(dtLocalizations);
            }

            ds.Tables.AddRange(new DataTable[] { dtRecords, dtLocalizations });
            // Passing false creates no constraints, so the parent columns need not be unique. Rows
            // without a matching parent also do not fail.
            DataRelation relation = new DataRelation("abc",
                new DataColumn[] { dtRecords.Columns["sTable"], dtRecords.Columns["iRecordId"], dtRecords.Columns["sAttribute"] },
                new DataColumn[] { dtLocalizations.Columns["sTable"], dtLocalizations.Columns["iRecordId"], dtLocalizations.Columns["sAttribute"] },
                false
            );
            ds.Relations.Add(relation);

            using (XmlTextWriter writer = new XmlTextWriter(stream, System.Text.Encoding.UTF8)) {
                writer.Namespaces = true;
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteWhitespace((Environment.NewLine));
                // The processing instruction is written raw after the XML declaration, which marks
                // the file as an Excel spreadsheet.
                writer.WriteRaw("<?mso-application progid=\"Excel.Sheet\"?>");
                writer.WriteStartElement("Workbook");
                writer.WriteAttributeString("xmlns", "urn:schemas-microsoft-com:office:spreadsheet");
                writer.WriteAttributeString("xmlns", "o", null, "urn:schemas-microsoft-com:office:office");
                writer.WriteAttributeString("xmlns", "x", null, "urn:schemas-microsoft-com:office:excel");
                writer.WriteAttributeString("xmlns", "ss", null, "urn:schemas-microsoft-com:office:spreadsheet");
                writer.WriteAttributeString("xmlns", "html", null, "http://www.w3.org/TR/REC-html40");
                writer.WriteStartElement("ExcelWorkbook");
                writer.WriteAttributeString("xmlns", "urn:schemas-microsoft-com:office:excel");
                writer.WriteEndElement();

                // Declares the three styles that WriteCell refers to: s27 and s28 add font and
                // fill colours, and s62 turns on text wrapping.
                writer.WriteStartElement("Styles");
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
                writer.WriteEndElement();

                writer.WriteStartElement("Worksheet");
                // Import searches for this exact sheet name, so both places must change together.
                writer.WriteAttributeString("ss", "Name", null, "localization");

                writer.WriteStartElement("Table");
                // Four fixed columns plus two per locale. For example, three locales and 100
                // records give 10 columns and an ExpandedRowCount of 102.
                writer.WriteAttributeString("ss", "ExpandedColumnCount", null, (4 + locales.Length * 2).ToString());
                writer.WriteAttributeString("ss", "ExpandedRowCount", null, (2 + dtRecords.Rows.Count).ToString());
                writer.WriteAttributeString("x", "FullColumns", null, "1");
                writer.WriteAttributeString("x", "FullRows", null, "1");
                writer.WriteAttributeString("ss", "DefaultRowHeight", null, "15");

                // table
                writer.WriteStartElement("Column");
                // Fixed widths, with AutoFitWidth off, for the table, id, attribute and value
                // columns.
                writer.WriteAttributeString("ss", "AutoFitWidth", null, "0");
                writer.WriteAttributeString("ss", "Width", null, "90");
                writer.WriteEndElement();
                // id
                writer.WriteStartElement("Column");
                writer.WriteAttributeString("ss", "AutoFitWidth", null, "0");
                writer.WriteAttributeString("ss", "Width", null, "30");
                writer.WriteEndElement();
                // attb
                writer.WriteStartElement("Column");
                writer.WriteAttributeString("ss", "AutoFitWidth", null, "0");
                writer.WriteAttributeString("ss", "Width", null, "170");
                writer.WriteEndElement();
                // value
                writer.WriteStartElement("Column");
                writer.WriteAttributeString("ss", "AutoFitWidth", null, "0");
                writer.WriteAttributeString("ss", "Width", null, "200");
                writer.WriteEndElement();
                // locales
                foreach (int l in locales) {
                    writer.WriteStartElement("Column");
                    writer.WriteAttributeString("ss", "AutoFitWidth", null, "0");
                    writer.WriteAttributeString("ss", "Width", null, "200");
                    writer.WriteEndElement();
                    writer.WriteStartElement("Column");
                    writer.WriteAttributeString("ss", "AutoFitWidth", null, "0");
                    writer.WriteAttributeString("ss", "Width", null, "200");
                    writer.WriteEndElement();
                }

                // header
                writer.WriteStartElement("Row");
                // Import reads this row. The second locale header ends in the numeric id, which
                // Import extracts with its digit match.
                writer.WriteAttributeString("ss", "AutoFitHeight", null, "0");
                WriteCell(writer, "table");
                WriteCell(writer, "id");
                WriteCell(writer, "attribute");
                WriteCell(writer, "value");
                foreach (int l in locales) {
                    string localeName;
                    using (SqlCommand cmd = new SqlCommand(@"SELECT sLocale FROM tLocale WHERE iLocaleId = @id", connection, transaction)) {
                        cmd.Parameters.Add("@id", SqlDbType.Int).Value = l;
                        // ExecuteScalar returns null for an id missing from tLocale, and ToString
                        // then throws. The loop depends on every locale existing.
                        localeName = cmd.ExecuteScalar().ToString();
                    }
                    WriteCell(writer, "To Do - " + localeName);
                    WriteCell(writer, localeName + " - " + l.ToString());
                }
                writer.WriteEndElement();

                // data
                foreach (DataRow record in dtRecords.Rows) {
                    writer.WriteStartElement("Row");
                    WriteCell(writer, (string)record["sTable"]);
                    WriteCell(writer, (int)record["iRecordId"]);
                    WriteCell(writer, (string)record["sAttribute"]);
                    WriteCell(writer, record["sValue"].ToString());
                    // The child rows are the existing translations of this source text for all the
                    // requested locales.
                    DataRow[] localizations = record.GetChildRows(relation);
                    // Every locale writes exactly two cells, so the columns stay aligned with the
                    // header even when a translation is missing.
                    foreach (int l in locales) {
                        bool exists = false;
                        foreach (DataRow loc in localizations) {
                            if ((int)loc["iLocaleId"] == l) {
                                exists = true;
                                // Flagged translations are written with the s27 style and the
                                // "update translation" status. Others get "-" and no style.
                                if ((bool)loc["NeedsUpdate"]) {
                                    WriteCell(writer, "update translation");
                                    // The cast to string requires mLocalization to be non-null. A
                                    // DBNull value throws InvalidCastException.
                                    WriteCell(writer, (string)loc["mLocalization"], CellStyle.NeedsUpdate);
                                } else {
                                    WriteCell(writer, "-");
                                    WriteCell(writer, (string)loc["mLocalization"]);
                                }
                                break;
                            }
                        }
                        if (!exists) {
                            // Without a translation, an empty cell styled s28 is written with the
                            // status "translate". Import ignores that cell while it stays empty.
                            WriteCell(writer, "translate");
                            WriteCell(writer, "", CellStyle.New);
                        }
                    }
                    writer.WriteEndElement();
                }

                writer.WriteEndDocument();
                writer.Flush();
            }
        }

        /// <summary>
        /// Writes one String cell. The s62 style is added only when the style is Normal, so a cell
        /// never gets two StyleID attributes. NeedsUpdate and New override wrapping.
        /// </summary>
        private static void WriteCell(XmlTextWriter writer, string value, CellStyle style = CellStyle.Normal) {
            writer.WriteStartElement("Cell");
            // Multiline text with no other style gets the wrapping style s62 so that its line breaks show in the cell.
            if (value.Contains("\r\n") && style == CellStyle.Normal) {
                writer.WriteAttributeString("ss", "StyleID", null, "s62");
            }
            // Normal adds nothing here. Its only style is the wrapping set above.
            switch (style) {
                case CellStyle.NeedsUpdate: writer.WriteAttributeString("ss", "StyleID", null, "s27"); break;
                case CellStyle.New: writer.WriteAttributeString("ss", "StyleID", null, "s28"); break;
            }
            writer.WriteStartElement("Data");
            writer.WriteAttributeString("ss", "Type", null, "String");
            // The ampersand is replaced first so the entities added afterwards are not escaped
            // again. CRLF is turned into &#10;, which is a line break inside an Excel cell. Import
            // turns it back into CRLF.
            writer.WriteRaw(value.Replace("&", "&#38;").Replace("\t", "&#9;").Replace("\r\n", "&#10;").Replace("<", "&#60;").Replace(">", "&#62;")); // vsude encode xml kodovani aby se to vubec ukazalo do workseetu ; specialni znaky jako <, > apod jsou zachyceny knihovnou xmlWriter s prikazem WriteRaw() - i kdyz si s tim veru neporadi v knihovne genericke (vrati stejny proud stringu)
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the record id as a Number cell. Import reads it back as the cell's inner text and
        /// parses it with int.Parse.
        /// </summary>
        private static void WriteCell(XmlTextWriter writer, int value) {
            writer.WriteStartElement("Cell");
            writer.WriteStartElement("Data");
            writer.WriteAttributeString("ss", "Type", null, "Number");
            writer.WriteValue(value);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
