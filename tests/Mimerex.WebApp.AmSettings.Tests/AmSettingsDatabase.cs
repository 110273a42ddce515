using Mimerex.Context;
using Mimerex.Context.Provider;
using Mimerex.Tests.Shared;
using Xunit;

namespace Mimerex.WebApp.AmSettings.Tests;

/// <summary>
/// One database made from Database/ for the tests of this project; the web app's connection scopes
/// (ConnectionScope) reach it through MimerexContext, as they reach the tenant's database on the site.
/// </summary>
public sealed class AmSettingsDatabase
{
    public string ConnectionString { get; } = TestSqlServer.NewDatabase("MimerexAmSettings");

    public void Use() => MimerexContext.DbContextProvider = new AsyncDbContextProvider(() => ConnectionString);
}

[CollectionDefinition(nameof(AmSettingsDatabase))]
public class AmSettingsDatabaseCollection : ICollectionFixture<AmSettingsDatabase>
{
}
