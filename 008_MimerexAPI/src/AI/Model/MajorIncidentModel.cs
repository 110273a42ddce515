using System.Collections.Generic;

namespace Mimerex.API.AI.Model;

/// <summary>
/// The evaluation of whether a ticket is a major incident: the signals found (similar and recent
/// incidents, critical service, recent changes, objects in bad health), the score they give and
/// the formula it was computed by. Each Is...Error tells that its signal could not be loaded.
/// </summary>
public partial class MajorIncidentModel
{
    public List<TicketTile> SimilarIncidents { get; set; }
    public bool IsSimilarIncidentsError { get; set; }
    public ServiceTile CriticalServiceSection { get; set; }
    public bool IsCriticalServiceSectionError { get; set; }
    public List<ObjectTile> CriticalServiceNodes { get; set; }
    public bool IsCriticalServiceNodesError { get; set; }
    public List<TicketTile> RecentIncidents { get; set; }
    public bool IsRecentIncidentsError { get; set; }
    public int RecentIncidentHours { get; set; }
    public List<ObjectTile> RecentChanges { get; set; }
    public bool IsRecentChangesError { get; set; }
    public List<ObjectTile> BadHealthServices { get; set; }
    public bool IsBadHealthServicesError { get; set; }
    public double Score { get; set; }
    public string Formula { get; set; }

    /// <summary>
    /// Whether any of the signals could not be loaded, for the assistant's major incident block.
    /// </summary>
    public bool IsError => IsSimilarIncidentsError || IsCriticalServiceSectionError || IsCriticalServiceNodesError
        || IsRecentIncidentsError || IsRecentChangesError || IsBadHealthServicesError;
}
