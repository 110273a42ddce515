/*
 * Sets the response Content-Type to the SCIM JSON media type after the action runs; nothing
 * happens before it.
 */
using Microsoft.AspNetCore.Mvc.Filters;

namespace Mimerex.RestApi.Infrastructure;

public class ScimHeaderAttribute : Attribute, IActionFilter
{
    public void OnActionExecuted(ActionExecutedContext context)
    {
        context?.HttpContext?.Response?.Headers?.ContentType = "application/scim+json";
    }

    public void OnActionExecuting(ActionExecutingContext context)
    {

    }
}
