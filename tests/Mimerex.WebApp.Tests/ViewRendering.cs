using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Session;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.Tests.Shared;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.Common.Interfaces;
using Xunit;

// The site keeps its database, provider and caches in statics (MimerexContext, DIContainerAccessor):
// one site at a time in this test process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The web site's provider as its own Program builds it, on a fresh database from Database/, with a
/// person made in it and signed in. <see cref="RenderAsync{TController}"/> creates a controller from the
/// provider as inside a request, calls its action directly (past the filters, so behind the licence
/// check, which no key passes) and runs the result through MVC's view engine, giving the HTML.
/// </summary>
public sealed class ViewRendering : IDisposable
{
    static readonly string ProjectDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../017_MimerexWebApp"));

    readonly WebApplicationFactory<Program> factory;
    readonly IServiceScope scope;

    /// <summary>The fresh database's connection string.</summary>
    public string ConnectionString { get; }

    /// <summary>The signed-in person (tPerson.iPersonId).</summary>
    public int PersonId { get; }

    /// <summary>The request's services (scoped to this site's one request scope).</summary>
    public IServiceProvider Services
    {
        get { InRequest(); return scope.ServiceProvider; }
    }

    public HttpContext HttpContext { get; private set; }

    public ViewRendering(string personName = "Tess Tester")
    {
        ConnectionString = TestSqlServer.NewDatabase("Views");
        Environment.SetEnvironmentVariable("ConnectionStrings__Db", ConnectionString);
        // the site's cache keys (persons, settings) are its own, as another installation's would be
        Environment.SetEnvironmentVariable("CachePrefix", new SqlConnectionStringBuilder(ConnectionString).InitialCatalog);
        // The site runs from its project folder (it serves Custom/ from the working folder).
        Directory.SetCurrentDirectory(ProjectDir);
        // as in a fresh process: the library builds on the new site's provider, not an earlier site's
        Mimerex.API.Setting.LibraryLifecycle.ServiceProvider = null;
        factory = new WebApplicationFactory<Program>().WithWebHostBuilder(host => host.UseContentRoot(ProjectDir));
        scope = factory.Services.CreateScope();

        PersonId = Convert.ToInt32(Scalar(@"INSERT dbo.tPerson (sPerson, sPersonLogin, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
OUTPUT INSERTED.iPersonId VALUES (@name, @login, 0, 0, 0, 0, 0, 0, 0, 1033, 1, GETUTCDATE())",
            ("@name", personName), ("@login", "tester")));
        NewRequest();
    }

    /// <summary>Runs SQL on the site's database (values as parameters) and gives the first value.</summary>
    public object Scalar(string sql, params (string Name, object Value)[] parameters) => TestSqlServer.Scalar(ConnectionString, sql, parameters);

    /// <summary>A service of the request scope (for making data through the product's own code).</summary>
    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>
    /// Creates the controller from the provider, calls the action (<c>c =&gt; c.Index()</c>; a Task is
    /// awaited) and renders its view result (ViewResult, PartialViewResult, ViewComponentResult) into HTML.
    /// The action's name for the view lookup is read from the lambda's text. Query values, if given, are
    /// the request's query.
    /// </summary>
    public async Task<string> RenderAsync<TController>(Func<TController, object> action, string query = null,
        [CallerArgumentExpression(nameof(action))] string actionText = "")
        where TController : Controller
    {
        NewRequest(query);
        var controller = scope.ServiceProvider.GetRequiredService<TController>();
        var controllerName = typeof(TController).Name[..^"Controller".Length];
        var methodName = Regex.Match(actionText, @"=>\s*\w+\s*\.\s*(\w+)").Groups[1].Value;
        var actionName = methodName.EndsWith("Async") ? methodName[..^"Async".Length] : methodName;

        var routeData = new RouteData();
        routeData.Values["controller"] = controllerName;
        routeData.Values["action"] = actionName;
        var descriptor = new ControllerActionDescriptor
        {
            ControllerName = controllerName,
            ActionName = actionName,
            ControllerTypeInfo = typeof(TController).GetTypeInfo(),
            MethodInfo = typeof(TController).GetMethods().FirstOrDefault(m => m.Name == methodName),
            RouteValues = new Dictionary<string, string> { ["controller"] = controllerName, ["action"] = actionName },
        };
        HttpContext.Features.Set<IRoutingFeature>(new RoutingFeature { RouteData = routeData });
        HttpContext.Request.RouteValues = routeData.Values;
        var actionContext = new ActionContext(HttpContext, routeData, descriptor);
        controller.ControllerContext = new ControllerContext(actionContext);

        object returned = action(controller);
        if (returned is Task task)
        {
            await task;
            returned = task.GetType().GetProperty("Result")?.GetValue(task);
        }
        var result = returned as IActionResult ?? throw new InvalidOperationException($"{actionText} gave {returned?.GetType().Name ?? "nothing"}, not an action result");
        // The controller's own hook after its action (it fills the layout's ViewBag values).
        controller.OnActionExecuted(new ActionExecutedContext(actionContext, new List<IFilterMetadata>(), controller) { Result = result });
        if (result is not (ViewResult or PartialViewResult or ViewComponentResult))
            throw new InvalidOperationException($"{actionText} gave {result.GetType().Name}, not a view: {Describe(result)}");

        await result.ExecuteResultAsync(actionContext);
        HttpContext.Response.Body.Position = 0;
        return await new StreamReader(HttpContext.Response.Body).ReadToEndAsync();
    }

    /// <summary>The controller from the provider, in the current request, routed to its own name (its
    /// partial views are looked up under it): for calling an action whose result is not rendered.</summary>
    public T Controller<T>() where T : Controller
    {
        var controller = Get<T>();
        var routeData = new RouteData();
        routeData.Values["controller"] = typeof(T).Name[..^"Controller".Length];
        controller.ControllerContext = new ControllerContext(new ActionContext(HttpContext, routeData, new ControllerActionDescriptor()));
        return controller;
    }

    static string Describe(IActionResult result) => result switch
    {
        RedirectToActionResult r => $"to {r.ControllerName}/{r.ActionName}",
        RedirectResult r => $"to {r.Url}",
        ObjectResult o => $"{o.StatusCode} {o.Value}",
        StatusCodeResult s => s.StatusCode.ToString(),
        JsonResult j => Newtonsoft.Json.JsonConvert.SerializeObject(j.Value),
        ContentResult c => c.Content,
        _ => "",
    };

    /// <summary>A fresh request of the signed-in person (cookie principal made by the site's own
    /// authentication service), in this site's scope, with a session.</summary>
    void NewRequest(string query = null)
    {
        HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
        HttpContext.Request.Scheme = "http";
        HttpContext.Request.Host = new HostString("127.0.0.1");
        if (query != null) HttpContext.Request.QueryString = new QueryString(query.StartsWith('?') ? query : "?" + query);
        HttpContext.Response.Body = new MemoryStream();
        // Links are made through endpoint routing, as inside a routed request.
        HttpContext.SetEndpoint(new Endpoint(null, EndpointMetadataCollection.Empty, "test"));
        var session = scope.ServiceProvider.GetRequiredService<ISessionStore>()
            .Create(Guid.NewGuid().ToString(), TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(1), () => true, isNewSessionKey: true);
        HttpContext.Features.Set<ISessionFeature>(new SessionFeature { Session = session });
        // as the site's server (Kestrel) gives each request: its default body limit
        HttpContext.Features.Set<IHttpMaxRequestBodySizeFeature>(new BodySizeLimit());
        InRequest();
        var authentication = scope.ServiceProvider.GetRequiredService<IAuthenticationService>();
        HttpContext.User = authentication.CreatePrincipal(tPerson.Get(PersonId), DateTime.UtcNow.AddDays(1), IAuthenticationService.AuthenticationType.Forms);
    }

    sealed class BodySizeLimit : IHttpMaxRequestBodySizeFeature
    {
        public bool IsReadOnly => false;
        public long? MaxRequestBodySize { get; set; } = 30_000_000;
    }

    void InRequest() => scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = HttpContext;

    public void Dispose()
    {
        scope.Dispose();
        factory.Dispose();
    }
}
