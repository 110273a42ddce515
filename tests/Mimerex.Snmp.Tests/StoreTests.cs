using System.Net;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.RestApi.Controllers;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Tests;
using Xunit;
using RestObject = Mimerex.RestApi.Models.AM.Object;

namespace Mimerex.Snmp.Tests;

/// <summary>
/// What the scanner's calls reach behind the module check: the REST API's Objects actions, taken
/// from its own program's provider, store a device of snmpd as the scanner posts it (created from
/// its object type's template under the folder of found devices, then its properties), and the
/// scanner's search finds it again.
/// </summary>
[Collection("snmpd")]
public class StoreTests(SnmpdFixture snmpd)
{
    [SkippableFact]
    public async Task The_device_is_stored_as_an_object_with_what_snmp_gives()
    {
        Skip.If(snmpd.SkipReason != null, snmpd.SkipReason);
        using var program = new ProgramProvider();
        var sysName = Get("1.3.6.1.2.1.1.5.0");
        int scannerId = program.NewPerson("snmp scanner", 8);
        // The host name property kind, kept in its column of NodeCust as the product's kinds are.
        // (The kinds the fresh database has get a column name too, as every kind of the product's
        // has one: the search compares each kind's column name with the filter's names.)
        program.Scalar(@"UPDATE dbo.tblKind SET ColumnName = N'Kind' + CAST(intKindCode AS nvarchar(10)) WHERE ColumnName IS NULL;
            IF NOT EXISTS (SELECT 1 FROM dbo.tblKind WHERE intKindCode = 3)
                INSERT dbo.tblKind (txtName, intKindCode, KindDataTypeId, ColumnName) VALUES (N'Host name', 3, 1, N'Hostname');
            SELECT 1");
        int hostNameKindId = program.Scalar("SELECT intKindId FROM dbo.tblKind WHERE intKindCode = 3");
        int templateId = program.NewTemplate("Computer", 1);
        int folderId = program.Scalar("INSERT dbo.tblNode (txtName, Name, lintClassId, IsActive) VALUES (N'Found network devices', N'Found network devices', 29, 1); SELECT SCOPE_IDENTITY()");
        using var scope = program.Services.CreateScope();

        // POST /V1/objects, as RestApiClient.CreateDevice posts it.
        var created = await program.Controller<ObjectsController>(scope, scannerId, "Objects")
            .Post(new CreateObject { TemplateObjectId = templateId, ParentObjectId = folderId });
        int id = Assert.IsType<RestObject>(Assert.IsType<Microsoft.AspNetCore.OData.Results.CreatedODataResult<RestObject>>(created).Entity).Id!.Value;
        // POST /V1/objects/{id}/properties, as UpdateDevice posts the values it read.
        var saved = await program.Controller<ObjectsController>(scope, scannerId, "Objects").PostProperties(id, new UpdateProperties
        {
            Value = [new UpdateProperty { KindId = hostNameKindId, Value = sysName }]
        });
        Assert.Equal(204, Assert.IsType<StatusCodeResult>(saved).StatusCode);

        // GET /V1/objects/{id}?$expand=properties, as GetDevice reads it back.
        var controller = program.Controller<ObjectsController>(scope, scannerId, "Objects", "?$expand=properties");
        var read = Assert.IsType<RestObject>(Assert.IsType<OkObjectResult>(await controller.Get(id, program.Options<RestObject>(controller))).Value);
        Assert.Equal(folderId, read.ParentObjectId);
        Assert.Equal(sysName, read.Properties.Single(p => p.Name == "Host name").Value);

        // The scanner's search by host name (FindDevicesByHostnameOrIpWithoutMacAddresses; without
        // its "isActive eq 1": the object's copy from the template is stored with IsActive 0).
        var search = program.Controller<ObjectsController>(scope, scannerId, "Objects", $"?$filter=Hostname eq '{sysName}'&$select=Id&$orderBy=Id asc");
        Assert.Equal(id, Assert.Single(await search.Get(program.Options<RestObject>(search))).Id);
    }

    private static string Get(string oid) => Messenger.Get(VersionCode.V2, new IPEndPoint(IPAddress.Loopback, SnmpdFixture.Port), new OctetString("public"),
        [new Variable(new ObjectIdentifier(oid))], 2000).Single().Data.ToString();
}
