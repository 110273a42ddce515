namespace Mimerex.WebApp.Resources {
    
    
    // Keys the code uses that no other piece declares; their texts are in Localization.resx.
    public partial class Localization {
        
        /// <summary>
        ///   Looks up a localized string similar to Delete responsibilities title.
        /// </summary>
        public static string DeleteResponsibilitiesTitle {
            get {
                return ResourceManager.GetString("DeleteResponsibilitiesTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Feedback checkbox.
        /// </summary>
        public static string FeedbackCheckbox {
            get {
                return ResourceManager.GetString("FeedbackCheckbox", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Feedback dropdown.
        /// </summary>
        public static string FeedbackDropdown {
            get {
                return ResourceManager.GetString("FeedbackDropdown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rating (1-5).
        /// </summary>
        public static string FeedbackRating5 {
            get {
                return ResourceManager.GetString("FeedbackRating5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Feedback text.
        /// </summary>
        public static string FeedbackText {
            get {
                return ResourceManager.GetString("FeedbackText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Feedback text area.
        /// </summary>
        public static string FeedbackTextArea {
            get {
                return ResourceManager.GetString("FeedbackTextArea", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import user objects from microsoft entra id.
        /// </summary>
        public static string ImportUserObjectsFromMicrosoftEntraId {
            get {
                return ResourceManager.GetString("ImportUserObjectsFromMicrosoftEntraId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ticket type.
        /// </summary>
        public static string TicketType {
            get {
                return ResourceManager.GetString("TicketType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow different values.
        /// </summary>
        public static string AllowDifferentValues {
            get {
                return ResourceManager.GetString("AllowDifferentValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send to the person responsible for the asset check.
        /// </summary>
        public static string AssetCheckResponsible {
            get {
                return ResourceManager.GetString("AssetCheckResponsible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Automatic assignment filter.
        /// </summary>
        public static string AutomaticAssignmentFilter {
            get {
                return ResourceManager.GetString("AutomaticAssignmentFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change the activation key in the assignments too.
        /// </summary>
        public static string ChangeActivationKeyInAssignments {
            get {
                return ResourceManager.GetString("ChangeActivationKeyInAssignments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change the cost center in the assignments too.
        /// </summary>
        public static string ChangeCostCenterInAssignments {
            get {
                return ResourceManager.GetString("ChangeCostCenterInAssignments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Chat model name.
        /// </summary>
        public static string ChatModelName {
            get {
                return ResourceManager.GetString("ChatModelName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cyclic.
        /// </summary>
        public static string Cyclic {
            get {
                return ResourceManager.GetString("Cyclic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save documents to.
        /// </summary>
        public static string DocumentSavingType {
            get {
                return ResourceManager.GetString("DocumentSavingType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Embeddings model name.
        /// </summary>
        public static string EmbeddingsModelName {
            get {
                return ResourceManager.GetString("EmbeddingsModelName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hidden.
        /// </summary>
        public static string Hidden {
            get {
                return ResourceManager.GetString("Hidden", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load document.
        /// </summary>
        public static string LoadDocument {
            get {
                return ResourceManager.GetString("LoadDocument", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mark linked objects as related.
        /// </summary>
        public static string MarkLinkedNodesAsRelated {
            get {
                return ResourceManager.GetString("MarkLinkedNodesAsRelated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum number of objects from destination to source.
        /// </summary>
        public static string MaxNumberOfNodesDestinationToSource {
            get {
                return ResourceManager.GetString("MaxNumberOfNodesDestinationToSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum number of objects from source to destination.
        /// </summary>
        public static string MaxNumberOfNodesSourceToDestination {
            get {
                return ResourceManager.GetString("MaxNumberOfNodesSourceToDestination", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Move from the original object.
        /// </summary>
        public static string MoveFromOrigin {
            get {
                return ResourceManager.GetString("MoveFromOrigin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Multiplicity.
        /// </summary>
        public static string Multiplicity {
            get {
                return ResourceManager.GetString("Multiplicity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not redirect.
        /// </summary>
        public static string NoRedirect {
            get {
                return ResourceManager.GetString("NoRedirect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Real time.
        /// </summary>
        public static string RealTime {
            get {
                return ResourceManager.GetString("RealTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Role.
        /// </summary>
        public static string Role {
            get {
                return ResourceManager.GetString("Role", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show all types.
        /// </summary>
        public static string ShowAllTypes {
            get {
                return ResourceManager.GetString("ShowAllTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show items in total.
        /// </summary>
        public static string ShowItemsInTotal {
            get {
                return ResourceManager.GetString("ShowItemsInTotal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show tip.
        /// </summary>
        public static string ShowTip {
            get {
                return ResourceManager.GetString("ShowTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Warn about unclassified installations.
        /// </summary>
        public static string WarnAboutUnclassifiedInstallations {
            get {
                return ResourceManager.GetString("WarnAboutUnclassifiedInstallations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Yes/no choice.
        /// </summary>
        public static string YesNoChoice {
            get {
                return ResourceManager.GetString("YesNoChoice", resourceCulture);
            }
        }
    }
}
