/*
 * Describes a tile icon by image URL or id, background color and tile type. It also gives the
 * background as a hex string.
 */
using Mimerex.API.Utils;

namespace Mimerex.WebApp.Models
{
  public class TileIconModel
  {
    public TileIconModel()
    {
    }

    public string ImgUrl { get; set; }

    public int? ImgId { get; set; }

    public int? BackgroundColor { get; set; }

    private string _backgroundColorHex = string.Empty;

    public string BackgroundColorHex
    {
      get
      {
        // An explicitly set hex string wins. Otherwise the numeric BackgroundColor is converted
        // through GetTileColorHexaString, and the result is null when neither is set.
        if (!string.IsNullOrEmpty(this._backgroundColorHex))
          return this._backgroundColorHex;
        return !this.BackgroundColor.HasValue ? null : this.BackgroundColor.GetTileColorHexaString();
      }
      set => this._backgroundColorHex = value;
    }

    public int? TileType { get; set; }
  }
}
