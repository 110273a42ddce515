/*
 * Reads and writes organization rows through Dapper. GetById and Create go through
 * RepositoryBase's generic helpers, while the name lookup and the suggestion list run their own
 * SQL.
 */
using Dapper;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;

namespace Mimerex.API.SD.Repository;

/// <summary>
/// Organizations (tAccount) by id or name; each call opens a scope from the shared context.
/// </summary>
internal class AccountRepository : RepositoryBase, IAccountRepository
{
    public AccountRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    public tAccount GetById(int accountId)
    {
        Log.Trace("{AccountId}", accountId);
        return Get<tAccount>(accountId);
    }

    public tAccount GetByName(string name)
    {
        Log.Trace("{Name}", name);
        using var scope = dbContext.GetScope();
        // When several organizations share a name, the one with the lowest id wins because of top
        // 1 ordered by iAccountId; no match gives null.
        return scope.Connection.QueryFirstOrDefault<tAccount>(
            "select top 1 * from tAccount where sAccount = @name order by iAccountId", new { name }, scope.Transaction);
    }

    public int Create(tAccount company)
    {
        Log.Trace("{Name}", company?.sAccount);
        return (int)Create<tAccount>(company);
    }

    /// <summary>
    /// Organizations not removed whose name contains the pattern, by name.
    /// </summary>
    public IEnumerable<tAccount> Suggest(string pattern)
    {
        Log.Trace("{Pattern}", pattern);
        using var scope = dbContext.GetScope();
        // A null pattern becomes empty, so the LIKE matches every organization not removed. The
        // rows are put into a list before the scope is disposed.
        return scope.Connection.Query<tAccount>(
            "select iAccountId, sAccount from tAccount where dRemoved is null and sAccount like '%' + @pattern + '%' order by sAccount",
            new { pattern = pattern ?? "" }, scope.Transaction).ToList();
    }
}
