/*
 * Object detail content model whose LoadTabDetail ignores the object and returns a new, empty base
 * tab detail.
 */
using Mimerex.WebApp.Models.Detail;

namespace Mimerex.WebApp.Models.AM.Object.Detail
{
    public class ObjectDetailContentModel : DetailBaseContentModel
    {
        public DetailTabMode TabMode { get; set; }

        public override DetailBaseTabDetailModel LoadTabDetail()
        {
            return new DetailBaseTabDetailModel();
        }
    }
}
