/*
 * Turns object sorting rules into lists of objects to move, and reads rules, their mappings and
 * the active module filter from the rule repository. A rule's mappings give the sources: object
 * ids, object type ids, all objects, or objects of a type. Its condition text is rewritten from
 * template variables into bracketed [Object] and [Target] column references, and the referenced
 * columns are then extracted from it. Both go to the object repository's move query. A failure
 * there is written to the diagnostics logger, stored on the rule and reported as false with an
 * empty list, and ValidateRuleAsync runs the same query but keeps only the success flag.
 */
using Mimerex.API.AM.Model.ObjectSorting;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.API.Utils;
using Mimerex.Global;
using System.Data.SqlTypes;
using System.Text.RegularExpressions;

namespace Mimerex.API.AM.Service;

internal class ObjectRulesService : ServiceBase, IObjectRulesService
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
        Log.Trace("{ObjectRuleId}", objectRule.id);

        // Validation runs the full move query over all time and discards the objects found; a
        // failure is still stored on the rule when its id is positive.
        var result = await GetObjectsMovingByRuleAsync(objectRule, mappingRules, DateTime.MinValue, cancellationToken);

        return result.Item1;
    }

    public async Task<(bool, IEnumerable<ObjectToMoveModel>)> GetObjectsToMoveByRuleAsync(ObjectRule rule, DateTime lastSortTime, CancellationToken cancellationToken)
    {
        Log.Trace("{ObjectRuleId} {LastSortTime}", rule.id, lastSortTime);

        var mappingRules = await objectRuleRepository.GetMappingsAsync(rule.id, cancellationToken);

        // Missing mappings or a missing target only produce warnings, and the query still runs.
        if (!mappingRules.Any())
        {
            Log.Warn("AM – Object rule {ruleId} has no mapping rules defined.", rule.id);
        }

        if (rule.ToObjectId == null && rule.ToObjectTypeId == null)
        {
            Log.Warn("AM – Object rule {ruleId} is missing target object or object type.", rule.id);
        }

        return await GetObjectsMovingByRuleAsync(rule, mappingRules, lastSortTime, cancellationToken);
    }

    public async Task<ObjectRule?> GetAsync(int ruleId, CancellationToken cancellationToken)
    {
        Log.Trace("{RuleId}", ruleId);

        // GetActiveModules can return null, which is passed to the repository unchanged.
        return await objectRuleRepository.GetAsync(ruleId, GetActiveModules(), cancellationToken);
    }

    public async Task<IEnumerable<ObjectRuleMapping>> GetMappingsAsync(int ruleId, CancellationToken cancellationToken)
    {
        Log.Trace("{RuleId}", ruleId);

        return await objectRuleRepository.GetMappingsAsync(ruleId, cancellationToken);
    }

    public bool IsObjectUsedInRule(string objectIds)
    {
        Log.Trace("{ObjectIds}", objectIds);

        return objectRuleRepository.IsObjectUsedInRule(objectIds);
    }

    private async Task<(bool, IEnumerable<ObjectToMoveModel>)> GetObjectsMovingByRuleAsync(ObjectRule rule, IEnumerable<ObjectRuleMapping> mappingRules, DateTime lastSortTime, CancellationToken cancellationToken)
    {
        Log.Trace("{ObjectRuleId} {LastSortTime}", rule.id, lastSortTime);

        // These LINQ queries are lazy, so they are evaluated over mappingRules each time they are
        // enumerated after being passed on.
        var fromObjectIds = mappingRules.Where(m => m.FromObjectId != null).Select(m => m.FromObjectId!.Value);
        var fromObjectTypeIds = mappingRules.Where(m => m.FromObjectTypeId != null).Select(m => m.FromObjectTypeId!.Value);
        var fromAllObjects = mappingRules.Any(m => m.FromAllObjects);
        var objectsOfTypeIds = mappingRules.Where(m => m.ObjectsOfTypeId != null).Select(m => m.ObjectsOfTypeId!.Value);

        // Variables are replaced first so that the column extraction below also sees the
        // references they expand to.
        var condition = ReplaceVariables(rule.Condition);

        var columnsFromObject = GetColumnNamesFromCondition(condition, RuleConditionTableEnum.Object);
        var columnsFromTarget = GetColumnNamesFromCondition(condition, RuleConditionTableEnum.Target);

        // DateTime.MinValue means no previous sort. It is swapped for SqlDateTime.MinValue because
        // SQL Server datetime cannot hold dates before that bound.
        var ruleMoveInfo = new MoveInfoModel(rule.id, fromObjectIds, fromObjectTypeIds, fromAllObjects, objectsOfTypeIds,
            rule.ToObjectTypeId, rule.ToObjectId, condition, columnsFromObject, columnsFromTarget,
            lastSortTime == DateTime.MinValue ? SqlDateTime.MinValue.Value : lastSortTime);

        try
        {
            var objectsToMove = await objectRepository.GetNodesToMoveAsync(ruleMoveInfo, cancellationToken);

            return (true, objectsToMove);
        }
        catch (Exception ex)
        {
            // Only with diagnostics mode
            tenantLogService.GetDiagnosticsLogger().Error(ex, "AM – Object rule error (RuleId: {RuleId}, Name: {RuleName}): {message}", rule.id, rule.Name, ex.Message);

            // A rule id of zero or less gets no stored error, only the diagnostics log entry.
            if (ruleMoveInfo.RuleId > 0)
            {
                await objectRuleRepository.AddErrorToRule(ruleMoveInfo.RuleId, ex.Message, cancellationToken);
            }

            // Callers learn of a failure only through the false flag; the exception is not
            // rethrown.
            return (false, Array.Empty<ObjectToMoveModel>());
        }
    }

    private IEnumerable<string> GetColumnNamesFromCondition(string condition, RuleConditionTableEnum table)
    {
        Log.Trace("{Condition} {Table}", condition, table);

        //  filter only allowed columns
        //  [Object].[column name] or [Object].column name
        string pattern = $@"\[{table}\]\.(?:\[([^\]]+)\]|([a-zA-Z_][a-zA-Z0-9_]*))";

        // Group 1 captures a bracketed name, which may contain spaces, and group 2 a bare
        // identifier: for table Object, '[Object].[Serial No] = [Target].Name' yields 'Serial No'.
        // Matching ignores case, but Distinct and the exclusion of txtPath and LocalizedObjectType
        // compare exactly, so 'Name' and 'name' are both kept.
        return Regex.Matches(condition, pattern, RegexOptions.IgnoreCase)
            .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value)
            .Distinct()
            .Where(m => m != "txtPath" && m != "LocalizedObjectType");
    }

    private string ReplaceVariables(string condition)
    {
        Log.Trace("{Condition}", condition);

        // The fixed variables become the txtPath and LocalizedObjectType columns, which
        // GetColumnNamesFromCondition then leaves out of the extracted names.
        string result = condition
            .Replace(TemplateExtensions.Wrap("Object.ObjectsPath"), "[Object].txtPath")
            .Replace(TemplateExtensions.Wrap("To.ObjectsPath"), "[Target].txtPath")

            .Replace(TemplateExtensions.Wrap("Object.ObjectType"), "[Object].LocalizedObjectType")
            .Replace(TemplateExtensions.Wrap("To.ObjectType"), "[Target].LocalizedObjectType");

        string pattern = $@"\[\$Object\.NodeCust\.(.*?)\$\]";
        // Custom column variables become bracketed columns: '[$Object.NodeCust.Cost$]' becomes
        // '[Object].[Cost]', and the lazy match ends at the first '$]'.
        result = Regex.Replace(result, pattern, "[Object].[$1]");

        pattern = $@"\[\$To\.NodeCust\.(.*?)\$\]";
        result = Regex.Replace(result, pattern, "[Target].[$1]");

        return result;
    }

    public void RemoveObjectsFromRules(IEnumerable<int> objectIds)
    {
        Log.Trace("");

        objectRuleRepository.RemoveObjectsFromRules(objectIds);
    }

    public IEnumerable<MimerexModule.ModuleId> GetActiveModules()
    {
        // The module list is cached for ten minutes under a single key.
        return CacheUtil.GetOrCreateCachedItem<IEnumerable<MimerexModule.ModuleId>>("ActiveModuleIds", () =>
        {
            if (activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.SoftwareManagement_SoftwareOnlyVersion))
            {
                // Null, not an empty list, is returned for the software-only version.
                return null;
            }

            var moduleMapping = new Dictionary<ModuleInfo.ModuleId, MimerexModule.ModuleId>
            {
                { ModuleInfo.ModuleId.EndpointManagementConnectors, MimerexModule.ModuleId.EndpointManagementConnectors },
            };

            // The Select is lazy, so the cached value is a query and IsModuleActivated is called
            // again each time a caller enumerates it.
            return moduleMapping.Where(m => activationKeyService.IsModuleActivated(m.Key)).Select(m => m.Value);
        }, minutes: 10);
    }

}
