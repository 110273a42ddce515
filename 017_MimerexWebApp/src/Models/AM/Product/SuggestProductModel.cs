namespace Mimerex.WebApp.Models.AM.Product;

/// <summary>
/// One row of the product suggestion list.
/// </summary>
public class SuggestProductModel
{
    public int Id { get; set; }
    public string Name { get; set; }
    public bool Valid { get; set; }
    public SuggestionRowType RowType { get; set; } = SuggestionRowType.Result;
}
