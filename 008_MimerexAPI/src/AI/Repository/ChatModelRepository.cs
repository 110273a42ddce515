/*
 * Reads and writes chat model rows and their per-prompt texts in SQL Server through Dapper. Every
 * method opens its own scope from the injected context and runs its statement on that scope's
 * connection and transaction, so calls made while an outer transaction is open on the context take
 * part in it. Reads return null when no row matches; the create and update paths go through the
 * shared repository base instead of inline SQL.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Mimerex.API.AI.Repository.Interfaces;

namespace Mimerex.API.AI.Repository;

internal class ChatModelRepository(IDbContext dbContext) : RepositoryBase(dbContext), IChatModelRepository
{
    public IEnumerable<ChatModel> GetAll()
    {
        Log.Trace();

        using var scope = dbContext.GetScope();

        const string querySql = @"SELECT * FROM dbo.ChatModel";

        // Dapper's Query buffers by default, so every row is read into memory before the scope is
        // disposed at the end of the method.
        return scope.Connection.Query<ChatModel>(querySql, null, scope.Transaction);
    }

    public ChatModel? GetEnabled()
    {
        Log.Trace();

        using var scope = dbContext.GetScope();

        // There is no ORDER BY, so if more than one row has IsEnabled = 1, which one comes back is
        // up to the database.
        const string querySql = @"SELECT * FROM dbo.ChatModel WHERE IsEnabled = 1";

        return scope.Connection.QueryFirstOrDefault<ChatModel>(querySql, null, scope.Transaction);
    }

    public ChatModel? GetById(int id)
    {
        Log.Trace("{Id}", id);

        using var scope = dbContext.GetScope();

        const string querySql = @"SELECT * FROM dbo.ChatModel WHERE Id = @id";

        var param = new { id };

        // QueryFirstOrDefault gives null when no row has this Id, which is why the return type is
        // nullable.
        return scope.Connection.QueryFirstOrDefault<ChatModel>(querySql, param, scope.Transaction);
    }

    public ChatModel? GetByModelName(string modelName)
    {
        Log.Trace("{ModelName}", modelName);

        using var scope = dbContext.GetScope();

        const string querySql = @"SELECT * FROM dbo.ChatModel WHERE ModelName = @modelName";

        var param = new { modelName };

        return scope.Connection.QueryFirstOrDefault<ChatModel>(querySql, param, scope.Transaction);
    }

    public async Task<int> CreateAsync(ChatModel chatModel)
    {
        Log.Trace("{ChatModelName}", chatModel?.ModelName);

        // The base create result is cast to int before it is returned to the caller.
        return (int) await CreateAsync<ChatModel>(chatModel);
    }

    // No CancellationToken:
    // Dapper.Contrib.SqlMapperExtensions.UpdateAsync has no overload accepting CancellationToken
    public async Task UpdateAsync(ChatModel chatModel)
    {
        Log.Trace("{ChatModelId}", chatModel?.Id);

        await UpdateAsync<ChatModel>(chatModel);
    }

    public async Task SetEnabledAsync(int id, bool isEnabled, CancellationToken cancellationToken)
    {
        Log.Trace("{Id} {IsEnabled}", id, isEnabled);

        using var scope = dbContext.GetScope();

        const string commandSql = @"UPDATE dbo.ChatModel SET IsEnabled = @isEnabled WHERE Id = @id";

        var param = new { id, isEnabled };

        // A CommandDefinition is used so the cancellation token reaches the command; an Id with no
        // row updates nothing and raises no error.
        await scope.Connection.ExecuteAsync(new CommandDefinition(commandSql, param, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }

    public async Task DeleteAsync(int id, CancellationToken cancellationToken)
    {
        Log.Trace("{Id}", id);

        using var scope = dbContext.GetScope();

        const string commandSql = @"DELETE FROM dbo.ChatModel WHERE Id = @id";

        var param = new { id };

        await scope.Connection.ExecuteAsync(new CommandDefinition(commandSql, param, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }

    public string? GetPromptText(int promptId)
    {
        Log.Trace("{PromptId}", promptId);

        using var scope = dbContext.GetScope();

        // The prompt text comes only from the enabled chat model; if no model is enabled, or that
        // model has no row for the prompt, the result is null.
        const string querySql = @"SELECT cmp.Text
FROM dbo.ChatModel AS cm
INNER JOIN dbo.ChatModelPrompt AS cmp ON cmp.ChatModelId = cm.Id
WHERE cm.IsEnabled = 1 AND cmp.PromptId = @promptId";

        var param = new { promptId };

        return scope.Connection.QueryFirstOrDefault<string>(querySql, param, scope.Transaction);
    }

    public async Task CopyPromptsAsync(int sourceChatModelId, int targetChatModelId, CancellationToken cancellationToken)
    {
        Log.Trace("{SourceChatModelId} {TargetChatModelId}", sourceChatModelId, targetChatModelId);

        using var scope = dbContext.GetScope();

        // This copies every prompt row of the source model to the target in one INSERT ... SELECT;
        // rows already on the target are neither checked nor removed, and a source with no prompts
        // inserts nothing.
        const string commandSql = @"INSERT INTO dbo.ChatModelPrompt (ChatModelId, PromptId, Text)
SELECT @targetChatModelId, PromptId, Text
FROM dbo.ChatModelPrompt
WHERE ChatModelId = @sourceChatModelId";

        var param = new { sourceChatModelId, targetChatModelId };

        await scope.Connection.ExecuteAsync(new CommandDefinition(commandSql, param, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }
}
