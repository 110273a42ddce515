/*
 * Counts SCCM connections of one kind by matching SccmConnectionKindId against the integer value
 * of the given enum. The query runs in a connection scope that is disposed when the method
 * returns.
 */
using Mimerex.API.AM.Model.Detection.Sccm;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Integrations.Rest.Result;
using Mimerex.Context;
using Dapper;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Implementation
{
    internal class SccmRepository : RepositoryBase, ISccmRepository
    {
        public SccmRepository(ILogger<SccmRepository> logger) : base(logger)
        {
        }

        public async Task<int> GetSccmConnectinCountAsync(SccmConnectionKind sccmConnectinType, CancellationToken cancellationToken)
        {
            logger.LogTrace("{sccmConnectinType}", sccmConnectinType);
            using var scope = MimerexContext.GetConnectionScope();
            // This call uses Dapper's string and parameter overload instead of a
            // CommandDefinition. The enum is cast to int so it binds as an integer parameter.
            int count = await scope.Connection.ExecuteScalarAsync<int>(
                @"
                SELECT count(*) FROM SccmConnection WHERE SccmConnectionKindId = @sccmConnectinType",
                new { sccmConnectinType = (int)sccmConnectinType },
                transaction: scope.Transaction);

            return count;
        }
    }
}
