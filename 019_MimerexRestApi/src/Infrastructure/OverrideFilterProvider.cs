using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Mimerex.RestApi.Infrastructure;

/// <summary>
/// Removes module requirement filters of a wider scope than an override filter. For example to Override global filter.
/// This provider should be run after default MVC filter providers.
/// </summary>
public class OverrideFilterProvider : IFilterProvider
{
    /// <summary>
    /// Runs after the default MVC providers (Order 0), so context.Results already holds every
    /// filter to prune.
    /// </summary>
    public int Order => 1;

    public void OnProvidersExecuted(FilterProviderContext context)
    {
    }

    public void OnProvidersExecuting(FilterProviderContext context)
    {
        if (context.ActionContext.ActionDescriptor.FilterDescriptors != null)
        {
            // Snapshot the override items first, since Results is mutated inside the loop.
            var filterDescriptors = context.Results.Where(filterItem => filterItem.Filter is OverrideFilter).ToList();
            foreach (var overrideFilter in filterDescriptors)
            {
                ((List<FilterItem>)context.Results).RemoveAll(f =>
                    f.Filter is RequiredModuleAttribute && f.Descriptor.Scope < overrideFilter.Descriptor.Scope);
            }
        }
    }
}
