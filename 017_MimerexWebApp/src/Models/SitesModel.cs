/*
 * Builds the navigation entries for one of four menus: the personal menu, the main menu, the
 * service desk menu and the administration menu. The constructor picks one builder from the menu
 * type, and that builder appends entries to Sites in display order. Each entry's flag comes from
 * module activation checks, the current person's roles and the configured lists of hidden items.
 * Custom links are parsed from semicolon-separated property strings, and custom app commands are
 * fetched per person through a one-minute cache. Only the personal menu also fills the attendance
 * break fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.Database.RoleBehavior;
using Mimerex.API.SD;
using Mimerex.API.Utils;
using Mimerex.Apps;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.SD;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Holds the entry list for a single menu type, built once in the constructor; nothing in this
    /// class rebuilds or clears Sites after that.
    /// </summary>
    public class SitesModel
    {
        /// <summary>
        /// This and the other three attendance fields are assigned only by SetPersonalSites, so for
        /// the Main, Sd and Admin menus they keep their defaults (false and null).
        /// </summary>
        public bool AttendanceBreaksAreEnabled;

        public bool AttendanceShowStartBreak;

        public bool AttendanceShowStopBreak;

        /// <summary>
        /// Filled from AttendanceService.GetBreakReasons in the personal menu and left null for
        /// every other menu type.
        /// </summary>
        public IEnumerable<string> AttendanceBreakReasons;

        /// <summary>
        /// The menu type passed to the constructor, kept so callers can tell which builder produced
        /// Sites.
        /// </summary>
        public MenuType Type { get; set; }


        /// <summary>
        /// Starts empty, and each builder appends to it, so the order of the Add calls is the order
        /// of the entries.
        /// </summary>
        public List<Site> Sites { get; set; } = new List<Site>();


        /// <summary>
        /// Stores the type first, then runs the single builder for that type; a MenuType value not
        /// named in the switch leaves Sites empty.
        /// </summary>
        public SitesModel(MenuType menuType)
        {
            Type = menuType;

            switch (menuType)
            {
                case MenuType.Personal:
                    SetPersonalSites();
                    break;
                case MenuType.Main:
                    SetMainSites();
                    break;
                case MenuType.Sd:
                    SetSdSites();
                    break;
                case MenuType.Admin:
                    SetAdminSites();
                    break;
            }
        }


        public string ActiveSiteId { get; private set; }

        /// <summary>
        /// True only when the current person is an administrator and the InitialSetup_Show database
        /// property is set; SetAdminSites uses it to decide whether the Initial setup entry is
        /// added at all.
        /// </summary>
        public static bool ShowInitialSetup()
        {
            return PersonPrincipal.CurrentPerson.IsAdmin() && DbProperty.InitialSetup_Show;
        }

        /// <summary>
        /// Builds the personal menu in this order: Attendance, My Team, custom commands placed on
        /// the personal page, custom links, Settings and Logout. It then reads the current person's
        /// break state from AttendanceService into the attendance fields. Every entry here is
        /// checked against the user-menu hide list, not the main-menu list.
        /// </summary>
        private void SetPersonalSites()
        {
            var isSdActivated = ActivationHelper.IsSdActivated;
            var isAmActivated = ActivationHelper.IsAmActivated;

            // Holds the keys of menu items that are switched off for the user menu; MenuItemHidden
            // looks for keys such as "WebApp.UserMenuHide.Attendance" in this list.
            IEnumerable<string> hiddenSites = tProperty.Properties.WebApp_UserMenuHide.ListOfTrueValues;

            // Attendance needs the attendance module, the item not being hidden, and either the
            // global Attendance role or attendance admin rights; the entry's flag below also
            // requires the service desk module.
            var showAttendanceMenu = ActivationHelper.IsAttendanceActivated && MenuItemHidden(hiddenSites, "Attendance", true) &&
                                     (tPerson.HaveGlobalRole(PersonPrincipal.CurrentPersonId, BehaviorId.Attendance, false)
                                      || tPerson.IsAttendanceAdmin());

            // Attendance
            var mAttendance = new Site(Localization.Attendance,
                                       isSdActivated && showAttendanceMenu,
                                       "Index",
                                       "Attendance",
                                       "attendance");
            Sites.Add(mAttendance);

            // My Team (Attendance Team Manager)
            var isTeamManager = PersonPrincipal.Current != null && PersonPrincipal.CurrentPerson.IsTeamManager();
            // isTeamManager checks PersonPrincipal.Current for null before reading CurrentPerson,
            // so a missing principal yields false instead of a dereference.
            var showAttendanceMyTeamMenu = isTeamManager && isSdActivated && MenuItemHidden(hiddenSites, "TeamManagement", true);

            var mMyTeam = new Site(Localization.MyTeam,
                                       showAttendanceMyTeamMenu,
                                       "Index",
                                       "TeamManagement",
                                       "teamManagement");
            Sites.Add(mMyTeam);

            // Defaults to an empty list, so the loop below adds nothing when apps are disabled.
            var customCommands = new List<CommandDesc>();
            using (ConnectionScope.Get())
            {
                // The cached command lookup runs only when apps are enabled, and only inside the
                // connection scope opened above.
                if (Mimerex.Apps.Apps.AreAppsEnabled)
                {
                    customCommands = GetCustomCommands();
                }
            }

            // Only commands whose position is MY_PAGE go into this menu; header and tail commands
            // belong to the service desk menu.
            foreach (var command in customCommands.Where(x => x.position == CustomCommandsPosition.MY_PAGE))
            {
                var mCustom = new Site(command.name,
                                       isSdActivated || isAmActivated,
                                       "CustomCommand",
                                       "CustomCommands",
                                       null,
                                       "",
                                       command.id);
                Sites.Add(mCustom);
            }

            // Entries from WebApp_UserMenu_Custom are inserted between the custom commands and
            // Settings; see CustomLinks for the string format.
            Sites.AddRange(CustomLinks(DbProperty.WebApp_UserMenu_Custom)); // Custom Menu

            // Settings
            var mSettings = new Site(Localization.Settings,
                                     MenuItemHidden(hiddenSites, "Settings", true),
                                     "Settings",
                                     "Person");
            Sites.Add(mSettings);

            // Logout
            var showLogoutItemOld = PersonPrincipal.Current != null && MenuItemHidden(hiddenSites, "Logout", true);

            // The Logout flag requires a current principal and the "Logout" key missing from the
            // user-menu hide list.
            var mLogout = new Site(Localization.Logout,
                                   showLogoutItemOld,
                                   "Logout",
                                   "Account");
            Sites.Add(mLogout);

            // The break state is read after the menu entries are built; the person id comes from
            // the current principal.
            var m = new AttendanceService();

            // AreBreaksEnabled is a general setting, while the start and stop flags below depend
            // on the current person's state.
            AttendanceBreaksAreEnabled = m.AreBreaksEnabled();
            AttendanceShowStartBreak = m.ShowStartBreak(PersonPrincipal.CurrentPersonId);
            // AttendanceShowStopBreak is the result of IsBreakOn, so it is true while the person
            // has a break running.
            AttendanceShowStopBreak = m.IsBreakOn(PersonPrincipal.CurrentPersonId);
            AttendanceBreakReasons = m.GetBreakReasons();
        }

        /// <summary>
        /// Returns the current person's custom general commands, cached for one minute under a key
        /// that includes the person id, so different people never share an entry.
        /// </summary>
        private static List<CommandDesc> GetCustomCommands()
        {
            var personId = PersonPrincipal.CurrentPersonId;
            // For person id 42 the key is "SitesModel_GetCustomCommands_42".
            string key = $"{nameof(SitesModel)}_{nameof(GetCustomCommands)}_{personId}";

            // The factory runs only when the key is missing or expired, and it reads
            // CurrentPersonId again when it builds the request.
            return CacheUtil.GetOrCreateCachedItem(key, () => Mimerex.API.SD.CustomApps.CustomGeneralCommands(new CustomGeneralCommandsRequest
            {
                PersonId = PersonPrincipal.CurrentPersonId
            }), TimeSpan.FromMinutes(1));
        }

        /// <summary>
        /// Builds the main menu, which holds only the News entry. Its flag requires the service
        /// desk module, "WebApp.MainMenuHide.News" missing from the hide list, and at least one
        /// news item to show.
        /// </summary>
        private void SetMainSites()
        {
          
            IEnumerable<string> hiddenSites = tProperty.Properties.WebApp_MainMenuHide.ListOfTrueValues;

            // The final argument passes the unread news count to the entry, and the zero before it
            // means no custom command id.
            var mNews = new Site(Localization.News,
                                 ActivationHelper.IsSdActivated && MenuItemHidden(hiddenSites, "News") && NewsToShow.NewsCount > 0,
                                 "Index",
                                 "News",
                                 null,
                                 "megaphone_20_regular",
                                 0,
                                 null,
                                 NewsToShow.UnreadNewsCount);

            Sites.Add(mNews);
        }

        /// <summary>
        /// Builds the service desk menu in this order: main page, tickets, assets, knowledge base,
        /// custom head links, header commands, custom tail links, news, software, documents, data
        /// queries, tail commands and administration. Two slots each hold one of two entries: the
        /// full asset and documents views for people with the rights, otherwise the personal "my"
        /// views.
        /// </summary>
        private void SetSdSites()
        {
            var isSdActivated = ActivationHelper.IsSdActivated;
            // Custom commands in this menu need either the service desk module or the asset
            // module, while most fixed entries need the service desk module alone.
            var isSdAmActivated = ActivationHelper.IsSdActivated || ActivationHelper.IsAmActivated;

            IEnumerable<string> hiddenSites = tProperty.Properties.WebApp_MainMenuHide.ListOfTrueValues;
            // The personal alternatives (MyAsset, MyDocuments) are checked against the user-menu
            // hide list; the other items use the main-menu list.
            IEnumerable<string> hiddenUserSites = tProperty.Properties.WebApp_UserMenuHide.ListOfTrueValues;

            // A positive UserNodeId is required for the MyAsset and MyDocuments entries.
            var isUserNode = PersonPrincipal.Current.LocalIdentity.UserNodeId > 0;

            var customCommands = new List<CommandDesc>();
            // The same cached lookup as the personal menu; its results are split by position
            // further down.
            using (ConnectionScope.Get())
            {
                if (Mimerex.Apps.Apps.AreAppsEnabled) { customCommands = GetCustomCommands(); }
            }

            // Main Page
            var mMainPage = new Site(Localization.MainPage,
                                     isSdActivated,
                                     "Index",
                                     "Portal",
                                     "main",
                                     "home_20_regular");
            Sites.Add(mMainPage);

            // Tickets
            var mTickets = new Site(Localization.Tickets,
                                    isSdActivated && MenuItemHidden(hiddenSites, "Tickets"),
                                    "Index",
                                    "Tickets",
                                    "tickets",
                                    "slide_multiple_20_regular");
            Sites.Add(mTickets);

            // People with any AM role get the full Objects entry, shown when the asset module is
            // active; everyone else gets the MyEntrustedAsset entry instead.
            if (PersonPrincipal.CurrentPerson.HaveAnyAMRole())
            {
                var mObjects = new Site(Localization.Asset,
                                    ActivationHelper.IsAmActivated,
                                    "Index",
                                    "Objects",
                                    "objects",
                                    "phone_laptop_20_regular");
                Sites.Add(mObjects);
            }
            else
            {
                // MyAsset needs all four conditions: not hidden in the user menu, a current
                // principal, the asset module, and a user node.
                var showMyAsset = MenuItemHidden(hiddenUserSites, "MyAsset", true) &&
                                  PersonPrincipal.Current != null &&
                                  ActivationHelper.IsAmActivated &&
                                  isUserNode;

                var mMyAsset = new Site(Localization.MyEntrustedAsset,
                                    showMyAsset,
                                    "Index",
                                    "MyAsset",
                                    "objects",
                                    "phone_laptop_20_regular");
                Sites.Add(mMyAsset);
            }

            // Knowledge Base
            var mKnowledgeBase = new Site(Localization.KnowledgeBase,
                                          isSdActivated && MenuItemHidden(hiddenSites, "KnowledgeBase"),
                                          "Index",
                                          "KnowledgeBase",
                                          "knowledgeBase",
                                          "book_open_20_regular");
            Sites.Add(mKnowledgeBase);

            // CustomHead links come before the header custom commands and CustomTail links come
            // after them, which sets where configured links appear relative to app commands.
            Sites.AddRange(CustomLinks(DbProperty.WebApp_MainMenu_CustomHead)); // Custom Menu

            // Commands for both the left and right header columns are added here in one sequence,
            // in list order.
            foreach (var command in customCommands.Where(x => x.position == CustomCommandsPosition.HEADER_LEFT_COLUMN || x.position == CustomCommandsPosition.HEADER_RIGHT_COLUMN))
            {
                // A command with a null or empty icon falls back to "flash_20_regular", the same
                // default CustomLinks uses.
                var mCustom = new Site(command.name,
                                       isSdAmActivated,
                                       "CustomCommand",
                                       "CustomCommands",
                                       null,
                                       string.IsNullOrEmpty(command.icon) ? "flash_20_regular" : command.icon,
                                       command.id);
                Sites.Add(mCustom);
            }

            Sites.AddRange(CustomLinks(DbProperty.WebApp_MainMenu_CustomTail)); // Custom Menu

            // News
            var mNews = new Site(Localization.News,
                                 isSdActivated && MenuItemHidden(hiddenSites, "News"),
                                 "Index",
                                 "News",
                                 "news",
                                 "megaphone_20_regular");

            Sites.Add(mNews);

            // The Software entry is added only when this module id is activated; once added, its
            // flag further needs license read rights and the asset module.
            if(Activation.IsModuleActivated((ModuleInfo.ModuleId)1522))
            {
                var mSoftware = new Site(Localization.Software,
                                     PersonPrincipal.CurrentPerson.UserCanReadAnyLicenses() && ActivationHelper.IsAmActivated,
                                     "Index",
                                     "Software",
                                     "Software",
                                     "apps_20_regular");

                Sites.Add(mSoftware);
            }

            var documentFolderService = new DocumentFolderService();
            // Whether the person can read any document folder decides between the full Documents
            // entry and the personal MyDocuments entry.
            if (documentFolderService.CanUserReadAnyDocumentFolder())
            {
                var mDocuments = new Site(Localization.Documents,
                                      ActivationHelper.IsAmActivated,
                                      "Index",
                                      "AMDocuments",
                                      "Documents",
                                      "document_folder_20_regular");
                Sites.Add(mDocuments);
            }
            else
            {
                // MyDocuments adds the electronic handover forms module to the same four
                // conditions used for MyAsset.
                var showMyDocuments = MenuItemHidden(hiddenUserSites, "MyDocuments", true) &&
                                      PersonPrincipal.Current != null &&
                                      ActivationHelper.IsAmActivated &&
                                      isUserNode &&
                                      ActivationHelper.IsElectronicHandoverFormsActivated;

                var mMyDocuments = new Site(Localization.MyDocuments,
                                      showMyDocuments,
                                      "Index",
                                      "MyDocuments",
                                      "Documents",
                                      "document_folder_20_regular");
                Sites.Add(mMyDocuments);
            }


            // Data Queries
            var mDataQueries = new Site(Localization.DataQueries,
                                       PersonPrincipal.CurrentPerson.CanReadAnyNonHiddenDataQueries(),
                                       "Result",
                                       "DataQuery",
                                       "DataQuery",
                                       "text_bullet_list_square_20_regular");
            // Data queries are shown by read rights on non-hidden queries alone, with no module or
            // hide-list check.
            Sites.Add(mDataQueries);

            // TAIL commands are placed after Data queries and before Administration.
            foreach (var command in customCommands.Where(x => x.position == CustomCommandsPosition.TAIL))
            {
                var mCustom = new Site(command.name,
                                       isSdAmActivated,
                                       "CustomCommand",
                                       "CustomCommands",
                                       null,
                                       string.IsNullOrEmpty(command.icon) ? "flash_20_regular" : command.icon,
                                       command.id);
                Sites.Add(mCustom);
            }


            // Administration
            var mAdministration = new Site(Localization.AdministrationShort,
                                       PersonPrincipal.CurrentPerson.HasAccessToAdministration(),
                                       "Index",
                                       "Administration",
                                       null,
                                       "settings_20_regular");
            // Administration is the last entry; its flag comes only from
            // HasAccessToAdministration.
            Sites.Add(mAdministration);
        }

        /// <summary>
        /// Builds the administration menu. Role checks are computed once, then flat entries are
        /// added, along with two groups, asset management and service desk, that are added only
        /// when their module is active. The group entries have an empty action and controller and
        /// carry their pages in ChildList, each with its own flag.
        /// </summary>
        private void SetAdminSites()
        {
            bool isAdmin = PersonPrincipal.CurrentPerson.IsAdmin();
            bool isSettingsManager = PersonPrincipal.CurrentPerson.IsSettingsManager();
            bool canManageAllSections = PersonPrincipal.CurrentPerson.IsSectionAdmin();

            bool canManageUsers = PersonPrincipal.CurrentPerson.IsContactManager();
            bool canManageAnyTemplates = PersonPrincipal.CurrentPerson.UserCanModifyAnyTemplates();

            // Each global role is looked up once and the results are reused across the entries and
            // child entries below.
            bool isAMSuperAdmin = PersonPrincipal.CurrentPerson.HaveGlobalRole(BehaviorId.AMSuperAdministrator);
            bool isAMAdmin = PersonPrincipal.CurrentPerson.HaveGlobalRole(BehaviorId.AMAdministrator);
            bool isCMAdmin = PersonPrincipal.CurrentPerson.HaveGlobalRole(BehaviorId.CMAdministrator);
            // isAccess needs the autopilot or inventory audits module, plus one of the AM
            // administrator, management configuration or management link global roles.
            bool isAccess = (ActivationHelper.IsAMAutopilotActivated || ActivationHelper.IsInventoryAuditsActivated)
                && (isAMAdmin || PersonPrincipal.CurrentPerson.HaveGlobalRole(BehaviorId.ManagementConfiguration) ||
                    PersonPrincipal.CurrentPerson.HaveGlobalRole(BehaviorId.ManagementLink));

            // Initial setup
            if (ShowInitialSetup())
            {
                // Reached only when ShowInitialSetup is true, which already requires an
                // administrator, so the isAdmin flag here matches that check.
                var mInitialSetup = new Site(Localization.InitialSetup,
                                             isAdmin,
                                             "Index",
                                             "InitialSetup",
                                             "InitialSetup",
                                             "rocket_20_regular");
                Sites.Add(mInitialSetup);
            }

            // Users
            var mUsers = new Site(Localization.Users,
                                  isAdmin || isSettingsManager || canManageUsers,
                                  "Index",
                                  "Users",
                                  "users",
                                  "person_20_regular");
            Sites.Add(mUsers);

            // Groups
            var mRoles = new Site(Localization.Groups,
                                  isAdmin || isSettingsManager,
                                  "Index",
                                  "Groups",
                                  "groups",
                                  "people_20_regular");
            Sites.Add(mRoles);
            // The whole asset management group, children included, is skipped when the asset
            // module is off.
            if (ActivationHelper.IsAmActivated)
            {
                // Asset management
                var mAM = new Site(Localization.AssetManagement,
                                   isAdmin || isAMSuperAdmin || isAccess || isSettingsManager || canManageAnyTemplates,
                                   "",
                                   "",
                                   null,
                                   "phone_laptop_20_regular");

                // Child pages are added in display order, and each child's flag is checked
                // separately from the parent's flag.
                mAM.ChildList.Add(new ChildSite(Localization.ObjectTemplates, isAdmin || isAMAdmin || isSettingsManager || canManageAnyTemplates, "Index", "ObjectTemplates", "objects"));
                mAM.ChildList.Add(new ChildSite(Localization.PropertyDefinitions, isAdmin || isAMAdmin || isSettingsManager, "Index", "PropertyDefinitions", "PropertyDefinitions"));
                // Some children are added only when their feature or module is active, so the
                // number of children varies with activation.
                if (ActivationHelper.ObjectRulesModulesActivated)
                {
                    mAM.ChildList.Add(new ChildSite(Localization.ObjectRules, isAdmin || isAMAdmin || isSettingsManager, "Index", "ObjectRules", "ObjectRules"));
                }
                mAM.ChildList.Add(new ChildSite(Localization.NumericSequences, isAdmin || isAMAdmin || isSettingsManager, "Index", "NumericSequences", "NumericSequences"));
                mAM.ChildList.Add(new ChildSite(Localization.PrintTemplates, isAdmin || isAMAdmin || isSettingsManager, "Index", "PrintReportTemplates", "printReportTemplates"));
                // This child and the two conditional on module 1522 below are added only when that
                // module id is activated.
                if(Activation.IsModuleActivated((ModuleInfo.ModuleId)1698))
                {
                    mAM.ChildList.Add(new ChildSite(Localization.DetectProfiles, isAdmin || isSettingsManager || isAMAdmin, "Index", "DetectProfiles", "detectProfiles"));
                }
                mAM.ChildList.Add(new ChildSite(Localization.DocumentFolders, isAdmin || isSettingsManager, "Index", "DocumentFolders", "documentFolders"));
                if (Activation.IsModuleActivated((ModuleInfo.ModuleId)1522))
                {
                    mAM.ChildList.Add(new ChildSite(Localization.SoftwareLicenseSecurity, isAdmin || isSettingsManager, "Index", "SoftwareLicenseSecurity", "softwareLicenseSecurity"));
                }
                mAM.ChildList.Add(new ChildSite(Localization.ObjectsIcons, isAdmin || isAMAdmin || isSettingsManager, "Index", "AMIcons", "AMIcons"));
                if (Activation.IsModuleActivated((ModuleInfo.ModuleId)1522))
                {
                    mAM.ChildList.Add(new ChildSite(Localization.SoftwareProfiles, isAdmin || isAMAdmin || isAMSuperAdmin || isSettingsManager, "Index", "SWProfiles", "swProfiles"));
                }
                if (ActivationHelper.IsConfigurationManagementActivated)
                {
                    mAM.ChildList.Add(new ChildSite(Localization.ObjectRelationTypes, isAdmin || isAMAdmin || isCMAdmin || isSettingsManager, "Index", "LinkTypes", "linkTypes"));
                }
                // The AM settings child also accepts isAccess, unlike most of its siblings.
                mAM.ChildList.Add(new ChildSite(Localization.Settings, isAdmin || isAccess || isSettingsManager, "Index", "SettingsAM", "settingsAM"));
                Sites.Add(mAM);
            }

            // Service desk
            if (ActivationHelper.IsSdActivated)
            {
                // The service desk group is added only when the service desk module is active; the
                // parent flag matches its first four children.
                var mSD = new Site(Localization.ServiceDesk,
                                   isAdmin || canManageAllSections || isSettingsManager,
                                   "",
                                   "",
                                   null,
                                   "slide_multiple_20_regular");

                // Services, SLA, Processes and Opening hours also accept section admins.
                mSD.ChildList.Add(new ChildSite(Localization.Services, isAdmin || canManageAllSections || isSettingsManager, "Index", "Sections", "sections"));
                mSD.ChildList.Add(new ChildSite(Localization.SLA, isAdmin || canManageAllSections || isSettingsManager, "Index", "Slas", "slas"));
                mSD.ChildList.Add(new ChildSite(Localization.Processes, isAdmin || canManageAllSections || isSettingsManager, "Index", "Processes", "processes"));
                mSD.ChildList.Add(new ChildSite(Localization.OpeningHours2, isAdmin || canManageAllSections || isSettingsManager, "Index", "OpeningHours", "openingHours"));
                // Approval schemes, received message rules and SD settings need an administrator
                // or settings manager; section admins are not enough here.
                mSD.ChildList.Add(new ChildSite(Localization.ApprovalSchemes, isAdmin || isSettingsManager, "Index", "ApprovalSchemes", "approvalSchemes"));
                mSD.ChildList.Add(new ChildSite(Localization.ReceivedMessageRules, isAdmin || isSettingsManager, "Index", "ReceivedMessageRules", "receivedMessageRules"));
                mSD.ChildList.Add(new ChildSite(Localization.Settings, isAdmin || isSettingsManager, "Index", "SettingsSD", "settingsSD"));

                Sites.Add(mSD);
            }

            // Organizations
            var mOrganizations = new Site(Localization.Organizations,
                                           isAdmin || isSettingsManager || canManageUsers,
                                           "Index",
                                           "Organizations",
                                           "organizations",
                                           "building_20_regular");
            Sites.Add(mOrganizations);

            // Custom items
            var mCustomItems = new Site(Localization.CustomItems,
                                        isAdmin || isSettingsManager,
                                        "Index",
                                        "CustomItems",
                                        "customItems",
                                        "rename_20_regular");
            Sites.Add(mCustomItems);

            // The applications entry uses its own role check, IsCustomApplicationsManager,
            // alongside the administrator check.
            var mApps = new Site(Localization.Application,
                        isAdmin || PersonPrincipal.CurrentPerson.IsCustomApplicationsManager(),
                        "Index",
                        "Applications",
                        "applications",
                        "hexagon_three_20_regular");
            Sites.Add(mApps);

            // Data queries
            var mDataQueries = new Site(Localization.DataQueries,
                                       isAdmin || isSettingsManager,
                                       "Index",
                                       "DataQueries",
                                       "DataQueries",
                                       "text_bullet_list_square_20_regular");
            Sites.Add(mDataQueries);

            // Periodic alerts
            var mPeriodicAlerts = new Site(Localization.PeriodicAlerts,
                                       isAdmin,
                                       "Index",
                                       "PeriodicAlerts",
                                       "periodicAlerts",
                                       "alert_20_regular");
            Sites.Add(mPeriodicAlerts);

            // Settings
            var mSettings = new Site(Localization.Settings,
                                     isAdmin || isSettingsManager,
                                     "Index",
                                     "Settings",
                                     "settings",
                                     "settings_20_regular");
            Sites.Add(mSettings);

            // License
            var mLicense = new Site(Localization.License,
                                    isAdmin || isSettingsManager,
                                    "Index",
                                    "License",
                                    "license",
                                    "key_20_regular");
            Sites.Add(mLicense);

            // Db Maintenance
            var mDbMaintenance = new Site(Localization.DbMaintenance,
                                     isAdmin,
                                     "Index",
                                     "DbMaintenance",
                                     "dbMaintenance",
                                     "wrench_20_regular");
            Sites.Add(mDbMaintenance);

            // Back to my app
            var mBackToApp = new Site(Localization.BackToApp,
                                      true,
                                      "Index",
                                      "Home",
                                      null,
                                      "arrow_circle_left_20_regular");
            // Back to my app is passed a constant true, so it is the one admin entry that does not
            // depend on a role.
            Sites.Add(mBackToApp);
        }

        private List<Site> CustomLinks(string list)
        {
            var sites = new List<Site>();

            try
            {
                // A null list gives a null sequence and an empty result; empty segments, such as
                // the one after a trailing ';', are filtered out.
                var customItemsList = list?.Split(';')?.Where(x => !string.IsNullOrEmpty(x));
                if (customItemsList == null) { return sites; }

                foreach (var item in customItemsList)
                {
                    // Commas cannot appear inside a name or link, because every comma starts a new
                    // field.
                    var properties = item.Split(',')?.Select(x => x.Replace("\"", ""))?.ToList();

                    // Name and link are required; an entry with only a name is skipped silently.
                    if (properties != null && properties.Count >= 2)
                    {
                        var name = properties[0];
                        var link = properties[1];

                        // A link containing neither "www" nor "://" is treated as relative to the
                        // application. With PathBase "/app", "/help/faq" becomes "/app/help/faq",
                        // and with an empty PathBase it becomes "/help/faq".
                        if (!link.Contains("www") && !link.Contains("://"))
                        {
                            link = link.TrimStart('/');
                            // The current request's PathBase is read through a new
                            // HttpContextAccessor, so this needs an active HTTP request.
                            var pathBase = (string)new Microsoft.AspNetCore.Http.HttpContextAccessor().HttpContext.Request.PathBase;
                            link = pathBase.TrimEnd('/') + '/' + link;
                        }

                        // The third field is used as the icon only when there are exactly three
                        // fields; with four or more fields the default icon is used.
                        var icon = properties.Count == 3 ? properties[2] : "flash_20_regular";

                        // Custom links get a constant true flag, an empty action and controller,
                        // command id 0, and the resolved URL as the link.
                        var mSite = new Site(name,
                                             true,
                                             "",
                                             "",
                                             null,
                                             icon,
                                             0,
                                             link);
                        sites.Add(mSite);
                    }
                }
            }
            catch (Exception)
            {
                // Parsing stops at the first exception, and the entries added before it are still
                // returned.
                return sites;
            }

            return sites;
        }

        /// <summary>
        /// Returns true when the item is not in the hide list, so callers combine it with
        /// &amp;&amp; as a "may be shown" condition. The oldUserMenu argument picks which key
        /// prefix to look for.
        /// </summary>
        private bool MenuItemHidden(IEnumerable<string> hiddenSites, string site, bool oldUserMenu = false)
        {
            // For site "News" the lookup key is "WebApp.MainMenuHide.News", and with oldUserMenu
            // true it is "WebApp.UserMenuHide.News"; the match is an exact string comparison.
            return !hiddenSites.Contains($"WebApp.{(oldUserMenu ? "UserMenuHide" : "MainMenuHide")}.{site}");
        }
    }
}
