/*
 * Static wrappers around ISoftwareProfileService, each passing its arguments unchanged through
 * ActionInvoker<ISoftwareProfileService>.InvokeAction. They load a software profile by id, read
 * per-object profile exceptions, set the profile, allow-all flag and exceptions for a set of
 * objects, and check whether any computer uses a software profile.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using System.Collections.Generic;

namespace Mimerex.API.AM
{
    public static class SoftwareProfile
    {
        public static tSwProfile GetById(int id)
        {
            return ActionInvoker<ISoftwareProfileService>.InvokeAction(Service => Service.GetById(id));
        }

        public static IEnumerable<ObjectSoftwareProfileException> GetObjectsExceptions(IEnumerable<int> objectIds)
        {
            return ActionInvoker<ISoftwareProfileService>.InvokeAction(Service => Service.GetObjectsExceptions(objectIds));
        }
        /// <summary>
        /// Set returns nothing, so the lambda is passed only for its effect on the given objects.
        /// </summary>
        public static void Set(IEnumerable<int> objectIds, bool allowAllSoftware, int? profileId, IEnumerable<SoftwareProfileException> exceptions)
        {
            ActionInvoker<ISoftwareProfileService>.InvokeAction(Service => Service.Set(objectIds, allowAllSoftware, profileId, exceptions));
        }
        public static bool IsSwProfileUsedOnAnyComputer()
        {
            return ActionInvoker<ISoftwareProfileService>.InvokeAction(Service => Service.IsSwProfileUsedOnAnyComputer());
        }
    }
}
