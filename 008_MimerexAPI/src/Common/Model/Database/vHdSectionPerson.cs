/*
 * Maps the notification flag columns of dbo.vHdSectionPerson, one per event, with no id columns.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.vHdSectionPerson")]
    public partial class vHdSectionPerson
    {
        public virtual bool bHdSectionPersonNotifySolverOnHdTicketOpen { get; set; }

        /// <summary>
        /// Unlike its neighbours this flag is nullable, so null stays distinct from false.
        /// </summary>
        public virtual bool? bHdSectionPersonNotifySolverOnHdTicketPassed { get; set; }

        public virtual bool bHdSectionPersonNotifyUserOnHdTicketCreated { get; set; }

        public virtual bool bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged { get; set; }

        public virtual bool bHdSectionPersonNotifyUserOnHdTicketResolved { get; set; }

        public virtual bool bHdSectionPersonNotifyUserOnHdTicketSolverOpen { get; set; }

        /// <summary>
        /// Mapped as int?, not bool like the others, so callers compare a number.
        /// </summary>
        public virtual int? bNotifySolverOnHdTicketReturnedToOperators { get; set; }
    }
}
