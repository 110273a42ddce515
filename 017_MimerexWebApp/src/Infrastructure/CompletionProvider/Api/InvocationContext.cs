using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Mimerex.WebApp.Infrastructure.CompletionProvider.Api;

/// <summary>
/// Represents context of an invocation of a method, constructor or attribute.
/// </summary>
internal class InvocationContext
{
    /// <summary>
    /// Retrieves information about a method, constructor or attribute invocation,
    /// or returns <see langword="null"/> if no invocation is taking place at the position specified.
    /// </summary>
    /// <param name="document">Document to retrieved data from.</param>
    /// <param name="position">Index of the file at which retrieval should take place.</param>
    /// <param name="cancellationToken">A token holding information about a cancellation request.</param>
    /// <returns>Object representing context of the invocation</returns>
    public static async Task<InvocationContext?> GetInvocation(
        Document document, int position, CancellationToken cancellationToken
    )
    {
        var syntaxTree = await document.GetSyntaxTreeAsync(cancellationToken);
        var root = await syntaxTree!.GetRootAsync(cancellationToken);
        // The walk goes up from the token at position, so the innermost enclosing call wins: in
        // Foo(Bar(|)) the context is Bar.
        var syntaxToken = root.FindToken(position);
        var currentNode = syntaxToken.Parent;

        while (currentNode is not null)
        {
            // Checked on every step up the tree, because deep trees can make the walk long.
            cancellationToken.ThrowIfCancellationRequested();

            // The argument list span includes both parentheses. TextSpan.Contains excludes the
            // end, so the cursor on "(" matches but the cursor just after ")" does not.
            if (currentNode is InvocationExpressionSyntax invocation
                && invocation.ArgumentList.Span.Contains(position))
            {
                // The semantic model is only requested once a match is found, so positions outside
                // any call never pay for it.
                var semModel = await document.GetSemanticModelAsync(cancellationToken);
                // Receiver is the invoked expression, e.g. "obj.Method" in obj.Method(x), not the
                // whole invocation.
                return new InvocationContext(semModel!, position, invocation.Expression, invocation.ArgumentList);
            }

            // Covers both new Foo(...) and target-typed new(...). ArgumentList is null for new Foo
            // { ... }, and "== true" treats that as no match.
            if (currentNode is BaseObjectCreationExpressionSyntax creation
                && creation.ArgumentList?.Span.Contains(position) == true)
            {
                var semModel = await document.GetSemanticModelAsync(cancellationToken);
                return new InvocationContext(semModel!, position, creation, creation.ArgumentList);
            }

            if (currentNode is AttributeSyntax attribute
                && attribute.ArgumentList?.Span.Contains(position) == true)
            {
                var semModel = await document.GetSemanticModelAsync(cancellationToken);
                return new InvocationContext(semModel!, position, attribute, attribute.ArgumentList);
            }

            currentNode = currentNode.Parent;
        }

        // Reached when the position is in no argument list, e.g. on a method name or outside any
        // call.
        return null;
    }

    /// <summary>
    /// Represents a semantic model of a complete Syntax Tree and all its symbols.
    /// </summary>
    public SemanticModel SemanticModel { get; }

    /// <summary>
    /// Position in which this class instance was created.
    /// </summary>
    public int Position { get; }

    /// <summary>
    /// Specifies target syntax node on which method is being invoked. For constructor and attribute invocations it is the whole creation expression or attribute.
    /// </summary>
    public SyntaxNode Receiver { get; }

    /// <summary>
    /// Collection of all arguments specified in method, constructor or attribute declaration.
    /// </summary>
    public IEnumerable<TypeInfo> ArgumentTypes { get; }

    /// <summary>
    /// Collection of syntax tokens of type <see cref="SyntaxKind.CommaToken"/>.
    /// </summary>
    public IEnumerable<SyntaxToken> Separators { get; }
    
    /// <summary>
    /// <see langword="true"/>, if invocation occurs in static context, otherwise <see langword="false"/>.
    /// </summary>
    public bool IsInStaticContext { get; }

    /// <summary>
    /// Initializes invocation context of type <see cref="InvocationExpressionSyntax"/> and specified parameters.
    /// </summary>
    /// <param name="semModel">A semantic model of analyzed SyntaxTree.</param>
    /// <param name="position">Position in which this class instance was created.</param>
    /// <param name="receiver">Syntax node on which a method is being invoked.</param>
    /// <param name="argList">Syntax node encompassing all method's arguments.</param>
    public InvocationContext(
        SemanticModel semModel, int position, SyntaxNode receiver, ArgumentListSyntax argList
    )
    {
        SemanticModel = semModel;
        Position = position;
        Receiver = receiver;
        // Deferred Select: GetTypeInfo runs again each time ArgumentTypes is enumerated.
        ArgumentTypes = argList.Arguments.Select(argument => semModel.GetTypeInfo(argument.Expression));
        // With n arguments there are n-1 commas, e.g. Foo(a, b, c) has two.
        Separators = argList.Arguments.GetSeparators();
    }

    /// <summary>
    /// Initializes invocation context of type <see cref="AttributeSyntax"/> and specified parameters.
    /// </summary>
    /// <param name="semModel">A semantic model of analyzed SyntaxTree.</param>
    /// <param name="position">Position in which this class instance was created.</param>
    /// <param name="receiver">Syntax node on which a method is being invoked.</param>
    /// <param name="argList">Syntax node encompassing all method's arguments.</param>
    public InvocationContext(
        SemanticModel semModel, int position, SyntaxNode receiver, AttributeArgumentListSyntax argList
    )
    {
        SemanticModel = semModel;
        Position = position;
        Receiver = receiver;
        // For a named attribute argument such as Name = "x", only the value expression's type is
        // taken.
        ArgumentTypes = argList.Arguments.Select(argument => semModel.GetTypeInfo(argument.Expression));
        Separators = argList.Arguments.GetSeparators();
    }
}
