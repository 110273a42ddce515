using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Completion;
using Microsoft.CodeAnalysis.Tags;
using Mimerex.WebApp.Infrastructure.CompletionProvider.Api;
using Mimerex.WebApp.Infrastructure.CompletionProvider.Snippets;

namespace Mimerex.WebApp.Infrastructure.CompletionProvider
{
    /// <summary>
    /// The completion list at a position of the script, from Roslyn's completion service. A snippet
    /// item inserts the body its key names in the snippet dictionary; any other item inserts its
    /// text. Items whose text AllowedCodeProvider rejects are left out.
    /// </summary>
    class TabCompletionProvider
    {
        public async Task<IEnumerable<TabCompletionResult>> Provide(Document document, int position, CancellationToken cancellationToken)
        {
            var result = new List<TabCompletionResult>();
            CompletionService completionService = CompletionService.GetService(document);
            if (completionService == null)
            {
                return result;
            }

            CompletionList completionList = await completionService.GetCompletionsAsync(document, position, cancellationToken: cancellationToken);
            foreach (CompletionItem item in completionList.ItemsList)
            {
                if (!AllowedCodeProvider.IsAllowed(item.DisplayText))
                {
                    continue;
                }

                bool isSnippet = item.Tags.Contains(WellKnownTags.Snippet);
                CompletionDescription description = await completionService.GetDescriptionAsync(document, item, cancellationToken);
                result.Add(new TabCompletionResult
                {
                    Suggestion = item.DisplayText,
                    Description = description?.Text,
                    InsertText = isSnippet ? SnippetDictionary.Get(item.DisplayText).Body : item.DisplayText,
                    IsSnippet = isSnippet,
                    Tags = item.Tags.ToList()
                });
            }

            return result;
        }
    }
}
