/*
 * Looks up one App row by id with Dapper, opening and disposing a connection for each call. It
 * returns null when no row matches.
 */
using Mimerex.API.Common.Model.Database;
using Dapper;
using System.Data;

namespace Mimerex.Apps.Repository
{
    internal class AppRepository : BaseRepository, IAppRepository
    {
        public App? GetById(int appId)
        {
            using (IDbConnection conn = GetDbConnection()) {
                return conn.QueryFirstOrDefault<App>("select * from Apps.App where id = @appId", new { @appId = appId });
            }
        }
    }
}
