/*
 * Gives the program typed, static read and write access to its stored settings. A getter asks
 * IPropertyRepository, through ActionInvoker, for that setting's Value and returns it; a setter
 * assigns the given value to the same Value. The class has no fields, so it keeps nothing between
 * calls, needs no set-up or call order, and every access is a separate call. Five settings have
 * only a getter. A setting can also be read by name through TryGetValueOrDefault, which picks the
 * value field from the type argument and gives the type's default when no row exists.
 */
using System;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;

/// <summary>
/// Static access to the tProperty settings: each property reads or writes the value of the same
/// name on IPropertyRepository, resolved through ActionInvoker.
/// </summary>
public static partial class DbProperty
{
    /// <summary>
    /// The getter and setter each make their own call, so a compound statement such as
    /// DbProperty.AdditionalEditableProperties += ";x" becomes one read followed by one write. This
    /// class holds nothing in between, so another writer's change between the two calls is
    /// overwritten.
    /// </summary>
    public static string AdditionalEditableProperties
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AdditionalEditableProperties.Value);
        // The value is handed on exactly as given. Null, an empty string or text with stray spaces
        // all reach the repository unchanged, because no check, trim or conversion happens in this
        // class.
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AdditionalEditableProperties.Value = value);
    }

    /// <summary>
    /// This setting is an int, unlike the bool RegisterCustomer, so callers read and write a
    /// number. No range is enforced here, so a value such as -1 is passed on as it is.
    /// </summary>
    public static int AllowRegistration
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AllowRegistration.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AllowRegistration.Value = value);
    }

    /// <summary>
    /// This is the only setting in this block without a setter. An assignment to it through
    /// DbProperty doesn't compile, so it can only be changed outside this class.
    /// </summary>
    public static string ApplicationInsightsInstrumentationKey
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ApplicationInsightsInstrumentationKey.Value);
    }

    public static string AM_MyDocumentsWorkflowText
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AM_MyDocumentsWorkflowText.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AM_MyDocumentsWorkflowText.Value = value);
    }

    public static bool AM_ShowDomainInComputerName
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AM_ShowDomainInComputerName.Value);
        // A bool setter makes its write call even when the value equals the stored one, because it
        // doesn't read and compare first. Toggling in a loop therefore costs one call per
        // assignment.
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AM_ShowDomainInComputerName.Value = value);
    }

    public static bool AMAgent_AutoUpdate
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AMAgent_AutoUpdate.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AMAgent_AutoUpdate.Value = value);
    }

    public static int AMDefaultComputerClass
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AMDefaultComputerClass.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AMDefaultComputerClass.Value = value);
    }

    public static string AnalysisDatabase
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AnalysisDatabase.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AnalysisDatabase.Value = value);
    }

    /// <summary>
    /// AnalysisEnabled, AnalysisServer and AnalysisDatabase are three separate entries with three
    /// separate setters. Switching the feature on with a new server and database takes three
    /// writes, and a reader between them can see the flag on alongside the old server or database
    /// name.
    /// </summary>
    public static bool AnalysisEnabled
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AnalysisEnabled.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AnalysisEnabled.Value = value);
    }

    public static string AnalysisServer
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AnalysisServer.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AnalysisServer.Value = value);
    }

    public static bool AssetManagement_Agent_CreateNewComputers
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AssetManagement_Agent_CreateNewComputers.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AssetManagement_Agent_CreateNewComputers.Value = value);
    }

    public static int AssetManagement_DiaryArchiveMonths
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AssetManagement_DiaryArchiveMonths.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AssetManagement_DiaryArchiveMonths.Value = value);
    }

    public static string AssetManagement_WebServiceAgentAuthCode
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AssetManagement_WebServiceAgentAuthCode.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AssetManagement_WebServiceAgentAuthCode.Value = value);
    }

    public static bool Assistant_AutomaticSearchResponse_Enabled
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Assistant_AutomaticSearchResponse_Enabled.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Assistant_AutomaticSearchResponse_Enabled.Value = value);
    }

    public static string Authentication_DefaultDomain
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Authentication_DefaultDomain.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Authentication_DefaultDomain.Value = value);
    }

    public static string Authentication_LdapServer
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Authentication_LdapServer.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Authentication_LdapServer.Value = value);
    }

    /// <summary>
    /// The value goes out as a bare int, and its unit appears only in the name. A caller building a
    /// TimeSpan picks the unit itself, for example TimeSpan.FromMinutes(AutoLogoutMinutes); the
    /// same holds for ServiceDesk_EventReadTimeDelaySeconds.
    /// </summary>
    public static int AutoLogoutMinutes
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AutoLogoutMinutes.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AutoLogoutMinutes.Value = value);
    }

    /// <summary>
    /// The four AutomaticContentTranslation settings are fetched one call apiece. Code that needs
    /// them together can read each once into a local, so that every later check in that code sees
    /// the same values even if a writer changes one meanwhile.
    /// </summary>
    public static bool AutomaticContentTranslation_Enabled
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AutomaticContentTranslation_Enabled.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AutomaticContentTranslation_Enabled.Value = value);
    }

    public static string AutomaticContentTranslation_Key
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AutomaticContentTranslation_Key.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AutomaticContentTranslation_Key.Value = value);
    }

    public static string AutomaticContentTranslation_Location
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AutomaticContentTranslation_Location.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AutomaticContentTranslation_Location.Value = value);
    }

    public static int AutomaticContentTranslation_MaxCharsPerDay
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AutomaticContentTranslation_MaxCharsPerDay.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AutomaticContentTranslation_MaxCharsPerDay.Value = value);
    }

    public static string AzureApplicationId
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AzureApplicationId.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AzureApplicationId.Value = value);
    }

    public static bool AzureComputerVision_Enabled
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AzureComputerVision_Enabled.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AzureComputerVision_Enabled.Value = value);
    }

    public static string AzureComputerVision_EndpointUrl
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AzureComputerVision_EndpointUrl.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AzureComputerVision_EndpointUrl.Value = value);
    }

    /// <summary>
    /// This is the only int? setting here, so null is a value of its own, distinct from 0.
    /// Assigning null passes null on, and a reader needs HasValue or ?? before use. For example,
    /// AzureComputerVision_FromDocumentId ?? 0 gives 0 when nothing is stored.
    /// </summary>
    public static int? AzureComputerVision_FromDocumentId
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AzureComputerVision_FromDocumentId.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AzureComputerVision_FromDocumentId.Value = value);
    }

    public static string AzureComputerVision_Key
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AzureComputerVision_Key.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AzureComputerVision_Key.Value = value);
    }

    /// <summary>
    /// Enabled is its own bool with no link here to AzureOpenAI_Key or AzureOpenAI_Url, so it can
    /// read true while the key or address is empty. The ComputerVision,
    /// ConversationalLanguageUnderstanding and DocumentIntelligence groups are shaped the same way:
    /// nothing in this class makes Enabled imply that the others are filled.
    /// </summary>
    public static bool AzureOpenAI_Enabled
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AzureOpenAI_Enabled.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AzureOpenAI_Enabled.Value = value);
    }

    public static string AzureOpenAI_Key
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AzureOpenAI_Key.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AzureOpenAI_Key.Value = value);
    }

    public static string AzureOpenAI_Url
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AzureOpenAI_Url.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.AzureOpenAI_Url.Value = value);
    }

    public static string CAPTCHAPrivateKey
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.CAPTCHAPrivateKey.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.CAPTCHAPrivateKey.Value = value);
    }

    public static string CAPTCHAPublicKey
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.CAPTCHAPublicKey.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.CAPTCHAPublicKey.Value = value);
    }

    public static string ContextHelpUrl
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ContextHelpUrl.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ContextHelpUrl.Value = value);
    }

    public static bool ConversationalLanguageUnderstanding_Enabled
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ConversationalLanguageUnderstanding_Enabled.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ConversationalLanguageUnderstanding_Enabled.Value = value);
    }

    public static string ConversationalLanguageUnderstanding_EndpointUrl
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ConversationalLanguageUnderstanding_EndpointUrl.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ConversationalLanguageUnderstanding_EndpointUrl.Value = value);
    }

    public static string ConversationalLanguageUnderstanding_Key
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ConversationalLanguageUnderstanding_Key.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ConversationalLanguageUnderstanding_Key.Value = value);
    }

    public static bool Create_Doc
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Create_Doc.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Create_Doc.Value = value);
    }

    public static bool CustomApps_ProcessAllApplications
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.CustomApps_ProcessAllApplications.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.CustomApps_ProcessAllApplications.Value = value);
    }

    public static string CustomAppsWebServiceUrl
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.CustomAppsWebServiceUrl.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.CustomAppsWebServiceUrl.Value = value);
    }

    public static bool CustomerFeedback_Disable
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.CustomerFeedback_Disable.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.CustomerFeedback_Disable.Value = value);
    }

    /// <summary>
    /// The message is stored as text beside the two DbOptimization dates. Setting one of the three
    /// leaves the other two as they were, so clearing an earlier message takes its own write, for
    /// example assigning null or an empty string.
    /// </summary>
    public static string DbOptimization_LastErrorMessage
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DbOptimization_LastErrorMessage.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DbOptimization_LastErrorMessage.Value = value);
    }

    /// <summary>
    /// Created and Finished are two nullable dates read by two calls. Compared as DateTime?, a null
    /// side makes &lt;, &gt; and &gt;= all false. So with Created set and Finished null, Finished
    /// &gt;= Created is false rather than an error, and Finished.Value would throw
    /// InvalidOperationException.
    /// </summary>
    public static DateTime? DbOptimization_LastRequestCreated
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DbOptimization_LastRequestCreated.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DbOptimization_LastRequestCreated.Value = value);
    }

    public static DateTime? DbOptimization_LastRequestFinished
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DbOptimization_LastRequestFinished.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DbOptimization_LastRequestFinished.Value = value);
    }

    public static string DbRepair_LastErrorMessage
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DbRepair_LastErrorMessage.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DbRepair_LastErrorMessage.Value = value);
    }

    /// <summary>
    /// The DbRepair trio mirrors the DbOptimization one in name and type: a string message and two
    /// DateTime? stamps. Each is a separate entry, and nothing here ties a repair's stamps to an
    /// optimisation's.
    /// </summary>
    public static DateTime? DbRepair_LastRequestCreated
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DbRepair_LastRequestCreated.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DbRepair_LastRequestCreated.Value = value);
    }

    public static DateTime? DbRepair_LastRequestFinished
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DbRepair_LastRequestFinished.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DbRepair_LastRequestFinished.Value = value);
    }

    /// <summary>
    /// The id is fetched again on every access. Code that resolves a language from
    /// DefaultLanguageId for each item in a loop makes one call per item unless it reads the value
    /// once beforehand.
    /// </summary>
    public static int DefaultLanguageId
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DefaultLanguageId.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DefaultLanguageId.Value = value);
    }

    /// <summary>
    /// The time zone is kept as a string and returned unparsed. Turning it into a TimeZoneInfo, and
    /// dealing with a name the system doesn't know, happens outside this class.
    /// </summary>
    public static string DefaultTimeZone
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DefaultTimeZone.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DefaultTimeZone.Value = value);
    }

    public static bool DocumentIntelligence_Enabled
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DocumentIntelligence_Enabled.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DocumentIntelligence_Enabled.Value = value);
    }

    public static string DocumentIntelligence_EndpointUrl
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DocumentIntelligence_EndpointUrl.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DocumentIntelligence_EndpointUrl.Value = value);
    }

    public static string DocumentIntelligence_Key
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DocumentIntelligence_Key.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DocumentIntelligence_Key.Value = value);
    }

    /// <summary>
    /// Documents_Path and Documents_SaveToDb are separate entries. Setting the bool neither clears
    /// nor checks the path, so both hold values independently of each other.
    /// </summary>
    public static string Documents_Path
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Documents_Path.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Documents_Path.Value = value);
    }

    public static bool Documents_SaveToDb
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Documents_SaveToDb.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Documents_SaveToDb.Value = value);
    }

    /// <summary>
    /// The blacklist and whitelist are two independent strings returned as stored. Splitting either
    /// one into items is left to the caller, and the two lists are never merged or compared here.
    /// </summary>
    public static string GlobalAttachmentBlacklist
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.GlobalAttachmentBlacklist.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.GlobalAttachmentBlacklist.Value = value);
    }

    public static string GlobalAttachmentWhitelist
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.GlobalAttachmentWhitelist.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.GlobalAttachmentWhitelist.Value = value);
    }

    /// <summary>
    /// This getter is synchronous like every other in the class; the word Async belongs to the
    /// setting's name and doesn't make this read asynchronous.
    /// </summary>
    public static bool Grid_TotalRowCount_LoadAsync
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Grid_TotalRowCount_LoadAsync.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Grid_TotalRowCount_LoadAsync.Value = value);
    }

    public static int GridFilterRecursionLimit
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.GridFilterRecursionLimit.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.GridFilterRecursionLimit.Value = value);
    }

    /// <summary>
    /// HTMLHeader is markup text returned exactly as stored, as are WebApp_MainMenu_CustomHead,
    /// WebApp_MainMenu_CustomTail and WebApp_UserMenu_Custom. None of them is encoded, stripped or
    /// checked on the way in or out.
    /// </summary>
    public static string HTMLHeader
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.HTMLHeader.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.HTMLHeader.Value = value);
    }

    /// <summary>
    /// The separator is typed string, not char, so nothing here holds it to one character. A caller
    /// splitting CSV with it gets whatever text is stored, including an empty string or several
    /// characters such as ";;".
    /// </summary>
    public static string ImportCSVColumnSeparator
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ImportCSVColumnSeparator.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ImportCSVColumnSeparator.Value = value);
    }

    /// <summary>
    /// InitialSetup_Show is a bool and InitialSetup_Status is free text. They are written
    /// separately, and neither is derived from the other in this class.
    /// </summary>
    public static bool InitialSetup_Show
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.InitialSetup_Show.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.InitialSetup_Show.Value = value);
    }

    public static string InitialSetup_Status
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.InitialSetup_Status.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.InitialSetup_Status.Value = value);
    }

    public static bool InsiderPreview
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.InsiderPreview.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.InsiderPreview.Value = value);
    }

    public static string Inventory_SenderAddress
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Inventory_SenderAddress.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Inventory_SenderAddress.Value = value);
    }

    public static bool KnowledgeBase_Sharepoint_Enabled
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.KnowledgeBase_Sharepoint_Enabled.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.KnowledgeBase_Sharepoint_Enabled.Value = value);
    }

    public static string KnowledgeBase_Sharepoint_Path
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.KnowledgeBase_Sharepoint_Path.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.KnowledgeBase_Sharepoint_Path.Value = value);
    }

    /// <summary>
    /// This date is nullable like the optimisation dates. Reading .Value while it holds null throws
    /// InvalidOperationException, so HasValue is checked first.
    /// </summary>
    public static DateTime? LicenseChange_Sent
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.LicenseChange_Sent.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.LicenseChange_Sent.Value = value);
    }

    /// <summary>
    /// Like CustomerFeedback_Disable, Mentions_Disable and WebApp_TableItemsCount_Disable, this
    /// flag is worded in the negative. The getter returns the stored bool without inverting it, so
    /// true is the off state of whatever the name covers.
    /// </summary>
    public static bool LoginProtectionOff
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.LoginProtectionOff.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.LoginProtectionOff.Value = value);
    }

    public static bool Mentions_Disable
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Mentions_Disable.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Mentions_Disable.Value = value);
    }

    public static bool Mimerex_Internal
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Mimerex_Internal.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Mimerex_Internal.Value = value);
    }

    public static string MimerexStandardSenderAddress
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.MimerexStandardSenderAddress.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.MimerexStandardSenderAddress.Value = value);
    }

    public static bool NonClasProdStateWarn
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.NonClasProdStateWarn.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.NonClasProdStateWarn.Value = value);
    }

    /// <summary>
    /// The DateTime passes through as given, including its Kind, and this class converts it neither
    /// to UTC nor to local time. Whether it compares correctly with DateTime.Now or DateTime.UtcNow
    /// depends on which kind was stored.
    /// </summary>
    public static DateTime? OcrProcessingFromDate
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.OcrProcessingFromDate.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.OcrProcessingFromDate.Value = value);
    }

    public static bool OptimizeGrids
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.OptimizeGrids.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.OptimizeGrids.Value = value);
    }

    public static bool PasswordComplexity
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.PasswordComplexity.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.PasswordComplexity.Value = value);
    }

    public static int PasswordHistoryCount
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.PasswordHistoryCount.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.PasswordHistoryCount.Value = value);
    }

    /// <summary>
    /// The minimum and maximum ages are set by separate calls with no check between them, so this
    /// class accepts, for example, a minimum of 30 with a maximum of 10. PasswordMinimumLength and
    /// PasswordHistoryCount are likewise plain ints passed on unchanged, including 0 and negative
    /// values.
    /// </summary>
    public static int PasswordMaximumAgeDays
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.PasswordMaximumAgeDays.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.PasswordMaximumAgeDays.Value = value);
    }

    public static int PasswordMinimumAgeDays
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.PasswordMinimumAgeDays.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.PasswordMinimumAgeDays.Value = value);
    }

    public static int PasswordMinimumLength
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.PasswordMinimumLength.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.PasswordMinimumLength.Value = value);
    }

    public static string PurchaseOrder_Currency_ExchangeRate_ApiKey
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.PurchaseOrder_Currency_ExchangeRate_ApiKey.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.PurchaseOrder_Currency_ExchangeRate_ApiKey.Value = value);
    }

    public static bool RegisterCustomer
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.RegisterCustomer.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.RegisterCustomer.Value = value);
    }

    /// <summary>
    /// RestApiUrl, WebAppUrl, ContextHelpUrl and CustomAppsWebServiceUrl are strings, not Uri, so
    /// nothing checks that they parse. Joining one with a path is the caller's work: a value ending
    /// in "/" joined with a path starting with "/" gives "//".
    /// </summary>
    public static string RestApiUrl
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.RestApiUrl.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.RestApiUrl.Value = value);
    }

    public static bool SaaS_HideSettings
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.SaaS_HideSettings.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.SaaS_HideSettings.Value = value);
    }

    public static bool Scim_UseOldGroupIdentifiers
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Scim_UseOldGroupIdentifiers.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Scim_UseOldGroupIdentifiers.Value = value);
    }

    public static string SDAttendanceBreakReason
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.SDAttendanceBreakReason.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.SDAttendanceBreakReason.Value = value);
    }

    public static bool SemanticSearch_Enabled
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.SemanticSearch_Enabled.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.SemanticSearch_Enabled.Value = value);
    }

    public static int ServiceDesk_EventReadTimeDelaySeconds
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ServiceDesk_EventReadTimeDelaySeconds.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ServiceDesk_EventReadTimeDelaySeconds.Value = value);
    }

    public static string ServiceDesk_HtmlStyle
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ServiceDesk_HtmlStyle.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ServiceDesk_HtmlStyle.Value = value);
    }

    public static int ServiceDesk_RequestArchiveMonths
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ServiceDesk_RequestArchiveMonths.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ServiceDesk_RequestArchiveMonths.Value = value);
    }

    public static int ServiceDesk_SolverCount
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ServiceDesk_SolverCount.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ServiceDesk_SolverCount.Value = value);
    }

    public static int ServiceDesk_SubmissionMethod
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ServiceDesk_SubmissionMethod.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ServiceDesk_SubmissionMethod.Value = value);
    }

    /// <summary>
    /// ServiceDesk_UserCount and ServiceDesk_UserCount_LastUpdate are written by two separate
    /// calls. A reader can therefore see a new count with the old time, or the reverse, depending
    /// on the order the writer uses.
    /// </summary>
    public static int ServiceDesk_UserCount
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ServiceDesk_UserCount.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ServiceDesk_UserCount.Value = value);
    }

    /// <summary>
    /// Unlike every other date setting here, this one is DateTime rather than DateTime?, so "not
    /// yet set" can't show as null. If the repository's Value yields default(DateTime), that is
    /// DateTime.MinValue, which sorts earlier than any real time.
    /// </summary>
    public static DateTime ServiceDesk_UserCount_LastUpdate
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ServiceDesk_UserCount_LastUpdate.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ServiceDesk_UserCount_LastUpdate.Value = value);
    }

    /// <summary>
    /// The sender addresses, SlaAlert_FromEmail, Inventory_SenderAddress and
    /// MimerexStandardSenderAddress, are plain strings stored and returned as given. None is
    /// checked here to be a well-formed mail address.
    /// </summary>
    public static string SlaAlert_FromEmail
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.SlaAlert_FromEmail.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.SlaAlert_FromEmail.Value = value);
    }

    public static bool Software_Licenses_AnonymizeExternalObjectAssignments
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Software_Licenses_AnonymizeExternalObjectAssignments.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Software_Licenses_AnonymizeExternalObjectAssignments.Value = value);
    }

    /// <summary>
    /// The value is a bare int with no guard against 0. If a caller uses it as a modulus, as in i %
    /// StoreEveryNthRecord, a stored 0 throws DivideByZeroException.
    /// </summary>
    public static int StoreEveryNthRecord
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.StoreEveryNthRecord.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.StoreEveryNthRecord.Value = value);
    }

    public static string TeamsAddinStoreUrl
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.TeamsAddinStoreUrl.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.TeamsAddinStoreUrl.Value = value);
    }

    public static int Tickets_UnreadCount_MaxViews
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Tickets_UnreadCount_MaxViews.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Tickets_UnreadCount_MaxViews.Value = value);
    }

    /// <summary>
    /// The value is an int, so multiplying it by 1024 in int arithmetic overflows above 2,097,151:
    /// 2,097,152 × 1024 = 2,147,483,648, one past int.MaxValue. Multiplying as long, as in
    /// TotalSizeLimitKb * 1024L, keeps the full result.
    /// </summary>
    public static int TotalSizeLimitKb
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.TotalSizeLimitKb.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.TotalSizeLimitKb.Value = value);
    }

    public static bool Transfer_Generate_New_Doc
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Transfer_Generate_New_Doc.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Transfer_Generate_New_Doc.Value = value);
    }

    public static bool UseGetHostEntry
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.UseGetHostEntry.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.UseGetHostEntry.Value = value);
    }

    public static string Vectors_General_AtHours
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Vectors_General_AtHours.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.Vectors_General_AtHours.Value = value);
    }

    public static bool WaSessionBoundToIp
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WaSessionBoundToIp.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WaSessionBoundToIp.Value = value);
    }

    public static string WebApp_AllowedCustomPageDomains
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_AllowedCustomPageDomains.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_AllowedCustomPageDomains.Value = value);
    }

    public static bool WebApp_AllowThemeChange
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_AllowThemeChange.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_AllowThemeChange.Value = value);
    }

    /// <summary>
    /// This id is typed int, not int? as AzureComputerVision_FromDocumentId is, so an unset image
    /// id can't read as null here; the same holds for WebApp_HomePage_BackgroundImageDocumentId.
    /// </summary>
    public static int WebApp_CompanyLogo_BackgroundImageDocumentId
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_CompanyLogo_BackgroundImageDocumentId.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_CompanyLogo_BackgroundImageDocumentId.Value = value);
    }

    /// <summary>
    /// The default theme id is separate from the bool WebApp_AllowThemeChange. Writing one leaves
    /// the other untouched.
    /// </summary>
    public static int WebApp_DefaultThemeId
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_DefaultThemeId.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_DefaultThemeId.Value = value);
    }

    public static string WebApp_GA_TrackingCode
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_GA_TrackingCode.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_GA_TrackingCode.Value = value);
    }

    public static string WebApp_GA_TrackingID
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_GA_TrackingID.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_GA_TrackingID.Value = value);
    }

    public static int WebApp_Grid_Timeout
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_Grid_Timeout.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_Grid_Timeout.Value = value);
    }

    public static int WebApp_HomePage_BackgroundImageDocumentId
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_HomePage_BackgroundImageDocumentId.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_HomePage_BackgroundImageDocumentId.Value = value);
    }

    public static string WebApp_MainMenu_CustomHead
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_MainMenu_CustomHead.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_MainMenu_CustomHead.Value = value);
    }

    public static string WebApp_MainMenu_CustomTail
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_MainMenu_CustomTail.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_MainMenu_CustomTail.Value = value);
    }

    public static bool WebApp_OnUserFirstLogin_RequireSetup
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_OnUserFirstLogin_RequireSetup.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_OnUserFirstLogin_RequireSetup.Value = value);
    }

    public static bool WebApp_Settings_InstallApplications_ShowAmAgentLink
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_Settings_InstallApplications_ShowAmAgentLink.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_Settings_InstallApplications_ShowAmAgentLink.Value = value);
    }

    public static bool WebApp_ShowWarningForAdmins
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_ShowWarningForAdmins.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_ShowWarningForAdmins.Value = value);
    }

    public static bool WebApp_TableItemsCount_Disable
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_TableItemsCount_Disable.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_TableItemsCount_Disable.Value = value);
    }

    /// <summary>
    /// Optimize and RightsTempTable can be written here, but WebApp_TicketsGrid_OptimizeSettings
    /// further down has only a getter. Code can switch these two grid options through this class
    /// but cannot change the settings text.
    /// </summary>
    public static bool WebApp_TicketsGrid_Optimize
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_TicketsGrid_Optimize.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_TicketsGrid_Optimize.Value = value);
    }

    public static bool WebApp_TicketsGrid_RightsTempTable
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_TicketsGrid_RightsTempTable.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_TicketsGrid_RightsTempTable.Value = value);
    }

    public static string WebApp_UserMenu_Custom
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_UserMenu_Custom.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_UserMenu_Custom.Value = value);
    }

    public static string WebAppUrl
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebAppUrl.Value);
        set => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebAppUrl.Value = value);
    }

    /// <summary>
    /// The tProperty value of that name, read from the column for T (string, bool, int or
    /// DateTime); a missing row gives T's default.
    /// </summary>
    public static T TryGetValueOrDefault<T>(string propertyName)
    {
        // One call fetches the row by name whatever T is. The result carries four value fields,
        // and the steps below pick one of them.
        var result = ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.GetCustomPropertyValue(propertyName));
        // A missing row gives default(T): false for bool, 0 for int, DateTime.MinValue for
        // DateTime and null for string. A stored false or 0 therefore can't be told from a missing
        // row by the result alone.
        if (!result.Exists)
            return default;
        // The checks run bool, then int, then DateTime, and any other T takes sPropertyValue. They
        // match T exactly, so TryGetValueOrDefault<int?> or <bool?> skips the int and bool fields
        // and reads sPropertyValue. Assigning to object lets the conditional box each branch.
        object value = typeof(T) == typeof(bool) ? result.bPropertyValue
            : typeof(T) == typeof(int) ? result.iPropertyValue
            : typeof(T) == typeof(DateTime) ? result.dPropertyValue
            : result.sPropertyValue;
        // The cast unboxes or casts without converting. A boxed int read with T = int comes back
        // as that int, so 5 gives 5. An object whose runtime type isn't T, such as the value read
        // for T = long, throws instead of converting.
        return (T)value;
    }

    // The settings the web app's welcome page reads.
    public static bool DisableWelcomePage
    {
        // DisableWelcomePage, ServiceDesk_MoveToService_RequireMandatoryFields and
        // WebApp_KeepValuesOnSectionChange have only getters. Assigning one through DbProperty
        // doesn't compile, so they can be read here but changed only outside this class.
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.DisableWelcomePage.Value);
    }

    public static bool ServiceDesk_MoveToService_RequireMandatoryFields
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.ServiceDesk_MoveToService_RequireMandatoryFields.Value);
    }

    public static bool WebApp_KeepValuesOnSectionChange
    {
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_KeepValuesOnSectionChange.Value);
    }

    /// <summary>The tickets grid's optimisation settings, as JSON (OptimizeSettings reads them).</summary>
    public static string WebApp_TicketsGrid_OptimizeSettings
    {
        // The stored text comes back raw and is never parsed or checked as JSON here, so a null or
        // empty value reaches the reader as it is.
        get => ActionInvoker<IPropertyRepository>.InvokeAction(repository => repository.WebApp_TicketsGrid_OptimizeSettings.Value);
    }
}
