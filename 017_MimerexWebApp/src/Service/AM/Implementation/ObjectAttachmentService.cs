/*
 * Adds and removes attachments on an object for the current person. Each operation first checks
 * the ModifyData right and returns silently when it is missing. Files are inserted as documents
 * and then linked to the object, and links are stored as documents carrying the object's node id.
 * Removal splits the selected attachments into AM documents, which are only unlinked from this
 * object, and plain object attachments, which are removed.
 */
using Mimerex.API.AM;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Implementation;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Mimerex.WebApp.Service.AM.Implementation
{

    public class ObjectAttachmentService : IObjectAttachmentService
    {
        private readonly API.Common.Repository.IDocumentRepository documentRepository;
        public IObjectRepository objectRepository = new ObjectRepository();
        public IAMDocumentRepository amDocumentRepository = new AMDocumentRepository();

        public ObjectAttachmentService(API.Common.Repository.IDocumentRepository documentRepository)
        {
            this.documentRepository = documentRepository;
        }

        public void AddFiles(int id, IEnumerable<IAttachment> files)
        {
            if (!ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, id, API.AM.Model.ObjectRight.Right.ModifyData))
                return;

            var docIds = new List<int>();
            foreach (IAttachment file in files)
            {
                // Every file is inserted first, and all the resulting ids are linked in one call
                // afterwards.
                docIds.Add(documentRepository.Insert(file, PersonPrincipal.CurrentPersonId));
            }

            objectRepository.LinkAttachments(id, docIds);
        }

        public void AddLink(int id, string url)
        {
            if (!ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, id, API.AM.Model.ObjectRight.Right.ModifyData))
                return;

            // A null or empty url adds nothing. Otherwise the url serves as both the document name
            // and its Url, and the object is tied through NodeId instead of a separate link call.
            if (!string.IsNullOrEmpty(url))
            {
                tDocument doc = new tDocument()
                {
                    sDocument = url,
                    NodeId = id,
                    Created = DateTime.UtcNow,
                    CreatedByPersonId = PersonPrincipal.CurrentPersonId,
                    Url = url,
                    EmbededImage = false
                };
                documentRepository.Insert(doc);
            }
        }

        public void RemoveAttachment(int objectId, IEnumerable<int> attachmentIds)
        {
            if (!ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, objectId, API.AM.Model.ObjectRight.Right.ModifyData))
                return;

            var attachments = objectRepository.GetAttachmentInfo(attachmentIds);
            List<int> amDocIds = new List<int>();
            List<int> docIds = new List<int>();
            foreach (var attachment in attachments)
            {
                // AMDocument
                if (attachment.AMDocumentId.HasValue)
                {
                    // The first row for each AMDocument only unlinks that document from this
                    // object. Every row of an AMDocument, a repeated one too, skips the
                    // object-attachment step.
                    if (!amDocIds.Contains(attachment.AMDocumentId.Value))
                    {
                        amDocIds.Add(attachment.AMDocumentId.Value);
                    }
                    continue;
                }

                //Object Attachment
                if (attachment.NodeId.HasValue && !docIds.Contains(attachment.iDocumentId))
                {
                    docIds.Add(attachment.iDocumentId);
                }
            }

            // AMDokumenty - Delete files
            if (amDocIds.Any())
            {
                // Unlinks the AM documents from this one object only, passing the current person's
                // id.
                amDocumentRepository.RemoveObjectLinks(amDocIds, new List<int>() { objectId }, PersonPrincipal.CurrentPersonId);

            }

            // Object Attachments
            if (docIds.Any())
            {
                documentRepository.Remove(docIds);
            }
        }
    }
}
