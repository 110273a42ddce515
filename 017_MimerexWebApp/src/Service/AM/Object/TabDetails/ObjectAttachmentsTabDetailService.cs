/*
 * Builds the model for the "attachments" tab of an object detail page. The tab holds the object
 * id, whether the current user can read any document folder, and an empty attachments model, so no
 * attachment data is loaded here. The model is built synchronously. The token is checked once,
 * throwing if it is already cancelled, and the value is then wrapped with Task.FromResult.
 */
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Object.TabDetails.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Object.TabDetails
{
    public class ObjectAttachmentsTabDetailService : IObjectTabDetailService
    {
        private IDocumentFolderService documentFolderService;

        public string TabName => "attachments";

        public ObjectAttachmentsTabDetailService(IDocumentFolderService documentFolderService)
        {
            this.documentFolderService = documentFolderService;
        }

        public async Task<DetailBaseTabDetailModel> CreateTabDetailAsync(ObjectDetailContentModel model, CancellationToken cancellationToken)
        {
            ObjectDetailAttachmentsTabModel tab = new ObjectDetailAttachmentsTabModel(model.Id, documentFolderService.CanUserReadAnyDocumentFolder())
            {
                Attachments = new AttachmentsModel()
            };
            cancellationToken.ThrowIfCancellationRequested();
            DetailBaseTabDetailModel detailBaseTabDetailModel = await Task.FromResult(tab);
            return detailBaseTabDetailModel;
        }
    }
}
