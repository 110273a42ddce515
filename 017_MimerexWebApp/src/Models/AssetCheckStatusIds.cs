namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// None is the zero default; the other states mark whether an asset was found in the database.
    /// </summary>
    public enum AssetCheckStatusIds
    {
        None = 0,
        Pending = 1,  // čeká na zpracování
        Found = 2,    // nalezeno v databázi
        NotFound = 3, // nenalezeno v databázi
    }
}
