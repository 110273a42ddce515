/*
 * Gathers the inputs for moving objects under a destination. The constructor settles the
 * destination id and keeps the ids. For a single object it also keeps that object's localized
 * class name and name, then MapToViewModel passes the result to a mapper extension. Field
 * initializers run for either constructor, so even the parameterless one resolves IObjectsService
 * from the container.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels.AM;
using Newtonsoft.Json;
using Mimerex.WebApp.Mappers.AM;

namespace Mimerex.WebApp.Models.Objects
{
    public class MoveObjectModel
    {
        public IEnumerable<int> Ids { get; set; }

        public string ClassName { get; set; }
        public string ObjectName { get; set; }
        public int DestId { get; set; }

        private readonly IObjectService nodeService = new ObjectService();
        private readonly IObjectsService objectsService = DIContainerAccessor.Get<IObjectsService>();

        public MoveObjectModel()
        {
        }

        public MoveObjectModel(IEnumerable<int> nodeIds, int? destinationId, bool templates)
        {
            // A null destination becomes -1. With templates set, 0 or -1 is replaced by the first
            // object id of class 3. If there is none, FirstOrDefault gives 0.
            int destId = destinationId ?? -1;

            if ((destId == 0 || destId == -1) && templates)
            {
                destId = objectsService.GetObjectIdsByClassIds([3]).FirstOrDefault();
            }

            if (nodeIds.Any())
            {
                Ids = nodeIds;
                // DestId is only assigned when ids are present, so an empty input leaves it 0
                // whatever destination was resolved.
                DestId = destId;

                if (Ids.Count() == 1)
                {
                    var node = nodeService.GetByIdOrNotExists(Ids.FirstOrDefault());
                    ClassName = node.LocalizedClassName;
                    ObjectName = node.txtName;
                }
            }
            else
            {
                // An empty input still gives a non-null, empty Ids.
                Ids = [];
            }
        }

        public MoveObjectViewModel MapToViewModel() => this.ToMoveObjectViewModel();
    }
}
