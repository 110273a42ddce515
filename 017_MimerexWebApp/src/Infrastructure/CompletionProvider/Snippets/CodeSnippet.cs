using System.Collections.Generic;

namespace Mimerex.WebApp.Infrastructure.CompletionProvider.Snippets;

/// <summary>
/// A code snippet of SnippetDictionary: its shortcut key, description, TextMate-style body and the
/// placeholder metadata of its literals (null when it has none).
/// </summary>
internal record CodeSnippet(string Key, string Description, string Body, List<Literal> Literals);

/// <summary>
/// Metadata of one snippet placeholder: its id, tooltip and default text.
/// </summary>
internal class Literal
{
    public string Id { get; set; }
    public string Tooltip { get; set; }
    public string Default { get; set; }
}
