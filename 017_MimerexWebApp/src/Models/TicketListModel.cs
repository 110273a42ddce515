/*
 * Builds the grid models behind ticket lists. TicketListModel only pairs a ticket id with a plain
 * tickets grid. TicketsListModel chooses the grid type, title and name from the list type and from
 * the person or shared mailbox the list is for. It also loads the saved grid state for the two
 * person-specific grids.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Tickets;
using Mimerex.WebApp.Resources;
using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// data for general grid with tickets
    /// </summary>
    public class TicketListModel
    {
        public int TicketId;
        public TicketsGrid Grid { get; protected set; }

        public TicketListModel() : this(0) { }
        public TicketListModel(int id)
        {
            TicketId = id;
            Grid = new TicketsGrid();
        }
    }

    public class TicketsListModel
    {
        public TicketsGrid Grid { get; set; }

        public int TicketId { get; set; }
        public int RequesterId { get; set; }
        public string Name { get; set; } = "";
        public string Title { get; set; } = "";
        public TicketsListTypes TicketsListType { get; set; }

        public TicketsListModel() { }

        public TicketsListModel(TicketsListTypes type, int? ticketId = null, int? personId = null, string sharedEmail = null)
        {
            TicketsListType = type;

            // With neither a person nor a shared email, the list falls back to the signed-in
            // person. A shared email alone leaves personId empty.
            if (!personId.HasValue && string.IsNullOrEmpty(sharedEmail))
                personId = PersonPrincipal.CurrentPersonId;

            string personName = string.Empty;
            // The name is looked up only for person-specific lists, and a missing person gives an
            // empty name.
            if (personId.HasValue && type != TicketsListTypes.AllTickets)
            {
                tPerson person = tPerson.Get(personId.Value);
                personName = person == null ? "" : person.sPerson;
            }

            // Types other than the three handled here leave Grid null and the titles empty.
            if (type == TicketsListTypes.AllTickets)
            {
                Grid = new TicketsGrid();
                Title = Localization.Tickets;
            }

            if (type == TicketsListTypes.RequesterTickets)
            {
                RequesterId = personId.HasValue ? personId.Value : 0;
                Grid = new RequesterTicketsGrid(RequesterId);
                Grid.LoadState();
                // The requester title always ends with " - " and the name, even when the name is
                // empty.
                Name = Title = Localization.RequesterTickets + " - " + personName;
            }

            if (type == TicketsListTypes.Communication)
            {
                int person = personId.HasValue ? personId.Value : 0;
                Grid = new PersonCommunicationGrid(person, sharedEmail);
                Grid.LoadState();
                // Here the separator is added only when a name was found, so a shared-email list
                // without a person shows just the base title.
                Name = Title = Localization.PersonCommunication + (string.IsNullOrEmpty(personName) ? "" : " - " + personName);
            }

            // A missing ticket id is stored as 0.
            TicketId = ticketId.HasValue ? ticketId.Value : 0;
        }
    }
}
