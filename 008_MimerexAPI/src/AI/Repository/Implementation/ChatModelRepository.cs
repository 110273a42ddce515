/*
 * Performs Dapper-based CRUD on dbo.ChatModel rows and on their prompt texts in
 * dbo.ChatModelPrompt. Each method opens its own scope from the shared database context and passes
 * along that scope's transaction, so the calls join whatever transaction the context holds. Reads
 * that find nothing return null. The enabled flag decides which model GetEnabled and GetPromptText
 * use.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.AI.Repository.Implementation
{
    internal class ChatModelRepository : RepositoryBase, IChatModelRepository
    {
        public ChatModelRepository(IDbContext dbContext)
            : base(dbContext)
        {
        }

        public IEnumerable<ChatModel> GetAll()
        {
            Log.Trace();
            using (var connectionScope = dbContext.GetScope())
            {
                var query = "SELECT * FROM dbo.ChatModel";
                // buffered: true loads every row into memory before the using block disposes the
                // scope. The returned sequence therefore stays readable after the connection scope
                // is released.
                var result = connectionScope.Connection.Query<ChatModel>(query, transaction: connectionScope.Transaction, buffered: true);
                return result;
            }
        }

        public ChatModel? GetEnabled()
        {
            Log.Trace();
            using (var connectionScope = dbContext.GetScope())
            {
                var query = "SELECT * FROM dbo.ChatModel WHERE IsEnabled = 1";
                // Nothing here keeps the flag unique, so with several enabled rows, whichever one
                // the server returns first wins. With none, the result is null.
                var result = connectionScope.Connection.QueryFirstOrDefault<ChatModel>(query, transaction: connectionScope.Transaction);
                return result;
            }
        }

        public ChatModel? GetById(int id)
        {
            Log.Trace("{Id}", id);
            using (var connectionScope = dbContext.GetScope())
            {
                var query = "SELECT * FROM dbo.ChatModel WHERE Id = @id";
                var result = connectionScope.Connection.QueryFirstOrDefault<ChatModel>(query, new { id }, transaction: connectionScope.Transaction);
                return result;
            }
        }

        public ChatModel? GetByModelName(string modelName)
        {
            Log.Trace("{ModelName}", modelName);
            using (var connectionScope = dbContext.GetScope())
            {
                var query = "SELECT * FROM dbo.ChatModel WHERE ModelName = @modelName";
                var result = connectionScope.Connection.QueryFirstOrDefault<ChatModel>(query, new { modelName }, transaction: connectionScope.Transaction);
                return result;
            }
        }

        public async Task<int> CreateAsync(ChatModel chatModel)
        {
            Log.Trace("{ChatModelName}", chatModel?.ModelName);
            // Delegates to the generic base-class insert and casts its result to int, which is
            // returned as the new row's key.
            return (int)(await CreateAsync<ChatModel>(chatModel));
        }

        public async Task UpdateAsync(ChatModel chatModel)
        {
            Log.Trace("{ChatModelId}", chatModel?.Id);
            await UpdateAsync<ChatModel>(chatModel);
        }

        public async Task SetEnabledAsync(int id, bool isEnabled, CancellationToken cancellationToken)
        {
            Log.Trace("{Id} {IsEnabled}", id, isEnabled);
            using (var connectionScope = dbContext.GetScope())
            {
                var query = "UPDATE dbo.ChatModel SET IsEnabled = @isEnabled WHERE Id = @id";
                // Only the given row changes. Other models keep their IsEnabled value, so callers
                // that want a single enabled model must disable the rest themselves.
                await connectionScope.Connection.ExecuteAsync(new CommandDefinition(query, new { id, isEnabled }, connectionScope.Transaction, cancellationToken: cancellationToken));
            }
        }

        public async Task DeleteAsync(int id, CancellationToken cancellationToken)
        {
            Log.Trace("{Id}", id);
            using (var connectionScope = dbContext.GetScope())
            {
                var query = "DELETE FROM dbo.ChatModel WHERE Id = @id";
                await connectionScope.Connection.ExecuteAsync(new CommandDefinition(query, new { id }, connectionScope.Transaction, cancellationToken: cancellationToken));
            }
        }

        public string? GetPromptText(int promptId)
        {
            Log.Trace("{PromptId}", promptId);
            using (var connectionScope = dbContext.GetScope())
            {
                // The prompt text comes from whichever model is enabled. If no enabled model has a
                // row for promptId, QueryFirstOrDefault returns null.
                var query = @"SELECT cmp.Text
FROM dbo.ChatModel AS cm
INNER JOIN dbo.ChatModelPrompt AS cmp ON cmp.ChatModelId = cm.Id
WHERE cm.IsEnabled = 1 AND cmp.PromptId = @promptId";
                var result = connectionScope.Connection.QueryFirstOrDefault<string>(query, new { promptId }, transaction: connectionScope.Transaction);
                return result;
            }
        }

        public async Task CopyPromptsAsync(int sourceChatModelId, int targetChatModelId, CancellationToken cancellationToken)
        {
            Log.Trace("{SourceChatModelId} {TargetChatModelId}", sourceChatModelId, targetChatModelId);
            using (var connectionScope = dbContext.GetScope())
            {
                // Every prompt of the source model is copied as a new row under the target id in
                // one set-based insert. Existing target rows are not checked or replaced. A source
                // with no prompts inserts nothing.
                var query = @"INSERT INTO dbo.ChatModelPrompt (ChatModelId, PromptId, Text)
SELECT @targetChatModelId, PromptId, Text
FROM dbo.ChatModelPrompt
WHERE ChatModelId = @sourceChatModelId";
                await connectionScope.Connection.ExecuteAsync(new CommandDefinition(query, new { sourceChatModelId, targetChatModelId }, connectionScope.Transaction, cancellationToken: cancellationToken));
            }
        }
    }
}
