/*
 * Form models that attach items to an asset document identified by Id. The object model links the
 * ids in Objects through AMDocument.LinkObjects. The link model stores a URL as a new document row
 * through the repository. The file model forwards uploaded attachments to
 * AMDocument.AddFilesToDocument. Each Execute does nothing when its input is empty.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models.AM.AMDocuments
{
    public class AMDocumentAddObjectModel
    {
        public int Id { get; set; }
        public string Objects { get; set; }

        public AMDocumentAddObjectModel() { }

        public AMDocumentAddObjectModel(int id)
        {
            Id = id;
        }

        internal void Execute(IDocumentRepository documentRepository, IObjectPropertyRepository objectPropertyRepository)
        {
            if (!string.IsNullOrEmpty(Objects))
            {
                API.AM.AMDocument.LinkObjects(Id, Objects.ToIntList());
            }
        }
    }

    public class AMDocumentAddLinkAttachmentModel
    {
        public int Id { get; set; }
        public string URL { get; set; }

        public AMDocumentAddLinkAttachmentModel() { }

        public AMDocumentAddLinkAttachmentModel(int id)
        {
            Id = id;
        }

        internal void Execute(IDocumentRepository documentRepository)
        {
            if (!string.IsNullOrEmpty(URL))
            {
                // The URL fills both sDocument and Url, AMDocumentId ties the row to this
                // document, and EmbededImage is false.
                API.Common.Model.Database.tDocument att = new();
                att.sDocument = URL;
                att.AMDocumentId = this.Id;
                att.Url = URL;
                att.EmbededImage = false;
                documentRepository.Insert(att);
            }
        }
    }

    public class AMDocumentAddFileAttachmentModel
    {
        public AMDocumentAddFileAttachmentModel() { }

        public static void Execute(int id, IEnumerable<API.Common.Model.IAttachment> attachments, IDocumentRepository documentRepository, IObjectPropertyRepository objectPropertyRepository)
        {
            // attachments must not be null, because Any() throws on null; an empty sequence adds
            // nothing.
            if (attachments.Any()) 
            {
                API.AM.AMDocument.AddFilesToDocument(id, attachments);
            }
        }
    }
}
