/*
 * Reads the software currently installed on one computer object as one page of rows, optionally
 * with the total row count. GetByParamsAsync adds the object id to the filter's parameters, opens
 * a scope from the context, and runs the SQL that BuildQuery builds from the same query params.
 * Dapper splits each row at the Total column into an InstalledSoftware and a nullable count, which
 * MapResults combines.
 */
using Mimerex.Context.DB;
using Mimerex.Global;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.Common.Implementation;
using Dapper;

namespace Mimerex.RestApi.Repositories.AM.Implementation
{
    public class ObjectSoftwareRepository : BaseRepository, IObjectSoftwareRepository
    {
        public ObjectSoftwareRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public async Task<IEnumerable<QueryResult<InstalledSoftware>>> GetByParamsAsync(int objectId, IQueryParams prms)
        {
            IDictionary<string, object> dapperParams = prms.SqlFilter?.Params ?? new Dictionary<string, object>();
            // When a filter is present, its own dictionary receives this entry, and any filter
            // parameter already named objectId is overwritten.
            dapperParams["objectId"] = objectId;

            using (IConnectionScope scope = dbContext.GetScope())
            {
                // splitOn needs Total to come after every software column, which the outer SELECT
                // * followed by Total provides.
                return await scope.Connection.QueryAsync<InstalledSoftware, int?, QueryResult<InstalledSoftware>>(BuildQuery(prms), MapResults<InstalledSoftware>, dapperParams, scope.Transaction, splitOn: "Total");
            }
        }

        /// <summary>
        /// The inner query keeps rows installed on an active computer-class node and not
        /// uninstalled, and the outer WHERE and ORDER BY use its alias names. COUNT(*) OVER () runs
        /// after the outer filter but before paging, so it counts all filtered rows. FETCH reads
        /// Top + 1 rows, so Top 20 returns up to 21.
        /// </summary>
        private static string BuildQuery(IQueryParams prms) => $@"
            SELECT *, {(prms.Count ? "COUNT(*) OVER ()" : "NULL")} as Total FROM
            (
                SELECT
                    IH.intInstHistId AS id,
                    P.FullName AS name,
                    TC.txtName AS vendor,
                    PT.txtText AS type,
                    P.txtVersion AS version,
                    LH.txtLicName AS license,
                    CAST(CASE WHEN LH.intLicHistId IS NOT NULL THEN 1 ELSE 0 END AS BIT) AS licenseAssigned,
                    IH.Installed AS installed,
                    PER.sPerson AS installedBy
                FROM tblInstHist IH
                    INNER JOIN tblProduct P ON P.intProductId = IH.lintProductId
                    INNER JOIN tblNode N ON N.intNodeId = IH.lintComputerNodeId
                    INNER JOIN tblClass CL ON CL.intClassId = N.lintClassId AND CL.bComputer = 1
                    LEFT JOIN tblCompany TC ON TC.intCompanyId = P.lintProducerCompanyId
                    LEFT JOIN tblDict PT ON PT.lintProductTypeId = P.lintProductTypeId
                    LEFT JOIN vSwLic_ProductComputer LIC ON LIC.NodeId = IH.lintComputerNodeId AND LIC.lintProductId = IH.lintProductId
                    LEFT JOIN tblLicHist LH ON LH.intLicHistId = LIC.intLicHistId
                    LEFT JOIN tPerson PER ON PER.iPersonId = IH.liInstalledPersonId
                WHERE IH.lintComputerNodeId = @objectId
                    AND N.IsActive = 1
                    AND IH.Uninstalled IS NULL
            ) AllRows WHERE {prms.SqlFilter?.Sql ?? "1=1"}
            ORDER BY {prms.OrderBy}
            OFFSET {prms.Skip} ROWS FETCH NEXT {prms.Top + 1} ROWS ONLY";
    }
}
