namespace Mimerex.API.Common.Model.CustomApps.Requests;

/// <summary>
/// Request to invoke service.
/// </summary>
public class GetCommandRequest : BaseRequest
{
    public int CommandId { get; set; }
}
