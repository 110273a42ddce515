/*
 * Wraps a language-model endpoint in two async calls: a chat completion that returns the reply
 * text with its token usage, and an embedding request for one input string.
 */
using Mimerex.API.AI.Model;

namespace Mimerex.API.AI.Infrastructure.Interfaces;

public interface IAIClient
{
    Task<(string content, UsageResponse usage)> GetChatCompletionAsync(
        string model,
        string systemMessage,
        string userMessage,
        int maxResponseTokenCount,
        CancellationToken cancellationToken
    );

    Task<EmbeddingCreateResponse> GetEmbeddingResponseAsync(
        string model,
        string input,
        int? dimensions,
        CancellationToken cancellationToken
    );
}
