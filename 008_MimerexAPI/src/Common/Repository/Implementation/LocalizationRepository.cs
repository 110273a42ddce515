/*
 * Reads and writes localized text kept in tLocalization, where each row is keyed by a table name
 * (sTable), an attribute name (sAttribute), a record id and a locale id. The language list itself
 * is read from tLocale. Single-attribute readers filter on a fixed sTable/sAttribute pair and
 * alias columns to the target model's property names so Dapper can map them. Multi-attribute
 * readers pivot the attribute rows into one row per enabled locale. Email template lookups go
 * through the vEmailTemplateLoc view. Each method opens its own scope from the db context and
 * passes that scope's transaction.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.Database.RepositoryFilter;
using Mimerex.API.SD.Model;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Mimerex.API.Common.Repository.Implementation
{
    internal class LocalizationRepository : RepositoryBase, ILocalizationRepository
    {
        public LocalizationRepository(IDbContext dbContext)
            : base(dbContext)
        {
        }

        public IEnumerable<int> ActiveLanguages()
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            // Dapper's Query buffers results by default, so rows are fully read before the using
            // scope disposes; the same holds for the other Query calls returning IEnumerable here.
            return scope.Connection.Query<int>("select iLocaleId from tLocale where bLocaleEnabled = 1",
                transaction: scope.Transaction);
        }

        /// <summary>
        /// The aliases Id and Abbr are what let Dapper fill LanguageModel; renaming either property
        /// requires changing the alias too.
        /// </summary>
        public IEnumerable<LanguageModel> GetEnabledLanguages() {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<LanguageModel>(@"SELECT iLocaleId AS Id, sLangAbbr AS Abbr FROM tLocale WHERE bLocaleEnabled = 1",
                transaction: scope.Transaction);
        }

        /// <summary>
        /// The inner query yields one row per locale and attribute. The pivot turns the sTitle and
        /// mDescription attribute rows into columns, grouped by the remaining iLocaleId and
        /// iRecordId. For example, rows (1,'sTitle','A'), (1,'mDescription','B') and
        /// (2,'sTitle','C') give locale 1 with A/B and locale 2 with C/null. max picks a value if
        /// an attribute is duplicated. The WHERE on Lo.bLocaleEnabled turns the left join into an
        /// inner one, so disabled or unknown locales drop out.
        /// </summary>
        public IEnumerable<ColumnLocalizationModel> GetByColumn(int columnId)
        {
            Log.Trace("{ColumnId}", columnId);
            using var scope = dbContext.GetScope();
            // ColumnId is echoed from the parameter rather than read, because iRecordId is
            // consumed by the pivot grouping.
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
                        ) piv;",
                        param: new { columnId },
                        transaction: scope.Transaction);
        }

        /// <summary>
        /// Unlike the pivot readers, there is no join to tLocale here, so translations for disabled
        /// locales are returned as well.
        /// </summary>
        public IEnumerable<ColumnValueLoc> GetByColumnValue(int columnValueId)
        {
            Log.Trace("{ColumnValueId}", columnValueId);
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<ColumnValueLoc>(@"
                        select iRecordId ColumnValueId, mLocalization ColumnValueShort, iLocaleId LocaleId from tLocalization where sTable = 'tColumnValue' and sAttribute ='ColumnValueShort' and iRecordId = @columnValueId;",
                        param: new { columnValueId },
                        transaction: scope.Transaction);
        }

        /// <summary>
        /// Only the Name attribute of NewTicketFormSection rows is read; the aliases id and Name
        /// match the model properties, since Dapper compares names case-insensitively.
        /// </summary>
        public IEnumerable<vNewTicketFormSectionLoc> GetByNewTicketFormSection(int formSectionId)
        {
            Log.Trace("{FormSectionId}", formSectionId);
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<vNewTicketFormSectionLoc>(@"
                        select iRecordId id, mLocalization Name, iLocaleId LocaleId from tLocalization where sTable = 'NewTicketFormSection' and sAttribute ='Name' and iRecordId = @formSectionId;",
                        param: new { formSectionId },
                        transaction: scope.Transaction);
        }

        /// <summary>
        /// Same single-attribute pattern, reading TextHtml; as with the other direct tLocalization
        /// reads, no enabled-locale filter is applied.
        /// </summary>
        public IEnumerable<vNewTicketFormTextBlockLoc> GetByNewTicketFormTextBlock(int textBlockId)
        {
            Log.Trace("{TextBlockId}", textBlockId);
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<vNewTicketFormTextBlockLoc>(@"
                        select iRecordId id, mLocalization TextHtml, iLocaleId LocaleId from tLocalization where sTable = 'NewTicketFormTextBlock' and sAttribute ='TextHtml' and iRecordId = @textBlockId;",
                        param: new { textBlockId },
                        transaction: scope.Transaction);
        }

        /// <summary>
        /// Mirrors the new-ticket form section reader, but for the
        /// TicketStatusTransitionFormSection table name.
        /// </summary>
        public IEnumerable<vTicketStatusTransitionFormSectionLoc> GetByTicketStatusTransitionFormSection(int formSectionId)
        {
            Log.Trace("{FormSectionId}", formSectionId);
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<vTicketStatusTransitionFormSectionLoc>(@"
                        select iRecordId id, mLocalization Name, iLocaleId LocaleId from tLocalization where sTable = 'TicketStatusTransitionFormSection' and sAttribute ='Name' and iRecordId = @formSectionId;",
                        param: new { formSectionId },
                        transaction: scope.Transaction);
        }

        /// <summary>
        /// Mirrors the new-ticket text block reader, but for the
        /// TicketStatusTransitionFormTextBlock table name.
        /// </summary>
        public IEnumerable<vTicketStatusTransitionFormTextBlockLoc> GetByTicketStatusTransitionFormTextBlock(int textBlockId)
        {
            Log.Trace("{TextBlockId}", textBlockId);
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<vTicketStatusTransitionFormTextBlockLoc>(@"
                        select iRecordId id, mLocalization TextHtml, iLocaleId LocaleId from tLocalization where sTable = 'TicketStatusTransitionFormTextBlock' and sAttribute ='TextHtml' and iRecordId = @textBlockId;",
                        param: new { textBlockId },
                        transaction: scope.Transaction);
        }

        /// <summary>
        /// Prefers the name stored in tLocale. When that is missing or empty, it falls back to the
        /// .NET culture's DisplayName for the lcid, and new CultureInfo throws
        /// CultureNotFoundException if the runtime doesn't know that lcid.
        /// </summary>
        public string GetDbLanguageName(int lcid)
        {
            Log.Trace("{Lcid}", lcid);
            using var scope = dbContext.GetScope();
            var result = scope.Connection.QueryFirstOrDefault<string>(@"
                        select sLocale from tLocale where iLocaleId = @lcid",
                        new { lcid },
                        transaction: scope.Transaction);
            return string.IsNullOrEmpty(result) ? new CultureInfo(lcid)?.DisplayName : result;
        }

        /// <summary>
        /// Pivots mSubject and mTextBody into one row per enabled locale, exactly like GetByColumn;
        /// a locale lacking one attribute gets null for it.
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
                        ) piv;",
                        new { templateId },
                        transaction: scope.Transaction);
        }

        /// <summary>
        /// Returns the view row for one template in one locale, or null if that locale has no row.
        /// </summary>
        public vEmailTemplateLoc GetByEmailTemplate(int templateId, int localeId)
        {
            Log.Trace("{TemplateId} {LocaleId}", templateId, localeId);
            using var scope = dbContext.GetScope();
            return scope.Connection.QueryFirstOrDefault<vEmailTemplateLoc>("select * from vEmailTemplateLoc where id = @templateId and EmailTemplateLocaleId = @localeId",
                new { templateId, localeId },
                transaction: scope.Transaction);
        }

        /// <summary>
        /// Získat emailovou šablonu podle TransferRule
        /// </summary>
        /// <param name="transferRule"></param>
        /// <param name="localeId"></param>
        /// <returns></returns>
        public vEmailTemplateLoc GetEmailTemplateByTransferRule(TransferConfirmAlertRule.RuleType transferRule, int localeId)
        {
            // Dapper sends the enum as its underlying integer, so TransferConfirmAlertRuleId must
            // hold the numeric value of the rule type.
            Log.Trace("{TransferRule} {LocaleId}", transferRule, localeId);
            using var scope = dbContext.GetScope();
            return scope.Connection.QueryFirstOrDefault<vEmailTemplateLoc>("select * from vEmailTemplateLoc where TransferConfirmAlertRuleId = @transferRule and EmailTemplateLocaleId = @localeId",
                new { transferRule, localeId },
                transaction: scope.Transaction);
        }

        /// <summary>
        /// Returns the active template for a section, locale and notification kind. It returns null
        /// when the section-wide person settings switch that kind's notification off.
        /// </summary>
        public vEmailTemplateLoc GetEmailTemplateBySectionAndKind(int sectionId, string notificationKind, int localeId)
        {
            Log.Trace("{SectionId} {NotificationKind} {LocaleId}", sectionId, notificationKind, localeId);
            using var scope = dbContext.GetScope();
            // The subquery reads the section's rows with no person (section-wide settings). It
            // yields 0 only when the kind matches a listed name and that row's flag is 0;
            // otherwise it yields 1. For example, 'NotifyUserOnHdTicketResolved' with its flag at
            // 0 gives 0, so NOT IN fails and no template is returned. A NULL flag falls to ELSE 1
            // and counts as enabled. With no section-wide row the subquery is empty and the
            // template is returned. Kinds not listed are never blocked.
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
	                    )",
                    new { sectionId, notificationKind, localeId },
                    transaction: scope.Transaction);
        }

        /// <summary>
        /// Pivots three section attributes per enabled locale; the stored attribute Keywords is
        /// renamed HdSectionKeywords to match the model.
        /// </summary>
        public IEnumerable<HdSectionLoc> GetBySection(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<HdSectionLoc>(@"
                        select @sectionId HdSectionId, iLocaleId LocaleId, sHdSectionShort HdSectionShort, mHdSectionDesc HdSectionDesc, Keywords HdSectionKeywords
                        from
                        (
                         select L.iLocaleId,sAttribute, mLocalization, iRecordId from tLocalization L 
                        left join tLocale Lo on L.iLocaleId = Lo.iLocaleId 
                        where Lo.bLocaleEnabled = 1 and sTable = 'tHdSection' and iRecordId = @sectionId
                        ) d
                        pivot
                        (
                          max(mLocalization)
                          for sAttribute in (sHdSectionShort, Keywords, mHdSectionDesc)
                        ) piv;",
                        new { sectionId },
                        transaction: scope.Transaction);
        }

        /// <summary>
        /// Pivots five ticket-state attributes per enabled locale; any attribute with no
        /// translation in a locale comes back null in that locale's row.
        /// </summary>
        public IEnumerable<TicketStateLoc> GetByTicketState(int ticketStateId)
        {
            Log.Trace("{TicketStateId}", ticketStateId);
            using var scope = dbContext.GetScope();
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
                    ) piv;",
                        new { ticketStateId },
                        transaction: scope.Transaction);
        }

        /// <summary>
        /// A direct read with no enabled-locale filter, so disabled locales' ticket type names are
        /// included.
        /// </summary>
        public IEnumerable<TicketTypeLoc> GetByTicketType(int ticketTypeId)
        {
            Log.Trace("{TicketTypeId}", ticketTypeId);
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<TicketTypeLoc>(@"
                        select iRecordId TicketTypeId, mLocalization TicketType, iLocaleId LocaleId from tLocalization where sTable = 'TicketType' and sAttribute ='TicketType' and iRecordId = @ticketTypeId;",
                        param: new { ticketTypeId },
                        transaction: scope.Transaction);
        }

        public void Insert(tLocalization localization)
        {
            Log.Trace("{Localization}", localization);
            using var scope = dbContext.GetScope();
            scope.Connection.Insert(localization, scope.Transaction);
        }

        /// <summary>
        /// Count() enumerates the sequence once for the log before Insert enumerates it again, so a
        /// lazily built sequence is produced twice. A null list logs 0. Contrib inserts the
        /// elements one by one.
        /// </summary>
        public void InsertList(IEnumerable<tLocalization> localizations)
        {
            Log.Trace("{LocalizationsCount}", localizations?.Count() ?? 0);
            using var scope = dbContext.GetScope();
            scope.Connection.Insert(localizations, scope.Transaction);
        }

        public tEmailTemplate GetEmailTemplateBySamAlertRule(int samAlertRuleId)
        {
            using var scope = dbContext.GetScope();
            // All matching rows are read, and the first is kept in whatever order the database
            // returns them; null when none match.
            return scope.Connection.Query<tEmailTemplate>(@"select * from tEmailTemplate where SamAlertRuleId = @samAlertRuleId", new { samAlertRuleId }, transaction: scope.Transaction).FirstOrDefault();
        }

        /// <summary>
        /// Flags every locale's translation of one record attribute for update without touching the
        /// text itself; when nothing matches, no rows change and no error is raised.
        /// </summary>
        public void MarkNeedUpdate(string table, string attribute, int recordId)
        {
            Log.Trace("{Table} {Attribute} {RecordId}", table, attribute, recordId);
            var updateTranslations = @"update tLocalization set NeedsUpdate=1 
                    where sTable=@table and sAttribute=@attribute and iRecordId=@recordId";
            using var scope = dbContext.GetScope();
            scope.Connection.Execute(updateTranslations, new { table, attribute, recordId }, scope.Transaction);
        }

        public IEnumerable<tLocale> GetSupportedLanguages(bool onlyEnabled = false)
        {
            Log.Trace("{OnlyEnabled}", onlyEnabled);
            // Only constant fragments are concatenated; without onlyEnabled, disabled locales are
            // included in the result.
            var sql = "SELECT * FROM tLocale";
            if (onlyEnabled)
                sql = $"{sql} WHERE bLocaleEnabled = 1";
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<tLocale>(sql, transaction: scope.Transaction);
        }

        public IEnumerable<LanguageNameModel> GetEnabledLocaleName() {
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<LanguageNameModel>(@"SELECT [iLocaleId] AS Id, [sLocale] AS Name FROM [tLocale] WHERE [bLocaleEnabled] = 1",
                transaction: scope.Transaction);
        }

        public IDictionary<int, string> GetByPropertyKind(int kindId)
        {
            Log.Trace("{KindId}", kindId);
            using var scope = dbContext.GetScope();
            // Dapper maps value tuples by column position, so iLocaleId fills id and mLocalization
            // fills loc. ToDictionary runs before the scope is disposed, and it throws
            // ArgumentException if two rows share a locale id.
            return scope.Connection.Query<(int id, string loc)>(@"
                    select 
                        iLocaleId, mLocalization 
                    from tLocalization 
                    where sTable = N'tblKind' 
                        and sAttribute = N'txtName'
                        and iRecordId = @kindId", new { kindId }, transaction: scope.Transaction)
                .ToDictionary(f => f.id, f => f.loc);
        }

        public IDictionary<int, string> GetByObjectClass(int classId)
        {
            Log.Trace("{ClassId}", classId);
            using var scope = dbContext.GetScope();
            // Same positional tuple mapping and duplicate-locale rule as GetByPropertyKind; the
            // loc. prefixes only qualify the columns.
            return scope.Connection.Query<(int id, string loc)>(@"
                    select
                        loc.iLocaleId,
                        loc.mLocalization
                    from tLocalization loc
                    where sTable = N'tblClass'
                        and sAttribute = N'ClassName'
                        and iRecordId = @classId
                    ", new { classId }, transaction: scope.Transaction)
                .ToDictionary(f => f.id, f => f.loc);
        }
    }
}
