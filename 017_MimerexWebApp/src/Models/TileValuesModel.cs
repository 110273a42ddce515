/*
 * A named value shown on a tile, with a ShortFromLeft flag that defaults to false.
 */
namespace Mimerex.WebApp.Models
{
  public class TileValuesModel
  {
    public TileValuesModel()
    {
    }

    public TileValuesModel(string name, string value, bool shortFromLeft = false)
    {
      this.Name = name;
      this.Value = value;
      this.ShortFromLeft = shortFromLeft;
    }

    public string Name { get; set; }

    public bool ShortFromLeft { get; set; }

    public string Value { get; set; }
  }
}
