/*
 * Holds one column's title and description for one locale.
 */
namespace Mimerex.API.Common.Model;

public class ColumnLocalizationModel
{
  public int ColumnId { get; set; }
  public int LocaleId { get; set; }
  public string Title { get; set; }
  public string Description { get; set; }
}
