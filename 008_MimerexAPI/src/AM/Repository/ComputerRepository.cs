/*
 * Looks up computer nodes by an identifying attribute (agent device ID, BIOS serial number, MAC
 * address or hostname) and reads the settings around computer classes, a folder for new computers
 * and one app. Each lookup has a sync and an async form that fetch the same SQL text from
 * GetDbSqlQueryByMethodName, keyed by the caller's nameof. Every method opens a scope from
 * dbContext, runs one Dapper command inside that scope's transaction and disposes the scope when
 * it returns. Writes made by FindOrCreateFolderForNewComputersAsync and
 * DisableAutomaticObjectTypeChangeApp therefore belong to whatever transaction the scope carries.
 */
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper;
using NLog;

namespace Mimerex.API.AM.Repository;

internal class ComputerRepository : RepositoryBase, IComputerRepository
{
    public ComputerRepository(IDbContext dbContext) : base(dbContext) { }

    #region SQL queries

    public async Task<IEnumerable<Computer>> GetByMimerexAgentDeviceIdAsync(string mimerexAgentDeviceId, CancellationToken cancellationToken)
    {
        Log.Trace(@"{MimerexAgentDeviceId}", mimerexAgentDeviceId);
        using var scope = dbContext.GetScope();

        // The SQL is chosen by this method's own name, so renaming it without also renaming the
        // matching case in GetDbSqlQueryByMethodName leaves the command text empty.
        var result = await scope.Connection.QueryAsync<Computer>(new CommandDefinition(
            commandText: GetDbSqlQueryByMethodName(nameof(GetByMimerexAgentDeviceIdAsync)),
            parameters: new { mimerexAgentDeviceId },
            transaction: scope.Transaction,
            flags: CommandFlags.Buffered,
            cancellationToken: cancellationToken
        ));

        return result;
    }

    public async Task<IEnumerable<Computer>> GetByBiosSerialNumberAsync(string biosSerialNumber, CancellationToken cancellationToken)
    {
        Log.Trace(@"{BiosSerialNumber}", biosSerialNumber);
        using var scope = dbContext.GetScope();

        var result = await scope.Connection.QueryAsync<Computer>(new CommandDefinition(
            commandText: GetDbSqlQueryByMethodName(nameof(GetByBiosSerialNumberAsync)),
            parameters: new { biosSerialNumber },
            transaction: scope.Transaction,
            flags: CommandFlags.Buffered,
            cancellationToken: cancellationToken
        ));

        return result;
    }

    public async Task<IEnumerable<Computer>> GetByMacAddressAsync(string macAddress, CancellationToken cancellationToken)
    {
        Log.Trace(@"{MacAddress}", macAddress);
        using var scope = dbContext.GetScope();

        var result = await scope.Connection.QueryAsync<Computer>(new CommandDefinition(
            commandText: GetDbSqlQueryByMethodName(nameof(GetByMacAddressAsync)),
            parameters: new { macAddress },
            transaction: scope.Transaction,
            flags: CommandFlags.Buffered,
            cancellationToken: cancellationToken
        ));

        return result;
    }

    public async Task<IEnumerable<Computer>> GetByHostnameAsync(string fqdnHostname, string hostname, CancellationToken cancellationToken)
    {
        Log.Trace(@"{FqdnHostname} {Hostname}", fqdnHostname, hostname);
        using var scope = dbContext.GetScope();

        // Both names are passed so that one query can match either form, as the hostname case in
        // GetDbSqlQueryByMethodName shows.
        var result = await scope.Connection.QueryAsync<Computer>(new CommandDefinition(
            commandText: GetDbSqlQueryByMethodName(nameof(GetByHostnameAsync)),
            parameters: new { fqdnHostname, hostname },
            transaction: scope.Transaction,
            flags: CommandFlags.Buffered,
            cancellationToken: cancellationToken
        ));

        return result;
    }

    /// <summary>
    /// Maps a method name to its SQL; each case names the sync and the async method with an or
    /// pattern, so both forms always run identical text. Every lookup query joins the node's class
    /// (which must have bComputer = 1) through ClassKind to the tblKind row whose ColumnName is the
    /// NodeCust column being compared. A node therefore only matches when its class carries that
    /// property. The lookups read tblNode with nolock and compare under Latin1_General_CI_AI, which
    /// ignores case and accents.
    /// </summary>
    private static string GetDbSqlQueryByMethodName(string methodName)
    {
        var result = string.Empty;
        switch (methodName)
        {
            // Computer discovery (sync)
            case nameof(GetByMimerexAgentDeviceId) or nameof(GetByMimerexAgentDeviceIdAsync):
                // Matches one NodeCust.MimerexAgentDeviceId value; there is no length check here,
                // so comparison follows plain collation equality.
                result = """

                                    select 
                                        n.intNodeId as ObjectId, 
                                        n.IsHidden as [Hidden],
                                        n.IsDiscarded as Discarded
                                    from tblNode n with(nolock)
                                        join tblClass c on c.intClassId = n.lintClassId and c.bComputer = 1
                                        join ClassKind ck on ck.ClassId = c.intClassId
                                        join tblKind k on k.intKindId = ck.KindId and k.ColumnName=N'MimerexAgentDeviceId'
                                        join NodeCust nc on n.intNodeId = nc.NodeId	                    
                                    where nc.MimerexAgentDeviceId = @mimerexAgentDeviceId COLLATE Latin1_General_CI_AI
                         """;
                break;

            case nameof(GetByBiosSerialNumber) or nameof(GetByBiosSerialNumberAsync):
                // distinct removes duplicates that arise when a class is linked to both the
                // BiosSerialNumber and SerialNumber kinds. The not exists guard returns no rows at
                // all whenever the value appears as a BIOS SerialNumber entry in
                // tblWbemObjectProcess. The datalength checks require equal byte length, so "ABC "
                // no longer equals "ABC" as it would under plain = comparison.
                result = """

                                    select distinct
                                        n.intNodeId as ObjectId, 
                                        n.IsHidden as [Hidden],
                                        n.IsDiscarded as Discarded
                                    from tblNode n with(nolock)
                                        join tblClass c on c.intClassId = n.lintClassId and c.bComputer = 1
                                        join ClassKind ck on ck.ClassId = c.intClassId
                                        join tblKind k on k.intKindId = ck.KindId and k.ColumnName in (N'BiosSerialNumber',N'SerialNumber')
                                        join NodeCust nc on n.intNodeId = nc.NodeId	            
                                    where not exists (select 1 from tblWbemObjectProcess where txtCLASS = N'BIOS' and txtPropName = N'SerialNumber' and txtPropValue = @biosSerialNumber)
                                        and (
                                            (k.ColumnName = N'BiosSerialNumber' and nc.BiosSerialNumber = @biosSerialNumber COLLATE Latin1_General_CI_AI and datalength(@biosSerialNumber) = datalength(nc.BiosSerialNumber))
                                            or 
                                            (k.ColumnName = N'SerialNumber' and nc.SerialNumber = @biosSerialNumber COLLATE Latin1_General_CI_AI and datalength(@biosSerialNumber) = datalength(nc.SerialNumber))       
                                        )
                         """;
                break;

            case nameof(GetByMacAddress) or nameof(GetByMacAddressAsync):
                // NodeCust.MacAddresses holds a semicolon-separated list; string_split checks each
                // entry. For example "AA-01;BB-02" matches @macAddress "bb-02" because the
                // collation ignores case.
                result = """

                                    select 
                                        n.intNodeId as ObjectId, 
                                        n.IsHidden as [Hidden],
                                        n.IsDiscarded as Discarded
                                    from tblNode n with(nolock)
                                        join tblClass c on c.intClassId = n.lintClassId and c.bComputer = 1
                                        join ClassKind ck on ck.ClassId = c.intClassId
                                        join tblKind k on k.intKindId = ck.KindId and k.ColumnName=N'MacAddresses'
                                        join NodeCust nc on n.intNodeId = nc.NodeId
                                    where exists 
                                        (
                                            select 1
                                            from string_split(nc.MacAddresses, ';') as mac
                                            where mac.value = @macAddress COLLATE Latin1_General_CI_AI
                                        )
                         """;
                break;

            case nameof(GetByHostname) or nameof(GetByHostnameAsync):
                // AND binds tighter than OR, so a node matches if its Hostname equals either the
                // FQDN or the short name, each with equal byte length. Example: for
                // "pc1.corp.local" and "pc1", a node with Hostname "PC1" matches through the
                // second branch.
                result = """

                                    select 
                                        n.intNodeId as ObjectId, 
                                        n.IsHidden as [Hidden],
                                        n.IsDiscarded as Discarded
                                    from tblNode n with(nolock)
                                        join tblClass c on c.intClassId = n.lintClassId and c.bComputer = 1
                                        join ClassKind ck on ck.ClassId = c.intClassId
                                        join tblKind k on k.intKindId = ck.KindId and k.ColumnName=N'Hostname'
                                        join NodeCust nc on n.intNodeId = nc.NodeId
                                    where (nc.Hostname = @fqdnHostname COLLATE Latin1_General_CI_AI and datalength(nc.Hostname) = datalength(@fqdnHostname) or
                                        nc.Hostname = @hostname COLLATE Latin1_General_CI_AI and datalength(@hostname) = datalength(nc.Hostname))
                         """;
                break;

            case nameof(GetAllComputerTemplates) or nameof(GetAllComputerTemplatesAsync):
                // Returns every column of every class marked as a computer class.
                result = "select * from tblClass where bComputer = 1";
                break;
        }

        // A name with no case returns an empty string.
        return result;
    }

    #endregion
    #region Repository methods

    /// <summary>
    /// Runs a single batch that looks up the active node of class 29 and creates it if it is
    /// missing. If several such nodes exist, the variable is set from one of them. On creation the
    /// name comes from tblDict, the icon from tblIcon, and the new node is recorded as its own
    /// parent in tblNodeParent. The NodeCust update changes nothing if no NodeCust row exists for
    /// the new node. The batch always ends with one row of Id and NewlyCreated, and NewlyCreated is
    /// 1 only when this call inserted the node.
    /// </summary>
    public async Task<Folder?> FindOrCreateFolderForNewComputersAsync(CancellationToken cancellationToken)
    {
        const string computerRootFolderClassIdQuery = """
            declare @folderId int, @newlyCreated bit = 0
            select @folderId = intNodeId from tblNode where lintClassId = 29 and IsActive = 1

            if (@folderId is null)
            begin
                declare @name nvarchar(255)
                select @name = txtText from tblDict where lintClassId = 29
                declare @nIconId int
                select @nIconId = intIconId from tblIcon where [uid]=134

                insert into tblNode (lintIconId, intState, txtName, lintClassId, txtPath, Created)
                    values (@nIconId, 128, @name, 29, '', GETUTCDATE())

                select @folderId = SCOPE_IDENTITY(), @newlyCreated = 1

                insert into tblNodeParent (lintNodeId,lintParentNodeId) VALUES (@folderId, @folderId)

                update nc
                set nc.[Name] = @name
                from NodeCust nc
                where nc.NodeId = @folderId
            end
            select @folderId as Id, @newlyCreated as NewlyCreated
            """;
        Log.Trace(@"");
        using var scope = dbContext.GetScope();
        // The columns Id and NewlyCreated are mapped by name onto Folder.
        var result = await scope.Connection.QueryFirstOrDefaultAsync<Folder>(new CommandDefinition(
            commandText: computerRootFolderClassIdQuery,
            transaction: scope.Transaction,
            flags: CommandFlags.Buffered,
            cancellationToken: cancellationToken
        ));
        return result;
    }

    /// <summary>
    /// Finds default object template for the set of a computer with given computerClassId. E.g. with class ID x there is a template set with set class ID = 6. Computers with class ID x must be retrieved and inserted into this set.
    /// </summary>
    public async Task<int> GetComputerSetTemplateIdAsync(int computerClassId, CancellationToken cancellationToken)
    {
        // Follows the class's DefaultObjectTemplateNodeId to its template node and then to that
        // node's parent, keeping the parent only if its class is 6. The left join yields a null ID
        // when the parent has another class.
        var query = @"
		    select
                s.intNodeId
            from tblClass c
	            join tblNode pc on pc.intNodeId=c.DefaultObjectTemplateNodeId
	            left join tblNode s on s.intNodeId=pc.lintParentId and s.lintClassId=6
            where c.intClassId=@computerClassId";

        Log.Trace(@"{ComputerClassId}", computerClassId);
        using var scope = dbContext.GetScope();
        // Dapper turns a null scalar or an empty result into default(int), so the caller gets 0
        // when the class, its template node or a class-6 parent is missing.
        var result = await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(
            commandText: query,
            parameters: new { computerClassId },
            transaction: scope.Transaction,
            flags: CommandFlags.Buffered,
            cancellationToken: cancellationToken
        ));
        return result;
    }

    /// <summary>
    /// Async form of GetAllComputerTemplates, sharing its SQL.
    /// </summary>
    public async Task<IEnumerable<tblClass>> GetAllComputerTemplatesAsync(CancellationToken cancellationToken)
    {
        Log.Trace(@"");
        using var scope = dbContext.GetScope();
        var result = await scope.Connection.QueryAsync<tblClass>(new CommandDefinition(
            commandText: GetDbSqlQueryByMethodName(nameof(GetAllComputerTemplatesAsync)),
            transaction: scope.Transaction,
            flags: CommandFlags.Buffered,
            cancellationToken: cancellationToken
        ));

        return result;
    }

    #endregion

    /// <summary>
    /// Sync lookups use Dapper's default buffering, so rows are read before the scope is disposed
    /// on return.
    /// </summary>
    public IEnumerable<Computer> GetByMimerexAgentDeviceId(string mimerexAgentDeviceId)
    {
        Log.Trace(@"{MimerexAgentDeviceId}", mimerexAgentDeviceId);
        using var scope = dbContext.GetScope();
        return scope.Connection.Query<Computer>(
            GetDbSqlQueryByMethodName(nameof(GetByMimerexAgentDeviceId)),
            new { mimerexAgentDeviceId },
            scope.Transaction);
    }

    public IEnumerable<Computer> GetByBiosSerialNumber(string biosSerialNumber)
    {
        Log.Trace(@"{BiosSerialNumber}", biosSerialNumber);
        using var scope = dbContext.GetScope();
        return scope.Connection.Query<Computer>(
            GetDbSqlQueryByMethodName(nameof(GetByBiosSerialNumber)),
            new { biosSerialNumber },
            scope.Transaction);
    }

    public IEnumerable<Computer> GetByMacAddress(string macAddress)
    {
        Log.Trace(@"{MacAddress}", macAddress);
        using var scope = dbContext.GetScope();
        return scope.Connection.Query<Computer>(
            GetDbSqlQueryByMethodName(nameof(GetByMacAddress)),
            new { macAddress },
            scope.Transaction);
    }

    public IEnumerable<Computer> GetByHostname(string fqdnHostname, string hostname)
    {
        Log.Trace(@"{FqdnHostname} {Hostname}", fqdnHostname, hostname);
        using var scope = dbContext.GetScope();
        return scope.Connection.Query<Computer>(
            GetDbSqlQueryByMethodName(nameof(GetByHostname)),
            new { fqdnHostname, hostname },
            scope.Transaction);
    }

    public IEnumerable<tblClass> GetAllComputerTemplates()
    {
        Log.Trace(@"");
        using var scope = dbContext.GetScope();
        var result = scope.Connection.Query<tblClass>(
            GetDbSqlQueryByMethodName(nameof(GetAllComputerTemplates)),
            transaction: scope.Transaction);

        return result;
    }

    public int GetIdOfAutomaticObjectTypeChangeApp()
    {
        // The join to Apps.Script can give one row per script, so top 1 keeps a single ID. The app
        // must be enabled, have this exact name and have at least one script with a non-null
        // Codesign.
        var query = @"
            select top 1 
	            a.id
            from Apps.App a
	            join Apps.Script s on s.AppId=a.id
            where a.IsEnabled=1
	            and s.Codesign is not null
	            and a.Name='Automatic object type change'";

        Log.Trace(@"");
        using var scope = dbContext.GetScope();
        // Returns 0 when no app qualifies.
        var result = scope.Connection.ExecuteScalar<int>(new CommandDefinition(
            commandText: query,
            transaction: scope.Transaction,
            flags: CommandFlags.Buffered
        ));
        return result;
    }

    /// <summary>
    /// Disables automatic object type change app.
    /// </summary>
    /// <param name="appId">ID of the app to disable.</param>
    public void DisableAutomaticObjectTypeChangeApp(int appId)
    {
        // Setting IsEnabled to 0 stops GetIdOfAutomaticObjectTypeChangeApp from finding the app;
        // an unknown ID updates no row.
        var query = @"
            update Apps.App
            set IsEnabled = 0
            where id = @appId";

        Log.Trace(@"{AppId}", appId);
        using var scope = dbContext.GetScope();
        scope.Connection.Execute(new CommandDefinition(
            commandText: query,
            parameters: new { appId },
            transaction: scope.Transaction,
            flags: CommandFlags.Buffered));
    }

    public string GetAutomaticObjectTypeChangePropertySettings(string propertyName)
    {
        // isnull turns a stored null value into an empty string.
        var query = @"select isnull(sPropertyValue,'') from tProperty where sProperty=@propertyName";

        Log.Trace(@"{PropertyName}", propertyName);
        using var scope = dbContext.GetScope();
        // If no tProperty row has this name, the query returns no row and the result is null
        // rather than an empty string.
        var result = scope.Connection.ExecuteScalar<string>(new CommandDefinition(
            commandText: query,
            parameters: new { propertyName },
            transaction: scope.Transaction,
            flags: CommandFlags.Buffered
        ));
        return result;
    }

}
