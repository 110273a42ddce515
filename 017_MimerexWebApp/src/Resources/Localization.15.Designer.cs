#pragma warning disable 1591

namespace Mimerex.WebApp.Resources {
    public partial class Localization {
        
        public static string TextIsAutomaticallyTranslated {
            get {
                return ResourceManager.GetString("TextIsAutomaticallyTranslated", resourceCulture);
            }
        }
        
        public static string ThanksWeRecievedYourTickect {
            get {
                return ResourceManager.GetString("ThanksWeRecievedYourTickect", resourceCulture);
            }
        }
        
        public static string ThankYouForYourResponse {
            get {
                return ResourceManager.GetString("ThankYouForYourResponse", resourceCulture);
            }
        }
        
        public static string Theme {
            get {
                return ResourceManager.GetString("Theme", resourceCulture);
            }
        }
        
        public static string ThereAreAssetsWithBadHealth {
            get {
                return ResourceManager.GetString("ThereAreAssetsWithBadHealth", resourceCulture);
            }
        }
        
        public static string ThereAreChangesOnTheRelatedAssets {
            get {
                return ResourceManager.GetString("ThereAreChangesOnTheRelatedAssets", resourceCulture);
            }
        }
        
        public static string ThereIsLessThanXHoursToDeadline {
            get {
                return ResourceManager.GetString("ThereIsLessThanXHoursToDeadline", resourceCulture);
            }
        }
        
        public static string TheRelationCouldNotBeCreatedBecauseItWouldCreateCyclicalRelationDot {
            get {
                return ResourceManager.GetString("TheRelationCouldNotBeCreatedBecauseItWouldCreateCyclicalRelationDot", resourceCulture);
            }
        }
        
        public static string TheRelationCouldNotBeCreatedBecauseItWouldCreateCyclicalRelationDotInfo {
            get {
                return ResourceManager.GetString("TheRelationCouldNotBeCreatedBecauseItWouldCreateCyclicalRelationDotInfo", resourceCulture);
            }
        }
        
        public static string TheRelationCouldNotBeCreatedBecauseTicketParamAlreadyHasParamTicketParamDot {
            get {
                return ResourceManager.GetString("TheRelationCouldNotBeCreatedBecauseTicketParamAlreadyHasParamTicketParamDot", resourceCulture);
            }
        }
        
        public static string TheRelationCouldNotBeCreatedBecauseTicketParamAlreadyHasParamTicketParamDotInfo {
            get {
                return ResourceManager.GetString("TheRelationCouldNotBeCreatedBecauseTicketParamAlreadyHasParamTicketParamDotInfo", resourceCulture);
            }
        }
        
        public static string ThereWereSimilarIncidentsInTheLastHours {
            get {
                return ResourceManager.GetString("ThereWereSimilarIncidentsInTheLastHours", resourceCulture);
            }
        }
        
        public static string TheseEntries {
            get {
                return ResourceManager.GetString("TheseEntries", resourceCulture);
            }
        }
        
        public static string ThirdAlert {
            get {
                return ResourceManager.GetString("ThirdAlert", resourceCulture);
            }
        }
        
        public static string ThisAssetAwaitsYourConfirmation {
            get {
                return ResourceManager.GetString("ThisAssetAwaitsYourConfirmation", resourceCulture);
            }
        }
        
        public static string ThisDocument {
            get {
                return ResourceManager.GetString("ThisDocument", resourceCulture);
            }
        }
        
        public static string ThisEntry {
            get {
                return ResourceManager.GetString("ThisEntry", resourceCulture);
            }
        }
        
        public static string ThisIsBasicSettingsForAllSections {
            get {
                return ResourceManager.GetString("ThisIsBasicSettingsForAllSections", resourceCulture);
            }
        }
        
        public static string ThisItemHasNoContent {
            get {
                return ResourceManager.GetString("ThisItemHasNoContent", resourceCulture);
            }
        }
        
        public static string ThisLicense {
            get {
                return ResourceManager.GetString("ThisLicense", resourceCulture);
            }
        }
        
        public static string ThisMessageReferences {
            get {
                return ResourceManager.GetString("ThisMessageReferences", resourceCulture);
            }
        }
        
        public static string ThisObject {
            get {
                return ResourceManager.GetString("ThisObject", resourceCulture);
            }
        }
        
        public static string ThisPeriodicAlertIsForbid {
            get {
                return ResourceManager.GetString("ThisPeriodicAlertIsForbid", resourceCulture);
            }
        }
        
        public static string ThisProduct {
            get {
                return ResourceManager.GetString("ThisProduct", resourceCulture);
            }
        }
        
        public static string ThisProperty {
            get {
                return ResourceManager.GetString("ThisProperty", resourceCulture);
            }
        }
        
        public static string ThisRelationAlreadyExistsDot {
            get {
                return ResourceManager.GetString("ThisRelationAlreadyExistsDot", resourceCulture);
            }
        }
        
        public static string ThisRequest {
            get {
                return ResourceManager.GetString("ThisRequest", resourceCulture);
            }
        }
        
        public static string ThisSection {
            get {
                return ResourceManager.GetString("ThisSection", resourceCulture);
            }
        }
        
        public static string ThisSectionKnowledges {
            get {
                return ResourceManager.GetString("ThisSectionKnowledges", resourceCulture);
            }
        }
        
        public static string ThisSectionNews {
            get {
                return ResourceManager.GetString("ThisSectionNews", resourceCulture);
            }
        }
        
        public static string ThisStepRequires {
            get {
                return ResourceManager.GetString("ThisStepRequires", resourceCulture);
            }
        }
        
        public static string ThisTemplate {
            get {
                return ResourceManager.GetString("ThisTemplate", resourceCulture);
            }
        }
        
        public static string ThisTicketIsCategorizedCorrectly {
            get {
                return ResourceManager.GetString("ThisTicketIsCategorizedCorrectly", resourceCulture);
            }
        }
        
        public static string ThisViewIsSharedDeleteNotice {
            get {
                return ResourceManager.GetString("ThisViewIsSharedDeleteNotice", resourceCulture);
            }
        }
        
        public static string ThisViewIsSharedEditNotice {
            get {
                return ResourceManager.GetString("ThisViewIsSharedEditNotice", resourceCulture);
            }
        }
        
        public static string ThisWebhookIsDisabled {
            get {
                return ResourceManager.GetString("ThisWebhookIsDisabled", resourceCulture);
            }
        }
        
        public static string ThisWeek {
            get {
                return ResourceManager.GetString("ThisWeek", resourceCulture);
            }
        }
        
        public static string Thursday {
            get {
                return ResourceManager.GetString("Thursday", resourceCulture);
            }
        }
        
        public static string ThursdayShort {
            get {
                return ResourceManager.GetString("ThursdayShort", resourceCulture);
            }
        }
        
        public static string Ticket_TicketRelationsGrid {
            get {
                return ResourceManager.GetString("Ticket_TicketRelationsGrid", resourceCulture);
            }
        }
        
        public static string TicketAlreadyInService {
            get {
                return ResourceManager.GetString("TicketAlreadyInService", resourceCulture);
            }
        }
        
        public static string TicketApprovals_StateString {
            get {
                return ResourceManager.GetString("TicketApprovals_StateString", resourceCulture);
            }
        }
        
        public static string TicketCannotChangeStatusWithoutNecassaryComments {
            get {
                return ResourceManager.GetString("TicketCannotChangeStatusWithoutNecassaryComments", resourceCulture);
            }
        }
        
        public static string TicketColumn {
            get {
                return ResourceManager.GetString("TicketColumn", resourceCulture);
            }
        }
        
        public static string TicketColumns {
            get {
                return ResourceManager.GetString("TicketColumns", resourceCulture);
            }
        }
        
        public static string TicketCreatedByAgent {
            get {
                return ResourceManager.GetString("TicketCreatedByAgent", resourceCulture);
            }
        }
        
        public static string TicketCreation {
            get {
                return ResourceManager.GetString("TicketCreation", resourceCulture);
            }
        }
        
        public static string TicketDeadlineChanged {
            get {
                return ResourceManager.GetString("TicketDeadlineChanged", resourceCulture);
            }
        }
        
        public static string TicketDoesntExistsText {
            get {
                return ResourceManager.GetString("TicketDoesntExistsText", resourceCulture);
            }
        }
        
        public static string TicketFromMailCreationWarning {
            get {
                return ResourceManager.GetString("TicketFromMailCreationWarning", resourceCulture);
            }
        }
        
        public static string TicketHasItsOwnWorkflow {
            get {
                return ResourceManager.GetString("TicketHasItsOwnWorkflow", resourceCulture);
            }
        }
        
        public static string TicketHasNotFilledRequiredFieldsForSelectedState {
            get {
                return ResourceManager.GetString("TicketHasNotFilledRequiredFieldsForSelectedState", resourceCulture);
            }
        }
        
        public static string TicketHasNotSetTimeToSolve {
            get {
                return ResourceManager.GetString("TicketHasNotSetTimeToSolve", resourceCulture);
            }
        }
        
        public static string TicketIsNotAwaitingYourDecision {
            get {
                return ResourceManager.GetString("TicketIsNotAwaitingYourDecision", resourceCulture);
            }
        }
        
        public static string TicketMovedToThisSection {
            get {
                return ResourceManager.GetString("TicketMovedToThisSection", resourceCulture);
            }
        }
        
        public static string TicketNameTemplate {
            get {
                return ResourceManager.GetString("TicketNameTemplate", resourceCulture);
            }
        }
        
        public static string TicketObjects_StateString {
            get {
                return ResourceManager.GetString("TicketObjects_StateString", resourceCulture);
            }
        }
        
        public static string TicketPersonOrRequestParticipant {
            get {
                return ResourceManager.GetString("TicketPersonOrRequestParticipant", resourceCulture);
            }
        }
        
        public static string TicketReopenDays {
            get {
                return ResourceManager.GetString("TicketReopenDays", resourceCulture);
            }
        }
        
        public static string TicketReopened {
            get {
                return ResourceManager.GetString("TicketReopened", resourceCulture);
            }
        }
        
        public static string TicketResolved {
            get {
                return ResourceManager.GetString("TicketResolved", resourceCulture);
            }
        }
        
        public static string TicketResolveDenied {
            get {
                return ResourceManager.GetString("TicketResolveDenied", resourceCulture);
            }
        }
        
        public static string TicketReturnedToMainSolvers {
            get {
                return ResourceManager.GetString("TicketReturnedToMainSolvers", resourceCulture);
            }
        }
        
        public static string Tickets {
            get {
                return ResourceManager.GetString("Tickets", resourceCulture);
            }
        }
        
        public static string Tickets_RequesterTicketsGrid {
            get {
                return ResourceManager.GetString("Tickets_RequesterTicketsGrid", resourceCulture);
            }
        }
        
        public static string TicketsDiaries {
            get {
                return ResourceManager.GetString("TicketsDiaries", resourceCulture);
            }
        }
        
        public static string TicketsEditErrorMessage {
            get {
                return ResourceManager.GetString("TicketsEditErrorMessage", resourceCulture);
            }
        }
        
        public static string TicketsRelatedToNode_DefaultProfile {
            get {
                return ResourceManager.GetString("TicketsRelatedToNode_DefaultProfile", resourceCulture);
            }
        }
        
        public static string TicketsSmall {
            get {
                return ResourceManager.GetString("TicketsSmall", resourceCulture);
            }
        }
        
        public static string TicketStartingActKind {
            get {
                return ResourceManager.GetString("TicketStartingActKind", resourceCulture);
            }
        }
        
        public static string TicketStateChangedDuringAction {
            get {
                return ResourceManager.GetString("TicketStateChangedDuringAction", resourceCulture);
            }
        }
        
        public static string TicketStateChangedDuringResolve {
            get {
                return ResourceManager.GetString("TicketStateChangedDuringResolve", resourceCulture);
            }
        }
        
        public static string TicketStateChangedLabel {
            get {
                return ResourceManager.GetString("TicketStateChangedLabel", resourceCulture);
            }
        }
        
        public static string TicketStateChangedNotice {
            get {
                return ResourceManager.GetString("TicketStateChangedNotice", resourceCulture);
            }
        }
        
        public static string TicketsTemplate {
            get {
                return ResourceManager.GetString("TicketsTemplate", resourceCulture);
            }
        }
        
        public static string TicketsTooltip {
            get {
                return ResourceManager.GetString("TicketsTooltip", resourceCulture);
            }
        }
        
        public static string TicketsTotal {
            get {
                return ResourceManager.GetString("TicketsTotal", resourceCulture);
            }
        }
        
        public static string TicketsWasntPassedToSolver {
            get {
                return ResourceManager.GetString("TicketsWasntPassedToSolver", resourceCulture);
            }
        }
        
        public static string TicketsWasntReturnedToMainSolver {
            get {
                return ResourceManager.GetString("TicketsWasntReturnedToMainSolver", resourceCulture);
            }
        }
        
        public static string TicketsWereMerged {
            get {
                return ResourceManager.GetString("TicketsWereMerged", resourceCulture);
            }
        }
        
        public static string TicketTagPrefix {
            get {
                return ResourceManager.GetString("TicketTagPrefix", resourceCulture);
            }
        }
        
        public static string TicketTagSuffix {
            get {
                return ResourceManager.GetString("TicketTagSuffix", resourceCulture);
            }
        }
        
        public static string TicketTemplateDescription {
            get {
                return ResourceManager.GetString("TicketTemplateDescription", resourceCulture);
            }
        }
        
        public static string TicketTemplateName {
            get {
                return ResourceManager.GetString("TicketTemplateName", resourceCulture);
            }
        }
        
        public static string TicketTemplateRemoved {
            get {
                return ResourceManager.GetString("TicketTemplateRemoved", resourceCulture);
            }
        }
        
        public static string TicketTemplates {
            get {
                return ResourceManager.GetString("TicketTemplates", resourceCulture);
            }
        }
        
        public static string TicketTemplates_DefaultState {
            get {
                return ResourceManager.GetString("TicketTemplates_DefaultState", resourceCulture);
            }
        }
        
        public static string TicketTemplatesGrid {
            get {
                return ResourceManager.GetString("TicketTemplatesGrid", resourceCulture);
            }
        }
        
        public static string TicketTemplateWillOverrideFields {
            get {
                return ResourceManager.GetString("TicketTemplateWillOverrideFields", resourceCulture);
            }
        }
        
        public static string TicketWasPermanentlyDeleted {
            get {
                return ResourceManager.GetString("TicketWasPermanentlyDeleted", resourceCulture);
            }
        }
        
        public static string TileColor {
            get {
                return ResourceManager.GetString("TileColor", resourceCulture);
            }
        }
        
        public static string Tiles {
            get {
                return ResourceManager.GetString("Tiles", resourceCulture);
            }
        }
        
        public static string TileType {
            get {
                return ResourceManager.GetString("TileType", resourceCulture);
            }
        }
        
        public static string Time {
            get {
                return ResourceManager.GetString("Time", resourceCulture);
            }
        }
        
        public static string TimeForReopenByUserTo {
            get {
                return ResourceManager.GetString("TimeForReopenByUserTo", resourceCulture);
            }
        }
        
        public static string TimeOff {
            get {
                return ResourceManager.GetString("TimeOff", resourceCulture);
            }
        }
        
        public static string TimeZone {
            get {
                return ResourceManager.GetString("TimeZone", resourceCulture);
            }
        }
        
        public static string TimeZone2 {
            get {
                return ResourceManager.GetString("TimeZone2", resourceCulture);
            }
        }
        
        public static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }
        
        public static string TitleExists {
            get {
                return ResourceManager.GetString("TitleExists", resourceCulture);
            }
        }
        
        public static string To {
            get {
                return ResourceManager.GetString("To", resourceCulture);
            }
        }
        
        public static string To2 {
            get {
                return ResourceManager.GetString("To2", resourceCulture);
            }
        }
        
        public static string ToAdd {
            get {
                return ResourceManager.GetString("ToAdd", resourceCulture);
            }
        }
        
        public static string ToAllStates {
            get {
                return ResourceManager.GetString("ToAllStates", resourceCulture);
            }
        }
        
        public static string ToAllUsers {
            get {
                return ResourceManager.GetString("ToAllUsers", resourceCulture);
            }
        }
        
        public static string ToApprove {
            get {
                return ResourceManager.GetString("ToApprove", resourceCulture);
            }
        }
        
        public static string ToColon {
            get {
                return ResourceManager.GetString("ToColon", resourceCulture);
            }
        }
        
        public static string ToDate2 {
            get {
                return ResourceManager.GetString("ToDate2", resourceCulture);
            }
        }
        
        public static string Today {
            get {
                return ResourceManager.GetString("Today", resourceCulture);
            }
        }
        
        public static string TodayWorkTime {
            get {
                return ResourceManager.GetString("TodayWorkTime", resourceCulture);
            }
        }
        
        public static string ToDo {
            get {
                return ResourceManager.GetString("ToDo", resourceCulture);
            }
        }
        
        public static string ToggleViews {
            get {
                return ResourceManager.GetString("ToggleViews", resourceCulture);
            }
        }
        
        public static string ToggleWorkFailed {
            get {
                return ResourceManager.GetString("ToggleWorkFailed", resourceCulture);
            }
        }
        
        public static string TokenCannotBeDisplayedAgainAfterLeavingPage {
            get {
                return ResourceManager.GetString("TokenCannotBeDisplayedAgainAfterLeavingPage", resourceCulture);
            }
        }
        
        public static string Tomorrow {
            get {
                return ResourceManager.GetString("Tomorrow", resourceCulture);
            }
        }
        
        public static string TooManyRecordsToShowPreview {
            get {
                return ResourceManager.GetString("TooManyRecordsToShowPreview", resourceCulture);
            }
        }
        
        public static string Topic {
            get {
                return ResourceManager.GetString("Topic", resourceCulture);
            }
        }
        
        public static string TopManager {
            get {
                return ResourceManager.GetString("TopManager", resourceCulture);
            }
        }
        
        public static string TopService {
            get {
                return ResourceManager.GetString("TopService", resourceCulture);
            }
        }
        
        public static string ToSelectedStates {
            get {
                return ResourceManager.GetString("ToSelectedStates", resourceCulture);
            }
        }
        
        public static string ToSolve {
            get {
                return ResourceManager.GetString("ToSolve", resourceCulture);
            }
        }
        
        public static string ToStatesAfterApprovalHelp {
            get {
                return ResourceManager.GetString("ToStatesAfterApprovalHelp", resourceCulture);
            }
        }
        
        public static string ToStatesByApprovalResult {
            get {
                return ResourceManager.GetString("ToStatesByApprovalResult", resourceCulture);
            }
        }
        
        public static string TotalCost {
            get {
                return ResourceManager.GetString("TotalCost", resourceCulture);
            }
        }
        
        public static string TotalCount {
            get {
                return ResourceManager.GetString("TotalCount", resourceCulture);
            }
        }
        
        public static string TotalEmbeddingCount {
            get {
                return ResourceManager.GetString("TotalEmbeddingCount", resourceCulture);
            }
        }
        
        public static string TotalLicensesPerCore {
            get {
                return ResourceManager.GetString("TotalLicensesPerCore", resourceCulture);
            }
        }
        
        public static string TotalLicensesPerDevice {
            get {
                return ResourceManager.GetString("TotalLicensesPerDevice", resourceCulture);
            }
        }
        
        public static string TotalLicensesPerUser {
            get {
                return ResourceManager.GetString("TotalLicensesPerUser", resourceCulture);
            }
        }
        
        public static string TotalNumberOfOrderedEquipment {
            get {
                return ResourceManager.GetString("TotalNumberOfOrderedEquipment", resourceCulture);
            }
        }
        
        public static string TotalPrice {
            get {
                return ResourceManager.GetString("TotalPrice", resourceCulture);
            }
        }
        
        public static string TransferDate {
            get {
                return ResourceManager.GetString("TransferDate", resourceCulture);
            }
        }
        
        public static string TransferProtocol {
            get {
                return ResourceManager.GetString("TransferProtocol", resourceCulture);
            }
        }
        
        public static string TransferProtocolCouldntBeenGeneratedBecauseItIsNotSigned {
            get {
                return ResourceManager.GetString("TransferProtocolCouldntBeenGeneratedBecauseItIsNotSigned", resourceCulture);
            }
        }
        
        public static string TransferProtocolSign1 {
            get {
                return ResourceManager.GetString("TransferProtocolSign1", resourceCulture);
            }
        }
        
        public static string TransferProtocolSign2 {
            get {
                return ResourceManager.GetString("TransferProtocolSign2", resourceCulture);
            }
        }
        
        public static string TransferProtocolSignMulti {
            get {
                return ResourceManager.GetString("TransferProtocolSignMulti", resourceCulture);
            }
        }
        
        public static string TransitToAllStates {
            get {
                return ResourceManager.GetString("TransitToAllStates", resourceCulture);
            }
        }
        
        public static string Translate {
            get {
                return ResourceManager.GetString("Translate", resourceCulture);
            }
        }
        
        public static string Translating {
            get {
                return ResourceManager.GetString("Translating", resourceCulture);
            }
        }
        
        public static string TranslationSettingError {
            get {
                return ResourceManager.GetString("TranslationSettingError", resourceCulture);
            }
        }
        
        public static string Travel {
            get {
                return ResourceManager.GetString("Travel", resourceCulture);
            }
        }
        
        public static string TravelColon {
            get {
                return ResourceManager.GetString("TravelColon", resourceCulture);
            }
        }
        
        public static string TravelHours {
            get {
                return ResourceManager.GetString("TravelHours", resourceCulture);
            }
        }
        
        public static string TravelKm {
            get {
                return ResourceManager.GetString("TravelKm", resourceCulture);
            }
        }
        
        public static string TravelTime {
            get {
                return ResourceManager.GetString("TravelTime", resourceCulture);
            }
        }
        
        public static string TravelTimeColon {
            get {
                return ResourceManager.GetString("TravelTimeColon", resourceCulture);
            }
        }
        
        public static string Tree {
            get {
                return ResourceManager.GetString("Tree", resourceCulture);
            }
        }
        
        public static string TreeRoot {
            get {
                return ResourceManager.GetString("TreeRoot", resourceCulture);
            }
        }
        
        public static string TryAgain {
            get {
                return ResourceManager.GetString("TryAgain", resourceCulture);
            }
        }
        
        public static string TryUsingAnotherKeyWords {
            get {
                return ResourceManager.GetString("TryUsingAnotherKeyWords", resourceCulture);
            }
        }
        
        public static string Tuesday {
            get {
                return ResourceManager.GetString("Tuesday", resourceCulture);
            }
        }
        
        public static string TuesdayShort {
            get {
                return ResourceManager.GetString("TuesdayShort", resourceCulture);
            }
        }
        
        public static string TurnOff {
            get {
                return ResourceManager.GetString("TurnOff", resourceCulture);
            }
        }
        
        public static string TurnOffInsiderPreview {
            get {
                return ResourceManager.GetString("TurnOffInsiderPreview", resourceCulture);
            }
        }
        
        public static string TurnOnAnonymization {
            get {
                return ResourceManager.GetString("TurnOnAnonymization", resourceCulture);
            }
        }
        
        public static string TurnOnInsiderPreview {
            get {
                return ResourceManager.GetString("TurnOnInsiderPreview", resourceCulture);
            }
        }
        
        public static string TurnOnNonprovisionedUsersAnonymization {
            get {
                return ResourceManager.GetString("TurnOnNonprovisionedUsersAnonymization", resourceCulture);
            }
        }
        
        public static string TurnOnNonprovisionedUsersAnonymizationText {
            get {
                return ResourceManager.GetString("TurnOnNonprovisionedUsersAnonymizationText", resourceCulture);
            }
        }
        
        public static string TurnOnOffIP {
            get {
                return ResourceManager.GetString("TurnOnOffIP", resourceCulture);
            }
        }
        
        public static string TweakMimerexWithAdvancedSystemSettings {
            get {
                return ResourceManager.GetString("TweakMimerexWithAdvancedSystemSettings", resourceCulture);
            }
        }
        
        public static string Type {
            get {
                return ResourceManager.GetString("Type", resourceCulture);
            }
        }
        
        public static string TypeBrackets {
            get {
                return ResourceManager.GetString("TypeBrackets", resourceCulture);
            }
        }
        
        public static string TypeFieldName {
            get {
                return ResourceManager.GetString("TypeFieldName", resourceCulture);
            }
        }
        
        public static string UnableToConnectOpenAI {
            get {
                return ResourceManager.GetString("UnableToConnectOpenAI", resourceCulture);
            }
        }
        
        public static string Unassign {
            get {
                return ResourceManager.GetString("Unassign", resourceCulture);
            }
        }
        
        public static string Unassigned {
            get {
                return ResourceManager.GetString("Unassigned", resourceCulture);
            }
        }
        
        public static string UnassignLicense {
            get {
                return ResourceManager.GetString("UnassignLicense", resourceCulture);
            }
        }
        
        public static string Unauthorized {
            get {
                return ResourceManager.GetString("Unauthorized", resourceCulture);
            }
        }
        
        public static string Unavailable {
            get {
                return ResourceManager.GetString("Unavailable", resourceCulture);
            }
        }
        
        public static string Unclassified {
            get {
                return ResourceManager.GetString("Unclassified", resourceCulture);
            }
        }
        
        public static string UnexpectedSolverChangeFirst {
            get {
                return ResourceManager.GetString("UnexpectedSolverChangeFirst", resourceCulture);
            }
        }
        
        public static string UnexpectedSolverChangeSecond {
            get {
                return ResourceManager.GetString("UnexpectedSolverChangeSecond", resourceCulture);
            }
        }
        
        public static string UnfiledArticles {
            get {
                return ResourceManager.GetString("UnfiledArticles", resourceCulture);
            }
        }
        
        public static string UnfoldAll {
            get {
                return ResourceManager.GetString("UnfoldAll", resourceCulture);
            }
        }
        
        public static string Unique {
            get {
                return ResourceManager.GetString("Unique", resourceCulture);
            }
        }
        
        public static string UniqueId {
            get {
                return ResourceManager.GetString("UniqueId", resourceCulture);
            }
        }
        
        public static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }
        
        public static string UnknownDashStateName {
            get {
                return ResourceManager.GetString("UnknownDashStateName", resourceCulture);
            }
        }
        
        public static string UnknownLicense {
            get {
                return ResourceManager.GetString("UnknownLicense", resourceCulture);
            }
        }
        
        public static string UnknownWaitingForRequester {
            get {
                return ResourceManager.GetString("UnknownWaitingForRequester", resourceCulture);
            }
        }
        
        public static string Unlimited {
            get {
                return ResourceManager.GetString("Unlimited", resourceCulture);
            }
        }
        
        public static string Unlimited2 {
            get {
                return ResourceManager.GetString("Unlimited2", resourceCulture);
            }
        }
        
        public static string UnlimitedFloating {
            get {
                return ResourceManager.GetString("UnlimitedFloating", resourceCulture);
            }
        }
        
        public static string UnlimitedVolumeLicense {
            get {
                return ResourceManager.GetString("UnlimitedVolumeLicense", resourceCulture);
            }
        }
        
        public static string UnmarkAs {
            get {
                return ResourceManager.GetString("UnmarkAs", resourceCulture);
            }
        }
        
        public static string UnmarkThisAct {
            get {
                return ResourceManager.GetString("UnmarkThisAct", resourceCulture);
            }
        }
        
        public static string UnpaidTimeOff {
            get {
                return ResourceManager.GetString("UnpaidTimeOff", resourceCulture);
            }
        }
        
        public static string UnpinView {
            get {
                return ResourceManager.GetString("UnpinView", resourceCulture);
            }
        }
        
        public static string UnreadMessages {
            get {
                return ResourceManager.GetString("UnreadMessages", resourceCulture);
            }
        }
        
        public static string UnregisteredUser {
            get {
                return ResourceManager.GetString("UnregisteredUser", resourceCulture);
            }
        }
        
        public static string Unspecified {
            get {
                return ResourceManager.GetString("Unspecified", resourceCulture);
            }
        }
        
        public static string Up {
            get {
                return ResourceManager.GetString("Up", resourceCulture);
            }
        }
        
        public static string Update {
            get {
                return ResourceManager.GetString("Update", resourceCulture);
            }
        }
        
        public static string UpdateInProgress {
            get {
                return ResourceManager.GetString("UpdateInProgress", resourceCulture);
            }
        }
        
        public static string UpdateReportViews {
            get {
                return ResourceManager.GetString("UpdateReportViews", resourceCulture);
            }
        }
        
        public static string UpdateReportViewsCompleted {
            get {
                return ResourceManager.GetString("UpdateReportViewsCompleted", resourceCulture);
            }
        }
        
        public static string UpdateReportViewsExtended {
            get {
                return ResourceManager.GetString("UpdateReportViewsExtended", resourceCulture);
            }
        }
        
        public static string UpgradeTo {
            get {
                return ResourceManager.GetString("UpgradeTo", resourceCulture);
            }
        }
        
        public static string Upload {
            get {
                return ResourceManager.GetString("Upload", resourceCulture);
            }
        }
        
        public static string UploadAllRequiredFiles {
            get {
                return ResourceManager.GetString("UploadAllRequiredFiles", resourceCulture);
            }
        }
        
        public static string UploadAttachment {
            get {
                return ResourceManager.GetString("UploadAttachment", resourceCulture);
            }
        }
        
        public static string UploadFailedTryAgain {
            get {
                return ResourceManager.GetString("UploadFailedTryAgain", resourceCulture);
            }
        }
        
        public static string UploadIcon {
            get {
                return ResourceManager.GetString("UploadIcon", resourceCulture);
            }
        }
        
        public static string UploadTemplate {
            get {
                return ResourceManager.GetString("UploadTemplate", resourceCulture);
            }
        }
        
        public static string UpperNavigationPane {
            get {
                return ResourceManager.GetString("UpperNavigationPane", resourceCulture);
            }
        }
        
        public static string Urgency {
            get {
                return ResourceManager.GetString("Urgency", resourceCulture);
            }
        }
        
        public static string UrgentEmail {
            get {
                return ResourceManager.GetString("UrgentEmail", resourceCulture);
            }
        }
        
        public static string Url {
            get {
                return ResourceManager.GetString("Url", resourceCulture);
            }
        }
        
        public static string UrlOfCustomForm {
            get {
                return ResourceManager.GetString("UrlOfCustomForm", resourceCulture);
            }
        }
        
        public static string UrlTicket {
            get {
                return ResourceManager.GetString("UrlTicket", resourceCulture);
            }
        }
        
        public static string Usage {
            get {
                return ResourceManager.GetString("Usage", resourceCulture);
            }
        }
        
        public static string UsageOfAnalyticsDb {
            get {
                return ResourceManager.GetString("UsageOfAnalyticsDb", resourceCulture);
            }
        }
        
        public static string UsageOfRestApiAllowedOnlyWithEApi {
            get {
                return ResourceManager.GetString("UsageOfRestApiAllowedOnlyWithEApi", resourceCulture);
            }
        }
        
        public static string Use {
            get {
                return ResourceManager.GetString("Use", resourceCulture);
            }
        }
        
        public static string UseAnalysisDatabase {
            get {
                return ResourceManager.GetString("UseAnalysisDatabase", resourceCulture);
            }
        }
        
        public static string UseColumnValues {
            get {
                return ResourceManager.GetString("UseColumnValues", resourceCulture);
            }
        }
        
        public static string UseCustomMessageTemplate {
            get {
                return ResourceManager.GetString("UseCustomMessageTemplate", resourceCulture);
            }
        }
        
        public static string UseDefaultMessageTemplate {
            get {
                return ResourceManager.GetString("UseDefaultMessageTemplate", resourceCulture);
            }
        }
        
        public static string UsedInName {
            get {
                return ResourceManager.GetString("UsedInName", resourceCulture);
            }
        }
        
        public static string UsedInObjectName {
            get {
                return ResourceManager.GetString("UsedInObjectName", resourceCulture);
            }
        }
        
        public static string UsedInProcesses {
            get {
                return ResourceManager.GetString("UsedInProcesses", resourceCulture);
            }
        }
        
        public static string UsedInProcessesStates {
            get {
                return ResourceManager.GetString("UsedInProcessesStates", resourceCulture);
            }
        }
        
        public static string UseExistingAssetLabel {
            get {
                return ResourceManager.GetString("UseExistingAssetLabel", resourceCulture);
            }
        }
        
        public static string UseFeedback {
            get {
                return ResourceManager.GetString("UseFeedback", resourceCulture);
            }
        }
        
        public static string UseFeedbackColumn {
            get {
                return ResourceManager.GetString("UseFeedbackColumn", resourceCulture);
            }
        }
        
        public static string UseKeyAnyway {
            get {
                return ResourceManager.GetString("UseKeyAnyway", resourceCulture);
            }
        }
        
        public static string UseListOfAnotherProperty {
            get {
                return ResourceManager.GetString("UseListOfAnotherProperty", resourceCulture);
            }
        }
        
        public static string UseMsGraphApiChangeNotifications {
            get {
                return ResourceManager.GetString("UseMsGraphApiChangeNotifications", resourceCulture);
            }
        }
    }
}
#pragma warning restore 1591
