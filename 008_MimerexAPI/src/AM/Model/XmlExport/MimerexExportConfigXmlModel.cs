using System.Xml.Serialization;

namespace Mimerex.API.AM.Model.XmlExport
{
    public class MimerexExportConfigXmlModel
    {
        /// <summary>
        /// Exports carry this value through ModelVersion's default; the import takes no higher one.
        /// </summary>
        public const int ActualModelVersion = 1;

        /// <summary>
        /// LCID of the exporting database's language.
        /// </summary>
        [XmlElement]
        public int DbLocaleId { get; set; }

        [XmlElement]
        public int ModelVersion { get; set; } = ActualModelVersion;
    }
}
