/*
 * Chooses how an object's relations tab renders: as a grid in Relations mode, or as a link diagram
 * when health data is supplied.
 */
using Mimerex.WebApp.Models.AM.Health;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models.AM.Object.Detail
{
    public class ObjectDetailRelationsTabModel : ObjectDetailBaseTabModel
    {
        public const string TabName = "relations";
        public ObjectRelationsGrid Grid { get; set; }
        public ObjectLinkDiagramModel LinkDiagram { get; set; }

        /// <summary>
        /// Runs after the two-argument constructor, so this Path replaces any Path set there, while
        /// a Grid built there is kept.
        /// </summary>
        public ObjectDetailRelationsTabModel(int objectId, DetailTabMode tabMode, ObjectHealthModel objectHealthModel) : this(objectId, tabMode)
        {
            Path = "~/Views/AM/Object/Detail/_RelationsMap.cshtml";
            LinkDiagram = new ObjectLinkDiagramModel(objectId, ObjectLinkDiagramModel.MapViewType.General, objectHealthModel);
        }

        public ObjectDetailRelationsTabModel(int objectId, DetailTabMode tabMode) : base(objectId)
        {
            if (tabMode == DetailTabMode.None)
            {
                // None means no explicit choice, so the user's stored view format is cast to a
                // mode instead; a stored Relations value leads to the grid below.
                tabMode = (DetailTabMode)CurrentUserSettings.ObjectRelationTabViewFormat.Value;
            }

            if (tabMode == DetailTabMode.Relations)
            {
                Path = "~/Views/AM/Object/Detail/_Relations.cshtml";
                Grid = new ObjectRelationsGrid(objectId);
            }
        }
    }
}
