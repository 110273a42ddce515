/*
 * Finds computer nodes by agent device id, BIOS or chassis serial, MAC address or hostname, and
 * reads related classes, folders, app and property settings. Each sync/async pair of identifier
 * lookups gets its SQL from one switch keyed on the method name, so both forms run identical text.
 * The identifier queries share one shape: they keep only nodes of computer classes that own the
 * matched column, then drop nodes whose value for that column is inherited from another node.
 * Every method opens a scope from the injected context, runs on its connection within the scope's
 * transaction, and disposes the scope on return.
 */
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.AM.Repository.Implementation
{
    internal class ComputerRepository : RepositoryBase, IComputerRepository
    {
        public ComputerRepository(IDbContext dbContext) 
            : base(dbContext)
        {
        }
        
        /// <summary>
        /// Callers pass nameof of themselves, so renaming a method keeps it tied to its case. The
        /// sync and async form of each lookup fall through to the same SQL, and a change here
        /// affects both.
        /// </summary>
        private string GetDbSqlQueryByMethodName(string methodName)
        {
            var sql = string.Empty;
            switch(methodName)
            {
                case nameof(GetByMimerexAgentDeviceId):
                case nameof(GetByMimerexAgentDeviceIdAsync):
                    // The left join to NodeColumnInheritance plus "nci.NodeId is null" removes
                    // nodes that inherit MimerexAgentDeviceId from another node, so only locally
                    // held ids match. The comparison ignores case and accents.
                    sql = @"
                    select 
                        n.intNodeId as ObjectId, 
                        n.IsHidden as [Hidden],
                        n.IsDiscarded as Discarded
                    from tblNode n with(nolock)
                        join tblClass c on c.intClassId = n.lintClassId and c.bComputer = 1
	                    join ClassKind ck on ck.ClassId = c.intClassId
	                    join tblKind k on k.intKindId = ck.KindId and k.ColumnName=N'MimerexAgentDeviceId'
                        join NodeCust nc on n.intNodeId = nc.NodeId
	                    left join NodeColumnInheritance nci on nci.NodeId = n.intNodeId and nci.KindId = k.intKindId and nci.InheritedFromNodeId is not null
                    where nci.NodeId is null
                        and nc.MimerexAgentDeviceId = @mimerexAgentDeviceId COLLATE Latin1_General_CI_AI";
                    break;
                case nameof(GetByBiosSerialNumber):
                case nameof(GetByBiosSerialNumberAsync):
                    // The class may own both BiosSerialNumber and SerialNumber, which gives one
                    // row per kind, so distinct collapses a node that matches through both. The
                    // not exists clause returns nothing at all when this serial is listed in
                    // tblWbemObjectProcess as a BIOS SerialNumber. The datalength checks reject
                    // trailing-space matches: '=' treats "ABC" and "ABC " as equal, but their byte
                    // lengths differ.
                    sql = @"
                    select distinct
                        n.intNodeId as ObjectId, 
                        n.IsHidden as [Hidden],
                        n.IsDiscarded as Discarded
                    from tblNode n with(nolock)
                        join tblClass c on c.intClassId = n.lintClassId and c.bComputer = 1
	                    join ClassKind ck on ck.ClassId = c.intClassId
	                    join tblKind k on k.intKindId = ck.KindId and k.ColumnName in (N'BiosSerialNumber',N'SerialNumber')
                        join NodeCust nc on n.intNodeId = nc.NodeId	            
                        left join NodeColumnInheritance nci on nci.NodeId = n.intNodeId and nci.KindId = k.intKindId and nci.InheritedFromNodeId is not null
                    where nci.NodeId is null
                        and not exists (select 1 from tblWbemObjectProcess where txtCLASS = N'BIOS' and txtPropName = N'SerialNumber' and txtPropValue = @biosSerialNumber)
                        and (
                            (k.ColumnName = N'BiosSerialNumber' and nc.BiosSerialNumber = @biosSerialNumber COLLATE Latin1_General_CI_AI and datalength(@biosSerialNumber) = datalength(nc.BiosSerialNumber))
                            or 
                            (k.ColumnName = N'SerialNumber' and nc.SerialNumber = @biosSerialNumber COLLATE Latin1_General_CI_AI and datalength(@biosSerialNumber) = datalength(nc.SerialNumber))       
                        )";
                    break;
                case nameof(GetByMacAddress):
                case nameof(GetByMacAddressAsync):
                    // MacAddresses holds a ';'-separated list, and string_split makes each entry
                    // match on its own. A stored "AA-01;BB-02" matches "bb-02" but not "BB",
                    // because only whole entries are compared, case-insensitively.
                    sql = @"
                    select 
                        n.intNodeId as ObjectId, 
                        n.IsHidden as [Hidden],
                        n.IsDiscarded as Discarded
                    from tblNode n with(nolock)
                        join tblClass c on c.intClassId = n.lintClassId and c.bComputer = 1
	                    join ClassKind ck on ck.ClassId = c.intClassId
	                    join tblKind k on k.intKindId = ck.KindId and k.ColumnName=N'MacAddresses'
                        join NodeCust nc on n.intNodeId = nc.NodeId	            
                        left join NodeColumnInheritance nci on nci.NodeId = n.intNodeId and nci.KindId = k.intKindId and nci.InheritedFromNodeId is not null
                    where nci.NodeId is null
                        and exists 
                        (
                            select 1
                            from string_split(nc.MacAddresses, ';') as mac
                            where mac.value = @macAddress COLLATE Latin1_General_CI_AI
                        )";
                    break;
                case nameof(GetAllComputerTemplates):
                case nameof(GetAllComputerTemplatesAsync):
                    sql = "select * from tblClass where bComputer = 1";
                    break;
            }
            return sql;
        }

        public async Task<IEnumerable<Computer>> GetByMimerexAgentDeviceIdAsync(string mimerexAgentDeviceId, CancellationToken cancellationToken)
        {
            Log.Trace("{MimerexAgentDeviceId}", mimerexAgentDeviceId);

            using var scope = dbContext.GetScope();
            // Dapper's QueryAsync buffers all rows by default, so the sequence is complete before
            // the using scope is disposed.
            return await scope.Connection.QueryAsync<Computer>(new CommandDefinition(
                GetDbSqlQueryByMethodName(nameof(GetByMimerexAgentDeviceIdAsync)),
                new { mimerexAgentDeviceId },
                scope.Transaction,
                cancellationToken: cancellationToken));
        }

        public async Task<IEnumerable<Computer>> GetByBiosSerialNumberAsync(string biosSerialNumber, CancellationToken cancellationToken)
        {
            Log.Trace("{BiosSerialNumber}", biosSerialNumber);

            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryAsync<Computer>(new CommandDefinition(
                GetDbSqlQueryByMethodName(nameof(GetByBiosSerialNumberAsync)),
                new { biosSerialNumber },
                scope.Transaction,
                cancellationToken: cancellationToken));
        }
    
        public async Task<IEnumerable<Computer>> GetByMacAddressAsync(string macAddress, CancellationToken cancellationToken)
        {
            Log.Trace("{MacAddress}", macAddress);

            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryAsync<Computer>(new CommandDefinition(
                GetDbSqlQueryByMethodName(nameof(GetByMacAddressAsync)),
                new { macAddress },
                scope.Transaction,
                cancellationToken: cancellationToken));
        }
    
        public IEnumerable<Computer> GetByMimerexAgentDeviceId(string mimerexAgentDeviceId)
        {
            Log.Trace("{MimerexAgentDeviceId}", mimerexAgentDeviceId);

            using var scope = dbContext.GetScope();
            // Query buffers by default, so the returned list is still readable after the scope is
            // disposed at the end of this method.
            return scope.Connection.Query<Computer>(
                GetDbSqlQueryByMethodName(nameof(GetByMimerexAgentDeviceId)),
                new { mimerexAgentDeviceId },
                scope.Transaction
                );
        }

        public IEnumerable<Computer> GetByBiosSerialNumber(string biosSerialNumber)
        {
            Log.Trace("{BiosSerialNumber}", biosSerialNumber);

            using var scope = dbContext.GetScope();
            return scope.Connection.Query<Computer>(
                GetDbSqlQueryByMethodName(nameof(GetByBiosSerialNumber)),
                new { biosSerialNumber },
                scope.Transaction
                );
        }

        public IEnumerable<Computer> GetByMacAddress(string macAddress)
        {
            Log.Trace("{MacAddress}", macAddress);

            using var scope = dbContext.GetScope();
            return scope.Connection.Query<Computer>(
                GetDbSqlQueryByMethodName(nameof(GetByMacAddress)),
                new { macAddress },
                scope.Transaction
                );
        }

        public async Task<IEnumerable<Computer>> GetByNameAsync(string fqdnHostname, string hostname, CancellationToken cancellationToken)
        {
            Log.Trace("{FqdnHostname} {Hostname}", fqdnHostname, hostname);

            // A node matches when its Hostname equals either the FQDN or the short name. AND binds
            // tighter than OR, so each datalength check applies only to its own alternative. This
            // keeps "pc01 " from matching "pc01".
            var sql = @"
            select 
                n.intNodeId as ObjectId, 
                n.IsHidden as [Hidden],
                n.IsDiscarded as Discarded
            from tblNode n with(nolock)
                join tblClass c on c.intClassId = n.lintClassId and c.bComputer = 1
	            join ClassKind ck on ck.ClassId = c.intClassId
	            join tblKind k on k.intKindId = ck.KindId and k.ColumnName=N'Hostname'
                join NodeCust nc on n.intNodeId = nc.NodeId
	            left join NodeColumnInheritance nci on nci.NodeId = n.intNodeId and nci.KindId = k.intKindId and nci.InheritedFromNodeId is not null and nci.InheritedFromNodeId is not null
            where nci.NodeId is null
		        and (nc.Hostname = @fqdnHostname COLLATE Latin1_General_CI_AI and datalength(nc.Hostname) = datalength(@fqdnHostname) or
		            nc.Hostname = @hostname COLLATE Latin1_General_CI_AI and datalength(@hostname) = datalength(nc.Hostname))";

            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryAsync<Computer>(new CommandDefinition(sql,
                new { fqdnHostname, hostname },
                scope.Transaction,
                cancellationToken: cancellationToken));
        }

        public async Task<Folder> FindOrCreateFolderForNewComputersAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            // The folder's class id is interpolated into the batch as a literal in three places,
            // so all three must agree.
            const int classFolderId = 29;
            // Runs as one batch. It reuses an active node of the folder class if one exists; if
            // several exist, the variable keeps one of their ids. Otherwise it inserts a node
            // named from tblDict with the icon whose uid is 134, captures the new id with
            // SCOPE_IDENTITY, and makes the node its own entry in tblNodeParent. NewlyCreated
            // reports which path ran.
            var sql = $@"
            declare @folderId int, @newlyCreated bit = 0
            select @folderId = intNodeId from tblNode where lintClassId = {classFolderId} and IsActive = 1

            if (@folderId is null)
            begin
                declare @name nvarchar(255)
                select @name = txtText from tblDict where lintClassId = {classFolderId}
                declare @nIconId int
                select @nIconId = intIconId from tblIcon where [uid]=134
    
                insert into tblNode (lintIconId, intState, txtName, lintClassId, txtPath, Created)
                    values (@nIconId, 128, @name, {classFolderId}, '', GETUTCDATE())

                select @folderId = SCOPE_IDENTITY(), @newlyCreated = 1

                insert into tblNodeParent (lintNodeId,lintParentNodeId) VALUES (@folderId, @folderId)
            end
            select @folderId as Id, @newlyCreated as NewlyCreated";

            using var scope = dbContext.GetScope();
            // The batch's last select always yields one row, which maps onto Folder by its Id and
            // NewlyCreated column names.
            return await scope.Connection.QueryFirstOrDefaultAsync<Folder>(
                new CommandDefinition(sql, 
                transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        public async Task<int> GetComputerSetTemplateIdAsync(int computerClassId, CancellationToken cancellationToken)
        {
            Log.Trace("{ComputerClassId}", computerClassId);
            // Follows the class's default template node to its parent. The left join keeps the row
            // but leaves the id null when that parent is not of class 6.
            var sql = $@"
		    select
                s.intNodeId
            from tblClass c
	            join tblNode pc on pc.intNodeId=c.DefaultObjectTemplateNodeId
	            left join tblNode s on s.intNodeId=pc.lintParentId and s.lintClassId=6
            where c.intClassId=@computerClassId";

            using var scope = dbContext.GetScope();
            // A null id, or no row because the class or its template node is missing, comes back
            // as 0 through ExecuteScalarAsync<int>.
            return await scope.Connection.ExecuteScalarAsync<int>(
                new CommandDefinition(sql, 
                new { computerClassId },
                scope.Transaction, cancellationToken: cancellationToken));
        }

        public async Task<IEnumerable<tblClass>> GetAllComputerTemplatesAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryAsync<tblClass>(new CommandDefinition(
                GetDbSqlQueryByMethodName(nameof(GetAllComputerTemplatesAsync)),
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));
        }

        public IEnumerable<tblClass> GetAllComputerTemplates()
        {
            Log.Trace("");

            using var scope = dbContext.GetScope();
            return scope.Connection.Query<tblClass>(
                GetDbSqlQueryByMethodName(nameof(GetAllComputerTemplates)),
                transaction: scope.Transaction
                );
        }

        public int GetIdOfAutomaticObjectTypeChangeApp()
        {
            Log.Trace("");
            // Picks one enabled app with that exact name that has at least one script with a
            // non-null Codesign. If there is none, ExecuteScalar<int> returns 0.
            var sql = @"
            select top 1 
	            a.id
            from Apps.App a
	            join Apps.Script s on s.AppId=a.id
            where a.IsEnabled=1
	            and s.Codesign is not null
	            and a.Name='Automatic object type change'";

            using var scope = dbContext.GetScope();
            return scope.Connection.ExecuteScalar<int>(new CommandDefinition(sql, transaction: scope.Transaction));
        }

        public void DisableAutomaticObjectTypeChangeApp(int appId)
        {
            Log.Trace("{AppId}", appId);
            var sql = @"
            update Apps.App
            set IsEnabled = 0
            where id = @appId";

            using var scope = dbContext.GetScope();
            // Setting IsEnabled to 0 means GetIdOfAutomaticObjectTypeChangeApp no longer finds
            // this app.
            scope.Connection.Execute(new CommandDefinition(sql, new { appId },
                scope.Transaction));
        }

        public string GetAutomaticObjectTypeChangePropertySettings(string propertyName)
        {
            Log.Trace("{PropertyName}", propertyName);
            var sql = @"select isnull(sPropertyValue,'') from tProperty where sProperty=@propertyName";

            using var scope = dbContext.GetScope();
            // A stored null value comes back as an empty string through isnull, while a missing
            // property row makes ExecuteScalar return null.
            return scope.Connection.ExecuteScalar<string>(new CommandDefinition(sql, new { propertyName },
                scope.Transaction));
        }
    }
}
