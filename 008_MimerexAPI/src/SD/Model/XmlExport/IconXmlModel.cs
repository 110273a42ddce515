/*
 * XML-serialized icon record: Id becomes an attribute, the other values become elements, and
 * NewIconId is kept out of the XML.
 */
using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport
{
    public class IconXmlModel
    {
        [XmlIgnore]
        public int NewIconId { get; set; }

        [XmlAttribute]
        public int Id { get; set; }
        public string Name { get; set; }
        public byte[] Content { get; set; }

        public bool SystemIcon { get; set; }
    }
}
