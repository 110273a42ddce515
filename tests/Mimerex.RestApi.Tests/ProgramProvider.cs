using System.Security.Claims;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.OData;
using Microsoft.AspNetCore.OData.Extensions;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using Mimerex.API.Setting;
using Mimerex.Context;
using Mimerex.Global.Connection;
using Mimerex.RestApi.Controllers;
using Mimerex.RestApi.Infrastructure;
using Mimerex.Tests.Shared;
using Xunit;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// The REST API's own Program, built in this process on a fresh database (its provider, its OData
/// model), without its request pipeline: a test takes a controller from that provider as a request
/// would, signed in as a given person, and calls its action directly, past the module check that
/// refuses every request (no licence key is ever accepted).
/// </summary>
public sealed class ProgramProvider : IDisposable
{
    private readonly WebApplicationFactory<ObjectsController> factory;

    public string ConnectionString { get; } = TestSqlServer.NewDatabase("restin");

    public ProgramProvider()
    {
        factory = new WebApplicationFactory<ObjectsController>()
            .WithWebHostBuilder(builder => builder.UseSetting("ConnectionStrings:Db", ConnectionString));
        _ = factory.Services;
        // The program's statics, as its Program set them, for Use to put back.
        dbContextProvider = MimerexContext.DbContextProvider;
        libraryProvider = LibraryLifecycle.ServiceProvider;
        singleTenant = Multitenant.GetSingleTenantConnectionString;
        multitenant = Multitenant.GetMultitenantConnectionString;
        configuration = ConfigurationManagerAccessor.Configuration;
    }

    private readonly Mimerex.Context.Configuration.IDbContextProvider dbContextProvider;
    private readonly IServiceProvider libraryProvider;
    private readonly Func<string> singleTenant;
    private readonly Func<string> multitenant;
    private readonly Microsoft.Extensions.Configuration.IConfiguration configuration;

    /// <summary>The program's provider, its statics put back first (other tests of the collection
    /// set their own).</summary>
    public IServiceProvider Services
    {
        get
        {
            MimerexContext.DbContextProvider = dbContextProvider;
            LibraryLifecycle.ServiceProvider = libraryProvider;
            Multitenant.GetSingleTenantConnectionString = singleTenant;
            Multitenant.GetMultitenantConnectionString = multitenant;
            ConfigurationManagerAccessor.Configuration = configuration;
            return factory.Services;
        }
    }

    public int Scalar(string sql, params (string Name, object Value)[] parameters) => Convert.ToInt32(TestSqlServer.Scalar(ConnectionString, sql, parameters));

    /// <summary>A person of the given roles (by RoleBehaviorId), a role made for each; with the row of
    /// custom values the product's database gives each person (the code reads persons joined to
    /// it; the SQL Server stand-in runs no triggers).</summary>
    public int NewPerson(string name, params int[] roleBehaviorIds)
    {
        int personId = Scalar(@"INSERT dbo.tPerson (sPerson, sPersonLogin, sPersonEmail, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
            VALUES (@name, @name, @name + N'@example.test', 0, 0, 0, 0, 0, 0, 0, 1033, 1, GETUTCDATE()); SELECT SCOPE_IDENTITY()", ("@name", name));
        Scalar("INSERT dbo.tPersonCust (liPersonId) VALUES (@person); SELECT 1", ("@person", personId));
        foreach (var behaviorId in roleBehaviorIds)
        {
            int roleId = Scalar("INSERT dbo.tRole (sRole, RoleBehaviorId) VALUES (@name, @behavior); SELECT SCOPE_IDENTITY()",
                ("@name", $"{name} {behaviorId}"), ("@behavior", behaviorId));
            Scalar("INSERT dbo.tRolePerson (liRolePersonPersonId, liRolePersonRoleId) VALUES (@person, @role); SELECT 1", ("@person", personId), ("@role", roleId));
        }
        return personId;
    }

    /// <summary>A template of the class under the templates' root (the hidden object of class 3),
    /// made with the root the first time.</summary>
    public int NewTemplate(string name, int classId)
    {
        int rootId = Scalar(@"IF NOT EXISTS (SELECT 1 FROM dbo.tblNode WHERE lintClassId = 3 AND IsHidden = 1)
                INSERT dbo.tblNode (txtName, Name, lintClassId, IsActive, IsHidden) VALUES (N'Templates', N'Templates', 3, 1, 1);
            SELECT TOP 1 intNodeId FROM dbo.tblNode WHERE lintClassId = 3 AND IsHidden = 1 ORDER BY intNodeId");
        int templateId = Scalar(@"INSERT dbo.tblNode (txtName, Name, lintClassId, lintParentId, IsActive, IsTemplate) VALUES (@name, @name, @class, @root, 1, 1);
            SELECT SCOPE_IDENTITY()", ("@name", name), ("@class", classId), ("@root", rootId));
        Scalar("INSERT dbo.tblNodeParent (lintNodeId, lintParentNodeId) VALUES (@id, @root); SELECT 1", ("@id", templateId), ("@root", rootId));
        return templateId;
    }

    /// <summary>
    /// A controller from the program's provider, in a request of the given person to the given
    /// path and query (its OData route, model and path set as routing sets them).
    /// </summary>
    public T Controller<T>(IServiceScope scope, int personId, string entitySet, string query = "", string routePrefix = "v1") where T : ControllerBase
    {
        var model = ModelOf(routePrefix);
        var context = new DefaultHttpContext
        {
            RequestServices = scope.ServiceProvider,
            User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("personId", personId.ToString())], "Basic")),
        };
        context.Request.Scheme = "http";
        context.Request.Host = new HostString("127.0.0.1");
        context.Request.Path = $"/{routePrefix}/{entitySet}";
        context.Request.QueryString = new QueryString(query);
        var feature = context.ODataFeature();
        feature.RoutePrefix = routePrefix;
        feature.Model = model;
        feature.Path = new ODataPath(new EntitySetSegment(model.EntityContainer.FindEntitySet(entitySet)));
        new HttpContextAccessor().HttpContext = context;

        var controller = scope.ServiceProvider.GetRequiredService<T>();
        controller.ControllerContext = new ControllerContext { HttpContext = context };
        return controller;
    }

    private IEdmModel ModelOf(string routePrefix) => factory.Services.GetRequiredService<IOptions<ODataOptions>>().Value.RouteComponents[routePrefix].EdmModel;

    /// <summary>The query options of the controller's request, for the set's entity type.</summary>
    public ODataQueryOptions<TEntity> Options<TEntity>(ControllerBase controller)
    {
        var request = controller.HttpContext.Request;
        return new ODataQueryOptions<TEntity>(new ODataQueryContext(request.ODataFeature().Model, typeof(TEntity), request.ODataFeature().Path), request);
    }

    public void Dispose() => factory.Dispose();
}

/// <summary>Tests that build the program in this process share its static state (the context
/// provider, the library's provider): they run one at a time.</summary>
[CollectionDefinition(Name)]
public class ProgramProviderCollection : ICollectionFixture<ProgramProvider>
{
    // The name the other in-process tests of this project (connector callbacks) run under.
    public const string Name = "LibraryLifecycle";
}
