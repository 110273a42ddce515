using Mimerex.API.AI.Model;

namespace Mimerex.API.AI.Repository.Interfaces;

/// <summary>
/// The customization checks take a column name and answer per service section or per ticket.
/// </summary>
public interface IAssistantSettingsRepository
{

    AssistantSettings Get();

    bool IsAssistantFindTicketsSolutionEnabled();

    /// <summary>
    /// Reports whether semantic search can run in the database.
    /// </summary>
    bool IsDbSemanticSearchAvailable();

    /// <summary>
    /// Zjistí, zda je ve zvoleném servisu (sekci CMDB) povoleno používat zadaný sloupec z customizace.
    /// </summary>
    bool IsSettingsFromSectionCustEnabled(int serviceId, string columnName);

    /// <summary>
    /// Zjistí, zda je v uvedeném požadavku povoleno používat zadaný sloupec z customizace.
    /// </summary>
    bool IsSettingsFromTicketCustEnabled(int ticketId, string columnName);
}
