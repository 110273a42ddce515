/*
 * Loads sections for the current person's locale and turns them into nested SectionInTree nodes
 * for a tree view. The constructor stores its options, has BuildQuery assemble one of two SQL
 * batches, maps each returned row through GetSectionName and GetTreeIconHtml, and then links the
 * rows under their parents with BuildTree. SearchSections follows the same path for a name search,
 * using its own batch. When roles are required, both batches first gather accessible sections into
 * temp tables, write the regular rows into #GroupA, and let the shared shortcut query add shortcut
 * rows and union the two groups. All SQL is built with string.Format, so each template and the
 * fragments passed into it must agree on placeholder numbers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Dapper;
using Mimerex.API.Utils;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp;

namespace Mimerex.WebApp.Models.Sections
{
    /// <summary>
    /// Holds the root nodes of the loaded tree and the options it was built with. All loading
    /// happens in the constructor, which runs a single query per instance.
    /// </summary>
    public class SectionsTreeModel
    {
        #region Queries

        /// <summary>
        /// Turns the role-filtered main SELECT into a SELECT ... INTO that creates #GroupA, which
        /// ShortcutsForSQL2 reads. It must sit between the select list and FROM of the main query,
        /// and that statement must run before ShortcutsForSQL2.
        /// </summary>
        const string ShortcutsForSQL1 = "INTO #GroupA";
        /// <summary>
        /// Collects into #GroupB each live shortcut whose target is a live section that is neither
        /// a folder nor a shortcut and appears in #AvailableSections with PathToRoot = 0. It then
        /// unions #GroupA with #GroupB. {0} is the name column, {1} is a filter placed after both
        /// FROM clauses, and {2} holds extra WHERE conditions for the shortcuts. Shortcut rows get
        /// hasChildren 0 and hasUserSla and hasCurrentUserAccess 1. #AvailableSections and #GroupA
        /// must already exist when this runs.
        /// </summary>
        const string ShortcutsForSQL2 = @"
        -- Sections with TargetHdSectionId NOT NULL
        SELECT
            S.iHdSectionId,
            S.liHdSectionParentHdSectionId,
            S.{0} as SectionName,
            S.bHdSectionFolder,
            S.TargetHdSectionId,
            S.dHdSectionRemoved sectionRemoved,
            S.TileColor,
            S.TileType,
            S.DefaultTicketTemplateId,
            S.sHdSectionNewHdTicketUrl,
            S.LibraryIconId,
            S.nHdSectionOrder,
            S.mHdSectionDesc,
            S.HomePage
        INTO #GroupB
        FROM vHdSectionLoc S
        WHERE
            S.iHdSectionLocaleId = @localeId
            AND S.dHdSectionRemoved IS NULL                         
            AND S.TargetHdSectionId IS NOT NULL                       
            {2}
            AND S.TargetHdSectionId IN (SELECT AvS.SectionId FROM #AvailableSections AS AvS WHERE AvS.PathToRoot = 0)
            AND exists 
                (
                    SELECT 1 FROM tHdSection THS 
                    WHERE THS.iHdSectionId = S.TargetHdSectionId 
                        AND THS.dHdSectionRemoved IS NULL 
                        AND THS.TargetHdSectionId IS NULL 
                        AND THS.bHdSectionFolder = 0
                )

        -- Final union
        SELECT
            iHdSectionId,
            liHdSectionParentHdSectionId,
            SectionName,
            bHdSectionFolder,
            TargetHdSectionId,
            sectionRemoved,
            TileColor,
            TileType,
            DefaultTicketTemplateId,
            sHdSectionNewHdTicketUrl,
            LibraryIconId,
            nHdSectionOrder,
            mHdSectionDesc,
            HomePage,
            hasChildren,
            hasUserSla,
            hasCurrentUserAccess,
            (SELECT SC.ShowInServiceCatalog FROM tHdSection SC WHERE SC.iHdSectionId = #GroupA.iHdSectionId) AS ShowInServiceCatalog
        FROM #GroupA
        {1}
        UNION
        SELECT 
            iHdSectionId,
            liHdSectionParentHdSectionId,
            SectionName,
            bHdSectionFolder,
            TargetHdSectionId,
            sectionRemoved,
            TileColor,
            TileType,
            DefaultTicketTemplateId,
            sHdSectionNewHdTicketUrl,
            LibraryIconId,
            nHdSectionOrder,
            mHdSectionDesc,
            HomePage,
            CAST(0 AS BIT) hasChildren,
            CAST(1 AS BIT) hasUserSla,
            CAST(1 AS BIT) hasCurrentUserAccess,
            (SELECT SC.ShowInServiceCatalog FROM tHdSection SC WHERE SC.iHdSectionId = #GroupB.iHdSectionId) AS ShowInServiceCatalog
        FROM #GroupB
        {1}";

        /// <summary>
        /// Appended as a WHERE fragment. It drops the home page itself, its direct children and
        /// every shortcut. When no section has HomePage = 1, every section passes the parent test.
        /// </summary>
        const string HideMainPageLinks = " AND S.HomePage != 1 and (S.liHdSectionParentHdSectionId != (SELECT top 1 HPsec.iHdSectionId from tHdSection HPsec WHERE HPsec.HomePage = 1) or S.liHdSectionParentHdSectionId is null or (SELECT top 1 HPsec.iHdSectionId from tHdSection HPsec WHERE HPsec.HomePage = 1) is null) AND S.TargetHdSectionId IS NULL";

        /// <summary>
        /// Reads the alias ua, which exists only when the move-access LEFT JOIN is inserted as
        /// well. Both are chosen by the same MoveTargetRoles test, so they always appear together.
        /// </summary>
        private const string hasAccessSelect = ", CAST(CASE WHEN ua.SectionId IS NOT NULL THEN 1 ELSE 0 END AS BIT) AS hasCurrentUserAccess";
        /// <summary>
        /// Used when no move roles are required: every row reports access, and no join is added.
        /// </summary>
        private const string selectAllAccess = ", CAST(1 AS BIT) AS hasCurrentUserAccess";
        #endregion

        #region Model properties
        public int Value { get; set; }
        public string AssociatedComboName { get; set; }
        public bool AllowWorkWithDirectoriesAndTarget { get; set; }
        public bool ShowLocalizedNames { get; set; }
        /// <summary>
        /// A non-zero value switches BuildQuery to the role-filtered batch and is written into the
        /// SQL as a number. hasUserSla is then taken from the rows.
        /// </summary>
        public int RequiredSectionRoles { get; set; }
        /// <summary>
        /// A non-zero value keeps only sections the requester can access with these roles and reads
        /// hasCurrentUserAccess from the database.
        /// </summary>
        public int MoveTargetRoles { get; set; }

        /// <summary>
        /// After construction this holds only root nodes; deeper rows hang off their parents'
        /// children lists.
        /// </summary>
        public List<SectionInTree> sections { get; set; }
        /// <summary>
        /// The requester that was passed in, or the current person when 0 was passed.
        /// </summary>
        public int RequesterId { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Queries at once, inside a connection scope. expandSectionId 0 loads the root level, and
        /// any other value loads the children of that section. In both cases the siblings along the
        /// path to the selected section are loaded too.
        /// </summary>
        public SectionsTreeModel(int? selectedSectionId, bool showRemoved, bool showLocalizedNames, string associatedComboName = "", bool allowWorkWithDirectoriesAndTarget = false, int? expandSectionId = 0, bool hideMainPageLinks = false, int requiredSectionRoles = 0, int requesterId = 0, int moveTargetRoles = 0)
        {
            Value = selectedSectionId.HasValue ? selectedSectionId.Value : 0;
            AssociatedComboName = associatedComboName;
            AllowWorkWithDirectoriesAndTarget = allowWorkWithDirectoriesAndTarget;
            ShowLocalizedNames = showLocalizedNames;
            RequiredSectionRoles = requiredSectionRoles;
            MoveTargetRoles = moveTargetRoles;
            RequesterId = requesterId == 0 ? PersonPrincipal.CurrentPersonId : requesterId;

            using (var scope = ConnectionScope.Get())
            {
                string query = BuildQuery(showRemoved, showLocalizedNames, expandSectionId, hideMainPageLinks);

                // currentUserId repeats the RequesterId fallback, while currentPersonId is the
                // signed-in person. The role-filtered batch builds #AvailableSections for
                // currentPersonId, and only the move-access function receives currentUserId.
                IEnumerable<dynamic> dbSections = scope.Connection.Query(query, new { localeId = PersonPrincipal.CurrentPerson.LocaleId(), currentSectionId = Value, currentUserId = requesterId == 0 ? PersonPrincipal.CurrentPersonId : requesterId, currentPersonId = PersonPrincipal.CurrentPersonId, moveAccessRoles = moveTargetRoles }, scope.Transaction);


                sections = new List<SectionInTree>();
                foreach (dynamic section in dbSections)
                {
                    // The name comes from the SectionName alias, so the tree shows localized names
                    // only when showLocalizedNames chose that column.
                    string sectionName = GetSectionName(section);

                    // drop is false for removed sections. lazy and isParent both carry
                    // hasChildren. hasUserSla is true when no roles were required or no requester
                    // was passed; this test uses the raw argument, not RequesterId. Because ||
                    // short-circuits, the hasUserSla column, which the unfiltered query does not
                    // select, is read only when roles are required.
                    sections.Add(new SectionInTree
                    {
                        id = section.iHdSectionId,
                        key = section.iHdSectionId,
                        title = sectionName,
                        folder = section.bHdSectionFolder,
                        lazy = section.hasChildren,
                        tooltip = $"{sectionName}\n\n{section.mHdSectionDesc}",
                        pId = section.liHdSectionParentHdSectionId,
                        drop = section.sectionRemoved != null ? false : true,
                        name = sectionName,
                        icon = GetTreeIconHtml(section),
                        isParent = section.hasChildren,
                        color = StringExtensions.GetTileColorHexaString(section.TileColor),
                        tileType = section.TileType,
                        targetSectionId = section.TargetHdSectionId,
                        sectionRemoved = section.sectionRemoved != null,
                        isFolder = section.bHdSectionFolder,
                        defaultTemplateId = section.DefaultTicketTemplateId,
                        sHdSectionNewHdTicketUrl = section.sHdSectionNewHdTicketUrl,
                        homePage = section.HomePage,
                        hasUserSla = RequiredSectionRoles == 0 || requesterId == 0 || (section.hasUserSla ?? false),
                        hasCurrentUserAccess = moveTargetRoles == 0 ? true : section.hasCurrentUserAccess,
                        children = null,
                        showInServiceCatalog = section.ShowInServiceCatalog
                    });
                }

                // BuildTree is skipped for an empty result, which leaves sections as an empty
                // list.
                if (sections.Count > 0)
                    sections = BuildTree(sections);
            }
        }
        #endregion

        #region Static methods

        /// <summary>
        /// With no section, returns the dropdown arrow icon in the variant for the selected theme.
        /// Otherwise returns an icon for the section on its tile colour.
        /// </summary>
        public static string GetTreeIconHtml(dynamic section = null)
        {
            if (section == null)
            {
                string arrowDown = Models.Settings.ThemeColor.GetSelectedTheme() == Models.Settings.ThemeColor.ThemeId.Dark ? UrlHelper.Content("~/img/dropdownDark.svg") : UrlHelper.Content("~/img/dropdown.svg");
                return $"<i class='wb-icon' style='background: url(\"{arrowDown}\") center center no-repeat; background-size: 16px 16px;'></i>";
            }
            else
            {
                // The version value is part of the URL, so a new SectionIcons value yields a new
                // URL for the same icon id.
                string iconUrl = UrlHelper.DefaultAction("Icon", "Section", new { id = section.LibraryIconId, version = CacheParams.SectionIcons.Value });
                // The helper's result has no leading #, so one is added here for CSS;
                // SectionInTree.color stores the value without it.
                dynamic color = "#" + StringExtensions.GetTileColorHexaString(section.TileColor);

                return $"<i class='wb-icon' style='background: url(\"{iconUrl}\") center center no-repeat; background-color: {color}; background-size: 16px 16px;'></i>";
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Builds one SQL batch for the constructor. Without required roles it reads sections
        /// straight from the view. With required roles it first stores accessible sections in temp
        /// tables and routes the rows through #GroupA and ShortcutsForSQL2. Every template goes
        /// through string.Format, so no template may contain literal braces.
        /// </summary>
        private string BuildQuery(bool showRemoved, bool showLocalizedNames, int? expandSectionId, bool hideMainPageLinks)
        {
            // moveTargetCondition keeps only the sections that the access function returns for
            // @currentUserId and @moveAccessRoles. queryMoveAccessJoin calls the same function
            // with 0 as the third argument to flag access per row through ua.
            string moveTargetCondition = MoveTargetRoles == 0 ? "" : "AND S.iHdSectionId IN (SELECT SectionId FROM ftHdSectionAccess(@currentUserId, @moveAccessRoles, 1))";
            string queryMoveAccessJoin = MoveTargetRoles == 0 ? "" : "LEFT JOIN ftHdSectionAccess(@currentUserId, @moveAccessRoles, 0) AS ua ON ua.SectionId = q.iHdSectionId";

            string query;
            // Zero reads sections directly, and shortcuts pass through like any other row. A
            // non-zero value limits rows to sections the person reaches with those roles.
            if (RequiredSectionRoles == 0)
            {
                // ParentSection starts at the parent of @currentSectionId and climbs until a
                // section has no parent, so it holds every ancestor. The first union part returns
                // the requested level; the second returns each section whose parent is one of
                // those ancestors. Example: section 7 sits under 4, which sits under root 1, so
                // ParentSection is {4, 1}. With expandSectionId 0, the roots come back plus the
                // children of 1 and of 4, and BuildTree can open the path down to 7. The ch join
                // sets hasChildren when any child exists.
                query = @"
                    WITH ParentSection (ParentSectionId) AS
                    (
                        SELECT S.liHdSectionParentHdSectionId FROM tHdSection S
                        WHERE S.iHdSectionId = @currentSectionId
                        UNION ALL
                        SELECT S.liHdSectionParentHdSectionId FROM tHdSection S
                        JOIN ParentSection ps ON ps.ParentSectionId = S.iHdSectionId
                        WHERE S.liHdSectionParentHdSectionId IS NOT NULL
                    )
                    SELECT q.*,
                        CAST(CASE WHEN ch.ChildId IS NOT NULL THEN 1 ELSE 0 END AS BIT) AS hasChildren
                        {7}
                    FROM (
                           SELECT 
                                S.iHdSectionId,
                                S.liHdSectionParentHdSectionId,
                                S.{3} as SectionName,
                                S.bHdSectionFolder,
                                S.TargetHdSectionId,
                                S.dHdSectionRemoved sectionRemoved,
                                S.TileColor,
                                S.TileType,
                                S.DefaultTicketTemplateId,
                                S.sHdSectionNewHdTicketUrl,
                                S.LibraryIconId,
                                S.nHdSectionOrder,
                                S.mHdSectionDesc,
                                S.HomePage,
                                S2.ShowInServiceCatalog AS ShowInServiceCatalog
                            FROM 
                                vHdSectionLoc S
                                JOIN tHdSection S2 ON S2.iHdSectionId = S.iHdSectionId
                            WHERE
                                S.iHdSectionLocaleId = @localeId 
                                {0}
                                {1}
                                {4}
                                {6}
                            UNION
                            SELECT 
                                S.iHdSectionId,
                                S.liHdSectionParentHdSectionId,
                                S.{3} as SectionName,
                                S.bHdSectionFolder,
                                S.TargetHdSectionId,
                                S.dHdSectionRemoved sectionRemoved,
                                S.TileColor,
                                S.TileType,
                                S.DefaultTicketTemplateId,
                                S.sHdSectionNewHdTicketUrl,
                                S.LibraryIconId,
                                S.nHdSectionOrder,
                                S.mHdSectionDesc,
                                S.HomePage,
                                S2.ShowInServiceCatalog AS ShowInServiceCatalog

                            FROM 
                                vHdSectionLoc S
                                JOIN tHdSection S2 ON S2.iHdSectionId = S.iHdSectionId

                            WHERE
                                S.iHdSectionLocaleId = @localeId 
                                {1}
                                AND S.liHdSectionParentHdSectionId IN (SELECT ParentSectionId FROM ParentSection)
                                {4}
                                {6}
                        ) as q
                        {8}
                        LEFT JOIN (
                            SELECT S2.liHdSectionParentHdSectionId AS ParentSectionId, MAX(S2.iHdSectionId) AS ChildId
                            FROM tHdSection AS S2 {5}
                            GROUP BY S2.liHdSectionParentHdSectionId
                        ) AS ch ON ch.ParentSectionId = q.iHdSectionId
                        ORDER BY q.nHdSectionOrder, q.SectionName 
                    ";

                // {0} sets the level, {1} and {5} hide removed sections in the rows and in the
                // child join, {3} picks the name column, {4} adds the home page filter, {6} the
                // move target filter, {7} the access column and {8} the access join. Example:
                // expandSectionId 5 yields "AND S.liHdSectionParentHdSectionId =5".
                query = string.Format(query, expandSectionId == 0 ? "AND S.liHdSectionParentHdSectionId IS NULL" : $"AND S.liHdSectionParentHdSectionId ={expandSectionId}", showRemoved ? "" : "AND S.dHdSectionRemoved IS NULL", showRemoved ? "" : "AND S2.dHdSectionRemoved IS NULL", showLocalizedNames ? "LocalizedSectionShort" : "sHdSectionShort", hideMainPageLinks ? HideMainPageLinks : "", showRemoved ? "" : "WHERE S2.dHdSectionRemoved IS NULL", moveTargetCondition, MoveTargetRoles == 0 ? selectAllAccess : hasAccessSelect, queryMoveAccessJoin);
            }
            else
            {
                // The same column choice is passed into the shortcut query, so both groups read
                // the same name column.
                string sectionShortName = showLocalizedNames ? "LocalizedSectionShort" : "sHdSectionShort";

                // #AvailableSections starts with the access function's rows for third argument 1,
                // and #AvailableSectionsWithoutPath with its rows for 0. ShortcutPath adds live
                // shortcuts to live non-folder targets in #AvailableSectionsWithoutPath with
                // PathToRoot 0, and their ancestors with 1. MIN keeps 0 when a section is both.
                // NOT EXISTS skips ids already present, which the primary key would reject. The
                // #ParentSection CTE keeps the root's NULL parent, which IN never matches.
                // hasUserSla marks rows found in #AvailableSectionsWithoutPath.
                query = @"
                CREATE TABLE #AvailableSections (SectionId int primary key, PathToRoot int, ParentSectionId int)
                INSERT INTO #AvailableSections
                SELECT * FROM ftHdSectionAccess(@currentPersonId, {4}, 1)

                CREATE TABLE #AvailableSectionsWithoutPath (SectionId int primary key, PathToRoot int, ParentSectionId int)
                INSERT INTO #AvailableSectionsWithoutPath
                SELECT * FROM ftHdSectionAccess(@currentPersonId, {4}, 0)

                ;WITH ShortcutPath (SectionId, PathToRoot) AS
                (
                    SELECT SC.iHdSectionId, 0
                    FROM tHdSection SC
                    JOIN tHdSection TS ON TS.iHdSectionId = SC.TargetHdSectionId
                    WHERE SC.dHdSectionRemoved IS NULL
                        AND TS.dHdSectionRemoved IS NULL
                        AND TS.TargetHdSectionId IS NULL
                        AND TS.bHdSectionFolder = 0
                        AND SC.TargetHdSectionId IN (SELECT SectionId FROM #AvailableSectionsWithoutPath)
                    UNION ALL
                    SELECT S.liHdSectionParentHdSectionId, 1
                    FROM ShortcutPath sp
                    JOIN tHdSection S ON S.iHdSectionId = sp.SectionId
                    WHERE S.liHdSectionParentHdSectionId IS NOT NULL
                )
                INSERT INTO #AvailableSections
                SELECT sp.SectionId, MIN(sp.PathToRoot), S.liHdSectionParentHdSectionId
                FROM ShortcutPath sp
                JOIN tHdSection S ON S.iHdSectionId = sp.SectionId
                WHERE NOT EXISTS (SELECT 1 FROM #AvailableSections AvS WHERE AvS.SectionId = sp.SectionId)
                GROUP BY sp.SectionId, S.liHdSectionParentHdSectionId

                CREATE TABLE #ParentSection (ParentSectionId int)
                ;WITH tmp (ParentSectionId) AS
                (
                    SELECT S.liHdSectionParentHdSectionId
                    FROM tHdSection S
                    WHERE S.iHdSectionId = @currentSectionId
                    UNION ALL
                    SELECT S.liHdSectionParentHdSectionId
                    FROM tmp
                    JOIN tHdSection S ON S.iHdSectionId = tmp.ParentSectionId
                )

                INSERT INTO #ParentSection
                SELECT ParentSectionId FROM tmp

                SELECT q.*,
                    CAST(CASE WHEN ch.ChildId IS NOT NULL THEN 1 ELSE 0 END AS BIT) AS hasChildren,
                    CAST(CASE WHEN AvSP.SectionId IS NOT NULL THEN 1 ELSE 0 END AS BIT) AS hasUserSla
                    {9}
                {6}				
                FROM (
                    SELECT 
                        S.iHdSectionId,
                        S.liHdSectionParentHdSectionId,
                        S.{0} as SectionName,
                        S.bHdSectionFolder,
                        S.TargetHdSectionId,
                        S.dHdSectionRemoved sectionRemoved,
                        S.TileColor,
                        S.TileType,
                        S.DefaultTicketTemplateId,
                        S.sHdSectionNewHdTicketUrl,
                        S.LibraryIconId,
                        S.nHdSectionOrder,
                        S.mHdSectionDesc,
                        S.HomePage
                    FROM 
                        #AvailableSections AvailableSections
                        join vHdSectionLoc S on AvailableSections.SectionId = S.iHdSectionId
                    WHERE
                        S.iHdSectionLocaleId = @localeId 
                        AND S.TargetHdSectionId IS NULL
                        {1}
                        {2}
                        {3}
                        {8}
                    UNION
                    SELECT 
                        S.iHdSectionId,
                        S.liHdSectionParentHdSectionId,
                        S.{0} as SectionName,
                        S.bHdSectionFolder,
                        S.TargetHdSectionId,
                        S.dHdSectionRemoved sectionRemoved,
                        S.TileColor,
                        S.TileType,
                        S.DefaultTicketTemplateId,
                        S.sHdSectionNewHdTicketUrl,
                        S.LibraryIconId,
                        S.nHdSectionOrder,
                        S.mHdSectionDesc,
                        S.HomePage
                    FROM 
                        #AvailableSections AvailableSections
                        join vHdSectionLoc S on AvailableSections.SectionId = S.iHdSectionId
                    WHERE
                        S.iHdSectionLocaleId = @localeId 
                        AND S.TargetHdSectionId IS NULL
                        {2}
                        AND S.liHdSectionParentHdSectionId IN (SELECT ParentSectionId FROM #ParentSection)
                        {3}
                        {8}
                ) as q
                LEFT JOIN (
                    SELECT AvS.ParentSectionId, MAX(S2.iHdSectionId) AS ChildId
                    FROM #AvailableSections AS AvS
                    JOIN tHdSection AS S2 on S2.iHdSectionId = AvS.SectionId {5}
                    GROUP BY AvS.ParentSectionId
                ) AS ch ON ch.ParentSectionId = q.iHdSectionId
                LEFT JOIN #AvailableSectionsWithoutPath AS AvSP ON AvSP.SectionId = q.iHdSectionId 
                {10}
                {7}
                ORDER BY nHdSectionOrder, SectionName
                ";

                // {0} is the name column, {1} the level, {2} and {5} the removed filters, {3} the
                // home page filter, {4} the role value inlined, {6} INTO #GroupA, {7} the shortcut
                // query, {8} the move target filter, {9} the access column and {10} the access
                // join. Shortcuts are placed like regular rows. With hideMainPageLinks the
                // appended fragment demands TargetHdSectionId IS NULL, so #GroupB stays empty.
                // Because shortcuts sit in #AvailableSections, a folder holding only shortcuts
                // still reports children.
                query = string.Format(query, sectionShortName, expandSectionId == 0 ? "AND S.liHdSectionParentHdSectionId IS NULL" : $"AND S.liHdSectionParentHdSectionId ={expandSectionId}", showRemoved ? "" : "AND S.dHdSectionRemoved IS NULL", hideMainPageLinks ? HideMainPageLinks : "", RequiredSectionRoles, showRemoved ? "" : "AND S2.dHdSectionRemoved IS NULL",
                    ShortcutsForSQL1, string.Format(ShortcutsForSQL2, sectionShortName, "", "AND (S.liHdSectionParentHdSectionId " + (expandSectionId == 0 ? "IS NULL" : $"= {expandSectionId}") + " OR S.liHdSectionParentHdSectionId IN (SELECT ParentSectionId FROM #ParentSection))" + (hideMainPageLinks ? HideMainPageLinks : "")), moveTargetCondition, MoveTargetRoles == 0 ? selectAllAccess : hasAccessSelect, queryMoveAccessJoin);
            }

            return query;
        }

        /// <summary>
        /// Links a flat list into a forest in one pass, looking each parent up by id. Items whose
        /// pId is null, or names an id outside the list, become roots, so a partial list still
        /// shows every item. Children keep the input order, which follows the SQL ORDER BY. The
        /// items are changed in place, and ToDictionary throws on a duplicate id. Example: 1, 4
        /// (pId 1), 7 (pId 4) and 9 (pId 3, absent) give roots 1 and 9, with 4 under 1 and 7 under
        /// 4.
        /// </summary>
        public static List<SectionInTree> BuildTree(List<SectionInTree> flatList)
        {
            var lookup = flatList.ToDictionary(x => x.id);
            var rootNodes = new List<SectionInTree>();

            foreach (var item in flatList)
            {
                if (item.pId != null && lookup.ContainsKey(item.pId.Value))
                {
                    var parent = lookup[item.pId.Value];
                    // children stays null for leaves; a list is created only when the first child
                    // arrives.
                    if (parent.children == null)
                        parent.children = new List<SectionInTree>();
                    parent.children.Add(item);
                }
                else
                {
                    rootNodes.Add(item);
                }
            }

            return rootNodes;
        }

        /// <summary>
        /// Finds sections whose name contains text, ignoring case and accents through the
        /// Latin1_General_CI_AI collation, and returns them as a forest. The name filter applies to
        /// the final union, so ancestors gathered by the CTE stay only if their own names match. A
        /// hit whose parent is not a hit becomes a root.
        /// </summary>
        public static List<SectionInTree> SearchSections(string text, bool showLocalizedNames, bool hideMainPageLinks = false, int requiredSectionRoles = 0, int requesterId = 0, int moveTargetRoles = 0)
        {
            List<SectionInTree> sections = new();

            using (var scope = ConnectionScope.Get())
            {
                // This DELETE runs right after #AvailableSections is filled, so sections without
                // move access drop out of both the rows and the child count.
                string queryMoveAccessCondition = moveTargetRoles == 0 ? "" : "DELETE FROM #AvailableSections WHERE SectionId NOT IN (SELECT SectionId FROM ftHdSectionAccess(@currentUserId, @moveAccessRoles, 1))";
                string queryMoveAccessJoin = moveTargetRoles == 0 ? "" : "LEFT JOIN ftHdSectionAccess(@currentUserId, @moveAccessRoles, 0) AS ua ON ua.SectionId = a.SectionId";

                string sectionShortName = showLocalizedNames ? "LocalizedSectionShort" : "sHdSectionShort";

                // #AvailableSections receives every section (PathToRoot 0) when no roles are
                // required, or the access function's rows otherwise. The cte starts at available
                // live sections in the locale and climbs to each ancestor. Joining
                // #AvailableSections again drops ancestors that are not available, and DISTINCT
                // merges sections reached from several descendants. hasUserSla is 1 when no roles
                // were required or the section is in #AvailableSectionsWithoutPath. The rows go
                // into #GroupA through {3}.
                string query = @"
CREATE TABLE #AvailableSections
(
    SectionId int primary key,
    PathToRoot bit,
    ParentSectionId int
);

INSERT INTO #AvailableSections (SectionId, PathToRoot, ParentSectionId)
{2}

{5}

CREATE TABLE #AvailableSectionsWithoutPath (SectionId int primary key, PathToRoot int, ParentSectionId int)
INSERT INTO #AvailableSectionsWithoutPath
SELECT * FROM ftHdSectionAccess(@currentPersonId, @sectionRoles, 0)

;WITH cte (SectionId, ParentSectionId) AS
(
    SELECT S.iHdSectionId AS SectionId, S.liHdSectionParentHdSectionId AS ParentSectionId
    FROM vHdSectionLoc AS S
    INNER JOIN #AvailableSections AS a ON a.SectionId = S.iHdSectionId
    WHERE 
        S.iHdSectionLocaleId = @localeId
        AND S.dHdSectionRemoved IS NULL
    UNION ALL
    SELECT S.iHdSectionId AS SectionId, S.liHdSectionParentHdSectionId AS ParentSectionId
    FROM cte
    JOIN tHdSection AS S ON S.iHdSectionId = cte.ParentSectionId
)
SELECT DISTINCT
    S.iHdSectionId,
    S.liHdSectionParentHdSectionId,
    S.{0} AS SectionName,
    S.bHdSectionFolder,
    S.TargetHdSectionId,
    S.dHdSectionRemoved sectionRemoved,
    CAST(CASE WHEN ch.ChildId IS NOT NULL THEN 1 ELSE 0 END AS BIT) AS hasChildren,
    TileColor,
    TileType,
    S.DefaultTicketTemplateId,
    S.sHdSectionNewHdTicketUrl,
    S.mHdSectionDesc,
    S.LibraryIconId,
    S.nHdSectionOrder,
    CAST(CASE WHEN AvSP.SectionId IS NOT NULL OR @sectionRoles = 0 THEN 1 ELSE 0 END AS BIT) AS hasUserSla,
    S.HomePage
    {6}
{3}
FROM cte
INNER JOIN #AvailableSections AS a ON a.SectionId = cte.SectionId
INNER JOIN vHdSectionLoc AS S ON S.iHdSectionId = a.SectionId
LEFT JOIN (
    SELECT AvS.ParentSectionId, MAX(S2.iHdSectionId) AS ChildId
    FROM #AvailableSections AS AvS
    JOIN tHdSection AS S2 on S2.iHdSectionId = AvS.SectionId AND S2.dHdSectionRemoved IS NULL
    GROUP BY AvS.ParentSectionId
) AS ch ON ch.ParentSectionId = a.SectionId
LEFT JOIN #AvailableSectionsWithoutPath AS AvSP ON AvSP.SectionId = a.SectionId
{7}
WHERE S.iHdSectionLocaleId = @localeId
    AND S.dHdSectionRemoved IS NULL
    {1}
{4}
ORDER BY nHdSectionOrder, SectionName
";

                // {0} is the name column, {1} the home page filter, {2} the source of
                // #AvailableSections, {3} INTO #GroupA, {4} the shortcut query with the LIKE
                // filter on @text, {5} the move-access DELETE, {6} the access column and {7} the
                // access join. The search text is sent as a parameter and is never pasted into the
                // SQL string.
                query = string.Format(query, sectionShortName, hideMainPageLinks ? HideMainPageLinks : "", requiredSectionRoles == 0 ? "SELECT iHdSectionId as SectionId, 0 as PathToRoot, liHdSectionParentHdSectionId as ParentSectionId FROM tHdSection" : "SELECT SectionId, PathToRoot, ParentSectionId FROM ftHdSectionAccess(@currentPersonId, @sectionRoles, 1);",
                    ShortcutsForSQL1, string.Format(ShortcutsForSQL2, sectionShortName, "WHERE (SectionName LIKE '%' + @text + '%' COLLATE Latin1_General_CI_AI)", hideMainPageLinks ? HideMainPageLinks : ""), queryMoveAccessCondition, moveTargetRoles == 0 ? selectAllAccess : hasAccessSelect, queryMoveAccessJoin);

                // @sectionRoles is the raw requiredSectionRoles. With 0, the access function is
                // still called to fill #AvailableSectionsWithoutPath, but every row is marked
                // hasUserSla.
                IEnumerable<dynamic> dbSections = scope.Connection.Query(query, new { localeId = PersonPrincipal.CurrentPerson.LocaleId(), text = text, currentUserId = requesterId == 0 ? PersonPrincipal.CurrentPersonId : requesterId, sectionRoles = requiredSectionRoles, currentPersonId = PersonPrincipal.CurrentPersonId, moveAccessRoles = moveTargetRoles }, scope.Transaction);

                foreach (dynamic section in dbSections)
                {
                    string sectionName = GetSectionName(section);

                    // hasUserSla falls back to true when no roles were required or no requester
                    // was passed, as in the constructor.
                    sections.Add(new SectionInTree
                    {
                        id = section.iHdSectionId,
                        key = section.iHdSectionId,
                        title = sectionName,
                        folder = section.bHdSectionFolder,
                        lazy = section.hasChildren,
                        tooltip = $"{sectionName}\n\n{section.mHdSectionDesc}",
                        pId = section.liHdSectionParentHdSectionId,
                        drop = section.sectionRemoved != null ? false : true,
                        name = sectionName,
                        icon = GetTreeIconHtml(section),
                        isParent = section.hasChildren,
                        color = StringExtensions.GetTileColorHexaString(section.TileColor),
                        tileType = section.TileType,
                        targetSectionId = section.TargetHdSectionId,
                        sectionRemoved = section.sectionRemoved != null,
                        isFolder = section.bHdSectionFolder,
                        defaultTemplateId = section.DefaultTicketTemplateId,
                        sHdSectionNewHdTicketUrl = section.sHdSectionNewHdTicketUrl,
                        hasUserSla = requiredSectionRoles == 0 || requesterId == 0 || (section.hasUserSla ?? false),
                        hasCurrentUserAccess = moveTargetRoles == 0 ? true : section.hasCurrentUserAccess,
                    });
                }
                // Returns an empty list when nothing matches.
                return BuildTree(sections);
            }

        }

        /// <summary>
        /// Reads the SectionName alias, which holds the localized or the short name depending on
        /// the column chosen when the query was built.
        /// </summary>
        public static string GetSectionName(dynamic section)
        {
            return section.SectionName;
        }

        /// <summary>
        /// Returns the short name column regardless of any localization setting.
        /// </summary>
        public static string GetSectionName(tHdSection section)
        {
            return section.sHdSectionShort;
        }

        #endregion
    }
}
