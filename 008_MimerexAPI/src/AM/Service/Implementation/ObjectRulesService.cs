/*
 * Turns a stored object rule into a query for the objects it would move, and serves rule lookups
 * filtered by activated modules. GetObjectsToMoveByRuleAsync loads the rule's mappings, warns
 * about missing mappings or a missing target, and passes on to GetObjectsMovingByRuleAsync.
 * ValidateRuleAsync calls that same method with DateTime.MinValue and keeps only the success flag.
 * The private method collects the mapping sources, rewrites placeholders in the rule condition
 * into [Object] and [Target] column references, extracts the columns each side uses, and hands
 * everything to the object repository in one MoveInfoModel. Any exception there is logged,
 * recorded on the rule, and returned as (false, empty).
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.ObjectSorting;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.SD.Model;
using Mimerex.API.Status;
using Mimerex.API.Utils;
using static Mimerex.Global.ModuleInfo;
using System.Data.SqlTypes;
using System.Text.RegularExpressions;
using ModuleID = Mimerex.Global.ModuleInfo.ModuleId;
using MimerexModuleId = Mimerex.API.Common.Model.Database.MimerexModule.ModuleId;

namespace Mimerex.API.AM.Service.Implementation
{
    class ObjectRulesService : ServiceBase, IObjectRulesService
    {
        private readonly IObjectRepository objectRepository;
        private readonly IObjectRuleRepository objectRuleRepository;
        private readonly ITenantLogService tenantLogService;
        private readonly IActivationKeyService activationKeyService;

        public ObjectRulesService(IObjectRepository objectRepository, IObjectRuleRepository objectRuleRepository, 
            ITenantLogService tenantLogService, IActivationKeyService activationKeyService)
        {
            this.objectRepository = objectRepository;
            this.objectRuleRepository = objectRuleRepository;
            this.tenantLogService = tenantLogService;
            this.activationKeyService = activationKeyService;
        }

        public async Task<bool> ValidateRuleAsync(ObjectRule objectRule, IEnumerable<ObjectRuleMapping> mappingRules, CancellationToken cancellationToken)
        {
            Log.Trace(objectRule.id);
            // Validation runs the full query with no time lower bound and discards the objects
            // found; a rule counts as valid when the repository call does not throw.
            var (success, _) = await GetObjectsMovingByRuleAsync(objectRule, mappingRules, DateTime.MinValue, cancellationToken);
            return success;
        }

        public async Task<(bool success, IEnumerable< ObjectToMoveModel> objectsToMove)> GetObjectsToMoveByRuleAsync(
            ObjectRule rule, DateTime lastSortTime, CancellationToken cancellationToken)
        {
            Log.Trace(rule.id, lastSortTime);
            var mappingRules = await objectRuleRepository.GetMappingsAsync(rule.id, cancellationToken);
            // Both checks only log a warning; the rule is still evaluated, and the repository
            // receives the empty mappings or the null targets as they are.
            if (!mappingRules.Any())
            {
                Log.Warn("AM – Object rule {ruleId} has no mapping rules defined.", rule.id);
            }

            if (!rule.ToObjectId.HasValue && !rule.ToObjectTypeId.HasValue)
            {
                Log.Warn("AM – Object rule {ruleId} is missing target object or object type.", rule.id);
            }

            return await GetObjectsMovingByRuleAsync(rule, mappingRules, lastSortTime, cancellationToken);
        }

        public async Task<ObjectRule> GetAsync(int ruleId, CancellationToken cancellationToken)
        {
            Log.Trace(ruleId);
            // GetActiveModules returns null when ObjectRules is activated, which the repository
            // receives as the module filter.
            return await objectRuleRepository.GetAsync(ruleId, GetActiveModules(), cancellationToken);
        }

        public async Task<IEnumerable<ObjectRuleMapping>> GetMappingsAsync(int ruleId, CancellationToken cancellationToken)
        {
            Log.Trace(ruleId);
            return await objectRuleRepository.GetMappingsAsync(ruleId, cancellationToken);
        }

        public bool IsObjectUsedInRule(string objectIds)
        {
            Log.Trace(objectIds);
            return objectRuleRepository.IsObjectUsedInRule(objectIds);
        }

        private async Task<(bool success, IEnumerable<ObjectToMoveModel> objectsModel)> GetObjectsMovingByRuleAsync(ObjectRule rule,
            IEnumerable<ObjectRuleMapping> mappingRules, DateTime lastSortTime, CancellationToken cancellationToken)
        {
            Log.Trace(rule.id, lastSortTime);

            // These are lazy LINQ sequences over mappingRules and are not materialized here;
            // allObjects is true as soon as any single mapping sets FromAllObjects.
            var objectIds = mappingRules.Where(m => m.FromObjectId.HasValue).Select(m => m.FromObjectId.Value);
            var objectTypeIds = mappingRules.Where(m => m.FromObjectTypeId.HasValue).Select(m => m.FromObjectTypeId.Value);
            var allObjects = mappingRules.Any(m => m.FromAllObjects);
            var objTypeOfObjectsIds = mappingRules.Where(m => m.ObjectsOfTypeId.HasValue).Select(m => m.ObjectsOfTypeId.Value);
                
            // Placeholders are rewritten before columns are extracted, because extraction only
            // recognises the [Object]. and [Target]. forms the rewrite produces.
            var ruleCondition = ReplaceVariables(rule.Condition);
            var ruleMoveInfo = new MoveInfoModel(rule.id, objectIds
                , objectTypeIds
                , allObjects
                , objTypeOfObjectsIds,
                    rule.ToObjectTypeId, 
                    rule.ToObjectId,
                    ruleCondition,
                    GetColumnNamesFromCondition(ruleCondition, RuleConditionTableEnum.Object),
                    GetColumnNamesFromCondition(ruleCondition, RuleConditionTableEnum.Target),
                    lastSortTime == DateTime.MinValue ? SqlDateTime.MinValue.Value : lastSortTime)
            ;

            try
            {
                var objectToMoveByRule = await objectRepository.GetNodesToMoveAsync(ruleMoveInfo, cancellationToken);
                return (true, objectToMoveByRule);
            }
            catch (Exception ex)
            {
                tenantLogService.GetDiagnosticsLogger().Error(ex, "AM – Object rule error (RuleId: {RuleId}, Name: {RuleName}): {message}", rule.id, rule.Name, ex.Message);

                // An error is stored on the rule only for a positive id; a rule with id 0 or less
                // is logged but leaves no error record.
                if (ruleMoveInfo.RuleId > 0)
                {
                    await objectRuleRepository.AddErrorToRule(ruleMoveInfo.RuleId, ex.Message, cancellationToken);
                }

                // Callers get an empty array rather than null, so they can enumerate the result
                // without checking it.
                return (false, Array.Empty<ObjectToMoveModel>());
            }
        }

        private IEnumerable<string> GetColumnNamesFromCondition(string condition, RuleConditionTableEnum table)
        {
            Log.Trace(condition, table);
            // For table Object, the condition "[Object].[Serial No] = [Target].Name" matches
            // "[Object].[Serial No]" and yields "Serial No" from group 1; a bare name such as Name
            // comes from group 2. IgnoreCase also accepts "[object].".
            string columnNamePattern = $@"\[{table.ToString()}\]\.(?:\[([^\]]+)\]|([a-zA-Z_][a-zA-Z0-9_]*))";
            var columnNames = Regex.Matches(condition, columnNamePattern, RegexOptions.IgnoreCase)
                                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value)
                                .Distinct()
                                .Where(m => m != "txtPath"
                                         && m != "LocalizedObjectType");
            return columnNames;
        }

        private string ReplaceVariables(string condition)
        {
            Log.Trace(condition);
            // Path and object-type placeholders for both sides map to fixed columns; exact string
            // replacement means a placeholder that differs in case is left as it is.
            string replacedSQLCondition = condition
                .Replace(TemplateExtensions.Wrap("Object.ObjectsPath"), "[Object].txtPath")
                .Replace(TemplateExtensions.Wrap("To.ObjectsPath"), "[Target].txtPath")
                .Replace(TemplateExtensions.Wrap("Object.ObjectType"), "[Object].LocalizedObjectType")
                .Replace(TemplateExtensions.Wrap("To.ObjectType"), "[Target].LocalizedObjectType");
            // For example, "[$Object.NodeCust.Color$]" becomes "[Object].[Color]"; the lazy .*?
            // stops at the first "$]", so two placeholders on one line stay separate. Unlike
            // column extraction, this match is case-sensitive.
            string patternObjectCustParams = @"\[\$Object\.NodeCust\.(.*?)\$\]";
            replacedSQLCondition = Regex.Replace(replacedSQLCondition,
                                                 patternObjectCustParams,
                                                 $"[{RuleConditionTableEnum.Object}].[$1]");
            // Same rewrite for the target side, producing "[Target].[name]".
            string patternTargettCustParams = @"\[\$To\.NodeCust\.(.*?)\$\]";
            replacedSQLCondition = Regex.Replace(replacedSQLCondition,
                                                 patternTargettCustParams,
                                                 $"[{RuleConditionTableEnum.Target}].[$1]");

            return replacedSQLCondition;
        }

        public void RemoveObjectsFromRules(IEnumerable<int> objectIds)
        {
            Log.Trace();
            objectRuleRepository.RemoveObjectsFromRules(objectIds);
        }

        public IEnumerable<MimerexModuleId> GetActiveModules()
        {
            // A local function, so the activation checks run only when the cache has no entry
            // under the key below.
            IEnumerable<MimerexModuleId> getActiveModules() {
                if (activationKeyService.IsModuleActivated(ModuleID.ObjectRules))
                {
                    // No restrictions, because it allows access to all modules
                    return null;
                }

                // Without ObjectRules, the only modules allowed are optional connectors whose own
                // activation is set; an empty result restricts access to none of them.
                var optionalConnectors = new Dictionary<ModuleID, MimerexModuleId>
                {
                    { ModuleID.EndpointManagementConnectors, MimerexModuleId.EndpointManagementConnectors }
                };

                // The returned value is a deferred query, so IsModuleActivated is called when the
                // cached sequence is enumerated, not when it is cached.
                return optionalConnectors.Where(m => activationKeyService.IsModuleActivated(m.Key)).Select(m => m.Value);
            }

            // Cached under a fixed key for the AbsoluteUserSpecificShortCache period, so repeated
            // calls within that period reuse the computed value, whether a null or a sequence.
            return CacheUtil.GetOrCreateCachedItem("ActiveModuleIds", getActiveModules, CacheUtil.Period.AbsoluteUserSpecificShortCache);
        }
    }
}
