/*
 * Model for an object's diary tab: after the base loads the object info, it selects the diary
 * partial view and a diary grid for that object.
 */
using Mimerex.WebApp.Models.Detail;

namespace Mimerex.WebApp.Models.AM.Object.Detail
{
    public class ObjectDetailDiaryTabModel : ObjectDetailBaseTabModel
    {
        public const string TabName = "diary";
        public ObjectDiaryGrid Grid { get; set; }

        public ObjectDetailDiaryTabModel(int objectId) : base(objectId)
        {
            Path = "~/Views/AM/Object/Detail/_Diary.cshtml";
            Grid = new ObjectDiaryGrid(objectId);
        }
    }
}
