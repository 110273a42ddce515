namespace Mimerex.WebApp.Infrastructure.CompletionProvider.Api;

/// <summary>
/// What the code-completion endpoints answer: tab completion, signature help, hover information
/// or a code check.
/// </summary>
public interface IResponse
{
}
