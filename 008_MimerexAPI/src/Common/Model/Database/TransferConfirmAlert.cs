using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// A reminder sent about an unsigned handover protocol: which document, by which rule
    /// (TransferConfirmAlertRule.id), to which person (null for a team member), when.
    /// </summary>
    [Table("dbo.TransferConfirmAlert")]
    public partial class TransferConfirmAlert
    {
        [Key]
        public virtual int id { get; set; }

        public virtual int? DocumentId { get; set; }

        public virtual int? RuleId { get; set; }

        public virtual int? PersonId { get; set; }

        public virtual DateTime? SentDate { get; set; }
    }
}
