using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Services.SD.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Formatter;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// One act (an entry of a ticket's log), read through its ticket as the act service reads it.
    /// </summary>
    [RequiredModule(RequiredModuleAttribute.ModulesCombination.SDEnterpriseApiOrTAOrOA)]
    public class ActsController : BaseApiController
    {
        private readonly IActService actService;

        public ActsController(IActService actService)
        {
            this.actService = actService;
        }

        public async Task<IActionResult> Get([FromODataUri] int key)
        {
            var act = await actService.GetById(key);
            if (act == null)
            {
                throw new NotFoundException($"Act {key} not found");
            }
            return Ok(act);
        }
    }
}
