using Mimerex.Context;
using Mimerex.Context.Provider;
using Mimerex.Tests.Shared;
using Xunit;

namespace Mimerex.WebApp.AmObjects.Tests;

/// <summary>
/// One database made from Database/ for the tests of this project; the web app's connection scopes
/// (ConnectionScope) reach it through MimerexContext, as they reach the tenant's database on the site.
/// </summary>
public sealed class AmObjectsDatabase
{
    public string ConnectionString { get; } = TestSqlServer.NewDatabase("MimerexAmObjects");

    public void Use() => MimerexContext.DbContextProvider = new AsyncDbContextProvider(() => ConnectionString);
}

[CollectionDefinition(nameof(AmObjectsDatabase))]
public class AmObjectsDatabaseCollection : ICollectionFixture<AmObjectsDatabase>
{
}
