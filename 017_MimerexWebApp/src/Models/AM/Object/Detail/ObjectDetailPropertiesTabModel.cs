/*
 * Model for an object's properties tab: selects the properties partial view and a properties grid
 * for the object. IsCommentForRecipientUsed is not set here and stays false until it is assigned.
 */
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Models.AM.Object.Detail
{
    public class ObjectDetailPropertiesTabModel : ObjectDetailBaseTabModel
    {
        public const string TabName = "property";
        public bool IsCommentForRecipientUsed { get; set; }
        public PropertiesGrid Grid { get; set; }

        public ObjectDetailPropertiesTabModel(int objectId) : base(objectId)
        {
            Path = "~/Views/AM/Object/Detail/_Properties.cshtml";
            Grid = new PropertiesGrid(objectId);
        }
    }
}
