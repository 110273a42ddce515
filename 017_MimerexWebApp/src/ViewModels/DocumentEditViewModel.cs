/*
 * Holds the editable fields of one document, or a batch of documents, for the document edit form,
 * and converts the posted form back into a document model. The service constructor fills the
 * fields from the stored record when exactly one ID is given. With no IDs it defaults the issue
 * date to now for a new document, and with several IDs it keeps only the ID string. In every case
 * it then builds the type and folder lists, an empty attachments model and the licence flag.
 * GetFromViewModel maps the form back and adds object and licence ID lists, uploaded attachments
 * and link attachments.
 */
using Mimerex.API;
using Mimerex.API.AM.Model;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.AMDocuments;
using Mimerex.WebApp.Models.AM.Licenses;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.Global;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.ComponentModel.DataAnnotations;
using TransferConfirmType = Mimerex.API.AM.Model.TransferConfirmType;
using DocumentType = Mimerex.API.AM.Model.AMDocumentTypes;

namespace Mimerex.WebApp.ViewModels
{
    public class DocumentEditViewModel
    {
        /// <summary>
        /// Comma-separated document IDs: a single ID for one edit, several for a batch edit, unset
        /// for a new document.
        /// </summary>
        public string? Ids { get; set; }
        public int Type { get; set; }
        public IEnumerable<DocumentTypeListItem> TypeList { get; set; }
        public string? Name { get; set; }
        public string? IdNumber { get; set; }
        public bool IsIdNumberGenerated { get; set; }
        public string? ExternalIdNumber { get; set; }
        public CustomDateTimeModel Issued { get; set; }
        public int? Vendor { get; set; }
        public List<SuggestLicenseModel> InitialLicenses { get; set; } = new List<SuggestLicenseModel>();
        public int DocumentFolder { get; set; }
        public IEnumerable<SelectListItem> DocumentFolderList { get; set; }
        public string? Notes { get; set; }
        public bool SignedOnPaper { get; set; }

        [Display(Name = "Attachments", ResourceType = typeof(Resources.Localization))]
        public AttachmentsModel? Attachments { get; set; }

        /// <summary>
        /// Comma-separated link strings; GetFromViewModel turns each non-empty entry into a link
        /// attachment with a fresh Guid.
        /// </summary>
        public string? LinksTemporary { get; set; }

        /// <summary>
        /// IDs objektů oddělené čárkami
        /// </summary>
        public string? Objects { get; set; }

        /// <summary>
        /// ID SW licencí oddělené čárkami
        /// </summary>
        public string? Licenses { get; set; }

        public int? LicenseId { get; set; }

        /// <summary>
        /// True if the document is an invoice or a delivery note
        /// </summary>
        public bool IsInvoiceOrDeliveryNote => Type == (int)DocumentType.Invoice || Type == (int)DocumentType.DeliveryNote;

        public bool IsPopup { get; set; }

        public bool AllowLicenses { get; set; }

        public DocumentEditViewModel()
        {
        }

        public DocumentEditViewModel(string? ids, IAMDocumentService amDocumentService, IPrintReportTemplatesService printReportTemplatesService)
        {
            // Three cases follow: one ID loads that document, no IDs means a new document, and
            // more IDs leave the per-document fields unset.
            List<int> idList = ids.ToIntList();

            if (idList.Count() == 1)
            {
                tblDocument doc = amDocumentService.GetById(idList.First());

                Ids = doc.id.ToString();
                // A document with no kind gets 0 here, so GetTypeList marks no type as selected
                // unless some type has Id 0.
                Type = doc.lintDocumentKindId.GetValueOrDefault();
                Name = doc.Name;
                IdNumber = doc.IdNumber;
                ExternalIdNumber = doc.txtIdNumber2;
                Issued = new CustomDateTimeModel(doc.IssuedDate, true, false);
                Vendor = doc.lintResellerCompanyId;
                DocumentFolder = doc.DocumentFolderId;
                Notes = doc.txtMemo;
                // Only the paper-signature confirm type gives true; any other or missing value
                // gives false.
                SignedOnPaper = doc.TransferConfirmTypeId == (int)TransferConfirmType.PaperSignature;
            }
            else if (!idList.Any())
            {
                // The local current time is converted to UTC for the current person before it
                // becomes the default issue date.
                Issued = new CustomDateTimeModel(PersonPrincipal.CurrentPerson.ConvertLocalDateToUtc(DateTime.Now), true, false);
            }
            else
            {
                Ids = ids;
            }
            // These lists are built after the fields above, so that Type and DocumentFolder are
            // already set when each list marks its selected entry.
            TypeList = GetTypeList(amDocumentService);
            DocumentFolderList = GetDocumentFolderList(printReportTemplatesService);
            Attachments = new AttachmentsModel();
            // Licence editing is offered only when the integrity monitoring module is activated.
            AllowLicenses = Activation.IsModuleActivated(ModuleInfo.ModuleId.IntegrityMonitoring);
        }

        public IEnumerable<DocumentTypeListItem> GetTypeList(IAMDocumentService amDocumentService)
        {
            // Invoice-with-product types are left out. Sorting is by Value, which is the ID as a
            // string, so the order is textual: "10" sorts before "9".
            return from s in amDocumentService.GetDocumentTypes()
                   where s.Id != (int)DocumentType.InvoiceWithProduct
                   select new DocumentTypeListItem { Value = s.Id.ToString(), Text = s.Name, Selected = s.Id == Type, HasNumberSequence = s.HasNumberSequence } into s
                   orderby s.Value
                   select s;
        }

        public IEnumerable<SelectListItem> GetDocumentFolderList(IPrintReportTemplatesService printReportTemplatesService)
        {
            // Folders come from the current person's list for the All folder set and are sorted by
            // name; the entry whose id equals DocumentFolder is marked selected.
            return from s in printReportTemplatesService.GetDocumentFolderListForPerson(PersonPrincipal.CurrentPersonId, DocumentsViewModel.DocumentFolders.All)
                   select new SelectListItem { Value = s.id.ToString(), Text = s.Name, Selected = s.id == DocumentFolder } into s
                   orderby s.Text
                   select s;
        }

        public IEnumerable<SuggestLicenseModel> GetLicenseInitialValues()
        {
            var initialLicenses = new List<SuggestLicenseModel>();
            // Each licence is loaded and then its product, giving one suggestion per licence; a
            // null licence count is shown as 0.
            List<int> licensesIdList = Licenses.ToIntList();
            foreach (var licenceId in licensesIdList)
            {
                tblLicHist licence = API.AM.License.GetById(licenceId);
                tblProduct product = API.AM.Product.GetById(licence.lintProductId);

                initialLicenses.Add(new SuggestLicenseModel(licence.intLicHistId, licence.txtLicName, "SSLCertificate", product.txtName, licence.LicenseCount ?? 0, 0, licence.dteDate));
            }

            return initialLicenses;
        }

        public AMDocumentsModel GetFromViewModel()
        {
            AMDocumentsModel documentModel = AMDocumentMapper.ToAMDocumentsModel(this);

            // Blank or whitespace-only strings give an empty sequence instead of being parsed.
            documentModel.Objects = !string.IsNullOrWhiteSpace(Objects) ? Objects.ToIntList() : Enumerable.Empty<int>();
            documentModel.Licenses = !string.IsNullOrWhiteSpace(Licenses) ? Licenses.ToIntList() : Enumerable.Empty<int>();

            // With no attachments model, the temporary store is not queried; otherwise uploads are
            // looked up by the model's UniqueUploadId.
            var attachments = Attachments == null ? Array.Empty<IAttachment>() : DIContainerAccessor.Get<ITemporaryDocumentsStore>().ToApiAttachments(Attachments.UniqueUploadId);
            documentModel.AttachmentsList = attachments.Select((Orig) => new AttachmentModel(Orig)).ToList();

            // Link attachments are appended after the uploaded ones, and empty pieces from stray
            // commas, as in "a,,b", are skipped.
            if (!string.IsNullOrEmpty(LinksTemporary))
            {
                var links = this.LinksTemporary.Split(',');

                var attachmentListNew = documentModel.AttachmentsList.ToList();
                foreach (var link in links)
                {
                    if (!string.IsNullOrEmpty(link))
                    {
                        attachmentListNew.Add(new AttachmentModel(new LinksModel(link, Guid.NewGuid())));
                    }
                }

                documentModel.AttachmentsList = attachmentListNew;
            }

            return documentModel;
        }
    }

    public class DocumentTypeListItem
    {
        public string Value { get; set; }
        public string Text { get; set; }
        public bool Selected { get; set; }
        public bool HasNumberSequence { get; set; }
    }
}
