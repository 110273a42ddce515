using Microsoft.Extensions.DependencyInjection;
using Mimerex.RestApi.Controllers;
using Mimerex.RestApi.Models.AM;
using Xunit;
using Object = Mimerex.RestApi.Models.AM.Object;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// A v1/query set (its rows from the database's reporting view of the set), its action taken from
/// the program's provider, on an object made through the Objects set in a fresh database.
/// </summary>
[Collection(ProgramProviderCollection.Name)]
public class QueryTests(ProgramProvider program)
{
    [Fact]
    public async Task TheObjectQueryAnswersTheRowOfAnObjectCreatedThroughTheApi()
    {
        int readerId = program.NewPerson("asset report reader", 8, 28);
        int templateId = program.NewTemplate("Scanner template", 5);
        using var scope = program.Services.CreateScope();
        var created = await program.Controller<ObjectsController>(scope, readerId, "Objects")
            .Post(new CreateObject { TemplateObjectId = templateId });
        var newObject = Assert.IsType<Microsoft.AspNetCore.OData.Results.CreatedODataResult<Object>>(created).Entity;

        var query = program.Controller<QueryController>(scope, readerId, "Object", "?$filter=Object_x0020_id eq " + newObject.Id, "v1/query");
        var row = Assert.Single(await query.GetObject(CancellationToken.None, program.Options<Models.Query.Object>(query)));

        Assert.Equal(newObject.Id, row.ObjectId);
        Assert.Equal(newObject.Name, row.ObjectName);
        Assert.Equal("Computer", row.ObjectKind);
        Assert.Equal("Yes", row.ObjectOfComputerType);
    }
}
