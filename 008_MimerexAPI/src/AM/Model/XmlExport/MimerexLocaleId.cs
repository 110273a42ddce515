namespace Mimerex.API.AM.Model.XmlExport
{
    /// <summary>
    /// LCIDs of the languages the database can be set to.
    /// </summary>
    public enum MimerexLocaleId
    {
        Czech = 1029,
        German = 1031,
        EnglishUnitedStates = 1033,
        Hungarian = 1038,
        Polish = 1045,
        Slovak = 1051
    }
}
