/*
 * Builds AI clients from the stored assistant settings and the Azure OpenAI URL and key
 * properties, and tests embedding and chat connections against a caller-supplied URL and key. Both
 * test methods return null when the call worked and an error text otherwise. A cancellation is
 * excluded from the catch filter and propagates to the caller.
 */
using Mimerex.API.AI.Infrastructure;
using Mimerex.API.AI.Infrastructure.Interfaces;
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Repository.Interfaces;
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;

namespace Mimerex.API.AI.Service;

internal class AssistantClientService : ServiceBase, IAssistantClientService
{
    private readonly IAIClientFactory aiClientFactory;
    private readonly IPropertyRepository propertyRepository;
    private readonly IAssistantSettingsRepository assistantSettingsRepository;

    public AssistantClientService(
        IAIClientFactory aiClientFactory,
        IPropertyRepository? propertyRepository,
        IAssistantSettingsRepository assistantSettingsRepository)
    {
        this.aiClientFactory = aiClientFactory;
        this.propertyRepository = propertyRepository!;
        this.assistantSettingsRepository = assistantSettingsRepository;
    }

    public AIClient GetAIClient()
    {
        // Settings are read on every call, so a changed configuration takes effect on the next
        // client created.
        var settings = assistantSettingsRepository.Get();
        return aiClientFactory.Create(settings, propertyRepository.AzureOpenAI_Url!.Value!, propertyRepository.AzureOpenAI_Key!.Value!);
    }

    public IAIClient GetFoundryAIClient()
    {
        var settings = assistantSettingsRepository.Get();
        return aiClientFactory.CreateFoundry(settings, propertyRepository.AzureOpenAI_Url!.Value!, propertyRepository.AzureOpenAI_Key!.Value!);
    }

    public async Task<string> TestEmbeddingConnectionAsync(
        string embeddingsModelName,
        string embeddingsDeploymentName,
        string azureUrl,
        string azureKey,
        CancellationToken cancellationToken)
    {
        Log.Trace();

        try
        {
            // A fresh default AssistantSettings is used instead of the stored one, so only the
            // supplied URL and key are exercised, and Dimensions is the default value.
            var model = new AssistantSettings();
            var aiClient = aiClientFactory.CreateFoundry(model, azureUrl, azureKey);
            const string content = "Test connection";

            // The deployment name wins when set. Otherwise the model name is used, so ("", "ada")
            // gives "ada".
            var deployment = !string.IsNullOrEmpty(embeddingsDeploymentName) ? embeddingsDeploymentName : embeddingsModelName;
            // The embedding itself is discarded, since reaching the return means the connection
            // worked.
            _ = await aiClient.GetEmbeddingResponseAsync(deployment, content, model.Dimensions, cancellationToken);
            return null!;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // Any failure other than cancellation is logged at trace level, and its message
            // becomes the returned error text.
            Log.Trace(e);
            return e.Message;
        }
    }

    public async Task<string> TestChatConnectionAsync(
        string chatModelName,
        string chatDeploymentName,
        string azureUrl,
        string azureKey,
        CancellationToken cancellationToken)
    {
        Log.Trace();

        try
        {
            var model = new AssistantSettings();
            var aiClient = aiClientFactory.CreateFoundry(model, azureUrl, azureKey);

            const string instructions = "You are an assistant that answers to the greeting.";
            const string userMessage = "Hi!";

            var deployment = !string.IsNullOrEmpty(chatDeploymentName) ? chatDeploymentName : chatModelName;
            var (content, _) = await aiClient.GetChatCompletionAsync(
                deployment,
                instructions,
                userMessage,
                100,
                cancellationToken);

            // An empty or null reply counts as a failure even though no exception was thrown, and
            // reports "Unknown Error".
            return string.IsNullOrEmpty(content) ? "Unknown Error" : null!;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Log.Trace(e);
            return e.Message;
        }
    }
}
