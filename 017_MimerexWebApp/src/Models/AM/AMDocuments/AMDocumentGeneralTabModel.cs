/*
 * Gathers the values shown on the document's general tab. For a transfer protocol, it resolves the
 * source and destination nodes to persons, falling back to the node name when no person is found,
 * and looks up the confirmation type name. For every document, it resolves the folder name and the
 * reseller company name; where ?. is used, a missing record leaves the property null.
 */
using System.Linq;
using Mimerex.API.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.Common.Person.Interfaces;
using Mimerex.WebApp.Infrastructure;
using Mimerex.API.AM.Model;

namespace Mimerex.WebApp.Models.AM.AMDocuments
{
    public class AMDocumentGeneralTabModel : DetailBaseTabDetailModel
    {
        public AMDocumentDetailInfoModel AMDocumentDetail { get; set; }
        public tPerson SourcePerson { get; set; }
        public string SourcePersonNodeName { get; set; }
        public tPerson DestinationPerson { get; set; }
        public string DestinationPersonNodeName { get; set; }
        public string ConfirType { get; set; }
        public string Vendor { get; set; }
        public string DocumentFolderName { get; set; }
        /// <summary>
        /// False when AMDocumentDetail is null, because null?.DocumentType then equals neither
        /// type.
        /// </summary>
        public bool IsInvoiceOrDeliveryNote 
        { 
            get 
            {
                return AMDocumentDetail?.DocumentType == AMDocumentTypes.Invoice || AMDocumentDetail?.DocumentType == AMDocumentTypes.DeliveryNote;
            } 
        }

        /// <summary>
        /// These services are created in field initializers, which run before the constructor body
        /// that uses them.
        /// </summary>
        IPersonService personService = DIContainerAccessor.Get<IPersonService>();
        IObjectService objectService = new ObjectService();
        IDocumentFolderService documentFolderService = new DocumentFolderService();
        ICompanyService companyService = new CompanyService();

        public const string TabName = "general";
        public AMDocumentGeneralTabModel(AMDocumentDetailInfoModel model, IPrintReportTemplatesService printReportTemplatesService)
        {
            Path = "~/Views/AM/Document/Detail/_General.cshtml";
            AMDocumentDetail = model;
            if (AMDocumentDetail.DocumentType == AMDocumentTypes.TransferProtocol)
            {
                // A null source node id is looked up as 0. SourcePersonNodeName is filled only
                // when no person is found for the node; the same applies to the destination below.
                SourcePerson = personService.GetByNodeId(model.Document.lintSrcNodeId ?? 0);
                if (SourcePerson == null)
                {
                    SourcePersonNodeName = objectService.GetNodeName(model.Document.lintSrcNodeId ?? 0);
                }
                DestinationPerson = personService.GetByNodeId(model.Document.lintDestNodeId ?? 0);
                if (DestinationPerson == null)
                {
                    DestinationPersonNodeName = objectService.GetNodeName(model.Document.lintDestNodeId ?? 0);
                }

                // The confirm type id is passed as a string. The Name of the first match is taken,
                // or null when the list is empty.
                ConfirType = printReportTemplatesService.GetTransferConfirmTypeList(AMDocumentDetail.Document.TransferConfirmTypeId.ToString()).FirstOrDefault()?.Name;
            }

            DocumentFolderName = documentFolderService.GetFolderById(AMDocumentDetail.Document.DocumentFolderId)?.Name;
            // A missing reseller id is looked up as 0, and a null company leaves Vendor null.
            Vendor = companyService.GetById(AMDocumentDetail.Document.lintResellerCompanyId ?? 0)?.txtName;
        }
    }
}
