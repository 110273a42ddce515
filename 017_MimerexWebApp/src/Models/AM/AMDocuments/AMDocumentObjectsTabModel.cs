/*
 * Model for the objects tab. It keeps the shared document detail and creates the objects grid for
 * the document's id, which the partial view at Path renders. Constructing the grid already
 * declares its columns and loads its saved state.
 */
using System.Web;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models.AM.AMDocuments
{
    public class AMDocumentObjectsTabModel : DetailBaseTabDetailModel
    {
        public AMDocumentDetailInfoModel AMDocumentDetail { get; set; }
        public AMDocumentDetailObjectsGrid Grid { get; set; }

        public const string TabName = "objects";
        public AMDocumentObjectsTabModel(AMDocumentDetailInfoModel model)
        {
            Path = "~/Views/AM/Document/Detail/_Objects.cshtml";
            AMDocumentDetail = model;
            Grid = new AMDocumentDetailObjectsGrid(model.Document.id);
        }
    }
}
