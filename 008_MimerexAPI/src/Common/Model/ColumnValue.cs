/*
 * Pairs a column name with an untyped value and its ValueDataType.
 */
using static Mimerex.API.Common.Database;

namespace Mimerex.API.Common.Model;

public class ColumnValue
{
  public string ColumnName { get; set; }
  public object Value { get; set; }
  public ValueDataType DataType { get; set; }
}
