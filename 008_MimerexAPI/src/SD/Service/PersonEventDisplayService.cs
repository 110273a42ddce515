/*
 * Removes ticket approval display items and marks acts as read for a person, then recalculates
 * that person's unread-event counts for the marked act.
 */
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Common.Repository.Interfaces;

namespace Mimerex.API.SD.Service;

internal class PersonEventDisplayService(IPersonEventDisplayRepository personEventDisplayRepository,
    ICurrentPersonService currentPersonService, IPersonRepository personRepository, ITicketRepository ticketRepository)
    : ServiceBase, IPersonEventDisplayService
{

    public void RemoveTicketApprovalItem(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);

        // Zero or negative ids are rejected with an ArgumentException before any repository call.
        if(ticketId <= 0)
        {
            throw new ArgumentException(nameof(ticketId));
        }

        personEventDisplayRepository.RemoveTicketApprovalItem(ticketId);
    }

    public void MarkActAsRead(int actId, int? personId = null)
    {
        Log.Trace("{PersonId} {ActId}", personId, actId);

        if (actId <= 0)
        {
            throw new ArgumentException(nameof(actId));
        }

        // An explicit personId takes precedence; otherwise the current person is used, which may
        // be null.
        tPerson? person;
        if (personId != null)
        {
            person = personRepository.GetById(personId.Value);
        }
        else
        {
            person = currentPersonService.Get();
        }

        // App, guest, system and unknown persons are ignored without error.
        if (person != null && !person.App && !person.bPersonGuest && !person.bPersonSystem)
        {
            personEventDisplayRepository.MarkActAsRead(actId, person.iPersonId);

            ticketRepository.RecalcUnreadEvents(person.iPersonId, null, actId, null);
        }
    }
}
