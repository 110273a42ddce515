/*
 * Builds the list of settings an administrator may view and edit. The list has two parts: a fixed
 * array of system properties, each bound by an expression to a member of IPropertyRepository, and
 * extra names read from the semicolon-separated DbProperty.AdditionalEditableProperties.
 * EditableProperties puts the system entries first and the dynamic ones after, then keeps only
 * those whose ShowToUser is true. System properties read and write through reflection on the
 * repository member, turning int and bool values into strings and back, with bool stored as "1" or
 * "0". Dynamic properties skip the repository and query the tProperty table directly with Dapper.
 */
using System.Linq.Expressions;
using System.Reflection;
using Mimerex.API.Common;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context;
using static Mimerex.Global.ModuleInfo;
using Mimerex.WebApp.Infrastructure;
using Dapper;

namespace Mimerex.WebApp.Models.Admin.Settings;

/// <summary>
/// Allows the user to modify properties based on the definitions below
/// </summary>
public class AdvancedModel
{
    /// <summary>
    /// Turns the configured extra names into DynamicProperty entries. A name is dropped when it is
    /// empty after trimming or already belongs to a system property, so no setting is listed twice.
    /// Duplicates are removed with the default case-sensitive comparison. For example, "
    /// A;B;;A;AM.Query.PreferredProperties" yields only A and B.
    /// </summary>
    private static IEnumerable<IEditableProperty> GetDynamicPropertiesDefinition()
    {
        // Split runs as soon as this method is called, but the Where, Distinct and Select steps
        // are deferred until the result is enumerated. Split never yields null elements, so the
        // trim only has to handle surrounding whitespace.
        return DbProperty.AdditionalEditableProperties
            .Split(';')
            .Select(prop => prop?.Trim())
            .Where(prop => !string.IsNullOrEmpty(prop) && !SystemPropertiesNames.Value.Contains(prop))
            .Distinct()
            .Select(prop => new DynamicProperty(prop)!);
    }

    /// <summary>
    /// The getter is re-evaluated on every access and returns a lazy sequence. The configured extra
    /// names are re-read at each access, and each conditional ShowToUser check runs again each time
    /// the sequence is enumerated, so activation changes show up without a restart. System entries
    /// come first in array order, followed by dynamic ones.
    /// </summary>
    public static IEnumerable<IEditableProperty> EditableProperties =>
        SystemPropertiesDefinition.Concat(GetDynamicPropertiesDefinition())
                                  .Where(p => p.ShowToUser);


    /// <summary>
    /// First let's define all property that should be shown.
    /// </summary>
    private static readonly SystemProperty[] SystemPropertiesDefinition =
    [
        // Asset Monitor
        new SystemPropertyWithCondition("AM.NewImportedDeviceObjectType",
            p => p.AM_NewImportedDeviceObjectType,
            () => ActivationHelper.IsAmActivated),
        new SystemProperty("AM.Query.PreferredProperties",
            p => p.AM_Query_PreferredProperties),
        new SystemProperty("AssetManagement.DiaryArchiveMonths",
            p => p.AssetManagement_DiaryArchiveMonths),

        new SystemProperty("AssetManagement.TransferProtocol.PageSettings",
            p => p.AssetManagement_TransferProtocol_PageSettings),
        new SystemPropertyWithCondition("AM.ObjectUrlDefinitions",
            p => p.AM_ObjectUrlDefinitions,
            () => ActivationHelper.IsAmActivated),

        // Attachments of requests and asset checks
        new SystemProperty("Attachments.TotalSizeLimitKb",
            p => p.TotalSizeLimitKb),
        
        // Asset Monitor - features dependent on City
        new SystemPropertyWithCondition("AutomaticMonitorCreation.SerialNumberDenylist",
            p => p.AutomaticMonitorCreation_SerialNumberDenylist,
            () => ActivationHelper.IsDiscoveryAgentActivated || ActivationHelper.IsEndpointConnectorsActivated),

        new SystemProperty("AutomaticReportSecurityIncidents.NUKIB.EmailTemplate",
            p => p.AutomaticReportSecurityIncidents_NUKIB_EmailTemplate),
        
        // Auto submitted by or for vacation
        new SystemProperty("AutoSubmittedEmails.Detect",
            p => p.AutoSubmittedEmails_Detect),
        new SystemProperty("AutoSubmittedEmails.Subjects",
            p => p.AutoSubmittedEmails_Subjects),
        
        // DevOps
        new SystemPropertyWithCondition("DevOpsIntegrationToken0",
            p => p.DevOpsIntegrationToken0,
            () => Activation.IsModuleActivated(ModuleId.DevOps)),
        
        // Freshservice Ticket Url
        new SystemPropertyWithCondition("Freshservice.TicketUrl",
            p => p.Freshservice_TicketUrl,
            () => Activation.IsModuleActivated(ModuleId.ServiceDeskCustomApps) && (ActivationHelper.IsAmCustomAppsActivated || ActivationHelper.IsSdCustomAppsActivated)),
        
        // Zendesk Ticket Url
        new SystemPropertyWithCondition("Zendesk.TicketUrl",
            p => p.Zendesk_TicketUrl,
            () => Activation.IsModuleActivated(ModuleId.ServiceDeskCustomApps) && (ActivationHelper.IsAmCustomAppsActivated || ActivationHelper.IsSdCustomAppsActivated)),

        // Freshservice
        new SystemPropertyWithCondition("Freshservice.DataQueryId",
            p => p.Freshservice_DataQueryId,
            () => Activation.IsModuleActivated(ModuleId.ServiceDeskCustomApps) && (ActivationHelper.IsAmCustomAppsActivated || ActivationHelper.IsSdCustomAppsActivated)),

        // Zendesk
        new SystemPropertyWithCondition("Zendesk.DataQueryId",
            p => p.Zendesk_DataQueryId,
            () => Activation.IsModuleActivated(ModuleId.ServiceDeskCustomApps) && (ActivationHelper.IsAmCustomAppsActivated || ActivationHelper.IsSdCustomAppsActivated)),

        // ImportM365Liceneses
        new SystemPropertyWithCondition("ImportM365Licenses.AtHours",
            p => p.ImportM365Licenses_AtHours,
            () => ActivationHelper.IsSoftwareAssetManagementActivated),
        
        // Intune
        new SystemProperty("Intune.Provisioning.Scope",
            p => p.IntuneProvisioningScope),


        // JIRA
        new SystemPropertyWithCondition("JiraIntegrationToken0",
            p => p.JiraIntegrationToken0,
            () => Activation.IsModuleActivated(ModuleId.DevOps)),

        // Jamf Asset Connector
        new SystemPropertyWithCondition("Jamf.ClientId",
            p => p.JamfClientId,
            () => Activation.IsModuleActivated(ModuleId.Jamf)),

        new SystemPropertyWithCondition("Jamf.ClientSecret",
            p => p.JamfClientSecret,
            () => Activation.IsModuleActivated(ModuleId.Jamf)),

        new SystemPropertyWithCondition("Jamf.Url",
            p => p.JamfUrl,
            () => Activation.IsModuleActivated(ModuleId.Jamf)),

        // City - Meraki
        new SystemPropertyWithCondition("CiscoMeraki.WebhookSharedSecret",
            p => p.CiscoMerakiWebhookSharedSecret,
            () => Activation.IsModuleActivated(ModuleId.CiscoMeraki)),
        
        new SystemPropertyWithCondition("CiscoMeraki.Token",
            p => p.CiscoMerakiToken,
            () => Activation.IsModuleActivated(ModuleId.CiscoMeraki)),
        
        // Knowledge base AI assistant
        new SystemPropertyWithCondition("KnowledgeBaseAIAssistant.NotificationSchedule",
            p => p.KnowledgeBaseAIAssistant_NotificationSchedule,
            () => Activation.IsModuleActivated(ModuleId.KnowledgeBaseAIAssistant)),
        
        //City - Lansweeper
        new SystemPropertyWithCondition("Lansweeper.Token",
            p => p.LansweeperToken,
            () => Activation.IsModuleActivated(ModuleId.CiscoMeraki)),

        new SystemPropertyWithCondition("Lansweeper.Url",
            p => p.LansweeperUrl,
            () => Activation.IsModuleActivated(ModuleId.CiscoMeraki)),
        
        // City - Zabbix
        new SystemPropertyWithCondition("Zabbix.Url",
            p => p.ZabbixUrl,
            () => Activation.IsModuleActivated(ModuleId.CiscoMeraki)),

        new SystemPropertyWithCondition("Zabbix.Token",
            p => p.ZabbixToken,
            () => Activation.IsModuleActivated(ModuleId.CiscoMeraki)),

        // Log
        new SystemProperty("Log.TenantDiagnosticsLog.RetentionDays",
            p => p.Log_TenantDiagnosticsLog_RetentionDays),

        new SystemProperty("Log.TenantDiagnosticsLog.RetentionSizeMB",
            p => p.Log_TenantDiagnosticsLog_RetentionSizeMB),

        new SystemProperty("Log.TenantSecurityChangeLog.RetentionDays",
            p => p.Log_TenantSecurityChangeLog_RetentionDays),

        new SystemProperty("Log.TenantSigninLog.RetentionDays",
            p => p.Log_TenantSigninLog_RetentionDays),

        new SystemProperty("MailerDaemons",
            p => p.MailerDaemons),

        new SystemProperty("ServiceDesk.DiaryArchiveMonths",
            p => p.ServiceDesk_DiaryArchiveMonths),

        new SystemProperty("ServiceDesk.RequestArchiveMonths",
            p => p.ServiceDesk_RequestArchiveMonths),

        new SystemProperty("ServiceDesk.Requests.AutoUpdateIntervalSeconds",
            p => p.ServiceDesk_Requests_AutoUpdateIntervalSeconds),

        new SystemProperty("Vectors.General.AtHours",
            p => p.Vectors_General_AtHours),

        new SystemProperty("Vectors.General.MaxCountPerPeriod",
            p => p.Vectors_General_MaxCountPerPeriod),

        new SystemProperty("Vectors.Tickets.MaxMonths",
            p => p.Vectors_Tickets_MaxMonths),

        new SystemProperty("Vectors.Tickets.MaxCount",
            p => p.Vectors_Tickets_MaxCount),

        // Responses (only for administrator)
        new SystemProperty("ServiceDeskAIAssistant.CompareTicketCountInService",
            p => p.ServiceDeskAIAssistant_CompareTicketCountInService),

        new SystemProperty("ServiceDeskAIAssistant.CompareTicketCountOutsideService",
            p => p.ServiceDeskAIAssistant_CompareTicketCountOutsideService),

        // Definitions for custom pages of asset management web app
        new SystemPropertyWithCondition("Vendors.Dell.WarrantyApi.ClientId",
            p => p.VendorsDellWarrantyApiClientId,
            () => ActivationHelper.IsAmCustomAppsActivated),

        new SystemPropertyWithCondition("Vendors.Dell.WarrantyApi.ClientSecret",
            p => p.VendorsDellWarrantyApiClientSecret,
            () => ActivationHelper.IsAmCustomAppsActivated),

        // Custom pages domain for custom apps WV
        new SystemPropertyWithCondition("WebApp.AllowedCustomPageDomains",
            p => p.WebApp_AllowedCustomPageDomains,
            () => ActivationHelper.IsAmCustomAppsActivated || ActivationHelper.IsSdCustomAppsActivated),

        // Attachments restriction
        new SystemProperty("WebApp.AttachmentBlacklist",
            p => p.GlobalAttachmentBlacklist),

        new SystemProperty("WebApp.AttachmentWhitelist",
            p => p.GlobalAttachmentWhitelist),

        // Auto logout
        new SystemProperty("WebApp.AutoLogoutMinutes",
            p => p.AutoLogoutMinutes),

        // CAPTCHA
        new SystemProperty("WebApp.CAPTCHAPrivateKey",
            p => p.CAPTCHAPrivateKey),

        new SystemProperty("WebApp.CAPTCHAPublicKey",
            p => p.CAPTCHAPublicKey),

        // Hide knowledge base in main menu
        new SystemProperty("WebApp.MainMenuHide.KnowledgeBase",
            p => p.WebApp_MainMenuHide_KnowledgeBase),

        // Hide news in main menu
        new SystemProperty("WebApp.MainMenuHide.News",
            p => p.WebApp_MainMenuHide_News),

        new SystemProperty("WebApp.OnUserFirstLogin.RequireSetup",
            p => p.WebApp_OnUserFirstLogin_RequireSetup),

        // Show link to download the Agent
        new SystemProperty("WebApp.Settings.InstallApplications.ShowAmAgentLink",
            p => p.WebApp_Settings_InstallApplications_ShowAmAgentLink),

        // User menu
        new SystemProperty("WebApp.UserMenuHide.MyAsset",
            p => p.WebApp_UserMenuHide_MyAsset),

        new SystemProperty("WebApp.UserMenuHide.TeamManagement",
            p => p.WebApp_UserMenuHide_TeamManagement),

        new SystemProperty("WebApp.UserMenuHide.Settings",
            p => p.WebApp_UserMenuHide_Settings),

        new SystemPropertyWithCondition("AM.AssetCheck.NotificationDelayMinutes",
            p => p.AM_AssetCheck_NotificationDelayMinutes,
            () => ActivationHelper.IsAMAutopilotActivated),

        // Splashtop
        new SystemPropertyWithCondition("Splashtop.Token",
            p => p.SplashtopToken,
            () => Activation.IsModuleActivated(ModuleId.Splashtop)),

        // TeamViewer
        new SystemPropertyWithCondition("TeamViewer.Token",
            p => p.TeamViewerToken,
            () => Activation.IsModuleActivated(ModuleId.Splashtop)),

        new SystemPropertyWithCondition("PRTG.Url",
            p => p.PRTGUrl,
            () => Activation.IsModuleActivated(ModuleId.CiscoMeraki)),

        new SystemPropertyWithCondition("PRTG.Token",
            p => p.PRTGToken,
            () => Activation.IsModuleActivated(ModuleId.CiscoMeraki)),

        new SystemPropertyWithCondition("PRTG.SharedSecret",
            p => p.PRTGSharedSecret,
            () => Activation.IsModuleActivated(ModuleId.CiscoMeraki))
    ];


    /// <summary>
    /// Holds the set of DbNames of the system properties, which GetDynamicPropertiesDefinition uses
    /// to exclude clashing names. The set is built once, on first use, after the array above has
    /// been initialised. Names are matched with the default case-sensitive comparison, so
    /// "am.query.preferredproperties" would not be excluded.
    /// </summary>
    private static readonly Lazy<HashSet<string>> SystemPropertiesNames = new(() =>
        SystemPropertiesDefinition.Select(prop => prop.DbName).ToHashSet());

    /// <summary>
    /// Describes essential members of editable property - e.g. name, DB name, value getter/setter, etc.
    /// </summary>
    public interface IEditableProperty
    {
        /// <summary>
        /// A name of DB column
        /// </summary>
        public string DbName { get; }

        /// <summary>
        /// Whether the user should see and be allow to edit this property on that web.
        /// </summary>
        public bool ShowToUser { get; }

        /// <summary>
        /// Returns a property value as a string.
        /// </summary>
        public string GetPropertyValue(IPropertyRepository propertyRepository);

        /// <summary>
        /// Sets a property using a string input.
        /// </summary>
        public void SetPropertyValue(string value, IPropertyRepository propertyRepository);
    }

    /// <summary>
    /// Binds a database setting name to a readable and writable IPropertyValue member of
    /// IPropertyRepository. It converts between that member's typed value and the string form the
    /// editor uses. ShowToUser is true unless a subclass overrides it.
    /// </summary>
    private class SystemProperty : IEditableProperty
    {
        /// <summary>
        ///  Name of the property per DB (name of the field in a tProperty table).
        /// </summary>
        public string DbName { get; }


        /// <summary>
        /// Name of the property in NET (name of a property within IPropertyRepository)
        /// </summary>
        private PropertyInfo Property { get; }

        /// <summary>
        /// Virtual so that SystemPropertyWithCondition can make visibility depend on a runtime
        /// check.
        /// </summary>
        public virtual bool ShowToUser => true;

        /// <param name="dbName">Name of the property per DB (name of the field in a tProperty table).</param>
        /// <param name="propertyDefinition">Definition of the property within IPropertyRepository, e.g. p => p.MimerexUrl</param>
        public SystemProperty(string dbName, Expression<Func<IPropertyRepository, IPropertyValue<string>>> propertyDefinition)
        {
            // DbName must be assigned before GetPropertyInfo runs, because that method's error
            // messages include it.
            DbName = dbName;
            // A bad definition throws here while the static array is being initialised. As a
            // result, first use of AdvancedModel fails with a TypeInitializationException instead
            // of failing at edit time.
            Property = GetPropertyInfo(propertyDefinition);
        }

        /// <summary>
        /// The lambda's return type picks the overload at compile time, so p =&gt; p.SomeIntSetting
        /// binds here rather than to the string version.
        /// </summary>
        public SystemProperty(string dbName, Expression<Func<IPropertyRepository, IPropertyValue<int>>> propertyDefinition)
        {
            DbName = dbName;
            Property = GetPropertyInfo(propertyDefinition);
        }

        /// <summary>
        /// Overload for bool-valued settings; it keeps the same rules as the string and int
        /// versions.
        /// </summary>
        public SystemProperty(string dbName, Expression<Func<IPropertyRepository, IPropertyValue<bool>>> propertyDefinition)
        {
            DbName = dbName;
            Property = GetPropertyInfo(propertyDefinition);
        }

        /// <summary>
        /// Extracts the PropertyInfo from a lambda of the form p =&gt; p.X. Calls, constants, or
        /// bodies wrapped in a conversion are not a MemberExpression and throw.
        /// </summary>
        private PropertyInfo GetPropertyInfo<T>(Expression<Func<IPropertyRepository, IPropertyValue<T>>> propertyDefinition)
        {
            if (propertyDefinition.Body is not MemberExpression memberExpression)
                throw new InvalidOperationException($"Definition of {DbName} should be property.");

            // The member must be a property declared directly on IPropertyRepository; one
            // inherited from a base interface has a different DeclaringType and is rejected. The
            // property must also have both a getter and a setter.
            if (memberExpression.Member is PropertyInfo propertyInfo
                && propertyInfo.DeclaringType == typeof(IPropertyRepository)
                && propertyInfo.CanRead
                && propertyInfo.CanWrite)
            {
                return propertyInfo;
            }

            throw new InvalidOperationException($"Definition of {DbName} should be string property declared in type {nameof(IPropertyRepository)} with setter and getter.");
        }

        /// <summary>
        ///  Return a property value in a string format, using <see cref="IPropertyRepository"/>.
        /// </summary>
        public string GetPropertyValue(IPropertyRepository propertyRepository)
        {
            // Chooses the conversion by comparing the member's exact declared type against the
            // three supported IPropertyValue types.
            string? s = null;
            // Simple PropertyAttribute<string>
            if (Property.PropertyType == typeof(IPropertyValue<string>))
            {
                // Reads the wrapper object from the given repository instance through reflection,
                // then takes its current Value.
                var strPropertyValue = (IPropertyValue<string>)Property.GetValue(propertyRepository)!;
                s = strPropertyValue.Value;
            }
            else if (Property.PropertyType == typeof(IPropertyValue<int>))
            {
                // Simple PropertyAttribute<int>
                var intPropertyValue = (IPropertyValue<int>)Property.GetValue(propertyRepository)!;
                // An int is formatted with ToString, for example 30 becomes "30", which int.Parse
                // in SetPropertyValue can read back.
                s = intPropertyValue.Value.ToString();
            }
            else if (Property.PropertyType == typeof(IPropertyValue<bool>))
            {
                // Simple PropertyAttribute<bool>
                var boolPropertyValue = (IPropertyValue<bool>)Property.GetValue(propertyRepository)!;
                // A bool is written as "1" or "0", the same numeric form that SetPropertyValue
                // expects as input.
                s = boolPropertyValue.Value ? "1" : "0";
            }

            return s!;
        }

        /// <summary>
        /// Set a property value using <see cref="IPropertyRepository"/>.
        /// </summary>
        public void SetPropertyValue(string value, IPropertyRepository propertyRepository)
        {
            // Writes through the Value setter of the wrapper object returned by the repository
            // property; the repository property itself is not reassigned. The order of type checks
            // mirrors GetPropertyValue.
            if (Property.PropertyType == typeof(IPropertyValue<string>))
            {
                var propertyValue = (IPropertyValue<string>)Property.GetValue(propertyRepository)!;
                propertyValue.Value = value;
                return;
            }

            if (Property.PropertyType == typeof(IPropertyValue<int>))
            {
                var propertyValue = (IPropertyValue<int>)Property.GetValue(propertyRepository)!;
                // int.Parse throws FormatException for text such as "abc" or an empty string, and
                // OverflowException for numbers outside the Int32 range. In either case the stored
                // value is left unchanged.
                propertyValue.Value = int.Parse(value);
                return;
            }

            if (Property.PropertyType == typeof(IPropertyValue<bool>))
            {
                var propertyValue = (IPropertyValue<bool>)Property.GetValue(propertyRepository)!;
                // The input is parsed as an integer first, and any non-zero number counts as true:
                // "0" gives false, while "1" and "2" give true. Text such as "true" makes
                // Convert.ToInt32 throw a FormatException.
                propertyValue.Value = Convert.ToBoolean(Convert.ToInt32(value));
                return;
            }

            // Reached only when the member's declared type is none of the three handled
            // IPropertyValue types.
            throw new InvalidOperationException();
        }

    }

    /// <summary>
    /// A system property that is shown only while its condition delegate returns true. The entries
    /// above use module or activation checks as conditions.
    /// </summary>
    private class SystemPropertyWithCondition : SystemProperty
    {
        /// <summary>
        /// The delegate is held rather than its result, so the condition is evaluated fresh on
        /// every read of ShowToUser.
        /// </summary>
        private readonly Func<bool> condition;

        /// <summary>
        /// Each read calls the delegate, so the activation checks behind it run every time
        /// EditableProperties is filtered.
        /// </summary>
        public override bool ShowToUser => condition.Invoke();

        /// <summary>
        /// Forwards the name and definition to the matching base constructor, which validates the
        /// expression before the condition is stored.
        /// </summary>
        public SystemPropertyWithCondition(string dbName,
            Expression<Func<IPropertyRepository, IPropertyValue<string>>> propertyDefinition,
            Func<bool> condition)
            : base(dbName, propertyDefinition)
        {
            this.condition = condition;
        }

        /// <summary>
        /// Int overload; it validates in the base constructor the same way as the string version.
        /// </summary>
        public SystemPropertyWithCondition(string dbName,
            Expression<Func<IPropertyRepository, IPropertyValue<int>>> propertyDefinition,
            Func<bool> condition)
            : base(dbName, propertyDefinition)
        {
            this.condition = condition;
        }

        /// <summary>
        /// Bool overload; it validates in the base constructor the same way as the string version.
        /// </summary>
        public SystemPropertyWithCondition(string dbName,
            Expression<Func<IPropertyRepository, IPropertyValue<bool>>> propertyDefinition,
            Func<bool> condition)
            : base(dbName, propertyDefinition)
        {
            this.condition = condition;
        }
    }

    /// <summary>
    /// A setting known only by its database name, with no matching IPropertyRepository member. Both
    /// methods ignore the repository argument and access tProperty through a connection scope from
    /// MimerexContext.
    /// </summary>
    private class DynamicProperty : IEditableProperty
    {
        public string DbName { get; }

        /// <summary>
        /// Dynamic entries have no activation condition, so every configured extra name that
        /// survives filtering is shown.
        /// </summary>
        public bool ShowToUser => true;

        public DynamicProperty(string dbName)
        {
            DbName = dbName;
        }

        public string GetPropertyValue(IPropertyRepository propertyRepository)
        {
            // The scope is disposed when the method returns. The query runs on the scope's
            // connection and passes its transaction along.
            using var conn = MimerexContext.GetConnectionScope();
            const string sql = "SELECT sPropertyValue FROM tProperty WHERE sProperty = @DbName";
            // The name is sent as the @DbName parameter rather than concatenated into the SQL. A
            // missing row or a NULL value comes back as an empty string rather than null.
            return conn.Connection.ExecuteScalar<string>(sql, new { DbName }, conn.Transaction) ?? string.Empty;
        }

        public void SetPropertyValue(string value, IPropertyRepository propertyRepository)
        {
            using var conn = MimerexContext.GetConnectionScope();
            // Dapper takes the parameter names DbName and value from the anonymous object's member
            // names, so they must match the stored procedure's parameter names. The raw string is
            // stored without any conversion.
            conn.Connection.Execute("spUpdateInsertProperty", new { DbName, value }, conn.Transaction, commandType: System.Data.CommandType.StoredProcedure);
        }
    }
}
