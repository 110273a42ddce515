using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Dapper;

namespace Mimerex.API.Utils
{
    /// <summary>
    /// The repositories pass a cancellation token to Dapper's async calls by name, beside the SQL,
    /// its parameters and the transaction; Dapper takes a token only inside a CommandDefinition,
    /// so these hand the call on in that form.
    /// </summary>
    internal static class DapperCancellationExtensions
    {
        public static Task<IEnumerable<T>> QueryAsync<T>(this IDbConnection connection, string sql, object? param, IDbTransaction? transaction, CancellationToken cancellationToken)
            => connection.QueryAsync<T>(new CommandDefinition(sql, param, transaction, cancellationToken: cancellationToken));

        public static Task<T?> QuerySingleOrDefaultAsync<T>(this IDbConnection connection, string sql, object? param, IDbTransaction? transaction, CancellationToken cancellationToken)
            => connection.QuerySingleOrDefaultAsync<T>(new CommandDefinition(sql, param, transaction, cancellationToken: cancellationToken));

        public static Task<int> ExecuteAsync(this IDbConnection connection, string sql, object? param, IDbTransaction? transaction, CancellationToken cancellationToken)
            => connection.ExecuteAsync(new CommandDefinition(sql, param, transaction, cancellationToken: cancellationToken));
    }
}
