/*
 * Groups one tenant's Entra features, holding one typed property per feature kind plus a generic
 * Features list.
 */
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.Admin.Entra;

public class EntraFeaturesModel
{
    public int Id { get; set; }
    public string TenantName { get; set; }
    public FilePickerFeatureModel FilePicker { get; set; }
    public KnowledgesSharePointFeatureModel KnowledgesSharePoint { get; set; }
    public IndexKnowledgesSharePointFeatureModel KnowledgeBaseSharepointIndex { get; set; }
    public MicrosoftToDoFeatureModel MicrosoftToDo { get; set; }
    public ImportUsersFeatureModel ImportUsers { get; set; }
    public UserPortraitsFeatureModel UserPortraits { get; set; }
    public UserPresenceFeatureModel UserPresence { get; set; }
    public AutoRepliesFeatureModel AutomaticReplies { get; set; }
    public CalendarFeatureModel Calendar { get; set; }
    public ShiftsFeatureModel Shifts { get; set; }
    public TeamsNotificationsFeatureModel TeamsNotifications { get; set; }
    public IntuneFeatureModel Intune { get; set; }
    public M365LicenseImportModel M365Licenses { get; set; }
    /// <summary>
    /// The list is getter-only and starts empty. Nothing here links it to the typed properties, so
    /// filling one does not fill the other.
    /// </summary>
    public List<EntraFeatureModel> Features { get; } = [];
}
