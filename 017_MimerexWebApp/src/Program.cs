/*
 * Builds and runs the multitenant ASP.NET Core web host, with one-time configuration that must
 * happen before the host exists. Main loads extra JSON settings and logging, sets up the tenant
 * connection lookup, and then registers services: dependency injection helpers, custom forms,
 * telemetry, MVC with Razor, localization, temporary document storage, authentication and
 * authorization. Some registrations depend on startup checks. Azure AD is switched on by reading
 * configuration or tenant databases directly, and Windows authentication by invoking a registered
 * factory before Build. After Build, Main orders the middleware pipeline, publishes the root
 * service provider to static accessors, logs lifetime events and blocks in Run.
 */
using Microsoft.Data.SqlClient;
using Mimerex.API;
using Mimerex.API.Internal;
using Mimerex.Context;
using Mimerex.Context.Provider;
using Mimerex.Global.Connection;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Auth;
using Mimerex.WebApp.Infrastructure.Custom;
using Mimerex.WebApp.Infrastructure.DI;
using Mimerex.WebApp.Infrastructure.ModelBinder;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Models.Metadata;
using Mimerex.WebApp.Service.Common;
using Mimerex.WebApp.Service.Common.Interfaces;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using BundlerMinifier.TagHelpers;
using Dapper;
using HiQPdf.Next;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Serialization;
using NLog.Extensions.Logging;
using System;
using Mimerex.WebApp.Infrastructure.Auth.OriginWA;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Reflection;
using Microsoft.AspNetCore.Localization;
using System.Security.Claims;

namespace Mimerex.WebApp
{
    public class Program
    {
        /// <summary>
        /// Assigned once in Main from the compiled custom forms. It stays null when compiling or
        /// installing them throws, because that exception is logged and swallowed.
        /// </summary>
        private static Assembly customAssembly;

        public static void Main(string[] args)
        {
            // The PDF library's license is a static value, set first so it is in place before any
            // PDF rendering.
            Licensing.SerialNumber = "HIQPDF_SERIAL_NUMBER_PLACEHOLDER";

            var builder = WebApplication.CreateBuilder(args);
            var configuration = builder.Configuration;
            // Both extra JSON files are optional, so a missing local override or logging file does
            // not stop startup. They are added after the default sources, so their keys win on
            // conflict.
            configuration.AddJsonFile("appsettings.local.json", optional: true, reloadOnChange: true);
            configuration.AddJsonFile("NLog.json", optional: true, reloadOnChange: true);
            // Logging is configured from the "NLog" section right after that section can come from
            // NLog.json, so the log calls that follow use it.
            NLog.LogManager.Setup().LoadConfigurationFromSection(configuration, "NLog");
            
            // Initialize multitenant configuration BEFORE DI setup to ensure DB connection strings are available
            SetUpMultitenant(configuration);

            builder.Services.AddLocalization(options => options.ResourcesPath = "Resources");
            // Each database context resolves its connection string per call from the current
            // request's host. HttpContextAccessor reads the ambient request, so a new instance
            // still sees it. Outside a request the host passed on is null.
            MimerexContext.DbContextProvider = new AsyncDbContextProvider(() =>
            {
                var httpContext = new HttpContextAccessor().HttpContext;
                return Global.Connection.ConnectionStringHelper.GetConnectionString(httpContext?.Request.Host.Value);
            });

            DependencyInjectionHelpers.SetUpDI(builder, configuration);
            // Tenant logging is used from here on, so the first log line follows the dependency
            // injection setup.
            TenantDiagnosticsLog.Get().Info("MIMEREX WebApp is starting.");

            // Load and compile custom forms
            try
            {
                // A failure to compile or register custom forms is only logged. The app then
                // starts without them instead of failing.
                customAssembly = CustomAssembly.Load(builder.Services);
                DependencyInjectionHelpers.SetUpDICustom(builder, customAssembly);
            }
            catch (Exception e)
            {
                TenantDiagnosticsLog.Get().Error(e, "Exception thrown while compiling or installing custom forms.");
            }

            // The apps configuration is initialized from the same merged configuration, after the
            // custom forms have had their chance to register.
            MimerexAppsConfig.InitApps(configuration);
            TenantDiagnosticsLog.Get().Info("Apps configuration initialized.");

            var services = builder.Services;

            services.AddApplicationInsightsTelemetry();
            services.AddApplicationInsightsTelemetryProcessor<AppInsightsDependencyFilter>();
            services.AddSingleton<ITelemetryInitializer, MimerexTelemetryInit>();
            TenantDiagnosticsLog.Get().Info("Application Insights telemetry configured.");

            services.Configure<IISServerOptions>(options =>
            {
                // With automatic authentication off, IIS does not set the request user itself. The
                // user comes only from the authentication schemes registered below.
                options.AutomaticAuthentication = false;
            });

            services.AddBundles(options =>
            {
                // Outside Development, bundle URLs get a version suffix so browsers fetch new
                // content after a change.
                options.AppendVersion = !builder.Environment.IsDevelopment();
            });

            services.AddSession();

            services.Configure<RazorViewEngineOptions>(options =>
            {
                // Adds a lookup path where {1} is the controller name and {0} the view name. For
                // controller Orders and view Edit, /Custom/Orders/Edit.cshtml is searched after
                // the default locations.
                options.ViewLocationFormats.Add("/Custom/{1}/{0}.cshtml");
            });

            services.AddControllersWithViews(options =>
            {
                // Insertion at index 0 makes this provider the first one asked for a binder, ahead
                // of the built-in providers.
                options.ModelBinderProviders.Insert(0, new CustomBinderProvider());
                options.Filters.Add<CustomExceptionFilter>();
                // The models are written without nullable annotations: a string property is not required
                // unless it says [Required] (the build's nullable annotations would make it so).
                options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
            })
            .AddRazorRuntimeCompilation()
            .ConfigureApplicationPartManager(apm =>
            {
                // Use precompiled custom forms from companion assembly
                try
                {
                    // Loading by name throws FileNotFoundException when the assembly is absent,
                    // and that case is only a warning. Registering both parts lets MVC find the
                    // assembly's controllers and its compiled Razor views.
                    var precompiledAssembly = Assembly.Load("Mimerex.WebApp.Custom.Precompiled");

                    // Register the precompiled assembly as an ApplicationPart so MVC discovers controllers
                    var assemblyPart = new AssemblyPart(precompiledAssembly);
                    apm.ApplicationParts.Add(assemblyPart);

                    // Also register the precompiled Razor views
                    var viewPart = new CompiledRazorAssemblyPart(precompiledAssembly);
                    apm.ApplicationParts.Add(viewPart);

                    TenantDiagnosticsLog.Get().Info($"Registered precompiled custom forms assembly and views: {precompiledAssembly.FullName}");
                }
                catch (FileNotFoundException)
                {
                    TenantDiagnosticsLog.Get().Warn("Precompiled custom forms assembly (Mimerex.WebApp.Custom.Precompiled.dll) not found. Precompiled custom pages will not be available.");
                }
                catch (Exception e)
                {
                    TenantDiagnosticsLog.Get().Error(e, "Failed to load precompiled custom forms assembly.");
                }
            })
            .AddNewtonsoftJson(options =>
            {
                // DefaultContractResolver keeps property names exactly as declared in C#, so JSON
                // clients see names such as OrderId rather than orderId.
                options.SerializerSettings.ContractResolver = new DefaultContractResolver(); // Use non-camel case JSON properties
            })
            .AddViewLocalization(LanguageViewLocationExpanderFormat.Suffix)
            .AddDataAnnotationsLocalization();

            TenantDiagnosticsLog.Get().Info("MVC + Razor services configured.");

            // Every specific culture, plus installed Win32 ones, is supported. Cultures with an
            // empty name, such as the invariant culture, are dropped.
            CultureInfo[] supportedCultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures).Where(cul => !string.IsNullOrEmpty(cul.Name)).ToArray();

            builder.Services.Configure<RequestLocalizationOptions>(opt =>
            {
                opt.DefaultRequestCulture = new RequestCulture("en-US");
                opt.SupportedCultures = supportedCultures;
                opt.SupportedUICultures = supportedCultures;
                // At index 0 the custom provider is asked before the built-in query string, cookie
                // and Accept-Language providers. Only when every provider yields nothing does a
                // request fall back to en-US.
                opt.RequestCultureProviders.Insert(0, new MimerexRequestCultureProvider());
            });

            TenantDiagnosticsLog.Get().Info("Localization options configured.");

            var storageConnectionString = configuration.GetConnectionString("AzureBlobAttachments");
            var useLocalTempStore = true;

            // Blob storage is used only when both the connection string and a container name are
            // set and the container can be reached or created. In every other case
            // useLocalTempStore stays true.
            if (!string.IsNullOrEmpty(storageConnectionString))
            {
                // If Azure Blob Storage is configured, check the container creation
                // and use AzureBlobDocumentStore for temporary file storage - otherwise use LocalTempDocumentsStore.

                try
                {
                    var blobServiceClient = new BlobServiceClient(storageConnectionString);
                    var containerName = configuration.GetValue<string>("AzureBlobAttachmentsContainer");

                    if (!string.IsNullOrWhiteSpace(containerName))
                    {
                        var containerClient = blobServiceClient.GetBlobContainerClient(containerName);
                        // The container is created with no public access. Any failure here,
                        // network or credential alike, goes to the catch below and falls back to
                        // local storage.
                        containerClient.CreateIfNotExists(publicAccessType: PublicAccessType.None);
                        builder.Services.AddSingleton<ITemporaryDocumentsStore, AzureBlobDocumentStore>();
                        useLocalTempStore = false;

                        TenantDiagnosticsLog.Get().Info($"Azure Blob Storage temporary document store configured (container: {containerName}).");
                    }
                    else
                    {
                        TenantDiagnosticsLog.Get().Error("Azure Blob Storage container name is not configured using 'AzureBlobAttachmentsContainer'. Local temporary storage will be used.");
                    }
                }
                catch (Exception ex)
                {
                    TenantDiagnosticsLog.Get().Error(ex, "Cannot connect to Azure Blob Storage using 'AzureBlobAttachments'. Local temporary storage will be used.");
                }
            }

            // Exactly one ITemporaryDocumentsStore is registered: either the blob store above or
            // this local one.
            if (useLocalTempStore)
            {
                builder.Services.AddSingleton<ITemporaryDocumentsStore, LocalTempDocumentsStore>();
                TenantDiagnosticsLog.Get().Info("Local temporary document store configured.");
            }

            // OpenID Connect options come from custom provider and initializer singletons, not
            // from the static options pattern, so they can vary after startup.
            services.AddSingleton<IOptionsMonitor<OpenIdConnectOptions>, OpenIdConnectOptionsProvider>();
            services.AddSingleton<IConfigureNamedOptions<OpenIdConnectOptions>, OpenIdConnectOptionsInitializer>();
            services.AddSingleton<IConfigureOptions<OpenIdConnectOptions>, OpenIdConnectOptionsInitializer>();
            services.AddLocalization(options => options.ResourcesPath = "Resources");
            services.AddHttpContextAccessor();
            services.AddScoped<Microsoft.AspNetCore.Authentication.IClaimsTransformation, ClaimsTransformationMimerex>();
            services.Configure<OriginWAOptions>(configuration.GetSection("OriginWA"));
            services.AddTransient<StateJwtFactory>();
            services.AddHttpClient<WaamTokenRedeemer>();

            // "Cookies" is the default scheme, so requests are authenticated from the session
            // cookie unless another scheme is named.
            var cookies = services.AddAuthentication("Cookies")
            .AddCookie("Cookies", options =>
            {
                // The login path falls back to /Account/Login when LoginUrl is blank, as
                // GetLoginPath shows.
                options.LoginPath = GetLoginPath(configuration);
                options.Cookie.Name = "Mimerex.WebApp.User";
                options.Cookie.HttpOnly = true;
                options.Cookie.SameSite = SameSiteMode.Lax;
                // The Secure flag is set only when the request itself was HTTPS. That is why the
                // forwarded-headers setup matters behind a proxy.
                options.Cookie.SecurePolicy = CookieSecurePolicy.SameAsRequest;
                options.EventsType = typeof(CookieAuthenticationEventsMimerex);
                // Without sliding expiration, the cookie's lifetime is not renewed by activity.
                options.SlidingExpiration = false;
            });

            DependencyInjectionHelpers.SetUpHttpClients(services);

            // Check Azure AD — configuration reads don't depend on DI services, so this is safe here
            var azureAdEnabled = CheckAzureAdEnabledDirectly(configuration);

            // Both branches register a scheme named "OpenIdConnect", so code that challenges by
            // that name resolves a handler either way. When Azure AD is off, that handler is the
            // custom AuthHandler.
            if (azureAdEnabled)
            {
                cookies.AddOpenIdConnect(o => {
                    // Skipping unrecognized requests lets the OIDC handler pass through callback
                    // requests that carry no OIDC state of its own instead of failing them.
                    o.SkipUnrecognizedRequests = true;
                });
                TenantDiagnosticsLog.Get().Info("Azure AD OpenID Connect authentication enabled.");
            }
            else
            {
                cookies.AddScheme<AuthenticationSchemeOptions, AuthHandler>("OpenIdConnect", options => { });
                TenantDiagnosticsLog.Get().Info("Custom OpenID Connect authentication handler configured.");
            }

            // Determine Windows auth enabled directly — Build() is not called yet, so
            // call the registered factory directly.
            var windowsAuthFactory = builder.Services
                .FirstOrDefault(d => d.ServiceType == typeof(IServerIntegratedAuth))
                ?.ImplementationFactory;
            // The factory is invoked with no service provider because the host is not built yet.
            // If no descriptor or factory exists, or the result is not IServerIntegratedAuth,
            // Windows authentication stays off.
            var windowsAuthPreCheck = windowsAuthFactory?.Invoke(null) as IServerIntegratedAuth;
            var windowsAuthEnabled = windowsAuthPreCheck?.IsEnabled ?? false;

            if (windowsAuthEnabled)
            {
                cookies.AddNegotiate("Negotiate", options =>
                {
                    // Kerberos and NTLM credentials are not kept on the connection, so every
                    // request is negotiated again.
                    options.PersistKerberosCredentials = false;
                    options.PersistNtlmCredentials = false;
                });
                TenantDiagnosticsLog.Get().Info("Negotiate (Integrated Windows) authentication enabled.");
            }

            // Under the fallback policy, any endpoint without its own authorization metadata
            // requires a signed-in user. Pages that must be reachable anonymously need
            // [AllowAnonymous] or their own policy.
            services.AddAuthorizationBuilder()
                .SetFallbackPolicy(new AuthorizationPolicyBuilder().RequireAuthenticatedUser().Build());

            // TryAddEnumerable adds OverrideFilterProvider only if that same implementation is not
            // already registered as an IFilterProvider.
            services.TryAddEnumerable(ServiceDescriptor.Singleton<IFilterProvider, OverrideFilterProvider>());
            services.AddMvc( m => m.ModelMetadataDetailsProviders.Add(new TicketMetadataProvider())); // Ticket metadata provider
            services.AddResponseCaching();

            // Required when WebApp is deployed behind a reverse proxy or Azure App Service (X-Forwarded-* headers)
            ForwardedHeadersConfig.ConfigureForwardedHeaders(services, configuration);
            builder.Services.Configure<FormOptions>(options =>
            {
                // The form value limit is raised from the framework default of 1024. A post with
                // more than 5000 fields is still rejected.
                options.ValueCountLimit = 5000; // Increased to accommodate reports with many grid parameter fields
            });

            // Bridge ASP.NET Core logging to custom OidcForwardingLogger so that
            // Microsoft.Extensions.Logging output (including OIDC handler errors) appears in tenant logs.
            var oidcLoggerFactory = LoggerFactory.Create(loggingBuilder => { });
            var oidcLogger = oidcLoggerFactory.CreateLogger<OidcForwardingLoggerProvider.OidcForwardingLogger>();
            // Log output from ASP.NET Core components, OIDC handler errors included, is passed
            // through this provider to the logger created here.
            builder.Logging.AddProvider(new OidcForwardingLoggerProvider(oidcLogger));

            TenantDiagnosticsLog.Get().Info("Additional infrastructure services configured (authorization, filters, response caching, forwarded headers).");
            services.AddTransient<ChatToolService>();

            TenantDiagnosticsLog.Get().Info("Building web application host.");
            // After Build, registrations are fixed. Everything below configures the pipeline,
            // where order is request order.
            var app = builder.Build();
            TenantDiagnosticsLog.Get().Info("Web application host built.");
            // Forwarded headers run first, so scheme and host are corrected before HSTS,
            // redirects, cookies and authentication read them.
            app.UseForwardedHeaders();
            HtmlHelperExtensions.Init(app);
            // The library gets the root provider. Anything it resolves through it is a root-level,
            // not per-request, instance.
            Setting.LibraryLifecycle.ServiceProvider = app.Services;

            app.Use(PerformanceHelper.PerformanceMiddleware());
            app.Use(MimerexTelemetryInit.AppInsightsMiddleware());

            if (app.Environment.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
                TenantDiagnosticsLog.Get().Info("Running in Development environment.");
            }
            else
            {
                // Outside Development, unhandled exceptions re-execute /Home/ErrorHandler, and
                // HSTS tells browsers to use HTTPS only.
                app.UseExceptionHandler("/Home/ErrorHandler");
                app.UseHsts();
                TenantDiagnosticsLog.Get().Info("Running in Production (or non-Development) environment. Exception handler & HSTS configured.");
            }

            // Error status responses without a body are re-run through the pipeline at
            // /Home/Error/{code}. A 404 is rendered by /Home/Error/404.
            app.UseStatusCodePagesWithReExecute("/Home/Error/{0}", null);
            app.UseStaticFiles();

            // The Custom folder is taken relative to the working directory, not the app base path,
            // and is served under /Custom. These files are served before authentication runs.
            app.UseStaticFiles(new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(
                    Path.Combine(Directory.GetCurrentDirectory(), "Custom")),
                RequestPath = "/Custom"
            });

            // Consent is never needed, so non-essential cookies are written without a consent
            // check.
            app.UseCookiePolicy(new CookiePolicyOptions
            {
                CheckConsentNeeded = _ => false
            });

            app.UseRouting();
            // Authentication must follow routing and precede authorization, so the fallback policy
            // sees the resolved user.
            app.UseAuthentication();

            if (windowsAuthEnabled)
            {
                // This middleware runs only when Negotiate was registered, and it sits between
                // authentication and authorization.
                app.UseMiddleware<UnauthorizedWindowsUserMiddleware>();
            }

            app.UseAuthorization();
            app.UseRequestLocalization();
            app.UseResponseCaching();
            app.UseMiddleware<SetCookieMiddleware>();
            app.UseMiddleware<EndOfRequestMiddleware>();

            // Routes are mapped after all middleware, so endpoints run at the end of the pipeline.
            RouteConfig.RegisterRoutes(app);

            // Set the service provider for DIContainerAccessor to allow HttpContext-independent service access
            DIContainerAccessor.Services = app.Services;

            app.Lifetime.ApplicationStarted.Register(() =>
            {
                TenantDiagnosticsLog.Get().Info("MIMEREX WebApp has started and is ready to accept requests.");
            });
            app.Lifetime.ApplicationStopping.Register(() =>
            {
                TenantDiagnosticsLog.Get().Info("MIMEREX WebApp is stopping (graceful shutdown in progress).");
            });
            app.Lifetime.ApplicationStopped.Register(() =>
            {
                TenantDiagnosticsLog.Get().Info("MIMEREX WebApp has stopped.");
            });

            // Run blocks until shutdown. The stopping and stopped callbacks above log on that
            // path.
            app.Run();
        }

        private static string GetLoginPath(IConfiguration configuration)
        {
            string loginRoute = configuration["LoginUrl"];

            // A missing or whitespace-only LoginUrl gives "/Account/Login". A value such as
            // "/Sso/Start" is returned as is.
            if (string.IsNullOrWhiteSpace(loginRoute))
                return "/Account/Login";

            return loginRoute;
        }

        private static void SetUpMultitenant(IConfiguration configuration)
        {
            // The delegates read configuration when called rather than capturing the values now,
            // so reloaded connection strings are seen by later calls.
            Multitenant.GetMultitenantConnectionString = () => configuration.GetConnectionString("MimerexTenants");
            Multitenant.GetSingleTenantConnectionString = () => configuration.GetConnectionString("Db");
            // The cache is filled before dependency injection setup, so tenant connection strings
            // are available to code that runs during it.
            Multitenant.RefreshCache(); // Initialize cache with DB availability check
        }

        /// <summary>
        /// Returns true as soon as a global AAD_ApplicationId is set or any tenant database holds
        /// an AzureApplicationId. A tenant database that fails is logged and skipped; any other
        /// exception is logged and treated as false, so startup continues without Azure AD.
        /// </summary>
        private static bool CheckAzureAdEnabledDirectly(IConfiguration configuration)
        {
            try
            {
                var aadAppId = configuration.GetValue<string>("AAD_ApplicationId");
                if (!string.IsNullOrWhiteSpace(aadAppId))
                    return true;

                // Tenants are checked in order and the first non-empty id ends the loop. An empty
                // tenant list yields false.
                if (Multitenant.IsEnabled)
                {
                    foreach (var tenant in Multitenant.AllTenants)
                    {
                        var tenantConnStr = tenant.ConnectionString;
                        try
                        {
                            if (!string.IsNullOrEmpty(GetAzureApplicationIdFromDb(tenantConnStr)))
                                return true;
                        }
                        catch (Exception ex)
                        {
                            TenantDiagnosticsLog.Get().Error(ex, "Failed to read Azure AD configuration for a tenant during startup. Skipping this tenant.");
                        }
                    }
                    return false;
                }
                else
                {
                    // In single-tenant mode, a missing "Db" string means no Azure AD without
                    // touching a database. Errors from the query reach the outer catch and also
                    // yield false.
                    var dbConnStr = configuration.GetConnectionString("Db");
                    if (string.IsNullOrEmpty(dbConnStr))
                        return false;
                    return !string.IsNullOrEmpty(GetAzureApplicationIdFromDb(dbConnStr));
                }
            }
            catch (Exception ex)
            {
                TenantDiagnosticsLog.Get().Error(ex, "Failed to check Azure AD configuration during startup. Defaulting to no Azure AD auth.");
                return false;
            }
        }

        private static string GetAzureApplicationIdFromDb(string connectionString)
        {
            using var conn = new SqlConnection(connectionString);
            // ExecuteScalar returns the first column of the first row, or null when no property
            // row matches. Dapper opens the closed connection for the call, and the using
            // declaration disposes it.
            return conn.ExecuteScalar<string>("SELECT sPropertyValue FROM tProperty WHERE sProperty='AzureApplicationId'");
        }
    }
}
