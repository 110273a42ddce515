using System.Net;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Mimerex.WebApp.Infrastructure;

/// <summary>
/// Turns a <see cref="CustomHttpException"/> thrown by an action into its HTTP status: a script
/// request gets the message as the body, a page request an empty body so the status-code pages
/// (Home/Error/{code}) show the error page. Other exceptions go on to the exception handler.
/// </summary>
public class CustomExceptionFilter : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        if (context.Exception is not CustomHttpException customException)
        {
            return;
        }

        var request = context.HttpContext.Request;
        bool isScriptRequest = request.Headers.XRequestedWith == "XMLHttpRequest"
            || request.Headers.Accept.ToString().Contains("application/json", StringComparison.OrdinalIgnoreCase);

        context.Result = isScriptRequest
            ? new ContentResult { StatusCode = (int)customException.StatusCode, Content = customException.Message, ContentType = "text/plain; charset=utf-8" }
            : new StatusCodeResult((int)customException.StatusCode);
        context.ExceptionHandled = true;
    }
}
