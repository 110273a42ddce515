namespace Mimerex.WebApp.Resources {
    public partial class Localization {
        
        public static string PrintReportTemplateInnerOnlyOneUserWarning {
            get {
                return ResourceManager.GetString("PrintReportTemplateInnerOnlyOneUserWarning", resourceCulture);
            }
        }
        
        public static string PrintReportTemplateInnerSummaryWarning {
            get {
                return ResourceManager.GetString("PrintReportTemplateInnerSummaryWarning", resourceCulture);
            }
        }
        
        public static string PrintReportTemplateLotOfObjectsWarning {
            get {
                return ResourceManager.GetString("PrintReportTemplateLotOfObjectsWarning", resourceCulture);
            }
        }
        
        public static string PrintSelectedObjects {
            get {
                return ResourceManager.GetString("PrintSelectedObjects", resourceCulture);
            }
        }
        
        public static string PrintTemplateIsReady {
            get {
                return ResourceManager.GetString("PrintTemplateIsReady", resourceCulture);
            }
        }
        
        public static string PrintTemplates {
            get {
                return ResourceManager.GetString("PrintTemplates", resourceCulture);
            }
        }
        
        public static string Priority {
            get {
                return ResourceManager.GetString("Priority", resourceCulture);
            }
        }
        
        public static string Proceed {
            get {
                return ResourceManager.GetString("Proceed", resourceCulture);
            }
        }
        
        public static string ProceedFromThisState {
            get {
                return ResourceManager.GetString("ProceedFromThisState", resourceCulture);
            }
        }
        
        public static string Process {
            get {
                return ResourceManager.GetString("Process", resourceCulture);
            }
        }
        
        public static string Processed {
            get {
                return ResourceManager.GetString("Processed", resourceCulture);
            }
        }
        
        public static string Processes {
            get {
                return ResourceManager.GetString("Processes", resourceCulture);
            }
        }
        
        public static string Processing {
            get {
                return ResourceManager.GetString("Processing", resourceCulture);
            }
        }
        
        public static string ProcessNotExist {
            get {
                return ResourceManager.GetString("ProcessNotExist", resourceCulture);
            }
        }
        
        public static string ProcessSatetChangePausingSla {
            get {
                return ResourceManager.GetString("ProcessSatetChangePausingSla", resourceCulture);
            }
        }
        
        public static string Product {
            get {
                return ResourceManager.GetString("Product", resourceCulture);
            }
        }
        
        public static string ProductCannotBeActivatedKeyExpired {
            get {
                return ResourceManager.GetString("ProductCannotBeActivatedKeyExpired", resourceCulture);
            }
        }
        
        public static string ProductCannotBeActivatedPartialyExpired {
            get {
                return ResourceManager.GetString("ProductCannotBeActivatedPartialyExpired", resourceCulture);
            }
        }
        
        public static string ProductCategory {
            get {
                return ResourceManager.GetString("ProductCategory", resourceCulture);
            }
        }
        
        public static string ProductCpe {
            get {
                return ResourceManager.GetString("ProductCpe", resourceCulture);
            }
        }
        
        public static string ProductDescription {
            get {
                return ResourceManager.GetString("ProductDescription", resourceCulture);
            }
        }
        
        public static string ProductExpired {
            get {
                return ResourceManager.GetString("ProductExpired", resourceCulture);
            }
        }
        
        public static string ProductFoundDate {
            get {
                return ResourceManager.GetString("ProductFoundDate", resourceCulture);
            }
        }
        
        public static string ProductId {
            get {
                return ResourceManager.GetString("ProductId", resourceCulture);
            }
        }
        
        public static string ProductLanguage {
            get {
                return ResourceManager.GetString("ProductLanguage", resourceCulture);
            }
        }
        
        public static string ProductName {
            get {
                return ResourceManager.GetString("ProductName", resourceCulture);
            }
        }
        
        public static string Products {
            get {
                return ResourceManager.GetString("Products", resourceCulture);
            }
        }
        
        public static string ProductStatus {
            get {
                return ResourceManager.GetString("ProductStatus", resourceCulture);
            }
        }
        
        public static string ProductStatusIsUnclassified {
            get {
                return ResourceManager.GetString("ProductStatusIsUnclassified", resourceCulture);
            }
        }
        
        public static string ProductStatusUpdated {
            get {
                return ResourceManager.GetString("ProductStatusUpdated", resourceCulture);
            }
        }
        
        public static string ProductStatusUpdatedBy {
            get {
                return ResourceManager.GetString("ProductStatusUpdatedBy", resourceCulture);
            }
        }
        
        public static string ProductType {
            get {
                return ResourceManager.GetString("ProductType", resourceCulture);
            }
        }
        
        public static string ProductUpdates {
            get {
                return ResourceManager.GetString("ProductUpdates", resourceCulture);
            }
        }
        
        public static string ProductUpdatesDescription {
            get {
                return ResourceManager.GetString("ProductUpdatesDescription", resourceCulture);
            }
        }
        
        public static string ProductUpdatesEmailNotSet {
            get {
                return ResourceManager.GetString("ProductUpdatesEmailNotSet", resourceCulture);
            }
        }
        
        public static string ProductVendor {
            get {
                return ResourceManager.GetString("ProductVendor", resourceCulture);
            }
        }
        
        public static string ProductVersion {
            get {
                return ResourceManager.GetString("ProductVersion", resourceCulture);
            }
        }
        
        public static string ProductVersionFrom {
            get {
                return ResourceManager.GetString("ProductVersionFrom", resourceCulture);
            }
        }
        
        public static string ProductVersionTo {
            get {
                return ResourceManager.GetString("ProductVersionTo", resourceCulture);
            }
        }
        
        public static string ProductWasRetired {
            get {
                return ResourceManager.GetString("ProductWasRetired", resourceCulture);
            }
        }
        
        public static string ProductWithSamePropertiesAlreadyExists {
            get {
                return ResourceManager.GetString("ProductWithSamePropertiesAlreadyExists", resourceCulture);
            }
        }
        
        public static string Profile {
            get {
                return ResourceManager.GetString("Profile", resourceCulture);
            }
        }
        
        public static string ProfileCannotBeDeleted {
            get {
                return ResourceManager.GetString("ProfileCannotBeDeleted", resourceCulture);
            }
        }
        
        public static string ProfileIsAlreadyUsedAsSubprofile {
            get {
                return ResourceManager.GetString("ProfileIsAlreadyUsedAsSubprofile", resourceCulture);
            }
        }
        
        public static string ProfileName {
            get {
                return ResourceManager.GetString("ProfileName", resourceCulture);
            }
        }
        
        public static string ProfilesCannotBeDeleted {
            get {
                return ResourceManager.GetString("ProfilesCannotBeDeleted", resourceCulture);
            }
        }
        
        public static string Prohibited {
            get {
                return ResourceManager.GetString("Prohibited", resourceCulture);
            }
        }
        
        public static string Properties {
            get {
                return ResourceManager.GetString("Properties", resourceCulture);
            }
        }
        
        public static string PropertiesCannotBeEditedOnAllSelected {
            get {
                return ResourceManager.GetString("PropertiesCannotBeEditedOnAllSelected", resourceCulture);
            }
        }
        
        public static string PropertiesCount {
            get {
                return ResourceManager.GetString("PropertiesCount", resourceCulture);
            }
        }
        
        public static string PropertiesCountOf {
            get {
                return ResourceManager.GetString("PropertiesCountOf", resourceCulture);
            }
        }
        
        public static string PropertiesNotPresentOnAllObjects {
            get {
                return ResourceManager.GetString("PropertiesNotPresentOnAllObjects", resourceCulture);
            }
        }
        
        public static string PropertiesNotPresentOnSelected {
            get {
                return ResourceManager.GetString("PropertiesNotPresentOnSelected", resourceCulture);
            }
        }
        
        public static string Property {
            get {
                return ResourceManager.GetString("Property", resourceCulture);
            }
        }
        
        public static string PropertyCantBeEditedBecauseItsDetected {
            get {
                return ResourceManager.GetString("PropertyCantBeEditedBecauseItsDetected", resourceCulture);
            }
        }
        
        public static string PropertyDefinitions {
            get {
                return ResourceManager.GetString("PropertyDefinitions", resourceCulture);
            }
        }
        
        public static string PropertyIsInherited {
            get {
                return ResourceManager.GetString("PropertyIsInherited", resourceCulture);
            }
        }
        
        public static string PropertyName {
            get {
                return ResourceManager.GetString("PropertyName", resourceCulture);
            }
        }
        
        public static string PropertyValue {
            get {
                return ResourceManager.GetString("PropertyValue", resourceCulture);
            }
        }
        
        public static string PropertyWithThisNameAlreadyExists {
            get {
                return ResourceManager.GetString("PropertyWithThisNameAlreadyExists", resourceCulture);
            }
        }
        
        public static string ProtocolCreatedButNotSent {
            get {
                return ResourceManager.GetString("ProtocolCreatedButNotSent", resourceCulture);
            }
        }
        
        public static string ProtocolWasSuccessfullySaved {
            get {
                return ResourceManager.GetString("ProtocolWasSuccessfullySaved", resourceCulture);
            }
        }
        
        public static string ProtocolWasSuccessfulySendForSigning {
            get {
                return ResourceManager.GetString("ProtocolWasSuccessfulySendForSigning", resourceCulture);
            }
        }
        
        public static string ProvideAdditionalInfo {
            get {
                return ResourceManager.GetString("ProvideAdditionalInfo", resourceCulture);
            }
        }
        
        public static string ProvideConsent {
            get {
                return ResourceManager.GetString("ProvideConsent", resourceCulture);
            }
        }
        
        public static string ProvideConsentToDisplayPresenceStatus {
            get {
                return ResourceManager.GetString("ProvideConsentToDisplayPresenceStatus", resourceCulture);
            }
        }
        
        public static string ProvideConsentToImportUsersPortraits {
            get {
                return ResourceManager.GetString("ProvideConsentToImportUsersPortraits", resourceCulture);
            }
        }
        
        public static string ProvideConsentToReceiveNotifications {
            get {
                return ResourceManager.GetString("ProvideConsentToReceiveNotifications", resourceCulture);
            }
        }
        
        public static string ProvideConsentToSyncAutoReplies {
            get {
                return ResourceManager.GetString("ProvideConsentToSyncAutoReplies", resourceCulture);
            }
        }
        
        public static string ProvideConsentToSyncCalendar {
            get {
                return ResourceManager.GetString("ProvideConsentToSyncCalendar", resourceCulture);
            }
        }
        
        public static string ProvideConsentToSyncShifts {
            get {
                return ResourceManager.GetString("ProvideConsentToSyncShifts", resourceCulture);
            }
        }
        
        public static string Published {
            get {
                return ResourceManager.GetString("Published", resourceCulture);
            }
        }
        
        public static string PublishNewsToTenantsHelp {
            get {
                return ResourceManager.GetString("PublishNewsToTenantsHelp", resourceCulture);
            }
        }
        
        public static string PublishToRequesters {
            get {
                return ResourceManager.GetString("PublishToRequesters", resourceCulture);
            }
        }
        
        public static string PublishToTenants {
            get {
                return ResourceManager.GetString("PublishToTenants", resourceCulture);
            }
        }
        
        public static string PurchaseDate {
            get {
                return ResourceManager.GetString("PurchaseDate", resourceCulture);
            }
        }
        
        public static string PurchasedCancelled {
            get {
                return ResourceManager.GetString("PurchasedCancelled", resourceCulture);
            }
        }
        
        public static string PurchaseOrder {
            get {
                return ResourceManager.GetString("PurchaseOrder", resourceCulture);
            }
        }
        
        public static string PurchaseOrderNumber {
            get {
                return ResourceManager.GetString("PurchaseOrderNumber", resourceCulture);
            }
        }
        
        public static string QRAllMissing {
            get {
                return ResourceManager.GetString("QRAllMissing", resourceCulture);
            }
        }
        
        public static string QrCode {
            get {
                return ResourceManager.GetString("QrCode", resourceCulture);
            }
        }
        
        public static string QRSomeMissing {
            get {
                return ResourceManager.GetString("QRSomeMissing", resourceCulture);
            }
        }
        
        public static string QualityIndex {
            get {
                return ResourceManager.GetString("QualityIndex", resourceCulture);
            }
        }
        
        public static string Quantity {
            get {
                return ResourceManager.GetString("Quantity", resourceCulture);
            }
        }
        
        public static string QuantityUnit {
            get {
                return ResourceManager.GetString("QuantityUnit", resourceCulture);
            }
        }
        
        public static string QueryCannotBeEnabled {
            get {
                return ResourceManager.GetString("QueryCannotBeEnabled", resourceCulture);
            }
        }
        
        public static string QueryIsNotDefined {
            get {
                return ResourceManager.GetString("QueryIsNotDefined", resourceCulture);
            }
        }
        
        public static string QueryResults {
            get {
                return ResourceManager.GetString("QueryResults", resourceCulture);
            }
        }
        
        public static string Question {
            get {
                return ResourceManager.GetString("Question", resourceCulture);
            }
        }
        
        public static string QueueInRequestsWithoutSolver {
            get {
                return ResourceManager.GetString("QueueInRequestsWithoutSolver", resourceCulture);
            }
        }
        
        public static string ReactionHours {
            get {
                return ResourceManager.GetString("ReactionHours", resourceCulture);
            }
        }
        
        public static string ReactionHours2 {
            get {
                return ResourceManager.GetString("ReactionHours2", resourceCulture);
            }
        }
        
        public static string Read {
            get {
                return ResourceManager.GetString("Read", resourceCulture);
            }
        }
        
        public static string Reader {
            get {
                return ResourceManager.GetString("Reader", resourceCulture);
            }
        }
        
        public static string Readers {
            get {
                return ResourceManager.GetString("Readers", resourceCulture);
            }
        }
        
        public static string ReadNow {
            get {
                return ResourceManager.GetString("ReadNow", resourceCulture);
            }
        }
        
        public static string ReadOnlyUnreadMessages {
            get {
                return ResourceManager.GetString("ReadOnlyUnreadMessages", resourceCulture);
            }
        }
        
        public static string ReadRight {
            get {
                return ResourceManager.GetString("ReadRight", resourceCulture);
            }
        }
        
        public static string ReallyDeleteAllItems {
            get {
                return ResourceManager.GetString("ReallyDeleteAllItems", resourceCulture);
            }
        }
        
        public static string ReallyDeleteIcon {
            get {
                return ResourceManager.GetString("ReallyDeleteIcon", resourceCulture);
            }
        }
        
        public static string ReallyRestoreBackup {
            get {
                return ResourceManager.GetString("ReallyRestoreBackup", resourceCulture);
            }
        }
        
        public static string ReallyRestoreDefault {
            get {
                return ResourceManager.GetString("ReallyRestoreDefault", resourceCulture);
            }
        }
        
        public static string ReallyWantToDeleteRelation {
            get {
                return ResourceManager.GetString("ReallyWantToDeleteRelation", resourceCulture);
            }
        }
        
        public static string ReallyWantToRemoveObjects {
            get {
                return ResourceManager.GetString("ReallyWantToRemoveObjects", resourceCulture);
            }
        }
        
        public static string ReallyWantToRemoveRelations {
            get {
                return ResourceManager.GetString("ReallyWantToRemoveRelations", resourceCulture);
            }
        }
        
        public static string RealyWantToRemoveEmailSignature {
            get {
                return ResourceManager.GetString("RealyWantToRemoveEmailSignature", resourceCulture);
            }
        }
        
        public static string Reason {
            get {
                return ResourceManager.GetString("Reason", resourceCulture);
            }
        }
        
        public static string ReasonColon {
            get {
                return ResourceManager.GetString("ReasonColon", resourceCulture);
            }
        }
        
        public static string ReasonForNotFindingTheAsset {
            get {
                return ResourceManager.GetString("ReasonForNotFindingTheAsset", resourceCulture);
            }
        }
        
        public static string Reasons {
            get {
                return ResourceManager.GetString("Reasons", resourceCulture);
            }
        }
        
        public static string RecalculationRunsDuringConfiguredHours {
            get {
                return ResourceManager.GetString("RecalculationRunsDuringConfiguredHours", resourceCulture);
            }
        }
        
        public static string Received {
            get {
                return ResourceManager.GetString("Received", resourceCulture);
            }
        }
        
        public static string Received2 {
            get {
                return ResourceManager.GetString("Received2", resourceCulture);
            }
        }
        
        public static string ReceivedMessageRules {
            get {
                return ResourceManager.GetString("ReceivedMessageRules", resourceCulture);
            }
        }
        
        public static string ReceiveNewMessage {
            get {
                return ResourceManager.GetString("ReceiveNewMessage", resourceCulture);
            }
        }
        
        public static string ReceiverConditionContains {
            get {
                return ResourceManager.GetString("ReceiverConditionContains", resourceCulture);
            }
        }
        
        public static string Receivers {
            get {
                return ResourceManager.GetString("Receivers", resourceCulture);
            }
        }
        
        public static string RecentlyDisplayedTickets {
            get {
                return ResourceManager.GetString("RecentlyDisplayedTickets", resourceCulture);
            }
        }
        
        public static string Recipient {
            get {
                return ResourceManager.GetString("Recipient", resourceCulture);
            }
        }
        
        public static string RecipientMessage {
            get {
                return ResourceManager.GetString("RecipientMessage", resourceCulture);
            }
        }
        
        public static string Recipients {
            get {
                return ResourceManager.GetString("Recipients", resourceCulture);
            }
        }
        
        public static string RecipientsCount {
            get {
                return ResourceManager.GetString("RecipientsCount", resourceCulture);
            }
        }
        
        public static string RecognitionRules {
            get {
                return ResourceManager.GetString("RecognitionRules", resourceCulture);
            }
        }
        
        public static string RecognizedBy {
            get {
                return ResourceManager.GetString("RecognizedBy", resourceCulture);
            }
        }
        
        public static string Record {
            get {
                return ResourceManager.GetString("Record", resourceCulture);
            }
        }
        
        public static string RecordDoesNotExist {
            get {
                return ResourceManager.GetString("RecordDoesNotExist", resourceCulture);
            }
        }
        
        public static string RecordKind {
            get {
                return ResourceManager.GetString("RecordKind", resourceCulture);
            }
        }
        
        public static string Records {
            get {
                return ResourceManager.GetString("Records", resourceCulture);
            }
        }
        
        public static string RecordType {
            get {
                return ResourceManager.GetString("RecordType", resourceCulture);
            }
        }
        
        public static string Red {
            get {
                return ResourceManager.GetString("Red", resourceCulture);
            }
        }
        
        public static string Refresh {
            get {
                return ResourceManager.GetString("Refresh", resourceCulture);
            }
        }
        
        public static string RefreshPage {
            get {
                return ResourceManager.GetString("RefreshPage", resourceCulture);
            }
        }
        
        public static string Register {
            get {
                return ResourceManager.GetString("Register", resourceCulture);
            }
        }
        
        public static string RegisteredUsersMembershipCannotBeRemoved {
            get {
                return ResourceManager.GetString("RegisteredUsersMembershipCannotBeRemoved", resourceCulture);
            }
        }
        
        public static string Registry {
            get {
                return ResourceManager.GetString("Registry", resourceCulture);
            }
        }
        
        public static string RegistryWillBeCleaned {
            get {
                return ResourceManager.GetString("RegistryWillBeCleaned", resourceCulture);
            }
        }
        
        public static string Reject {
            get {
                return ResourceManager.GetString("Reject", resourceCulture);
            }
        }
        
        public static string Rejected {
            get {
                return ResourceManager.GetString("Rejected", resourceCulture);
            }
        }
        
        public static string RelatedAccount {
            get {
                return ResourceManager.GetString("RelatedAccount", resourceCulture);
            }
        }
        
        public static string RelatedKnowledge {
            get {
                return ResourceManager.GetString("RelatedKnowledge", resourceCulture);
            }
        }
        
        public static string RelatedLicenses {
            get {
                return ResourceManager.GetString("RelatedLicenses", resourceCulture);
            }
        }
        
        public static string RelatedNews {
            get {
                return ResourceManager.GetString("RelatedNews", resourceCulture);
            }
        }
        
        public static string RelatedTemplates {
            get {
                return ResourceManager.GetString("RelatedTemplates", resourceCulture);
            }
        }
        
        public static string Relation {
            get {
                return ResourceManager.GetString("Relation", resourceCulture);
            }
        }
        
        public static string RelationAlreadyExists {
            get {
                return ResourceManager.GetString("RelationAlreadyExists", resourceCulture);
            }
        }
        
        public static string RelationCount {
            get {
                return ResourceManager.GetString("RelationCount", resourceCulture);
            }
        }
        
        public static string RelationMap {
            get {
                return ResourceManager.GetString("RelationMap", resourceCulture);
            }
        }
        
        public static string RelationNames {
            get {
                return ResourceManager.GetString("RelationNames", resourceCulture);
            }
        }
        
        public static string Relations {
            get {
                return ResourceManager.GetString("Relations", resourceCulture);
            }
        }
        
        public static string RelationsCopied {
            get {
                return ResourceManager.GetString("RelationsCopied", resourceCulture);
            }
        }
        
        public static string RelationsCopiedSuccessfully {
            get {
                return ResourceManager.GetString("RelationsCopiedSuccessfully", resourceCulture);
            }
        }
        
        public static string RelationsMoved {
            get {
                return ResourceManager.GetString("RelationsMoved", resourceCulture);
            }
        }
        
        public static string RelationsMovedSuccessfully {
            get {
                return ResourceManager.GetString("RelationsMovedSuccessfully", resourceCulture);
            }
        }
        
        public static string RelationsWillNotBeExported {
            get {
                return ResourceManager.GetString("RelationsWillNotBeExported", resourceCulture);
            }
        }
        
        public static string RelationType {
            get {
                return ResourceManager.GetString("RelationType", resourceCulture);
            }
        }
        
        public static string RelationTypes {
            get {
                return ResourceManager.GetString("RelationTypes", resourceCulture);
            }
        }
        
        public static string RelationTypes2 {
            get {
                return ResourceManager.GetString("RelationTypes2", resourceCulture);
            }
        }
        
        public static string Remaining {
            get {
                return ResourceManager.GetString("Remaining", resourceCulture);
            }
        }
        
        public static string RemainingItems {
            get {
                return ResourceManager.GetString("RemainingItems", resourceCulture);
            }
        }
        
        public static string Remains {
            get {
                return ResourceManager.GetString("Remains", resourceCulture);
            }
        }
        
        public static string RemindMeLater {
            get {
                return ResourceManager.GetString("RemindMeLater", resourceCulture);
            }
        }
        
        public static string Remove2 {
            get {
                return ResourceManager.GetString("Remove2", resourceCulture);
            }
        }
        
        public static string RemoveAct {
            get {
                return ResourceManager.GetString("RemoveAct", resourceCulture);
            }
        }
        
        public static string RemoveAll {
            get {
                return ResourceManager.GetString("RemoveAll", resourceCulture);
            }
        }
        
        public static string RemoveAll2 {
            get {
                return ResourceManager.GetString("RemoveAll2", resourceCulture);
            }
        }
        
        public static string RemoveAllSelectedRights {
            get {
                return ResourceManager.GetString("RemoveAllSelectedRights", resourceCulture);
            }
        }
        
        public static string RemoveAllTickets {
            get {
                return ResourceManager.GetString("RemoveAllTickets", resourceCulture);
            }
        }
        
        public static string RemoveAssignments {
            get {
                return ResourceManager.GetString("RemoveAssignments", resourceCulture);
            }
        }
        
        public static string RemoveAttachment {
            get {
                return ResourceManager.GetString("RemoveAttachment", resourceCulture);
            }
        }
        
        public static string RemoveComponent {
            get {
                return ResourceManager.GetString("RemoveComponent", resourceCulture);
            }
        }
        
        public static string Removed {
            get {
                return ResourceManager.GetString("Removed", resourceCulture);
            }
        }
        
        public static string Removed_1 {
            get {
                return ResourceManager.GetString("Removed_1", resourceCulture);
            }
        }
        
        public static string RemovedBy {
            get {
                return ResourceManager.GetString("RemovedBy", resourceCulture);
            }
        }
        
        public static string RemoveDocument {
            get {
                return ResourceManager.GetString("RemoveDocument", resourceCulture);
            }
        }
        
        public static string RemovedTicket {
            get {
                return ResourceManager.GetString("RemovedTicket", resourceCulture);
            }
        }
        
        public static string RemoveExceeded_ContactInfo {
            get {
                return ResourceManager.GetString("RemoveExceeded_ContactInfo", resourceCulture);
            }
        }
        
        public static string RemoveExceeded_LicenseLink {
            get {
                return ResourceManager.GetString("RemoveExceeded_LicenseLink", resourceCulture);
            }
        }
        
        public static string RemoveExceededComputers {
            get {
                return ResourceManager.GetString("RemoveExceededComputers", resourceCulture);
            }
        }
        
        public static string RemoveExceededObjects {
            get {
                return ResourceManager.GetString("RemoveExceededObjects", resourceCulture);
            }
        }
        
        public static string RemoveFromForm {
            get {
                return ResourceManager.GetString("RemoveFromForm", resourceCulture);
            }
        }
        
        public static string RemoveGridView {
            get {
                return ResourceManager.GetString("RemoveGridView", resourceCulture);
            }
        }
        
        public static string RemoveInstallation {
            get {
                return ResourceManager.GetString("RemoveInstallation", resourceCulture);
            }
        }
        
        public static string RemoveLicense {
            get {
                return ResourceManager.GetString("RemoveLicense", resourceCulture);
            }
        }
        
        public static string RemoveLicensesWarning {
            get {
                return ResourceManager.GetString("RemoveLicensesWarning", resourceCulture);
            }
        }
        
        public static string RemoveLink {
            get {
                return ResourceManager.GetString("RemoveLink", resourceCulture);
            }
        }
        
        public static string RemoveMembership {
            get {
                return ResourceManager.GetString("RemoveMembership", resourceCulture);
            }
        }
        
        public static string RemoveObject {
            get {
                return ResourceManager.GetString("RemoveObject", resourceCulture);
            }
        }
        
        public static string RemoveOrganization {
            get {
                return ResourceManager.GetString("RemoveOrganization", resourceCulture);
            }
        }
        
        public static string RemoveProduct {
            get {
                return ResourceManager.GetString("RemoveProduct", resourceCulture);
            }
        }
        
        public static string RemoveProperty {
            get {
                return ResourceManager.GetString("RemoveProperty", resourceCulture);
            }
        }
        
        public static string RemoveReadMessages {
            get {
                return ResourceManager.GetString("RemoveReadMessages", resourceCulture);
            }
        }
        
        public static string RemoveRelation {
            get {
                return ResourceManager.GetString("RemoveRelation", resourceCulture);
            }
        }
        
        public static string RemoveRequest {
            get {
                return ResourceManager.GetString("RemoveRequest", resourceCulture);
            }
        }
        
        public static string RemoveRequesters {
            get {
                return ResourceManager.GetString("RemoveRequesters", resourceCulture);
            }
        }
        
        public static string RemoveResponsibilityAssignmentsTitle {
            get {
                return ResourceManager.GetString("RemoveResponsibilityAssignmentsTitle", resourceCulture);
            }
        }
        
        public static string RemoveSampleData {
            get {
                return ResourceManager.GetString("RemoveSampleData", resourceCulture);
            }
        }
        
        public static string RemoveSelectedMembers {
            get {
                return ResourceManager.GetString("RemoveSelectedMembers", resourceCulture);
            }
        }
        
        public static string RemoveSla {
            get {
                return ResourceManager.GetString("RemoveSla", resourceCulture);
            }
        }
        
        public static string RemoveState {
            get {
                return ResourceManager.GetString("RemoveState", resourceCulture);
            }
        }
        
        public static string RemoveTag {
            get {
                return ResourceManager.GetString("RemoveTag", resourceCulture);
            }
        }
        
        public static string RemoveTenantsWarning {
            get {
                return ResourceManager.GetString("RemoveTenantsWarning", resourceCulture);
            }
        }
        
        public static string RemoveThisShortcut {
            get {
                return ResourceManager.GetString("RemoveThisShortcut", resourceCulture);
            }
        }
        
        public static string RemoveTicket {
            get {
                return ResourceManager.GetString("RemoveTicket", resourceCulture);
            }
        }
        
        public static string RemoveTicketRelation {
            get {
                return ResourceManager.GetString("RemoveTicketRelation", resourceCulture);
            }
        }
        
        public static string RemoveTimeOff {
            get {
                return ResourceManager.GetString("RemoveTimeOff", resourceCulture);
            }
        }
        
        public static string RemoveWork {
            get {
                return ResourceManager.GetString("RemoveWork", resourceCulture);
            }
        }
        
        public static string RemovingAttachmentRemovesLinkToDocument {
            get {
                return ResourceManager.GetString("RemovingAttachmentRemovesLinkToDocument", resourceCulture);
            }
        }
        
        public static string Rename {
            get {
                return ResourceManager.GetString("Rename", resourceCulture);
            }
        }
        
        public static string Reopen {
            get {
                return ResourceManager.GetString("Reopen", resourceCulture);
            }
        }
        
        public static string ReopenIntervalDays {
            get {
                return ResourceManager.GetString("ReopenIntervalDays", resourceCulture);
            }
        }
        
        public static string ReopenSelectedTickets {
            get {
                return ResourceManager.GetString("ReopenSelectedTickets", resourceCulture);
            }
        }
        
        public static string RepairDatabase {
            get {
                return ResourceManager.GetString("RepairDatabase", resourceCulture);
            }
        }
        
        public static string RepairDatabaseExtended {
            get {
                return ResourceManager.GetString("RepairDatabaseExtended", resourceCulture);
            }
        }
        
        public static string RepeatLastAlertAfterDays {
            get {
                return ResourceManager.GetString("RepeatLastAlertAfterDays", resourceCulture);
            }
        }
        
        public static string Repeats {
            get {
                return ResourceManager.GetString("Repeats", resourceCulture);
            }
        }
        
        public static string RepetitionExtent {
            get {
                return ResourceManager.GetString("RepetitionExtent", resourceCulture);
            }
        }
        
        public static string RepetitionMethod {
            get {
                return ResourceManager.GetString("RepetitionMethod", resourceCulture);
            }
        }
        
        public static string Replace {
            get {
                return ResourceManager.GetString("Replace", resourceCulture);
            }
        }
        
        public static string ReplacementOfEmptyTicketName {
            get {
                return ResourceManager.GetString("ReplacementOfEmptyTicketName", resourceCulture);
            }
        }
        
        public static string ReplaceObjects {
            get {
                return ResourceManager.GetString("ReplaceObjects", resourceCulture);
            }
        }
        
        public static string ReplaceSlaFor {
            get {
                return ResourceManager.GetString("ReplaceSlaFor", resourceCulture);
            }
        }
        
        public static string ReplaceVendor {
            get {
                return ResourceManager.GetString("ReplaceVendor", resourceCulture);
            }
        }
        
        public static string ReplaceVendorNote {
            get {
                return ResourceManager.GetString("ReplaceVendorNote", resourceCulture);
            }
        }
        
        public static string ReplaceWithCertifiedProduct {
            get {
                return ResourceManager.GetString("ReplaceWithCertifiedProduct", resourceCulture);
            }
        }
        
        public static string ReplaceWithVendor {
            get {
                return ResourceManager.GetString("ReplaceWithVendor", resourceCulture);
            }
        }
        
        public static string Reply {
            get {
                return ResourceManager.GetString("Reply", resourceCulture);
            }
        }
        
        public static string ReplyAll {
            get {
                return ResourceManager.GetString("ReplyAll", resourceCulture);
            }
        }
        
        public static string ReplyToRequester {
            get {
                return ResourceManager.GetString("ReplyToRequester", resourceCulture);
            }
        }
        
        public static string Reporting {
            get {
                return ResourceManager.GetString("Reporting", resourceCulture);
            }
        }
        
        public static string ReportSwScanIssue {
            get {
                return ResourceManager.GetString("ReportSwScanIssue", resourceCulture);
            }
        }
        
        public static string ReportSwScanIssueDescription {
            get {
                return ResourceManager.GetString("ReportSwScanIssueDescription", resourceCulture);
            }
        }
        
        public static string ReportSWScanIssueHeader {
            get {
                return ResourceManager.GetString("ReportSWScanIssueHeader", resourceCulture);
            }
        }
        
        public static string ReportSwScanIssueSuccess {
            get {
                return ResourceManager.GetString("ReportSwScanIssueSuccess", resourceCulture);
            }
        }
        
        public static string ReportTemplate {
            get {
                return ResourceManager.GetString("ReportTemplate", resourceCulture);
            }
        }
        
        public static string Request {
            get {
                return ResourceManager.GetString("Request", resourceCulture);
            }
        }
        
        public static string RequestCanNotBeCanceledBecauseItHasOpenSubrequests {
            get {
                return ResourceManager.GetString("RequestCanNotBeCanceledBecauseItHasOpenSubrequests", resourceCulture);
            }
        }
    }
}
