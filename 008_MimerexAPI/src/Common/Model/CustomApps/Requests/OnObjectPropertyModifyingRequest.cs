namespace Mimerex.API.Common.Model.CustomApps.Requests
{
    /// <summary>
    /// Request to invoke service.
    /// </summary>
    public class OnObjectPropertyModifyingRequest : BaseRequest
    {
        /// <summary>
        /// Default parameter less constructor.
        /// </summary>
        public OnObjectPropertyModifyingRequest() { }

        /// <summary>
        /// Constructor with all properties.
        /// </summary>
        /// <param name="objectId">ID of object.</param>
        /// <param name="propertyKindId">ID of property kind.</param>
        /// <param name="personId">ID of person.</param>
        /// <param name="newValue">Current value of property.</param>
        public OnObjectPropertyModifyingRequest(
            int objectId,
            int propertyKindId,
            int personId,
            object newValue)
        {
            // The parameterless constructor leaves the IDs at 0 and NewValue unassigned; this one
            // sets all four properties from its arguments.
            ObjectId = objectId;
            PropertyKindId = propertyKindId;
            PersonId = personId;
            // Unlike the Modified request, newValue has no default here, so every caller of this
            // constructor must pass a value explicitly.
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
        public object NewValue { get; set; }
    }
}
