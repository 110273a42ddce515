/*
 * Static facade over IApplicationService: every method passes a lambda to ActionInvoker, which
 * supplies the service, and returns whatever that call returns. Synchronous methods cover
 * single-app changes and lookups, and asynchronous methods cover certified-app status and
 * synchronization. No state is kept here, so calls can be made in any order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Internal;

public static class Application
{
    public static void UpdateVersionByScriptId(int scriptId)
    {
        ActionInvoker<IApplicationService>.InvokeAction(Service => Service.UpdateVersionByScriptId(scriptId));
    }

    /// <summary>
    /// Because allow defaults to true, a call with only the id allows the app, and passing false
    /// blocks it.
    /// </summary>
    public static void AllowOrBlock(int appId, bool allow = true)
    {
        ActionInvoker<IApplicationService>.InvokeAction(Service => Service.AllowOrBlock(appId, allow));
    }

    public static void Delete(int appId)
    {
        ActionInvoker<IApplicationService>.InvokeAction(Service => Service.Delete(appId));
    }

    public static App GetById(int appId)
    {
        return ActionInvoker<IApplicationService>.InvokeAction(Service => Service.GetById(appId));
    }

    /// <summary>
    /// All three identifiers go to the service as given, so any that the caller lacks can stay
    /// null.
    /// </summary>
    public static App GetExistingApp(int? id, Guid? uniqueId, string name)
    {
        return ActionInvoker<IApplicationService>.InvokeAction(Service => Service.GetExistingApp(id, uniqueId, name));
    }

    /// <summary>
    /// The isImport flag defaults to false and is forwarded unchanged.
    /// </summary>
    public static void UpdateOrCreate(App application, bool isImport = false)
    {
        ActionInvoker<IApplicationService>.InvokeAction(Service => Service.UpdateOrCreate(application, isImport));
    }

    /// <summary>
    /// The nullable id comes straight from the service, so callers must handle a null result.
    /// </summary>
    public static int? Import(App application, List<Script> scripts)
    {
        return ActionInvoker<IApplicationService>.InvokeAction(Service => Service.Import(application, scripts));
    }

    /// <summary>
    /// The token defaults to none and reaches the service call inside the awaited lambda.
    /// </summary>
    public static async Task<List<RemoteApplication>> GetCertifiedAppsStatusAsync(CancellationToken cancellationToken = default)
    {
        return await ActionInvoker<IApplicationService>.InvokeActionAsync(async Service => await Service.GetCertifiedAppsStatusAsync(cancellationToken));
    }

    public static async Task<IEnumerable<App>> GetInstalledCertifiedAppsAsync(CancellationToken cancellationToken = default)
    {
        return await ActionInvoker<IApplicationService>.InvokeActionAsync(async Service => await Service.GetInstalledCertifiedAppsAsync(cancellationToken));
    }

    /// <summary>
    /// The list of remote applications the service returns after syncing is passed back unchanged.
    /// </summary>
    public static async Task<List<RemoteApplication>> SyncCertifiedAppsAsync(CancellationToken cancellationToken = default)
    {
        return await ActionInvoker<IApplicationService>.InvokeActionAsync(async Service => await Service.SyncCertifiedAppsAsync(cancellationToken));
    }
}
