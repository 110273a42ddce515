namespace Mimerex.API.AM.Model.XmlExport
{
    /// <summary>
    /// Describes an interpretation of XML file on server and then what import prosess to follow.
    /// </summary>
    public enum ImportAction
    {
        /// <summary>
        /// Import all new unknown contents.
        /// </summary>
        Import = 0,
        /// <summary>
        /// Just xml content validation. Don't change data in database.
        /// </summary>
        Validate = 1,
    }
}
