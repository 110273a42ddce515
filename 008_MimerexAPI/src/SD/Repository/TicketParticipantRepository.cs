/*
 * Reads and maintains the people attached to a ticket through TicketRequestParticipant and answers
 * checks on whether a person is a participant or manages one. Each method takes a scope from the
 * database context and runs its query on that scope's connection and transaction. Two queries
 * select the participants to notify, and both switch their email and profile-value filters on a
 * teams flag.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.API.SD.Repository;

internal class TicketParticipantRepository(IDbContext dbContext) : RepositoryBase(dbContext), ITicketParticipantRepository
{
    public IEnumerable<tPerson> Get(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        using var scope = dbContext.GetScope();
        
        // The left join keeps a participant row even when no tPerson matches it. Results are
        // sorted by sPerson.
        string sqlQuery = @"select P.* from TicketRequestParticipant TRP
                            left join tPerson P on TRP.PersonId = P.iPersonId
                            where TicketId = @ticketId order by P.sPerson";

        return scope.Connection.Query<tPerson>(sqlQuery, new { ticketId = ticketId }, transaction: scope.Transaction);
    }
    public void Add(IEnumerable<TicketRequestParticipant> idsToAdd)
    {
        Log.Trace("");
        using var scope = dbContext.GetScope();
        
        // Dapper.Contrib's Insert given a collection inserts one row per item.
        scope.Connection.Insert(idsToAdd, transaction: scope.Transaction);
    }
    
    public void Remove(int ticketId, IEnumerable<int> idsToRemove)
    {
        Log.Trace("{TicketId}", ticketId);
        using var scope = dbContext.GetScope();

        // A hard delete limited to the given ticket, so people not listed stay attached.
        string sqlQuery = @"DELETE FROM TicketRequestParticipant WHERE TicketId = @ticketId and PersonId in @idsToRemove";
        
        scope.Connection.Execute(sqlQuery, new { ticketId, idsToRemove }, transaction: scope.Transaction);
    }
    
    public bool IsTicketParticipant(int personId, int ticketId)
    {
        Log.Trace("{PersonId} {TicketId}", personId, ticketId);
        using var scope = dbContext.GetScope();

        var sqlQuery = $"SELECT TOP 1 * FROM TicketRequestParticipant WHERE PersonId = @personId AND TicketId = @ticketId";
        // FirstOrDefault gives false when the person has no participant row for the ticket.
        return scope.Connection.Query<bool>(sqlQuery, new { personId = personId, ticketId = ticketId }, transaction: scope.Transaction).FirstOrDefault();
    }
    
    public bool IsTicketParticipantManager(int personId, int ticketId)
    {
        Log.Trace("{PersonId} {TicketId}", personId, ticketId);
        using var scope = dbContext.GetScope();
      
        // Finds a row only when the given person is recorded in PersonManager as manager of at
        // least one participant of the ticket. With no such row, FirstOrDefault gives false.
        string sqlQuery = @" 
SELECT TOP 1 TRP.TicketId, PM.ManagerPersonId 
FROM TicketRequestParticipant TRP
	inner join PersonManager PM ON TRP.PersonId = PM.EmployeePersonId
WHERE PM.ManagerPersonId = @personId AND TRP.TicketId = @ticketId";
        return scope.Connection.Query<bool>(sqlQuery, new { personId = personId, ticketId = ticketId }, transaction: scope.Transaction).FirstOrDefault();
        
    }
    
    public IEnumerable<PersonWithSectionSettings> GetWithSectionSettings(int ticketId, bool teams = false)
    {
        Log.Trace("{TicketId} {Teams}", ticketId, teams);
        using var scope = dbContext.GetScope();
        // Selects participants to notify. A person must belong to the ticket's section through
        // vHdSectionPerson, must not be removed, hidden or disabled, and must not be the ticket's
        // liHdTicketUserPersonId person. With teams false, the person also needs an email in
        // sPersonEmail or Email2 and counts as opted in when the profile value is missing. With
        // teams true, only an explicit IntValue of 1 passes.
        string sqlQuery = $@"SELECT P.*, SP.*
                    FROM TicketRequestParticipant TRP
                    INNER JOIN tHdTicket T ON T.iHdTicketId = TRP.TicketId
                    INNER JOIN vHdSectionPerson SP ON TRP.PersonId = SP.liHdSectionPersonPersonId AND SP.liHdSectionPersonHdSectionId = T.liHdTicketHdSectionId
                    INNER JOIN tPerson P ON P.iPersonId = SP.liHdSectionPersonPersonId AND P.dPersonRemoved IS NULL AND P.bHidden = 0
                    LEFT JOIN ProfileValue PV ON PV.ValueName = @valueName AND PV.PersonId = P.iPersonId AND [Backup] = 0
                    where TRP.TicketId = @ticketId
	                    AND P.iPersonId != T.liHdTicketUserPersonId 
                        {(teams ? string.Empty : " AND ISNULL(P.sPersonEmail, P.Email2) IS NOT NULL ")}
	                    AND P.bPersonAccountDisabled = 0
                        AND (PV.IntValue = 1 {(teams ? string.Empty : "OR PV.IntValue IS NULL")})";

        // splitOn tells Dapper that columns from liHdSectionPersonHdSectionId onward fill the
        // vHdSectionPerson object. The profile value name looked up also depends on teams.
        return scope.Connection.Query<tPerson, vHdSectionPerson, PersonWithSectionSettings>(sqlQuery, (person, settings) => new PersonWithSectionSettings
        {
            Person = person,
            Settings = settings
        }, splitOn: "liHdSectionPersonHdSectionId", param: new { ticketId = ticketId, valueName = NotificationUtil.GetProfileValueItemName(teams) }, transaction: scope.Transaction);
    }

    public IEnumerable<tPerson> GetExceptRequester(int ticketId, bool teams = false)
    {
        Log.Trace("{TicketId} {Teams}", ticketId, teams);
        using var scope = dbContext.GetScope();
        // Uses the same filters as GetWithSectionSettings, but matches the section person in WHERE
        // rather than in the join and returns only the person columns.
        string sqlQuery = $@"
                    SELECT P.*
				    FROM TicketRequestParticipant TRP
				    JOIN tHdTicket T ON T.iHdTicketId=TRP.TicketId
				    JOIN tPerson P ON P.iPersonId=TRP.PersonId
				    JOIN vHdSectionPerson HSP ON HSP.liHdSectionPersonHdSectionId = T.liHdTicketHdSectionId
				    LEFT JOIN ProfileValue PV ON PV.ValueName = @valueName AND PV.PersonId=P.iPersonId AND [Backup] = 0
				    WHERE TRP.TicketId = @ticketId 
					    AND P.iPersonId != T.liHdTicketUserPersonId 
					    AND P.dPersonRemoved IS NULL
					    AND P.bHidden = 0
                        AND P.bPersonAccountDisabled = 0
					    {(teams ? string.Empty : "AND ISNULL(P.sPersonEmail, P.Email2) IS NOT NULL ")} 
					    AND HSP.liHdSectionPersonPersonId=P.iPersonId
					    AND (PV.IntValue = 1 {(teams ? string.Empty : "OR PV.IntValue IS NULL")})";
        return scope.Connection.Query<tPerson>(sqlQuery, new
        {
            ticketId = ticketId,
            valueName = NotificationUtil.GetProfileValueItemName(teams)
        }, transaction: scope.Transaction);
    }
}
