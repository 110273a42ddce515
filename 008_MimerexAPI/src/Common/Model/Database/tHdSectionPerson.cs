/*
 * Maps dbo.tHdSectionPerson for Dapper.Contrib: a row of notification switches tied to a section
 * through liHdSectionPersonHdSectionId, with a database-generated key that Insert leaves out.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tHdSectionPerson")]
    public partial class tHdSectionPerson
    {
        public virtual bool? bHdSectionPersonNotifySolverOnHdTicketCreated { get; set; }

        public virtual bool? bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged { get; set; }

        public virtual bool? bHdSectionPersonNotifySolverOnHdTicketOpen { get; set; }

        public virtual bool? bHdSectionPersonNotifySolverOnHdTicketPassed { get; set; }

        public virtual bool? bHdSectionPersonNotifySolverOnNewMessageReceived { get; set; }

        public virtual bool? bHdSectionPersonNotifyUserOnHdTicketCreated { get; set; }

        public virtual bool? bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged { get; set; }

        /// <summary>
        /// This is the only switch here that is a plain bool; the other nine are bool?, so they can
        /// hold null as well as false, and a reader must decide how null counts.
        /// </summary>
        public virtual bool bHdSectionPersonNotifyUserOnHdTicketResolved { get; set; }

        public virtual bool? bHdSectionPersonNotifyUserOnHdTicketSolverOpen { get; set; }

        public virtual bool? bNotifySolverOnHdTicketReturnedToOperators { get; set; }

        [Key]
        public virtual int iHdSectionPersonId { get; set; }

        public virtual int liHdSectionPersonHdSectionId { get; set; }
    }
}
