/*
 * Stores per-node access rights in tblUserNodeRight and answers whether a person may read a node,
 * delete everything under it, or holds a named right column on it. Inserts and updates go through
 * Dapper.Contrib on the model, and removing a role's rights first copies each row into
 * NodeRightLog in the same batch. The check methods each run one SQL query that returns a scalar
 * and turn it into a bool. The sync and async read checks share one command builder, so both run
 * identical SQL. Each method opens its own scope from the injected context and runs on that
 * scope's connection and transaction.
 */
using System.Data;
using System.Text.RegularExpressions;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Threading.Tasks;
using System.Threading;

namespace Mimerex.API.AM.Repository
{
    internal class ObjectRightRepository : RepositoryBase, IObjectRightRepository
    {
        public ObjectRightRepository(IDbContext dbContext) : base(dbContext)
        {

        }

        public void Add(tblUserNodeRight model)
        {
            Log.Trace("");

            using var scope = dbContext.GetScope();

            scope.Connection.Insert(model, scope.Transaction);
        }

        /// <summary>
        /// Removes the single right row with this primary key; an unknown id affects no rows and
        /// raises no error.
        /// </summary>
        public void Delete(int rightId)
        {
            Log.Trace("{RightId}", rightId);

            using var scope = dbContext.GetScope();

            const string sql = @"DELETE FROM tblUserNodeRight WHERE intUserNodeRightId = @rightId;";

            scope.Connection.Execute(sql, new { rightId }, scope.Transaction);
        }

        /// <summary>
        /// These parameter names are spliced into the interpolated constant below, so they must
        /// stay equal to the anonymous object's property names roleId and personId.
        /// </summary>
        private const string roleIdParam = "@roleId";
        private const string personIdParam = "@personId";
        /// <summary>
        /// Removes every right granted to a role, first writing each one to NodeRightLog with its
        /// old read, write, move, create and delete flags, and with personId's name recorded as
        /// ModifiedBy. Both statements go in one batch, and the INSERT has to come first because it
        /// reads the rows the DELETE then removes. The left joins keep a right logged even when its
        /// person, role, node or class row is missing; that name is then stored as null.
        /// </summary>
        public void DeleteByRoleId(int roleId, int personId)
        {
            Log.Trace("{RoleId} {PersonId}", roleId, personId);

            using var scope = dbContext.GetScope();

            const string sql = $@"INSERT INTO NodeRightLog([TimeStamp], ModifiedBy, [User], [Group], [Object], [Recursive], Class, ReadOld, WriteOld, MoveOld, CreateOld, DeleteOld) 
                        SELECT GETUTCDATE(), CUR.sPerson, P.sPerson, R.sRole, N.txtName, UNR.bolRecursive, C.txtClass, UNR.bolRead, UNR.bolWrite, UNR.bolMove, UNR.CreateObj, UNR.bolDelete 
                        FROM tblUserNodeRight UNR 
                        LEFT JOIN tPerson CUR ON CUR.iPersonId = {personIdParam}
                        LEFT JOIN tPerson P ON P.iPersonId = UNR.liPersonId
                        LEFT JOIN tRole R ON R.iRoleId = UNR.liRoleId 
                        LEFT JOIN tblNode N ON N.intNodeId = UNR.lintNodeId 
                        LEFT JOIN vClass C ON C.intClassId = UNR.lintClassId
                        WHERE liRoleId = {roleIdParam};

                        DELETE FROM tblUserNodeRight WHERE liRoleId = {roleIdParam};";

            scope.Connection.Execute(sql, new { roleId, personId }, scope.Transaction);
        }

        /// <summary>
        /// Returns null when no row has that id; Dapper's QuerySingleOrDefault throws if more than
        /// one row matches.
        /// </summary>
        public tblUserNodeRight GetById(int id)
        {
            Log.Trace("{Id}", id);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingleOrDefault<tblUserNodeRight>("select * from tblUserNodeRight where intUserNodeRightId = @id", new { id }, scope.Transaction);
            }
        }

        public void Update(tblUserNodeRight model)
        {
            Log.Trace("");

            using var scope = dbContext.GetScope();

            scope.Connection.Update(model, scope.Transaction);
        }

        /// <summary>
        /// Reads the named right column from vPersonNodeRight for one person and node, and reports
        /// true only when the lowest non-null value found is 1.
        /// </summary>
        public bool HasUserObjectRight(int personId, int objectId, string rightColumn)
        {
            Log.Trace("{PersonId} {ObjectId} {RightColumn}", personId, objectId, rightColumn);

            // The column name is spliced into the SQL text, so it must be a plain identifier made
            // of letters, digits and underscores that does not start with a digit. Null or
            // anything else returns false without running a query.
            if (rightColumn == null || !Regex.IsMatch(rightColumn, @"^[A-Za-z_][A-Za-z0-9_]*$"))
                return false;

            // Ascending order puts the smallest value first, so rows holding 0 and 1 yield 0 and
            // deny, while rows holding only 1 grant.
            var sql = $@"
                select {rightColumn} from vPersonNodeRight where liPersonId=@personId and liNodeId=@objectId and {rightColumn} is not null order by {rightColumn}";

            using var scope = dbContext.GetScope();

            // When no row matches, QueryFirstOrDefault<int> returns its default 0, so the nullable
            // local never holds null and the check denies.
            int? hasRight = scope.Connection.QueryFirstOrDefault<int>(sql, new { personId, objectId }, scope.Transaction);

            return hasRight == 1;
        }

        /// <summary>
        /// Returns true unless some node listed under objectId in tblNodeParent has no row for
        /// personId in vPersonNodeRight_Delete; a node with nothing under it also returns true.
        /// </summary>
        public bool HasRightToDeleteAllChildObjects(int personId, int objectId)
        {
            Log.Trace("{PersonId} {ObjectId}", personId, objectId);

            // The left join followed by the rd.liNodeId null test finds nodes that lack a
            // delete-right row, and top 1 stops at the first one.
            const string sql =
@"select top 1 1
from tblNodeParent np
    left join vPersonNodeRight_Delete rd on rd.liNodeId=np.lintNodeId and rd.liPersonId=@personId
where np.lintParentNodeId=@objectId
    and rd.liNodeId is null";

            using var scope = dbContext.GetScope();

            // No row reads as 0, giving true; a node found without the right reads as 1, giving
            // false.
            int rights = scope.Connection.QuerySingleOrDefault<int>(sql, new { personId, objectId }, scope.Transaction);

            return !(rights == 1);
        }

        /// <summary>
        /// Reads the node-rights switch from tblSystemSetting; only the first row returned is used,
        /// and an empty table yields false.
        /// </summary>
        public bool UsingNodeRights()
        {
            Log.Trace("");

            const string sql = "SELECT bolNode_Rights FROM tblSystemSetting";

            using var scope = dbContext.GetScope();

            return scope.Connection.QueryFirstOrDefault<bool>(sql, new { }, scope.Transaction);
        }

        /// <summary>
        /// Returns true when the shared SQL selects 1 from any of its three checks, and false when
        /// it falls through to the final 0.
        /// </summary>
        public bool CanNodePersonRead(int personNodeId, int personId, int nodeId)
        {
            Log.Trace("{PersonNodeId} {PersonId} {NodeId}", personNodeId, personId, nodeId);

            
            using var scope = dbContext.GetScope();
            // The scope's transaction travels inside the CommandDefinition, so no separate
            // transaction argument is passed to Dapper.
            var canRead = scope.Connection.QueryFirstOrDefault<int>(CanNodePersonReadCommand(personNodeId, personId, nodeId, scope.Transaction));

            return canRead != 0;
        }

        /// <summary>
        /// Runs the same check as CanNodePersonRead and passes the cancellation token into the
        /// command; the scope is disposed only after the awaited query completes.
        /// </summary>
        public async Task<bool> CanNodePersonReadAsync(int personNodeId, int personId, int nodeId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{PersonNodeId} {PersonId} {NodeId}", personNodeId, personId, nodeId);

            using var scope = dbContext.GetScope();
            var canRead = await scope.Connection.QueryFirstOrDefaultAsync<int>(CanNodePersonReadCommand(personNodeId, personId, nodeId, scope.Transaction, cancellationToken));

            return canRead != 0;
        }

        private CommandDefinition CanNodePersonReadCommand(int personNodeId, int personId, int nodeId, IDbTransaction transaction, CancellationToken cancellationToken = default)
        {
            const string sql = @"
    --majetek je sveren prihlasenemu uzivateli (jeho podrazene objekty), a nezodpovida za nej nekdo jiny NEBO za nej zodpovida prihlaseny uzivatel
	if exists (
		select TOP 1 1 
		FROM tblNodeParent NP
			WHERE NP.lintNodeId = @nodeId 
				AND ((NP.lintParentNodeId = @userNodeId AND NP.lintNodeId NOT IN (SELECT NodeId FROM NodeCust WHERE PersonResponsibleForAsset IS NOT NULL AND PersonResponsibleForAsset <> @nodeId))
				OR NP.lintNodeId IN (SELECT NodeId FROM NodeCust WHERE PersonResponsibleForAsset = @userNodeId))
		)
		select 1 IsUserResponsibleForAsset

	--za majetek zodopovida uzivatel, jehoz nadrizeny je prihlaseny uzivatel na WA
    else if exists (
			select TOP 1 1
			from NodeCust nc
                join tblKind k on k.intKindCode=145
                join vNodeProperty np on np.NodeId=nc.NodeId and np.KindId=k.intKindId
                join vAssetUserPerson aup on aup.NodeId=nc.PersonResponsibleForAsset
                join PersonManager pm on pm.EmployeePersonId = aup.PersonId and pm.ManagerPersonId = @personId       
			where nc.NodeId=@nodeId  
		)
		select 1 IsUserManagerOfUserResponsibleForAsset
	
    --svereny majetek (podrazene objekty) uzivatele, jehoz je prihlaseny uzivatel nadrizeny
	else if exists (
		select TOP 1 1 
		from tblNodeParent NP
			join vAssetUserPerson AU on NP.lintParentNodeId = AU.NodeId
			join PersonManager PM on AU.PersonId = PM.EmployeePersonId and PM.ManagerPersonId = @personId
		where NP.lintNodeId = @nodeId
		)
		select 1 IsUserManagerOfUsersAsset
	else
		select 0 NoRightToRead";

            // Buffered makes Dapper read the whole result before the call returns.
            return new CommandDefinition(sql, new { nodeId, userNodeId = personNodeId, personId }, 
                transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken);
        }
    }
}
