namespace Mimerex.WebApp.Resources {
    using System;
    
    
    // Trieda je generovaná automaticky druhom StronglyTypedResourceBuilder
    // za pomoci nástroja, ako je ResGen alebo Visual Studio.
    // Ak chcete pridať alebo odstrániť člena, upravte súbor .ResX a potom znova spustite ResGen
    // s prepínačom /str, prípadne znova zostavte váš projekt VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public partial class Localization {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Localization() {
        }
        
        /// <summary>
        ///  Vráti inštanciu triedy ResourceManager triedy cached v triede.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Mimerex.WebApp.Resources.Localization", typeof(Localization).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///  Prepíše vlastnosť CurrentUICulture aktuálneho vlákna za Vašou ResourceCulture
        ///  pomocou tejto Silnej Typizovanej Triedy Viazania.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AboveObject {
            get {
                return ResourceManager.GetString("AboveObject", resourceCulture);
            }
        }
        
        public static string Absence {
            get {
                return ResourceManager.GetString("Absence", resourceCulture);
            }
        }
        
        public static string AccesDeniedUserGroupChange {
            get {
                return ResourceManager.GetString("AccesDeniedUserGroupChange", resourceCulture);
            }
        }
        
        public static string Access {
            get {
                return ResourceManager.GetString("Access", resourceCulture);
            }
        }
        
        public static string AccessDenied {
            get {
                return ResourceManager.GetString("AccessDenied", resourceCulture);
            }
        }
        
        public static string AccessDeniedCreateTicket {
            get {
                return ResourceManager.GetString("AccessDeniedCreateTicket", resourceCulture);
            }
        }
        
        public static string AccessDeniedDeleteGroups {
            get {
                return ResourceManager.GetString("AccessDeniedDeleteGroups", resourceCulture);
            }
        }
        
        public static string AccessDeniedRemoveGroupsOrUsers {
            get {
                return ResourceManager.GetString("AccessDeniedRemoveGroupsOrUsers", resourceCulture);
            }
        }
        
        public static string AccessDeniedText {
            get {
                return ResourceManager.GetString("AccessDeniedText", resourceCulture);
            }
        }
        
        public static string AccessDeniedTextExtended {
            get {
                return ResourceManager.GetString("AccessDeniedTextExtended", resourceCulture);
            }
        }
        
        public static string AccessDeniedToArticle {
            get {
                return ResourceManager.GetString("AccessDeniedToArticle", resourceCulture);
            }
        }
        
        public static string AccessDeniedToCreatePerson {
            get {
                return ResourceManager.GetString("AccessDeniedToCreatePerson", resourceCulture);
            }
        }
        
        public static string AccessDeniedToEditPerson {
            get {
                return ResourceManager.GetString("AccessDeniedToEditPerson", resourceCulture);
            }
        }
        
        public static string AccessDeniedToKnowledge {
            get {
                return ResourceManager.GetString("AccessDeniedToKnowledge", resourceCulture);
            }
        }
        
        public static string AccessDeniedToKnowledgeBaseManage {
            get {
                return ResourceManager.GetString("AccessDeniedToKnowledgeBaseManage", resourceCulture);
            }
        }
        
        public static string AccessDeniedToKnowledgeCreate {
            get {
                return ResourceManager.GetString("AccessDeniedToKnowledgeCreate", resourceCulture);
            }
        }
        
        public static string AccessDeniedToKnowledgeEdit {
            get {
                return ResourceManager.GetString("AccessDeniedToKnowledgeEdit", resourceCulture);
            }
        }
        
        public static string AccessDeniedToNode {
            get {
                return ResourceManager.GetString("AccessDeniedToNode", resourceCulture);
            }
        }
        
        public static string AccessDeniedToTeamManagement {
            get {
                return ResourceManager.GetString("AccessDeniedToTeamManagement", resourceCulture);
            }
        }
        
        public static string AccessDeniedToViewDocument {
            get {
                return ResourceManager.GetString("AccessDeniedToViewDocument", resourceCulture);
            }
        }
        
        public static string AccessDeniedToViewObject {
            get {
                return ResourceManager.GetString("AccessDeniedToViewObject", resourceCulture);
            }
        }
        
        public static string AccessDeniedToViewTicket {
            get {
                return ResourceManager.GetString("AccessDeniedToViewTicket", resourceCulture);
            }
        }
        
        public static string AccessIsDenied {
            get {
                return ResourceManager.GetString("AccessIsDenied", resourceCulture);
            }
        }
        
        public static string AccessIsDeniedBecauseInsiderPreview {
            get {
                return ResourceManager.GetString("AccessIsDeniedBecauseInsiderPreview", resourceCulture);
            }
        }
        
        public static string AccessToPersonRecords {
            get {
                return ResourceManager.GetString("AccessToPersonRecords", resourceCulture);
            }
        }
        
        public static string AccordingToTargetService {
            get {
                return ResourceManager.GetString("AccordingToTargetService", resourceCulture);
            }
        }
        
        public static string AccordingToTargetTicketTemplate {
            get {
                return ResourceManager.GetString("AccordingToTargetTicketTemplate", resourceCulture);
            }
        }
        
        public static string AccountDisabled {
            get {
                return ResourceManager.GetString("AccountDisabled", resourceCulture);
            }
        }
        
        public static string AccountHidden {
            get {
                return ResourceManager.GetString("AccountHidden", resourceCulture);
            }
        }
        
        public static string AccountShared {
            get {
                return ResourceManager.GetString("AccountShared", resourceCulture);
            }
        }
        
        public static string AccountType {
            get {
                return ResourceManager.GetString("AccountType", resourceCulture);
            }
        }
        
        public static string ActCc {
            get {
                return ResourceManager.GetString("ActCc", resourceCulture);
            }
        }
        
        public static string ActFromCompany {
            get {
                return ResourceManager.GetString("ActFromCompany", resourceCulture);
            }
        }
        
        public static string ActFromContact {
            get {
                return ResourceManager.GetString("ActFromContact", resourceCulture);
            }
        }
        
        public static string ActFromDepartment {
            get {
                return ResourceManager.GetString("ActFromDepartment", resourceCulture);
            }
        }
        
        public static string ActFromEmail {
            get {
                return ResourceManager.GetString("ActFromEmail", resourceCulture);
            }
        }
        
        public static string ActFromMobile {
            get {
                return ResourceManager.GetString("ActFromMobile", resourceCulture);
            }
        }
        
        public static string ActFromOffice {
            get {
                return ResourceManager.GetString("ActFromOffice", resourceCulture);
            }
        }
        
        public static string ActFromPhone {
            get {
                return ResourceManager.GetString("ActFromPhone", resourceCulture);
            }
        }
        
        public static string ActFromWorkPosition {
            get {
                return ResourceManager.GetString("ActFromWorkPosition", resourceCulture);
            }
        }
        
        public static string ActInCommunicationWillBeMarkedAsFlag {
            get {
                return ResourceManager.GetString("ActInCommunicationWillBeMarkedAsFlag", resourceCulture);
            }
        }
        
        public static string ActInCommunicationWillBeMarkedAsTick {
            get {
                return ResourceManager.GetString("ActInCommunicationWillBeMarkedAsTick", resourceCulture);
            }
        }
        
        public static string Action {
            get {
                return ResourceManager.GetString("Action", resourceCulture);
            }
        }
        
        public static string ActivationKey {
            get {
                return ResourceManager.GetString("ActivationKey", resourceCulture);
            }
        }
        
        public static string ActivationKeyDetected {
            get {
                return ResourceManager.GetString("ActivationKeyDetected", resourceCulture);
            }
        }
        
        public static string ActivationKeyExpired {
            get {
                return ResourceManager.GetString("ActivationKeyExpired", resourceCulture);
            }
        }
        
        public static string ActivationKeyLicense {
            get {
                return ResourceManager.GetString("ActivationKeyLicense", resourceCulture);
            }
        }
        
        public static string ActivationKeyOld {
            get {
                return ResourceManager.GetString("ActivationKeyOld", resourceCulture);
            }
        }
        
        public static string Active {
            get {
                return ResourceManager.GetString("Active", resourceCulture);
            }
        }
        
        public static string ActiveDirectory {
            get {
                return ResourceManager.GetString("ActiveDirectory", resourceCulture);
            }
        }
        
        public static string ActiveInFuture {
            get {
                return ResourceManager.GetString("ActiveInFuture", resourceCulture);
            }
        }
        
        public static string ActToEmail {
            get {
                return ResourceManager.GetString("ActToEmail", resourceCulture);
            }
        }
        
        public static string ActualRequestersRewriteByThisSection {
            get {
                return ResourceManager.GetString("ActualRequestersRewriteByThisSection", resourceCulture);
            }
        }
        
        public static string ActualRightsRewriteByThisSection {
            get {
                return ResourceManager.GetString("ActualRightsRewriteByThisSection", resourceCulture);
            }
        }
        
        public static string ActualServiceTeamRewriteByThisSection {
            get {
                return ResourceManager.GetString("ActualServiceTeamRewriteByThisSection", resourceCulture);
            }
        }
        
        public static string ActualTicketState {
            get {
                return ResourceManager.GetString("ActualTicketState", resourceCulture);
            }
        }
        
        public static string ADCreated {
            get {
                return ResourceManager.GetString("ADCreated", resourceCulture);
            }
        }
        
        public static string Add {
            get {
                return ResourceManager.GetString("Add", resourceCulture);
            }
        }
        
        public static string AddByNameSerialNumber {
            get {
                return ResourceManager.GetString("AddByNameSerialNumber", resourceCulture);
            }
        }
        
        public static string AddComponent {
            get {
                return ResourceManager.GetString("AddComponent", resourceCulture);
            }
        }
        
        public static string AddDocument {
            get {
                return ResourceManager.GetString("AddDocument", resourceCulture);
            }
        }
        
        public static string AddExisting {
            get {
                return ResourceManager.GetString("AddExisting", resourceCulture);
            }
        }
        
        public static string AddField {
            get {
                return ResourceManager.GetString("AddField", resourceCulture);
            }
        }
        
        public static string AddFile {
            get {
                return ResourceManager.GetString("AddFile", resourceCulture);
            }
        }
        
        public static string AddFiles {
            get {
                return ResourceManager.GetString("AddFiles", resourceCulture);
            }
        }
        
        public static string AddInstallation {
            get {
                return ResourceManager.GetString("AddInstallation", resourceCulture);
            }
        }
        
        public static string AddInstallationToSelectedComputers {
            get {
                return ResourceManager.GetString("AddInstallationToSelectedComputers", resourceCulture);
            }
        }
        
        public static string AdDistributionGroup {
            get {
                return ResourceManager.GetString("AdDistributionGroup", resourceCulture);
            }
        }
        
        public static string AdditionalCommentOptional {
            get {
                return ResourceManager.GetString("AdditionalCommentOptional", resourceCulture);
            }
        }
        
        public static string AdditionalContacts {
            get {
                return ResourceManager.GetString("AdditionalContacts", resourceCulture);
            }
        }
        
        public static string AdditionalPermissionsNeeded {
            get {
                return ResourceManager.GetString("AdditionalPermissionsNeeded", resourceCulture);
            }
        }
        
        public static string AdditionalSteps {
            get {
                return ResourceManager.GetString("AdditionalSteps", resourceCulture);
            }
        }
        
        public static string AddLanguage {
            get {
                return ResourceManager.GetString("AddLanguage", resourceCulture);
            }
        }
        
        public static string AddLicense {
            get {
                return ResourceManager.GetString("AddLicense", resourceCulture);
            }
        }
        
        public static string AddLink {
            get {
                return ResourceManager.GetString("AddLink", resourceCulture);
            }
        }
        
        public static string AddMember {
            get {
                return ResourceManager.GetString("AddMember", resourceCulture);
            }
        }
        
        public static string AddMembership {
            get {
                return ResourceManager.GetString("AddMembership", resourceCulture);
            }
        }
        
        public static string AddObject {
            get {
                return ResourceManager.GetString("AddObject", resourceCulture);
            }
        }
        
        public static string AddOnlyToForm {
            get {
                return ResourceManager.GetString("AddOnlyToForm", resourceCulture);
            }
        }
        
        public static string AddPermission {
            get {
                return ResourceManager.GetString("AddPermission", resourceCulture);
            }
        }
        
        public static string AddProducts {
            get {
                return ResourceManager.GetString("AddProducts", resourceCulture);
            }
        }
        
        public static string AddProperties {
            get {
                return ResourceManager.GetString("AddProperties", resourceCulture);
            }
        }
        
        public static string AddProperty {
            get {
                return ResourceManager.GetString("AddProperty", resourceCulture);
            }
        }
        
        public static string AddRelatedObject {
            get {
                return ResourceManager.GetString("AddRelatedObject", resourceCulture);
            }
        }
        
        public static string AddRelation {
            get {
                return ResourceManager.GetString("AddRelation", resourceCulture);
            }
        }
        
        public static string AddRequestParticipants {
            get {
                return ResourceManager.GetString("AddRequestParticipants", resourceCulture);
            }
        }
        
        public static string Address {
            get {
                return ResourceManager.GetString("Address", resourceCulture);
            }
        }
        
        public static string Address2 {
            get {
                return ResourceManager.GetString("Address2", resourceCulture);
            }
        }
        
        public static string AddSelectedToExistsFilter {
            get {
                return ResourceManager.GetString("AddSelectedToExistsFilter", resourceCulture);
            }
        }
        
        public static string AddService {
            get {
                return ResourceManager.GetString("AddService", resourceCulture);
            }
        }
        
        public static string AddServiceTeamMember {
            get {
                return ResourceManager.GetString("AddServiceTeamMember", resourceCulture);
            }
        }
        
        public static string AddServiceTeamMembers {
            get {
                return ResourceManager.GetString("AddServiceTeamMembers", resourceCulture);
            }
        }
        
        public static string AddServiceTeamRoles {
            get {
                return ResourceManager.GetString("AddServiceTeamRoles", resourceCulture);
            }
        }
        
        public static string AddSubscriber {
            get {
                return ResourceManager.GetString("AddSubscriber", resourceCulture);
            }
        }
        
        public static string AddTag {
            get {
                return ResourceManager.GetString("AddTag", resourceCulture);
            }
        }
        
        public static string AddTask {
            get {
                return ResourceManager.GetString("AddTask", resourceCulture);
            }
        }
        
        public static string AddTenant {
            get {
                return ResourceManager.GetString("AddTenant", resourceCulture);
            }
        }
        
        public static string AddTheMissingObjectInRuleSettings {
            get {
                return ResourceManager.GetString("AddTheMissingObjectInRuleSettings", resourceCulture);
            }
        }
        
        public static string AddTicketLink {
            get {
                return ResourceManager.GetString("AddTicketLink", resourceCulture);
            }
        }
        
        public static string AddTicketRelation {
            get {
                return ResourceManager.GetString("AddTicketRelation", resourceCulture);
            }
        }
        
        public static string AddToAssetCheck {
            get {
                return ResourceManager.GetString("AddToAssetCheck", resourceCulture);
            }
        }
        
        public static string AddToAssetCheckQuestion {
            get {
                return ResourceManager.GetString("AddToAssetCheckQuestion", resourceCulture);
            }
        }
        
        public static string AddToProcess {
            get {
                return ResourceManager.GetString("AddToProcess", resourceCulture);
            }
        }
        
        public static string AddToSoftwareLibrary {
            get {
                return ResourceManager.GetString("AddToSoftwareLibrary", resourceCulture);
            }
        }
        
        public static string AddWorkLoad {
            get {
                return ResourceManager.GetString("AddWorkLoad", resourceCulture);
            }
        }
        
        public static string AdGuid {
            get {
                return ResourceManager.GetString("AdGuid", resourceCulture);
            }
        }
        
        public static string Admin_AMIcons_StateString {
            get {
                return ResourceManager.GetString("Admin_AMIcons_StateString", resourceCulture);
            }
        }
        
        public static string Admin_Applications_StateString {
            get {
                return ResourceManager.GetString("Admin_Applications_StateString", resourceCulture);
            }
        }
        
        public static string Admin_ApprovalItems_StateString {
            get {
                return ResourceManager.GetString("Admin_ApprovalItems_StateString", resourceCulture);
            }
        }
        
        public static string Admin_ApprovalSchemes_StateString {
            get {
                return ResourceManager.GetString("Admin_ApprovalSchemes_StateString", resourceCulture);
            }
        }
        
        public static string Admin_DataQueries_StateString {
            get {
                return ResourceManager.GetString("Admin_DataQueries_StateString", resourceCulture);
            }
        }
        
        public static string Admin_DataQueryPermissions_StateString {
            get {
                return ResourceManager.GetString("Admin_DataQueryPermissions_StateString", resourceCulture);
            }
        }
        
        public static string Admin_DetectProfiles_StateString {
            get {
                return ResourceManager.GetString("Admin_DetectProfiles_StateString", resourceCulture);
            }
        }
        
        public static string Admin_EntraGrid_StateString {
            get {
                return ResourceManager.GetString("Admin_EntraGrid_StateString", resourceCulture);
            }
        }
        
        public static string Admin_Group_Members_StateString {
            get {
                return ResourceManager.GetString("Admin_Group_Members_StateString", resourceCulture);
            }
        }
        
        public static string Admin_Group_Membership_StateString {
            get {
                return ResourceManager.GetString("Admin_Group_Membership_StateString", resourceCulture);
            }
        }
        
        public static string Admin_Groups_StateString {
            get {
                return ResourceManager.GetString("Admin_Groups_StateString", resourceCulture);
            }
        }
        
        public static string Admin_GroupsSelection_StateString {
            get {
                return ResourceManager.GetString("Admin_GroupsSelection_StateString", resourceCulture);
            }
        }
        
        public static string Admin_GroupsUsersSelection_StateString {
            get {
                return ResourceManager.GetString("Admin_GroupsUsersSelection_StateString", resourceCulture);
            }
        }
        
        public static string Admin_IntegratedAuthentication_StateString {
            get {
                return ResourceManager.GetString("Admin_IntegratedAuthentication_StateString", resourceCulture);
            }
        }
        
        public static string Admin_KindRights_StateString {
            get {
                return ResourceManager.GetString("Admin_KindRights_StateString", resourceCulture);
            }
        }
        
        public static string Admin_LinkTypes_StateString {
            get {
                return ResourceManager.GetString("Admin_LinkTypes_StateString", resourceCulture);
            }
        }
        
        public static string Admin_Node_NodeSecurity_StateString {
            get {
                return ResourceManager.GetString("Admin_Node_NodeSecurity_StateString", resourceCulture);
            }
        }
        
        public static string Admin_NumericSequence_StateString {
            get {
                return ResourceManager.GetString("Admin_NumericSequence_StateString", resourceCulture);
            }
        }
        
        public static string Admin_ObjectRules_StateString {
            get {
                return ResourceManager.GetString("Admin_ObjectRules_StateString", resourceCulture);
            }
        }
        
        public static string Admin_ObjectRulesLog_StateString {
            get {
                return ResourceManager.GetString("Admin_ObjectRulesLog_StateString", resourceCulture);
            }
        }
        
        public static string Admin_ObjectRulesTemplate_StateString {
            get {
                return ResourceManager.GetString("Admin_ObjectRulesTemplate_StateString", resourceCulture);
            }
        }
        
        public static string Admin_OpeningHours_StateString {
            get {
                return ResourceManager.GetString("Admin_OpeningHours_StateString", resourceCulture);
            }
        }
        
        public static string Admin_OpeningHoursExceptions_StateString {
            get {
                return ResourceManager.GetString("Admin_OpeningHoursExceptions_StateString", resourceCulture);
            }
        }
        
        public static string Admin_Organizations_StateString {
            get {
                return ResourceManager.GetString("Admin_Organizations_StateString", resourceCulture);
            }
        }
        
        public static string Admin_PeriodicAlerts_StateString {
            get {
                return ResourceManager.GetString("Admin_PeriodicAlerts_StateString", resourceCulture);
            }
        }
        
        public static string Admin_PrintReportTemplates_StateString {
            get {
                return ResourceManager.GetString("Admin_PrintReportTemplates_StateString", resourceCulture);
            }
        }
        
        public static string Admin_Process_AllowedStates_StateString {
            get {
                return ResourceManager.GetString("Admin_Process_AllowedStates_StateString", resourceCulture);
            }
        }
        
        public static string Admin_Processes_StateString {
            get {
                return ResourceManager.GetString("Admin_Processes_StateString", resourceCulture);
            }
        }
        
        public static string Admin_ProductsList_StateString {
            get {
                return ResourceManager.GetString("Admin_ProductsList_StateString", resourceCulture);
            }
        }
        
        public static string Admin_PropertyDefinitionClasses_StateString {
            get {
                return ResourceManager.GetString("Admin_PropertyDefinitionClasses_StateString", resourceCulture);
            }
        }
        
        public static string Admin_PropertyDefinitions_StateString {
            get {
                return ResourceManager.GetString("Admin_PropertyDefinitions_StateString", resourceCulture);
            }
        }
        
        public static string Admin_ReceivedMessageRules_StateString {
            get {
                return ResourceManager.GetString("Admin_ReceivedMessageRules_StateString", resourceCulture);
            }
        }
        
        public static string Admin_RelatedTicketRules_StateString {
            get {
                return ResourceManager.GetString("Admin_RelatedTicketRules_StateString", resourceCulture);
            }
        }
        
        public static string Admin_SccmConnections_StateString {
            get {
                return ResourceManager.GetString("Admin_SccmConnections_StateString", resourceCulture);
            }
        }
        
        public static string Admin_Scripts_StateString {
            get {
                return ResourceManager.GetString("Admin_Scripts_StateString", resourceCulture);
            }
        }
        
        public static string Admin_SectionSlasRights_StateString {
            get {
                return ResourceManager.GetString("Admin_SectionSlasRights_StateString", resourceCulture);
            }
        }
        
        public static string Admin_Settings_Advanced_StateString {
            get {
                return ResourceManager.GetString("Admin_Settings_Advanced_StateString", resourceCulture);
            }
        }
        
        public static string Admin_SlaAlertRules_StateString {
            get {
                return ResourceManager.GetString("Admin_SlaAlertRules_StateString", resourceCulture);
            }
        }
        
        public static string Admin_SlaRights_StateString {
            get {
                return ResourceManager.GetString("Admin_SlaRights_StateString", resourceCulture);
            }
        }
        
        public static string Admin_Slas_StateString {
            get {
                return ResourceManager.GetString("Admin_Slas_StateString", resourceCulture);
            }
        }
        
        public static string Admin_SlasSectionCheckList_StateString {
            get {
                return ResourceManager.GetString("Admin_SlasSectionCheckList_StateString", resourceCulture);
            }
        }
        
        public static string Admin_SoftwareLicenseSecurity_StateString {
            get {
                return ResourceManager.GetString("Admin_SoftwareLicenseSecurity_StateString", resourceCulture);
            }
        }
        
        public static string Admin_SWProfileProducts_StateString {
            get {
                return ResourceManager.GetString("Admin_SWProfileProducts_StateString", resourceCulture);
            }
        }
        
        public static string Admin_SWProfiles_StateString {
            get {
                return ResourceManager.GetString("Admin_SWProfiles_StateString", resourceCulture);
            }
        }
        
        public static string Admin_TicketColumns_StateString {
            get {
                return ResourceManager.GetString("Admin_TicketColumns_StateString", resourceCulture);
            }
        }
        
        public static string Admin_UsersWorkLoads_StateString {
            get {
                return ResourceManager.GetString("Admin_UsersWorkLoads_StateString", resourceCulture);
            }
        }
        
        public static string Admin_Webhooks_StateString {
            get {
                return ResourceManager.GetString("Admin_Webhooks_StateString", resourceCulture);
            }
        }
        
        public static string Admin_WeekOpeningHours_StateString {
            get {
                return ResourceManager.GetString("Admin_WeekOpeningHours_StateString", resourceCulture);
            }
        }
        
        public static string Admin_Workflow_StateString {
            get {
                return ResourceManager.GetString("Admin_Workflow_StateString", resourceCulture);
            }
        }
        
        public static string Administration {
            get {
                return ResourceManager.GetString("Administration", resourceCulture);
            }
        }
        
        public static string AdministrationShort {
            get {
                return ResourceManager.GetString("AdministrationShort", resourceCulture);
            }
        }
        
        public static string AdminRegister {
            get {
                return ResourceManager.GetString("AdminRegister", resourceCulture);
            }
        }
        
        public static string AdminRegistrationHeader {
            get {
                return ResourceManager.GetString("AdminRegistrationHeader", resourceCulture);
            }
        }
        
        public static string ADPath {
            get {
                return ResourceManager.GetString("ADPath", resourceCulture);
            }
        }
        
        public static string ADServer {
            get {
                return ResourceManager.GetString("ADServer", resourceCulture);
            }
        }
        
        public static string Advanced {
            get {
                return ResourceManager.GetString("Advanced", resourceCulture);
            }
        }
        
        public static string Advanced2 {
            get {
                return ResourceManager.GetString("Advanced2", resourceCulture);
            }
        }
        
        public static string AdvancedCatalog {
            get {
                return ResourceManager.GetString("AdvancedCatalog", resourceCulture);
            }
        }
        
        public static string AdvancedDots {
            get {
                return ResourceManager.GetString("AdvancedDots", resourceCulture);
            }
        }
        
        public static string AdvancedFilter {
            get {
                return ResourceManager.GetString("AdvancedFilter", resourceCulture);
            }
        }
        
        public static string AdvancedOptionsSection {
            get {
                return ResourceManager.GetString("AdvancedOptionsSection", resourceCulture);
            }
        }
        
        public static string AdvancedSearch {
            get {
                return ResourceManager.GetString("AdvancedSearch", resourceCulture);
            }
        }
        
        public static string AdvancedSettings {
            get {
                return ResourceManager.GetString("AdvancedSettings", resourceCulture);
            }
        }
        
        public static string AffectedBy {
            get {
                return ResourceManager.GetString("AffectedBy", resourceCulture);
            }
        }
        
        public static string Affects {
            get {
                return ResourceManager.GetString("Affects", resourceCulture);
            }
        }
        
        public static string After24Hours {
            get {
                return ResourceManager.GetString("After24Hours", resourceCulture);
            }
        }
        
        public static string After24Minutes {
            get {
                return ResourceManager.GetString("After24Minutes", resourceCulture);
            }
        }
        
        public static string After24Seconds {
            get {
                return ResourceManager.GetString("After24Seconds", resourceCulture);
            }
        }
        
        public static string AfterExpirationCannotUse {
            get {
                return ResourceManager.GetString("AfterExpirationCannotUse", resourceCulture);
            }
        }
        
        public static string AfterExpirationWillCannotUse {
            get {
                return ResourceManager.GetString("AfterExpirationWillCannotUse", resourceCulture);
            }
        }
        
        public static string AfterHour {
            get {
                return ResourceManager.GetString("AfterHour", resourceCulture);
            }
        }
        
        public static string AfterHours {
            get {
                return ResourceManager.GetString("AfterHours", resourceCulture);
            }
        }
        
        public static string AfterImportInfo {
            get {
                return ResourceManager.GetString("AfterImportInfo", resourceCulture);
            }
        }
        
        public static string AfterMinute {
            get {
                return ResourceManager.GetString("AfterMinute", resourceCulture);
            }
        }
        
        public static string AfterMinutes {
            get {
                return ResourceManager.GetString("AfterMinutes", resourceCulture);
            }
        }
        
        public static string AfterSecond {
            get {
                return ResourceManager.GetString("AfterSecond", resourceCulture);
            }
        }
        
        public static string AfterSeconds {
            get {
                return ResourceManager.GetString("AfterSeconds", resourceCulture);
            }
        }
        
        public static string AgentAuthCode {
            get {
                return ResourceManager.GetString("AgentAuthCode", resourceCulture);
            }
        }
        
        public static string AgentAuthCodeHelp {
            get {
                return ResourceManager.GetString("AgentAuthCodeHelp", resourceCulture);
            }
        }
        
        public static string AIGeneratedContentMayBeIncorrect {
            get {
                return ResourceManager.GetString("AIGeneratedContentMayBeIncorrect", resourceCulture);
            }
        }
        
        public static string AIModelOverloaded {
            get {
                return ResourceManager.GetString("AIModelOverloaded", resourceCulture);
            }
        }
        
        public static string AIServiceQuotaExceeded {
            get {
                return ResourceManager.GetString("AIServiceQuotaExceeded", resourceCulture);
            }
        }
        
        public static string AlertAfterDays {
            get {
                return ResourceManager.GetString("AlertAfterDays", resourceCulture);
            }
        }
        
        public static string AlertManager {
            get {
                return ResourceManager.GetString("AlertManager", resourceCulture);
            }
        }
        
        public static string AlertRecipient {
            get {
                return ResourceManager.GetString("AlertRecipient", resourceCulture);
            }
        }
        
        public static string AlertRoleMembers {
            get {
                return ResourceManager.GetString("AlertRoleMembers", resourceCulture);
            }
        }
        
        public static string Alerts {
            get {
                return ResourceManager.GetString("Alerts", resourceCulture);
            }
        }
        
        public static string AlertSendingTime {
            get {
                return ResourceManager.GetString("AlertSendingTime", resourceCulture);
            }
        }
        
        public static string AlertSettings {
            get {
                return ResourceManager.GetString("AlertSettings", resourceCulture);
            }
        }
        
        public static string AlertSeverity {
            get {
                return ResourceManager.GetString("AlertSeverity", resourceCulture);
            }
        }
        
        public static string AlertSuperior {
            get {
                return ResourceManager.GetString("AlertSuperior", resourceCulture);
            }
        }
        
        public static string AlertSwManager {
            get {
                return ResourceManager.GetString("AlertSwManager", resourceCulture);
            }
        }
        
        public static string AlertTeam {
            get {
                return ResourceManager.GetString("AlertTeam", resourceCulture);
            }
        }
        
        public static string AlertTransferringPerson {
            get {
                return ResourceManager.GetString("AlertTransferringPerson", resourceCulture);
            }
        }
        
        public static string All {
            get {
                return ResourceManager.GetString("All", resourceCulture);
            }
        }
        
        public static string AllArticles {
            get {
                return ResourceManager.GetString("AllArticles", resourceCulture);
            }
        }
        
        public static string AllAttachmentsAreTooBig {
            get {
                return ResourceManager.GetString("AllAttachmentsAreTooBig", resourceCulture);
            }
        }
        
        public static string AllDay {
            get {
                return ResourceManager.GetString("AllDay", resourceCulture);
            }
        }
        
        public static string AllDiscardedOrBinned {
            get {
                return ResourceManager.GetString("AllDiscardedOrBinned", resourceCulture);
            }
        }
        
        public static string AllInInputFile {
            get {
                return ResourceManager.GetString("AllInInputFile", resourceCulture);
            }
        }
        
        public static string AllKinds {
            get {
                return ResourceManager.GetString("AllKinds", resourceCulture);
            }
        }
        
        public static string AllLabelsSkipped {
            get {
                return ResourceManager.GetString("AllLabelsSkipped", resourceCulture);
            }
        }
        
        public static string AllObjectKinds {
            get {
                return ResourceManager.GetString("AllObjectKinds", resourceCulture);
            }
        }
        
        public static string AllObjects {
            get {
                return ResourceManager.GetString("AllObjects", resourceCulture);
            }
        }
        
        public static string AllOpenTickets {
            get {
                return ResourceManager.GetString("AllOpenTickets", resourceCulture);
            }
        }
        
        public static string Allow {
            get {
                return ResourceManager.GetString("Allow", resourceCulture);
            }
        }
        
        public static string AllowCycles {
            get {
                return ResourceManager.GetString("AllowCycles", resourceCulture);
            }
        }
        
        public static string AllowedDailyDifference {
            get {
                return ResourceManager.GetString("AllowedDailyDifference", resourceCulture);
            }
        }
        
        public static string AllowedNodeClasses {
            get {
                return ResourceManager.GetString("AllowedNodeClasses", resourceCulture);
            }
        }
        
        public static string AllowedState {
            get {
                return ResourceManager.GetString("AllowedState", resourceCulture);
            }
        }
        
        public static string AllowedStates {
            get {
                return ResourceManager.GetString("AllowedStates", resourceCulture);
            }
        }
        
        public static string AllowMultipleAssignment {
            get {
                return ResourceManager.GetString("AllowMultipleAssignment", resourceCulture);
            }
        }
        
        public static string AllowTranslationOfColumnValues {
            get {
                return ResourceManager.GetString("AllowTranslationOfColumnValues", resourceCulture);
            }
        }
        
        public static string AllowUsersToChangeTheirTheme {
            get {
                return ResourceManager.GetString("AllowUsersToChangeTheirTheme", resourceCulture);
            }
        }
        
        public static string AllRelationTypes {
            get {
                return ResourceManager.GetString("AllRelationTypes", resourceCulture);
            }
        }
        
        public static string allSections {
            get {
                return ResourceManager.GetString("allSections", resourceCulture);
            }
        }
    }
}
