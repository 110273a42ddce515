namespace Mimerex.API.AI.Model;

/// <summary>
/// Which assistant features are on for a section's tickets.
/// </summary>
public class TicketAssistantActivationModel
{
    public bool IsAssistantVectorEnabled { get; set; }
    public bool IsSearchingVectorEnabled { get; set; }
    public bool IsDetectMajorIncidentEnabled { get; set; }
    public bool CreateSummary { get; set; }
    public bool ShowSolutionProposal { get; set; }
}
