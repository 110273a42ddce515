using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TransferConfirmAlertRule")]
    public partial class TransferConfirmAlertRule
    {
        /// <summary>
        /// The rule row's id (TransferConfirmAlertRule.id) and its e-mail template's
        /// tEmailTemplate.TransferConfirmAlertRuleId: 2 the recipient, 3 the technician handing over,
        /// 4 the team (with its role), 5 the recipient's manager, as the given queries read them;
        /// 1 is the first message sent on the transfer, a template without a rule row.
        /// </summary>
        public enum RuleType
        {
            // The message-template choices of the web app's settings (017 MessageTemplateModel).
            NONE = 0,
            Initialization = 1,
            Receiver = 2,
            Originator = 3,
            Notification = 4,
            Approval = 5,
            // The same rows as the web app's ElectronicHandoverService names them.
            OnTransfer = Initialization,
            OnTransferUser = Receiver,
            OnTransferByUser = Originator,
            OnTransferUserTeamMember = Notification,
            TRANSFER_SENDER_REMINDER = 6,
            TRANSFER_RECEIVER_REMINDER = 7,
            TRANSFER_SENDER_ESCALATION = 8,
            TRANSFER_RECEIVER_ESCALATION = 9,
            TAKEOVER_RECEIVER_ESCALATION = 10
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
