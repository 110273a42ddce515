/*
 * Maps dbo.TicketStateLoc for Dapper.Contrib, with texts per LocaleId; with no [Key],
 * [ExplicitKey] or property named id, Dapper.Contrib's Get, Update and Delete cannot be used on
 * it.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketStateLoc")]
    public partial class TicketStateLoc
    {
        public virtual string CustomMessageForApproverTemplate { get; set; }

        public virtual string CustomNotificationForRequesterTemplate { get; set; }

        public virtual string Description { get; set; }

        public virtual int LocaleId { get; set; }

        public virtual string SolverInstructions { get; set; }

        public virtual string TicketState { get; set; }
    }
}
