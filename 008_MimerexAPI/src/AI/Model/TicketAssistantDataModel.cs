using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AI.Model;

/// <summary>
/// A ticket with what the assistant needs to work on it: its section, which assistant features
/// the section has on, the language answers are written in and its communication acts.
/// </summary>
public class TicketAssistantDataModel
{
    public tHdTicket Ticket { get; set; }
    public tHdSection Section { get; set; }
    public TicketAssistantActivationModel Activation { get; set; }
    /// <summary>English name of the section's language.</summary>
    public string ResponseLanguage { get; set; }
    /// <summary>The ticket's communication acts.</summary>
    public List<tAct> Acts { get; set; }
}
