namespace Mimerex.API.Common.Model.Enums
{
    /// <summary>
    /// tHdSection.TileType as the ticket tiles read it: the default tile shows the section's
    /// colour (tHdSection.TileTypes.Tile, 0); any other type is drawn white.
    /// </summary>
    public enum EHdTicketTileType
    {
        EHdtttDefault = 0,
    }
}
