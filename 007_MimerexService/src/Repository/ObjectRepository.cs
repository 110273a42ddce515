/*
 * Handles object node data through a scope taken from the injected database context. It inserts
 * entries into the object log, and it finds active, non-template nodes whose description embedding
 * is missing or older than their latest log or history activity.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.Service.Repository.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Repository;

public class ObjectRepository : RepositoryBase, IObjectRepository
{
    private readonly IDbContext dbContext;

    public ObjectRepository(ILogger<ObjectRepository> logger, IDbContext dbContext) : base(logger)
    {
        this.dbContext = dbContext;
    }

    /// <summary>
    /// Dapper.Contrib's Insert builds the insert statement from the tblLog type and runs it inside
    /// the scope's transaction.
    /// </summary>
    public void InsertIntoObjectLog(tblLog log)
    {
        logger.LogTrace("");
        using var scope = dbContext.GetScope();
        scope.Connection.Insert(log, scope.Transaction);
    }


    public async Task<IEnumerable<int>> GetObjectIdsForVectorComputationAsync(int count, CancellationToken cancellationToken)
    {
        logger.LogTrace("{Count}", count);
        using var scope = dbContext.GetScope();

        // The NodeFlag values are cast to int and written into the SQL text when the string is
        // built, while count stays a parameter. A node is selected when it has no embedding
        // vector, or when any log entry or any history entry with one of the four flags is newer
        // than DescriptionTime. For example, DescriptionTime 10:00 with a log at 10:05 selects the
        // node. When DescriptionTime is null, the time comparisons are unknown, so only the
        // missing-vector test can select the node. Joining many log and history rows multiplies
        // the node's rows, which distinct then removes. Without an order by, the database decides
        // which ids fill the count.
        var sql = $"""
            select distinct top (@count) n.intNodeId
            from tblNode n
            left join tblHistory h on h.lintNodeId = n.intNodeId and (h.intFlags = {(int)NodeFlag.InsDocNodeCreated} or h.intFlags = {(int)NodeFlag.ObjNodeRevUpdated} or h.intFlags = {(int)NodeFlag.CommentCreated} or h.intFlags = {(int)NodeFlag.ObjectMoved})
            left join tblLog l on l.lintNodeId = n.intNodeId
            left join ObjectEmbedding oe on oe.Id = n.intNodeId
            where n.IsActive = 1 and n.IsTemplate = 0
            and (
            	oe.DescriptionVector is null
            	or l.dteLog > oe.DescriptionTime
            	or h.dteDateTime > oe.DescriptionTime
            	)
            """;

        return await scope.Connection.QueryAsync<int>(new CommandDefinition(sql, new { count }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }
}
