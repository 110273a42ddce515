using Mimerex.API.AI.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Infrastructure
{
    /// <summary>
    /// Calls the Azure OpenAI REST endpoints of one resource: POST
    /// {azureUrl}/openai/deployments/{deployment}/{operation} with the key in the api-key header
    /// and the request body as JSON. The newer client is FoundryAIClient.
    /// </summary>
    public class AIClient
    {
        private const string ApiVersion = "2024-10-21";

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private static readonly HttpClient httpClient = new HttpClient();

        private readonly string azureUrl;

        private readonly string azureKey;

        /// <summary>
        /// The body of the last response that was not a success; null until one comes.
        /// </summary>
        public string LastErrorResponse { get; private set; }

        internal AIClient(AssistantSettings settings, string azureUrl, string azureKey)
        {
            this.azureUrl = azureUrl;
            this.azureKey = azureKey;
        }

        /// <summary>
        /// Sends the body to the path below the resource's deployments and returns the raw
        /// response, e.g. "gpt-4o/chat/completions".
        /// </summary>
        public async Task<HttpResponseMessage> GetAzureResponseAsync(string path, object body)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, $"{azureUrl.TrimEnd('/')}/openai/deployments/{path}?api-version={ApiVersion}");
            request.Headers.Add("api-key", azureKey);
            request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return await httpClient.SendAsync(request);
        }

        /// <summary>
        /// Returns null when the service answers with an error; its body is then in
        /// LastErrorResponse.
        /// </summary>
        public EmbeddingCreateResponse? GetEmbeddingResponse(string model, object request)
        {
            var response = GetAzureResponseAsync($"{model}/embeddings", request).GetAwaiter().GetResult();
            var json = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
                LastErrorResponse = json;
                Logger.Warn("Embedding request failed with {StatusCode}", response.StatusCode);
                return null;
            }

            var result = JObject.Parse(json);
            return new EmbeddingCreateResponse
            {
                Model = (string)result["model"] ?? model,
                Data = result["data"]!.Select(d => new EmbeddingResponse
                {
                    Index = (int)d["index"]!,
                    Embedding = d["embedding"]!.Select(v => (float)v).ToList()
                }).ToList(),
                Usage = ReadUsage(result["usage"])
            };
        }

        /// <summary>
        /// Returns the text of the first choice with the usage; on an error response the text is
        /// null, the usage is null and the body is in LastErrorResponse.
        /// </summary>
        public (string content, UsageResponse usage) GetSummaryFromChatCompletions(string model, object body)
        {
            var response = GetAzureResponseAsync($"{model}/chat/completions", body).GetAwaiter().GetResult();
            var json = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
                LastErrorResponse = json;
                Logger.Warn("Chat completion request failed with {StatusCode}", response.StatusCode);
                return (null, null);
            }

            var result = JObject.Parse(json);
            return ((string)result["choices"]?[0]?["message"]?["content"], ReadUsage(result["usage"]));
        }

        /// <summary>
        /// The solution proposal is one chat completion, answered as GetSummaryFromChatCompletions
        /// answers.
        /// </summary>
        public (string content, UsageResponse usage) GetSolutionProposal(string model, object body)
            => GetSummaryFromChatCompletions(model, body);

        private static UsageResponse ReadUsage(JToken usage)
        {
            if (usage == null)
            {
                return null;
            }

            return new UsageResponse
            {
                PromptTokens = (int?)usage["prompt_tokens"] ?? 0,
                CompletionTokens = (int?)usage["completion_tokens"],
                TotalTokens = (int?)usage["total_tokens"] ?? 0
            };
        }
    }
}
