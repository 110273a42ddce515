/*
 * Hangfire filters: one starts a new database context on the worker before each job runs, and the
 * other sets how long a job's record is kept after a state is applied.
 */
using Mimerex.Context;
using Hangfire.Common;
using Hangfire.Server;
using Hangfire.States;
using Hangfire.Storage;
using System;

namespace Mimerex.API.Setting.Hangfire;

public class HangfireServerFilter : IServerFilter
{
    /// <summary>
    /// Runs before the job method, so the context is renewed on every execution.
    /// </summary>
    public void OnPerforming(PerformingContext context)
    {
        MimerexContext.DbContextProvider.StartNewContextAfterFork();
    }

    public void OnPerformed(PerformedContext context)
    {
    }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public sealed class JobExpirationAttribute : JobFilterAttribute, IApplyStateFilter
{
    private readonly TimeSpan expiration;

    /// <summary>
    /// Hours become a TimeSpan once, so 24 gives one day.
    /// </summary>
    public JobExpirationAttribute(int hours)
    {
        expiration = TimeSpan.FromHours(hours);
    }

    public void OnStateApplied(ApplyStateContext context, IWriteOnlyTransaction transaction)
    {
        context.JobExpirationTimeout = expiration;
    }

    public void OnStateUnapplied(ApplyStateContext context, IWriteOnlyTransaction transaction)
    {
    }
}
