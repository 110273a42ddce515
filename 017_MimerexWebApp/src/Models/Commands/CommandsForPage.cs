/*
 * Numbers page-load command sets so each page can look up its commands by a fixed integer. Every
 * member has an explicit value, so reordering or adding members leaves existing numbers unchanged.
 * Editing a number changes which stored command row the member matches. Numbers are grouped by
 * region but not listed in order. Collaborator pages use 0 to 55 plus 200, System Administration
 * pages use 1000 to 1098 plus 2026 and 2030, and Assets pages use 2000 to 2035. A new member needs
 * a number not already taken in any region.
 */
namespace Mimerex.WebApp.Models.Commands;

/// <summary>
/// Used to map enum to db table Command on page load
/// </summary>
public enum CommandsForPage
{
    /// <summary>
    /// Empty carries 31, not 0, so an uninitialised value of this enum is not Empty.
    /// </summary>
    Empty = 31,

    #region Collaborator

    /// <summary>
    /// Value 0 makes TicketIndex the enum's default, which is what default(CommandsForPage) or an
    /// unset field yields.
    /// </summary>
    TicketIndex = 0,
    /// <summary>
    /// 200 stands apart from the other Collaborator numbers, which stay between 0 and 55.
    /// </summary>
    GuestTicketDetail = 200,
    TicketsIndex = 1,
    TicketsIndexWithDetail = 2,
    TicketsIndexObjectsTab = 48,
    TicketsIndexApprovalsTab = 54,
    TicketIndexRelationsTab = 3,
    NewTicket = 4,
    NewAct = 49,
    TicketsMultiSelect = 5,

    SubmitOkAndCancel = 6,
    OnlySubmitOk = 7,
    /// <summary>
    /// 26 and 30 fall between numbers used by other groups, so the numbers within a group are not
    /// contiguous.
    /// </summary>
    OnlySubmitSave = 26,
    OnlySubmitSend = 30,
    SubmitOkAndAttachment = 8,
    SubmitSendAndAttachment = 9,

    ActEdit = 10,
    ActDetail = 46,

    KnowledgeBaseIndex = 12,
    NewKnowledge = 13,
    ManageKnowledge = 14,
    IndexKnowledge = 15,
    ManageKnowledgeSingleSelect = 38,

    ManageNews = 16,
    IndexNews = 17,
    IndexNew = 18,
    NewNewsPost = 19,
    ManageNewsSingleSelect = 39,

    AttendanceIndex = 20,
    OvertimeDisposal = 21,
    OvertimeDisposalSingleSelect = 45,
    TeamManagement = 23,
    TeamManagementSelect = 43,

    PersonEdit = 24,
    PersonCreate = 25,
    PersonAbsence = 42,

    Signatures = 27,
    SignatureSelect = 41,

    ApproveOrReject = 28,
    Attachment = 33,

    TicketTemplates = 32,
    TicketTemplatesSingleSelect = 40,
    TicketTemplatesMultiSelect = 50,

    Diary = 37,
    CustomForms = 44,

    NewLinkedTicket = 35,
    Translate = 55,

    #endregion Collaborator

    #region System Administration

    // Users
    UsersIndex = 1000,
    UserSingleSelect = 1001,
    UserMultiSelect = 1002,

    UserIndex = 1003,

    // Section Rights
    SectionRightsIndex = 1004,
    SectionRightsSingleSelect = 1005,
    SectionRightsMultiSelect = 1006,

    // Section
    SectionIndex = 1007,
    SectionSingleSelect = 1008,
    SectionMultiSelect = 1009,

    SectionDetail = 1010,

    // Groups
    GroupsIndex = 1011,
    GroupIndex = 1012,
    MembersIndex = 1013,

    MembershipIndex = 1014,

    UserOrRoleRightsIndex = 1015, //Security

    UserOrRoleRightsSingleSelect = 1016,
    UserOrRoleRightsMultiSelect = 1017,
    MembershipSelect = 1018,
    MembersSelect = 1019,

    OrganizationsIndex = 1020,
    /// <summary>
    /// Adjacent members need not have adjacent numbers: OrganizationsIndex is 1020 and
    /// OrganizationIndex is 1089.
    /// </summary>
    OrganizationIndex = 1089,
    OpeningHoursIndex = 1021,
    WeekOpeningHours = 1022,
    OpeningHoursExceptions = 1023,
    IntegratedAuthentication = 1024,

    ProcessesIndex = 1025,
    WorkflowIndex = 1044,

    TicketColumnsIndex = 1026,

    // Received message rules
    ReceivedMessageRulesIndex = 1027,
    ReceivedMessageRuleSingleSelect = 1028,
    ReceivedMessageRulesMultiSelect = 1029,
    /// <summary>
    /// 1068 does not continue the 1027 to 1029 run of the members above it.
    /// </summary>
    CommandsForReceivedMessageRuleDetail = 1068,

    LicenseIndex = 1030,

    // SLA
    SlasIndex = 1031,
    SlaSingleSelect = 1032,
    SlasMultiSelect = 1033,
    SlaAlertRulesIndex = 1034,
    SlaIndex = 1035,
    SlaAlertRulesSingleSelect = 1036,
    SlaAlertRulesMultiSelect = 1037,
    SlasRightsIndex = 1038,
    SlasRightsSingleSelect = 1039,
    SlasRightsMultiSelect = 1040,
    SectionSlasRightsIndex = 1041,
    SectionSlasRightsSingleSelect = 1042,
    SectionSlasRightsMultiSelect = 1043,

    SettingsSDGeneral = 1046,
    LanguagesAndTimeZone = 1045,
    ApprovalSchemesIndex = 1047,
    ApprovalItems = 1048,
    ApprovalSchemeDetail = 1069,

    CustomItemsIndex = 1050,
    CustomItemIndex = 1051,
    CustomItemColumnValues = 1052,
    NumericSequences = 1093,

    SWProfilesIndex = 1053,
    SWProfileIndex = 1054,

    ProductsIndex = 1055,
    ProductsMultiselect = 1056,
    PrintReportTemplatesIndex = 1067,
    NewFormEditorIndex = 1070,
    StateFormEditorIndex = 1098,
    ImportSections = 1071,
    SoftwareLicenseSecurityIndex = 1072,

    ApplicationsIndex = 1073,
    ApplicationIndex = 1074,
    ScriptsIndex = 1075,
    ScriptEdit = 1076,
    CodeEditor = 1077,
    SccmConnectionsIndex = 1078,

    DocumentFoldersIndex = 1079,
    DocumentFolderRightsIndex = 1080,

    LinkTypesIndex = 1081,
    AmIconsIndex = 1082,
    RelatedTicketRulesIndex = 1083,
    PropertyDefinitionsIndex = 1084,
    PropertySecurity = 1085,
    DetectProfilesIndex = 1063,
    DetectProfileIndex = 1064,
    WorkLoads = 1065,
    ObjectRules = 1095,
    AdvancedIndex = 1091,
    WebhooksIndex = 1090,
    EntraIndex = 1092,
    EntraFeaturesSingleTenant = 1094,

    DataQueriesIndex = 1086,
    DataQueryPermissions = 1087,
    DataQueryResult = 1088,

    PeriodicAlertsIndex = 1066,

    /// <summary>
    /// 2026 lies in the numeric range of the Assets region, though this member is listed under
    /// System Administration.
    /// </summary>
    ProductDetail = 2026,

    NodeSecurity = 1059,
    AssetCheckSettingsIndex = 1061,
    AssetCheckView = 1062,

    AssetAssignmentSettingsIndex = 1096,
    AutomaticMonitorCreationIndex = 1097,

    /// <summary>
    /// Like ProductDetail, this member uses a number from the 2000 range, and no Assets member uses
    /// 2030.
    /// </summary>
    CompanyEdit = 2030,

    #endregion System Administration

    #region Assets

    // Objects Part
    ObjectDetailProperties = 2000,
    ObjectsTreeIndex = 2001,
    ObjectDetailRelatedTickets = 2002,
    ObjectDetailDiary = 2003,
    LinkDiagramIndex = 2004,
    ObjectsTableIndex = 2005,
    ObjectPrintPreview = 2006,

    LinkDiagramObjectSelected = 2007,
    LinkDiagramEdgeSelected = 2008,

    ObjectDetailChildOjects = 2010,

    ObjectDetailRelations = 2033,

    // Documents Part
    DocumentsIndex = 2011,
    DocumentsDetailAttachments = 2012,
    DocumentsDetailObjects = 2013,
    DocumentsDetailLicenses = 2014,
    DocumentDetail = 2029,

    ObjectDetailAttachments = 2015,

    ObjectDetailCustom = 2016,

    // Software Part
    SoftwareLicensesIndex = 2018,
    SoftwareLicenseDetail = 2019,
    SoftwareLicensesDetailProducts = 2020,
    SoftwareLicensesDetailAttachments = 2021,
    SoftwareLicensesDetailAssignment = 2022,

    ObjectDetailSoftware = 2023,

    SoftwareIndex = 2024,
    ProductDetailObjects = 2025,
    SoftwareLicensesRelatedLicenses = 2028,
    ProductDetailComponents = 2027,
    ProductDetailRecognitionRules = 2031,

    /// <summary>
    /// MyAssetIndex takes 2009, the gap between LinkDiagramEdgeSelected at 2008 and
    /// ObjectDetailChildOjects at 2010.
    /// </summary>
    MyAssetIndex = 2009,
    MyAssetDisplay = 2017,
    SubmitLoad = 2032,

    // Import Object Templates
    ImportObjectTemplates = 2034,

    /// <summary>
    /// 2035 is the highest value in the enum, so a new Assets member can take 2036.
    /// </summary>
    PrintPreview = 2035,

    #endregion Assets
}
