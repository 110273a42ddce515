/*
 * Adds files and links to an object and removes its attachments. Each public method first checks
 * that the current person has WriteAndModify right on the object and, if not, returns without
 * doing anything or throwing. Uploaded files are inserted through the injected document
 * repository, then linked to the object in one object-repository call. A link is stored as a
 * document whose name and Url are both the given URL. Removal reads the attachment info and splits
 * the ids into AM documents to unlink from this object and plain documents to remove.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.AM;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;

namespace Mimerex.WebApp.Service.AM
{
    public class ObjectAttachmentService : IObjectAttachmentService
    {
        public IObjectRepository objectRepository = new ObjectRepository();
        public IAMDocumentRepository amDocumentRepository = new AMDocumentRepository();
        /// <summary>
        /// Supplied through the constructor, unlike the two public repositories, which are created
        /// with the instance.
        /// </summary>
        private readonly IDocumentRepository documentRepository;

        public ObjectAttachmentService(IDocumentRepository documentRepository)
        {
            this.documentRepository = documentRepository;
        }

        public void AddFiles(int id, IEnumerable<IAttachment> files)
        {
            // A denied call returns normally, so the caller cannot tell it apart from a completed
            // one.
            if (!ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, id, Mimerex.API.AM.Model.ObjectRight.Right.WriteAndModify))
            {
                return;
            }
            List<int> attachmentIds = new List<int>();

            foreach (var file in files)
            {
                // One insert per file, with the ids kept in file order for the single link call
                // below.
                attachmentIds.Add(this.documentRepository.Insert(file, PersonPrincipal.CurrentPersonId));

            }

            this.objectRepository.LinkAttachments(id, attachmentIds);

        }

        public void AddLink(int id, string url)
        {
            if (!ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, id, Mimerex.API.AM.Model.ObjectRight.Right.WriteAndModify))
            {
                return;
            }
            // A null or empty URL inserts nothing and raises no error.
            if (!string.IsNullOrEmpty(url))
            {
                this.documentRepository.Insert(new API.Common.Model.Database.tDocument()
                {
                    sDocument = url,
                    NodeId = id,
                    Created = System.DateTime.UtcNow,
                    CreatedByPersonId = PersonPrincipal.CurrentPersonId,
                    Url = url,
                    EmbededImage = false
                });
            }
        }

        public void RemoveAttachment(int objectId, IEnumerable<int> attachmentIds)
        {
            if (!ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, objectId, Mimerex.API.AM.Model.ObjectRight.Right.WriteAndModify))
            {
                return;
            }
            var documents = this.objectRepository.GetAttachmentInfo(attachmentIds);
            var ids = new List<int>();
            var amDocumentsIds = new List<int>();
            // Rows with an AMDocumentId are gathered once each for unlinking and all skip the
            // node check, a repeated AMDocumentId too.
            foreach (var document in documents)
            {
                if (document.AMDocumentId.HasValue)
                {
                    if (!amDocumentsIds.Contains(document.AMDocumentId.Value))
                    {
                        amDocumentsIds.Add(document.AMDocumentId.Value);
                    }                    
                    continue;
                }
                // Rows with neither an AMDocumentId nor a NodeId are neither unlinked nor removed.
                // For example, the rows (doc 1, AM 10), (doc 2, AM 10), (doc 3, node 5) and (doc
                // 4, no ids) give amDocumentsIds {10} and ids {3}.
                if (document.NodeId.HasValue)
                {
                    if (!ids.Contains(document.iDocumentId))
                    {
                        ids.Add(document.iDocumentId);
                    }
                }
            }
            // Each repository call is skipped when its list is empty; AM documents are unlinked
            // only from this objectId.
            if (amDocumentsIds.Any())
            {
                this.amDocumentRepository.RemoveObjectLinks(amDocumentsIds, new List<int>() { objectId }, PersonPrincipal.CurrentPersonId);
            }
            if (ids.Any())
            {
                this.documentRepository.Remove(ids);
            }
        }
    }
}
