namespace Mimerex.API.Common.Model.CustomApps.Requests
{
    /// <summary>
    /// Request to invoke service.
    /// </summary>
    public class RunCustomGeneralCommandRequest : BaseRequest
    {
        /// <summary>
        /// ID of person.
        /// </summary>
        public int PersonId { get; set; }
        /// <summary>
        /// ID of custom general command.
        /// </summary>
        public int CommandId { get; set; }
    }
}
