namespace Mimerex.API.Common.Model.CustomApps.Requests;

/// <summary>
/// Request to invoke service.
/// </summary>
public class OnActChangedRequest : BaseRequest
{
    public int ActId { get; set; }
    public int PersonId { get; set; }
    public string Properties { get; set; }
}
