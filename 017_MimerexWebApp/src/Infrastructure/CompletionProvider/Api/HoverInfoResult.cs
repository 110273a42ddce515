namespace Mimerex.WebApp.Infrastructure.CompletionProvider.Api;

/// <summary>
/// Represents information about a symbol beneath the hovering mouse cursor.
/// </summary>
public class HoverInfoResult : IResponse
{
    /// <summary>
    /// Contains informative Markdown text about hovering symbol. 
    /// </summary>
    public string? Information { get; set; }
    /// <summary>
    /// The starting index within the hovering symbol. Used to determine if symbol changes / has changed.
    /// </summary>
    public int OffsetFrom { get; set; }
    /// <summary>
    /// The ending index within the hovering symbol. Used to determine if symbol changes / has changed.
    /// </summary>
    public int OffsetTo { get; set; }
}
