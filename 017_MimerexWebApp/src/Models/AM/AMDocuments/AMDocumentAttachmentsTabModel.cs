/*
 * Builds the attachments tab of a document detail. It fetches the document's saved attachments
 * through the document service and maps each API record to the web app's document type. It also
 * records whether the current person may change the document, so the partial view at Path can show
 * or hide editing.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Mappers.Common;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common;

namespace Mimerex.WebApp.Models.AM.AMDocuments
{
    public class AMDocumentAttachmentsTabModel : DetailBaseTabDetailModel
    {
        public AMDocumentDetailInfoModel AMDocumentDetail { get; set; }

        public IEnumerable<tDocument> SavedAttachments { get; set; }
        public AttachmentsModel Attachments { get; set; }
        public bool CanModifyDocument { get; set; }

        public const string TabName = "attachments";
        public AMDocumentAttachmentsTabModel(AMDocumentDetailInfoModel model, IAMDocumentService documentService)
        {
            Path = "~/Views/AM/Document/Detail/_Attachments.cshtml";
            AMDocumentDetail = model;

            // Select is deferred, so DocumentMapper runs each time SavedAttachments is enumerated,
            // not during construction.
            SavedAttachments = documentService.GetAttachmentsById(model.Document.id).Select((API.Common.Model.Database.tDocument d) =>
            {
                return DocumentMapper.ToWaTDocument(d);
            });

            Attachments = new AttachmentsModel();
            CanModifyDocument = documentService.CanModify(model.Document.id, PersonPrincipal.CurrentPersonId);
        }
    }
}
