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
    }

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
