/*
 * Builds an ObjectHeaderDetailModel for an object in one asynchronous call.
 */
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Detail;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Object.Detail.Interfaces
{
    public interface IObjectHeaderDetailService
    {
        /// <summary>
        /// Every parameter after tab has a default, so a call with only id and tab uses tab mode
        /// None and leaves the relations map and custom tabs flags off.
        /// </summary>
        Task<ObjectHeaderDetailModel> GetHeaderDetailModelAsync(int id, string tab, string type = "", DetailTabMode tabMode =  DetailTabMode.None, bool disableRelationsMap = false, bool loadCustomTabs = false, CancellationToken cancellationToken = default);
    }
}
