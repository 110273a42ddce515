/*
 * Finds news items that still need vectors. It returns up to count news ids that have no chunk
 * with a recorded time, highest id first, using the connection and transaction of a scope taken
 * from the injected database context.
 */
using Mimerex.API.Common.Model;
using Mimerex.Context.DB;
using Mimerex.Service.Repository.Interfaces;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Repository;

internal class NewsRepository : RepositoryBase, INewsRepository
{
    private readonly IDbContext dbContext;

    public NewsRepository(ILogger<NewsRepository> logger, IDbContext dbContext)
        : base(logger)
    {
        this.dbContext = dbContext;
    }

    public async Task<IEnumerable<int>> GetNewsIdsToCalculateVectorsAsync(int count, CancellationToken cancellationToken)
    {
        logger.LogTrace("{Count}", count);
        using var scope = dbContext.GetScope();

        // There is no removal filter here. A news item qualifies when it has no NewsChunk row, or
        // when it has one whose Time is null. Distinct keeps one id per news item even when
        // several chunks match.
        var sql = """
            select distinct top (@count) n.id
            from News n
            left join NewsChunk nc on nc.NewsId = n.id
            where nc.[Time] is null
            order by n.id desc
            """;

        // The rows are buffered so that the whole list is loaded before the scope ends.
        return await scope.Connection.QueryAsync<int>(new CommandDefinition(sql, new { count }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }
}
