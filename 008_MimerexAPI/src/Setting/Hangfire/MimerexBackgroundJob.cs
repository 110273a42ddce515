/*
 * Builds Hangfire job clients backed by SQL Server storage. Given a connection string, the field
 * returns a factory, and every call to that factory creates a fresh BackgroundJobClient over a new
 * SqlServerStorage that opens connections through the supplied lambda.
 */
using Hangfire;

namespace Mimerex.API.Setting.Hangfire;

public class MimerexBackgroundJob
{
    public static readonly Func<string, Func<IBackgroundJobClient>> MimerexBackgroundJobClientFactory =
        (cs) => () => new BackgroundJobClient(new global::Hangfire.SqlServer.SqlServerStorage(
                                                  () => new Microsoft.Data.SqlClient.SqlConnection(cs),
                                                  new global::Hangfire.SqlServer.SqlServerStorageOptions
                                                  {
                                                      // Batched commands may run up to five minutes, and a
                                                      // fetched job stays hidden from other workers for
                                                      // five minutes.
                                                      CommandBatchMaxTimeout = TimeSpan.FromMinutes(5),
                                                      SlidingInvisibilityTimeout = TimeSpan.FromMinutes(5),
                                                      UseRecommendedIsolationLevel = true,
                                                      DisableGlobalLocks = true
                                                  }));
}
