/*
 * Lets an override filter cancel authorize filters from broader scopes. For each OverrideFilter
 * among the collected results, it removes every AccessAuthorizeAttribute whose descriptor scope is
 * numerically lower. For example, an override at action scope (30) drops controller (20) and
 * global (10) authorize filters but keeps one on the action itself.
 */
using Microsoft.AspNetCore.Mvc.Filters;

using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;

namespace Mimerex.WebApp.Infrastructure;

public class OverrideFilterProvider : IFilterProvider
{
    /// <summary>
    /// Order 1 runs this after the framework's default provider, whose Order is -1000, so the
    /// filter items are already populated.
    /// </summary>
    public int Order
    {
        get
        {
            return 1;
        }
    }

    public void OnProvidersExecuted(FilterProviderContext context) {}

    public void OnProvidersExecuting(FilterProviderContext context)
    {
        if (context.ActionContext.ActionDescriptor.FilterDescriptors != null)
        {
            // Any OverrideFilter triggers the removal; its Type property is not read here.
            var overrideFilters = context.Results.Where(filterItem => filterItem.Filter is OverrideFilter).ToList();

            foreach (var overrideFilter in overrideFilters)
            {
                ((List<FilterItem>)context.Results).RemoveAll(f => (f.Filter is AccessAuthorizeAttribute) &&
                f.Descriptor.Scope <
                overrideFilter.Descriptor.Scope);
            }
        }
    }
}
