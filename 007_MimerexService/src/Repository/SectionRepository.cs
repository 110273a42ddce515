/*
 * Reads and updates help-desk sections for mailbox polling and for vector embedding work, and each
 * method opens its own scope from the shared database context. The vector queries build part of
 * their SQL at run time. GetFilterForSectionVectors turns whichever assistant flag columns exist
 * on tHdSectionCust into an OR filter. LastVectorIdColumnExists guards every read or write of
 * LastVectorTicketId. An empty filter makes the callers return 0 or an empty list without querying
 * sections.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.Service.Repository.Interfaces;
using Dapper;
using Microsoft.Data.SqlClient;

namespace Mimerex.Service.Repository;

public class SectionRepository : RepositoryBase, ISectionRepository
{
    private readonly IDbContext dbContext;

    //--------------------------------

    public SectionRepository(ILogger<SectionRepository> logger, IDbContext dbContext) : base(logger)
    {
        this.dbContext = dbContext;
    }

    //--------------------------------

    public async Task<IEnumerable<tHdSection>> GetAllWithMailboxAsync(CancellationToken cancellationToken)
    {
        logger.LogTrace("");

        // Picks live sections that poll a mailbox instead of receiving Graph change notifications.
        // The connection type must differ from the value bound as noneId, and the section needs an
        // EWS or IMAP server name or the type bound as graphApiId. The > '' test is false for both
        // NULL and empty strings.
        const string sql = "SELECT *\r\nFROM tHdSection\r\nWHERE dHdSectionRemoved IS NULL\r\n    AND MailServerConnectionTypeId != @noneId\r\n    AND GraphChangeNotificationEnabled = 0\r\n    AND (\r\n        EwsServerName > ''\r\n        OR sHdSectionImapServer > ''\r\n        OR MailServerConnectionTypeId = @graphApiId\r\n    )";

        var parameters = new { noneId = 1, graphApiId = 2 };

        using var scope = dbContext.GetScope();
        IEnumerable<tHdSection> answer = await scope.Connection.QueryAsync<tHdSection>(new CommandDefinition(sql, parameters, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        return answer;
    }

    public async Task<IEnumerable<tHdSection>> GetWithEnabledChangeNotificationsAsync(CancellationToken cancellationToken)
    {
        logger.LogTrace("");

        // Complements GetAllWithMailboxAsync: it applies the same live-section test but keeps only
        // the type bound here, which equals the graphApiId value there, with notifications
        // switched on.
        const string sql = "SELECT *\r\nFROM tHdSection\r\nWHERE dHdSectionRemoved IS NULL\r\n    AND MailServerConnectionTypeId = @mailServerConnectionTypeId\r\n    AND GraphChangeNotificationEnabled = 1";

        var parameters = new { mailServerConnectionTypeId = 2 };

        using var scope = dbContext.GetScope();
        IEnumerable<tHdSection> answer = await scope.Connection.QueryAsync<tHdSection>(new CommandDefinition(sql, parameters, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        return answer;
    }

    public async Task<int> GetNextServiceToCalculateVectors(bool sdAssistantEnabled, bool kbAssistantEnabled)
    {
        logger.LogTrace("{SdAssistantEnabled}, {KbAssistantEnabled}", sdAssistantEnabled, kbAssistantEnabled);
        string filter = await GetFilterForSectionVectors(sdAssistantEnabled, kbAssistantEnabled);
        // A result of 0 means no section was chosen. The column check runs after the filter, so a
        // missing LastVectorTicketId column also yields 0.
        if (string.IsNullOrEmpty(filter) || !await LastVectorIdColumnExists())
            return 0;

        // Counts, per section, the live tickets whose id is above its LastVectorTicketId, and
        // returns the section with the most. The LEFT JOIN to TicketEmbedding does not drop any
        // tickets. Folders, removed sections and sections with a TargetHdSectionId are skipped.
        string sql = "\r\n                select top (1) sc.liHdSectionId\r\n                from tHdSection as s\r\n                inner join tHdSectionCust as sc on sc.liHdSectionId = s.iHdSectionId and (" + filter + ")\r\n                inner join tHdTicket as t on t.liHdTicketHdSectionId = sc.liHdSectionId and t.dHdTicketRemoved is null and t.iHdTicketId > isnull(sc.LastVectorTicketId, 0)\r\n                left join TicketEmbedding as te on te.Id = t.iHdTicketId and (te.CommunicationTime is null or te.FieldsTime is null or te.ObjectsTime is null)\r\n                where s.dHdSectionRemoved is null\r\n                    and s.TargetHdSectionId is null\r\n                    and s.bHdSectionFolder = 0\r\n                group by sc.liHdSectionId, sc.LastVectorTicketId\r\n                order by count(t.iHdTicketId) desc\r\n                ";

        using var scope = dbContext.GetScope();
        // Uses a 300-second timeout. When no row comes back, QueryFirstOrDefaultAsync returns 0
        // for int.
        int answer = await scope.Connection.QueryFirstOrDefaultAsync<int>(sql, transaction: scope.Transaction, commandTimeout: 300);
        return answer;
    }

    public async Task<IEnumerable<int>> GetSectionIdsForMeanVectors(bool sdAssistantEnabled, bool kbAssistantEnabled)
    {
        logger.LogTrace("{SdAssistantEnabled}, {KbAssistantEnabled}", sdAssistantEnabled, kbAssistantEnabled);
        string filter = await GetFilterForSectionVectors(sdAssistantEnabled, kbAssistantEnabled);
        if (string.IsNullOrEmpty(filter))
            return [];

        // Returns sections that have a ticket embedding with a communication time newer than the
        // section's own ServiceEmbedding time. A section with no embedding row is compared against
        // 2000-01-01, so any later ticket embedding marks it.
        string sql = "select\r\n    s.iHdSectionId\r\nfrom tHdSection as s\r\ninner join tHdSectionCust as sc on sc.liHdSectionId = s.iHdSectionId\r\n    and (" + filter + ")\r\nleft join ServiceEmbedding as e on e.Id = s.iHdSectionId\r\nwhere \r\n    s.dHdSectionRemoved is null\r\n    and s.TargetHdSectionId is null\r\n    and s.bHdSectionFolder = 0\r\n    and exists\r\n    (\r\n        select *\r\n        from tHdTicket as t\r\n        inner join TicketEmbedding as te on te.Id = t.iHdTicketId\r\n        where t.liHdTicketHdSectionId = s.iHdSectionId\r\n            and te.CommunicationTime > ISNULL(e.CommunicationTime, '2000-01-01')\r\n    )";

        using var scope = dbContext.GetScope();
        IEnumerable<int> answer = await scope.Connection.QueryAsync<int>(sql, transaction: scope.Transaction);
        return answer;
    }

    public async Task<IEnumerable<int>> GetSectionIdsToCalculateVectors(int count, CancellationToken cancellationToken)
    {
        logger.LogTrace("{Count}", count);

        // Includes sections with no ServiceEmbedding row at all. Because top has no ORDER BY,
        // which @count sections come back is not fixed.
        const string sql = "select top (@count)\r\n    s.iHdSectionId\r\nfrom tHdSection as s\r\nleft join ServiceEmbedding se on se.Id = s.iHdSectionId\r\nwhere \r\n    s.dHdSectionRemoved is null\r\n    and s.TargetHdSectionId is null\r\n    and s.bHdSectionFolder = 0\r\n    and se.DescriptionTime is null";

        using var scope = dbContext.GetScope();

        var parameters = new { count };
        IEnumerable<int> answer = await scope.Connection.QueryAsync<int>(new CommandDefinition(sql, parameters, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));

        return answer;
    }

    public async Task UpdateLastVectorTicketIdAsync(int sectionId, int lastEntityId, CancellationToken cancellationToken)
    {
        logger.LogTrace("{SectionId}, {LastEntityId}", sectionId, lastEntityId);
        // Without the column, the update is skipped silently; this matches the 0 that
        // GetNextServiceToCalculateVectors returns in that case.
        if (!await LastVectorIdColumnExists())
            return;

        const string sql = "\r\n                update tHdSectionCust set LastVectorTicketId = @lastEntityId where liHdSectionId = @sectionId";

        var parameters = new { sectionId, lastEntityId };

        using var scope = dbContext.GetScope();
        await scope.Connection.ExecuteAsync(new CommandDefinition(sql, parameters, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }

    private async Task<bool> LastVectorIdColumnExists()
    {
        using var scope = dbContext.GetScope();
        // Counts catalog rows for the column in any schema; Dapper converts a zero count to false
        // and any other count to true.
        bool answer = await scope.Connection.ExecuteScalarAsync<bool>("\r\n                select count(1)\r\n                from sys.tables st\r\n                join sys.columns sc on sc.object_id = st.object_id\r\n                where st.name = 'tHdSectionCust'\r\n                and sc.name = 'LastVectorTicketId'\r\n                ", transaction: scope.Transaction);

        return answer;
    }

    private async Task<string> GetFilterForSectionVectors(bool sdAssistantEnabled, bool kbAssistantEnabled)
    {
        using var scope = dbContext.GetScope();
        // With a flag off, its group of names is replaced by an empty string literal, which
        // matches no column and keeps the IN list valid. Example: SD off and KB on gives ('',
        // 'AssistantAutoCreateKnowledgeFromTickets').
        IEnumerable<string> columnNames = await scope.Connection.QueryAsync<string>(
            "\r\n                select sc.name as ColumnName\r\n                from sys.tables st\r\n                join sys.columns sc on sc.object_id = st.object_id\r\n                where st.name = 'tHdSectionCust'\r\n                and sc.name in\r\n                (\r\n                    "
            + (sdAssistantEnabled ? "\r\n                        'AssistantFindSimilarTickets',\r\n                        'AssistantFindTicketsSolution',\r\n                        'AssistantRecommendServicesForTickets',\r\n                        'AssistantDetectMajorIncident'" : "''")
            + "\r\n                    "
            + (kbAssistantEnabled ? ", 'AssistantAutoCreateKnowledgeFromTickets'" : ", ''")
            + "\r\n                )\r\n                ", transaction: scope.Transaction);
        if (!columnNames.Any())
            return string.Empty;

        // Example: if only AssistantFindSimilarTickets and AssistantDetectMajorIncident exist, the
        // result is sc.AssistantFindSimilarTickets = 1 or sc.AssistantDetectMajorIncident = 1. The
        // callers wrap it in parentheses inside their join condition.
        string filter = string.Join(" or ", columnNames.Select(c => $"sc.{c} = 1"));
        return filter;
    }

    public async Task<IEnumerable<int>> GetSectionIdsWithoutDescriptionVectorAsync(int count, CancellationToken cancellationToken)
    {
        logger.LogTrace("{Count}", count);
        // Unlike GetSectionIdsToCalculateVectors, this tests DescriptionVector and keeps folders
        // and sections that have a TargetHdSectionId.
        string sql = "select top (@count) s.iHdSectionId\r\nfrom tHdSection s\r\nleft join ServiceEmbedding se on se.Id = s.iHdSectionId\r\nwhere s.dHdSectionRemoved is null and se.DescriptionVector is null";

        using var scope = dbContext.GetScope();

        var parameters = new { count };
        IEnumerable<int> answer = await scope.Connection.QueryAsync<int>(new CommandDefinition(sql, parameters, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));

        return answer;
    }
}
