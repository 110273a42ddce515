/*
 * Renders the "_NodesTree" partial for a NodesTreeModel built from the request's arguments. Before
 * rendering, each node's icon name is rewritten into a URL of the Object controller's Icon action,
 * and its name is encoded into both name and title.
 */
using System.Collections.Generic;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.ViewModels.AM;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Controllers.AM;

namespace Mimerex.WebApp.Controllers
{
    [AccessAuthorize]
    public class ObjectsTreeController : Infrastructure.Controller
    {
        public ObjectsTreeController() : base("node", AppIds.Admin)
        {
        }

        public ActionResult Index(int? requesterId, int? currentDeviceId, ObjectTreePurpose objectsTreePurpose, string inputTargetId = "", bool checkPermission = false)
        {
            NodesTreeModel model = new NodesTreeModel(requesterId, currentDeviceId, inputTargetId, objectsTreePurpose, checkPermission);

            List<ObjectsTreeViewModel> updatedNodes = new List<ObjectsTreeViewModel>();
            foreach (var nodeModel in model.nodes)
            {
                // The v parameter carries CacheParams.ObjectIcons.Value, so the icon URL changes
                // whenever that value does.
                nodeModel.icon = Url.DefaultAction(nameof(ObjectController.Icon), "Object", new { iconName = nodeModel.icon, v = CacheParams.ObjectIcons.Value });
                // The flag is true only for default templates when the tree is for Templates; the
                // encoded result is used as both the name and the title.
                string nodeName = ObjectsTreeViewModel.EncodeName(nodeModel.name, objectsTreePurpose == ObjectTreePurpose.Templates && nodeModel.isDefaultTemplate);
                nodeModel.name = nodeName;
                nodeModel.title = nodeName;
                updatedNodes.Add(nodeModel);
            }
            model.nodes = updatedNodes;

            return PartialView("_NodesTree", model);
        }
    }
}
