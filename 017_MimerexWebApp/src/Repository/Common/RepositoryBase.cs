/*
 * Provides the shared query and execute helpers for repositories. Each call gets a scope from
 * ConnectionScope.Get and builds a buffered CommandDefinition bound to the scope's transaction and
 * the cancellation token. The scope is disposed on return.
 */
using Mimerex.API.Context;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Dapper;

namespace Mimerex.WebApp.Repository.Common;

public class RepositoryBase : IRepositoryBase
{
    public async Task<IEnumerable<TResult>> QueryAsync<TResult, TInput>(string query, TInput model, CancellationToken cancellationToken)
    {
        using var scope = ConnectionScope.Get();
        // Buffering reads every row into memory before the scope is disposed.
        var command = new CommandDefinition(query, model, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken);
        
        var items = await scope.Connection.QueryAsync<TResult>(command);
        return items;
    }
    
    public async Task<TResult> QueryFirstOrDefaultAsync<TResult, TInput>(string query, TInput model, CancellationToken cancellationToken)
    {
        using var scope = ConnectionScope.Get();
        var command = new CommandDefinition(query, model, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken);
        
        // With no rows this returns default(TResult), which is null, 0 or false; the callers'
        // existence checks rely on that.
        var item = await scope.Connection.QueryFirstOrDefaultAsync<TResult>(command);
        return item;
    }
    
    public async Task ExecuteAsync<TInput>(string query, TInput model, CancellationToken cancellationToken)
    {
        using var scope = ConnectionScope.Get();
        var command = new CommandDefinition(query, model, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken);
        
        await scope.Connection.ExecuteAsync(command);
    }
}
