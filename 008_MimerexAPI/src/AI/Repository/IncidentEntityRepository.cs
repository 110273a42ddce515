/*
 * Finds nodes and the service section linked to a ticket for major-incident detection. Three node
 * queries share a recursive CTE that starts from the ticket's non-removed linked nodes. It then
 * repeatedly adds the begin node of every non-removed directional relation, whose type affects
 * node health, that ends at a node already found. Each query filters these nodes by its own
 * signal: a stored score, recent change tickets, or a health status above 1. Each returns at most
 * maxCount tiles. Settings are read once in the constructor and supply the look-back window for
 * changes.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Repository.Interfaces;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.AI.Repository;

internal class IncidentEntityRepository : RepositoryBase, IIncidentEntityRepository
{
    /// <summary>
    /// Loaded once at construction, so later setting changes are not seen by this instance.
    /// </summary>
    private readonly AssistantSettings Settings;

    public IncidentEntityRepository(IDbContext dbContext, IAssistantSettingsRepository settingsRepository) : base(dbContext)
    {
        Settings = settingsRepository.Get();
    }

    public IEnumerable<ObjectTile> GetCriticalServiceNodes(int ticketId, int maxCount)
    {
        // The score column's name is looked up at run time in tblKind by its display name, so the
        // query is built as a second string and run with sp_executesql. The C# interpolation only
        // inserts the literal '+@columnName+N' so the name is concatenated inside that SQL string.
        // The inner join drops nodes with no score, and only scores above 0 are returned, highest
        // first.
        var query = $@"
declare @columnName nvarchar(255) = (
    select ColumnName
    from tblKind
    where txtName = 'Major incident score (%)'
)

declare @sql nvarchar(max) = N'
;with cte as
(
	select tn.NodeId as BeginNodeId, tn.NodeId as EndNodeId
	from TicketNode as tn 
	where tn.TicketId = @ticketId and tn.Removed is null

	union all

	select r.BeginNodeId, r.EndNodeId
	from cte
	inner join NodeRelation as r on r.EndNodeId = cte.BeginNodeId
	inner join NodeRelationType as t on t.id = r.NodeRelationTypeId 
		and r.RemovedDate is null 
		and t.Directional = 1
		and t.AffectsNodeHealth = 1
)
select top(@maxCount) *
from (
	select 
		n.intNodeId as Id, 
		n.txtName as Name, 
		isnull(p.[{"'+@columnName+N'"}], 0) as MajorIncidentScore,
		n.txtPath as Path,
		n.lintIconId as IconId
	from cte
	inner join tblNode as n on n.intNodeId = cte.BeginNodeId
	inner join NodeCust as p on p.NodeId = cte.BeginNodeId and p.[{"'+@columnName+N'"}] is not null
) as cs
where cs.MajorIncidentScore > 0
order by cs.MajorIncidentScore desc'

exec sp_executesql @sql, N'@ticketId int, @maxCount int', @ticketId, @maxCount
";

        using (var scope = dbContext.GetScope())
        {
            return scope.Connection.Query<ObjectTile>(query,
                new
                {
                    ticketId,
                    maxCount,
                },
                scope.Transaction);
        }
    }

    public ServiceTile GetCriticalServiceSection(int ticketId, int localeId)
    {
        var query = @"
select 
    s.iHdSectionId as Id,  
    sc.MajorIncidentScore,
    s.LocalizedSection as Name,
    s.LocalizedSectionDesc as Description,
    s.LibraryIconId as IconId,
    s.TileColor TileBackgroundColor,
    s.TileType TileType
from tHdTicket as t
inner join vHdSectionLoc as s on s.iHdSectionId = t.liHdTicketHdSectionId and s.iHdSectionLocaleId = @localeId
inner join tHdSectionCust as sc on sc.liHdSectionId = t.liHdTicketHdSectionId and sc.MajorIncidentScore is not null
where t.iHdTicketId = @ticketId
";

        using (var scope = dbContext.GetScope())
        {
            // Returns null when the ticket is missing, its section has no localisation for
            // localeId, or the section's MajorIncidentScore is null.
            return scope.Connection.QueryFirstOrDefault<ServiceTile>(query,
                new
                {
                    ticketId,
                    localeId
                },
                scope.Transaction);
        }
    }

    public IEnumerable<ObjectTile> GetNodesWithChanges(int ticketId, int maxCount)
    {
        // Keeps the upstream nodes that are linked to any ticket, not only this one, whose
        // section's ticket type has TicketTypeNodeHealthImpactId 3, whose state behaviour is not
        // 1, and which has an activity after @from. distinct removes repeats from several paths or
        // tickets. With no order by, the rows kept by top are not fixed.
        var query = @"
        ;with cte as
        (
            select tn.NodeId as BeginNodeId, tn.NodeId as EndNodeId
            from TicketNode as tn 
            where tn.TicketId = @ticketId and tn.Removed is null

            union all

            select r.BeginNodeId, r.EndNodeId
            from cte
            inner join NodeRelation as r on r.EndNodeId = cte.BeginNodeId
            inner join NodeRelationType as t on t.id = r.NodeRelationTypeId 
                and r.RemovedDate is null 
                and t.Directional = 1
                and t.AffectsNodeHealth = 1
        )
        select distinct top(@maxCount) 
            n.intNodeId as Id, 
            n.txtName as Name,
            n.txtPath as Path,
            n.lintIconId as IconId
        from cte
        inner join tblNode as n on n.intNodeId = cte.BeginNodeId
        inner join TicketNode as tn on tn.NodeId = n.intNodeId
        inner join tHdTicket as t on t.iHdTicketId = tn.TicketId
        inner join TicketState as ts on ts.id = t.TicketStateId and ts.TicketStateBehaviorId <> 1 -- New request
        inner join tHdSection as s on s.iHdSectionId = t.liHdTicketHdSectionId
        inner join TicketType as tt on tt.id = s.TicketTypeId and tt.TicketTypeNodeHealthImpactId = 3 -- Change
        where exists(select * from tAct as a where a.liActHdTicketId = t.iHdTicketId and a.dAct > @from)
        ";

        using (var scope = dbContext.GetScope())
        {
            return scope.Connection.Query<ObjectTile>(query,
                new
                {
                    ticketId,
                    maxCount,
                    @from = DateTime.UtcNow.AddDays(-Settings.MajorIncidentDetection.RecentChangeDays)
                },
                scope.Transaction);
        }
    }

    public IEnumerable<ObjectTile> GetNodesWithBadHealth(int ticketId, int maxCount)
    {
        // Status ids map to a Similarity score: 2 becomes 50, 3 and 4 become 75, 5 becomes 100,
        // and others 0. Only statuses above 1 are kept, sorted by that score descending, so
        // status-5 nodes come first within maxCount.
        var query = @"
        ;with cte as
        (
            select tn.NodeId as BeginNodeId, tn.NodeId as EndNodeId
            from TicketNode as tn 
            where tn.TicketId = @ticketId and tn.Removed is null

            union all

            select r.BeginNodeId, r.EndNodeId
            from cte
            inner join NodeRelation as r on r.EndNodeId = cte.BeginNodeId
            inner join NodeRelationType as t on t.id = r.NodeRelationTypeId 
                and r.RemovedDate is null 
                and t.Directional = 1
                and t.AffectsNodeHealth = 1
        )
        select distinct top(@maxCount) 
            n.intNodeId as Id, 
            n.txtName as Name, 
            hs.Description,
            case h.NodeHealthStatusId
                when 2 then 50
                when 3 then 75
                when 4 then 75
                when 5 then 100
                else 0
            end as [Similarity],
            n.txtPath as Path,
            n.lintIconId as IconId
        from cte
        inner join tblNode as n on n.intNodeId = cte.BeginNodeId
        inner join vNodeHealth as h on h.NodeId = n.intNodeId
        inner join NodeHealthStatus as hs on hs.id = h.NodeHealthStatusId
        where h.NodeHealthStatusId > 1
        order by [Similarity] desc
        ";

        using (var scope = dbContext.GetScope())
        {
            return scope.Connection.Query<ObjectTile>(query,
                new
                {
                    ticketId,
                    maxCount,
                },
                scope.Transaction);
        }
    }
}
