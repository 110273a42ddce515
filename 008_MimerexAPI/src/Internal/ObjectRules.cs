/*
 * Static async entry points for object rules, split across two services through ActionInvoker.
 * IObjectRulesService loads and validates a single rule. IAutomaticObjectSortingService runs
 * sorting across objects and detects cycles over a date range. GetAsync and GetMappingAsync return
 * a rule and its mappings, which are the inputs ValidateRuleAsync takes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;

namespace Mimerex.API.Internal;

public static class ObjectRules
{
    public static async Task ValidateRuleAsync(ObjectRule objectRule, IEnumerable<ObjectRuleMapping> mappingRules, CancellationToken cancellationToken)
    {
        await ActionInvoker<IObjectRulesService>.InvokeActionAsync(async Service => await Service.ValidateRuleAsync(objectRule, mappingRules, cancellationToken));
    }

    public static async Task RunAllRulesAsync(CancellationToken cancellationToken)
    {
        // Running all rules is done by sorting all objects in the sorting service, not by a call
        // on the rules service.
        await ActionInvoker<IAutomaticObjectSortingService>.InvokeActionAsync(async Service => await Service.SortAllObjectsAsync(cancellationToken));
    }

    public static async Task RunAllRulesForLastChangedObjectsAsync(DateTime lastSortTime, CancellationToken cancellationToken)
    {
        // lastSortTime is passed on so that the sorting service can limit the run to objects
        // changed since then.
        await ActionInvoker<IAutomaticObjectSortingService>.InvokeActionAsync(async Service => await Service.SortLastChangedObjectsAsync(lastSortTime, cancellationToken));
    }

    /// <summary>
    /// This method is asynchronous despite lacking the Async suffix, so callers must await it.
    /// </summary>
    public static async Task DetectCycles(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        await ActionInvoker<IAutomaticObjectSortingService>.InvokeActionAsync(async Service => await Service.DetectCyclesAsync(fromDate, toDate, cancellationToken));
    }

    public static async Task<ObjectRule> GetAsync(int ruleId, CancellationToken cancellationToken)
    {
        return await ActionInvoker<IObjectRulesService>.InvokeActionAsync(async Service => await Service.GetAsync(ruleId, cancellationToken));
    }

    /// <summary>
    /// The method is named GetMappingAsync here but calls GetMappingsAsync on the service.
    /// </summary>
    public static async Task<IEnumerable<ObjectRuleMapping>> GetMappingAsync(int ruleId, CancellationToken cancellationToken)
    {
        return await ActionInvoker<IObjectRulesService>.InvokeActionAsync(async Service => await Service.GetMappingsAsync(ruleId, cancellationToken));
    }
}
