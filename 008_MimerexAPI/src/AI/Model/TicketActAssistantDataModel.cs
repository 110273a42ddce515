namespace Mimerex.API.AI.Model;

/// <summary>
/// A ticket's assistant data for the act that was just created.
/// </summary>
public class TicketActAssistantDataModel : TicketAssistantDataModel
{
    public int ActId { get; set; }
}
