/*
 * Manages a ticket's participant list: reading it (optionally without the requester), and adding
 * or removing person IDs. Add and Remove check that the ticket exists, then let the system person
 * through or require CheckForRights before writing. Add also drops IDs that are already
 * participants, as well as the guest and system persons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Resources;
using Mimerex.API.SD.Repository;

namespace Mimerex.API.SD.Service.Implementation
{
    internal class TicketParticipantService : ServiceBase, ITicketParticipantService
    {
        private readonly ITicketRepository ticketRepository;
        private readonly ITicketParticipantRepository ticketParticipantRepository;
        private readonly IPersonRepository personRepository;
        private readonly Common.Service.ICurrentPersonService currentPersonService;
        private readonly Common.Service.IPersonRightsService personRightsService;

        public TicketParticipantService(ITicketRepository ticketRepository, ITicketParticipantRepository ticketParticipantRepository, IPersonRepository personRepository, Common.Service.ICurrentPersonService currentPersonService, Common.Service.IPersonRightsService personRightsService)
        {
            this.ticketRepository = ticketRepository;
            this.ticketParticipantRepository = ticketParticipantRepository;
            this.personRepository = personRepository;
            this.currentPersonService = currentPersonService;
            this.personRightsService = personRightsService;
        }

        /// <summary>
        /// Throws ArgumentException, with the parameter name as its message, when the ticket does
        /// not exist. With ignoreRequester the ticket is loaded again and its requester is filtered
        /// out; the Where is lazy and runs when the caller enumerates the result.
        /// </summary>
        public IEnumerable<tPerson> Get(int ticketId, bool ignoreRequester = false)
        {
            Log.Trace("{TicketId} {IgnoreRequester}", ticketId, ignoreRequester);

            if (!ticketRepository.Exists(ticketId))
                throw new ArgumentException(nameof(ticketId));

            var allParticipants = ticketParticipantRepository.Get(ticketId);

            if (ignoreRequester)
            {
                var ticketDetails = ticketRepository.GetById(ticketId);
                return allParticipants.Where(p => p.iPersonId != ticketDetails.liHdTicketUserPersonId);
            }

            return allParticipants;
        }

        public void Add(int ticketId, IEnumerable<int> idsToAdd)
        {
            Log.Trace("{TicketId}", ticketId);

            // A null list returns before the ticket lookup, so a missing ticket is not reported in
            // that case.
            if (idsToAdd == null) return;

            var ticket = ticketRepository.GetById(ticketId);
            if (ticket == null)
                throw new ArgumentException(nameof(ticketId));
            
            var guestPerson = personRepository.GetGuest();
            var systemPerson = personRepository.GetSystem();
            var currentPerson = currentPersonService.Get();

            // The system person skips the rights check; anyone else must pass CheckForRights.
            if (currentPerson.iPersonId != systemPerson.iPersonId && !CheckForRights(currentPerson.iPersonId, ticketId))
                throw new UnauthorizedAccessException(Localization.AddTicketParticipantUnauthorizedAccessException);

            var alreadyParticipant = ticketParticipantRepository.Get(ticketId).Select(p => p.iPersonId);
            var specialPersonIdsToIgnore = new List<int>() { guestPerson.iPersonId, systemPerson.iPersonId }; // GUEST and SYSTEM can't be participants
            
            // Except yields distinct values, so duplicates in idsToAdd collapse: for idsToAdd {5,
            // 5, 7} with participants {7}, only 5 is added. The query is lazy, so Any and the
            // repository's Add each enumerate it.
            var participantsToAdd = idsToAdd.Except(alreadyParticipant).Except(specialPersonIdsToIgnore).Select(personId => new TicketRequestParticipant { TicketId = ticketId, PersonId = personId });

            if (participantsToAdd.Any())
                ticketParticipantRepository.Add(participantsToAdd);
        }
        
        public void Remove(int ticketId, IEnumerable<int> idsToRemove)
        {
            Log.Trace("{TicketId}", ticketId);

            // Unlike Add, guest and system IDs are not filtered here, and an empty list still goes
            // through the existence and rights checks.
            if (idsToRemove == null) return;
            if (!ticketRepository.Exists(ticketId))
                throw new ArgumentException(nameof(ticketId));

            var systemPerson = personRepository.GetSystem();
            var currentPerson = currentPersonService.Get();

            if (currentPerson.iPersonId != systemPerson.iPersonId && !CheckForRights(currentPerson.iPersonId, ticketId))
                throw new UnauthorizedAccessException(Localization.RemoveTicketParticipantUnauthorizedAccessException);

            if (idsToRemove.Any())
                ticketParticipantRepository.Remove(ticketId, idsToRemove);
        }

        /// <summary>
        /// Grants rights to the ticket's requester or a participant. It also grants them to any
        /// member of a Manager, Operator or Solver section role; that last check is given no
        /// section or ticket ID.
        /// </summary>
        private bool CheckForRights(int currentPersonId, int ticketId)
        {
            return personRightsService.IsTicketRequester(currentPersonId, ticketId) ||
                   personRightsService.IsTicketParticipant(currentPersonId, ticketId) ||
                   personRightsService.IsAnySectionRoleMember(currentPersonId, SectionRoles.Manager | SectionRoles.Operator | SectionRoles.Solver);
        }
    }
}
