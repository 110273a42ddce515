namespace Mimerex.WebApp.Resources {
    using System;
    
    
    /// <summary>
    ///   Třída zdrojů fortně typovaných pro vyhledání lokalizovaných řetězců atd.
    /// </summary>
    public partial class Localization {
        
        public static string ForStateChangeUseGoToStateAndFillColumns {
            get {
                return ResourceManager.GetString("ForStateChangeUseGoToStateAndFillColumns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Przekaż.
        /// </summary>
        public static string Forward {
            get {
                return ResourceManager.GetString("Forward", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Forward the application to other departments..
        /// </summary>
        public static string ForwardRequest {
            get {
                return ResourceManager.GetString("ForwardRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Znaleziono.
        /// </summary>
        public static string Found {
            get {
                return ResourceManager.GetString("Found", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Znalezione obiekty.
        /// </summary>
        public static string FoundObjects {
            get {
                return ResourceManager.GetString("FoundObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Wolne.
        /// </summary>
        public static string Free {
            get {
                return ResourceManager.GetString("Free", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Freeware.
        /// </summary>
        public static string Freeware {
            get {
                return ResourceManager.GetString("Freeware", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Piątek.
        /// </summary>
        public static string Friday {
            get {
                return ResourceManager.GetString("Friday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Pi.
        /// </summary>
        public static string FridayShort {
            get {
                return ResourceManager.GetString("FridayShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Z.
        /// </summary>
        public static string From {
            get {
                return ResourceManager.GetString("From", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Z.
        /// </summary>
        public static string From2 {
            get {
                return ResourceManager.GetString("From2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný From documents.
        /// </summary>
        public static string FromDocument {
            get {
                return ResourceManager.GetString("FromDocument", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný From invoice description.
        /// </summary>
        public static string FromInvoiceDescription {
            get {
                return ResourceManager.GetString("FromInvoiceDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný From license activation key.
        /// </summary>
        public static string FromLicenseActivationKey {
            get {
                return ResourceManager.GetString("FromLicenseActivationKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Od Przydzielona licencja.
        /// </summary>
        public static string FromLicenseAllocatedLicense {
            get {
                return ResourceManager.GetString("FromLicenseAllocatedLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný From license document.
        /// </summary>
        public static string FromLicenseDocument {
            get {
                return ResourceManager.GetString("FromLicenseDocument", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Od Numer inwentarzowy.
        /// </summary>
        public static string FromLicenseInventoryNumber {
            get {
                return ResourceManager.GetString("FromLicenseInventoryNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Z licence language.
        /// </summary>
        public static string FromLicenseLicenseLanguage {
            get {
                return ResourceManager.GetString("FromLicenseLicenseLanguage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný From the license release.
        /// </summary>
        public static string FromLicenseLicenseMode {
            get {
                return ResourceManager.GetString("FromLicenseLicenseMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný From license coating name.
        /// </summary>
        public static string FromLicenseLicenseName {
            get {
                return ResourceManager.GetString("FromLicenseLicenseName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný From license type.
        /// </summary>
        public static string FromLicenseLicenseType {
            get {
                return ResourceManager.GetString("FromLicenseLicenseType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný From the type of link.
        /// </summary>
        public static string FromLicenseLinkType {
            get {
                return ResourceManager.GetString("FromLicenseLinkType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný From licence note.
        /// </summary>
        public static string FromLicenseNote {
            get {
                return ResourceManager.GetString("FromLicenseNote", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný From the licensed number.
        /// </summary>
        public static string FromLicenseNumber {
            get {
                return ResourceManager.GetString("FromLicenseNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný From the licensed product.
        /// </summary>
        public static string FromLicenseProduct {
            get {
                return ResourceManager.GetString("FromLicenseProduct", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný From licence product language.
        /// </summary>
        public static string FromLicenseProductLanguage {
            get {
                return ResourceManager.GetString("FromLicenseProductLanguage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný From licence item type.
        /// </summary>
        public static string FromLicenseProductType {
            get {
                return ResourceManager.GetString("FromLicenseProductType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Od Zastępujące produkty.
        /// </summary>
        public static string FromLicenseSubstituteProducts {
            get {
                return ResourceManager.GetString("FromLicenseSubstituteProducts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný From the validity of the license.
        /// </summary>
        public static string FromLicenseValidFrom {
            get {
                return ResourceManager.GetString("FromLicenseValidFrom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný From valid licenses.
        /// </summary>
        public static string FromLicenseValidLicenses {
            get {
                return ResourceManager.GetString("FromLicenseValidLicenses", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný From the validity of the license.
        /// </summary>
        public static string FromLicenseValidTo {
            get {
                return ResourceManager.GetString("FromLicenseValidTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný From supplier license.
        /// </summary>
        public static string FromLicenseVendor {
            get {
                return ResourceManager.GetString("FromLicenseVendor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný From the object.
        /// </summary>
        public static string FromObject {
            get {
                return ResourceManager.GetString("FromObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný From service catalog.
        /// </summary>
        public static string FromServiceCatalogue {
            get {
                return ResourceManager.GetString("FromServiceCatalogue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný From template.
        /// </summary>
        public static string FromTemplate {
            get {
                return ResourceManager.GetString("FromTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný From template description.
        /// </summary>
        public static string FromTemplateDescription {
            get {
                return ResourceManager.GetString("FromTemplateDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Service names, taking into account the nest up to the maximum level, must not be more than 100 characters long..
        /// </summary>
        public static string FullServiceNameTooLong {
            get {
                return ResourceManager.GetString("FullServiceNameTooLong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Do Full software detection.
        /// </summary>
        public static string FullSwDetect {
            get {
                return ResourceManager.GetString("FullSwDetect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Do Full software detection.
        /// </summary>
        public static string FullSwDetection {
            get {
                return ResourceManager.GetString("FullSwDetection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Wyszukiwanie pełnotekstowe nie jest włączone. Enable wyszukiwanie pełnotekstowe jest wymagane dla wyszukiwania pełnotekstowego..
        /// </summary>
        public static string FullTextSearchNotEnabled {
            get {
                return ResourceManager.GetString("FullTextSearchNotEnabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Wyniki wyszukiwania Full text.
        /// </summary>
        public static string FulltextSearchScore {
            get {
                return ResourceManager.GetString("FulltextSearchScore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný General.
        /// </summary>
        public static string General {
            get {
                return ResourceManager.GetString("General", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný General documents.
        /// </summary>
        public static string GeneralDocument {
            get {
                return ResourceManager.GetString("GeneralDocument", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Ogólne ustawienia dla asset managementu.
        /// </summary>
        public static string GeneralSettingsForAM {
            get {
                return ResourceManager.GetString("GeneralSettingsForAM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný General settings for message sending.
        /// </summary>
        public static string GeneralSettingsForMessageSending {
            get {
                return ResourceManager.GetString("GeneralSettingsForMessageSending", resourceCulture);
            }
        }
        
        public static string GeneralSettingsForSD {
            get {
                return ResourceManager.GetString("GeneralSettingsForSD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Generate new.
        /// </summary>
        public static string GenerateNew {
            get {
                return ResourceManager.GetString("GenerateNew", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Generate new asset labels.
        /// </summary>
        public static string GenerateNewAssetLabel {
            get {
                return ResourceManager.GetString("GenerateNewAssetLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Generate new document.
        /// </summary>
        public static string GenerateNewDocument {
            get {
                return ResourceManager.GetString("GenerateNewDocument", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Generate a new secret token.
        /// </summary>
        public static string GenerateNewSecretToken {
            get {
                return ResourceManager.GetString("GenerateNewSecretToken", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný New PDF confirmation document.
        /// </summary>
        public static string GeneratePdfConfirmationDocument {
            get {
                return ResourceManager.GetString("GeneratePdfConfirmationDocument", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Generuj secret token.
        /// </summary>
        public static string GenerateSecretToken {
            get {
                return ResourceManager.GetString("GenerateSecretToken", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Generate theme.
        /// </summary>
        public static string GenerateTheme {
            get {
                return ResourceManager.GetString("GenerateTheme", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Notifications Get.
        /// </summary>
        public static string GetNotifications {
            get {
                return ResourceManager.GetString("GetNotifications", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Get started now.
        /// </summary>
        public static string GetStartedNow {
            get {
                return ResourceManager.GetString("GetStartedNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Dany.
        /// </summary>
        public static string Given {
            get {
                return ResourceManager.GetString("Given", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Globally across all objects.
        /// </summary>
        public static string GlobalAcrossAllObjects {
            get {
                return ResourceManager.GetString("GlobalAcrossAllObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Go through.
        /// </summary>
        public static string GoThrough {
            get {
                return ResourceManager.GetString("GoThrough", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný I got it.
        /// </summary>
        public static string GotIt {
            get {
                return ResourceManager.GetString("GotIt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Go to your Microsoft Teams and add MIMEREX Alerts application..
        /// </summary>
        public static string GoToMicrosoftTeamsAndAddMIMEREX {
            get {
                return ResourceManager.GetString("GoToMicrosoftTeamsAndAddMIMEREX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Display today.
        /// </summary>
        public static string GoToToday {
            get {
                return ResourceManager.GetString("GoToToday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Permissions Graph API app registration do not contain all required values. See initial setup section to fix it..
        /// </summary>
        public static string GraphApiPermissionsNotGranted {
            get {
                return ResourceManager.GetString("GraphApiPermissionsNotGranted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Velikost písma v mřížkách (%).
        /// </summary>
        public static string GridFontSize {
            get {
                return ResourceManager.GetString("GridFontSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný It looks like it's taking so long. Please wait a moment and then try refreshing the list..
        /// </summary>
        public static string GridLoadingTimeoutItLooksLike {
            get {
                return ResourceManager.GetString("GridLoadingTimeoutItLooksLike", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Oops! Loading timed out..
        /// </summary>
        public static string GridLoadingTimeoutOops {
            get {
                return ResourceManager.GetString("GridLoadingTimeoutOops", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Tip: Try refreshing mode seconds.&lt;br&gt;&lt;br&gt;If you&apos;ve been waiting over a minute, the page may be stuck. Try reloading it with F5, or contact support..
        /// </summary>
        public static string GridLoadingTimeoutTip {
            get {
                return ResourceManager.GetString("GridLoadingTimeoutTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Group.
        /// </summary>
        public static string Group {
            get {
                return ResourceManager.GetString("Group", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Skupina.
        /// </summary>
        public static string GroupAdj {
            get {
                return ResourceManager.GetString("GroupAdj", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Skupina.
        /// </summary>
        public static string groupAdj2 {
            get {
                return ResourceManager.GetString("groupAdj2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Group name.
        /// </summary>
        public static string GroupName {
            get {
                return ResourceManager.GetString("GroupName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Group one is accessible to everyone, personal only to its author.
        /// </summary>
        public static string GroupOneIsAccessibleToEveryonePersonalOnlyToAuthor {
            get {
                return ResourceManager.GetString("GroupOneIsAccessibleToEveryonePersonalOnlyToAuthor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Skupiny i osoby.
        /// </summary>
        public static string GroupPerson {
            get {
                return ResourceManager.GetString("GroupPerson", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Groups.
        /// </summary>
        public static string Groups {
            get {
                return ResourceManager.GetString("Groups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Group/Member.
        /// </summary>
        public static string GroupSlashMember {
            get {
                return ResourceManager.GetString("GroupSlashMember", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Can guest see tickets.
        /// </summary>
        public static string GuestCanSeeTickets {
            get {
                return ResourceManager.GetString("GuestCanSeeTickets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Can guest results displayed on the help desk section design (if they are assigned to it), but their viewing and editing rights are not set by the design for inviting users. In this case, the the guest can view and edit all the results without distinguishing their categorization in sections or using the faceted navigation. The guest has the same rights as in the guest rights mode..
        /// </summary>
        public static string GuestCanSeeTicketsHint {
            get {
                return ResourceManager.GetString("GuestCanSeeTicketsHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Half day.
        /// </summary>
        public static string HalfDay {
            get {
                return ResourceManager.GetString("HalfDay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Handed over to colleague.
        /// </summary>
        public static string HandedToColleague {
            get {
                return ResourceManager.GetString("HandedToColleague", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Do przekazywania od.
        /// </summary>
        public static string HandingOverFrom {
            get {
                return ResourceManager.GetString("HandingOverFrom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Handing personalny.
        /// </summary>
        public static string HandingOverPerson {
            get {
                return ResourceManager.GetString("HandingOverPerson", resourceCulture);
            }
        }
        
        public static string HandoverProtocol {
            get {
                return ResourceManager.GetString("HandoverProtocol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Hardlock.
        /// </summary>
        public static string Hardlock {
            get {
                return ResourceManager.GetString("Hardlock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Hardware.
        /// </summary>
        public static string Hardware {
            get {
                return ResourceManager.GetString("Hardware", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Hardware from last detection.
        /// </summary>
        public static string HardwareFromLastDetection {
            get {
                return ResourceManager.GetString("HardwareFromLastDetection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Having trouble loading this part of the page? Try refreshing.
        /// </summary>
        public static string HavingTroubleLoadingPage {
            get {
                return ResourceManager.GetString("HavingTroubleLoadingPage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Help request sections.
        /// </summary>
        public static string Hd_HdSectionListCtrl {
            get {
                return ResourceManager.GetString("Hd_HdSectionListCtrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Help request section access rights.
        /// </summary>
        public static string Hd_HdSectionRightsListCtrl {
            get {
                return ResourceManager.GetString("Hd_HdSectionRightsListCtrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Help request persons.
        /// </summary>
        public static string Hd_PersonListCtrl {
            get {
                return ResourceManager.GetString("Hd_PersonListCtrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Help request person access rights.
        /// </summary>
        public static string Hd_PersonSectionRightsListCtrl {
            get {
                return ResourceManager.GetString("Hd_PersonSectionRightsListCtrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Help request sections.
        /// </summary>
        public static string HdSectionList {
            get {
                return ResourceManager.GetString("HdSectionList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Help.
        /// </summary>
        public static string Help {
            get {
                return ResourceManager.GetString("Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Hide from service catalog.
        /// </summary>
        public static string HiddenInServiceCatalogue {
            get {
                return ResourceManager.GetString("HiddenInServiceCatalogue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný System columns are hidden..
        /// </summary>
        public static string HiddenSystemColumn {
            get {
                return ResourceManager.GetString("HiddenSystemColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Hide.
        /// </summary>
        public static string Hide {
            get {
                return ResourceManager.GetString("Hide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Hide at form and asset name by template.
        /// </summary>
        public static string HideAtFormAndAsseblyNameByTemplate {
            get {
                return ResourceManager.GetString("HideAtFormAndAsseblyNameByTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Ukryj column.
        /// </summary>
        public static string HideColumn {
            get {
                return ResourceManager.GetString("HideColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Hide for all.
        /// </summary>
        public static string HideForAll {
            get {
                return ResourceManager.GetString("HideForAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Ukryj navigation pane.
        /// </summary>
        public static string HideNavigationPane {
            get {
                return ResourceManager.GetString("HideNavigationPane", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Hide news for all.
        /// </summary>
        public static string HideNewsForAll {
            get {
                return ResourceManager.GetString("HideNewsForAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Ukryj number of unread tickets.
        /// </summary>
        public static string HideNumberOfUnreadTickets {
            get {
                return ResourceManager.GetString("HideNumberOfUnreadTickets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Hide persons I&apos;m deputy of.
        /// </summary>
        public static string HidePersonsImDeputyOf {
            get {
                return ResourceManager.GetString("HidePersonsImDeputyOf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Hide usunięte.
        /// </summary>
        public static string HideRemoved {
            get {
                return ResourceManager.GetString("HideRemoved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Hide shared person details.
        /// </summary>
        public static string HideSharedPersonDetails {
            get {
                return ResourceManager.GetString("HideSharedPersonDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Hide the rest of message.
        /// </summary>
        public static string HideTheRestOfMessage {
            get {
                return ResourceManager.GetString("HideTheRestOfMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Drag the cursor below to create a new object.
        /// </summary>
        public static string HintCreateNewKnowledge {
            get {
                return ResourceManager.GetString("HintCreateNewKnowledge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Or hover the cursor at the space to see the object..
        /// </summary>
        public static string HintSeeKnowledge {
            get {
                return ResourceManager.GetString("HintSeeKnowledge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Holiday region refresh was queued..
        /// </summary>
        public static string HolidayRegionRefreshQueuedToastMessage {
            get {
                return ResourceManager.GetString("HolidayRegionRefreshQueuedToastMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Holiday refresh queued..
        /// </summary>
        public static string HolidayRegionRefreshQueuedToastTitle {
            get {
                return ResourceManager.GetString("HolidayRegionRefreshQueuedToastTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Warning! Holiday calendar is outdated. Remove obsolete holidays and add new ones in the Holiday calendars section.
        /// </summary>
        public static string HolidayRegionRefreshWarning {
            get {
                return ResourceManager.GetString("HolidayRegionRefreshWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Home.
        /// </summary>
        public static string Home {
            get {
                return ResourceManager.GetString("Home", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Hour.
        /// </summary>
        public static string Hour {
            get {
                return ResourceManager.GetString("Hour", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný hours.
        /// </summary>
        public static string hours {
            get {
                return ResourceManager.GetString("hours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný hours ago.
        /// </summary>
        public static string HoursFromTicketCreation {
            get {
                return ResourceManager.GetString("HoursFromTicketCreation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Hours in opening hours.
        /// </summary>
        public static string HoursInOpeningHours {
            get {
                return ResourceManager.GetString("HoursInOpeningHours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný hh:mm.
        /// </summary>
        public static string HoursMinutesPlaceholder {
            get {
                return ResourceManager.GetString("HoursMinutesPlaceholder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný hh:mm (e.g. 40:00 or 00:30).
        /// </summary>
        public static string HoursMinutesPlaceholderLonger {
            get {
                return ResourceManager.GetString("HoursMinutesPlaceholderLonger", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Hours per day.
        /// </summary>
        public static string HoursPerDay {
            get {
                return ResourceManager.GetString("HoursPerDay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný HTML.
        /// </summary>
        public static string HTML {
            get {
                return ResourceManager.GetString("HTML", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Typ wypisu HTML.
        /// </summary>
        public static string HtmlFontType {
            get {
                return ResourceManager.GetString("HtmlFontType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný HTML link.
        /// </summary>
        public static string HtmlLink {
            get {
                return ResourceManager.GetString("HtmlLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Metoda detekcji sprzętu.
        /// </summary>
        public static string HwDetectMethod {
            get {
                return ResourceManager.GetString("HwDetectMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný HW scan.
        /// </summary>
        public static string HWScanDetails {
            get {
                return ResourceManager.GetString("HWScanDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Hardware scan details are able to limit the number of scanned entities. .
        /// </summary>
        public static string HwScanDetailsDescription {
            get {
                return ResourceManager.GetString("HwScanDetailsDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný SQL Where Condition.
        /// </summary>
        public static string HwScanDetailsSqlQuery {
            get {
                return ResourceManager.GetString("HwScanDetailsSqlQuery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Icon.
        /// </summary>
        public static string Icon {
            get {
                return ResourceManager.GetString("Icon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný This icon is used on sections. Before deleting you need to choose a substitution for sections.
        /// </summary>
        public static string IconIsUsedOnSection {
            get {
                return ResourceManager.GetString("IconIsUsedOnSection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Icon name.
        /// </summary>
        public static string IconName {
            get {
                return ResourceManager.GetString("IconName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Icons.
        /// </summary>
        public static string Icons {
            get {
                return ResourceManager.GetString("Icons", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Archive with icons {0} has been created..
        /// </summary>
        public static string IconsArchiveIsCreated {
            get {
                return ResourceManager.GetString("IconsArchiveIsCreated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Icon with this name already exists..
        /// </summary>
        public static string IconWithThisNameAlreadyExists {
            get {
                return ResourceManager.GetString("IconWithThisNameAlreadyExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Jeden z klucza aktywacji licencji już jest przypisany do zasobu..
        /// </summary>
        public static string IdenticalActivationKeyAlreadyAssigned {
            get {
                return ResourceManager.GetString("IdenticalActivationKeyAlreadyAssigned", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Identification number (IČ).
        /// </summary>
        public static string IdentificationNumber {
            get {
                return ResourceManager.GetString("IdentificationNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný (IČ).
        /// </summary>
        public static string IdNumber2 {
            get {
                return ResourceManager.GetString("IdNumber2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný If the customer does not sign the document to days..
        /// </summary>
        public static string IfRecipientDoesNotSignDocumentToDays {
            get {
                return ResourceManager.GetString("IfRecipientDoesNotSignDocumentToDays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný If tab not opened automatically, use link below..
        /// </summary>
        public static string IfTabNotOpenedAutomaticallyUseLinkBelow {
            get {
                return ResourceManager.GetString("IfTabNotOpenedAutomaticallyUseLinkBelow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Illness.
        /// </summary>
        public static string Illness {
            get {
                return ResourceManager.GetString("Illness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Image file.
        /// </summary>
        public static string ImageFile {
            get {
                return ResourceManager.GetString("ImageFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Image has not been inserted, because for this type of object is not possible to insert images..
        /// </summary>
        public static string ImageNotInserted {
            get {
                return ResourceManager.GetString("ImageNotInserted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Port.
        /// </summary>
        public static string ImapPort {
            get {
                return ResourceManager.GetString("ImapPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Server.
        /// </summary>
        public static string ImapServer {
            get {
                return ResourceManager.GetString("ImapServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Use SSL.
        /// </summary>
        public static string ImapSSL {
            get {
                return ResourceManager.GetString("ImapSSL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný I&apos;m deputy of.
        /// </summary>
        public static string ImDeputyOf {
            get {
                return ResourceManager.GetString("ImDeputyOf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Immediate superior of requester.
        /// </summary>
        public static string ImmediateSuperiorOfRequester {
            get {
                return ResourceManager.GetString("ImmediateSuperiorOfRequester", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Dopad.
        /// </summary>
        public static string Impact {
            get {
                return ResourceManager.GetString("Impact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Import.
        /// </summary>
        public static string Import {
            get {
                return ResourceManager.GetString("Import", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Ważne.
        /// </summary>
        public static string Important {
            get {
                return ResourceManager.GetString("Important", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Important.
        /// </summary>
        public static string Important2 {
            get {
                return ResourceManager.GetString("Important2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Important news will be marked &quot;Important&quot; on the home page. .
        /// </summary>
        public static string ImportatntNewsHelp {
            get {
                return ResourceManager.GetString("ImportatntNewsHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Import check output.
        /// </summary>
        public static string ImportCheckOutput {
            get {
                return ResourceManager.GetString("ImportCheckOutput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný &lt;ul class=&apos;mb-0&apos;&gt;&lt;li&gt;Matching columns will be automatically mapped to the import fields, but can be adjusted manually.&lt;/li&gt;&lt;li&gt;Country should be used in the ISO 3166-1-alpha-2 code.&lt;/li&gt;&lt;li&gt;Records with invalid data will not be imported. Try to fix them, or delete the row if you feel it&apos;s not important.&lt;/li&gt;&lt;li&gt;You can save this import for the future to reuse the field mappings stored.&lt;/li&gt;&lt;li&gt;You can check out our sample .csv file to see how to @entityNamePlural parsed from the file. The &apos;Code&apos;, &apos;Name&apos; columns are mandatory but the rest could be omit..
        /// </summary>
        public static string ImportCsvDescription {
            get {
                return ResourceManager.GetString("ImportCsvDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Download sample csv.
        /// </summary>
        public static string ImportCsvDownloadSampleCsv {
            get {
                return ResourceManager.GetString("ImportCsvDownloadSampleCsv", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný If you continue, only correctly filled records will be imported for {0}. Do you want to continue?.
        /// </summary>
        public static string ImportCsvOnlyValidRecordsConfirmation {
            get {
                return ResourceManager.GetString("ImportCsvOnlyValidRecordsConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Warning: Some loaded rows are similar to existing data. Running the import again may create duplicate records. Please double-check before proceeding. Affected rows: {0}.
        /// </summary>
        public static string ImportDuplicateAlertWarning {
            get {
                return ResourceManager.GetString("ImportDuplicateAlertWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Imported.
        /// </summary>
        public static string Imported {
            get {
                return ResourceManager.GetString("Imported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Error occured.
        /// </summary>
        public static string ImportException {
            get {
                return ResourceManager.GetString("ImportException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Error occured. Please try again..
        /// </summary>
        public static string ImportFailedTryAgain {
            get {
                return ResourceManager.GetString("ImportFailedTryAgain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Import finish settings..
        /// </summary>
        public static string ImportFinishSettings {
            get {
                return ResourceManager.GetString("ImportFinishSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Importing objects....
        /// </summary>
        public static string ImportingObjects {
            get {
                return ResourceManager.GetString("ImportingObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Imported file is invalid..
        /// </summary>
        public static string ImportInvalid {
            get {
                return ResourceManager.GetString("ImportInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Imported file is invalid version..
        /// </summary>
        public static string ImportInvalidVersion {
            get {
                return ResourceManager.GetString("ImportInvalidVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Importuj dane o przypisaniu licencji Microsoft.
        /// </summary>
        public static string ImportLicensesUserAssigmentDataFromMicrosoft {
            get {
                return ResourceManager.GetString("ImportLicensesUserAssigmentDataFromMicrosoft", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Import localization failed..
        /// </summary>
        public static string ImportLocalizationFailed {
            get {
                return ResourceManager.GetString("ImportLocalizationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Import localization is successful..
        /// </summary>
        public static string ImportLocalizationIsSuccessful {
            get {
                return ResourceManager.GetString("ImportLocalizationIsSuccessful", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný To import or refresh portraits needs rights to import or refresh persons from Entra ID..
        /// </summary>
        public static string ImportPortraitsNeedsRights {
            get {
                return ResourceManager.GetString("ImportPortraitsNeedsRights", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Import translation.
        /// </summary>
        public static string ImportTranslation {
            get {
                return ResourceManager.GetString("ImportTranslation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný In order for the records of user objects to be updated and new user objects to be added, select one of the following import methods..
        /// </summary>
        public static string ImportUserObjectsFromMicrosoftEntraIdDescription {
            get {
                return ResourceManager.GetString("ImportUserObjectsFromMicrosoftEntraIdDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Import user portraits from Entra ID.
        /// </summary>
        public static string ImportUserPortraitsFromMicrosoftEntraId {
            get {
                return ResourceManager.GetString("ImportUserPortraitsFromMicrosoftEntraId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Import users from Microsoft Entra ID.
        /// </summary>
        public static string ImportUsersFromMicrosoftEntraId {
            get {
                return ResourceManager.GetString("ImportUsersFromMicrosoftEntraId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Importing localization was successful..
        /// </summary>
        public static string ImportWasSuccessful {
            get {
                return ResourceManager.GetString("ImportWasSuccessful", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Inactive.
        /// </summary>
        public static string Inactive {
            get {
                return ResourceManager.GetString("Inactive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Inactive hours.
        /// </summary>
        public static string InactiveHours {
            get {
                return ResourceManager.GetString("InactiveHours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Inactive hours in opening hours.
        /// </summary>
        public static string InactiveHoursInOpeningHours {
            get {
                return ResourceManager.GetString("InactiveHoursInOpeningHours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Nieaktywne konta.
        /// </summary>
        public static string InactiveUsers {
            get {
                return ResourceManager.GetString("InactiveUsers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Bezczynność.
        /// </summary>
        public static string Inactivity {
            get {
                return ResourceManager.GetString("Inactivity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Inbound e-maily.
        /// </summary>
        public static string InboundEmails {
            get {
                return ResourceManager.GetString("InboundEmails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Inbound e-maily jsou služby, která umožňuje zasílat do objektů zprávy získané z příchozího e-mailu na e-mailovou adresu, přes kterou se tento objekt do zprávy automaticky vloží..
        /// </summary>
        public static string InboundEmails_Description {
            get {
                return ResourceManager.GetString("InboundEmails_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný This incident appears to be similar to a reported major incident.
        /// </summary>
        public static string IncidentIsSimilarToMajorIncident {
            get {
                return ResourceManager.GetString("IncidentIsSimilarToMajorIncident", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný This incident relates to critical services.
        /// </summary>
        public static string IncidentRelatesToCriticalServices {
            get {
                return ResourceManager.GetString("IncidentRelatesToCriticalServices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Include files.
        /// </summary>
        public static string IncludeFiles {
            get {
                return ResourceManager.GetString("IncludeFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Include in integrations.
        /// </summary>
        public static string IncludeInIntegrations {
            get {
                return ResourceManager.GetString("IncludeInIntegrations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Include scrapped.
        /// </summary>
        public static string IncludeScrapped {
            get {
                return ResourceManager.GetString("IncludeScrapped", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Including passed years.
        /// </summary>
        public static string IncludingPassedYears {
            get {
                return ResourceManager.GetString("IncludingPassedYears", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Including subodinate services.
        /// </summary>
        public static string IncludingSubodinateServices {
            get {
                return ResourceManager.GetString("IncludingSubodinateServices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Including subordinate nodes.
        /// </summary>
        public static string IncludingSubordinateNodes {
            get {
                return ResourceManager.GetString("IncludingSubordinateNodes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Incorrect password.
        /// </summary>
        public static string IncorrectPassword {
            get {
                return ResourceManager.GetString("IncorrectPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Zvýšit úroveň.
        /// </summary>
        public static string IncreaseLevel {
            get {
                return ResourceManager.GetString("IncreaseLevel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Indexovat knowledge from Microsoft SharePoint.
        /// </summary>
        public static string IndexKnowledgesFromSharePoint {
            get {
                return ResourceManager.GetString("IndexKnowledgesFromSharePoint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Odslková wszystkies Microsoft SharePoint URLs this equals to Microsoft SharePoint sites mapped in Integration apps sites. The SharePoint are loaded into the MIMEREX and the knowledge are created at the right places according to the nested rules.
        /// </summary>
        public static string IndexKnowledgesFromSharePointDescription {
            get {
                return ResourceManager.GetString("IndexKnowledgesFromSharePointDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Individually now.
        /// </summary>
        public static string IndividuallyNow {
            get {
                return ResourceManager.GetString("IndividuallyNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný I need some more time!.
        /// </summary>
        public static string INeedMoreTime {
            get {
                return ResourceManager.GetString("INeedMoreTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Info.
        /// </summary>
        public static string Info {
            get {
                return ResourceManager.GetString("Info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Information.
        /// </summary>
        public static string Information {
            get {
                return ResourceManager.GetString("Information", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Inherit.
        /// </summary>
        public static string Inherit {
            get {
                return ResourceManager.GetString("Inherit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Recurrence inheritance multiple not allowed..
        /// </summary>
        public static string InheritanceRecursionMultiple {
            get {
                return ResourceManager.GetString("InheritanceRecursionMultiple", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Inherited.
        /// </summary>
        public static string Inherited {
            get {
                return ResourceManager.GetString("Inherited", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Inherited from.
        /// </summary>
        public static string InheritedFrom {
            get {
                return ResourceManager.GetString("InheritedFrom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Dziedziczenie właściwości to the parent service..
        /// </summary>
        public static string InheritFromParentService {
            get {
                return ResourceManager.GetString("InheritFromParentService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Allow hierarchy inheritance.
        /// </summary>
        public static string InheritProperty {
            get {
                return ResourceManager.GetString("InheritProperty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Initial Act.
        /// </summary>
        public static string InitialAct {
            get {
                return ResourceManager.GetString("InitialAct", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Initial setup.
        /// </summary>
        public static string InitialSetup {
            get {
                return ResourceManager.GetString("InitialSetup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný In this section, you can activate additional services and functions that complement MIMEREX by enhancing integrations and user experience..
        /// </summary>
        public static string InitialSetup_AdditionalSteps_Description {
            get {
                return ResourceManager.GetString("InitialSetup_AdditionalSteps_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný In this section, you can set how MIMEREX sends reports. All created operations or operations with different queues will be sent automatically if this service is enabled..
        /// </summary>
        public static string InitialSetup_AdditionalSteps_Text {
            get {
                return ResourceManager.GetString("InitialSetup_AdditionalSteps_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný In this section, set whether Microsoft Teams will be used, and connect your MIMEREX with our Teams application..
        /// </summary>
        public static string InitialSetup_AdditionalSteps_Text2 {
            get {
                return ResourceManager.GetString("InitialSetup_AdditionalSteps_Text2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný The section is designed for integrating systems with Microsoft Intune, linking users, licenses, and mobile devices for more organized administration.
        ///
        ///Instructions for setting up integration with Microsoft Intune can be found in the knowledge base in &quot;Blog → Instructions → How to set up integration with Microsoft Intune&quot;..
        /// </summary>
        public static string InitialSetup_AdditionalSteps_Text3 {
            get {
                return ResourceManager.GetString("InitialSetup_AdditionalSteps_Text3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný &lt;p&gt;Now you can run the application in full mode.&lt;/p&gt;&lt;p&gt;To have the best experience please check wish of your net plans before checking of next settings:&lt;br&gt;&lt;ul&gt;&lt;li&gt;New tickets received by email require a ticket category and at least one ticket type, as well as at least one selected ticket priority.&lt;/li&gt;&lt;li&gt;&quot;Reported Problem&quot; section expects at least one selected priority.&lt;/li&gt;&lt;li&gt;These &quot;Issue Summary&quot; quick buttons require at least one tag to be defined.&lt;/li&gt;&lt;li&gt; In order for the MIMEREX.SYS.SoftwareDetection,NET998AUTORUN.exe component (which is installed on NET998AUTORUN.exe for detecting installed software) to work properly, the domain integration and correct local settings on Computers and OS.&lt;/li&gt;&lt;/ul&gt;&lt;/p&gt;&lt;p&gt;For questions or help with any of the above setup steps contact support..
        /// </summary>
        public static string InitialSetup_Completed_Text1 {
            get {
                return ResourceManager.GetString("InitialSetup_Completed_Text1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný &lt;p&gt;Your files and licences were successfully imported. To have the best experience please check final settings below.&lt;/p&gt;&lt;p&gt;Next step is to wait for Microsoft to grant your MIMEREX permission to download the organization and users from your affiliates and allow all its users to log in to MIMEREX. This permission can take several hours and typically takes 1-2 days.&lt;/p&gt;&lt;p&gt;After the permission is granted, do not forget to add your users to groups based on their roles. Only added users have acces to MIMEREX after log in.&lt;/p&gt;&lt;p&gt;Remaining steps below can be completed while waiting for the permission from Microsoft. For questions or help with any of the above setup steps contact support..
        /// </summary>
        public static string InitialSetup_Completed_Text2 {
            get {
                return ResourceManager.GetString("InitialSetup_Completed_Text2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný &lt;p&gt;Now you can run the application in full mode.&lt;p&gt;&lt;p&gt;Select all the options you want to be configure and run initial setup..
        /// </summary>
        public static string InitialSetup_Completed_Text3 {
            get {
                return ResourceManager.GetString("InitialSetup_Completed_Text3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný &lt;p&gt;Welcome to the MIMEREX Initial Setup! This setup is designed to guide you through the essential steps to customize and configure your application for optimal performance and ease of use.&lt;/p&gt;&lt;p&gt;Each section requires completion of prerequisite tasks before initial setup can proceed. The instructions below go through all possible tasks you can do and prerequisites that you should finish according to your needs.&lt;/p&gt;&lt;p&gt;We recommend to follow the guide in the order of the sections.&lt;/p&gt;&lt;p&gt;Missing some documents? Let us know.&lt;/p&gt;&lt;p&gt;Let&apos;s get started! Follow the steps below to unlock a world of possibilities and get a fully functional MIMEREX Service Desk application..
        /// </summary>
        public static string InitialSetup_Header {
            get {
                return ResourceManager.GetString("InitialSetup_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Initial setup will execute job that will download organization structure, users and your portraits.
        ///
        ///It could take hours before it will be finished..
        /// </summary>
        public static string InitialSetup_MicrosoftIntune_ConsentProvided {
            get {
                return ResourceManager.GetString("InitialSetup_MicrosoftIntune_ConsentProvided", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný In the Enterprise Application Registration, it is necessary to provide consent for the new license licences Graph API application permissions for the License.Read.All and User.Read.All scopes..
        /// </summary>
        public static string InitialSetup_MicrosoftIntune_Description {
            get {
                return ResourceManager.GetString("InitialSetup_MicrosoftIntune_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný &lt;p&gt;Required permissions are described above.&lt;/p&gt;&lt;p&gt;You might have option to &apos;Grant admin consent&apos; in case you authenticated this app using preffered administrator credentials or administration by Allow Apps or simple Allow button that will use your credentials. If not please use consent link and send it to your administrator.&lt;/p&gt;.
        /// </summary>
        public static string InitialSetup_MicrosoftIntune_Instructions {
            get {
                return ResourceManager.GetString("InitialSetup_MicrosoftIntune_Instructions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Initial setup will create the the licences in Microsoft Entra ID that are automatically linked..
        /// </summary>
        public static string InitialSetup_MicrosoftLicenses_ConsentProvided {
            get {
                return ResourceManager.GetString("InitialSetup_MicrosoftLicenses_ConsentProvided", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný In the Enterprise Application Registration, it is necessary to provide consent for the new license integration scope required by the Graph API application..
        /// </summary>
        public static string InitialSetup_MicrosoftLicenses_Description {
            get {
                return ResourceManager.GetString("InitialSetup_MicrosoftLicenses_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný &lt;p&gt;See Data/ExampleOfCsv/example-entra-licenses.csv that was given to MIMEREX after purchasing the service..
        /// </summary>
        public static string InitialSetup_MicrosoftLicenses_Text1 {
            get {
                return ResourceManager.GetString("InitialSetup_MicrosoftLicenses_Text1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný By integrating with Microsoft Teams, you can connect your MIMEREX account and Teams application completely..
        /// </summary>
        public static string InitialSetup_MicrosoftTeams_Description {
            get {
                return ResourceManager.GetString("InitialSetup_MicrosoftTeams_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný In the default settings of organizations, add the required value for the &apos;Automatic recognition domain&apos; to one of the organizations..
        /// </summary>
        public static string InitialSetup_OrganizationsDefaults_Description {
            get {
                return ResourceManager.GetString("InitialSetup_OrganizationsDefaults_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Outbound e-mails are emails that are automatically sent by the MIMEREX system on various system events..
        /// </summary>
        public static string InitialSetup_OutboundEmails_Description {
            get {
                return ResourceManager.GetString("InitialSetup_OutboundEmails_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný Make sure you have configured an app registration for Microsoft Graph..
        /// </summary>
        public static string InitialSetup_OutboundInboundEmails_AppRegistration_Description {
            get {
                return ResourceManager.GetString("InitialSetup_OutboundInboundEmails_AppRegistration_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný In order to send emails, clients must have permission &quot;Mail.Send&quot; and optional &quot;Application.Read.All&quot; in the Microsoft Graph.
        ///
        ///&lt;p&gt;For the automatic background user sync from Entra ID, client must have the appropriate permission &quot;User.Read.All&quot; in the Microsoft Graph. In order to get agents portraits, client&apos;s permission must include &quot;User.ReadBasic.All&quot; (limited set of properties for other users) or &quot;User.Read.All&quot;.
        ///
        ///&lt;h6&gt;INDIVIDUALLY OR THREAD MODE&lt;/h6&gt;
        ///
        ///&lt;p&gt;This is for older methods and is discouraged. Need to have &quot;Mail.Send&quot; and optional &quot;Application.Read.All&quot; permission specified in your Microsof Graph.
        ///
        ///&lt;p&gt;Make sure to grant admin consent in the app registration..
        /// </summary>
        public static string InitialSetup_OutboundInboundEmails_Description {
            get {
                return ResourceManager.GetString("InitialSetup_OutboundInboundEmails_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný MIMEREX contains various sample data..
        /// </summary>
        public static string InitialSetup_RemoveSampleData_Description {
            get {
                return ResourceManager.GetString("InitialSetup_RemoveSampleData_Description", resourceCulture);
            }
        }
        
        public static string InitialSetup_RemoveSampleData_Text {
            get {
                return ResourceManager.GetString("InitialSetup_RemoveSampleData_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný &lt;p&gt;Please set &apos;New tickets&apos; and &apos;New tickets via e-mail&apos; folders, which will be the main ones for equipment tickets from e-mail and from the equipment self service in the &quot;General settings for AM&quot; section..
        /// </summary>
        public static string InitialSetup_Reporting_Description {
            get {
                return ResourceManager.GetString("InitialSetup_Reporting_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá lokalizovaný řetězec podobný &lt;p&gt;In this section you can set automatically reporting settings..
        /// </summary>
        public static string InitialSetup_Reporting_Text {
            get {
                return ResourceManager.GetString("InitialSetup_Reporting_Text", resourceCulture);
            }
        }
        
        public static string InitialSetup_Reporting_Text2 {
            get {
                return ResourceManager.GetString("InitialSetup_Reporting_Text2", resourceCulture);
            }
        }
    }
}
