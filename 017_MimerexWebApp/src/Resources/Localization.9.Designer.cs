namespace Mimerex.WebApp.Resources {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Localization {
        
        public static string NewApplication {
            get {
                return ResourceManager.GetString("NewApplication", resourceCulture);
            }
        }
        
        public static string NewApplicationAccount {
            get {
                return ResourceManager.GetString("NewApplicationAccount", resourceCulture);
            }
        }
        
        public static string NewApplicationPerformanceName {
            get {
                return ResourceManager.GetString("NewApplicationPerformanceName", resourceCulture);
            }
        }
        
        public static string NewApprovalItem {
            get {
                return ResourceManager.GetString("NewApprovalItem", resourceCulture);
            }
        }
        
        public static string NewApprovalScheme {
            get {
                return ResourceManager.GetString("NewApprovalScheme", resourceCulture);
            }
        }
        
        public static string NewCategory {
            get {
                return ResourceManager.GetString("NewCategory", resourceCulture);
            }
        }
        
        public static string NewConfigurationAndOperationIssues {
            get {
                return ResourceManager.GetString("NewConfigurationAndOperationIssues", resourceCulture);
            }
        }
        
        public static string NewConnection {
            get {
                return ResourceManager.GetString("NewConnection", resourceCulture);
            }
        }
        
        public static string NewCustomItem {
            get {
                return ResourceManager.GetString("NewCustomItem", resourceCulture);
            }
        }
        
        public static string NewDataQuery {
            get {
                return ResourceManager.GetString("NewDataQuery", resourceCulture);
            }
        }
        
        public static string NewDetectProfile {
            get {
                return ResourceManager.GetString("NewDetectProfile", resourceCulture);
            }
        }
        
        public static string NewDevicesWarrantyExpiration {
            get {
                return ResourceManager.GetString("NewDevicesWarrantyExpiration", resourceCulture);
            }
        }
        
        public static string NewDiagnosticsLogName {
            get {
                return ResourceManager.GetString("NewDiagnosticsLogName", resourceCulture);
            }
        }
        
        public static string NewDocument {
            get {
                return ResourceManager.GetString("NewDocument", resourceCulture);
            }
        }
        
        public static string NewerVersionExistsError {
            get {
                return ResourceManager.GetString("NewerVersionExistsError", resourceCulture);
            }
        }
        
        public static string NewEvent {
            get {
                return ResourceManager.GetString("NewEvent", resourceCulture);
            }
        }
        
        public static string NewException {
            get {
                return ResourceManager.GetString("NewException", resourceCulture);
            }
        }
        
        public static string NewField {
            get {
                return ResourceManager.GetString("NewField", resourceCulture);
            }
        }
        
        public static string NewFolder {
            get {
                return ResourceManager.GetString("NewFolder", resourceCulture);
            }
        }
        
        public static string NewGroup {
            get {
                return ResourceManager.GetString("NewGroup", resourceCulture);
            }
        }
        
        public static string NewHandoverDocuments {
            get {
                return ResourceManager.GetString("NewHandoverDocuments", resourceCulture);
            }
        }
        
        public static string NewHwScanDetails {
            get {
                return ResourceManager.GetString("NewHwScanDetails", resourceCulture);
            }
        }
        
        public static string NewIcon {
            get {
                return ResourceManager.GetString("NewIcon", resourceCulture);
            }
        }
        
        public static string NewInterval {
            get {
                return ResourceManager.GetString("NewInterval", resourceCulture);
            }
        }
        
        public static string NewKnowledge {
            get {
                return ResourceManager.GetString("NewKnowledge", resourceCulture);
            }
        }
        
        public static string NewLicense {
            get {
                return ResourceManager.GetString("NewLicense", resourceCulture);
            }
        }
        
        public static string NewLink {
            get {
                return ResourceManager.GetString("NewLink", resourceCulture);
            }
        }
        
        public static string NewLinkedRequest {
            get {
                return ResourceManager.GetString("NewLinkedRequest", resourceCulture);
            }
        }
        
        public static string NewlyAssignedAsset {
            get {
                return ResourceManager.GetString("NewlyAssignedAsset", resourceCulture);
            }
        }
        
        public static string NewlyAssignedAssets {
            get {
                return ResourceManager.GetString("NewlyAssignedAssets", resourceCulture);
            }
        }
        
        public static string NewNewsPost {
            get {
                return ResourceManager.GetString("NewNewsPost", resourceCulture);
            }
        }
        
        public static string NewNote {
            get {
                return ResourceManager.GetString("NewNote", resourceCulture);
            }
        }
        
        public static string NewNumericSequence {
            get {
                return ResourceManager.GetString("NewNumericSequence", resourceCulture);
            }
        }
        
        public static string NewObject {
            get {
                return ResourceManager.GetString("NewObject", resourceCulture);
            }
        }
        
        public static string NewObjectChooseObjectTemplate {
            get {
                return ResourceManager.GetString("NewObjectChooseObjectTemplate", resourceCulture);
            }
        }
        
        public static string NewObjectFromTemplate {
            get {
                return ResourceManager.GetString("NewObjectFromTemplate", resourceCulture);
            }
        }
        
        public static string NewObjectLog {
            get {
                return ResourceManager.GetString("NewObjectLog", resourceCulture);
            }
        }
        
        public static string NewObjectRule {
            get {
                return ResourceManager.GetString("NewObjectRule", resourceCulture);
            }
        }
        
        public static string NewObjectType {
            get {
                return ResourceManager.GetString("NewObjectType", resourceCulture);
            }
        }
        
        public static string NewOpeningHour {
            get {
                return ResourceManager.GetString("NewOpeningHour", resourceCulture);
            }
        }
        
        public static string NewOrganization {
            get {
                return ResourceManager.GetString("NewOrganization", resourceCulture);
            }
        }
        
        public static string NewPassword {
            get {
                return ResourceManager.GetString("NewPassword", resourceCulture);
            }
        }
        
        public static string NewPasswordAgain {
            get {
                return ResourceManager.GetString("NewPasswordAgain", resourceCulture);
            }
        }
        
        public static string NewPeriodicAlert {
            get {
                return ResourceManager.GetString("NewPeriodicAlert", resourceCulture);
            }
        }
        
        public static string NewProcess {
            get {
                return ResourceManager.GetString("NewProcess", resourceCulture);
            }
        }
        
        public static string NewProduct {
            get {
                return ResourceManager.GetString("NewProduct", resourceCulture);
            }
        }
        
        public static string NewProfile {
            get {
                return ResourceManager.GetString("NewProfile", resourceCulture);
            }
        }
        
        public static string NewProperty {
            get {
                return ResourceManager.GetString("NewProperty", resourceCulture);
            }
        }
        
        public static string NewRelation {
            get {
                return ResourceManager.GetString("NewRelation", resourceCulture);
            }
        }
        
        public static string NewRelationType {
            get {
                return ResourceManager.GetString("NewRelationType", resourceCulture);
            }
        }
        
        public static string NewRequestCreated {
            get {
                return ResourceManager.GetString("NewRequestCreated", resourceCulture);
            }
        }
        
        public static string NewRight {
            get {
                return ResourceManager.GetString("NewRight", resourceCulture);
            }
        }
        
        public static string NewRiskManagementThreatsName {
            get {
                return ResourceManager.GetString("NewRiskManagementThreatsName", resourceCulture);
            }
        }
        
        public static string NewRiskManagementVulnerabilitiesName {
            get {
                return ResourceManager.GetString("NewRiskManagementVulnerabilitiesName", resourceCulture);
            }
        }
        
        public static string NewRule {
            get {
                return ResourceManager.GetString("NewRule", resourceCulture);
            }
        }
        
        public static string News {
            get {
                return ResourceManager.GetString("News", resourceCulture);
            }
        }
        
        public static string NewsActive {
            get {
                return ResourceManager.GetString("NewsActive", resourceCulture);
            }
        }
        
        public static string NewScanProfile {
            get {
                return ResourceManager.GetString("NewScanProfile", resourceCulture);
            }
        }
        
        public static string NewSchema {
            get {
                return ResourceManager.GetString("NewSchema", resourceCulture);
            }
        }
        
        public static string NewScript {
            get {
                return ResourceManager.GetString("NewScript", resourceCulture);
            }
        }
        
        public static string NewSection {
            get {
                return ResourceManager.GetString("NewSection", resourceCulture);
            }
        }
        
        public static string NewSection2 {
            get {
                return ResourceManager.GetString("NewSection2", resourceCulture);
            }
        }
        
        public static string NewSecurityChangeLogName {
            get {
                return ResourceManager.GetString("NewSecurityChangeLogName", resourceCulture);
            }
        }
        
        public static string NewSequence {
            get {
                return ResourceManager.GetString("NewSequence", resourceCulture);
            }
        }
        
        public static string NewSetting {
            get {
                return ResourceManager.GetString("NewSetting", resourceCulture);
            }
        }
        
        public static string NewSignature {
            get {
                return ResourceManager.GetString("NewSignature", resourceCulture);
            }
        }
        
        public static string NewSigninLogName {
            get {
                return ResourceManager.GetString("NewSigninLogName", resourceCulture);
            }
        }
        
        public static string NewSLA {
            get {
                return ResourceManager.GetString("NewSLA", resourceCulture);
            }
        }
        
        public static string NewslettersAndEvents {
            get {
                return ResourceManager.GetString("NewslettersAndEvents", resourceCulture);
            }
        }
        
        public static string NewslettersAndEventsDescription {
            get {
                return ResourceManager.GetString("NewslettersAndEventsDescription", resourceCulture);
            }
        }
        
        public static string NewslettersAndEventsSubtextLink {
            get {
                return ResourceManager.GetString("NewslettersAndEventsSubtextLink", resourceCulture);
            }
        }
        
        public static string NewSoftwareLicensesValidityExpiration {
            get {
                return ResourceManager.GetString("NewSoftwareLicensesValidityExpiration", resourceCulture);
            }
        }
        
        public static string NewsPublished {
            get {
                return ResourceManager.GetString("NewsPublished", resourceCulture);
            }
        }
        
        public static string NewState {
            get {
                return ResourceManager.GetString("NewState", resourceCulture);
            }
        }
        
        public static string NewSwScanDetails {
            get {
                return ResourceManager.GetString("NewSwScanDetails", resourceCulture);
            }
        }
        
        public static string NewTemplate {
            get {
                return ResourceManager.GetString("NewTemplate", resourceCulture);
            }
        }
        
        public static string NewTextBlock {
            get {
                return ResourceManager.GetString("NewTextBlock", resourceCulture);
            }
        }
        
        public static string NewTextBlockField {
            get {
                return ResourceManager.GetString("NewTextBlockField", resourceCulture);
            }
        }
        
        public static string NewTicket {
            get {
                return ResourceManager.GetString("NewTicket", resourceCulture);
            }
        }
        
        public static string NewTicketActKind {
            get {
                return ResourceManager.GetString("NewTicketActKind", resourceCulture);
            }
        }
        
        public static string NewTicketChooseTypeRelation {
            get {
                return ResourceManager.GetString("NewTicketChooseTypeRelation", resourceCulture);
            }
        }
        
        public static string NewTicketFieldsExamplePlaceholder {
            get {
                return ResourceManager.GetString("NewTicketFieldsExamplePlaceholder", resourceCulture);
            }
        }
        
        public static string NewTicketFillFields {
            get {
                return ResourceManager.GetString("NewTicketFillFields", resourceCulture);
            }
        }
        
        public static string NewTicketForAnotherUserDefault {
            get {
                return ResourceManager.GetString("NewTicketForAnotherUserDefault", resourceCulture);
            }
        }
        
        public static string NewTicketFromEmail {
            get {
                return ResourceManager.GetString("NewTicketFromEmail", resourceCulture);
            }
        }
        
        public static string NewTicketMissingRequiredColumns {
            get {
                return ResourceManager.GetString("NewTicketMissingRequiredColumns", resourceCulture);
            }
        }
        
        public static string NewTicketState {
            get {
                return ResourceManager.GetString("NewTicketState", resourceCulture);
            }
        }
        
        public static string NewTicketTemplate {
            get {
                return ResourceManager.GetString("NewTicketTemplate", resourceCulture);
            }
        }
        
        public static string NewTicketUrl {
            get {
                return ResourceManager.GetString("NewTicketUrl", resourceCulture);
            }
        }
        
        public static string NewUser {
            get {
                return ResourceManager.GetString("NewUser", resourceCulture);
            }
        }
        
        public static string NewValue {
            get {
                return ResourceManager.GetString("NewValue", resourceCulture);
            }
        }
        
        public static string NewVendor {
            get {
                return ResourceManager.GetString("NewVendor", resourceCulture);
            }
        }
        
        public static string NewVersionIsHere {
            get {
                return ResourceManager.GetString("NewVersionIsHere", resourceCulture);
            }
        }
        
        public static string NewView {
            get {
                return ResourceManager.GetString("NewView", resourceCulture);
            }
        }
        
        public static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }
        
        public static string NextAction {
            get {
                return ResourceManager.GetString("NextAction", resourceCulture);
            }
        }
        
        public static string NextActionColon {
            get {
                return ResourceManager.GetString("NextActionColon", resourceCulture);
            }
        }
        
        public static string NextActionDeadline {
            get {
                return ResourceManager.GetString("NextActionDeadline", resourceCulture);
            }
        }
        
        public static string NextActionDeadlineHoursLeft {
            get {
                return ResourceManager.GetString("NextActionDeadlineHoursLeft", resourceCulture);
            }
        }
        
        public static string NextActions {
            get {
                return ResourceManager.GetString("NextActions", resourceCulture);
            }
        }
        
        public static string NextKnowledges {
            get {
                return ResourceManager.GetString("NextKnowledges", resourceCulture);
            }
        }
        
        public static string NextNews {
            get {
                return ResourceManager.GetString("NextNews", resourceCulture);
            }
        }
        
        public static string NextNumber {
            get {
                return ResourceManager.GetString("NextNumber", resourceCulture);
            }
        }
        
        public static string NextScheduleAlert {
            get {
                return ResourceManager.GetString("NextScheduleAlert", resourceCulture);
            }
        }
        
        public static string NextWeek {
            get {
                return ResourceManager.GetString("NextWeek", resourceCulture);
            }
        }
        
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        public static string NoActiveTasks {
            get {
                return ResourceManager.GetString("NoActiveTasks", resourceCulture);
            }
        }
        
        public static string NoArticleFound {
            get {
                return ResourceManager.GetString("NoArticleFound", resourceCulture);
            }
        }
        
        public static string NoAssignedAssetForUser {
            get {
                return ResourceManager.GetString("NoAssignedAssetForUser", resourceCulture);
            }
        }
        
        public static string NoCanInsertTicketsIntoSection {
            get {
                return ResourceManager.GetString("NoCanInsertTicketsIntoSection", resourceCulture);
            }
        }
        
        public static string NoColumnNameWasSpecified {
            get {
                return ResourceManager.GetString("NoColumnNameWasSpecified", resourceCulture);
            }
        }
        
        public static string NoDeadline {
            get {
                return ResourceManager.GetString("NoDeadline", resourceCulture);
            }
        }
        
        public static string NodeClass {
            get {
                return ResourceManager.GetString("NodeClass", resourceCulture);
            }
        }
        
        public static string NodeDoesntExistsText {
            get {
                return ResourceManager.GetString("NodeDoesntExistsText", resourceCulture);
            }
        }
        
        public static string NoDefaultTemplate {
            get {
                return ResourceManager.GetString("NoDefaultTemplate", resourceCulture);
            }
        }
        
        public static string NodeId {
            get {
                return ResourceManager.GetString("NodeId", resourceCulture);
            }
        }
        
        public static string NodeKind {
            get {
                return ResourceManager.GetString("NodeKind", resourceCulture);
            }
        }
        
        public static string NodeName {
            get {
                return ResourceManager.GetString("NodeName", resourceCulture);
            }
        }
        
        public static string NodePath {
            get {
                return ResourceManager.GetString("NodePath", resourceCulture);
            }
        }
        
        public static string NodePath2 {
            get {
                return ResourceManager.GetString("NodePath2", resourceCulture);
            }
        }
        
        public static string NoDescriptionAvailable {
            get {
                return ResourceManager.GetString("NoDescriptionAvailable", resourceCulture);
            }
        }
        
        public static string NodeSecurity {
            get {
                return ResourceManager.GetString("NodeSecurity", resourceCulture);
            }
        }
        
        public static string NodeSecurityBrackets {
            get {
                return ResourceManager.GetString("NodeSecurityBrackets", resourceCulture);
            }
        }
        
        public static string NodeSecurityRight {
            get {
                return ResourceManager.GetString("NodeSecurityRight", resourceCulture);
            }
        }
        
        public static string NodeSoftwareModel_SoftwareGridModes_Basic {
            get {
                return ResourceManager.GetString("NodeSoftwareModel_SoftwareGridModes_Basic", resourceCulture);
            }
        }
        
        public static string NodeSoftwareModel_SoftwareGridModes_Extended {
            get {
                return ResourceManager.GetString("NodeSoftwareModel_SoftwareGridModes_Extended", resourceCulture);
            }
        }
        
        public static string NoDocumentsFound {
            get {
                return ResourceManager.GetString("NoDocumentsFound", resourceCulture);
            }
        }
        
        public static string NoEndDate {
            get {
                return ResourceManager.GetString("NoEndDate", resourceCulture);
            }
        }
        
        public static string NoEventsInThisMode {
            get {
                return ResourceManager.GetString("NoEventsInThisMode", resourceCulture);
            }
        }
        
        public static string NoFieldsDefinedForThisForm {
            get {
                return ResourceManager.GetString("NoFieldsDefinedForThisForm", resourceCulture);
            }
        }
        
        public static string NoInstallationPackages {
            get {
                return ResourceManager.GetString("NoInstallationPackages", resourceCulture);
            }
        }
        
        public static string NoItemsFound {
            get {
                return ResourceManager.GetString("NoItemsFound", resourceCulture);
            }
        }
        
        public static string NoMatchFound {
            get {
                return ResourceManager.GetString("NoMatchFound", resourceCulture);
            }
        }
        
        public static string NonCertified {
            get {
                return ResourceManager.GetString("NonCertified", resourceCulture);
            }
        }
        
        public static string NoncertifiedProduct {
            get {
                return ResourceManager.GetString("NoncertifiedProduct", resourceCulture);
            }
        }
        
        public static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }
        
        public static string None2 {
            get {
                return ResourceManager.GetString("None2", resourceCulture);
            }
        }
        
        public static string None3 {
            get {
                return ResourceManager.GetString("None3", resourceCulture);
            }
        }
        
        public static string NoNewsDot {
            get {
                return ResourceManager.GetString("NoNewsDot", resourceCulture);
            }
        }
        
        public static string NoOnlyDisplayed {
            get {
                return ResourceManager.GetString("NoOnlyDisplayed", resourceCulture);
            }
        }
        
        public static string NoPreviewAvailable {
            get {
                return ResourceManager.GetString("NoPreviewAvailable", resourceCulture);
            }
        }
        
        public static string NoPropertiesCanBeEdited {
            get {
                return ResourceManager.GetString("NoPropertiesCanBeEdited", resourceCulture);
            }
        }
        
        public static string NoPropertyMatchesTheSearch {
            get {
                return ResourceManager.GetString("NoPropertyMatchesTheSearch", resourceCulture);
            }
        }
        
        public static string NoResultsFound {
            get {
                return ResourceManager.GetString("NoResultsFound", resourceCulture);
            }
        }
        
        public static string Normal {
            get {
                return ResourceManager.GetString("Normal", resourceCulture);
            }
        }
        
        public static string NormalSwDetection {
            get {
                return ResourceManager.GetString("NormalSwDetection", resourceCulture);
            }
        }
        
        public static string NoSectionDoesNotRequiresLicenceForSolver {
            get {
                return ResourceManager.GetString("NoSectionDoesNotRequiresLicenceForSolver", resourceCulture);
            }
        }
        
        public static string NoShift {
            get {
                return ResourceManager.GetString("NoShift", resourceCulture);
            }
        }
        
        public static string NoSolver {
            get {
                return ResourceManager.GetString("NoSolver", resourceCulture);
            }
        }
        
        public static string NoSolverCurrently {
            get {
                return ResourceManager.GetString("NoSolverCurrently", resourceCulture);
            }
        }
        
        public static string NotAllRequestsDisplayed {
            get {
                return ResourceManager.GetString("NotAllRequestsDisplayed", resourceCulture);
            }
        }
        
        public static string NotAssigned {
            get {
                return ResourceManager.GetString("NotAssigned", resourceCulture);
            }
        }
        
        public static string NotAuthorizedToWriteObjects {
            get {
                return ResourceManager.GetString("NotAuthorizedToWriteObjects", resourceCulture);
            }
        }
        
        public static string NotAuthorizedToWriteSomeObjects {
            get {
                return ResourceManager.GetString("NotAuthorizedToWriteSomeObjects", resourceCulture);
            }
        }
        
        public static string NotCertifiedAppError {
            get {
                return ResourceManager.GetString("NotCertifiedAppError", resourceCulture);
            }
        }
        
        public static string Note {
            get {
                return ResourceManager.GetString("Note", resourceCulture);
            }
        }
        
        public static string NoteEdit {
            get {
                return ResourceManager.GetString("NoteEdit", resourceCulture);
            }
        }
        
        public static string NoteForAdmin {
            get {
                return ResourceManager.GetString("NoteForAdmin", resourceCulture);
            }
        }
        
        public static string NoteIsTooLong {
            get {
                return ResourceManager.GetString("NoteIsTooLong", resourceCulture);
            }
        }
        
        public static string NoteNew {
            get {
                return ResourceManager.GetString("NoteNew", resourceCulture);
            }
        }
        
        public static string Notes {
            get {
                return ResourceManager.GetString("Notes", resourceCulture);
            }
        }
        
        public static string NoteToChoosenTickets {
            get {
                return ResourceManager.GetString("NoteToChoosenTickets", resourceCulture);
            }
        }
        
        public static string NoteToLicense {
            get {
                return ResourceManager.GetString("NoteToLicense", resourceCulture);
            }
        }
        
        public static string NotFilledRequiredFieldsForFirstSolverStateChange {
            get {
                return ResourceManager.GetString("NotFilledRequiredFieldsForFirstSolverStateChange", resourceCulture);
            }
        }
        
        public static string NotFound {
            get {
                return ResourceManager.GetString("NotFound", resourceCulture);
            }
        }
        
        public static string NoticeCreateBackup {
            get {
                return ResourceManager.GetString("NoticeCreateBackup", resourceCulture);
            }
        }
        
        public static string NoticeLanguageOtherWebApps {
            get {
                return ResourceManager.GetString("NoticeLanguageOtherWebApps", resourceCulture);
            }
        }
        
        public static string NoticeRestoreBackup {
            get {
                return ResourceManager.GetString("NoticeRestoreBackup", resourceCulture);
            }
        }
        
        public static string NoticeRestoreDefault {
            get {
                return ResourceManager.GetString("NoticeRestoreDefault", resourceCulture);
            }
        }
        
        public static string NoticeTimeZoneOtherWebApps {
            get {
                return ResourceManager.GetString("NoticeTimeZoneOtherWebApps", resourceCulture);
            }
        }
        
        public static string Notification {
            get {
                return ResourceManager.GetString("Notification", resourceCulture);
            }
        }
        
        public static string NotificationForInactiveTickets {
            get {
                return ResourceManager.GetString("NotificationForInactiveTickets", resourceCulture);
            }
        }
        
        public static string NotificationRepeatEvery {
            get {
                return ResourceManager.GetString("NotificationRepeatEvery", resourceCulture);
            }
        }
        
        public static string Notifications {
            get {
                return ResourceManager.GetString("Notifications", resourceCulture);
            }
        }
        
        public static string NotificationSend {
            get {
                return ResourceManager.GetString("NotificationSend", resourceCulture);
            }
        }
        
        public static string NotificationsInMicrosoftTeams {
            get {
                return ResourceManager.GetString("NotificationsInMicrosoftTeams", resourceCulture);
            }
        }
        
        public static string NotificationsStyle {
            get {
                return ResourceManager.GetString("NotificationsStyle", resourceCulture);
            }
        }
        
        public static string NotificationSubject {
            get {
                return ResourceManager.GetString("NotificationSubject", resourceCulture);
            }
        }
        
        public static string NotificationsViaMicrosoftTeams {
            get {
                return ResourceManager.GetString("NotificationsViaMicrosoftTeams", resourceCulture);
            }
        }
        
        public static string NotificationText {
            get {
                return ResourceManager.GetString("NotificationText", resourceCulture);
            }
        }
        
        public static string NotificationType {
            get {
                return ResourceManager.GetString("NotificationType", resourceCulture);
            }
        }
        
        public static string NotificationWasSuccesfullySendToUsers {
            get {
                return ResourceManager.GetString("NotificationWasSuccesfullySendToUsers", resourceCulture);
            }
        }
        
        public static string NotifyByEmail {
            get {
                return ResourceManager.GetString("NotifyByEmail", resourceCulture);
            }
        }
        
        public static string NotifyMeOnLibraryUpdate {
            get {
                return ResourceManager.GetString("NotifyMeOnLibraryUpdate", resourceCulture);
            }
        }
        
        public static string NotImported {
            get {
                return ResourceManager.GetString("NotImported", resourceCulture);
            }
        }
        
        public static string NotNow {
            get {
                return ResourceManager.GetString("NotNow", resourceCulture);
            }
        }
        
        public static string NotPermittedPropertyWarning {
            get {
                return ResourceManager.GetString("NotPermittedPropertyWarning", resourceCulture);
            }
        }
        
        public static string NotSufficientRightsToEditProperty {
            get {
                return ResourceManager.GetString("NotSufficientRightsToEditProperty", resourceCulture);
            }
        }
        
        public static string NotUniqueValue {
            get {
                return ResourceManager.GetString("NotUniqueValue", resourceCulture);
            }
        }
        
        public static string NoUpdate {
            get {
                return ResourceManager.GetString("NoUpdate", resourceCulture);
            }
        }
        
        public static string November {
            get {
                return ResourceManager.GetString("November", resourceCulture);
            }
        }
        
        public static string NSClassCollisionError {
            get {
                return ResourceManager.GetString("NSClassCollisionError", resourceCulture);
            }
        }
        
        public static string Number {
            get {
                return ResourceManager.GetString("Number", resourceCulture);
            }
        }
        
        public static string NumberDataTypeCannotBeConvertedToDate {
            get {
                return ResourceManager.GetString("NumberDataTypeCannotBeConvertedToDate", resourceCulture);
            }
        }
        
        public static string NumberOfAppendices {
            get {
                return ResourceManager.GetString("NumberOfAppendices", resourceCulture);
            }
        }
        
        public static string NumberOfAssignedLicenses {
            get {
                return ResourceManager.GetString("NumberOfAssignedLicenses", resourceCulture);
            }
        }
        
        public static string NumberOfAssignedLicensesExceededLimit {
            get {
                return ResourceManager.GetString("NumberOfAssignedLicensesExceededLimit", resourceCulture);
            }
        }
        
        public static string NumberOfAttachments {
            get {
                return ResourceManager.GetString("NumberOfAttachments", resourceCulture);
            }
        }
        
        public static string NumberOfComputers {
            get {
                return ResourceManager.GetString("NumberOfComputers", resourceCulture);
            }
        }
        
        public static string NumberOfCopies {
            get {
                return ResourceManager.GetString("NumberOfCopies", resourceCulture);
            }
        }
        
        public static string NumberOfHours {
            get {
                return ResourceManager.GetString("NumberOfHours", resourceCulture);
            }
        }
        
        public static string NumberOfItemsColon {
            get {
                return ResourceManager.GetString("NumberOfItemsColon", resourceCulture);
            }
        }
        
        public static string NumberOfLicenses {
            get {
                return ResourceManager.GetString("NumberOfLicenses", resourceCulture);
            }
        }
        
        public static string NumberOfLicensesPerComputer {
            get {
                return ResourceManager.GetString("NumberOfLicensesPerComputer", resourceCulture);
            }
        }
        
        public static string NumberOfObjects {
            get {
                return ResourceManager.GetString("NumberOfObjects", resourceCulture);
            }
        }
        
        public static string NumberOfObjectsKinds {
            get {
                return ResourceManager.GetString("NumberOfObjectsKinds", resourceCulture);
            }
        }
        
        public static string NumberOfOtherObjects {
            get {
                return ResourceManager.GetString("NumberOfOtherObjects", resourceCulture);
            }
        }
        
        public static string NumberOfOtherObjectsExceeded {
            get {
                return ResourceManager.GetString("NumberOfOtherObjectsExceeded", resourceCulture);
            }
        }
        
        public static string NumberOfRequestersWithoutMainSolver {
            get {
                return ResourceManager.GetString("NumberOfRequestersWithoutMainSolver", resourceCulture);
            }
        }
        
        public static string NumberOfSolvers {
            get {
                return ResourceManager.GetString("NumberOfSolvers", resourceCulture);
            }
        }
        
        public static string NumberOfSubordinateObjects {
            get {
                return ResourceManager.GetString("NumberOfSubordinateObjects", resourceCulture);
            }
        }
        
        public static string NumberOfUnreadTicketsInView {
            get {
                return ResourceManager.GetString("NumberOfUnreadTicketsInView", resourceCulture);
            }
        }
        
        public static string NumberOfUnreadTicketsMaxExceededWarning {
            get {
                return ResourceManager.GetString("NumberOfUnreadTicketsMaxExceededWarning", resourceCulture);
            }
        }
        
        public static string NumberOfUsers {
            get {
                return ResourceManager.GetString("NumberOfUsers", resourceCulture);
            }
        }
        
        public static string NumberProductsSelected {
            get {
                return ResourceManager.GetString("NumberProductsSelected", resourceCulture);
            }
        }
        
        public static string NumberWillBeGeneratedAutomatically {
            get {
                return ResourceManager.GetString("NumberWillBeGeneratedAutomatically", resourceCulture);
            }
        }
        
        public static string NumericIdentifier {
            get {
                return ResourceManager.GetString("NumericIdentifier", resourceCulture);
            }
        }
        
        public static string NumericSequence {
            get {
                return ResourceManager.GetString("NumericSequence", resourceCulture);
            }
        }
        
        public static string NumericSequences {
            get {
                return ResourceManager.GetString("NumericSequences", resourceCulture);
            }
        }
        
        public static string NumericSequencesTitle {
            get {
                return ResourceManager.GetString("NumericSequencesTitle", resourceCulture);
            }
        }
        
        public static string OALoadEmailFromDbException {
            get {
                return ResourceManager.GetString("OALoadEmailFromDbException", resourceCulture);
            }
        }
        
        public static string OALoadEmailsFromDbException {
            get {
                return ResourceManager.GetString("OALoadEmailsFromDbException", resourceCulture);
            }
        }
        
        public static string OAuthGraphApi {
            get {
                return ResourceManager.GetString("OAuthGraphApi", resourceCulture);
            }
        }
        
        public static string OAuthSmtp {
            get {
                return ResourceManager.GetString("OAuthSmtp", resourceCulture);
            }
        }
        
        public static string Object {
            get {
                return ResourceManager.GetString("Object", resourceCulture);
            }
        }
        
        public static string ObjectAccountIsDisabled {
            get {
                return ResourceManager.GetString("ObjectAccountIsDisabled", resourceCulture);
            }
        }
        
        public static string ObjectCreated {
            get {
                return ResourceManager.GetString("ObjectCreated", resourceCulture);
            }
        }
        
        public static string ObjectFilter {
            get {
                return ResourceManager.GetString("ObjectFilter", resourceCulture);
            }
        }
        
        public static string ObjectHasNoPropertiesToShow {
            get {
                return ResourceManager.GetString("ObjectHasNoPropertiesToShow", resourceCulture);
            }
        }
        
        public static string ObjectHealth {
            get {
                return ResourceManager.GetString("ObjectHealth", resourceCulture);
            }
        }
        
        public static string ObjectHealthImpact {
            get {
                return ResourceManager.GetString("ObjectHealthImpact", resourceCulture);
            }
        }
        
        public static string ObjectHealthIsNotCurrentlyNegativelyAffected {
            get {
                return ResourceManager.GetString("ObjectHealthIsNotCurrentlyNegativelyAffected", resourceCulture);
            }
        }
        
        public static string ObjectIcon {
            get {
                return ResourceManager.GetString("ObjectIcon", resourceCulture);
            }
        }
        
        public static string ObjectKind {
            get {
                return ResourceManager.GetString("ObjectKind", resourceCulture);
            }
        }
        
        public static string ObjectKinds {
            get {
                return ResourceManager.GetString("ObjectKinds", resourceCulture);
            }
        }
        
        public static string ObjectLogDescription {
            get {
                return ResourceManager.GetString("ObjectLogDescription", resourceCulture);
            }
        }
        
        public static string ObjectLogName {
            get {
                return ResourceManager.GetString("ObjectLogName", resourceCulture);
            }
        }
    }
}
