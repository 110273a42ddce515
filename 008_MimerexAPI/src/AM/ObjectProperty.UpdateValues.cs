using System.Collections.Generic;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.AM
{
    public static partial class ObjectProperty
    {
        /// <summary>
        /// Writes the values of the object's properties given by their non-localized names, as
        /// <paramref name="userId"/>; <paramref name="logChange"/> also writes each change to the
        /// change log.
        /// </summary>
        public static void Update(int userId, int objectId, IDictionary<string, object?> properties, bool saveHistory = true, bool logChange = true)
        {
            ActionInvoker<IObjectPropertyService>.InvokeAction(service => service.UpdateValues(userId, objectId, properties, saveHistory, logChange));
        }
    }
}
