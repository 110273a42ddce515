/*
 * Declares the printing contract for objects: assembling report markup from a print model, turning
 * HTML into PDF bytes, issuing document numbers from a sequence and storing asset label HTML for a
 * person. Results come back as strings, byte arrays or XML documents. The required-field check is
 * the only asynchronous member.
 */
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Mimerex.Context.DB;
using static Mimerex.Global.ModuleInfo;
using Mimerex.API.AM.Model.Print;
using Mimerex.API.AM.Repository;
using Mimerex.API.AM.Service;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Utils;
using tblKind = Mimerex.API.Common.Model.Database.tblKind;
using LocalizationResources = Mimerex.API.Resources.Localization;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.AM.Service.Interfaces;

public interface IObjectPrintService
{
    (string, PrintPreviewXmlInfo) AssemblePrintReport(ObjectsPrintModel printModel, bool addSignButton);

    byte[] HtmlToPdfConverter(GeneratePdfModel model);

    /// <summary>
    /// Takes already-built HTML plus page settings, whereas HtmlToPdfConverter takes a whole
    /// GeneratePdfModel.
    /// </summary>
    byte[] GeneratePdf(string html, PrintPageSettings pageSettings);

    string GetNewDocumentNumber(int sequenceId);

    XmlDocument GetXmlNonDbUserData(string name, string personalNumber, string location);

    string GetHtml(HtmlTemplate htmlTemplate, ObjectsPrintModel printModel, string logoHtml);

    void SaveAssetLabelsHtmlToDb(GeneratePdfModel model, int personId);

    Task<ObjectsPrintModel.CheckRequiredResult> CheckRequired(ObjectsPrintModel model);
}
