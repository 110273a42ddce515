/*
 * Serves a text-recognition loop over tDocument: a caller can find the oldest pending id created
 * since a date, page through pending ids in ascending order from it, load each row and write the
 * outcome back. Pending means linked to an act with both OcrText and OcrLastError null, the same
 * filter in both queries, so rows already written drop out of later pages. Each method opens its
 * own scope on the injected IDbContext and joins its transaction.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.Service.Repository.Interfaces;
using Dapper;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Repository
{
    /// <summary>
    /// The ticket attachments (tDocument rows of an act) waiting for text recognition, and the
    /// recognised text or error written back. A document counts as done once either is written.
    /// </summary>
    public class DocumentRepository : RepositoryBase, IDocumentRepository
    {
        private readonly IDbContext dbContext;

        public DocumentRepository(ILogger<DocumentRepository> logger, IDbContext dbContext) : base(logger)
        {
            this.dbContext = dbContext;
        }

        /// <summary>
        /// Returns ids at or above fromDocumentId (null means from the lowest), at most top of
        /// them: with pending 98, 100, 103 and 107, a start of 100 and top 2 give 100 and 103.
        /// </summary>
        public async Task<IEnumerable<int>> GetActDocumentsWithoutOcrTextAsync(int? fromDocumentId, int top, CancellationToken cancellationToken)
        {
            logger.LogTrace("{FromDocumentId} {Top}", fromDocumentId, top);
            const string sql = @"select top (@top) iDocumentId from tDocument
where liDocumentActId is not null and OcrText is null and OcrLastError is null
    and (@fromDocumentId is null or iDocumentId >= @fromDocumentId)
order by iDocumentId";
            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryAsync<int>(new CommandDefinition(sql, new { fromDocumentId, top }, scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Returns null when no pending document was created on or after fromDate, since min over
        /// no rows is null.
        /// </summary>
        public async Task<int?> FindOldestDocumentIdWithoutOcrTextAsync(DateTime fromDate, CancellationToken cancellationToken)
        {
            logger.LogTrace("{FromDate}", fromDate);
            const string sql = @"select min(iDocumentId) from tDocument
where liDocumentActId is not null and OcrText is null and OcrLastError is null and Created >= @fromDate";
            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int?>(new CommandDefinition(sql, new { fromDate }, scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Returns null when no row has this id.
        /// </summary>
        public async Task<tDocument> GetByIdAsync(int documentId, CancellationToken cancellationToken)
        {
            logger.LogTrace("{DocumentId}", documentId);
            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryFirstOrDefaultAsync<tDocument>(new CommandDefinition("select * from tDocument where iDocumentId = @documentId", new { documentId }, scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Sets both columns as given; writing null to both would leave the row matching the
        /// pending filter, so it would come back in later pages.
        /// </summary>
        public async Task UpdateOcrInfoAsync(int documentId, string ocrText, string ocrError, CancellationToken cancellationToken)
        {
            logger.LogTrace("{DocumentId}", documentId);
            const string sql = "update tDocument set OcrText = @ocrText, OcrLastError = @ocrError where iDocumentId = @documentId";
            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(new CommandDefinition(sql, new { documentId, ocrText, ocrError }, scope.Transaction, cancellationToken: cancellationToken));
        }
    }
}
