/*
 * Maps dbo.tColumnValue, the values of a column arranged as a tree through ParentValue and ordered
 * by the double nOrder, and keeps that tree consistent after changes. Delete removes a value with
 * its whole subtree. It then calls UpdateOrder to renumber the column's remaining values
 * depth-first, and UpdateColumnValuePath to run spUpdateColumnValuePath for the column. Each
 * static method opens its own ConnectionScope and passes that scope's transaction to Dapper.
 */
using Mimerex.API.Utils;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Data;
using System.Linq;
using Mimerex.WebApp.Infrastructure.Data;
namespace Mimerex.WebApp.Models.Database
{
    [Table("dbo.tColumnValue")]
    public class tColumnValue
    {
        
		public virtual string ColumnValueShort { get; set; } 
        
		[Key]
		public virtual int iColumnValueId { get; set; } 
        
		public virtual int liColumnId { get; set; } 
        
		public virtual int? liHdSectionId { get; set; } 
        
		public virtual string mColumnValue { get; set; } 
        
		public virtual double nOrder { get; set; } 
        
		public virtual int? ParentValue { get; set; } 
        
		public virtual string sExtra1 { get; set; } 
        
        /// <summary>
        /// Filled in memory only; [Ignore] keeps Dapper.Contrib's insert and update from treating
        /// these as table columns.
        /// </summary>
        [Ignore]
        public string LocalizedColumnValue { get; set; }
        [Ignore]
        public string LocalizedColumnValueShort { get; set; }

        /// <summary>
        /// Removes a value and every descendant, then renumbers the column and refreshes its paths.
        /// columnId is used only for the two follow-up calls, not to filter the delete.
        /// </summary>
        public static void Delete(int columnId, int columnValueId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Recursive CTE: the anchor picks the value itself, and the recursive part adds
                // each row whose ParentValue is an id already collected. Deleting 5 with child 8
                // and grandchild 9 therefore removes all three rows, while an unknown id deletes
                // nothing.
                scope.Connection.Execute(@";WITH ValuesToDelete(id) AS 
                                            (
	                                            SELECT iColumnValueId
	                                            FROM tColumnValue
	                                            WHERE iColumnValueId = @columnValueId

	                                            UNION ALL

	                                            SELECT c.iColumnValueId
	                                            FROM tColumnValue AS c 
	                                            INNER JOIN ValuesToDelete AS p ON p.id = c.ParentValue
                                            )
                                            DELETE FROM tColumnValue 
                                            WHERE iColumnValueId IN (SELECT id FROM ValuesToDelete)", new { columnValueId }, scope.Transaction);

                // Renumbering of the remaining rows runs before the path procedure, and both
                // helpers call ConnectionScope.Get() while this scope is still open.
                UpdateOrder(columnId);
                UpdateColumnValuePath(columnId);
            }
        }
        public static void UpdateColumnValuePath(int id)
        {
            using var scope = ConnectionScope.Get();
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@ColumnId", id, DbType.Int32);
            scope.Connection.Execute("spUpdateColumnValuePath", parameters, scope.Transaction, commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Sorts the column tree depth-first and writes the result back into nOrder as 1..n. Each
        /// level is zero-padded to the longest integer part of nOrder in the column and joined with dots, so
        /// text order matches numeric order. Example: with a width of 2, a child with order 10
        /// under root 3 gets "03.10" and sorts before root 12, "12". Equal keys fall back to
        /// iColumnValueId. Only values reachable from a root are renumbered.
        /// </summary>
        public static void UpdateOrder(int columnId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // @maxLen is taken over all values of the column, so every level shares one pad
                // width. Fractional orders sort between their neighbours and then become integers:
                // orders 1, 2, 2.5, 3 with width 1 give the texts "1", "2", "2.5", "3" and the new
                // orders 1 to 4.
                scope.Connection.Execute(@"
                    DECLARE @maxLen INT = (select MAX(LEN(cast(floor(nOrder) as bigint))) from tColumnValue where liColumnId = @columnId) 
                    ;WITH ColumnValues(ColumnValueId, TextOrder) AS 
                    (
	                    SELECT iColumnValueId, convert(nvarchar(255), replicate('0', @maxLen - LEN(cast(floor(nOrder) as bigint))) + cast(nOrder as nvarchar))
	                    FROM tColumnValue
	                    WHERE ParentValue IS NULL AND liColumnId = @columnId

	                    UNION ALL

	                    SELECT c.iColumnValueId,
		                    convert(nvarchar(255), p.TextOrder + '.' + replicate('0', @maxLen - LEN(cast(floor(c.nOrder) as bigint))) + cast(c.nOrder as nvarchar))
	                    FROM tColumnValue AS c 
	                    INNER JOIN ColumnValues AS p ON p.ColumnValueId = c.ParentValue
                    )
                    update CV set nOrder = CTE.NewOrder
                    from tColumnValue CV
                    join (select ColumnValueId, ROW_NUMBER() OVER(ORDER BY TextOrder, ColumnValueId) NewOrder from ColumnValues) 
                        CTE on CTE.ColumnValueId = CV.iColumnValueId", new { columnId }, scope.Transaction);
            }
        }
	}
}
