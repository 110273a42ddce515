namespace Mimerex.WebApp.Infrastructure.Attributes;

/// <summary>
/// Role names for <see cref="AccessAuthorizeAttribute.Roles"/>, as the current person service's
/// IsInRole knows them. The controllers name this class also as ERoles and UserRoles (aliases in
/// GlobalUsings.cs).
/// </summary>
public static class Roles
{
    public const string Administrator = "Administrator";
    public const string SettingsManager = "SettingsManager";
    public const string AssetAdministrator = "AssetAdministrator";
    public const string AssetManager = "AssetManager";
    public const string Accountant = "Accountant";
    public const string AssetRelationsManager = "AssetRelationsManager";
    public const string ApplicationManager = "CustomApplicationsManager";
    public const string CanReadDocumentFolder = "CanReadDocumentFolder";
}
