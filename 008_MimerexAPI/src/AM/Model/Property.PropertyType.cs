namespace Mimerex.API.AM.Model;

public partial class Property
{
    /// <summary>
    /// Data types as tblKind.KindDataTypeId stores them; a date-time kind is the date kind
    /// (see <see cref="Kind.DataType.DateTime"/>).
    /// </summary>
    public enum PropertyType
    {
        dtDate = (int)Kind.DataType.KindDate,
        dtDateTime = (int)Kind.DataType.DateTime,
    }
}
