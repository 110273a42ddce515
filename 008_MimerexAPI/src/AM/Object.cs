/*
 * Groups entry points for asset objects: reading objects and their tree paths, creating, copying,
 * moving, deleting and replacing them, asking whether an object is a computer or stored in a
 * warehouse, and exporting or importing objects as XML. Each member builds a lambda over its own
 * arguments and hands it to the matching service type, returning whatever the service returns.
 * ValidateImport and Import take the same arguments and both yield an ImportViewModel, the report
 * that validation and import produce.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.XmlExport;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;

namespace Mimerex.API.AM
{
    /// <summary>
    /// Static facade over the asset-object services (IObjectService, IObjectAsyncService,
    /// IObjectRulesService, IXmlExportImportObjectsService). Every member forwards its arguments
    /// through ActionInvoker, so all checks on ids and persons rest with the services.
    /// </summary>
    public partial class Object
    {
        /// <summary>
        /// The person id travels with the object id, so whether that person may read the object is
        /// for the service to settle.
        /// </summary>
        public static tblNode GetById(int personId, int objectId)
        {
            return ActionInvoker<IObjectService>.InvokeAction(service => service.GetById(personId, objectId));
        }

        public static tblNode GetSpecialObject(ObjectClass.Code objectClassCode)
        {
            return ActionInvoker<IObjectService>.InvokeAction(service => service.GetSpecial(objectClassCode));
        }

        public static IEnumerable<int> GetNodePath(int personId, int objectId)
        {
            return ActionInvoker<IObjectService>.InvokeAction(service => service.GetNodePath(personId, objectId));
        }

        /// <summary>
        /// A null excludeGeneratingPropertyKindIds, the default, reaches the service as null.
        /// </summary>
        public static int Create(int personId, int templateObjectId, int? parentObjectId, IEnumerable<int> excludeGeneratingPropertyKindIds = null)
        {
            return ActionInvoker<IObjectService>.InvokeAction(service => service.Create(personId, templateObjectId, parentObjectId, excludeGeneratingPropertyKindIds));
        }

        /// <summary>
        /// The service's task is returned without being awaited, so its exceptions and cancellation
        /// surface only when the caller awaits it; the result is a sequence of ids rather than one.
        /// </summary>
        public static Task<IEnumerable<int>> CreateAsync(ObjectCreationModel model, CancellationToken cancellationToken = default)
        {
            return ActionInvoker<IObjectAsyncService>.InvokeActionAsync(service => service.CreateAsync(model, cancellationToken));
        }

        public static int Copy(int personId, int templateObjectId, int parentObjectId)
        {
            return ActionInvoker<IObjectService>.InvokeAction(service => service.Copy(personId, templateObjectId, parentObjectId));
        }

        public static void Move(int objectId, int destinationObjectId, bool forceCheck = false)
        {
            // The single id goes into a one-element collection expression so the service's move
            // over several objects handles it.
            ActionInvoker<IObjectService>.InvokeAction(service => service.Move([objectId], destinationObjectId, forceCheck));
        }

        /// <summary>
        /// Objects go to the recycle bin; those already there, and templates, are deleted.
        /// </summary>
        public static void Delete(IEnumerable<int> objectIds, bool forceCheck = false)
        {
            ActionInvoker<IObjectService>.InvokeAction(service => service.Remove(objectIds, forceCheck));
        }

        public static bool Replace(IEnumerable<int> toReplaceIds, int replaceWithId, int? moveOriginToId, int personId)
        {
            return ActionInvoker<IObjectService>.InvokeAction(service => service.Replace(toReplaceIds, replaceWithId, moveOriginToId, personId));
        }

        public static bool IsComputer(int objectId)
        {
            return ActionInvoker<IObjectService>.InvokeAction(service => service.IsComputer(objectId));
        }

        public static bool IsInWarehouse(int objectId)
        {
            return ActionInvoker<IObjectService>.InvokeAction(service => service.IsInWarehouse(objectId));
        }

        public static IEnumerable<int> FilterDescendantsOf(IEnumerable<int> objectIds, int parentClassId)
        {
            return ActionInvoker<IObjectService>.InvokeAction(service => service.FilterDescendantsOf(objectIds, parentClassId));
        }

        /// <summary>
        /// The ids arrive as one string and pass on untouched; its format is whatever the rules
        /// service parses.
        /// </summary>
        public static bool IsObjectUsedInRule(string objectIds)
        {
            return ActionInvoker<IObjectRulesService>.InvokeAction(service => service.IsObjectUsedInRule(objectIds));
        }

        public static MemoryStream Export(List<int> objectIds, bool includeSubtree)
        {
            // includeSubtree passes through to the service, which hands back the export in a
            // MemoryStream.
            return ActionInvoker<IXmlExportImportObjectsService>.InvokeAction(service => service.Export(objectIds, includeSubtree));
        }

        public static ImportViewModel ValidateImport(ExportRootXmlModel data, int? parentId, bool isTemplates)
        {
            // ValidateImport and Import take identical arguments, so the same parsed
            // ExportRootXmlModel can go through both.
            return ActionInvoker<IXmlExportImportObjectsService>.InvokeAction(service => service.ValidateImport(data, parentId, isTemplates));
        }

        public static ImportViewModel Import(ExportRootXmlModel data, int? parentId, bool isTemplates)
        {
            return ActionInvoker<IXmlExportImportObjectsService>.InvokeAction(service => service.Import(data, parentId, isTemplates));
        }
    }
}
