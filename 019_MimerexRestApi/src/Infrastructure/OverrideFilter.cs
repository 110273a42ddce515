/*
 * Marks an action or controller so wider-scoped required-module filters are dropped.
 */
using System;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Mimerex.RestApi.Infrastructure;

public class OverrideFilter : ActionFilterAttribute
{
    public OverrideFilter(Type type)
    {
        Type = type;
    }

    public Type Type { get; set; }
}
