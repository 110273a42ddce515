using System;
using System.IO;
using Mimerex.API.AM.Model.Print;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// The web app's print report template: the PrintReportTemplate row of 008 with what the
    /// template editor and the upload add (loading by id, the name check, the page settings read
    /// from the uploaded files and the count of the files a template is made of).
    /// </summary>
    [Table("dbo.PrintReportTemplate")]
    public class PrintReportTemplate : API.Common.Model.Database.PrintReportTemplate
    {
        public PrintReportTemplate()
        {
        }

        /// <summary>
        /// Copies the template's fields but its asset code type and barcode source kind.
        /// </summary>
        public PrintReportTemplate(API.Common.Model.Database.PrintReportTemplate prt)
        {
            id = prt.id;
            Name = prt.Name;
            Description = prt.Description;
            LastModified = prt.LastModified;
            LastModifiedByPersonId = prt.LastModifiedByPersonId;
            PrintReportTemplateTypeId = prt.PrintReportTemplateTypeId;
            WidthMm = prt.WidthMm;
            HeightMm = prt.HeightMm;
            MarginTopMm = prt.MarginTopMm;
            MarginBottomMm = prt.MarginBottomMm;
            MarginLeftMm = prt.MarginLeftMm;
            MarginRightMm = prt.MarginRightMm;
            PageOrientation = prt.PageOrientation;
            ShowPageNumbers = prt.ShowPageNumbers;
        }

        /// <summary>
        /// Null when no template has this id.
        /// </summary>
        public static PrintReportTemplate GetById(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Get<PrintReportTemplate>(id, scope.Transaction);
            }
        }

        /// <summary>
        /// Counts the file among a template's files by its extension: the report definition (.rep),
        /// the HTML page (.htm, .html) and the style sheet (.xsl, .xslt); any other file counts
        /// nowhere.
        /// </summary>
        public static void CountRequiredFiles(string fileName, ref int repCount, ref int htmCount, ref int xslCount)
        {
            switch (Path.GetExtension(fileName ?? string.Empty).ToLowerInvariant())
            {
                case ".rep":
                    repCount++;
                    break;
                case ".htm":
                case ".html":
                    htmCount++;
                    break;
                case ".xsl":
                case ".xslt":
                    xslCount++;
                    break;
            }
        }

        /// <summary>
        /// Whether another template (another id) has this template's name.
        /// </summary>
        public bool IsAnotherTemplateUsingMyName()
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.ExecuteScalar<bool>(
                    "select case when exists (select 1 from PrintReportTemplate where Name = @Name and id <> @id) then 1 else 0 end",
                    new { Name, id }, scope.Transaction);
            }
        }

        /// <summary>
        /// Takes the page size, margins, orientation and page numbering read from the uploaded
        /// files; without settings (null) the template keeps none and prints with the defaults.
        /// </summary>
        public void StorePageSettings(PrintPageSettings pageSettings)
        {
            if (pageSettings == null)
            {
                return;
            }
            WidthMm = pageSettings.WidthMm;
            HeightMm = pageSettings.HeightMm;
            MarginTopMm = pageSettings.MarginTop;
            MarginBottomMm = pageSettings.MarginBottom;
            MarginLeftMm = pageSettings.MarginLeft;
            MarginRightMm = pageSettings.MarginRight;
            PageOrientation = pageSettings.PageOrientation == PrintPageSettings.OrientationType.Landscape;
            ShowPageNumbers = pageSettings.ShowPageNumbers;
        }
    }
}
