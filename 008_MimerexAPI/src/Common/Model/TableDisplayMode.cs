namespace Mimerex.API.Common.Model;

/// <summary>
/// How a person has a table (grid) shown; stored as an int profile value.
/// </summary>
public enum TableDisplayMode
{
    Full = 0,
    Compact = 1,

    // Names the web app's callers use: the full grid is the table view, the compact one the
    // tiles; the tickets dashboard has a number of its own.
    Table = Full,
    Tile = Compact,
    Tiles = Compact,
    Dash = 2,
    TileView = Compact,
    TableView = Full
}
