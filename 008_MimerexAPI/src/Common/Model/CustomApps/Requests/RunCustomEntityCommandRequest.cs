namespace Mimerex.API.Common.Model.CustomApps.Requests
{
    /// <summary>
    /// Request to invoke service.
    /// </summary>
    public class RunCustomEntityCommandRequest : BaseRequest
    {
        /// <summary>
        /// Type of entity.
        /// </summary>
        public Entity Entity { get; set; }
        /// <summary>
        /// ID of entity.
        /// </summary>
        public int EntityId { get; set; }
        /// <summary>
        /// ID of person.
        /// </summary>
        public int PersonId { get; set; }
        /// <summary>
        /// ID of custom command.
        /// </summary>
        public string CommandId { get; set; }
    }
}
