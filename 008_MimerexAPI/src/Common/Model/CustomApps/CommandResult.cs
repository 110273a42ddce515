namespace Mimerex.API.Common.Model.CustomApps;

/// <summary>
/// Result of running a custom command: its message, how to present it, and an optional URL to
/// navigate to.
/// </summary>
public class CommandResult
{
    public CommandResult()
    {
    }

    public CommandResult(MessageType messageType, string message, string navigateToUrl)
    {
        MessageType = messageType;
        Message = message;
        NavigateToUrl = navigateToUrl;
    }

    public MessageType MessageType { get; set; }
    public string Message { get; set; }
    public string NavigateToUrl { get; set; }
}
