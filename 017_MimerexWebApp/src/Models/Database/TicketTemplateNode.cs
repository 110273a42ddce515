/*
 * Maps dbo.TicketTemplateNode, which links a ticket template to node ids, and provides static
 * helpers to list, add and delete those links. Each helper takes its connection from
 * ConnectionScope.Get() and runs under the scope's transaction, so several calls can share one
 * transaction.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.Database
{
    [Table("dbo.TicketTemplateNode")]
    public class TicketTemplateNode
    {
        [Key]
        public virtual int id { get; set; }
        public virtual int NodeId { get; set; }
        public virtual int TicketTemplateId { get; set; }

        /// <summary>
        /// Returns every link for the template, or an empty sequence when there are none; Dapper's
        /// default buffering loads it before the scope closes.
        /// </summary>
        public static IEnumerable<TicketTemplateNode> GetListByTicketTemplateId(int ticketTemplateId)
        {
            using (var scope = ConnectionScope.Get())
            {
                string sql = @"SELECT * FROM TicketTemplateNode WHERE TicketTemplateId = @ticketTemplateId";
                return scope.Connection.Query<TicketTemplateNode>(sql, new { ticketTemplateId = ticketTemplateId }, scope.Transaction);
            }
        }

        /// <summary>
        /// The NOT EXISTS guard makes the insert a no-op for a pair that already exists. The method
        /// returns true only when a new row was written, and false for a duplicate.
        /// </summary>
        public static bool Create(int ticketTemplateId, int nodeId)
        {
            using (var scope = ConnectionScope.Get())
            {
                string sql = @"INSERT INTO TicketTemplateNode (TicketTemplateId, NodeId)
							SELECT @ticketTemplateId, @nodeId
							WHERE NOT EXISTS(SELECT 1 FROM TicketTemplateNode WHERE TicketTemplateId = @ticketTemplateId AND NodeId = @nodeId)";
                int result = scope.Connection.Execute(sql, new { ticketTemplateId = ticketTemplateId, nodeId = nodeId }, scope.Transaction);
                return result > 0;
            }
        }

        public static void DeleteNodes(int ticketTemplateId, IEnumerable<int> nodeIds)
        {
            using (var scope = ConnectionScope.Get())
            {
                string sql = @"DELETE FROM TicketTemplateNode
							               WHERE TicketTemplateId = @ticketTemplateId AND NodeId IN @nodeIds";
                scope.Connection.Execute(sql, new { ticketTemplateId = ticketTemplateId, nodeIds = nodeIds }, scope.Transaction);
            }
        }
    }
}
