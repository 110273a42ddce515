/*
 * Carries form JavaScript for XML; NewId is kept out of the serialized output.
 */
using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport
{
    public class FormScriptExtensionXmlModel
    {
        [XmlIgnore]
        public int NewId { get; set; }

        public string Javascript { get; set; }
    }
}
