/*
 * Root of the export XML, element ObjectExport, pairing the export configuration with the exported
 * data.
 */
using System.Xml.Serialization;

namespace Mimerex.API.AM.Model.XmlExport
{
    [XmlRoot("ObjectExport")]
    public class ExportRootXmlModel
    {
        [XmlElement]
        public MimerexExportConfigXmlModel Configuration { get; set; }

        [XmlElement]
        public ExportDataXmlModel Data { get; set; }

        public ExportRootXmlModel() { }
    }
}
