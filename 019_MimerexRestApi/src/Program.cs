using System.Text;
using Mimerex.API.Setting;
using Mimerex.Context;
using Mimerex.Context.Provider;
using Mimerex.Global.Connection;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Infrastructure.Auth;
using Mimerex.RestApi.Infrastructure.OData;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection.Extensions;
using NLog;
using NLog.Extensions.Logging;

var logger = LogManager.GetCurrentClassLogger();

// The password hash of the app accounts (BasicAuth, through 014) reads a Windows code page, which
// .NET offers only through this provider.
Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

var builder = WebApplication.CreateBuilder(args);

// Configuration
var configuration = builder.Configuration;
configuration.AddJsonFile("appsettings.local.json", optional: true, reloadOnChange: true);
// NLog config
configuration.AddJsonFile("NLog.json", optional: true, reloadOnChange: true);
LogManager.Configuration = new NLogLoggingConfiguration(configuration.GetSection("NLog"));

ConfigurationManagerAccessor.Configuration = configuration;

// The delegates read configuration lazily, so a reloaded connection string is picked up on the
// next call. With MimerexTenants set, the tenant database follows the host of the request.
Multitenant.GetSingleTenantConnectionString = () => configuration.GetConnectionString("Db");
Multitenant.GetMultitenantConnectionString = () => configuration.GetConnectionString("MimerexTenants");
MimerexContext.DbContextProvider = new AsyncDbContextProvider(() =>
    ConnectionStringHelper.GetConnectionString(new HttpContextAccessor().HttpContext?.Request.Host.Value));

// Services and repositories of this assembly, the back-end library (MimerexApi.Init), sign-in
// schemes and policies, and the OData routes (v1, v1/query).
builder.SetUpDI(configuration);
builder.SetUpAuthPolicy();
builder.SetUpOData();

var services = builder.Services;
services.ConfigureForwardedHeaders(configuration);
services.AddHttpClient();
services.AddHttpContextAccessor();
services.AddHostedService<LifetimeEventsHostedService>();
// Lets OverrideRequiredModules on an action drop the RequiredModule checks of its controller.
services.TryAddEnumerable(ServiceDescriptor.Singleton<IFilterProvider, OverrideFilterProvider>());

// Application Insights only where a connection string is configured.
if (!string.IsNullOrEmpty(configuration["ApplicationInsights:ConnectionString"]))
{
    services.AddApplicationInsightsTelemetry();
    services.AddApplicationInsightsTelemetryProcessor<AppInsightsDependencyFilter>();
}

MimerexAppsConfig.InitApps(configuration);

var app = builder.Build();

// Set right after Build, so library code resolves services from the host's container.
LibraryLifecycle.ServiceProvider = app.Services;

// Forwarded headers must run before authentication so the client address and scheme are
// rewritten first.
app.UseForwardedHeaders();
app.UseODataReportsBaseAddress(configuration);
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();

// Errors are logged and rethrown; the finally block flushes NLog on every exit path.
try
{
    app.Run();
}
catch (Exception exception)
{
    logger.Error(exception, "MimerexRestApi stopped because of exception.");
    throw;
}
finally
{
    logger.Info("MimerexRestApi is stopping.");
    LogManager.Shutdown();
}
