using System;

namespace Mimerex.Apps.API
{
    /// <summary>
    /// Object containing data related to property that is being modified.
    /// </summary>
    public class ObjectPropertyEventArgs
    {
        /// <summary>
        /// No args constructor for implementation with frameworks
        /// </summary>
        public ObjectPropertyEventArgs() { }

        /// <summary>
        /// Sets all four properties. The parameterless constructor leaves the ids at 0 and NewValue
        /// null.
        /// </summary>
        public ObjectPropertyEventArgs(int objectId, int propertyKindId, int personId, object? newValue)
        {
            ObjectId = objectId;
            PropertyKindId = propertyKindId;
            PersonId = personId;
            // Typed as object, so value types are boxed and null is allowed.
            NewValue = newValue;
        }

        /// <summary>
        /// Object Id of the property being modified
        /// </summary>
        public int ObjectId { get; set; }

        /// <summary>
        /// Property Kind ID
        /// </summary>
        public int PropertyKindId { get; set; }

        /// <summary>
        /// Person ID doing the property modification
        /// </summary>
        public int PersonId { get; set; }

        /// <summary>
        /// The new (unsaved) value of the property
        /// </summary>
        public object? NewValue { get; set; }
    }
}
