namespace Mimerex.WebApp.Resources {
    public partial class Localization {
        
        public static string InitialSetup_Reporting_Text3 {
            get {
                return ResourceManager.GetString("InitialSetup_Reporting_Text3", resourceCulture);
            }
        }

        public static string InitialSetup_Reporting_Text4 {
            get {
                return ResourceManager.GetString("InitialSetup_Reporting_Text4", resourceCulture);
            }
        }
        
        public static string InitialSetup_ServerErrorMessage {
            get {
                return ResourceManager.GetString("InitialSetup_ServerErrorMessage", resourceCulture);
            }
        }

        public static string InitialSetup_ServiceCatalog_Description {
            get {
                return ResourceManager.GetString("InitialSetup_ServiceCatalog_Description", resourceCulture);
            }
        }

        public static string InitialSetup_ServiceCatalog_FooterText {
            get {
                return ResourceManager.GetString("InitialSetup_ServiceCatalog_FooterText", resourceCulture);
            }
        }
        
        public static string InitialSetup_Settings {
            get {
                return ResourceManager.GetString("InitialSetup_Settings", resourceCulture);
            }
        }
        
        public static string InitialSetup_SkipSection {
            get {
                return ResourceManager.GetString("InitialSetup_SkipSection", resourceCulture);
            }
        }
        
        public static string InitialSetup_SkipSection_Text {
            get {
                return ResourceManager.GetString("InitialSetup_SkipSection_Text", resourceCulture);
            }
        }
        
        public static string InitialSetup_UserProvisioning_Description {
            get {
                return ResourceManager.GetString("InitialSetup_UserProvisioning_Description", resourceCulture);
            }
        }

        public static string InitialSetup_UserProvisioning_Procedure_Description {
            get {
                return ResourceManager.GetString("InitialSetup_UserProvisioning_Procedure_Description", resourceCulture);
            }
        }

        public static string InitialSetup_UserProvisioning_Procedure_Step1 {
            get {
                return ResourceManager.GetString("InitialSetup_UserProvisioning_Procedure_Step1", resourceCulture);
            }
        }

        public static string InitialSetup_UserProvisioning_Procedure_Step2 {
            get {
                return ResourceManager.GetString("InitialSetup_UserProvisioning_Procedure_Step2", resourceCulture);
            }
        }
        
        public static string InitialSetup_UserProvisioning_Procedure_Step3 {
            get {
                return ResourceManager.GetString("InitialSetup_UserProvisioning_Procedure_Step3", resourceCulture);
            }
        }
        
        public static string InitialSetup_UserProvisioning_Procedure_Step4 {
            get {
                return ResourceManager.GetString("InitialSetup_UserProvisioning_Procedure_Step4", resourceCulture);
            }
        }
        
        public static string InitialSetup_UserProvisioning_Procedure_Step5 {
            get {
                return ResourceManager.GetString("InitialSetup_UserProvisioning_Procedure_Step5", resourceCulture);
            }
        }

        public static string InitialSetup_UserProvisioning_Procedure_Step6 {
            get {
                return ResourceManager.GetString("InitialSetup_UserProvisioning_Procedure_Step6", resourceCulture);
            }
        }

        public static string InitialSetup_UserProvisioning_Text_Entra {
            get {
                return ResourceManager.GetString("InitialSetup_UserProvisioning_Text_Entra", resourceCulture);
            }
        }
        
        public static string InitialSetup_UserProvisioning_Text_Windows {
            get {
                return ResourceManager.GetString("InitialSetup_UserProvisioning_Text_Windows", resourceCulture);
            }
        }
        
        public static string InOffice {
            get {
                return ResourceManager.GetString("InOffice", resourceCulture);
            }
        }
        
        public static string InputFile {
            get {
                return ResourceManager.GetString("InputFile", resourceCulture);
            }
        }
        
        public static string InputFileDoesntContainClass {
            get {
                return ResourceManager.GetString("InputFileDoesntContainClass", resourceCulture);
            }
        }
        
        public static string Insert {
            get {
                return ResourceManager.GetString("Insert", resourceCulture);
            }
        }
        
        public static string InsertDateInFormat {
            get {
                return ResourceManager.GetString("InsertDateInFormat", resourceCulture);
            }
        }
        
        public static string InsertedBy {
            get {
                return ResourceManager.GetString("InsertedBy", resourceCulture);
            }
        }
        
        public static string InsertIntoTemplate {
            get {
                return ResourceManager.GetString("InsertIntoTemplate", resourceCulture);
            }
        }
        
        public static string InsertItem {
            get {
                return ResourceManager.GetString("InsertItem", resourceCulture);
            }
        }
        
        public static string InsertLinkToCloudFile {
            get {
                return ResourceManager.GetString("InsertLinkToCloudFile", resourceCulture);
            }
        }
        
        public static string InsertNameIntoTicketNameTemplate {
            get {
                return ResourceManager.GetString("InsertNameIntoTicketNameTemplate", resourceCulture);
            }
        }
        
        public static string InsertNumberBetween {
            get {
                return ResourceManager.GetString("InsertNumberBetween", resourceCulture);
            }
        }
        
        public static string InsertNumberBetweenOrLeaveBlank {
            get {
                return ResourceManager.GetString("InsertNumberBetweenOrLeaveBlank", resourceCulture);
            }
        }
        
        public static string InsertNumberInFormat {
            get {
                return ResourceManager.GetString("InsertNumberInFormat", resourceCulture);
            }
        }
        
        public static string InsertPathIntoTicketNameTemplate {
            get {
                return ResourceManager.GetString("InsertPathIntoTicketNameTemplate", resourceCulture);
            }
        }
        
        public static string InsertSolverInstructionQuestion {
            get {
                return ResourceManager.GetString("InsertSolverInstructionQuestion", resourceCulture);
            }
        }
        
        public static string InsertTimeOff {
            get {
                return ResourceManager.GetString("InsertTimeOff", resourceCulture);
            }
        }
        
        public static string InsertWork {
            get {
                return ResourceManager.GetString("InsertWork", resourceCulture);
            }
        }
        
        public static string InService {
            get {
                return ResourceManager.GetString("InService", resourceCulture);
            }
        }
        
        public static string InsiderPreview {
            get {
                return ResourceManager.GetString("InsiderPreview", resourceCulture);
            }
        }
        
        public static string InsiderPreviewDescription {
            get {
                return ResourceManager.GetString("InsiderPreviewDescription", resourceCulture);
            }
        }
        
        public static string InsiderPreviewDescription2 {
            get {
                return ResourceManager.GetString("InsiderPreviewDescription2", resourceCulture);
            }
        }
        
        public static string InsiderPreviewIsOff {
            get {
                return ResourceManager.GetString("InsiderPreviewIsOff", resourceCulture);
            }
        }
        
        public static string InsiderPreviewIsOn {
            get {
                return ResourceManager.GetString("InsiderPreviewIsOn", resourceCulture);
            }
        }
        
        public static string InstallApplication {
            get {
                return ResourceManager.GetString("InstallApplication", resourceCulture);
            }
        }
        
        public static string InstallationPackagesDownload {
            get {
                return ResourceManager.GetString("InstallationPackagesDownload", resourceCulture);
            }
        }
        
        public static string InstallationPackagesMSI {
            get {
                return ResourceManager.GetString("InstallationPackagesMSI", resourceCulture);
            }
        }
        
        public static string Installations {
            get {
                return ResourceManager.GetString("Installations", resourceCulture);
            }
        }
        
        public static string InstallationsWithoutAssignedLicenses {
            get {
                return ResourceManager.GetString("InstallationsWithoutAssignedLicenses", resourceCulture);
            }
        }
        
        public static string Installed {
            get {
                return ResourceManager.GetString("Installed", resourceCulture);
            }
        }
        
        public static string InstalledBy {
            get {
                return ResourceManager.GetString("InstalledBy", resourceCulture);
            }
        }
        
        public static string InstalledProduct {
            get {
                return ResourceManager.GetString("InstalledProduct", resourceCulture);
            }
        }
        
        public static string InstructionsForRecipients {
            get {
                return ResourceManager.GetString("InstructionsForRecipients", resourceCulture);
            }
        }
        
        public static string InstructionsForSolver {
            get {
                return ResourceManager.GetString("InstructionsForSolver", resourceCulture);
            }
        }
        
        public static string InsufficeintRightsToSolveTicket {
            get {
                return ResourceManager.GetString("InsufficeintRightsToSolveTicket", resourceCulture);
            }
        }
        
        public static string InsufficientPermissions {
            get {
                return ResourceManager.GetString("InsufficientPermissions", resourceCulture);
            }
        }
        
        public static string IntegratedAuthentication {
            get {
                return ResourceManager.GetString("IntegratedAuthentication", resourceCulture);
            }
        }
        
        public static string IntegratedAuthenticationHelp {
            get {
                return ResourceManager.GetString("IntegratedAuthenticationHelp", resourceCulture);
            }
        }
        
        public static string InternalNote {
            get {
                return ResourceManager.GetString("InternalNote", resourceCulture);
            }
        }
        
        public static string InternalTarget {
            get {
                return ResourceManager.GetString("InternalTarget", resourceCulture);
            }
        }
        
        public static string InternalTargetDeadline {
            get {
                return ResourceManager.GetString("InternalTargetDeadline", resourceCulture);
            }
        }
        
        public static string InternalTargetExpires {
            get {
                return ResourceManager.GetString("InternalTargetExpires", resourceCulture);
            }
        }
        
        public static string InternalTargetSummary {
            get {
                return ResourceManager.GetString("InternalTargetSummary", resourceCulture);
            }
        }
        
        public static string IntervalOfOpeningHours {
            get {
                return ResourceManager.GetString("IntervalOfOpeningHours", resourceCulture);
            }
        }
        
        public static string IntervalsOfOpeningHours {
            get {
                return ResourceManager.GetString("IntervalsOfOpeningHours", resourceCulture);
            }
        }
        
        public static string InTheseDays {
            get {
                return ResourceManager.GetString("InTheseDays", resourceCulture);
            }
        }
        
        public static string IntoDatabase {
            get {
                return ResourceManager.GetString("IntoDatabase", resourceCulture);
            }
        }
        
        public static string IntoSharedFolder {
            get {
                return ResourceManager.GetString("IntoSharedFolder", resourceCulture);
            }
        }
        
        public static string IntuneFeatureDescription {
            get {
                return ResourceManager.GetString("IntuneFeatureDescription", resourceCulture);
            }
        }
        
        public static string InvalidApprovalConclusion {
            get {
                return ResourceManager.GetString("InvalidApprovalConclusion", resourceCulture);
            }
        }
        
        public static string InvalidApprovalConclusionImported {
            get {
                return ResourceManager.GetString("InvalidApprovalConclusionImported", resourceCulture);
            }
        }
        
        public static string InvalidApprovalHeading {
            get {
                return ResourceManager.GetString("InvalidApprovalHeading", resourceCulture);
            }
        }
        
        public static string InvalidApprovalHeadingImported {
            get {
                return ResourceManager.GetString("InvalidApprovalHeadingImported", resourceCulture);
            }
        }
        
        public static string InvalidCostFormat {
            get {
                return ResourceManager.GetString("InvalidCostFormat", resourceCulture);
            }
        }
        
        public static string InvalidCustomColumnGroupDoesNotExist {
            get {
                return ResourceManager.GetString("InvalidCustomColumnGroupDoesNotExist", resourceCulture);
            }
        }
        
        public static string InvalidCustomColumnGroupDoesNotExistImported {
            get {
                return ResourceManager.GetString("InvalidCustomColumnGroupDoesNotExistImported", resourceCulture);
            }
        }
        
        public static string InvalidCustomColumnHeading {
            get {
                return ResourceManager.GetString("InvalidCustomColumnHeading", resourceCulture);
            }
        }
        
        public static string InvalidCustomColumnHeadingImported {
            get {
                return ResourceManager.GetString("InvalidCustomColumnHeadingImported", resourceCulture);
            }
        }
        
        public static string InvalidCustomColumnUserValueHeading {
            get {
                return ResourceManager.GetString("InvalidCustomColumnUserValueHeading", resourceCulture);
            }
        }
        
        public static string InvalidCustomColumnUserValueHeadingImported {
            get {
                return ResourceManager.GetString("InvalidCustomColumnUserValueHeadingImported", resourceCulture);
            }
        }
        
        public static string InvalidDateRange {
            get {
                return ResourceManager.GetString("InvalidDateRange", resourceCulture);
            }
        }
        
        public static string InvalidFormat {
            get {
                return ResourceManager.GetString("InvalidFormat", resourceCulture);
            }
        }
        
        public static string InvalidFormatWithoutExclamation {
            get {
                return ResourceManager.GetString("InvalidFormatWithoutExclamation", resourceCulture);
            }
        }
        
        public static string InvalidIconConclusion {
            get {
                return ResourceManager.GetString("InvalidIconConclusion", resourceCulture);
            }
        }
        
        public static string InvalidIconConclusionImported {
            get {
                return ResourceManager.GetString("InvalidIconConclusionImported", resourceCulture);
            }
        }
        
        public static string InvalidIconHeading {
            get {
                return ResourceManager.GetString("InvalidIconHeading", resourceCulture);
            }
        }
        
        public static string InvalidIconHeadingImported {
            get {
                return ResourceManager.GetString("InvalidIconHeadingImported", resourceCulture);
            }
        }
        
        public static string InvalidIconsFilesWarning {
            get {
                return ResourceManager.GetString("InvalidIconsFilesWarning", resourceCulture);
            }
        }
        
        public static string InvalidIPRange {
            get {
                return ResourceManager.GetString("InvalidIPRange", resourceCulture);
            }
        }
        
        public static string InvalidLicense {
            get {
                return ResourceManager.GetString("InvalidLicense", resourceCulture);
            }
        }
        
        public static string InvalidLoginPassword {
            get {
                return ResourceManager.GetString("InvalidLoginPassword", resourceCulture);
            }
        }
        
        public static string InvalidPassword {
            get {
                return ResourceManager.GetString("InvalidPassword", resourceCulture);
            }
        }
        
        public static string InvalidProduct {
            get {
                return ResourceManager.GetString("InvalidProduct", resourceCulture);
            }
        }
        
        public static string InvalidReopenSectionHeading {
            get {
                return ResourceManager.GetString("InvalidReopenSectionHeading", resourceCulture);
            }
        }
        
        public static string InvalidReopenSectionHeadingImported {
            get {
                return ResourceManager.GetString("InvalidReopenSectionHeadingImported", resourceCulture);
            }
        }
        
        public static string InvalidSectionCustomColumnConclusion {
            get {
                return ResourceManager.GetString("InvalidSectionCustomColumnConclusion", resourceCulture);
            }
        }
        
        public static string InvalidSectionCustomColumnConclusionImported {
            get {
                return ResourceManager.GetString("InvalidSectionCustomColumnConclusionImported", resourceCulture);
            }
        }
        
        public static string InvalidSectionCustomColumnHeading {
            get {
                return ResourceManager.GetString("InvalidSectionCustomColumnHeading", resourceCulture);
            }
        }
        
        public static string InvalidSectionCustomColumnHeadingImported {
            get {
                return ResourceManager.GetString("InvalidSectionCustomColumnHeadingImported", resourceCulture);
            }
        }
        
        public static string InvalidSectionCustomColumnValueHeading {
            get {
                return ResourceManager.GetString("InvalidSectionCustomColumnValueHeading", resourceCulture);
            }
        }
        
        public static string InvalidSectionCustomColumnValueHeadingImported {
            get {
                return ResourceManager.GetString("InvalidSectionCustomColumnValueHeadingImported", resourceCulture);
            }
        }
        
        public static string InvalidSectionHeading {
            get {
                return ResourceManager.GetString("InvalidSectionHeading", resourceCulture);
            }
        }
        
        public static string InvalidSectionHeadingImported {
            get {
                return ResourceManager.GetString("InvalidSectionHeadingImported", resourceCulture);
            }
        }
        
        public static string InvalidSectionPrefixOrSuffixHeadingImported {
            get {
                return ResourceManager.GetString("InvalidSectionPrefixOrSuffixHeadingImported", resourceCulture);
            }
        }
        
        public static string InvalidStartDate {
            get {
                return ResourceManager.GetString("InvalidStartDate", resourceCulture);
            }
        }
        
        public static string InvalidTargetSectionHeading {
            get {
                return ResourceManager.GetString("InvalidTargetSectionHeading", resourceCulture);
            }
        }
        
        public static string InvalidTargetSectionHeadingImported {
            get {
                return ResourceManager.GetString("InvalidTargetSectionHeadingImported", resourceCulture);
            }
        }
        
        public static string InvalidTicketCustomColumnConclusion {
            get {
                return ResourceManager.GetString("InvalidTicketCustomColumnConclusion", resourceCulture);
            }
        }
        
        public static string InvalidTicketCustomColumnConclusionImported {
            get {
                return ResourceManager.GetString("InvalidTicketCustomColumnConclusionImported", resourceCulture);
            }
        }
        
        public static string InvalidTicketCustomColumnHeading {
            get {
                return ResourceManager.GetString("InvalidTicketCustomColumnHeading", resourceCulture);
            }
        }
        
        public static string InvalidTicketCustomColumnHeadingImported {
            get {
                return ResourceManager.GetString("InvalidTicketCustomColumnHeadingImported", resourceCulture);
            }
        }
        
        public static string InvalidTicketCustomColumnsValueHeading {
            get {
                return ResourceManager.GetString("InvalidTicketCustomColumnsValueHeading", resourceCulture);
            }
        }
        
        public static string InvalidTicketCustomColumnsValueHeadingImported {
            get {
                return ResourceManager.GetString("InvalidTicketCustomColumnsValueHeadingImported", resourceCulture);
            }
        }
        
        public static string InvalidTicketStateCustomColumnConclusion {
            get {
                return ResourceManager.GetString("InvalidTicketStateCustomColumnConclusion", resourceCulture);
            }
        }
        
        public static string InvalidTicketStateCustomColumnConclusionImported {
            get {
                return ResourceManager.GetString("InvalidTicketStateCustomColumnConclusionImported", resourceCulture);
            }
        }
        
        public static string InvalidTicketStateCustomColumnHeading {
            get {
                return ResourceManager.GetString("InvalidTicketStateCustomColumnHeading", resourceCulture);
            }
        }
        
        public static string InvalidTicketStateCustomColumnHeadingImported {
            get {
                return ResourceManager.GetString("InvalidTicketStateCustomColumnHeadingImported", resourceCulture);
            }
        }
        
        public static string InvalidTicketStateCustomColumnValueHeading {
            get {
                return ResourceManager.GetString("InvalidTicketStateCustomColumnValueHeading", resourceCulture);
            }
        }
        
        public static string InvalidTicketStateCustomColumnValueHeadingImported {
            get {
                return ResourceManager.GetString("InvalidTicketStateCustomColumnValueHeadingImported", resourceCulture);
            }
        }
        
        public static string InvalidTicketTemplateHeading {
            get {
                return ResourceManager.GetString("InvalidTicketTemplateHeading", resourceCulture);
            }
        }
        
        public static string InvalidTicketTemplateHeadingImported {
            get {
                return ResourceManager.GetString("InvalidTicketTemplateHeadingImported", resourceCulture);
            }
        }
        
        public static string InvalidTicketTypeConclusion {
            get {
                return ResourceManager.GetString("InvalidTicketTypeConclusion", resourceCulture);
            }
        }
        
        public static string InvalidTicketTypeConclusionImported {
            get {
                return ResourceManager.GetString("InvalidTicketTypeConclusionImported", resourceCulture);
            }
        }
        
        public static string InvalidTicketTypeHeading {
            get {
                return ResourceManager.GetString("InvalidTicketTypeHeading", resourceCulture);
            }
        }
        
        public static string InvalidTicketTypeHeadingImported {
            get {
                return ResourceManager.GetString("InvalidTicketTypeHeadingImported", resourceCulture);
            }
        }
        
        public static string InvalidUrl {
            get {
                return ResourceManager.GetString("InvalidUrl", resourceCulture);
            }
        }
        
        public static string InvalidValue {
            get {
                return ResourceManager.GetString("InvalidValue", resourceCulture);
            }
        }
        
        public static string Invoice {
            get {
                return ResourceManager.GetString("Invoice", resourceCulture);
            }
        }
        
        public static string IPAddress {
            get {
                return ResourceManager.GetString("IPAddress", resourceCulture);
            }
        }
        
        public static string IPRange {
            get {
                return ResourceManager.GetString("IPRange", resourceCulture);
            }
        }
        
        public static string IsAffected {
            get {
                return ResourceManager.GetString("IsAffected", resourceCulture);
            }
        }
        
        public static string IsMandatory {
            get {
                return ResourceManager.GetString("IsMandatory", resourceCulture);
            }
        }
        
        public static string IsntShownOnNewTicketForm {
            get {
                return ResourceManager.GetString("IsntShownOnNewTicketForm", resourceCulture);
            }
        }
        
        public static string IsOutOfOffice {
            get {
                return ResourceManager.GetString("IsOutOfOffice", resourceCulture);
            }
        }
        
        public static string IsStandardHWSWRequestFormActivated {
            get {
                return ResourceManager.GetString("IsStandardHWSWRequestFormActivated", resourceCulture);
            }
        }
        
        public static string IssueDate {
            get {
                return ResourceManager.GetString("IssueDate", resourceCulture);
            }
        }
        
        public static string IsUsed {
            get {
                return ResourceManager.GetString("IsUsed", resourceCulture);
            }
        }
        
        public static string ItCanTakeFewMinutesToRecalculate {
            get {
                return ResourceManager.GetString("ItCanTakeFewMinutesToRecalculate", resourceCulture);
            }
        }
        
        public static string Item {
            get {
                return ResourceManager.GetString("Item", resourceCulture);
            }
        }
        
        public static string Items {
            get {
                return ResourceManager.GetString("Items", resourceCulture);
            }
        }
        
        public static string ItemsOnForm {
            get {
                return ResourceManager.GetString("ItemsOnForm", resourceCulture);
            }
        }
        
        public static string ITSMAnalysis {
            get {
                return ResourceManager.GetString("ITSMAnalysis", resourceCulture);
            }
        }
        
        public static string January {
            get {
                return ResourceManager.GetString("January", resourceCulture);
            }
        }
        
        public static string Javascript {
            get {
                return ResourceManager.GetString("Javascript", resourceCulture);
            }
        }
        
        public static string Jule {
            get {
                return ResourceManager.GetString("Jule", resourceCulture);
            }
        }
        
        public static string June {
            get {
                return ResourceManager.GetString("June", resourceCulture);
            }
        }
        
        public static string JustificationOfTheRequest {
            get {
                return ResourceManager.GetString("JustificationOfTheRequest", resourceCulture);
            }
        }
        
        public static string JustNow {
            get {
                return ResourceManager.GetString("JustNow", resourceCulture);
            }
        }
        
        public static string JustToAdministrators {
            get {
                return ResourceManager.GetString("JustToAdministrators", resourceCulture);
            }
        }
        
        public static string KBArticles {
            get {
                return ResourceManager.GetString("KBArticles", resourceCulture);
            }
        }
        
        public static string KbEntrySearchExpression {
            get {
                return ResourceManager.GetString("KbEntrySearchExpression", resourceCulture);
            }
        }
        
        public static string KeepOnlyOneDetection {
            get {
                return ResourceManager.GetString("KeepOnlyOneDetection", resourceCulture);
            }
        }
        
        public static string Key {
            get {
                return ResourceManager.GetString("Key", resourceCulture);
            }
        }
        
        public static string KeyColumns {
            get {
                return ResourceManager.GetString("KeyColumns", resourceCulture);
            }
        }
        
        public static string Keywords {
            get {
                return ResourceManager.GetString("Keywords", resourceCulture);
            }
        }
        
        public static string Kind {
            get {
                return ResourceManager.GetString("Kind", resourceCulture);
            }
        }
        
        public static string KindNodes {
            get {
                return ResourceManager.GetString("KindNodes", resourceCulture);
            }
        }
        
        public static string KindOfCertainObjectNotChanged {
            get {
                return ResourceManager.GetString("KindOfCertainObjectNotChanged", resourceCulture);
            }
        }
        
        public static string Km {
            get {
                return ResourceManager.GetString("Km", resourceCulture);
            }
        }
        
        public static string KnowledgeAttachedToServices {
            get {
                return ResourceManager.GetString("KnowledgeAttachedToServices", resourceCulture);
            }
        }
        
        public static string KnowledgeBase {
            get {
                return ResourceManager.GetString("KnowledgeBase", resourceCulture);
            }
        }
        
        public static string KnowledgeBase_Manage_Grid {
            get {
                return ResourceManager.GetString("KnowledgeBase_Manage_Grid", resourceCulture);
            }
        }
        
        public static string KnowledgeBaseArticlesRelatedToTheTopic {
            get {
                return ResourceManager.GetString("KnowledgeBaseArticlesRelatedToTheTopic", resourceCulture);
            }
        }
        
        public static string KnowledgeBaseChooseServiceError {
            get {
                return ResourceManager.GetString("KnowledgeBaseChooseServiceError", resourceCulture);
            }
        }
        
        public static string Knowledges {
            get {
                return ResourceManager.GetString("Knowledges", resourceCulture);
            }
        }
        
        public static string KnowledgeSectionsList {
            get {
                return ResourceManager.GetString("KnowledgeSectionsList", resourceCulture);
            }
        }
        
        public static string KnowledgesFoldersFromSharePoint {
            get {
                return ResourceManager.GetString("KnowledgesFoldersFromSharePoint", resourceCulture);
            }
        }
        
        public static string KnowledgesFromSharePoint {
            get {
                return ResourceManager.GetString("KnowledgesFromSharePoint", resourceCulture);
            }
        }
        
        public static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }
        
        public static string LanguageAndTime {
            get {
                return ResourceManager.GetString("LanguageAndTime", resourceCulture);
            }
        }
        
        public static string LanguageOfMimerex {
            get {
                return ResourceManager.GetString("LanguageOfMimerex", resourceCulture);
            }
        }
        
        public static string Last {
            get {
                return ResourceManager.GetString("Last", resourceCulture);
            }
        }
        
        public static string LastAct {
            get {
                return ResourceManager.GetString("LastAct", resourceCulture);
            }
        }
        
        public static string LastAlert {
            get {
                return ResourceManager.GetString("LastAlert", resourceCulture);
            }
        }
        
        public static string LastDetectInfo {
            get {
                return ResourceManager.GetString("LastDetectInfo", resourceCulture);
            }
        }
        
        public static string LastDisplayed {
            get {
                return ResourceManager.GetString("LastDisplayed", resourceCulture);
            }
        }
        
        public static string LastDisplayedTickets {
            get {
                return ResourceManager.GetString("LastDisplayedTickets", resourceCulture);
            }
        }
        
        public static string LastEdit {
            get {
                return ResourceManager.GetString("LastEdit", resourceCulture);
            }
        }
        
        public static string LastEditByPerson {
            get {
                return ResourceManager.GetString("LastEditByPerson", resourceCulture);
            }
        }
        
        public static string LastEvaluation {
            get {
                return ResourceManager.GetString("LastEvaluation", resourceCulture);
            }
        }
        
        public static string LastFinished {
            get {
                return ResourceManager.GetString("LastFinished", resourceCulture);
            }
        }
        
        public static string LastImportedFromAD {
            get {
                return ResourceManager.GetString("LastImportedFromAD", resourceCulture);
            }
        }
        
        public static string LastInvoked {
            get {
                return ResourceManager.GetString("LastInvoked", resourceCulture);
            }
        }
        
        public static string LastPersonReaction {
            get {
                return ResourceManager.GetString("LastPersonReaction", resourceCulture);
            }
        }
        
        public static string LastRequestSent {
            get {
                return ResourceManager.GetString("LastRequestSent", resourceCulture);
            }
        }
        
        public static string LastSendersCommunication {
            get {
                return ResourceManager.GetString("LastSendersCommunication", resourceCulture);
            }
        }
        
        public static string LastSentByEmailDate {
            get {
                return ResourceManager.GetString("LastSentByEmailDate", resourceCulture);
            }
        }
        
        public static string LastSentDate {
            get {
                return ResourceManager.GetString("LastSentDate", resourceCulture);
            }
        }
        
        public static string LatestImportantMessage {
            get {
                return ResourceManager.GetString("LatestImportantMessage", resourceCulture);
            }
        }
        
        public static string LeaveChat {
            get {
                return ResourceManager.GetString("LeaveChat", resourceCulture);
            }
        }
        
        public static string LeaveThisChat {
            get {
                return ResourceManager.GetString("LeaveThisChat", resourceCulture);
            }
        }
        
        public static string Length {
            get {
                return ResourceManager.GetString("Length", resourceCulture);
            }
        }
        
        public static string Letter {
            get {
                return ResourceManager.GetString("Letter", resourceCulture);
            }
        }
        
        public static string LibraryUpdateTakes2Weeks {
            get {
                return ResourceManager.GetString("LibraryUpdateTakes2Weeks", resourceCulture);
            }
        }
        
        public static string LicenceWillExpireForTheseProducts {
            get {
                return ResourceManager.GetString("LicenceWillExpireForTheseProducts", resourceCulture);
            }
        }
        
        public static string LicenceWillExpireSoon {
            get {
                return ResourceManager.GetString("LicenceWillExpireSoon", resourceCulture);
            }
        }
        
        public static string License {
            get {
                return ResourceManager.GetString("License", resourceCulture);
            }
        }
        
        public static string LicenseActionRequired {
            get {
                return ResourceManager.GetString("LicenseActionRequired", resourceCulture);
            }
        }
        
        public static string LicenseActionRequiredDescription {
            get {
                return ResourceManager.GetString("LicenseActionRequiredDescription", resourceCulture);
            }
        }
        
        public static string LicenseAgreement {
            get {
                return ResourceManager.GetString("LicenseAgreement", resourceCulture);
            }
        }
        
        public static string LicenseAlreadyAssigned {
            get {
                return ResourceManager.GetString("LicenseAlreadyAssigned", resourceCulture);
            }
        }
        
        public static string LicenseAssigment {
            get {
                return ResourceManager.GetString("LicenseAssigment", resourceCulture);
            }
        }
        
        public static string LicenseAssigned {
            get {
                return ResourceManager.GetString("LicenseAssigned", resourceCulture);
            }
        }
        
        public static string LicenseAssignedBy {
            get {
                return ResourceManager.GetString("LicenseAssignedBy", resourceCulture);
            }
        }
        
        public static string LicenseAssignedRemoved {
            get {
                return ResourceManager.GetString("LicenseAssignedRemoved", resourceCulture);
            }
        }
        
        public static string LicenseAssignedRemovedBy {
            get {
                return ResourceManager.GetString("LicenseAssignedRemovedBy", resourceCulture);
            }
        }
        
        public static string LicenseAssignedToDisabledAccount {
            get {
                return ResourceManager.GetString("LicenseAssignedToDisabledAccount", resourceCulture);
            }
        }
        
        public static string LicenseAssignedWithoutReason {
            get {
                return ResourceManager.GetString("LicenseAssignedWithoutReason", resourceCulture);
            }
        }
        
        public static string LicenseCannotBeDeletedBecauseUpgrade {
            get {
                return ResourceManager.GetString("LicenseCannotBeDeletedBecauseUpgrade", resourceCulture);
            }
        }
        
        public static string LicenseCreated {
            get {
                return ResourceManager.GetString("LicenseCreated", resourceCulture);
            }
        }
        
        public static string LicenseCreatedBy {
            get {
                return ResourceManager.GetString("LicenseCreatedBy", resourceCulture);
            }
        }
        
        public static string LicenseFromBundle {
            get {
                return ResourceManager.GetString("LicenseFromBundle", resourceCulture);
            }
        }
        
        public static string LicenseFromProduct {
            get {
                return ResourceManager.GetString("LicenseFromProduct", resourceCulture);
            }
        }
        
        public static string LicenseIdInExternalSystem {
            get {
                return ResourceManager.GetString("LicenseIdInExternalSystem", resourceCulture);
            }
        }
        
        public static string LicenseInventoryNumber {
            get {
                return ResourceManager.GetString("LicenseInventoryNumber", resourceCulture);
            }
        }
        
        public static string LicenseIsExceeded {
            get {
                return ResourceManager.GetString("LicenseIsExceeded", resourceCulture);
            }
        }

        public static string LicenseLanguage {
            get {
                return ResourceManager.GetString("LicenseLanguage", resourceCulture);
            }
        }

        public static string LicenseMode {
            get {
                return ResourceManager.GetString("LicenseMode", resourceCulture);
            }
        }

        public static string LicenseName {
            get {
                return ResourceManager.GetString("LicenseName", resourceCulture);
            }
        }
        
        public static string LicensePlateNumber {
            get {
                return ResourceManager.GetString("LicensePlateNumber", resourceCulture);
            }
        }
    }
}
