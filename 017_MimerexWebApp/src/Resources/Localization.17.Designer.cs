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
        ///   Looks up a localized string similar to Feedback rating5.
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
    }
}
