/*
 * Model for an object's child-objects tab: sets the child-objects partial view and a grid built
 * for the same object id the base used to load Info.
 */
using Mimerex.WebApp.Models.Objects;

namespace Mimerex.WebApp.Models.AM.Object.Detail
{
    public class ObjectDetailChildObjectsTabModel : ObjectDetailBaseTabModel
    {
        public const string TabName = "childObjects";
        public ChildObjectsGrid Grid { get; set; }

        public ObjectDetailChildObjectsTabModel(int objectId) : base(objectId)
        {
            Path = "~/Views/AM/Object/Detail/_ChildObjects.cshtml";
            Grid = new ChildObjectsGrid(objectId);
        }
    }
}
