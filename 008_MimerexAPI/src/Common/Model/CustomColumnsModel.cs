/*
 * Groups an entity id and custom table name with a set of ColumnValue entries; each property only
 * reads or writes its backing field, so ColumnValues is null until it is set.
 */
using System.Collections.Generic;

namespace Mimerex.API.Common.Model;

public class CustomColumnsModel
{
  private IEnumerable<ColumnValue> columnValues;
  private int entityId;
  private string customTableName;

  public int EntityId
  {
    get => entityId;
    set => entityId = value;
  }

  public string CustomTableName
  {
    get => customTableName;
    set => customTableName = value;
  }

  public IEnumerable<ColumnValue> ColumnValues
  {
    get => columnValues;
    set => columnValues = value;
  }
}
