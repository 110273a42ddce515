namespace Mimerex.API.Common.Model.CustomApps.Requests;

/// <summary>
/// Request to invoke service.
/// </summary>
public class GetCustomTicketCommandsRequest : BaseRequest
{
    public int TicketId { get; set; }
    public int PersonId { get; set; }
}
