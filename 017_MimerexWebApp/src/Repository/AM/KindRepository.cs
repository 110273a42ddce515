/*
 * Manages kinds, the property definitions stored in tblKind: localized reads, usage and security
 * lookups, duplicate checks, ordering, category lookups and writes. Localized names come from a
 * left join to tLocalization, or vKindLoc in one method, and fall back to txtName when no
 * translation exists for the locale. Each method opens its own scope from ConnectionScope.Get()
 * and runs on that scope's transaction. The stored procedures spAddNodeCustColumn and
 * spDropNodeCustColumn are called by kind id. The multi-object property queries take a
 * caller-supplied SQL fragment for node property values and a comma-separated node id string,
 * which is loaded into a #objects temp table.
 */
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.Database.MimerexModule;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Admin.PropertyDefinitions;
using Mimerex.WebApp.Models.AM.Property;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using NLog;
using System.Data;
using System.Threading.Tasks;
using static Mimerex.WebApp.Infrastructure.Data.ConnectionScope;

namespace Mimerex.WebApp.Repository.AM;

public class KindRepository : IKindRepository
{
    /// <summary>
    /// IsSystem is true when intKindCode is set. The inner join to KindDataType means a kind with
    /// no matching data type row yields null.
    /// </summary>
    public tblKindLoc? GetById(int kindId, int localeId)
    {
        using var scope = Get();

        return scope.Connection.QueryFirstOrDefault<tblKindLoc>(@"SELECT 
	            K.*,
	            DataTypeName as DataType, 
	            IsSystem = cast((case when intKindCode is not null then 1 else 0 end) as bit),
                ISNULL(t.mLocalization, K.txtName) as LocalizedName
            FROM tblKind K
                LEFT JOIN dbo.tLocalization AS t ON t.sTable = 'tblKind' AND t.sAttribute = 'txtName' AND t.iRecordId = K.intKindId AND t.iLocaleId = @localeId
	            JOIN KindDataType KDT ON KDT.KindDataTypeId=K.KindDataTypeId
	            where K.intKindId = @kindId", 
            new { kindId, localeId },
            transaction: scope.Transaction);
    }

    /// <summary>
    /// Returns the default template node of each class that lists the kind in ClassKind. Each node
    /// is named by the class text for the given locale and sorted by it.
    /// </summary>
    public IEnumerable<ObjectKindListItem> GetKindUsage(int kindId, int localeId)
    {
        using var scope = Get();

        return scope.Connection.Query<ObjectKindListItem>(@" 
                select N.intNodeId id, CL.LocalizedText Name, N.lintIconId IconId
                from tblClass C
                inner join vClassLoc CL on CL.lintClassId = C.intClassId
                inner join tblNode N on C.DefaultObjectTemplateNodeId = N.intNodeId
                inner join ClassKind CK on CK.KindId = @kindId and CK.ClassId = C.intClassId
			    where
                    CL.ClassLocaleId = @localeId and
				    N.IsTemplate = 1
                order by CL.LocalizedText",
            new { kindId, localeId },
            transaction: scope.Transaction,
            buffered: true);
    }

    /// <summary>
    /// Finds object rules that are not removed and whose Condition text contains the kind's
    /// ColumnName. If ColumnName is null, the LIKE pattern is null and no rule matches. The module
    /// filter is appended only when modules is non-empty, so an empty list means all modules.
    /// </summary>
    public IEnumerable<ObjectKindListItem> GetKindRuleUsage(int kindId, IEnumerable<ModuleId> modules)
    {
        using var scope = Get();
        return scope.Connection.Query<ObjectKindListItem>(@" 
                declare @columnTxt varchar(max)
                select @columnTxt = ColumnName from tblKind tk where tk.intKindId = @kindId
                select * from ObjectRule obr where obr.Condition like '%' + @columnTxt + '%' AND Removed IS NULL
                " + (modules.Any() ? " and obr.MimerexModuleId IN @modules" : ""),
            new { kindId, modules },
            transaction: scope.Transaction,
            buffered: true);
    }

    /// <summary>
    /// The left join keeps rights whose role row is missing, with RoleName null.
    /// </summary>
    public IEnumerable<ObjectKindSecurityListItem> GetKindSecurity(int kindId)
    {
        using var scope = Get();
        return scope.Connection.Query<ObjectKindSecurityListItem>(@"
                    select CanModify, CanRead, R.sRole RoleName from KindRight KR
                    left join tRole R on KR.RoleId = R.iRoleId
                    where KR.KindId = @kindId",
            new { kindId },
            transaction: scope.Transaction,
            buffered: true);
    }

    public IEnumerable<KindDataType> GetKindDataTypes()
    {
        using var scope = Get();
        return scope.Connection.Query<KindDataType>("select * from KindDataType",
            transaction: scope.Transaction,
            buffered: true);
    }

    public void Create(tblKind dbModel)
    {
        using var scope = Get();

        scope.Connection.Insert(dbModel, transaction: scope.Transaction);
    }

    public void Update(tblKind dbModel)
    {
        using var scope = Get();

        scope.Connection.Update(dbModel, transaction: scope.Transaction);        
    }

    /// <summary>
    /// Deletion is done entirely by spDropNodeCustColumn, called with the kind id.
    /// </summary>
    public void Delete(int kindId)
    {
        using var scope = Get();

        scope.Connection.Query<dynamic>("spDropNodeCustColumn",
            new { kindId },
            transaction: scope.Transaction,
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Sets only the RequiredForAllClasses flag. Per-class requirements in RequiredClassKind are
    /// untouched.
    /// </summary>
    public void UpdateRequiredValueType(int kindId, bool allRequired)
    {
        using var scope = Get();
        scope.Connection.Execute(@"UPDATE tblKind SET RequiredForAllClasses = @allRequired WHERE intKindId = @kindId", new
        {
            kindId,
            allRequired
        }, transaction: scope.Transaction);
    }

    public IEnumerable<object> SuggestPropertyKinds(string? sample, int localeId, int? specificKindDataTypeId, bool isValueList)
    {
        // A null or empty sample matches every kind, and a null specificKindDataTypeId matches
        // every data type. isValueList keeps only kinds flagged as having a value list.
        var template = @"
                SELECT k.intKindId id, k.txtName Name, k.intFlags Flags, k.intKindCode KindCode, k.KindDataTypeId, ISNULL(t.mLocalization, k.txtName) as LocalizedName 
                FROM tblKind k
                LEFT JOIN dbo.tLocalization AS t ON t.sTable = 'tblKind' AND t.sAttribute = 'txtName' AND t.iRecordId = k.intKindId AND t.iLocaleId = @localeId
                where (k.txtName LIKE N'%' + @sample + N'%' COLLATE Latin1_General_CI_AI OR @sample IS NULL OR @sample = '')
	                AND (@specificKindDataTypeId is null or k.KindDataTypeId = @specificKindDataTypeId)
	                AND (@isValueList = 0 or (k.intFlags & @valueListFlag) = @valueListFlag)
                ORDER BY Name";

        // The flag test keeps a kind only when all bits of the value-list flag are set in
        // intFlags. When isValueList is false the flag test passes for every kind.
        using var scope = Get();
        var foundKinds = scope.Connection.Query(
            string.Format(template),
            new { sample, localeId, specificKindDataTypeId, isValueList, valueListFlag = (int)tblKind.KindFlags.ValueList },
            transaction: scope.Transaction,
            buffered: true);

        return foundKinds;
    }

    /// <summary>
    /// The comparison lowercases only the stored name, so name must already be lowercase to match
    /// case-insensitively. The kind's own row is excluded so that saving an unchanged name does not
    /// count as a duplicate. No row gives false.
    /// </summary>
    public bool NameAlreadyExist(int kindId, string name)
    {
        using var scope = Get();

        var isNameDuplicate = scope.Connection.QueryFirstOrDefault<bool>(
            @"
                    SELECT top 1 1 AS Cnt FROM tblKind AS K WHERE LOWER(txtName)=@name AND intKindId!=@kindId",
            new { name, kindId },
            transaction: scope.Transaction);

        return isNameDuplicate;
    }

    /// <summary>
    /// With a null order, intOrder = NULL is never true in SQL, so the result is false.
    /// </summary>
    public bool KindWithThisOrderAlreadyExist(int kindId, int? order)
    {
        using var scope = Get();
        var isOrderDuplicate = scope.Connection.QueryFirstOrDefault<bool>(
            @"
                    SELECT top 1 1 AS Cnt FROM tblKind AS K WHERE intOrder=@order AND intKindId!=@kindId",
            new { order, kindId },
            transaction: scope.Transaction);
        return isOrderDuplicate;
    }

    /// <summary>
    /// Opens a slot by shifting every kind at or after orderFrom up by one. For example, orders 1,
    /// 2, 3 with orderFrom 2 become 1, 3, 4. A null orderFrom changes no rows.
    /// </summary>
    public void UpdateOrderFromOrderUp(int? orderFrom)
    {
        using var scope = Get();
        scope.Connection.Execute(
            @"
                    UPDATE tblKind SET intOrder = intOrder + 1 WHERE intOrder >= @orderFrom",
            new { orderFrom },
            transaction: scope.Transaction);
    }

    /// <summary>
    /// Returns whatever dbo.fnGetBackupKindName gives for the kind, or null.
    /// </summary>
    public string? GetBackUpName(int kindId)
    {
        using var scope = Get();
        var backupKindName = scope.Connection.QueryFirstOrDefault<string>(
            "SELECT dbo.fnGetBackupKindName(@kindId) AS BackupKindName",
            new { kindId },
            transaction: scope.Transaction);
        return backupKindName;
    }

    public bool IsUsedAsValueListInAnotherKind(int kindId)
    {
        using var scope = Get();

        // True when some other kind takes its values from this kind through lintValueKindId.
        var isUsedAsValueList = scope.Connection.QueryFirstOrDefault<bool>("select top 1 1 from tblKind where lintValueKindId = @kindId", new { kindId }, scope.Transaction);

        return isUsedAsValueList;
    }

    /// <summary>
    /// True when the object's class lists the kind in RequiredClassKind.
    /// </summary>
    public bool IsMandatoryOnObject(int kindId, int objectId)
    {
        using var scope = Get();

        var isMandatory = scope.Connection.QueryFirstOrDefault<bool>(
            @"select top 1 1 from RequiredClassKind rck
	                                                                join tblNode n on n.lintClassId = rck.ClassId
	                                                                where n.intNodeId = @objectId and rck.KindId = @kindId", 
            new { kindId, objectId }, 
            scope.Transaction);
        return isMandatory;
    }

    public void AddNodeCustColumn(int kindId)
    {
        using var scope = Get();
        scope.Connection.Query<dynamic>("spAddNodeCustColumn",
            new { kindId },
            transaction: scope.Transaction,
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// nodeIds is a comma-separated list, and a comma marks a multi-object request. Placeholder {0}
    /// adds the kind-code exclusion only in that case. Placeholder {1} is propertiesTable, which
    /// must expose NodeId, PropName and TextValue.
    /// </summary>
    public IEnumerable<object> GetCommonProperties(string nodeIds, string query, int localeId, string propertiesTable)
    {
        bool multipleObjects = nodeIds.Contains(',');
        using var scope = Get();
        // #objects is dropped first if it still exists in the session. HAVING keeps only kinds
        // found on every node: with nodes 5 and 7, a kind on both counts 2 and stays, while a kind
        // only on 5 counts 1 and is dropped. A kind is excluded when a lockout row's locking kind
        // has non-empty text on that node. It is also excluded when pd.bCanModify is not 1, which
        // includes a missing pd row.
        return scope.Connection.Query(string.Format(@"
			if object_id('tempdb..#objects') is not null
				drop table #objects
			create table #objects (id int primary key)
			insert #objects select id from ftCommaListToTableIds(@nodeIds)

            declare @nodeIdsCount int = (select count(*) from #objects)

            SELECT ck.[KindId] as [id], k.[txtName] as [Name], k.[intFlags] as [Flags], k.[intKindCode] as [KindCode], ISNULL(l.LocalizedName, k.[txtName]) as LocalizedName
            FROM tblNode n
            JOIN #objects ON #objects.id = n.intNodeId
            JOIN ClassKind ck on ck.ClassId = n.lintClassId 
            JOIN tblKind k on k.intKindId = ck.KindId
            LEFT JOIN vKindLoc l ON l.intKindId = k.intKindId AND l.KindLocaleId = @localeId
            LEFT JOIN vPropertyFromAD pd on pd.intNodeId=n.intNodeId and pd.KindId=ck.KindId
            LEFT JOIN (
                select
                    spl.ClassId,
                    spl.LockedKindId,
                    p.NodeId
                from ScannerPropertyLockout spl
				    join tblKind splk on splk.intKindId = spl.LockingKindId
                    join ({1}
				    ) p on p.PropName=splk.ColumnName and isnull(p.TextValue,'')!=''
            ) sl on sl.ClassId=n.lintClassId and sl.LockedKindId=k.intKindId and sl.NodeId=n.intNodeId
            WHERE k.bolUnique = 0
	            {0} 
                and (ISNULL(l.LocalizedName, k.txtName) LIKE N'%' + @query + N'%' COLLATE Latin1_General_CI_AI OR @query IS NULL OR @query = '')
	            and pd.bCanModify = 1 
                and sl.ClassId is null
            GROUP BY ck.KindId, k.txtName, k.intFlags, k.intKindCode, l.LocalizedName
            HAVING COUNT(DISTINCT n.intNodeId) = @nodeIdsCount
            ORDER BY k.txtName",
            multipleObjects ? "and (k.intKindCode is null or k.intKindCode not in (3, 54, 157, 9))" : "", propertiesTable),//disallow specific properties, when it's multiple
            new { nodeIds, query, localeId },
            transaction: scope.Transaction,
            buffered: true);
    }

    /// <summary>
    /// Works like GetCommonProperties, but without the HAVING clause. It returns kinds present on
    /// any of the nodes, skips excludeKindIds, always drops the listed kind codes, and matches
    /// query against txtName rather than the localized name.
    /// </summary>
    public IEnumerable<object> GetDistinctProperties(string nodeIds, string query, IEnumerable<int> excludeKindIds, int localeId, string propertiesTable)
    {

        using var scope = Get();
        return scope.Connection.Query(string.Format($@"
			if object_id('tempdb..#objects') is not null
				drop table #objects
			create table #objects (id int primary key)
			insert #objects select id from ftCommaListToTableIds(@nodeIds)

            SELECT ck.[KindId] as [id], k.[txtName] as [Name], k.[intFlags] as [Flags], k.[intKindCode] as [KindCode], ISNULL(t.mLocalization, k.[txtName]) as LocalizedName
            FROM tblNode n
            JOIN #objects ON #objects.id = n.intNodeId
            JOIN ClassKind ck on ck.ClassId = n.lintClassId 
            JOIN tblKind k on k.intKindId = ck.KindId
            LEFT JOIN dbo.tLocalization AS t ON t.sTable = 'tblKind' AND t.sAttribute = 'txtName' AND t.iRecordId = k.intKindId AND t.iLocaleId = @localeId
            LEFT JOIN vPropertyFromAD pd on pd.intNodeId=n.intNodeId and pd.KindId=ck.KindId
            LEFT JOIN (
                select
                    spl.ClassId,
                    spl.LockedKindId,
                    p.NodeId
                from ScannerPropertyLockout spl
				    join tblKind splk on splk.intKindId = spl.LockingKindId
                    join ({propertiesTable}
				    ) p on p.PropName=splk.ColumnName and isnull(p.TextValue,'')!=''
            ) sl on sl.ClassId=n.lintClassId and sl.LockedKindId=k.intKindId and sl.NodeId=n.intNodeId
            WHERE k.intKindId not in @excludeKindIds
	            and (k.intKindCode is null or k.intKindCode not in (3, 54, 157, 9)) 
	            and k.bolUnique != 1
                and (k.txtName LIKE N'%' + @query + N'%' COLLATE Latin1_General_CI_AI OR @query IS NULL OR @query = '')
	            and pd.bCanModify = 1 
                and sl.ClassId is null
            GROUP BY ck.KindId, k.txtName, k.intFlags, k.intKindCode, t.mLocalization
            ORDER BY k.txtName"),
            new { nodeIds, query, excludeKindIds, localeId },
            transaction: scope.Transaction,
            buffered: true);
    }

    /// <summary>
    /// Counts listed nodes that have no vNodeProperty row for the kind. The property is common only
    /// when that count is zero.
    /// </summary>
    public bool IsPropertyCommon(int kindId, string nodeIds)
    {
        using var scope = Get();
        var notCommonCount = scope.Connection.QueryFirstOrDefault<int>(@"
                SELECT COUNT(*)
                FROM ftCommaListToTableIds(@nodeIds) ids
                LEFT JOIN vNodeProperty np ON np.NodeId = ids.id AND np.KindId = @kindId
                WHERE np.KindId IS NULL",
            new { kindId, nodeIds },
            transaction: scope.Transaction);        

        return notCommonCount == 0;
    }

    /// <summary>
    /// Reads the kind's NodeCust column through dynamic SQL, with the column name passed through
    /// QUOTENAME. #objects is created in the outer batch, so the sp_executesql batch can see it.
    /// The value is returned only when every node has a row and all rows share one value, with null
    /// counted as ''. For example, 'a', 'a', 'a' gives 'a', while 'a', 'a', null gives null.
    /// </summary>
    public string? GetCommonPropertyValue(int kindId, List<int> nodeIds)
    {
        using var scope = Get();
        string nodeIdsString = string.Join(",",nodeIds);
        return scope.Connection.QueryFirstOrDefault<string>($@"
                DECLARE @sql NVARCHAR(MAX);
                DECLARE @columnName NVARCHAR(255) = (SELECT ColumnName FROM tblKind WHERE intKindId = @kindId);

                if object_id('tempdb..#objects') is not null
				    drop table #objects
			    create table #objects (id int primary key)
			    insert #objects select id from ftCommaListToTableIds(@nodeIdsString)

                SET @sql = '
                SELECT 
                    CASE 
                        WHEN 
                            COUNT(DISTINCT ISNULL(prop.' + QUOTENAME(@columnName) + ', '''')) = 1 
                            AND COUNT(prop.NodeId) = {nodeIds.Count} 
                            THEN MAX(prop.' + QUOTENAME(@columnName) + ')
                        ELSE NULL
                    END AS UniformValue
                FROM NodeCust prop
                JOIN #objects ON #objects.id = prop.NodeId
                JOIN vNodeProperty np ON np.NodeId = prop.NodeId and np.KindId = @kindId
                JOIN tblKind k ON k.intKindId = np.KindId';

                EXEC sp_executesql @sql, N'@kindId INT', @kindId;",
            new { kindId, nodeIdsString },
            transaction: scope.Transaction);        
    }

    /// <summary>
    /// Category holds comma-separated names, which are split, trimmed and de-duplicated. For
    /// example, "A, B" and "B" yield A and B.
    /// </summary>
    public async Task<IEnumerable<string>> GetCategoriesAsync()
    {
        const string template = @"select distinct trim(c.category) Category from tblKind k
                        cross apply (select value category from string_split(k.Category, ',')) c
                        order by Category";

        using var scope = Get();
        var categories = await scope.Connection.QueryAsync<string>(template, transaction: scope.Transaction);
        return categories;
    }

    /// <summary>
    /// The trimmed category must equal the argument exactly. DISTINCT keeps a kind from appearing
    /// twice when its list repeats the category.
    /// </summary>
    public async Task<IEnumerable<tblKind>> GetPropertiesByCategoryAsync(string category)
    {
        const string template = @"select distinct K.* from tblKind K
                        cross apply(select trim(value) category from string_split(K.Category, ',')) C
                        where C.category = @category"; 

        using var scope = Get();
        var kinds = await scope.Connection.QueryAsync<tblKind>(template, new {category}, scope.Transaction);
        return kinds;
    }

    /// <summary>
    /// Only flags existing localization rows for the kind's name. No rows are added.
    /// </summary>
    public void MarkLocalizationNeedsUpdate(int kindId)
    {
        using var scope = Get();
        scope.Connection.Execute("UPDATE tLocalization SET NeedsUpdate = 1 WHERE (sTable = 'tblKind' AND sAttribute = 'txtName' AND iRecordId= @kindId)",
            new { kindId },
            transaction: scope.Transaction);
    }

    public bool IsPropertyUsedAsValueList(int kindId)
    {
        const string template = @"select case when exists(
                    select * from tblKind
                    where tblKind.lintValueKindId = @kindId
                    ) then 1 else 0 end";

        using var scope = Get();
        var result = scope.Connection.QueryFirstOrDefault<bool>(template, new { kindId }, scope.Transaction);
        return result;
    }

    /// <summary>
    /// True when the kind has its own values in tblKindValue or takes them from another kind
    /// through lintValueKindId.
    /// </summary>
    public bool HasValueList(int kindId)
    {
        const string template = @"
        select case when exists (
            select 1 from tblKindValue where lintKindId = @kindId
        ) or exists (
            select 1 from tblKind where intKindId = @kindId and lintValueKindId is not null
        ) then 1 else 0 end";

        using var scope = Get();
        var result = scope.Connection.QueryFirstOrDefault<bool>(template, new { kindId }, scope.Transaction);
        return result;
    }

}
