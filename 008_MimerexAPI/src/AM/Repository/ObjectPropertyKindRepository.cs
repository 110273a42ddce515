/*
 * Reads and writes kind definitions in tblKind, plus a related setting, default rights and values,
 * through Dapper. Each method opens its own scope from the injected database context and passes
 * that scope's transaction to its query, so the work joins whatever transaction the scope carries.
 * Lookups go by code, id, data type, name, column name or use in the User class name template.
 * Create returns the new identity, and separate calls add a NodeCust column and default read and
 * modify rights for a kind id. Every method except GetValueByKindValueBehaviorId logs its
 * arguments at trace level first.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.API.AM.Repository
{
    internal class ObjectPropertyKindRepository : RepositoryBase, IObjectPropertyKindRepository
    {
        public ObjectPropertyKindRepository(IDbContext dbContext) : base(dbContext) { }

        public tblKind GetByCode(tblKind.KindCode code)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            // Dapper sends the enum as its underlying integer; null comes back when no kind has
            // that code.
            return scope.Connection.QueryFirstOrDefault<tblKind>("select * from tblKind where intKindCode = @code", new { code }, scope.Transaction);
        }

        public tblKind? GetByKindId(int kindId)
        {
            Log.Trace("{KindId}", kindId);
            using var scope = dbContext.GetScope();
            return Get<tblKind>(kindId);
        }

        public async Task<tblKind?> GetByKindIdAsync(int kindId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{KindId}", kindId);
            using var scope = dbContext.GetScope();
            // Awaiting inside the using keeps the scope open until the query completes, and
            // Buffered reads the row fully before the scope is disposed.
            return await scope.Connection.QueryFirstOrDefaultAsync<tblKind?>(
                new CommandDefinition("select * from tblKind where intKindId =  @kindId",
                new { kindId },
                scope.Transaction,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken));
        }

        public IEnumerable<tblKind> GetByDataType(KindDataType.KindDataTypeIdEnum kindDataType)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            // Dapper's Query buffers by default, so the rows are loaded before the scope is
            // disposed on return; the enum is cast to match the integer KindDataTypeId column.
            return scope.Connection.Query<tblKind>("SELECT * FROM tblKind WHERE KindDataTypeId = @type", new { type = (int)kindDataType }, scope.Transaction);
        }

        public IEnumerable<tblKind> GetByName(string name)
        {
            Log.Trace("{Name}", name);
            using var scope = dbContext.GetScope();
            // Only the column side is lowercased and name is sent as given, so mixed-case input
            // can miss under a case-sensitive collation; several kinds may share a name, hence a
            // sequence.
            return scope.Connection.Query<tblKind>("SELECT * FROM tblKind WHERE lower(txtName) = @name", new { name }, scope.Transaction);
        }

        public IEnumerable<tblKind> GetUserNameProperties()
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            // Keeps kinds linked through ClassKind to the User class whose default template node
            // is a live template and whose ObjectNameTemplate mentions the kind's column, e.g.
            // ColumnName FirstName matches a template containing $NodeCust.FirstName$; the class
            // id is inlined as an integer.
            return scope.Connection.Query<tblKind>($@"
                    select
	                    k.*
                    from tblKind k
	                    join ClassKind ck on ck.KindId = k.intKindId
	                    join tblClass cl on ck.ClassId = cl.intClassId
	                    join tblNode n on cl.DefaultObjectTemplateNodeId = n.intNodeId
                    where n.IsRemoved = 0 and n.IsTemplate = 1 and cl.intClassId = {(int)tblClass.ClassInWeb.User} 
                        and cl.ObjectNameTemplate like N'%$NodeCust.' + k.ColumnName + '$%'", null, scope.Transaction);
        }

        public int GetKindIdSettingByName(string name)
        {
            Log.Trace("{Name}", name);
            using var scope = dbContext.GetScope();
            // Yields 0 when no setting has the key, because QueryFirstOrDefault<int> falls back to
            // default(int); TOP 1 picks a single row if the key repeats.
            return scope.Connection.QueryFirstOrDefault<int>("SELECT TOP 1 intValue FROM tblSetting WHERE txtKey=@name", new { name }, scope.Transaction);
        }

        public tblKind? GetByColumnName(string columnName)
        {
            Log.Trace("{ColumnName}", columnName);
            using var scope = dbContext.GetScope();

            // Same lowercasing rule as GetByName; FirstOrDefault returns null when no column
            // matches.
            return scope.Connection.Query<tblKind>("select * from tblKind where lower(ColumnName) = @columnName",
                new { columnName },
                scope.Transaction).FirstOrDefault();
        }

        public int Create(tblKind model)
        {
            Log.Trace("{TxtName}", model.txtName);
            using var scope = dbContext.GetScope();
            // Dapper.Contrib returns the generated identity as a long, narrowed here to int.
            return (int)scope.Connection.Insert(model, scope.Transaction);
        }

        public void CreateSparseColumnNodeCust(int kindId)
        {
            Log.Trace("{KindId}", kindId);
            using var scope = dbContext.GetScope();
            scope.Connection.Execute("spAddNodeCustColumn", new { kindId }, scope.Transaction, commandType: CommandType.StoredProcedure);
        }

        public void InsertDefaultValuesForNewKind(int kindId)
        {
            Log.Trace("{KindId}", kindId);
            using var scope = dbContext.GetScope();
            // Two inserts in one command give the readers role read-only rights (CanModify NULL)
            // and the managers role read and modify rights, both with ClassId NULL; each role id
            // is looked up in tRole by its behavior id.
            scope.Connection.Execute("insert into KindRight(KindId,RoleId,ClassId,CanRead,CanModify) values (@kindId, (select iRoleId from tRole where RoleBehaviorId = @readers), NULL, 1, NULL); " +
                                           "insert into KindRight(KindId,RoleId,ClassId,CanRead,CanModify) values (@kindId, (select iRoleId from tRole where RoleBehaviorId = @managers), NULL, 1, 1)",
                new { kindId = kindId, readers = RoleBehavior.EnumId.VisualBasic_Readers, managers = RoleBehavior.EnumId.VisualBasic_Managers }, scope.Transaction);
        }

        public string? GetValueByKindValueBehaviorId(int kindId, int kindValueBehaviorId)
        {
            using var scope = dbContext.GetScope();
            // Returns null when the kind has no value with that behavior id.
            return scope.Connection.QueryFirstOrDefault<string>(@"
            select top 1 kv.txtValue  
            from tblKindValue kv 
            where kv.lintKindId = @kindId and kv.KindValueBehaviorId = @kindValueBehaviorId",
                new { kindId = kindId, kindValueBehaviorId = kindValueBehaviorId }, scope.Transaction);
        }
    }
}
