/*
 * Maps rows of the tblTransferConfirmationAlertRule table to a Dapper.Contrib entity and looks up
 * one rule by its RuleType through a predicate on the Rule column.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("tblTransferConfirmationAlertRule")]
    [SharedCounter("TransferConfirmAlertRule")]
    public class TransferConfirmAlertRule : BaseModel<TenantContext>
    {
        /// <summary>
        /// The alert rules start at 1; NONE (0) is an unset choice on the message-template form.
        /// </summary>
        public enum RuleType
        {
            /// <summary>
            /// The following members take 2 to 4 implicitly, so AlertManager is 4 and the explicit
            /// values 5 to 9 follow without overlap.
            /// </summary>
            AlertRecipient = 1,
            AlertTransferringPerson,
            AlertTeam,
            AlertManager,
            // The message-template choices of the settings form (MessageTemplateModel).
            NONE = 0,
            TRANSFER_SENDER_REMINDER = 5,
            TRANSFER_RECEIVER_REMINDER = 6,
            TRANSFER_SENDER_ESCALATION = 7,
            TRANSFER_RECEIVER_ESCALATION = 8,
            TAKEOVER_RECEIVER_ESCALATION = 9
        }

        public int Id { get; set; }
        public bool Active { get; set; }
        public RuleType Rule { get; set; }
        public int AfterDays { get; set; }
        public int? Team { get; set; }
        public bool? RepeatUntilAccepted { get; set; }
        public int? RepeatAfterDays { get; set; }
        public string? Subject { get; set; }
        public string? Text { get; set; }

        /// <summary>
        /// Builds an equality predicate on Rule and returns what GetItem yields; because the return
        /// type is nullable, callers must handle a rule type with no stored row.
        /// </summary>
        public static TransferConfirmAlertRule? GetRuleByType(RuleType ruleType)
        {
            Predicate pred = new Predicate(nameof(Rule), Equality.Equal, ruleType);
            return GetItem<TransferConfirmAlertRule>(pred);
        }
    }
}
