/*
 * Finds articles that still need vectors. It returns up to count ids of articles that are not
 * removed and have no chunk with a recorded time, highest id first. The database scope from the
 * injected context supplies both the connection and the transaction.
 */
using Mimerex.Context.DB;
using Mimerex.Service.Repository.Interfaces;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Repository;

public class KnowledgeBaseRepository : RepositoryBase, IKnowledgeBaseRepository
{
    private readonly IDbContext dbContext;

    public KnowledgeBaseRepository(ILogger<KnowledgeBaseRepository> logger, IDbContext dbContext)
        : base(logger)
    {
        this.dbContext = dbContext;
    }

    public async Task<IEnumerable<int>> GetArticlesToCalculateVectorsAsync(int count, CancellationToken cancellationToken)
    {
        logger.LogTrace("{Count}", count);
        using var scope = dbContext.GetScope();

        // The left join with ac.[Time] is null matches articles that have no chunk row at all, as
        // well as articles that have a chunk whose Time is empty. Distinct collapses several such
        // chunks into one id, so article 42 with two untimed chunks yields 42 once.
        var sql = """
            select distinct top (@count) iArticleId
            from tArticle a
            left join ArticleChunk ac on ac.ArticleId = a.iArticleId
            where a.Removed is null and ac.[Time] is null
            order by a.iArticleId desc
            """;

        // The Buffered flag reads every row into memory before the await completes, so the result
        // is already materialised when the using scope is disposed.
        return await scope.Connection.QueryAsync<int>(new CommandDefinition(sql, new { count }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }
}
