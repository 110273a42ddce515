namespace Mimerex.API.Common.Model;

/// <summary>
/// How a person has a table (grid) shown; stored as an int profile value.
/// </summary>
public enum TableDisplayMode
{
    Full = 0,
    Compact = 1,
    // The names the web app's tile switch uses: tiles are the compact mode
    Table = Full,
    Tiles = Compact
}
