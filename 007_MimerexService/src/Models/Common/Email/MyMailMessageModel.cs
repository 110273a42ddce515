using Rebex.Mail;

namespace Mimerex.Service.Models.Common.Email;

/// <summary>
/// Extends System.Net.Mail.MailMessage with sender name and e-mail, an HTML body and the source
/// Rebex message. Mail read through Rebex can then be handled as a standard MailMessage while the
/// original stays reachable.
/// </summary>
public class MyMailMessageModel : System.Net.Mail.MailMessage
{
    /// <summary>
    /// Indikuje, zda mail obsahuje v hlavičce AutoReply
    /// </summary>
    /// <remarks>Pokud je mail odpověď na autoodpověď, pak není přirazen ticketu</remarks>
    public bool HasAutoReplyHeader { get; set; }

    /// <summary>
    /// Jméno odesílatele
    /// </summary>
    public string? FromName { get; set; }

    /// <summary>
    /// Email odesílatele
    /// </summary>
    public string? FromEmail { get; set; }

    /// <summary>
    /// Body ve formátu html
    /// </summary>
    public string? BodyHtml { get; set; }

    /// <summary>
    /// Instance původní zprávy v Rebex MailMessage
    /// </summary>
    public MailMessage? OriginalRebexMessage { get; set; }
}
