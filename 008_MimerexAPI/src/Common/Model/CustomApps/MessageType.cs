namespace Mimerex.API.Common.Model.CustomApps;

/// <summary>
/// How the result of a custom command is presented: nothing, an information, success or error
/// message, or a navigation to its URL.
/// </summary>
public enum MessageType
{
    None,
    Information,
    Success,
    Error,
    NavigateToUrl,
    Warning
}
