/*
 * Manages custom apps: lookup, allow or block, delete, create or update, import together with
 * scripts, and queries on certified apps. GetExistingApp takes an optional id, an optional unique
 * id and a name. Import returns a nullable id, and UpdateOrCreate is flagged when used for an
 * import.
 */
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.Database;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.Common.Service.Interfaces
{
    public interface IApplicationService
    {
        void AllowOrBlock(int appId, bool allow);

        void Delete(int appId);

        App GetById(int appId);

        App GetExistingApp(int? id, Guid? uniqueId, string name);

        void UpdateOrCreate(App appModel, bool isImport = false);

        void UpdateVersionByScriptId(int scriptId);

        int? Import(App model, IEnumerable<Script> scripts);

        Task<List<RemoteApplication>> GetCertifiedAppsStatusAsync(CancellationToken cancellationToken = default);

        Task<IEnumerable<App>> GetInstalledCertifiedAppsAsync(CancellationToken cancellationToken = default);

        Task<List<RemoteApplication>> SyncCertifiedAppsAsync(CancellationToken cancellationToken = default);
    }
}
