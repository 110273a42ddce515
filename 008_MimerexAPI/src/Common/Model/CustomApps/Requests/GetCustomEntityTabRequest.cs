namespace Mimerex.API.Common.Model.CustomApps.Requests;

/// <summary>
/// Request to invoke service.
/// </summary>
public class GetCustomEntityTabRequest : BaseRequest
{
    public Entity Entity { get; set; }
    public int EntityId { get; set; }
    public int PersonId { get; set; }
}
