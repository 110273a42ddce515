namespace Mimerex.Apps.API
{
    /// <summary>
    /// Indicates result of OnObjectMoving call - success or failure including message
    /// </summary>
    public class ObjectMoveResult
    {
        public bool Success { get; set; }
        /// <summary>
        /// Null when none is given. Nothing here ties it to Success.
        /// </summary>
        public string? Message { get; set; }
    }
}
