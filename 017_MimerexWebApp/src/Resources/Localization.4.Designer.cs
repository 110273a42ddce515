namespace Mimerex.WebApp.Resources {
    using System;
    
    
    public partial class Localization {
        
        public static string Colleagues {
            get {
                return ResourceManager.GetString("Colleagues", resourceCulture);
            }
        }
        
        public static string CollectorName {
            get {
                return ResourceManager.GetString("CollectorName", resourceCulture);
            }
        }
        
        public static string Color {
            get {
                return ResourceManager.GetString("Color", resourceCulture);
            }
        }
        
        public static string Column {
            get {
                return ResourceManager.GetString("Column", resourceCulture);
            }
        }
        
        public static string ColumnDoesntExist {
            get {
                return ResourceManager.GetString("ColumnDoesntExist", resourceCulture);
            }
        }
        
        public static string ColumnExists {
            get {
                return ResourceManager.GetString("ColumnExists", resourceCulture);
            }
        }
        
        public static string Columns {
            get {
                return ResourceManager.GetString("Columns", resourceCulture);
            }
        }
        
        public static string CommandOrAct {
            get {
                return ResourceManager.GetString("CommandOrAct", resourceCulture);
            }
        }
        
        public static string CommentForApprover {
            get {
                return ResourceManager.GetString("CommentForApprover", resourceCulture);
            }
        }
        
        public static string CommentForRecipient {
            get {
                return ResourceManager.GetString("CommentForRecipient", resourceCulture);
            }
        }
        
        public static string CommentForRequester {
            get {
                return ResourceManager.GetString("CommentForRequester", resourceCulture);
            }
        }
        
        public static string CommentForTheApprover {
            get {
                return ResourceManager.GetString("CommentForTheApprover", resourceCulture);
            }
        }
        
        public static string Comments {
            get {
                return ResourceManager.GetString("Comments", resourceCulture);
            }
        }
        
        public static string Commercial {
            get {
                return ResourceManager.GetString("Commercial", resourceCulture);
            }
        }
        
        public static string Common {
            get {
                return ResourceManager.GetString("Common", resourceCulture);
            }
        }
        
        public static string CommunicationDiary {
            get {
                return ResourceManager.GetString("CommunicationDiary", resourceCulture);
            }
        }
        
        public static string CommunicationWithApplicant {
            get {
                return ResourceManager.GetString("CommunicationWithApplicant", resourceCulture);
            }
        }
        
        public static string CompaniesGrid {
            get {
                return ResourceManager.GetString("CompaniesGrid", resourceCulture);
            }
        }
        
        public static string CompaniesSearchResults {
            get {
                return ResourceManager.GetString("CompaniesSearchResults", resourceCulture);
            }
        }
        
        public static string Company {
            get {
                return ResourceManager.GetString("Company", resourceCulture);
            }
        }
        
        public static string CompanyDeleteNote {
            get {
                return ResourceManager.GetString("CompanyDeleteNote", resourceCulture);
            }
        }
        
        public static string CompanyRequester {
            get {
                return ResourceManager.GetString("CompanyRequester", resourceCulture);
            }
        }
        
        public static string CompileAndSave {
            get {
                return ResourceManager.GetString("CompileAndSave", resourceCulture);
            }
        }
        
        public static string Complete {
            get {
                return ResourceManager.GetString("Complete", resourceCulture);
            }
        }
        
        public static string Completed {
            get {
                return ResourceManager.GetString("Completed", resourceCulture);
            }
        }
        
        public static string CompletedOfTasks {
            get {
                return ResourceManager.GetString("CompletedOfTasks", resourceCulture);
            }
        }
        
        public static string ComplianceAlerts {
            get {
                return ResourceManager.GetString("ComplianceAlerts", resourceCulture);
            }
        }
        
        public static string Computer {
            get {
                return ResourceManager.GetString("Computer", resourceCulture);
            }
        }
        
        public static string ComputerCount {
            get {
                return ResourceManager.GetString("ComputerCount", resourceCulture);
            }
        }
        
        public static string Computers {
            get {
                return ResourceManager.GetString("Computers", resourceCulture);
            }
        }
        
        public static string ComputerUser {
            get {
                return ResourceManager.GetString("ComputerUser", resourceCulture);
            }
        }
        
        public static string ConcerningMe {
            get {
                return ResourceManager.GetString("ConcerningMe", resourceCulture);
            }
        }
        
        public static string Condition {
            get {
                return ResourceManager.GetString("Condition", resourceCulture);
            }
        }
        
        public static string ConditionBody {
            get {
                return ResourceManager.GetString("ConditionBody", resourceCulture);
            }
        }
        
        public static string ConditionReceiver {
            get {
                return ResourceManager.GetString("ConditionReceiver", resourceCulture);
            }
        }
        
        public static string Conditions {
            get {
                return ResourceManager.GetString("Conditions", resourceCulture);
            }
        }
        
        public static string ConditionSender {
            get {
                return ResourceManager.GetString("ConditionSender", resourceCulture);
            }
        }
        
        public static string ConditionSubject {
            get {
                return ResourceManager.GetString("ConditionSubject", resourceCulture);
            }
        }
        
        public static string ConfigurationAndOperationIssuesDescription {
            get {
                return ResourceManager.GetString("ConfigurationAndOperationIssuesDescription", resourceCulture);
            }
        }
        
        public static string ConfigurationAndOperationIssuesName {
            get {
                return ResourceManager.GetString("ConfigurationAndOperationIssuesName", resourceCulture);
            }
        }
        
        public static string ConfigurationAndOperationIssuesSqlScript {
            get {
                return ResourceManager.GetString("ConfigurationAndOperationIssuesSqlScript", resourceCulture);
            }
        }
        
        public static string ConfigurationManagementIsNotActivated {
            get {
                return ResourceManager.GetString("ConfigurationManagementIsNotActivated", resourceCulture);
            }
        }
        
        public static string ConfigureUserProvisioning {
            get {
                return ResourceManager.GetString("ConfigureUserProvisioning", resourceCulture);
            }
        }
        
        public static string ConfiguringEnvironment {
            get {
                return ResourceManager.GetString("ConfiguringEnvironment", resourceCulture);
            }
        }
        
        public static string Confirm {
            get {
                return ResourceManager.GetString("Confirm", resourceCulture);
            }
        }
        
        public static string ConfirmAssetCheck {
            get {
                return ResourceManager.GetString("ConfirmAssetCheck", resourceCulture);
            }
        }
        
        public static string ConfirmAssetCheckQuestion {
            get {
                return ResourceManager.GetString("ConfirmAssetCheckQuestion", resourceCulture);
            }
        }
        
        public static string Confirmation {
            get {
                return ResourceManager.GetString("Confirmation", resourceCulture);
            }
        }
        
        public static string ConfirmationType {
            get {
                return ResourceManager.GetString("ConfirmationType", resourceCulture);
            }
        }
        
        public static string ConfirmContentOfDocument {
            get {
                return ResourceManager.GetString("ConfirmContentOfDocument", resourceCulture);
            }
        }
        
        public static string ConfirmingAssets {
            get {
                return ResourceManager.GetString("ConfirmingAssets", resourceCulture);
            }
        }
        
        public static string ConfirmingHavingThisAsset {
            get {
                return ResourceManager.GetString("ConfirmingHavingThisAsset", resourceCulture);
            }
        }
        
        public static string ConfirmPassword {
            get {
                return ResourceManager.GetString("ConfirmPassword", resourceCulture);
            }
        }
        
        public static string ConnectionFailed {
            get {
                return ResourceManager.GetString("ConnectionFailed", resourceCulture);
            }
        }
        
        public static string ConnectionKind {
            get {
                return ResourceManager.GetString("ConnectionKind", resourceCulture);
            }
        }
        
        public static string ConnectionOk {
            get {
                return ResourceManager.GetString("ConnectionOk", resourceCulture);
            }
        }
        
        public static string ConnectionString {
            get {
                return ResourceManager.GetString("ConnectionString", resourceCulture);
            }
        }
        
        public static string ConnectionTimeout {
            get {
                return ResourceManager.GetString("ConnectionTimeout", resourceCulture);
            }
        }
        
        public static string ConsentCanBeGrantedOnlyByAdmin {
            get {
                return ResourceManager.GetString("ConsentCanBeGrantedOnlyByAdmin", resourceCulture);
            }
        }
        
        public static string ConsentProvided {
            get {
                return ResourceManager.GetString("ConsentProvided", resourceCulture);
            }
        }
        
        public static string Console_ActListCtrl_HdNews {
            get {
                return ResourceManager.GetString("Console_ActListCtrl_HdNews", resourceCulture);
            }
        }
        
        public static string Console_HdTicketListCtrl_AllRequest {
            get {
                return ResourceManager.GetString("Console_HdTicketListCtrl_AllRequest", resourceCulture);
            }
        }
        
        public static string Console_HdTicketListCtrl_AllRequest_RequesterOnly {
            get {
                return ResourceManager.GetString("Console_HdTicketListCtrl_AllRequest_RequesterOnly", resourceCulture);
            }
        }
        
        public static string Contact {
            get {
                return ResourceManager.GetString("Contact", resourceCulture);
            }
        }
        
        public static string ContactAddress {
            get {
                return ResourceManager.GetString("ContactAddress", resourceCulture);
            }
        }
        
        public static string ContactEmail {
            get {
                return ResourceManager.GetString("ContactEmail", resourceCulture);
            }
        }
        
        public static string Contacts {
            get {
                return ResourceManager.GetString("Contacts", resourceCulture);
            }
        }
        
        public static string ContactSupportProvideInformation {
            get {
                return ResourceManager.GetString("ContactSupportProvideInformation", resourceCulture);
            }
        }
        
        public static string Continue {
            get {
                return ResourceManager.GetString("Continue", resourceCulture);
            }
        }
        
        public static string ContinueInChat {
            get {
                return ResourceManager.GetString("ContinueInChat", resourceCulture);
            }
        }
        
        public static string Contoso {
            get {
                return ResourceManager.GetString("Contoso", resourceCulture);
            }
        }
        
        public static string Contract {
            get {
                return ResourceManager.GetString("Contract", resourceCulture);
            }
        }
        
        public static string ContractNumber {
            get {
                return ResourceManager.GetString("ContractNumber", resourceCulture);
            }
        }
        
        public static string ConvertTextToAnotherDataType {
            get {
                return ResourceManager.GetString("ConvertTextToAnotherDataType", resourceCulture);
            }
        }
        
        public static string coOs {
            get {
                return ResourceManager.GetString("coOs", resourceCulture);
            }
        }
        
        public static string coProduct {
            get {
                return ResourceManager.GetString("coProduct", resourceCulture);
            }
        }
        
        public static string coProductType {
            get {
                return ResourceManager.GetString("coProductType", resourceCulture);
            }
        }
        
        public static string Copy {
            get {
                return ResourceManager.GetString("Copy", resourceCulture);
            }
        }
        
        public static string CopyColon {
            get {
                return ResourceManager.GetString("CopyColon", resourceCulture);
            }
        }
        
        public static string CopyFromSourceTicket {
            get {
                return ResourceManager.GetString("CopyFromSourceTicket", resourceCulture);
            }
        }
        
        public static string CopyingItems {
            get {
                return ResourceManager.GetString("CopyingItems", resourceCulture);
            }
        }
        
        public static string CopyLink {
            get {
                return ResourceManager.GetString("CopyLink", resourceCulture);
            }
        }
        
        public static string CopyObjectTemplate {
            get {
                return ResourceManager.GetString("CopyObjectTemplate", resourceCulture);
            }
        }
        
        public static string CopyRelations {
            get {
                return ResourceManager.GetString("CopyRelations", resourceCulture);
            }
        }
        
        public static string CopyRelationsFromExistingObject {
            get {
                return ResourceManager.GetString("CopyRelationsFromExistingObject", resourceCulture);
            }
        }
        
        public static string CopySection {
            get {
                return ResourceManager.GetString("CopySection", resourceCulture);
            }
        }
        
        public static string CopyTheseValuesFromSourceTicket {
            get {
                return ResourceManager.GetString("CopyTheseValuesFromSourceTicket", resourceCulture);
            }
        }
        
        public static string CopyTicketAttachmentsFromSourceTicket {
            get {
                return ResourceManager.GetString("CopyTicketAttachmentsFromSourceTicket", resourceCulture);
            }
        }
        
        public static string CopyTicketDescriptionFromSourceTicket {
            get {
                return ResourceManager.GetString("CopyTicketDescriptionFromSourceTicket", resourceCulture);
            }
        }
        
        public static string CopyTicketNameFromSourceTicket {
            get {
                return ResourceManager.GetString("CopyTicketNameFromSourceTicket", resourceCulture);
            }
        }
        
        public static string CopyToClipboard {
            get {
                return ResourceManager.GetString("CopyToClipboard", resourceCulture);
            }
        }
        
        public static string CopyValue {
            get {
                return ResourceManager.GetString("CopyValue", resourceCulture);
            }
        }
        
        public static string CopyValues {
            get {
                return ResourceManager.GetString("CopyValues", resourceCulture);
            }
        }
        
        public static string CorruptedFiles {
            get {
                return ResourceManager.GetString("CorruptedFiles", resourceCulture);
            }
        }
        
        public static string coSerialNumber {
            get {
                return ResourceManager.GetString("coSerialNumber", resourceCulture);
            }
        }
        
        public static string Cost {
            get {
                return ResourceManager.GetString("Cost", resourceCulture);
            }
        }
        
        public static string CostCenter {
            get {
                return ResourceManager.GetString("CostCenter", resourceCulture);
            }
        }
        
        public static string CostCenterLicense {
            get {
                return ResourceManager.GetString("CostCenterLicense", resourceCulture);
            }
        }
        
        public static string CostMulti {
            get {
                return ResourceManager.GetString("CostMulti", resourceCulture);
            }
        }
        
        public static string CostOfMissingLicenses {
            get {
                return ResourceManager.GetString("CostOfMissingLicenses", resourceCulture);
            }
        }
        
        public static string coSwProfileStatus {
            get {
                return ResourceManager.GetString("coSwProfileStatus", resourceCulture);
            }
        }
        
        public static string CouldNotRenderStepView {
            get {
                return ResourceManager.GetString("CouldNotRenderStepView", resourceCulture);
            }
        }
        
        public static string CouldntCompileFollowingScripts {
            get {
                return ResourceManager.GetString("CouldntCompileFollowingScripts", resourceCulture);
            }
        }
        
        public static string Count {
            get {
                return ResourceManager.GetString("Count", resourceCulture);
            }
        }
        
        public static string Count2 {
            get {
                return ResourceManager.GetString("Count2", resourceCulture);
            }
        }
        
        public static string CountOfColumnValuesWarning {
            get {
                return ResourceManager.GetString("CountOfColumnValuesWarning", resourceCulture);
            }
        }
        
        public static string CountOfFoundNodes {
            get {
                return ResourceManager.GetString("CountOfFoundNodes", resourceCulture);
            }
        }
        
        public static string CountOfFoundSections {
            get {
                return ResourceManager.GetString("CountOfFoundSections", resourceCulture);
            }
        }
        
        public static string Country {
            get {
                return ResourceManager.GetString("Country", resourceCulture);
            }
        }
        
        public static string CountryAbbr {
            get {
                return ResourceManager.GetString("CountryAbbr", resourceCulture);
            }
        }
        
        public static string CoverComponents {
            get {
                return ResourceManager.GetString("CoverComponents", resourceCulture);
            }
        }
        
        public static string CPUCores {
            get {
                return ResourceManager.GetString("CPUCores", resourceCulture);
            }
        }
        
        public static string Create {
            get {
                return ResourceManager.GetString("Create", resourceCulture);
            }
        }
        
        public static string CreateAdmin {
            get {
                return ResourceManager.GetString("CreateAdmin", resourceCulture);
            }
        }
        
        public static string CreateAndUpdateUserObjects {
            get {
                return ResourceManager.GetString("CreateAndUpdateUserObjects", resourceCulture);
            }
        }
        
        public static string CreateAsUser {
            get {
                return ResourceManager.GetString("CreateAsUser", resourceCulture);
            }
        }
        
        public static string CreateBackup {
            get {
                return ResourceManager.GetString("CreateBackup", resourceCulture);
            }
        }
        
        public static string CreateByEmailLoad {
            get {
                return ResourceManager.GetString("CreateByEmailLoad", resourceCulture);
            }
        }
        
        public static string CreateCopy {
            get {
                return ResourceManager.GetString("CreateCopy", resourceCulture);
            }
        }
        
        public static string CreateCustomTheme {
            get {
                return ResourceManager.GetString("CreateCustomTheme", resourceCulture);
            }
        }
        
        public static string Created {
            get {
                return ResourceManager.GetString("Created", resourceCulture);
            }
        }
        
        public static string CreatedbyPerson {
            get {
                return ResourceManager.GetString("CreatedbyPerson", resourceCulture);
            }
        }
        
        public static string CreatedObjects {
            get {
                return ResourceManager.GetString("CreatedObjects", resourceCulture);
            }
        }
        
        public static string CreateDocumentFiles {
            get {
                return ResourceManager.GetString("CreateDocumentFiles", resourceCulture);
            }
        }
        
        public static string CreatedTicket {
            get {
                return ResourceManager.GetString("CreatedTicket", resourceCulture);
            }
        }
        
        public static string CreateIn {
            get {
                return ResourceManager.GetString("CreateIn", resourceCulture);
            }
        }
        
        public static string CreateInSection {
            get {
                return ResourceManager.GetString("CreateInSection", resourceCulture);
            }
        }
        
        public static string CreateNewComputers {
            get {
                return ResourceManager.GetString("CreateNewComputers", resourceCulture);
            }
        }
        
        public static string CreateNewDocumentEnabled {
            get {
                return ResourceManager.GetString("CreateNewDocumentEnabled", resourceCulture);
            }
        }
        
        public static string CreateNewFollowingRequest {
            get {
                return ResourceManager.GetString("CreateNewFollowingRequest", resourceCulture);
            }
        }
        
        public static string CreateNewObjectType {
            get {
                return ResourceManager.GetString("CreateNewObjectType", resourceCulture);
            }
        }
        
        public static string CreateNewRequest {
            get {
                return ResourceManager.GetString("CreateNewRequest", resourceCulture);
            }
        }
        
        public static string CreateNodesRight {
            get {
                return ResourceManager.GetString("CreateNodesRight", resourceCulture);
            }
        }
        
        public static string CreateNonExistingComputers {
            get {
                return ResourceManager.GetString("CreateNonExistingComputers", resourceCulture);
            }
        }
        
        public static string CreateObjectsFromDocument {
            get {
                return ResourceManager.GetString("CreateObjectsFromDocument", resourceCulture);
            }
        }
        
        public static string CreateTicket {
            get {
                return ResourceManager.GetString("CreateTicket", resourceCulture);
            }
        }
        
        public static string CreatingAccount {
            get {
                return ResourceManager.GetString("CreatingAccount", resourceCulture);
            }
        }
        
        public static string CreatingObjects {
            get {
                return ResourceManager.GetString("CreatingObjects", resourceCulture);
            }
        }
        
        public static string Creation {
            get {
                return ResourceManager.GetString("Creation", resourceCulture);
            }
        }
        
        public static string CriticalServiceNotificationsWillNotBeDelivered {
            get {
                return ResourceManager.GetString("CriticalServiceNotificationsWillNotBeDelivered", resourceCulture);
            }
        }
        
        public static string CsvFileImported {
            get {
                return ResourceManager.GetString("CsvFileImported", resourceCulture);
            }
        }
        
        public static string CurrentApproval {
            get {
                return ResourceManager.GetString("CurrentApproval", resourceCulture);
            }
        }
        
        public static string CurrentlyApprovingPersonsWarning {
            get {
                return ResourceManager.GetString("CurrentlyApprovingPersonsWarning", resourceCulture);
            }
        }
        
        public static string CurrentlyRunningFrom {
            get {
                return ResourceManager.GetString("CurrentlyRunningFrom", resourceCulture);
            }
        }
        
        public static string CurrentPassword {
            get {
                return ResourceManager.GetString("CurrentPassword", resourceCulture);
            }
        }
        
        public static string CurrentService {
            get {
                return ResourceManager.GetString("CurrentService", resourceCulture);
            }
        }
        
        public static string CurrentWorkStartedAt {
            get {
                return ResourceManager.GetString("CurrentWorkStartedAt", resourceCulture);
            }
        }
        
        public static string Custom {
            get {
                return ResourceManager.GetString("Custom", resourceCulture);
            }
        }
        
        public static string CustomAppsWebServiceURL {
            get {
                return ResourceManager.GetString("CustomAppsWebServiceURL", resourceCulture);
            }
        }
        
        public static string CustomCommandComplete {
            get {
                return ResourceManager.GetString("CustomCommandComplete", resourceCulture);
            }
        }
        
        public static string CustomCommandFail {
            get {
                return ResourceManager.GetString("CustomCommandFail", resourceCulture);
            }
        }
        
        public static string CustomFeedbackUrl {
            get {
                return ResourceManager.GetString("CustomFeedbackUrl", resourceCulture);
            }
        }
        
        public static string CustomFormsBuildSucceeded {
            get {
                return ResourceManager.GetString("CustomFormsBuildSucceeded", resourceCulture);
            }
        }
        
        public static string CustomFormURL {
            get {
                return ResourceManager.GetString("CustomFormURL", resourceCulture);
            }
        }
        
        public static string CustomItem {
            get {
                return ResourceManager.GetString("CustomItem", resourceCulture);
            }
        }
        
        public static string CustomItemColumnHelp {
            get {
                return ResourceManager.GetString("CustomItemColumnHelp", resourceCulture);
            }
        }
        
        public static string CustomItemName {
            get {
                return ResourceManager.GetString("CustomItemName", resourceCulture);
            }
        }
        
        public static string CustomItems {
            get {
                return ResourceManager.GetString("CustomItems", resourceCulture);
            }
        }
        
        public static string CustomizeGridDisplay {
            get {
                return ResourceManager.GetString("CustomizeGridDisplay", resourceCulture);
            }
        }
        
        public static string CustomName {
            get {
                return ResourceManager.GetString("CustomName", resourceCulture);
            }
        }
        
        public static string CustomPage {
            get {
                return ResourceManager.GetString("CustomPage", resourceCulture);
            }
        }
        
        public static string CustomRule {
            get {
                return ResourceManager.GetString("CustomRule", resourceCulture);
            }
        }
        
        public static string CustomTemplate {
            get {
                return ResourceManager.GetString("CustomTemplate", resourceCulture);
            }
        }
        
        public static string CustomTheme {
            get {
                return ResourceManager.GetString("CustomTheme", resourceCulture);
            }
        }
        
        public static string CustomWorkflowUrl {
            get {
                return ResourceManager.GetString("CustomWorkflowUrl", resourceCulture);
            }
        }
        
        public static string Daily {
            get {
                return ResourceManager.GetString("Daily", resourceCulture);
            }
        }
        
        public static string DailyAfterClosing {
            get {
                return ResourceManager.GetString("DailyAfterClosing", resourceCulture);
            }
        }
        
        public static string DailyEveryWeekday {
            get {
                return ResourceManager.GetString("DailyEveryWeekday", resourceCulture);
            }
        }
        
        public static string DailyEveryXDays {
            get {
                return ResourceManager.GetString("DailyEveryXDays", resourceCulture);
            }
        }
        
        public static string DailyTranslationQuotaExceeded {
            get {
                return ResourceManager.GetString("DailyTranslationQuotaExceeded", resourceCulture);
            }
        }
        
        public static string Dark {
            get {
                return ResourceManager.GetString("Dark", resourceCulture);
            }
        }
        
        public static string DarkColor1 {
            get {
                return ResourceManager.GetString("DarkColor1", resourceCulture);
            }
        }
        
        public static string DarkColor2 {
            get {
                return ResourceManager.GetString("DarkColor2", resourceCulture);
            }
        }
        
        public static string DarkColor3 {
            get {
                return ResourceManager.GetString("DarkColor3", resourceCulture);
            }
        }
        
        public static string Dashboard {
            get {
                return ResourceManager.GetString("Dashboard", resourceCulture);
            }
        }
        
        public static string DashboardDeadline {
            get {
                return ResourceManager.GetString("DashboardDeadline", resourceCulture);
            }
        }
        
        public static string DashboardInactive {
            get {
                return ResourceManager.GetString("DashboardInactive", resourceCulture);
            }
        }
        
        public static string Dashed {
            get {
                return ResourceManager.GetString("Dashed", resourceCulture);
            }
        }
        
        public static string DataAnalysis {
            get {
                return ResourceManager.GetString("DataAnalysis", resourceCulture);
            }
        }
        
        public static string Database {
            get {
                return ResourceManager.GetString("Database", resourceCulture);
            }
        }
        
        public static string DatabaseConnectionString {
            get {
                return ResourceManager.GetString("DatabaseConnectionString", resourceCulture);
            }
        }
        
        public static string DatabaseRepairAlreadyRunning {
            get {
                return ResourceManager.GetString("DatabaseRepairAlreadyRunning", resourceCulture);
            }
        }
        
        public static string DatabaseRepairPlanned {
            get {
                return ResourceManager.GetString("DatabaseRepairPlanned", resourceCulture);
            }
        }
        
        public static string DataEnteredToFormWillBeLost {
            get {
                return ResourceManager.GetString("DataEnteredToFormWillBeLost", resourceCulture);
            }
        }
        
        public static string DataFromFileCouldNotBeLoaded {
            get {
                return ResourceManager.GetString("DataFromFileCouldNotBeLoaded", resourceCulture);
            }
        }
        
        public static string DataOfFollowingObjectsWasNotChanged {
            get {
                return ResourceManager.GetString("DataOfFollowingObjectsWasNotChanged", resourceCulture);
            }
        }
        
        public static string DataQueries {
            get {
                return ResourceManager.GetString("DataQueries", resourceCulture);
            }
        }
        
        public static string DataQuery {
            get {
                return ResourceManager.GetString("DataQuery", resourceCulture);
            }
        }
        
        public static string DataQueryIsDisabled {
            get {
                return ResourceManager.GetString("DataQueryIsDisabled", resourceCulture);
            }
        }
        
        public static string DataQueryNameExists {
            get {
                return ResourceManager.GetString("DataQueryNameExists", resourceCulture);
            }
        }
        
        public static string DataType {
            get {
                return ResourceManager.GetString("DataType", resourceCulture);
            }
        }
        
        public static string Date {
            get {
                return ResourceManager.GetString("Date", resourceCulture);
            }
        }
        
        public static string DateDataTypeCannotBeConvertedToNumber {
            get {
                return ResourceManager.GetString("DateDataTypeCannotBeConvertedToNumber", resourceCulture);
            }
        }
        
        public static string DateInstalledDetected {
            get {
                return ResourceManager.GetString("DateInstalledDetected", resourceCulture);
            }
        }
        
        public static string DateMustNotBeAfter {
            get {
                return ResourceManager.GetString("DateMustNotBeAfter", resourceCulture);
            }
        }
        
        public static string DateMustNotBeBefore {
            get {
                return ResourceManager.GetString("DateMustNotBeBefore", resourceCulture);
            }
        }
        
        public static string DateOfChange {
            get {
                return ResourceManager.GetString("DateOfChange", resourceCulture);
            }
        }
        
        public static string DateOutOfBackResolutionDeadline {
            get {
                return ResourceManager.GetString("DateOutOfBackResolutionDeadline", resourceCulture);
            }
        }
        
        public static string DateOutOfBackResolutionDeadlineMulti {
            get {
                return ResourceManager.GetString("DateOutOfBackResolutionDeadlineMulti", resourceCulture);
            }
        }
        
        public static string DateTime {
            get {
                return ResourceManager.GetString("DateTime", resourceCulture);
            }
        }
        
        public static string DateTimeFormat {
            get {
                return ResourceManager.GetString("DateTimeFormat", resourceCulture);
            }
        }
        
        public static string Day {
            get {
                return ResourceManager.GetString("Day", resourceCulture);
            }
        }
        
        public static string DayInMonth {
            get {
                return ResourceManager.GetString("DayInMonth", resourceCulture);
            }
        }
        
        public static string DayInWeek {
            get {
                return ResourceManager.GetString("DayInWeek", resourceCulture);
            }
        }
        
        public static string Days {
            get {
                return ResourceManager.GetString("Days", resourceCulture);
            }
        }
        
        public static string DaysAfterLastAlert {
            get {
                return ResourceManager.GetString("DaysAfterLastAlert", resourceCulture);
            }
        }
        
        public static string DbMaintenance {
            get {
                return ResourceManager.GetString("DbMaintenance", resourceCulture);
            }
        }
        
        public static string DbMaintenanceInProgress {
            get {
                return ResourceManager.GetString("DbMaintenanceInProgress", resourceCulture);
            }
        }
        
        public static string Deadline {
            get {
                return ResourceManager.GetString("Deadline", resourceCulture);
            }
        }
        
        public static string Deadline2 {
            get {
                return ResourceManager.GetString("Deadline2", resourceCulture);
            }
        }
        
        public static string DeadlineCancelled {
            get {
                return ResourceManager.GetString("DeadlineCancelled", resourceCulture);
            }
        }
        
        public static string DeadlineCancelledNotice {
            get {
                return ResourceManager.GetString("DeadlineCancelledNotice", resourceCulture);
            }
        }
        
        public static string DeadlineCanVary {
            get {
                return ResourceManager.GetString("DeadlineCanVary", resourceCulture);
            }
        }
        
        public static string DeadlineCanVaryWhen {
            get {
                return ResourceManager.GetString("DeadlineCanVaryWhen", resourceCulture);
            }
        }
        
        public static string DeadlineChange {
            get {
                return ResourceManager.GetString("DeadlineChange", resourceCulture);
            }
        }
        
        public static string DeadlineChanged {
            get {
                return ResourceManager.GetString("DeadlineChanged", resourceCulture);
            }
        }
        
        public static string DeadlineChangedTo {
            get {
                return ResourceManager.GetString("DeadlineChangedTo", resourceCulture);
            }
        }
        
        public static string DeadlineChangeSelectedTickets {
            get {
                return ResourceManager.GetString("DeadlineChangeSelectedTickets", resourceCulture);
            }
        }
        
        public static string DeadlineExceeded {
            get {
                return ResourceManager.GetString("DeadlineExceeded", resourceCulture);
            }
        }
        
        public static string DeadlineExpires {
            get {
                return ResourceManager.GetString("DeadlineExpires", resourceCulture);
            }
        }
        
        public static string DeadlineHours {
            get {
                return ResourceManager.GetString("DeadlineHours", resourceCulture);
            }
        }
        
        public static string DeadlineHours2 {
            get {
                return ResourceManager.GetString("DeadlineHours2", resourceCulture);
            }
        }
        
        public static string DeadlineSet {
            get {
                return ResourceManager.GetString("DeadlineSet", resourceCulture);
            }
        }
        
        public static string DeadlineSetOn {
            get {
                return ResourceManager.GetString("DeadlineSetOn", resourceCulture);
            }
        }
        
        public static string DeadlineSmall {
            get {
                return ResourceManager.GetString("DeadlineSmall", resourceCulture);
            }
        }
        
        public static string DeadlineSmallColon {
            get {
                return ResourceManager.GetString("DeadlineSmallColon", resourceCulture);
            }
        }
        
        public static string DeadlineToday {
            get {
                return ResourceManager.GetString("DeadlineToday", resourceCulture);
            }
        }
        
        public static string DeadlineWasNotMet {
            get {
                return ResourceManager.GetString("DeadlineWasNotMet", resourceCulture);
            }
        }
        
        public static string DeadlineWasntChanged {
            get {
                return ResourceManager.GetString("DeadlineWasntChanged", resourceCulture);
            }
        }
        
        public static string December {
            get {
                return ResourceManager.GetString("December", resourceCulture);
            }
        }
        
        public static string DecimalPlaces {
            get {
                return ResourceManager.GetString("DecimalPlaces", resourceCulture);
            }
        }
        
        public static string DecimalPlacesError {
            get {
                return ResourceManager.GetString("DecimalPlacesError", resourceCulture);
            }
        }
        
        public static string DecimalPlacesHelp {
            get {
                return ResourceManager.GetString("DecimalPlacesHelp", resourceCulture);
            }
        }
        
        public static string DecreaseLevel {
            get {
                return ResourceManager.GetString("DecreaseLevel", resourceCulture);
            }
        }
        
        public static string Default {
            get {
                return ResourceManager.GetString("Default", resourceCulture);
            }
        }
        
        public static string DefaultBackgroundAutomaticallyAdapts {
            get {
                return ResourceManager.GetString("DefaultBackgroundAutomaticallyAdapts", resourceCulture);
            }
        }
        
        public static string DefaultBackgroundInUse {
            get {
                return ResourceManager.GetString("DefaultBackgroundInUse", resourceCulture);
            }
        }
        
        public static string DefaultComputerClass {
            get {
                return ResourceManager.GetString("DefaultComputerClass", resourceCulture);
            }
        }
        
        public static string DefaultDomain {
            get {
                return ResourceManager.GetString("DefaultDomain", resourceCulture);
            }
        }
        
        public static string DefaultHtmlTextFont {
            get {
                return ResourceManager.GetString("DefaultHtmlTextFont", resourceCulture);
            }
        }
    }
}
