namespace Mimerex.API.AM.Model.CsvImport
{
    /// <summary>
    /// Describes an interpretation of csv file contents on server and then what import prosess to follow.
    /// </summary>
    public enum ImportAction
    {
        /// <summary>
        /// Initiate csv data validation.
        /// </summary>
        Check = 0,
        /// <summary>
        /// Do actual csv data import.
        /// </summary>
        Import = 1,
    }
}
