namespace Mimerex.WebApp.Resources {
    public partial class Localization {
        
        public static string RequestCanNotBeClosedBecauseItHasNotClosedSubrequests {
            get {
                return ResourceManager.GetString("RequestCanNotBeClosedBecauseItHasNotClosedSubrequests", resourceCulture);
            }
        }
        
        public static string RequestCanNotBeResolvedBecauseItHasOpenSubrequests {
            get {
                return ResourceManager.GetString("RequestCanNotBeResolvedBecauseItHasOpenSubrequests", resourceCulture);
            }
        }
        
        public static string RequestCouldNotBeResolvedBecauseNextState {
            get {
                return ResourceManager.GetString("RequestCouldNotBeResolvedBecauseNextState", resourceCulture);
            }
        }
        
        public static string RequestDescription {
            get {
                return ResourceManager.GetString("RequestDescription", resourceCulture);
            }
        }
        
        public static string RequestedBy {
            get {
                return ResourceManager.GetString("RequestedBy", resourceCulture);
            }
        }
        
        public static string RequestedForColon {
            get {
                return ResourceManager.GetString("RequestedForColon", resourceCulture);
            }
        }
        
        public static string RequestedForHintInfo {
            get {
                return ResourceManager.GetString("RequestedForHintInfo", resourceCulture);
            }
        }
        
        public static string RequestedForLong {
            get {
                return ResourceManager.GetString("RequestedForLong", resourceCulture);
            }
        }
        
        public static string RequestedForNewTicketFormHintInfo {
            get {
                return ResourceManager.GetString("RequestedForNewTicketFormHintInfo", resourceCulture);
            }
        }
        
        public static string RequestedForNoSLA {
            get {
                return ResourceManager.GetString("RequestedForNoSLA", resourceCulture);
            }
        }
        
        public static string RequestedForShort {
            get {
                return ResourceManager.GetString("RequestedForShort", resourceCulture);
            }
        }
        
        public static string Requester {
            get {
                return ResourceManager.GetString("Requester", resourceCulture);
            }
        }
        
        public static string RequesterCanViewTicketsHint {
            get {
                return ResourceManager.GetString("RequesterCanViewTicketsHint", resourceCulture);
            }
        }
        
        public static string RequesterColon {
            get {
                return ResourceManager.GetString("RequesterColon", resourceCulture);
            }
        }
        
        public static string RequesterCompany {
            get {
                return ResourceManager.GetString("RequesterCompany", resourceCulture);
            }
        }
        
        public static string RequesterContact {
            get {
                return ResourceManager.GetString("RequesterContact", resourceCulture);
            }
        }
        
        public static string RequesterDepartment {
            get {
                return ResourceManager.GetString("RequesterDepartment", resourceCulture);
            }
        }
        
        public static string RequesterEmail {
            get {
                return ResourceManager.GetString("RequesterEmail", resourceCulture);
            }
        }
        
        public static string RequesterEmail2 {
            get {
                return ResourceManager.GetString("RequesterEmail2", resourceCulture);
            }
        }
        
        public static string RequesterHasNoSlaForService {
            get {
                return ResourceManager.GetString("RequesterHasNoSlaForService", resourceCulture);
            }
        }
        
        public static string RequesterIsNotTicketRequestAuthority {
            get {
                return ResourceManager.GetString("RequesterIsNotTicketRequestAuthority", resourceCulture);
            }
        }
        
        public static string RequesterMobile {
            get {
                return ResourceManager.GetString("RequesterMobile", resourceCulture);
            }
        }
        
        public static string RequesterOffice {
            get {
                return ResourceManager.GetString("RequesterOffice", resourceCulture);
            }
        }
        
        public static string RequesterOfServices {
            get {
                return ResourceManager.GetString("RequesterOfServices", resourceCulture);
            }
        }
        
        public static string RequesterOfSourceTicket {
            get {
                return ResourceManager.GetString("RequesterOfSourceTicket", resourceCulture);
            }
        }
        
        public static string RequesterOrRequestedForHasNoSlaForChoosenSection {
            get {
                return ResourceManager.GetString("RequesterOrRequestedForHasNoSlaForChoosenSection", resourceCulture);
            }
        }
        
        public static string RequesterPageDoesntExist {
            get {
                return ResourceManager.GetString("RequesterPageDoesntExist", resourceCulture);
            }
        }
        
        public static string RequesterPhone {
            get {
                return ResourceManager.GetString("RequesterPhone", resourceCulture);
            }
        }
        
        public static string RequesterPhone2 {
            get {
                return ResourceManager.GetString("RequesterPhone2", resourceCulture);
            }
        }
        
        public static string Requesters {
            get {
                return ResourceManager.GetString("Requesters", resourceCulture);
            }
        }
        
        public static string RequestersOfWithoutMainSolver {
            get {
                return ResourceManager.GetString("RequestersOfWithoutMainSolver", resourceCulture);
            }
        }
        
        public static string RequestersPreferredLanguageIs {
            get {
                return ResourceManager.GetString("RequestersPreferredLanguageIs", resourceCulture);
            }
        }
        
        public static string RequesterTickets {
            get {
                return ResourceManager.GetString("RequesterTickets", resourceCulture);
            }
        }
        
        public static string RequesterTickets_DefaultProfile {
            get {
                return ResourceManager.GetString("RequesterTickets_DefaultProfile", resourceCulture);
            }
        }
        
        public static string RequesterWillSeeIfChecked {
            get {
                return ResourceManager.GetString("RequesterWillSeeIfChecked", resourceCulture);
            }
        }
        
        public static string RequesterWorkPosition {
            get {
                return ResourceManager.GetString("RequesterWorkPosition", resourceCulture);
            }
        }
        
        public static string RequestForEquipment {
            get {
                return ResourceManager.GetString("RequestForEquipment", resourceCulture);
            }
        }
        
        public static string RequestHasUnclosedChildRequests {
            get {
                return ResourceManager.GetString("RequestHasUnclosedChildRequests", resourceCulture);
            }
        }
        
        public static string RequestIsAlreadyResolved {
            get {
                return ResourceManager.GetString("RequestIsAlreadyResolved", resourceCulture);
            }
        }
        
        public static string RequestLicenseChange {
            get {
                return ResourceManager.GetString("RequestLicenseChange", resourceCulture);
            }
        }
        
        public static string RequestLicenseChange_AlreadySent {
            get {
                return ResourceManager.GetString("RequestLicenseChange_AlreadySent", resourceCulture);
            }
        }
        
        public static string RequestLicenseChange_CommonInfo {
            get {
                return ResourceManager.GetString("RequestLicenseChange_CommonInfo", resourceCulture);
            }
        }
        
        public static string RequestLicenseChange_LinkLabel {
            get {
                return ResourceManager.GetString("RequestLicenseChange_LinkLabel", resourceCulture);
            }
        }
        
        public static string RequestLicenseChange_ServiceUnavailable {
            get {
                return ResourceManager.GetString("RequestLicenseChange_ServiceUnavailable", resourceCulture);
            }
        }
        
        public static string RequestName {
            get {
                return ResourceManager.GetString("RequestName", resourceCulture);
            }
        }
        
        public static string RequestNameTemplate {
            get {
                return ResourceManager.GetString("RequestNameTemplate", resourceCulture);
            }
        }
        
        public static string RequestNumber {
            get {
                return ResourceManager.GetString("RequestNumber", resourceCulture);
            }
        }
        
        public static string RequestOpened {
            get {
                return ResourceManager.GetString("RequestOpened", resourceCulture);
            }
        }
        
        public static string RequestParticipants {
            get {
                return ResourceManager.GetString("RequestParticipants", resourceCulture);
            }
        }
        
        public static string RequestProduct {
            get {
                return ResourceManager.GetString("RequestProduct", resourceCulture);
            }
        }
        
        public static string RequestResolved {
            get {
                return ResourceManager.GetString("RequestResolved", resourceCulture);
            }
        }
        
        public static string RequestSolution {
            get {
                return ResourceManager.GetString("RequestSolution", resourceCulture);
            }
        }
        
        public static string RequestSolver {
            get {
                return ResourceManager.GetString("RequestSolver", resourceCulture);
            }
        }
        
        public static string RequestsReporter {
            get {
                return ResourceManager.GetString("RequestsReporter", resourceCulture);
            }
        }
        
        public static string RequestsReporters {
            get {
                return ResourceManager.GetString("RequestsReporters", resourceCulture);
            }
        }
        
        public static string RequestTag {
            get {
                return ResourceManager.GetString("RequestTag", resourceCulture);
            }
        }
        
        public static string RequestWithoutSolver {
            get {
                return ResourceManager.GetString("RequestWithoutSolver", resourceCulture);
            }
        }
        
        public static string RequestWithoutSolverOrSolverGroup {
            get {
                return ResourceManager.GetString("RequestWithoutSolverOrSolverGroup", resourceCulture);
            }
        }
        
        public static string RequiredBy {
            get {
                return ResourceManager.GetString("RequiredBy", resourceCulture);
            }
        }
        
        public static string RequiredPermissionsApplication {
            get {
                return ResourceManager.GetString("RequiredPermissionsApplication", resourceCulture);
            }
        }
        
        public static string RequiredPermissionsDelegated {
            get {
                return ResourceManager.GetString("RequiredPermissionsDelegated", resourceCulture);
            }
        }
        
        public static string RequiredPropertiesWithoutValue {
            get {
                return ResourceManager.GetString("RequiredPropertiesWithoutValue", resourceCulture);
            }
        }
        
        public static string RequiredPropertyAlertWarning {
            get {
                return ResourceManager.GetString("RequiredPropertyAlertWarning", resourceCulture);
            }
        }
        
        public static string RequiredRelationFieldWarning {
            get {
                return ResourceManager.GetString("RequiredRelationFieldWarning", resourceCulture);
            }
        }
        
        public static string RequireRecipientConfirmation {
            get {
                return ResourceManager.GetString("RequireRecipientConfirmation", resourceCulture);
            }
        }
        
        public static string RequireSolverLicence {
            get {
                return ResourceManager.GetString("RequireSolverLicence", resourceCulture);
            }
        }
        
        public static string RequireUserAuthentication {
            get {
                return ResourceManager.GetString("RequireUserAuthentication", resourceCulture);
            }
        }
        
        public static string Reset {
            get {
                return ResourceManager.GetString("Reset", resourceCulture);
            }
        }
        
        public static string ResetStatistics {
            get {
                return ResourceManager.GetString("ResetStatistics", resourceCulture);
            }
        }
        
        public static string Resize {
            get {
                return ResourceManager.GetString("Resize", resourceCulture);
            }
        }
        
        public static string Resolution {
            get {
                return ResourceManager.GetString("Resolution", resourceCulture);
            }
        }
        
        public static string Resolve {
            get {
                return ResourceManager.GetString("Resolve", resourceCulture);
            }
        }
        
        public static string Resolved {
            get {
                return ResourceManager.GetString("Resolved", resourceCulture);
            }
        }
        
        public static string ResolvedDate {
            get {
                return ResourceManager.GetString("ResolvedDate", resourceCulture);
            }
        }
        
        public static string ResolveDeadline {
            get {
                return ResourceManager.GetString("ResolveDeadline", resourceCulture);
            }
        }
        
        public static string ResolveSelectedTickets {
            get {
                return ResourceManager.GetString("ResolveSelectedTickets", resourceCulture);
            }
        }
        
        public static string ResolveTicket {
            get {
                return ResourceManager.GetString("ResolveTicket", resourceCulture);
            }
        }
        
        public static string ResponseBodyIsEmpty {
            get {
                return ResourceManager.GetString("ResponseBodyIsEmpty", resourceCulture);
            }
        }
        
        public static string ResponsibleNodesGrid {
            get {
                return ResourceManager.GetString("ResponsibleNodesGrid", resourceCulture);
            }
        }
        
        public static string RestApiUrl {
            get {
                return ResourceManager.GetString("RestApiUrl", resourceCulture);
            }
        }
        
        public static string RestApiUrlNotFound {
            get {
                return ResourceManager.GetString("RestApiUrlNotFound", resourceCulture);
            }
        }
        
        public static string Restore {
            get {
                return ResourceManager.GetString("Restore", resourceCulture);
            }
        }
        
        public static string RestoreBackup {
            get {
                return ResourceManager.GetString("RestoreBackup", resourceCulture);
            }
        }
        
        public static string RestoreDefault {
            get {
                return ResourceManager.GetString("RestoreDefault", resourceCulture);
            }
        }
        
        public static string RestoreDefaultBackground {
            get {
                return ResourceManager.GetString("RestoreDefaultBackground", resourceCulture);
            }
        }
        
        public static string RestoreDefaultMessage {
            get {
                return ResourceManager.GetString("RestoreDefaultMessage", resourceCulture);
            }
        }
        
        public static string RestoreDefaultText {
            get {
                return ResourceManager.GetString("RestoreDefaultText", resourceCulture);
            }
        }
        
        public static string RestoreDefaultTextFont {
            get {
                return ResourceManager.GetString("RestoreDefaultTextFont", resourceCulture);
            }
        }
        
        public static string RestoreDefaultTextWarning {
            get {
                return ResourceManager.GetString("RestoreDefaultTextWarning", resourceCulture);
            }
        }
        
        public static string RestoreDetectionSettingsForAllComputers {
            get {
                return ResourceManager.GetString("RestoreDetectionSettingsForAllComputers", resourceCulture);
            }
        }
        
        public static string RestoreHidden {
            get {
                return ResourceManager.GetString("RestoreHidden", resourceCulture);
            }
        }
        
        public static string RestoreRemoved {
            get {
                return ResourceManager.GetString("RestoreRemoved", resourceCulture);
            }
        }
        
        public static string Retired {
            get {
                return ResourceManager.GetString("Retired", resourceCulture);
            }
        }
        
        public static string Returned {
            get {
                return ResourceManager.GetString("Returned", resourceCulture);
            }
        }
        
        public static string ReturnedToMainSolver {
            get {
                return ResourceManager.GetString("ReturnedToMainSolver", resourceCulture);
            }
        }
        
        public static string ReturnToMainSolver {
            get {
                return ResourceManager.GetString("ReturnToMainSolver", resourceCulture);
            }
        }
        
        public static string ReturnToMainSolverSelectedTickets {
            get {
                return ResourceManager.GetString("ReturnToMainSolverSelectedTickets", resourceCulture);
            }
        }
        
        public static string RetypePassword {
            get {
                return ResourceManager.GetString("RetypePassword", resourceCulture);
            }
        }
        
        public static string ReviewSummaryInfo {
            get {
                return ResourceManager.GetString("ReviewSummaryInfo", resourceCulture);
            }
        }
        
        public static string Rewrite {
            get {
                return ResourceManager.GetString("Rewrite", resourceCulture);
            }
        }
        
        public static string RewriteProfile {
            get {
                return ResourceManager.GetString("RewriteProfile", resourceCulture);
            }
        }
        
        public static string RewriteRequesters {
            get {
                return ResourceManager.GetString("RewriteRequesters", resourceCulture);
            }
        }
        
        public static string RewriteRights {
            get {
                return ResourceManager.GetString("RewriteRights", resourceCulture);
            }
        }
        
        public static string RewriteServiceRequesters {
            get {
                return ResourceManager.GetString("RewriteServiceRequesters", resourceCulture);
            }
        }
        
        public static string RewriteSLA {
            get {
                return ResourceManager.GetString("RewriteSLA", resourceCulture);
            }
        }
        
        public static string RibbonUnderIcon {
            get {
                return ResourceManager.GetString("RibbonUnderIcon", resourceCulture);
            }
        }
        
        public static string RightsChangeSolverGroup {
            get {
                return ResourceManager.GetString("RightsChangeSolverGroup", resourceCulture);
            }
        }
        
        public static string RiskManagementThreats {
            get {
                return ResourceManager.GetString("RiskManagementThreats", resourceCulture);
            }
        }
        
        public static string RiskManagementThreatsDescription {
            get {
                return ResourceManager.GetString("RiskManagementThreatsDescription", resourceCulture);
            }
        }
        
        public static string RiskManagementThreatsSqlQuery {
            get {
                return ResourceManager.GetString("RiskManagementThreatsSqlQuery", resourceCulture);
            }
        }
        
        public static string RiskManagementVulnerabilities {
            get {
                return ResourceManager.GetString("RiskManagementVulnerabilities", resourceCulture);
            }
        }
        
        public static string RiskManagementVulnerabilitiesDescription {
            get {
                return ResourceManager.GetString("RiskManagementVulnerabilitiesDescription", resourceCulture);
            }
        }
        
        public static string RiskManagementVulnerabilitiesSqlQuery {
            get {
                return ResourceManager.GetString("RiskManagementVulnerabilitiesSqlQuery", resourceCulture);
            }
        }
        
        public static string RoleCannotBeDeletedDueToItsSettings {
            get {
                return ResourceManager.GetString("RoleCannotBeDeletedDueToItsSettings", resourceCulture);
            }
        }
        
        public static string RoleEveryoneCannotBeDeleted {
            get {
                return ResourceManager.GetString("RoleEveryoneCannotBeDeleted", resourceCulture);
            }
        }
        
        public static string Room {
            get {
                return ResourceManager.GetString("Room", resourceCulture);
            }
        }
        
        public static string RoomFloor {
            get {
                return ResourceManager.GetString("RoomFloor", resourceCulture);
            }
        }
        
        public static string RoomKind {
            get {
                return ResourceManager.GetString("RoomKind", resourceCulture);
            }
        }
        
        public static string Rule {
            get {
                return ResourceManager.GetString("Rule", resourceCulture);
            }
        }
        
        public static string RuleCanNotBeSaved {
            get {
                return ResourceManager.GetString("RuleCanNotBeSaved", resourceCulture);
            }
        }
        
        public static string RuleForSendingWarnings {
            get {
                return ResourceManager.GetString("RuleForSendingWarnings", resourceCulture);
            }
        }
        
        public static string RuleName {
            get {
                return ResourceManager.GetString("RuleName", resourceCulture);
            }
        }
        
        public static string Rules {
            get {
                return ResourceManager.GetString("Rules", resourceCulture);
            }
        }
        
        public static string RulesForSendingWarnings {
            get {
                return ResourceManager.GetString("RulesForSendingWarnings", resourceCulture);
            }
        }
        
        public static string RuleType {
            get {
                return ResourceManager.GetString("RuleType", resourceCulture);
            }
        }
        
        public static string RunAllRules {
            get {
                return ResourceManager.GetString("RunAllRules", resourceCulture);
            }
        }
        
        public static string RunOverAnalyticalDatabase {
            get {
                return ResourceManager.GetString("RunOverAnalyticalDatabase", resourceCulture);
            }
        }
        
        public static string RunQuery {
            get {
                return ResourceManager.GetString("RunQuery", resourceCulture);
            }
        }
        
        public static string SalesRepWillContact {
            get {
                return ResourceManager.GetString("SalesRepWillContact", resourceCulture);
            }
        }
        
        public static string SalesTax {
            get {
                return ResourceManager.GetString("SalesTax", resourceCulture);
            }
        }
        
        public static string SameSolver {
            get {
                return ResourceManager.GetString("SameSolver", resourceCulture);
            }
        }
        
        public static string SameSolverGroup {
            get {
                return ResourceManager.GetString("SameSolverGroup", resourceCulture);
            }
        }
        
        public static string SameVersionExistsError {
            get {
                return ResourceManager.GetString("SameVersionExistsError", resourceCulture);
            }
        }
        
        public static string SampleCsvLicensePlate1 {
            get {
                return ResourceManager.GetString("SampleCsvLicensePlate1", resourceCulture);
            }
        }
        
        public static string SampleCsvLicensePlate2 {
            get {
                return ResourceManager.GetString("SampleCsvLicensePlate2", resourceCulture);
            }
        }
        
        public static string SampleCsvLicensePlate3 {
            get {
                return ResourceManager.GetString("SampleCsvLicensePlate3", resourceCulture);
            }
        }
        
        public static string SampleCsvManufacturer1 {
            get {
                return ResourceManager.GetString("SampleCsvManufacturer1", resourceCulture);
            }
        }
        
        public static string SampleCsvManufacturer2 {
            get {
                return ResourceManager.GetString("SampleCsvManufacturer2", resourceCulture);
            }
        }
        
        public static string SampleCsvManufacturer3 {
            get {
                return ResourceManager.GetString("SampleCsvManufacturer3", resourceCulture);
            }
        }
        
        public static string SampleCsvModel1 {
            get {
                return ResourceManager.GetString("SampleCsvModel1", resourceCulture);
            }
        }
        
        public static string SampleCsvModel2 {
            get {
                return ResourceManager.GetString("SampleCsvModel2", resourceCulture);
            }
        }
        
        public static string SampleCsvModel3 {
            get {
                return ResourceManager.GetString("SampleCsvModel3", resourceCulture);
            }
        }
        
        public static string SampleDataIncludes {
            get {
                return ResourceManager.GetString("SampleDataIncludes", resourceCulture);
            }
        }
        
        public static string Saturday {
            get {
                return ResourceManager.GetString("Saturday", resourceCulture);
            }
        }
        
        public static string SaturdayShort {
            get {
                return ResourceManager.GetString("SaturdayShort", resourceCulture);
            }
        }
        
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        public static string SaveActsErrorMessage {
            get {
                return ResourceManager.GetString("SaveActsErrorMessage", resourceCulture);
            }
        }
        
        public static string SaveAndExit {
            get {
                return ResourceManager.GetString("SaveAndExit", resourceCulture);
            }
        }
        
        public static string SaveAsImage {
            get {
                return ResourceManager.GetString("SaveAsImage", resourceCulture);
            }
        }
        
        public static string SaveDocumentInMimerex {
            get {
                return ResourceManager.GetString("SaveDocumentInMimerex", resourceCulture);
            }
        }
        
        public static string Scan {
            get {
                return ResourceManager.GetString("Scan", resourceCulture);
            }
        }
        
        public static string ScanFiles {
            get {
                return ResourceManager.GetString("ScanFiles", resourceCulture);
            }
        }
        
        public static string ScanLoaded {
            get {
                return ResourceManager.GetString("ScanLoaded", resourceCulture);
            }
        }
        
        public static string ScanProfile {
            get {
                return ResourceManager.GetString("ScanProfile", resourceCulture);
            }
        }
        
        public static string ScanRequestsWillBeCancelled {
            get {
                return ResourceManager.GetString("ScanRequestsWillBeCancelled", resourceCulture);
            }
        }
        
        public static string Schedule {
            get {
                return ResourceManager.GetString("Schedule", resourceCulture);
            }
        }
        
        public static string Scheme {
            get {
                return ResourceManager.GetString("Scheme", resourceCulture);
            }
        }
        
        public static string SchemeDoesntHaveItems {
            get {
                return ResourceManager.GetString("SchemeDoesntHaveItems", resourceCulture);
            }
        }
        
        public static string SchemeIsLocked {
            get {
                return ResourceManager.GetString("SchemeIsLocked", resourceCulture);
            }
        }
        
        public static string Scope {
            get {
                return ResourceManager.GetString("Scope", resourceCulture);
            }
        }
        
        public static string ScriptCouldntBeCompiled {
            get {
                return ResourceManager.GetString("ScriptCouldntBeCompiled", resourceCulture);
            }
        }
        
        public static string ScriptName {
            get {
                return ResourceManager.GetString("ScriptName", resourceCulture);
            }
        }
        
        public static string Scripts {
            get {
                return ResourceManager.GetString("Scripts", resourceCulture);
            }
        }
        
        public static string ScriptWithThisNameAlreadyExists {
            get {
                return ResourceManager.GetString("ScriptWithThisNameAlreadyExists", resourceCulture);
            }
        }
        
        public static string SD_TicketAttachmentsGrid_StateString {
            get {
                return ResourceManager.GetString("SD_TicketAttachmentsGrid_StateString", resourceCulture);
            }
        }
        
        public static string SDSolverLicenceExceeded {
            get {
                return ResourceManager.GetString("SDSolverLicenceExceeded", resourceCulture);
            }
        }
        
        public static string SDUserLicenceExceeded {
            get {
                return ResourceManager.GetString("SDUserLicenceExceeded", resourceCulture);
            }
        }
        
        public static string Search {
            get {
                return ResourceManager.GetString("Search", resourceCulture);
            }
        }
        
        public static string SearchArticlesRequests {
            get {
                return ResourceManager.GetString("SearchArticlesRequests", resourceCulture);
            }
        }
        
        public static string SearchCompanies {
            get {
                return ResourceManager.GetString("SearchCompanies", resourceCulture);
            }
        }
        
        public static string SearchCompaniesDots {
            get {
                return ResourceManager.GetString("SearchCompaniesDots", resourceCulture);
            }
        }
        
        public static string SearchDiary {
            get {
                return ResourceManager.GetString("SearchDiary", resourceCulture);
            }
        }
        
        public static string SearchDiaryDots {
            get {
                return ResourceManager.GetString("SearchDiaryDots", resourceCulture);
            }
        }
        
        public static string SearchDiaryGrid_DefaultState {
            get {
                return ResourceManager.GetString("SearchDiaryGrid_DefaultState", resourceCulture);
            }
        }
        
        public static string SearchDiaryResults {
            get {
                return ResourceManager.GetString("SearchDiaryResults", resourceCulture);
            }
        }
        
        public static string SearchDots {
            get {
                return ResourceManager.GetString("SearchDots", resourceCulture);
            }
        }
        
        public static string SearchForFailingInSystem {
            get {
                return ResourceManager.GetString("SearchForFailingInSystem", resourceCulture);
            }
        }
        
        public static string SearchKnowledges {
            get {
                return ResourceManager.GetString("SearchKnowledges", resourceCulture);
            }
        }
        
        public static string SearchKnowledgesDots {
            get {
                return ResourceManager.GetString("SearchKnowledgesDots", resourceCulture);
            }
        }
        
        public static string SearchNodes {
            get {
                return ResourceManager.GetString("SearchNodes", resourceCulture);
            }
        }
        
        public static string SearchNodesDots {
            get {
                return ResourceManager.GetString("SearchNodesDots", resourceCulture);
            }
        }
        
        public static string SearchOnlyInImagesNewerThan {
            get {
                return ResourceManager.GetString("SearchOnlyInImagesNewerThan", resourceCulture);
            }
        }
        
        public static string SearchOrDescribe {
            get {
                return ResourceManager.GetString("SearchOrDescribe", resourceCulture);
            }
        }
        
        public static string SearchPersons {
            get {
                return ResourceManager.GetString("SearchPersons", resourceCulture);
            }
        }
        
        public static string SearchPersonsDots {
            get {
                return ResourceManager.GetString("SearchPersonsDots", resourceCulture);
            }
        }
        
        public static string SearchRequests {
            get {
                return ResourceManager.GetString("SearchRequests", resourceCulture);
            }
        }
        
        public static string SearchRequestsDots {
            get {
                return ResourceManager.GetString("SearchRequestsDots", resourceCulture);
            }
        }
        
        public static string SearchRequestsResults {
            get {
                return ResourceManager.GetString("SearchRequestsResults", resourceCulture);
            }
        }
        
        public static string SearchTicketsGrid {
            get {
                return ResourceManager.GetString("SearchTicketsGrid", resourceCulture);
            }
        }
        
        public static string SecondAlert {
            get {
                return ResourceManager.GetString("SecondAlert", resourceCulture);
            }
        }
        
        public static string secondary {
            get {
                return ResourceManager.GetString("secondary", resourceCulture);
            }
        }
        
        public static string SecondaryProduct {
            get {
                return ResourceManager.GetString("SecondaryProduct", resourceCulture);
            }
        }
        
        public static string SecondarySolverWithPermissionToTakeNextRequest {
            get {
                return ResourceManager.GetString("SecondarySolverWithPermissionToTakeNextRequest", resourceCulture);
            }
        }
        
        public static string SecretTokenAlreadyGenerated {
            get {
                return ResourceManager.GetString("SecretTokenAlreadyGenerated", resourceCulture);
            }
        }
        
        public static string SecretTokenGenerated {
            get {
                return ResourceManager.GetString("SecretTokenGenerated", resourceCulture);
            }
        }
        
        public static string SecretTokenHasNotBeenGeneratedYet {
            get {
                return ResourceManager.GetString("SecretTokenHasNotBeenGeneratedYet", resourceCulture);
            }
        }
        
        public static string SecretTokenLastGeneratedAt {
            get {
                return ResourceManager.GetString("SecretTokenLastGeneratedAt", resourceCulture);
            }
        }
        
        public static string SecretTokenMicrosoftEntraIdProvisioning {
            get {
                return ResourceManager.GetString("SecretTokenMicrosoftEntraIdProvisioning", resourceCulture);
            }
        }
        
        public static string Section {
            get {
                return ResourceManager.GetString("Section", resourceCulture);
            }
        }
        
        public static string SectionCompleted {
            get {
                return ResourceManager.GetString("SectionCompleted", resourceCulture);
            }
        }
        
        public static string SectionDoesNotUseFeedback {
            get {
                return ResourceManager.GetString("SectionDoesNotUseFeedback", resourceCulture);
            }
        }
        
        public static string SectionEditProcess {
            get {
                return ResourceManager.GetString("SectionEditProcess", resourceCulture);
            }
        }
        
        public static string SectionImportFileTooLarge {
            get {
                return ResourceManager.GetString("SectionImportFileTooLarge", resourceCulture);
            }
        }
        
        public static string SectionLoadingMessagesGraphApiChangeNotificationHttpError {
            get {
                return ResourceManager.GetString("SectionLoadingMessagesGraphApiChangeNotificationHttpError", resourceCulture);
            }
        }
        
        public static string SectionLoadingMessagesGraphApiChangeNotificationLocalhostError {
            get {
                return ResourceManager.GetString("SectionLoadingMessagesGraphApiChangeNotificationLocalhostError", resourceCulture);
            }
        }
        
        public static string SectionLoadingMessagesGraphApiPermissionsNotGranted {
            get {
                return ResourceManager.GetString("SectionLoadingMessagesGraphApiPermissionsNotGranted", resourceCulture);
            }
        }
        
        public static string SectionNotificationTextWarning1 {
            get {
                return ResourceManager.GetString("SectionNotificationTextWarning1", resourceCulture);
            }
        }
        
        public static string SectionNotificationTextWarning2 {
            get {
                return ResourceManager.GetString("SectionNotificationTextWarning2", resourceCulture);
            }
        }
        
        public static string SectionNotificationTextWarning2Short {
            get {
                return ResourceManager.GetString("SectionNotificationTextWarning2Short", resourceCulture);
            }
        }
        
        public static string SectionOnFormLoad {
            get {
                return ResourceManager.GetString("SectionOnFormLoad", resourceCulture);
            }
        }
        
        public static string SectionRemoveAsk {
            get {
                return ResourceManager.GetString("SectionRemoveAsk", resourceCulture);
            }
        }
        
        public static string SectionsEditProcess {
            get {
                return ResourceManager.GetString("SectionsEditProcess", resourceCulture);
            }
        }
        
        public static string SectionsForOperatorByRequestorNotExist {
            get {
                return ResourceManager.GetString("SectionsForOperatorByRequestorNotExist", resourceCulture);
            }
        }
        
        public static string SectionShortcut {
            get {
                return ResourceManager.GetString("SectionShortcut", resourceCulture);
            }
        }
        
        public static string SectionShortcutTargetSection {
            get {
                return ResourceManager.GetString("SectionShortcutTargetSection", resourceCulture);
            }
        }
        
        public static string SectionShortcutTo {
            get {
                return ResourceManager.GetString("SectionShortcutTo", resourceCulture);
            }
        }
        
        public static string SectionSkipped {
            get {
                return ResourceManager.GetString("SectionSkipped", resourceCulture);
            }
        }
        
        public static string SectionSLAChange {
            get {
                return ResourceManager.GetString("SectionSLAChange", resourceCulture);
            }
        }
        
        public static string SectionTicketUserRead {
            get {
                return ResourceManager.GetString("SectionTicketUserRead", resourceCulture);
            }
        }
        
        public static string SectionWasCompleted {
            get {
                return ResourceManager.GetString("SectionWasCompleted", resourceCulture);
            }
        }
        
        public static string SectionWasSkipped {
            get {
                return ResourceManager.GetString("SectionWasSkipped", resourceCulture);
            }
        }
        
        public static string Security {
            get {
                return ResourceManager.GetString("Security", resourceCulture);
            }
        }
        
        public static string SecurityChangeLogDescription {
            get {
                return ResourceManager.GetString("SecurityChangeLogDescription", resourceCulture);
            }
        }
        
        public static string SecurityChangeLogName {
            get {
                return ResourceManager.GetString("SecurityChangeLogName", resourceCulture);
            }
        }
        
        public static string SecurityChangeLogSqlScript {
            get {
                return ResourceManager.GetString("SecurityChangeLogSqlScript", resourceCulture);
            }
        }
        
        public static string SecurityPermission {
            get {
                return ResourceManager.GetString("SecurityPermission", resourceCulture);
            }
        }
    }
}
