/*
 * Returns an attachment only when the current person may read the document with the same id, and
 * null otherwise. The document's link decides access. An act id is checked against the act's read
 * rights. A ticket approval item is followed to its approval and then to its ticket, whose read
 * rights decide. A missing document, or one with neither link, denies access.
 */
using System.Threading.Tasks;
using Mimerex.API.Common;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Rest.Api.Infrastructure;
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Repositories.SD;

namespace Mimerex.Rest.Api.Services.Common.Implementation
{
    public class AttachmentService : BaseService, IAttachmentService
    {
        private readonly IAttachmentRepository attachmentRepository;

        private readonly IDocumentRepository apiDocumentRepository;

        private readonly ITicketApprovalItemRepository ticketApprovalItemRepository;

        private readonly ITicketApprovalRepository ticketApprovalRepository;

        public AttachmentService(IAttachmentRepository attachmentRepository, IDocumentRepository apiDocumentRepository, ITicketApprovalItemRepository ticketApprovalItemRepository, ITicketApprovalRepository ticketApprovalRepository)
        {
            this.attachmentRepository = attachmentRepository;
            this.apiDocumentRepository = apiDocumentRepository;
            this.ticketApprovalItemRepository = ticketApprovalItemRepository;
            this.ticketApprovalRepository = ticketApprovalRepository;
        }

        public async Task<Attachment> GetById(int id)
        {
            // A denied caller gets null, the same result as a missing attachment, and the
            // attachment repository is never queried.
            if (!CanReadAttachment(id))
            {
                return null;
            }
            return await attachmentRepository.GetById(id);
        }

        private bool CanReadAttachment(int id)
        {
            // The attachment id is passed unchanged as the document id.
            var document = apiDocumentRepository.GetById(id);

            if (document == null)
            {
                return false;
            }

            // When both ids are set, the act link takes precedence and the ticket branch is
            // skipped.
            if (document.liDocumentActId != null)
            {
                return Act.CanRead(document.liDocumentActId.Value, PersonPrincipal.CurrentPersonId);
            }
            else if (document.HdTicketApprovalItemId != null)
            {
                var approvalItem = ticketApprovalItemRepository.GetById(document.HdTicketApprovalItemId.Value);
                var approval = ticketApprovalRepository.GetById(approvalItem.liHdTicketApprovalItemHdTicketApprovalId);
                return PersonRights.CanReadTicket(PersonPrincipal.CurrentPersonId, approval.liHdTicketApprovalHdTicketId);
            }

            return false;
        }
    }
}
