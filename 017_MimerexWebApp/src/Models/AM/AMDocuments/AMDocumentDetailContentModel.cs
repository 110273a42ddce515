/*
 * Drives the content of the document detail page. LoadDetail builds the shared detail info and
 * lets the header model settle the active tab. It then creates the model for that one tab only.
 * The tab constants are the names the header gives its tabs and uses in tab URLs, so any change
 * must be made on both sides.
 */
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models.AM.AMDocuments
{
    public class AMDocumentDetailContentModel : DetailBaseContentModel
    {
        public const string TAB_GENERAL = "general";
        public const string TAB_FILES = "attachments";
        public const string TAB_OBJECTS = "objects";

        public const string TAB_LICENSES = "licenses";

        public AMDocumentDetailInfoModel AMDocumentDetail { get; set; }
        private IAMDocumentService documentService;
        private IPrintReportTemplatesService printReportTemplatesService { get; set; }

        /// <summary>
        /// Both services are stored before LoadTabDetail runs, because the general and attachments
        /// tab models need them. The header is loaded first because it replaces an empty or unknown
        /// tab name with the general tab.
        /// </summary>
        public void LoadDetail(int id, string tab, IAMDocumentService documentService, IPrintReportTemplatesService printReportTemplatesService)
        {
            Id = id;
            this.documentService = documentService;
            AMDocumentDetail = new AMDocumentDetailInfoModel(id, documentService, false);
            AMDocumentHeaderDetailModel headerModel = new AMDocumentHeaderDetailModel(documentService);
            headerModel.LoadHeader(AMDocumentDetail, tab);
            ActiveTab = headerModel.ActiveTab;
            this.printReportTemplatesService = printReportTemplatesService;
            TabDetail = LoadTabDetail();
        }

        public override DetailBaseTabDetailModel LoadTabDetail()
        {
            switch (ActiveTab)
            {
                case TAB_GENERAL:
                    return new AMDocumentGeneralTabModel(AMDocumentDetail, printReportTemplatesService);
                case TAB_FILES:
                    return new AMDocumentAttachmentsTabModel(AMDocumentDetail, documentService);
                case TAB_OBJECTS:
                    return new AMDocumentObjectsTabModel(AMDocumentDetail);
                case TAB_LICENSES:
                    return new AMDocumentLicensesTabModel(AMDocumentDetail);
                // Any ActiveTab value outside these four names ends the request with HTTP 400 Bad
                // Request.
                default:
                    throw new CustomHttpException(System.Net.HttpStatusCode.BadRequest);
            }
        }
    }
}
