namespace Mimerex.Snmp.Scanner.Models.Options
{
    /// <summary>
    /// Settings of the "RestAPI" section: where the REST API is and how the scanner signs in to it.
    /// </summary>
    public class RestApiOptions
    {
        /// <summary>
        /// Base address of the REST API, e.g. http://127.0.0.1:5019.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Client id of the REST API's MS Entra application; when set, requests carry an Entra
        /// bearer token and the basic credentials are not used.
        /// </summary>
        public string? RestApiClientId { get; set; }

        /// <summary>
        /// Basic authentication user name.
        /// </summary>
        public string? UserName { get; set; }

        /// <summary>
        /// Basic authentication password.
        /// </summary>
        public string? Password { get; set; }
    }
}
