using Mimerex.Context;

namespace Mimerex.WebApp.Infrastructure;

public static class ForkHelper
{
    /// <summary>
    /// Runs action on a thread-pool thread after starting a new database context there, so the
    /// forked work does not share the caller's context.
    /// </summary>
    public static async Task<T> ForkAsync<T>(Func<Task<T>> action)
    {
        return await Task.Run(async () =>
        {
            //this method is the point where the code forks to a new secondary connection thread
            MimerexContext.DbContextProvider.StartNewContextAfterFork();
            return await action();
        });
    }
}
