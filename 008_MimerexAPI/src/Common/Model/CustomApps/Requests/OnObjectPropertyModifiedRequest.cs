namespace Mimerex.API.Common.Model.CustomApps.Requests
{
    /// <summary>
    /// Request to invoke service.
    /// </summary>
    public class OnObjectPropertyModifiedRequest : BaseRequest
    {
        /// <summary>
        /// Default parameter-less constructor.
        /// </summary>
        public OnObjectPropertyModifiedRequest() { }

        /// <summary>
        /// Constructor with all properties.
        /// </summary>
        /// <param name="objectId">ID of object.</param>
        /// <param name="propertyKindId">ID of property kind.</param>
        /// <param name="personId">ID of person.</param>
        /// <param name="newValue">Current value of property.</param>
        public OnObjectPropertyModifiedRequest(
            int objectId, 
            int propertyKindId, 
            int personId, 
            object? newValue = null)
        {
            // The parameterless constructor leaves every ID at 0, while this one copies each
            // argument into the property of the same name.
            ObjectId = objectId;
            PropertyKindId = propertyKindId;
            PersonId = personId;
            // newValue defaults to null, so leaving it out and passing null explicitly produce the
            // same request.
            NewValue = newValue;
        }

        /// <summary>
        /// ID of object.
        /// </summary>
        public int ObjectId { get; set; }
        /// <summary>
        /// ID of property kind.
        /// </summary>
        public int PropertyKindId { get; set; }
        /// <summary>
        /// ID of person.
        /// </summary>
        public int PersonId { get; set; }
        /// <summary>
        /// Current value of property.
        /// </summary>
        public object? NewValue { get; set; }
    }
}
