/*
 * Request model with settable properties for the app and script ids, the IsLibCode flag, the code
 * text and an integer Position.
 */
namespace Mimerex.WebApp.Infrastructure.CompletionProvider.Api;

/// <summary>
/// Completion request model.
/// </summary>
public class CompletionRequest : IRequest
{
    public int AppId { get; set; }
    public int ScriptId { get; set; }
    public bool IsLibCode { get; set; }
    public string Code { get; set; }
    public int Position { get; set; }
}
