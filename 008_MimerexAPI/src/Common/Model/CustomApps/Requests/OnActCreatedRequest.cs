namespace Mimerex.API.Common.Model.CustomApps.Requests;

/// <summary>
/// Request to invoke service.
/// </summary>
public class OnActCreatedRequest : BaseRequest
{
    public int ActId { get; set; }
    public int PersonId { get; set; }
}
