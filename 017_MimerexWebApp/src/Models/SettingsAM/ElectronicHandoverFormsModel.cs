/*
 * Loads and saves the settings for electronic handover alerts: four alert rules, five email
 * templates linked to rule ids, the shared alert configuration and an instructions text. Get reads
 * the rules through TransferConfirmAlertRule.GetAllRules, then template rows from tEmailTemplate
 * and the values of TransferConfirmAlertConfig, and matches each record to model fields by its
 * RuleType value. Save writes the instructions and the rules, rewrites each template whose Changed
 * flag is set, and then updates the configuration, rolling back and rethrowing on any exception.
 * When a template's subject or body text differs, rewriting it also marks its translations in
 * tLocalization for update.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Dapper;
using System.ComponentModel.DataAnnotations;
using TransferConfirmAlertRule = Mimerex.WebApp.Models.Database.TransferConfirmAlertRule;

namespace Mimerex.WebApp.Models.SettingsAM
{
    /// <summary>
    /// Form model in which each alert has an on/off flag, a day count and a subject/body pair,
    /// while the Initial template has only the pair.
    /// </summary>
    public class ElectronicHandoverFormsModel
    {
        public string Instructions { get; set; }

        public string InitialMessageTemplateSubject { get; set; }
        public string InitialMessageTemplateText { get; set; }
        /// <summary>
        /// Save rewrites the initial template only when this is true, and the same rule holds for
        /// every *MessageChanged flag below.
        /// </summary>
        public bool InitialMessageChanged { get; set; }

        public bool AlertRecipient { get; set; }
        /// <summary>
        /// If left empty, Save passes 0 days to the rule, and Get fills it from the rule's
        /// AlertAfterDays.
        /// </summary>
        [Display(Name = "IfRecipientDoesNotSignDocumentToDays", ResourceType = typeof(Localization))]
        public int? AlertRecipientAfterDays { get; set; }

        public string RecipientMessageTemplateSubject { get; set; }
        public string RecipientMessageTemplateText { get; set; }
        public bool RecipientMessageChanged { get; set; }

        public bool AlertTransferringPerson { get; set; }
        [Display(Name = "IfRecipientDoesNotSignDocumentToDays", ResourceType = typeof(Localization))]
        public int? AlertTransferringPersonAfterDays { get; set; }

        public string TransferringPersonMessageTemplateSubject { get; set; }
        public string TransferringPersonMessageTemplateText { get; set; }
        public bool TransferringPersonMessageChanged { get; set; }

        public bool AlertManager { get; set; }
        [Display(Name = "IfRecipientDoesNotSignDocumentToDays", ResourceType = typeof(Localization))]
        public int? AlertManagerAfterDays { get; set; }

        public string ManagerMessageTemplateSubject { get; set; }
        public string ManagerMessageTemplateText { get; set; }
        public bool ManagerMessageChanged { get; set; }

        public bool AlertTeam { get; set; }
        [Display(Name = "IfRecipientDoesNotSignDocumentToDays", ResourceType = typeof(Localization))]
        public int? AlertTeamAfterDays { get; set; }
        /// <summary>
        /// Only the team (Notification) rule carries a role id; Save passes null as the role for
        /// the other three rules.
        /// </summary>
        public int? AlertTeamRoleId { get; set; }

        /// <summary>
        /// Get sets this to true exactly when a repeat day count is stored; Save writes
        /// AlertTeamAutomaticallyRepeatAfterDays as given, so null is stored as NULL.
        /// </summary>
        public bool AlertTeamAutomaticallyRepeat { get; set; }
        public int? AlertTeamAutomaticallyRepeatAfterDays { get; set; }

        public string TeamMessageTemplateSubject { get; set; }
        public string TeamMessageTemplateText { get; set; }
        public bool TeamMessageChanged { get; set; }

        /// <summary>
        /// Kept as a string in the form: Save stores it through GetUtcSendingTimeDouble into
        /// SendTimeHour, and Get turns SendTimeHour back with GetLocalSendingTimeString.
        /// </summary>
        [Display(Name = "AlertSendingTime", ResourceType = typeof(Localization))]
        public string AlertSendingTime { get; set; }

        /// <summary>
        /// Copied to and from the RequireUserAuthentication column of TransferConfirmAlertConfig.
        /// </summary>
        public bool RequireUserAuthentication { get; set; }

        public ElectronicHandoverFormsModel()
        {
            InitialMessageChanged = false;
            RecipientMessageChanged = false;
            TransferringPersonMessageChanged = false;
            TeamMessageChanged = false;
        }

        /// <summary>
        /// Runs every write inside a transaction opened on the scope and commits only after the
        /// last statement; any exception rolls back and is rethrown, so the caller still sees the
        /// original error.
        /// </summary>
        public void Save()
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                try
                {
                    DbProperty.AM_MyDocumentsWorkflowText = Instructions;
                    // The four rules map to RuleType Receiver, Originator, Approval and
                    // Notification, and a null day count becomes 0: an empty recipient field with
                    // the alert switched on reaches UpdateRule as active with 0 days.
                    TransferConfirmAlertRule.UpdateRule(Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.Receiver, AlertRecipient, AlertRecipientAfterDays ?? 0, null);
                    TransferConfirmAlertRule.UpdateRule(Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.Originator, AlertTransferringPerson, AlertTransferringPersonAfterDays ?? 0, null);
                    TransferConfirmAlertRule.UpdateRule(Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.Approval, AlertManager, AlertManagerAfterDays ?? 0, null);
                    TransferConfirmAlertRule.UpdateRule(Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.Notification, AlertTeam, AlertTeamAfterDays ?? 0, AlertTeamRoleId);
                    // A template whose flag is false keeps its stored subject and body, whatever
                    // the posted fields contain; the Initialization template gets no UpdateRule
                    // call and is written only here.
                    if(InitialMessageChanged)
                    {
                        updateEmailTemplate(Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.Initialization, InitialMessageTemplateSubject, InitialMessageTemplateText);
                    }
                    if (RecipientMessageChanged)
                    {
                        updateEmailTemplate(Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.Receiver, RecipientMessageTemplateSubject, RecipientMessageTemplateText);
                    }
                    if (TransferringPersonMessageChanged)
                    {
                        updateEmailTemplate(Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.Originator, TransferringPersonMessageTemplateSubject, TransferringPersonMessageTemplateText);
                    }
                    if (ManagerMessageChanged)
                    {
                        updateEmailTemplate(Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.Approval, ManagerMessageTemplateSubject, ManagerMessageTemplateText);
                    }
                    if (TeamMessageChanged)
                    {
                        updateEmailTemplate(Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.Notification, TeamMessageTemplateSubject, TeamMessageTemplateText);
                    }
                    // With no WHERE clause, the update applies to every row of
                    // TransferConfirmAlertConfig and stores nothing if the table is empty; a null
                    // repeat value is written as NULL, which Get reads as repeat off.
                    scope.Connection.Execute(@"
                        UPDATE TransferConfirmAlertConfig
                            SET SendTimeHour = @time,
                            RepeatTeamAlertAfterDays = @repeat,
                            RequireUserAuthentication = @RequireUserAuthentication", new
                    {
                        time = AlertSendingTime.GetUtcSendingTimeDouble(),
                        repeat = AlertTeamAutomaticallyRepeatAfterDays,
                        RequireUserAuthentication = RequireUserAuthentication
                    }, scope.Transaction);
                    scope.CommitTransaction();
                }
                catch (Exception)
                {
                    scope.RollbackTransaction();
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds a model from stored data; any field whose rule or template is not found keeps its
        /// default (null text, false flag, null day count).
        /// </summary>
        public static ElectronicHandoverFormsModel Get()
        {
            var model = new ElectronicHandoverFormsModel();
            var rules = TransferConfirmAlertRule.GetAllRules();
            foreach (var record in rules)
            {
                // Rules are matched by id against the RuleType values; any other id, including the
                // Initialization value, falls to default and is ignored.
                switch (record.id)
                {
                    case (int)Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.Receiver:
                        model.AlertRecipient = record.Active;
                        model.AlertRecipientAfterDays = record.AlertAfterDays;
                        break;
                    case (int)Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.Originator:
                        model.AlertTransferringPerson = record.Active;
                        model.AlertTransferringPersonAfterDays = record.AlertAfterDays;
                        break;
                    case (int)Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.Approval:
                        model.AlertManager = record.Active;
                        model.AlertManagerAfterDays = record.AlertAfterDays;
                        break;
                    case (int)Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.Notification:
                        model.AlertTeam = record.Active;
                        model.AlertTeamAfterDays = record.AlertAfterDays;
                        model.AlertTeamRoleId = record.AlertRoleId;
                        break;
                    default:
                        break;
                }
            }
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // buffered: true reads all rows before the loop; templates are matched by
                // TransferConfirmAlertRuleId, so if two rows share a rule id, the one read last
                // fills the fields.
                var query = scope.Connection.Query<tEmailTemplate>("SELECT * FROM tEmailTemplate WHERE TransferConfirmAlertRuleId IS NOT NULL", transaction: scope.Transaction, buffered: true);
                foreach (var emailTemplateRecord in query)
                {
                    // The SQL already excludes NULL rule ids; this check is what allows .Value to
                    // be read from the nullable column.
                    if(emailTemplateRecord.TransferConfirmAlertRuleId is not null)
                    {
                        switch (emailTemplateRecord.TransferConfirmAlertRuleId.Value)
                        {
                            case (int)Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.Initialization:
                                model.InitialMessageTemplateSubject = emailTemplateRecord.mSubject;
                                model.InitialMessageTemplateText = emailTemplateRecord.mTextBody;
                                break;
                            case (int)Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.Receiver:
                                model.RecipientMessageTemplateSubject = emailTemplateRecord.mSubject;
                                model.RecipientMessageTemplateText = emailTemplateRecord.mTextBody;
                                break;
                            case (int)Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.Originator:
                                model.TransferringPersonMessageTemplateSubject = emailTemplateRecord.mSubject;
                                model.TransferringPersonMessageTemplateText = emailTemplateRecord.mTextBody;
                                break;
                            case (int)Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.Approval:
                                model.ManagerMessageTemplateSubject = emailTemplateRecord.mSubject;
                                model.ManagerMessageTemplateText = emailTemplateRecord.mTextBody;
                                break;
                            case (int)Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.Notification:
                                model.TeamMessageTemplateSubject = emailTemplateRecord.mSubject;
                                model.TeamMessageTemplateText = emailTemplateRecord.mTextBody;
                                break;
                        }
                    }
                }
                var config = TransferConfirmAlertConfig.Get();
                // GetLocalSendingTimeString is the counterpart of the conversion Save applies to
                // AlertSendingTime.
                model.AlertSendingTime = config.SendTimeHour.GetLocalSendingTimeString();
                model.AlertTeamAutomaticallyRepeatAfterDays = config.RepeatTeamAlertAfterDays;
                model.RequireUserAuthentication = config.RequireUserAuthentication;
                // True only when a repeat value is stored.
                model.AlertTeamAutomaticallyRepeat = config.RepeatTeamAlertAfterDays != null;
                model.Instructions = DbProperty.AM_MyDocumentsWorkflowText;
            }
            return model;
        }
        
        /// <summary>
        /// Replaces the subject and body of the template linked to one rule, in its own scope and
        /// transaction. The two tLocalization updates compare the new text with the stored text, so
        /// they must run before the tEmailTemplate update; if they ran afterwards, the texts would
        /// match and no translation would be flagged.
        /// </summary>
        private void updateEmailTemplate(Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType rule, string subject, string message)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                try
                {
                    // Flags subject translations only when the subject really changes. With stored
                    // 'Reminder' and new 'Reminder!', the subquery yields the template id and that
                    // record's mSubject rows get NeedsUpdate = 1; with an equal subject it yields
                    // no row, iRecordId = NULL matches nothing and translations stay untouched. A
                    // stored NULL subject never compares as different, and the scalar subquery
                    // expects at most one differing template per rule.
                    scope.Connection.Execute(@"
                        UPDATE tLocalization SET NeedsUpdate = 1 WHERE (sTable = 'tEmailTemplate' AND sAttribute = 'mSubject' AND iRecordId =
                            (SELECT id FROM tEmailTemplate WHERE TransferConfirmAlertRuleId=@ruleId AND mSubject != @subject));", new
                    {
                        ruleId = (int)rule,
                        subject = subject
                    }, scope.Transaction);
                    // Applies the same check to the body text, flagging tLocalization rows of
                    // attribute mTextBody.
                    scope.Connection.Execute(@"
                        UPDATE tLocalization SET NeedsUpdate = 1 WHERE (sTable = 'tEmailTemplate' AND sAttribute = 'mTextBody' AND iRecordId =
                            (SELECT id FROM tEmailTemplate WHERE TransferConfirmAlertRuleId=@ruleId AND mTextBody != @message));", new
                    {
                        ruleId = (int)rule,
                        message = message
                    }, scope.Transaction);
                    // Matched by rule id only, so every template row linked to the rule receives
                    // the new subject and body.
                    scope.Connection.Execute(@"
                        UPDATE tEmailTemplate
                        SET mSubject = @subject,
                        mTextBody = @message
                        WHERE TransferConfirmAlertRuleId = @ruleId", new
                    {
                        ruleId = (int)rule,
                        subject = subject,
                        message = message
                    }, scope.Transaction);
                    // Commits only after all three statements succeed; any failure rolls back all
                    // three and rethrows to Save, whose own catch then rolls back as well.
                    scope.CommitTransaction();
                }
                catch(Exception)
                {
                    scope.RollbackTransaction();
                    throw;
                }
            }
        }
    }
}
