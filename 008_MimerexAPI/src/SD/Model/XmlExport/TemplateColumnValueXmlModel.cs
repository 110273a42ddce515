/*
 * XML record of one column's default value, its HTML form and a person email.
 */
namespace Mimerex.API.SD.Model.XmlExport
{
    public class TemplateColumnValueXmlModel
    {
        public int ColumnId { get; set; }
        public string DefaultValue { get; set; }
        public string DefaultValueHtml { get; set; }
        public string PersonEmail { get; set; }
    }
}
