using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Context.IWebServiceAuthenticationProvider;

namespace Mimerex.WebApp.Models.Admin.Entra;

/// <summary>
/// Declares a preview feature that needs application (app-only) permissions, keyed by permission id
/// with the scope name as the readable value.
/// </summary>
public class CalendarFeatureModel : EntraFeatureModel
{
    public CalendarFeatureModel()
    {
        ApplicationType = ApplicationType.Calendar;
        // DbColumn names where the feature's enabled state is stored, so renaming it detaches the
        // feature from existing stored settings.
        DbColumn = "Calendar";
        Label = Resources.Localization.CalendarLabel;
        Description = Resources.Localization.CalendarDescription;
        IsPreview = true;
        ApplicationPermissions = new Dictionary<string, string>
        {
            { "798ee544-9d2d-430c-a058-570e29e34338", "Calendars.Read" }
        };
    }
}

public class ShiftsFeatureModel : EntraFeatureModel
{
    public ShiftsFeatureModel()
    {
        ApplicationType = ApplicationType.Shifts;
        DbColumn = "Shifts";
        Label = Resources.Localization.ShiftsLabel;
        Description = Resources.Localization.ShiftsDescription;
        IsPreview = true;
        ApplicationPermissions = new Dictionary<string, string>
        {
            { "7b2ebf90-d836-437f-b90d-7b62722c4456", "Schedule.Read.All" }
        };
    }
}

/// <summary>
/// This feature reports AutoEnabled as true, unlike the others shown, and declares two application
/// permissions.
/// </summary>
public class TeamsNotificationsFeatureModel : EntraFeatureModel
{
    public override bool AutoEnabled => true;

    public TeamsNotificationsFeatureModel()
    {
        ApplicationType = ApplicationType.Notifications;
        DbColumn = "TeamsNotifications";
        Label = Resources.Localization.TeamsNotifications;
        Description = Resources.Localization.TeamsNotificationsNoPermissions;
        ApplicationPermissions = new Dictionary<string, string>
        {
            { "e12dae10-5a57-4817-b79d-dfbec5348930", "AppCatalog.Read.All" },
            { "9ce09611-f4f7-4abd-a629-a05450422a97", "TeamsAppInstallation.ReadForUser.All" }
        };
    }
}

/// <summary>
/// Delegated permissions map a short scope name to its fully qualified resource URI, and they span
/// two resources: Graph and SharePoint.
/// </summary>
public class FilePickerFeatureModel : EntraFeatureModel
{
    public FilePickerFeatureModel()
    {
        DbColumn = "FilePicker";
        Label = Resources.Localization.AttachmentsFromSharePoint;
        Description = Resources.Localization.SharepointAttachmentsDescription;
        DelegatedPermissions = new Dictionary<string, string>
        {
            { "Files.Read.All", "https://graph.microsoft.com/Files.Read.All" },
            { "Sites.Read.All", "https://graph.microsoft.com/Sites.Read.All" },
            { "User.Read", "https://graph.microsoft.com/User.Read" },
            { "AllSites.Read", "https://microsoft.sharepoint.com/AllSites.Read" },
            { "MyFiles.Read", "https://microsoft.sharepoint.com/MyFiles.Read" }
        };
    }
}

public class MicrosoftToDoFeatureModel : EntraFeatureModel
{
    public MicrosoftToDoFeatureModel()
    {
        DbColumn = "MicrosoftToDo";
        Label = Resources.Localization.MicrosoftToDo;
        Description = Resources.Localization.MicrosoftToDoFeatureDesc;
        DelegatedPermissions = new Dictionary<string, string>
        {
            { "Tasks.ReadWrite", "https://graph.microsoft.com/Tasks.ReadWrite" }
        };
    }
}

/// <summary>
/// Needs the same delegated scopes as the file picker, but it also reports that further
/// configuration is required before use.
/// </summary>
public class KnowledgesSharePointFeatureModel : EntraFeatureModel
{
    public override bool RequiresAdditionalConfiguration => true;
    
    public KnowledgesSharePointFeatureModel()
    {
        DbColumn = "KnowledgesSharePoint";
        Label = Resources.Localization.KnowledgesFromSharePoint;
        Description = Resources.Localization.SharepointKnowledgesDescription;
        DelegatedPermissions = new Dictionary<string, string>
        {
            { "Files.Read.All", "https://graph.microsoft.com/Files.Read.All" },
            { "Sites.Read.All", "https://graph.microsoft.com/Sites.Read.All" },
            { "User.Read", "https://graph.microsoft.com/User.Read" },
            { "AllSites.Read", "https://microsoft.sharepoint.com/AllSites.Read" },
            { "MyFiles.Read", "https://microsoft.sharepoint.com/MyFiles.Read" }
        };
    }
}

/// <summary>
/// Sites.Selected grants access to no site on its own, so SharePointPermissions carries the site,
/// the application and whether access has been granted.
/// </summary>
public class IndexKnowledgesSharePointFeatureModel : EntraFeatureModel
{
    public override bool RequiresAdditionalConfiguration => true;
    
    public SharePointSitePermissionModel SharePointPermissions { get; set; }

    public IndexKnowledgesSharePointFeatureModel()
    {
        ApplicationType = ApplicationType.KnowledgeBaseSharePoint;
        DbColumn = "KnowledgeBaseSharepointIndex";
        Label = Resources.Localization.IndexKnowledgesFromSharePoint;
        Description = Resources.Localization.IndexKnowledgesFromSharePointDescription;
        ApplicationPermissions = new Dictionary<string, string>
        {
            { "883ea226-0bf2-4a8f-9f9d-92c9162a727d", "Sites.Selected" }
        };
    }
}

public class IntuneFeatureModel : EntraFeatureModel
{
    public IntuneFeatureModel()
    {
        ApplicationType = ApplicationType.MicrosoftIntune;
        DbColumn = "Intune";
        Label = Resources.Localization.MicrosoftIntuneConnector;
        ApplicationPermissions = new Dictionary<string, string>
        {
            { "2f51be20-0bb4-4fed-bf7b-db946066c75e", "DeviceManagementManagedDevices.Read.All" },
            { "df021288-bdef-4463-88db-98f22de89214", "User.Read.All" },
            { "06a5fe6d-c49d-46a7-b082-56b1b14103c7", "DeviceManagementServiceConfig.Read.All" }
        };
    }
}

/// <summary>
/// User.Read.All uses the same id here as in the Intune feature, so enabling both asks for that
/// permission once under one key.
/// </summary>
public class M365LicenseImportModel : EntraFeatureModel
{
    public M365LicenseImportModel()
    {
        ApplicationType = ApplicationType.ImportLicensesAssigment;
        DbColumn = "M365Licenses";
        Label = Resources.Localization.Microsoft365Licenses;
        Description = Resources.Localization.ImportLicensesUserAssigmentDataFromMicrosoft;
        ApplicationPermissions = new Dictionary<string, string>
        {
            { "df021288-bdef-4463-88db-98f22de89214", "User.Read.All" },
            { "498476ce-e0fe-48b0-b801-37ba7e2685c6", "Organization.Read.All" }
        };
    }
}
/// <summary>
/// Flat settings snapshot that pairs the tenant info with the enabled flags of the delegated
/// features and the SharePoint knowledge path.
/// </summary>
public class EntraModel
{
    public AzureAdTenant AzureAdTenantInfo { get; set; }
    public bool FilePickerEnabled { get; set; }
    public bool KnowledgesFromSpEnabled { get; set; }
    public bool MicrosoftToDoEnabled { get; set; }
    public string KnowledgesFromSpPath { get; set; }
}

public class SharePointSitePermissionModel
{
    public string SiteId { get; set; }
    public string ApplicationId { get; set; }
    public bool AccessGranted { get; set; }
}
