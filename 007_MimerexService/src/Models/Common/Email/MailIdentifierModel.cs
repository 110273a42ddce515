using Rebex.Net;

namespace Mimerex.Service.Models.Common.Email;

/// <summary>
/// Holds the identifiers a message can have, depending on whether it was fetched over IMAP/POP3,
/// Microsoft Graph or EWS. Any of them may be null.
/// </summary>
public class MailIdentifierModel
{
    /// <summary>
    /// Id zprávy na pop3/imap serveru
    /// </summary>
    public string? ImapId { get; set; }

    /// <summary>
    /// Microsoft graph messageID
    /// </summary>
    public GraphMessageId? GraphMessageId { get; set; }

    /// <summary>
    /// Microsoft exchange ewsID
    /// </summary>
    public EwsItemId? EwsId { get; set; }
}
