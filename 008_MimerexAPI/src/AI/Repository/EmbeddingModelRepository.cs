/*
 * Loads, creates, updates and deletes embedding model rows, and counts how much stored content
 * each model has embeddings for. Each method gets a scope from the injected context and runs on
 * its connection and transaction, so it joins any transaction the caller has opened. The "active"
 * model is picked by a Status value of 1, while SetStatusAsync writes whatever status the caller
 * passes. Deleting a model also clears its rows in the chunk and embedding tables, and the count
 * query reports those same tables.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Data.Common;

namespace Mimerex.API.AI.Repository;

internal class EmbeddingModelRepository(IDbContext dbContext) : RepositoryBase(dbContext), IEmbeddingModelRepository
{
    public IEnumerable<EmbeddingModel> GetAll()
    {
        Log.Trace();

        using var scope = dbContext.GetScope();

        const string querySql = @"SELECT * FROM dbo.EmbeddingModel";

        // Buffered by default, so the rows are fully read while the scope is still open.
        return scope.Connection.Query<EmbeddingModel>(querySql, null, scope.Transaction);
    }

    public async Task<IEnumerable<EmbeddingModel>> GetAllAsync(CancellationToken cancellationToken)
    {
        Log.Trace();

        using var scope = dbContext.GetScope();

        const string querySql = @"SELECT * FROM dbo.EmbeddingModel";

        // CommandFlags.Buffered makes the async query finish reading before the method returns and
        // the scope is disposed.
        return await scope.Connection.QueryAsync<EmbeddingModel>(new CommandDefinition(querySql, null, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }

    public EmbeddingModel GetActive()
    {
        Log.Trace();

        using var scope = dbContext.GetScope();

        const string querySql = @"SELECT * FROM dbo.EmbeddingModel WHERE Status = @status";

        // Rows are matched on Status = 1; with several such rows and no ORDER BY, the database
        // decides which one is first.
        var param = new { status = 1 };

        // QueryFirstOrDefault yields null when no row has that status.
        return scope.Connection.QueryFirstOrDefault<EmbeddingModel>(querySql, param, scope.Transaction);
    }

    public async Task<EmbeddingModel?> GetActiveAsync(CancellationToken cancellationToken)
    {
        Log.Trace();

        using var scope = dbContext.GetScope();

        const string querySql = @"SELECT * FROM dbo.EmbeddingModel WHERE Status = @status";

        var param = new { status = 1 };

        return await scope.Connection.QueryFirstOrDefaultAsync<EmbeddingModel>(new CommandDefinition(querySql, param, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }

    public async Task<EmbeddingModel?> GetByIdAsync(int id, CancellationToken cancellationToken)
    {
        Log.Trace("{Id}", id);

        using var scope = dbContext.GetScope();

        const string querySql = @"SELECT * FROM dbo.EmbeddingModel WHERE Id = @id";

        var param = new { id };

        return await scope.Connection.QueryFirstOrDefaultAsync<EmbeddingModel>(new CommandDefinition(querySql, param, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }

    public async Task<EmbeddingModel?> GetByModelNameAsync(string modelName, CancellationToken cancellationToken)
    {
        Log.Trace("{ModelName}", modelName);

        using var scope = dbContext.GetScope();

        const string querySql = @"SELECT * FROM dbo.EmbeddingModel WHERE ModelName = @modelName";

        var param = new { modelName };

        return await scope.Connection.QueryFirstOrDefaultAsync<EmbeddingModel>(new CommandDefinition(querySql, param, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }

    public async Task<int> CreateAsync(EmbeddingModel embeddingModel)
    {
        Log.Trace("{EmbeddingModelName}", embeddingModel?.ModelName);

        using var scope = dbContext.GetScope();

        // Dapper.Contrib's InsertAsync writes the entity's mapped columns and returns the
        // generated key as an int.
        return await scope.Connection.InsertAsync(embeddingModel, scope.Transaction);
    }

    public async Task UpdateAsync(EmbeddingModel embeddingModel)
    {
        Log.Trace("{EmbeddingModelId}", embeddingModel?.Id);

        using var scope = dbContext.GetScope();

        // Dapper.Contrib's UpdateAsync finds the row by the entity's key property and overwrites
        // its mapped columns.
        await scope.Connection.UpdateAsync(embeddingModel, scope.Transaction);
    }

    public async Task SetStatusAsync(int id, int status, CancellationToken cancellationToken)
    {
        Log.Trace("{Id} {Status}", id, status);

        using var scope = dbContext.GetScope();

        const string commandSql = @"UPDATE dbo.EmbeddingModel SET Status = @status WHERE Id = @id";

        var param = new { id, status };

        // Any integer is written as given, so passing 1 makes this row one of those GetActive can
        // return.
        await scope.Connection.ExecuteAsync(new CommandDefinition(commandSql, param, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }

    public async Task DeleteAsync(int id, CancellationToken cancellationToken)
    {
        Log.Trace("{Id}", id);

        using var scope = dbContext.GetScope();

        // The dependent chunk and embedding rows of the six tables are deleted before the model
        // row, so no row is left pointing at a removed model; all statements run as one batch on
        // the scope's transaction.
        const string commandSql = @"DELETE FROM dbo.ArticleChunk WHERE EmbeddingModelId = @id;
DELETE FROM dbo.ExternalArticleChunk WHERE EmbeddingModelId = @id;
DELETE FROM dbo.NewsChunk WHERE EmbeddingModelId = @id;
DELETE FROM dbo.ObjectEmbedding WHERE EmbeddingModelId = @id;
DELETE FROM dbo.ServiceEmbedding WHERE EmbeddingModelId = @id;
DELETE FROM dbo.TicketEmbedding WHERE EmbeddingModelId = @id;

DELETE FROM dbo.EmbeddingModel WHERE Id = @id;";

        var param = new { id };

        await scope.Connection.ExecuteAsync(new CommandDefinition(commandSql, param, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }

    public async Task<EmbeddingCounts?> GetEntityCountAsync(int modelId, CancellationToken cancellationToken)
    {
        Log.Trace("{ModelId}", modelId);

        // Chunk tables count distinct parent ids, because one item is split into many chunks: an
        // article with 3 chunks plus another with 2 gives ArticleCount 2. The embedding tables
        // count rows. A SELECT of only subqueries always returns exactly one row, so a model with
        // no data yields zeros, not null.
        const string querySql = @"select
(
    select count(DISTINCT c1.ArticleId)
    from ArticleChunk as c1
    where c1.EmbeddingModelId = @modelId
) as ArticleCount,
(
    select count(DISTINCT c1.ExternalArticleId)
    from ExternalArticleChunk as c1
    where c1.EmbeddingModelId = @modelId
) as ExternalArticleCount,
(
    select count(DISTINCT c1.NewsId)
    from NewsChunk as c1
    where c1.EmbeddingModelId = @modelId
) as NewsCount,
(
    select count(*)
    from ObjectEmbedding as e
    where e.EmbeddingModelId = @modelId
) as ObjectCount,
(
    select count(*)
    from ServiceEmbedding as e
    where e.EmbeddingModelId = @modelId
) as ServiceCount,
(
    select count(*)
    from TicketEmbedding as e
    where e.EmbeddingModelId = @modelId
) as TicketCount";

        // The scope is opened only after the SQL text is built, and the command runs on its
        // connection and transaction.
        using var scope = dbContext.GetScope();
        var param = new { modelId };
        return await scope.Connection.QueryFirstOrDefaultAsync<EmbeddingCounts>(new CommandDefinition(querySql, param, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }
}
