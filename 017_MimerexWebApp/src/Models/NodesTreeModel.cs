/*
 * Builds the object tree model for a node picker or dialog. The full constructor returns early,
 * leaving nodes unset, when AM is not activated. Otherwise it takes the selected node or, failing
 * that, the requester's user node, works out the display settings from the purpose and the current
 * user's roles, and asks the object service for the subtree around that node. The second
 * constructor instead loads the tree roots for the given class ids. Both map the service result
 * into view models.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels.AM;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models
{
    public class NodesTreeModel
    {
        public int Value { get; set; }

        public IEnumerable<ObjectsTreeViewModel> nodes { get; set; }

        public string InputTargetId { get; set; }
        public string DialogName { get; set; }
        public ObjectTreePurpose Purpose { get; set; }
        public bool CheckWritePermission { get; set; }

        private IObjectService nodeService = new ObjectService();

        public NodesTreeModel(int? requesterId, int? selectedNodeId, string inputTargetId, ObjectTreePurpose objectsTreePurpose, bool checkWritePermission)
        {
            InputTargetId = inputTargetId;

            // Only InputTargetId is set before this check, so the model for an inactive AM has
            // Value 0 and a null node list.
            if (!ActivationHelper.IsAmActivated)
            {
                return;
            }
            Value = selectedNodeId.HasValue ? selectedNodeId.Value : 0;

            Purpose = objectsTreePurpose;
            CheckWritePermission = checkWritePermission;

            bool checkRequester = false;
            // The requester's user node replaces the selection only when no node was selected, the
            // requester id is positive, and the purpose is not Templates. For example, a null
            // selection with requester 12 takes that person's user node id.
            if (Value == 0 && requesterId != null && requesterId > 0 && objectsTreePurpose != ObjectTreePurpose.Templates)
            {
                Value = Person.GetUserNodeId((int)requesterId);
                checkRequester = Value > 0;
            }

            var usingNodeRights = tPerson.UsingNodeRights();
            var aa = PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true);
            var displayProperties = new ObjectTreeDisplayProperties(objectsTreePurpose, usingNodeRights, aa);

            // Being an asset administrator or ShowAllObjects widens the second argument, and
            // having any AM role or ShowAllObjects widens the fourth. Value is passed as a
            // one-element list.
            var nodesModelList = nodeService.GetObjectSubtree(PersonPrincipal.CurrentPersonId, aa || displayProperties.ShowAllObjects, usingNodeRights, PersonPrincipal.CurrentPerson.HaveAnyAMRole() || displayProperties.ShowAllObjects,
                null, false, false, [Value],
                displayProperties.ShowHidden, displayProperties.RootIDs, displayProperties.TreeRootName,
                displayProperties.ShowDiscardedAssets, displayProperties.ShowTemplates, displayProperties.ShowAllObjects,
                displayProperties.IncludeTemplatesRoot, checkWritePermission);
            nodes = ObjectsTreeMapper.ToObjectsTreeViewModelList(nodesModelList);
        }

        /// <summary>
        /// Skips the activation check and sets neither Value nor Purpose; only nodes is filled,
        /// from the roots of the listed class ids.
        /// </summary>
        public NodesTreeModel(List<int> rootClass)
        {
            var nodesModelList = nodeService.GetTreeRootByClassIds(PersonPrincipal.CurrentPersonId, rootClass, PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true), tPerson.UsingNodeRights(), PersonPrincipal.CurrentPerson.HaveAnyAMRole());
            nodes = ObjectsTreeMapper.ToObjectsTreeViewModelList(nodesModelList);
        }
    }
}
