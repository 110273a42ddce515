/*
 * Tests the print template model against the shared collection database. One test inserts a
 * template with page settings through Dapper.Contrib, reads it back with GetById and checks the
 * name check. A theory counts template files by kind from their names. Use() in the constructor
 * points data access at this database before each test.
 */
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.Data.SqlClient;
using Mimerex.API.AM.Model.Print;
using Mimerex.WebApp.Models.Database;
using Xunit;

namespace Mimerex.WebApp.AmObjects.Tests;

/// <summary>
/// An uploaded print template: its page settings are stored with it and read back, its name counts
/// as taken for any other template, and the upload accepts only the file sets a template is made of.
/// </summary>
[Collection(nameof(AmObjectsDatabase))]
public class PrintReportTemplateTests
{
    readonly AmObjectsDatabase database;

    public PrintReportTemplateTests(AmObjectsDatabase database)
    {
        this.database = database;
        database.Use();
    }

    [Fact]
    public void UploadedTemplate_KeepsItsPageSettings_AndItsNameIsTakenForOthersOnly()
    {
        // A GUID in the name keeps it unique in the shared database, so templates left by other
        // tests cannot affect the name check.
        var uploaded = new PrintReportTemplate { Name = "Label " + Guid.NewGuid().ToString("N"), PrintReportTemplateTypeId = (int)ObjectsPrintModel.PrintTemplateType.AssetLabel };
        uploaded.StorePageSettings(new PrintPageSettings { WidthMm = 62, HeightMm = 29, MarginTop = 1, MarginBottom = 2, MarginLeft = 3, MarginRight = 4, PageOrientation = PrintPageSettings.OrientationType.Landscape });
        using (var connection = new SqlConnection(database.ConnectionString))
        {
            connection.Insert(uploaded);
        }

        var read = PrintReportTemplate.GetById(uploaded.id);

        // The final true is the PageOrientation expected back for Landscape.
        Assert.Equal((62, 29, 1, 2, 3, 4, true), (read.WidthMm, read.HeightMm, read.MarginTopMm, read.MarginBottomMm, read.MarginLeftMm, read.MarginRightMm, read.PageOrientation));
        Assert.False(read.IsAnotherTemplateUsingMyName());
        Assert.True(new PrintReportTemplate { Name = uploaded.Name }.IsAnotherTemplateUsingMyName());
        // An id 1000 past the new one is taken as unused and must yield null.
        Assert.Null(PrintReportTemplate.GetById(uploaded.id + 1000));
    }

    [Theory]
    [InlineData(new[] { "a.rep", "a.htm", "a.xsl" }, 1, 1, 1)]
    [InlineData(new[] { "label.HTML", "readme.txt" }, 0, 1, 0)]
    public void TemplateFiles_AreCountedByKind(string[] files, int rep, int htm, int xsl)
    {
        int repCount = 0, htmCount = 0, xslCount = 0;
        foreach (var file in files)
        {
            PrintReportTemplate.CountRequiredFiles(file, ref repCount, ref htmCount, ref xslCount);
        }

        Assert.Equal((rep, htm, xsl), (repCount, htmCount, xslCount));
    }
}
