using System;

namespace Mimerex.API.SD.Model;

/// <summary>
/// One row of Internal.spTicketInfo: the ticket summary shown in the ticket info table of
/// notification e-mails (see TicketInfoTableRowModel). Dates come from the database in UTC.
/// </summary>
public class TicketDetailsModel
{
    /// <summary>Ticket number as used in e-mail subjects (prefix, id, suffix).</summary>
    public string sHdTicketMessageTag { get; set; }

    /// <summary>Ticket subject.</summary>
    public string sHdTicket { get; set; }

    public DateTime? dHdTicket { get; set; }

    public DateTime? dHdTicketDeadline { get; set; }

    public string sHdTicketSolverPerson { get; set; }

    /// <summary>Requester's name.</summary>
    public string sHdTicketUser { get; set; }

    /// <summary>Requester's account.</summary>
    public string sUserAccount { get; set; }

    public string sHdTicketUserEmail { get; set; }

    public string sHdTicketUserPhone { get; set; }

    public string sHdTicketUserMobile { get; set; }

    /// <summary>Service (section) name.</summary>
    public string sHdSection { get; set; }

    public string sHdTicketSla { get; set; }

    /// <summary>Priority name, localized.</summary>
    public string Priority { get; set; }

    public string sHdTicketDeviceCode { get; set; }
}
