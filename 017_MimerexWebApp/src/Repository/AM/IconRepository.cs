/*
 * Reads and writes icon rows in tblIcon through Dapper and Dapper.Contrib. Each method opens its
 * own scope from ConnectionScope.Get() and passes that scope's transaction to the call, so its SQL
 * runs inside that transaction. The scope is disposed when the method returns. Lookups return null
 * when nothing matches.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Threading.Tasks;
using static Mimerex.WebApp.Infrastructure.Data.ConnectionScope;

namespace Mimerex.WebApp.Repository.AM;

public class IconRepository : IIconRepository
{
    /// <summary>
    /// Dapper.Contrib's Insert returns the new row's identity as a long, which is narrowed to int
    /// here.
    /// </summary>
    public int Create(API.Common.Model.Database.tblIcon icon)
    {
        using var scope = Get();
        return (int)scope.Connection.Insert(icon, transaction: scope.Transaction);
    }

    /// <summary>
    /// Dapper expands the id list into an IN list. Only icons with a null uid that no tblNode row
    /// references through lintIconId are removed; any other ids are left alone without an error.
    /// </summary>
    public void Delete(IEnumerable<int> iconsIds)
    {
        using var scope = Get();
        scope.Connection.Query<API.Common.Model.Database.tblIcon>(@"delete tblIcon where
                                                            intIconId in @iconsIds 
                                                        and uid is null
                                                        and not exists(select * from tblNode where lintIconId = intIconId)",
            new { iconsIds },
            transaction: scope.Transaction,
            buffered: true);
    }

    public API.Common.Model.Database.tblIcon? GetById(int iconId)
    {
        using var scope = Get();
        return scope.Connection.QueryFirstOrDefault<API.Common.Model.Database.tblIcon>(
            "select TOP 1 * from tblIcon where intIconId = @iconId",
            new { iconId },
            transaction: scope.Transaction);
    }

    public IEnumerable<API.Common.Model.Database.tblIcon> GetByIds(IEnumerable<int> iconsIds)
    {
        using var scope = Get();
        return scope.Connection.Query<API.Common.Model.Database.tblIcon>("select * from tblIcon where intIconId in @iconsIds",
            new { iconsIds },
            transaction: scope.Transaction,
            buffered: true);
    }

    /// <summary>
    /// When several icons share the same txtDesc, the one with the highest intIconId is returned.
    /// </summary>
    public API.Common.Model.Database.tblIcon? GetByName(string name)
    {
        using var scope = Get();
        return scope.Connection.QueryFirstOrDefault<API.Common.Model.Database.tblIcon>(
            "select TOP 1 * from tblIcon where txtDesc = @name order by intIconId desc",
            new { name },
            transaction: scope.Transaction);
    }

    /// <summary>
    /// Finds icons by their uid column, which is the column that Delete requires to be null.
    /// </summary>
    public API.Common.Model.Database.tblIcon? GetSystemByUid(int iconUid)
    {
        using var scope = Get();
        return scope.Connection.QueryFirstOrDefault<API.Common.Model.Database.tblIcon>(
            "select TOP 1 * from tblIcon where [uid] = @iconUid",
            new { iconUid },
            transaction: scope.Transaction);
    }

    /// <summary>
    /// A null query returns every icon. Otherwise txtDesc must contain the query under a case- and
    /// accent-insensitive collation. The aliases IconId and Name map the columns onto the view
    /// model.
    /// </summary>
    public async Task<IEnumerable<SuggestIconViewModel>> SuggestIconAsync(string query, CancellationToken cancellationToken)
    {
        using var scope = Get();        
        return await scope.Connection.QueryAsync<SuggestIconViewModel>(new CommandDefinition(@"SELECT intIconId as IconId, txtDesc as Name FROM tblIcon WHERE (@query IS NULL OR txtDesc LIKE '%' + @query + '%' COLLATE Latin1_General_CI_AI) order by txtDesc",
            new
            {
                query
            },
            transaction: scope.Transaction,
            flags: CommandFlags.Buffered,
            cancellationToken: cancellationToken));
    }

    public void Update(API.Common.Model.Database.tblIcon icon)
    {
        using var scope = Get();
        scope.Connection.Update(icon, transaction: scope.Transaction);
    }
}
