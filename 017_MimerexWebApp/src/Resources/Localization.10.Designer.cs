namespace Mimerex.WebApp.Resources {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Localization {
        
        /// <summary>
        ///   Looks up a localized string similar to SQL scipt for object log.
        /// </summary>
        public static string ObjectLogSqlScript {
            get {
                return ResourceManager.GetString("ObjectLogSqlScript", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object.
        /// </summary>
        public static string ObjectName {
            get {
                return ResourceManager.GetString("ObjectName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Objects {0}.
        /// </summary>
        public static string ObjectNameTemplate {
            get {
                return ResourceManager.GetString("ObjectNameTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Organizational structure.
        /// </summary>
        public static string ObjectOrganizationalStructure {
            get {
                return ResourceManager.GetString("ObjectOrganizationalStructure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Property.
        /// </summary>
        public static string ObjectProperty {
            get {
                return ResourceManager.GetString("ObjectProperty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Relation.
        /// </summary>
        public static string ObjectRelation {
            get {
                return ResourceManager.GetString("ObjectRelation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt;br /&gt;Some relations may already exist.
        /// </summary>
        public static string ObjectRelationMayAlreadyExistsWithDifferentSettings {
            get {
                return ResourceManager.GetString("ObjectRelationMayAlreadyExistsWithDifferentSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No relations were created..
        /// </summary>
        public static string ObjectRelationsWereNotCreated {
            get {
                return ResourceManager.GetString("ObjectRelationsWereNotCreated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Relation type.
        /// </summary>
        public static string ObjectRelationType {
            get {
                return ResourceManager.GetString("ObjectRelationType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Relation types.
        /// </summary>
        public static string ObjectRelationTypes {
            get {
                return ResourceManager.GetString("ObjectRelationTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Replaced item/source/target.
        /// </summary>
        public static string ObjectReplaced {
            get {
                return ResourceManager.GetString("ObjectReplaced", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The item/source/target has been replaced successfully..
        /// </summary>
        public static string ObjectReplacedSuccessfully {
            get {
                return ResourceManager.GetString("ObjectReplacedSuccessfully", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rule disabled. Cannot execute.
        /// </summary>
        public static string ObjectRuleDisabled {
            get {
                return ResourceManager.GetString("ObjectRuleDisabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rules.
        /// </summary>
        public static string ObjectRules {
            get {
                return ResourceManager.GetString("ObjectRules", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Objects.
        /// </summary>
        public static string Objects {
            get {
                return ResourceManager.GetString("Objects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object has been created..
        /// </summary>
        public static string ObjectsCreated {
            get {
                return ResourceManager.GetString("ObjectsCreated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Objects icons.
        /// </summary>
        public static string ObjectsIcons {
            get {
                return ResourceManager.GetString("ObjectsIcons", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Objects&apos;name.
        /// </summary>
        public static string ObjectsName {
            get {
                return ResourceManager.GetString("ObjectsName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Objects of types: {0}.
        /// </summary>
        public static string ObjectsOfTypes {
            get {
                return ResourceManager.GetString("ObjectsOfTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Objects path.
        /// </summary>
        public static string ObjectsPath {
            get {
                return ResourceManager.GetString("ObjectsPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Replaced objects/sources/targets.
        /// </summary>
        public static string ObjectsReplaced {
            get {
                return ResourceManager.GetString("ObjectsReplaced", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The items/sources/targets have been replaced successfully..
        /// </summary>
        public static string ObjectsReplacedSuccessfully {
            get {
                return ResourceManager.GetString("ObjectsReplacedSuccessfully", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to State.
        /// </summary>
        public static string ObjectsSelectionGrid_Computers_StateString {
            get {
                return ResourceManager.GetString("ObjectsSelectionGrid_Computers_StateString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type.
        /// </summary>
        public static string ObjectsSelectionGrid_Users_StateString {
            get {
                return ResourceManager.GetString("ObjectsSelectionGrid_Users_StateString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Objects to be moved.
        /// </summary>
        public static string ObjectsToMove {
            get {
                return ResourceManager.GetString("ObjectsToMove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Template of asset.
        /// </summary>
        public static string ObjectTemplate {
            get {
                return ResourceManager.GetString("ObjectTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Objects templates.
        /// </summary>
        public static string ObjectTemplates {
            get {
                return ResourceManager.GetString("ObjectTemplates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Objects templates archive is being created. Please click the Preview button again in a few minutes..
        /// </summary>
        public static string ObjectTemplatesArchiveBeingCreated {
            get {
                return ResourceManager.GetString("ObjectTemplatesArchiveBeingCreated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type of item/source/target.
        /// </summary>
        public static string ObjectType {
            get {
                return ResourceManager.GetString("ObjectType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type name.
        /// </summary>
        public static string ObjectTypeName {
            get {
                return ResourceManager.GetString("ObjectTypeName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Obligatory.
        /// </summary>
        public static string Obligatory {
            get {
                return ResourceManager.GetString("Obligatory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to October.
        /// </summary>
        public static string October {
            get {
                return ResourceManager.GetString("October", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OEM.
        /// </summary>
        public static string OEM {
            get {
                return ResourceManager.GetString("OEM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to of completed.
        /// </summary>
        public static string OfCompleted {
            get {
                return ResourceManager.GetString("OfCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Office.
        /// </summary>
        public static string Office {
            get {
                return ResourceManager.GetString("Office", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Offline.
        /// </summary>
        public static string Offline {
            get {
                return ResourceManager.GetString("Offline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Off-shift.
        /// </summary>
        public static string OffShift {
            get {
                return ResourceManager.GetString("OffShift", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ok.
        /// </summary>
        public static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OK, assign next.
        /// </summary>
        public static string OKAssignNext {
            get {
                return ResourceManager.GetString("OKAssignNext", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to (one IP address).
        /// </summary>
        public static string OneIPAddress {
            get {
                return ResourceManager.GetString("OneIPAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to One or more of selected tickets already has a solver or solver group. Are you sure you want to assign them?.
        /// </summary>
        public static string OneOrMoreOfSelectedTicketsAlreadyHasSolverOrSolverGroup {
            get {
                return ResourceManager.GetString("OneOrMoreOfSelectedTicketsAlreadyHasSolverOrSolverGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to One or more of selected tickets cannot be changed..
        /// </summary>
        public static string OneOrMoreTicketsCannotBeChanged {
            get {
                return ResourceManager.GetString("OneOrMoreTicketsCannotBeChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to One to Many.
        /// </summary>
        public static string OneToMany {
            get {
                return ResourceManager.GetString("OneToMany", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to (only asset managers can change licenses).
        /// </summary>
        public static string OnlyAssetManagers {
            get {
                return ResourceManager.GetString("OnlyAssetManagers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to (only for object type &apos;{0}&apos;).
        /// </summary>
        public static string OnlyForObjectTypes {
            get {
                return ResourceManager.GetString("OnlyForObjectTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only open requests.
        /// </summary>
        public static string OnlyOpenRequests {
            get {
                return ResourceManager.GetString("OnlyOpenRequests", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only preview.
        /// </summary>
        public static string OnlyPreview {
            get {
                return ResourceManager.GetString("OnlyPreview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only the requester or supervisor can pass the ticket to solver group.
        /// </summary>
        public static string OnlyRequesterOrSupervisor {
            get {
                return ResourceManager.GetString("OnlyRequesterOrSupervisor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only the requester or supervisor can pass the ticket to team.
        /// </summary>
        public static string OnlyRequesterOrSupervisorFromGroup {
            get {
                return ResourceManager.GetString("OnlyRequesterOrSupervisorFromGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to On-shift.
        /// </summary>
        public static string OnShift {
            get {
                return ResourceManager.GetString("OnShift", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to On the bottom.
        /// </summary>
        public static string OnTheBottom {
            get {
                return ResourceManager.GetString("OnTheBottom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to On the right.
        /// </summary>
        public static string OnTheRight {
            get {
                return ResourceManager.GetString("OnTheRight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open attachment.
        /// </summary>
        public static string OpenAttachment {
            get {
                return ResourceManager.GetString("OpenAttachment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open calendar.
        /// </summary>
        public static string OpenCalendar {
            get {
                return ResourceManager.GetString("OpenCalendar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open subtickets.
        /// </summary>
        public static string OpenChildCount {
            get {
                return ResourceManager.GetString("OpenChildCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opened.
        /// </summary>
        public static string Opened {
            get {
                return ResourceManager.GetString("Opened", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to opened.
        /// </summary>
        public static string Opened2 {
            get {
                return ResourceManager.GetString("Opened2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opened from.
        /// </summary>
        public static string OpenedFrom {
            get {
                return ResourceManager.GetString("OpenedFrom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opened ticket.
        /// </summary>
        public static string OpenedTicket {
            get {
                return ResourceManager.GetString("OpenedTicket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opened to.
        /// </summary>
        public static string OpenedTo {
            get {
                return ResourceManager.GetString("OpenedTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OPENED.
        /// </summary>
        public static string OpenedUpperCase {
            get {
                return ResourceManager.GetString("OpenedUpperCase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opened without SLA pause.
        /// </summary>
        public static string OpenedWithoutSlaPause {
            get {
                return ResourceManager.GetString("OpenedWithoutSlaPause", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opening hours.
        /// </summary>
        public static string OpeningHours {
            get {
                return ResourceManager.GetString("OpeningHours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opening hours.
        /// </summary>
        public static string OpeningHours2 {
            get {
                return ResourceManager.GetString("OpeningHours2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The opening hours cannot be deleted, because it is in use..
        /// </summary>
        public static string OpeningHoursCantBeDeleted {
            get {
                return ResourceManager.GetString("OpeningHoursCantBeDeleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opening hours exception.
        /// </summary>
        public static string OpeningHoursException {
            get {
                return ResourceManager.GetString("OpeningHoursException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opening hours exceptions.
        /// </summary>
        public static string OpeningHoursExceptions {
            get {
                return ResourceManager.GetString("OpeningHoursExceptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open in new tab.
        /// </summary>
        public static string OpenInNewTab {
            get {
                return ResourceManager.GetString("OpenInNewTab", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to (Open time of the ticket in hours.) .
        /// </summary>
        public static string OpenTimeHours {
            get {
                return ResourceManager.GetString("OpenTimeHours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to (Open time of the ticket in hours without waiting time.) .
        /// </summary>
        public static string OpenTimeWithoutWaitingHours {
            get {
                return ResourceManager.GetString("OpenTimeWithoutWaitingHours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Operating system.
        /// </summary>
        public static string OperatingSystem {
            get {
                return ResourceManager.GetString("OperatingSystem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Optimize performance.
        /// </summary>
        public static string OptimizePerformance {
            get {
                return ResourceManager.GetString("OptimizePerformance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The optimization procedure is already running..
        /// </summary>
        public static string OptimizePerformanceAlreadyRunning {
            get {
                return ResourceManager.GetString("OptimizePerformanceAlreadyRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Optimizing performance of database might take a while, it is recommended to run this process at least once a week of low usage. The Mimerex web application will not be available .
        /// </summary>
        public static string OptimizePerformanceExtended1 {
            get {
                return ResourceManager.GetString("OptimizePerformanceExtended1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to , but any currently opened tabs will remain. After the process is completed, please close all opened tabs and log in again to avoid any zombie processes..
        /// </summary>
        public static string OptimizePerformanceExtended2 {
            get {
                return ResourceManager.GetString("OptimizePerformanceExtended2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Click the confirm button if you really want to optimize performance of database..
        /// </summary>
        public static string OptimizePerformanceExtended3 {
            get {
                return ResourceManager.GetString("OptimizePerformanceExtended3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Automatic database optimization runs at 3:00 AM..
        /// </summary>
        public static string OptimizePerformancePlanned {
            get {
                return ResourceManager.GetString("OptimizePerformancePlanned", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Optional.
        /// </summary>
        public static string Optional {
            get {
                return ResourceManager.GetString("Optional", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Optional features.
        /// </summary>
        public static string OptionalFeatures {
            get {
                return ResourceManager.GetString("OptionalFeatures", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Optional.
        /// </summary>
        public static string OptionalFeminine {
            get {
                return ResourceManager.GetString("OptionalFeminine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Additional fields.
        /// </summary>
        public static string OptionalFieldsNewRequest {
            get {
                return ResourceManager.GetString("OptionalFieldsNewRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Optional user fields.
        /// </summary>
        public static string OptionalUserFields {
            get {
                return ResourceManager.GetString("OptionalUserFields", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Or.
        /// </summary>
        public static string Or {
            get {
                return ResourceManager.GetString("Or", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Order.
        /// </summary>
        public static string Order {
            get {
                return ResourceManager.GetString("Order", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to order.
        /// </summary>
        public static string Order2 {
            get {
                return ResourceManager.GetString("Order2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ordered equipment.
        /// </summary>
        public static string OrderedEquipment {
            get {
                return ResourceManager.GetString("OrderedEquipment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Order in the list.
        /// </summary>
        public static string OrderInList {
            get {
                return ResourceManager.GetString("OrderInList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Order of properties in asset name.
        /// </summary>
        public static string OrderInObjectName {
            get {
                return ResourceManager.GetString("OrderInObjectName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Order in the tree.
        /// </summary>
        public static string OrderInTree {
            get {
                return ResourceManager.GetString("OrderInTree", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Order news.
        /// </summary>
        public static string OrderNews {
            get {
                return ResourceManager.GetString("OrderNews", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The actual order controls the ordering of news and defines preferred order of categories displayed in client&apos;s selection of news app..
        /// </summary>
        public static string OrderNewsTooltip {
            get {
                return ResourceManager.GetString("OrderNewsTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Organization.
        /// </summary>
        public static string Organization {
            get {
                return ResourceManager.GetString("Organization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License.
        /// </summary>
        public static string OrganizationLicense {
            get {
                return ResourceManager.GetString("OrganizationLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Organization name has already been used..
        /// </summary>
        public static string OrganizationNameAlreadyTaken {
            get {
                return ResourceManager.GetString("OrganizationNameAlreadyTaken", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Organizations.
        /// </summary>
        public static string Organizations {
            get {
                return ResourceManager.GetString("Organizations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Organizations defaults.
        /// </summary>
        public static string OrganizationsDefaults {
            get {
                return ResourceManager.GetString("OrganizationsDefaults", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Organization licence.
        /// </summary>
        public static string OrganizationSwLicense {
            get {
                return ResourceManager.GetString("OrganizationSwLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Original file name.
        /// </summary>
        public static string OriginalFileName {
            get {
                return ResourceManager.GetString("OriginalFileName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Original message.
        /// </summary>
        public static string OriginalMessage {
            get {
                return ResourceManager.GetString("OriginalMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Original email.
        /// </summary>
        public static string OriginalMessage2 {
            get {
                return ResourceManager.GetString("OriginalMessage2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to From:.
        /// </summary>
        public static string OriginalMessageFrom {
            get {
                return ResourceManager.GetString("OriginalMessageFrom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sent:.
        /// </summary>
        public static string OriginalMessageSent {
            get {
                return ResourceManager.GetString("OriginalMessageSent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Subject:.
        /// </summary>
        public static string OriginalMessageSubject {
            get {
                return ResourceManager.GetString("OriginalMessageSubject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ticket:.
        /// </summary>
        public static string OriginalMessageSubjectTicket {
            get {
                return ResourceManager.GetString("OriginalMessageSubjectTicket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Original message.
        /// </summary>
        public static string OriginalMessageTicket {
            get {
                return ResourceManager.GetString("OriginalMessageTicket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To:.
        /// </summary>
        public static string OriginalMessageTo {
            get {
                return ResourceManager.GetString("OriginalMessageTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Original text.
        /// </summary>
        public static string OriginalText {
            get {
                return ResourceManager.GetString("OriginalText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Other.
        /// </summary>
        public static string Other {
            get {
                return ResourceManager.GetString("Other", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Other application.
        /// </summary>
        public static string OtherApp {
            get {
                return ResourceManager.GetString("OtherApp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to More than two apps for selected kinds of objects and services. Multiple apps works with some object types without using relations (computers), you don&apos;t have to care about relations. For other object types like printers or office phones you have to create relations between them and computers..
        /// </summary>
        public static string OtherAppHelp {
            get {
                return ResourceManager.GetString("OtherAppHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Date of deadline.
        /// </summary>
        public static string OtherDeadline {
            get {
                return ResourceManager.GetString("OtherDeadline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Other entrusted asset.
        /// </summary>
        public static string OtherEntrustedAsset {
            get {
                return ResourceManager.GetString("OtherEntrustedAsset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Other languages in selection.
        /// </summary>
        public static string OtherLanguagesInSelection {
            get {
                return ResourceManager.GetString("OtherLanguagesInSelection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Other receivers.
        /// </summary>
        public static string OtherReceivers {
            get {
                return ResourceManager.GetString("OtherReceivers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Other requester.
        /// </summary>
        public static string OtherRequester {
            get {
                return ResourceManager.GetString("OtherRequester", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Other columns.
        /// </summary>
        public static string OthersColumns {
            get {
                return ResourceManager.GetString("OthersColumns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Other solutions, solutions were generated by AI.
        /// </summary>
        public static string OtherSolutionsAIGenerated {
            get {
                return ResourceManager.GetString("OtherSolutionsAIGenerated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outbound email address.
        /// </summary>
        public static string OutboundEmailAddress {
            get {
                return ResourceManager.GetString("OutboundEmailAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outbound emails.
        /// </summary>
        public static string OutboundEmails {
            get {
                return ResourceManager.GetString("OutboundEmails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server MIMEREX User Portal can use only the SMTP server for sending emails, the POP3 / IMAP server is not required..
        /// </summary>
        public static string OutboundEmails_Description {
            get {
                return ResourceManager.GetString("OutboundEmails_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outbound and inbound emails.
        /// </summary>
        public static string OutboundInboundEmails {
            get {
                return ResourceManager.GetString("OutboundInboundEmails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inbound email from contact is configured in column {0}.
        /// </summary>
        public static string OutboundInboundEmails_ConfiguredElsewhere {
            get {
                return ResourceManager.GetString("OutboundInboundEmails_ConfiguredElsewhere", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Out of office.
        /// </summary>
        public static string OutOfOffice2 {
            get {
                return ResourceManager.GetString("OutOfOffice2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Period &apos;since&apos; cannot be greater then period &apos;until&apos;..
        /// </summary>
        public static string OutOfOfficeIntervalError {
            get {
                return ResourceManager.GetString("OutOfOfficeIntervalError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First absence day:.
        /// </summary>
        public static string OutOfOfficeSince {
            get {
                return ResourceManager.GetString("OutOfOfficeSince", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last absence day:.
        /// </summary>
        public static string OutOfOfficeUntil {
            get {
                return ResourceManager.GetString("OutOfOfficeUntil", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Out of the work time.
        /// </summary>
        public static string OutOfWorkLoad {
            get {
                return ResourceManager.GetString("OutOfWorkLoad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overdue .
        /// </summary>
        public static string Overdue {
            get {
                return ResourceManager.GetString("Overdue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overdue.
        /// </summary>
        public static string OverdueSmall {
            get {
                return ResourceManager.GetString("OverdueSmall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overdue total .
        /// </summary>
        public static string OverdueTotal {
            get {
                return ResourceManager.GetString("OverdueTotal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overtime.
        /// </summary>
        public static string Overtime {
            get {
                return ResourceManager.GetString("Overtime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overtime correction.
        /// </summary>
        public static string OvertimeCorrection {
            get {
                return ResourceManager.GetString("OvertimeCorrection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overtime correction.
        /// </summary>
        public static string OvertimeCorrectionEntity {
            get {
                return ResourceManager.GetString("OvertimeCorrectionEntity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overwrite asset labels.
        /// </summary>
        public static string OverwriteAssetLabels {
            get {
                return ResourceManager.GetString("OverwriteAssetLabels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overwrite by requesters of service.
        /// </summary>
        public static string OverwriteByRequestersOfService {
            get {
                return ResourceManager.GetString("OverwriteByRequestersOfService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overwrite properties from duplicated process.
        /// </summary>
        public static string OverwritePropertiesFromDuplicatedProcess {
            get {
                return ResourceManager.GetString("OverwritePropertiesFromDuplicatedProcess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Package components.
        /// </summary>
        public static string PackageComponents {
            get {
                return ResourceManager.GetString("PackageComponents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to page.
        /// </summary>
        public static string Page {
            get {
                return ResourceManager.GetString("Page", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This page isn&apos;t allowed to display.
        /// </summary>
        public static string PageNotAllowedToBeDisplayedOnAnotherPage {
            get {
                return ResourceManager.GetString("PageNotAllowedToBeDisplayedOnAnotherPage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Page {0} of {1}.
        /// </summary>
        public static string PageNumberFromCount {
            get {
                return ResourceManager.GetString("PageNumberFromCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paid time off.
        /// </summary>
        public static string PaidTimeOff {
            get {
                return ResourceManager.GetString("PaidTimeOff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter 1.
        /// </summary>
        public static string Parameter1 {
            get {
                return ResourceManager.GetString("Parameter1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter 2.
        /// </summary>
        public static string Parameter2 {
            get {
                return ResourceManager.GetString("Parameter2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameters.
        /// </summary>
        public static string Parameters {
            get {
                return ResourceManager.GetString("Parameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Class of parent node.
        /// </summary>
        public static string ParentNodeClass {
            get {
                return ResourceManager.GetString("ParentNodeClass", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parent node&apos;s name.
        /// </summary>
        public static string ParentNodeName {
            get {
                return ResourceManager.GetString("ParentNodeName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parent object.
        /// </summary>
        public static string ParentObject {
            get {
                return ResourceManager.GetString("ParentObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parent object of type &apos;{0}&apos;.
        /// </summary>
        public static string ParentObjectOfType {
            get {
                return ResourceManager.GetString("ParentObjectOfType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parent object of types &apos;{0}&apos;.
        /// </summary>
        public static string ParentObjectsOfTypes {
            get {
                return ResourceManager.GetString("ParentObjectsOfTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Part no.
        /// </summary>
        public static string PartNo {
            get {
                return ResourceManager.GetString("PartNo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pass to solver group on state entry.
        /// </summary>
        public static string PassToSolverGroupOnStateEntry {
            get {
                return ResourceManager.GetString("PassToSolverGroupOnStateEntry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pass to state on first assing.
        /// </summary>
        public static string PassToStateOnFirstAssing {
            get {
                return ResourceManager.GetString("PassToStateOnFirstAssing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        public static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password complexity.
        /// </summary>
        public static string PasswordComplexity {
            get {
                return ResourceManager.GetString("PasswordComplexity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password complexity has to be met..
        /// </summary>
        public static string PasswordComplexityHasToBeMet {
            get {
                return ResourceManager.GetString("PasswordComplexityHasToBeMet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your password has expired and must be changed before sign-in..
        /// </summary>
        public static string PasswordExpired {
            get {
                return ResourceManager.GetString("PasswordExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password history.
        /// </summary>
        public static string PasswordHistory {
            get {
                return ResourceManager.GetString("PasswordHistory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password history count.
        /// </summary>
        public static string PasswordHistoryCount {
            get {
                return ResourceManager.GetString("PasswordHistoryCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password maximum age.
        /// </summary>
        public static string PasswordMaximumAgeDays {
            get {
                return ResourceManager.GetString("PasswordMaximumAgeDays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password minimum age.
        /// </summary>
        public static string PasswordMinimumAgeDays {
            get {
                return ResourceManager.GetString("PasswordMinimumAgeDays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password minimum length.
        /// </summary>
        public static string PasswordMinimumLength {
            get {
                return ResourceManager.GetString("PasswordMinimumLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The entered password and the confirmed one do not match. Try it again.
        /// </summary>
        public static string PasswordMismatch {
            get {
                return ResourceManager.GetString("PasswordMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password policy.
        /// </summary>
        public static string PasswordPolicy {
            get {
                return ResourceManager.GetString("PasswordPolicy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paste.
        /// </summary>
        public static string Paste {
            get {
                return ResourceManager.GetString("Paste", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Path.
        /// </summary>
        public static string Path {
            get {
                return ResourceManager.GetString("Path", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Path in the tree.
        /// </summary>
        public static string PathInTree {
            get {
                return ResourceManager.GetString("PathInTree", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Path in the registry.
        /// </summary>
        public static string PathRegistry {
            get {
                return ResourceManager.GetString("PathRegistry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use pause SLA.
        /// </summary>
        public static string PauseSLA {
            get {
                return ResourceManager.GetString("PauseSLA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pauses ticket SLA for a specific state (process step) until a certain action is taken.
        ///The reasons for permitting SLA pause are to temporarily suspend its progress when waiting for something, for example for credentials from a user or information from a contractor..
        /// </summary>
        public static string PauseSLAHelp {
            get {
                return ResourceManager.GetString("PauseSLAHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pause SLA while waiting for a response from the requester.
        /// </summary>
        public static string PauseSLAWhenWaitingForRequester {
            get {
                return ResourceManager.GetString("PauseSLAWhenWaitingForRequester", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PC name contains wrong characters..
        /// </summary>
        public static string PCNameContainsWrongChars {
            get {
                return ResourceManager.GetString("PCNameContainsWrongChars", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PDF document is being created, please wait..
        /// </summary>
        public static string PdfDocumentBeingMade {
            get {
                return ResourceManager.GetString("PdfDocumentBeingMade", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to People.
        /// </summary>
        public static string People {
            get {
                return ResourceManager.GetString("People", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Percentage of positive feedback relative to total.
        /// </summary>
        public static string PercentageOfPositiveFeedbackRelativeToTotal {
            get {
                return ResourceManager.GetString("PercentageOfPositiveFeedbackRelativeToTotal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to per connection.
        /// </summary>
        public static string PerConnection {
            get {
                return ResourceManager.GetString("PerConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to per core.
        /// </summary>
        public static string PerCore {
            get {
                return ResourceManager.GetString("PerCore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to per device.
        /// </summary>
        public static string PerDevice {
            get {
                return ResourceManager.GetString("PerDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Periodic alerts.
        /// </summary>
        public static string PeriodicAlerts {
            get {
                return ResourceManager.GetString("PeriodicAlerts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Permissions.
        /// </summary>
        public static string Permissions {
            get {
                return ResourceManager.GetString("Permissions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All license permissions were successfully granted..
        /// </summary>
        public static string PermissionsGrantedDescription {
            get {
                return ResourceManager.GetString("PermissionsGrantedDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Permissions have been granted.
        /// </summary>
        public static string PermissionsGrantedTitle {
            get {
                return ResourceManager.GetString("PermissionsGrantedTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Some license permissions have not been granted.
        ///Please make sure the application has the required access..
        /// </summary>
        public static string PermissionsNotGrantedDescription {
            get {
                return ResourceManager.GetString("PermissionsNotGrantedDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Permissions have not been granted.
        /// </summary>
        public static string PermissionsNotGrantedTitle {
            get {
                return ResourceManager.GetString("PermissionsNotGrantedTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to per processor.
        /// </summary>
        public static string PerProcessor {
            get {
                return ResourceManager.GetString("PerProcessor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Person.
        /// </summary>
        public static string Person {
            get {
                return ResourceManager.GetString("Person", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Person accepting.
        /// </summary>
        public static string PersonAccepting {
            get {
                return ResourceManager.GetString("PersonAccepting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Personal.
        /// </summary>
        public static string Personal {
            get {
                return ResourceManager.GetString("Personal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Personal.
        /// </summary>
        public static string personal2 {
            get {
                return ResourceManager.GetString("personal2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Personal number.
        /// </summary>
        public static string PersonalNumber {
            get {
                return ResourceManager.GetString("PersonalNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Person communication.
        /// </summary>
        public static string PersonCommunication {
            get {
                return ResourceManager.GetString("PersonCommunication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to default profile.
        /// </summary>
        public static string PersonCommunication_DefaultProfile {
            get {
                return ResourceManager.GetString("PersonCommunication_DefaultProfile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Persons&apos; grid.
        /// </summary>
        public static string PersonsGrid {
            get {
                return ResourceManager.GetString("PersonsGrid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to P.
        /// </summary>
        public static string PersonShort {
            get {
                return ResourceManager.GetString("PersonShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Search results.
        /// </summary>
        public static string PersonsSearchResults {
            get {
                return ResourceManager.GetString("PersonsSearchResults", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to per user.
        /// </summary>
        public static string PerUser {
            get {
                return ResourceManager.GetString("PerUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Phone.
        /// </summary>
        public static string Phone {
            get {
                return ResourceManager.GetString("Phone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Phone number.
        /// </summary>
        public static string Phone2 {
            get {
                return ResourceManager.GetString("Phone2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Phone call.
        /// </summary>
        public static string PhoneCall {
            get {
                return ResourceManager.GetString("PhoneCall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Requester phone.
        /// </summary>
        public static string PhoneRequester {
            get {
                return ResourceManager.GetString("PhoneRequester", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Support phone number.
        /// </summary>
        public static string PhoneService {
            get {
                return ResourceManager.GetString("PhoneService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Solver phone.
        /// </summary>
        public static string PhoneSolver {
            get {
                return ResourceManager.GetString("PhoneSolver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pin view.
        /// </summary>
        public static string PinView {
            get {
                return ResourceManager.GetString("PinView", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Placement.
        /// </summary>
        public static string Placement {
            get {
                return ResourceManager.GetString("Placement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plain text.
        /// </summary>
        public static string PlainText {
            get {
                return ResourceManager.GetString("PlainText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Planned.
        /// </summary>
        public static string Planned {
            get {
                return ResourceManager.GetString("Planned", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Planning.
        /// </summary>
        public static string Planning {
            get {
                return ResourceManager.GetString("Planning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plan your absence.
        /// </summary>
        public static string PlanYourAbsence {
            get {
                return ResourceManager.GetString("PlanYourAbsence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Platform.
        /// </summary>
        public static string Platform {
            get {
                return ResourceManager.GetString("Platform", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please add at least one technical emails in Settings - Technical emails..
        /// </summary>
        public static string PleaseAddAtLeastOneTechnicalEmail {
            get {
                return ResourceManager.GetString("PleaseAddAtLeastOneTechnicalEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please add at least one response updated email in Settings - Technical emails..
        /// </summary>
        public static string PleaseAddAtLeastOneUpdateEmail {
            get {
                return ResourceManager.GetString("PleaseAddAtLeastOneUpdateEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please check that all required columns are present..
        /// </summary>
        public static string PleaseCheckRequiredColumns {
            get {
                return ResourceManager.GetString("PleaseCheckRequiredColumns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please check that the CSV file contains invoice items..
        /// </summary>
        public static string PleaseCheckThatFileContainsInvoiceItems {
            get {
                return ResourceManager.GetString("PleaseCheckThatFileContainsInvoiceItems", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please come back later.
        /// </summary>
        public static string PleaseComeBackLater {
            get {
                return ResourceManager.GetString("PleaseComeBackLater", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to and more.
        /// </summary>
        public static string PlusMore {
            get {
                return ResourceManager.GetString("PlusMore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Port.
        /// </summary>
        public static string Port {
            get {
                return ResourceManager.GetString("Port", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Position number.
        /// </summary>
        public static string PositionNumber {
            get {
                return ResourceManager.GetString("PositionNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Positive feedback.
        /// </summary>
        public static string PositiveFeedbackCount {
            get {
                return ResourceManager.GetString("PositiveFeedbackCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Possible solutions.
        /// </summary>
        public static string PossibleSolutions {
            get {
                return ResourceManager.GetString("PossibleSolutions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Power BI report templates.
        /// </summary>
        public static string PowerBIReportTemplates {
            get {
                return ResourceManager.GetString("PowerBIReportTemplates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preferable services.
        /// </summary>
        public static string PreferableServices {
            get {
                return ResourceManager.GetString("PreferableServices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prefix.
        /// </summary>
        public static string Prefix {
            get {
                return ResourceManager.GetString("Prefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allowed characters for prefix and suffix are: 0-9 a-z A-Z - _ $ ( ) etc.
        ///Other characters are not allowed..
        /// </summary>
        public static string PrefixSuffixAllowedChars {
            get {
                return ResourceManager.GetString("PrefixSuffixAllowedChars", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preparing data can take a while, please be patient..
        /// </summary>
        public static string PreparingSampleData {
            get {
                return ResourceManager.GetString("PreparingSampleData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to presence.
        /// </summary>
        public static string Presence {
            get {
                return ResourceManager.GetString("Presence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Presence is not accessible now.
        /// </summary>
        public static string PresenceCantBeAccessed {
            get {
                return ResourceManager.GetString("PresenceCantBeAccessed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to unknown.
        /// </summary>
        public static string PresenceUnknown {
            get {
                return ResourceManager.GetString("PresenceUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preview.
        /// </summary>
        public static string Preview {
            get {
                return ResourceManager.GetString("Preview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Previous.
        /// </summary>
        public static string Previous {
            get {
                return ResourceManager.GetString("Previous", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Previous embedding model will be used,.
        /// </summary>
        public static string PreviousEmbeddingModelBeUsed {
            get {
                return ResourceManager.GetString("PreviousEmbeddingModelBeUsed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to , previously used embedding model is not available..
        /// </summary>
        public static string PreviousEmbeddingModelNotAvailable {
            get {
                return ResourceManager.GetString("PreviousEmbeddingModelNotAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Previous text was automatically translated.
        /// </summary>
        public static string PreviousTextWasAutomaticallyTranslated {
            get {
                return ResourceManager.GetString("PreviousTextWasAutomaticallyTranslated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Price.
        /// </summary>
        public static string Price {
            get {
                return ResourceManager.GetString("Price", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Price per unit.
        /// </summary>
        public static string PricePerUnit {
            get {
                return ResourceManager.GetString("PricePerUnit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Primary colour.
        /// </summary>
        public static string PrimaryColor {
            get {
                return ResourceManager.GetString("PrimaryColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Primary product.
        /// </summary>
        public static string PrimaryProduct {
            get {
                return ResourceManager.GetString("PrimaryProduct", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Print.
        /// </summary>
        public static string Print {
            get {
                return ResourceManager.GetString("Print", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Report template for printing.
        /// </summary>
        public static string PrintReportTemplate {
            get {
                return ResourceManager.GetString("PrintReportTemplate", resourceCulture);
            }
        }
    }
}
