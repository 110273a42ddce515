using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.ExternService.WebService;
using Mimerex.API.ExternService.WebService.Model;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.AM.Service;
using Mimerex.Custom.Apps.WebService.ServiceDeskWebService;
using Mimerex.API.Common.Model;
using System.Web;
using Mimerex.API.SD.Service;

namespace Mimerex.Custom.Apps.WebService
{
    /// <summary>
    /// The class has no access modifier, so it is internal to its assembly. Its implemented members
    /// add no logic beyond forwarding to SDWS and converting proxy types into platform models.
    /// </summary>
    class WebServiceAdapter : IWebService, ISDWebService, ISDCustomAppsClientService, IAMCustomAppsClientService
    {
        /// <summary>
        /// HelpDesk webová služba
        /// </summary>
        protected HelpdeskWebServiceSoapClient SDWS = null;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="sdws">HelpDesk webová služba</param>

        public WebServiceAdapter(HelpdeskWebServiceSoapClient sdws)
        {
            // The client is stored as given. A null value is not rejected here; it only fails,
            // with NullReferenceException, on the first forwarded call. The adapter never opens,
            // closes or disposes the client, so its lifetime stays with whoever created it.
            SDWS = sdws;
        }

        #region implementace ServiceDeskWebService.IWebService

        /// <summary>
        /// Metoda pro vytvorení notifikačních mailů pro dodateček a notifikaci solveru o změně dodateček
        /// </summary>
        /// <param name="ActId">ID aktivity kterou deadline bylo změněno</param>
        /// <param name="OldDeadline">Původní deadline</param>
        /// <param name="NewDeadline">Nové deadline</param>
        /// <param name="Message">Mail zpráva pro solvera</param>
        /// <param name="HtmlMessage">HTML verze mailové zprávy pro solvera</param>

        public void NotifyOnHdTicketDeadlineChanged(int ActId, DateTime OldDeadline, DateTime NewDeadline, string Message, string HtmlMessage)
        {
            // Like every forwarding method in this region, this is a synchronous WCF call that
            // blocks until the service replies. Nothing here catches exceptions, so faults,
            // communication errors and timeouts raised by the client reach the caller unchanged.
            SDWS.NotifyOnHdTicketDeadlineChanged(ActId, OldDeadline, NewDeadline, Message, HtmlMessage);
        }

        /// <summary>
        /// Metoda pro vytvoření notifikačních mailů o změně deadline dodateček pro subscribery.
        /// Notifikační maily jsou generovány pouze pro sections mark režim.
        /// </summary>
        /// <param name="actId">ID Aktivity, ktera zpusobila zmenu deadline</param>
        /// <param name="newDeadline">nove deadline</param>
        /// <param name="message">zprava</param>
        /// <param name="htmlMessage">Html zprava</param>
        public void NotifySubscribersOnHdTicketDeadlineChanged(int actId, DateTime newDeadline, string message, string htmlMessage)
        {
            SDWS.NotifySubscribersOnHdTicketDeadlineChanged(actId, newDeadline, message, htmlMessage);
        }

        public void OnTicketCreated(Int32 ticketId, Int32 personId)
        {
            throw new NotImplementedException();
        }

        public void OnTicketChanged(Int32 ticketId, Int32 personId, String properties)
        {
            throw new NotImplementedException();
        }

        public void OnActCreated(Int32 actId, Int32 personId)
        {
            throw new NotImplementedException();
        }

        public void OnActChanged(Int32 actId, Int32 personId, String properties)
        {
            throw new NotImplementedException();
        }

        public void OnActRemoved(Int32 actId, Int32 personId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Metoda pro odeslání notifikace o přePOSunutí požadavku (přiřazení k jinému solver kolektivu).
        /// </summary>
        /// <param name="actId">ID aktivity, akce a běžným stavem</param>
        /// <param name="oldSolverPersonId">ID původního řešitele</param>
        /// <param name="newSolverPersonId">ID nového řešitele</param>
        /// <param name="oldSolverGroupId">ID Původního solver kolektivu</param>
        /// <param name="newSolverGroupId">ID Nového solver kolektivu</param>
        /// <param name="message">Text, nepoužívá se</param>
        /// <param name="htmlMessage">HTML cast zpravy</param>

        public void NotifyOnHdTicketPassed(int actId, int oldSolverPersonId, int newSolverPersonId, int oldSolverGroupId, int newSolverGroupId, string message, string htmlMessage)
        {
            SDWS.NotifyOnHdTicketPassed(actId, oldSolverPersonId, newSolverPersonId, oldSolverGroupId, newSolverGroupId, message, htmlMessage);
        }

        /// <summary>
        /// Metoda pro odeslání notifikací o řesešení požadavku.
        /// </summary>
        /// <param name="actId">ID Aktivity, act uchovává staty před resolve, běžný state a act kind = ActionOnly</param>
        /// <param name="message">Zpráva, nepoužívá se</param>
        /// <param name="htmlMessage">Html zpráva</param>
        public void NotifyOnHdTicketResolved(int actId, string message, string htmlMessage)
        {
            SDWS.NotifyOnHdTicketResolved(actId, message, htmlMessage);
        }

        /// <summary>
        /// Metoda pro odeslání notifikace subscriberům o ukončení požadavku.
        /// Metoda je volána pouze pokud je požadavek ve stavu marked.
        /// </summary>
        /// <param name="actId">ID Aktivity o vyřešeném požadavku</param>
        /// <param name="message">nepoužívá se</param>
        /// <param name="htmlMessage">HTML text</param>

        public void NotifySubscribersOnHdTicketResolved(int actId, string message, string htmlMessage)
        {
            SDWS.NotifySubscribersOnHdTicketResolved(actId, message, htmlMessage);
        }

        /// <summary>
        /// Metoda pro odeslání notifikace o schválení požadavku.
        /// </summary>

        public void NotifyOnHdTicketAccepted(int ticketApprovalItemId)
        {
            SDWS.NotifyOnHdTicketAccepted(ticketApprovalItemId);
        }

        /// <summary>
        /// Metoda pro odeslání notifikace o schvalování.
        /// </summary>
        /// <param name="ticketApprovalItemId">ID položky schvalování (TAB_HD_TICKET_APPROVAL_ITEM)</param>

        public void NotifyOnHdTicketApprovalItem(int ticketApprovalItemId, int personId)
        {
            SDWS.NotifyOnHdTicketApprovalItem(ticketApprovalItemId, personId);
        }

        /// <summary>
        /// Metoda pro odeslání notifikace o dokončení schování po schválení.
        /// </summary>
        /// <param name="ticketApprovalItemId">ID položky schvalování (TAB_HD_TICKET_APPROVAL_ITEM)</param>

        public void NotifyOnHdTicketApprovalItemFinished(int ticketApprovalItemId)
        {
            SDWS.NotifyOnHdTicketApprovalItemFinished(ticketApprovalItemId);
        }

        /// <summary>
        /// Metoda pro odeslání notifikace o zamítnutí požadavku.
        /// </summary>
        /// <param name="ticketApprovalItemId">ID položky schvalování (TAB_HD_TICKET_APPROVAL_ITEM)</param>

        public void NotifyOnHdTicketRejected(int ticketApprovalItemId)
        {
            SDWS.NotifyOnHdTicketRejected(ticketApprovalItemId);
        }

        /// <summary>
        /// Metoda pro odeslání notifikace o expiraci požadavku.
        /// </summary>
        /// <param name="ticketId">ID požadavku</param>

        public void NotifyOnHdTicketExpired(int ticketId)
        {
            SDWS.NotifyOnHdTicketExpired(ticketId);
        }

        /// <summary>
        /// Metoda pro odeslání notifikace o zrušení pokračování v schvalování.
        /// </summary>
        /// <param name="ticketId">ID požadavku</param>

        public void NotifyOnHdTicketApprovalCanceled(int ticketId)
        {
            SDWS.NotifyOnHdTicketApprovalCanceled(ticketId);
        }

        /// <summary>
        /// Metoda pro odeslání notifikace při změně stavu.
        /// </summary>
        /// <param name="ticketId">ID požadavku</param>
        /// <param name="actId">ID aktivity</param>
        /// <param name="isAfterApproval">Pokud akce nastane po schvalování => true, jinak false</param>
        /// <param name="stateId">ID stavu => využívá se ve scriptech, pokud jste je neinstalovali, můžete převzít i z aktivity</param>

        public void NotifyOnHdTicketStateChange(int ticketId, int? actId, bool isAfterApproval, int? stateId)
        {
            // actId and stateId may be null. Nulls are forwarded as they are and are not replaced
            // with defaults.
            SDWS.NotifyOnHdTicketStateChange(ticketId, actId, isAfterApproval, stateId);
        }

        /// <summary>
        /// Metoda pro odeslání notifikace při změně helpdesk sekce u požadavku.
        /// </summary>
        /// <param name="actId">ID aktivity</param>
        /// <param name="oldSectionId">ID staré sekce</param>
        /// <param name="newSectionId">ID nové sekce</param>
        /// <param name="message">Amp řetězec, nepoužívá se</param>
        /// <param name="htmlMessage">HTML verze Amp řetězce, nepoužívá se</param>

        public void NotifyOnHdTicketHdSectionChanged(int actId, int oldSectionId, int newSectionId, string message, string htmlMessage)
        {
            SDWS.NotifyOnHdTicketHdSectionChanged(actId, oldSectionId, newSectionId, message, htmlMessage);
        }

        /// <summary>
        /// Metoda pro odeslání notifikace o vytvoření požadavku.
        /// </summary>
        /// <param name="startingActId">ID počáteční aktivity požadavku</param>
        /// <param name="notifyUser">Příznak, zda se má uživatel notifikovat. Pokud je požadavek přijmut uživatelsky rozhraním, nebo je zaevidován s příznakem odeslání notifikace uživateli, pak je hodnota TRUE.</param>

        public void NotifyOnHdTicketCreated(int startingActId, bool notifyUser)
        {
            SDWS.NotifyOnHdTicketCreated(startingActId, notifyUser);
        }

        /// <summary>
        /// Metoda pro odeslání notifikace, že byla vložena nová zpráva.
        /// </summary>
        /// <param name="actId">ID aktivity se zprávou</param>
        /// <param name="sendNewMessageNotification">Příznak, zda se mají rozeslat notifikace: 1 - notifikovat, 0 nenotifikovat</param>

        public void NotifyOnMessageSent(int actId, int sendNewMessageNotification)
        {
            // The notification flag is an int, not a bool, and it is forwarded without
            // normalisation. Values other than 0 and 1 therefore reach the service unchanged.
            SDWS.NotifyOnMessageSent(actId, sendNewMessageNotification);
        }

        /// <summary>
        /// Metoda pro poslání notifikace o požadavku uživateli, uloží se do MailOut
        /// </summary>
        /// <param name="actId">Id aktivity o které notifikace bude</param>
        /// <param name="actNotice">zpráva nastavící obsah notifikace</param>
        /// <param name="htmlMessage">Html pro notifikaci</param>
        /// <param name="sendToSubscribers">Poslat i subscriberům</param>
        public void NotifyOnHdTicketUserOpen(int actId, string actNotice, string htmlMessage, bool sendToSubscribers)
        {
            SDWS.NotifyOnHdTicketUserOpen(actId, actNotice, htmlMessage, sendToSubscribers);
        }

        /// <summary>
        ///  Metoda pro poslání notifikace o požadavku solverovi, uloží se do MailOut
        /// </summary>
        /// <param name="actId">Id aktivity</param>
        /// <param name="actNotice">zpráva nastavující obsah mailu</param>
        /// <param name="htmlMessage">Html verze mailu</param>
        public void NotifyOnHdTicketSolverOpen(int actId, string actNotice, string htmlMessage)
        {
            SDWS.NotifyOnHdTicketSolverOpen(actId, actNotice, htmlMessage);
        }

        /// <summary>
        /// Metoda pro poslání notifikace subsribers o požadavku, uloží se do MailOut
        /// </summary>
        /// <param name="actId">ID aktivity o které notifikace bude</param>
        /// <param name="actNotice">zpráva nastavující obsah mailu</param>
        /// <param name="htmlMessage">Html verze mailu</param>

        public void NotifySubscribersOnHdTicketOpen(int actId, string actNotice, string htmlMessage)
        {
            SDWS.NotifySubscribersOnHdTicketOpen(actId, actNotice, htmlMessage);
        }

        /// <summary>
        /// Metoda pro poslání notifikací o vyřešení nalezených závislých požadavků nebo požadavků zablokujících
        /// aktuální požadavek.
        /// </summary>
        /// <param name="resolvedTicketId">ID aktuálního požadavku</param>

        public void NotifyOnChildOrBlocksResolvedTicket(int resolvedTicketId)
        {
            SDWS.NotifyOnChildOrBlocksResolvedTicket(resolvedTicketId);
        }

        /// <summary>
        /// Metoda pro získání URL pro přístup do HelpDesk portálu.
        /// </summary>
        /// <returns>String, atribut url v tabulce TAB_HD_SETUP</returns>

        public string GetServiceDeskPortalUrl()
        {
            return SDWS.GetServiceDeskPortalUrl();
        }

        /// <summary>
        /// Metoda pro získání seznamu posledních pěti aktivit, které se odehrály na požadavku.
        /// </summary>
        /// <param name="ticketId">ID požadavku</param>
        /// <param name="displayMode">režim zobrazení požadavku (0 = pouze aktivity asociované požadavku, 1 = aktivity asociované požadavku i subrequestům)</param>
        /// <param name="localeId">ID jazyka</param>
        /// <returns>Pole objektů typu ActInfo</returns>

        public Mimerex.API.ExternService.WebService.Model.ActInfo[] GetTicketActList(int ticketId, int displayMode, int localeId)
        {
            // Both the proxy namespace and the platform model namespace declare an ActInfo type,
            // and both are imported. Each side is therefore written out in full, because an
            // unqualified ActInfo would be ambiguous and would not compile.
            ServiceDeskWebService.ActInfo[] list = SDWS.GetTicketActList(ticketId, displayMode, localeId);

            // The proxy ActInfo is rebuilt into the platform ActInfo by position, so these
            // arguments must follow the order of the model's constructor parameters. Six of them
            // are strings (Subject, Plaintext, Htmltext, From, To, Cc). If two of those are
            // swapped, the code still compiles and the text silently lands in the wrong field. An
            // empty array from the service gives an empty array here; a null one makes Select
            // throw ArgumentNullException.
            return list.Select(a => new Mimerex.API.ExternService.WebService.Model.ActInfo(
                a.ActKind, a.Created, a.Subject, a.Plaintext, a.Htmltext, a.From, a.To, a.Cc, a.WorkHours, a.TravelHours, a.TravelKm)).ToArray();
        }


        /// <summary>
        /// Metoda pro zjištění, zda má osoba zvolenou sekci ve svých SLA.
        /// </summary>
        /// <param name="personId">ID osoby</param>
        /// <param name="sectionId">ID sekce</param>
        /// <returns>Příznak, true - má v SLA, false - nemá v SLA</returns>

        public bool HasPersonSlaInSection(int personId, int sectionId)
        {
            return SDWS.HasPersonSlaInSection(personId, sectionId);
        }

        /// <summary>
        /// Metoda pro zjištění, zde je modul ServiceDesk aktivován.
        /// </summary>
        /// <param name="moduleId">ID modulu</param>
        /// <returns>Příznak, true - modul aktivován, false - modul neaktivován</returns>

        public bool IsActivated(int moduleId)
        {
            return SDWS.IsActivated(moduleId);
        }

        /// <summary>
        /// Metoda pro zjištění, zda DB na serveru správně odpovídá.
        /// </summary>
        /// <param name="serverName">jméno serveru DB</param>
        /// <param name="dbName">Jméno DB</param>
        /// <returns>Příznak, true - je navázáno, false - není navázáno</returns>

        public bool IsConnectedToDb(string serverName, string dbName)
        {
            return SDWS.IsConnectedToDb(serverName, dbName);
        }

        /// <summary>
        /// Metoda pro zjištění o existenci požadavku.
        /// </summary>
        /// <param name="ticketId">ID požadavku</param>
        /// <returns>Příznak, true - požadavek nalezen, false - požadavek nenalezen</returns>

        public bool IsExistingTicket(int ticketId)
        {
            return SDWS.IsExistingTicket(ticketId);
        }

        /// <summary>
        /// Metoda pro zjištění, zda je daná osoba členem daného solver kolektivu.
        /// </summary>
        /// <param name="personId">Id osoby</param>
        /// <param name="roleId">ID role</param>
        /// <returns>Příznak, true - je členem daného solver kolektivu, false - není členem daného solver kolektivu</returns>

        public bool IsPersonMemberOfGroup(int personId, int roleId)
        {
            return SDWS.IsPersonMemberOfGroup(personId, roleId);
        }

        /// <summary>
        /// Metoda pro získání data, kdy došlo k poslední změně HelpDesk sekce.
        /// </summary>
        /// <returns>Datum a čas, kdy byla do sekce provedena poslední změna</returns>

        public DateTime GetLastSectionChange()
        {
            return SDWS.GetLastSectionChange();
        }

        /// <summary>
        /// Metoda pro získání informací o solver kolektivech (rolích).
        /// </summary>
        /// <returns>Pole objektů GroupInfo, kde je uvedeno ID, jméno a popis</returns>

        public Mimerex.API.ExternService.WebService.Model.GroupInfo[] GetGroupList()
        {
            ServiceDeskWebService.GroupInfo[] list = SDWS.GetGroupList();
            // This follows the same pattern as GetTicketActList. Id, Name and Description are
            // passed by position to the platform GroupInfo constructor, so their order must match
            // it. A null list throws ArgumentNullException; an empty one gives an empty array.
            return list.Select(g => new Mimerex.API.ExternService.WebService.Model.GroupInfo(g.Id, g.Name, g.Description)).ToArray();
        }

        /// <summary>
        /// Metoda pro vytvoření aktivity.
        /// </summary>
        /// <param name="ticketId">ID požadavku</param>
        /// <param name="creatorId">ID vlastníka</param>
        /// <param name="subject">Předmět</param>
        /// <param name="message">Tělo</param>
        /// <param name="htmlMessage">HTML verze těla</param>
        /// <param name="senderName">Jméno odesílatele</param>
        /// <param name="fromEmail">E-mail odesílatele</param>
        /// <param name="toEmails">E-maily adresátů</param>
        /// <param name="ccEmails">E-maily adresátů kopie</param>
        /// <param name="created">Datum a čas vzniku</param>
        /// <param name="actKindId">ID druhu aktivity</param>
        /// <param name="showApplicant">Zpřístupnit aktivitu pro zobrazení uživatelem</param>
        /// <returns>ID vytvořené aktivity</returns>

        public int CreateAct(int ticketId, int creatorId, string subject, string message, string htmlMessage, string senderName, string fromEmail, string toEmails, string ccEmails, DateTime created, int actKindId, bool showApplicant)
        {
            // The ID returned by the service is handed back as it is, without any check.
            return SDWS.CreateAct(ticketId, creatorId, subject, message, htmlMessage, senderName, fromEmail, toEmails, ccEmails, created, actKindId, showApplicant);
        }

        /// <summary>
        /// Metoda pro vytvoření nového solver kolektivu.
        /// </summary>
        /// <param name="name">Jméno</param>
        /// <param name="description">Popis</param>
        /// <returns>ID vytvořeného solver kolektivu</returns>

        public int CreateGroup(string name, string description)
        {
            return SDWS.CreateGroup(name, description);
        }

        /// <summary>
        /// Metoda pro vytvoření osoby.
        /// </summary>
        /// <param name="fullName">Celé jméno</param>
        /// <param name="login">Login</param>
        /// <param name="email">E-mail</param>
        /// <param name="phone">Telefon</param>
        /// <param name="personalNumber">Osobní číslo</param>
        /// <returns>ID vytvořené osoby</returns>

        public int CreatePerson(string fullName, string login, string email, string phone, string personalNumber)
        {
            return SDWS.CreatePerson(fullName, login, email, phone, personalNumber);
        }

        /// <summary>
        /// Metoda pro vytvoření požadavku.
        /// </summary>
        /// <param name="creatorId">ID vlastníka požadavku</param>
        /// <param name="requesterId">ID zadavatele</param>
        /// <param name="requesterName">Jméno zadavatele</param>
        /// <param name="requesterEmail">E-mail zadavatele</param>
        /// <param name="serviceName">Název služby</param>
        /// <param name="slaName">Název SLA</param>
        /// <param name="subject">Předmět</param>
        /// <param name="message">Tělo</param>
        /// <param name="htmlMessage">HTML verze těla</param>
        /// <param name="fromEmail">E-mail odesílatele</param>
        /// <param name="toEmails">E-maily adresátů</param>
        /// <param name="ccEmails">E-maily adresátů kopie</param>
        /// <param name="messageCreated">Datum a čas vzniku</param>
        /// <param name="ticketCreated">Datum a čas vzniku požadavku</param>
        /// <param name="actKindId">ID druhu aktivity</param>
        /// <param name="requestedForPersonId">ID osoby, pro kterého je žádost vytvořena</param>
        /// <returns>ID vytvořeného požadavku</returns>

        public int CreateTicket(int creatorId, int requesterId, string requesterName, string requesterEmail, string serviceName, string slaName, string subject, string message, string htmlMessage, string fromEmail, string toEmails, string ccEmails, DateTime messageCreated, DateTime ticketCreated, int actKindId, int? requestedForPersonId)
        {
            // requestedForPersonId may be null and is forwarded unchanged. The ID returned by the
            // service is passed back without any check.
            return SDWS.CreateTicket(creatorId, requesterId, requesterName, requesterEmail, serviceName, slaName, subject, message, htmlMessage, fromEmail, toEmails, ccEmails, messageCreated, ticketCreated, actKindId, requestedForPersonId);
        }

        /// <summary>
        /// Metoda pro vytvoření vztahu mezi dvěma požadavky.
        /// </summary>
        /// <param name="beginTicketId">ID prvního požadavku</param>
        /// <param name="endTicketId">ID druhého požadavku</param>
        /// <param name="ticketRelationTypeId">ID typu vztahu</param>
        /// <returns>ID nově vzniklého vztahu</returns>

        public int CreateTicketRelation(int beginTicketId, int endTicketId, int ticketRelationTypeId, int personId)
        {
            return SDWS.CreateTicketRelation(beginTicketId, endTicketId, ticketRelationTypeId, personId);
        }

        /// <summary>
        /// Metoda pro nalezení osoby.
        /// </summary>
        /// <param name="name">Jméno osoby</param>
        /// <param name="email">E-mail osoby</param>
        /// <returns>ID osoby</returns>

        public int FindPerson(string name, string email)
        {
            return SDWS.FindPerson(name, email);
        }

        /// <summary>
        /// Metoda pro získání ID požadavku dle markovacího řetězce.
        /// </summary>
        /// <returns>ID požadavku</returns>

        public int GetTicketByMessageTag(string text)
        {
            // The text is forwarded without trimming or parsing. Any matching against the tag
            // happens in the service.
            return SDWS.GetTicketByMessageTag(text);
        }

        /// <summary>
        /// Metoda pro zjištění, do jakého stavu se změní požadavek, pokud je přiřazen řešiteli.
        /// </summary>
        /// <param name="ticketId">ID požadavku</param>
        /// <returns>ID stavu</returns>

        public int GetTicketStateAfterAssignToSolver(int ticketId)
        {
            return SDWS.GetTicketStateAfterAssignToSolver(ticketId);
        }

        /// <summary>
        /// Metoda pro získání ID solver kolektivů, kde je daná osoba členem.
        /// </summary>
        /// <param name="personId">ID osoby</param>
        /// <returns>Pole ID solver kolektivů (rolí)</returns>

        public int[] GetPersonGroupList(int personId)
        {
            // ToArray always builds a new array, so the caller gets its own copy, and changing it
            // does not touch the proxy result. A null result from the service throws here.
            return SDWS.GetPersonGroupList(personId).ToArray();
        }

        /// <summary>
        /// Metoda pro získání seznamu uživatelů podle zadaných polí z tabulky TAB_PERSON,
        /// kteří viditelní v helpdesku.
        /// Musí se zadat alespoň jedno pole.
        /// </summary>
        /// <param name="columns">Pole, poskytnuté webovou službou, která chcete získat</param>
        /// <param name="filterCondition">Podmínka (lze použít: LIKE, =, IN)</param>
        /// <param name="sorting">Pole pro řazení</param>
        /// <returns>Dvourozměrné pole pro každého uživatele jeden záznam</returns>

        public object[][] GetPersonList(string columns, string filterCondition, string sorting)
        {
            // columns, filterCondition and sorting are forwarded verbatim. This method neither
            // checks nor quotes them, so the caller must supply text the service accepts.
            ArrayOfAnyType[] list = SDWS.GetPersonList(columns, filterCondition, sorting);

            // Each row of the proxy result becomes its own object[], which gives a jagged array
            // with one entry per record. Cell values are not converted: they stay as the objects
            // the proxy deserialized, in the column order the service returns. AsEnumerable only
            // changes the static type of the array and does no work.
            return list.AsEnumerable().Select(t => t.ToArray()).ToArray();
        }

        /// <summary>
        /// Metoda pro získání seznamu požadavků podle zadaných polí z pohledu VI_HD_TICKET.
        /// Musí se zadat alespoň jedno pole.
        /// </summary>
        /// <param name="columns">Pole, poskytnuté webovou službou, která chcete získat</param>
        /// <param name="filterCondition">Podmínka (lze použít: LIKE, =, IN)</param>
        /// <param name="sorting">Pole pro řazení</param>
        /// <param name="localeId">ID jazyka</param>
        /// <param name="maxRecord">Maximální počet zaznamů</param>

        public object[][] GetTicketList(string columns, string filterCondition, string sorting, int localeId, int maxRecord)
        {
            ArrayOfAnyType[] list = SDWS.GetTicketList(columns, filterCondition, sorting, localeId, maxRecord);
            // Rows are converted the same way as in GetPersonList. maxRecord is forwarded
            // unchanged, and no limiting happens in this adapter.
            return list.AsEnumerable().Select(t => t.ToArray()).ToArray();
        }

        public Mimerex.API.Common.Model.AzureApplicationOptions GetAzureApplicationOptions()
        {
            var result = SDWS.GetAzureApplicationOptions();

            // Only ApplicationId and TenantId are copied into the platform model; anything else
            // the proxy result carries is dropped. If the service returns null, the initializer
            // throws NullReferenceException when it reads those properties.
            return new Mimerex.API.Common.Model.AzureApplicationOptions()
            {
                ApplicationId = result.ApplicationId,
                TenantId = result.TenantId
            };
        }

        /// <summary>
        /// Metoda pro získání celého jména uživatele dle e-mailové adresy.
        /// </summary>
        /// <param name="emailAdress">E-mailová adresa uživatele</param>
        /// <param name="displayName">Jméno zobrazené v helpdesku (pokud není uloženo v modulu ADMimerex jako nadefinované jméno)</param>
        /// <returns>Jméno uživatele</returns>

        public string GetPersonNameFromMail(string emailAdress, string displayName)
        {
            return SDWS.GetPersonNameFromMail(emailAdress, displayName);
        }

        /// <summary>
        /// Metoda pro získání verze webové služby.
        /// </summary>
        /// <returns>verze</returns>

        public string GetWebServiceVersion()
        {
            return SDWS.GetWebServiceVersion();
        }

        /// <summary>
        /// Metoda pro zjištění hodnoty textových sloupčů.
        /// </summary>
        /// <param name="recordId">ID záznamu (TAB_HD_TICKET, TAB_HD_ACTIVITY, TAB_PERSON)</param>
        /// <param name="table">Název tabulky (VTAB_HD_TICKET_USER_COLUMNS, TAB_HD_ACTIVITY_USER_COLUMNS, VTAB_PERSON_USER_COLUMNS)</param>
        /// <param name="column">
        /// Pole, které uživatel potřebuje ze webservice získat ($hd_str_column_1 - $hd_str_column_50,
        /// $hd_str_html_column_1 - $hd_str_html_column_50, $person_str_column_1 - $person_str_column_50)
        /// </param>
        public string ReadColumn(int recordId, string table, string column)
        {
            return this.SDWS.ReadColumn(recordId, table, column);
        }


        /// <summary>
        /// Metoda pro získání seznamu HelpDesk sekcí dle osoby (seznam je omezen dle práva nahlížení).
        /// </summary>
        /// <param name="personId">ID osoby</param>
        /// <returns>Pole řetězců se sekcemi</returns>

        public string[] GetHdSectionsList(int personId)
        {
            // The result is copied with ToArray in the same way as in GetPersonGroupList.
            return this.SDWS.GetHdSectionsList(personId).ToArray();
        }

        /// <summary>
        /// Metoda pro získání posledních požadavků zadaných danou osobou.
        /// </summary>
        /// <param name="personId">ID osoby</param>
        /// <param name="ticketsCount">počet záznamů</param>
        /// <returns>Seznam id požadavků oddělených čárkou</returns>

        public string[] GetPersonCommunicationTickets(int personId, int ticketsCount)
        {
            // The result is copied with ToArray, and each element is passed through exactly as the
            // service returns it.
            return this.SDWS.GetPersonCommunicationTickets(personId, ticketsCount).ToArray();
        }

        /// <summary>
        /// Metoda pro přidání osoby do zvoleného solver kolektivu.
        /// </summary>
        /// <param name="personId">ID osoby</param>
        /// <param name="roleId">ID solver kolektivu</param>

        public void AddPersonToGroup(int personId, int roleId)
        {
            this.SDWS.AddPersonToGroup(personId, roleId);
        }

        /// <summary>
        /// Metoda pro delegaci požadavku na solvera.
        /// </summary>
        /// <param name="ticketId">ID požadavku</param>
        /// <param name="newPersonId">ID nového řešitele</param>
        /// <param name="personId">ID osoby, která provádí tuto akci</param>
        /// <param name="message">Komentář k akci</param>
        /// <param name="htmlMessage">HTML verze komentáře</param>
        /// <param name="sendNotification">Indikace, zda se má posílat notifikace (0 - neposílat, 1 - poslat)</param>

        public void AssignTicketToSolver(int ticketId, int newPersonId, int personId, string message, string htmlMessage, bool sendNotification)
        {
            // sendNotification is passed on as a bool; this adapter does not convert it to 0 or 1.
            this.SDWS.AssignTicketToSolver(ticketId, newPersonId, personId, message, htmlMessage, sendNotification);
        }

        /// <summary>
        /// Metoda pro zrušení solver kolektivu (tzv. role).
        /// </summary>
        /// <param name="roleId">Id zrušeného solver kolektivu</param>

        public void DeleteGroup(int roleId)
        {
            this.SDWS.DeleteGroup(roleId);
        }

        /// <summary>
        /// Metoda pro vytvoření záznamu do auditu.
        /// </summary>
        /// <param name="messageType">typ auditní zprávy</param>
        /// <param name="properties">pole vlastností</param>

        public void LogAuditRecord(int messageType, Mimerex.API.ExternService.WebService.Model.KeyValue[] properties)
        {
            // Each platform KeyValue is copied into the proxy's KeyValue type, keeping the
            // original order; duplicate keys are passed on as they are. ToArray runs the
            // projection before the remote call. A null element therefore fails here with
            // NullReferenceException and no audit record is sent. A null properties array makes
            // Select throw ArgumentNullException before the service is contacted.
            this.SDWS.LogAuditRecord(messageType, properties.Select(p => new Mimerex.Custom.Apps.WebService.ServiceDeskWebService.KeyValue { Key = p.Key, Value = p.Value }).ToArray());
        }

        /// <summary>
        /// Notifikace subscriberům o poslání nové zprávy.
        /// </summary>
        /// <param name="actId">ID aktivity</param>

        public void NotifySubscribersOnMessageSent(int actId)
        {
            this.SDWS.NotifySubscribersOnMessageSent(actId);
        }

        /// <summary>
        /// Notifikace uživatele o zpětném odeslání zprávy.
        /// </summary>
        /// <param name="hdSectionId">HelpDesk sekce</param>
        /// <param name="fromName">Celé jméno odesílatele</param>
        /// <param name="fromEmail">Email odesilatele</param>
        /// <param name="mailTo">Příjemci zprávy</param>
        /// <param name="mailSent">Datum odeslání zprávy</param>
        /// <param name="mailMessageId">ID zprávy (pro Messenger)</param>
        /// <param name="mailSubject">Předmět</param>
        /// <param name="mailBody">Tělo</param>

        public void NotifyUserOnMessageRejected(int hdSectionId, string fromName, string fromEmail, string mailTo, string mailSent, string mailMessageId, string mailSubject, string mailBody)
        {
            this.SDWS.NotifyUserOnMessageRejected(hdSectionId, fromName, fromEmail, mailTo, mailSent, mailMessageId, mailSubject, mailBody);
        }

        /// <summary>
        /// Notifikace uživatele o zpětném odeslání zprávy.
        /// </summary>
        /// <param name="ticketId">ID požadavku</param>
        /// <param name="hdSectionId">HelpDesk sekce</param>
        /// <param name="fromName">Celé jméno odesílatele</param>
        /// <param name="fromEmail">Email odesilatele</param>
        /// <param name="mailTo">Příjemci zprávy</param>
        ///<param name="mailCc">  Cc</param>
        /// <param name="mailSent">Datum odeslání zprávy</param>
        /// <param name="mailMessageId">ID zprávy</param>
        /// <param name="mailSubject">Předmět</param>
        /// <param name="mailBody">Tělo</param>
        /// <param name="ticketMark">Existující markovací řetezec</param>

        public void NotifyUserOnOpenRejected(int ticketId, int hdSectionId, string fromName, string fromEmail, string mailTo, string mailCc, string mailSent, string mailMessageId, string mailSubject, string mailBody, string ticketMark)
        {
            this.SDWS.NotifyUserOnOpenRejected(ticketId, hdSectionId, fromName, fromEmail, mailTo, mailCc, mailSent, mailMessageId, mailSubject, mailBody, ticketMark);
        }

        /// <summary>
        /// Metoda pro odebrání osoby ze zvoleného solver kolektivu.
        /// </summary>
        /// <param name="personId">ID osoby</param>
        /// <param name="roleId">ID solver kolektivu</param>

        public void RemovePersonFromGroup(int personId, int roleId)
        {
            this.SDWS.RemovePersonFromGroup(personId, roleId);
        }

        /// <summary>
        /// Metoda slouží pro vyřešení požadavku.
        /// </summary>
        /// <param name="ticketId">ID požadavku</param>
        /// <param name="message">AmpString - obsahuje hodnoty, které se mají změnit</param>

        public void ResolveTicket(int ticketId, string message)
        {
            this.SDWS.ResolveTicket(ticketId, message);
        }

        /// <summary>
        /// Metoda pro nastavení stavu na zadaný.
        /// </summary>
        /// <param name="ticketId">ID požadavku</param>
        /// <param name="personId">ID osoby</param>
        /// <param name="newStateId">ID stavu</param>

        public void SetTicketState(int ticketId, int personId, int newStateId)
        {
            this.SDWS.SetTicketState(ticketId, personId, newStateId);
        }

        /// <summary>
        /// Metoda pro zapsání hodnoty textových sloupčů.
        /// </summary>
        /// <param name="recordId">ID záznamu (TAB_HD_TICKET, TAB_HD_ACTIVITY, TAB_PERSON)</param>
        /// <param name="table">Název tabulky (VTAB_HD_TICKET_USER_COLUMNS, TAB_HD_ACTIVITY_USER_COLUMNS, VTAB_PERSON_USER_COLUMNS)</param>
        /// <param name="column">
        /// Pole, které uživatel potřebuje ze webservice zapsat ($hd_str_column_1 - $hd_str_column_50,
        /// $hd_str_html_column_1 - $hd_str_html_column_50, $person_str_column_1 - $person_str_column_50)
        /// </param>
        /// <param name="value">Hodnota, která se do určeného pole zapíše</param>

        public void WriteColumn(int recordId, string table, string column, string value)
        {
            // table, column and value are forwarded verbatim. This adapter does not check them
            // against the allowed table or column names.
            this.SDWS.WriteColumn(recordId, table, column, value);
        }
       
        #endregion

        #region ISDWebService impl

        public void OnApproved(int ticketId, int approvalItemId)
        {
            throw new NotImplementedException();
        }

        public void OnRejected(int ticketId, int approvalItemId)
        {
            throw new NotImplementedException();
        }

        public void OnApproverAdded(int ticketId, int[] approvalItemIds)
        {
            throw new NotImplementedException();
        }

        public void OnApproverCanceled(int ticketId, int[] approvalItemIds)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Requests: custom app interface ISDCustomAppsClientService impl
        /// </summary>

        public bool IsInterfaceActivated(string interfaceName)
        {
            throw new NotImplementedException();
        }

        public ObjectPropertyModifyResult OnObjectPropertyModifying(int propertyId, int personId, string newValue)
        {
            throw new NotImplementedException();
        }

        public void OnObjectPropertyModified(int propertyId, int personId)
        {
            throw new NotImplementedException();
        }

        public void OnActCreated(OnActCreatedRequest onActCreatedRequest)
        {
            throw new NotImplementedException();
        }

        public void OnActChanged(OnActChangedRequest onActChangedRequest)
        {
            throw new NotImplementedException();
        }

        public bool OnMessageReceived(OnMessageReceivedRequest onMessageReceivedRequest)
        {
            throw new NotImplementedException();
        }

        public void RunPeriodicCustomActions()
        {
            throw new NotImplementedException();
        }

        public bool IsInterfaceActivated(IsInterfaceActivatedRequest request)
        {
            throw new NotImplementedException();
        }

        public ObjectPropertyModifyResult OnObjectPropertyModifying(OnObjectPropertyModifyingRequest request)
        {
            throw new NotImplementedException();
        }

        public void OnObjectPropertyModified(OnObjectPropertyModifiedRequest request)
        {
            throw new NotImplementedException();
        }

        public void OnActRemoved(OnActRemovedRequest request)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Requests: Asset Management interface IAMCustomAppsClientService impl
        /// </summary>

        public void OnTicketCreated(OnTicketCreatedRequest request)
        {
            throw new NotImplementedException();
        }

        public void OnTicketChanged(OnTicketChangedRequest request)
        {
            throw new NotImplementedException();
        }

        public void OnApproved(OnApprovedRequest request)
        {
            throw new NotImplementedException();
        }

        public void OnRejected(OnRejectedRequest request)
        {
            throw new NotImplementedException();
        }

        public void OnApproverAdded(OnApproverAddedRequest request)
        {
            throw new NotImplementedException();
        }

        public void OnApproverCanceled(OnApproverCanceledRequest request)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// HelpDesk interface: ISDCustomAppsClientService impl
        /// </summary>

        public List<CustomViewDesc> GetTicketCustomViews(Int32 ticketId, Int32 personId)
        {
            throw new NotImplementedException();
        }

        public ObjectMoveResult OnObjectMoving(OnObjectMovingRequest request)
        {
            throw new NotImplementedException();
        }

        public void OnObjectMoved(OnObjectMovedRequest request)
        {
            throw new NotImplementedException();
        }

        public List<CustomViewDesc> GetTicketCustomViews(GetCustomTicketViewRequest request)
        {
            throw new NotImplementedException();
        }

        public List<CommandDesc> TicketCustomCommands(GetCustomTicketCommandsRequest request)
        {
            throw new NotImplementedException();
        }

        public CommandResult RunTicketCustomCommand(RunCustomTicketCommandRequest request)
        {
            throw new NotImplementedException();
        }

        public CommandDesc GetCommand(GetCommandRequest request)
        {
            throw new NotImplementedException();
        }

        public List<CommandDesc> CustomGeneralCommands(CustomGeneralCommandsRequest request)
        {
            throw new NotImplementedException();
        }

        public CommandResult RunCustomGeneralCommand(RunCustomGeneralCommandRequest request)
        {
            throw new NotImplementedException();
        }

        public CommandDesc GetGeneralCommand(GetGeneralCommandRequest request)
        {
            throw new NotImplementedException();
        }

        public void EvaluateRelatedTicketRules(int ticketId, int v)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A call made through an ISDCustomAppsClientService reference reaches these explicit
        /// implementations, not the public methods above with the same name and signature. The
        /// public methods only serve calls made on WebServiceAdapter itself or through another
        /// interface that declares them. A change meant for every caller therefore has to be made
        /// in both places.
        /// </summary>
        List<CommandDesc> ISDCustomAppsClientService.TicketCustomCommands(GetCustomTicketCommandsRequest request)
        {
            throw new NotImplementedException();
        }

        CommandDesc ISDCustomAppsClientService.GetCommand(GetCommandRequest request)
        {
            throw new NotImplementedException();
        }

        List<CommandDesc> ISDCustomAppsClientService.CustomGeneralCommands(CustomGeneralCommandsRequest request)
        {
            throw new NotImplementedException();
        }

        CommandDesc ISDCustomAppsClientService.GetGeneralCommand(GetGeneralCommandRequest request)
        {
            throw new NotImplementedException();
        }

        CommandResult ISDCustomAppsClientService.RunTicketCustomCommand(RunCustomTicketCommandRequest request)
        {
            throw new NotImplementedException();
        }

        CommandResult ISDCustomAppsClientService.RunCustomGeneralCommand(RunCustomGeneralCommandRequest request)
        {
            throw new NotImplementedException();
        }

        public string GetIdentity()
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
