/*
 * Pages through groups (tRole rows joined to RoleBehavior) by the caller's filter, sort and paging
 * values, optionally limited to one person's groups. Each SQL row holds the group columns, then a
 * Total block and a membership block, each led by a column named Separator. Dapper splits every
 * row at those columns and MapResults folds the three parts into a QueryResult. Dates then move to
 * the current person's time zone unless the caller opts out.
 */
using Mimerex.Context.DB;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Infrastructure.Helpers;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.Common.Interfaces;
using Dapper;
using System.Collections;

namespace Mimerex.RestApi.Repositories.Common
{
    public class GroupRepository : BaseRepository, IGroupRepository
    {
        public GroupRepository(IDbContext dbContext) : base(dbContext)
        { }

        public async Task<IEnumerable<QueryResult<Group>>> GetByParamsAsync(IQueryParams prms, int? memberId, CancellationToken cancellationToken)
        {
            string query = BuildQuery(prms, memberId);
            using (var scope = dbContext.GetScope())
            {
                // When a filter is present, its own parameter dictionary is extended rather than
                // copied, and Add throws if it already holds search or personId.
                IDictionary<string, object> qParams = prms.SqlFilter?.Params ?? new Dictionary<string, object>();
                qParams.Add("search", !string.IsNullOrEmpty(prms.Search) ? prms.Search : "");
                qParams.Add("personId", PersonPrincipal.CurrentPersonId);
                // The split yields the Group, then Separator plus Total, then Separator plus
                // isDirectMembership when memberId was given.
                var result = await scope.Connection.QueryAsync(new CommandDefinition(query, qParams, scope.Transaction, cancellationToken: cancellationToken),
                    new Func<Group, dynamic, dynamic, QueryResult<Group>>(MapResults), "Separator");

                if (PersonPrincipal.CurrentPersonTimezone != TimeZoneInfo.Utc && !prms.SkipTimeConversion)
                {
                    var tzProperties = ObjectExtensions.GetDateTimeOffsetProperties<Group>();
                    result.ForAll(t => t.Result.ConvertUtcDateTimeToLocal(tzProperties));
                }
                return result;
            }
        }
        private QueryResult<Group> MapResults(Group group, dynamic totalsDynamic, dynamic directMembershipsDynamic)
        {
            // Dapper's dynamic rows implement IDictionary<string, object>. A missing key gives a
            // default pair whose null Value casts to null.
            IEnumerable<KeyValuePair<string, object>> totalKeyValues = totalsDynamic;
            IEnumerable<KeyValuePair<string, object>> directMembershipsKeyValues = directMembershipsDynamic;

            // Total is null when Count was off, because the SQL then selects NULL.
            int? total = totalKeyValues.Where(t => t.Key == "Total").FirstOrDefault().Value as int?;
            int? isDirectMembership = directMembershipsKeyValues.Where(t => t.Key == "isDirectMembership").FirstOrDefault().Value as int?;
            // Without memberId no isDirectMembership key exists, so DynamicProperties stays
            // untouched; with it, 1 maps to true and 0 to false.
            if (isDirectMembership != null)
            {
                group.DynamicProperties = new Dictionary<string, object>
                {
                    { "isDirectMembership", isDirectMembership == 1 }
                };
            }
            return new QueryResult<Group>()
            {
                Result = group,
                Total = total
            };
        }

        /// <summary>
        /// A CTE picks the page of ids along with Total. The outer select rejoins tRole and
        /// RoleBehavior by id and repeats ORDER BY, since the CTE's order is not kept in the
        /// result. Fetching Top + 1 rows means Skip 20 and Top 10 read up to eleven rows, positions
        /// 21 to 31.
        /// </summary>
        private string BuildQuery(IQueryParams queryParams, int? memberId)
        {
            // Filter and sort see aliased names such as name or createdDate, and a missing filter
            // becomes 1=1. COUNT(*) OVER() runs after WHERE but before OFFSET/FETCH, so Total is
            // the full match count on every row. With memberId, GROUP BY collapses a person's
            // membership rows for each group, and MAX gives 1 if any of them lacks
            // liRolePersonIncludedRoleId. The outer GROUP BY also lists Total because it is
            // selected.
            string query = $@"
            WITH GroupIds AS 
            (
            SELECT id, Total FROM
            (
	            SELECT *, {(queryParams.Count ? "COUNT(*) OVER()" : "NULL")} as Total FROM
	            (
		            SELECT
                        iRoleId as id,
                        sRole as name,
                        sDesc as description,
                        dRoleCreated as createdDate,
                        AdDistributionGroup as isADDistributionGroup,
                        sRoleAdGuid as adGuid,
                        AdPath as adPath,
                        DistributionEmail as distributionEmail,
                        LastImport as lastImportFromADDate,
                        AdCreated as createdInADDate,
                        AzureAdObjectId as aadObjectId,
                        RoleBehavior as systemRoleName
                        {(memberId.HasValue ? ",MAX(CASE WHEN liRolePersonIncludedRoleId IS NULL THEN 1 ELSE 0 END) as isDirectMembership" : "")}
                    FROM tRole
                    JOIN RoleBehavior ON tRole.RoleBehaviorId=RoleBehavior.id
                    {(memberId.HasValue ? $@"JOIN tRolePerson ON tRole.iRoleId=tRolePerson.liRolePersonRoleId AND liRolePersonPersonId={memberId}
                    GROUP BY iRoleId, sRole, sDesc, dRoleCreated, AdDistributionGroup, sRoleAdGuid, AdPath, DistributionEmail,
                        LastImport, AdCreated, AzureAdObjectId, RoleBehavior" : "")}
	            ) AllRows WHERE {queryParams.SqlFilter?.Sql ?? "1=1"} 
            ) AllRowsFiltered
            ORDER BY {queryParams.OrderBy} OFFSET {queryParams.Skip} ROWS FETCH NEXT {queryParams.Top + 1} ROWS ONLY
            )
            SELECT
                iRoleId as id,
                sRole as name,
                sDesc as description,
                dRoleCreated as createdDate,
                AdDistributionGroup as isADDistributionGroup,
                sRoleAdGuid as adGuid,
                AdPath as adPath,
                DistributionEmail as distributionEmail,
                LastImport as lastImportFromADDate,
                AdCreated as createdInADDate,
                AzureAdObjectId as aadObjectId,
                RoleBehavior as systemRoleName,
		        0 as Separator, Total, 
                0 as Separator
                {(memberId.HasValue ? ",MAX(CASE WHEN liRolePersonIncludedRoleId IS NULL THEN 1 ELSE 0 END) as isDirectMembership" : "")}
            FROM GroupIds gids
            join tRole r on gids.id=r.iRoleId
            JOIN RoleBehavior ON r.RoleBehaviorId=RoleBehavior.id
            {(memberId.HasValue ? $@"JOIN tRolePerson ON r.iRoleId=tRolePerson.liRolePersonRoleId AND liRolePersonPersonId={memberId}
            GROUP BY iRoleId, sRole, sDesc, dRoleCreated, AdDistributionGroup, sRoleAdGuid, AdPath, DistributionEmail,
                LastImport, AdCreated, AzureAdObjectId, RoleBehavior, Total" : "")}
            ORDER BY {queryParams.OrderBy}";

            return query;
        }
    }
}
