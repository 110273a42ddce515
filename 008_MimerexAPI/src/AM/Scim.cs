/*
 * Creates SCIM users, tells whether SCIM import is on for a tenant and reads a person's properties
 * by kind id, each by handing its arguments to the SCIM service.
 */
using System.Collections.Generic;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;

namespace Mimerex.API.AM
{
    /// <summary>
    /// Static facade over IScimService (users imported through SCIM). Every member forwards its
    /// arguments unchanged through ActionInvoker.
    /// </summary>
    public static class Scim
    {
        public static int CreateUser(string userName, string adGuid, string email, int tenantId, IDictionary<tblKind.KindCode, dynamic?> properties, IDictionary<int, dynamic?> extensionProperties)
        {
            // Standard properties are keyed by KindCode and extension properties by int kind id;
            // both dictionaries allow null values and pass through unchanged.
            return ActionInvoker<IScimService>.InvokeAction(service => service.CreateUser(userName, adGuid, email, tenantId, properties, extensionProperties));
        }

        public static bool IsImportEnabled(int tenantId)
        {
            return ActionInvoker<IScimService>.InvokeAction(service => service.IsImportEnabled(tenantId));
        }

        public static IDictionary<int, object?> GetUserProperties(int personId, IEnumerable<int> properties)
        {
            return ActionInvoker<IScimService>.InvokeAction(service => service.GetUserProperties(personId, properties));
        }
    }
}
