using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// A diary row of the vAct view; rows that are not acts (approvals, ticket changes) have no
    /// iActId.
    /// </summary>
    [Table("dbo.vAct")]
    public partial class vAct
    {
        public virtual int? iActId { get; set; }

        public virtual int? liActKindId { get; set; }

        public virtual int? ActOperationId { get; set; }

        public virtual int? liActFromPersonId { get; set; }

        public virtual int liActHdTicketId { get; set; }

        public virtual string sAct { get; set; }

        public virtual string mActNotice { get; set; }

        // The vAct columns the act detail shows (the view carries them from tAct).
        public virtual DateTime? dAct { get; set; }

        public virtual string sActFrom { get; set; }

        public virtual string sActTo { get; set; }

        public virtual string sActToEmail { get; set; }

        public virtual string sActCc { get; set; }

        public virtual int? liActHdTicketApprovalItemId { get; set; }

        // The act's costs (its detail's Cost template).
        public virtual double? nActWorkHours { get; set; }

        public virtual double? nActTravelHours { get; set; }

        public virtual double? nActTravelKm { get; set; }

        public virtual bool bNoCharge { get; set; }

    }
}
