/*
 * Assembles an object's detail page through asynchronous calls: its commands wrapper, the detail
 * model and the default tab name. Each call takes a CancellationToken to pass on.
 */
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Detail;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Object.Detail.Interfaces
{
    public interface IObjectDetailService
    {
        Task<CommandsWrapper> GetCommandsWrapperAsync(
          string tab,
          int objectId,
          int? classId,
          bool isNewPage,
          bool isTable,
          bool isTemplateObject,
          DetailTabMode tabMode,
          CancellationToken cancellationToken);
        /// <summary>
        /// id is nullable here, unlike GetCommandsWrapperAsync's objectId, so the detail model can
        /// be requested without an id.
        /// </summary>
        Task<ObjectDetailModel> GetObjectDetailModelAsync(int? id, string tab, DetailTabMode tabMode, CancellationToken cancellationToken);
        /// <summary>
        /// The returned string has the same type as the tab parameter the other two methods take.
        /// </summary>
        Task<string> GetDefaultTabNameAsync(int objectId, CancellationToken cancellationToken);
    }
}
