/*
 * Loads one node by id through ObjectService for a details view, and defines a small navigation
 * entry type that holds a node's id, name and read right.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;

namespace Mimerex.WebApp.Models
{
    public class ObjectDetailsModel
    {
        public Node Node { get; set; }
        /// <summary>
        /// Field initializers run before constructor bodies, so the service exists when the id
        /// constructor uses it; the parameterless constructor leaves Node null.
        /// </summary>
        private IObjectService objectService = new ObjectService();
        public ObjectDetailsModel()
        {
        }

        public ObjectDetailsModel(int id)
        {
            Node = objectService.GetByIdOrNotExists(id);
        }

        public class ObjectNavigation
        {
            public int NodeId { get; set; }
            public string NodeName { get; set; }
            public bool RightToRead { get; set; }

            public ObjectNavigation()
            {

            }
            public ObjectNavigation(int nodeId, string nodeName, bool rightToRead)
            {
                this.NodeId = nodeId;
                this.NodeName = nodeName;
                this.RightToRead = rightToRead;
            }
        }
    }
}
