/*
 * Answers permission questions about a person and object properties by querying role-based rights
 * in the database. A right counts when any role held by the person has a KindRight row for the
 * property kind whose ClassId is either null or the object's class. The read and modify checks on
 * an object return true when their query yields a node row and false when it yields nothing. The
 * definition check asks only whether any such role may modify the kind at all.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.AM.Repository
{
    internal class ObjectPropertyRightRepository : RepositoryBase, IObjectPropertyRightRepository
    {
        public ObjectPropertyRightRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// propertiesTable is spliced into the SQL as a derived table and must expose NodeId,
        /// PropName and TextValue columns. Modification is refused when the property on this node
        /// is inherited, or when a ScannerPropertyLockout row for the node's class locks this kind
        /// and the locking kind's column has a non-empty text value on the node. The grouped
        /// subquery collapses duplicate rights from several roles. If one role grants CanModify 0
        /// and another grants 1, two rows remain and the one with 1 passes the filter, so the
        /// result is true.
        /// </summary>
        public bool CanModify(int objectId, int propertyKindId, int personId, string propertiesTable)
        {
            Log.Trace("{ObjectId} {PropertyKindId} {PersonId} {PropertiesTable}", objectId, propertyKindId, personId, propertiesTable);
            using (var scope = dbContext.GetScope())
            {
                // The query selects a node id, and Dapper turns a returned id into true; with no
                // matching row the default false is returned.
                return scope.Connection.QueryFirstOrDefault<bool>($@"
                    SELECT n.intNodeId
                    FROM tblNode AS n
                    JOIN vNodeProperty AS NP ON NP.NodeId = n.intNodeId and KindId=@propertyKindId
                    join (
	                    select
		                    kr.KindId,
		                    kr.ClassId,
		                    CanModify
	                    from KindRight kr 
		                    join tRolePerson rp on rp.liRolePersonRoleId=kr.RoleId and rp.liRolePersonPersonId=@personId
	                    group by kr.KindId,kr.ClassId, CanModify
                    ) kr on kr.KindId=NP.KindId and (kr.ClassId is null or kr.ClassId=n.lintClassId)
                    left join (
                        select
                            spl.ClassId,
                            spl.LockedKindId,
                            p.NodeId
                        from ScannerPropertyLockout spl
				            join tblKind splk on splk.intKindId = spl.LockingKindId
                            join ({propertiesTable}
				            ) p on p.PropName=splk.ColumnName and isnull(p.TextValue,'')!=''
                    ) sl on sl.ClassId=n.lintClassId and sl.LockedKindId=@propertyKindId and sl.NodeId=n.intNodeId
                    WHERE (sl.ClassId is null AND NP.InheritedFromNodeId IS NULL) 
	                    AND n.intNodeId=@objectId AND kr.CanModify = 1", new { objectId, personId, propertyKindId }, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Class restrictions are ignored here, so a KindRight limited to one class still allows
        /// the change. The CASE always yields exactly one row, which QuerySingle requires.
        /// </summary>
        public bool CanModifyPropertyDefinition(int kindId, int personId)
        {
            Log.Trace("{KindId} {PersonId}", kindId, personId);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingle<bool>(@"
                SELECT CASE WHEN EXISTS (
                    SELECT 1
                    FROM KindRight kr
                    JOIN tRolePerson rp
                      ON rp.liRolePersonRoleId = kr.RoleId
                     AND rp.liRolePersonPersonId = @personId
                    WHERE kr.KindId = @kindId
                      AND kr.CanModify = 1
                ) THEN CAST(1 AS bit) ELSE CAST(0 AS bit) END;", new { kindId, personId }, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Mirrors CanModify on CanRead but skips both the inheritance test and the lockout join,
        /// so inherited or locked properties stay readable.
        /// </summary>
        public bool CanRead(int objectId, int propertyKindId, int personId)
        {
            Log.Trace("{ObjectId} {PropertyKindId} {PersonId}", objectId, propertyKindId, personId);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<bool>(@"
                        SELECT n.intNodeId
                        FROM tblNode AS n
                        JOIN vNodeProperty AS NP ON NP.NodeId = n.intNodeId and KindId=@propertyKindId
                        join (
	                        select
		                        kr.KindId,
		                        kr.ClassId,
		                        CanRead
	                        from KindRight kr 
		                        join tRolePerson rp on rp.liRolePersonRoleId=kr.RoleId and rp.liRolePersonPersonId=@personId
	                        group by kr.KindId,kr.ClassId, CanRead
                        ) kr on kr.KindId=NP.KindId and (kr.ClassId is null or kr.ClassId=n.lintClassId)
                        WHERE n.intNodeId=@objectId AND kr.CanRead = 1", new { objectId, personId, propertyKindId }, transaction: scope.Transaction);
            }
        }
    }
}
