/*
 * Turns audit events into records for ITenantLogService, passing each call through ActionInvoker.
 * MessageType gives every kind of event its own number in its first block, and its second block
 * adds further names that share those numbers. A record is written in one of two ways. One is with
 * the appendSystemBlock flag, which is true unless the caller passes false. The other is with a
 * block the caller built first through CreateSystemBlockModel. The class holds no state between
 * calls.
 */
using System.Collections.Generic;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;

/// <summary>
/// Static entry points to the audit log. Each call resolves ITenantLogService through
/// ActionInvoker.
/// </summary>
public static class AuditLog
{
    /// <summary>
    /// What an audit record tells of; the tenant log service picks the logger and text from it.
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Members without initialisers count up from 0 in order, so UserLoginSuccessful is 0 and
        /// NewsPostEdited, the 52nd, is 51. Inserting or reordering a member here shifts the number
        /// of every member after it, while the aliases below follow their targets by name.
        /// </summary>
        UserLoginSuccessful,
        UserLogout,
        UserLoginUnsuccessful,
        PersonCreate,
        PersonDelete,
        PersonChange,
        PersonRecovered,
        ServicePermissionAdded,
        ServicePermissionChanged,
        ServicePermissionRemoved,
        SlaPermissionAdded,
        SlaPermissionChanged,
        SlaPermissionRemoved,
        PropertyPermissionAdd,
        PropertyPermissionRemove,
        PropertyPermissionChange,
        ObjectPermissionAdded,
        ObjectPermissionChanged,
        ObjectPermissionRemoved,
        MemberAddToGroup,
        MemberRemoveFromGroup,
        ServicesImportedFromFile,
        SoftwareLicensePermissionAdded,
        SoftwareLicensePermissionChanged,
        SoftwareLicensePermissionRemoved,
        InvalidAuthenticationWhenSigningADocument,
        DocumentFolderPermissionAdded,
        DocumentFolderPermissionChanged,
        DocumentFolderPermissionRemoved,
        QueryCreated,
        QueryEdited,
        QueryDeleted,
        QueryPermissionAdded,
        QueryPermissionDeleted,
        ServiceInheritanceEnabled,
        ServiceInheritanceDisabled,
        GroupCreated,
        GroupDeleted,
        GroupChanged,
        EntraTenantAdded,
        EntraTenantSecretTokenGenerated,
        EntraTenantRemoved,
        OrganizationCreated,
        OrganizationDeleted,
        OrganizationEdited,
        OrganizationRecovered,
        ObjectRuleCreated,
        ObjectRuleDeleted,
        ObjectRuleEdited,
        ObjectRuleEnabled,
        ObjectRuleDisabled,
        NewsPostEdited,

        // The web app (017) and the REST API (019) name the same records by these names; each
        // stands for the type above, so the log service picks the same logger and text.
        Log_PersonLogin = UserLoginSuccessful,
        /// <summary>
        /// An alias is the same value, not a new kind. MessageType.Logout == MessageType.UserLogout
        /// is true, and the service receives only the number, so it can't tell which name the
        /// caller used. A switch can't list an alias and its target as two case labels.
        /// </summary>
        Logout = UserLogout,
        Log_PersonLoginUnsuccessful = UserLoginUnsuccessful,
        /// <summary>
        /// Handled exactly as UserLoginUnsuccessful. ToString() on a shared value may give either
        /// name, since .NET doesn't say which of several equal-valued names it returns.
        /// </summary>
        SystemBlock = UserLoginUnsuccessful,
        Create_Person = PersonCreate,
        UserCreated = PersonCreate,
        SystemAdminCreated = PersonCreate,
        PersonRemoved = PersonDelete,
        Change_Person_Modify = PersonChange,
        Ctl_PersonEdited = PersonChange,
        ModifiedObject = PersonChange,
        UserChanged = PersonChange,
        PropertyRightsCreated = PropertyPermissionAdd,
        PropertyRightsDeleted = PropertyPermissionRemove,
        PropertyRightsChanged = PropertyPermissionChange,
        GroupAdd = MemberAddToGroup,
        Change_Group_AddingMember = MemberAddToGroup,
        GroupRemove = MemberRemoveFromGroup,
        Change_Group_RemovingMember = MemberRemoveFromGroup,
        LogLicRightCreated = SoftwareLicensePermissionAdded,
        LogLicRightChanged = SoftwareLicensePermissionChanged,
        LogLicRightRemoved = SoftwareLicensePermissionRemoved,
        SIGNED_TRANSFER_PROTOCOL_FAILED = InvalidAuthenticationWhenSigningADocument,
        AssetRightsCreated = DocumentFolderPermissionAdded,
        AssetRightsChanged = DocumentFolderPermissionChanged,
        AssetRightsDeleted = DocumentFolderPermissionRemoved,
        DataQueryCreated = QueryCreated,
        DataQueryCriteriaChanged = QueryEdited,
        DataQueryDeleted = QueryDeleted,
        DataQueryAccessGranted = QueryPermissionAdded,
        DataQueryAccessDeleted = QueryPermissionDeleted,
        MicrosoftEntraTenantCreated = EntraTenantAdded,
        MicrosoftEntraTenantSecretScimTokenCreated = EntraTenantSecretTokenGenerated,
        MicrosoftEntraTenantRemoved = EntraTenantRemoved,
        AccountAdded = OrganizationCreated,
        AccountRemoved = OrganizationDeleted,
        AccountUpdated = OrganizationEdited,
        AccountRestored = OrganizationRecovered,
        InsertObjectRule = ObjectRuleCreated,
        RemoveObjectRule = ObjectRuleDeleted,
        UpdateObjectRule = ObjectRuleEdited,
        EnableObjectRules = ObjectRuleEnabled,
        DisableObjectRules = ObjectRuleDisabled,
        NewsEdit = NewsPostEdited,
        /// <summary>
        /// PersonCreate now has four other names: Create_Person, UserCreated, SystemAdminCreated
        /// and RegisterNewUser. PersonChange likewise has four aliases.
        /// </summary>
        RegisterNewUser = PersonCreate,
    }

    /// <summary>
    /// Because appendSystemBlock defaults to true, LogAuditRecord(type, props) passes true on.
    /// Properties go through as given, so a null or empty sequence is left for the service to
    /// handle.
    /// </summary>
    public static void LogAuditRecord(MessageType messageType, IEnumerable<KeyValuePair<string, string>> properties, bool appendSystemBlock = true)
    {
        ActionInvoker<ITenantLogService>.InvokeAction(service => service.LogAuditRecord(messageType, properties, appendSystemBlock));
    }

    public static void LogAuditRecord(MessageType messageType, IEnumerable<KeyValuePair<string, string>> properties, AuditSystemBlockModel systemBlock)
    {
        ActionInvoker<ITenantLogService>.InvokeAction(service => service.LogAuditRecord(messageType, properties, systemBlock));
    }

    public static AuditSystemBlockModel CreateSystemBlockModel()
    {
        return ActionInvoker<ITenantLogService>.InvokeAction(service => service.CreateSystemBlock());
    }
}
