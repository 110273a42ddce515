using System.Collections.Generic;

namespace Mimerex.API.AI.Model;

/// <summary>
/// What the assistant's tab of a ticket shows: the ticket's AI data, similar tickets, their
/// solutions, knowledge articles and services, and the major incident evaluation. Each Is...Error
/// tells that its part could not be loaded.
/// </summary>
public class AssistantTicketTabModel
{
    public EntityInfo EntityInfo { get; set; }
    public List<TicketTile> SimilarTickets { get; set; }
    public bool IsSimilarTicketsError { get; set; }
    public List<TicketTile> SimilarSolutions { get; set; }
    public bool IsSimilarSolutionsError { get; set; }
    public List<KnowledgeTile> SimilarKnowledgeArticles { get; set; }
    public bool IsSimilarKnowledgeArticlesError { get; set; }
    public List<ServiceTile> SimilarServices { get; set; }
    public bool IsSimilarServicesError { get; set; }
    public MajorIncidentModel MajorIncident { get; set; }
}
