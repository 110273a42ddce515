/*
 * Returns a delegate that produces a Hangfire IBackgroundJobClient when it is invoked.
 */
using Hangfire;
using System;

namespace Mimerex.API.Context;

public interface IBackgroundJobClientProvider
{
    Func<IBackgroundJobClient> GetProvider();
}
