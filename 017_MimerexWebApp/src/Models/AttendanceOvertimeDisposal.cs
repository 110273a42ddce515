/*
 * Represents whose overtime disposals are being viewed, creates the grid for them, and answers
 * whether the current user may see or add disposals. Each answer comes from a SQL query whose
 * result is cached for two hours. The cache key contains both the viewed person and the current
 * user, so answers for different viewers never mix. The constructor loads the grid state first,
 * then sets the grid's person and add permission. That step runs the add check at construction
 * time.
 */
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using System;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    public class AttendanceOvertimeDisposal
    {
        public int PersonId { get; set; }
        public AttendanceOvertimeDisposalGrid grid { get; set; }
        public int? AttendancePersonId { get; set; }
        public int? AttendanceMonth { get; set; }
        public int? AttendanceYear { get; set; }
        public string AttendanceTab { get; set; }

        public AttendanceOvertimeDisposal(int personId)
        {
            PersonId = personId;
            grid = new AttendanceOvertimeDisposalGrid();
            grid.LoadState();
            grid.PersonId = personId;
            grid.CanAddOvertimeDisposal = CanAddOvertimeDisposal();
        }

        /// <summary>
        /// A person may always see their own disposals, and this case skips the cache and the
        /// database. Otherwise access is granted to any manager of the person in PersonManager at
        /// any distance, or to a member of the role matched case- and accent-insensitively.
        /// FirstOrDefault yields false if the query returns no row.
        /// </summary>
        public bool CanSeeOvertimeDisposal()
        {
            if (PersonId == PersonPrincipal.CurrentPersonId)
                return true;

            return CacheUtil.GetOrCreateCachedItem(
                    $"CanSeeOvertimeDisposalOD_P{PersonId}_M{PersonPrincipal.CurrentPersonId}",
                    () =>
                    {
                        using (ScopeInfo scope = ConnectionScope.Get())
                        {
                            var query = @"SELECT Access = CAST(CASE WHEN 
                @CurrentPersonId IN (SELECT ManagerPersonId FROM PersonManager WHERE EmployeePersonId = @PersonId) OR
                @CurrentPersonId IN (
                SELECT trp.liRolePersonPersonId 
                FROM tRolePerson trp 
                JOIN tRole tr ON trp.liRolePersonRoleId = tr.iRoleId 
                WHERE tr.sRole = 'Attendance administrators' COLLATE Latin1_General_CI_AI AND trp.liRolePersonPersonId = @CurrentPersonId)
                THEN 1 ELSE 0 END AS bit)
                ";
                            return scope.Connection.Query<bool>(query, new {
                            CurrentPersonId = PersonPrincipal.CurrentPersonId, PersonId = this.PersonId}, scope.Transaction).FirstOrDefault();
                        }
                    },
                    TimeSpan.FromHours(2));
        }

        /// <summary>
        /// Stricter than the see check: only a direct manager (Distance = 1) qualifies. People with
        /// no manager rows may add for themselves, and role members always may. Someone who has a
        /// manager cannot add for themselves. The key prefix differs from the see check so both can
        /// be cached for the same pair.
        /// </summary>
        public bool CanAddOvertimeDisposal()
        {
            return CacheUtil.GetOrCreateCachedItem(
                    $"CanAddOvertimeDisposal_P{PersonId}_M{PersonPrincipal.CurrentPersonId}",
                    () =>
                    {
                        using (ScopeInfo scope = ConnectionScope.Get())
                        {
                            var query = @"SELECT Access = CAST(
                    CASE WHEN @CurrentPersonId IN (
                        SELECT ManagerPersonId 
                        FROM PersonManager 
                        WHERE (EmployeePersonId = @PersonId) AND (PersonManager.Distance = 1)
                    )
                    OR (@CurrentPersonId = @PersonId AND @CurrentPersonId NOT IN (
                        SELECT EmployeePersonId 
                        FROM PersonManager
                    ))
                    OR (@CurrentPersonId IN (SELECT trp.liRolePersonPersonId
                        FROM tRolePerson trp 
                        JOIN tRole tr ON trp.liRolePersonRoleId = tr.iRoleId 
                        WHERE tr.sRole = 'Attendance administrators' COLLATE Latin1_General_CI_AI AND trp.liRolePersonPersonId = @CurrentPersonId))
                    THEN 1 
                    ELSE 0 
                    END AS bit
                )";
                            return scope.Connection.Query<bool>(query, new
                            {
                                CurrentPersonId = PersonPrincipal.CurrentPersonId, PersonId = this.PersonId
                            }, scope.Transaction).FirstOrDefault();
                        }
                    },
                    TimeSpan.FromHours(2));
        }
    }
}
