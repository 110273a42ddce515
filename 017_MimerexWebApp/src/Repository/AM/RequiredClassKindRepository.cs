/*
 * Reads and writes the links in RequiredClassKind that mark which classes must have values for a
 * kind, and reads the kind's required-value setting and the classes it applies to. Recalculation
 * of the checks runs in two stored procedures. Each method opens its own ConnectionScope and
 * passes the scope's connection and transaction to Dapper, so several calls can run inside
 * whatever transaction that scope carries.
 */
namespace Mimerex.WebApp.Repository.AM
{
    using Mimerex.WebApp.Infrastructure.Data;
    using Mimerex.WebApp.Models.Admin.PropertyDefinitions;
    using Mimerex.WebApp.Repository.AM.Interfaces;

    using Dapper;

    using System.Collections.Generic;

    public class RequiredClassKindRepository : IRequiredClassKindRepository
    {
        /// <summary>
        /// Removes every required-class link of the kind; a kind with no links is left unchanged.
        /// </summary>
        public void DeleteMandatoryClasses(int kindId)
        {
            using var scope = ConnectionScope.Get();
            var query = $@"delete RequiredClassKind where KindId = @kindId";

            scope.Connection.Execute(query, new { kindId }, scope.Transaction);
        }

        /// <summary>
        /// Makes the kind's links match classIds: existing pairs stay, missing pairs are added and
        /// links to classes outside the list are removed.
        /// </summary>
        public void UpdateMandatoryClasses(IEnumerable<int> classIds, int kindId)
        {
            using var scope = ConnectionScope.Get();

            // Only ids that exist in tblClass enter the source, so unknown ids are never inserted.
            // Dapper expands the list into separate parameters; an empty list gives an empty
            // source, and every link of this kind is then deleted.
            var query = $@"
                    MERGE RequiredClassKind AS target  
USING (SELECT @kindId, intClassId FROM tblClass WHERE intClassId in @classIds) AS source (intKindId, intClassId)  
ON (target.KindId = source.intKindId and target.ClassId = source.intClassId)  
WHEN NOT MATCHED BY TARGET THEN  
	INSERT (KindId, ClassId)  
	VALUES (source.intKindId, source.intClassId)
WHEN NOT MATCHED BY SOURCE AND target.ClassId not in @classIds AND target.KindId = @kindId THEN
	DELETE;
                    ";

            scope.Connection.Execute(query, new { kindId, classIds }, scope.Transaction);
        }

        public KindValueCheckType GetKindValueCheckSettings(int kindId)
        {
            using var scope = ConnectionScope.Get();
            // The left join gives either one null row or rows that all have a ClassId, so top 1
            // needs no order. Example: RequiredForAllClasses = 0 with two links gives 2, and with
            // no links gives 0.
            string query = $@"select top 1
                	case when k.RequiredForAllClasses = 1 then 1
		                when ck.ClassId is not null then 2
		                else 0 end as [Required]
                    from tblKind k
                    left join RequiredClassKind ck on ck.KindId = k.intKindId
                    where k.intKindId = @kindId";

            // An unknown kindId returns no row, and the result is then the type's default.
            var result = scope.Connection.QueryFirstOrDefault<KindValueCheckType>(query, new { kindId }, scope.Transaction);

            return result;
        }

        public IEnumerable<ObjectKindListItem> GetKindValueCheckRequiredObjects(int kindId)
        {
            using var scope = ConnectionScope.Get();
            // Collects the classes of child nodes under top-level nodes of class 3 that belong to
            // the kind. Distinct collapses nodes that share a class, and the outer filter keeps
            // only classes that have a link or whose kind is required for all classes.
            var query = $@"select * from (
	select distinct
		dc.lintClassId id,
		dc.txtText Name,
		o.lintIconId IconId,
		cast(case when rck.ClassId is null and k.RequiredForAllClasses = 0 then 0 else 1 end as bit) as [Required]
	from tblNode p
	join tblNodeParent np on np.lintParentNodeId = p.intNodeId
	join tblNode o on o.intNodeId = np.lintNodeId
	join tblDict dc on dc.lintClassId = o.lintClassId
	join ClassKind ck on ck.ClassId = o.lintClassId
	join tblKind k on k.intKindId = ck.KindId
	left join RequiredClassKind rck on rck.ClassId = o.lintClassId and rck.KindId = ck.KindId
	WHERE p.lintParentId is null and p.lintClassId = 3 and ck.KindId = @kindId
	) result  where result.Required = 1";

            return scope.Connection.Query<ObjectKindListItem>(query, new { kindId }, scope.Transaction);
        }

        public void RecalcRequiredPropertyValueCheck(string nodeIds, bool recalculateAll)
        {
            using var scope = ConnectionScope.Get();
            // nodeIds goes to the procedure as a single string and is not split here.
            var query = @"exec spRequiredPropertyValuesCheck @nodeIds, @recalculateAll";

            scope.Connection.Execute(query, new { nodeIds, recalculateAll }, scope.Transaction);
        }

        public void RecalcRequiredPropertyValueCheck_TemplateProp(int kindId)
        {
            using var scope = ConnectionScope.Get();
            var query = @"spRequiredPropertyValuesCheck_TemplateProp";
            DynamicParameters parms = new DynamicParameters();
            parms.Add("@kindId", kindId);

            // Runs as a stored procedure call with no command timeout set.
            scope.Connection.Execute(query, parms, scope.Transaction, null, System.Data.CommandType.StoredProcedure);
        }
    }
}
