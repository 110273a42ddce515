/*
 * Returns one page of license records from a single composed SQL statement. BuildQuery inserts the
 * caller's ordering, filter SQL, paging and optional total count into a CTE that selects the page
 * of ids. The outer select then joins back on those ids to fetch the columns. For non-admins it
 * adds a join on the read-rights view keyed by the current person. GetByQueryParamsAsync supplies
 * the filter's parameters plus personId and lets Dapper split each row into a License and its
 * Total.
 */
using Mimerex.Context.DB;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Repositories.Common;
using Dapper;

namespace Mimerex.RestApi.Repositories.AM
{
    public class LicenseRepository(IDbContext dbContext) : BaseRepository(dbContext), ILicenseRepository
    {
        public async Task<IEnumerable<QueryResult<License>>> GetByQueryParamsAsync(IQueryParams prms, bool isAMAdmin, CancellationToken cancellationToken)
        {
            var sql = BuildQuery(prms, isAMAdmin);

            // When a filter exists its own dictionary is used, so a non-admin's personId is added
            // into it and replaces any filter parameter with that name.
            var filterParams = prms.SqlFilter?.Params ?? new Dictionary<string, object>();
            if (!isAMAdmin)
            {
                filterParams["personId"] = PersonPrincipal.CurrentPersonId;
            }

            using var scope = dbContext.GetScope();
            // Columns before Total map into License and Total into the int?, which MapResults
            // combines; Total is null on every row when Count is false.
            return await scope.Connection.QueryAsync<License, int?, QueryResult<License>>(
                new CommandDefinition(sql, filterParams, transaction: scope.Transaction, cancellationToken: cancellationToken),
                MapResults<License>,
                splitOn: "Total");
        }

        private string BuildQuery(IQueryParams prms, bool isAMAdmin)
        {
            // Admins see all valid licenses; others only those whose organization node appears in
            // vLicRight_Read for them, and ISNULL on both sides lets a null organization match a
            // null rights node.
            string roleFiltering = isAMAdmin ? "" :
                @"JOIN vLicRight_Read lrr ON ISNULL(lrr.NodeId, 0) = ISNULL(lh.OrganizationNodeId, 0) AND lrr.PersonId = @personId";

            // Inner aliases are lowercase because OrderBy and the filter SQL refer to them.
            // COUNT(*) OVER() runs after the filter but before OFFSET/FETCH, so with Skip 20 and
            // Top 10 rows 21–30 come back, each carrying the full filtered total. The final ORDER
            // BY ids.RowNum restores page order lost by the join back. OrderBy, filter SQL, Skip
            // and Top are inserted as text, not as parameters.
            return @$"
            WITH LicenseIds AS
            (
                SELECT id, Total, ROW_NUMBER() OVER (ORDER BY {prms.OrderBy}) as RowNum FROM
                (
                    SELECT *, {(prms.Count ? "COUNT(*) OVER()" : "NULL")} as Total FROM
                    (
                        SELECT
                            lh.intLicHistId as id,
                            lh.txtLicName as name,
                            lt.LicType as [type],
                            lk.LicKind as quantityUnit,
                            lh.LicenseCount as quantity,
                            ISNULL(assign.assignedNumber, 0) as assignedNumber,
                            p.FullName as productName,
                            lh.dteDate as validFrom,
                            lh.dteDateExpire as validTo
                        FROM tblLicHist lh
                        JOIN tblProduct p ON p.intProductId = lh.lintProductId
                        JOIN LicKind lk ON lk.id = lh.LicKindId
                        LEFT JOIN LicType lt ON lt.id = lh.LicTypeId
                        {roleFiltering}
                        OUTER APPLY (
                            SELECT SUM(li.LicensesCount) as assignedNumber
                            FROM tblLicHistItem li
                            WHERE li.lintLicHistId = lh.intLicHistId
                                AND li.NodeId IS NOT NULL
                        ) assign
                        WHERE lh.InvalidatedDate IS NULL
                    ) AllRows WHERE {prms.SqlFilter?.Sql ?? "1=1"}
                ) AllRowsFiltered
                ORDER BY RowNum
                OFFSET {prms.Skip} ROWS FETCH NEXT {prms.Top} ROWS ONLY
            )
            SELECT
                lh.intLicHistId as Id,
                lh.txtLicName as Name,
                lt.LicType as [Type],
                lk.LicKind as QuantityUnit,
                lh.LicenseCount as Quantity,
                ISNULL(assign.AssignedNumber, 0) as AssignedNumber,
                p.FullName as ProductName,
                lh.dteDate as ValidFrom,
                lh.dteDateExpire as ValidTo,
                ids.Total
            FROM LicenseIds ids
            JOIN tblLicHist lh ON lh.intLicHistId = ids.id
            JOIN tblProduct p ON p.intProductId = lh.lintProductId
            JOIN LicKind lk ON lk.id = lh.LicKindId
            LEFT JOIN LicType lt ON lt.id = lh.LicTypeId
            OUTER APPLY (
                SELECT SUM(li.LicensesCount) as AssignedNumber
                FROM tblLicHistItem li
                WHERE li.lintLicHistId = lh.intLicHistId
                    AND li.NodeId IS NOT NULL
            ) assign
            ORDER BY ids.RowNum";
        }
    }
}
