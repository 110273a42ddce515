/*
 * Calls two REST controllers, obtained from the shared program provider inside a service scope, as
 * a person made with NewPerson, on rows inserted into the fresh database. The first test sets a
 * setting through the core property repository, checks the tProperty row it writes, and then
 * checks that AssetSettings reports it. The second test inserts a computer, a product and an
 * installation of that product, then expects GetSoftware to list exactly that installation with
 * its product name and the installing person's name.
 */
using Microsoft.Extensions.DependencyInjection;
using Mimerex.RestApi.Controllers;
using Mimerex.RestApi.Models.AM;
using Xunit;
using DbPropertyRepository = Mimerex.API.Common.Repository.Interfaces.IPropertyRepository;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// The AssetSettings set and the InstalledSoftware set (the rows of an object's software), their
/// actions taken from the program's provider, on a fresh database.
/// </summary>
[Collection(ProgramProviderCollection.Name)]
public class AssetSettingsAndSoftwareTests(ProgramProvider program)
{
    [Fact]
    public void AssetSettingsAnswerWhetherComputersAreNamedWithTheirDomain()
    {
        int scannerId = program.NewPerson("settings reader", 8);
        using var scope = program.Services.CreateScope();
        // Set as the product's settings page sets it, through the core's property repository.
        scope.ServiceProvider.GetRequiredService<DbPropertyRepository>().AM_ShowDomainInComputerName.Value = true;
        // The bit column is cast to int so that Scalar returns 1 for true.
        Assert.Equal(1, program.Scalar("SELECT CAST(bPropertyValue AS int) FROM dbo.tProperty WHERE sProperty = N'AssetManagement.NewComputer.SiteNameWithDomain'"));

        // The setting is read back through the same scope that wrote it.
        var settings = program.Controller<AssetSettingsController>(scope, scannerId, "AssetSettings").Get();

        Assert.True(settings.CreateComputersWithDomainName);
    }

    [Fact]
    public async Task TheSoftwareInstalledOnAComputerIsListedToAnAssetAdministrator()
    {
        int adminId = program.NewPerson("software reader", 8);
        int computerId = program.Scalar("INSERT dbo.tblNode (txtName, Name, lintClassId, IsActive) VALUES (N'PC-77', N'PC-77', 1, 1); SELECT SCOPE_IDENTITY()");
        int productId = program.Scalar("INSERT dbo.tblProduct (FullName, txtVersion) VALUES (N'Text Editor 5', N'5.1'); SELECT SCOPE_IDENTITY()");
        // The installing person is the reader, so InstalledBy should read back that person's name.
        int installationId = program.Scalar(@"INSERT dbo.tblInstHist (lintProductId, lintComputerNodeId, Installed, liInstalledPersonId) VALUES (@product, @computer, GETUTCDATE(), @admin);
            SELECT SCOPE_IDENTITY()", ("@product", productId), ("@computer", computerId), ("@admin", adminId));
        using var scope = program.Services.CreateScope();

        var objects = program.Controller<ObjectsController>(scope, adminId, "Objects");
        // Assert.Single also fails if the computer lists more than one installation.
        var software = Assert.Single(await objects.GetSoftware(computerId, program.Options<InstalledSoftware>(objects)));

        // The listed Id is the installation row's id, not the product id.
        Assert.Equal(installationId, software.Id);
        Assert.Equal("Text Editor 5", software.Name);
        Assert.Equal("software reader", software.InstalledBy);
    }
}
