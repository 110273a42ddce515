/*
 * Reads and writes the TicketRequestParticipant table with Dapper, plus joins to people, tickets,
 * section membership and per-person notification settings. Each method opens its own scope from
 * the injected context and runs its SQL on that scope's connection and transaction. The two check
 * methods return whether a matching row exists. The notification lookups build their SQL from the
 * channel flag and differ mainly in whether section settings come back with each person.
 */
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;

namespace Mimerex.API.SD.Repository
{
    internal class RequestParticipantRepository : Common.Repository.RepositoryBase, IRequestParticipantRepository
    {
        public RequestParticipantRepository(IDbContext dbContext) : base(dbContext)
        { }        

        public void Add(IEnumerable<TicketRequestParticipant> toAdd)
        {
            using (var scope = this.dbContext.GetScope())
            {
                // An empty sequence skips the database call entirely; otherwise every element is
                // passed in one Dapper.Contrib Insert call.
                if (toAdd.Any())
                {
                    scope.Connection.Insert(toAdd, scope.Transaction);
                }
            }
        }

        public bool IsTicketRequestParticipant(int personId, int ticketId)
        {
            Log.Trace($"IsTicketRequestParticipant {nameof(personId)}={personId}, {nameof(ticketId)}={ticketId}");
            using (var scope = this.dbContext.GetScope())
            {
                string sql = @"SELECT TOP 1 * FROM TicketRequestParticipant WHERE PersonId = @personId AND TicketId = @ticketId";
                // Dapper maps only the first column of the row to bool, and FirstOrDefault yields
                // false when no participant row matches.
                return scope.Connection.Query<bool>(sql, new { personId, ticketId }, scope.Transaction).FirstOrDefault();
            }
        }

        public bool IsTicketRequestParticipantManager(int personId, int ticketId)
        {
            Log.Trace($"{nameof(IsTicketRequestParticipantManager)} {nameof(personId)}={personId}, {nameof(ticketId)}={ticketId}");
            using (var scope = this.dbContext.GetScope())
            {
                // Matches when the given person is listed in PersonManager as manager of any
                // participant on the ticket, not when they are a participant themselves.
                string sql = @"
SELECT TOP 1 RP.TicketId, PM.ManagerPersonId 
FROM TicketRequestParticipant RP
	inner join PersonManager PM ON RP.PersonId = PM.EmployeePersonId
WHERE PM.ManagerPersonId = @personId AND RP.TicketId = @ticketId";
                return scope.Connection.Query<bool>(sql, new { personId, ticketId }, scope.Transaction).FirstOrDefault();
            }
        }

        public void Remove(IEnumerable<int> personIds, int ticketId)
        {
            Log.Trace($"{nameof(Remove)} {nameof(ticketId)}={ticketId}");
            using (var scope = this.dbContext.GetScope())
            {
                // An empty id list returns without touching the database.
                if (personIds.Any())
                {
                    // Dapper expands the enumerable bound to "in @personIds" into one parameter
                    // per id, so only the listed people are removed from this ticket.
                    string query = "DELETE FROM TicketRequestParticipant WHERE TicketId = @ticketId and PersonId in @personIds";
                    scope.Connection.Execute(query, new { ticketId, personIds }, scope.Transaction);
                }
            }
        }

        public IEnumerable<tPerson> Get(int ticketId)
        {
            Log.Trace($"{nameof(Get)} {nameof(ticketId)}={ticketId}");
            using (var scope = this.dbContext.GetScope())
            {
                // The left join keeps one row per participant row even when no tPerson matches,
                // and results are ordered by the person's name.
                string sql = "select P.* from TicketRequestParticipant TRP left join tPerson P on TRP.PersonId = P.iPersonId where TicketId = @ticketId order by P.sPerson";
                // Dapper buffers by default, so rows are read before the scope is disposed at the
                // end of the using block.
                return scope.Connection.Query<tPerson>(sql, new { ticketId }, scope.Transaction);
            }
        }

        public IEnumerable<PersonWithSectionSettings> GetWithSectionSettings(int ticketId, bool teams = false)
        {
            Log.Trace($"{nameof(GetWithSectionSettings)} - {nameof(ticketId)}={ticketId}");
            // Picks one of two fixed preference names, which is spliced into the SQL text as a
            // literal below.
            string profileName = teams ? "Software\\ALC\\Service Desk\\SendNotificationByTeams" : "Software\\ALC\\Service Desk\\SendNotificationByEmail";
            using (var scope = this.dbContext.GetScope())
            {
                // Keeps participants who belong to the ticket's section, are not removed, hidden
                // or disabled, and are not the ticket's own user. For email they also need an
                // address in either column. The preference check differs by channel: email accepts
                // IntValue 1 or no ProfileValue row at all, while Teams needs an explicit 1. For
                // example, a person with no stored preference is returned for email but not for
                // Teams.
                string sql =
                    @"SELECT P.*, SP.*
                    FROM TicketRequestParticipant TRP
                    INNER JOIN tHdTicket T ON T.iHdTicketId = TRP.TicketId
                    INNER JOIN vHdSectionPerson SP ON TRP.PersonId = SP.liHdSectionPersonPersonId AND SP.liHdSectionPersonHdSectionId = T.liHdTicketHdSectionId
                    INNER JOIN tPerson P ON P.iPersonId = SP.liHdSectionPersonPersonId AND P.dPersonRemoved IS NULL AND P.bHidden = 0
                    LEFT JOIN ProfileValue PV ON PV.ValueName = '" + profileName + @"' AND PV.PersonId = P.iPersonId AND [Backup] = 0
                    where TRP.TicketId = @ticketId
	                    AND P.iPersonId != T.liHdTicketUserPersonId 
                        " + (teams ? "" : " AND ISNULL(P.sPersonEmail, P.Email2) IS NOT NULL ") + @"
	                    AND P.bPersonAccountDisabled = 0
                        AND (PV.IntValue = 1 " + (teams ? "" : "OR PV.IntValue IS NULL") + ")";
                // Every column before the first liHdSectionPersonHdSectionId fills tPerson and the
                // rest fill vHdSectionPerson, so the SELECT order P.* then SP.* must hold.
                return scope.Connection.Query<tPerson, vHdSectionPerson, PersonWithSectionSettings>(sql,
                    (person, settings) => new PersonWithSectionSettings
                    {
                        Person = person,
                        Settings = settings
                    }, new { ticketId }, scope.Transaction, true, splitOn: "liHdSectionPersonHdSectionId");
            }
        }

        public IEnumerable<tPerson> GetExceptRequester(int ticketId, bool teams = false)
        {
            Log.Trace($"{nameof(GetExceptRequester)} - {nameof(ticketId)}={ticketId}");
            string profileName = teams ? "Software\\ALC\\Service Desk\\SendNotificationByTeams" : "Software\\ALC\\Service Desk\\SendNotificationByEmail";
            using (var scope = this.dbContext.GetScope())
            {
                // Applies the same filters as GetWithSectionSettings, but section membership is
                // tested in WHERE, and only person columns are returned.
                string sql = @"
                    SELECT P.*
				    FROM TicketRequestParticipant TRP
				    JOIN tHdTicket T ON T.iHdTicketId=TRP.TicketId
				    JOIN tPerson P ON P.iPersonId=TRP.PersonId
				    JOIN vHdSectionPerson HSP ON HSP.liHdSectionPersonHdSectionId = T.liHdTicketHdSectionId
				    LEFT JOIN ProfileValue PV ON PV.ValueName = '" + profileName + @"' AND PV.PersonId=P.iPersonId AND [Backup] = 0
				    WHERE TRP.TicketId = @ticketId 
					    AND P.iPersonId != T.liHdTicketUserPersonId 
					    AND P.dPersonRemoved IS NULL
					    AND P.bHidden = 0
                        AND P.bPersonAccountDisabled = 0
					    " + (teams ? "" : "AND ISNULL(P.sPersonEmail, P.Email2) IS NOT NULL ") + @" 
					    AND HSP.liHdSectionPersonPersonId=P.iPersonId
					    AND (PV.IntValue = 1 " + (teams ? "" : "OR PV.IntValue IS NULL") + ")";
                return scope.Connection.Query<tPerson>(sql, new
                {
                    ticketId
                }, scope.Transaction);
            }
        }
    }
}
