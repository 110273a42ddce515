using System;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Model;

/// <summary>
/// Options of act creation: what the new act carries (operation, mark, mail headers, cost) and
/// what happens around it (rights check, custom apps, e-mail, notifications).
/// </summary>
public class ActCreateSettings
{
    public CostModel Cost { get; set; }
    public ActOperation.ActOperationId? ActOperation { get; set; }
    public ActMark.ActMarkId? ActMark { get; set; }
    /// <summary>Creation time of the act; null means now.</summary>
    public DateTime? ActCreated { get; set; }
    public bool? WaitingForUser { get; set; }
    /// <summary>Whether the requester sees the act as read.</summary>
    public bool? ShowToRequester { get; set; }
    public string ActTo { get; set; }
    public string ActCc { get; set; }
    public string MessageId { get; set; }
    public string ActAutoSubmitted { get; set; }
    public string ActSpamLevel { get; set; }
    public string ActSpamStatus { get; set; }
    public string ActCreatedByMachine { get; set; }
    public int? ActCreatedByProcessId { get; set; }
    public string SenderEmail { get; set; }
    public bool IgnoreRights { get; set; }
    /// <summary>Stores the act without its HTML body.</summary>
    public bool SaveOnlyPlainText { get; set; }
    public bool CallCustomApps { get; set; } = true;
    public bool SendEmail { get; set; }
    /// <summary>Service mailbox addresses are dropped from the act's recipients.</summary>
    public bool RemoveServiceMail { get; set; } = true;
    /// <summary>The act is the mail that started the ticket.</summary>
    public bool StartingMailAct { get; set; }
    public bool SendNotifyOnMessageSent { get; set; }
    public int SendNewMessageNotificationType { get; set; }
    public int? SendNotifyOnReplyReceivedToActId { get; set; }
}
