using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Mimerex.RestApi.Services.Common.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Formatter;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// One attachment (of an act, approval, article or news), if the caller may read its owner;
    /// receivedMessage stores the mail message sent as the body, for a ticket to be made from it.
    /// </summary>
    [RequiredModule(RequiredModuleAttribute.ModulesCombination.SDEnterpriseApiOrTAOrOA)]
    public class AttachmentsController : BaseApiController
    {
        private readonly IAttachmentService attachmentService;
        private readonly IReceivedMessageRepository receivedMessageRepository;

        public AttachmentsController(IAttachmentService attachmentService, IReceivedMessageRepository receivedMessageRepository)
        {
            this.attachmentService = attachmentService;
            this.receivedMessageRepository = receivedMessageRepository;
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

        [HttpGet("v1/attachments/receivedMessage")]
        public async Task<ReceivedMessageResponse> ReceivedMessage(CancellationToken cancellationToken)
        {
            return new ReceivedMessageResponse { Id = await receivedMessageRepository.InsertAsync(Request.Body, DateTime.UtcNow, cancellationToken) };
        }
    }
}
