/*
 * View models for Microsoft Entra tenant settings: a grid page, an edit form, a SCIM token form
 * and a features popup. The edit form supports load, save, duplicate check and removal. The edit
 * and token models fetch IEntraService through DIContainerAccessor in a field initializer. Every
 * instance therefore resolves the service when constructed, including ones made by model binding
 * or returned from GetById and Load. Their methods delegate to that service.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Mappers.Common;
using Mimerex.WebApp.Models.Admin.Entra;
using Mimerex.WebApp.Service.Common.Interfaces;

namespace Mimerex.WebApp.ViewModels.Admin.Settings;

public class EntraViewModel
{
    public EntraViewModel()
    {
        Grid = new EntraGrid();
    }

    public EntraGrid Grid { get; set; }
}

public class EditEntraViewModel
{
    public int? Id { get; set; }
    public string Name { get; set; }
    public string AzureTenantId { get; set; }
    public bool IsPopup { get; set; }
    private IEntraService entraService = DIContainerAccessor.Get<IEntraService>();

    /// <summary>
    /// Returns a new instance instead of filling this one. When no tenant has that id, the result
    /// is empty and its Id is null.
    /// </summary>
    public EditEntraViewModel GetById(int id)
    {
        var tenant = entraService.GetById(id);
        var result = new EditEntraViewModel();
        if (tenant != null)
        {
            result.Id = tenant.id;
            result.Name = tenant.Name;
            result.AzureTenantId = tenant.AzureTenantId;
        }
        return result;
    }

    /// <summary>
    /// Maps the current field values to an AzureAdTenant with EntraMapper and returns the int from
    /// CreateOrUpdate.
    /// </summary>
    public int Save()
    {
        API.Common.Model.Database.AzureAdTenant model = EntraMapper.ToAzureAdTenant(this);
        return entraService.CreateOrUpdate(model);
    }

    /// <summary>
    /// The id parameter is nullable, so the check can run for a tenant that has no id yet.
    /// </summary>
    public bool TenantIdAlreadyExists(int? id, string azureTenantId)
    {
        return entraService.TenantIdAlreadyExists(id, azureTenantId);
    }

    public void Remove(IEnumerable<int> ids)
    {
        entraService.Remove(ids);
    }
}

public class GenerateTokenViewModel
{
    public string Token { get; set; }
    public int Id { get; set; }
    public DateTime? LastGenerated { get; set; }
    private IEntraService entraService = DIContainerAccessor.Get<IEntraService>();

    /// <summary>
    /// Fills only Id and LastGenerated, taking LastGenerated from ScimSecretTokenHashLastGenerated.
    /// Token stays null, and an unknown id gives an empty result.
    /// </summary>
    public GenerateTokenViewModel Load(int id)
    {
        var tenant = entraService.GetById(id);
        var result = new GenerateTokenViewModel();
        if (tenant != null)
        {
            result.Id = tenant.id;
            result.LastGenerated = tenant.ScimSecretTokenHashLastGenerated;
        }
        return result;
    }

    public GenerateTokenViewModel GenerateSecret(int id)
    {
        return entraService.GenerateSecretScimToken(id);
    }
}

public class EntraFeaturesViewModel
{
    public bool IsPopup { get; set; }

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
    /// This list is get-only and created empty, so callers add to it rather than replace it.
    /// </summary>
    public List<EntraFeatureModel> Features { get; } = new List<EntraFeatureModel>();
    public int TenantsCount { get; set; }
}
