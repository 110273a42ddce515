/*
 * Starts the web service. It adds optional local and NLog JSON configuration, sets up NLog and
 * registers controllers, HTTP access, the Mimerex API and the forwarded-header options. After
 * Build it connects the static accessors and API providers, then runs the host. A crash while
 * running is logged and rethrown, and NLog is shut down either way.
 */
using Mimerex.API.Setting;
using Mimerex.CustomApps.WebService;
using Mimerex.CustomApps.WebService.AAD;
using Mimerex.CustomApps.WebService.AppUtils;
using Mimerex.CustomApps.WebService.Infrastructure;
using Microsoft.Extensions.Configuration;
using NLog;
using NLog.Extensions.Logging;
using Mimerex.Global.Connection;
using Microsoft.Data.SqlClient;
using Mimerex.Global;

var logger = LogManager.GetCurrentClassLogger();

HiQPdf.Next.Licensing.SerialNumber = "YOUR-HIQPDF-SERIAL-NUMBER";

var builder = WebApplication.CreateBuilder(args);

// Konfigurace
var configuration = builder.Configuration;
// Added after the builder's default sources, so for the same keys it overrides every source added
// before it.
configuration.AddJsonFile("appsettings.local.json", optional: true, reloadOnChange: true);
// NLog config
configuration.AddJsonFile("NLog.json", optional: true, reloadOnChange: true);
ConfigSettingLayoutRenderer.DefaultConfiguration = configuration;
LogManager.Configuration = new NLogLoggingConfiguration(configuration.GetSection("NLog"));

AADConfig.Init(configuration);

builder.Services.AddControllers();
builder.Services.AddHttpContextAccessor();

builder.Services.AddMimerexApi();
builder.Services.AddHttpClient();

builder.Services.ConfigureForwardedHeaders(configuration);

// Build the app
var app = builder.Build();

DIContainerAccessor.Services = app.Services;

// Needs the built service provider, so it runs after Build and before any request is served.
ApiUtils.InitAPI(app.Services, configuration);

MimerexAppsConfig.InitApps(app.Services);

Multitenant.GetSingleTenantConnectionString = () => builder.Configuration.GetConnectionString("Db");
// The delegate reads the Db connection string on every call, and it is assigned before
// RefreshCache runs.
Multitenant.RefreshCache();

// Placed first so the remote address and scheme come from the forwarded headers before
// authorization, the controllers and GetUserIPAddress read them.
app.UseForwardedHeaders();
app.UseAuthorization();
app.MapControllers();

try
{
    app.Run();
}
catch (Exception exception)
{
    logger.Error(exception, "MimerexCustomAppsWebService stopped because of exception.");
    throw;
}
finally
{
    logger.Info("MimerexCustomAppsWebService is stopping.");
    // Flushes and closes the NLog targets whether the host stopped normally or with an exception.
    LogManager.Shutdown();
}
