/*
 * Runs an action on the thread pool after setting the caller's HttpContext on a new
 * HttpContextAccessor, so code inside that reads the accessor sees the request that started the
 * task.
 */
using System;
using Microsoft.AspNetCore.Http;

namespace Mimerex.WebApp.Infrastructure.Data;

public class TaskWithHttpContext
{
    public static Task Run(Action action)
    {
        HttpContext httpContext = new HttpContextAccessor().HttpContext;
        return Task.Run(() =>
        {
            var accessor = new HttpContextAccessor();
            if (accessor.HttpContext != httpContext)
                accessor.HttpContext = httpContext;
            action();
        });
    }
}
