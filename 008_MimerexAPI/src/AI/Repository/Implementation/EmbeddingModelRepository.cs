/*
 * Manages rows in dbo.EmbeddingModel and the chunk and embedding rows tied to each model through
 * EmbeddingModelId. Reads use hand-written Dapper SQL. Inserts and updates go through
 * Dapper.Contrib's entity mapping. Each call opens its own scope from the database context and
 * runs in that scope's transaction. Deleting a model also clears its dependent rows. A count query
 * reports how many entities each model has embedded.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.API.AI.Repository.Implementation
{
    internal class EmbeddingModelRepository : RepositoryBase, IEmbeddingModelRepository
    {
        public EmbeddingModelRepository(IDbContext dbContext)
            : base(dbContext)
        {
        }

        public IEnumerable<EmbeddingModel> GetAll()
        {
            Log.Trace();
            using (var connectionScope = dbContext.GetScope())
            {
                var query = "SELECT * FROM dbo.EmbeddingModel";
                // buffered: true materialises the rows before the scope is disposed, so
                // enumerating the result later does not need the connection.
                var result = connectionScope.Connection.Query<EmbeddingModel>(query, transaction: connectionScope.Transaction, buffered: true);
                return result;
            }
        }

        public async Task<IEnumerable<EmbeddingModel>> GetAllAsync(CancellationToken cancellationToken)
        {
            Log.Trace();
            using (var connectionScope = dbContext.GetScope())
            {
                var query = "SELECT * FROM dbo.EmbeddingModel";
                var result = await connectionScope.Connection.QueryAsync<EmbeddingModel>(new CommandDefinition(query, transaction: connectionScope.Transaction, cancellationToken: cancellationToken));
                return result;
            }
        }

        public EmbeddingModel? GetActive()
        {
            Log.Trace();
            using (var connectionScope = dbContext.GetScope())
            {
                var query = "SELECT * FROM dbo.EmbeddingModel WHERE Status = @status";
                // The model is selected by Status = 1. If several rows carry that status,
                // QueryFirstOrDefault returns one of them. If none do, it returns null.
                var result = connectionScope.Connection.QueryFirstOrDefault<EmbeddingModel>(query, new { status = 1 }, transaction: connectionScope.Transaction);
                return result;
            }
        }

        public async Task<EmbeddingModel?> GetActiveAsync(CancellationToken cancellationToken)
        {
            Log.Trace();
            using (var connectionScope = dbContext.GetScope())
            {
                var query = "SELECT * FROM dbo.EmbeddingModel WHERE Status = @status";
                var result = await connectionScope.Connection.QueryFirstOrDefaultAsync<EmbeddingModel>(new CommandDefinition(query, new { status = 1 }, transaction: connectionScope.Transaction, cancellationToken: cancellationToken));
                return result;
            }
        }

        public async Task<EmbeddingModel?> GetByIdAsync(int id, CancellationToken cancellationToken)
        {
            Log.Trace("{Id}", id);
            using (var connectionScope = dbContext.GetScope())
            {
                var query = "SELECT * FROM dbo.EmbeddingModel WHERE Id = @id";
                var result = await connectionScope.Connection.QueryFirstOrDefaultAsync<EmbeddingModel>(new CommandDefinition(query, new { id }, transaction: connectionScope.Transaction, cancellationToken: cancellationToken));
                return result;
            }
        }

        public async Task<EmbeddingModel?> GetByModelNameAsync(string modelName, CancellationToken cancellationToken)
        {
            Log.Trace("{ModelName}", modelName);
            using (var connectionScope = dbContext.GetScope())
            {
                var query = "SELECT * FROM dbo.EmbeddingModel WHERE ModelName = @modelName";
                var result = await connectionScope.Connection.QueryFirstOrDefaultAsync<EmbeddingModel>(new CommandDefinition(query, new { modelName }, transaction: connectionScope.Transaction, cancellationToken: cancellationToken));
                return result;
            }
        }

        public async Task<int> CreateAsync(EmbeddingModel embeddingModel)
        {
            Log.Trace("{EmbeddingModelName}", embeddingModel?.ModelName);
            using (var connectionScope = dbContext.GetScope())
            {
                // Dapper.Contrib's InsertAsync writes the mapped columns. It returns the identity
                // value generated for the new row, which becomes the method's result.
                return await connectionScope.Connection.InsertAsync(embeddingModel, connectionScope.Transaction);
            }
        }

        public async Task UpdateAsync(EmbeddingModel embeddingModel)
        {
            Log.Trace("{EmbeddingModelId}", embeddingModel?.Id);
            using (var connectionScope = dbContext.GetScope())
            {
                // UpdateAsync matches the row by the entity's key property and overwrites all
                // mapped columns with the object's values.
                await connectionScope.Connection.UpdateAsync(embeddingModel, connectionScope.Transaction);
            }
        }

        public async Task SetStatusAsync(int id, int status, CancellationToken cancellationToken)
        {
            Log.Trace("{Id} {Status}", id, status);
            using (var connectionScope = dbContext.GetScope())
            {
                var query = "UPDATE dbo.EmbeddingModel SET Status = @status WHERE Id = @id";
                // Any status value is written as given. Setting 1 here makes the row eligible for
                // GetActive and GetActiveAsync, and no other row is changed.
                await connectionScope.Connection.ExecuteAsync(new CommandDefinition(query, new { id, status }, connectionScope.Transaction, cancellationToken: cancellationToken));
            }
        }

        public async Task DeleteAsync(int id, CancellationToken cancellationToken)
        {
            Log.Trace("{Id}", id);
            using (var connectionScope = dbContext.GetScope())
            {
                // The six dependent tables are emptied of this model's rows before the model row
                // itself, so no chunk or embedding keeps an id that no longer exists. All
                // statements run as one command within the scope's transaction.
                var query = @"DELETE FROM dbo.ArticleChunk WHERE EmbeddingModelId = @id;
DELETE FROM dbo.ExternalArticleChunk WHERE EmbeddingModelId = @id;
DELETE FROM dbo.NewsChunk WHERE EmbeddingModelId = @id;
DELETE FROM dbo.ObjectEmbedding WHERE EmbeddingModelId = @id;
DELETE FROM dbo.ServiceEmbedding WHERE EmbeddingModelId = @id;
DELETE FROM dbo.TicketEmbedding WHERE EmbeddingModelId = @id;

DELETE FROM dbo.EmbeddingModel WHERE Id = @id;";
                await connectionScope.Connection.ExecuteAsync(new CommandDefinition(query, new { id }, connectionScope.Transaction, cancellationToken: cancellationToken));
            }
        }

        public async Task<EmbeddingCounts?> GetEntityCountAsync(int modelId, CancellationToken cancellationToken)
        {
            Log.Trace("{ModelId}", modelId);
            // Chunk tables count distinct parent ids, because one article or news item can be
            // split into several chunks. An article stored as 3 chunks adds 1 to ArticleCount. The
            // object, service and ticket tables count raw rows. Each figure is a scalar subquery
            // in a FROM-less select, so exactly one row comes back; a model with no data yields
            // all zeros.
            var query = @"select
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

            using (var connectionScope = dbContext.GetScope())
            {
                // QueryFirstOrDefaultAsync maps the single row onto EmbeddingCounts by matching
                // the column aliases to property names.
                var result = await connectionScope.Connection.QueryFirstOrDefaultAsync<EmbeddingCounts>(new CommandDefinition(query, new { modelId }, transaction: connectionScope.Transaction, cancellationToken: cancellationToken));
                return result;
            }
        }
    }
}
