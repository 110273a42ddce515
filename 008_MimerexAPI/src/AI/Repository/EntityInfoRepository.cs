/*
 * Reads and writes per-ticket assistant data with Dapper: ticket text with its section's assistant
 * flags, stored embedding vectors, chunked text rows, and the summary, keyword, solution and score
 * columns. Every method opens a scope from the shared database context and runs its command on
 * that scope's connection and transaction. GetTicket goes through GetTickets, which queries in
 * batches of 100 ids. Vector writers keep only arrays of exactly VectorLength floats: InsertChunks
 * writes a zero array in place of any other, UpdateVectors binds null, and UpdateVectors also ORs
 * a present-flag bitmask into the row.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Repository.Interfaces;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.AI.Repository;

internal class EntityInfoRepository : RepositoryBase, IEntityInfoRepository
{
    /// <summary>
    /// One all-zero array of VectorLength floats, shared by every InsertChunks call, stored in
    /// place of a null or wrong-length chunk vector; it must never be written to.
    /// </summary>
    private static readonly float[] EmptyVector = new float[1536];
    private const int VectorLength = 1536;

    public EntityInfoRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    public EntityInfo GetTicket(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);

        // Uses the batched path with a one-element list; both joins there are inner, so the result
        // is null when the ticket is missing or has no section-cust or ticket-cust row.
        return GetTickets([ticketId]).FirstOrDefault();
    }

    public IEnumerable<EntityInfo> GetTickets(IEnumerable<int> ticketIds)
    {
        Log.Trace("");

        // Dapper expands the `in @ticketIds` list into one parameter per id, so batching bounds
        // the parameter count; e.g. 250 ids run three queries of 100, 100 and 50. Results keep
        // batch order, and empty input returns an empty list without querying.
        const int ChunkSize = 100;

        var tickets = new List<EntityInfo>();

        foreach (var chunk in ticketIds.Chunk(ChunkSize))
        {
            tickets.AddRange(GetTicketsInternal(chunk));
        }

        return tickets;
    }

    private IEnumerable<EntityInfo> GetTicketsInternal(IEnumerable<int> ticketIds)
    {
        Log.Trace("");

        // isnull turns a missing section flag into 0, so it reads as false. The left join keeps
        // tickets that have no starting activity, and their Message is null.
        var query = @"
select
    t.iHdTicketId as Id,
    t.sHdTicket as [Subject],
    t.Keywords,
    tc.Summary,
    a.ActHtml as [Message],
    tc.SolutionProposal,
    t.liHdTicketHdSectionId as SectionId,
    case when t.dHdTicketResolved is not null then cast(1 as bit) else cast(0 as bit) end as IsResolved,
    isnull(sc.AssistantDetectMajorIncident, 0) as DetectMajorIncident,
    isnull(sc.AssistantFindSimilarTickets, 0) as FindSimilarTickets,
    isnull(sc.AssistantFindTicketsSolution, 0) as FindTicketsSolution,
    isnull(sc.AssistantRecommendServicesForTickets, 0) as RecommendServicesForTickets,
    isnull(sc.AssistantShowSummary, 0) as ShowSummary,
    isnull(sc.AssistantShowSolutionProposal, 0) as ShowSolutionProposal
from tHdTicket t
    inner join tHdSectionCust as sc on sc.liHdSectionId = t.liHdTicketHdSectionId
    inner join tHdTicketCust as tc on tc.liHdTicketId = t.iHdTicketId
    left join tAct as a on a.iActId = t.liHdTicketStartingActId
where t.iHdTicketId in @ticketIds
";

        using (var scope = dbContext.GetScope())
        {
            // Dapper's Query buffers by default, so the rows are read before the scope is
            // disposed.
            return scope.Connection.Query<EntityInfo>(
                query,
                new { ticketIds },
                scope.Transaction);
        }
    }

    public EntityVectors GetTicketVectors(int ticketId, int modelId)
    {
        Log.Trace("{TicketId}, {ModelId}", ticketId, modelId);

        var query = @"select
    t.iHdTicketId as Id,
    te.CommunicationVector,
    te.FieldsVector,
    te.ObjectsVector,
    te.CommunicationTime,
    te.FieldsTime,
    te.ObjectsTime
from tHdTicket as t
inner join TicketEmbedding te on t.iHdTicketId = te.Id and te.EmbeddingModelId = @modelId
where t.iHdTicketId = @ticketId
    and t.dHdTicketRemoved is null";

        using (var scope = dbContext.GetScope())
        {
            var ret = scope.Connection.QueryFirstOrDefault<EntityVectors>(query,
                new
                {
                    ticketId,
                    modelId,
                },
                scope.Transaction);

            // When there is no embedding row for this model, or the ticket is removed or absent,
            // the method returns an empty EntityVectors carrying only the requested id rather than
            // null.
            if (ret == null)
            {
                ret = new EntityVectors();
                ret.Id = ticketId;
            }

            return ret;
        }
    }

    public IEnumerable<EntityVector> GetEntityVectors(string tableName, string columnName, bool getChunkId, IEnumerable<int> ids)
    {
        Log.Trace("{TableName}, {GetChunkId}, {IdsCount}", tableName, getChunkId, ids?.Count() ?? 0);

        // The table and vector column names are inserted into the text as given. ChunkId is
        // selected only when getChunkId is set, and the ids are joined into a comma list that
        // ftCommaListToTableIds turns into rows for the join.
        var query = $@"select
    t.Id as EntityId,
    {(getChunkId ? "t.ChunkId," : "")}
    t.{columnName} as Vector
from {tableName} as t
inner join dbo.ftCommaListToTableIds('{string.Join(',', ids)}') AS ids ON ids.id = t.Id";

        using (var scope = dbContext.GetScope())
        {
            return scope.Connection.Query<EntityVector>(query, new { ids }, scope.Transaction);
        }
    }

    public void InsertChunks(VectorColumnNames names, IEnumerable<TextChunk> chunks, bool writeVectors)
    {
        Log.Trace("{TableName}, {WriteVectors}", names.TableName, writeVectors);

        // Returns before opening a scope when there are no chunks to write.
        if (!chunks.Any())
            return;

        // The id and time column names come from the caller. The time column is stamped on the
        // server with GETUTCDATE.
        string columns = names.IdColumnName + ", ChunkId, EmbeddingModelId, Content, " + names.TimeColumnName;
        string values = "@Id, @ChunkId, @ModelId, @Content, GETUTCDATE()";

        // The vector column and parameter are added only when writeVectors is set, so rows can be
        // stored with their content alone.
        if (writeVectors)
        {
            columns += ", " + names.VectorColumnName;
            values += ", @Vector";
        }

        string insert = $@"INSERT INTO {names.TableName} ({columns})
VALUES ({values})";

        using (var scope = dbContext.GetScope())
        {
            // One INSERT runs per chunk, all in the same scope's transaction.
            foreach (var chunk in chunks)
            {
                var p = new DynamicParameters();
                p.Add(@"Id", chunk.Id);
                p.Add(@"ChunkId", chunk.ChunkId);
                p.Add(@"ModelId", chunk.ModelId);
                p.Add(@"Content", chunk.Content);

                if (writeVectors)
                {
                    // Any vector that is null or not exactly VectorLength long is stored as
                    // EmptyVector; e.g. a 768-float vector is stored as 1536 zeros.
                    p.Add(@"Vector", (chunk.Vector?.Length == VectorLength) ? chunk.Vector : EmptyVector);
                }

                scope.Connection.Execute(insert, p, scope.Transaction);
            }
        }
    }

    public void UpdateVectors(int modelId, string tableName, int id, IDictionary<string, float[]> vectors, IEnumerable<string> timeColumns, bool writeVectors)
    {
        Log.Trace("{ModelId} {TableName} {Id} {WriteVectors}", modelId, tableName, id, writeVectors);

        // A null or empty dictionary changes nothing, even when timeColumns are given.
        if (vectors == null || vectors.Count == 0)
            return;

        string update = string.Empty;
        string columns = "Id, EmbeddingModelId";
        string values = "@Id, @ModelId";

        // separator stays empty until the first item is written, so the SET list never starts with
        // a comma. This matters because the vector, flag and time sections are each optional.
        string separator = "";

        if (writeVectors)
        {
            // Dictionary keys are used directly as both column names and parameter names.
            foreach (var p in vectors)
            {
                update += separator + p.Key + " = @" + p.Key;
                columns += ", " + p.Key;
                values += ", @" + p.Key;
                separator = ", ";
            }
        }

        // Update flags
        VectorType flags = GetPresentFlag(tableName, vectors);
        // On update the new bits are ORed into the existing PresentFlag, so bits set earlier are
        // kept; e.g. stored 1 plus new 2 gives 3. On insert the value is written as it stands.
        if (flags != VectorType.None)
        {
            string flagsColumn = "PresentFlag";
            int flagsValue = (int)flags;

            update += $"{separator}{flagsColumn} = {flagsColumn} | {flagsValue}";
            columns += ", " + flagsColumn;
            values += $", {flagsValue}";

            separator = ", ";
        }

        // Each listed time column is set to the current UTC time on both the update and the insert
        // branch.
        foreach (var p in timeColumns)
        {
            update += separator + p + " = GETUTCDATE()";
            columns += ", " + p;
            values += ", GETUTCDATE()";
            separator = ", ";
        }

        // The MERGE matches on Id and EmbeddingModelId, so each (id, model) pair has at most one
        // row, which is either updated or inserted.
        var merge = $@"MERGE {tableName} AS target
USING (SELECT @Id AS Id, @ModelId AS EmbeddingModelId) AS source
ON target.Id = source.Id AND target.EmbeddingModelId = source.EmbeddingModelId
WHEN MATCHED THEN
    UPDATE SET {update}
WHEN NOT MATCHED THEN
    INSERT ({columns})
    VALUES ({values});";

        using (var scope = dbContext.GetScope())
        {
            var p = new DynamicParameters();
            p.Add("Id", id);
            p.Add("ModelId", modelId);

            if (writeVectors)
            {
                foreach (var kv in vectors)
                {
                    // Null or wrong-length arrays are bound as null, which clears that column on a
                    // matched row.
                    p.Add(kv.Key, kv.Value?.Length == VectorLength ? kv.Value : null);
                }
            }

            scope.Connection.Execute(merge, p, scope.Transaction);
        }
    }

    /// <summary>
    /// Returns None for any table other than TicketEmbedding and ServiceEmbedding. Otherwise, for
    /// each key whose vector is exactly VectorLength long, "Vector" is stripped from the key and
    /// the rest is parsed as a VectorType name; e.g. "FieldsVector" adds Fields if that member
    /// exists. Keys that don't parse add nothing.
    /// </summary>
    private static VectorType GetPresentFlag(string tableName, IDictionary<string, float[]> vectors)
    {
        var flag = VectorType.None;

        if (tableName != "TicketEmbedding" && tableName != "ServiceEmbedding")
        {
            return flag;
        }

        foreach (var v in vectors)
        {
            var name = v.Key;
            if (v.Value?.Length == VectorLength && Enum.TryParse(name.Replace("Vector", string.Empty), out VectorType res))
            {
                flag |= res;
            }
        }

        return flag;
    }

    public void UpdateSummary(int ticketId, string summary)
    {
        Log.Trace("{TicketId}", ticketId);

        var query = @"update tHdTicketCust set Summary = @summary where liHdTicketId = @ticketId";

        using (var scope = dbContext.GetScope())
        {
            scope.Connection.Execute(query, new { summary, ticketId }, scope.Transaction);
        }
    }

    /// <summary>
    /// Returns null both when there is no ticket-cust row and when Summary is null.
    /// </summary>
    public string GetSummary(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);

        var query = "select Summary from tHdTicketCust where liHdTicketId = @ticketId";

        using (var scope = dbContext.GetScope())
        {
            return scope.Connection.QueryFirstOrDefault<string>(query, new { ticketId }, scope.Transaction);
        }
    }

    public string GetSolutionProposal(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);

        var query = "select SolutionProposal from tHdTicketCust where liHdTicketId = @ticketId";

        using (var scope = dbContext.GetScope())
        {
            return scope.Connection.QueryFirstOrDefault<string>(query, new { ticketId }, scope.Transaction);
        }
    }

    public void UpdateKeywords(int ticketId, string keywords)
    {
        Log.Trace("{TicketId}", ticketId);

        var query = @"update tHdTicket set Keywords = @keywords where iHdTicketId = @ticketId";

        using (var scope = dbContext.GetScope())
        {
            scope.Connection.Execute(query, new { keywords, ticketId }, scope.Transaction);
        }
    }

    public void UpdateSolutionProposal(int ticketId, string solutionProposal)
    {
        Log.Trace("{TicketId}", ticketId);

        var query = @"update tHdTicketCust set SolutionProposal = @solutionProposal where liHdTicketId = @ticketId";

        using (var scope = dbContext.GetScope())
        {
            scope.Connection.Execute(query, new { solutionProposal, ticketId }, scope.Transaction);
        }
    }

    /// <summary>
    /// The score is stored as given, with no range check, and only on an existing ticket-cust row.
    /// </summary>
    public void UpdateMajorIncidentScore(int ticketId, double score)
    {
        Log.Trace("{TicketId}, {Score}", ticketId, score);

        var query = @"update tHdTicketCust set MajorIncidentScore = @score where liHdTicketId = @ticketId";

        using (var scope = dbContext.GetScope())
        {
            scope.Connection.Execute(query, new { score, ticketId }, scope.Transaction);
        }
    }
}
