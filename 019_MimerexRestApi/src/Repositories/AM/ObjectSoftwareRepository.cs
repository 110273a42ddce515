/*
 * Lists the software currently installed on one computer node as a filtered, paged result.
 * BuildQuery returns the SQL text, and GetByParamsAsync binds the filter parameters with the
 * object id. It runs the query with the same split-on-total mapping as the other repositories.
 */
using Mimerex.Context.DB;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Repositories.Common;
using Dapper;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Repositories.AM
{
    public class ObjectSoftwareRepository : BaseRepository, IObjectSoftwareRepository
    {
        public ObjectSoftwareRepository(IDbContext dbContext) : base(dbContext)
        { }

        public async Task<IEnumerable<QueryResult<InstalledSoftware>>> GetByParamsAsync(int objectId, IQueryParams prms)
        {
            var query = BuildQuery(prms);
            
            var args = prms.SqlFilter?.Params ?? new Dictionary<string, object>();
            // The indexer overwrites an existing objectId entry instead of throwing.
            args["objectId"] = objectId;

            using (var scope = dbContext.GetScope())
            {
                var softwares = await scope.Connection.QueryAsync<InstalledSoftware, int?, QueryResult<InstalledSoftware>>(query,
                    MapResults, args, scope.Transaction, true, QueryResult<InstalledSoftware>.TotalColumn);

                return softwares;
            }
        }

        private static string BuildQuery(IQueryParams prms)
        {
            // Only installations with no uninstall date on active nodes of a computer class are
            // listed. Vendor, type, license and installer come from left joins and may be NULL.
            // licenseAssigned is 1 only when a license history row is linked. The filter and ORDER
            // BY run against the aliased columns of AllRows.
            return $@"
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
}
