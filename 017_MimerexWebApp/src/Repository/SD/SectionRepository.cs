/*
 * Reads and updates help-desk sections (services) through Dapper, mostly as raw SQL over
 * tHdSection, the localized view vHdSectionLoc and the SLA access view vSlaAccess. Every method
 * opens its own ConnectionScope and passes the scope's transaction to each command, so calls join
 * whatever transaction the scope carries. The service catalog methods build tiles, breadcrumbs and
 * search suggestions by walking the parent links in liHdSectionParentHdSectionId, often with
 * recursive CTEs. Other methods answer solver and approval checks, read per-section settings and
 * localization, and write section rows back through Dapper.Contrib.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.SD.Portal;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Repository.SD;

/// <summary>
/// Holds no fields, so every method is independent of the others and can be called in any order.
/// </summary>
public class SectionRepository : Interfaces.ISectionRepository
{
    /// <summary>
    /// Returns the non-folder, non-removed sections linked to an object class that the person can
    /// reach through an SLA, localized to localeId. DISTINCT collapses repeats that arise when the
    /// joins match one section more than once. Dapper's Query buffers rows by default, so the list
    /// is still readable after the scope is disposed.
    /// </summary>
    public IEnumerable<tHdSection> GetSectionsForObjectClass(int classId, int personId, int localeId)
    {
        var query = @"
                select distinct iHdSectionId, sHdSection, sHdSectionShort, mHdSectionDesc, TileColor, TileType, LibraryIconId, LocalizedSection, LocalizedSectionShort, LocalizedSectionDesc, nHdSectionOrder 
                from vHdSectionLoc
                join HdSectionNodeClassMyAssets on HdSectionId = iHdSectionId
                join vSlaAccess on liSlaAccessHdSectionId = HdSectionId
                where 
                    NodeClassId = @classId 
                    AND liSlaAccessPersonId = @personId 
                    AND iHdSectionLocaleId = @localeId
                    AND dHdSectionRemoved is null
                    AND bHdSectionFolder <> 1
                order by nHdSectionOrder, LocalizedSectionShort";

        using (var scope = ConnectionScope.Get())
            return scope.Connection.Query<tHdSection>(query, new { classId, personId, localeId }, scope.Transaction);
    }

    /// <summary>
    /// True when the section's ticket type has at least one non-removed state flagged
    /// IsApprovalState. A section with no ticket type fails the inner join and yields 0, which maps
    /// to false.
    /// </summary>
    public bool HasAnyApprovalState(int sectionId)
    {
        var query = @"
                    SELECT CASE WHEN EXISTS (SELECT 1  FROM tHdSection hds 
                        JOIN TicketType tt ON hds.TicketTypeId = tt.id
                        JOIN TicketState ts ON ts.TicketTypeId = tt.id
                    WHERE hds.iHdSectionId = @sectionId and ts.IsApprovalState = 1 and ts.Removed IS NULL) THEN 1 ELSE 0 END";

        using (var scope = ConnectionScope.Get())
        {
            var result = scope.Connection.ExecuteScalar<bool>(query, new
            {
                sectionId = sectionId
            }, scope.Transaction);

            return result;
        }
    }

    /// <summary>
    /// Returns the Javascript value of a FormScriptExtension row for the section, or null when none
    /// exists. With no ORDER BY, if several rows share the section, whichever one the database
    /// returns first is used.
    /// </summary>
    public string GetJavascriptForSection(int sectionId)
    {
        var query = @"
                SELECT Javascript FROM FormScriptExtension WHERE SectionId = @sectionId";
        using (var scope = ConnectionScope.Get())
        {
            var jsAssetPath = scope.Connection.QueryFirstOrDefault<string>(query, new
            {
                sectionId = sectionId
            }, scope.Transaction);

            return jsAssetPath;
        }
    }

    /// <summary>
    /// Lists the node class ids linked to the section in HdSectionNodeClass; the result is empty
    /// when none are linked.
    /// </summary>
    public IEnumerable<int> GetObjectRestrictedClassIds(int sectionId)
    {

        using (var scope = ConnectionScope.Get())
        {
            return scope.Connection.Query<int>("select NodeClassId from HdSectionNodeClass where HdSectionId = @sectionId", new { sectionId = sectionId }, scope.Transaction);
        }
    }

    public IEnumerable<string> GetSectionsNames(IEnumerable<int> sectionIds, int localeId)
    {
        using (var scope = ConnectionScope.Get())
            return scope.Connection.Query<string>("SELECT LocalizedSection FROM vHdSectionLoc WHERE iHdSectionId in @sectionIds AND iHdSectionLocaleId = @localeId ORDER BY sHdSection", new { sectionIds, localeId }, scope.Transaction);
    }
    /// <summary>
    /// ParentSection starts with the given section and, only when includeSubTree is 1, adds
    /// non-removed descendants recursively. The query returns rules whose state belongs to a ticket
    /// type used in that set but whose template belongs to a section outside it. Example: section 7
    /// with child 8 and includeSubTree false gives the set {7}, so a rule with a template on
    /// section 8 and a state of section 7's type is returned.
    /// </summary>
    public IEnumerable<RelatedTicketRule> GetRelatedTicketRulesOutOfSectionSubtree(int sectionId, bool includeSubTree)
    {
        using (var scope = ConnectionScope.Get())
            return scope.Connection.Query<RelatedTicketRule>(@";with ParentSection(SectionId, TicketTypeId) AS
                        (
                            select iHdSectionId, TicketTypeId
                            from tHdSection
                            where iHdSectionId = @sectionId
                            union all
                            select s.iHdSectionId, s.TicketTypeId
                            from ParentSection ps
                            join tHdSection s ON s.liHdSectionParentHdSectionId = ps.SectionId
                            where s.dHdSectionRemoved IS NULL and @includeSubTree = 1
                        )
                        select rtr.*
                        from RelatedTicketRule rtr
                        join TicketTemplate tt on tt.id = rtr.TicketTemplateId
                        join TicketState ts on ts.id = rtr.TicketStateId
                        where tt.HdSectionId not in (select ps.SectionId from ParentSection ps)
                            and ts.TicketTypeId in (select TicketTypeId from ParentSection)", new
            { sectionId = sectionId, includeSubTree = includeSubTree }, scope.Transaction);
    }

    /// <summary>
    /// Returns role ids from the section's rights rows flagged both SolverGroup and Solver whose
    /// RequesterRoleId is one of the requester's roles in tRolePerson.
    /// </summary>
    public IEnumerable<int> GetSolverGroupsForRequesterInSection(int requesterId, int sectionId)
    {
        using (var scope = ConnectionScope.Get())
            return scope.Connection.Query<int>(@"
                select r.iRoleId
                from tRole r
                join tHdSectionRights hsr on hsr.liHdSectionRightsRoleId = r.iRoleId
                where hsr.liHdSectionRightsHdSectionId = @sectionId 
                    and hsr.SolverGroup = 1 
                    and hsr.Solver = 1
                    and hsr.RequesterRoleId in (
                            select distinct trl.liRolePersonRoleId from tRolePerson trl where trl.liRolePersonPersonId = @requesterId
                        )", new
            { requesterId = requesterId, sectionId = sectionId }, scope.Transaction);
    }

    /// <summary>
    /// A match requires a Solver rights row in the section for one of the requester's roles that
    /// either names the solver personally, or names a role the solver holds with SolverGroup = 0.
    /// TOP 1 1 gives 1 on a match; with no row the scalar is null and Dapper converts it to false.
    /// </summary>
    public bool IsSolverForRequesterInSection(int solverId, int requesterId, int sectionId)
    {
        using (var scope = ConnectionScope.Get())
            return scope.Connection.ExecuteScalar<bool>(@"
                SELECT TOP 1 1
                FROM tHdSectionRights AS hsr
                WHERE hsr.liHdSectionRightsHdSectionId = @sectionId 
                and hsr.Solver = 1
                and (
                        (
                        hsr.RequesterRoleId in (SELECT DISTINCT liRolePersonRoleId FROM tRolePerson WHERE liRolePersonPersonId = @requesterId)
                        and hsr.liHdSectionRightsPersonId = @solverId
                        )
                    or 
                        (
                        hsr.RequesterRoleId in (SELECT DISTINCT liRolePersonRoleId FROM tRolePerson WHERE liRolePersonPersonId = @requesterId)
                        and hsr.liHdSectionRightsRoleId IN (SELECT DISTINCT liRolePersonRoleId FROM tRolePerson WHERE liRolePersonPersonId = @solverId)
                        and hsr.SolverGroup = 0
                        )
                    )", new
            { solverId = solverId, requesterId = requesterId, sectionId = sectionId }, scope.Transaction);
    }

    /// <summary>
    /// The update is run through Query and its result is discarded; an unknown sectionId updates no
    /// row and raises nothing.
    /// </summary>
    public void UpdateTicketNameTemplate(int sectionId, string requestNameTemplate)
    {
        using (var scope = ConnectionScope.Get())
            scope.Connection.Query(@"update tHdSection set TicketNameTemplate = @requestNameTemplate where iHdSectionId = @sectionId", new
            { sectionId, requestNameTemplate }, scope.Transaction);
    }

    /// <summary>
    /// Dapper.Contrib writes the entity's properties to the row matched by its key; the returned
    /// success flag is not passed on.
    /// </summary>
    public void Update(API.Common.Model.Database.tHdSection sectionToUpdate)
    {
        using (var scope = ConnectionScope.Get())
            scope.Connection.Update(sectionToUpdate, scope.Transaction);
    }
    /// <summary>
    /// Dapper.Contrib loads the row by key and returns null when no row matches.
    /// </summary>
    public API.Common.Model.Database.tHdSection GetById(int sectionId)
    {
        using (var scope = ConnectionScope.Get())
            return scope.Connection.Get<API.Common.Model.Database.tHdSection>(sectionId, scope.Transaction);
    }

    /// <summary>
    /// Builds one level of the service catalog: the visible, non-removed children of
    /// parentServiceId in the given locale. When includeLinks is true, the home-page section's
    /// non-removed children are UNIONed in as home-page links with customOrder 1, so they sort
    /// before the regular tiles (customOrder 2). Because UNION removes duplicates, a row identical
    /// in every column across both parts appears once. The ISNULL comparison lets a parentServiceId
    /// of 0 select root sections, whose parent is null.
    /// </summary>
    public async Task<IEnumerable<ServiceTileModel>> GetServiceCatalogLevelAsync(int localeId, int parentServiceId, bool includeLinks, CancellationToken cancellationToken = default)
    {
        var sql = $@"
{(includeLinks
    ? @"
                SELECT 
                hds.iHdSectionId Id, 
                hds.LocalizedSectionShort [Name], 
                hds.LocalizedSectionDesc Description, 
                hds.LocalizedSectionDescriptionHtml DescriptionHtml,
                0 IsFolder,
                0 as IsTargetFolder,
                1 as IsHomePageLink,
                hds.TargetHdSectionId TargetServiceId,
                hds.sHdSectionNewHdTicketUrl CustomUrl,
                hds.LibraryIconId ImgId,
                hds.TileColor BackgroundColor, 
                hds.TileType, 
                hds.nHdSectionOrder, 
                1 as customOrder
                
FROM vHdSectionLoc hds
LEFT JOIN tHdSection ths on hds.TargetHdSectionId = ths.iHdSectionId
WHERE hds.liHdSectionParentHdSectionId = (select iHdSectionId from tHdSection where HomePage = 1) AND hds.iHdSectionLocaleId = @localeId AND hds.dHdSectionRemoved is null AND ths.dHdSectionRemoved IS NULL

union

"
    : "")}
SELECT DISTINCT
    hds.iHdSectionId Id, 
    hds.LocalizedSectionShort [Name], 
    hds.LocalizedSectionDesc Description,
    hds.LocalizedSectionDescriptionHtml DescriptionHtml,
    case when chs.iHdSectionId is not null
        or (hds.dHdSectionRemoved is null and hds.TargetHdSectionId is not null and ths.iHdSectionId is not null)
        or (hds.bHdSectionFolder=1 and hds.TargetHdSectionId is null)
        or (hds.TargetHdSectionId is not null and targetSection.dHdSectionRemoved is null and targetSection.ShowInServiceCatalog = 1 and targetSection.bHdSectionFolder = 1)
        then 1 else 0 end IsFolder,
    case when exists(select 1 from tHdSection where (iHdSectionId = hds.TargetHdSectionId AND bHdSectionFolder = 1) OR (liHdSectionParentHdSectionId = hds.TargetHdSectionId AND dHdSectionRemoved IS NULL)) then 1 else 0 end as IsTargetFolder,
    0 as IsHomePageLink,
    hds.TargetHdSectionId TargetServiceId,    
    hds.sHdSectionNewHdTicketUrl CustomUrl,
    hds.LibraryIconId ImgId,
    hds.TileColor BackgroundColor, 
    hds.TileType, 
    hds.nHdSectionOrder, 
    2 as customOrder
FROM vHdSectionLoc hds
JOIN vHdSectionEffectiveShowInServiceCatalog SE ON SE.iHdSectionId = hds.iHdSectionId AND SE.EffectiveShowInServiceCatalog = 1
LEFT JOIN tHdSection targetSection ON targetSection.iHdSectionId = hds.TargetHdSectionId
LEFT JOIN tHdSection chs ON chs.liHdSectionParentHdSectionId = hds.iHdSectionId and chs.dHdSectionRemoved is null and chs.ShowInServiceCatalog=1
LEFT JOIN tHdSection ths ON ths.liHdSectionParentHdSectionId = hds.TargetHdSectionId and ths.dHdSectionRemoved is null and ths.ShowInServiceCatalog = 1 and ths.bHdSectionFolder = 1
WHERE (ISNULL(hds.liHdSectionParentHdSectionId, 0) = ISNULL(@parentServiceId, 0)) and hds.iHdSectionLocaleId = @localeId AND hds.dHdSectionRemoved is null
    AND (hds.TargetHdSectionId IS NULL OR targetSection.dHdSectionRemoved IS NULL)
ORDER BY customOrder, hds.nHdSectionOrder, hds.LocalizedSectionShort
";
        using (var scope = ConnectionScope.Get())
        {
            // splitOn "ImgId" maps the columns from ImgId onward into TileIconModel and the
            // earlier ones into ServiceTileModel, so the column order in both SELECTs must keep
            // ImgId as the first icon column.
            var tiles = await scope.Connection.QueryAsync<ServiceTileModel, TileIconModel, ServiceTileModel>(
                        sql,
                        (Tile, Icon) =>
                        {
                            // A missing icon is replaced with an empty TileIconModel so callers
                            // can read Tile.Icon without a null check.
                            Tile.Icon = Icon ?? new TileIconModel();
                            if (!string.IsNullOrEmpty(Tile.DescriptionHtml))
                            {
                                // When HTML text is present, the plain Description is replaced by
                                // the tag-stripped HTML, so both fields describe the same content.
                                Tile.Description = API.Utils.HtmlUtils.StripHtml(Tile.DescriptionHtml);
                            }
                            return Tile;
                        },
                        new { localeId, parentServiceId },
                        scope.Transaction,
                        splitOn: "ImgId"
                        );
            return tiles;
        }
    }

    /// <summary>
    /// Loads one catalog tile for a non-removed section in the given locale and returns null when
    /// there is none. IsFolder is decided in order: a target that is not a folder gives 0;
    /// otherwise any non-removed, catalog-visible child gives 1; otherwise the section's own folder
    /// flag decides.
    /// </summary>
    public async Task<ServiceTileModel> GetTileByIdAsync(int sectionId, int personId, int localeId, CancellationToken cancellationToken = default)
    {
        var sql = $@"
                SELECT 
                hds.iHdSectionId Id, 
                hds.LocalizedSectionShort [Name], 
                hds.LocalizedSectionDesc Description, 
                hds.LocalizedSectionDescriptionHtml DescriptionHtml,
                case 
                    when exists(select top 1 1
                                    from tHdSection s
                                    inner join tHdSection ts on s.TargetHdSectionId = ts.iHdSectionId
                                    where s.iHdSectionId = @sectionId and ts.bHdSectionFolder = 0
                    ) then 0
                    when exists(select top 1 1 
                                    from tHdSection 
                                    where liHdSectionParentHdSectionId = @sectionId 
                                    and dHdSectionRemoved is null and ShowInServiceCatalog = 1 
                    ) then 1
                    when bHdSectionFolder = 1 then 1 
                    else 0 end IsFolder,                
                hds.TargetHdSectionId TargetServiceId,
                hds.sHdSectionNewHdTicketUrl CustomUrl,
                hds.LibraryIconId ImgId,
                hds.TileColor BackgroundColor, 
                hds.TileType, 
                hds.nHdSectionOrder, 
                2 as customOrder
FROM vHdSectionLoc hds
WHERE hds.iHdSectionId = @sectionId and hds.iHdSectionLocaleId = @localeId AND hds.dHdSectionRemoved is null
";

        using var scope = ConnectionScope.Get();
        // Uses the same ImgId split and icon and description handling as
        // GetServiceCatalogLevelAsync; the row filter returns at most one row per section and
        // locale, and FirstOrDefault takes it.
        var tiles = await scope.Connection.QueryAsync<ServiceTileModel, TileIconModel, ServiceTileModel>(
            new CommandDefinition(sql, new { sectionId, personId, localeId }, scope.Transaction, cancellationToken: cancellationToken),
            (Tile, Icon) =>
            {
                Tile.Icon = Icon ?? new TileIconModel();
                if (!string.IsNullOrEmpty(Tile.DescriptionHtml))
                {
                    Tile.Description = API.Utils.HtmlUtils.StripHtml(Tile.DescriptionHtml);
                }
                return Tile;
            },
            splitOn: "ImgId"
        );

        return tiles.FirstOrDefault();
    }

    public async Task<IEnumerable<BreadcrumbNavigation>> GetBreadcrumbNavigation(int sectionId, int localeId, bool skipFirst = false, CancellationToken cancellationToken = default)
    {
        var sql = $@";with ParentSection(SectionId, ParentSectionId, Distance) AS
                        (
                                select S.iHdSectionId, S.liHdSectionParentHdSectionId, 1
                                from tHdSection S
                                union all
                                select PS.SectionId, S.liHdSectionParentHdSectionId, PS.Distance + 1
                                from ParentSection PS
                                    join tHdSection S ON S.iHdSectionId=PS.ParentSectionId
                            where dHdSectionRemoved IS NULL 
                        )
                        select ParentSectionId AS Id,
                        Loc.LocalizedSectionShort AS Name,
                        case when exists(select top 1 1 from tHdSection where liHdSectionParentHdSectionId = PS.ParentSectionId) or bHdSectionFolder = 1 then 1 else 0 end IsFolder,
                        PS.Distance
                        from ParentSection PS
                                JOIN vHdSectionLoc Loc ON PS.ParentSectionId = Loc.iHdSectionId
                        where SectionId = @sectionId and ParentSectionId is not null AND Loc.iHdSectionLocaleId = @localeId AND Loc.dHdSectionRemoved IS NULL
                        {(skipFirst ? "and (PS.Distance < (SELECT MAX(Distance) FROM ParentSection where SectionId = @sectionId and ParentSectionId is not null))" : "")}
            

                        union all

                        select S.iHdSectionId AS Id,
                        S.LocalizedSectionShort AS Name,
                        case when exists(select top 1 1 from tHdSection where liHdSectionParentHdSectionId = @sectionId) or bHdSectionFolder = 1 then 1 else 0 end IsFolder,
                        0 as Distance
                        from vHdSectionLoc S
                        where S.iHdSectionId = @sectionId AND S.iHdSectionLocaleId = @localeId AND S.dHdSectionRemoved IS NULL

                        order by Distance desc";
        using (var scope = ConnectionScope.Get())
            return await scope.Connection.QueryAsync<BreadcrumbNavigation>(new CommandDefinition(sql, new { localeId, sectionId }, scope.Transaction, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// The anchor takes the catalog-visible, non-removed sections the person reaches through an
    /// SLA; each recursive step adds the parent of a visible, non-removed section that has one. The
    /// result is those sections plus their ancestor chains, which must be shown so the reachable
    /// services can be navigated to. GROUP BY collapses ids reached through more than one branch.
    /// </summary>
    public IEnumerable<int> GetRequiredServicesForCorrectVisibility(int personId)
    {
        var query = @"WITH ParentSection (ParentSectionId) AS
                    (
                        -- requester (has sla)
                        SELECT vsa.liSlaAccessHdSectionId
                        FROM vSlaAccess vsa
                        JOIN tHdSection S ON S.iHdSectionId = vsa.liSlaAccessHdSectionId
                        WHERE vsa.liSlaAccessPersonId=@personId AND S.dHdSectionRemoved IS NULL AND S.ShowInServiceCatalog = 1
    
                        UNION ALL

                        -- parent services (up to root)
                        SELECT S.liHdSectionParentHdSectionId 
                        FROM tHdSection S
                        JOIN ParentSection ps ON ps.ParentSectionId = S.iHdSectionId
                        WHERE S.liHdSectionParentHdSectionId IS NOT NULL AND S.dHdSectionRemoved IS NULL AND S.ShowInServiceCatalog = 1
                    )
                    SELECT ps.ParentSectionId SectionId
                    FROM ParentSection ps
                    JOIN tHdSection s ON ps.ParentSectionId = s.iHdSectionId 
                    GROUP BY ps.ParentSectionId, s.liHdSectionParentHdSectionId";

        using (var scope = ConnectionScope.Get())
            return scope.Connection.Query<int>(new CommandDefinition(query, new { personId }, scope.Transaction));
    }


    /// <summary>
    /// With serviceIds given, the search text is ignored and only those ids are matched. Otherwise
    /// the name is matched with a diacritics-insensitive LIKE, and keywords are matched either by
    /// full-text search or by a second LIKE, depending on the current person's cached full-text
    /// setting.
    /// </summary>
    public async Task<IEnumerable<BaseTileModel>> SuggestServicesForRequesterAsync(string query, IEnumerable<int> serviceIds, int personId, int localeId, int top, CancellationToken cancellationToken)
    {
        var filter = serviceIds != null 
            ? "S.iHdSectionId IN @serviceIds" 
            : Infrastructure.PersonPrincipal.CurrentPerson.GetCachedFTSEnabled()
                ? @$"(1 = 1 {Global.StringLib.LikeFilterWoDiacritics("S.LocalizedSection", query)} OR ({Mimerex.API.Utils.SqlHelpers.FTSBuildCondition(query, ["SL.HdSectionKeywords"])}))"
                : @$"(1 = 1 {Global.StringLib.LikeFilterWoDiacritics("S.LocalizedSection", query)} {Global.StringLib.LikeFilterWoDiacritics("S.LocalizedKeywords", query, "OR")})";


        // Keeps non-folder sections and folders that differ from their target in short name or
        // default template. A folder with no target leaves Z null and passes only when it has its
        // own default template. The home page and its direct children are excluded; the explicit
        // null check keeps root sections, which the != test alone would drop. The user must have
        // SLA access to the section or to its target, and TOP (@top) caps the distinct rows after
        // sorting by name.
        var sql = @"
SELECT DISTINCT TOP (@top) S.iHdSectionId Id, S.LocalizedSection Name, S.LocalizedSectionDesc Description, S.LibraryIconId ImgId, S.TileColor BackgroundColor, S.TileType
FROM vHdSectionEffectiveShowInServiceCatalog SE
    INNER JOIN vHdSectionLoc S ON S.iHdSectionId = SE.iHdSectionId AND S.iHdSectionLocaleId = @localeId
    INNER JOIN HdSectionLoc SL ON SL.HdSectionId = S.iHdSectionId AND SL.LocaleId=S.iHdSectionLocaleId
    LEFT JOIN vSlaAccess SA on SA.liSlaAccessPersonId = @personId AND SA.liSlaAccessHdSectionId = S.iHdSectionId
    LEFT JOIN vSlaAccess SAT on SAT.liSlaAccessPersonId = @personId AND SAT.liSlaAccessHdSectionId = S.TargetHdSectionId
    LEFT JOIN vHdSectionLoc Z ON S.TargetHdSectionId = Z.iHdSectionId
WHERE S.dHdSectionRemoved IS NULL AND (S.bHdSectionFolder = 0 OR (S.bHdSectionFolder = 1 AND (S.sHdSectionShort != Z.sHdSectionShort OR S.DefaultTicketTemplateId != Z.DefaultTicketTemplateId) OR (S.DefaultTicketTemplateId IS NULL AND Z.DefaultTicketTemplateId IS NOT NULL) OR (S.DefaultTicketTemplateId IS NOT NULL AND Z.DefaultTicketTemplateId IS NULL)))
    AND " + filter + @"
    AND SE.EffectiveShowInServiceCatalog = 1
    AND S.HomePage != 1 
    AND (S.liHdSectionParentHdSectionId != (SELECT top 1 HPsec.iHdSectionId from tHdSection HPsec WHERE HPsec.HomePage = 1) or S.liHdSectionParentHdSectionId is null)
    AND (SA.liSlaAccessSlaId IS NOT NULL OR SAT.liSlaAccessSlaId IS NOT NULL)
ORDER BY S.LocalizedSection";

        using (var scope = ConnectionScope.Get())
        {
            // Maps rows with the same ImgId split as the catalog queries, into
            // SectionSearchTileModel instances that are returned as BaseTileModel.
            var tiles = await scope.Connection.QueryAsync<Mimerex.WebApp.Models.RequesterSearch.SectionSearchTileModel, TileIconModel, Mimerex.WebApp.Models.RequesterSearch.SectionSearchTileModel>(
                        new CommandDefinition(
                            sql,
                            new
                            {
                                serviceIds,
                                personId,
                                localeId,
                                top
                            },
                            scope.Transaction,
                            cancellationToken: cancellationToken),
                        (Tile, Icon) =>
                        {
                            // Unlike the catalog queries, the icon is assigned exactly as Dapper
                            // returns it, without an empty default.
                            Tile.Icon = Icon;
                            return Tile;
                        },
                        splitOn: "ImgId"
                        );
            return tiles;
        }
    }
    /// <summary>
    /// Lists the direct children of the section whose id GetExtendedCatalogFolderId returns, using
    /// the unlocalized short name. The id is an int, so it is formatted into the SQL text rather
    /// than passed as a parameter.
    /// </summary>
    public async Task<IEnumerable<Mimerex.WebApp.Models.SectionListRecord>> GetExtendedCatalogRootServices(CancellationToken cancellationToken)
    {
        var query = $"select iHdSectionId Id, sHdSectionShort Name, LibraryIconId IconId, TileColor from tHdSection where liHdSectionParentHdSectionId = {GetExtendedCatalogFolderId()}";

        using (var scope = ConnectionScope.Get())
            return await scope.Connection.QueryAsync<Mimerex.WebApp.Models.SectionListRecord>(new CommandDefinition(query, transaction: scope.Transaction, cancellationToken: cancellationToken));
    }
    public int GetExtendedCatalogFolderId()
    {
        return 4;
    }

    /// <summary>
    /// Returns whichever of sections 2 and 3 exist as top-level sections, so the result holds zero,
    /// one or two ids.
    /// </summary>
    public async Task<IEnumerable<int>> GetDefaultRootServiceIdsAsync(CancellationToken cancellationToken = default)
    {
        var query = "select iHdSectionId Id from tHdSection where liHdSectionParentHdSectionId is null and iHdSectionId in (2, 3)";

        using (var scope = ConnectionScope.Get())
            return await scope.Connection.QueryAsync<int>(new CommandDefinition(query, transaction: scope.Transaction, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Unlike GetSectionsForObjectClass, this applies no access or folder filter: every non-removed
    /// section with a row for the locale is returned.
    /// </summary>
    public IEnumerable<tHdSection> GetAllLocalized(int localeId)
    {
        var query = @"SELECT iHdSectionId, sHdSection, sHdSectionShort, mHdSectionDesc, TileColor, TileType, LibraryIconId, LocalizedSection, LocalizedSectionShort, LocalizedSectionDesc, nHdSectionOrder 
                FROM vHdSectionLoc 
                WHERE iHdSectionLocaleId = @localeId AND dHdSectionRemoved IS NULL
                ORDER BY nHdSectionOrder, LocalizedSectionShort";

        using (var scope = ConnectionScope.Get())
            return scope.Connection.Query<tHdSection>(query, new { localeId }, scope.Transaction);
    }

    /// <summary>
    /// Returns the non-removed SLA with the smallest iSlaId, or null when no such SLA exists.
    /// </summary>
    public tSla GetSlaWithLowestId()
    {
        var query = @"SELECT TOP 1 *
                FROM tSla
                WHERE dSlaRemoved IS NULL
                ORDER BY iSlaId";

        using (var scope = ConnectionScope.Get())
            return scope.Connection.QueryFirstOrDefault<tSla>(query, transaction: scope.Transaction);
    }
    /// <summary>
    /// Dapper fills the value tuple by column position, so the SELECT order must match the tuple
    /// order. With no matching row the default tuple gives two nulls; more than one row makes
    /// QuerySingleOrDefaultAsync throw.
    /// </summary>
    public async Task<(string? MailboxPassword, string? EwsClientSecret)> GetSectionSecretsAsync(int sectionId, CancellationToken cancellationToken)
    {
        var query = "select sHdSectionMailboxPassword, EwsClientSecret from tHdSection where iHdSectionId = @sectionId";

        using var scope = ConnectionScope.Get();
        var result = await scope.Connection.QuerySingleOrDefaultAsync<(string? MailboxPassword, string? EwsClientSecret)>(new CommandDefinition(query, new { sectionId }, scope.Transaction, cancellationToken: cancellationToken));
        return (result.MailboxPassword, result.EwsClientSecret);
    }

    /// <summary>
    /// Returns the section's unlocalized DescriptionFieldName, or null when the section does not
    /// exist or the column is null; UseDescriptionFieldName is not checked here.
    /// </summary>
    public async Task<string?> GetDescriptionFieldNameAsync(int sectionId, CancellationToken cancellationToken = default)
    {
        var query = @"select DescriptionFieldName 
                        from tHdSection
                        where iHdSectionId = @sectionId";

        using var scope = ConnectionScope.Get();
        return await scope.Connection.QueryFirstOrDefaultAsync<string?>(new CommandDefinition(query, new { sectionId }, scope.Transaction, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// A translation is used only when a tLocalization row exists and its NeedsUpdate is 0; a
    /// missing row or a stale one (NeedsUpdate 1) falls back to the base DescriptionFieldName. A
    /// section with UseDescriptionFieldName other than 1 returns no row, so the result is null.
    /// </summary>
    public async Task<string?> GetLocalizedDescriptionFieldNameAsync(int sectionId, int localeId, CancellationToken cancellationToken)
    {
        var query = @"select
                        case
	                        when isnull(L.NeedsUpdate, 1) = 0 then L.mLocalization 
	                        else S.DescriptionFieldName 
                        end
                        as [DescriptionFieldName]
                        from  tHdSection S
                        left join tLocalization L
	                        on S.iHdSectionId = L.iRecordId 
                                and L.iLocaleId = @localeId 
                                and L.sAttribute = 'DescriptionFieldName'
                        where S.iHdSectionId = @sectionId
                        and S.UseDescriptionFieldName = 1";

        using var scope = ConnectionScope.Get();
        return await scope.Connection.QueryFirstOrDefaultAsync<string?>(new CommandDefinition(query, new { sectionId, localeId }, scope.Transaction, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Returns each distinct field name once across the listed sections, considering only those
    /// with UseDescriptionFieldName set to 1.
    /// </summary>
    public async Task<IEnumerable<string>> GetDescriptionFieldNamesAsync(IEnumerable<int> sectionIds, CancellationToken cancellationToken)
    {
        var query = @"select distinct DescriptionFieldName 
                        from tHdSection
                        where iHdSectionId in @sectionIds
                        and UseDescriptionFieldName = 1";

        using var scope = ConnectionScope.Get();
        return await scope.Connection.QueryAsync<string>(new CommandDefinition(query, new { sectionIds }, scope.Transaction, cancellationToken: cancellationToken));
    }
}
