using System.Threading.Tasks;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD;
using Mimerex.Rest.Api.Infrastructure;
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Repositories.SD;

namespace Mimerex.Rest.Api.Services.Common.Implementation
{
    public class AttachmentService : BaseService, IAttachmentService
    {
        private readonly IAttachmentRepository attachmentRepository;

        private readonly IDocumentRepository apiDocumentRepository;

        public AttachmentService(IAttachmentRepository attachmentRepository, IDocumentRepository apiDocumentRepository)
        {
            this.attachmentRepository = attachmentRepository;
            this.apiDocumentRepository = apiDocumentRepository;
        }

        public async Task<Attachment> GetById(int id)
        {
            if (!CanReadAttachment(id))
            {
                return null;
            }
            return await attachmentRepository.GetById(id);
        }

        private bool CanReadAttachment(int id)
        {
            var document = apiDocumentRepository.GetById(id);

            if (document == null)
            {
                return false;
            }

            if (document.liDocumentActId != null)
            {
                return Act.CanRead(document.liDocumentActId.Value, PersonPrincipal.CurrentPersonId);
            }
            else if (document.HdTicketApprovalItemId != null)
            {
                return true;
            }

            return false;
        }
    }
}
