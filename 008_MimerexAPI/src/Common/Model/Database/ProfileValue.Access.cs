/*
 * Static shortcuts that read, write and delete a person's profile values and the display mode of a
 * table. Each one wraps its arguments, unchanged and in the same order, in a lambda for
 * ActionInvoker, which provides the IProfileValueService. Get and GetTableDisplayMode return the
 * lambda's result.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// Static entry points for a person's profile values, resolving IProfileValueService through
    /// ActionInvoker.
    /// </summary>
    public partial class ProfileValue
    {
        public static ProfileValue Get(int personId, string valueName, bool backup = false)
        {
            return ActionInvoker<IProfileValueService>.InvokeAction(service => service.Get(personId, valueName, backup));
        }

        /// <summary>
        /// stringValue and intValue default to null and backup to false, and they are passed on as
        /// given.
        /// </summary>
        public static void InsertOrUpdate(int personId, string valueName, string stringValue = null, int? intValue = null, bool backup = false)
        {
            ActionInvoker<IProfileValueService>.InvokeAction(service => service.InsertOrUpdate(personId, valueName, stringValue, intValue, backup));
        }

        /// <summary>
        /// Delete takes valueName first, with personId as an optional third argument, unlike the
        /// other methods, which put personId first.
        /// </summary>
        public static void Delete(string valueName, string stringValue = null, int? personId = null, int? intValue = null, bool backup = false)
        {
            ActionInvoker<IProfileValueService>.InvokeAction(service => service.Delete(valueName, stringValue, personId, intValue, backup));
        }

        /// <summary>
        /// Maps to the service's GetDisplayModeForTableCache. SetTableDisplayMode writes through
        /// SetDisplayModeForTableCache.
        /// </summary>
        public static TableDisplayMode GetTableDisplayMode(int personId, string valueName)
        {
            return ActionInvoker<IProfileValueService>.InvokeAction(service => service.GetDisplayModeForTableCache(personId, valueName));
        }

        public static void SetTableDisplayMode(int personId, string valueName, TableDisplayMode value)
        {
            ActionInvoker<IProfileValueService>.InvokeAction(service => service.SetDisplayModeForTableCache(personId, valueName, value));
        }
    }
}
