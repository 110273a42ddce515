/*
 * Collects small enums and string-constant classes shared across the web app for menus, tickets,
 * pages, tiles, suggestions, notifications and ticket-list filters. Enums with explicit numbers
 * keep them when members are reordered; the rest count from 0 in declaration order, so their order
 * matters. TicketsListTypes and TileType each give a second name to an existing value. The string
 * classes hold page and start-page identifiers whose exact text, casing included, is their value.
 */
using Mimerex.API;
using Mimerex.Context;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using System;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    #region Menu

    /// <summary>
    /// Numbered implicitly: Personal 0, Main 1, Sd 2, Admin 3.
    /// </summary>
    public enum MenuType
    {
        // Personal = nadpis v hornim Log off menu
        Personal,

        // Main = nadpis napravo od avatara v hornim menu
        Main,

        // What menu is showing along left/right side
        Sd,
        Admin
    }

    #endregion
    #region Ticket

    /// <summary>
    /// AllTickets shares 0 with TicketsIndex, so the two are equal and ToString on 0 may return
    /// either name; RequesterTickets is 2.
    /// </summary>
    public enum TicketsListTypes
    {
        TicketsIndex,
        Communication,
        RequesterTickets,
        // The tickets index lists all tickets.
        AllTickets = TicketsIndex,
    }

    /// <summary>
    /// Numbering starts at 1, so default(SolverAssignMode), which is 0, matches neither member.
    /// </summary>
    public enum SolverAssignMode
    {
        NoSolver = 1,
        Assign = 2
    }

    #endregion

    #region Column

    /// <summary>
    /// Explicit 0 and 1, so a default-initialized value means View.
    /// </summary>
    public enum ColumnControlMode
    {
        View = 0,
        Edit = 1
    }

    #endregion

    #region Sites

    /// <summary>
    /// Every value here is distinct, even ignoring case, and ordinary string equality is
    /// case-sensitive, so a new value must be spelled exactly as its users expect.
    /// </summary>
    public static class SiteIds
    {
        public const string NewTicket = "newTicket";
        public const string Tickets = "tickets";
        public const string TeamManagement = "teamManagement";

        public const string KnowledgeBase = "knowledgeBase";

        public const string Attendance = "attendance";

        public const string News = "news";

        public const string Node = "node";

        public const string CustomGeneralCommand = "customGeneralCommand";

        // Admin
        public const string Users = "users";
        public const string Sections = "sections";
        public const string Processes = "processes";
        public const string Groups = "groups";
        public const string Organizations = "organizations";
        public const string OpeningHours = "openingHours";
        public const string License = "license";
        public const string DbMaintenance = "dbMaintenance";
        public const string Settings = "settings";
        public const string ReceivedMessageRules = "receivedMessageRules";
        public const string Slas = "slas";
        public const string SettingsSD = "settingsSD";
        public const string ApprovalSchemes = "approvalSchemes";
        public const string CustomItems = "customItems";
        public const string SettingsAM = "settingsAM";
        public const string SWProfiles = "swProfiles";
        public const string ObjectTemplates = "objectTemplates";
        public const string AssetCheck = "assetCheck";
        public const string DetectProfiles = "detectProfiles";
        public const string PeriodicAlerts = "periodicAlerts";
        public const string PrintReportTemplates = "printReportTemplates";
        public const string Main = "main";
        public const string SoftwareLicenseSecurity = "softwareLicenseSecurity";
        public const string Objects = "objects";
        public const string Applications = "applications";
        /// <summary>
        /// Application and Applications, like Script and Scripts, are separate identifiers that
        /// differ only by a trailing s.
        /// </summary>
        public const string Application = "application";
        public const string Scripts = "scripts";
        public const string Script = "script";
        public const string DocumentFolders = "documentFolders";
        public const string LinkTypes = "linkTypes";
        public const string LinkType = "linkType";
        /// <summary>
        /// From AMIcons on, values keep the capitals of their constant names instead of the
        /// camelCase used above.
        /// </summary>
        public const string AMIcons = "AMIcons";
        public const string PropertyDefinitions = "PropertyDefinitions";
        public const string PropertyDefinition = "PropertyDefinition";
        public const string Documents = "Documents";
        public const string DataQueries = "DataQueries";
        public const string DataQuery = "DataQuery";
        public const string SoftwareLicense = "SoftwareLicense";
        public const string SoftwareLicenses = "SoftwareLicenses";
        public const string Products = "Products";
        public const string Software = "Software";
        public const string Page = "Page";
        public const string Entra = "Entra";
        public const string NumericSequences = "NumericSequences";
        public const string Company = "Company";
        public const string InvoiceProcessor = "InvoiceProcessor";
        public const string ObjectRules = "ObjectRules";
        public const string InitialSetup = "InitialSetup";
        public const string TicketTasks = "TicketTasks";
        public const string Chatbot = "Chatbot";
    }

    #endregion

    /// <summary>
    /// Tickets holds the same text as SiteIds.Tickets, so the two compare equal although they are
    /// declared separately.
    /// </summary>
    public static class StartPageOpts
    {
        public const string Tickets = "tickets";
        public const string Portal = "portal";
    }

    #region Page

    /// <summary>
    /// IP is a second name for ObjectPropertySearch (7); numbering starts at 1, so 0 has no name.
    /// </summary>
    public enum TileType
    {
        News = 1,
        Service = 2,
        Knowledge = 3,
        Ticket = 4,
        Assets = 5,
        ObjectSearch = 6,
        ObjectPropertySearch = 7,
        Object = 8,
        AIBot = 9,
        IP = ObjectPropertySearch,
    }

    #endregion

    #region Suggestions

    /// <summary>
    /// Explicit values 1 to 8; 0 has no name.
    /// </summary>
    public enum SuggestionRowType
    {
        FindNext = 1,
        GroupName = 2,
        NoResults = 3,
        Result = 4,
        Expand = 5,
        NewButton = 6,
        ResultTabs = 7,
        NoQuery = 8
    }

    #endregion

    #region Admin

    /// <summary>
    /// Numbers are explicit, 0 to 9, so members can be reordered without changing their values.
    /// </summary>
    public enum NotificationKind
    {
        NotifySolverOnHdTicketCreated = 0,
        NotifySolverOnNewMessageReceived = 1,
        NotifySolverOnHdTicketPassed = 2,
        NotifySolverOnHdTicketOpen = 3,
        NotifySolverOnHdTicketHdSectionChanged = 4,
        NotifySolverOnHdTicketReturnedToOperators = 5,
        NotifyUserOnHdTicketCreated = 6,
        NotifyUserOnHdTicketDeadlineChanged = 7,
        NotifyUserOnHdTicketResolved = 8,
        NotifyUserOnHdTicketSolverOpen = 9
    }

    /// <summary>
    /// Each member's ContextEnum attribute names the matching FillTicketListBy value; the numbers 0
    /// to 2 are explicit.
    /// </summary>
    public enum FillTicketList
    {
        [ContextEnum(FillTicketListBy.All)]
        All = 0,             // vse
        [ContextEnum(FillTicketListBy.NotRemoved)]
        OnlyNotRemoved = 1,   // pouze nesmazane
        [ContextEnum(FillTicketListBy.Removed)]
        OnlyRemoved = 2,        // jenom smazane
    }


    #endregion
}
