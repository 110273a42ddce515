/*
 * Looks up string text by numeric id in one of two ways: localized through the vStringLoc view for
 * a given locale, or raw from tString asynchronously with cancellation. Each runs one scalar query
 * on the scope's connection and transaction.
 */
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.Common.Repository
{
    internal class StringRepository : RepositoryBase, IStringRepository
    {
        public StringRepository(IDbContext dbContext) : base(dbContext) { }

        public string GetByIdLocalized(int id, int localeId)
        {
            Log.Trace("{Id} {LocaleId}", id, localeId);

            using (var scope = dbContext.GetScope())
            {
                var sql = $@"SELECT LocalizedString
                            FROM vStringLoc
						    WHERE iStringId = @id AND StringLocaleId = @localeId ";

                var parameters = new
                {
                    id = id,
                    localeId = localeId
                };

                // ExecuteScalar yields the first column of the first row, so an id/locale pair
                // with no row gives null.
                return scope.Connection.ExecuteScalar<string>(sql, parameters, scope.Transaction);
            }
        }
        public async Task<string> GetByIdAsync(int id, CancellationToken cancellationToken)
        {

            using var scope = dbContext.GetScope();

            // top 1 keeps the scalar well defined even if several rows share the id.
            var sql = "select top 1 mString from tString where iStringId=@id";
            var parameters = new { id = id };

            // The cancellation token goes in through the CommandDefinition, so cancelling the
            // caller's token can stop the running query.
            return await scope.Connection.ExecuteScalarAsync<string>(
                new(sql, parameters, scope.Transaction, cancellationToken: cancellationToken)
            );

        }
    }
}
