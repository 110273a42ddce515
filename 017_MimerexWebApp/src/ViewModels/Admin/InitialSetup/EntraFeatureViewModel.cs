/*
 * Flattens an Entra feature model into a view model: the constructor copies each of the model's
 * fields once, and afterwards only IsPreview can still be changed, since every other property is
 * init-only.
 */
using Mimerex.WebApp.Models.Admin.Entra;

namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup;

public class EntraFeatureViewModel
{
    public EntraFeatureViewModel(EntraFeatureModel model) 
    {
        Available = model.Available;
        Label = model.Label;
        Description = model.Description;
        // The permission dictionaries are assigned, not copied, so this view model and the source
        // model share the same dictionary instances.
        ApplicationPermissions = model.ApplicationPermissions;
        DelegatedPermissions = model.DelegatedPermissions;
        MissingRights = model.MissingRights.Value;
        DbColumn = model.DbColumn;
        ConsentLink = model.ConsentLink;
        TenantId = model.TenantId;
        IsPreview = model.IsPreview;
    }

    public bool Available { get; init; }
    public string Label { get; init; }
    public string Description { get; init; }
    public Dictionary<string, string> ApplicationPermissions { get; init; }
    public Dictionary<string, string> DelegatedPermissions { get; init; }
    public bool MissingRights { get; init; }
    public string DbColumn { get; init; }
    public string ConsentLink { get; init; }
    public string TenantId { get; init; }
    public bool IsPreview { get; set; }
}
