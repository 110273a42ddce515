/*
 * Declares create, read, update and delete for App records. It also declares a lookup by an
 * optional id, an optional unique id and a name, a version update keyed by script id, and an
 * asynchronous read of installed certified apps.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.API.Common.Repository;

namespace Mimerex.API.Common.Repository.Interfaces;

public interface IApplicationRepository
{
    void UpdateVersionByScriptId(int scriptId);
    App GetById(int id);
    int Insert(App app);
    void Update(App app);
    void Delete(App app);
    App GetExistingApp(int? id, Guid? uniqueId, string name);
    Task<IEnumerable<App>> GetInstalledCertifiedAppsAsync(CancellationToken cancellationToken = default);
}
