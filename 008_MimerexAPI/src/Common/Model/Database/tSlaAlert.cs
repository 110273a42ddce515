/*
 * Maps dbo.tSlaAlert. No property is a key and none is named Id, so Dapper.Contrib can Insert
 * these rows, but Get, Update and Delete find no key to use.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tSlaAlert")]
    public partial class tSlaAlert
    {
        public virtual DateTime? dHdTicketDeadline { get; set; }

        public virtual DateTime dSent { get; set; }

        public virtual DateTime? FirstReactionDeadline { get; set; }

        public virtual DateTime? InternalTargetDeadline { get; set; }

        public virtual int liHdTicketId { get; set; }

        public virtual int liSlaAlertRuleId { get; set; }

        public virtual string sError { get; set; }

        public virtual string sTo { get; set; }
    }
}
