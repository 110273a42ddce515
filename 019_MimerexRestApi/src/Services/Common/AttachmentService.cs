/*
 * Returns an attachment only after checking that the current person may read the document record
 * that shares its id. GetById first calls the synchronous CanReadAttachment. That method finds the
 * document's owner (an act, a ticket approval item, a knowledge article or a news item) and runs
 * the matching rights check. The attachment repository is queried only if that check passes or if
 * no owner is linked. Denials and missing documents leave as exceptions rather than as return
 * values.
 */
using System.Threading.Tasks;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.SD;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.SD;
using Mimerex.RestApi.Services.Common;
using Mimerex.RestApi.Services.SD;
using Mimerex.RestApi.Services.SD.Interfaces;
using Mimerex.RestApi.Services.Common.Interfaces;
using Mimerex.RestApi.Repositories.SD.Interfaces;

namespace Mimerex.RestApi.Services.Common
{
    public class AttachmentService : BaseService, IAttachmentService
    {
        private readonly IAttachmentRepository attachmentRepository;
        private readonly IDocumentRepository apiDocumentRepository;
        private readonly IKnowledgeBaseService knowledgeBaseService;
        private readonly INewsService newsService;
        private readonly ITicketApprovalItemRepository ticketApprovalItemRepository;
        private readonly ITicketApprovalRepository ticketApprovalRepository;

        public AttachmentService(
            IAttachmentRepository attachmentRepository,
            IDocumentRepository apiDocumentRepository,
            IKnowledgeBaseService knowledgeBaseService,
            INewsService newsService,
            ITicketApprovalItemRepository ticketApprovalItemRepository,
            ITicketApprovalRepository ticketApprovalRepository)
        {
            this.attachmentRepository = attachmentRepository;
            this.apiDocumentRepository = apiDocumentRepository;
            this.knowledgeBaseService = knowledgeBaseService;
            this.newsService = newsService;
            this.ticketApprovalItemRepository = ticketApprovalItemRepository;
            this.ticketApprovalRepository = ticketApprovalRepository;
        }

        /// <summary>
        /// The result is null only when the document has no owner link. A missing document or a
        /// denied check throws from CanReadAttachment before the repository is called.
        /// </summary>
        public async Task<Attachment> GetById(int id)
        {
            if (!CanReadAttachment(id))
            {
                return null;
            }

            var attachment = await attachmentRepository.GetById(id);
            return attachment;
        }

        /// <summary>
        /// Treats the attachment id as the document id. The first non-null link, in the order act,
        /// approval item, article, news, decides alone: it either returns true or throws
        /// ForbiddenException. Example: a document with both an act id and a news id is judged by
        /// act rights only, even if news access would be denied.
        /// </summary>
        private bool CanReadAttachment(int id)
        {
            var apiDocument = apiDocumentRepository.GetById(id);

            if (apiDocument == null)
            {
                throw new NotFoundException();
            }

            if (apiDocument.liDocumentActId != null)
            {
                if (Act.CanRead((int)apiDocument.liDocumentActId, PersonPrincipal.CurrentPersonId))
                {
                    return true;
                }

                throw new ForbiddenException();
            }

            // Documents on approval items are readable by those who may read the approval's ticket.
            if (apiDocument.HdTicketApprovalItemId != null)
            {
                var approvalItem = ticketApprovalItemRepository.GetById((int)apiDocument.HdTicketApprovalItemId);
                var approval = ticketApprovalRepository.GetById(approvalItem.liHdTicketApprovalItemHdTicketApprovalId);
                if (PersonRights.CanReadTicket(PersonPrincipal.CurrentPersonId, approval.liHdTicketApprovalHdTicketId))
                {
                    return true;
                }

                throw new ForbiddenException();
            }

            if (apiDocument.liDocumentArticleId != null)
            {
                if (knowledgeBaseService.CanReadKnowledge((int)apiDocument.liDocumentArticleId, PersonPrincipal.CurrentPersonId))
                {
                    return true;
                }

                throw new ForbiddenException();
            }

            if (apiDocument.NewsId != null)
            {
                if (newsService.HaveNewsAccess((int)apiDocument.NewsId, PersonPrincipal.CurrentPersonId))
                {
                    return true;
                }

                throw new ForbiddenException();
            }

            // Having no owner link is not treated as an error; GetById turns this false into a
            // null result.
            return false;
        }
    }
}
