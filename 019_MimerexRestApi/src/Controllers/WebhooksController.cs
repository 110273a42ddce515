using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Services.AM.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// The webhooks' own routes, outside the OData model: the values their forms suggest.
    /// </summary>
    [RequiredModule(RequiredModuleAttribute.ModulesCombination.SDOrAMEnterpriseApiOrSnmp)]
    public class WebhooksController : BaseApiController
    {
        private readonly IPropertyService propertyService;

        public WebhooksController(IPropertyService propertyService)
        {
            this.propertyService = propertyService;
        }

        /// <summary>
        /// Every object property kind (id, name, kind code, data type), as a plain JSON array.
        /// </summary>
        [HttpGet("webhooks/suggestallobjectproperties")]
        public IEnumerable<PropertyKind> SuggestAllObjectProperties()
        {
            return propertyService.GetAll();
        }
    }
}
