/*
 * Static facade over IObjectTypeService. Every method forwards its arguments unchanged through
 * ActionInvoker and returns whatever the service returns, so nothing is checked or cached at this
 * level.
 */
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.AM
{
    public static class ObjectType
    {
        public static int? GetDefaultTemplateId(int objectTypeId)
        {
            return ActionInvoker<IObjectTypeService>.InvokeAction(service => service.GetDefaultTemplateId(objectTypeId));
        }

        public static void Edit(int id, string name, int? iconId, string objectNameTemplate)
        {
            ActionInvoker<IObjectTypeService>.InvokeAction(service => service.Edit(id, name, iconId, objectNameTemplate));
        }

        public static void RecalcObjectName_Type(int objectTemplateId)
        {
            ActionInvoker<IObjectTypeService>.InvokeAction(service => service.RecalcObjectName_Type(objectTemplateId));
        }

        /// <summary>
        /// All three device attributes go to the service together, and the plain int result has no
        /// null case, unlike GetDefaultTemplateId.
        /// </summary>
        public static int GetDeviceTypeId(string hostname, string model, int chassisTypesId)
        {
            return ActionInvoker<IObjectTypeService>.InvokeAction(service => service.GetDeviceTypeId(hostname, model, chassisTypesId));
        }
    }
}
