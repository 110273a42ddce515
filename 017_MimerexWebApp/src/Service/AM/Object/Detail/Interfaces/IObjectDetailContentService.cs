/*
 * Builds an ObjectDetailContentModel for an object id, tab, type and tab mode in one asynchronous
 * call; that model is the input both tab-detail interfaces take.
 */
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Detail;

namespace Mimerex.WebApp.Service.AM.Object.Detail.Interfaces
{
    public interface IObjectDetailContentService
    {
        Task<ObjectDetailContentModel> GetDetailContentModelAsync(
            int id,
            string tab,
            string type,
            DetailTabMode tabMode,
            bool isCommentForRecipientUsed,
            CancellationToken cancellationToken);
    }
}
