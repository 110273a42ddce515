/*
 * Reads asset assignment data: localized auto-send and user-confirm messages by locale id, plus
 * assignment and asset-check settings.
 */
using Mimerex.API.AM.Model.AssetSettings;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Repository
{
    internal interface IAssetAssignmentRepository
    {
        Task<MessageModel> GetLocalizedAutoSendMessageAsync(int localeId, CancellationToken cancellationToken);
        Task<MessageModel> GetLocalizedUserConfirmMessageAsync(int localeId, CancellationToken cancellationToken);

#nullable enable

        /// <summary>
        /// Both settings reads are declared nullable, so callers must handle a null result.
        /// </summary>
        Task<AssetAssignmentSettings?> GetSettingsAsync(CancellationToken cancellationToken);
        Task<AssetCheckSettings?> GetAssetCheckSettingsAsync(CancellationToken cancellationToken);
    }
}
