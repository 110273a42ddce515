/*
 * Reads and creates asset-management tree nodes in SQL Server through Dapper, building each query
 * as a text template and binding the values from the caller's filter. The paged queries select
 * rows with OFFSET and FETCH, take one more row than the requested page size, and may carry a
 * window-function total. Dapper splits each row at the total column, and MapResults pairs the
 * entity with that total. BuildQuery resolves the filter's dynamic property names through
 * IdentifyProperties. It then turns them into aliased column selectors and rewrites the filter to
 * use those aliases. GetByParamsAsync can then attach properties, services or a property map to
 * the loaded objects.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Infrastructure.Helpers;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Repositories.Common;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Mimerex.RestApi.Services.AM.Interfaces;
using Dapper;
using Object = Mimerex.RestApi.Models.AM.Object;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Repositories.AM
{
    /// <summary>
    /// Keeps the injected property service and the section and property-kind repositories; all of
    /// them are used only by GetByParamsAsync and the query builder.
    /// </summary>
    public class ObjectRepository : BaseRepository, IObjectRepository
    {
        private IPropertyService propertyService;
        private IPropertyKindRepository propertyKindRepository;
        private ISectionRepository sectionRepository;

        public ObjectRepository(IDbContext dbContext, IPropertyService propertyService, ISectionRepository sectionRepository, IPropertyKindRepository propertyKindRepository)
            : base(dbContext)
        {
            this.propertyService = propertyService;
            this.sectionRepository = sectionRepository;
            this.propertyKindRepository = propertyKindRepository;
        }

        /// <summary>
        /// Builds the SQL first, so an unknown filter property raises InvalidFilterException before
        /// any connection scope is opened. It then runs one query and adds whichever expansions
        /// prms.Expand names.
        /// </summary>
        public async Task<IEnumerable<QueryResult<Object>>> GetByParamsAsync(IQueryParams prms, bool checkObjRights, bool checkPropRights, IEnumerable<int> similarObjectIds)
        {
            string query = BuildQuery(prms, checkObjRights, checkPropRights, similarObjectIds);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                // When a filter exists, search and personId are added to the filter's own
                // parameter dictionary rather than to a copy.
                IDictionary<string, object> args = prms.SqlFilter?.Params ?? new Dictionary<string, object>();
                if (!string.IsNullOrEmpty(prms.Search))
                    args.Add("search", prms.Search);
                // The read-rights CASE expressions from PreparePropertySelectors refer to
                // @personId, so the value is bound only when those expressions were generated.
                if (checkPropRights)
                    args.Add("personId", PersonPrincipal.CurrentPersonId);

                // Columns before the Total column map to Object, and Total maps to the int? that
                // MapResults combines with it.
                var objects = await scope.Connection.QueryAsync<Object, int?, QueryResult<Object>>(query,
                   MapResults, args, scope.Transaction, true, QueryResult<Object>.TotalColumn);

                IEnumerable<ObjectProperty> objectProperties = null;

                // Loads the properties of every returned object in one call, then gives each
                // object only the rows whose ObjectId matches its Id.
                if (prms.Expand?.Contains("properties") ?? false)
                {
                    objectProperties = await propertyService.GetAllByObjects(objects.Select(o => o.Result.Id.Value));
                    objects = objects.Select(o => { o.Result.Properties = objectProperties.Where(p => p.ObjectId == o.Result.Id.Value); return o; });
                }

                // Sections are fetched per object kind for the current person and locale, so
                // objects of the same kind share the same matched services.
                if (prms.Expand?.Contains("services") ?? false)
                {
                    var services = await sectionRepository.GetSectionsForObjectClasses(objects.Select(o => o.Result.KindId.Value), PersonPrincipal.CurrentPersonId, PersonPrincipal.CurrentPersonLocaleOrDefault);
                    objects = objects.Select(o => { o.Result.Services = services.Where(s => s.ObjectKindId == o.Result.KindId.Value); return o; });
                }

                // Reuses the properties already loaded for the "properties" expansion, so asking
                // for both does not load them twice. Dictionary.Add throws if one object has two
                // properties with the same Name.
                if (prms.Expand?.Contains("propertyMap") ?? false)
                {
                    objectProperties = objectProperties ?? await propertyService.GetAllByObjects(objects.Select(o => o.Result.Id.Value));
                    objects = objects.Select(o =>
                    {
                        o.Result.PropertyMap = new ObjectPropertyMap()
                        {
                            Properties = new Dictionary<string, object>()
                        };
                        foreach (var prop in objectProperties.Where(p => p.ObjectId == o.Result.Id.Value))
                        {
                            o.Result.PropertyMap.Properties.Add(prop.Name, prop.Value);
                        }
                        return o;
                    });
                }

                return objects;
            }
        }

        /// <summary>
        /// Returns the assets tied to the current person's node. Entrusted assets lie beneath that
        /// node and have no responsible person or that same person; responsible assets are active
        /// and name the person as responsible but lie outside the node. UNION drops duplicate rows.
        /// </summary>
        public async Task<IEnumerable<QueryResult<MyAsset>>> GetMyAssetByParamsAsync(IQueryParams prms, IEnumerable<int> similarAssetIds)
        {
            string assetIdsTempTableQuery = string.Empty;
            string assetIdsTempTableJoin = string.Empty;

            // The similar-asset ids are OR-ed into the outer WHERE. They can therefore only add
            // rows that already passed the ObjIds filter.
            if (similarAssetIds.Any())
            {
                assetIdsTempTableQuery = SqlQueryHelper.CreateAndFillTempTable("assetIdsTemp", similarAssetIds);
                assetIdsTempTableJoin = " OR ObjIds.id IN(SELECT id FROM #assetIdsTemp)";
            }

            // Matches are accent- and case-insensitive over name, localized class, manufacturer,
            // model and inventory, asset and serial numbers. Without a search term the clause is
            // the always-true 1=1.
            string searchText = !string.IsNullOrEmpty(prms.Search) ?
                @"
                (
                LOWER(ObjIds.name) LIKE  '%' + @search +  '%' COLLATE Latin1_General_CI_AI or
                LOWER(cl.LocalizedText) LIKE  '%' + @search +  '%' COLLATE Latin1_General_CI_AI or
                LOWER(nc.Manufacturer) LIKE  '%' + @search +  '%' COLLATE Latin1_General_CI_AI or
                LOWER(nc.Model) LIKE  '%' + @search +  '%' COLLATE Latin1_General_CI_AI or
                LOWER(nc.InventoryNumber) LIKE  '%' + @search +  '%' COLLATE Latin1_General_CI_AI or
                LOWER(nc.AssetNumber) LIKE  '%' + @search +  '%' COLLATE Latin1_General_CI_AI or
                LOWER(nc.SerialNumber) LIKE  '%' + @search +  '%' COLLATE Latin1_General_CI_AI or
                @search is null or @search = ''
                )" : "1=1";

            // Total is computed inside ObjIds before the search text is applied, so it counts rows
            // that match the filter even if the search removes some of them.
            string query = $@"
                 {assetIdsTempTableQuery}

                 ;WITH ObjIds AS (        
     SELECT id,name,classId,path,isEntrusted,Total FROM (
         SELECT *, COUNT(*) OVER () as Total FROM
         (
            SELECT 
             n.intNodeId id,
             n.txtName name,
             n.lintClassId classId,
             n.txtPath path,
             cast(1 as bit)  isEntrusted
		FROM tblNode n
        INNER JOIN vPropertyKind_Asset A ON n.intNodeId = A.intNodeId
		INNER JOIN NodeCust nc on nc.NodeId = n.intNodeId
		WHERE exists(select 1 from tblNodeParent np where np.lintParentNodeId = @nodeId and np.lintNodeId = n.intNodeId and np.lintNodeId != @nodeId) 
		AND (nc.PersonResponsibleForAsset IS NULL OR nc.PersonResponsibleForAsset = @nodeId)

		UNION

		--responsible asset
		 SELECT
			 n.intNodeId id,
			 n.txtName name,
			 n.lintClassId classId,
			 n.txtPath path,
			 cast(0 as bit) isEntrusted
		 FROM tblNode n
        INNER JOIN vPropertyKind_Asset A ON n.intNodeId = A.intNodeId
		 INNER JOIN NodeCust nc on nc.NodeId = n.intNodeId
		 INNER JOIN vClassLoc cl ON cl.lintClassId = n.lintClassId and cl.ClassLocaleId = @localeId
		 WHERE n.IsActive = 1 and nc.PersonResponsibleForAsset = @nodeId
			 AND n.intNodeId NOT IN (SELECT lintNodeId FROM tblNodeParent WHERE lintParentNodeId = @nodeId)
         ) AllRows 
     ) AllRowsFiltered WHERE {prms.SqlFilter?.Sql ?? "1=1"}

 )  SELECT 
     ObjIds.id,
     ObjIds.name,
     cl.LocalizedText as kindName,
	 nc.InventoryNumber as inventoryNumber,
	 nc.AssetNumber as evidentiaryNumber,
	 nc.SerialNumber as serialNumber,
	 ObjIds.path,
	 ObjIds.isEntrusted,
     Total
 FROM ObjIds
INNER JOIN vClassLoc cl ON cl.lintClassId = ObjIds.classId and cl.ClassLocaleId = @localeId
INNER JOIN NodeCust nc on nc.NodeId = ObjIds.id
WHERE {searchText} {assetIdsTempTableJoin}
ORDER BY {prms.OrderBy} OFFSET {prms.Skip} ROWS FETCH NEXT {prms.Top + 1} ROWS ONLY
";

            using (IConnectionScope scope = dbContext.GetScope())
            {
                var args = prms.SqlFilter?.Params ?? new Dictionary<string, object>();
                args.Add("localeId", PersonPrincipal.CurrentPersonLocaleOrDefault);
                // A person without a node id is bound as 0.
                args.Add("nodeId", PersonPrincipal.CurrentPersonNodeId ?? 0);

                if (!string.IsNullOrEmpty(prms.Search))
                    args.Add("search", prms.Search);

                var assets = await scope.Connection.QueryAsync<MyAsset, int?, QueryResult<MyAsset>>(query,
                   MapResults, args, scope.Transaction, true, QueryResult<MyAsset>.TotalColumn);

                return assets;
            }
        }

        public async Task<tblNode> GetUserByNameAsync(string name)
        {
            using (IConnectionScope scope = dbContext.GetScope())
            {
                // Returns the first node with this exact name and class id, or null when none
                // exists.
                var users = await scope.Connection.QueryAsync<tblNode>(@"select * from tblNode where txtName=@name and lintClassId=7", new { name }, scope.Transaction);
                return users.FirstOrDefault();
            }
        }

        public async Task<bool> ObjectExists(int objectId)
        {
            using (IConnectionScope scope = dbContext.GetScope())
            {
                // The scalar is null when no row matches, and GetValueOrDefault turns that into
                // false.
                return (await scope.Connection.ExecuteScalarAsync<bool?>("SELECT 1 from tblNode where intNodeId = @objectId", new { objectId }, scope.Transaction)).GetValueOrDefault();
            }
        }

        public async Task<int> CreateByTemplateAsync(int parentObjectId, string name, int classId, CancellationToken cancellationToken, int? computerSetId = default)
        {
            // The stored procedure's return value is captured in @objectId and selected, so
            // ExecuteScalarAsync receives the new node id.
            string query = @"
                declare @objectId int
                exec @objectId = spCreateNodeFromTemplate @classId, @name, @parentId, NULL, 0, @computerSetId, 1
                select @objectId";

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(query, new
                {
                    classId,
                    name,
                    parentId = parentObjectId,
                    computerSetId
                }, scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Combines the dynamic property selectors, rewritten filter, search join, rights join,
        /// temp-table join and kind-code join into one paged query. The object ids are collected
        /// first and then joined back to tblNode.
        /// </summary>
        private string BuildQuery(IQueryParams prms, bool checkTreeRights, bool checkPropRights, IEnumerable<int> similarObjectIds)
        {
            HashSet<string> properties = SqlQueryHelper.GetPropertiesFromFilter(prms);
            var localeId = PersonPrincipal.CurrentPersonLocaleOrDefault;
            // Maps each filter property name to its property kind; names of Object's own
            // properties and _propFilter are excluded.
            IDictionary<string, vKindLoc> usedDynamicProperties = IdentifyProperties(properties, localeId);


            string objectDynamicProperties = PreparePropertySelectors(usedDynamicProperties, checkPropRights);
            string propFilterJoin = string.Empty;

            string where = PrepareWhereCondition(prms, usedDynamicProperties);

            // With a search term, rows are limited to devices returned by ftDeviceSearch for the
            // current person. The read-rights join is then left out.
            var searchFunctionsJoin = !string.IsNullOrEmpty(prms.Search) ? $"left join ftDeviceSearch(@search, NULL, 100000, {PersonPrincipal.CurrentPersonId}, NULL, NULL) d on n.intNodeId = d.DeviceId" : string.Empty;
            var rightsJoin = checkTreeRights && string.IsNullOrEmpty(prms.Search) ? $"inner join vPersonNodeRight_Read pnr on n.intNodeId = pnr.liNodeId and pnr.liPersonId = {PersonPrincipal.CurrentPersonId}" : string.Empty;

            var searchFunctionsWhere = new List<string>();
            if (!string.IsNullOrEmpty(prms.Search))
                searchFunctionsWhere.Add("d.DeviceId IS NOT NULL");

            string objectIdsTempTableQuery = string.Empty;
            string objectIdsTempTableJoin = string.Empty;

            // The temp-table condition is OR-ed with the search condition. With a search this adds
            // the similar objects; without one it limits the rows to them.
            if (similarObjectIds.Any())
            {
                objectIdsTempTableQuery = SqlQueryHelper.CreateAndFillTempTable("objectIdsTemp", similarObjectIds);
                objectIdsTempTableJoin = "LEFT JOIN #objectIdsTemp oIdT ON oIdT.id = n.intNodeId";
                searchFunctionsWhere.Add($"n.intNodeId IN (SELECT id FROM #objectIdsTemp)");
            }

            // Adds an extra column and a join so that only nodes having a property of the given
            // kind code remain. The _propFilter alias is the name IdentifyProperties skips.
            if (prms.SqlFilter?.Params?.ContainsKey("@propertyFilter_kindCode") ?? false)
            {
                if (!string.IsNullOrEmpty(objectDynamicProperties))
                    objectDynamicProperties = objectDynamicProperties + " ";
                objectDynamicProperties += "_propFilter.intKindId as [_propFilter],";
                propFilterJoin = "join (select np.NodeId, k.intKindId, k.intKindCode from vNodeProperty np join tblKind k on np.KindId = k.intKindId) _propFilter on (_propFilter.intKindCode = @propertyFilter_kindCode and n.intNodeId = _propFilter.NodeId)";
            }

            // The CTE pages the ids with ROW_NUMBER over the same ordering, and the final SELECT
            // rejoins tblNode and orders by rowNum to keep the page order. For example, a path of
            // "A/B" and name "C" give the fullName "A/B/C"; an empty path gives "C".
            return $@"
                {objectIdsTempTableQuery}

                ;WITH ObjIds AS (        
                    SELECT id, Total, ROW_NUMBER() OVER (ORDER BY {prms.OrderBy}) as rowNum FROM (
                        SELECT *, {(prms.Count ? "COUNT(*) OVER ()" : "NULL")} as Total FROM
                        (
                            SELECT 
                                {objectDynamicProperties} 
                                n.txtName as name, 
                                intNodeId as id,
                                LocalizedText as kindName, 
                                n.lintClassId as kindId, 
                                txtPath as path, 
                                lintParentId as parentObjectId, 
                                CASE WHEN (isnull(n.intState,0)&16 > 0 OR n.IsHidden = 1) THEN 1 ELSE 0 END AS hidden,
                                n.IsDiscarded,
                                IsTemplate as isTemplate,
                                IsActive as isActive
                            FROM tblNode n
                            join vClassLoc l on n.lintClassId=l.lintClassId and ClassLocaleId = {localeId}
                            join NodeCust nc on n.intNodeId = nc.NodeId
                            {searchFunctionsJoin}
                            {objectIdsTempTableJoin}
                            {propFilterJoin}
                            {rightsJoin}
                            {(searchFunctionsWhere.Count > 0 ? "WHERE " + string.Join(" OR ", searchFunctionsWhere) : string.Empty)}
                        ) AllRows 
                        WHERE IsDiscarded = 0
                            {where}
                    ) AllRowsFiltered 
                    ORDER BY {prms.OrderBy} OFFSET {prms.Skip} ROWS FETCH NEXT {prms.Top + 1} ROWS ONLY
                )
                SELECT 
                    id,
                    txtName as name,
                    LocalizedText as kindName,
                    n.lintClassId as kindId,
                    txtPath as path,
                    case when isnull(txtPath, '') = '' then '' else txtPath + '/' end + txtName as fullName,
                    lintParentId as parentObjectId,
                    CASE WHEN (isnull(n.intState,0)&16 > 0 OR n.IsHidden = 1) THEN 1 ELSE 0 END AS hidden,
                    IsTemplate as isTemplate,
                    IsActive as isActive,
                    Total
                FROM ObjIds
                join tblNode n on ObjIds.id = n.intNodeId
                join vClassLoc l on n.lintClassId=l.lintClassId and ClassLocaleId = {localeId}
                ORDER BY ObjIds.rowNum
                ";
        }

        /// <summary>
        /// Prepares sql script for properties of objects.
        /// </summary>
        /// <param name="objectDynamicProperties">Properties to select.</param>
        /// <param name="checkPropRights">Checks read rights.</param>
        /// <returns>Sql script for properties for objects.</returns>
        private static string PreparePropertySelectors(IDictionary<string, vKindLoc> objectDynamicProperties, bool checkPropRights)
        {
            int prmCounter = 1;
            var scriptProperties = new System.Text.StringBuilder();

            foreach (var objectProperty in objectDynamicProperties)
            {
                // With rights checking, each value is returned only if one of @personId's roles
                // has CanRead=1 for the kind, for either this node's class or any class; otherwise
                // it is NULL.
                if (checkPropRights)
                {
                    scriptProperties.Append($@"
                        case when exists
                        (
                            select top 1
                                CanRead
                            from KindRight kr 
                            join tRolePerson rp on rp.liRolePersonRoleId=kr.RoleId and rp.liRolePersonPersonId=@personId 
                            where kr.KindId = {objectProperty.Value.intKindId} and (kr.ClassId is null or kr.ClassId = n.lintClassId) and CanRead=1
                        ) then nc.{objectProperty.Value.ColumnName} else null end as [{objectProperty.Value.LocalizedName}], 
                        ");
                }
                else
                {
                    // Each selector ends with a comma because the fixed column list always follows
                    // it in BuildQuery. An empty dictionary yields an empty string.
                    scriptProperties.Append($@"nc.{objectProperty.Value.ColumnName} as [{objectProperty.Value.LocalizedName}],");
                }

                prmCounter++;
            }
            return scriptProperties.ToString();
        }

        /// <summary>
        /// Changes property rows name to localized name for where condition to work properly
        /// </summary>
        /// <param name="prms">Query parameters.</param>
        /// <param name="objectDynamicProperties">Object properties.</param>
        /// <returns>Sql script for filter.</returns>
        private static string PrepareWhereCondition(IQueryParams prms, IDictionary<string, vKindLoc> objectDynamicProperties)
        {
            // Replaces each bracketed property name with the localized alias used in the SELECT.
            // For example, "[serialno] = @p0" with the alias "Serial No" becomes "AND [Serial No]
            // = @p0".
            var filterCondition = prms.SqlFilter?.Sql ?? string.Empty;

            foreach (var prop in objectDynamicProperties)
            {
                filterCondition = filterCondition.Replace("[" + prop.Key + "]", "[" + prop.Value.LocalizedName + "]");
            }

            // The AND prefix lets the condition follow "WHERE IsDiscarded = 0" directly; an empty
            // filter returns an empty string.
            if (filterCondition.Length > 0)
            {
                filterCondition = "AND " + filterCondition;
            }

            return filterCondition;
        }

        /// <summary>
        /// Lowercases the name and strips spaces, hyphens and parentheses, so "Serial-No (X)"
        /// becomes "serialnox".
        /// </summary>
        private static string ConvertPropertyName(string propertyName)
        {
            return propertyName.ToLower().Replace(" ", "").Replace("-", "").Replace("(", "").Replace(")", "");
        }

        /// <summary>
        /// Property kinds for the locale are matched by normalized localized name or normalized
        /// column name.
        /// </summary>
        private IDictionary<string, vKindLoc> IdentifyProperties(HashSet<string> properties, int localeId)
        {
            var objectProperties = propertyKindRepository.GetByLocale(localeId, true);

            var objectDynamicProperties = new Dictionary<string, vKindLoc>();
            foreach (string property in properties)
            {
                //Check if request prop is same as entity prop
                if (typeof(Object).GetProperties().Where(p => p.Name.ToLower() == property.ToLower()).Any())
                    continue;

                if (property == "_propFilter") //ignored propfilter column
                    continue;

                // SingleOrDefault throws if more than one kind matches the name. When none
                // matches, the filter is rejected with InvalidFilterException.
                var prop = objectProperties.SingleOrDefault(p => ConvertPropertyName(p.LocalizedName) == ConvertPropertyName(property.ToLower()) || ConvertPropertyName(p.ColumnName) == ConvertPropertyName(property.ToLower()));
                if (prop != null)
                    objectDynamicProperties.Add(property, prop);
                else
                    throw new InvalidFilterException($"Invalid filter. Property '{property}' does not exists");
            }

            return objectDynamicProperties;
        }
    }
}
