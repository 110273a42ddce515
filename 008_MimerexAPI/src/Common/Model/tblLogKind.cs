using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Common.Model
{
    /// <summary>
    /// Ticket entries of the object diary (tblLog.lintLogKindId); ids as described on <see cref="LogKindCode"/>.
    /// </summary>
    public enum tblLogKind
    {
        NewTicket = 103,
        TicketRemoved = 104
    }
}
