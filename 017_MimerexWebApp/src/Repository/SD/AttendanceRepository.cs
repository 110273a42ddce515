/*
 * Tracks a person's work-time intervals in tWorkTime, where a row with no dStop is the interval
 * that is currently open. Break reasons come from a semicolon-separated setting, and an open
 * interval whose note matches one of them counts as a break. Switching state closes the open
 * interval and opens a new one that carries the given note, using the connection and transaction
 * of the current ConnectionScope.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Dapper;

namespace Mimerex.WebApp.Repository.SD;

public class AttendanceRepository : IAttendanceRepository
{
    public IEnumerable<string> GetBreakReasons()
    {
        var breakReasonsStr = DbProperty.SDAttendanceBreakReason;
        if (string.IsNullOrEmpty(breakReasonsStr))
        {
            return new List<string>();
        }

        // Empty segments are dropped, so "Lunch;;Doctor;" yields only "Lunch" and "Doctor".
        return breakReasonsStr.Split(';', StringSplitOptions.RemoveEmptyEntries);
    }

    public bool IsBreakOn(int personId)
    {
        var breakReasons = GetBreakReasons();
        // With no configured reasons, no open interval can count as a break, so the database query
        // is skipped.
        if (!breakReasons.Any())
        {
            return false;
        }

        using var conn = ConnectionScope.Get();
        return conn.Connection.ExecuteScalar<bool>("SELECT bIsWorking = CASE WHEN EXISTS(SELECT 1 FROM tWorkTime WHERE liPersonId = @personId AND dStop IS NULL and mNotes in @reasons) THEN 1 ELSE 0 END",
            new { personId, reasons = breakReasons }, conn.Transaction);
    }

    public bool IsAttendanceOn(int personId)
    {
        using var conn = ConnectionScope.Get();
        return conn.Connection.Query("select iWorkTimeId from tWorkTime where liPersonId = @personId and dStop is null", new { personId }, conn.Transaction).Any();
    }
    public void FinishCurrentIntervalAndStartNew(int personId, string note)
    {
        using var conn = ConnectionScope.Get();
        conn.Connection.Execute(@"update tWorkTime set dStop=GETUTCDATE(),dStopped=GETUTCDATE(),liStoppedPersonId= @personId,
                    dModified= GETUTCDATE(),liModifiedPersonId= @personId where liPersonId= @personId and dStop is null", new { personId }, conn.Transaction);
        // This runs after the update has closed the person's open rows, so the not-exists guard
        // passes. The guard keeps a person from holding two open intervals at once.
        conn.Connection.Execute(@"
                insert into tWorkTime (liPersonId,dStart,mNotes,dCreated,liCreatedPersonId,dModified,liModifiedPersonId)
                select @personId, GETUTCDATE(), @note, GETUTCDATE(), @personId, GETUTCDATE(), @personId
                where not exists(select 1 from tWorkTime where liPersonId = @personId and dStop is null)", new { personId, note }, conn.Transaction);

    }
}
