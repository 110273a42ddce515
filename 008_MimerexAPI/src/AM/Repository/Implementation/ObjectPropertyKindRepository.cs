/*
 * Reads and writes property kinds (tblKind rows) and the settings, rights and values tied to them,
 * using Dapper. Each method opens a scope from the shared database context and disposes it on
 * exit. Apart from GetByKindId, each method runs its SQL on that scope's connection and within its
 * transaction. Creating a kind takes several calls: Create returns the new id, which
 * CreateSparseColumnNodeCust and InsertDefaultValuesForNewKind then take.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AM.Repository.Implementation
{
    internal class ObjectPropertyKindRepository : RepositoryBase, IObjectPropertyKindRepository
    {
        public ObjectPropertyKindRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Matches on the stored kind code. It returns null when no row has that code, and the
        /// first row read when several do.
        /// </summary>
        public tblKind GetByCode(tblKind.KindCode code)
        {
            Log.Trace("");
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<tblKind>("select * from tblKind where intKindCode = @code", new { code }, scope.Transaction);
            }
        }

        /// <summary>
        /// Hands the key lookup to the inherited Get. The scope stays open around that call but is
        /// not passed to it.
        /// </summary>
        public tblKind GetByKindId(int kindId)
        {
            Log.Trace("{KindId}", kindId);
            using (dbContext.GetScope())
            {
                return Get<tblKind>(kindId);
            }
        }

        /// <summary>
        /// Async version of GetByKindId, written as an explicit CommandDefinition so that
        /// cancellationToken reaches the command. The await sits inside the using block, so the
        /// scope is disposed only after the query completes; an unknown id yields null.
        /// </summary>
        public async Task<tblKind> GetByKindIdAsync(int kindId, CancellationToken cancellationToken = default(CancellationToken))
        {
            Log.Trace("{KindId}", kindId);
            using (var scope = dbContext.GetScope())
            { 
                var parameters = new { kindId = kindId };
                return await scope.Connection.QueryFirstOrDefaultAsync<tblKind>(new CommandDefinition("select * from tblKind where intKindId =  @kindId", parameters, scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// The enum is cast to its int value to match the KindDataTypeId column. Dapper's Query
        /// buffers by default, so all rows are read before the scope is disposed.
        /// </summary>
        public IEnumerable<tblKind> GetByDataType(KindDataType.KindDataTypeIdEnum kindDataType)
        {
            Log.Trace("");
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<tblKind>("SELECT * FROM tblKind WHERE KindDataTypeId = @type", new { type = (int)kindDataType }, scope.Transaction);                             
            }
        }

        /// <summary>
        /// Compares against the lowercased stored name but passes name unchanged, so only a
        /// lowercase argument can match. Several kinds may share a name, hence the sequence.
        /// </summary>
        public IEnumerable<tblKind> GetByName(string name)
        {
            Log.Trace("{Name}", name);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<tblKind>("SELECT * FROM tblKind WHERE lower(txtName) = @name", new { name = (string)name}, scope.Transaction);
            }
        }

        public IEnumerable<tblKind> GetUserNameProperties()
        {
            Log.Trace("");
            using (var scope = dbContext.GetScope())
            {
                // Selects the kinds linked to the User class through ClassKind. The class's
                // default object template node must be a template, must not be removed, and must
                // sit directly under the node whose class is Node. The kind's ColumnName must also
                // appear as a $NodeCust.<ColumnName>$ token in the class's ObjectNameTemplate; for
                // example, ColumnName Email is returned only if the template contains
                // $NodeCust.Email$. The class ids are interpolated from enum constants, so no
                // caller input enters the SQL text.
                var sql = $@"
                    select
	                    k.*
                    from tblKind k
	                    join ClassKind ck on ck.KindId = k.intKindId
	                    join tblClass cl on ck.ClassId = cl.intClassId
	                    join tblNode n on cl.DefaultObjectTemplateNodeId = n.intNodeId
                    where n.IsRemoved = 0 and n.IsTemplate = 1 and cl.intClassId = {(int)Common.Model.Database.ClassId.ClassIdEnum.User} 
	                    and lintParentId = (select np.intNodeId from tblNode np where np.lintClassId = {(int)Common.Model.Database.ClassId.ClassIdEnum.Node})
                        and cl.ObjectNameTemplate like N'%$NodeCust.' + k.ColumnName + '$%'";

                // The empty anonymous object is passed because the query has no parameters.
                return scope.Connection.Query<tblKind>(sql, new { }, scope.Transaction);
            }
        }

        /// <summary>
        /// Reads intValue from the first setting whose txtKey equals name. When no setting matches,
        /// QueryFirstOrDefault&lt;int&gt; yields 0.
        /// </summary>
        public int GetKindIdSettingByName(string name)
        {
            Log.Trace("{Name}", name);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<int>("SELECT TOP 1 intValue FROM tblSetting WHERE txtKey=@name", new { name = (string)name }, scope.Transaction);
            }
        }

        public tblKind GetByColumnName(string columnName)
        {
            Log.Trace("{ColumnName}", columnName);
            using (var scope = dbContext.GetScope())
            {
                // As in GetByName, only a lowercase columnName can match. FirstOrDefault returns
                // null when no kind has the column.
                return scope.Connection.Query<tblKind>("select * from tblKind where lower(ColumnName) = @columnName", new { columnName }, scope.Transaction).FirstOrDefault();
            }
        }

        public int Create(tblKind model)
        {
            Log.Trace("{TxtName}", model.txtName);
            using (var scope = dbContext.GetScope())
            {
                // Dapper.Contrib's Insert returns the generated key as a long, which is narrowed
                // here to int.
                return (int)scope.Connection.Insert(model, scope.Transaction);
            }
        }

        public void CreateSparseColumnNodeCust(int kindId)
        {
            Log.Trace("{KindId}", kindId);
            using (var scope = dbContext.GetScope())
            {
                // Runs the stored procedure with the kind id as its only parameter, inside the
                // scope's transaction.
                scope.Connection.Execute("spAddNodeCustColumn",
                                          new { kindId },
                                          scope.Transaction,
                                          commandType: CommandType.StoredProcedure);
            }
        }

        public void InsertDefaultValuesForNewKind(int kindId)
        {
            Log.Trace("{KindId}", kindId);
            using (var scope = dbContext.GetScope())
            {
                // Adds two KindRight rows for the kind, both with ClassId NULL. Role behavior 17
                // gets CanRead 1 and CanModify NULL; role behavior 18 gets both set to 1. Each
                // RoleId comes from a subquery on tRole, so it is NULL when no role has that
                // behavior id.
                scope.Connection.Execute(@"insert into KindRight(KindId,RoleId,ClassId,CanRead,CanModify) values (@kindId, (select iRoleId from tRole where RoleBehaviorId = @readers), NULL, 1, NULL); 
                                           insert into KindRight(KindId,RoleId,ClassId,CanRead,CanModify) values (@kindId, (select iRoleId from tRole where RoleBehaviorId = @managers), NULL, 1, 1)", new { kindId = kindId, readers = 17, managers = 18}, scope.Transaction);                
            }
        }

        /// <summary>
        /// Returns txtValue from one tblKindValue row matching the kind and behavior id, or null
        /// when none exists. Unlike the other methods, it writes no trace log.
        /// </summary>
        public string GetValueByKindValueBehaviorId(int kindId, int kindValueBehaviorId)
        {
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<string>(@"
            select top 1 kv.txtValue  
            from tblKindValue kv 
            where kv.lintKindId = @kindId and kv.KindValueBehaviorId = @kindValueBehaviorId", new { kindId = kindId, kindValueBehaviorId = kindValueBehaviorId }, scope.Transaction);
            }
        }

    }
}
