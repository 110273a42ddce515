/*
 * Describes one property value of an object: its kind, data type and precision, whether it can be
 * changed, and the object it was inherited from, if any.
 */
namespace Mimerex.WebApp.Models.AM.Property;

public class ObjectPropertyValueModel
{
    public object Value { get; set; }
    public string Name { get; set; }
    public int KindCode { get; set; }
    public int KindId { get; set; }
    public int ObjectId { get; set; }
    public string ObjectType { get; set; }
    public int? InheritedFrom { get; set; }
    public bool CanModify { get; set; }
    public string DataType { get; set; }
    public int DataTypeId { get; set; }
    public int Precision { get; set; }
    
    /// <summary>
    /// Value is null-checked, so a missing value prints as empty text between the colon and the
    /// data type.
    /// </summary>
    public override string ToString() => $"{Name}: {Value?.ToString()} ({DataType}) for {ObjectId}";
}
