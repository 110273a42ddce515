using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Mimerex.WebApp.Infrastructure
{
    /// <summary>
    /// Marks an action the pages call by AJAX: a request without a signed-in user gets the
    /// authentication challenge instead of running the action.
    /// </summary>
    public class AjaxChallangeAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            if (context.HttpContext.User?.Identity?.IsAuthenticated != true)
            {
                context.Result = new ChallengeResult();
            }
        }
    }
}
