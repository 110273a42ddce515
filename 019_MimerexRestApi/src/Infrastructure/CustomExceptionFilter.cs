/*
 * Turns exceptions escaping MVC actions into an HTTP status code and a JSON body with that code
 * and the exception message. Types are checked in order and the first match returns. Only
 * exceptions that match no earlier branch are logged, at Error level; the known types get their
 * status code without a log entry.
 */
using Mimerex.RestApi.Exceptions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.OData;
using NLog;
using System.Net;

namespace Mimerex.RestApi.Infrastructure;

public class CustomExceptionFilter : IExceptionFilter
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public void OnException(ExceptionContext context)
    {
        if (context.Exception is ODataException || context.Exception is BadRequestException)
        {
            SetContentAndHttpCode(context, HttpStatusCode.BadRequest);

            return;
        }

        if (context.Exception is NotFoundException)
        {
            SetContentAndHttpCode(context, HttpStatusCode.NotFound);

            return;
        }
       
        if (context.Exception is ForbiddenException)
        {
            SetContentAndHttpCode(context, HttpStatusCode.Forbidden);

            return;
        }

        if (context.Exception is ConflictException)
        {
            SetContentAndHttpCode(context, HttpStatusCode.Conflict);

            return;
        }

        // The SCIM exception carries its own numeric status, which is cast straight to
        // HttpStatusCode, so a StatusCode of 409 becomes Conflict.
        if (context.Exception is Mimerex.Scim.Utils.HttpException scimException)
        {
            HttpStatusCode code = (HttpStatusCode)scimException.StatusCode;
            SetContentAndHttpCode(context, code);

            return;
        }

        // Known exception types below are returned as 500 without being logged.
        if (context.Exception is AgentAuthenticationException || context.Exception is AgentScanException)
        {
            SetContentAndHttpCode(context, HttpStatusCode.InternalServerError);
            return;
        }

        if (context.Exception is OutlookAddinException)
        {
            SetContentAndHttpCode(context, HttpStatusCode.InternalServerError);
            return;
        }

        // The null check means a call with no exception leaves the response and result untouched.
        if (context.Exception != null)
        {
            SetContentAndHttpCode(context, HttpStatusCode.InternalServerError);

            Logger.Log(NLog.LogLevel.Error, context.Exception);
        }
    }

    /// <summary>
    /// Setting context.Result makes MVC treat the exception as handled. The exception's own Message
    /// text goes to the client unchanged.
    /// </summary>
    private static void SetContentAndHttpCode(ExceptionContext context, HttpStatusCode httpCode)
    {
        context.HttpContext.Response.StatusCode = (int)httpCode;
        context.Result = new JsonResult(new
        {
            Code = httpCode,
            Message = context.Exception.Message
        });
    }
}
