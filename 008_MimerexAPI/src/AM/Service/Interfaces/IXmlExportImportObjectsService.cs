/*
 * Declares XML export of objects into a memory stream, optionally with their subtrees. It also
 * declares import from a parsed root model under an optional parent, with ValidateImport taking
 * the same arguments and returning the same view model type.
 */
using System.Globalization;
using System.Xml.Serialization;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.XmlExport;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using ClassXmlModel = Mimerex.API.AM.Model.XmlExport.ClassXmlModel;
using Mimerex.API.AM.Service;

namespace Mimerex.API.AM.Service.Interfaces;

public interface IXmlExportImportObjectsService
{
    MemoryStream Export(List<int> objectIds, bool includeSubtree);
    ImportViewModel Import(ExportRootXmlModel data, int? parentId, bool isTemplates);
    ImportViewModel ValidateImport(ExportRootXmlModel data, int? parentId, bool isTemplates);
}
