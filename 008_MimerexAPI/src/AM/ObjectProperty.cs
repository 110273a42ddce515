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

        /// <summary>
        /// Adds the property to the object's class (inheritable or not) and writes its value, as
        /// the current person.
        /// </summary>
        public static void Add(int objectId, int kindId, object value, bool inheritable)
        {
            ActionInvoker<IObjectPropertyService>.InvokeAction(service => service.Add(objectId, kindId, value, inheritable));
        }

        /// <summary>
        /// Writes the value to the property on the objects the person may modify it on; with
        /// <paramref name="updateOnlyIfExists"/> only on the objects that have the property.
        /// </summary>
        public static PropertyBulkUpdateResult BulkUpdate(int personId, IEnumerable<int> objectIds, int kindId, object value, bool raiseError = false, bool updateOnlyIfExists = false)
        {
            return ActionInvoker<IObjectPropertyService>.InvokeAction(service => service.BulkUpdate(personId, objectIds, kindId, value, raiseError, updateOnlyIfExists));
        }

        /// <summary>
        /// The values of the property's value list (its own kind's or, when set, the value kind's)
        /// that contain the property's sample text.
        /// </summary>
        public static IEnumerable<tblKindValue> GetPosibleValues(Property prop)
        {
            return ActionInvoker<IObjectPropertyService>.InvokeAction(service => service.GetPossibleValues(prop));
        }

        /// <summary>
        /// Whether the person's roles grant <paramref name="right"/> on the property of the object
        /// (KindRight).
        /// </summary>
        public static bool HasObjectPropertyRight(int objectId, int kindId, int personId, PropertyRight.Right right)
        {
            return ActionInvoker<IObjectPropertyService>.InvokeAction(service => service.HasObjectPropertyRight(objectId, kindId, personId, right));
        }

    }
}
