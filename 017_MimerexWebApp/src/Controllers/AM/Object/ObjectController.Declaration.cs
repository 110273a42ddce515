using Controller = Mimerex.WebApp.Infrastructure.Controller;

namespace Mimerex.WebApp.Controllers.AM.Object
{
    public partial class ObjectController : Controller
    {
    }
}
