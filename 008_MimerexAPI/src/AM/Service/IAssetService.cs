/*
 * Declares a contract for sending a message with bcc recipients and attachments, and for producing
 * a string from text and a myAsset value.
 */
using Rebex.Mail;

namespace Mimerex.API.AM.Service
{
    public interface IAssetService
    {
        /// <summary>
        /// attachments defaults to null, so callers can leave it out.
        /// </summary>
        void SendMessage(string from, string subject, string text, List<string> bcc, List<Attachment> attachments = null);
        string ReplaceMyAsset(string text, string myAsset);
    }
}
