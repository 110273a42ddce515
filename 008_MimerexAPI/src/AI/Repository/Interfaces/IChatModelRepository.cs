/*
 * Stores chat model records and supports create, update and delete, lookup by id or model name,
 * toggling the enabled state, reading prompt text and copying prompts between models.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AI.Repository.Interfaces;

internal interface IChatModelRepository
{
    Task CopyPromptsAsync(int sourceChatModelId, int targetChatModelId, CancellationToken cancellationToken);

    Task<int> CreateAsync(ChatModel chatModel);

    Task DeleteAsync(int id, CancellationToken cancellationToken);

    IEnumerable<ChatModel> GetAll();

    ChatModel GetByModelName(string modelName);

    ChatModel GetById(int id);

    /// <summary>
    /// The result is nullable, so callers must handle the case where no model is enabled.
    /// </summary>
    ChatModel? GetEnabled();

    string GetPromptText(int promptId);

    Task SetEnabledAsync(int id, bool isEnabled, CancellationToken cancellationToken);

    Task UpdateAsync(ChatModel chatModel);
}
