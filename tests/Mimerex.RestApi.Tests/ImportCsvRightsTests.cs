using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Services.AM.Interfaces;
using Xunit;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// The REST API's CSV import of objects from its own program's provider, for a signed-in person on
/// a fresh database: only an asset administrator, or a configurator with the right to create objects
/// under the target object, gets past the rights check.
/// </summary>
[Collection(ProgramProviderCollection.Name)]
public class ImportCsvRightsTests(ProgramProvider program)
{
    static IImportCsvService ImportCsvServiceFor(IServiceScope scope, int personId)
    {
        new HttpContextAccessor().HttpContext = new DefaultHttpContext
        {
            User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("personId", personId.ToString())], "Basic"))
        };
        return scope.ServiceProvider.GetRequiredService<IImportCsvService>();
    }

    [Fact]
    public async Task ImportIsRefusedWithoutTheRightAndPassesForAConfiguratorWhoMayCreateUnderTheObject()
    {
        int readerId = program.NewPerson("csv reader");
        int configuratorId = program.NewPerson("csv configurator", 11);
        int parentId = program.Scalar("INSERT dbo.tblNode (txtName, lintClassId, IsActive) VALUES (N'Store', 42, 1); SELECT SCOPE_IDENTITY()");
        using var scope = program.Services.CreateScope();

        var refused = await Assert.ThrowsAsync<ForbiddenException>(() => ImportCsvServiceFor(scope, readerId)
            .ImportCsv(new ImportCsv { CreateUnderObjectId = parentId, ContentCsv = "Name\nPC-1" }));
        Assert.Equal("User does not have permission to import CSV.", refused.Message);

        // The configurator passes the rights check and meets the next one, on the content.
        var next = await Assert.ThrowsAsync<BadRequestException>(() => ImportCsvServiceFor(scope, configuratorId)
            .ImportCsv(new ImportCsv { CreateUnderObjectId = parentId, ContentCsv = "" }));
        Assert.Equal("contentCsv must have a value", next.Message);
    }

    [Fact]
    public async Task ARowNamingANodeIdThatMatchesNoObjectIsAnErrorAndCreatesNoObject()
    {
        int configuratorId = program.NewPerson("csv nodeid configurator", 11);
        int parentId = program.Scalar("INSERT dbo.tblNode (txtName, lintClassId, IsActive) VALUES (N'Nodeid store', 42, 1); SELECT SCOPE_IDENTITY()");
        using var scope = program.Services.CreateScope();

        var result = await ImportCsvServiceFor(scope, configuratorId).ImportCsv(new ImportCsv
        {
            CreateUnderObjectId = parentId, ContentCsv = "class;nodeid\nComputer;987654", Separator = ";", KeyFields = "nodeid"
        });

        Assert.Contains("Error: Object not found. (Object ID: 987654)", result.Log);
        Assert.Equal(0, result.ObjectsCreatedCount);
        Assert.Equal(0, program.Scalar("SELECT COUNT(*) FROM dbo.tblNode WHERE lintParentId = @parent", ("@parent", parentId)));
    }
}
