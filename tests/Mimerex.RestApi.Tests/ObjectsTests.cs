/*
 * Drives the Objects controller's actions directly, each test first laying its own persons,
 * templates and rows with the provider's SQL helper and then taking a controller for one person in
 * a new scope. Reads go through Get with OData options parsed from the query string given to
 * Controller, so filters and expands work as in a real request. Ids from INSERT … SELECT
 * SCOPE_IDENTITY() feed the later filters, deletes and checks.
 */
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
        // The person holds one role of behaviour 8, and the template is of class 1; Post gets only
        // the template's id.
        int adminId = program.NewPerson("asset admin", 8);
        int templateId = program.NewTemplate("PC template", 1);
        using var scope = program.Services.CreateScope();

        var created = await program.Controller<ObjectsController>(scope, adminId, "Objects")
            .Post(new CreateObject { TemplateObjectId = templateId });

        var newObject = Assert.IsType<Object>(Assert.IsType<Microsoft.AspNetCore.OData.Results.CreatedODataResult<Object>>(created).Entity);
        // A new row must come back, not the template: equal ids would mean Post answered the
        // template itself.
        Assert.NotEqual(templateId, newObject.Id);

        // A fresh controller is taken for the filtered read, because Controller fixes a request's
        // query string when it builds the context; the filter on the new id must match exactly one
        // row.
        var controller = program.Controller<ObjectsController>(scope, adminId, "Objects", "?$filter=id eq " + newObject.Id);
        var page = await controller.Get(program.Options<Object>(controller));
        Assert.Equal(newObject.Id, Assert.Single(page).Id);
    }

    /// <summary>
    /// A property kind readable by an asset manager's role both for every class and for the
    /// object's class: the object's properties list it once.
    /// </summary>
    [Fact]
    public async Task APropertyReadableForAllClassesAndForTheObjectsClassIsListedOnce()
    {
        int managerId = program.NewPerson("asset manager", 11);
        // The manager's only role, made by NewPerson, so both rights below belong to the role the
        // request is checked against.
        int roleId = program.Scalar("SELECT liRolePersonRoleId FROM dbo.tRolePerson WHERE liRolePersonPersonId = @person", ("@person", managerId));
        // The property row written below is of the kind found by code 12, and it is expected back
        // under the name checked at the end.
        int kindId = program.Scalar("SELECT intKindId FROM dbo.tblKind WHERE intKindCode = 12");
        int objectId = program.Scalar("INSERT dbo.tblNode (txtName, Name, lintClassId, IsActive) VALUES (N'PC-12', N'PC-12', 1, 1); SELECT SCOPE_IDENTITY()");
        // Two read rights for the same kind and role: one with ClassId NULL (every class) and one
        // for class 1, the object's own class. A plain join over both would list the property
        // twice, which the single match at the end rules out. The trailing SELECT 1 gives the
        // batch a value to return.
        program.Scalar(@"INSERT dbo.NodeCust (NodeId, SerialNumber) VALUES (@id, N'SN-12');
            INSERT dbo.tblProperty (lintNodeId, lintKindId, txtValue) VALUES (@id, @kind, N'SN-12');
            INSERT dbo.KindRight (KindId, ClassId, CanRead, RoleId) VALUES (@kind, NULL, 1, @role), (@kind, 1, 1, @role); SELECT 1",
            ("@id", objectId), ("@kind", kindId), ("@role", roleId));
        using var scope = program.Services.CreateScope();

        var controller = program.Controller<ObjectsController>(scope, managerId, "Objects", $"?$filter=id eq {objectId}&$expand=properties");
        var page = await controller.Get(program.Options<Object>(controller));
        Assert.Equal("SN-12", Assert.Single(Assert.Single(page).Properties, p => p.Name == "Serial number").Value);
    }

    [Fact]
    public async Task AnUnknownObjectIsNotFoundAndItsSoftwareForbiddenWithoutAnAssetRole()
    {
        int adminId = program.NewPerson("asset admin 2", 8);
        int plainId = program.NewPerson("no asset role");
        int objectId = program.Scalar("INSERT dbo.tblNode (txtName, Name, lintClassId, IsActive) VALUES (N'PC-9', N'PC-9', 1, 1); SELECT SCOPE_IDENTITY()");
        using var scope = program.Services.CreateScope();

        var controller = program.Controller<ObjectsController>(scope, adminId, "Objects");
        // An id 1000 past the new row's is taken to be unused in the fresh database, so Get by key
        // throws instead of answering empty.
        await Assert.ThrowsAsync<NotFoundException>(() => controller.Get(objectId + 1000, program.Options<Object>(controller)));

        var plain = program.Controller<ObjectsController>(scope, plainId, "Objects");
        // The person with no roles is refused at the software action, and the exact message is
        // checked.
        var refused = await Assert.ThrowsAsync<ForbiddenException>(() => plain.GetSoftware(objectId, program.Options<InstalledSoftware>(plain)));
        Assert.Equal("User does not have permission to read installed software.", refused.Message);
    }

    /// <summary>
    /// A link of two other objects, named together with a third object, stays; named with one of
    /// its own objects, it is removed.
    /// </summary>
    [Fact]
    public void ALinkIsRemovedOnlyThroughAnObjectItLinks()
    {
        int adminId = program.NewPerson("asset admin 3", 8);
        // Three objects of class 1; the link joins the second to the third and leaves the first
        // outside it.
        int firstId = program.Scalar("INSERT dbo.tblNode (txtName, Name, lintClassId, IsActive) VALUES (N'PC-21', N'PC-21', 1, 1); SELECT SCOPE_IDENTITY()");
        int secondId = program.Scalar("INSERT dbo.tblNode (txtName, Name, lintClassId, IsActive) VALUES (N'PC-22', N'PC-22', 1, 1); SELECT SCOPE_IDENTITY()");
        int thirdId = program.Scalar("INSERT dbo.tblNode (txtName, Name, lintClassId, IsActive) VALUES (N'PC-23', N'PC-23', 1, 1); SELECT SCOPE_IDENTITY()");
        int linkId = program.Scalar("INSERT dbo.NodeRelation (BeginNodeId, EndNodeId, NodeRelationTypeId, CreatedByPersonId, CreatedDate) VALUES (@a, @b, 1, @person, GETUTCDATE()); SELECT SCOPE_IDENTITY()",
            ("@a", secondId), ("@b", thirdId), ("@person", adminId));
        using var scope = program.Services.CreateScope();
        // Called only for its side effect: it sets the admin's request context before the link
        // service is resolved from the same scope.
        program.Controller<ObjectsController>(scope, adminId, "Objects");
        var links = scope.ServiceProvider.GetRequiredService<Mimerex.RestApi.Services.AM.Interfaces.IObjectLinkService>();

        // Deleting through an object the link doesn't join throws NotFound, and RemovedDate must
        // stay empty.
        Assert.Throws<NotFoundException>(() => links.Delete(firstId, linkId));
        Assert.Equal(0, program.Scalar("SELECT COUNT(*) FROM dbo.NodeRelation WHERE id = @id AND RemovedDate IS NOT NULL", ("@id", linkId)));

        // Through its end object the delete succeeds, but the row stays and only RemovedDate is
        // set. The count therefore tests that column, not whether the row is gone.
        links.Delete(thirdId, linkId);
        Assert.Equal(1, program.Scalar("SELECT COUNT(*) FROM dbo.NodeRelation WHERE id = @id AND RemovedDate IS NOT NULL", ("@id", linkId)));
    }
}
