namespace Mimerex.WebApp.Models.Grid.Callbacks;

/// <summary>
/// The SQL of the object relations grid (ObjectRelationsGrid) and of its browsing into a related
/// object: the relations of @nodeId go into #t (WrapQueryWithTempTable), and the grid's queries
/// read #t.
/// </summary>
public static class ObjectRelationsStaticModel
{
    /// <summary>
    /// The relations of the object itself: level 1, no parent row.
    /// </summary>
    public static string GetBaseQuery()
    {
        return GetQuery("1", "CAST(NULL AS nvarchar(36))");
    }

    /// <summary>
    /// The relations of a related object the user browses into: one level deeper than its row,
    /// under the row's guid, without the relation back to the object it was reached from.
    /// </summary>
    public static string GetBrowsingQuery()
    {
        return GetQuery("@relationLevel", "@parentGuid");
    }

    private static string GetQuery(string relationLevel, string relationParent)
    {
        return $@"
SELECT
    #t.NodeRelationId,
    #t.NodeId,
    #t.ObjectName,
    cl.LocalizedText AS ObjectType,
    #t.lintIconId,
    #t.lintClassId,
    #t.RelationType,
    #t.StartObjectName,
    scl.LocalizedText AS StartObjectType,
    #t.StartObjectTypeIcon,
    #t.IsAffected,
    #t.Affects,
    #t.Direct,
    #t.PathInTree,
    nhsl.Description AS ObjectHealth,
    vnh.NodeHealthStatusId AS HealthId,
    CASE WHEN #t.RequiredRelationFieldAlert = 1 THEN @requiredRelationFieldWarning END AS RequiredRelationFieldAlertText,
    (SELECT COUNT(*) FROM NodeRelation x WHERE x.RemovedDate IS NULL AND x.id <> #t.NodeRelationId
        AND (x.BeginNodeId = #t.NodeId OR x.EndNodeId = #t.NodeId)) AS showRelationsArrow,
    {relationLevel} AS relationLevel,
    {relationParent} AS relationParent,
    CAST(NEWID() AS nvarchar(36)) AS guid
    [$SelectCustomColumns$]
FROM #t
LEFT JOIN vClassLoc cl ON cl.lintClassId = #t.lintClassId AND cl.ClassLocaleId = @localeId
LEFT JOIN vClassLoc scl ON scl.lintClassId = #t.StartClassId AND scl.ClassLocaleId = @localeId
LEFT JOIN vNodeHealth vnh ON vnh.NodeId = #t.NodeId
LEFT JOIN NodeHealthStatusLoc nhsl ON nhsl.NodeHealthStatusId = vnh.NodeHealthStatusId AND nhsl.LocaleId = @localeId
[$NodeRelationCust_join$]
WHERE #t.NodeId <> @parentNodeId";
    }

    /// <summary>
    /// Fills #NodeRelation with the relations of @nodeId (Internal.spNodeRelations; only the
    /// direct ones when the view is filtered so), puts them into #t as the queries read them, runs
    /// the query and drops both tables.
    /// </summary>
    public static string WrapQueryWithTempTable(string query, bool directRelationsOnly)
    {
        return $@"{Mimerex.API.Utils.SqlHelpers.CreateNodeRelationTempTableDef()}

exec Internal.spNodeRelations @nodeId, 0, {(directRelationsOnly ? 1 : 0)}

if object_id('tempdb..#t') is not null drop table #t
SELECT
    r.id AS NodeRelationId,
    r.EndNodeId AS NodeId,
    r.EndNodeName AS ObjectName,
    e.lintClassId,
    e.lintIconId,
    r.BeginNodeRelation AS RelationType,
    r.BeginNodeName AS StartObjectName,
    b.lintClassId AS StartClassId,
    b.lintIconId AS StartObjectTypeIcon,
    r.IsAffected,
    r.Affects,
    CAST(CASE WHEN r.[Level] = 1 THEN 1 ELSE 0 END AS bit) AS Direct,
    r.EndNodePath AS PathInTree,
    nr.RequiredRelationFieldAlert
INTO #t
FROM #NodeRelation r
JOIN tblNode e ON e.intNodeId = r.EndNodeId
JOIN tblNode b ON b.intNodeId = r.BeginNodeId
JOIN NodeRelation nr ON nr.id = r.id

{query}

drop table #t
drop table #NodeRelation";
    }
}
