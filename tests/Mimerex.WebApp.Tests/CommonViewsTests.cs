using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.AM;
using Mimerex.WebApp.Controllers.Common;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The site's common screens, rendered behind the licence check through ViewRendering.
/// </summary>
public class CommonViewsTests
{
    [Fact]
    public async Task LicencePage_RendersInTheLayout()
    {
        using var site = new ViewRendering();

        var html = await site.RenderAsync<LicenseController>(c => c.Index());

        Assert.Contains("<title>License</title>", html);
        Assert.Contains("href=\"/\"", html);
    }

    [Fact]
    public async Task PersonProfile_ShowsThePersonWithTheTabsAndTheGeneralTabsValues()
    {
        using var site = new ViewRendering();
        site.Scalar("UPDATE dbo.tPerson SET sPersonEmail = @mail, sPersonDepartment = @department WHERE iPersonId = @id",
            ("@mail", "tess@example.test"), ("@department", "Quality Lab"), ("@id", site.PersonId));

        var page = await site.RenderAsync<PersonController>(c => c.Detail(site.PersonId, null, null, null, false));
        var header = await site.RenderAsync<PersonController>(c => c.GetDetailHeader(site.PersonId, "general", null, null));
        var general = await site.RenderAsync<PersonController>(c => c.GetDetailContentAsync(site.PersonId, "general", null, null, false));

        Assert.Contains("Tess Tester", page);
        Assert.Contains($"/Person/GetDetailContent/{site.PersonId}?tab=general", page);
        Assert.Contains("tab-name=\"general\"", header);
        Assert.Contains("mailto:tess@example.test", general);
        Assert.Contains("Quality Lab", general);
    }

    [Fact]
    public async Task PersonSettings_LinksEachSettingsPage()
    {
        using var site = new ViewRendering();

        var html = await site.RenderAsync<PersonController>(c => c.Settings());

        Assert.Contains("href=\"/Person/Localization\"", html);
        Assert.Contains("href=\"/Person/Display\"", html);
        Assert.Contains("href=\"/Person/SettingsBackup\"", html);
    }

    [Fact]
    public async Task AbsenceForm_ShowsTheFlagAndDatesInTheirTemplates()
    {
        using var site = new ViewRendering();
        site.Scalar("UPDATE dbo.tPerson SET IsOutOfOffice = 1, OutOfOfficeSince = @since WHERE iPersonId = @id",
            ("@since", new DateTime(2031, 5, 6, 7, 0, 0, DateTimeKind.Utc)), ("@id", site.PersonId));

        var html = await site.RenderAsync<PersonController>(c => c.OutOfOffice());

        Assert.Contains("action=\"/Person/OutOfOffice\"", html);
        Assert.Matches("<input[^>]*checked=\"checked\"[^>]*name=\"IsOutOfOffice\"|<input[^>]*name=\"IsOutOfOffice\"[^>]*checked", html);
        Assert.Contains("2031", html);
    }

    [Fact]
    public async Task CustomFieldsForm_ShowsEachColumnsValueInTheTemplateOfItsType()
    {
        using var site = new ViewRendering();
        // custom columns of object links (relation type 1), as the column editor adds them: a flag, a date and
        // a text chosen from predefined values, and one link's values
        site.Scalar("ALTER TABLE dbo.NodeRelationCust ADD Reviewed bit NULL, ReviewDate datetime NULL");
        foreach (var (column, title, type, custom, order) in new[] { ("Reviewed", "Reviewed", "bit", false, 1), ("ReviewDate", "Review date", "datetime", false, 2), ("ThreatOccurrenceLikelihood", "Likelihood", "nvarchar", true, 3) })
        {
            var id = site.Scalar("INSERT dbo.tColumn (sTable, sColumn, sTitle, Type, bUseColumnValue, nOrder, MaxLength) OUTPUT INSERTED.iColumnId VALUES (N'NodeRelationCust', @column, @title, @type, @custom, @order, 400)",
                ("@column", column), ("@title", title), ("@type", type), ("@custom", custom), ("@order", order));
            site.Scalar("INSERT dbo.NodeRelationTypeColumn (ColumnId, NodeRelationTypeId, IsMandatory) VALUES (@id, 1, 0)", ("@id", id));
        }
        site.Scalar("INSERT dbo.NodeRelationCust (NodeRelationId, Reviewed, ReviewDate, ThreatOccurrenceLikelihood) VALUES (7, 1, @date, N'Rare')",
            ("@date", new DateTime(2031, 5, 6, 7, 0, 0)));

        var html = await site.RenderAsync<LinkDiagramController>(c => c.RenderCustomFields(7, 1));

        Assert.Matches("<input[^>]*checked=\"checked\"[^>]*name=\"CustomCols.Reviewed.Value\"", html);
        Assert.Contains("value=\"2031-05-06\"", html);
        Assert.Matches("<input[^>]*CustomValuesField[^>]*value=\"Rare\"|<input[^>]*value=\"Rare\"[^>]*CustomValuesField", html);
    }
}
