/*
 * One custom column value for XML; a null Value is written as an element marked nil instead of
 * being left out.
 */
using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport
{
    public class CustomColumnValueXmlModel
    {
        public int ColumnId { get; set; }
        [XmlElement(IsNullable = true)]
        public object Value { get; set; }
        public string PersonEmail { get; set; }
    }
}
