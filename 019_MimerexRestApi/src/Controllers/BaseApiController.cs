using Microsoft.AspNetCore.OData.Routing.Controllers;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// Base of the API's controllers: an OData controller (Created, Updated and the OData
    /// formatters). The module a controller needs is named on it with RequiredModule.
    /// </summary>
    public abstract class BaseApiController : ODataController
    {
    }
}
