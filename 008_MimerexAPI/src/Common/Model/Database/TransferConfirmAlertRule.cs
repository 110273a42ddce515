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
            AlertManager = 4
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
