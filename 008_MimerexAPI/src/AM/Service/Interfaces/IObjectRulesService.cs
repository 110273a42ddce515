/*
 * Declares the rule contract used by object sorting: loading a rule and its mappings, validating a
 * rule against mappings, finding objects to move since a given time and removing objects from
 * rules.
 */
using Mimerex.API.AM.Model.ObjectSorting;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.API.Utils;
using Mimerex.Global;
using System.Data.SqlTypes;
using System.Text.RegularExpressions;

namespace Mimerex.API.AM.Service.Interfaces;

public interface IObjectRulesService
{
    Task<bool> ValidateRuleAsync(ObjectRule objectRule, IEnumerable<ObjectRuleMapping> mappingRules, CancellationToken cancellationToken);

    /// <summary>
    /// Returns a flag together with the objects as a tuple, and takes the time of the last sort.
    /// </summary>
    Task<(bool, IEnumerable<ObjectToMoveModel>)> GetObjectsToMoveByRuleAsync(ObjectRule rule, DateTime lastSortTime, CancellationToken cancellationToken);

    Task<ObjectRule?> GetAsync(int ruleId, CancellationToken cancellationToken);

    Task<IEnumerable<ObjectRuleMapping>> GetMappingsAsync(int ruleId, CancellationToken cancellationToken);

    /// <summary>
    /// Takes the object ids as one string rather than a collection, unlike RemoveObjectsFromRules.
    /// </summary>
    bool IsObjectUsedInRule(string objectIds);

    void RemoveObjectsFromRules(IEnumerable<int> objectIds);

    IEnumerable<MimerexModule.ModuleId> GetActiveModules();
}
