/*
 * Reads and writes per-language text for database records, stored as tLocalization rows keyed by
 * table name, attribute name, record id and locale id, with the locale list in tLocale. Every
 * method opens a scope from the shared dbContext and runs one Dapper statement on its connection
 * inside the scope's transaction. The scope is disposed when the method returns. Readers either
 * return one row per stored text, or pivot the rows of enabled locales so each attribute becomes a
 * column and each locale becomes one row. Writers insert rows, flag rows as needing update, or
 * delete them.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.Database.TransferConfirmAlertRule;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace Mimerex.API.Common.Repository
{
    class LocalizationRepository : RepositoryBase, ILocalizationRepository
    {
        public LocalizationRepository(IDbContext dbContext) : base(dbContext) { }

        /// <summary>
        /// Returns only the ids of enabled locales. Dapper's Query buffers by default, so all rows
        /// are read before the scope is disposed on return.
        /// </summary>
        public IEnumerable<int> ActiveLanguages()
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<int>(@"select iLocaleId from tLocale where bLocaleEnabled = 1", transaction: scope.Transaction);
        }
    

        /// <summary>
        /// Uses the same enabled filter as ActiveLanguages, but the aliases map the id and the
        /// language abbreviation onto LanguageModel.
        /// </summary>
        public IEnumerable<LanguageModel> GetEnabledLanguages()
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<LanguageModel>(@"SELECT iLocaleId AS Id, sLangAbbr AS Abbr FROM tLocale WHERE bLocaleEnabled = 1", transaction: scope.Transaction);
        }

        /// <summary>
        /// Builds one row per enabled locale for a tColumn record. The where test on Lo rejects the
        /// nulls the left join would add, so only rows whose locale exists and is enabled are kept.
        /// Pivot groups by the remaining columns (iLocaleId and iRecordId) and turns sTitle and
        /// mDescription into columns, with max choosing one value per cell. Example: locale 1033
        /// with an sTitle 'Name' row and no mDescription row yields (columnId, 1033, 'Name', null).
        /// ColumnId comes from the parameter, not from the table.
        /// </summary>
        public IEnumerable<ColumnLocalizationModel> GetByColumn( int columnId)
        {
            Log.Trace("{ColumnId}", columnId);
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<ColumnLocalizationModel>(@"
                        select @columnId ColumnId, iLocaleId LocaleId, sTitle Title, mDescription [Description]
                        from
                        (
                         select L.iLocaleId,sAttribute, mLocalization, iRecordId from tLocalization L 
                        left join tLocale Lo on L.iLocaleId = Lo.iLocaleId 
                        where Lo.bLocaleEnabled = 1 and sTable = 'tColumn' and iRecordId = @columnId
                        ) d
                        pivot
                        (
                          max(mLocalization)
                          for sAttribute in (sTitle, mDescription)
                        ) piv;", new { columnId },scope.Transaction);
        }
        /// <summary>
        /// Unlike the pivot readers, this query does not consult tLocale, so texts of disabled
        /// locales are returned too. It yields one row per stored ColumnValueShort text.
        /// </summary>
        public IEnumerable<ColumnValueLoc> GetByColumnValue( int columnValueId)
        {
            Log.Trace("{ColumnValueId}", columnValueId);
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<ColumnValueLoc>(@"
                        select iRecordId ColumnValueId, mLocalization ColumnValueShort, iLocaleId LocaleId from tLocalization where sTable = 'tColumnValue' and sAttribute ='ColumnValueShort' and iRecordId = @columnValueId;", new { columnValueId},scope.Transaction);
        }

        /// <summary>
        /// Flat lookup like GetByColumnValue: one row per locale row stored under table
        /// 'NewTicketFormSection' and attribute 'Name', with no enabled-locale filter.
        /// </summary>
        public IEnumerable<vNewTicketFormSectionLoc> GetByNewTicketFormSection(int formSectionId)
        {
            Log.Trace("{FormSectionId}", formSectionId);
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<vNewTicketFormSectionLoc>(@"
                        select iRecordId id, mLocalization Name, iLocaleId LocaleId from tLocalization where sTable = 'NewTicketFormSection' and sAttribute ='Name' and iRecordId = @formSectionId;", new { formSectionId },scope.Transaction);
        }
        /// <summary>
        /// Same flat pattern, reading the HTML stored under attribute 'TextHtml' for a new-ticket
        /// form text block.
        /// </summary>
        public IEnumerable<vNewTicketFormTextBlockLoc> GetByNewTicketFormTextBlock(int textBlockId)
        {
            Log.Trace("{TextBlockId}", textBlockId);
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<vNewTicketFormTextBlockLoc>(@"
                        select iRecordId id, mLocalization TextHtml, iLocaleId LocaleId from tLocalization where sTable = 'NewTicketFormTextBlock' and sAttribute ='TextHtml' and iRecordId = @textBlockId;", new { textBlockId },scope.Transaction);
        }
        /// <summary>
        /// Same flat pattern for the section names of ticket status transition forms.
        /// </summary>
        public IEnumerable<vTicketStatusTransitionFormSectionLoc> GetByTicketStatusTransitionFormSection(int formSectionId)
        {
            Log.Trace("{FormSectionId}", formSectionId);
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<vTicketStatusTransitionFormSectionLoc>(@"
                        select iRecordId id, mLocalization Name, iLocaleId LocaleId from tLocalization where sTable = 'TicketStatusTransitionFormSection' and sAttribute ='Name' and iRecordId = @formSectionId;", new { formSectionId },scope.Transaction);
        }
        /// <summary>
        /// Same flat pattern for the 'TextHtml' of ticket status transition form text blocks.
        /// </summary>
        public IEnumerable<vTicketStatusTransitionFormTextBlockLoc> GetByTicketStatusTransitionFormTextBlock(int textBlockId)
        {
            Log.Trace("{TextBlockId}", textBlockId);
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<vTicketStatusTransitionFormTextBlockLoc>(@"
                        select iRecordId id, mLocalization TextHtml, iLocaleId LocaleId from tLocalization where sTable = 'TicketStatusTransitionFormTextBlock' and sAttribute ='TextHtml' and iRecordId = @textBlockId;", new { textBlockId },scope.Transaction);
        }

        public string GetDbLanguageName(int lcid)
        {
            Log.Trace("{Lcid}", lcid);
            using var scope = dbContext.GetScope();
            var locale = scope.Connection.QueryFirstOrDefault<string>(@"
                        select sLocale from tLocale where iLocaleId = @lcid", new { lcid }, transaction: scope.Transaction);
            // Falls back when the tLocale row is missing or its sLocale is null or empty. The
            // fallback is the .NET display name of the culture with that LCID, and that
            // constructor throws CultureNotFoundException for an unsupported id.
            return string.IsNullOrEmpty(locale) ? new System.Globalization.CultureInfo(lcid)?.DisplayName : locale;
        }

        /// <summary>
        /// Pivots the enabled locales' mSubject and mTextBody texts for one tEmailTemplate record,
        /// giving one row per locale. A locale lacking one attribute gets null in that column.
        /// </summary>
        public IEnumerable<EmailTemplateLocalizationModel> GetByEmailTemplate(int templateId)
        {
            Log.Trace("{TemplateId}", templateId);
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<EmailTemplateLocalizationModel>(@"
                        select @templateId id, iLocaleId LocaleId, mSubject, mTextBody
                        from
                        (
                         select L.iLocaleId,sAttribute, mLocalization, iRecordId from tLocalization L 
                        left join tLocale Lo on L.iLocaleId = Lo.iLocaleId 
                        where Lo.bLocaleEnabled = 1 and sTable = 'tEmailTemplate' and iRecordId = @templateId
                        ) d
                        pivot
                        (
                          max(mLocalization)
                          for sAttribute in (mSubject, mTextBody)
                        ) piv;", new { templateId},scope.Transaction);
        }

        public vEmailTemplateLoc GetByEmailTemplate(int templateId, int localeId)
        {
            Log.Trace("{TemplateId} {LocaleId}", templateId, localeId);
            using var scope = dbContext.GetScope();
            // Reads the single-locale view of a template. QueryFirstOrDefault returns null when no
            // row matches and the first row when several do.
            return scope.Connection.QueryFirstOrDefault<vEmailTemplateLoc>(@"select * from vEmailTemplateLoc where id = @templateId and EmailTemplateLocaleId = @localeId", new { templateId, localeId}, scope.Transaction);
        }

        public vEmailTemplateLoc GetEmailTemplateByTransferRule(RuleType transferRule, int localeId)
        {
            Log.Trace("{TransferRule} {LocaleId}", transferRule, localeId);
            using var scope = dbContext.GetScope();
            // Uses the same view, selected by transfer confirm alert rule. Dapper sends the
            // RuleType enum value as its underlying integer.
            return scope.Connection.QueryFirstOrDefault<vEmailTemplateLoc>(@"select * from vEmailTemplateLoc where TransferConfirmAlertRuleId = @transferRule and EmailTemplateLocaleId = @localeId", new { transferRule, localeId}, scope.Transaction);
        }

        public vEmailTemplateLoc GetEmailTemplateBySectionAndKind(int sectionId, string notificationKind, int localeId)
        {
            Log.Trace("{SectionId} {NotificationKind} {LocaleId}", sectionId, notificationKind, localeId);
            using var scope = dbContext.GetScope();
            // Returns the active template for this section, notification kind and locale, unless
            // the section-wide settings switch that kind off. The subquery reads tHdSectionPerson
            // rows of the section with no person id. For each, CASE yields 0 only if the kind is
            // one of the ten listed and its flag is 0; otherwise, including a NULL flag, it yields
            // 1. Example: kind 'NotifyUserOnHdTicketResolved' with that flag 0 puts a 0 in the
            // list, so null is returned. With no section-wide row the list is empty and the
            // template is returned.
            return scope.Connection.QueryFirstOrDefault<vEmailTemplateLoc>(@"
                    SELECT *
                    FROM vEmailTemplateLoc ETL
                    WHERE ETL.bActive = 1 
                        AND ETL.EmailTemplateLocaleId = @localeId
                        AND ETL.liHdSectionId = @sectionId
                        AND ETL.sNotificationKind = @notificationKind
	                    AND 0 not in (
		                    SELECT CASE
			                    WHEN 'NotifySolverOnHdTicketCreated' = @notificationKind AND THP.bHdSectionPersonNotifySolverOnHdTicketCreated = 0 THEN 0
			                    WHEN 'NotifySolverOnHdTicketHdSectionChanged' = @notificationKind AND THP.bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged = 0 THEN 0
			                    WHEN 'NotifySolverOnHdTicketOpen' = @notificationKind AND THP.bHdSectionPersonNotifySolverOnHdTicketOpen = 0 THEN 0
			                    WHEN 'NotifySolverOnHdTicketPassed' = @notificationKind AND THP.bHdSectionPersonNotifySolverOnHdTicketPassed = 0 THEN 0
			                    WHEN 'NotifySolverOnHdTicketReturnedToOperators' = @notificationKind AND THP.bNotifySolverOnHdTicketReturnedToOperators = 0 THEN 0
			                    WHEN 'NotifySolverOnNewMessageReceived' = @notificationKind AND THP.bHdSectionPersonNotifySolverOnNewMessageReceived = 0 THEN 0
			                    WHEN 'NotifyUserOnHdTicketCreated' = @notificationKind AND THP.bHdSectionPersonNotifyUserOnHdTicketCreated = 0 THEN 0
			                    WHEN 'NotifyUserOnHdTicketDeadlineChanged' = @notificationKind AND THP.bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged = 0 THEN 0
			                    WHEN 'NotifyUserOnHdTicketResolved' = @notificationKind AND THP.bHdSectionPersonNotifyUserOnHdTicketResolved = 0 THEN 0
			                    WHEN 'NotifyUserOnHdTicketSolverOpen' = @notificationKind AND THP.bHdSectionPersonNotifyUserOnHdTicketSolverOpen = 0 THEN 0
			                    ELSE 1
		                    END
		                    FROM tHdSectionPerson THP
		                    WHERE THP.liHdSectionPersonHdSectionId = @sectionId and THP.liHdSectionPersonPersonId IS NULL
	                    )", new { sectionId,notificationKind,localeId},scope.Transaction);
        }

        public IEnumerable<HdSectionLoc> GetBySection( int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);
            using var scope = dbContext.GetScope();
            // Pivots six attributes of an HdSection record for the enabled locales. The aliases
            // rename Keywords to HdSectionKeywords and DescriptionFieldName to DescriptionName, so
            // the columns are read into HdSectionLoc under those names.
            return scope.Connection.Query<HdSectionLoc>(@"
                        select @sectionId HdSectionId, iLocaleId LocaleId, sHdSectionShort HdSectionShort, mHdSectionDesc HdSectionDesc, DescriptionHtml DescriptionHtml,Keywords HdSectionKeywords, ObjectsFieldName ObjectsFieldName, DescriptionFieldName DescriptionName
                        from
                        (
                         select L.iLocaleId,sAttribute, mLocalization, iRecordId from tLocalization L 
                        left join tLocale Lo on L.iLocaleId = Lo.iLocaleId 
                        where Lo.bLocaleEnabled = 1 and sTable = 'tHdSection' and iRecordId = @sectionId
                        ) d
                        pivot
                        (
                          max(mLocalization)
                          for sAttribute in (sHdSectionShort, Keywords, mHdSectionDesc, DescriptionHtml, ObjectsFieldName, DescriptionFieldName)
                        ) piv;", new { sectionId },scope.Transaction);
        }

        public IEnumerable<TicketStateLoc> GetByTicketState(int ticketStateId)
        {
            Log.Trace("{TicketStateId}", ticketStateId);
            using var scope = dbContext.GetScope();
            // Pivots five TicketState attributes for the enabled locales, giving one row per
            // locale. An attribute with no stored text for a locale comes back as null.
            return scope.Connection.Query<TicketStateLoc>(@"
                    select @ticketStateId TicketStateId, iLocaleId LocaleId, TicketState, [Description], SolverInstructions, CustomMessageForApproverTemplate, CustomNotificationForRequesterTemplate
                    from
                    (
                        select L.iLocaleId,sAttribute, mLocalization, iRecordId from tLocalization L 
                    left join tLocale Lo on L.iLocaleId = Lo.iLocaleId 
                    where Lo.bLocaleEnabled = 1 and sTable = 'TicketState' and iRecordId = @ticketStateId
                    ) d
                    pivot
                    (
                        max(mLocalization)
                        for sAttribute in ([Description], SolverInstructions, TicketState, CustomMessageForApproverTemplate, CustomNotificationForRequesterTemplate)
                    ) piv;", new { ticketStateId },scope.Transaction);
        }

        public IEnumerable<TicketTypeLoc> GetByTicketType( int ticketTypeId)
        {
            Log.Trace("{TicketTypeId}", ticketTypeId);
            using var scope = dbContext.GetScope();
            // Flat read of ticket type names, one row per stored locale text, with disabled
            // locales included.
            return scope.Connection.Query<TicketTypeLoc>(@"
                        select iRecordId TicketTypeId, mLocalization TicketType, iLocaleId LocaleId from tLocalization where sTable = 'TicketType' and sAttribute ='TicketType' and iRecordId = @ticketTypeId;", new { ticketTypeId },scope.Transaction);
        }

        public void Insert(tLocalization localization)
        {
            Log.Trace("{Localization}", localization);
            using var scope = dbContext.GetScope();
            // Inserts one localization row with Dapper.Contrib, which builds the insert from the
            // tLocalization type's mapping.
            scope.Connection.Insert(localization,transaction : scope.Transaction);
        }
        public void InsertList(IEnumerable<tLocalization> localizations)
        {
            // Logs only the count, with 0 for a null list.
            Log.Trace("{LocalizationsCount}", localizations?.Count() ?? 0);
            using var scope = dbContext.GetScope();
            // Dapper.Contrib inserts each element of the sequence in turn within the same
            // transaction.
            scope.Connection.Insert(localizations, transaction: scope.Transaction);
        }

        public tEmailTemplate GetEmailTemplateBySamAlertRule(int samAlertRuleId)
        {
            using var scope = dbContext.GetScope();
           // Reads every template tied to the SAM alert rule and keeps the first, or null if there
           // is none. Unlike the other readers, this one writes no trace.
           return scope.Connection.Query<tEmailTemplate>(@"select * from tEmailTemplate where SamAlertRuleId = @samAlertRuleId", new { samAlertRuleId }, scope.Transaction).FirstOrDefault();
        }

        public void MarkNeedUpdate(string table, string attribute, int recordId)
        {
            Log.Trace("{Table} {Attribute} {RecordId}", table, attribute, recordId);
            // Flags the text of one attribute of one record in every locale at once. When no row
            // matches, nothing changes and no error is raised.
            var query = @"update tLocalization set NeedsUpdate=1 
                    where sTable=@table and sAttribute=@attribute and iRecordId=@recordId";
            using var scope = dbContext.GetScope();
            scope.Connection.Execute(query, new { table, attribute, recordId }, scope.Transaction);
        }

        public IEnumerable<tLocale> GetSupportedLanguages(bool onlyEnabled = false)
        {
            Log.Trace("{OnlyEnabled}", onlyEnabled);
            // The SQL is built only from fixed text. Passing true appends the enabled filter;
            // false returns every locale.
            var query = "SELECT * FROM tLocale";
            if (onlyEnabled)
            {
                query += " WHERE bLocaleEnabled = 1";
            }
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<tLocale>(query, transaction: scope.Transaction);
        }

        public IEnumerable<LanguageNameModel> GetEnabledLocaleName()
        {
            using var scope = dbContext.GetScope();
            // Returns the enabled locales with their stored sLocale names, where
            // GetEnabledLanguages returns abbreviations.
            return scope.Connection.Query<LanguageNameModel>(@"SELECT [iLocaleId] AS Id, [sLocale] AS Name FROM [tLocale] WHERE [bLocaleEnabled] = 1", transaction: scope.Transaction);
        }

        public IDictionary<int,string> GetByPropertyKind(int kindId)
        {
            Log.Trace("{KindId}", kindId);
            using var scope = dbContext.GetScope();
            // Maps locale id to the tblKind record's name, with no enabled-locale filter. The
            // tuple is filled by column position, so iLocaleId must stay before mLocalization in
            // the select.
            return scope.Connection.Query<(int, string)>(@"
                    select 
                        iLocaleId, mLocalization 
                    from tLocalization 
                    where sTable = N'tblKind' 
                        and sAttribute = N'txtName'
                        and iRecordId = @kindId", new { kindId }, scope.Transaction).ToDictionary();
        }

        public IDictionary<int, string> GetByObjectClass(int classId)
        {
            Log.Trace("{ClassId}", classId);
            using var scope = dbContext.GetScope();
            // Same mapping for class names stored under tblClass/ClassName. The interpolated
            // string has no holes, so classId still goes in as a parameter.
            return scope.Connection.Query<(int, string)>($@"
                    select
                        loc.iLocaleId,
                        loc.mLocalization
                    from tLocalization loc
                    where sTable = N'tblClass'
                        and sAttribute = N'ClassName'
                        and iRecordId = @classId
                    ", new { classId}, scope.Transaction).ToDictionary();
        }

        public async Task RemoveLocalizationAsync(string tableName, string columnName, int sectionId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{TableName} {ColumnName} {SectionId}", tableName, columnName, sectionId);
            using var scope = dbContext.GetScope();
            // Deletes one attribute's text for one record in every locale. sectionId is matched
            // against iRecordId whatever table is named.
            var command = new CommandDefinition("delete from tLocalization where sTable=@tableName and sAttribute=@columnName and iRecordId=@sectionId",
                new { tableName, columnName, sectionId},
                scope.Transaction, cancellationToken: cancellationToken);
            // The token travels inside the CommandDefinition, so the delete can be cancelled. The
            // scope is disposed only after the awaited command has finished.
            await scope.Connection.ExecuteAsync(command);
        }
    }
}
