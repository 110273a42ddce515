/*
 * Carries a message id in one of three forms, EWS, IMAP or Graph, each nullable.
 */
using Rebex.Net;

namespace Mimerex.Service.Models;

// Supports only singel identifier
public class MailIdentifier
{
	public EwsItemId? EwsId { get; set; }
	public string? ImapId { get; set; }
	public GraphMessageId? GraphMessageId { get; set; }
}
