/*
 * Answers one chatbot turn. It builds a system prompt from the person's profile, replays the
 * recent history and calls an Azure OpenAI chat model through Semantic Kernel, with a
 * ChatToolService instance registered as a plugin. The model's reply is deserialized as a
 * RagAnswer. Its answer text is rendered to HTML, and tiles held by the plugin after the call are
 * rendered too, but only those whose prefixed ids the model listed as used. The order matters: the
 * plugin gets its PersonId before it joins the kernel, and it is read only after the model call.
 * Token usage from the reply metadata is recorded under the "Chatbot" component.
 */
using Mimerex.API.AI.Infrastructure;
using Mimerex.API.AI.Model;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.Common.Model.ExternalServices;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Common.Chatbot;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using Markdig;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using Newtonsoft.Json;
using System.Globalization;
using System.Web;

namespace Mimerex.WebApp.Service.Common
{
    using API = Mimerex.API.SD.Repository.Interfaces;

    public class ChatService : IChatService
    {
        /// <summary>
        /// This pipeline renders the fixed error messages. HTML is left enabled because the error
        /// Html is built from literal p tags.
        /// </summary>
        private static readonly MarkdownPipeline markdownPipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Use<TargetBlankLinkExtension>().Build();
        /// <summary>
        /// This pipeline renders model answers. DisableHtml makes raw HTML in the answer come out
        /// as text rather than as markup, while Markdown formatting still applies.
        /// </summary>
        private static readonly MarkdownPipeline answerMarkdownPipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Use<TargetBlankLinkExtension>().DisableHtml().Build();

        private IPropertyRepository propertyRepository;
        /// <summary>
        /// The service provider is used to resolve a ChatToolService on every ChatAsync call.
        /// </summary>
        private IServiceProvider serviceProvider;
        private IChatModelService chatModelService;
        private IPersonService personService;
        private API.IAccountRepository accountRepository;

        /// <summary>
        /// These settings are built once per instance. Auto lets the model call the kernel's plugin
        /// functions. ResponseFormat asks for JSON shaped like RagAnswer, which ChatAsync
        /// deserializes later.
        /// </summary>
        private readonly OpenAIPromptExecutionSettings openAIPromptExecutionSettings;

        public ChatService(IPropertyRepository propertyRepository, IServiceProvider serviceProvider, IChatModelService chatModelService,
            IPersonService personService, API.IAccountRepository accountRepository)
        {
            this.propertyRepository = propertyRepository;
            this.serviceProvider = serviceProvider;
            this.chatModelService = chatModelService;
            this.personService = personService;
            this.accountRepository = accountRepository;

            this.openAIPromptExecutionSettings = new OpenAIPromptExecutionSettings
            {
                FunctionChoiceBehavior = FunctionChoiceBehavior.Auto(),
                ResponseFormat = typeof(RagAnswer)
            };
        }

        public async Task<ChatResponse> ChatAsync(int personId, List<ChatMessageModel> history, bool isDebugOn = false, CancellationToken cancellationToken = default)
        {
            string prompt = GetPrompt(personId);

            var chatHistory = new ChatHistory(prompt);
            // A null history counts as empty. Only the last ten entries are kept, in their order;
            // for example, 14 messages keep messages 5 to 14. Null entries are skipped after that
            // cut, so fewer than ten may remain.
            foreach (var m in (history ?? new List<ChatMessageModel>()).TakeLast(10))
            {
                if (m == null) continue;
                // The match is exact and case-sensitive, so any role other than "user", including
                // null, becomes Assistant.
                var role = m.Role == "user" ? AuthorRole.User : AuthorRole.Assistant;
                chatHistory.Add(new ChatMessageContent(role, m.Content ?? string.Empty));
            }

            var kernel = GetKernel();
            // PersonId must be set before the model can invoke the plugin's functions. Afterwards
            // the collections on this same instance are the only source of tiles for the response.
            ChatToolService plugin = serviceProvider.GetRequiredService<ChatToolService>();
            plugin.PersonId = personId;

            kernel.Plugins.AddFromObject(plugin, "Mimerex");
            var chatService = kernel.GetRequiredService<IChatCompletionService>();

            ChatMessageContent response = new ChatMessageContent();

            try
            {
                // With automatic function choice, this call may run plugin functions before it
                // returns the final message.
                response = await chatService.GetChatMessageContentAsync(chatHistory, openAIPromptExecutionSettings, kernel, cancellationToken);
            }
            catch
            {
                // Any exception from the model call, cancellation included, ends in a fixed
                // localized message instead of propagating.
                return new ChatResponse()
                {
                    Text = Localization.SomethingIsNotRight + "\n" + Localization.AIModelOverloaded,
                    Html = Markdown.ToHtml($@"<p>{Localization.SomethingIsNotRight}</p><p>{Localization.AIModelOverloaded}</p>", markdownPipeline)
                };
            }

            // Token usage logování
            if (response.Metadata != null && response.Metadata.TryGetValue("Usage", out object? usageObj) &&
                usageObj is OpenAI.Chat.ChatTokenUsage usage)
            {
                // The usage step is skipped when the metadata has no "Usage" entry of type
                // ChatTokenUsage. Input, output and total counts go in under separate keys.
                ExternalServiceType type = ExternalServiceType.AzureOpenAI;
                string componentId = "Chatbot";
                ExternalService.UpdateTodayValue(type, "PromptTokens", componentId, null, usage.InputTokenCount);
                ExternalService.UpdateTodayValue(type, "CompletionTokens", componentId, null, usage.OutputTokenCount);
                ExternalService.UpdateTodayValue(type, "TotalTokens", componentId, null, usage.TotalTokenCount);
            }

            // A whitespace-only or empty reply, or the JSON literal null, leaves raw null and
            // leads to the generic message.
            string? replyText = response?.Content;

            // Zpracování odpovědi
            RagAnswer? raw = string.IsNullOrWhiteSpace(replyText) ? null : JsonConvert.DeserializeObject<RagAnswer>(replyText);
            if (raw is null)
            {
                return new ChatResponse()
                {
                    Text = Localization.SomethingIsNotRight,
                    Html = Markdown.ToHtml(Localization.SomethingIsNotRight, markdownPipeline)
                };
            }

            string finalText = raw.Answer ?? string.Empty;

            // Sestavení odpovědi
            HashSet<string> usedIds = raw.UsedSourceIds?.ToHashSet() ?? new HashSet<string>();
            List<string> callData = plugin.CallData ?? new List<string>();
            // Debug output appears only when debugging is on and there is at least one used ID or
            // tool-call record; used IDs and tool-call text are HTML-encoded because they are
            // placed inside raw HTML.
            string debugInfo = isDebugOn && (usedIds.Count > 0 || callData.Count > 0)
                ? $"<pre>Used IDs: {HttpUtility.HtmlEncode(string.Join(", ", usedIds))}\r\n{HttpUtility.HtmlEncode(string.Join("\n", callData))}\r\n</pre>"
                : string.Empty;

            // If tickets were created during the call, the response carries the answer and the
            // created tickets only, and all source tiles are left out.
            var createdTickets = (plugin.CreatedTickets ?? new List<BaseTileModel>());
            if (createdTickets.Count > 0)
            {
                return new ChatResponse()
                {
                    Text = finalText,
                    Html = Markdown.ToHtml(finalText, answerMarkdownPipeline),
                    CreatedTickets = string.Join('\n', createdTickets.Select(t => t.Html)),
                    DebugInfo = debugInfo
                };
            }

            // Each collection is deduplicated by Id and filtered to the ids the model cited. For
            // example, Articles with ids 12, 12 and 15 and used ids {"article-12"} give one tile
            // for 12. The internal and external article HTML are joined with a newline, and Trim
            // drops that separator when either part is empty.
            return new ChatResponse()
            {
                Text = finalText,
                Html = Markdown.ToHtml(finalText, answerMarkdownPipeline),
                Articles = (string.Join('\n', (plugin.Articles ?? new List<KnowledgeTile>()).DistinctBy(a => a.Id)
                                    .Where(a => usedIds.Contains($"article-{a.Id}")).Select(a => BaseTileModel.GetKnowledgeTileFromModel(a).Html)) + "\n" +
                            string.Join('\n', (plugin.ExternalArticles ?? new List<KnowledgeTile>()).DistinctBy(a => a.Id)
                                    .Where(a => usedIds.Contains($"external-{a.Id}")).Select(a => BaseTileModel.GetKnowledgeTileFromModel(a).Html))
                        ).Trim(),
                Assets = string.Join('\n', (plugin.Assets ?? new List<BaseTileModel>()).DistinctBy(a => a.Id)
                                    .Where(a => usedIds.Contains($"asset-{a.Id}")).Select(a => a.Html)),
                News = string.Join('\n', (plugin.News ?? new List<BaseTileModel>()).DistinctBy(a => a.Id)
                                    .Where(a => usedIds.Contains($"news-{a.Id}")).Select(n => n.Html)),
                Tickets = string.Join('\n', (plugin.Tickets ?? new List<BaseTileModel>()).DistinctBy(a => a.Id)
                                    .Where(a => usedIds.Contains($"ticket-{a.Id}")).Select(t => t.Html)),
                Services = string.Join('\n', (plugin.Services ?? new List<BaseTileModel>()).DistinctBy(a => a.Id)
                                    .Where(a => usedIds.Contains($"service-{a.Id}")).Select(s => s.Html)),
                DebugInfo = debugInfo
            };
        }

        /// <summary>
        /// Builds the system prompt by filling the Chatbot template with the person's name,
        /// organization, department, work position and the English name of their language.
        /// </summary>
        private string GetPrompt(int personId)
        {
            var person = personService.GetById(personId);
            CultureInfo language = personService.GetLanguage(person);

            string account = string.Empty;
            // The organization stays empty when the person has no account id or the lookup returns
            // null.
            if (person.liAccountId.HasValue)
                account = accountRepository.GetById(person.liAccountId.Value)?.sAccount ?? string.Empty;

            var v = new PromptVariables
            {
                UserName = person.sPerson,
                UserOrganization = account,
                UserDepartment = person.sPersonDepartment ?? string.Empty,
                UserWorkPosition = person.sPersonWorkPosition ?? string.Empty,
                UserLanguage = language.EnglishName
            };

            var prompt = chatModelService.GetPromptWithVariables(ChatPrompt.Chatbot, v);
            return prompt;
        }

        /// <summary>
        /// A new kernel is built on every call from the stored Azure OpenAI URL and key and from
        /// the deployment name. It throws when either setting is missing or whitespace. ChatAsync
        /// calls this before its try block, so that exception reaches the caller.
        /// </summary>
        private Kernel GetKernel()
        {
            string? azureUrl = propertyRepository.AzureOpenAI_Url.Value;
            string? azureApiKey = propertyRepository.AzureOpenAI_Key.Value;
            string deploymentName = chatModelService.GetDeploymentName();

            if (!string.IsNullOrWhiteSpace(azureUrl) && !string.IsNullOrWhiteSpace(azureApiKey))
            {
                var builder = Kernel.CreateBuilder();

                builder.AddAzureOpenAIChatCompletion(
                    deploymentName: deploymentName,
                    endpoint: azureUrl!,
                    apiKey: azureApiKey!
                );

                return builder.Build();
            }

            throw new InvalidOperationException("OpenAI configuration is missing.");
        }
    }
}
