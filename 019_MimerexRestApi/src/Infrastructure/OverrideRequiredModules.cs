/*
 * Override attribute whose presence drops required-module filters of wider scope.
 */
using Microsoft.AspNetCore.Mvc.Authorization;

namespace Mimerex.RestApi.Infrastructure;

public class OverrideRequiredModules : OverrideFilter
{
    public OverrideRequiredModules() : base(typeof(AuthorizeFilter))
    {
    }
}
