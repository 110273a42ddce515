/*
 * Asset assignment settings and mail sending. Async getters return settings, and locale-specific
 * MessageModel texts selected by an int locale id. SendMessage sends synchronously using
 * Rebex.Mail attachment objects.
 */
using Mimerex.API.AM.Model.AssetSettings;
using Mimerex.API.Common.Model.Database;
using Rebex.Mail;

namespace Mimerex.API.AM.Service.Interfaces
{
    public interface IAssetAssignmentService
    {
        Task<bool> AllDefaultNotificationsUsedAsync(CancellationToken cancellationToken);
        Task<MessageModel> GetLocalizedAutoSendMessageAsync(int localeId, CancellationToken cancellationToken);
        Task<MessageModel> GetLocalizedUserConfirmMessageAsync(int localeId, CancellationToken cancellationToken);
        Task<AssetAssignmentSettings> GetSettingsAsync(CancellationToken cancellationToken);
        Task<AssetCheckSettings> GetAssetCheckSettingsAsync(CancellationToken cancellationToken);
        /// <summary>
        /// attachments defaults to null and may be omitted, whereas bcc is a required
        /// List&lt;string&gt;.
        /// </summary>
        void SendMessage(string from, string subject, string text, List<string> bcc, List<Attachment> attachments = null);
        /// <summary>
        /// Takes a string and returns a string synchronously, with no token.
        /// </summary>
        string ReplaceMyAsset(string text, string myAsset);
    }
}
