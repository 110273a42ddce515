/*
 * Flat record of one column value for an entity in a section, with an untyped Value and a person
 * email.
 */
namespace Mimerex.API.SD.Model.XmlExport
{
    public class ColumnValue
    {
        public int SectionId { get; set; }
        public int EntityId { get; set; }
        public int ColumnId { get; set; }
        public string ColumnName { get; set; }
        public object Value { get; set; }
        public string PersonEmail { get; set; }
    }
}
