/*
 * Builds the "next action/deadline" text for an item in the dynamic model, choosing what to show
 * from the person's roles on it; the deadline part comes from GetNextActionDeadline, which is told
 * whether the person is requester-only.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.RestApi.Config;
using Mimerex.RestApi.Services.Addins.Interfaces;
using Mimerex.RestApi.Services.Common;
using Dapper;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using System.Linq.Expressions;

namespace Mimerex.RestApi.Services.Addins
{
    internal partial class OutlookAddinService : BaseService, IOutlookAddinService
    {
        #region GET

        #region Next action

        private string GetNextActionSummary(dynamic model, tPerson person, int? preferredLocaleId)
        {
            // With no next action the result is "-/-" and no rights are checked, e.g. a null or ""
            // NextAction.
            if ( string.IsNullOrEmpty(model.NextAction)) return "-/-";

            // Requester-only means holding a requester role while being none of solver team
            // member, solver, solver group member or approver.
            bool isRequesterOnly = PersonRights.IsTicketAnyRequesterRole(person.iPersonId, model.iHdTicketId)
                && !(PersonRights.IsTicketSolverTeamMember(person.iPersonId, model.iHdTicketId)
                    || PersonRights.IsTicketSolver(person.iPersonId, model.iHdTicketId)
                    || PersonRights.IsTicketSolverGroupMember(person.iPersonId, model.iHdTicketId)
                    || PersonRights.HaveTicketRole(person.iPersonId, model.iHdTicketId, null, PersonRights.TicketRoles.Approver, false));

            if (!isRequesterOnly)
                return model.NextAction + "/" + GetNextActionDeadline(model, person, isRequesterOnly, preferredLocaleId);

            // Requester-only viewers see NextActionForRequesterOnly instead, or "-" when it is
            // empty, so the result looks like "-/deadline".
            return (string.IsNullOrEmpty(model.NextActionForRequesterOnly) ? "-" : model.NextActionForRequesterOnly) + "/" + GetNextActionDeadline(model, person, isRequesterOnly, preferredLocaleId);
        }

        #endregion

        #endregion
    }
}
