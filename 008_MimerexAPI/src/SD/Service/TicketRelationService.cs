/*
 * Manages two kinds of ticket links: typed relations between two tickets, and links between a
 * ticket and object nodes. Every write opens a scope from dbContext and begins a transaction, and
 * it commits only when no step throws. Relation writes run Validate before inserting. An update
 * removes the old relation and creates a new one inside one outer scope. Object-link writes use
 * ticketNodeRepository and log each change. When asked to, they queue ticket-changed events on the
 * web service and webhook contexts. After the commit, they notify the AI service if anything
 * actually changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;
using Mimerex.API.Resources;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model.Ticket.TicketRelation;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Context.DB;

namespace Mimerex.API.SD.Service
{
    internal class TicketRelationService : ServiceBase, ITicketRelationService
    {
        /// <summary>
        /// Source of the connection scopes that every write method in this class opens and wraps in
        /// a transaction.
        /// </summary>
        private readonly IDbContext dbContext;

        private readonly ITicketRelationRepository ticketRelationRepository;

        private readonly ITicketRepository ticketRepository;

        private readonly ITicketRelationTypeRepository ticketRelationTypeRepository;

        private readonly ITicketNodeRepository ticketNodeRepository;

        private readonly IWebServiceContext webServiceContext;

        private readonly IWebhookContext webhookContext;

        private readonly IPersonRepository personRepository;

        private readonly IPersonRightsService personRightsService;

        private readonly ITicketAIService ticketAIService;

        public TicketRelationService(
            IDbContext dbContext,
            ITicketRelationRepository ticketRelationRepository,
            ITicketRepository ticketRepository,
            ITicketRelationTypeRepository ticketRelationTypeRepository,
            ITicketNodeRepository ticketNodeRepository,
            IWebServiceContext webServiceContext,
            IWebhookContext webhookContext,
            IPersonRepository personRepository,
            IPersonRightsService personRightsService,
            ITicketAIService ticketAIService)
        {
            this.dbContext = dbContext;
            this.ticketRelationRepository = ticketRelationRepository;
            this.ticketRepository = ticketRepository;
            this.ticketRelationTypeRepository = ticketRelationTypeRepository;
            this.ticketNodeRepository = ticketNodeRepository;
            this.webServiceContext = webServiceContext;
            this.webhookContext = webhookContext;
            this.personRepository = personRepository;
            this.personRightsService = personRightsService;
            this.ticketAIService = ticketAIService;
        }

        /// <summary>
        /// Builds the relation entity, validates it and inserts it inside one transaction, then
        /// returns the id that the repository assigns. Any failed check throws before the insert,
        /// so nothing is written and no id is returned.
        /// </summary>
        public int Create(int beginTicketId, int endTicketId, int ticketRelationTypeId, int personId)
        {
            Log.Trace("{BeginTicketId} {EndTicketId} {TicketRelationTypeId} {PersonId}", beginTicketId, endTicketId, ticketRelationTypeId, personId);
            TicketRelation relation = new TicketRelation
            {
                BeginHdTicketId = beginTicketId,
                EndHdTicketId = endTicketId,
                TicketRelationTypeId = ticketRelationTypeId,
                CreatedByPersonId = personId
            };
            int id = 0;
            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.BeginTransaction();
                // Validation runs after BeginTransaction, so the existence, rights and constraint
                // checks see the same transactional state that the insert then writes into.
                Validate(relation);
                // The timestamp is set only after every check has passed, and it is always in UTC.
                relation.Created = DateTime.UtcNow;
                id = ticketRelationRepository.Create(relation);
                scope.CommitTransaction();
            }

            return id;
        }

        /// <summary>
        /// Resolves which model ticket is the begin side and which is the end side from the chosen
        /// relation type item. It then delegates to the id-based Create, which does all validation
        /// and the insert.
        /// </summary>
        public int Create(TicketRelationModel model, int personId)
        {
            Log.Trace("{RelationBeginName} {RelationTypeId} {RelationId} {BeginTicketId} {EndTicketId} {EndTicketName} {RelationTypeItemsModelCount} {PersonId}", model.RelationBeginName, model.RelationTypeId, model.RelationId, model.BeginTicketId, model.EndTicketId, model.EndTicketName, model.RelationTypeItems.Count(), personId);
            (int beginTicketId, int endTicketId) = GetBeginAndEndIds(model);
            return Create(beginTicketId, endTicketId, model.RelationTypeId, personId);
        }

        /// <summary>
        /// No row is edited in place. The old relation is removed and a new one is created, so the
        /// returned id is that of the new row and differs from the id passed in. Both steps share
        /// this outer scope, and the commit is reached only if the removal and Create both succeed.
        /// </summary>
        public async Task<int> UpdateAsync(int id, int beginTicketId, int endTicketId, int ticketRelationTypeId, int personId, CancellationToken cancellationToken)
        {
            Log.Trace("{Id} {BeginTicketId} {EndTicketId} {TicketRelationTypeId} {PersonId}", id, beginTicketId, endTicketId, ticketRelationTypeId, personId);
            using IConnectionScope scope = dbContext.GetScope();
            scope.BeginTransaction();
            // Removal comes first, so the cycle, one-to-many and duplicity checks inside Create
            // run against data that no longer holds the old relation. RemoveAsync also enforces
            // read rights on the old relation's tickets.
            await RemoveAsync(id, personId, cancellationToken);
            int newId = Create(beginTicketId, endTicketId, ticketRelationTypeId, personId);
            scope.CommitTransaction();

            return newId;
        }

        public async Task<int> UpdateAsync(TicketRelationModel model, int personId, CancellationToken cancellationToken)
        {
            Log.Trace("{RelationBeginName} {RelationTypeId} {RelationId} {BeginTicketId} {EndTicketId} {EndTicketName} {RelationTypeItemsModelCount} {PersonId}", model.RelationBeginName, model.RelationTypeId, model.RelationId, model.BeginTicketId, model.EndTicketId, model.EndTicketName, model.RelationTypeItems.Count(), personId);
            // The relation id and both ticket ids must be present before GetBeginAndEndIds reads
            // them through .Value.
            if (!model.RelationId.HasValue)
            {
                throw new ValidationException(Localization.InvalidTicketRelationIdDot);
            }

            if (!model.BeginTicketId.HasValue || !model.EndTicketId.HasValue)
            {
                throw new ValidationException(Localization.InvalidTicketIdDot);
            }

            (int beginTicketId, int endTicketId) = GetBeginAndEndIds(model);
            return await UpdateAsync(model.RelationId.Value, beginTicketId, endTicketId, model.RelationTypeId, personId, cancellationToken);
        }

        /// <summary>
        /// Finds the first type item whose Name equals RelationBeginName, and throws
        /// ValidationException if none matches. An item with Side 1 keeps the model's order. Any
        /// other Side swaps it. Example: BeginTicketId 10, EndTicketId 20 and Side 2 give begin 20,
        /// end 10.
        /// </summary>
        private (int beginTicketId, int endTicketId) GetBeginAndEndIds(TicketRelationModel model)
        {
            TicketRelationTypeItemModel relationTypeItem = model.RelationTypeItems.Where(r => r.Name == model.RelationBeginName).FirstOrDefault();
            if (relationTypeItem == null)
            {
                throw new ValidationException("Invalid relation type.");
            }

            int beginTicketId = relationTypeItem.Side == 1 ? model.BeginTicketId.Value : model.EndTicketId.Value;
            int endTicketId = relationTypeItem.Side == 1 ? model.EndTicketId.Value : model.BeginTicketId.Value;
            return (beginTicketId, endTicketId);
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure throws InvalidOperationException. The
        /// order is: a positive person id, then both tickets exist, then read rights, then the
        /// relation type exists, then the repository's cycle, one-to-many and duplicity
        /// constraints. Create sets CreatedByPersonId from an int parameter, so the .Value reads
        /// below always have a value when called from this class.
        /// </summary>
        private void Validate(TicketRelation relation)
        {
            if (relation.CreatedByPersonId <= 0)
            {
                throw new InvalidOperationException(Localization.PersonMustExistInDbDot);
            }

            if (!ticketRepository.Exists(relation.BeginHdTicketId))
            {
                throw new InvalidOperationException(Localization.RelationCannotCreateBeginTicketNotExistsDot);
            }

            if (!ticketRepository.Exists(relation.EndHdTicketId))
            {
                throw new InvalidOperationException(Localization.RelationCannotCreateEndTicketNotExistsDot);
            }

            // A system person skips the rights check. Anyone else must be able to read both the
            // begin ticket and the end ticket.
            if (!personRepository.IsSystem(relation.CreatedByPersonId.Value) && (
                    !personRightsService.CanReadTicket(relation.CreatedByPersonId.Value, relation.BeginHdTicketId)
                    || !personRightsService.CanReadTicket(relation.CreatedByPersonId.Value, relation.EndHdTicketId)))
            {
                throw new InvalidOperationException(Localization.RelationCannotBeCreatedInsufficientPermissionsForTicket);
            }

            if (!ticketRelationTypeRepository.Exists(relation.TicketRelationTypeId))
            {
                throw new InvalidOperationException(Localization.RelationCannotBeCreateRelationTypeDoesNotExistsDot);
            }

            // The structural constraints are checked only after both tickets and the relation type
            // are known to exist.
            if (!ticketRelationRepository.SatisfyCycleConstraint(relation))
            {
                throw new InvalidOperationException(Localization.TheRelationCouldNotBeCreatedBecauseItWouldCreateCyclicalRelationDot);
            }

            if (!ticketRelationRepository.SatisfyOneToManyConstraint(relation))
            {
                throw new InvalidOperationException(Localization.TheRelationCouldNotBeCreatedBecauseTicketParamAlreadyHasParamTicketParamDot);
            }

            if (!ticketRelationRepository.SatisfyDuplicityConstraint(relation))
            {
                throw new InvalidOperationException(Localization.ThisRelationAlreadyExistsDot);
            }
        }

        /// <summary>
        /// Links one object to a ticket. The repository's return value tells whether a link was
        /// actually added. The log entry and the optional event happen only in that case, and so
        /// does the AI update after the scope closes.
        /// </summary>
        public void CreateWithObject(int ticketId, int objectId, int createdPersonId, bool callAutoAction)
        {
            Log.Trace("{TicketId} {ObjectId} {CreatedPersonId} {CallAutoAction}", ticketId, objectId, createdPersonId, callAutoAction);
            bool changed = false;
            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.BeginTransaction();
                changed = ticketNodeRepository.Create(ticketId, objectId, createdPersonId);
                if (changed)
                {
                    // LogNew takes a collection of object ids, so the single id is wrapped in a
                    // one-element array.
                    ticketNodeRepository.LogNew(ticketId, new[] { objectId }, createdPersonId);
                    if (callAutoAction)
                    {
                        // callAutoAction gates only the outgoing event. The change is logged
                        // whenever the link was created.
                        AddTicketChangedObjectsEvent(ticketId);
                    }
                }

                scope.CommitTransaction();
            }

            // The AI update is called only after the transaction has been committed.
            if (changed)
            {
                ticketAIService.UpdateTicketOnChange(ticketId, "tHdTicket.Objects");
            }
        }

        /// <summary>
        /// Asynchronous counterpart of CreateWithObject with the same order of steps. The event
        /// queueing and the AI update stay synchronous calls.
        /// </summary>
        public async Task CreateWithObjectAsync(int ticketId, int objectId, int createdPersonId, bool callAutoAction, CancellationToken cancellationToken)
        {
            Log.Trace("{TicketId} {ObjectId} {CreatedPersonId} {CallAutoAction}", ticketId, objectId, createdPersonId, callAutoAction);
            bool changed = false;
            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.BeginTransaction();
                changed = await ticketNodeRepository.CreateAsync(ticketId, objectId, createdPersonId, cancellationToken);
                if (changed)
                {
                    await ticketNodeRepository.LogNewAsync(ticketId, objectId, createdPersonId, cancellationToken);
                    if (callAutoAction)
                    {
                        AddTicketChangedObjectsEvent(ticketId);
                    }
                }

                scope.CommitTransaction();
            }

            if (changed)
            {
                ticketAIService.UpdateTicketOnChange(ticketId, "tHdTicket.Objects");
            }
        }

        /// <summary>
        /// Removes object links by their link-row ids. ticketId is used only for the event and the
        /// AI update, not to select rows. The id sequence is enumerated by the trace log and handed
        /// to both repository calls, so a lazy sequence is evaluated more than once.
        /// </summary>
        public async Task RemoveWithObjectsByIdsAsync(int ticketId, IEnumerable<int> ticketObjectIds, int removedPersonId, bool callCustomAction, CancellationToken cancellationToken)
        {
            Log.Trace("{TicketId} {TicketObjectIds} {RemovedPersonId} {CallCustomAction}", ticketId, string.Join(",", ticketObjectIds), removedPersonId, callCustomAction);
            bool changed = false;
            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.BeginTransaction();
                changed = await ticketNodeRepository.RemoveByIdsAsync(ticketObjectIds, removedPersonId, cancellationToken);
                if (changed)
                {
                    // Deletions are logged only when the repository reports that something was
                    // removed.
                    await ticketNodeRepository.LogDeletedAsync(ticketObjectIds, removedPersonId, cancellationToken);
                    if (callCustomAction)
                    {
                        AddTicketChangedObjectsEvent(ticketId);
                    }
                }

                scope.CommitTransaction();
            }

            if (changed)
            {
                ticketAIService.UpdateTicketOnChange(ticketId, "tHdTicket.Objects");
            }
        }

        /// <summary>
        /// Synchronous counterpart of RemoveWithObjectsByIdsAsync, with the same flow and the same
        /// multiple enumeration of ticketObjectIds.
        /// </summary>
        public void RemoveWithObjectsByIds(int ticketId, IEnumerable<int> ticketObjectIds, int removedPersonId, bool callCustomAction)
        {
            Log.Trace("{TicketId} {TicketObjectIds} {RemovedPersonId} {CallCustomAction}", ticketId, string.Join(",", ticketObjectIds), removedPersonId, callCustomAction);
            bool changed = false;
            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.BeginTransaction();
                changed = ticketNodeRepository.RemoveByIds(ticketObjectIds, removedPersonId);
                if (changed)
                {
                    ticketNodeRepository.LogDeleted(ticketObjectIds, removedPersonId);
                    if (callCustomAction)
                    {
                        AddTicketChangedObjectsEvent(ticketId);
                    }
                }

                scope.CommitTransaction();
            }

            if (changed)
            {
                ticketAIService.UpdateTicketOnChange(ticketId, "tHdTicket.Objects");
            }
        }

        /// <summary>
        /// Removes one object from several tickets in one transaction. The repository returns one
        /// flag for the whole batch. If any removal happened, every listed ticket gets the event
        /// (when requested) and the AI update, including tickets that had no link to the object.
        /// </summary>
        public void RemoveMultipleWithObject(IEnumerable<int> ticketIds, int objectId, int removedPersonId, bool callCustomAction)
        {
            Log.Trace("{TicketIds} {ObjectId} {RemovedPersonId} {CallCustomAction}", string.Join(",", ticketIds), objectId, removedPersonId, callCustomAction);
            bool changed = false;
            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.BeginTransaction();
                changed = ticketNodeRepository.RemoveByTicketIds(ticketIds, objectId, removedPersonId);
                if (changed)
                {
                    ticketNodeRepository.LogDeleted(ticketIds, objectId, removedPersonId);
                    if (callCustomAction)
                    {
                        foreach (int ticketId in ticketIds)
                        {
                            AddTicketChangedObjectsEvent(ticketId);
                        }
                    }
                }

                scope.CommitTransaction();
            }

            if (changed)
            {
                foreach (int ticketId in ticketIds)
                {
                    ticketAIService.UpdateTicketOnChange(ticketId, "tHdTicket.Objects");
                }
            }
        }

        /// <summary>
        /// Makes the ticket's linked object set equal objectIds. It adds the missing links one by
        /// one and removes the extra links in one call. Example: linked {1, 2, 3} and objectIds {2,
        /// 4} give new {4} and removed {1, 3}. Passing the same set as the current links changes
        /// nothing and sends no event or AI update.
        /// </summary>
        public void SynchronizeWithObjectsByObjectIds(int ticketId, IEnumerable<int> objectIds, int changedPersonId, bool callCustomAction)
        {
            Log.Trace("{TicketId} {ObjectIds} {ChangedPersonId} {CallCustomAction}", ticketId, string.Join(",", objectIds), changedPersonId, callCustomAction);
            if (objectIds == null)
            {
                throw new ArgumentNullException(nameof(objectIds));
            }

            bool changed = false;
            using (IConnectionScope scope = dbContext.GetScope())
            {
                scope.BeginTransaction();
                // A null result from the repository counts as no links, so every requested id is
                // treated as new.
                var allNodeIds = ticketNodeRepository.GetLinkedNodes(ticketId) ?? Enumerable.Empty<int>();
                // Except yields distinct values, so a duplicate id in objectIds leads to at most
                // one create attempt.
                var newNodeIds = objectIds.Except(allNodeIds);
                var removedNodeIds = allNodeIds.Except(objectIds);
                bool created;
                foreach (int newNodeId in newNodeIds)
                {
                    created = ticketNodeRepository.Create(ticketId, newNodeId, changedPersonId);
                    // changed collects results across all creates and the removal, so one
                    // successful step is enough to trigger the event and the AI update.
                    changed |= created;
                    if (created)
                    {
                        // Each newly created link gets its own log entry, while removals below are
                        // logged as one batch.
                        ticketNodeRepository.LogNew(ticketId, new[] { newNodeId }, changedPersonId);
                    }
                }

                // RemoveByNodeIds is called even when removedNodeIds is empty, and its result
                // alone decides whether deletions are logged.
                bool removed = ticketNodeRepository.RemoveByNodeIds(ticketId, removedNodeIds, changedPersonId);
                changed |= removed;
                if (removed)
                {
                    ticketNodeRepository.LogDeleted(ticketId, removedNodeIds, changedPersonId);
                }

                // A sync sends at most one event, however many links were added or removed.
                if (changed && callCustomAction)
                {
                    AddTicketChangedObjectsEvent(ticketId);
                }

                scope.CommitTransaction();
            }

            if (changed)
            {
                ticketAIService.UpdateTicketOnChange(ticketId, "tHdTicket.Objects");
            }
        }

        /// <summary>
        /// Looks up the ticket and queues the same "tHdTicket.Objects" change on both the web
        /// service context and the webhook context. If the ticket is not found, it returns quietly
        /// and nothing is queued.
        /// </summary>
        private void AddTicketChangedObjectsEvent(int ticketId)
        {
            tHdTicket ticket = ticketRepository.GetById(ticketId);
            if (ticket == null)
            {
                return;
            }

            webServiceContext.Events.AddTicketChangedEvent(ticket, "tHdTicket.Objects");
            webhookContext.Events.AddTicketChangedEvent(ticket, "tHdTicket.Objects");
        }

        /// <summary>
        /// Read-only pass-through to the repository. It opens no scope and does no rights check.
        /// </summary>
        public IEnumerable<TicketRelation> GetByTicketId(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);
            return ticketRelationRepository.GetByTicketId(ticketId);
        }

        /// <summary>
        /// Read-only pass-through to the node repository. SynchronizeWithObjectsByObjectIds also
        /// treats a null result as an empty set.
        /// </summary>
        public IEnumerable<int> GetLinkedNodes(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);
            return ticketNodeRepository.GetLinkedNodes(ticketId);
        }

        /// <summary>
        /// Loads the relation, or throws if it is missing. The person must be able to read both
        /// ends; unlike Validate, no system-person exemption applies here. When read rights are
        /// missing, the message reports the ticket as nonexistent. The removal and commit happen
        /// only after both checks pass. UpdateAsync calls this method inside its own scope.
        /// </summary>
        public async Task RemoveAsync(int relationId, int personId, CancellationToken cancellationToken)
        {
            Log.Trace("{RelationId} {PersonId}", relationId, personId);

            using IConnectionScope scope = dbContext.GetScope();
            scope.BeginTransaction();
            TicketRelation relation = await ticketRelationRepository.GetAsync(relationId, cancellationToken)
                ?? throw new InvalidOperationException("The relation does not exist.");

            if (!personRightsService.CanReadTicket(personId, relation.BeginHdTicketId))
            {
                throw new InvalidOperationException(string.Format(Localization.TicketDoesntExistsText, relation.BeginHdTicketId));
            }

            if (!personRightsService.CanReadTicket(personId, relation.EndHdTicketId))
            {
                throw new InvalidOperationException(string.Format(Localization.TicketDoesntExistsText, relation.EndHdTicketId));
            }

            await ticketRelationRepository.RemoveAsync(relationId, personId, cancellationToken);
            scope.CommitTransaction();
        }
    }
}
