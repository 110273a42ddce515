using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.RestApi.Controllers;
using Mimerex.RestApi.Models.AM;
using Xunit;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// The read-only asset sets built before (the property definitions and a v1/query set), their
/// actions taken from the program's provider, on rows made in a fresh database.
/// </summary>
[Collection(ProgramProviderCollection.Name)]
public class AssetReadTests(ProgramProvider program)
{
    [Fact]
    public async Task PropertyDefinitionsAnswerWithTheKindMadeAndTheObjectQueryOnlyToReportReaders()
    {
        int readerId = program.NewPerson("asset reporter", 8, 28);
        int nodeId = program.Scalar("INSERT dbo.tblNode (txtName, Name, lintClassId, IsActive) VALUES (N'Server-4', N'Server-4', 1, 1); SELECT SCOPE_IDENTITY()");
        int kindId = program.Scalar("INSERT dbo.tblKind (txtName, intKindCode, KindDataTypeId, ColumnName) VALUES (N'Rack position', 9001, 1, N'RackPosition'); SELECT SCOPE_IDENTITY()");
        using var scope = program.Services.CreateScope();

        var definitions = program.Controller<ObjectPropertyDefinitionsController>(scope, readerId, "ObjectPropertyDefinitions");
        Assert.Contains(await definitions.Get(program.Options<ObjectPropertyDefinition>(definitions), CancellationToken.None), d => d.Id == kindId);
        var one = Assert.IsType<OkObjectResult>(await definitions.GetObjectPropertyDefinition(kindId, program.Options<ObjectPropertyDefinition>(definitions), CancellationToken.None));
        Assert.Equal("Rack position", Assert.IsType<ObjectPropertyDefinition>(one.Value).Name);

        // A v1/query set is for reporting readers only (its rows come from the database's reporting
        // view of the set, which a fresh database from Database/ does not have yet).
        int assetOnlyId = program.NewPerson("asset admin, no reports", 8);
        var query = program.Controller<QueryController>(scope, assetOnlyId, "Object", "?$filter=ObjectId eq " + nodeId, "v1/query");
        var refused = await Assert.ThrowsAsync<Mimerex.RestApi.Exceptions.ForbiddenException>(() => query.GetObject(CancellationToken.None, program.Options<Models.Query.Object>(query)));
        Assert.Equal("User must be a member of Reporting readers group to read this resource.", refused.Message);
    }

    /// <summary>
    /// The department kind's suggestions offer the departments of the licence records as well.
    /// </summary>
    [Fact]
    public async Task DepartmentSuggestionsOfferTheDepartmentsOfLicenceRecords()
    {
        int readerId = program.NewPerson("department reader", 8);
        int kindId = program.Scalar("SELECT intKindId FROM dbo.tblKind WHERE intKindCode = 10012");
        program.Scalar(@"INSERT dbo.tblSetting (txtKey, intValue) VALUES (N'DepartmentKind', @kind);
            INSERT dbo.tblLicHist (txtDepartment) VALUES (N'Finance'); SELECT 1", ("@kind", kindId));
        using var scope = program.Services.CreateScope();

        var definitions = program.Controller<ObjectPropertyDefinitionsController>(scope, readerId, "ObjectPropertyDefinitions");
        var suggested = Assert.IsType<OkObjectResult>((await definitions.GetSuggestValues(kindId, "", null, CancellationToken.None)).Result);
        Assert.Contains(Assert.IsAssignableFrom<IEnumerable<ObjectPropertySuggestion>>(suggested.Value), s => s.Value == "Finance");
    }
}
