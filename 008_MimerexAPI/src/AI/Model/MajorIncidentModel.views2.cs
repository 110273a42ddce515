namespace Mimerex.API.AI.Model;

public partial class MajorIncidentModel
{
    /// <summary>
    /// Whether any of the signals could not be loaded, for the assistant's major incident block.
    /// </summary>
    public bool IsError => IsSimilarIncidentsError || IsCriticalServiceSectionError || IsCriticalServiceNodesError
        || IsRecentIncidentsError || IsRecentChangesError || IsBadHealthServicesError;
}
