namespace Mimerex.Apps.API
{
    /// <summary>
    /// Indicates result of OnObjectPropertyModifying call - success or failure including message
    /// </summary>
    public class ObjectPropertyModifyResult
    {
        /// <summary>
        /// No args constructor for implementation with frameworks
        /// </summary>
        public ObjectPropertyModifyResult() { }

        /// <summary>
        /// Message is stored even when success is true. The parameterless constructor gives Success
        /// false and Message null, so an unset result reads as failure.
        /// </summary>
        public ObjectPropertyModifyResult(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        /// <summary>
        /// Represents call success
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Represents error message in case the call was not successful and user should get notified.
        /// Is ignored if call was success
        /// </summary>
        public string? Message { get; set; }
    }
}
