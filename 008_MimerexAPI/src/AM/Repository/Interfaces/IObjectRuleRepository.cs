/*
 * Declares storage for object rules: reading the enabled rules in order and single rules filtered
 * by MimerexModule ids, their mappings, writing logs and errors, move statistics, and removing
 * object references. Most members are asynchronous; IsObjectUsedInRule, RemoveObjectsFromRules and
 * ClearObjectRuleLogReferences are synchronous.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.ObjectSorting;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Repository.Interfaces;

public interface IObjectRuleRepository
{
    /// <summary>
    /// The explicit public modifier matches the default for interface members and changes nothing.
    /// </summary>
    public Task AddErrorToRule(int ruleId, string errorMessage, CancellationToken cancellationToken);

    Task<IEnumerable<ObjectRule>> GetAllEnabledOrderedAsync(IEnumerable<MimerexModule.ModuleId> modules, CancellationToken cancellationToken);
    Task<ObjectRule> GetAsync(int id, IEnumerable<MimerexModule.ModuleId> modules, CancellationToken cancellationToken);
    Task<IEnumerable<ObjectRuleMapping>> GetMappingsAsync(int objectRuleId, CancellationToken cancellationToken);
    Task<int> GetMovedObjectInMonth(int month, int year, CancellationToken cancellationToken);
    Task<IEnumerable<ObjectMovingInCycleModel>> GetMovedObjectsInCyclesAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken);
    Task<int> GetRulesCountAsync(CancellationToken cancellationToken);
    Task<int> GetTargetObjectCountAsync(int ruleId, CancellationToken cancellationToken);
    Task<int> GetTotalMovedObjects(CancellationToken cancellationToken);

    /// <summary>
    /// Unlike the other async members, this one takes no CancellationToken.
    /// </summary>
    Task InsertObjectRuleLogAsync(ObjectRuleLog objectRuleLog);
 
    /// <summary>
    /// Takes ids as one string, while the two removal methods below take an IEnumerable&lt;int&gt;.
    /// </summary>
    bool IsObjectUsedInRule(string objectIds);

    void RemoveObjectsFromRules(IEnumerable<int> objectIds);
    void ClearObjectRuleLogReferences(IEnumerable<int> objectIds);
}
