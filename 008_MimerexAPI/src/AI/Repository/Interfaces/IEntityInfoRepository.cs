/*
 * Reads and writes AI data attached to entities, mainly tickets: summaries, keywords, solution
 * proposals, major-incident scores, and stored vectors and text chunks addressed by table and
 * column names.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Model;

namespace Mimerex.API.AI.Repository.Interfaces;

internal interface IEntityInfoRepository
{
    string GetSolutionProposal(int ticketId);

    IEnumerable<EntityVector> GetEntityVectors(string tableName, string columnName, bool getChunkId, IEnumerable<int> ids);

    EntityInfo GetTicket(int ticketId);

    IEnumerable<EntityInfo> GetTickets(IEnumerable<int> ticketIds);

    EntityVectors GetTicketVectors(int ticketId, int modelId);

    string GetSummary(int ticketId);

    void InsertChunks(VectorColumnNames names, IEnumerable<TextChunk> entities, bool writeVectors);

    void UpdateKeywords(int ticketId, string keywords);

    void UpdateMajorIncidentScore(int ticketId, double score);

    void UpdateSolutionProposal(int ticketId, string solutionProposal);

    void UpdateSummary(int ticketId, string summary);

    /// <summary>
    /// The vectors map is keyed by column name and tied to modelId, so one call can carry several
    /// embedding columns for a single row of the named table.
    /// </summary>
    void UpdateVectors(int modelId, string tableName, int id, IDictionary<string, float[]> vectors, IEnumerable<string> dateVectorCalculationColumns, bool writeVectors);
}
