/*
 * Reads and writes related-ticket rules, their ticket templates and the columns linked to a rule.
 * Every method takes a scope from the shared IDbContext, runs its Dapper call on that scope's
 * connection and transaction, and disposes the scope before returning. Reads come back as mapped
 * rows, and writes go through Dapper.Contrib, which turns the entity's properties into the
 * statement.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;

namespace Mimerex.API.SD.Repository;

internal class RelatedTicketRuleRepository : RepositoryBase, IRelatedTicketRuleRepository
{
    public RelatedTicketRuleRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// Finds the rules that apply to a ticket state, each paired with its ticket template, sorted
    /// by template name.
    /// </summary>
    public IEnumerable<RelatedTicketRuleModel> GetAllByStateId(int stateId, bool includeResolvedRulesForClosedState)
    {
        Log.Trace("{StateId} {IncludeResolvedRulesForClosedState}", stateId, includeResolvedRulesForClosedState);

        using (var scope = dbContext.GetScope())
        {
            var conn = scope.Connection;
            // Matches rules stored on stateId itself. When the flag is true and that state has the
            // Closed behavior, it also matches rules on Resolved states of the same ticket type,
            // but only if that type has a Resolved state with CloseAfterSolution = 1. Templates
            // with a RemovedDate are dropped by the join. Because TSDest is an inner join on
            // @stateId, an unknown stateId returns no rows, not even direct ones.
            var query = @"
                    SELECT RTR.*, TT.*
                    FROM RelatedTicketRule RTR
                    JOIN TicketTemplate TT ON TT.id = RTR.TicketTemplateId AND TT.RemovedDate IS NULL
                    JOIN TicketState TSRule ON TSRule.id = RTR.TicketStateId
                    JOIN TicketState TSDest ON TSDest.id = @stateId
                    WHERE RTR.TicketStateId = @stateId
	                    OR (@includeResolvedRulesForClosedState = 1
                            AND TSDest.TicketStateBehaviorId = 11 /*Closed*/
		                    AND TSRule.TicketStateBehaviorId = 3 /*Resolved*/
		                    AND TSRule.TicketTypeId = TSDest.TicketTypeId
		                    AND EXISTS (SELECT 1 
			                    FROM TicketState TSResolved
			                    WHERE TSResolved.TicketTypeId = TSDest.TicketTypeId
				                    AND TSResolved.TicketStateBehaviorId = 3 /*Resolved*/ 
				                    AND TSResolved.CloseAfterSolution = 1
			                    )
		                    )
                    ORDER BY TT.Name";

            // Each row is split into a RelatedTicketRule part and a TicketTemplate part and
            // wrapped in one model. Dapper buffers the results by default, so they are read before
            // the scope is disposed.
            return conn.Query<RelatedTicketRule, TicketTemplate, RelatedTicketRuleModel>(query, (rule, template) =>
            {
                return new RelatedTicketRuleModel()
                {
                    RelatedTicketRule = rule,
                    TicketTemplate = template
                };
            },
                        new
                        {
                            stateId = stateId,
                             includeResolvedRulesForClosedState = includeResolvedRulesForClosedState
                        },
                        transaction: scope.Transaction);
        }
    }

    /// <summary>
    /// Returns the tColumn rows linked to the rule through RelatedTicketRuleColumn. A rule with no
    /// linked columns gives an empty sequence.
    /// </summary>
    public IEnumerable<tColumn> GetCopyColumns(int ruleId)
    {
        Log.Trace("{RuleId}", ruleId);

        using (var scope = dbContext.GetScope())
        {
            var conn = scope.Connection;
            var query = @"
                    select C.*
                    from RelatedTicketRuleColumn RTRC
                    JOIN tColumn C ON C.iColumnId = RTRC.ColumnId
                    WHERE RTRC.RelatedTicketRuleId = @ruleId";

            return conn.Query<tColumn>(query, new { ruleId = ruleId }, transaction: scope.Transaction);
        }
    }

    public MessageDataBaseModel GetSubjectDataModel(int ticketId, string query)
    {
        Log.Trace("{TicketId} {Query}", ticketId, query);

        using (var scope = dbContext.GetScope())
        {
            var conn = scope.Connection;

            // Runs the SQL text given by the caller with @ticketId bound, and maps the first row.
            // It returns null when there is no row and ignores any rows after the first.
            return conn.QueryFirstOrDefault<MessageDataBaseModel>(query, new { ticketId = ticketId }, scope.Transaction);
        }
    }

    public int Insert(RelatedTicketRule relatedTicketRule)
    {
        Log.Trace();

        using (var scope = dbContext.GetScope())
        {
            var conn = scope.Connection;
            
            // Contrib's Insert returns the new identity as a long, which is cast to int here.
            return (int)conn.Insert(relatedTicketRule, scope.Transaction);
        }
    }

    public void Update(RelatedTicketRule relatedTicketRule)
    {
        Log.Trace();

        using (var scope = dbContext.GetScope())
        {
            var conn = scope.Connection;

            // Contrib finds the row to update by the entity's key property. The bool result is
            // ignored.
            conn.Update(relatedTicketRule, scope.Transaction);
        }
    }

    public int InsertCopyColumn(RelatedTicketRuleColumn relatedTicketRuleColumn)
    {
        Log.Trace();

        using (var scope = dbContext.GetScope())
        {
            var conn = scope.Connection;

            // Returns the identity of the new link row, cast from long to int.
            return (int)conn.Insert(relatedTicketRuleColumn, scope.Transaction);
        }
    }
}
