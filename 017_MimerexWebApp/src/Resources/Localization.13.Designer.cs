namespace Mimerex.WebApp.Resources {
    public partial class Localization {
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner.
        /// </summary>
        public static string Select {
            get {
                return ResourceManager.GetString("Select", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner au moins un type d&apos;activité.
        /// </summary>
        public static string SelectActKind {
            get {
                return ResourceManager.GetString("SelectActKind", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tout sélectionner.
        /// </summary>
        public static string SelectAll {
            get {
                return ResourceManager.GetString("SelectAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tout sélectionner.
        /// </summary>
        public static string SelectAllVisible {
            get {
                return ResourceManager.GetString("SelectAllVisible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner une application.
        /// </summary>
        public static string SelectApplication {
            get {
                return ResourceManager.GetString("SelectApplication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner un article.
        /// </summary>
        public static string SelectArticle {
            get {
                return ResourceManager.GetString("SelectArticle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner au moins un choix.
        /// </summary>
        public static string SelectAtLeastOneChoice {
            get {
                return ResourceManager.GetString("SelectAtLeastOneChoice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner au moins un objet.
        /// </summary>
        public static string SelectAtLeastOneObject {
            get {
                return ResourceManager.GetString("SelectAtLeastOneObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner au moins un droit pour accéder à l&apos;objet.
        /// </summary>
        public static string SelectAtLeastOnePermission {
            get {
                return ResourceManager.GetString("SelectAtLeastOnePermission", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner au moins une personne.
        /// </summary>
        public static string SelectAtLeastOnePerson {
            get {
                return ResourceManager.GetString("SelectAtLeastOnePerson", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner au moins un équipement.
        /// </summary>
        public static string SelectAtLeastOnePieceOfEquipment {
            get {
                return ResourceManager.GetString("SelectAtLeastOnePieceOfEquipment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner au moins un statut.
        /// </summary>
        public static string SelectAtLeastOneStatus {
            get {
                return ResourceManager.GetString("SelectAtLeastOneStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner une catégorie.
        /// </summary>
        public static string SelectCategory {
            get {
                return ResourceManager.GetString("SelectCategory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner la destination.
        /// </summary>
        public static string SelectDestination {
            get {
                return ResourceManager.GetString("SelectDestination", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Objets enfants sélectionnés.
        /// </summary>
        public static string SelectedChildObjects {
            get {
                return ResourceManager.GetString("SelectedChildObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Le groupe sélectionné compte {0} membre(s).
        /// </summary>
        public static string SelectedGroupHasNMembers {
            get {
                return ResourceManager.GetString("SelectedGroupHasNMembers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tickets liés sélectionnés.
        /// </summary>
        public static string SelectedLinkedTickets {
            get {
                return ResourceManager.GetString("SelectedLinkedTickets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Objet sélectionné.
        /// </summary>
        public static string SelectedObject {
            get {
                return ResourceManager.GetString("SelectedObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Objets sélectionnés.
        /// </summary>
        public static string SelectedObjects {
            get {
                return ResourceManager.GetString("SelectedObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Objets parents sélectionnés.
        /// </summary>
        public static string SelectedParentObjects {
            get {
                return ResourceManager.GetString("SelectedParentObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Propriétés sélectionnées.
        /// </summary>
        public static string SelectedProperties {
            get {
                return ResourceManager.GetString("SelectedProperties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Propriété sélectionnée.
        /// </summary>
        public static string SelectedProperty {
            get {
                return ResourceManager.GetString("SelectedProperty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} - Destinataires sélectionnés.
        /// </summary>
        public static string SelectedRecipients {
            get {
                return ResourceManager.GetString("SelectedRecipients", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Demandes sélectionnées.
        /// </summary>
        public static string SelectedRequests {
            get {
                return ResourceManager.GetString("SelectedRequests", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Demandeurs sélectionnés.
        /// </summary>
        public static string SelectedSectionRequesters {
            get {
                return ResourceManager.GetString("SelectedSectionRequesters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sections sélectionnées.
        /// </summary>
        public static string selectedSections {
            get {
                return ResourceManager.GetString("selectedSections", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Membres des équipes sélectionnées.
        /// </summary>
        public static string SelectedSectionTeamMembers {
            get {
                return ResourceManager.GetString("SelectedSectionTeamMembers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner une équipement que vous souhaitez commander.
        /// </summary>
        public static string SelectEquipmentYouWantToOrder {
            get {
                return ResourceManager.GetString("SelectEquipmentYouWantToOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Indiquez des groupes, des utilisateurs ou saisissez des emails.
        /// </summary>
        public static string SelectGroupsUsersOrEnterEmails {
            get {
                return ResourceManager.GetString("SelectGroupsUsersOrEnterEmails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner l&apos;icône.
        /// </summary>
        public static string SelectIcon {
            get {
                return ResourceManager.GetString("SelectIcon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to La sélection d&apos;un autre prestataire supprime tous les éléments sélectionnés. Confirmez avec OK ou annulez votre choix avec Annuler.
        /// </summary>
        public static string SelectingOtherVendorDeletesAllSelectedItems {
            get {
                return ResourceManager.GetString("SelectingOtherVendorDeletesAllSelectedItems", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choisir le fichier input.
        /// </summary>
        public static string SelectInputFile {
            get {
                return ResourceManager.GetString("SelectInputFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Seulement la sélection.
        /// </summary>
        public static string SelectionOnly {
            get {
                return ResourceManager.GetString("SelectionOnly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner les destinataires des actualités.
        /// </summary>
        public static string SelectNewsRecipients {
            get {
                return ResourceManager.GetString("SelectNewsRecipients", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choisir un élément de l&apos;arbre.
        /// </summary>
        public static string SelectNodeFromTree {
            get {
                return ResourceManager.GetString("SelectNodeFromTree", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner objets à déplacer.
        /// </summary>
        public static string SelectObjectsToMove {
            get {
                return ResourceManager.GetString("SelectObjectsToMove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner une des valeurs.
        /// </summary>
        public static string SelectOneOfTheValues {
            get {
                return ResourceManager.GetString("SelectOneOfTheValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner horaires.
        /// </summary>
        public static string SelectOpeningHours {
            get {
                return ResourceManager.GetString("SelectOpeningHours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choisir les objets parents chez.
        /// </summary>
        public static string SelectParentObjectsFrom {
            get {
                return ResourceManager.GetString("SelectParentObjectsFrom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner langue préférée.
        /// </summary>
        public static string SelectPreferredLanguage {
            get {
                return ResourceManager.GetString("SelectPreferredLanguage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner le modèle maître d&apos;impression.
        /// </summary>
        public static string SelectPrintReportTemplate {
            get {
                return ResourceManager.GetString("SelectPrintReportTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner un produit.
        /// </summary>
        public static string SelectProduct {
            get {
                return ResourceManager.GetString("SelectProduct", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner le répertoire racine.
        /// </summary>
        public static string SelectRootFolder {
            get {
                return ResourceManager.GetString("SelectRootFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner une section de l&apos;arborescence.
        /// </summary>
        public static string SelectSectionFromTree {
            get {
                return ResourceManager.GetString("SelectSectionFromTree", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner un poste cible.
        /// </summary>
        public static string SelectTargetComputer {
            get {
                return ResourceManager.GetString("SelectTargetComputer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner la personne qui vous remplacera pendant votre absence.
        /// </summary>
        public static string SelectThePersonWhoWillDeputizeYouInCaseOfYourAbsence {
            get {
                return ResourceManager.GetString("SelectThePersonWhoWillDeputizeYouInCaseOfYourAbsence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionner valeur.
        /// </summary>
        public static string SelectValue {
            get {
                return ResourceManager.GetString("SelectValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionnez votre langue préférée.
        /// </summary>
        public static string SelectYourPreferredLanguage {
            get {
                return ResourceManager.GetString("SelectYourPreferredLanguage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionnez votre fuseau horaire.
        /// </summary>
        public static string SelectYourTimeZone {
            get {
                return ResourceManager.GetString("SelectYourTimeZone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer.
        /// </summary>
        public static string Send {
            get {
                return ResourceManager.GetString("Send", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer une alerte par mail.
        /// </summary>
        public static string SendAlertByMail {
            get {
                return ResourceManager.GetString("SendAlertByMail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer une notification personnalisée.
        /// </summary>
        public static string SendCustomNotification {
            get {
                return ResourceManager.GetString("SendCustomNotification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer les données à Mimerex de manière anonyme (ni organisation, ni identifiant utilisateur).
        /// </summary>
        public static string SendDataAnonymously {
            get {
                return ResourceManager.GetString("SendDataAnonymously", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expéditeur.
        /// </summary>
        public static string Sender {
            get {
                return ResourceManager.GetString("Sender", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to L&apos;adresse de l&apos;expéditeur n&apos;a pas été spécifié.
        /// </summary>
        public static string SenderAddressNotSet {
            get {
                return ResourceManager.GetString("SenderAddressNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to L&apos;expéditeur contient.
        /// </summary>
        public static string SenderConditionContains {
            get {
                return ResourceManager.GetString("SenderConditionContains", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expéditeur du message.
        /// </summary>
        public static string SenderOfMessage {
            get {
                return ResourceManager.GetString("SenderOfMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer pour évaluation.
        /// </summary>
        public static string SendForRecognition {
            get {
                return ResourceManager.GetString("SendForRecognition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer le projet pour évaluation.
        /// </summary>
        public static string SendForRecognitionTip {
            get {
                return ResourceManager.GetString("SendForRecognitionTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Il n&apos;est pas possible d&apos;envoyer une demande avec un demandeur non classé. Changez de demandeur ou demandez de l&apos;aide à votre support.
        /// </summary>
        public static string SendForRecognitionWarning {
            get {
                return ResourceManager.GetString("SendForRecognitionWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoie des messages.
        /// </summary>
        public static string SendingMessages {
            get {
                return ResourceManager.GetString("SendingMessages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Période d&apos;envoi.
        /// </summary>
        public static string SendingPeriod {
            get {
                return ResourceManager.GetString("SendingPeriod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer notification d&apos;invitation.
        /// </summary>
        public static string SendInvNotification {
            get {
                return ResourceManager.GetString("SendInvNotification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer message.
        /// </summary>
        public static string SendMessage {
            get {
                return ResourceManager.GetString("SendMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to L&apos;objet du message manque. Saisissez le texte du message.
        /// </summary>
        public static string SendMessageEmptyMessageWarning {
            get {
                return ResourceManager.GetString("SendMessageEmptyMessageWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Le message est vide. Saisissez le texte du message.
        /// </summary>
        public static string SendMessageEmptySubjectWarning {
            get {
                return ResourceManager.GetString("SendMessageEmptySubjectWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer message aux Tickets choisis.
        /// </summary>
        public static string SendMessageToChoosenTickets {
            get {
                return ResourceManager.GetString("SendMessageToChoosenTickets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer message à ces destinataires.
        /// </summary>
        public static string SendMessageToReceiver {
            get {
                return ResourceManager.GetString("SendMessageToReceiver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer les actualités par mail.
        /// </summary>
        public static string SendNewsByEmail {
            get {
                return ResourceManager.GetString("SendNewsByEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer les actualités par e-mail à tous les locataires.
        /// </summary>
        public static string SendNewsByEmailToAllTenants {
            get {
                return ResourceManager.GetString("SendNewsByEmailToAllTenants", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer une notification.
        /// </summary>
        public static string SendNotification {
            get {
                return ResourceManager.GetString("SendNotification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer les notifications par.
        /// </summary>
        public static string SendNotificationsBy {
            get {
                return ResourceManager.GetString("SendNotificationsBy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer les notifications par mail.
        /// </summary>
        public static string SendNotificationsByEmail {
            get {
                return ResourceManager.GetString("SendNotificationsByEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer une notification au demandeur avec l&apos;état suivant.
        /// </summary>
        public static string SendNotificationToRequesterWhenChangedToThisState {
            get {
                return ResourceManager.GetString("SendNotificationToRequesterWhenChangedToThisState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer notification au demandeur.
        /// </summary>
        public static string SendNotificationToRequestor {
            get {
                return ResourceManager.GetString("SendNotificationToRequestor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer notification au support.
        /// </summary>
        public static string SendNotificationToSolver {
            get {
                return ResourceManager.GetString("SendNotificationToSolver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vous n&apos;avez pas tout traduit - la notification ne sera pas envoyée. Pour envoyer la notification, faites les traductions manquantes.
        /// </summary>
        public static string SendNotificationTranslationMissingWarning {
            get {
                return ResourceManager.GetString("SendNotificationTranslationMissingWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer maintenant.
        /// </summary>
        public static string SendNow {
            get {
                return ResourceManager.GetString("SendNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Option de l&apos;envoi.
        /// </summary>
        public static string SendOption {
            get {
                return ResourceManager.GetString("SendOption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer notification standard.
        /// </summary>
        public static string SendStandardNotification {
            get {
                return ResourceManager.GetString("SendStandardNotification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to heure.
        /// </summary>
        public static string SendTimeHour {
            get {
                return ResourceManager.GetString("SendTimeHour", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer à tous les locataires.
        /// </summary>
        public static string SendToAllTenants {
            get {
                return ResourceManager.GetString("SendToAllTenants", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyer lorsqu&apos;.
        /// </summary>
        public static string SendWhen {
            get {
                return ResourceManager.GetString("SendWhen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Envoyé.
        /// </summary>
        public static string Sent {
            get {
                return ResourceManager.GetString("Sent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alertes envoyées.
        /// </summary>
        public static string SentAlerts {
            get {
                return ResourceManager.GetString("SentAlerts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Séparateur.
        /// </summary>
        public static string Separator {
            get {
                return ResourceManager.GetString("Separator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Septembre.
        /// </summary>
        public static string September {
            get {
                return ResourceManager.GetString("September", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Numéro de série.
        /// </summary>
        public static string SerialNumber {
            get {
                return ResourceManager.GetString("SerialNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Serveur.
        /// </summary>
        public static string Server {
            get {
                return ResourceManager.GetString("Server", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Adresse de serveur.
        /// </summary>
        public static string ServerAddress {
            get {
                return ResourceManager.GetString("ServerAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Service.
        /// </summary>
        public static string Service {
            get {
                return ResourceManager.GetString("Service", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Notifications de service et techniques.
        /// </summary>
        public static string ServiceAndTechnicalNotifications {
            get {
                return ResourceManager.GetString("ServiceAndTechnicalNotifications", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choisissez les notifications de service et techniques que vous aimeriez recevoir..
        /// </summary>
        public static string ServiceAndTechnicalNotificationsDescription {
            get {
                return ResourceManager.GetString("ServiceAndTechnicalNotificationsDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Catalogue des services déjà défini pour des Processus {0}. Catalogue des services peut être défini pour l&apos;ensemble des processus ou processus spécifiques..
        /// </summary>
        public static string ServiceCatalogAlreadySet {
            get {
                return ResourceManager.GetString("ServiceCatalogAlreadySet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Catalogue des services.
        /// </summary>
        public static string ServiceCatalogue {
            get {
                return ResourceManager.GetString("ServiceCatalogue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Décription du service.
        /// </summary>
        public static string ServiceColumnDescription {
            get {
                return ResourceManager.GetString("ServiceColumnDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Service Desk.
        /// </summary>
        public static string ServiceDesk {
            get {
                return ResourceManager.GetString("ServiceDesk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nom du service.
        /// </summary>
        public static string ServiceName {
            get {
                return ResourceManager.GetString("ServiceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to L&apos;adresse électronique pour les notifications du service est manquante..
        /// </summary>
        public static string ServiceNotificationEmailNotSet {
            get {
                return ResourceManager.GetString("ServiceNotificationEmailNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to La page du service a été ouverte dans un nouvel onglet.
        /// </summary>
        public static string ServicePageWasOpenedInNewTab {
            get {
                return ResourceManager.GetString("ServicePageWasOpenedInNewTab", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Demande de service.
        /// </summary>
        public static string ServiceRequest {
            get {
                return ResourceManager.GetString("ServiceRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Services des demandeurs.
        /// </summary>
        public static string ServiceRequesterHeading {
            get {
                return ResourceManager.GetString("ServiceRequesterHeading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Demandeurs de service.
        /// </summary>
        public static string ServiceRequesters {
            get {
                return ResourceManager.GetString("ServiceRequesters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Services.
        /// </summary>
        public static string Services {
            get {
                return ResourceManager.GetString("Services", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Etiquette du service.
        /// </summary>
        public static string ServiceTag {
            get {
                return ResourceManager.GetString("ServiceTag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Service Team.
        /// </summary>
        public static string ServiceTeam {
            get {
                return ResourceManager.GetString("ServiceTeam", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rôle de l&apos;équipe de service.
        /// </summary>
        public static string ServiceTeamRole {
            get {
                return ResourceManager.GetString("ServiceTeamRole", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rôles de l&apos;équipe de service.
        /// </summary>
        public static string ServiceTeamRoles {
            get {
                return ResourceManager.GetString("ServiceTeamRoles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Service avec Exchange Online.
        /// </summary>
        public static string ServiceWithExchangeOnline {
            get {
                return ResourceManager.GetString("ServiceWithExchangeOnline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Définir.
        /// </summary>
        public static string Set {
            get {
                return ResourceManager.GetString("Set", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Définir le Délai.
        /// </summary>
        public static string SetDeadline {
            get {
                return ResourceManager.GetString("SetDeadline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remplir les valeurs par défaut.
        /// </summary>
        public static string SetDefaultValues {
            get {
                return ResourceManager.GetString("SetDefaultValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Définir les fonctionnalités.
        /// </summary>
        public static string SetFeatures {
            get {
                return ResourceManager.GetString("SetFeatures", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to S&apos;il s&apos;agit d&apos;un locataire absent du serveur maître, l&apos;option ne se répercutera pas..
        /// </summary>
        public static string SetFeaturesCommonDescription {
            get {
                return ResourceManager.GetString("SetFeaturesCommonDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Si vous allumez ou éteignez une fonctionnalité dans le <strong>modèle</strong> alors les locataires ne seront pas affectés par vos changements.
        /// </summary>
        public static string SetFeaturesTenantDescriptionNotSaaS {
            get {
                return ResourceManager.GetString("SetFeaturesTenantDescriptionNotSaaS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vous allez principalement la changer pour un groupe de locataires, il faut y refermer une exception dans l&apos;onglet <strong>Autorisations</strong>.
        /// </summary>
        public static string SetFeaturesTenantDescriptionSaaS {
            get {
                return ResourceManager.GetString("SetFeaturesTenantDescriptionSaaS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Si vous allumez ou éteignez une fonctionnalité dans le <strong>modèle</strong> alors les locataires ne seront pas affectés par vos changements. Il faudra changer la situation spécifiquement dans chaque locataire.
        /// </summary>
        public static string SetFeaturesTenantDescriptionTemplate {
            get {
                return ResourceManager.GetString("SetFeaturesTenantDescriptionTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Définir dans le rôle.
        /// </summary>
        public static string SetInRole {
            get {
                return ResourceManager.GetString("SetInRole", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Définir les liens.
        /// </summary>
        public static string SetLinks {
            get {
                return ResourceManager.GetString("SetLinks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Définir Absent.
        /// </summary>
        public static string SetOutOfOffice {
            get {
                return ResourceManager.GetString("SetOutOfOffice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Définition des réponses automatiques en cas d&apos;absence de manière automatique.
        /// </summary>
        public static string SetOutOfOfficeAutoReplies {
            get {
                return ResourceManager.GetString("SetOutOfOfficeAutoReplies", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Définissez dans la page de la personne que vous serez absent au travail et que vos tickets attribués sont transférés à votre remplaçant.
        /// </summary>
        public static string SetOutOfOfficeForPerson {
            get {
                return ResourceManager.GetString("SetOutOfOfficeForPerson", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Définition des réponses automatiques en cas d&apos;absence manuelle.
        /// </summary>
        public static string SetOutOfOfficeManually {
            get {
                return ResourceManager.GetString("SetOutOfOfficeManually", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Définir le Statut Absent.
        /// </summary>
        public static string SetOutOfOfficeStatus {
            get {
                return ResourceManager.GetString("SetOutOfOfficeStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Changer votre mot de passe.
        /// </summary>
        public static string SetPassword {
            get {
                return ResourceManager.GetString("SetPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Définir profil.
        /// </summary>
        public static string SetProfile {
            get {
                return ResourceManager.GetString("SetProfile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Définir un expéditeur.
        /// </summary>
        public static string SetSender {
            get {
                return ResourceManager.GetString("SetSender", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Définir date de début.
        /// </summary>
        public static string SetStartDate {
            get {
                return ResourceManager.GetString("SetStartDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Réglage.
        /// </summary>
        public static string Setting {
            get {
                return ResourceManager.GetString("Setting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Réglages.
        /// </summary>
        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Réglages de la sauvegarde.
        /// </summary>
        public static string SettingsBackup {
            get {
                return ResourceManager.GetString("SettingsBackup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ne modifie pas les données traitées précédemment dans Mimerex.
        /// </summary>
        public static string SettingsCoverageConsequence {
            get {
                return ResourceManager.GetString("SettingsCoverageConsequence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Définit si - la page <strong>Parc logiciels > Suppléments > Couverture</strong> permettant de gérer la couverture des licences doit être accessible (Disponible, Non disponible).
        /// </summary>
        public static string SettingsCoverageRetrieval {
            get {
                return ResourceManager.GetString("SettingsCoverageRetrieval", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Note : le CAL Bridge et le CAL OPERA créent une couverture en paires liées. Il est ainsi impossible de définir l&apos;état différent pour ces deux couvertures..
        /// </summary>
        public static string SettingsCoverageWarning {
            get {
                return ResourceManager.GetString("SettingsCoverageWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fuseau horaire, de valeur prédéfini, pour le locataire nouvellement crée.
        /// </summary>
        public static string SettingsDefaultTimeZone {
            get {
                return ResourceManager.GetString("SettingsDefaultTimeZone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Adresse Active Directory.
        /// </summary>
        public static string SettingsForADAddress {
            get {
                return ResourceManager.GetString("SettingsForADAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pour l&apos;allocation d&apos;un équipement déjà chez le demandeur.
        /// </summary>
        public static string SettingsForAssetAssignment {
            get {
                return ResourceManager.GetString("SettingsForAssetAssignment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pour le suivi de présence.
        /// </summary>
        public static string SettingsForAttendance {
            get {
                return ResourceManager.GetString("SettingsForAttendance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pour les notifications automatiques envoyées aux utilisateurs.
        /// </summary>
        public static string SettingsForAutomaticalySendedNotifications {
            get {
                return ResourceManager.GetString("SettingsForAutomaticalySendedNotifications", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pour la connexion à Exchange depuis les propriétés du prestataire en rubrique Administration du menu principal.
        /// </summary>
        public static string SettingsForConnectingToExchange {
            get {
                return ResourceManager.GetString("SettingsForConnectingToExchange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pour les actions de recherche d&apos;équipement TCP/IP dans le réseau.
        /// </summary>
        public static string SettingsForDetections {
            get {
                return ResourceManager.GetString("SettingsForDetections", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pour les signatures sur les documents.
        /// </summary>
        public static string SettingsForDocumentSigns {
            get {
                return ResourceManager.GetString("SettingsForDocumentSigns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pour les utilisateurs externes - restriction des adresses IP du réseau.
        /// </summary>
        public static string SettingsForIPRange {
            get {
                return ResourceManager.GetString("SettingsForIPRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Réglages pour langues et fuseau horaire.
        /// </summary>
        public static string SettingsForLanguagesAndTimeZone {
            get {
                return ResourceManager.GetString("SettingsForLanguagesAndTimeZone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pour des mots de passes des utilisateurs externes.
        /// </summary>
        public static string SettingsForPasswords {
            get {
                return ResourceManager.GetString("SettingsForPasswords", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pour un catalogue de logiciels - les rubriques Applications, Logiciels, Distribution et Gestion des licences.
        /// </summary>
        public static string SettingsForSoftware {
            get {
                return ResourceManager.GetString("SettingsForSoftware", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pour l&apos;API Software BC oblibatoire pour la synchronisation entre les éditeurs et Software BC.
        /// </summary>
        public static string SettingsForSwLib {
            get {
                return ResourceManager.GetString("SettingsForSwLib", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pour la visibilité de gestion de l&apos;extension Fréquence de scans. Sans cette option l&apos;extention on ne peut pas programmer des balayages fréquents et alerter des appareils enregistrés dans Mimerex manuellement..
        /// </summary>
        public static string SettingsForWebAssetCheck {
            get {
                return ResourceManager.GetString("SettingsForWebAssetCheck", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Réglages pour des sections correspondent à la configuration publique, pour modifier la disponibilité de la section dans la barre de navigation du coté gauche ou de déplacer de la section aux permissions de l&apos;utilisateur au fax préféré et inversement.
        /// </summary>
        public static string SettingsIsOk {
            get {
                return ResourceManager.GetString("SettingsIsOk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ne permet pas l&apos;utilisation du module API qui permettra l&apos;accés à Mimerex de la portée tierce, par exemple via les outils de PowerShell.
        /// </summary>
        public static string SettingsRestApiUrlConsequence {
            get {
                return ResourceManager.GetString("SettingsRestApiUrlConsequence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to <strong>URL du service Rest API.</strong> .
        /// </summary>
        public static string SettingsRestApiUrlName {
            get {
                return ResourceManager.GetString("SettingsRestApiUrlName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Définit l&apos;URL du service Rest API a été assigné par défaut. Normalement il n&apos;y a pas de raison de le changer. Il est fait différemment pour SaaS.
        /// </summary>
        public static string SettingsRestApiUrlRetrieval {
            get {
                return ResourceManager.GetString("SettingsRestApiUrlRetrieval", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to - comme le modificatif après le service. Par défaut il est <strong>webserviceapimobile.asmx</strong>. API utilise la version 3. Les valeurs peuvent apparaitre une remplacés par <strong>webserviceapimobile30.asmx</strong> - pour la version 3. Il fallait aussi modifier le fichier <strong>clientconfig.json</strong> dans la rubrique <strong>public</strong>.
        /// </summary>
        public static string SettingsRestApiUrlWebServicesPath {
            get {
                return ResourceManager.GetString("SettingsRestApiUrlWebServicesPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to La permission est pour l&apos;interface Router - ils permettent d&apos;envoyer des messages dans les sections (Demandes et Tâches) sous le même principe comme l&apos;ajout d&apos;un nouveau ticket.
        /// </summary>
        public static string SettingsSectionLoadingMessagesConsequence {
            get {
                return ResourceManager.GetString("SettingsSectionLoadingMessagesConsequence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Chargement de la section.
        /// </summary>
        public static string SettingsSectionLoadingMessagesName {
            get {
                return ResourceManager.GetString("SettingsSectionLoadingMessagesName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Définit dans les rubriques Demande et Task le nombre de messages nouveaux et nombre de messages généraux d&apos;un ticket spécifique.
        /// </summary>
        public static string SettingsSectionLoadingMessagesRetrieval {
            get {
                return ResourceManager.GetString("SettingsSectionLoadingMessagesRetrieval", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Préparation de l&apos;ambiance de travaille.
        /// </summary>
        public static string SettingUpWorkspace {
            get {
                return ResourceManager.GetString("SettingUpWorkspace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assistant de configuration - terminé.
        /// </summary>
        public static string SetupCompleted {
            get {
                return ResourceManager.GetString("SetupCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to La mise en place de la page n&apos;a pas été terminée - remplissez les paramètres obligatoires indiqués.
        /// </summary>
        public static string SetUpOfPageWasNotCompleted {
            get {
                return ResourceManager.GetString("SetUpOfPageWasNotCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Statut de mise en place.
        /// </summary>
        public static string SetupStatus {
            get {
                return ResourceManager.GetString("SetupStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Définir adresse URL.
        /// </summary>
        public static string SetUrl {
            get {
                return ResourceManager.GetString("SetUrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Indiquez quelles notifications souhaitez-vous recevoir.
        /// </summary>
        public static string SetWhichNotificationsYouWantToGet {
            get {
                return ResourceManager.GetString("SetWhichNotificationsYouWantToGet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configurer vos signatures.
        /// </summary>
        public static string SetYourSigns {
            get {
                return ResourceManager.GetString("SetYourSigns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Partager.
        /// </summary>
        public static string Share {
            get {
                return ResourceManager.GetString("Share", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Chemin d&apos;accès partagé.
        /// </summary>
        public static string SharedFolderPath {
            get {
                return ResourceManager.GetString("SharedFolderPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vues partagées.
        /// </summary>
        public static string SharedViews {
            get {
                return ResourceManager.GetString("SharedViews", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to On peut seulement confier au groupes que l&apos;utilisateur fait partie..
        /// </summary>
        public static string SharedWithGroupsExplanation {
            get {
                return ResourceManager.GetString("SharedWithGroupsExplanation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Partager licence.
        /// </summary>
        public static string ShareLicense {
            get {
                return ResourceManager.GetString("ShareLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Partager la licence à partir de l&apos;appareil ou l&apos;utilisateur.
        /// </summary>
        public static string ShareLicenseFromDeviceOrUser {
            get {
                return ResourceManager.GetString("ShareLicenseFromDeviceOrUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SharePoint.
        /// </summary>
        public static string SharePoint {
            get {
                return ResourceManager.GetString("SharePoint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sélectionnez un site SharePoint et spécifiez le répertoire pour stocker les pièces jointes. Télécharger et télécharger des pièces jointes directement vers SharePoint est plus rapide que de le faire dans la base de données. .
        /// </summary>
        public static string SharepointAttachmentsDescription {
            get {
                return ResourceManager.GetString("SharepointAttachmentsDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Si vous souhaitez utiliser une recherche en texte intégral pour Sharepoint les gérer et les saisir.
        /// </summary>
        public static string SharepointKnowledgesAdditionalPermissionsInfo {
            get {
                return ResourceManager.GetString("SharepointKnowledgesAdditionalPermissionsInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vous pouvez stocker les connaissances par défaut dans la base de données ou une bibliothèque de documents SharePoint. Quand vous changez l&apos;emplacement d&apos;entreposage de la base de données sur SharePoint la recherche en texte intégral ne trouvera plus de connaissances saisies avant..
        /// </summary>
        public static string SharepointKnowledgesDescription {
            get {
                return ResourceManager.GetString("SharepointKnowledgesDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Votre requête pour l&apos;accès au site ne peut pas être effectuée. Il vous manque des autorisations. Veuillez contacter l&apos;administrateur du site pour obtenir une autorisation ou demander à un administrateur système pour enregistrer l&apos;application Mimerex à l&apos;aide du certificat à <strong>src/publish/write_permission/</strong>.
        /// </summary>
        public static string SharepointKnowledgesMissingPermissions {
            get {
                return ResourceManager.GetString("SharepointKnowledgesMissingPermissions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to La licence partagée avec.
        /// </summary>
        public static string SharesLicenseWith {
            get {
                return ResourceManager.GetString("SharesLicenseWith", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Affichage à partir.
        /// </summary>
        public static string ShareView {
            get {
                return ResourceManager.GetString("ShareView", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to essai shareware.
        /// </summary>
        public static string SharewareTrial {
            get {
                return ResourceManager.GetString("SharewareTrial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to La partager avec.
        /// </summary>
        public static string ShareWith {
            get {
                return ResourceManager.GetString("ShareWith", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Partage.
        /// </summary>
        public static string SharingSettings {
            get {
                return ResourceManager.GetString("SharingSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rotation.
        /// </summary>
        public static string Shift {
            get {
                return ResourceManager.GetString("Shift", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modifier à quelle heure commence et se termine un jour de travail. Pour spécifier des équipes indiquez l&apos;heure de commencer et le nombre d&apos;équipes - si vous souhaitez 2 équipes - 2, 3 équipes - 3 sur le jour. Il y a des cas comme ça que le jour commence et se termine notamment à l&apos;équipe de nuit.
        /// </summary>
        public static string ShiftsDescription {
            get {
                return ResourceManager.GetString("ShiftsDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modifier les équipes.
        /// </summary>
        public static string ShiftsLabel {
            get {
                return ResourceManager.GetString("ShiftsLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Adresse d&apos;expédition.
        /// </summary>
        public static string ShippingAddress {
            get {
                return ResourceManager.GetString("ShippingAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Coûts d&apos;expédition.
        /// </summary>
        public static string ShippingCost {
            get {
                return ResourceManager.GetString("ShippingCost", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher.
        /// </summary>
        public static string Show {
            get {
                return ResourceManager.GetString("Show", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Voir l&apos;acte.
        /// </summary>
        public static string ShowAct {
            get {
                return ResourceManager.GetString("ShowAct", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher tout.
        /// </summary>
        public static string ShowAll {
            get {
                return ResourceManager.GetString("ShowAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cette action affiche tous les objets visibles de cette liste. Il est possible que l&apos;affichage demande un certain temps.
        /// </summary>
        public static string ShowAllItemsWarning {
            get {
                return ResourceManager.GetString("ShowAllItemsWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher tout, y compris l&apos;archive.
        /// </summary>
        public static string ShowAllRecordsIncludedArchive {
            get {
                return ResourceManager.GetString("ShowAllRecordsIncludedArchive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher tous les résultats.
        /// </summary>
        public static string ShowAllResult {
            get {
                return ResourceManager.GetString("ShowAllResult", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher archives.
        /// </summary>
        public static string ShowArchive {
            get {
                return ResourceManager.GetString("ShowArchive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher au formulaire.
        /// </summary>
        public static string ShowAtForm {
            get {
                return ResourceManager.GetString("ShowAtForm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher équipement en attente.
        /// </summary>
        public static string ShowAwaitingAssets {
            get {
                return ResourceManager.GetString("ShowAwaitingAssets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher documents en attente.
        /// </summary>
        public static string ShowAwaitingDocuments {
            get {
                return ResourceManager.GetString("ShowAwaitingDocuments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher date de début.
        /// </summary>
        public static string ShowBeginDate {
            get {
                return ResourceManager.GetString("ShowBeginDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher commandes.
        /// </summary>
        public static string ShowCommands {
            get {
                return ResourceManager.GetString("ShowCommands", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher les objets créés.
        /// </summary>
        public static string ShowCreatedObjects {
            get {
                return ResourceManager.GetString("ShowCreatedObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher le schéma.
        /// </summary>
        public static string ShowDiagram {
            get {
                return ResourceManager.GetString("ShowDiagram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher dans le nom de l&apos;appareil le domaine du suffixe.
        /// </summary>
        public static string ShowDomainInComputerName {
            get {
                return ResourceManager.GetString("ShowDomainInComputerName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher date de fin.
        /// </summary>
        public static string ShowEndDate {
            get {
                return ResourceManager.GetString("ShowEndDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Montre les demandeurs.
        /// </summary>
        public static string ShowExceptionalSolvers {
            get {
                return ResourceManager.GetString("ShowExceptionalSolvers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Affiche une barcode du generateur sur les objets d&apos;équipement de formulaires HTML5.
        /// </summary>
        public static string ShowGeneratedAssetLabel {
            get {
                return ResourceManager.GetString("ShowGeneratedAssetLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher de l&apos;élément &lt;b&gt;{0}&lt;/b&gt; pour le moment.
        /// </summary>
        public static string ShowingNumberToNumberOfNumber {
            get {
                return ResourceManager.GetString("ShowingNumberToNumberOfNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher dans le catalogues de service.
        /// </summary>
        public static string ShowInServiceCatalogue {
            get {
                return ResourceManager.GetString("ShowInServiceCatalogue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher dans le tableau.
        /// </summary>
        public static string ShowInTable {
            get {
                return ResourceManager.GetString("ShowInTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher nombre des objets.
        /// </summary>
        public static string ShowItemCount {
            get {
                return ResourceManager.GetString("ShowItemCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher connaissance.
        /// </summary>
        public static string ShowKnowledge {
            get {
                return ResourceManager.GetString("ShowKnowledge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Montrer les traits de démarcation dans les tableaux.
        /// </summary>
        public static string ShowLinesInTables {
            get {
                return ResourceManager.GetString("ShowLinesInTables", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher liste.
        /// </summary>
        public static string ShowList {
            get {
                return ResourceManager.GetString("ShowList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher plus.
        /// </summary>
        public static string ShowMore {
            get {
                return ResourceManager.GetString("ShowMore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher le volet de navigation.
        /// </summary>
        public static string ShowNavigationPane {
            get {
                return ResourceManager.GetString("ShowNavigationPane", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Affichage des actualités dans les services.
        /// </summary>
        public static string ShowNewsInServices {
            get {
                return ResourceManager.GetString("ShowNewsInServices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher des actualités au catalogue des services pour les demandeurs.
        /// </summary>
        public static string ShowNewsToRequestersHelp {
            get {
                return ResourceManager.GetString("ShowNewsToRequestersHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher les nouveaux formulaires lors de la saisie des tickets.
        /// </summary>
        public static string ShowNewTicketFields {
            get {
                return ResourceManager.GetString("ShowNewTicketFields", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher les enregistrements suivants.
        /// </summary>
        public static string ShowNextRecords {
            get {
                return ResourceManager.GetString("ShowNextRecords", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Affiche le nombre de tickets non lus.
        /// </summary>
        public static string ShowNumberOfUnreadTickets {
            get {
                return ResourceManager.GetString("ShowNumberOfUnreadTickets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher objet.
        /// </summary>
        public static string ShowObject {
            get {
                return ResourceManager.GetString("ShowObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher les objets.
        /// </summary>
        public static string ShowObjects {
            get {
                return ResourceManager.GetString("ShowObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher seulement des subordonnées directs.
        /// </summary>
        public static string ShowOnlyDirectSubordinates {
            get {
                return ResourceManager.GetString("ShowOnlyDirectSubordinates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher sur les objets.
        /// </summary>
        public static string ShowOnObjects {
            get {
                return ResourceManager.GetString("ShowOnObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher l&apos;original.
        /// </summary>
        public static string ShowOriginal {
            get {
                return ResourceManager.GetString("ShowOriginal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Affiche l&apos;original du texte traduit automatiquement.
        /// </summary>
        public static string ShowOriginalOfAutomaticallyTranslatedText {
            get {
                return ResourceManager.GetString("ShowOriginalOfAutomaticallyTranslatedText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Affiche les noms des pages.
        /// </summary>
        public static string ShowPageNames {
            get {
                return ResourceManager.GetString("ShowPageNames", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher les personnes dont je suis le délégué.
        /// </summary>
        public static string ShowPersonsImDeputyOf {
            get {
                return ResourceManager.GetString("ShowPersonsImDeputyOf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher l&apos;aperçu.
        /// </summary>
        public static string ShowPreview {
            get {
                return ResourceManager.GetString("ShowPreview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher supprimé.
        /// </summary>
        public static string ShowRemoved {
            get {
                return ResourceManager.GetString("ShowRemoved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher demandeur.
        /// </summary>
        public static string ShowRequester {
            get {
                return ResourceManager.GetString("ShowRequester", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher toutes les localisations de notification.
        /// </summary>
        public static string ShowsAllNotificationLocalization {
            get {
                return ResourceManager.GetString("ShowsAllNotificationLocalization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher le produit sélectionné.
        /// </summary>
        public static string ShowSelectedProduct {
            get {
                return ResourceManager.GetString("ShowSelectedProduct", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afficher les détails du service.
        /// </summary>
        public static string ShowServiceDescription {
            get {
                return ResourceManager.GetString("ShowServiceDescription", resourceCulture);
            }
        }
    }
}
