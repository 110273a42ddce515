/*
 * Lists every stored feedback response and deletes chosen responses by id from
 * dbo.FeedbackResponse, each call in its own scope and transaction.
 */
using Mimerex.API.Common.Model.Feedback;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Mimerex.API.Common.Repository
{
    internal class FeedbackRepository : RepositoryBase, IFeedbackRepository
    {
        public FeedbackRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Returns the whole table with no filter or paging.
        /// </summary>
        public async Task<IEnumerable<FeedbackResponseModel>> GetAllResponsesAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            const string sql = @"SELECT Id, FormGuid, PersonId, SubmittedDate, AnswersJson
                      FROM dbo.FeedbackResponse";

            return await scope.Connection.QueryAsync<FeedbackResponseModel>(
                new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        public async Task DeleteResponsesAsync(IEnumerable<int> responseIds, CancellationToken cancellationToken)
        {
            Log.Trace("");
            // A null or empty list returns before a scope is opened. A lazily built sequence is
            // enumerated here and again by Dapper.
            if (responseIds == null || !responseIds.Any())
            {
                return;
            }

            using var scope = dbContext.GetScope();
            const string sql = @"DELETE FROM dbo.FeedbackResponse WHERE Id IN @ids";

            await scope.Connection.ExecuteAsync(
                new CommandDefinition(sql, new { ids = responseIds }, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }
    }
}
