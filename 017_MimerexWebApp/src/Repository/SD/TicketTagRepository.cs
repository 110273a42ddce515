/*
 * Reads a person's localized ticket tag types and sets or clears that person's tag on a group of
 * tickets. SetTag picks its path from ticketTagTypeId. A value upserts one TicketTag row per
 * ticket for the person; null deletes the person's tag rows on those tickets. Each path opens its
 * own ConnectionScope and runs on its connection and transaction.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Dapper;
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.SD
{
    public class TicketTagRepository : ITicketTagRepository
    {
        public IEnumerable<TicketTagType> GetTicketTagTypes(tPerson person)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // The where clause tests the joined name table. So only tag types that have a name row
            // for the person's locale are returned.
            var sqlExpression = @"
                    select TTT.id, TTT.Color, TTTL.Name from TicketTagType TTT 
                    left join TicketTagTypeLoc TTTL on TTT.id = TTTL.TicketTagTypeId 
                    where TTTL.LocaleId = @localeId
                ";
            return scope.Connection.Query<TicketTagType>(sqlExpression, new { localeId = person.LocaleId() }, scope.Transaction);
        }

        public void SetTag(int personId, int? ticketTagTypeId, IEnumerable<int> ticketIds)
        {
            if (ticketTagTypeId.HasValue)
            {
                using ScopeInfo scope = ConnectionScope.Get();
                // Matches on the ticket and person pair. An existing row has its tag type
                // replaced; otherwise a new row is inserted, so this path keeps one row per pair.
                string sqlExpression = @"MERGE INTO TicketTag AS TARGET 
            USING (
            VALUES
                (@TicketId, @PersonId, @TicketTagTypeId)
            ) AS SOURCE (TicketId, PersonId, TicketTagTypeId)
            ON SOURCE.TicketId = TARGET.TicketId and SOURCE.PersonId = TARGET.PersonId
            WHEN MATCHED THEN
            UPDATE SET TicketTagTypeId = @TicketTagTypeId
            WHEN NOT MATCHED THEN
            INSERT (TicketId, PersonId, TicketTagTypeId)
            VALUES (SOURCE.TicketId, SOURCE.PersonId, SOURCE.TicketTagTypeId);
            ";

                List<TicketTag> models = new List<TicketTag>();
                foreach (int ticketId in ticketIds)
                {
                    models.Add(new TicketTag() { PersonId = personId, TicketId = ticketId, TicketTagTypeId = ticketTagTypeId.Value });
                }
                // Passing a list makes Dapper run the MERGE once per element, binding each model's
                // properties. An empty ticketIds runs nothing.
                scope.Connection.Execute(sqlExpression, models, scope.Transaction);
            }
            else
            {
                using ScopeInfo scope = ConnectionScope.Get();
                // Dapper expands ticketIds into an IN list. Rows are removed whatever tag type
                // they hold.
                scope.Connection.Execute("delete TicketTag where PersonId = @personId and TicketId in @ticketIds", new { personId, ticketIds }, scope.Transaction);
            }
        }
    }
}
