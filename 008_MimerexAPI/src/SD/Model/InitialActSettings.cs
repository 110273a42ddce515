using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Model;

/// <summary>
/// Settings of the first act of a new ticket: the act creation options plus its name, kind,
/// author and addressee.
/// </summary>
public class InitialActSettings : ActCreateSettings
{
    /// <summary>Subject of the act; NewTicketModel gives it the ticket's final subject when unset.</summary>
    public string ActName { get; set; }
    public tActKind.ActKind ActKind { get; set; } = tActKind.ActKind.IncomingRequest;
    /// <summary>Author of the act; the requester when unset.</summary>
    public tPerson ActAuthor { get; set; }
    public tPerson ToPerson { get; set; }
}
