/*
 * Reads company data for the AM module: a name-filtered suggestion list of valid companies and a
 * lookup from company UID to company ID. Both methods open a scope from the inherited dbContext,
 * run one Dapper query inside that scope's transaction and dispose the scope on return.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper;
using NLog;

namespace Mimerex.API.AM.Repository;

internal class CompanyRepository : RepositoryBase, ICompanyRepository
{
    public CompanyRepository(IDbContext dbContext) : base(dbContext) { }

    /// <summary>
    /// Returns companies with bolValid = 1 whose name contains sample, ignoring case and accents; a
    /// null or empty sample returns every valid company. Columns are aliased to id, Name and
    /// Certified for mapping onto tblCompany, and rows are sorted by Name.
    /// </summary>
    public IEnumerable<tblCompany> SuggestCompany(string sample)
    {
        Log.Trace("{Sample}", sample);

        const string sql = """

                                    SELECT * FROM (
                                        SELECT 
                                            intCompanyId id,
                                            txtName Name,
                                            txtCertifiedBy Certified
                                        FROM tblCompany 
                                        WHERE bolValid = 1
                                    ) AS T 
                                    where (Name LIKE N'%' + @sample + N'%' COLLATE Latin1_General_CI_AI OR @sample IS NULL OR @sample = '') ORDER BY Name
                           """;

        using var scope = dbContext.GetScope();
        // Dapper's Query buffers by default, so all rows are read before the scope is disposed.
        var result = scope.Connection.Query<tblCompany>(
            sql,
            new { sample },
            scope.Transaction);
        return result;
    }

    /// <summary>
    /// Finds a row in tblCompany table where intCompanyUID is Uid and returns intCompanyId value.
    /// </summary>
    /// <param name="cancellationToken">You can cancel any async operation using CancellationToken</param>
    /// <returns>intCompanyId value or null if there is no row found.</returns>
    public async Task<int?> GetIdByUidAsync(int uid, CancellationToken cancellationToken)
    {
        Log.Trace("{Uid}", uid);
        using var scope = dbContext.GetScope();
        // If several rows share the UID, top 1 without ORDER BY returns any one of their IDs.
        var id = await scope.Connection.ExecuteScalarAsync<int?>(new CommandDefinition(
            commandText: "select top 1 intCompanyId from tblCompany where intCompanyUID=@uid",
            parameters: new { uid },
            transaction: scope.Transaction,
            flags: CommandFlags.Buffered,
            cancellationToken: cancellationToken
        ));
        return id;
    }
}
