namespace Mimerex.API.Common.Model.CustomApps.Requests;

/// <summary>
/// Request to invoke service.
/// </summary>
public class GetGeneralCommandRequest : BaseRequest
{
    public int CommandId { get; set; }
}
