using System.Collections.Generic;

namespace Mimerex.API.AI.Model;

/// <summary>
/// A ticket with its AI texts (summary, solution proposal) and which assistant features its
/// section has on; Vectors collects the embeddings computed for it by property name.
/// </summary>
public class EntityInfo
{
    public int Id { get; set; }
    /// <summary>Table the entity comes from; it names the entity in embedding requests.</summary>
    public string TableName { get; set; } = "tHdTicket";
    public string Subject { get; set; }
    public string Keywords { get; set; }
    public string Summary { get; set; }
    public string Message { get; set; }
    public string SolutionProposal { get; set; }
    public int SectionId { get; set; }
    public bool IsResolved { get; set; }
    public bool DetectMajorIncident { get; set; }
    public bool FindSimilarTickets { get; set; }
    public bool FindTicketsSolution { get; set; }
    public bool RecommendServicesForTickets { get; set; }
    public bool ShowSummary { get; set; }
    public bool ShowSolutionProposal { get; set; }
    public Dictionary<string, float[]> Vectors { get; set; } = new Dictionary<string, float[]>();
}
