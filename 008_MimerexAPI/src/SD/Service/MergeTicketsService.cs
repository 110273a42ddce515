using System.Collections.Generic;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Context.DB;

namespace Mimerex.API.SD.Service
{
    /// <summary>
    /// Merges source tickets into a destination ticket inside one transaction: the sources'
    /// relations are redirected to the destination (duplicates and those that would close a loop
    /// dropped), their object links and acts move to the destination, and each source is closed.
    /// </summary>
    internal class MergeTicketsService : ServiceBase, IMergeTicketsService
    {
        private readonly IDbContext dbContext;
        private readonly ITicketsMergeRepository ticketsMergeRepository;
        private readonly ITicketNodeRepository ticketNodeRepository;
        private readonly IActRepository actRepository;
        private readonly ICloseTicketService closeTicketService;
        private readonly ICurrentPersonService currentPersonService;
        private readonly IPersonRepository personRepository;

        public MergeTicketsService(
            IDbContext dbContext,
            ITicketsMergeRepository ticketsMergeRepository,
            ITicketNodeRepository ticketNodeRepository,
            IActRepository actRepository,
            ICloseTicketService closeTicketService,
            ICurrentPersonService currentPersonService,
            IPersonRepository personRepository)
        {
            this.dbContext = dbContext;
            this.ticketsMergeRepository = ticketsMergeRepository;
            this.ticketNodeRepository = ticketNodeRepository;
            this.actRepository = actRepository;
            this.closeTicketService = closeTicketService;
            this.currentPersonService = currentPersonService;
            this.personRepository = personRepository;
        }

        public bool CheckCyclicRelationsBeforeMergingTicket(IEnumerable<int> ticketsIds, int destinationTicketId)
        {
            Log.Trace("{DestinationTicketId}", destinationTicketId);
            return ticketsMergeRepository.IsThereCyclicRelationBetweenTickets(ticketsIds, destinationTicketId);
        }

        /// <summary>
        /// Without removeRelations a merge whose relations would form a cycle is refused with a
        /// ValidationException before anything is written. Returns the destination ticket id.
        /// </summary>
        public int Merge(IEnumerable<int> sourceTicketsIds, int destinationTicketId, bool removeRelations)
        {
            Log.Trace("{DestinationTicketId} {RemoveRelations}", destinationTicketId, removeRelations);
            // The call carries no person: the signed-in person merges, or the system person.
            int personId = currentPersonService.Get()?.iPersonId ?? personRepository.GetSystem().iPersonId;

            using var scope = dbContext.GetScope();
            scope.BeginTransaction();

            if (!removeRelations && ticketsMergeRepository.IsThereCyclicRelationBetweenTickets(sourceTicketsIds, destinationTicketId))
                throw new ValidationException("SourceTicketId", Localization.RelationCannotBeCreatedDueToCyclicCondition);

            foreach (int sourceTicketId in sourceTicketsIds)
            {
                ticketsMergeRepository.RemoveDuplicityRelationBeforeMergingTickets(sourceTicketId, destinationTicketId);
                ticketsMergeRepository.RemoveRelationBeforeMergingTickets(sourceTicketId, destinationTicketId);
                ticketNodeRepository.SwitchTicketNode(sourceTicketId, destinationTicketId);
                actRepository.ChangeTicketId(sourceTicketId, destinationTicketId);
                closeTicketService.Close(sourceTicketId, personId, Ticket.CloseFlags.IgnoreRights);
            }

            scope.CommitTransaction();
            return destinationTicketId;
        }
    }
}
