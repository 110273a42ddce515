using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Utils;
using Rebex.Mail;

namespace Mimerex.API.AM;

/// <summary>
/// Supports operations related to the messages, and some special operations related to placeholders for asset assignment, 
/// which are available only as AM assets.
/// </summary>
public static class AssetAssignment
{
    /// <summary>
    /// Sends a message to BCC list using application send email settings.
    /// </summary>
    /// <param name="from">Email address of the sender. Default is Application Send Email Settings</param>
    /// <param name="subject">A subject line of the message.</param>
    /// <param name="text">A message body content.</param>
    /// <param name="bcc">Email addresses of the recipients if any.</param>
    /// <param name="attachments">The user's list of attachments, if any.</param>
    public static void SendMessage(string from, string subject, string text, List<string> bcc, List<Attachment> attachments = null)
        => ActionInvoker<IAssetAssignmentService>.InvokeAction(service => service.SendMessage(from, subject, text, bcc, attachments));

    /// <summary>
    /// Replaces placeholders <c>%MyAsset%</c> for the current assets in the <paramref name="text"/> string.
    /// </summary>
    /// <param name="text">Message text.</param>
    /// <param name="myAsset">Currently assigned asset.</param>
    /// <remarks>
    /// Warning: Supported for AM assets only.
    /// </remarks>
    public static string ReplaceMyAsset(string text, string myAsset)
        => ActionInvoker<IAssetAssignmentService>.InvokeAction(service => service.ReplaceMyAsset(text, myAsset));
}
