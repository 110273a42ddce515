/*
 * Reads the assistant settings and answers yes-or-no feature checks. Two of the checks are scoped
 * to a service or a ticket by id, and they name the setting as a string column name.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AI.Repository
{
    public interface IAssistantSettingsRepository
    {
        AssistantSettings Get();
        bool IsAssistantFindTicketsSolutionEnabled();
        bool IsDbSemanticSearchAvailable();
        bool IsSettingsFromSectionCustEnabled(int serviceId, string columnName);
        bool IsSettingsFromTicketCustEnabled(int ticketId, string columnName);
    }
}
