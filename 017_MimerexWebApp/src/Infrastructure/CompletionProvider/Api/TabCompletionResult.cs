namespace Mimerex.WebApp.Infrastructure.CompletionProvider.Api;

/// <summary>
/// Represents a single tab completion item.
/// </summary>
public class TabCompletionResult : IResponse
{
    /// <summary>
    /// Initializes a new instance of <see cref="TabCompletionResult"/> class.
    /// </summary>
    public TabCompletionResult() { }

    /// <summary>
    /// Suggestion text of the tab completion item, that will be displayed to the user.
    /// </summary>
    public string Suggestion { get; set; }
    /// <summary>
    /// Detailed description of the tab completion item.
    /// </summary>
    public string? Description { get; set; }
    /// <summary>
    /// Text that will be inserted into the code after the item is selected.
    /// </summary>
    public string InsertText { get; set; }
    /// <summary>
    /// Whether the item is a snippet or a regular code.
    /// </summary>
    public bool IsSnippet { get; set; }
    /// <summary>
    /// A list of tags that can be imported/suggested with this item.
    /// </summary>
    public IList<string> Tags { get; set; }
}
