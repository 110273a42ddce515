/*
 * Manages relations between tickets and links between tickets and objects. Relation writes build a
 * TicketRelation, validate it and insert it inside a transaction scope from dbContext. An update
 * removes the old relation and creates a new one inside one outer scope. Object-link writes change
 * links through ticketNodeRepository, write log entries only when the repository reports a change,
 * and can queue ticket-changed events. After the scope is disposed they notify the AI service for
 * each affected ticket. The model-based overloads turn the chosen relation name into a begin/end
 * order with GetBeginAndEndIds before reaching the id-based methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using Mimerex.API.AI.Service;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Context;
using Mimerex.API.Resources;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model.Ticket.TicketRelation;
using Mimerex.API.SD.Repository;
using Mimerex.Context.DB;

namespace Mimerex.API.SD.Service.Implementation;

internal class TicketRelationService : ServiceBase, ITicketRelationService
{
    /// <summary>
    /// Supplies the transaction scopes that every write method here opens with GetScope and
    /// BeginTransaction.
    /// </summary>
    private readonly IDbContext dbContext;
    private readonly ITicketRelationRepository ticketRelationRepository;
    private readonly ITicketRepository ticketRepository;
    private readonly ITicketRelationTypeRepository ticketRelationTypeRepository;
    private readonly ITicketNodeRepository ticketNodeRepository;
    /// <summary>
    /// Event queues that AddTicketChangedObjectsEvent fills while the scope's transaction is still
    /// open.
    /// </summary>
    private readonly IWebServiceContext webServiceContext;
    private readonly IWebhookContext webhookContext;
    private readonly IPersonRepository personRepository;
    private readonly IPersonRightsService personRightsService;
    /// <summary>
    /// Told about object-link changes only after the scope has been disposed, and only when a
    /// change was reported.
    /// </summary>
    private readonly ITicketAIService ticketAIService;

    public TicketRelationService(IDbContext dbContext, ITicketRelationRepository ticketRelationRepository, ITicketRepository ticketRepository, ITicketRelationTypeRepository ticketRelationTypeRepository,
        ITicketNodeRepository ticketNodeRepository, IWebServiceContext webServiceContext, IWebhookContext webhookContext, IPersonRepository personRepository, IPersonRightsService personRightsService, 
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
    /// Returns the id produced by the repository insert. Validate runs inside the transaction, so
    /// its existence and constraint checks and the insert share one scope. Any failed check throws
    /// before the insert, and CommitTransaction is then never reached.
    /// </summary>
    public int Create(int beginTicketId, int endTicketId, int ticketRelationTypeId, int personId)
    {
        Log.Trace("{BeginTicketId} {EndTicketId} {TicketRelationTypeId} {PersonId}", beginTicketId, endTicketId, ticketRelationTypeId, personId);

        var relation = new TicketRelation()
        {
            BeginHdTicketId = beginTicketId,
            EndHdTicketId = endTicketId,
            TicketRelationTypeId = ticketRelationTypeId,
            CreatedByPersonId = personId
        };

        int newId = 0;

        using (var scope = dbContext.GetScope())
        {
            scope.BeginTransaction();

            Validate(relation);

            // The timestamp is set only after validation has passed, and is stored in UTC.
            relation.Created = DateTime.UtcNow;
            newId = ticketRelationRepository.Create(relation);

            scope.CommitTransaction();
        }            

        return newId;
    }

    public int Create(TicketRelationModel model, int personId)
    {
        Log.Trace("{RelationBeginName} {RelationTypeId} {RelationId} {BeginTicketId} {EndTicketId} {EndTicketName} {RelationTypeItemsModelCount} {PersonId}",
            model.RelationBeginName, model.RelationTypeId, model.RelationId, model.BeginTicketId, model.EndTicketId, model.EndTicketName, model.RelationTypeItems.Count(), personId);

        // GetBeginAndEndIds may swap the model's two ticket ids, so the stored begin ticket is not
        // always model.BeginTicketId.
        var (beginId, endId) = this.GetBeginAndEndIds(model);

        return this.Create(beginId, endId, model.RelationTypeId, personId);
    }

    /// <summary>
    /// Replaces a relation by deleting it and inserting a new one, so the id returned is the new
    /// relation's id, not the id that was passed in. RemoveAsync runs first, which means Create
    /// validates against the data with the old relation already gone. If either call throws, the
    /// outer CommitTransaction is skipped.
    /// </summary>
    public async Task<int> UpdateAsync(int id, int beginTicketId, int endTicketId, int ticketRelationTypeId, int personId, CancellationToken cancellationToken)
    {
        Log.Trace("{Id} {BeginTicketId} {EndTicketId} {TicketRelationTypeId} {PersonId}", id, beginTicketId, endTicketId, ticketRelationTypeId, personId);

        using var scope = this.dbContext.GetScope();
        scope.BeginTransaction();

        await this.RemoveAsync(id, personId, cancellationToken);
        var newId = this.Create(beginTicketId, endTicketId, ticketRelationTypeId, personId);

        scope.CommitTransaction();

        return newId;
    }

    public async Task<int> UpdateAsync(TicketRelationModel model, int personId, CancellationToken cancellationToken)
    {
        Log.Trace("{RelationBeginName} {RelationTypeId} {RelationId} {BeginTicketId} {EndTicketId} {EndTicketName} {RelationTypeItemsModelCount} {PersonId}", model.RelationBeginName, model.RelationTypeId, model.RelationId, model.BeginTicketId, model.EndTicketId
            , model.EndTicketName, model.RelationTypeItems.Count(), personId);

        // These checks run before GetBeginAndEndIds, which reads BeginTicketId.Value and
        // EndTicketId.Value.
        if (!model.RelationId.HasValue)
        {
            throw new ValidationException(Localization.InvalidTicketRelationIdDot);
        }

        if (!model.BeginTicketId.HasValue || !model.EndTicketId.HasValue)
        {
            throw new ValidationException(Localization.InvalidTicketIdDot);
        }

        var (beginId, endId) = this.GetBeginAndEndIds(model);

        return await this.UpdateAsync(model.RelationId.Value, beginId, endId, model.RelationTypeId, personId, cancellationToken);
    }

    /// <summary>
    /// Picks the first RelationTypeItem whose Name equals RelationBeginName, using case-sensitive
    /// string equality. If no item matches, or the list is empty, it throws ValidationException.
    /// Both ticket ids must have values, because .Value is read on each. Side 1 keeps the model's
    /// order and any other Side value swaps it. For example, with BeginTicketId 10 and EndTicketId
    /// 20, Side 1 gives (10, 20) and Side 2 gives (20, 10).
    /// </summary>
    private (int beginId, int endId) GetBeginAndEndIds(TicketRelationModel model)
    {
        var relationTypeItem = model.RelationTypeItems.Where(r => r.Name == model.RelationBeginName).FirstOrDefault();
        if (relationTypeItem == null)
        {
            throw new ValidationException("Invalid relation type.");
        }

        var beginId = relationTypeItem.Side == 1 ? model.BeginTicketId.Value : model.EndTicketId.Value;
        var endId = relationTypeItem.Side == 1 ? model.EndTicketId.Value : model.BeginTicketId.Value;

        return (beginId, endId);
    }

    /// <summary>
    /// Runs the checks in a fixed order and throws InvalidOperationException at the first one that
    /// fails, so only one message ever reaches the caller. The order is: creator id, begin ticket,
    /// end ticket, read rights, relation type, then the cycle, one-to-many and duplicate rules in
    /// the repository.
    /// </summary>
    private void Validate(TicketRelation relation)
    {
        // Creator ids of zero or below are rejected before any repository call is made.
        if (relation.CreatedByPersonId <= 0)
        {
            throw new InvalidOperationException(Localization.PersonMustExistInDbDot);
        }

        if (!this.ticketRepository.Exists(relation.BeginHdTicketId))
        {
            throw new InvalidOperationException(Localization.RelationCannotCreateBeginTicketNotExistsDot);
        }

        if (!this.ticketRepository.Exists(relation.EndHdTicketId))
        {
            throw new InvalidOperationException(Localization.RelationCannotCreateEndTicketNotExistsDot);
        }

        // A person the repository marks as system skips the rights check. Anyone else must be able
        // to read both the begin ticket and the end ticket.
        if (!this.personRepository.IsSystem(relation.CreatedByPersonId.Value) && !(this.personRightsService.CanReadTicket(relation.CreatedByPersonId.Value, relation.BeginHdTicketId)
            && this.personRightsService.CanReadTicket(relation.CreatedByPersonId.Value, relation.EndHdTicketId)))
        {
            throw new InvalidOperationException(Localization.RelationCannotBeCreatedInsufficientPermissionsForTicket);
        }

        if (!this.ticketRelationTypeRepository.Exists(relation.TicketRelationTypeId))
        {
            throw new InvalidOperationException(Localization.RelationCannotBeCreateRelationTypeDoesNotExistsDot);
        }

        // The graph rules are evaluated by the repository against the relation that has not yet
        // been inserted.
        if (!this.ticketRelationRepository.SatisfyCycleConstraint(relation))
        {
            throw new InvalidOperationException(Localization.TheRelationCouldNotBeCreatedBecauseItWouldCreateCyclicalRelationDot);
        }

        if (!this.ticketRelationRepository.SatisfyOneToManyConstraint(relation))
        {
            throw new InvalidOperationException(Localization.TheRelationCouldNotBeCreatedBecauseTicketParamAlreadyHasParamTicketParamDot);
        }

        if (!this.ticketRelationRepository.SatisfyDuplicityConstraint(relation))
        {
            throw new InvalidOperationException(Localization.ThisRelationAlreadyExistsDot);
        }
    }

    /// <summary>
    /// Links one object to one ticket. The repository's boolean result decides everything after the
    /// insert: when it is false, nothing is logged, no event is queued and the AI service is not
    /// called.
    /// </summary>
    public void CreateWithObject(int ticketId, int objectId, int createdPersonId, bool callAutoAction)
    {
        Log.Trace("{TicketId} {ObjectId} {CreatedPersonId} {CallAutoAction}", ticketId, objectId, createdPersonId, callAutoAction);

        bool changed = false;
        using (var scope = this.dbContext.GetScope())
        {
            scope.BeginTransaction();
            changed = this.ticketNodeRepository.Create(ticketId, objectId, createdPersonId);
            if (changed)
            {
                this.ticketNodeRepository.LogNew(ticketId, objectId, createdPersonId);
                if (callAutoAction)
                {
                    this.AddTicketChangedObjectsEvent(ticketId);
                }
            }

            scope.CommitTransaction();
        }

        // Runs after the using block has disposed the scope, so it is outside the transaction.
        if (changed)
        {
            this.ticketAIService.UpdateTicketOnChange(ticketId, "tHdTicket.Objects");
        }
    }

    /// <summary>
    /// Follows the same steps as CreateWithObject, but awaits the repository insert and log. Event
    /// queuing stays synchronous.
    /// </summary>
    public async Task CreateWithObjectAsync(int ticketId, int objectId, int createdPersonId, bool callAutoAction, CancellationToken cancellationToken)
    {
        Log.Trace("{TicketId} {ObjectId} {CreatedPersonId} {CallAutoAction}", ticketId, objectId, createdPersonId, callAutoAction);

        bool changed = false;
        using (var scope = this.dbContext.GetScope())
        {
            scope.BeginTransaction();
            changed = await this.ticketNodeRepository.CreateAsync(ticketId, objectId, createdPersonId, cancellationToken);
            if (changed)
            {
                await this.ticketNodeRepository.LogNewAsync(ticketId, objectId, createdPersonId, cancellationToken);
                if (callAutoAction)
                {
                    this.AddTicketChangedObjectsEvent(ticketId);
                }
            }

            scope.CommitTransaction();
        }

        if (changed)
        {
            this.ticketAIService.UpdateTicketOnChange(ticketId, "tHdTicket.Objects");
        }
    }

    /// <summary>
    /// Removes links by their own ids, not by object ids. ticketId is used only for the event and
    /// the AI update. ticketObjectIds is enumerated for the trace, for the removal and for the
    /// deletion log.
    /// </summary>
    public async Task RemoveWithObjectsByIdsAsync(int ticketId, IEnumerable<int> ticketObjectIds, int removedPersonId, bool callCustomAction, CancellationToken cancellationToken)
    {
        Log.Trace("{TicketId} {TicketObjectIds} {RemovedPersonId} {CallCustomAction}", ticketId, string.Join(",", ticketObjectIds), removedPersonId, callCustomAction);

        bool changed = false;
        using (var scope = this.dbContext.GetScope())
        {
            scope.BeginTransaction();
            changed = await this.ticketNodeRepository.RemoveByIdsAsync(ticketObjectIds, removedPersonId, cancellationToken);
            if (changed)
            {
                await this.ticketNodeRepository.LogDeletedAsync(ticketObjectIds, removedPersonId, cancellationToken);
                if (callCustomAction)
                {
                    this.AddTicketChangedObjectsEvent(ticketId);
                }
            }

            scope.CommitTransaction();
        }

        if (changed)
        {
            this.ticketAIService.UpdateTicketOnChange(ticketId, "tHdTicket.Objects");
        }
    }

    /// <summary>
    /// Synchronous counterpart of RemoveWithObjectsByIdsAsync, with the same change-gated logging,
    /// event and AI steps.
    /// </summary>
    public void RemoveWithObjectsByIds(int ticketId, IEnumerable<int> ticketObjectIds, int removedPersonId, bool callCustomAction)
    {
        Log.Trace("{TicketId} {TicketObjectIds} {RemovedPersonId} {CallCustomAction}", ticketId, string.Join(",", ticketObjectIds), removedPersonId, callCustomAction);

        bool changed = false;
        using (var scope = this.dbContext.GetScope())
        {
            scope.BeginTransaction();
            changed = this.ticketNodeRepository.RemoveByIds(ticketObjectIds, removedPersonId);
            if (changed)
            {
                this.ticketNodeRepository.LogDeleted(ticketObjectIds, removedPersonId);
                if (callCustomAction)
                {
                    this.AddTicketChangedObjectsEvent(ticketId);
                }
            }

            scope.CommitTransaction();
        }

        if (changed)
        {
            this.ticketAIService.UpdateTicketOnChange(ticketId, "tHdTicket.Objects");
        }
    }

    /// <summary>
    /// Removes one object from several tickets with a single repository call. When anything
    /// changed, an event (if requested) and an AI update are issued for every id in ticketIds. The
    /// code does not check which tickets actually lost the link.
    /// </summary>
    public void RemoveMultipleWithObject(IEnumerable<int> ticketIds, int objectId, int removedPersonId, bool callCustomAction)
    {
        Log.Trace("{TicketIds} {ObjectId} {RemovedPersonId} {CallCustomAction}", string.Join(",", ticketIds), objectId, removedPersonId, callCustomAction);

        bool changed = false;
        using (var scope = this.dbContext.GetScope())
        {
            scope.BeginTransaction();
            changed = this.ticketNodeRepository.RemoveByTicketIds(ticketIds, objectId, removedPersonId);
            if (changed)
            {
                this.ticketNodeRepository.LogDeleted(ticketIds, objectId, removedPersonId);
                if (callCustomAction)
                {
                    foreach (var ticket in ticketIds)
                    {
                        this.AddTicketChangedObjectsEvent(ticket);
                    }
                }
            }

            scope.CommitTransaction();
        }

        if (changed)
        {
            foreach (var ticket in ticketIds)
            {
                this.ticketAIService.UpdateTicketOnChange(ticket, "tHdTicket.Objects");
            }
        }
    }

    /// <summary>
    /// Makes the ticket's object links equal to objectIds. It adds the links that are missing and
    /// removes the extra ones in one transaction, then queues at most one event and makes at most
    /// one AI call for the whole change.
    /// </summary>
    public void SynchronizeWithObjectsByObjectIds(int ticketId, IEnumerable<int> objectIds, int changedPersonId, bool callCustomAction)
    {
        Log.Trace("{TicketId} {ObjectIds} {ChangedPersonId} {CallCustomAction}", ticketId, string.Join(",", objectIds), changedPersonId, callCustomAction);

        if (objectIds == null)
        {
            throw new ArgumentNullException(nameof(objectIds));
        }

        bool changed = false;
        bool hasChanged;
        using (var scope = this.dbContext.GetScope())
        {
            scope.BeginTransaction();

            // A null result from the repository is treated as a ticket with no links.
            var currentNodes = this.ticketNodeRepository.GetLinkedNodes(ticketId) ?? Enumerable.Empty<int>();
            // Set differences, with duplicates collapsed by Except. For example, if current links
            // are {1, 2, 3} and objectIds is {2, 3, 4}, newNodes is {4} and deletedNodes is {1}.
            // An equal set gives two empty sequences.
            var newNodes = objectIds.Except(currentNodes);
            var deletedNodes = currentNodes.Except(objectIds);

            // Each new link is logged only if the repository reports that it was actually created.
            // changed accumulates across all inserts.
            foreach (int objectId in newNodes)
            {
                hasChanged = this.ticketNodeRepository.Create(ticketId, objectId, changedPersonId);
                changed |= hasChanged;
                if (hasChanged)
                {
                    this.ticketNodeRepository.LogNew(ticketId, objectId, changedPersonId);
                }
            }

            // Called even when deletedNodes is empty. The repository's result then decides whether
            // the deletion is logged.
            hasChanged = this.ticketNodeRepository.RemoveByNodeIds(ticketId, deletedNodes, changedPersonId);
            changed |= hasChanged;
            if (hasChanged)
            {
                this.ticketNodeRepository.LogDeleted(ticketId, deletedNodes, changedPersonId);
            }

            // The non-short-circuit & gives the same result as && for two bools, so the event
            // fires only when something changed and the caller asked for it.
            if (changed & callCustomAction)
            {
                this.AddTicketChangedObjectsEvent(ticketId);
            }

            scope.CommitTransaction();
        }

        if (changed)
        {
            this.ticketAIService.UpdateTicketOnChange(ticketId, "tHdTicket.Objects");
        }
    }

    /// <summary>
    /// If the ticket cannot be loaded, the method returns without queuing anything and without
    /// throwing. Otherwise it queues the same change, with the field name used by the callers, to
    /// both the web-service event queue and the webhook event queue.
    /// </summary>
    private void AddTicketChangedObjectsEvent(int ticketId)
    {
        var ticket = this.ticketRepository.GetById(ticketId);
        if (ticket == null)
        {
            return;
        }

        this.webServiceContext.Events.AddTicketChangedEvent(ticket, "tHdTicket.Objects");
        this.webhookContext.Events.AddTicketChangedEvent(ticket, "tHdTicket.Objects");
    }

    /// <summary>
    /// Passes the call to the repository after a trace entry. No rights check is made here.
    /// </summary>
    public IEnumerable<TicketRelation> GetByTicketId(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);

        return this.ticketRelationRepository.GetByTicketId(ticketId);
    }

    /// <summary>
    /// Same result as the lookup used by SynchronizeWithObjectsByObjectIds, but without the
    /// null-to-empty substitution.
    /// </summary>
    public IEnumerable<int> GetLinkedNodes(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);

        return this.ticketNodeRepository.GetLinkedNodes(ticketId);
    }

    /// <summary>
    /// Loads the relation and requires that personId can read both of its tickets, with no
    /// system-person exception, before deleting it in its own scope. A missing relation throws
    /// InvalidOperationException. An unreadable ticket produces the same "does not exist" message
    /// as a missing one, formatted with that ticket's id.
    /// </summary>
    public async Task RemoveAsync(int relationId, int personId, CancellationToken cancellationToken)
    {
        this.Log.Trace("{RelationId} {PersonId}", relationId, personId);

        using var scope = this.dbContext.GetScope();
        scope.BeginTransaction();

        var relation = await this.ticketRelationRepository.GetAsync(relationId, cancellationToken) ?? throw new InvalidOperationException($"The relation does not exist.");

        if (!this.personRightsService.CanReadTicket(personId, relation.BeginHdTicketId))
        {
            throw new InvalidOperationException(string.Format(Localization.TicketDoesntExistsText, relation.BeginHdTicketId));
        }

        if (!this.personRightsService.CanReadTicket(personId, relation.EndHdTicketId))
        {
            throw new InvalidOperationException(string.Format(Localization.TicketDoesntExistsText, relation.EndHdTicketId));
        }

        // personId is passed on to the repository along with the relation id.
        await this.ticketRelationRepository.RemoveAsync(relationId, personId, cancellationToken);

        scope.CommitTransaction();
    }
}
