/*
 * Re-enables and recompiles certified apps after a sync. The installed-app history is read first,
 * then the synced app list. For each app flagged for install or update that was enabled in that
 * history or is enabled now, the app is allowed and then compiled.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Infrastructure.Providers.Interfaces;
using Mimerex.Service.Services.Interfaces;
using IApplicationService = Mimerex.Service.Services.Interfaces.IApplicationService;

namespace Mimerex.Service.Services;

public class ApplicationService : ServiceBase, IApplicationService
{
    private readonly ICompilerProvider compilerProvider;
    private readonly API.Common.Service.Interfaces.IApplicationService applicationService;

    public ApplicationService(ILogger<ApplicationService> logger,
                              ICompilerProvider compilerProvider,
                          API.Common.Service.Interfaces.IApplicationService applicationService) : base(logger)
    {
        this.compilerProvider = compilerProvider;
        this.applicationService = applicationService;
    }

    public async Task SyncApps(CancellationToken cancellationToken)
    {
        var installedHistory = await applicationService.GetInstalledCertifiedAppsAsync(cancellationToken);
        var allApps = await applicationService.SyncCertifiedAppsAsync(cancellationToken);

        foreach (var app in allApps.Where(a => a.Install || a.Update))
        {
            // The history entry matches on UniqueId when that entry has one, or on Name in any
            // case, so an app that was renamed but kept its UniqueId still matches. The first
            // match wins.
            var hist = installedHistory.FirstOrDefault(hist => (hist.UniqueId != null && hist.UniqueId == app.UniqueId) || hist.Name == app.Name);
            var wasEnabled = (hist != null && hist.IsEnabled) || app.Enabled;
            if (wasEnabled)
            {
                applicationService.AllowOrBlock(app.Id, true);
                // A compiler is requested from the provider for each app rather than once before
                // the loop.
                var compiler = compilerProvider.GetCompiler();
                compiler.CompileApp(app.Id);
            }
        }
    }
}
