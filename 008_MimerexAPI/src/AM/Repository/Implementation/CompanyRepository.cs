/*
 * Searches and resolves companies in tblCompany with Dapper. Each method opens a scope from the
 * injected database context and runs one parameterized query on the scope's connection inside its
 * transaction. The scope is disposed when the method returns.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.AM.Repository.Implementation
{
    internal class CompanyRepository : RepositoryBase, ICompanyRepository
    {
        public CompanyRepository(IDbContext dbContext) 
            : base(dbContext)
        {
        }

        public IEnumerable<tblCompany> SuggestCompany(string sample)
        {
            Log.Trace("{Sample}", sample);

            // The inner select renames the columns so the outer filter and sort can use Name. A
            // null or empty sample returns every valid company. The case- and accent-insensitive
            // collation lets "cafe" match "Café".
            var sql = @"
                    SELECT * FROM (
                        SELECT 
                            intCompanyId id,
                            txtName Name,
                            txtCertifiedBy Certified
                        FROM tblCompany 
                        WHERE bolValid = 1
                    ) AS T 
                    where (Name LIKE N'%' + @sample + N'%' COLLATE Latin1_General_CI_AI OR @sample IS NULL OR @sample = '') ORDER BY Name";

            using var scope = dbContext.GetScope();
            return scope.Connection.Query<tblCompany>(sql,
                new { sample },
                scope.Transaction
                );
        }

        public async Task<int?> GetIdByUidAsync(int uid, CancellationToken cancellationToken)
        {
            Log.Trace("{Uid}", uid);

            // This scope is disposed here, like the other methods in these repositories.
            using var scope = dbContext.GetScope();
            // Top 1 yields a single id even if several rows share the UID; with no matching row
            // the nullable result stays null.
            var id = await scope.Connection.ExecuteScalarAsync<int?>(new CommandDefinition(
                $"select top 1 intCompanyId from tblCompany where intCompanyUID=@uid",
                new { uid },
                scope.Transaction,
                cancellationToken: cancellationToken));
            return id;
        }
    }
}
