/*
 * Icon entry for XML export: only the description and the SVG bytes are serialized, and both
 * integer ids are skipped.
 */
using System.Xml.Serialization;

namespace Mimerex.API.AM.Model.XmlExport
{
    public class IconXmlModel
    {
        [XmlIgnore] public int NewIconId { get; set; }

        [XmlIgnore] public int intIconId { get; set; }

        [XmlElement] public string txtDesc { get; set; }

        [XmlElement] public byte[] Svg { get; set; }
    }
}
