namespace Mimerex.API.Common.Model.CustomApps.Requests
{
    /// <summary>
    /// Request to invoke service.
    /// </summary>
    public class OnActRemovedRequest : BaseRequest
    {
        /// <summary>
        /// ID of deleted object.
        /// </summary>
        public int ActId { get; set; }
        /// <summary>
        /// ID of person.
        /// </summary>
        public int PersonId { get; set; }
    }
}
