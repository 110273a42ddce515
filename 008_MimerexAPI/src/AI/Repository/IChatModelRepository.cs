/*
 * Data access for ChatModel records: synchronous lookups by id, by model name or by enabled state,
 * async create, update and delete, prompt text lookup, copying prompts between two models, and
 * setting the enabled flag.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AI.Repository
{
    internal interface IChatModelRepository
    {
        IEnumerable<ChatModel> GetAll();
        ChatModel GetById(int id);
        ChatModel GetByModelName(string modelName);

#nullable enable

        Task<int> CreateAsync(ChatModel chatModel);
        Task UpdateAsync(ChatModel chatModel);
        Task DeleteAsync(int id, CancellationToken cancellationToken);
        /// <summary>
        /// The only member declared to return a nullable string, so callers must handle null prompt
        /// text.
        /// </summary>
        string? GetPromptText(int promptId);
        ChatModel GetEnabled();
        Task CopyPromptsAsync(int sourceChatModelId, int targetChatModelId, CancellationToken cancellationToken);
        Task SetEnabledAsync(int id, bool isEnabled, CancellationToken cancellationToken);
    }
}
