/*
 * Data access contract for scripts and apps. It covers lookups by script or app, a script's app
 * libraries, scripts changed since a time, enabled-app checks, updates and disabling an app.
 */
using Mimerex.API.Common.Model.Database;
using System;
using System.Collections.Generic;

namespace Mimerex.Apps.Repository
{
    internal interface IScriptRepository
    {
        Script? GetById(int scriptId);
        IEnumerable<Script> GetClassLibraries(int scriptId);
        IEnumerable<Script> GetByAppId(int appId);
        IEnumerable<Script> GetChangedCompilable(DateTime changedFrom);
        bool IsAnyAppEnabled();
        IEnumerable<KeyValuePair<Script, bool>> GetAll();
        void Update(Script script);
        void DisableApp(int appId);
    }
}
