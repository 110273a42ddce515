/*
 * Model for the licenses tab. It keeps the shared document detail and creates the licenses grid
 * for the document's id; constructing the grid declares its columns and loads its saved state.
 */
using System.Web;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;

namespace Mimerex.WebApp.Models.AM.AMDocuments
{
    public class AMDocumentLicensesTabModel : DetailBaseTabDetailModel
    {
        public AMDocumentDetailInfoModel AMDocumentDetail { get; set; }
        public AMDocumentDetailLicensesGrid Grid { get; set; }

        public const string TabName = "licenses";
        public AMDocumentLicensesTabModel(AMDocumentDetailInfoModel model)
        {
            Path = "~/Views/AM/Document/Detail/_Licenses.cshtml";
            AMDocumentDetail = model;
            Grid = new AMDocumentDetailLicensesGrid(model.Document.id);
        }
    }
}
