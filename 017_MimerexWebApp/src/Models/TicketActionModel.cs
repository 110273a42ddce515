/*
 * Base for actions on one ticket: a subclass sets TicketId through a constructor or binding and
 * implements Execute, and the Ticket property reads the tHdTicket row for that id within a
 * ConnectionScope and caches it for later reads. Assigning Ticket updates TicketId, so the two
 * agree after a set. The nested exception carries the ticket id alongside the validation message.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Dapper.Contrib.Extensions;
using Mimerex.WebApp.Infrastructure;
using Mimerex.API.SD.Exceptions;

namespace Mimerex.WebApp.Models
{
    public abstract class TicketActionModel
    {
        public int TicketId { get; set; }
        public bool Popup { get; set; }
        private tHdTicket _ticket = null;
        public bool userNameIsEmpty { get; set; }

        public abstract void Execute();

        public tHdTicket Ticket
        {
            get
            {
                // Loads only when nothing is cached and the id is positive. With TicketId 0 the
                // getter returns null without querying. A lookup that finds no row leaves the
                // cache null, so the next read queries again.
                if (_ticket == null && TicketId > 0)
                {
                    using (var scope = ConnectionScope.Get())
                    {
                        _ticket = scope.Connection.Get<tHdTicket>(TicketId, scope.Transaction);
                    }
                }
                return _ticket;
            }
            set
            {
                // A null ticket resets TicketId to 0, which the getter treats as no ticket.
                // Otherwise the id is taken from the entity, so any later reload fetches the same
                // row.
                if (value == null)
                {
                    TicketId = 0;
                }
                else
                {
                    TicketId = value.iHdTicketId;
                }
                _ticket = value;
            }
        }

        public TicketActionModel()
        {
            TicketId = 0;
        }

        public TicketActionModel(int id)
        {
            TicketId = id;
        }

        public class TicketActionValidationException : ValidationException
        {
            public int TicketId { get; private set; }
            public TicketActionValidationException(int ticketId, string message) : base(message)
            {
                TicketId = ticketId;
            }
            public TicketActionValidationException(int ticketId, string format, params object[] args) : base(format, args)
            {
                TicketId = ticketId;
            }
        }
    }
}
