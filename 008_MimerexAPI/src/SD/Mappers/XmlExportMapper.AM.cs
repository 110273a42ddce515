using Mimerex.API.AM.Model.XmlExport;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Mappers
{
    /// <summary>
    /// The asset-object side of the export mapper (object templates, property kinds and icons),
    /// mapped by member name.
    /// </summary>
    internal static partial class XmlExportMapper
    {
        public static partial ObjectXmlModel ToObjectXmlModel(this tblNode source);
        public static partial tblNode ToTblNode(this ObjectXmlModel source);

        public static partial PropertyXmlModel ToPropertyXmlModel(this tblKind source);
        public static partial tblKind ToTblKind(this PropertyXmlModel source);

        public static partial IconXmlModel ToAmIconXmlModel(this tblIcon source);
        public static partial tblIcon ToTblIcon(this IconXmlModel source);
    }
}
