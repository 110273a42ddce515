using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.Common;
using Newtonsoft.Json;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// A selected record's commands open that record: the address Commands/ContextMenuJson gives a command
/// names the record by the parameter its action reads (an action with no action name is the
/// controller's Index), and the services' paste gets the answer the services page reads.
/// </summary>
public class SelectionCommandTargetsTests
{
    [Fact]
    public void SelectedRecordsCommands_AddressTheRecordByTheParameterTheActionReads()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int group = Convert.ToInt32(site.Scalar("SELECT TOP 1 iRoleId FROM dbo.tRole WHERE sRole LIKE 'IT Department%'"));
        int sla = Convert.ToInt32(site.Scalar("SELECT TOP 1 iSlaId FROM dbo.tSla ORDER BY iSlaId"));
        string Commands(string type, object param1, object param2) =>
            JsonConvert.SerializeObject(site.Controller<CommandsController>().ContextMenuJson(type, param1.ToString(), param2?.ToString()).Value);

        var groupCommands = Commands("1011", group, null);
        Assert.Contains($"/Group/Edit?id={group}", groupCommands);
        Assert.Contains($"/Group/Members?id={group}", groupCommands);
        Assert.Contains($"/User/Edit?id={site.PersonId}", Commands("1001", site.PersonId, "false,,1,,true"));
        Assert.Contains($"/ReceivedMessageRule/Edit?ruleId=5", Commands("1028", "1,1", 5));
        Assert.Contains($"/SlaAlertRules/?slaId={sla}", Commands("1032", sla, ""));
    }

    [Fact]
    public void ServicesPaste_AnswersSuccess()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int service = Convert.ToInt32(site.Scalar("SELECT TOP 1 iHdSectionId FROM dbo.tHdSection WHERE dHdSectionRemoved IS NULL AND liHdSectionParentHdSectionId IS NULL ORDER BY iHdSectionId"));

        var answer = site.Controller<SectionsController>().CopySections(null, service, false, false);

        Assert.Equal("{\"success\":true}", JsonConvert.SerializeObject(((Microsoft.AspNetCore.Mvc.JsonResult)answer).Value));
    }
}
