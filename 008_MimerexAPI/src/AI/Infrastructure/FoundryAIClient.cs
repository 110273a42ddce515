/*
 * Wraps an Azure OpenAI client to produce embeddings and chat completions, mapping SDK results
 * into the application's EmbeddingCreateResponse and UsageResponse models. Each public method gets
 * a deployment-specific sub-client from the one AzureOpenAIClient built in the constructor, sends
 * a single request and converts token usage through MapUsage. A ClientResultException from the
 * service call is logged and turned by CreateException into a rate-limit, context-length or
 * general request exception, so callers can branch on exception type instead of status codes.
 */
using Mimerex.API.AI.Exceptions;
using Mimerex.API.AI.Infrastructure.Interfaces;
using Mimerex.API.AI.Model;
using Azure.AI.OpenAI;
using Azure.AI.OpenAI.Chat;
using NLog;
using OpenAI.Chat;
using OpenAI.Embeddings;
using System;
using System.ClientModel;
using System.ClientModel.Primitives;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Infrastructure
{
    public class FoundryAIClient : IAIClient
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        
        private readonly AzureOpenAIClient client;

        internal FoundryAIClient(AssistantSettings settings, string azureUrl, string azureKey)
        {
            client = new AzureOpenAIClient(new Uri(azureUrl), new ApiKeyCredential(azureKey));
        }

        public async Task<EmbeddingCreateResponse> GetEmbeddingResponseAsync(string model, string input, int? dimensions, CancellationToken cancellationToken)
        {
            // The model argument is used as the Azure deployment name, not a model family name.
            var embeddingClient = client.GetEmbeddingClient(deploymentName: model);

            var embeddingOptions = new EmbeddingGenerationOptions();

            // When no dimension count is given, the option stays unset and the service uses the
            // model's default size.
            if (dimensions.HasValue) embeddingOptions.Dimensions = dimensions;

            try
            {
                // Only one input string is sent, so the result collection is read at index 0 only.
                var result = await embeddingClient.GenerateEmbeddingsAsync(new[] { input }, embeddingOptions, cancellationToken);
                var embeddingCollection = result.Value;
                var embedding = embeddingCollection[0];

                return new EmbeddingCreateResponse
                {
                    Model = model,
                    Data = new List<EmbeddingResponse>([new EmbeddingResponse
                    {
                        Index = embedding.Index,
                        Embedding = embedding.ToFloats().ToArray().ToList()
                    }]),
                    Usage = MapUsage(embeddingCollection.Usage.InputTokenCount, null, embeddingCollection.Usage.TotalTokenCount)
                };
            }
            catch (ClientResultException ex)
            {
                throw CreateException(ex);
            }
        }

        public async Task<(string content, UsageResponse usage)> GetChatCompletionAsync(string model, string systemMessage, string userMessage, int maxResponseTokenCount, CancellationToken cancellationToken)
        {
            var chatClient = client.GetChatClient(model);

            var messages = new List<ChatMessage>();
            if (!string.IsNullOrEmpty(systemMessage))
                messages.Add(new SystemChatMessage(systemMessage));

            messages.Add(new UserChatMessage(userMessage));

            // Deserializing an empty JSON object yields a ChatCompletionOptions with every field
            // unset.
            var options = ModelReaderWriter.Read<ChatCompletionOptions>(BinaryData.FromString("{}"));

            // A zero or negative limit leaves the output length unset, so the service default
            // applies.
            if (maxResponseTokenCount > 0)
            {
                options.MaxOutputTokenCount = maxResponseTokenCount;
                // Makes the limit go out as max_completion_tokens rather than the older max_tokens
                // field. The Azure.AI.OpenAI package marks it as for evaluation (AOAI001).
#pragma warning disable AOAI001
                options.SetNewMaxCompletionTokensPropertyEnabled();
#pragma warning restore AOAI001
            }

            try
            {
                var result = await chatClient.CompleteChatAsync(messages, options, cancellationToken);
                var completion = result.Value;

                // Joins all text parts of the reply and swaps a placeholder signature for the
                // system name.
                string message = GetCompletionText(completion);

                // For example, 120 input and 30 output tokens give PromptTokens 120,
                // CompletionTokens 30 and TotalTokens as the service reports it.
                UsageResponse usage = MapUsage(
                    completion.Usage.InputTokenCount,
                    completion.Usage.OutputTokenCount,
                    completion.Usage.TotalTokenCount
                );

                return (message, usage);
            }
            catch (ClientResultException ex)
            {
                throw CreateException(ex);
            }
        }

        private static string GetCompletionText(ChatCompletion completion)
        {
            return string.Concat(completion.Content
                .Select(c => c.Text))
                .Replace("[Your Name]", "Mimerex System");
        }

        /// <summary>
        /// completionTokens is nullable because embedding calls have no output token count and pass
        /// null.
        /// </summary>
        private static UsageResponse MapUsage(
            int promptTokens,
            int? completionTokens,
            int totalTokens)
        {
            return new UsageResponse
            {
                PromptTokens = promptTokens,
                CompletionTokens = completionTokens,
                TotalTokens = totalTokens
            };
        }

        private static Exception CreateException(ClientResultException ex)
        {
            Logger.Error(ex, "Azure API Error {Code}: {Message}", ex.Status, ex.Message);

            // Checked first, so a 429 always maps to TokenRateException, with the raw message kept
            // in JsonResponse.
            if (ex.Status == 429)
                return new TokenRateException("Token rate limit exceeded.", ex) { JsonResponse = ex.Message };

            // Only a 400 whose message contains this phrase, in any letter case, counts as a
            // context overflow.
            if (ex.Status == 400 && ex.Message.Contains("maximum input length is", StringComparison.OrdinalIgnoreCase))
                return new MaxContextLengthExceededException(ex.Message, ex);

            // Any other status, such as a 400 without that phrase or a 500, becomes an
            // AIRequestException that keeps the status.
            return new AIRequestException(ex.Message, ex) { StatusCode = ex.Status };
        }
    }
}
