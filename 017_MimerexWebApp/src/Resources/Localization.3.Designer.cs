namespace Mimerex.WebApp.Resources {
    public partial class Localization {
        
        public static string AutomaticContentTranslation {
            get {
                return ResourceManager.GetString("AutomaticContentTranslation", resourceCulture);
            }
        }
        
        public static string AutomaticMonitorCreation {
            get {
                return ResourceManager.GetString("AutomaticMonitorCreation", resourceCulture);
            }
        }
        
        public static string AutomaticMonitorCreationDesc {
            get {
                return ResourceManager.GetString("AutomaticMonitorCreationDesc", resourceCulture);
            }
        }
        
        public static string AutomaticMonitorCreationEnable {
            get {
                return ResourceManager.GetString("AutomaticMonitorCreationEnable", resourceCulture);
            }
        }
        
        public static string AutomaticMonitorCreationPlacementAlongside {
            get {
                return ResourceManager.GetString("AutomaticMonitorCreationPlacementAlongside", resourceCulture);
            }
        }
        
        public static string AutomaticMonitorCreationPlacementExceptions {
            get {
                return ResourceManager.GetString("AutomaticMonitorCreationPlacementExceptions", resourceCulture);
            }
        }
        
        public static string AutomaticMonitorCreationPlacementExceptionsHint {
            get {
                return ResourceManager.GetString("AutomaticMonitorCreationPlacementExceptionsHint", resourceCulture);
            }
        }
        
        public static string AutomaticMonitorCreationPlacementUnder {
            get {
                return ResourceManager.GetString("AutomaticMonitorCreationPlacementUnder", resourceCulture);
            }
        }
        
        public static string AutomaticMonitorCreationScopeAll {
            get {
                return ResourceManager.GetString("AutomaticMonitorCreationScopeAll", resourceCulture);
            }
        }
        
        public static string AutomaticMonitorCreationScopeSelect {
            get {
                return ResourceManager.GetString("AutomaticMonitorCreationScopeSelect", resourceCulture);
            }
        }
        
        public static string AutomaticReplies {
            get {
                return ResourceManager.GetString("AutomaticReplies", resourceCulture);
            }
        }
        
        public static string AutomaticRequestCreation {
            get {
                return ResourceManager.GetString("AutomaticRequestCreation", resourceCulture);
            }
        }
        
        public static string AutomaticRequestCreationInProcesses {
            get {
                return ResourceManager.GetString("AutomaticRequestCreationInProcesses", resourceCulture);
            }
        }
        
        public static string AutomaticRequestCreationInStates {
            get {
                return ResourceManager.GetString("AutomaticRequestCreationInStates", resourceCulture);
            }
        }
        
        public static string AutomaticUpdates {
            get {
                return ResourceManager.GetString("AutomaticUpdates", resourceCulture);
            }
        }
        
        public static string AutoRepliesDescription {
            get {
                return ResourceManager.GetString("AutoRepliesDescription", resourceCulture);
            }
        }
        
        public static string AutoRepliesEndOutlook {
            get {
                return ResourceManager.GetString("AutoRepliesEndOutlook", resourceCulture);
            }
        }
        
        public static string AutoRepliesLabel {
            get {
                return ResourceManager.GetString("AutoRepliesLabel", resourceCulture);
            }
        }
        
        public static string AutoRepliesOutlook {
            get {
                return ResourceManager.GetString("AutoRepliesOutlook", resourceCulture);
            }
        }
        
        public static string AutoRepliesStartOutlook {
            get {
                return ResourceManager.GetString("AutoRepliesStartOutlook", resourceCulture);
            }
        }
        
        public static string AutoSendConfirmationAsset {
            get {
                return ResourceManager.GetString("AutoSendConfirmationAsset", resourceCulture);
            }
        }
        
        public static string AutoSendNotificationPendingAssetConfirm {
            get {
                return ResourceManager.GetString("AutoSendNotificationPendingAssetConfirm", resourceCulture);
            }
        }
        
        public static string AutoTransit {
            get {
                return ResourceManager.GetString("AutoTransit", resourceCulture);
            }
        }
        
        public static string AvailabilitySolverLimited {
            get {
                return ResourceManager.GetString("AvailabilitySolverLimited", resourceCulture);
            }
        }
        
        public static string Available {
            get {
                return ResourceManager.GetString("Available", resourceCulture);
            }
        }
        
        public static string AvailableIdle {
            get {
                return ResourceManager.GetString("AvailableIdle", resourceCulture);
            }
        }
        
        public static string AvailableItems {
            get {
                return ResourceManager.GetString("AvailableItems", resourceCulture);
            }
        }
        
        public static string AvailableLicenses {
            get {
                return ResourceManager.GetString("AvailableLicenses", resourceCulture);
            }
        }
        
        public static string AvailableTotalBrackets {
            get {
                return ResourceManager.GetString("AvailableTotalBrackets", resourceCulture);
            }
        }
        
        public static string Away {
            get {
                return ResourceManager.GetString("Away", resourceCulture);
            }
        }
        
        public static string AzureAITranslatorService {
            get {
                return ResourceManager.GetString("AzureAITranslatorService", resourceCulture);
            }
        }
        
        public static string AzureComputerVisionService {
            get {
                return ResourceManager.GetString("AzureComputerVisionService", resourceCulture);
            }
        }
        
        public static string AzureDocumentIntelligence {
            get {
                return ResourceManager.GetString("AzureDocumentIntelligence", resourceCulture);
            }
        }
        
        public static string AzureOpenAIService {
            get {
                return ResourceManager.GetString("AzureOpenAIService", resourceCulture);
            }
        }
        
        public static string Background {
            get {
                return ResourceManager.GetString("Background", resourceCulture);
            }
        }
        
        public static string BackResolve {
            get {
                return ResourceManager.GetString("BackResolve", resourceCulture);
            }
        }
        
        public static string BackResolveDeadlineHours {
            get {
                return ResourceManager.GetString("BackResolveDeadlineHours", resourceCulture);
            }
        }
        
        public static string BackToApp {
            get {
                return ResourceManager.GetString("BackToApp", resourceCulture);
            }
        }
        
        public static string BackupAlreadyCreated {
            get {
                return ResourceManager.GetString("BackupAlreadyCreated", resourceCulture);
            }
        }
        
        public static string BackupAndRestoreOfYourSettings {
            get {
                return ResourceManager.GetString("BackupAndRestoreOfYourSettings", resourceCulture);
            }
        }
        
        public static string BackupCreated {
            get {
                return ResourceManager.GetString("BackupCreated", resourceCulture);
            }
        }
        
        public static string BackupRestored {
            get {
                return ResourceManager.GetString("BackupRestored", resourceCulture);
            }
        }
        
        public static string Balance {
            get {
                return ResourceManager.GetString("Balance", resourceCulture);
            }
        }
        
        public static string Barcode {
            get {
                return ResourceManager.GetString("Barcode", resourceCulture);
            }
        }
        
        public static string BarcodeAllMissing {
            get {
                return ResourceManager.GetString("BarcodeAllMissing", resourceCulture);
            }
        }
        
        public static string BarcodeSomeMissing {
            get {
                return ResourceManager.GetString("BarcodeSomeMissing", resourceCulture);
            }
        }
        
        public static string BarcodeSourcePropKindMissing {
            get {
                return ResourceManager.GetString("BarcodeSourcePropKindMissing", resourceCulture);
            }
        }
        
        public static string Basic {
            get {
                return ResourceManager.GetString("Basic", resourceCulture);
            }
        }
        
        public static string BasicAuthentication {
            get {
                return ResourceManager.GetString("BasicAuthentication", resourceCulture);
            }
        }
        
        public static string BasicFilter {
            get {
                return ResourceManager.GetString("BasicFilter", resourceCulture);
            }
        }
        
        public static string BasicInfoTable {
            get {
                return ResourceManager.GetString("BasicInfoTable", resourceCulture);
            }
        }
        
        public static string BasicSearch {
            get {
                return ResourceManager.GetString("BasicSearch", resourceCulture);
            }
        }
        
        public static string BeforeImportInfo {
            get {
                return ResourceManager.GetString("BeforeImportInfo", resourceCulture);
            }
        }
        
        public static string BeforeImportInfoImported {
            get {
                return ResourceManager.GetString("BeforeImportInfoImported", resourceCulture);
            }
        }
        
        public static string BeforeScanInfo {
            get {
                return ResourceManager.GetString("BeforeScanInfo", resourceCulture);
            }
        }
        
        public static string BeforeYouDiveInCompleteSetup {
            get {
                return ResourceManager.GetString("BeforeYouDiveInCompleteSetup", resourceCulture);
            }
        }
        
        public static string BeginAndEndObjectCannotBeTheSame {
            get {
                return ResourceManager.GetString("BeginAndEndObjectCannotBeTheSame", resourceCulture);
            }
        }
        
        public static string BeginName {
            get {
                return ResourceManager.GetString("BeginName", resourceCulture);
            }
        }
        
        public static string BeginningObject {
            get {
                return ResourceManager.GetString("BeginningObject", resourceCulture);
            }
        }
        
        public static string Behaviour {
            get {
                return ResourceManager.GetString("Behaviour", resourceCulture);
            }
        }
        
        public static string BeRightBack {
            get {
                return ResourceManager.GetString("BeRightBack", resourceCulture);
            }
        }
        
        public static string BillingAddress {
            get {
                return ResourceManager.GetString("BillingAddress", resourceCulture);
            }
        }
        
        public static string Black {
            get {
                return ResourceManager.GetString("Black", resourceCulture);
            }
        }
        
        public static string Blue {
            get {
                return ResourceManager.GetString("Blue", resourceCulture);
            }
        }
        
        public static string BodyConditionContains {
            get {
                return ResourceManager.GetString("BodyConditionContains", resourceCulture);
            }
        }
        
        public static string BrowseCategoriesTooltip {
            get {
                return ResourceManager.GetString("BrowseCategoriesTooltip", resourceCulture);
            }
        }
        
        public static string BrowseRelations {
            get {
                return ResourceManager.GetString("BrowseRelations", resourceCulture);
            }
        }
        
        public static string BrowseThisComputer {
            get {
                return ResourceManager.GetString("BrowseThisComputer", resourceCulture);
            }
        }
        
        public static string Building {
            get {
                return ResourceManager.GetString("Building", resourceCulture);
            }
        }
        
        public static string BulkObjectsDelete {
            get {
                return ResourceManager.GetString("BulkObjectsDelete", resourceCulture);
            }
        }
        
        public static string BulkObjectsRemove {
            get {
                return ResourceManager.GetString("BulkObjectsRemove", resourceCulture);
            }
        }
        
        public static string Busy {
            get {
                return ResourceManager.GetString("Busy", resourceCulture);
            }
        }
        
        public static string BusyIdle {
            get {
                return ResourceManager.GetString("BusyIdle", resourceCulture);
            }
        }
        
        public static string ByMonthYear {
            get {
                return ResourceManager.GetString("ByMonthYear", resourceCulture);
            }
        }
        
        public static string BySchemeCopy {
            get {
                return ResourceManager.GetString("BySchemeCopy", resourceCulture);
            }
        }
        
        public static string CAL {
            get {
                return ResourceManager.GetString("CAL", resourceCulture);
            }
        }
        
        public static string CalendarDescription {
            get {
                return ResourceManager.GetString("CalendarDescription", resourceCulture);
            }
        }
        
        public static string CalendarLabel {
            get {
                return ResourceManager.GetString("CalendarLabel", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string CancelApproval {
            get {
                return ResourceManager.GetString("CancelApproval", resourceCulture);
            }
        }
        
        public static string CancelApprovalPrompt {
            get {
                return ResourceManager.GetString("CancelApprovalPrompt", resourceCulture);
            }
        }
        
        public static string Canceled {
            get {
                return ResourceManager.GetString("Canceled", resourceCulture);
            }
        }
        
        public static string CancelLoading {
            get {
                return ResourceManager.GetString("CancelLoading", resourceCulture);
            }
        }
        
        public static string CancelNotifications {
            get {
                return ResourceManager.GetString("CancelNotifications", resourceCulture);
            }
        }
        
        public static string CannotBeEdited {
            get {
                return ResourceManager.GetString("CannotBeEdited", resourceCulture);
            }
        }
        
        public static string CannotBeRemoved {
            get {
                return ResourceManager.GetString("CannotBeRemoved", resourceCulture);
            }
        }
        
        public static string CannotChangeObjectTypeMultiSelect {
            get {
                return ResourceManager.GetString("CannotChangeObjectTypeMultiSelect", resourceCulture);
            }
        }
        
        public static string CannotChangeObjectTypeSingleSelect {
            get {
                return ResourceManager.GetString("CannotChangeObjectTypeSingleSelect", resourceCulture);
            }
        }
        
        public static string CannotCopyMoreThanOne {
            get {
                return ResourceManager.GetString("CannotCopyMoreThanOne", resourceCulture);
            }
        }
        
        public static string CannotCopyToSameObject {
            get {
                return ResourceManager.GetString("CannotCopyToSameObject", resourceCulture);
            }
        }
        
        public static string CannotCopyToSameObjectChild {
            get {
                return ResourceManager.GetString("CannotCopyToSameObjectChild", resourceCulture);
            }
        }
        
        public static string CannotCreateNewActiveWorkLoad {
            get {
                return ResourceManager.GetString("CannotCreateNewActiveWorkLoad", resourceCulture);
            }
        }
        
        public static string CanNotCreateTicketInThisService {
            get {
                return ResourceManager.GetString("CanNotCreateTicketInThisService", resourceCulture);
            }
        }
        
        public static string CanNotCreateTicketInThisServiceWarning {
            get {
                return ResourceManager.GetString("CanNotCreateTicketInThisServiceWarning", resourceCulture);
            }
        }
        
        public static string CanNotDeletePrintReportTemplate {
            get {
                return ResourceManager.GetString("CanNotDeletePrintReportTemplate", resourceCulture);
            }
        }
        
        public static string CannotEditApprovalSettings {
            get {
                return ResourceManager.GetString("CannotEditApprovalSettings", resourceCulture);
            }
        }
        
        public static string CanNotRemoveTemplate {
            get {
                return ResourceManager.GetString("CanNotRemoveTemplate", resourceCulture);
            }
        }
        
        public static string CannotSelectSectionBecauseFolder {
            get {
                return ResourceManager.GetString("CannotSelectSectionBecauseFolder", resourceCulture);
            }
        }
        
        public static string CannotSelectSectionBecauseNoSla {
            get {
                return ResourceManager.GetString("CannotSelectSectionBecauseNoSla", resourceCulture);
            }
        }
        
        public static string CannotSelectSectionBecauseShortcut {
            get {
                return ResourceManager.GetString("CannotSelectSectionBecauseShortcut", resourceCulture);
            }
        }
        
        public static string CantBeEditedBySolverTeam {
            get {
                return ResourceManager.GetString("CantBeEditedBySolverTeam", resourceCulture);
            }
        }
        
        public static string CantChangeDeadlineToSomeTickets {
            get {
                return ResourceManager.GetString("CantChangeDeadlineToSomeTickets", resourceCulture);
            }
        }
        
        public static string CantCreatePrintReportTemplateBecauseOfFiles {
            get {
                return ResourceManager.GetString("CantCreatePrintReportTemplateBecauseOfFiles", resourceCulture);
            }
        }
        
        public static string CantDeleteItemsFromDatabase {
            get {
                return ResourceManager.GetString("CantDeleteItemsFromDatabase", resourceCulture);
            }
        }
        
        public static string CantEditPropertyValueBecauseItsInherited {
            get {
                return ResourceManager.GetString("CantEditPropertyValueBecauseItsInherited", resourceCulture);
            }
        }
        
        public static string CantGenerateLabels {
            get {
                return ResourceManager.GetString("CantGenerateLabels", resourceCulture);
            }
        }
        
        public static string CantGenerateTransferInnerViaWeb {
            get {
                return ResourceManager.GetString("CantGenerateTransferInnerViaWeb", resourceCulture);
            }
        }
        
        public static string CantMergeTicketIntoItself {
            get {
                return ResourceManager.GetString("CantMergeTicketIntoItself", resourceCulture);
            }
        }
        
        public static string CantMergeTickets_ApprovalOrWorkflow {
            get {
                return ResourceManager.GetString("CantMergeTickets_ApprovalOrWorkflow", resourceCulture);
            }
        }
        
        public static string CantMergeTicketsBecauseOfCyclicRelations {
            get {
                return ResourceManager.GetString("CantMergeTicketsBecauseOfCyclicRelations", resourceCulture);
            }
        }
        
        public static string CantSetPassword_CharGroup {
            get {
                return ResourceManager.GetString("CantSetPassword_CharGroup", resourceCulture);
            }
        }
        
        public static string CantSetPassword_History {
            get {
                return ResourceManager.GetString("CantSetPassword_History", resourceCulture);
            }
        }
        
        public static string CantSetPassword_Length {
            get {
                return ResourceManager.GetString("CantSetPassword_Length", resourceCulture);
            }
        }
        
        public static string CantSetPassword_Name {
            get {
                return ResourceManager.GetString("CantSetPassword_Name", resourceCulture);
            }
        }
        
        public static string CantSetPasswordYet {
            get {
                return ResourceManager.GetString("CantSetPasswordYet", resourceCulture);
            }
        }
        
        public static string CantTransitToThisState {
            get {
                return ResourceManager.GetString("CantTransitToThisState", resourceCulture);
            }
        }
        
        public static string CantTranslateTextIsTooLong {
            get {
                return ResourceManager.GetString("CantTranslateTextIsTooLong", resourceCulture);
            }
        }
        
        public static string CantUploadAttachmentForSecurityReasonBlackList {
            get {
                return ResourceManager.GetString("CantUploadAttachmentForSecurityReasonBlackList", resourceCulture);
            }
        }
        
        public static string CantUploadAttachmentForSecurityReasonWhiteList {
            get {
                return ResourceManager.GetString("CantUploadAttachmentForSecurityReasonWhiteList", resourceCulture);
            }
        }
        
        public static string CAPTCHA {
            get {
                return ResourceManager.GetString("CAPTCHA", resourceCulture);
            }
        }
        
        public static string Car {
            get {
                return ResourceManager.GetString("Car", resourceCulture);
            }
        }
        
        public static string Cardinality {
            get {
                return ResourceManager.GetString("Cardinality", resourceCulture);
            }
        }
        
        public static string CatalogSelection {
            get {
                return ResourceManager.GetString("CatalogSelection", resourceCulture);
            }
        }
        
        public static string Categories {
            get {
                return ResourceManager.GetString("Categories", resourceCulture);
            }
        }
        
        public static string Category {
            get {
                return ResourceManager.GetString("Category", resourceCulture);
            }
        }
        
        public static string Caterogy {
            get {
                return ResourceManager.GetString("Caterogy", resourceCulture);
            }
        }
        
        public static string Certificate {
            get {
                return ResourceManager.GetString("Certificate", resourceCulture);
            }
        }
        
        public static string CertificateNumber {
            get {
                return ResourceManager.GetString("CertificateNumber", resourceCulture);
            }
        }
        
        public static string Certified {
            get {
                return ResourceManager.GetString("Certified", resourceCulture);
            }
        }
        
        public static string CertifiedBy {
            get {
                return ResourceManager.GetString("CertifiedBy", resourceCulture);
            }
        }
        
        public static string Change {
            get {
                return ResourceManager.GetString("Change", resourceCulture);
            }
        }
        
        public static string ChangeBackground {
            get {
                return ResourceManager.GetString("ChangeBackground", resourceCulture);
            }
        }
        
        public static string ChangeClassToScraped {
            get {
                return ResourceManager.GetString("ChangeClassToScraped", resourceCulture);
            }
        }
        
        public static string ChangedBy {
            get {
                return ResourceManager.GetString("ChangedBy", resourceCulture);
            }
        }
        
        public static string ChangedDate {
            get {
                return ResourceManager.GetString("ChangedDate", resourceCulture);
            }
        }
        
        public static string ChangeIcon {
            get {
                return ResourceManager.GetString("ChangeIcon", resourceCulture);
            }
        }
        
        public static string ChangeObjectKindProperties {
            get {
                return ResourceManager.GetString("ChangeObjectKindProperties", resourceCulture);
            }
        }
        
        public static string ChangeObjectType {
            get {
                return ResourceManager.GetString("ChangeObjectType", resourceCulture);
            }
        }
        
        public static string ChangeOfYourPassword {
            get {
                return ResourceManager.GetString("ChangeOfYourPassword", resourceCulture);
            }
        }
        
        public static string ChangePassword {
            get {
                return ResourceManager.GetString("ChangePassword", resourceCulture);
            }
        }
        
        public static string ChangeProductPresence {
            get {
                return ResourceManager.GetString("ChangeProductPresence", resourceCulture);
            }
        }
        
        public static string ChangeRequesterTo {
            get {
                return ResourceManager.GetString("ChangeRequesterTo", resourceCulture);
            }
        }
        
        public static string ChangeRequestStateTo {
            get {
                return ResourceManager.GetString("ChangeRequestStateTo", resourceCulture);
            }
        }
        
        public static string ChangesCannotBeSavedForWorkLoad {
            get {
                return ResourceManager.GetString("ChangesCannotBeSavedForWorkLoad", resourceCulture);
            }
        }
        
        public static string ChangeSettingsForAllNotifications {
            get {
                return ResourceManager.GetString("ChangeSettingsForAllNotifications", resourceCulture);
            }
        }
        
        public static string ChangeSolverWarning {
            get {
                return ResourceManager.GetString("ChangeSolverWarning", resourceCulture);
            }
        }
        
        public static string ChangeStatePrompt {
            get {
                return ResourceManager.GetString("ChangeStatePrompt", resourceCulture);
            }
        }
        
        public static string ChangeStatus {
            get {
                return ResourceManager.GetString("ChangeStatus", resourceCulture);
            }
        }
        
        public static string ChangesYouHaveDoneMayNotBeSaved {
            get {
                return ResourceManager.GetString("ChangesYouHaveDoneMayNotBeSaved", resourceCulture);
            }
        }
        
        public static string ChangeUsersRights {
            get {
                return ResourceManager.GetString("ChangeUsersRights", resourceCulture);
            }
        }
        
        public static string ChangingModelTriggersReindexing {
            get {
                return ResourceManager.GetString("ChangingModelTriggersReindexing", resourceCulture);
            }
        }
        
        public static string Chat {
            get {
                return ResourceManager.GetString("Chat", resourceCulture);
            }
        }
        
        public static string ChatConversationWillBeLost {
            get {
                return ResourceManager.GetString("ChatConversationWillBeLost", resourceCulture);
            }
        }
        
        public static string ChatTestFailed {
            get {
                return ResourceManager.GetString("ChatTestFailed", resourceCulture);
            }
        }
        
        public static string CheckingDetectPeriod {
            get {
                return ResourceManager.GetString("CheckingDetectPeriod", resourceCulture);
            }
        }
        
        public static string CheckingFile {
            get {
                return ResourceManager.GetString("CheckingFile", resourceCulture);
            }
        }
        
        public static string CheckSettings {
            get {
                return ResourceManager.GetString("CheckSettings", resourceCulture);
            }
        }
        
        public static string CheckSettingsIsInProgress {
            get {
                return ResourceManager.GetString("CheckSettingsIsInProgress", resourceCulture);
            }
        }
        
        public static string CheckYourEmailForLicenceKey {
            get {
                return ResourceManager.GetString("CheckYourEmailForLicenceKey", resourceCulture);
            }
        }
        
        public static string ChildCount {
            get {
                return ResourceManager.GetString("ChildCount", resourceCulture);
            }
        }
        
        public static string ChildNodesGrid {
            get {
                return ResourceManager.GetString("ChildNodesGrid", resourceCulture);
            }
        }
        
        public static string ChildObjects {
            get {
                return ResourceManager.GetString("ChildObjects", resourceCulture);
            }
        }
        
        public static string Choice {
            get {
                return ResourceManager.GetString("Choice", resourceCulture);
            }
        }
        
        public static string ChooseActKind {
            get {
                return ResourceManager.GetString("ChooseActKind", resourceCulture);
            }
        }
        
        public static string ChooseApprovalItemType {
            get {
                return ResourceManager.GetString("ChooseApprovalItemType", resourceCulture);
            }
        }
        
        public static string ChooseApprovers {
            get {
                return ResourceManager.GetString("ChooseApprovers", resourceCulture);
            }
        }
        
        public static string ChooseArticle {
            get {
                return ResourceManager.GetString("ChooseArticle", resourceCulture);
            }
        }
        
        public static string ChooseAtLeastOneColumn {
            get {
                return ResourceManager.GetString("ChooseAtLeastOneColumn", resourceCulture);
            }
        }
        
        public static string ChooseAtLeastOneGroup {
            get {
                return ResourceManager.GetString("ChooseAtLeastOneGroup", resourceCulture);
            }
        }
        
        public static string ChooseEmailSignatureType {
            get {
                return ResourceManager.GetString("ChooseEmailSignatureType", resourceCulture);
            }
        }
        
        public static string ChooseGroup {
            get {
                return ResourceManager.GetString("ChooseGroup", resourceCulture);
            }
        }
        
        public static string ChooseHdSection {
            get {
                return ResourceManager.GetString("ChooseHdSection", resourceCulture);
            }
        }
        
        public static string ChooseHdSectionsForEmailSignatureToBeDefaultFor {
            get {
                return ResourceManager.GetString("ChooseHdSectionsForEmailSignatureToBeDefaultFor", resourceCulture);
            }
        }
        
        public static string ChooseHdSectionsForNews {
            get {
                return ResourceManager.GetString("ChooseHdSectionsForNews", resourceCulture);
            }
        }
        
        public static string ChooseHdSectionsToMoveTicketIn {
            get {
                return ResourceManager.GetString("ChooseHdSectionsToMoveTicketIn", resourceCulture);
            }
        }
        
        public static string ChooseHdSectionsToMoveTicketsIn {
            get {
                return ResourceManager.GetString("ChooseHdSectionsToMoveTicketsIn", resourceCulture);
            }
        }
        
        public static string ChooseLanguage {
            get {
                return ResourceManager.GetString("ChooseLanguage", resourceCulture);
            }
        }
        
        public static string ChooseNameOfCustomApprovalStep {
            get {
                return ResourceManager.GetString("ChooseNameOfCustomApprovalStep", resourceCulture);
            }
        }
        
        public static string ChooseNewSolver {
            get {
                return ResourceManager.GetString("ChooseNewSolver", resourceCulture);
            }
        }
        
        public static string ChoosenItemWillBeDeletedPermanently {
            get {
                return ResourceManager.GetString("ChoosenItemWillBeDeletedPermanently", resourceCulture);
            }
        }
        
        public static string ChoosenRelationTypeIsNotPossibleToDelete {
            get {
                return ResourceManager.GetString("ChoosenRelationTypeIsNotPossibleToDelete", resourceCulture);
            }
        }
        
        public static string ChooseObjectYouWantToWorkWith {
            get {
                return ResourceManager.GetString("ChooseObjectYouWantToWorkWith", resourceCulture);
            }
        }
        
        public static string ChoosePerson {
            get {
                return ResourceManager.GetString("ChoosePerson", resourceCulture);
            }
        }
        
        public static string ChoosePersonDots {
            get {
                return ResourceManager.GetString("ChoosePersonDots", resourceCulture);
            }
        }
        
        public static string ChoosePersonYouWantToWorkWith {
            get {
                return ResourceManager.GetString("ChoosePersonYouWantToWorkWith", resourceCulture);
            }
        }
        
        public static string ChooseProducts {
            get {
                return ResourceManager.GetString("ChooseProducts", resourceCulture);
            }
        }
        
        public static string ChooseRequester {
            get {
                return ResourceManager.GetString("ChooseRequester", resourceCulture);
            }
        }
        
        public static string ChooseRole {
            get {
                return ResourceManager.GetString("ChooseRole", resourceCulture);
            }
        }
        
        public static string ChooseRoleForMembership {
            get {
                return ResourceManager.GetString("ChooseRoleForMembership", resourceCulture);
            }
        }
        
        public static string ChooseSection {
            get {
                return ResourceManager.GetString("ChooseSection", resourceCulture);
            }
        }
        
        public static string ChooseSectionDots {
            get {
                return ResourceManager.GetString("ChooseSectionDots", resourceCulture);
            }
        }
        
        public static string ChooseSectionForRights {
            get {
                return ResourceManager.GetString("ChooseSectionForRights", resourceCulture);
            }
        }
        
        public static string ChooseSectionForSla {
            get {
                return ResourceManager.GetString("ChooseSectionForSla", resourceCulture);
            }
        }
        
        public static string ChooseSections {
            get {
                return ResourceManager.GetString("ChooseSections", resourceCulture);
            }
        }
        
        public static string ChooseSectionsDots {
            get {
                return ResourceManager.GetString("ChooseSectionsDots", resourceCulture);
            }
        }
        
        public static string ChooseServiceFromCatalogue {
            get {
                return ResourceManager.GetString("ChooseServiceFromCatalogue", resourceCulture);
            }
        }
        
        public static string ChooseSla {
            get {
                return ResourceManager.GetString("ChooseSla", resourceCulture);
            }
        }
        
        public static string ChooseSLADots {
            get {
                return ResourceManager.GetString("ChooseSLADots", resourceCulture);
            }
        }
        
        public static string ChooseSolverGroup {
            get {
                return ResourceManager.GetString("ChooseSolverGroup", resourceCulture);
            }
        }
        
        public static string ChooseTicket {
            get {
                return ResourceManager.GetString("ChooseTicket", resourceCulture);
            }
        }
        
        public static string ChooseTicketStateDots {
            get {
                return ResourceManager.GetString("ChooseTicketStateDots", resourceCulture);
            }
        }
        
        public static string ChooseTicketTemplate {
            get {
                return ResourceManager.GetString("ChooseTicketTemplate", resourceCulture);
            }
        }
        
        public static string ChooseTicketYouWantToWorkWith {
            get {
                return ResourceManager.GetString("ChooseTicketYouWantToWorkWith", resourceCulture);
            }
        }
        
        public static string ChooseUserOrRole {
            get {
                return ResourceManager.GetString("ChooseUserOrRole", resourceCulture);
            }
        }
        
        public static string ChooseUserOrRoleForSla {
            get {
                return ResourceManager.GetString("ChooseUserOrRoleForSla", resourceCulture);
            }
        }
        
        public static string ChooseYourOrganizationToContinue {
            get {
                return ResourceManager.GetString("ChooseYourOrganizationToContinue", resourceCulture);
            }
        }
        
        public static string ChooseYourOwnLanguageAndTimeZone {
            get {
                return ResourceManager.GetString("ChooseYourOwnLanguageAndTimeZone", resourceCulture);
            }
        }
        
        public static string ChosenItemsColon {
            get {
                return ResourceManager.GetString("ChosenItemsColon", resourceCulture);
            }
        }
        
        public static string City {
            get {
                return ResourceManager.GetString("City", resourceCulture);
            }
        }
        
        public static string Class {
            get {
                return ResourceManager.GetString("Class", resourceCulture);
            }
        }
        
        public static string ClassNameAlreadyExists {
            get {
                return ResourceManager.GetString("ClassNameAlreadyExists", resourceCulture);
            }
        }
        
        public static string Clear {
            get {
                return ResourceManager.GetString("Clear", resourceCulture);
            }
        }
        
        public static string ClearFilter {
            get {
                return ResourceManager.GetString("ClearFilter", resourceCulture);
            }
        }
        
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        public static string Closed {
            get {
                return ResourceManager.GetString("Closed", resourceCulture);
            }
        }
        
        public static string Closed2 {
            get {
                return ResourceManager.GetString("Closed2", resourceCulture);
            }
        }
        
        public static string Closed3 {
            get {
                return ResourceManager.GetString("Closed3", resourceCulture);
            }
        }
        
        public static string ClosedTicket {
            get {
                return ResourceManager.GetString("ClosedTicket", resourceCulture);
            }
        }
        
        public static string CodeLibrary {
            get {
                return ResourceManager.GetString("CodeLibrary", resourceCulture);
            }
        }
        
        public static string coErrMsg {
            get {
                return ResourceManager.GetString("coErrMsg", resourceCulture);
            }
        }
        
        public static string coLang {
            get {
                return ResourceManager.GetString("coLang", resourceCulture);
            }
        }
        
        public static string coLicStatus {
            get {
                return ResourceManager.GetString("coLicStatus", resourceCulture);
            }
        }
        
        public static string Collapse {
            get {
                return ResourceManager.GetString("Collapse", resourceCulture);
            }
        }
        
        public static string CollapseAll {
            get {
                return ResourceManager.GetString("CollapseAll", resourceCulture);
            }
        }
        
        public static string CollapseRelations {
            get {
                return ResourceManager.GetString("CollapseRelations", resourceCulture);
            }
        }
        
        public static string Collation {
            get {
                return ResourceManager.GetString("Collation", resourceCulture);
            }
        }
    }
}
