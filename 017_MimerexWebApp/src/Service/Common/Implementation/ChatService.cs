/*
 * Answers one chatbot turn for a person. It builds a system prompt from the person's profile and
 * locale, replays at most the last ten history messages, and sends them to an Azure OpenAI chat
 * model through a Semantic Kernel that has a tool plugin registered for that person. The model
 * must reply in the RagAnswer JSON shape. Its list of used source IDs filters the items the plugin
 * gathered during tool calls, and those items are returned as HTML next to the Markdown answer
 * rendered as HTML. Token usage is added to today's external-service counters when the response
 * reports it, and a new kernel is built on every call.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Service;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.ExternalServices;
using Mimerex.API.Common.Repository;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Common.Chatbot;
using Mimerex.WebApp.Models.Database;
using Markdig;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using OpenAI.Chat;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Threading;

namespace Mimerex.WebApp.Service.Common.Implementation;

public class ChatService : IChatService
{
    /// <summary>
    /// Shared by every instance; DisableHtml makes Markdig output raw HTML found in the model's
    /// answer as text instead of passing it through as markup.
    /// </summary>
    private static readonly MarkdownPipeline markdownPipeline = new MarkdownPipelineBuilder()
        .UseAdvancedExtensions()
        .DisableHtml()
        .Use<TargetBlankLinkExtension>()
        .Build();

    private IPropertyRepository _propertyRepository { get; }
    private IServiceProvider _serviceProvider { get; }
    private IChatModelService _chatModelService { get; }
    private readonly OpenAIPromptExecutionSettings openAIPromptExecutionSettings;

    public ChatService(IPropertyRepository propertyRepository, IServiceProvider serviceProvider, IChatModelService chatModelService)
    {
        _propertyRepository = propertyRepository;
        _serviceProvider = serviceProvider;
        _chatModelService = chatModelService;
        // Auto lets the model call the registered plugin functions on its own, and ResponseFormat
        // asks for JSON matching RagAnswer, which ChatAsync deserializes after the call.
        openAIPromptExecutionSettings = new OpenAIPromptExecutionSettings()
        {
            FunctionChoiceBehavior = FunctionChoiceBehavior.Auto(),
            ResponseFormat = typeof(RagAnswer)
        };
    }

    public async Task<ChatResponse> ChatAsync(int personId, List<ChatMessageModel> history, CancellationToken cancellationToken)
    {
        Models.Database.tPerson person = Models.Database.tPerson.Get(personId);
        string systemPrompt = GetPrompt(person);
        var chatHistory = new ChatHistory(systemPrompt);

        // Last 10 messages
        foreach (var message in history.TakeLast(10))
        {
            // Every role other than "user", including any system entries, is replayed as an
            // assistant message.
            var role = message.Role == "user"
                ? AuthorRole.User
                : AuthorRole.Assistant;

            chatHistory.Add(new Microsoft.SemanticKernel.ChatMessageContent(role, message.Content));
        }

        var kernel = GetKernel();
        // The person ID is set before registration so the plugin's functions act for this person,
        // and the plugin collects what it fetched in Articles, ExternalArticles, Assets, News,
        // Tickets and Services, which are read after the model call.
        var plugin = _serviceProvider.GetRequiredService<ChatToolService>();
        plugin.PersonId = personId;
        kernel.Plugins.AddFromObject(plugin, "Mimerex");

        var chatService = kernel.GetRequiredService<IChatCompletionService>();
        var response = await chatService.GetChatMessageContentAsync(chatHistory, openAIPromptExecutionSettings, kernel, cancellationToken);

        // Counters change only when the metadata holds a ChatTokenUsage under "Usage"; otherwise
        // nothing is recorded.
        if (response.Metadata is not null && response.Metadata.TryGetValue("Usage", out var usage))
        {
            if (usage is ChatTokenUsage u)
            {
                var type = ExternalServiceType.AzureOpenAI;
                var category = "Chatbot";
                ExternalService.UpdateTodayValue(type, "PromptTokens", category, null, u.InputTokenCount);
                ExternalService.UpdateTodayValue(type, "CompletionTokens", category, null, u.OutputTokenCount);
                ExternalService.UpdateTodayValue(type, "TotalTokens", category, null, u.TotalTokenCount);
            }
        }

        string raw = response.Content;
        // The content is expected to be JSON in the RagAnswer shape that ResponseFormat requested.
        var answer = Newtonsoft.Json.JsonConvert.DeserializeObject<RagAnswer>(raw);
        var usedIds = answer.UsedSourceIds.ToHashSet();

        // Items are matched by a kind prefix plus Id, so an article with Id 42 is kept only if the
        // model listed "article-42", and DistinctBy drops repeats when several tool calls returned
        // the same item.
        string articles = string.Join('\n',
            plugin.Articles.DistinctBy(a => a.Id)
                .Where(a => usedIds.Contains($"article-{a.Id}"))
                .Select(a => BaseTileModel.GetKnowledgeTileFromModel(a).Html));

        string externalArticles = string.Join('\n',
            plugin.ExternalArticles.DistinctBy(a => a.Id)
                .Where(a => usedIds.Contains($"external-{a.Id}"))
                .Select(a => BaseTileModel.GetKnowledgeTileFromModel(a).Html));

        // Articles joins knowledge and external tiles with a newline, and Trim removes the stray
        // newline when either list is empty.
        return new ChatResponse()
        {
            Text = answer.Answer,
            Html = Markdown.ToHtml(answer.Answer, markdownPipeline),
            Articles = (articles + "\n" + externalArticles).Trim(),
            Assets = string.Join('\n', plugin.Assets.DistinctBy(a => a.Id).Where(a => usedIds.Contains($"asset-{a.Id}")).Select(a => a.Html)),
            News = string.Join('\n', plugin.News.DistinctBy(a => a.Id).Where(a => usedIds.Contains($"news-{a.Id}")).Select(n => n.Html)),
            Tickets = string.Join('\n', plugin.Tickets.DistinctBy(a => a.Id).Where(a => usedIds.Contains($"ticket-{a.Id}")).Select(t => t.Html)),
            Services = string.Join('\n', plugin.Services.DistinctBy(a => a.Id).Where(a => usedIds.Contains($"service-{a.Id}")).Select(s => s.Html))
        };
    }

    private string GetPrompt(Models.Database.tPerson person)
    {
        // The locale ID becomes a CultureInfo whose EnglishName, such as "German (Germany)" for
        // 1031, tells the model which language to answer in.
        int localeId = person.LocaleId();
        var culture = new CultureInfo(localeId);

        var variables = new PromptVariables()
        {
            UserName = person.sPerson,
            UserOrganization = person.Account?.sAccount ?? String.Empty,
            UserDepartment = person.sPersonDepartment ?? String.Empty,
            UserWorkPosition = person.sPersonWorkPosition ?? String.Empty,
            UserLanguage = culture.EnglishName
        };

        string systemPrompt = _chatModelService.GetPromptWithVariables(ChatPrompt.Chatbot_System, variables);
        return systemPrompt;
    }

    private Kernel GetKernel()
    {
        string endpoint = _propertyRepository.AzureOpenAI_Url.Value;
        string key = _propertyRepository.AzureOpenAI_Key.Value;
        string model = _chatModelService.GetDeploymentName();

        // A blank endpoint or key throws here, so ChatAsync fails before any model request or
        // token accounting.
        if (!string.IsNullOrWhiteSpace(endpoint) && !string.IsNullOrWhiteSpace(key))
        {
            var builder = Kernel.CreateBuilder();
            builder.AddAzureOpenAIChatCompletion(model, endpoint, key);
            return builder.Build();
        }

        throw new InvalidOperationException("OpenAI configuration is missing.");
    }

    public sealed class RagAnswer
    {
        [Description("The answer generated by the model based on the question and the retrieved knowledge.")]
        public string Answer { get; set; } = string.Empty;

        /// <summary>
        /// These Description texts are carried into the response schema the model receives, so they
        /// act as instructions on how to fill the field.
        /// </summary>
        [Description("The list of data source IDs used by the model to generate the answer.\r\nUse these IDs to identify which knowledge base articles, assets, news, tickets, or services were referenced in the answer.\r\nWrite the list of IDs to display the source items to the user instead of listing the items in the Answer text.")]
        public List<string> UsedSourceIds { get; set; } = new List<string>();
    }
}
