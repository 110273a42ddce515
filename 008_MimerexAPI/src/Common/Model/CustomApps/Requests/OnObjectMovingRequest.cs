namespace Mimerex.API.Common.Model.CustomApps.Requests
{
    /// <summary>
    /// Request to invoke service.
    /// </summary>
    public class OnObjectMovingRequest : BaseRequest
    {
        /// <summary>
        /// ID of moved object.
        /// </summary>
        public int ObjectId { get; set; }
        /// <summary>
        /// ID of new parent object.
        /// </summary>
        public int NewParentObjectId { get; set; }
        /// <summary>
        /// ID of person.
        /// </summary>
        public int PersonId { get; set; }
    }
}
