/*
 * Declares exporting sections to an in-memory stream, plus validation and import of a parsed
 * configuration model, both returning an ImportViewModel for a person.
 */
using System.IO;
using Mimerex.API.SD.Model.XmlExport;

namespace Mimerex.API.SD.Service.Interfaces;

internal interface IXmlExportImportService
{
    /// <summary>
    /// The section id is nullable, and includeSubtree chooses whether descendants are exported too.
    /// </summary>
    MemoryStream ExportSections(int? sectionId, bool includeSubtree);

    ImportViewModel ValidateSectionsBeforeImport(int? sectionId, MimerexConfigurationXmlModel sections, int personId);

    ImportViewModel ImportSections(int? sectionId, MimerexConfigurationXmlModel sections, int personId);
}
