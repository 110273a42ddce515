/*
 * Builds hover tooltip text from a Roslyn symbol. Build writes a signature line whose shape
 * depends on the symbol kind: method, local, field, or a general display string for anything else.
 * ExtractSummaryFromXml then pulls the symbol's XML documentation summary, and Build appends it
 * below that line when present. Only methods go through AllowedCodeProvider, and a method it
 * rejects yields an empty result.
 */
using System.Xml.Linq;
using Microsoft.CodeAnalysis;

namespace Mimerex.WebApp.Infrastructure.CompletionProvider.Api;

/// <summary>
/// Helper class that builds hover information strings based on Roslyn symbol information.
/// </summary>
internal static class HoverInfoBuilder
{
    /// <summary>
    /// Builds hover tooltip text for a given symbol.
    /// </summary>
    /// <param name="symbolInfo">Resolved symbol info.</param>
    /// <param name="initText">Initial text inside of a <see langword="new"/> <see cref="System.Text.StringBuilder"/>.</param>
    public static string Build(SymbolInfo symbolInfo, string initText)
    {
        // The builder starts with initText, so every fragment below is appended after that prefix.
        var sb = new System.Text.StringBuilder(initText);

        switch (symbolInfo.Symbol)
        {
            case IMethodSymbol methodSymbol:
                // A rejected method returns an empty string, which discards initText as well.
                // Locals, fields and other symbol kinds skip this check.
                if (!AllowedCodeProvider.IsAllowed(methodSymbol.ToDisplayString()))
                {
                    return string.Empty;
                }
                // The accessibility enum name is lowercased, so Public becomes "public".
                sb.Append("(method) ").Append(methodSymbol.DeclaredAccessibility.ToString().ToLower()).Append(' ');
                if (methodSymbol.IsStatic)
                {
                    sb.Append("static").Append(' ');
                }
                sb.Append(methodSymbol.Name).Append('(');
                // Commas go only between parameters, giving for example "(method) public static
                // Foo(int a, string b) : bool".
                for (int i = 0; i < methodSymbol.Parameters.Length; i++)
                {
                    sb.Append(methodSymbol.Parameters[i].Type).Append(' ').Append(methodSymbol.Parameters[i].Name);
                    if (i < methodSymbol.Parameters.Length - 1)
                    {
                        sb.Append(", ");
                    }
                }

                sb.Append(") : ");
                sb.Append(methodSymbol.ReturnType.ToString());
                break;
            case ILocalSymbol localSymbol:
                // For locals the name comes first and "const" sits before the type, as in "x :
                // const int".
                sb.Append(localSymbol.Name).Append(" : ");
                if (localSymbol.IsConst)
                {
                    sb.Append("const").Append(' ');
                }
                sb.Append(localSymbol.Type);
                break;
            case IFieldSymbol fieldSymbol:
                // Field modifiers follow the colon in this order, as in "count : private static
                // readonly int".
                sb.Append(fieldSymbol.Name).Append(" : ");
                sb.Append(fieldSymbol.DeclaredAccessibility.ToString().ToLower()).Append(' ');
                if (fieldSymbol.IsStatic)
                {
                    sb.Append("static").Append(' ');
                }
                if (fieldSymbol.IsReadOnly)
                {
                    sb.Append("readonly").Append(' ');
                }
                if (fieldSymbol.IsConst)
                {
                    sb.Append("const").Append(' ');
                }
                sb.Append(fieldSymbol.Type.ToString());
                break;
            default:
                // All other symbol kinds, such as properties or types, use Roslyn's display string
                // unchanged.
                sb.Append(symbolInfo.Symbol.ToDisplayString());
                break;
        }

        var xml = symbolInfo.Symbol.GetDocumentationCommentXml();
        var summary = ExtractSummaryFromXml(xml);

        if (!string.IsNullOrEmpty(summary))
        {
            // Two line breaks separate the signature from the summary paragraph.
            sb.AppendLine().AppendLine().Append(summary);
        }

        return sb.ToString();
    }

    private static string ExtractSummaryFromXml(string xml)
    {
        // A symbol without documentation gets an empty summary, so Build appends nothing.
        if (string.IsNullOrEmpty(xml)) return string.Empty;

        // If the XML fails to parse, the summary is empty instead of an exception escaping to
        // Build.
        try
        {
            var doc = XDocument.Parse(xml);
            // Only a summary element directly under the root is read. Its Value joins the nested
            // text and drops the markup.
            var summaryElement = doc.Root?.Element("summary");
            if (summaryElement != null)
            {
                return summaryElement.Value.Trim();
            }
        }
        catch
        {
            //ignore
        }

        return string.Empty;
    }
}
