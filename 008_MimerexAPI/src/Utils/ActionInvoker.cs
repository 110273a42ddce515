using Microsoft.Extensions.DependencyInjection;
using Mimerex.API.Setting;

namespace Mimerex.API.Utils;

/// <summary>
/// Runs a call on the service T for the static entry points: each call opens its own scope on
/// LibraryLifecycle.ServiceProvider, resolves T there and disposes the scope once the call ends.
/// </summary>
public static class ActionInvoker<T> where T : notnull
{
    public static void InvokeAction(Action<T> action)
    {
        using var scope = LibraryLifecycle.ServiceProvider!.CreateScope();
        action(scope.ServiceProvider.GetRequiredService<T>());
    }

    public static TResult InvokeAction<TResult>(Func<T, TResult> action)
    {
        using var scope = LibraryLifecycle.ServiceProvider!.CreateScope();
        return action(scope.ServiceProvider.GetRequiredService<T>());
    }

    public static async Task InvokeActionAsync(Func<T, Task> action)
    {
        using var scope = LibraryLifecycle.ServiceProvider!.CreateScope();
        await action(scope.ServiceProvider.GetRequiredService<T>());
    }

    public static async Task<TResult> InvokeActionAsync<TResult>(Func<T, Task<TResult>> action)
    {
        using var scope = LibraryLifecycle.ServiceProvider!.CreateScope();
        return await action(scope.ServiceProvider.GetRequiredService<T>());
    }
}
