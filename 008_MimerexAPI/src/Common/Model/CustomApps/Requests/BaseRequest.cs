namespace Mimerex.API.Common.Model.CustomApps.Requests;

/// <summary>
/// Base of every request sent to the custom-apps web service; it is posted as JSON.
/// </summary>
public class BaseRequest
{
}
