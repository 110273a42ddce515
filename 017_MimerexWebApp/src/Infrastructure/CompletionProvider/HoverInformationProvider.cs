/*
 * Builds the hover text for the syntax node at a caret offset in the main document. It takes the
 * parent node of the token at the offset and derives a type string in a way that depends on the
 * node kind. When that yields nothing, it falls back to HoverInfoBuilder with the node's symbol
 * info. The text is returned with the node's span only if AllowedCodeProvider.IsAllowed accepts
 * it; otherwise the method returns null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Mimerex.WebApp.Infrastructure.CompletionProvider.Api;

namespace Mimerex.WebApp.Infrastructure.CompletionProvider
{
    class HoverInformationProvider
    {
        public async Task<HoverInfoResult> Provide(Document document, int position, SemanticModel semanticModel)
        {
            // Get document root syntax node.
            SyntaxNode root = await document.GetSyntaxRootAsync();

            // Pull out syntax token on position
            SyntaxNode word = root.FindToken(position).Parent;

            string typeInfo = string.Empty;

            if (word is Microsoft.CodeAnalysis.CSharp.Syntax.VariableDeclaratorSyntax)
            {
                // A declarator's first child node is normally its initializer clause, and that
                // clause's first child is the value. So "var items = new List<int>()" yields
                // "System.Collections.Generic.List<int>", and without an initializer nothing is
                // found and the fallback below runs.
                SyntaxNode typeQuerying = word.ChildNodes()?.FirstOrDefault()?.ChildNodes()?.FirstOrDefault();
                TypeInfo semanticTypeInfo = typeQuerying != null ? semanticModel.GetTypeInfo(typeQuerying) : default(TypeInfo);
                ITypeSymbol objType = semanticTypeInfo.Type ?? semanticTypeInfo.ConvertedType;
                if (objType != null)
                {
                    typeInfo = objType.ToString();
                }
            }
            else if (word is Microsoft.CodeAnalysis.CSharp.Syntax.PropertyDeclarationSyntax propertyDeclaration && propertyDeclaration.Type != null)
            {
                // The type is taken from the syntax as written, so "List<int>" stays unqualified.
                typeInfo = propertyDeclaration.Type.ToString();
            }
            else if (word is Microsoft.CodeAnalysis.CSharp.Syntax.ParameterSyntax parameterSyntax && parameterSyntax.Type != null)
            {
                typeInfo = parameterSyntax.Type.ToString();
            }
            else if (word is Microsoft.CodeAnalysis.CSharp.Syntax.IdentifierNameSyntax wordI)
            {
                TypeInfo info = Microsoft.CodeAnalysis.CSharp.CSharpExtensions.GetTypeInfo(semanticModel, wordI);
                if (info.Type != null)
                {
                    typeInfo = $"{info.Type}";
                    string name = wordI.ToString();
                    // The name is appended unless the type string already ends with it: identifier
                    // "Console" keeps "System.Console" as is, while a variable "count" of type int
                    // gives "int count".
                    if (!typeInfo.EndsWith(name))
                    {
                        typeInfo = $"{typeInfo} {name}";
                    }
                }
            }

            if (string.IsNullOrEmpty(typeInfo))
            {
                SymbolInfo symbolInfo = semanticModel.GetSymbolInfo(word);
                if (symbolInfo.Symbol != null)
                {
                    typeInfo = HoverInfoBuilder.Build(symbolInfo, typeInfo);
                }
            }

            // Text rejected by the filter is treated like missing information, so the caller sees
            // null in both cases.
            if (!string.IsNullOrEmpty(typeInfo) && AllowedCodeProvider.IsAllowed(typeInfo))
            {
                // The span covers the whole node, not just the token under the caret.
                Location location = word.GetLocation();

                HoverInfoResult result = new HoverInfoResult
                {
                    Information = typeInfo,
                    OffsetFrom = location.SourceSpan.Start,
                    OffsetTo = location.SourceSpan.End
                };

                return result;
            }

            return null;
        }
    }
}
