/*
 * Marker attribute that, through OverrideFilterProvider, cancels AccessAuthorizeAttribute filters
 * declared at a broader scope than the one where it is placed.
 */
using Microsoft.AspNetCore.Mvc.Filters;

using Mimerex.WebApp.Infrastructure.Attributes;

namespace Mimerex.WebApp.Infrastructure;

public class OverrideAuthorizationAttribute : OverrideFilter
{
    public OverrideAuthorizationAttribute()
        : base(typeof(AccessAuthorizeAttribute))
    { }
}

public class OverrideFilter : ActionFilterAttribute
{
    public OverrideFilter(Type type)
    {
        this.Type = type;
    }

    public Type Type
    {
        get;
        set;
    }
}
