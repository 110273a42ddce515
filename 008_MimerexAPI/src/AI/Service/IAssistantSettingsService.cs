using Mimerex.API.AI.Model;

namespace Mimerex.API.AI.Service
{
    /// <summary>
    /// Read access to the assistant settings, plus availability checks for semantic search.
    /// </summary>
    public interface IAssistantSettingsService
    {
        AssistantSettings GetSettings();

        /// <summary>
        /// Checks if Azure AI client can be created and are all required settings filled
        /// </summary>
        bool IsSemanticSearchAvailable();

        /// <summary>
        /// Checks if Azure AI client can be created and are all required settings filled
        /// </summary>
        bool IsDbSemanticSearchAvailable();
    }
}
