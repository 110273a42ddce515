/*
 * Reads the v1/query Object set through QueryController for objects made by ObjectsController in
 * the same scope. Each test makes its reader and template first. The query controller is taken
 * under the v1/query route prefix, so its model and entity set come from that route, and rows are
 * filtered by the Object_x0020_id property.
 */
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
        // The reader holds roles of behaviours 8 and 28, and the template is of class 5.
        int readerId = program.NewPerson("asset report reader", 8, 28);
        int templateId = program.NewTemplate("Scanner template", 5);
        using var scope = program.Services.CreateScope();
        var created = await program.Controller<ObjectsController>(scope, readerId, "Objects")
            .Post(new CreateObject { TemplateObjectId = templateId });
        var newObject = Assert.IsType<Microsoft.AspNetCore.OData.Results.CreatedODataResult<Object>>(created).Entity;

        // The fifth argument selects the v1/query route, whose model holds the Object set that the
        // filter and options are parsed against.
        var query = program.Controller<QueryController>(scope, readerId, "Object", "?$filter=Object_x0020_id eq " + newObject.Id, "v1/query");
        var row = Assert.Single(await query.GetObject(CancellationToken.None, program.Options<Models.Query.Object>(query)));

        Assert.Equal(newObject.Id, row.ObjectId);
        Assert.Equal(newObject.Name, row.ObjectName);
        // An object made from the class-5 template is expected to report kind Computer and Yes in
        // the computer-type column.
        Assert.Equal("Computer", row.ObjectKind);
        Assert.Equal("Yes", row.ObjectOfComputerType);
    }

    [Fact]
    public async Task APropertyReadableOnEveryClassByOneRoleIsAnsweredThoughAnotherRoleReadsItOnOneClass()
    {
        // Four roles; only those of behaviours 17 and 1 get rights on the kind below.
        int readerId = program.NewPerson("serial number reader", 8, 28, 17, 1);
        int templateId = program.NewTemplate("Serial number template", 5);
        int serialNumberKindId = program.Scalar("SELECT intKindId FROM dbo.tblKind WHERE intKindCode = 12");
        // The readers' role reads the serial number on every class, the other role on class 5 only.
        program.Scalar(@"INSERT dbo.KindRight (KindId, RoleId, ClassId, CanRead, CanModify)
            SELECT @kind, r.iRoleId, CASE r.RoleBehaviorId WHEN 17 THEN NULL ELSE 5 END, 1, 0
            FROM dbo.tRole r JOIN dbo.tRolePerson rp ON rp.liRolePersonRoleId = r.iRoleId
            WHERE rp.liRolePersonPersonId = @person AND r.RoleBehaviorId IN (17, 1); SELECT 1", ("@kind", serialNumberKindId), ("@person", readerId));
        using var scope = program.Services.CreateScope();
        var created = await program.Controller<ObjectsController>(scope, readerId, "Objects")
            .Post(new CreateObject { TemplateObjectId = templateId });
        int objectId = Assert.IsType<Microsoft.AspNetCore.OData.Results.CreatedODataResult<Object>>(created).Entity.Id!.Value;
        // The serial number is written straight into the new object's custom-values row after
        // Post, so the view must pick it up from there.
        program.Scalar("UPDATE dbo.NodeCust SET SerialNumber = N'SN-READ-1' WHERE NodeId = @id; SELECT 1", ("@id", objectId));

        var query = program.Controller<QueryController>(scope, readerId, "Object", "?$filter=Object_x0020_id eq " + objectId, "v1/query");
        var row = Assert.Single(await query.GetObject(CancellationToken.None, program.Options<Models.Query.Object>(query)));

        // Both rights apply, one on every class and one on class 5, and the value must still be
        // answered once in the row's custom items.
        Assert.Equal("SN-READ-1", row.CustomItems["Serial_x0020_number"]);
    }
}
