namespace Mimerex.API.Common.Model.CustomApps.Requests;

/// <summary>
/// Request to invoke service.
/// </summary>
public class IsInterfaceActivatedRequest : BaseRequest
{
    public string Name { get; set; }
}
