using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TransferConfirmAlertRule")]
    public partial class TransferConfirmAlertRule
    {
        public enum RuleType
        {
            AlertRecipient = 1,
            AlertTransferringPerson = 2,
            AlertTeam = 3,
            AlertManager = 4,
            // The message-template choices of the web app's settings (017 MessageTemplateModel).
            NONE = 0,
            TRANSFER_SENDER_REMINDER = 5,
            TRANSFER_RECEIVER_REMINDER = 6,
            TRANSFER_SENDER_ESCALATION = 7,
            TRANSFER_RECEIVER_ESCALATION = 8,
            TAKEOVER_RECEIVER_ESCALATION = 9
        }

        public virtual bool Active { get; set; }

        public virtual int AfterDays { get; set; }

        [Key]
        public virtual int Id { get; set; }

        public virtual int? RepeatAfterDays { get; set; }

        public virtual bool? RepeatUntilAccepted { get; set; }

        public virtual RuleType Rule { get; set; }

        public virtual string Subject { get; set; }

        public virtual int? Team { get; set; }

        public virtual string Text { get; set; }
    }
}
