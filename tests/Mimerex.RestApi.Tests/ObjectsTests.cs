using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.RestApi.Controllers;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Models.AM;
using Xunit;
using Object = Mimerex.RestApi.Models.AM.Object;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// The Objects set's actions, taken from the program's provider, on rows of a fresh database.
/// </summary>
[Collection(ProgramProviderCollection.Name)]
public class ObjectsTests(ProgramProvider program)
{
    [Fact]
    public async Task AnObjectCreatedFromATemplateIsReadBackAndFoundByFilter()
    {
        int adminId = program.NewPerson("asset admin", 8);
        int templateId = program.NewTemplate("PC template", 1);
        using var scope = program.Services.CreateScope();

        var created = await program.Controller<ObjectsController>(scope, adminId, "Objects")
            .Post(new CreateObject { TemplateObjectId = templateId });

        var newObject = Assert.IsType<Object>(Assert.IsType<Microsoft.AspNetCore.OData.Results.CreatedODataResult<Object>>(created).Entity);
        Assert.NotEqual(templateId, newObject.Id);

        var controller = program.Controller<ObjectsController>(scope, adminId, "Objects", "?$filter=id eq " + newObject.Id);
        var page = await controller.Get(program.Options<Object>(controller));
        Assert.Equal(newObject.Id, Assert.Single(page).Id);
    }

    [Fact]
    public async Task AnUnknownObjectIsNotFoundAndItsSoftwareForbiddenWithoutAnAssetRole()
    {
        int adminId = program.NewPerson("asset admin 2", 8);
        int plainId = program.NewPerson("no asset role");
        int objectId = program.Scalar("INSERT dbo.tblNode (txtName, Name, lintClassId, IsActive) VALUES (N'PC-9', N'PC-9', 1, 1); SELECT SCOPE_IDENTITY()");
        using var scope = program.Services.CreateScope();

        var controller = program.Controller<ObjectsController>(scope, adminId, "Objects");
        await Assert.ThrowsAsync<NotFoundException>(() => controller.Get(objectId + 1000, program.Options<Object>(controller)));

        var plain = program.Controller<ObjectsController>(scope, plainId, "Objects");
        var refused = await Assert.ThrowsAsync<ForbiddenException>(() => plain.GetSoftware(objectId, program.Options<InstalledSoftware>(plain)));
        Assert.Equal("User does not have permission to read installed software.", refused.Message);
    }
}
