/*
 * Lists the placeholder names that are offered for the subject and for the body of a transfer
 * alert message, chosen by the alert rule type. Each name is passed through Wrap before it is
 * added. NONE gives an empty list, each handled rule type gives a fixed list, and any other rule
 * type throws NotSupportedException. Both lists are the same for reminders, while the body list
 * for escalations also contains NotConfirmedDocuments.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using System;
using Dapper;
using Mimerex.WebApp.Infrastructure.Data;

namespace Mimerex.WebApp.Models.SettingsAM
{
    public class MessageTemplateModel
    {
        public TransferConfirmAlertRule.RuleType EhfRuleType { get; set; }
        public string Subject { get; set; }
        public string TextBody { get; set; }

        /// <summary>
        /// Starts with rule type NONE and empty texts, so both variable lists come back empty until
        /// a rule type is set.
        /// </summary>
        public MessageTemplateModel()
        {
            this.EhfRuleType = TransferConfirmAlertRule.RuleType.NONE;
            this.Subject = string.Empty;
            this.TextBody = string.Empty;
        }

        /// <summary>
        /// Builds a new list on each call from EhfRuleType alone; Subject and TextBody are not
        /// read.
        /// </summary>
        public List<string> GetSubjectVariables()
        {
            var result = new List<string>();

            // NONE is handled here and returns an empty list, so it never reaches the default
            // branch below.
            if (this.EhfRuleType != TransferConfirmAlertRule.RuleType.NONE)
            {
                switch (this.EhfRuleType)
                {
                    // Sender and receiver reminders share the nine names, which are added in
                    // alphabetical order.
                    case TransferConfirmAlertRule.RuleType.TRANSFER_SENDER_REMINDER:
                    case TransferConfirmAlertRule.RuleType.TRANSFER_RECEIVER_REMINDER:
                        result.Add("Date".Wrap());
                        result.Add("FromAlertDays".Wrap());
                        result.Add("FromPersonName".Wrap());
                        result.Add("MyDocumentsURL".Wrap());
                        result.Add("TeamAlertDays".Wrap());
                        result.Add("Text".Wrap());
                        result.Add("ToAlertDays".Wrap());
                        result.Add("ToPersonName".Wrap());
                        result.Add("TransferNumber".Wrap()); 
                        break;
                    // Escalations get three names, for example FromPersonName, MyDocumentsURL and
                    // TeamAlertDays.
                    case TransferConfirmAlertRule.RuleType.TRANSFER_SENDER_ESCALATION:
                    case TransferConfirmAlertRule.RuleType.TRANSFER_RECEIVER_ESCALATION:
                        result.Add("FromPersonName".Wrap());
                        result.Add("MyDocumentsURL".Wrap());
                        result.Add("TeamAlertDays".Wrap());
                        break;
                    // The takeover escalation gets two names for the subject, while the body list
                    // for the same type has three.
                    case TransferConfirmAlertRule.RuleType.TAKEOVER_RECEIVER_ESCALATION:
                        result.Add("MyDocumentsURL".Wrap());
                        result.Add("TeamAlertDays".Wrap());
                        break;
                    // Any rule type without a case here throws, so a new rule type needs a case in
                    // both methods.
                    default:
                        throw new NotSupportedException();
                }
            }

            return result;
        }

        /// <summary>
        /// Follows the same switch as GetSubjectVariables, with the same NONE and default behavior.
        /// </summary>
        public List<string> GetMessageVariables()
        {
            var result = new List<string>();

            if (this.EhfRuleType != TransferConfirmAlertRule.RuleType.NONE)
            {
                switch (this.EhfRuleType)
                {
                    case TransferConfirmAlertRule.RuleType.TRANSFER_SENDER_REMINDER:
                    case TransferConfirmAlertRule.RuleType.TRANSFER_RECEIVER_REMINDER:
                        result.Add("Date".Wrap());
                        result.Add("FromAlertDays".Wrap());
                        result.Add("FromPersonName".Wrap());
                        result.Add("MyDocumentsURL".Wrap());
                        result.Add("TeamAlertDays".Wrap());
                        result.Add("Text".Wrap());
                        result.Add("ToAlertDays".Wrap());
                        result.Add("ToPersonName".Wrap());
                        result.Add("TransferNumber".Wrap());
                        break;
                    case TransferConfirmAlertRule.RuleType.TRANSFER_SENDER_ESCALATION:
                    case TransferConfirmAlertRule.RuleType.TRANSFER_RECEIVER_ESCALATION:
                        result.Add("FromPersonName".Wrap());
                        result.Add("MyDocumentsURL".Wrap());
                        // NotConfirmedDocuments is offered only in the body, never in the subject.
                        result.Add("NotConfirmedDocuments".Wrap());
                        result.Add("TeamAlertDays".Wrap());
                        break;
                    case TransferConfirmAlertRule.RuleType.TAKEOVER_RECEIVER_ESCALATION:
                        result.Add("MyDocumentsURL".Wrap());
                        result.Add("NotConfirmedDocuments".Wrap());
                        result.Add("TeamAlertDays".Wrap());
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }

            return result;
        }
    }
}
