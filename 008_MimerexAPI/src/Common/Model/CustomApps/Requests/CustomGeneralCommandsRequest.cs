namespace Mimerex.API.Common.Model.CustomApps.Requests;

/// <summary>
/// Request to invoke service.
/// </summary>
public class CustomGeneralCommandsRequest : BaseRequest
{
    public int PersonId { get; set; }
}
