/*
 * Counts the node relation types whose DeterminesParametersOfCybersecurity flag is 1. The query
 * runs in a connection scope disposed when the method returns, with the scope's transaction and
 * the caller's cancellation token.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.Context;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Implementation
{
    public class ObjectRelationRepository : RepositoryBase, IObjectRelationRepository
    {
        public ObjectRelationRepository(ILogger<ObjectRelationRepository> logger) : base(logger) { }

        /// <inheritdoc/>
        public async Task<int> GetRiskManagementRelationTypesCountAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            using var scope = MimerexContext.GetConnectionScope();
            // COUNT yields a single scalar, so ExecuteScalar returns it directly. It returns 0
            // when no relation type has the flag set.
            int result = await scope.Connection.ExecuteScalarAsync<int>(
            new CommandDefinition(@"
                select count(1) cnt from NodeRelationType where DeterminesParametersOfCybersecurity = 1",
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));

            return result;
        }
    }
}
