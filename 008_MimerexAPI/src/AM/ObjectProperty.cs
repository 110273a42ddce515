using System.Collections.Generic;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;

namespace Mimerex.API.AM
{
    /// <summary>
    /// Static facade over IObjectPropertyService. Every member forwards its arguments unchanged
    /// through ActionInvoker.
    /// </summary>
    public static partial class ObjectProperty
    {
        public static tblKind GetDefinition(tblKind.KindCode kindCode)
        {
            return ActionInvoker<IObjectPropertyService>.InvokeAction(service => service.GetDefinition(kindCode));
        }

        public static void Update(int objectId, tblKind.KindCode kindCode, object value, bool saveHistory = true, bool saveAuditTrail = false)
        {
            ActionInvoker<IObjectPropertyService>.InvokeAction(service => service.UpdateValue(objectId, kindCode, value, saveHistory, saveAuditTrail));
        }

        public static bool TemplateContains(int classId, tblKind.KindCode kindCode)
        {
            return ActionInvoker<IObjectPropertyService>.InvokeAction(service => service.TemplateContains(classId, kindCode));
        }

        public static IEnumerable<tblKindValue> GetValueList(int kindId, int kindCode)
        {
            return ActionInvoker<IObjectPropertyService>.InvokeAction(service => service.GetValueList(kindId, kindCode));
        }

        public static IEnumerable<tblKind> GetTemplateProperties(int classId)
        {
            return ActionInvoker<IObjectPropertyService>.InvokeAction(service => service.GetTemplateProperties(classId));
        }

        /// <summary>
        /// The responsible persons of the objects now, to be compared after a change by
        /// <see cref="CheckForAssignedAndReturnedAsset"/>.
        /// </summary>
        public static IEnumerable<ResponsibleUserModel> GetOldResponsibleUsers(IEnumerable<int> objectIds)
        {
            return ActionInvoker<IObjectPropertyService>.InvokeAction(service => service.GetResponsibleUsers(objectIds));
        }

        public static void CheckForAssignedAndReturnedAsset(IEnumerable<ResponsibleUserModel> previousUsers, int personId)
        {
            ActionInvoker<IObjectPropertyService>.InvokeAction(service => service.CheckForAssignedAndReturnedAsset(previousUsers, personId));
        }
    }
}
