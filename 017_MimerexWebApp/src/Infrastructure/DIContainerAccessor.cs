/*
 * Static service locator. Get resolves T from the current request's scoped services when an HTTP
 * context exists, and otherwise from the root provider in Services, which must be assigned before
 * the first call.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Mimerex.WebApp.Infrastructure;

public static class DIContainerAccessor
{
    internal static IServiceProvider Services;
    private static IHttpContextAccessor HttpContextAccessor
    {
        get => Services?.GetService<IHttpContextAccessor>();
    }

    public static T Get<T>() where T : class
    {
        if (Services == null)
            throw new Exception($"{nameof(DIContainerAccessor)} has not been initialized.");

        var serviceProvider = HttpContextAccessor?.HttpContext?.RequestServices ?? Services;

        // A type that is not registered throws here instead of returning null.
        if (serviceProvider.GetService(typeof(T)) is not T service)
            throw new Exception($"{nameof(DIContainerAccessor)}: Service '{typeof(T).Name}' could not be resolved.");

        return service;
    }
}
