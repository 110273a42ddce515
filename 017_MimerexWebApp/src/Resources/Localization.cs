#pragma warning disable

namespace Mimerex.WebApp.Resources {
    
    
    public partial class Localization {
        
        /// <summary>
        ///   Looks up a localized string similar to Department.
        /// </summary>
        public static string DefaultMonitorPlacement {
            get {
                // The key is the same as the property name. Renaming the property without renaming
                // the resource entry, or the reverse, makes GetString return null because no entry
                // is found. The doc comment shows the text "Department", which is the same text as
                // the Department and DepartmentRequester entries, but it is a separate key.
                return ResourceManager.GetString("DefaultMonitorPlacement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default object template.
        /// </summary>
        public static string DefaultObjectTemplate {
            get {
                return ResourceManager.GetString("DefaultObjectTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preferred language for warnings.
        /// </summary>
        public static string DefaultPreferredLanguage {
            get {
                return ResourceManager.GetString("DefaultPreferredLanguage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default profile.
        /// </summary>
        public static string DefaultProfile {
            get {
                return ResourceManager.GetString("DefaultProfile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default restored.
        /// </summary>
        public static string DefaultRestored {
            get {
                return ResourceManager.GetString("DefaultRestored", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default SLA.
        /// </summary>
        public static string DefaultSLA {
            get {
                return ResourceManager.GetString("DefaultSLA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default template.
        /// </summary>
        public static string DefaultTemplate {
            get {
                return ResourceManager.GetString("DefaultTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default theme.
        /// </summary>
        public static string DefaultTheme {
            get {
                return ResourceManager.GetString("DefaultTheme", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default time zone.
        /// </summary>
        public static string DefaultTimeZone {
            get {
                return ResourceManager.GetString("DefaultTimeZone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Define.
        /// </summary>
        public static string Define {
            get {
                return ResourceManager.GetString("Define", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Define fields shown when status transition.
        /// </summary>
        public static string DefineFieldsShownWhenStatusTransition {
            get {
                return ResourceManager.GetString("DefineFieldsShownWhenStatusTransition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delegate.
        /// </summary>
        public static string Delegate {
            get {
                return ResourceManager.GetString("Delegate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete.
        /// </summary>
        public static string Delete2 {
            // The key is "Delete2", and its text is "Delete". The property name and the resource
            // key must stay identical.
            get {
                return ResourceManager.GetString("Delete2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete all items.
        /// </summary>
        public static string DeleteAllItems {
            get {
                return ResourceManager.GetString("DeleteAllItems", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete all items permanently.
        /// </summary>
        public static string DeleteAllItemsPermanently {
            get {
                return ResourceManager.GetString("DeleteAllItemsPermanently", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete all items, some are deleted permanently.
        /// </summary>
        public static string DeleteAllItemsSomePermanently {
            // This text is distinct from DeleteAllItems and DeleteAllItemsPermanently, and it is
            // meant for a mixed selection where only some items go permanently.
            get {
                return ResourceManager.GetString("DeleteAllItemsSomePermanently", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete also defined actions, custom fields and history of previous approval processes.
        /// </summary>
        public static string DeleteApprovalItemsWithHistory {
            // This single sentence lists everything removed along with the approval items.
            // Translations should keep all three parts: the defined actions, the custom fields and
            // the history of previous approval processes.
            get {
                return ResourceManager.GetString("DeleteApprovalItemsWithHistory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete approval scheme.
        /// </summary>
        public static string DeleteApprovalScheme {
            get {
                return ResourceManager.GetString("DeleteApprovalScheme", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete column value.
        /// </summary>
        public static string DeleteColumnValue {
            get {
                return ResourceManager.GetString("DeleteColumnValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete custom item.
        /// </summary>
        public static string DeleteCustomItem {
            get {
                return ResourceManager.GetString("DeleteCustomItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deleted.
        /// </summary>
        public static string Deleted {
            get {
                return ResourceManager.GetString("Deleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deleted by.
        /// </summary>
        public static string DeletedBy {
            get {
                return ResourceManager.GetString("DeletedBy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete group.
        /// </summary>
        public static string DeleteGroup {
            get {
                return ResourceManager.GetString("DeleteGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete icon.
        /// </summary>
        public static string DeleteIcon {
            get {
                return ResourceManager.GetString("DeleteIcon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete knowledge.
        /// </summary>
        public static string DeleteKnowledge {
            get {
                return ResourceManager.GetString("DeleteKnowledge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete link.
        /// </summary>
        public static string DeleteLink {
            get {
                return ResourceManager.GetString("DeleteLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete note.
        /// </summary>
        public static string DeleteNote {
            get {
                return ResourceManager.GetString("DeleteNote", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This object is used in tickets. Are you sure you want to remove it?.
        /// </summary>
        public static string DeleteObjectTemplatesOccurencesWarning {
            // This is a question that ends in "?." in the doc comment, so the stored text already
            // ends with a question mark.
            get {
                return ResourceManager.GetString("DeleteObjectTemplatesOccurencesWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to remove selected object templates?.
        /// </summary>
        public static string DeleteObjectTemplatesWarning {
            // The stored text already ends with a question mark.
            get {
                return ResourceManager.GetString("DeleteObjectTemplatesWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete periodic alerts.
        /// </summary>
        public static string DeletePeriodicAlerts {
            get {
                return ResourceManager.GetString("DeletePeriodicAlerts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete profile.
        /// </summary>
        public static string DeleteProfile {
            get {
                return ResourceManager.GetString("DeleteProfile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete relation.
        /// </summary>
        public static string DeleteRelation {
            get {
                return ResourceManager.GetString("DeleteRelation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete right.
        /// </summary>
        public static string DeleteRight {
            get {
                return ResourceManager.GetString("DeleteRight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete rights.
        /// </summary>
        public static string DeleteRights {
            get {
                return ResourceManager.GetString("DeleteRights", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete section.
        /// </summary>
        public static string DeleteSection {
            get {
                return ResourceManager.GetString("DeleteSection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete section right.
        /// </summary>
        public static string DeleteSectionRight {
            get {
                return ResourceManager.GetString("DeleteSectionRight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete sections requesters.
        /// </summary>
        public static string DeleteSectionsRequesters {
            get {
                return ResourceManager.GetString("DeleteSectionsRequesters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete sections rights.
        /// </summary>
        public static string DeleteSectionsRights {
            get {
                return ResourceManager.GetString("DeleteSectionsRights", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete sections SLAs.
        /// </summary>
        public static string DeleteSectionsSlas {
            get {
                return ResourceManager.GetString("DeleteSectionsSlas", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete SLA.
        /// </summary>
        public static string DeleteSLA {
            get {
                return ResourceManager.GetString("DeleteSLA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete state.
        /// </summary>
        public static string DeleteState {
            get {
                return ResourceManager.GetString("DeleteState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete template.
        /// </summary>
        public static string DeleteTemplate {
            get {
                return ResourceManager.GetString("DeleteTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This ticket template is used by some ticket rules. Are you sure you want to remove it?.
        /// </summary>
        public static string DeleteTemplateUsedByRelatedTicketRuleWarning {
            get {
                return ResourceManager.GetString("DeleteTemplateUsedByRelatedTicketRuleWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete value when copying.
        /// </summary>
        public static string DeleteValueWhenCopying {
            get {
                return ResourceManager.GetString("DeleteValueWhenCopying", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delivery note.
        /// </summary>
        public static string DeliveryNote {
            get {
                return ResourceManager.GetString("DeliveryNote", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deny.
        /// </summary>
        public static string Deny {
            get {
                return ResourceManager.GetString("Deny", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Department.
        /// </summary>
        public static string Department {
            // Department, DepartmentRequester and DefaultMonitorPlacement all carry the text
            // "Department" but are looked up under separate keys. A translation can therefore give
            // each one a different word depending on where it is used.
            get {
                return ResourceManager.GetString("Department", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Department.
        /// </summary>
        public static string DepartmentRequester {
            // This is a separate key from Department even though the shown text is identical.
            // Merging the two would force every culture to use one wording for both places.
            get {
                return ResourceManager.GetString("DepartmentRequester", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deployment name.
        /// </summary>
        public static string DeploymentName {
            get {
                return ResourceManager.GetString("DeploymentName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Destination.
        /// </summary>
        public static string Destination {
            get {
                return ResourceManager.GetString("Destination", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Detailed view.
        /// </summary>
        public static string DetailedTiles {
            // The key says tiles, while the text says "Detailed view".
            get {
                return ResourceManager.GetString("DetailedTiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Details.
        /// </summary>
        public static string Details {
            get {
                return ResourceManager.GetString("Details", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Detected product.
        /// </summary>
        public static string DetectedProduct {
            get {
                return ResourceManager.GetString("DetectedProduct", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ID of product.
        /// </summary>
        public static string DetectedProductID {
            // The caption "ID of product" belongs to the key DetectedProductID.
            get {
                return ResourceManager.GetString("DetectedProductID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Detected version.
        /// </summary>
        public static string DetectedVersion {
            get {
                return ResourceManager.GetString("DetectedVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Detect hardware.
        /// </summary>
        public static string DetectHw {
            get {
                return ResourceManager.GetString("DetectHw", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Detection.
        /// </summary>
        public static string Detection {
            get {
                return ResourceManager.GetString("Detection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The location of the audit files for automatic import.
        ///Default import daily at 6:00 AM..
        /// </summary>
        public static string DetectionAutoLoadStorageHelp {
            // The stored text is two lines. The second line states a default import time, and the
            // shown code does not enforce it, so the text has to be kept in line with the real
            // schedule by hand.
            get {
                return ResourceManager.GetString("DetectionAutoLoadStorageHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Evaluation and processing schedule.
        /// </summary>
        public static string DetectionEvalSchedule {
            get {
                return ResourceManager.GetString("DetectionEvalSchedule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter for unprocessed list.
        /// </summary>
        public static string DetectionExceptions {
            // The key is DetectionExceptions, while the text is "Filter for unprocessed list". The
            // two wordings are unrelated, so search by key.
            get {
                return ResourceManager.GetString("DetectionExceptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Detection method.
        /// </summary>
        public static string DetectionMethod {
            get {
                return ResourceManager.GetString("DetectionMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Planning period.
        /// </summary>
        public static string DetectionPlanningPeriod {
            // The property name and the key name differ in wording from the displayed text
            // "Planning period". Look it up by the key, not by the caption.
            get {
                return ResourceManager.GetString("DetectionPlanningPeriod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Usage period.
        /// </summary>
        public static string DetectPeriodDays {
            // The key is DetectPeriodDays, but the text reads "Usage period" and does not mention
            // days.
            get {
                return ResourceManager.GetString("DetectPeriodDays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Detection profile.
        /// </summary>
        public static string DetectProfiles {
            get {
                return ResourceManager.GetString("DetectProfiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Detect software.
        /// </summary>
        public static string DetectSw {
            get {
                return ResourceManager.GetString("DetectSw", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Determines the security risk level and mitigation measures of the ticket..
        /// </summary>
        public static string DeterminesParametersOfCybersecurity {
            // This is a full sentence with its own closing period.
            get {
                return ResourceManager.GetString("DeterminesParametersOfCybersecurity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device code.
        /// </summary>
        public static string DeviceCode {
            get {
                return ResourceManager.GetString("DeviceCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access denied to device &apos;{0}&apos; section &apos;{1}&apos;..
        /// </summary>
        public static string DeviceSectionError {
            // This text is a composite format string with two placeholders. {0} is the device and
            // {1} is the section, in that order. Translations may move the placeholders but must
            // keep both indices, or string.Format drops a value or throws.
            get {
                return ResourceManager.GetString("DeviceSectionError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No allowed service-level agreement for device &apos;{0}&apos;..
        /// </summary>
        public static string DeviceSLAError {
            // This is a composite format string with one placeholder, {0}, for the device. A
            // translation that adds a second index would throw when it is formatted with a single
            // argument.
            get {
                return ResourceManager.GetString("DeviceSLAError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Provide warning if some of devices will be out of warranty within a defined number of days.
        /// </summary>
        public static string DevicesWarrantyAlertDescription {
            // This is the description that pairs with DevicesWarrantyAlertName and
            // DevicesWarrantyAlertSqlScript. The "defined number of days" it mentions is the {0}
            // argument of that query.
            get {
                return ResourceManager.GetString("DevicesWarrantyAlertDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Out of device warranty.
        /// </summary>
        public static string DevicesWarrantyAlertName {
            // This is the name that pairs with the warranty alert description and its query
            // template.
            get {
                return ResourceManager.GetString("DevicesWarrantyAlertName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to select od.id_object, dd.name, od.name, od.tag, ts.checked, ts.datetime, used.name  from  dm_devices dd  left  merge join od_objects od   on dd.id_object = od.id_object  left  merge join tickets_sections2 ts   on od.id_section = ts.id_section and dd.id = ts.id_device  left  merge join od_objects used   on od.object_used_by = used.id_object  where ts.checked = 1 and isnull(ts.datetime,getdate()) &lt;= dateadd(dd, {0}, getdate()).
        /// </summary>
        public static string DevicesWarrantyAlertSqlScript {
            // Although it is fetched like any other localized text, this value is a SQL query.
            // Every culture's resource file must hold the same executable statement. A translated
            // or reworded entry would change the query that runs for that language, not just the
            // wording shown.
            get {
                return ResourceManager.GetString("DevicesWarrantyAlertSqlScript", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Displays entries from all diagnostic logs stored in the database..
        /// </summary>
        public static string DiagnosticsLogDescription {
            // This is the description that pairs with DiagnosticsLogName and
            // DiagnosticsLogSqlScript.
            get {
                return ResourceManager.GetString("DiagnosticsLogDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Diagnostics log.
        /// </summary>
        public static string DiagnosticsLogName {
            get {
                return ResourceManager.GetString("DiagnosticsLogName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to select isnull(client_hostname,&apos;&apos;) + &apos; &apos; + isnull(plugin_name,&apos;&apos;) + &apos;: &apos; + isnull(action,&apos;&apos;) as message, log_time, msg_type, context_ref, owner_ref, id_object &apos;object&apos; from diag_logs where context_ref = &apos;{0}&apos; order by log_time desc.
        /// </summary>
        public static string DiagnosticsLogSqlScript {
            // This value is also a SQL query, so every culture's resource file must hold the same
            // statement. It is not text to translate.
            get {
                return ResourceManager.GetString("DiagnosticsLogSqlScript", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Diagram failed to be finished.
        /// </summary>
        public static string DiagramFailedToLoad {
            get {
                return ResourceManager.GetString("DiagramFailedToLoad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Diary.
        /// </summary>
        public static string Diary {
            get {
                return ResourceManager.GetString("Diary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overview of diary records.
        /// </summary>
        public static string DiaryGrid_DefaultState {
            // The underscore in the key is part of the resource name and has to be kept exactly.
            get {
                return ResourceManager.GetString("DiaryGrid_DefaultState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Difference.
        /// </summary>
        public static string Difference {
            get {
                return ResourceManager.GetString("Difference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Values do not correspond.
        /// </summary>
        public static string DifferentValues {
            get {
                return ResourceManager.GetString("DifferentValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Content digitally signed.
        /// </summary>
        public static string DigitallySigned {
            get {
                return ResourceManager.GetString("DigitallySigned", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Direct.
        /// </summary>
        public static string Direct {
            get {
                return ResourceManager.GetString("Direct", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Directional.
        /// </summary>
        public static string Directional {
            get {
                return ResourceManager.GetString("Directional", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Direct subordinate.
        /// </summary>
        public static string DirectSubordinate {
            get {
                return ResourceManager.GetString("DirectSubordinate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable.
        /// </summary>
        public static string Disable {
            get {
                return ResourceManager.GetString("Disable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disabled.
        /// </summary>
        public static string Disabled {
            get {
                return ResourceManager.GetString("Disabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Discard.
        /// </summary>
        public static string Discard {
            get {
                return ResourceManager.GetString("Discard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Discard your changes?.
        /// </summary>
        public static string DiscardYourChanges {
            get {
                return ResourceManager.GetString("DiscardYourChanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disclaimer.
        /// </summary>
        public static string Disclaimer {
            get {
                return ResourceManager.GetString("Disclaimer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Discover what is new in MIMEREX.
        /// </summary>
        public static string DiscoverWhatIsNew {
            // The product name is part of the stored text rather than a placeholder, so every
            // translation has to spell it out itself.
            get {
                return ResourceManager.GetString("DiscoverWhatIsNew", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dispatcher.
        /// </summary>
        public static string dispatcher {
            // The lower-case property name matches a lower-case resource key. The lookup compares
            // keys exactly, so changing the case on one side only makes the getter return null.
            get {
                return ResourceManager.GetString("dispatcher", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Display.
        /// </summary>
        public static string Display {
            get {
                return ResourceManager.GetString("Display", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Displayed in tree.
        /// </summary>
        public static string DisplayInTree {
            get {
                return ResourceManager.GetString("DisplayInTree", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Display mode.
        /// </summary>
        public static string DisplayMode {
            get {
                return ResourceManager.GetString("DisplayMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Display ticket.
        /// </summary>
        public static string DisplayTicket {
            get {
                return ResourceManager.GetString("DisplayTicket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Document.
        /// </summary>
        public static string Document {
            get {
                return ResourceManager.GetString("Document", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Documentation URL.
        /// </summary>
        public static string DocumentationURL {
            get {
                return ResourceManager.GetString("DocumentationURL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Document can be tied to &apos;{0}&apos; or to &apos;{1}&apos; at the same time. Please uncheck the relevant attribute option..
        /// </summary>
        public static string DocumentCanBeTiedTo {
            // This is a composite format string whose two placeholders, {0} and {1}, name the two
            // attribute options being contrasted. Both must stay in every translation.
            get {
                return ResourceManager.GetString("DocumentCanBeTiedTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Document confirmation warning.
        /// </summary>
        public static string DocumentConfirmationWarning {
            get {
                return ResourceManager.GetString("DocumentConfirmationWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Document could not be linked. The combination of document name and version must be unique. A document with this combination already exists in selected location..
        /// </summary>
        public static string DocumentCouldNotBeLinked {
            // This message describes uniqueness of the name and version pair per location. The
            // text has no placeholders, so no values are formatted into it.
            get {
                return ResourceManager.GetString("DocumentCouldNotBeLinked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Document could not be loaded..
        /// </summary>
        public static string DocumentCouldNotBeLoaded {
            get {
                return ResourceManager.GetString("DocumentCouldNotBeLoaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Document could not be removed..
        /// </summary>
        public static string DocumentCouldNotBeRemoved {
            get {
                return ResourceManager.GetString("DocumentCouldNotBeRemoved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Document could not be restored..
        /// </summary>
        public static string DocumentCouldNotBeRestored {
            get {
                return ResourceManager.GetString("DocumentCouldNotBeRestored", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Document does not exist..
        /// </summary>
        public static string DocumentDoesntExist {
            get {
                return ResourceManager.GetString("DocumentDoesntExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File.
        /// </summary>
        public static string DocumentFile {
            get {
                return ResourceManager.GetString("DocumentFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Document folder.
        /// </summary>
        public static string DocumentFolder {
            get {
                return ResourceManager.GetString("DocumentFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Value has to be unique within the same folder..
        /// </summary>
        public static string DocumentFolderNameAlreadyUsed {
            // This message is shown for a uniqueness rule within one folder. The rule itself is
            // enforced elsewhere, and this entry is only the text.
            get {
                return ResourceManager.GetString("DocumentFolderNameAlreadyUsed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specific feature that limits the list of departments for assigning document folder rights to a department’s member. When this feature is available and enabled, the actor can give document folder rights only to the departments he/she is a member of. Providing that actor also have the right to assign document folder rights, otherwise the feature have no effect..
        /// </summary>
        public static string DocumentFolderRights_StateString {
            // This is a long help text with no placeholders, so it can be shown as is without
            // formatting.
            get {
                return ResourceManager.GetString("DocumentFolderRights_StateString", resourceCulture);
            }
        }
        
        /// <summary>
        /// Unlike its neighbours, this property has no summary. It still follows the same rule: the
        /// key "DocumentFolders" has to exist in the resource file, or the getter returns null.
        /// </summary>
        public static string DocumentFolders {
            get {
                return ResourceManager.GetString("DocumentFolders", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specific feature that limits the list of the folders and impacts also exported data in the &apos;Exports for managers&apos;. Actor sees only selected folders in the grid of document folders and the results are also filtered accordingly.
        ///The feature should be turned on only if the actor has Document - assigning rights to document folders right. However, the feature itself doesn&apos;t impact assigning of folder rights. This feature is typically used for colleagues from external organizations to whom the actor has to assign folder rights so they can work with document region..
        /// </summary>
        public static string DocumentFolders_StateString {
            // This help text contains a line break between its two paragraphs. Its quotes are
            // stored as plain apostrophes, which the doc comment shows escaped as &apos;.
            get {
                return ResourceManager.GetString("DocumentFolders_StateString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Document &apos;{0}&apos; in PDF format has been downloaded.
        ///You can continue working..
        /// </summary>
        public static string DocumentInPdfWasDownloaded {
            // {0} receives the document name. The stored text contains a line break, so the place
            // where it is shown has to preserve newlines for the second sentence to appear on its
            // own line.
            get {
                return ResourceManager.GetString("DocumentInPdfWasDownloaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Document name.
        /// </summary>
        public static string DocumentName {
            get {
                return ResourceManager.GetString("DocumentName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Document number.
        /// </summary>
        public static string DocumentNumber {
            get {
                return ResourceManager.GetString("DocumentNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Documents.
        /// </summary>
        public static string Documents {
            get {
                return ResourceManager.GetString("Documents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Document type.
        /// </summary>
        public static string DocumentType {
            get {
                return ResourceManager.GetString("DocumentType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Document vendor.
        /// </summary>
        public static string DocumentVendor {
            get {
                return ResourceManager.GetString("DocumentVendor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Domain.
        /// </summary>
        public static string Domain {
            get {
                return ResourceManager.GetString("Domain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This domain is unauthorized for you..
        /// </summary>
        public static string DomainIsNotAllowed {
            // This is a complete sentence ending in a period, meant to be shown as is.
            get {
                return ResourceManager.GetString("DomainIsNotAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Done.
        /// </summary>
        public static string Done {
            get {
                return ResourceManager.GetString("Done", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not change email button will be added automatically.
        /// </summary>
        public static string DoNotChangeEmailButtonWillBeAddedAutomatically {
            get {
                return ResourceManager.GetString("DoNotChangeEmailButtonWillBeAddedAutomatically", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not change button will be added automatically.
        /// </summary>
        public static string DoNotChangeFormButtonWillBeAddedAutomatically {
            // This has the same text as DoNotChangeWillBeAddedAutomatically, but it is looked up
            // under its own key.
            get {
                return ResourceManager.GetString("DoNotChangeFormButtonWillBeAddedAutomatically", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not change button will be added automatically.
        /// </summary>
        public static string DoNotChangeWillBeAddedAutomatically {
            // This has the same text as DoNotChangeFormButtonWillBeAddedAutomatically, but it is a
            // separate resource entry.
            get {
                return ResourceManager.GetString("DoNotChangeWillBeAddedAutomatically", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not disturb.
        /// </summary>
        public static string DoNotDisturb {
            get {
                return ResourceManager.GetString("DoNotDisturb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not browse the relations.
        /// </summary>
        public static string DontBrowseRelations {
            get {
                return ResourceManager.GetString("DontBrowseRelations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not change solver.
        /// </summary>
        public static string DontChangeSolver {
            get {
                return ResourceManager.GetString("DontChangeSolver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not change state.
        /// </summary>
        public static string DontChangeState {
            get {
                return ResourceManager.GetString("DontChangeState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not charge.
        /// </summary>
        public static string DontCharge {
            get {
                return ResourceManager.GetString("DontCharge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You don&apos;t have permission to Close selected ticket..
        /// </summary>
        public static string DontHavePermissionToClose {
            // The text ends with its own period before the closing one shown in the doc comment,
            // so callers should not append punctuation.
            get {
                return ResourceManager.GetString("DontHavePermissionToClose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You don&apos;t have permission to delete objects..
        /// </summary>
        public static string DontHavePermissionToDeleteObjects {
            // This is a complete sentence with a period included, ready to show without additions.
            get {
                return ResourceManager.GetString("DontHavePermissionToDeleteObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You don&apos;t have permission to access the selected ticket..
        /// </summary>
        public static string DontHavePermissionToObject {
            get {
                return ResourceManager.GetString("DontHavePermissionToObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You don&apos;t have the rights to read the selected ticket..
        /// </summary>
        public static string DontHavePermissionToReadObject {
            get {
                return ResourceManager.GetString("DontHavePermissionToReadObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You don&apos;t have the rights to read the selected asset..
        /// </summary>
        public static string DontHaveThisAsset {
            get {
                return ResourceManager.GetString("DontHaveThisAsset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not insert empty lines.
        /// </summary>
        public static string DontInsertEmptyLines {
            get {
                return ResourceManager.GetString("DontInsertEmptyLines", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Don&apos;t notify user.
        /// </summary>
        public static string DontNotifyUser {
            get {
                return ResourceManager.GetString("DontNotifyUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Don&apos;t send.
        /// </summary>
        public static string DontSendNotification {
            // DontSendNotification and DontSendOption share the text "Don't send" under separate
            // keys, so each use can be translated on its own.
            get {
                return ResourceManager.GetString("DontSendNotification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Don&apos;t send.
        /// </summary>
        public static string DontSendOption {
            // This is the same text as DontSendNotification but a separate key. Translators may
            // word the two differently.
            get {
                return ResourceManager.GetString("DontSendOption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Don&apos;t show again.
        /// </summary>
        public static string DontShowAgain {
            get {
                return ResourceManager.GetString("DontShowAgain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Don&apos;t use custom form.
        /// </summary>
        public static string DontUseCustomForm {
            get {
                return ResourceManager.GetString("DontUseCustomForm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ....
        /// </summary>
        public static string Dots {
            get {
                return ResourceManager.GetString("Dots", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dotted.
        /// </summary>
        public static string Dotted {
            get {
                return ResourceManager.GetString("Dotted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Down.
        /// </summary>
        public static string Down {
            get {
                return ResourceManager.GetString("Down", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download.
        /// </summary>
        public static string Download {
            get {
                return ResourceManager.GetString("Download", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download document for translation.
        /// </summary>
        public static string DownloadDocumentForTranslation {
            get {
                return ResourceManager.GetString("DownloadDocumentForTranslation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download from internet.
        /// </summary>
        public static string DownloadFromInternet {
            get {
                return ResourceManager.GetString("DownloadFromInternet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you really want to delete all selected items?.
        /// </summary>
        public static string DoYouReallyWantToDeleteAllSelectedItems {
            get {
                return ResourceManager.GetString("DoYouReallyWantToDeleteAllSelectedItems", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you really want to remove all selected items?.
        /// </summary>
        public static string DoYouReallyWantToRemoveAllSelectedItems {
            get {
                return ResourceManager.GetString("DoYouReallyWantToRemoveAllSelectedItems", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you really want to remove selected entity?.
        /// </summary>
        public static string DoYouReallyWantToRemoveSelectedEntity {
            get {
                return ResourceManager.GetString("DoYouReallyWantToRemoveSelectedEntity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you really want ticket change its state? (Only if you did not receive an email message from MIMEREX).
        /// </summary>
        public static string DoYouWantChangeTicketState {
            // The product name is written into the text, and the parenthesized condition is part
            // of the prompt. It is not a separate string.
            get {
                return ResourceManager.GetString("DoYouWantChangeTicketState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to delete script?.
        /// </summary>
        public static string DoYouWantDeleteScript {
            get {
                return ResourceManager.GetString("DoYouWantDeleteScript", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to remove selected act?.
        /// </summary>
        public static string DoYouWantRemoveSelectedAct {
            get {
                return ResourceManager.GetString("DoYouWantRemoveSelectedAct", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to remove this item?.
        /// </summary>
        public static string DoYouWantRemoveThisItem {
            get {
                return ResourceManager.GetString("DoYouWantRemoveThisItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to replace scheme?.
        /// </summary>
        public static string DoYouWantReplaceScheme {
            get {
                return ResourceManager.GetString("DoYouWantReplaceScheme", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to change activation key?.
        /// </summary>
        public static string DoYouWantToChangeActivationKey {
            get {
                return ResourceManager.GetString("DoYouWantToChangeActivationKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to change cost center?.
        /// </summary>
        public static string DoYouWantToChangeCostCenter {
            get {
                return ResourceManager.GetString("DoYouWantToChangeCostCenter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to continue and import only valid records?.
        /// </summary>
        public static string DoYouWantToContinueAndImportOnlyValidRecords {
            // This is a question shown before an import that has invalid rows. The text has no
            // count placeholder.
            get {
                return ResourceManager.GetString("DoYouWantToContinueAndImportOnlyValidRecords", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to delete application?.
        /// </summary>
        public static string DoYouWantToDeleteApplication {
            get {
                return ResourceManager.GetString("DoYouWantToDeleteApplication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to delete permanently?.
        /// </summary>
        public static string DoYouWantToDeletePermanently {
            get {
                return ResourceManager.GetString("DoYouWantToDeletePermanently", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you really want to delete selected connections?.
        /// </summary>
        public static string DoYouWantToDeleteSelectedConnections {
            get {
                return ResourceManager.GetString("DoYouWantToDeleteSelectedConnections", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you really want to delete selected webhooks?.
        /// </summary>
        public static string DoYouWantToDeleteSelectedWebhooks {
            get {
                return ResourceManager.GetString("DoYouWantToDeleteSelectedWebhooks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to remove language?.
        /// </summary>
        public static string DoYouWantToRemoveLanguage {
            get {
                return ResourceManager.GetString("DoYouWantToRemoveLanguage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to remove this opening hour?.
        /// </summary>
        public static string DoYouWantToRemoveOpeningHour {
            get {
                return ResourceManager.GetString("DoYouWantToRemoveOpeningHour", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to remove selected opening hours?.
        /// </summary>
        public static string DoYouWantToRemoveOpeningHours {
            get {
                return ResourceManager.GetString("DoYouWantToRemoveOpeningHours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to replace existing application with new one?.
        /// </summary>
        public static string DoYouWantToReplaceExistingApplication {
            get {
                return ResourceManager.GetString("DoYouWantToReplaceExistingApplication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to reset both feedback and views?.
        /// </summary>
        public static string DoYouWantToResetBothFeedbackAndViews {
            get {
                return ResourceManager.GetString("DoYouWantToResetBothFeedbackAndViews", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you wish to copy section with sub tree hierarchy?.
        /// </summary>
        public static string DoYouWishToCopySectionWithSubTree {
            // This question pairs with DoYouWishToDownloadSectionWithSubTree, and both ask about
            // the sub tree hierarchy.
            get {
                return ResourceManager.GetString("DoYouWishToCopySectionWithSubTree", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you wish to download all sections?.
        /// </summary>
        public static string DoYouWishToDownloadAllSections {
            get {
                return ResourceManager.GetString("DoYouWishToDownloadAllSections", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you wish to download all templates?.
        /// </summary>
        public static string DoYouWishToDownloadAllTemplates {
            get {
                return ResourceManager.GetString("DoYouWishToDownloadAllTemplates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you wish to download section with sub tree hierarchy?.
        /// </summary>
        public static string DoYouWishToDownloadSectionWithSubTree {
            get {
                return ResourceManager.GetString("DoYouWishToDownloadSectionWithSubTree", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you wish to download selected templates with subtree?.
        /// </summary>
        public static string DoYouWishToDownloadSelectedTemplatesWithSubtree {
            get {
                return ResourceManager.GetString("DoYouWishToDownloadSelectedTemplatesWithSubtree", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you wish to replace them?.
        /// </summary>
        public static string DoYouWishToReplaceThem {
            // The prompt refers to "them" without naming anything, so it has to be shown next to
            // text that says what would be replaced.
            get {
                return ResourceManager.GetString("DoYouWishToReplaceThem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Drag files here.
        /// </summary>
        public static string DragFilesHere {
            get {
                return ResourceManager.GetString("DragFilesHere", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Drag items from column to be grouped by that column.
        /// </summary>
        public static string DragItemsFromColumn {
            get {
                return ResourceManager.GetString("DragItemsFromColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Drag to reorder.
        /// </summary>
        public static string DragToReorder {
            get {
                return ResourceManager.GetString("DragToReorder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Form has unsaved changes and if you continue and close the drawer changes will be lost.
        ///To save changes you have to clik on &apos;Save&apos; button in the form. Select &apos;Discard&apos; to close the drawer and discard changes in the form..
        /// </summary>
        public static string DrawerUnsavedChangesWarning {
            // This is a two-line warning that names the buttons 'Save' and 'Discard'. Those words
            // must match the captions of the actual buttons in each language, so it should be
            // translated together with the Save and Discard entries.
            get {
                return ResourceManager.GetString("DrawerUnsavedChangesWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Drawing and security.
        /// </summary>
        public static string DrawsLicense {
            // The key names a license, while the text reads "Drawing and security".
            get {
                return ResourceManager.GetString("DrawsLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Drawing and security license number.
        /// </summary>
        public static string DrawsLicenseNumber {
            get {
                return ResourceManager.GetString("DrawsLicenseNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Due date.
        /// </summary>
        public static string DueDate {
            get {
                return ResourceManager.GetString("DueDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Duplicate.
        /// </summary>
        public static string Duplicate {
            get {
                return ResourceManager.GetString("Duplicate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Replace existing.
        /// </summary>
        public static string DuplicateExisting {
            // The key says Duplicate, while the text reads "Replace existing".
            get {
                return ResourceManager.GetString("DuplicateExisting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to If checked, duplicated object will be with the same name but will have another ID. If unchecked, values from duplicated object will be overwritten.
        ///If checked, duplicated process will be with the same name but will have another ID. If unchecked, values from duplicated process will be overwritten.
        ///Warning: if duplicating process is made across organization instances, IDs have to be the same..
        /// </summary>
        public static string DuplicateExistingDescription {
            // The text holds three lines, one each for objects, processes and cross-instance
            // duplication. Whoever displays it has to keep the newlines for it to read correctly.
            get {
                return ResourceManager.GetString("DuplicateExistingDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Replace exiting object.
        /// </summary>
        public static string DuplicateExistingObject {
            // The shown text reads "exiting" where its siblings read "existing". It is the value
            // returned for this key.
            get {
                return ResourceManager.GetString("DuplicateExistingObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Replace existing process.
        /// </summary>
        public static string DuplicateExistingProcess {
            get {
                return ResourceManager.GetString("DuplicateExistingProcess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Duplicating process
        ///.
        /// </summary>
        public static string DuplicatingProcess {
            // The stored value ends with a line break before the final period, so the display text
            // is not a bare "Duplicating process". Comparing it with a plain literal will not
            // match.
            get {
                return ResourceManager.GetString("DuplicatingProcess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit.
        /// </summary>
        public static string Edit {
            get {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit connection.
        /// </summary>
        public static string EditConnection {
            get {
                return ResourceManager.GetString("EditConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit event.
        /// </summary>
        public static string EditEvent {
            get {
                return ResourceManager.GetString("EditEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit field.
        /// </summary>
        public static string EditField {
            get {
                return ResourceManager.GetString("EditField", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edition.
        /// </summary>
        public static string Edition {
            get {
                return ResourceManager.GetString("Edition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit knowledge.
        /// </summary>
        public static string EditKnowledge {
            get {
                return ResourceManager.GetString("EditKnowledge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit assignments.
        /// </summary>
        public static string EditLicenseAssignment {
            // The key says EditLicenseAssignment, while the text is the more general "Edit
            // assignments".
            get {
                return ResourceManager.GetString("EditLicenseAssignment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Define related devices.
        /// </summary>
        public static string EditLicenseRelation {
            // The key says EditLicenseRelation, while the text reads "Define related devices".
            get {
                return ResourceManager.GetString("EditLicenseRelation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit link.
        /// </summary>
        public static string EditLink {
            get {
                return ResourceManager.GetString("EditLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit list of values.
        /// </summary>
        public static string EditListOfValues {
            get {
                return ResourceManager.GetString("EditListOfValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit message template.
        /// </summary>
        public static string EditMessageTemplate {
            get {
                return ResourceManager.GetString("EditMessageTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit notification template.
        /// </summary>
        public static string EditNotificationTemplate {
            get {
                return ResourceManager.GetString("EditNotificationTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit numeric sequence.
        /// </summary>
        public static string EditNumericSequence {
            get {
                return ResourceManager.GetString("EditNumericSequence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit object type.
        /// </summary>
        public static string EditObjectType {
            get {
                return ResourceManager.GetString("EditObjectType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit operating hours.
        /// </summary>
        public static string EditOperatingHours {
            get {
                return ResourceManager.GetString("EditOperatingHours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit organization details.
        /// </summary>
        public static string EditOrganization {
            get {
                return ResourceManager.GetString("EditOrganization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit process.
        /// </summary>
        public static string EditProcess {
            get {
                return ResourceManager.GetString("EditProcess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit product.
        /// </summary>
        public static string EditProduct {
            get {
                return ResourceManager.GetString("EditProduct", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit property.
        /// </summary>
        public static string EditProperty {
            get {
                return ResourceManager.GetString("EditProperty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit property value.
        /// </summary>
        public static string EditPropertyValue {
            get {
                return ResourceManager.GetString("EditPropertyValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit property values.
        /// </summary>
        public static string EditPropertyValues {
            get {
                return ResourceManager.GetString("EditPropertyValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit relation.
        /// </summary>
        public static string EditRelation {
            get {
                return ResourceManager.GetString("EditRelation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit relation type.
        /// </summary>
        public static string EditRelationType {
            get {
                return ResourceManager.GetString("EditRelationType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit right.
        /// </summary>
        public static string EditRight {
            get {
                return ResourceManager.GetString("EditRight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit rights.
        /// </summary>
        public static string EditRights {
            get {
                return ResourceManager.GetString("EditRights", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit scheme.
        /// </summary>
        public static string EditScheme {
            get {
                return ResourceManager.GetString("EditScheme", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit service team member.
        /// </summary>
        public static string EditServiceTeamMember {
            get {
                return ResourceManager.GetString("EditServiceTeamMember", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit service team member roles.
        /// </summary>
        public static string EditServiceTeamRoles {
            get {
                return ResourceManager.GetString("EditServiceTeamRoles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit signature.
        /// </summary>
        public static string EditSignature {
            get {
                return ResourceManager.GetString("EditSignature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit SLA.
        /// </summary>
        public static string EditSLA {
            get {
                return ResourceManager.GetString("EditSLA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit software license.
        /// </summary>
        public static string EditSoftwareLicense {
            get {
                return ResourceManager.GetString("EditSoftwareLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit state.
        /// </summary>
        public static string EditState {
            get {
                return ResourceManager.GetString("EditState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit template.
        /// </summary>
        public static string EditTemplate {
            get {
                return ResourceManager.GetString("EditTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit user.
        /// </summary>
        public static string EditUser {
            get {
                return ResourceManager.GetString("EditUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit value.
        /// </summary>
        public static string EditValue {
            get {
                return ResourceManager.GetString("EditValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Effective.
        /// </summary>
        public static string Effective {
            get {
                return ResourceManager.GetString("Effective", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to External app client (tenant) ID.
        /// </summary>
        public static string EgClientTenantId {
            // This is a label for a tenant ID field. The value the user enters is stored
            // elsewhere, and this entry returns only the caption.
            get {
                return ResourceManager.GetString("EgClientTenantId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exchange EWS server URL.
        /// </summary>
        public static string EgEwsServer {
            // This is the caption for a server URL field. Only the label is localized, never the
            // URL itself.
            get {
                return ResourceManager.GetString("EgEwsServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Service level agreement (hours).
        /// </summary>
        public static string EgSlaHours {
            // The caption states the unit as hours. Any translation has to keep the same unit that
            // the field actually stores.
            get {
                return ResourceManager.GetString("EgSlaHours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to EHF is not activated for this persona.
        /// </summary>
        public static string EHFNotActivated {
            // The abbreviation is kept literally in the text and is not expanded in any culture's
            // value shown here.
            get {
                return ResourceManager.GetString("EHFNotActivated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Electronic handover forms.
        /// </summary>
        public static string ElectronicHandoverForms {
            get {
                return ResourceManager.GetString("ElectronicHandoverForms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Email.
        /// </summary>
        public static string Email {
            get {
                return ResourceManager.GetString("Email", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to E-mail.
        /// </summary>
        public static string Email2 {
            // Email and Email2 are different keys with different spellings, "Email" and "E-mail".
            // Which one appears depends on which property a view reads.
            get {
                return ResourceManager.GetString("Email2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Email for sending alerts summary.
        /// </summary>
        public static string EmailForSendingSummaryNotifications {
            get {
                return ResourceManager.GetString("EmailForSendingSummaryNotifications", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Email of distribution group.
        /// </summary>
        public static string EmailOfDistributionGroup {
            get {
                return ResourceManager.GetString("EmailOfDistributionGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to E-mail address on SMTP server.
        /// </summary>
        public static string EmailOnSMTP {
            get {
                return ResourceManager.GetString("EmailOnSMTP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Contact e-mail.
        /// </summary>
        public static string EmailRequester {
            // The key is EmailRequester, and the text is "Contact e-mail".
            get {
                return ResourceManager.GetString("EmailRequester", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to E-mail signature.
        /// </summary>
        public static string EmailSignature {
            get {
                return ResourceManager.GetString("EmailSignature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to E-mail signatures.
        /// </summary>
        public static string EmailSignatures {
            get {
                return ResourceManager.GetString("EmailSignatures", resourceCulture);
            }
        }
    }
}
