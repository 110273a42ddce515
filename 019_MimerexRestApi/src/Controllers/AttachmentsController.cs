using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Services.Common.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Formatter;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// One attachment (of an act, approval, article or news), if the caller may read its owner.
    /// </summary>
    [RequiredModule(RequiredModuleAttribute.ModulesCombination.SDEnterpriseApiOrTAOrOA)]
    public class AttachmentsController : BaseApiController
    {
        private readonly IAttachmentService attachmentService;

        public AttachmentsController(IAttachmentService attachmentService)
        {
            this.attachmentService = attachmentService;
        }

        public async Task<IActionResult> Get([FromODataUri] int key)
        {
            var attachment = await attachmentService.GetById(key);
            if (attachment == null)
            {
                throw new NotFoundException($"Attachment {key} not found");
            }
            return Ok(attachment);
        }
    }
}
