using Mimerex.API.AI.Model;

namespace Mimerex.API.AI.Service
{
    /// <summary>
    /// Decides whether assistant features may run for a section, a ticket or globally.
    /// </summary>
    public interface IAssistantActivationService
    {
        TicketAssistantActivationModel GetTicketAssistantActivationModel(int sectionId);

        /// <summary>
        /// Is vector search activated for other areas outside the help desk section?
        /// And global AI assistant set as activated in setting page
        /// And system setting related to intended functionality
        /// </summary>
        bool IsArticleVectorEnabled();

        /// <summary>
        /// Is AI assistant activated in the specific help desk section?
        /// And global AI assistant set as activated in setting page
        /// And system setting related to intended functionality
        /// </summary>
        bool IsAssistantEnabled(int sectionId);

        /// <summary>
        /// Is AI assistant used for searching vector in ticket edit?
        /// Tests global activation for functionality, user credencials for section and if the ticket state allows to use the functionality
        /// </summary>
        bool IsComputionOfSearchingVectorEnabled();

        /// <summary>
        /// Does the ticket use AI assistant with vector searching?
        /// Tests the ticket state, Help Desk section and local database
        /// </summary>
        bool IsAssistantVectorsEnabled(int ticketId);
        /// <summary>
        /// Builds assistant data for several tickets in one call.
        /// </summary>
        IEnumerable<TicketAssistantDataModel> GetTicketsAssistantDataModels(IEnumerable<int> ticketIds);

        /// <summary>
        /// Check if Sd Ai Assistant is available
        /// Tests if module is activated, core manager has property sdai === true and AI SD Assistant is enabled in settings       
        /// </summary>
        /// <param name="throwOnMissingModule">
        /// If true and module toggle is enabled but apiInfo.SdAi API is not present, throw NotImplementedException; 
        /// otherwise return false.
        /// </param>
        bool CheckSdAiAssistantEnabled(bool throwOnMissingModule = true);
    }
}
