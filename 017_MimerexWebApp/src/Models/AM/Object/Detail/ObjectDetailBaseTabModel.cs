/*
 * Base for the object tab models. The constructor fetches the object's ObjectInfo once, before any
 * derived constructor body runs, so subclasses can rely on Info being loaded.
 */
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;

namespace Mimerex.WebApp.Models.AM.Object.Detail
{
    public class ObjectDetailBaseTabModel : DetailBaseTabDetailModel
    {
        private readonly IObjectService objectService = new ObjectService();

        public ObjectInfo Info { get; set; }

        public ObjectDetailBaseTabModel(int objectId)
        {
            Info = this.objectService.GetObjectDetailInfo(objectId);
        }
    }
}
