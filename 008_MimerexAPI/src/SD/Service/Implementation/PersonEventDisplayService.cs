/*
 * Handles per-person display state for ticket events. Removing a ticket's approval item and
 * marking an act as read both reject ids of zero or less with an ArgumentException. Marking as
 * read applies to the given person or, when no id is given, to the current person, and then
 * recalculates that person's unread event count for the act.
 */
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.SD.Model.Database;
using Mimerex.API.SD.Repository;
using System;

namespace Mimerex.API.SD.Service.Implementation
{
    internal class PersonEventDisplayService : ServiceBase, IPersonEventDisplayService
    {
        private readonly IPersonEventDisplayRepository personEventDisplayRepository;
        private readonly ICurrentPersonService currentPersonService;
        private readonly IPersonRepository personRepository;
        private readonly ITicketRepository ticketRepository;

        public PersonEventDisplayService(IPersonEventDisplayRepository personEventDisplayRepository, ICurrentPersonService currentPersonService, IPersonRepository personRepository, ITicketRepository ticketRepository) { 
            this.personEventDisplayRepository = personEventDisplayRepository;
            this.currentPersonService = currentPersonService;
            this.personRepository = personRepository;
            this.ticketRepository = ticketRepository;
        }

        public void RemoveTicketApprovalItem(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);
            // The exception's message is just the parameter name.
            if (ticketId <= 0) throw new ArgumentException("ticketId");
            personEventDisplayRepository.RemoveTicketApprovalItem(ticketId);
        }

        public void MarkActAsRead(int actId, int? personId = null)
        {
            Log.Trace("{PersonId} {ActId}", personId, actId);
            if (actId <= 0) throw new ArgumentException("actId");
            tPerson person;
            if (personId != null)
            {
                person = personRepository.GetById(personId.Value);
            }
            else
            {
                person = currentPersonService.Get();
            }
            // A person who cannot be found, an app, a guest or the system person is silently
            // ignored, so nothing is marked and no count is recalculated.
            if (person != null && !person.App && !person.bPersonGuest && !person.bPersonSystem)
            {
                personEventDisplayRepository.MarkActAsRead(actId, person.iPersonId);
                // Runs after the act is marked so the recalculated unread events already reflect
                // it; the middle argument is passed as null.
                ticketRepository.RecalcUnreadEvents(person.iPersonId, null, actId);
            }
        }
    }
}
