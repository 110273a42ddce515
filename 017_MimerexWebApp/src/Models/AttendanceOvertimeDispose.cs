/*
 * Form model for creating, editing and removing a single WorkOvertimeDisposal record with
 * Dapper.Contrib Get, Insert and Update inside a connection scope. The parameterless constructor
 * prepares a new entry dated now, converted by the current person. The id constructor loads an
 * existing record into the form fields. Update and Remove reload the record by OvertimeDisposalId,
 * so it must be set first; casting a null id throws InvalidOperationException.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Dapper;
using Dapper.Contrib.Extensions;
using System;

namespace Mimerex.WebApp.Models
{
    public class AttendanceOvertimeDispose
    {
        public int PersonId { get; set; }
        public double Hours { get; set; }

        public CustomDateTimeModel OvertimeDate { get; set; }
        public string Notes { get; set; }
        public bool isEdit { get; set; }

        public int? OvertimeDisposalId { get; set; }

        public AttendanceOvertimeDispose()
        {
            // DateTime.Now is passed through the current person's local-to-UTC conversion to give
            // the default date.
            OvertimeDate = new CustomDateTimeModel(PersonPrincipal.CurrentPerson.ConvertLocalDateToUtc(DateTime.Now));
        }

        public AttendanceOvertimeDispose(int overtimeDisposalId)
        {
            // The stored record supplies every field, including its person, so an edit cannot move
            // the disposal to someone else.
            var overtimeDisposal = GetOvertimeDisposal(overtimeDisposalId);

            PersonId = overtimeDisposal.PersonId;
            Hours = overtimeDisposal.Hours;
            Notes = overtimeDisposal.Notes;
            OvertimeDate = new CustomDateTimeModel(overtimeDisposal.Date);
            OvertimeDisposalId = overtimeDisposalId;
        }

        public WorkOvertimeDisposal GetOvertimeDisposal(int overtimeDisposalId)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                return scope.Connection.Get<WorkOvertimeDisposal>(overtimeDisposalId);
            }
        }

        /// <summary>
        /// OvertimeDate.Value.Value must hold a date, or reading it throws. The creator is always
        /// the current user, whatever PersonId is set.
        /// </summary>
        public void Create()
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                var overtimeDisposal = new WorkOvertimeDisposal
                {
                    PersonId = PersonId,
                    Hours = Hours,
                    Date = OvertimeDate.Value.Value,
                    Notes = Notes,
                    CreatedByPersonId = PersonPrincipal.CurrentPersonId
                };

                scope.Connection.Insert(overtimeDisposal, scope.Transaction);
            }
        }

        /// <summary>
        /// Only hours, date and notes are copied onto the stored record; its person, creator and
        /// removal fields are left as stored.
        /// </summary>
        public void Update()
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                var overtimeDisposal = GetOvertimeDisposal((int)OvertimeDisposalId);

                overtimeDisposal.Hours = Hours;
                overtimeDisposal.Date = OvertimeDate.Value.Value;
                overtimeDisposal.Notes = Notes;

                scope.Connection.Update(overtimeDisposal, scope.Transaction);
            }
        }

        /// <summary>
        /// The row is not deleted. Setting RemovedDate and RemovedByPersonId is enough to hide it
        /// from the overtime disposal grid, whose query skips rows with a RemovedDate.
        /// </summary>
        public void Remove()
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                var overtimeDisposal = GetOvertimeDisposal((int)OvertimeDisposalId);

                overtimeDisposal.RemovedDate = PersonPrincipal.CurrentPerson.ConvertLocalDateToUtc(DateTime.Now);
                overtimeDisposal.RemovedByPersonId = PersonPrincipal.CurrentPersonId;

                scope.Connection.Update(overtimeDisposal, scope.Transaction);
            }
        }
    }
}
