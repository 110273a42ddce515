/*
 * Reads asset-tree nodes and related rows through Dapper. Each public method builds a SQL string,
 * opens a ConnectionScope and runs the query on the scope's connection, passing the scope's
 * Transaction. Class and behavior codes come from enums and are written into the SQL text, while
 * id lists are bound as Dapper list parameters that expand into IN clauses. The search methods use
 * an accent- and case-insensitive substring filter that is skipped when the sample is null or
 * empty. The sync and async versions of a check share one SQL text, so they give the same answer.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.RequesterSearch;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.ViewModels.AM.Object.Suggest;
using Dapper;
using System.Data;
using AssetClasses = Mimerex.API.Common.Model.Database.tblClass.ClassCode;
using KindValueBehaviors = Mimerex.API.Common.Model.Database.tblKindValue.KindValueBehavior;

namespace Mimerex.WebApp.Repository.AM;

public class ObjectsRepository : IObjectsRepository
{
    /// <summary>
    /// Returns a single row holding 1 when any listed node has IsDiscarded or IsRemoved set, and no
    /// row otherwise. Callers read the missing row as false.
    /// </summary>
    private const string IsSomeObjectInDiscardedAssetsOrRecycleBinSql = "SELECT TOP 1 1 FROM tblNode WHERE intNodeId IN @objectIds AND (IsDiscarded = 1 OR IsRemoved = 1)";

    public IEnumerable<int> GetObjectIdsByClassIds(IEnumerable<int> classIds)
    {
        var sql = "select intNodeId from tblNode where lintClassId in @classIds";
        using var scope = ConnectionScope.Get();
        // Dapper expands classIds into an IN list, so an empty list matches nothing and gives an
        // empty sequence.
        return scope.Connection.Query<int>(sql, new { classIds }, scope.Transaction);
    }

    public async Task<IEnumerable<ObjectSuggestViewModel>> GetObjectsByNameAsync(string suggest, CancellationToken cancellationToken)
    {
        // Only active nodes are returned. A null or empty suggest turns the name filter off, so
        // every active node comes back. The CI_AI collation ignores case and accents, so for
        // example "cafe" matches "Café". The bracketed aliases map the columns to
        // ObjectSuggestViewModel properties.
        var sql = @"select
    n.intNodeId[Id],
    n.txtName[Name],
    n.lintIconId[IconId],
    n.txtPath[Path]
    from tblNode n
    where n.IsActive = 1 
        and (n.txtName LIKE N'%' + @suggest + N'%' COLLATE Latin1_General_CI_AI OR @suggest IS NULL OR @suggest = '')";

        using var scope = ConnectionScope.Get();
        return await scope.Connection.QueryAsync<ObjectSuggestViewModel>(
            new CommandDefinition(sql, new { suggest }, transaction: scope.Transaction, cancellationToken: cancellationToken));
    }

    public IEnumerable<object> SuggestOrganizations(string sample, bool isAdmin, bool modify, int personId)
    {
        // Non-admin users are limited through a rights view, and the modify flag picks which one:
        // the modify-rights view or the read-rights view.
        var rightView = modify ? "vLicRight_Modify" : "vLicRight_Read";
        // Unions organization nodes that have no inheriting NodeColumnInheritance row for their
        // kind with one extra Unassigned row whose Id is 0. Admins skip the rights join and always
        // get the Unassigned row. Other users see only organizations that personId has rights to,
        // and get Unassigned only when the rights view has a row with a null NodeId for them. The
        // sample filter runs on the combined result, so it can hide the Unassigned row too.
        var sql = $@"
                select * from (
                    select n.intNodeId Id,
	                    n.txtName as Name
                    from tblNode n
                    join ClassKind ck on ck.ClassId = n.lintClassId
                    left outer join NodeColumnInheritance nci on nci.NodeId = n.intNodeId and nci.KindId = ck.KindId
                    {(isAdmin ? "" : "left join " + rightView + " rights on rights.NodeId = n.intNodeId")}
                    where nci.InheritedFromNodeId is null and n.lintClassId = {(int)AssetClasses.Organization} {(isAdmin ? "" : "and rights.PersonId = @personId")} and n.IsActive = 1 
                    union 
                    {(isAdmin ? "select 0 Id, @unassigned Name" : $"select TOP 1 ISNULL(NodeId,0) Id, @unassigned Name from {rightView} where NodeId is null and  PersonId = @personId")}
                    ) res
	                where (res.Name LIKE N'%' + @sample + N'%' COLLATE Latin1_General_CI_AI OR @sample IS NULL OR @sample = '') order by Name";

        using var scope = ConnectionScope.Get();
        // The untyped Query returns dynamic rows with Id and Name. The localized Unassigned text
        // is bound as a parameter, not written into the SQL.
        return scope.Connection.Query(sql, new { sample, personId, unassigned = Localization.Unassigned }, scope.Transaction);
    }

    public IEnumerable<DetectProfile> SuggestScanProfiles(string sample)
    {
        // An empty or null sample returns every profile, ordered by name.
        var sql = @"
            select * from DetectProfile
            where (ProfileName LIKE N'%' + @sample + N'%' COLLATE Latin1_General_CI_AI OR @sample IS NULL OR @sample = '')
            order by ProfileName";

        using var scope = ConnectionScope.Get();
        return scope.Connection.Query<DetectProfile>(sql, new { sample }, scope.Transaction);
    }

    /// <summary>
    /// Shared by the sync and async variants. It keeps ids whose class is flagged as a computer or
    /// is the ComputerSet class, and drops ids that have no tblNode row.
    /// </summary>
    private string CreateGetComputersOrComputerSetsSql()
    {
        return @$"select intNodeId
from tblNode n
join tblClass c on c.intClassId = n.lintClassId
    where n.intNodeId in @objectIds
        and (c.bComputer = 1 or c.intClassId = {(int)AssetClasses.ComputerSet})";
    }

    public IEnumerable<int> GetComputersOrComputerSets(IEnumerable<int> objectIds)
    {
        var sql = CreateGetComputersOrComputerSetsSql();

        using var scope = ConnectionScope.Get();
        var res = new List<int>();
        // Copies the Dapper result into a List, so the caller gets a concrete List<int>.
        res.AddRange(scope.Connection.Query<int>(sql, new { objectIds }, scope.Transaction));

        return res;
    }

    public async Task<IEnumerable<int>> GetComputersOrComputerSetsAsync(IEnumerable<int> objectIds, CancellationToken cancellationToken)
    {
        var sql = CreateGetComputersOrComputerSetsSql();

        using var scope = ConnectionScope.Get();
        return await scope.Connection.QueryAsync<int>(
            new CommandDefinition(sql, new { objectIds }, scope.Transaction, cancellationToken: cancellationToken));
    }

    public IEnumerable<int> GetObjectsByCode(IEnumerable<int> objectIds, int code)
    {
        // The code is compared with lintClassId, so it selects nodes of one class. The result is
        // materialized with ToList before the scope is disposed.
        var sql =
@"select intNodeId from tblNode where lintClassId = @code AND intNodeId in @objectIds";
        var args = new
        {
            code,
            objectIds
        };

        using var scope = ConnectionScope.Get();
        return scope.Connection.Query<int>(sql, args, scope.Transaction).ToList();
    }

    public async Task<IEnumerable<tblNode>> GetObjectsAsync(IEnumerable<int> objectIds, CancellationToken cancellationToken = default)
    {
        // Here the ids are not bound as a Dapper list. They are sent as one comma-joined string,
        // for example [4, 9] becomes "4,9", and the function's id column is joined to intNodeId.
        var sql =
@"select * 
                        from tblNode n
                            join dbo.ftCommaListToTableIds(@ids) AS l on n.intNodeId = l.id";
        var args = new { ids = string.Join(',', objectIds) };

        using var scope = ConnectionScope.Get();
        return await scope.Connection.QueryAsync<tblNode>(
            new CommandDefinition(sql, args, scope.Transaction, cancellationToken: cancellationToken));
    }

    public DetectProfile GetDefaultScanProfile()
    {
        // Returns a profile with DefaultProfile=1, or null when no profile has that flag.
        var sql =
@"select* from DetectProfile
                           where DefaultProfile=1";

        using var scope = ConnectionScope.Get();
        return scope.Connection.QueryFirstOrDefault<DetectProfile>(sql, param: null, scope.Transaction);
    }
    
    public async Task<int> GetRecycleBinNodeIdAsync()
    {
        var recycleBinId = (int)AssetClasses.RecycleBin;
        // Picks the lowest-id hidden node of the RecycleBin class. QueryFirstAsync throws when no
        // such node exists, so callers get an exception, not 0.
        var sql = $"SELECT TOP 1 intNodeId FROM tblNode WHERE lintClassId={recycleBinId} AND IsHidden = 1 ORDER BY intNodeId ASC";
        
        using var scope = ConnectionScope.Get();
        return await scope.Connection.QueryFirstAsync<int>(sql, null, scope.Transaction);
    }

    public bool IsSomeObjectInDiscardedAssetsOrRecycleBin(IEnumerable<int> objectIds)
    {
        var sql = IsSomeObjectInDiscardedAssetsOrRecycleBinSql;
        using var scope = ConnectionScope.Get();
        // QuerySingleOrDefault maps the single row of 1 to true and no row to false. An empty
        // objectIds list therefore gives false.
        return scope.Connection.QuerySingleOrDefault<bool>(sql, new { objectIds }, scope.Transaction);
    }

    public async Task<bool> IsSomeObjectInDiscardedAssetsOrRecycleBinAsync(IEnumerable<int> objectIds, CancellationToken cancellationToken)
    {
        var sql = IsSomeObjectInDiscardedAssetsOrRecycleBinSql;
        using var scope = ConnectionScope.Get();
        // Same check as the sync method, running on the same SQL text.
        return await scope.Connection.QuerySingleOrDefaultAsync<bool>(
            new CommandDefinition(sql, new { objectIds }, scope.Transaction, cancellationToken: cancellationToken));
    }

    public async Task<IEnumerable<AssetTileModel>> SuggestMyAssetsAsync(int userNodeId, int localeId, CancellationToken cancellationToken = default)
    {
        // The first half lists assets that are children of the user node and have no other
        // responsible person, marked MyAsset = 1. The second half lists active assets the user is
        // responsible for but is not a parent of, marked MyAsset = 0. Both halves drop assets
        // whose assignment status maps to a discarded or decommissioned behavior. Because NOT IN
        // fails on a null KindValueBehaviorId, assets with no matching kind value are dropped too.
        // The outer join removes nodes found in vPersonalMonitors, and sorting puts MyAsset 1 rows
        // first, then orders by class and name.
        var sql =
            $@"SELECT * FROM 
(
    SELECT
        n.intNodeId Id,
        n.txtName [Name],
        n.txtPath [Path],
        cl.LocalizedText [Class],
        nc.Manufacturer,
        nc.Model,
        nc.StatusAssetAssignment,
        nc.StatusAssetCheck AssetCheckStatus,
        1 MyAsset,
        n.lintIconId ImgId
    FROM tblNode n
        INNER JOIN vPropertyKind_Asset A ON n.intNodeId = A.intNodeId
        INNER JOIN vClassLoc cl ON cl.lintClassId = n.lintClassId and cl.ClassLocaleId = @localeId
        INNER JOIN NodeCust nc ON nc.NodeId = n.intNodeId
        INNER JOIN tblKind k ON k.intKindCode = {(int)tblKind.KindCode.StatusAssetAssignment}
        LEFT JOIN tblKindValue kv ON k.intKindId = kv.lintKindId AND (kv.txtValue = nc.StatusAssetAssignment OR nc.StatusAssetAssignment IS NULL)
    WHERE exists(select 1 from tblNodeParent np where np.lintParentNodeId=@userNodeId and np.lintNodeId=n.intNodeId)
    AND n.intNodeId NOT IN (SELECT NodeId FROM NodeCust WHERE PersonResponsibleForAsset IS NOT NULL AND PersonResponsibleForAsset <> @userNodeId)
    AND kv.KindValueBehaviorId NOT IN ({(int)KindValueBehaviors.AssetDiscarded}, {(int)KindValueBehaviors.AssetDecommissioned})
    
    UNION

    SELECT
        n.intNodeId Id,
        n.txtName [Name],
        n.txtPath [Path],
        cl.LocalizedText [Class],
        nc.Manufacturer,
        nc.Model,
        nc.StatusAssetAssignment,
        nc.StatusAssetCheck AssetCheckStatus,
        0 MyAsset,
        n.lintIconId ImgId
    FROM tblNode n
        INNER JOIN vPropertyKind_Asset A ON n.intNodeId = A.intNodeId 
        INNER JOIN vClassLoc cl ON cl.lintClassId = n.lintClassId AND cl.ClassLocaleId = @localeId
        INNER JOIN NodeCust nc ON nc.NodeId = n.intNodeId
        INNER JOIN tblKind k ON k.intKindCode = {(int)tblKind.KindCode.StatusAssetAssignment}
        LEFT JOIN tblKindValue kv ON k.intKindId = kv.lintKindId AND (kv.txtValue = nc.StatusAssetAssignment OR nc.StatusAssetAssignment IS NULL)
    WHERE n.IsActive = 1 
    AND n.intNodeId IN (SELECT NodeId FROM NodeCust WHERE PersonResponsibleForAsset = @userNodeId)
    AND n.intNodeId NOT IN (SELECT lintNodeId FROM tblNodeParent WHERE lintParentNodeId = @userNodeId)
    AND kv.KindValueBehaviorId NOT IN ({(int)KindValueBehaviors.AssetDiscarded}, {(int)KindValueBehaviors.AssetDecommissioned})
) Asset
LEFT JOIN vPersonalMonitors pm ON pm.NodeId = Asset.Id
WHERE pm.NodeId IS NULL
ORDER BY Asset.MyAsset DESC, Asset.Class, Asset.Name";

        using var scope = ConnectionScope.Get();
        // Dapper multi-mapping splits each row at ImgId. Columns before it fill AssetTileModel,
        // and ImgId onward fill TileIconModel.
        return await scope.Connection
        .QueryAsync<AssetTileModel, TileIconModel, AssetTileModel>(
            new CommandDefinition(sql, new { userNodeId, localeId }, transaction: scope.Transaction, cancellationToken: cancellationToken),
            (Tile, Icon) =>
            {
                // When ImgId is null, Dapper passes a null icon. An empty TileIconModel keeps
                // Tile.Icon non-null for callers.
                Tile.Icon = Icon ?? new TileIconModel();
                return Tile;
            }, splitOn: "ImgId");
    }

    public async Task<IEnumerable<AssetTileModel>> GetAssetsByIdsAsync(IEnumerable<int> ids, int localeId, CancellationToken cancellationToken = default)
    {
        // There is no status or monitor filtering here. An id is returned only when it has the
        // asset kind, a class name localized for localeId and a NodeCust row. Lacking any of these
        // silently drops the id.
        var sql =
@"SELECT
    n.intNodeId Id,
    n.txtName [Name],
    n.txtPath [Path],
    cl.LocalizedText [Class],
    nc.Manufacturer,
    nc.Model,
    n.lintIconId ImgId
FROM tblNode n
    INNER JOIN vPropertyKind_Asset A ON n.intNodeId = A.intNodeId
    INNER JOIN vClassLoc cl ON cl.lintClassId = n.lintClassId and cl.ClassLocaleId = @localeId
    INNER JOIN NodeCust nc ON nc.NodeId = n.intNodeId
WHERE n.intNodeId IN @ids";

        using var scope = ConnectionScope.Get();
        return await scope.Connection
        .QueryAsync<AssetTileModel, TileIconModel, AssetTileModel>(
            new CommandDefinition(sql, new { ids, localeId }, transaction: scope.Transaction, cancellationToken: cancellationToken),
            (Tile, Icon) =>
            {
                // Same null-icon guard as in SuggestMyAssetsAsync.
                Tile.Icon = Icon ?? new TileIconModel();
                return Tile;
            }, splitOn: "ImgId");
    }

    public bool AnyContainsAnyProperty(IEnumerable<int> objectIds, IEnumerable<tblKind.KindCode> kindCodes)
    {
        using var scope = ConnectionScope.Get();

        // Pairs each node with every requested kind and keeps the pairs where the node's class
        // carries that kind. TOP 1 1 yields one row when any pair exists. Reading it as a nullable
        // int makes no row come back as null, which means false.
        var containsProperty = scope.Connection.QueryFirstOrDefault<int?>(@"
                select top 1 1
                from tblNode n
                join tblKind k on k.intKindCode in @kindCodes
                join ClassKind ck on ck.ClassId = n.lintClassId and ck.KindId = k.intKindId
                where n.intNodeId in @objectIds",
            param: new { kindCodes = kindCodes.Select(k => (int)k), objectIds },
            scope.Transaction);

        return containsProperty.HasValue;
    }

    public IEnumerable<int> GetWithProperty(IEnumerable<int> objectIds, tblKind.KindCode kindCode)
    {
        using var scope = ConnectionScope.Get();

        // Returns the node ids themselves, but checks only a single kind code. Enum values are
        // cast to int before binding.
        return scope.Connection.Query<int>(@"
                select n.intNodeId 
                from tblNode n
                join tblKind k on k.intKindCode = @kindCode
                join ClassKind ck on ck.ClassId = n.lintClassId and ck.KindId = k.intKindId
                where n.intNodeId in @objectIds",
            param: new { kindCode = (int)kindCode, objectIds },
            scope.Transaction);
    }

    public bool AnyObjectWouldChangeResponsiblePerson(IEnumerable<int> objectIds, int destId)
    {
        using var scope = ConnectionScope.Get();

        // The CTE works out a current responsible node for each object: its
        // PersonResponsibleForAsset, or else the class-7 parent with the largest PathLen. The
        // outer query works out the same value for destId and counts objects whose value differs,
        // treating null as 0. For example, object 12 and destination 15 gives a count of 1, so the
        // method returns true. If destId has no NodeCust row or resolves to null, the count is 0
        // and the method returns false.
        return scope.Connection.QueryFirstOrDefault<int>(@"
                ;with Nodes (NodeId, ResponsibleNodeId)
                as
                (
                    select n.intNodeId NodeId,
                        ISNULL(nc.PersonResponsibleForAsset, u.UserParentId) ResponsibleNodeId
                    from NodeCust nc
                        join tblNode n on n.intNodeId=nc.NodeId
                        join tblKind k on k.intKindCode=145
                        left join NodeColumnInheritance nci on nci.NodeId=nc.NodeId and nci.KindId=k.intKindId and nci.InheritedFromNodeId is not null
                        outer apply
                        (
                            select top 1
                                np.lintParentNodeId UserParentId
                            from tblNodeParent np
                                join tblNode p on p.intNodeId = np.lintParentNodeId
                            where np.lintNodeId = n.intNodeId
                                and p.lintClassId = 7
                            order by p.PathLen desc
                        ) u
                    where n.intNodeId in @objectIds
                )
                select COUNT(1) cnt
                from Nodes
                    join NodeCust nc on nc.NodeId = @destId
                    join tblNode n on n.intNodeId=nc.NodeId
                    join tblKind k on k.intKindCode=145
                    left join NodeColumnInheritance nci on nci.NodeId=nc.NodeId and nci.KindId=k.intKindId
                    left join
                    (
                        select top 1
                            n.intNodeId NodeId,
                            np.lintParentNodeId UserParentId
                        from tblNodeParent np
                            join tblNode p on p.intNodeId = np.lintParentNodeId
                            join tblNode n on n.intNodeId = np.lintNodeId            
                        where n.intNodeId = @destId
                            and p.lintClassId = 7
                        order by p.PathLen desc
                    ) u on u.NodeId = n.intNodeId
                where COALESCE(nc.PersonResponsibleForAsset, u.UserParentId, 0) != ISNULL(Nodes.ResponsibleNodeId, 0)
                    and ISNULL(nc.PersonResponsibleForAsset, u.UserParentId) is not null",
            param: new { objectIds, destId },
            scope.Transaction) > 0;
    }

}
