using System.IO;
using Mimerex.API.SD.Model.XmlExport;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.SD;
/// <summary>
/// Static entry points for the XML export and import of sections (services), handed on to
/// IXmlExportImportService.
/// </summary>
public static class Sections
{
    /// <summary>
    /// The section (all sections when none is given), with its subtree when asked, as an XML
    /// stream the caller disposes.
    /// </summary>
    public static Stream Export(int? sectionId, bool includeSubTree)
    {
        return ActionInvoker<IXmlExportImportService>.InvokeAction(service => service.ExportSections(sectionId, includeSubTree));
    }

    public static ImportViewModel ValidateBeforeImport(int? parentSectionId, MimerexConfigurationXmlModel config, int personId)
    {
        return ActionInvoker<IXmlExportImportService>.InvokeAction(service => service.ValidateSectionsBeforeImport(parentSectionId, config, personId));
    }

    public static ImportViewModel Import(int? parentSectionId, MimerexConfigurationXmlModel config, int personId)
    {
        return ActionInvoker<IXmlExportImportService>.InvokeAction(service => service.ImportSections(parentSectionId, config, personId));
    }
}
