using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Model;

/// <summary>
/// Options of sending a message from a ticket: recipients, whether a reply is awaited, how the
/// act is marked and shown, its cost, and what is checked and triggered.
/// </summary>
public class SendMessageSettingsModel
{
    public string RecipientsTo { get; set; }
    public string RecipientsCc { get; set; }
    /// <summary>The ticket waits for the (single) recipient's reply.</summary>
    public bool WaitForReply { get; set; }
    /// <summary>Whether the requester sees the act as read.</summary>
    public bool? UserRead { get; set; }
    public ActMark.ActMarkId? ActMark { get; set; }
    public CostModel Cost { get; set; }
    public bool IgnoreRights { get; set; }
    public bool SendNotifyOnMessageSent { get; set; }
    public bool CallCustomApps { get; set; } = true;
}
