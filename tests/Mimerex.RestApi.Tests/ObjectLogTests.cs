using Microsoft.Extensions.DependencyInjection;
using Mimerex.RestApi.Controllers;
using Mimerex.RestApi.Models.AM;
using Xunit;
using Object = Mimerex.RestApi.Models.AM.Object;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// The object log (v1/objectLog), its action taken from the program's provider, on an object made
/// and changed through the Objects set in a fresh database.
/// </summary>
[Collection(ProgramProviderCollection.Name)]
public class ObjectLogTests(ProgramProvider program)
{
    [Fact]
    public async Task APropertyChangeMadeThroughTheApiIsInTheObjectsLog()
    {
        int adminId = program.NewPerson("asset admin log", 8);
        int templateId = program.NewTemplate("Printer template", 1);
        int serialNumberKindId = program.Scalar("SELECT intKindId FROM dbo.tblKind WHERE intKindCode = 12");
        // The log reads the system settings' row, which a fresh database from Database/ lacks.
        using var scope = program.Services.CreateScope();
        var objects = program.Controller<ObjectsController>(scope, adminId, "Objects");
        var created = await objects.Post(new CreateObject { TemplateObjectId = templateId });
        int objectId = Assert.IsType<Microsoft.AspNetCore.OData.Results.CreatedODataResult<Object>>(created).Entity.Id!.Value;
        await objects.PostProperties(objectId, new UpdateProperties { Value = [new UpdateProperty { KindId = serialNumberKindId, Value = "SN-0042" }] });

        var log = program.Controller<ObjectLogController>(scope, adminId, "ObjectLog", "?$filter=objectId eq " + objectId);
        // the change, beside the object's creation from its template (a history record)
        var record = Assert.Single(await log.ObjectLog(program.Options<ObjectLogRecord>(log)), r => r.Message.Contains("SN-0042"));

        Assert.Equal(objectId, record.ObjectId);
        Assert.Equal(adminId, record.UserId);
    }
}
