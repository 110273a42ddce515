/*
 * Tracks a person's open work-time interval in tWorkTime, where a row whose stop time is null is
 * the interval in progress. Break reasons come from a semicolon-separated configuration property,
 * and a person counts as on break when an open interval's note matches one of those reasons.
 * FinishCurrentIntervalAndStartNew closes any open interval and then opens a new one with the
 * given note. Every query runs on the connection and transaction of the current connection scope.
 */
#nullable enable

using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Repository.SD.Implementation
{
    public class AttendanceRepository : IAttendanceRepository
    {
        private const string IS_BREAK_QUERY = @"
SELECT
bIsWorking = CASE WHEN EXISTS(
    SELECT 1 
    FROM tWorkTime 
    WHERE 
        liPersonId = @personId 
        AND dStop IS NULL
        and mNotes in @reasons)
THEN 1 
ELSE 0 
END";
        private const string HAS_WORK_INTERVAL_QUERY = @"
select iWorkTimeId 
from tWorkTime 
where liPersonId = @personId 
and dStop is null";
        private const string END_CURRENT_INTERVAL_QUERY = @"
update tWorkTime set dStop=GETUTCDATE(),dStopped=GETUTCDATE(),liStoppedPersonId= @personId,
                    dModified= GETUTCDATE(),liModifiedPersonId= @personId where liPersonId= @personId and dStop is null";
        /// <summary>
        /// The statement ends with "where not exists" and is completed by the caller, which appends
        /// the subquery that checks for an open interval.
        /// </summary>
        private const string START_WORK_QUERY = @"
                insert into tWorkTime (liPersonId,dStart,mNotes,dCreated,liCreatedPersonId,dModified,liModifiedPersonId)
                select @personId, GETUTCDATE(), @note, GETUTCDATE(), @personId, GETUTCDATE(), @personId
                where not exists";

        public IEnumerable<string> GetBreakReasons()
        {
            string reasons = DbProperty.SDAttendanceBreakReason;
            // Empty entries are dropped, so "Lunch;;Doctor;" yields two reasons. A null or empty
            // property yields an empty list.
            return string.IsNullOrEmpty(reasons) ? new List<string>() : reasons.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public bool IsBreakOn(int personId)
        {
            var reasons = GetBreakReasons();
            // With no configured reasons nobody can be on break, so the query is skipped.
            if (!reasons.Any()) return false;

            using (ScopeInfo scopeInfo = ConnectionScope.Get())
            {
                return scopeInfo.Connection.ExecuteScalar<bool>(
                    IS_BREAK_QUERY,
                    new
                    {
                        personId,
                        reasons = reasons
                    }, scopeInfo.Transaction);
            }
        }

        public bool IsAttendanceOn(int personId)
        {
            using (ScopeInfo scopeInfo = ConnectionScope.Get())
            {
                // Any row is an open interval, so a non-empty result means attendance is on.
                return scopeInfo.Connection.Query(
                    HAS_WORK_INTERVAL_QUERY, new { personId }, scopeInfo.Transaction, true).Any();
            }
        }

        public void FinishCurrentIntervalAndStartNew(int personId, string note)
        {
            using (ScopeInfo scopeInfo = ConnectionScope.Get())
            {
                // The open interval must be closed first. The insert below only runs when no open
                // interval exists, so without this update it would insert nothing while one is
                // open.
                scopeInfo.Connection.Execute(END_CURRENT_INTERVAL_QUERY, new { personId }, scopeInfo.Transaction);
                scopeInfo.Connection.Execute(
                    START_WORK_QUERY + " (select 1 from tWorkTime where liPersonId = @personId and dStop is null)", new { personId, note }, scopeInfo.Transaction);
            }
        }
    }
}
