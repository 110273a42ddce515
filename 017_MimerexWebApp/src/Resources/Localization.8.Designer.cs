namespace Mimerex.WebApp.Resources {
    
    
    public partial class Localization {
        
        public static string LicenseRelation {
            get {
                return ResourceManager.GetString("LicenseRelation", resourceCulture);
            }
        }
        
        public static string LicenseRelationCannotBeCreatedDueToCyclicCondition {
            get {
                return ResourceManager.GetString("LicenseRelationCannotBeCreatedDueToCyclicCondition", resourceCulture);
            }
        }
        
        public static string LicenseRequestSubmitted {
            get {
                return ResourceManager.GetString("LicenseRequestSubmitted", resourceCulture);
            }
        }
        
        public static string LicenseRequestSubmittedDescription {
            get {
                return ResourceManager.GetString("LicenseRequestSubmittedDescription", resourceCulture);
            }
        }
        
        public static string Licenses {
            get {
                return ResourceManager.GetString("Licenses", resourceCulture);
            }
        }
        
        public static string LicensesAssigned {
            get {
                return ResourceManager.GetString("LicensesAssigned", resourceCulture);
            }
        }
        
        public static string LicensesStockPerCore {
            get {
                return ResourceManager.GetString("LicensesStockPerCore", resourceCulture);
            }
        }
        
        public static string LicensesStockPerDevice {
            get {
                return ResourceManager.GetString("LicensesStockPerDevice", resourceCulture);
            }
        }
        
        public static string LicensesStockPerUser {
            get {
                return ResourceManager.GetString("LicensesStockPerUser", resourceCulture);
            }
        }
        
        public static string LicenseStatus {
            get {
                return ResourceManager.GetString("LicenseStatus", resourceCulture);
            }
        }
        
        public static string LicenseType {
            get {
                return ResourceManager.GetString("LicenseType", resourceCulture);
            }
        }
        
        public static string LicenseValidFrom {
            get {
                return ResourceManager.GetString("LicenseValidFrom", resourceCulture);
            }
        }
        
        public static string LicenseValidityAlertDescription {
            get {
                return ResourceManager.GetString("LicenseValidityAlertDescription", resourceCulture);
            }
        }
        
        public static string LicenseValidityAlertName {
            get {
                return ResourceManager.GetString("LicenseValidityAlertName", resourceCulture);
            }
        }
        
        public static string LicenseValidityAlertSqlScript {
            get {
                return ResourceManager.GetString("LicenseValidityAlertSqlScript", resourceCulture);
            }
        }
        
        public static string LicenseValidityMustBeAtLeastOneDay {
            get {
                return ResourceManager.GetString("LicenseValidityMustBeAtLeastOneDay", resourceCulture);
            }
        }
        
        public static string LicenseValidTo {
            get {
                return ResourceManager.GetString("LicenseValidTo", resourceCulture);
            }
        }
        
        public static string Licensing {
            get {
                return ResourceManager.GetString("Licensing", resourceCulture);
            }
        }
        
        public static string LightColor1 {
            get {
                return ResourceManager.GetString("LightColor1", resourceCulture);
            }
        }
        
        public static string LightColor2 {
            get {
                return ResourceManager.GetString("LightColor2", resourceCulture);
            }
        }
        
        public static string LightColor3 {
            get {
                return ResourceManager.GetString("LightColor3", resourceCulture);
            }
        }
        
        public static string LimitFieldByNodeClass {
            get {
                return ResourceManager.GetString("LimitFieldByNodeClass", resourceCulture);
            }
        }
        
        public static string Line {
            get {
                return ResourceManager.GetString("Line", resourceCulture);
            }
        }
        
        public static string LineColor {
            get {
                return ResourceManager.GetString("LineColor", resourceCulture);
            }
        }
        
        public static string LineStyle {
            get {
                return ResourceManager.GetString("LineStyle", resourceCulture);
            }
        }
        
        public static string Link {
            get {
                return ResourceManager.GetString("Link", resourceCulture);
            }
        }
        
        public static string LinkAttachment {
            get {
                return ResourceManager.GetString("LinkAttachment", resourceCulture);
            }
        }
        
        public static string LinkAttachmentIsTooBig {
            get {
                return ResourceManager.GetString("LinkAttachmentIsTooBig", resourceCulture);
            }
        }
        
        public static string Linked {
            get {
                return ResourceManager.GetString("Linked", resourceCulture);
            }
        }
        
        public static string Links {
            get {
                return ResourceManager.GetString("Links", resourceCulture);
            }
        }
        
        public static string LinkType {
            get {
                return ResourceManager.GetString("LinkType", resourceCulture);
            }
        }
        
        public static string Load2 {
            get {
                return ResourceManager.GetString("Load2", resourceCulture);
            }
        }
        
        public static string LoadCSV {
            get {
                return ResourceManager.GetString("LoadCSV", resourceCulture);
            }
        }
        
        public static string Loaded {
            get {
                return ResourceManager.GetString("Loaded", resourceCulture);
            }
        }
        
        public static string LoadFromFile {
            get {
                return ResourceManager.GetString("LoadFromFile", resourceCulture);
            }
        }
        
        public static string LoadFromFolder {
            get {
                return ResourceManager.GetString("LoadFromFolder", resourceCulture);
            }
        }
        
        public static string LoadInboundMessagesIntoService {
            get {
                return ResourceManager.GetString("LoadInboundMessagesIntoService", resourceCulture);
            }
        }
        
        public static string Loading {
            get {
                return ResourceManager.GetString("Loading", resourceCulture);
            }
        }
        
        public static string LoadingInProgressDots {
            get {
                return ResourceManager.GetString("LoadingInProgressDots", resourceCulture);
            }
        }
        
        public static string LoadingMessages {
            get {
                return ResourceManager.GetString("LoadingMessages", resourceCulture);
            }
        }
        
        public static string LoadingMessagesAuthentication {
            get {
                return ResourceManager.GetString("LoadingMessagesAuthentication", resourceCulture);
            }
        }
        
        public static string LoadingMessagesGraphApiDescription {
            get {
                return ResourceManager.GetString("LoadingMessagesGraphApiDescription", resourceCulture);
            }
        }
        
        public static string LoadingMessagesLogin {
            get {
                return ResourceManager.GetString("LoadingMessagesLogin", resourceCulture);
            }
        }
        
        public static string LoadingTranslates {
            get {
                return ResourceManager.GetString("LoadingTranslates", resourceCulture);
            }
        }
        
        public static string LoadLogo {
            get {
                return ResourceManager.GetString("LoadLogo", resourceCulture);
            }
        }
        
        public static string LoadScan {
            get {
                return ResourceManager.GetString("LoadScan", resourceCulture);
            }
        }
        
        public static string LoadScanDescription {
            get {
                return ResourceManager.GetString("LoadScanDescription", resourceCulture);
            }
        }
        
        public static string Locale {
            get {
                return ResourceManager.GetString("Locale", resourceCulture);
            }
        }
        
        public static string Location {
            get {
                return ResourceManager.GetString("Location", resourceCulture);
            }
        }
        
        public static string Location_Region {
            get {
                return ResourceManager.GetString("Location/Region", resourceCulture);
            }
        }
        
        public static string LockedForEditing {
            get {
                return ResourceManager.GetString("LockedForEditing", resourceCulture);
            }
        }
        
        public static string LogCommunication {
            get {
                return ResourceManager.GetString("LogCommunication", resourceCulture);
            }
        }
        
        public static string LogDetailed {
            get {
                return ResourceManager.GetString("LogDetailed", resourceCulture);
            }
        }
        
        public static string Login {
            get {
                return ResourceManager.GetString("Login", resourceCulture);
            }
        }
        
        public static string LogInAndChangePasswordButton {
            get {
                return ResourceManager.GetString("LogInAndChangePasswordButton", resourceCulture);
            }
        }
        
        public static string LogInButton {
            get {
                return ResourceManager.GetString("LogInButton", resourceCulture);
            }
        }
        
        public static string LoginName {
            get {
                return ResourceManager.GetString("LoginName", resourceCulture);
            }
        }
        
        public static string LoginNameAndPassword {
            get {
                return ResourceManager.GetString("LoginNameAndPassword", resourceCulture);
            }
        }
        
        public static string LoginPermanently {
            get {
                return ResourceManager.GetString("LoginPermanently", resourceCulture);
            }
        }
        
        public static string LogoImage {
            get {
                return ResourceManager.GetString("LogoImage", resourceCulture);
            }
        }
        
        public static string Logout {
            get {
                return ResourceManager.GetString("Logout", resourceCulture);
            }
        }
        
        public static string LosingResponsibilityText {
            get {
                return ResourceManager.GetString("LosingResponsibilityText", resourceCulture);
            }
        }
        
        public static string Lost {
            get {
                return ResourceManager.GetString("Lost", resourceCulture);
            }
        }
        
        public static string MailboxEmailAddress {
            get {
                return ResourceManager.GetString("MailboxEmailAddress", resourceCulture);
            }
        }
        
        public static string main {
            get {
                return ResourceManager.GetString("main", resourceCulture);
            }
        }
        
        public static string Main2 {
            get {
                return ResourceManager.GetString("Main2", resourceCulture);
            }
        }
        
        public static string MainPage {
            get {
                return ResourceManager.GetString("MainPage", resourceCulture);
            }
        }
        
        public static string MainSolver {
            get {
                return ResourceManager.GetString("MainSolver", resourceCulture);
            }
        }
        
        public static string MainSolvers {
            get {
                return ResourceManager.GetString("MainSolvers", resourceCulture);
            }
        }
        
        public static string MainSolverWithPermissionToTakeNextRequest {
            get {
                return ResourceManager.GetString("MainSolverWithPermissionToTakeNextRequest", resourceCulture);
            }
        }
        
        public static string MajorIncidenScore {
            get {
                return ResourceManager.GetString("MajorIncidenScore", resourceCulture);
            }
        }
        
        public static string Manage {
            get {
                return ResourceManager.GetString("Manage", resourceCulture);
            }
        }
        
        public static string Manager {
            get {
                return ResourceManager.GetString("Manager", resourceCulture);
            }
        }
        
        public static string ManagerName {
            get {
                return ResourceManager.GetString("ManagerName", resourceCulture);
            }
        }
        
        public static string ManagerRole {
            get {
                return ResourceManager.GetString("ManagerRole", resourceCulture);
            }
        }
        
        public static string Managers {
            get {
                return ResourceManager.GetString("Managers", resourceCulture);
            }
        }
        
        public static string ManageSubscription {
            get {
                return ResourceManager.GetString("ManageSubscription", resourceCulture);
            }
        }
        
        public static string Mandatory {
            get {
                return ResourceManager.GetString("Mandatory", resourceCulture);
            }
        }
        
        public static string MandatoryColumn {
            get {
                return ResourceManager.GetString("MandatoryColumn", resourceCulture);
            }
        }
        
        public static string MandatoryColumnsInfo {
            get {
                return ResourceManager.GetString("MandatoryColumnsInfo", resourceCulture);
            }
        }
        
        public static string MandatoryFieldsForNewTicketForm {
            get {
                return ResourceManager.GetString("MandatoryFieldsForNewTicketForm", resourceCulture);
            }
        }
        
        public static string MandatoryInAllObjectsKinds {
            get {
                return ResourceManager.GetString("MandatoryInAllObjectsKinds", resourceCulture);
            }
        }
        
        public static string MandatoryInObjectOfAllKinds {
            get {
                return ResourceManager.GetString("MandatoryInObjectOfAllKinds", resourceCulture);
            }
        }
        
        public static string MandatoryInObjectOfTheseKinds {
            get {
                return ResourceManager.GetString("MandatoryInObjectOfTheseKinds", resourceCulture);
            }
        }
        
        public static string MandatoryInObjectsOfSomeKinds {
            get {
                return ResourceManager.GetString("MandatoryInObjectsOfSomeKinds", resourceCulture);
            }
        }
        
        public static string MandatoryIsSetOnProcess {
            get {
                return ResourceManager.GetString("MandatoryIsSetOnProcess", resourceCulture);
            }
        }
        
        public static string MandatoryUpperCase {
            get {
                return ResourceManager.GetString("MandatoryUpperCase", resourceCulture);
            }
        }
        
        public static string Manually {
            get {
                return ResourceManager.GetString("Manually", resourceCulture);
            }
        }
        
        public static string ManuallyApprove {
            get {
                return ResourceManager.GetString("ManuallyApprove", resourceCulture);
            }
        }
        
        public static string Manufacturer {
            get {
                return ResourceManager.GetString("Manufacturer", resourceCulture);
            }
        }
        
        public static string ManyToMany {
            get {
                return ResourceManager.GetString("ManyToMany", resourceCulture);
            }
        }
        
        public static string Map {
            get {
                return ResourceManager.GetString("Map", resourceCulture);
            }
        }
        
        public static string March {
            get {
                return ResourceManager.GetString("March", resourceCulture);
            }
        }
        
        public static string MarkAllConfirmed {
            get {
                return ResourceManager.GetString("MarkAllConfirmed", resourceCulture);
            }
        }
        
        public static string MarkAs {
            get {
                return ResourceManager.GetString("MarkAs", resourceCulture);
            }
        }
        
        public static string MarkAsNotRead {
            get {
                return ResourceManager.GetString("MarkAsNotRead", resourceCulture);
            }
        }
        
        public static string MarkAsRead {
            get {
                return ResourceManager.GetString("MarkAsRead", resourceCulture);
            }
        }
        
        public static string MarkAsUnRead {
            get {
                return ResourceManager.GetString("MarkAsUnRead", resourceCulture);
            }
        }
        
        public static string MarkForTicketMessageTag {
            get {
                return ResourceManager.GetString("MarkForTicketMessageTag", resourceCulture);
            }
        }
        
        public static string MarkInTree {
            get {
                return ResourceManager.GetString("MarkInTree", resourceCulture);
            }
        }
        
        public static string MarkReadMessages {
            get {
                return ResourceManager.GetString("MarkReadMessages", resourceCulture);
            }
        }
        
        public static string MarkRequester {
            get {
                return ResourceManager.GetString("MarkRequester", resourceCulture);
            }
        }
        
        public static string MarkSolver {
            get {
                return ResourceManager.GetString("MarkSolver", resourceCulture);
            }
        }
        
        public static string MarkThisActAs {
            get {
                return ResourceManager.GetString("MarkThisActAs", resourceCulture);
            }
        }
        
        public static string MarkTicketInGrid {
            get {
                return ResourceManager.GetString("MarkTicketInGrid", resourceCulture);
            }
        }
        
        public static string MaxDetectAgeDays {
            get {
                return ResourceManager.GetString("MaxDetectAgeDays", resourceCulture);
            }
        }
        
        public static string Maximize {
            get {
                return ResourceManager.GetString("Maximize", resourceCulture);
            }
        }
        
        public static string Maximize2 {
            get {
                return ResourceManager.GetString("Maximize2", resourceCulture);
            }
        }
        
        public static string MaximumLength {
            get {
                return ResourceManager.GetString("MaximumLength", resourceCulture);
            }
        }
        
        public static string MaximumLengthCount {
            get {
                return ResourceManager.GetString("MaximumLengthCount", resourceCulture);
            }
        }
        
        public static string MaxStringLength {
            get {
                return ResourceManager.GetString("MaxStringLength", resourceCulture);
            }
        }
        
        public static string May {
            get {
                return ResourceManager.GetString("May", resourceCulture);
            }
        }
        
        public static string MeesageText {
            get {
                return ResourceManager.GetString("MeesageText", resourceCulture);
            }
        }
        
        public static string Meeting {
            get {
                return ResourceManager.GetString("Meeting", resourceCulture);
            }
        }
        
        public static string Members {
            get {
                return ResourceManager.GetString("Members", resourceCulture);
            }
        }
        
        public static string Membership {
            get {
                return ResourceManager.GetString("Membership", resourceCulture);
            }
        }
        
        public static string MembersOfGroup {
            get {
                return ResourceManager.GetString("MembersOfGroup", resourceCulture);
            }
        }
        
        public static string MergeTickets {
            get {
                return ResourceManager.GetString("MergeTickets", resourceCulture);
            }
        }
        
        public static string MergeToTicket {
            get {
                return ResourceManager.GetString("MergeToTicket", resourceCulture);
            }
        }
        
        public static string MergingTickets {
            get {
                return ResourceManager.GetString("MergingTickets", resourceCulture);
            }
        }
        
        public static string Message {
            get {
                return ResourceManager.GetString("Message", resourceCulture);
            }
        }
        
        public static string MessageForApplicant {
            get {
                return ResourceManager.GetString("MessageForApplicant", resourceCulture);
            }
        }
        
        public static string MessageForApprover {
            get {
                return ResourceManager.GetString("MessageForApprover", resourceCulture);
            }
        }
        
        public static string MessageForApproverPreview {
            get {
                return ResourceManager.GetString("MessageForApproverPreview", resourceCulture);
            }
        }
        
        public static string MessageForMainSolver {
            get {
                return ResourceManager.GetString("MessageForMainSolver", resourceCulture);
            }
        }
        
        public static string MessageForRequester {
            get {
                return ResourceManager.GetString("MessageForRequester", resourceCulture);
            }
        }
        
        public static string MessageForRequesterPreview {
            get {
                return ResourceManager.GetString("MessageForRequesterPreview", resourceCulture);
            }
        }
        
        public static string MessageForSolver {
            get {
                return ResourceManager.GetString("MessageForSolver", resourceCulture);
            }
        }
        
        public static string MessageForSolverGroup {
            get {
                return ResourceManager.GetString("MessageForSolverGroup", resourceCulture);
            }
        }
        
        public static string MessageNumber {
            get {
                return ResourceManager.GetString("MessageNumber", resourceCulture);
            }
        }
        
        public static string MessageRuleNameAlreadyTaken {
            get {
                return ResourceManager.GetString("MessageRuleNameAlreadyTaken", resourceCulture);
            }
        }
        
        public static string MessageTagLinkTicket {
            get {
                return ResourceManager.GetString("MessageTagLinkTicket", resourceCulture);
            }
        }
        
        public static string MessageTagTicket {
            get {
                return ResourceManager.GetString("MessageTagTicket", resourceCulture);
            }
        }
        
        public static string MessageTemplate {
            get {
                return ResourceManager.GetString("MessageTemplate", resourceCulture);
            }
        }
        
        public static string MessageWasShortendShowEntire {
            get {
                return ResourceManager.GetString("MessageWasShortendShowEntire", resourceCulture);
            }
        }
        
        public static string MessageWillBeSentToRequester {
            get {
                return ResourceManager.GetString("MessageWillBeSentToRequester", resourceCulture);
            }
        }
        
        public static string MessageWillBeSentToSolver {
            get {
                return ResourceManager.GetString("MessageWillBeSentToSolver", resourceCulture);
            }
        }
        
        public static string Microsoft365LicenseImport {
            get {
                return ResourceManager.GetString("Microsoft365LicenseImport", resourceCulture);
            }
        }
        
        public static string Microsoft365Licenses {
            get {
                return ResourceManager.GetString("Microsoft365Licenses", resourceCulture);
            }
        }
        
        public static string MicrosoftAzureStorage {
            get {
                return ResourceManager.GetString("MicrosoftAzureStorage", resourceCulture);
            }
        }
        
        public static string MicrosoftEntraApp {
            get {
                return ResourceManager.GetString("MicrosoftEntraApp", resourceCulture);
            }
        }
        
        public static string MicrosoftEntraAppHelp {
            get {
                return ResourceManager.GetString("MicrosoftEntraAppHelp", resourceCulture);
            }
        }
        
        public static string MicrosoftEntraId {
            get {
                return ResourceManager.GetString("MicrosoftEntraId", resourceCulture);
            }
        }
        
        public static string MicrosoftEntraIDAuthentication {
            get {
                return ResourceManager.GetString("MicrosoftEntraIDAuthentication", resourceCulture);
            }
        }
        
        public static string MicrosoftEntraManagementDescription {
            get {
                return ResourceManager.GetString("MicrosoftEntraManagementDescription", resourceCulture);
            }
        }
        
        public static string MicrosoftEntraManagementSingleTenantDescription {
            get {
                return ResourceManager.GetString("MicrosoftEntraManagementSingleTenantDescription", resourceCulture);
            }
        }
        
        public static string MicrosoftGraphApi {
            get {
                return ResourceManager.GetString("MicrosoftGraphApi", resourceCulture);
            }
        }
        
        public static string MicrosoftIntune {
            get {
                return ResourceManager.GetString("MicrosoftIntune", resourceCulture);
            }
        }
        
        public static string MicrosoftIntuneConnector {
            get {
                return ResourceManager.GetString("MicrosoftIntuneConnector", resourceCulture);
            }
        }
        
        public static string MicrosoftTeams {
            get {
                return ResourceManager.GetString("MicrosoftTeams", resourceCulture);
            }
        }
        
        public static string MicrosoftToDo {
            get {
                return ResourceManager.GetString("MicrosoftToDo", resourceCulture);
            }
        }
        
        public static string MicrosoftToDoFeatureDesc {
            get {
                return ResourceManager.GetString("MicrosoftToDoFeatureDesc", resourceCulture);
            }
        }
        
        public static string MinAgeGreaterThanMaxAge {
            get {
                return ResourceManager.GetString("MinAgeGreaterThanMaxAge", resourceCulture);
            }
        }
        
        public static string Minimize {
            get {
                return ResourceManager.GetString("Minimize", resourceCulture);
            }
        }
        
        public static string Minimize2 {
            get {
                return ResourceManager.GetString("Minimize2", resourceCulture);
            }
        }
        
        public static string Minutes {
            get {
                return ResourceManager.GetString("Minutes", resourceCulture);
            }
        }
        
        public static string MissingCybersecurityProperties {
            get {
                return ResourceManager.GetString("MissingCybersecurityProperties", resourceCulture);
            }
        }
        
        public static string MissingRequiredColumn {
            get {
                return ResourceManager.GetString("MissingRequiredColumn", resourceCulture);
            }
        }
        
        public static string MissingRequiredColumnApprovalNoLink {
            get {
                return ResourceManager.GetString("MissingRequiredColumnApprovalNoLink", resourceCulture);
            }
        }
        
        public static string MissingRequiredColumns {
            get {
                return ResourceManager.GetString("MissingRequiredColumns", resourceCulture);
            }
        }
        
        public static string MissingRequiredColumnsApproval {
            get {
                return ResourceManager.GetString("MissingRequiredColumnsApproval", resourceCulture);
            }
        }
        
        public static string MissingRequiredColumnsApprovalNoLink {
            get {
                return ResourceManager.GetString("MissingRequiredColumnsApprovalNoLink", resourceCulture);
            }
        }
        
        public static string MissingRequiredColumnsCancelApprovalNoLink {
            get {
                return ResourceManager.GetString("MissingRequiredColumnsCancelApprovalNoLink", resourceCulture);
            }
        }
        
        public static string MissingRequiredColumnsNoLink {
            get {
                return ResourceManager.GetString("MissingRequiredColumnsNoLink", resourceCulture);
            }
        }
        
        public static string MissingRequiredColumnsResolve {
            get {
                return ResourceManager.GetString("MissingRequiredColumnsResolve", resourceCulture);
            }
        }
        
        public static string MissingRequiredCustomForm {
            get {
                return ResourceManager.GetString("MissingRequiredCustomForm", resourceCulture);
            }
        }
        
        public static string Mobile {
            get {
                return ResourceManager.GetString("Mobile", resourceCulture);
            }
        }
        
        public static string Model {
            get {
                return ResourceManager.GetString("Model", resourceCulture);
            }
        }
        
        public static string ModelName {
            get {
                return ResourceManager.GetString("ModelName", resourceCulture);
            }
        }
        
        public static string ModifiedByPerson {
            get {
                return ResourceManager.GetString("ModifiedByPerson", resourceCulture);
            }
        }
        
        public static string ModifiedDate {
            get {
                return ResourceManager.GetString("ModifiedDate", resourceCulture);
            }
        }
        
        public static string Modify {
            get {
                return ResourceManager.GetString("Modify", resourceCulture);
            }
        }
        
        public static string ModuleExpirationDaysLeft {
            get {
                return ResourceManager.GetString("ModuleExpirationDaysLeft", resourceCulture);
            }
        }
        
        public static string Modules {
            get {
                return ResourceManager.GetString("Modules", resourceCulture);
            }
        }
        
        public static string Monday {
            get {
                return ResourceManager.GetString("Monday", resourceCulture);
            }
        }
        
        public static string MondayShort {
            get {
                return ResourceManager.GetString("MondayShort", resourceCulture);
            }
        }
        
        public static string Month {
            get {
                return ResourceManager.GetString("Month", resourceCulture);
            }
        }
        
        public static string Monthly {
            get {
                return ResourceManager.GetString("Monthly", resourceCulture);
            }
        }
        
        public static string MonthlyAfterClosing {
            get {
                return ResourceManager.GetString("MonthlyAfterClosing", resourceCulture);
            }
        }
        
        public static string MonthlyEveryXMonths {
            get {
                return ResourceManager.GetString("MonthlyEveryXMonths", resourceCulture);
            }
        }
        
        public static string MonthReport {
            get {
                return ResourceManager.GetString("MonthReport", resourceCulture);
            }
        }
        
        public static string More {
            get {
                return ResourceManager.GetString("More", resourceCulture);
            }
        }
        
        public static string MoreAssets {
            get {
                return ResourceManager.GetString("MoreAssets", resourceCulture);
            }
        }
        
        public static string MoreInformationOn {
            get {
                return ResourceManager.GetString("MoreInformationOn", resourceCulture);
            }
        }
        
        public static string MoreKnowledgesFromKnowledgeBase {
            get {
                return ResourceManager.GetString("MoreKnowledgesFromKnowledgeBase", resourceCulture);
            }
        }
        
        public static string MoreLanguageOptions {
            get {
                return ResourceManager.GetString("MoreLanguageOptions", resourceCulture);
            }
        }
        
        public static string MoreNews {
            get {
                return ResourceManager.GetString("MoreNews", resourceCulture);
            }
        }
        
        public static string MoreRequests {
            get {
                return ResourceManager.GetString("MoreRequests", resourceCulture);
            }
        }
        
        public static string MoreResults {
            get {
                return ResourceManager.GetString("MoreResults", resourceCulture);
            }
        }
        
        public static string MoreThanOneRequestParticipant {
            get {
                return ResourceManager.GetString("MoreThanOneRequestParticipant", resourceCulture);
            }
        }
        
        public static string Move {
            get {
                return ResourceManager.GetString("Move", resourceCulture);
            }
        }
        
        public static string MovedFrom {
            get {
                return ResourceManager.GetString("MovedFrom", resourceCulture);
            }
        }
        
        public static string MovedObjectsUsedInObjectRules {
            get {
                return ResourceManager.GetString("MovedObjectsUsedInObjectRules", resourceCulture);
            }
        }
        
        public static string MoveDown {
            get {
                return ResourceManager.GetString("MoveDown", resourceCulture);
            }
        }
        
        public static string MovedTicket {
            get {
                return ResourceManager.GetString("MovedTicket", resourceCulture);
            }
        }
        
        public static string MoveLicense {
            get {
                return ResourceManager.GetString("MoveLicense", resourceCulture);
            }
        }
        
        public static string MoveLicensesToCostCenter {
            get {
                return ResourceManager.GetString("MoveLicensesToCostCenter", resourceCulture);
            }
        }
        
        public static string MoveLicensesToDevice {
            get {
                return ResourceManager.GetString("MoveLicensesToDevice", resourceCulture);
            }
        }
        
        public static string MoveLicensesToUser {
            get {
                return ResourceManager.GetString("MoveLicensesToUser", resourceCulture);
            }
        }
        
        public static string MoveObject {
            get {
                return ResourceManager.GetString("MoveObject", resourceCulture);
            }
        }
        
        public static string MoveObjects {
            get {
                return ResourceManager.GetString("MoveObjects", resourceCulture);
            }
        }
        
        public static string MoveObjectsTo {
            get {
                return ResourceManager.GetString("MoveObjectsTo", resourceCulture);
            }
        }
        
        public static string MoveReadMessagesTo {
            get {
                return ResourceManager.GetString("MoveReadMessagesTo", resourceCulture);
            }
        }
        
        public static string MoveRelations {
            get {
                return ResourceManager.GetString("MoveRelations", resourceCulture);
            }
        }
        
        public static string MoveReplacedObjectsTo {
            get {
                return ResourceManager.GetString("MoveReplacedObjectsTo", resourceCulture);
            }
        }
        
        public static string MoveRight {
            get {
                return ResourceManager.GetString("MoveRight", resourceCulture);
            }
        }
        
        public static string MoveTicketsToService {
            get {
                return ResourceManager.GetString("MoveTicketsToService", resourceCulture);
            }
        }
        
        public static string MoveTo {
            get {
                return ResourceManager.GetString("MoveTo", resourceCulture);
            }
        }
        
        public static string MoveToService {
            get {
                return ResourceManager.GetString("MoveToService", resourceCulture);
            }
        }
        
        public static string MoveToState {
            get {
                return ResourceManager.GetString("MoveToState", resourceCulture);
            }
        }
        
        public static string MoveToTrash {
            get {
                return ResourceManager.GetString("MoveToTrash", resourceCulture);
            }
        }
        
        public static string MoveUp {
            get {
                return ResourceManager.GetString("MoveUp", resourceCulture);
            }
        }
        
        public static string MsiInstallerNotFound {
            get {
                return ResourceManager.GetString("MsiInstallerNotFound", resourceCulture);
            }
        }
        
        public static string MSSccmConnections {
            get {
                return ResourceManager.GetString("MSSccmConnections", resourceCulture);
            }
        }
        
        public static string MSSccmConnectionsSettingsDesc {
            get {
                return ResourceManager.GetString("MSSccmConnectionsSettingsDesc", resourceCulture);
            }
        }
        
        public static string MultilineText {
            get {
                return ResourceManager.GetString("MultilineText", resourceCulture);
            }
        }
        
        public static string MustBeSmallerOrEven {
            get {
                return ResourceManager.GetString("MustBeSmallerOrEven", resourceCulture);
            }
        }
        
        public static string MustBeSmallerThan {
            get {
                return ResourceManager.GetString("MustBeSmallerThan", resourceCulture);
            }
        }
        
        public static string MyAbsence {
            get {
                return ResourceManager.GetString("MyAbsence", resourceCulture);
            }
        }
        
        public static string MyAssetDocumentsGrid_DefaultState {
            get {
                return ResourceManager.GetString("MyAssetDocumentsGrid_DefaultState", resourceCulture);
            }
        }
        
        public static string MyDocuments {
            get {
                return ResourceManager.GetString("MyDocuments", resourceCulture);
            }
        }
        
        public static string MyDocumentsAdvancedGrid_DefaultState {
            get {
                return ResourceManager.GetString("MyDocumentsAdvancedGrid_DefaultState", resourceCulture);
            }
        }
        
        public static string MyDocumentsGrid_DefaultState {
            get {
                return ResourceManager.GetString("MyDocumentsGrid_DefaultState", resourceCulture);
            }
        }
        
        public static string MyDocumentsPage {
            get {
                return ResourceManager.GetString("MyDocumentsPage", resourceCulture);
            }
        }
        
        public static string MyEntrustedAsset {
            get {
                return ResourceManager.GetString("MyEntrustedAsset", resourceCulture);
            }
        }
        
        public static string MyEntrustedAssetGrid_DefaultState {
            get {
                return ResourceManager.GetString("MyEntrustedAssetGrid_DefaultState", resourceCulture);
            }
        }
        
        public static string MyRequests {
            get {
                return ResourceManager.GetString("MyRequests", resourceCulture);
            }
        }
        
        public static string MyTeam {
            get {
                return ResourceManager.GetString("MyTeam", resourceCulture);
            }
        }
        
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        public static string Name2 {
            get {
                return ResourceManager.GetString("Name2", resourceCulture);
            }
        }
        
        public static string NameProcess {
            get {
                return ResourceManager.GetString("NameProcess", resourceCulture);
            }
        }
        
        public static string NameRequester {
            get {
                return ResourceManager.GetString("NameRequester", resourceCulture);
            }
        }
        
        public static string NameService {
            get {
                return ResourceManager.GetString("NameService", resourceCulture);
            }
        }
        
        public static string NameSolver {
            get {
                return ResourceManager.GetString("NameSolver", resourceCulture);
            }
        }
        
        public static string NameTicket {
            get {
                return ResourceManager.GetString("NameTicket", resourceCulture);
            }
        }
        
        public static string NavigationBar {
            get {
                return ResourceManager.GetString("NavigationBar", resourceCulture);
            }
        }
        
        public static string NeedAssistance {
            get {
                return ResourceManager.GetString("NeedAssistance", resourceCulture);
            }
        }
        
        public static string NeedAssistanceParagrah {
            get {
                return ResourceManager.GetString("NeedAssistanceParagrah", resourceCulture);
            }
        }
        
        public static string NegativeFeedbackCount {
            get {
                return ResourceManager.GetString("NegativeFeedbackCount", resourceCulture);
            }
        }
        
        public static string New {
            get {
                return ResourceManager.GetString("New", resourceCulture);
            }
        }
    }
}
