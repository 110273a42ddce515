/*
 * Creates AI clients and probes Azure OpenAI embedding and chat endpoints. GetAIClient uses the
 * stored assistant settings together with the stored URL and key. The two test methods instead
 * build a client from default AssistantSettings and a caller-supplied URL and key, then send one
 * small request. They report the outcome as a string: null on success, the status code name on an
 * HTTP failure, or the exception message when anything throws.
 */
namespace Mimerex.API.AI.Service.Implementation
{
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    using Mimerex.API.AI.Infrastructure;
    using Mimerex.API.AI.Model;
    using Mimerex.API.AI.Repository;
    using Mimerex.API.Common.Repository;
    using Mimerex.API.Common.Service.Implementation;

    using NLog;

    internal class AssistantClientService : ServiceBase, IAssistantClientService
    {
        private IAIClientFactory aiClientFactory;
        private IPropertyRepository propertyRepository;
        private IAssistantSettingsRepository assistantSettingsRepository;

        public AssistantClientService(IAIClientFactory aiClientFactory,
            IPropertyRepository propertyRepository,
            IAssistantSettingsRepository assistantSettingsRepository)
        {
            this.aiClientFactory = aiClientFactory;
            this.propertyRepository = propertyRepository;
            this.assistantSettingsRepository = assistantSettingsRepository;
        }

        public AIClient GetAIClient()
        {
            // Settings, URL and key are read again on every call, and the factory builds a new
            // client each time.
            return aiClientFactory.Create(assistantSettingsRepository.Get(), propertyRepository.AzureOpenAI_Url.Value, propertyRepository.AzureOpenAI_Key.Value);
        }

        public async Task<string> TestEmbeddingConnectionAsync(string embeddingsModelName, string embeddingsDeploymentName, string azureUrl, string azureKey, CancellationToken cancellationToken)
        {
            Log.Trace("");

            try
            {
                // Default settings keep the test independent of saved configuration; the request's
                // Dimensions comes from these defaults.
                AssistantSettings assistantSettings = new();
                AIClient aiClient = aiClientFactory.Create(assistantSettings, azureUrl, azureKey);
                
                // The deployment name wins for the URL path when it is non-empty. For example, an
                // empty deployment name and model "m" give the path "m/embeddings".
                string deploymentOrModelName = !string.IsNullOrEmpty(embeddingsDeploymentName)
                    ? embeddingsDeploymentName
                    : embeddingsModelName;
                // The body carries the model name even when the path uses the deployment name.
                var request = new { model = embeddingsModelName, input = "Test connection", dimensions = assistantSettings.Dimensions };
                HttpResponseMessage response = await aiClient.GetAzureResponseAsync($"{deploymentOrModelName}/embeddings", request, cancellationToken);

                // Callers treat null as a successful connection.
                return response.IsSuccessStatusCode ? null : response.StatusCode.ToString();
            }
            catch (System.Exception ex)
            {
                Log.Trace(ex, "");

                // Every exception, cancellation included, comes back as its message instead of
                // propagating.
                return ex.Message;
            }
        }

        public async Task<string> TestChatConnectionAsync(string chatModelName, string chatDeploymentName, string azureUrl, string azureKey, CancellationToken cancellationToken)
        {
            Log.Trace("");

            try
            {
                AssistantSettings assistantSettings = new();
                AIClient aiClient = aiClientFactory.Create(assistantSettings, azureUrl, azureKey);

                string deploymentOrModelName = !string.IsNullOrEmpty(chatDeploymentName) ? chatDeploymentName : chatModelName;
                // A fixed system and user greeting is sent, and max_tokens caps the reply at 100
                // tokens to keep the probe small.
                var request = new
                              {
                                  max_tokens = 100,
                                  messages = new List<object>
                                             {
                                                 new { role = "system", content = "You are an assistant that answers to the greeting." },
                                                 new { role = "user", content = "Hi!" }
                                             }
                              };
                HttpResponseMessage response = await aiClient.GetAzureResponseAsync($"{deploymentOrModelName}/chat/completions", request, cancellationToken);

                // Same result contract as the embedding test: null on success, otherwise the
                // status code name.
                return response.IsSuccessStatusCode ? null : response.StatusCode.ToString();
            }
            catch (System.Exception ex)
            {
                Log.Trace(ex, "");

                return ex.Message;
            }
        }
    }
}
