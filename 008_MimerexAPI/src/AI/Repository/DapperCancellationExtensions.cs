using Dapper;
using System.Data;

namespace Mimerex.API.AI.Repository
{
    /// <summary>
    /// The query form SimilarEntityRepository calls, with the cancellation token as a named
    /// argument: Dapper takes the token only through a CommandDefinition.
    /// </summary>
    internal static class DapperCancellationExtensions
    {
        public static Task<IEnumerable<T>> QueryAsync<T>(this IDbConnection connection, string sql, object param, IDbTransaction transaction, CancellationToken cancellationToken)
            => connection.QueryAsync<T>(new CommandDefinition(sql, param, transaction, cancellationToken: cancellationToken));

        public static Task<T> QuerySingleOrDefaultAsync<T>(this IDbConnection connection, string sql, object param, IDbTransaction transaction, CancellationToken cancellationToken)
            => connection.QuerySingleOrDefaultAsync<T>(new CommandDefinition(sql, param, transaction, cancellationToken: cancellationToken));
    }
}
