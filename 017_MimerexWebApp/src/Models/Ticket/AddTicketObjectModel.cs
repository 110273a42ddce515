/*
 * Links an object to a ticket on behalf of the current person. The requester is read from the
 * ticket when a ticket id is set; otherwise it is the current person.
 */
namespace Mimerex.WebApp.Models.Ticket
{
    using Mimerex.API.SD;
    using Mimerex.WebApp.Infrastructure;
    using Database;

    public class AddTicketObjectModel
    {
        #region Properties
        public int? TicketId { get; set; }

        public int? ObjectId { get; set; }

        /// <summary>
        /// Computed on every read: the ticket is loaded each time, and the result is null when no
        /// ticket is found.
        /// </summary>
        public int? RequesterId
        {
            get
            {
                if (TicketId.HasValue)
                {
                    var ticket = tHdTicket.Get(TicketId.Value);
                    return ticket?.liHdTicketUserPersonId;
                }
                else
                {
                    return PersonPrincipal.CurrentPersonId;
                }
            }
        }
        #endregion

        public AddTicketObjectModel()
        {
        }

        public AddTicketObjectModel(int? ticketId):this()
        {
            this.TicketId = ticketId;
        }

        public void Create()
        {
            // Does nothing unless both ids are present.
            if (this.TicketId != null && this.ObjectId != null)
            {
                Relation.CreateWithObject(this.TicketId.Value, this.ObjectId.Value, PersonPrincipal.CurrentPersonId);
            }
        }
    }
}
