namespace Mimerex.API.Common.Model.CustomApps.Requests
{
    /// <summary>
    /// Request to invoke service.
    /// </summary>
    public class OnObjectMovedRequest : BaseRequest
    {
        /// <summary>
        /// ID of moved object.
        /// </summary>
        public int ObjectId { get; set; }
        /// <summary>
        /// ID of parent object.
        /// </summary>
        public int OldParentObjectId { get; set; }
        /// <summary>
        /// ID of person.
        /// </summary>
        public int PersonId { get; set; }
    }
}
