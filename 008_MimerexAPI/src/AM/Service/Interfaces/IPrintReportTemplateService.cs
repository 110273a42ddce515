/*
 * Declares helpers over report template content: deriving a nullable template type id, reading a
 * stream's text and validating asset labels.
 */
using System.Text.RegularExpressions;
using Mimerex.API.Common.Service;
using Mimerex.API.AM.Service;

namespace Mimerex.API.AM.Service.Interfaces;

public interface IPrintReportTemplateService
{
    int? GetPrintReportTemplateTypeId(string content, bool isHtm, bool isRep);
    int? GetPrintReportTemplateTypeIdFromHtml(string content);
    Task<string?> GetFileContent(MemoryStream stream);
    bool IsAssetLabelValid(string content);
}
