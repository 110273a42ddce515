/*
 * Reads and writes Apps.Script and Apps.App rows with Dapper. Each method opens its own connection
 * and disposes it before returning. Queries are buffered, so every row is loaded before disposal
 * and the returned sequences stay usable afterwards.
 */
using Mimerex.API.Common.Model.Database;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.Apps.Repository
{
    internal class ScriptRepository : BaseRepository, IScriptRepository
    {
        public Script? GetById(int scriptId)
        {
            using (IDbConnection conn = GetDbConnection()) {
                return conn.QueryFirstOrDefault<Script>("select * from Apps.Script where id = @scriptId", new { @scriptId = scriptId });
            }
        }

        public IEnumerable<Script> GetClassLibraries(int scriptId)
        {
            using (IDbConnection conn = GetDbConnection()) {
                // Libraries are found through the given script's AppId, so the script itself is
                // included if it is a library. An unknown id makes the subquery null, which
                // matches no rows.
                return conn.Query<Script>("select * from Apps.Script where AppId = (select AppId from Apps.Script where id = @scriptId) and IsLibCode = 1", new { @scriptId = scriptId }, buffered: true);
            }
        }

        public IEnumerable<Script> GetByAppId(int appId)
        {
            using (IDbConnection conn = GetDbConnection()) {
                return conn.Query<Script>("select * from Apps.Script where AppId = @appId", new { appId }, buffered: true);
            }
        }

        public IEnumerable<Script> GetChangedCompilable(DateTime changedFrom)
        {
            using (IDbConnection conn = GetDbConnection()) {
                string query = @"
                    select s.* from Apps.Script s join Apps.App a on s.AppId=a.id where s.IsLibCode = 0 and a.IsEnabled=1";
                // With DateTime.MinValue the filter is skipped, returning every non-library script
                // of every enabled app.
                if (changedFrom > DateTime.MinValue) {
                    // With a start time, the result is the non-library scripts changed after it,
                    // plus every non-library script of an enabled app whose compilable library
                    // changed after it. The union removes duplicates.
                    query += @" and LastChanged > @changedFrom
                    union
                    select sameAppScripts.* from Apps.Script libs
                    join Apps.Script sameAppScripts on libs.AppId = sameAppScripts.AppId
                    join Apps.App apps on sameAppScripts.AppId=apps.id
                    where libs.IsCompilable = 1 and libs.IsLibCode = 1 and sameAppScripts.IsLibCode = 0 and libs.LastChanged > @changedFrom and apps.IsEnabled=1";
                }
                return conn.Query<Script>(query,
                    new { changedFrom },
                    buffered: true);
            }
        }

        public void Update(Script script)
        {
            using (IDbConnection conn = GetDbConnection()) {
                // Dapper.Contrib updates the row matched by the Script's key. A script with no
                // matching row changes nothing and raises no error.
                conn.Update(script);
            }
        }

        public void DisableApp(int appId)
        {
            using (IDbConnection conn = GetDbConnection()) {
                // After this, GetChangedCompilable skips the app's scripts while GetAll still
                // lists them with false. An unknown id affects no rows.
                conn.Execute("UPDATE Apps.App SET IsEnabled = 0 WHERE id = @appId", new { appId = appId });
            }
        }

        public bool IsAnyAppEnabled()
        {
            using (IDbConnection conn = GetDbConnection()) {
                // EXISTS stops at the first enabled app, and the 1 or 0 result maps to a bool.
                return conn.ExecuteScalar<bool>(
                    "select case when exists(select 1 from Apps.App where IsEnabled=1) then 1 else 0 end");
            }
        }

        public IEnumerable<KeyValuePair<Script, bool>> GetAll()
        {
            using (IDbConnection conn = GetDbConnection()) {
                // The columns before isEnabled fill the Script, and that column becomes the bool,
                // paired by MapResults. Library scripts are left out, while scripts of disabled
                // apps are kept with false.
                return conn.Query<Script, bool, KeyValuePair<Script, bool>>("select s.*, a.IsEnabled as isEnabled from Apps.Script s join Apps.App a on s.AppId=a.id where s.IsLibCode=0", MapResults, splitOn: "isEnabled");
            }
        }

        private static KeyValuePair<Script, bool> MapResults(Script script, bool enabled)
        {
            return new KeyValuePair<Script, bool>(script, enabled);
        }
    }
}
