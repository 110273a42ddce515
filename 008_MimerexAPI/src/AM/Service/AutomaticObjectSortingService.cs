/*
 * Moves objects to destinations chosen by the enabled object rules and records each move in the
 * rule audit log, either from a given last sort time or with the earliest possible time.
 * SortObjects drives one run in a fixed order: GetObjectsToMove evaluates the rules in repository
 * order and merges their results, PrepareLogMovedObjectsDataAsync captures each object's current
 * parent, the object repository performs the moves, and the prepared log rows are then inserted.
 * Objects already at their target, or given two targets by one rule, are dropped, and a node
 * picked by an earlier rule is not taken again by a later one. DetectCyclesAsync separately
 * reports objects that the rule log shows moving in cycles.
 */
using Mimerex.API.AM.Model.ObjectSorting;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mimerex.API.AM.Service
{
    class AutomaticObjectSortingService : Common.Service.ServiceBase, IAutomaticObjectSortingService
    {
        private readonly IObjectRuleRepository objectRuleRepository;
        private readonly IObjectRepository objectRepository;
        private readonly IObjectRulesService objectRulesService;
        private readonly ITenantLogService tenantLogService;

        public AutomaticObjectSortingService(IObjectRuleRepository objectRuleRepository, IObjectRepository objectRepository, IObjectRulesService objectRulesService, ITenantLogService tenantLogService)
        {
            this.objectRuleRepository = objectRuleRepository;
            this.objectRepository = objectRepository;
            this.objectRulesService = objectRulesService;
            this.tenantLogService = tenantLogService;
        }

        public async Task SortAllObjectsAsync(System.Threading.CancellationToken cancellationToken)
        {
            Log.Trace("");

            // Passes DateTime.MinValue, the earliest representable time, down the same path that
            // SortLastChangedObjectsAsync takes with a real timestamp.
            await this.SortObjects(System.DateTime.MinValue, cancellationToken);
        }

        public async Task SortLastChangedObjectsAsync(System.DateTime lastSortTime, System.Threading.CancellationToken cancellationToken)
        {
            Log.Trace("{LastSortTime}", lastSortTime);

            await this.SortObjects(lastSortTime, cancellationToken);
        }

        private async Task SortObjects(System.DateTime lastSortTime, System.Threading.CancellationToken cancellationToken)
        {
            Log.Trace("{LastSortTime}", lastSortTime);

            // Get objects to move.
            IEnumerable<ObjectToMoveModel> objectsToMove = await this.GetObjectsToMove(lastSortTime, cancellationToken);

            // Prepare audit log data about objects to move.
            IEnumerable<Common.Model.Database.ObjectRuleLog> logs = await this.PrepareLogMovedObjectsDataAsync(objectsToMove, cancellationToken);

            // The log rows above must be built before MoveObjects runs, because
            // PrepareLogMovedObjectsDataAsync reads each node's current parent as the from node;
            // built after the move, they would record the destination instead.
            Log.Trace("Automatically moving {ObjectsCount} objects.", objectsToMove?.Count() ?? 0);

            // Move objects in API.
            this.objectRepository.MoveObjects(objectsToMove, cancellationToken);
            Log.Trace("Objects moved.");

            // Store info about moved items in audit log.
            foreach (Common.Model.Database.ObjectRuleLog log in logs)
            {
                // Rows are inserted one at a time, each awaited in turn, and only after
                // MoveObjects returns; when the rule run was aborted, the list is empty and
                // nothing is written.
                await this.objectRuleRepository.InsertObjectRuleLogAsync(log);
            }

            Log.Trace("Completed.");
        }

        private async Task<IEnumerable<ObjectToMoveModel>> GetObjectsToMove(System.DateTime lastSortTime, System.Threading.CancellationToken cancellationToken)
        {
            Log.Trace("{LastSortTime}", lastSortTime);

            // Rules arrive ordered and limited to the modules reported active, and that order
            // decides which rule claims a node first.
            IEnumerable<Common.Model.Database.ObjectRule> rules = await this.objectRuleRepository.GetAllEnabledOrderedAsync(this.objectRulesService.GetActiveModules(), cancellationToken);

            List<ObjectToMoveModel> allObjectsToMove = new();
            // The list keeps growing across iterations, so a node that any rule reports as already
            // in its target is also filtered out of every later rule's results.
            List<int> objectsAlreadyInTargetIds = new();

            Log.Trace("Get {RulesCount} rules for moving objects.", rules?.Count() ?? 0);

            foreach (Common.Model.Database.ObjectRule rule in rules)
            {
                Log.Trace("Getting objects for {RuleId}: {RuleName} rule.", rule.id, rule.Name);
                (bool evaluated, IEnumerable<ObjectToMoveModel> objectsToMoveByRule) = await this.objectRulesService.GetObjectsToMoveByRuleAsync(rule, lastSortTime, cancellationToken);
                // A single rule that cannot be evaluated aborts the whole run: an empty list is
                // returned, so no object is moved and no log row is written.
                if (!evaluated)
                {
                    Log.Warn("{methodName} - Skip all rules for automatic object sorting, because of {ruleId}: {ruleName} rule.", nameof(GetObjectsToMove), rule.id, rule.Name);
                    return System.Array.Empty<ObjectToMoveModel>();
                }

                // Do not consider cases that object can be actually already on a target destination.
                IEnumerable<int> objectsAlreadyInTarget = objectsToMoveByRule.Where(o => o.IsAlreadyInTarget).Select(o => o.NodeId);
                objectsAlreadyInTargetIds.AddRange(objectsAlreadyInTarget);
                // This filter is lazy and reads objectsAlreadyInTargetIds only when enumerated,
                // which happens after the AddRange above, so this rule's own in-target nodes are
                // removed as well.
                objectsToMoveByRule = objectsToMoveByRule.Where(o => !objectsAlreadyInTargetIds.Contains(o.NodeId));

                // Find objects that exists multiple times with different destination.
                IEnumerable<ObjectToMoveModel> slashingObjects = objectsToMoveByRule
                    .GroupBy(o => o.NodeId)
                    .Where(g => g.Select(x => x.TargetId).Distinct().Count() > 1)
                    .SelectMany(g => g);

                // Log any conflicting objects found.
                if (slashingObjects.Any())
                {
                    // Example: if a rule returns node 5 with target 10 and node 5 with target 11,
                    // node 5's group has two distinct targets, so both entries are removed; two
                    // entries for node 5 that both have target 10 are not treated as a conflict.
                    Log.Trace("Found {ConflictingCount} conflicting objects for {RuleId}: {RuleName} rule, skipping them.",
                        slashingObjects?.Count() ?? 0, rule.id, rule.Name);

                    // Remove conflicting objects from the list to move.
                    objectsToMoveByRule = objectsToMoveByRule.Except(slashingObjects);

                    // Distinct makes a node listed under several targets produce one diagnostics
                    // error, with its name read through the synchronous GetById.
                    foreach (var nodeId in slashingObjects.Select(o => o.NodeId).Distinct())
                    {
                        Common.Model.Database.tblNode node = this.objectRepository.GetById(nodeId);
                        this.tenantLogService.GetDiagnosticsLogger().Error($"Object (" + nodeId + ": " + node.txtName + ") was not moved to destination by rule (" + rule.id + ": " + rule.Name + ") as there are 2 or more possible destinations.");
                    }
                }

                // Add valid objects to the final list for movement.
                allObjectsToMove.AddRange(objectsToMoveByRule.Where(objToMove =>
                                                          !allObjectsToMove.Any(existing => existing.NodeId == objToMove.NodeId)));
            }

            // The AddRange filter skips any node already added by an earlier rule, so for that
            // node the first rule in repository order wins.
            Log.Trace("Retrieve {ObjectsCount} objects to move.", allObjectsToMove?.Count ?? 0);
            return allObjectsToMove;
        }

        /// <summary>
        /// Builds one audit row per object from its state before the move: the node's name, its
        /// current parent id as FromNodeId, and that parent's name, or the localized tree root name
        /// when the node has no parent.
        /// </summary>
        private async Task<IEnumerable<Common.Model.Database.ObjectRuleLog>> PrepareLogMovedObjectsDataAsync(IEnumerable<ObjectToMoveModel> objectToMoves, System.Threading.CancellationToken cancellationToken)
        {
            Log.Trace("");

            List<Common.Model.Database.ObjectRuleLog> logs = new();
            foreach (var obj in objectToMoves)
            {
                Common.Model.Database.tblNode node = await this.objectRepository.GetByIdAsync(obj.NodeId, cancellationToken);
                string prevNodeName = Resources.Localization.TreeRoot;
                if (node.lintParentId.HasValue)
                {
                    prevNodeName = (await this.objectRepository.GetByIdAsync(node.lintParentId.Value, cancellationToken)).txtName;
                }

                logs.Add(new Common.Model.Database.ObjectRuleLog()
                {
                    NodeId = obj.NodeId,
                    NodeName = node.txtName,
                    FromNodeId = node.lintParentId,
                    FromNodeName = prevNodeName,
                    ObjectRuleId = obj.RuleId
                });
            }

            return logs;
        }

        /// <summary>
        /// Reads the rule-log entries flagged as cycles between fromDate and toDate and writes one
        /// diagnostics error per entry, loading the node and the rule (restricted to active
        /// modules) only to name them; nothing is moved.
        /// </summary>
        public async Task DetectCyclesAsync(System.DateTime fromDate, System.DateTime toDate, System.Threading.CancellationToken cancellationToken)
        {
            Log.Trace("{FromDate} {ToDate}", fromDate, toDate);

            IEnumerable<ObjectMovingInCycleModel> objectMovingsInCycle = await this.objectRuleRepository.GetMovedObjectsInCyclesAsync(fromDate, toDate, cancellationToken);

            foreach (ObjectMovingInCycleModel movedObject in objectMovingsInCycle)
            {
                Common.Model.Database.tblNode node = await this.objectRepository.GetByIdAsync(movedObject.NodeId, cancellationToken);
                Common.Model.Database.ObjectRule fromRule = await this.objectRuleRepository.GetAsync(movedObject.RuleId, this.objectRulesService.GetActiveModules(), cancellationToken);

                this.tenantLogService.GetDiagnosticsLogger().Error($"Object rule cycle detected. Rule {fromRule.id}: {fromRule.Name}, seems to be run in cycle over object {node.intNodeId}: {node.txtName}");
            }
        }
    }
}
