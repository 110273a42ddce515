/*
 * Base state shared by every Entra feature model. A subclass fixes the feature's identity
 * (ApplicationType, DbColumn, texts, permission maps); callers then fill in the per-tenant state,
 * such as enabled, available, missing rights and consent link. Each permission dictionary maps an
 * identifier key to a permission name.
 */
using System.Collections.Generic;
using Mimerex.API.Context;

namespace Mimerex.WebApp.Models.Admin.Entra;

public abstract class EntraFeatureModel
{
    /// <summary>
    /// Nullable, so "not checked" can be told apart from "checked, nothing missing".
    /// UserProvisioningModel.Completed reads null as false.
    /// </summary>
    public bool? MissingRights { get; set; }
    /// <summary>
    /// The setter is protected, so only subclass constructors choose the application type.
    /// </summary>
    public IWebServiceAuthenticationProvider.ApplicationType ApplicationType { get; protected set; }
    public bool Available { get; set; }
    public bool IsEditDisabled { get; set; }
    public bool IsEnabled { get; set; }
    public string CheckBoxLabel { get; set; }
    public string DbColumn { get; set; }
    public string Description { get; set; }
    public string Label { get; set; }
    public int DbTenantId { get; set; }
    public string TenantId { get; set; }
    public string StringParam { get; set; }
    public bool HideDefaultEnableCheckbox { get; set; }
    public bool EnabledOnDifferentTenant { get; set; }
    /// <summary>
    /// Both virtual flags default to false and are overridden per feature.
    /// </summary>
    public virtual bool RequiresAdditionalConfiguration => false;
    public virtual bool AutoEnabled => false;
    public string ConsentLink { get; set; }
    public bool IsPreview { get; set; }

    public Dictionary<string, string> ApplicationPermissions { get; set; }
    public Dictionary<string, string> DelegatedPermissions { get; set; }
}
