using System;

namespace Mimerex.API.AM.Model.CsvImport
{
    /// <summary>
    /// Describes the import origin of a command.
    /// </summary>
    public enum ImportOrigin
    {
        /// <summary>
        /// Unknown issuer.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Logged in web app user.
        /// </summary>
        WebApp = 1,
        /// <summary>
        /// Console utility.
        /// </summary>
        CmdUtil = 2,
        /// <summary>
        /// Direct REST API call.
        /// </summary>
        RestApi = 3,
    }
}
