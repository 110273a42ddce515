/*
 * Provides create, read, update and delete access to rows in Apps.Script, plus a name uniqueness
 * check within an app. Single-entity operations go through Dapper.Contrib, which maps by the
 * Script key. Each method opens its own ConnectionScope and joins its transaction.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Repository.Common
{
    public class ScriptRepository : IScriptRepository
    {
        public Script GetById(int id)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // Contrib Get looks the script up by its key and returns null when no row matches.
                return scope.Connection.Get<Script>(id, scope.Transaction);
            }
        }

        public IEnumerable<Script> GetByAppId(int appId)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                var query = @"select * from Apps.Script where AppId = @appId";
                // The trailing true asks Dapper to buffer the results, so the rows are read fully
                // before the scope is disposed.
                return scope.Connection.Query<Script>(
                    query,
                    new { appId },
                    scope.Transaction,
                    true);
            }
        }

        public Script GetLibraryByAppId(int appId)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                var query = @"select * from Apps.Script where AppId = @appId and IsLibCode = 1";
                // Returns the app's first script flagged IsLibCode, or null if the app has none.
                return scope.Connection.QueryFirstOrDefault<Script>(
                    query,
                    new { appId },
                    scope.Transaction);
            }
        }

        public void Delete(Script model)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.Connection.Delete(model, scope.Transaction);
            }
        }

        /// <summary>
        /// Pass scriptId as null when creating a script, so that any existing script with the name
        /// counts as a clash.
        /// </summary>
        public bool IsNameAlreadyUsed(object appId, int? scriptId, string name)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                var query = "select id from Apps.Script where Name = @name and AppId = @appId";
                var id = scope.Connection.QueryFirstOrDefault<int?>(
                    query,
                    new { name, appId },
                    scope.Transaction);

                // For example, when editing script 7, a match on id 7 gives false because the
                // script is itself, while a match on 9 gives true.
                return id != null && id != scriptId;
            }
        }

        public void Update(Script scriptModel)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.Connection.Update(scriptModel, scope.Transaction);
            }
        }

        public void Create(Script scriptModel)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.Connection.Insert(scriptModel, scope.Transaction);
            }
        }
    }
}
