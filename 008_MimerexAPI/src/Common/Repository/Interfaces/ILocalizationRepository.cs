/*
 * Declares reads of localized texts for sections, form sections and text blocks, email templates,
 * ticket types and states, columns and column values. It also covers inserting localization
 * records, looking up languages and removing localizations.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.Common.Repository.Interfaces
{
    public interface ILocalizationRepository
    {
        IEnumerable<HdSectionLoc> GetBySection(int sectionId);
        IEnumerable<vNewTicketFormSectionLoc> GetByNewTicketFormSection(int formSectionId);
        IEnumerable<vNewTicketFormTextBlockLoc> GetByNewTicketFormTextBlock(int formTextBlockId);
        IEnumerable<vTicketStatusTransitionFormSectionLoc> GetByTicketStatusTransitionFormSection(int formSectionId);
        IEnumerable<vTicketStatusTransitionFormTextBlockLoc> GetByTicketStatusTransitionFormTextBlock(int formTextBlockId);
        IEnumerable<EmailTemplateLocalizationModel> GetByEmailTemplate(int templateId);
        /// <summary>
        /// This overload narrows the template lookup to one locale and returns a single view record
        /// instead of every localization.
        /// </summary>
        vEmailTemplateLoc GetByEmailTemplate(int templateId, int localeId);
        IEnumerable<TicketTypeLoc> GetByTicketType(int ticketTypeId);
        IEnumerable<TicketStateLoc> GetByTicketState(int ticketStateId);
        IEnumerable<ColumnLocalizationModel> GetByColumn(int columnId);
        IEnumerable<ColumnValueLoc> GetByColumnValue(int columnValueId);
        void Insert(tLocalization localization);
        /// <summary>
        /// InsertList takes a batch of the same record type that Insert takes one at a time.
        /// </summary>
        void InsertList(IEnumerable<tLocalization> localizations);
        IEnumerable<int> ActiveLanguages();
        /// <summary>
        /// Maps an int lcid to a language name string.
        /// </summary>
        string GetDbLanguageName(int lcid);
        vEmailTemplateLoc GetEmailTemplateBySectionAndKind(int sectionId, string notificationKind, int localeId);
        vEmailTemplateLoc GetEmailTemplateByTransferRule(TransferConfirmAlertRule.RuleType transferRule, int localeId);
        tEmailTemplate GetEmailTemplateBySamAlertRule(int samAlertRuleId);
        /// <summary>
        /// Flags one record's attribute as needing an update, with the table and the attribute
        /// identified by name as strings.
        /// </summary>
        void MarkNeedUpdate(string table, string attribute, int recordId);
        IEnumerable<LanguageModel> GetEnabledLanguages();
        /// <summary>
        /// Get all supported languages / locales available in Mimerex.
        /// </summary>
        /// <param name="onlyEnabled"></param>
        IEnumerable<tLocale> GetSupportedLanguages(bool onlyEnabled = false);
        IEnumerable<LanguageNameModel> GetEnabledLocaleName();
        /// <summary>
        /// These two return maps from int keys to localized strings.
        /// </summary>
        IDictionary<int, string> GetByPropertyKind(int kindId);
        IDictionary<int, string> GetByObjectClass(int classId);
        Task RemoveLocalizationAsync(string tableName, string columnName, int sectionId, CancellationToken cancellationToken);
    }
}
