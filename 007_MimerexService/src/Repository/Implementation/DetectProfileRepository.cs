/*
 * Looks up detection settings for either the hardware or the software side of DetectProfile. Both
 * methods choose the column to query from the kind they receive, then run one query in a
 * disposable connection scope. One method returns the name of the method set on the default
 * profile; the other reports whether any profile has a method set.
 */
using Mimerex.API.AM.Model.Detection;
using Mimerex.Context;
using Dapper;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Implementation
{
    public class DetectProfileRepository : RepositoryBase, IDetectProfileRepository
    {
        public DetectProfileRepository(ILogger<DetectProfileRepository> logger) : base(logger) { }

        public async Task<string> GetDefaultDetectionMethodNameAsync(Detection.Kind kind, CancellationToken cancellationToken)
        {
            logger.LogTrace("{Kind}", kind);
            using var scope = MimerexContext.GetConnectionScope();
            // The column name is spliced into the SQL text, and it can only be one of these two
            // literals. Any kind other than Hw selects SwMethodId.
            var methodId = kind == Detection.Kind.Hw ? "HwMethodId" : "SwMethodId";

            string sqlQuery = $@"select dm.[Name] from DetectProfile dp
                    join DetectMethod dm on dm.id = dp.{methodId}
                    where DefaultProfile = 1";

            // This returns null when no profile has DefaultProfile set to 1. If several profiles
            // have it set, the name from the first returned row is used.
            return await scope.Connection.QueryFirstOrDefaultAsync<string>(
                new CommandDefinition(sqlQuery,
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));
        }

        public async Task<bool> IsDetectionMethodEnabledAsync(Detection.Kind kind, CancellationToken cancellationToken)
        {
            logger.LogTrace("{Kind}", kind);
            using var scope = MimerexContext.GetConnectionScope();
            var methodId = kind == Detection.Kind.Hw ? "HwMethodId" : "SwMethodId";

            string sqlQuery = $@"select top 1 1 from DetectProfile
                    where {methodId} is not null";

            // "top 1 1" returns a single row holding 1 as soon as any profile has the chosen
            // column filled, which maps to true. With no such row, the default false is returned.
            return await scope.Connection.QueryFirstOrDefaultAsync<bool>(
                new CommandDefinition(sqlQuery,
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));
        }
    }
}
