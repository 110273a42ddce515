using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Dapper;
using Mimerex.API.Common.Repository.Interfaces;

namespace Mimerex.API.Common.Repository
{
    internal class QueryViewUpdaterRepository : RepositoryBase, IQueryViewUpdaterRepository
    {
        public QueryViewUpdaterRepository(IDbContext dbContext)
            : base(dbContext)
        {
        }   
        
        public IEnumerable<KindStruct> GetPropertyKinds(string preferredProps, int top = 100)
        {
            Log.Trace("{PreferredProps} {Top}", preferredProps, top);

            // Ranks property kinds for view columns. Kinds in preferredProps score 1000000 minus
            // their id, so they always sort above kinds ranked by node count. For example,
            // preferred kind 5 scores 999995. The FULL OUTER JOIN keeps preferred kinds even when
            // no node uses them, and ISNULL then takes the id from PP. A kind is a column only when its
            // value has a NodeCust column (ColumnName), which both readers select as nc.[ColumnName].
            var sql = $@"
SELECT P.*, K.txtName as txtKind, K.KindDataTypeId, KCsy.LocalizedName AS KindNameCsy, KDeu.LocalizedName AS KindNameDeu, 
    KEnu.LocalizedName AS KindNameEnu, K.ColumnName AS KindColumnName
FROM (
	SELECT TOP {top}
		CASE WHEN PP.intKindId IS NULL THEN COUNT(1) ELSE 1000000 - PP.intKindId END AS propertyKindCount,
		ISNULL(CK.KindId, PP.intKindId) AS lintKindId
	FROM tblNode N
	JOIN ClassKind CK ON CK.ClassId = N.lintClassId
	FULL OUTER JOIN
	(
		SELECT K.intKindId
		FROM tblKind AS K
		INNER JOIN dbo.ftCommaListToTableIds(@preferredProps) AS I ON I.id = K.intKindId
	) AS PP ON PP.intKindId = CK.KindId
	GROUP BY CK.KindId, PP.intKindId
	ORDER BY propertyKindCount DESC, CK.KindId
) P
JOIN tblKind K ON P.lintKindId = K.intKindId AND K.ColumnName IS NOT NULL
JOIN vKindLoc AS KCsy ON KCsy.intKindId=P.lintKindId and KCsy.KindLocaleId = 1029
JOIN vKindLoc AS KDeu ON KDeu.intKindId=P.lintKindId and KDeu.KindLocaleId = 1031
JOIN vKindLoc AS KEnu ON KEnu.intKindId=P.lintKindId and KEnu.KindLocaleId = 1033
ORDER BY propertyKindCount DESC, K.txtName
";

            // The row is dropped unless the kind has a vKindLoc entry for all three locale ids,
            // because these are inner joins.
            using (var c = dbContext.GetScope())
            {
                return c.Connection.Query<KindStruct>(sql, new { preferredProps }, transaction: c.Transaction);
            }
        }
        
        
        /// <summary>
        /// Runs the given text as-is inside the current scope's transaction.
        /// </summary>
        public void ExecuteSqlStatement(string sqlStatement)
        {
            Log.Trace("{SqlStatement}", sqlStatement);
            using (var c = dbContext.GetScope())
            {
                c.Connection.Execute(sqlStatement, transaction: c.Transaction);
            }
        }
        
        /// <summary>
        /// Only views in the Query schema are looked up. The result is null when no such object
        /// exists.
        /// </summary>
        public string GetCurrentQueryDefinition(string viewName)
        {
            Log.Trace("{ViewName}", viewName);
            var sql = @"SELECT OBJECT_DEFINITION 
                (OBJECT_ID(N'Query.' + @viewName))
                as [View Definition]";

             using (var c = dbContext.GetScope())
             {
                 return c.Connection.Query<string>(sql, new { viewName }, transaction: c.Transaction).FirstOrDefault();
             } 
        }
       
        /// <summary>
        /// Asks SQL Server for the column names the query would return, without running it.
        /// </summary>
        public IEnumerable<string> GetExistingColumnNames(string query)
        {
            using (var c = dbContext.GetScope())
            {
                return c.Connection.Query<string>("SELECT [name] FROM sys.dm_exec_describe_first_result_set(@sql, NULL, NULL)",
                    new { sql = query }, transaction: c.Transaction);
            }
        }
    }
}
