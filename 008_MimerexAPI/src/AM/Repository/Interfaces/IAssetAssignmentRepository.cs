/*
 * Reads for asset assignment: localized auto-send and user-confirm messages for a locale id, and
 * the asset assignment and asset check settings, all async with a cancellation token.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.AssetSettings;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using NLog;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AM.Repository.Interfaces
{
    internal interface IAssetAssignmentRepository
    {
        Task<MessageModel> GetLocalizedAutoSendMessageAsync(int localeId, CancellationToken cancellationToken);
        Task<MessageModel> GetLocalizedUserConfirmMessageAsync(int localeId, CancellationToken cancellationToken);
        Task<AssetAssignmentSettings> GetSettingsAsync(CancellationToken cancellationToken);
        Task<AssetCheckSettings> GetAssetCheckSettingsAsync(CancellationToken cancellationToken);
    }
}
