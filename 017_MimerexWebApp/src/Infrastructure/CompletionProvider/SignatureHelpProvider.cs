using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Mimerex.WebApp.Infrastructure.CompletionProvider.Api;

namespace Mimerex.WebApp.Infrastructure.CompletionProvider
{
    /// <summary>
    /// The overloads of the method, constructor or attribute being called at a position of the
    /// script, with the parameter the cursor is in (commas before it) and the first overload that
    /// takes the arguments written so far. Overloads AllowedCodeProvider rejects are left out;
    /// null when the position is in no argument list or nothing is left.
    /// </summary>
    class SignatureHelpProvider
    {
        public async Task<SignatureHelpResult> Provide(Document document, int position, SemanticModel semanticModel, CancellationToken cancellationToken)
        {
            InvocationContext invocation = await InvocationContext.GetInvocation(document, position, cancellationToken);
            if (invocation == null)
            {
                return null;
            }

            // The cached model is used when it was built from the invocation's tree.
            SemanticModel model = semanticModel?.SyntaxTree == invocation.Receiver.SyntaxTree ? semanticModel : invocation.SemanticModel;

            List<IMethodSymbol> methods = GetMethods(model, invocation.Receiver)
                .Where(m => AllowedCodeProvider.IsAllowed(m.ToDisplayString()))
                .ToList();
            if (methods.Count == 0)
            {
                return null;
            }

            List<TypeInfo> argumentTypes = invocation.ArgumentTypes.ToList();
            int activeSignature = methods.FindIndex(m => Accepts(model.Compilation, m, argumentTypes));

            return new SignatureHelpResult
            {
                Signatures = methods.Select(BuildSignature).ToArray(),
                ActiveParameter = invocation.Separators.Count(s => s.Span.End <= position),
                ActiveSignature = Math.Max(activeSignature, 0)
            };
        }

        private static IEnumerable<IMethodSymbol> GetMethods(SemanticModel model, SyntaxNode receiver)
        {
            switch (receiver)
            {
                case BaseObjectCreationExpressionSyntax:
                case AttributeSyntax:
                    // A constructor call: every constructor of the created (or attribute) type.
                    ITypeSymbol created = model.GetTypeInfo(receiver).Type
                        ?? (model.GetSymbolInfo(receiver).Symbol ?? model.GetSymbolInfo(receiver).CandidateSymbols.FirstOrDefault())?.ContainingType;
                    return (created as INamedTypeSymbol)?.InstanceConstructors ?? Enumerable.Empty<IMethodSymbol>();
                default:
                    return model.GetMemberGroup(receiver).OfType<IMethodSymbol>();
            }
        }

        /// <summary>
        /// Whether the overload takes as many arguments as are written, each convertible to its
        /// parameter (an argument of unknown type fits any).
        /// </summary>
        private static bool Accepts(Compilation compilation, IMethodSymbol method, List<TypeInfo> argumentTypes)
        {
            bool hasParams = method.Parameters.Length > 0 && method.Parameters[^1].IsParams;
            if (argumentTypes.Count > method.Parameters.Length && !hasParams)
            {
                return false;
            }

            for (int i = 0; i < argumentTypes.Count; i++)
            {
                ITypeSymbol argumentType = argumentTypes[i].Type ?? argumentTypes[i].ConvertedType;
                IParameterSymbol parameter = method.Parameters[Math.Min(i, method.Parameters.Length - 1)];
                ITypeSymbol parameterType = parameter.IsParams && i >= method.Parameters.Length - 1 && parameter.Type is IArrayTypeSymbol array
                    ? array.ElementType
                    : parameter.Type;
                if (argumentType != null && !compilation.ClassifyCommonConversion(argumentType, parameterType).IsImplicit)
                {
                    return false;
                }
            }

            return true;
        }

        private static Signatures BuildSignature(IMethodSymbol method)
        {
            XElement documentation = ParseDocumentation(method.GetDocumentationCommentXml());
            return new Signatures
            {
                Label = method.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat),
                Documentation = documentation?.Element("summary")?.Value.Trim() ?? string.Empty,
                Parameters = method.Parameters.Select(p => new Parameter
                {
                    Label = p.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat),
                    Documentation = documentation?.Elements("param").FirstOrDefault(e => (string)e.Attribute("name") == p.Name)?.Value.Trim()
                }).ToArray()
            };
        }

        private static XElement ParseDocumentation(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                return null;
            }

            try
            {
                return XElement.Parse(xml);
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
        }
    }
}
