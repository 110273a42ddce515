/*
 * Builds a "next action/deadline" text for a ticket model, picking which next-action text the
 * person sees from their role on that ticket. The same role flag is passed to
 * GetNextActionDeadline so both halves agree.
 */
using Mimerex.Rest.Api.Services.Addins.Request;
using Mimerex.Rest.Api.Services.Addins.Response;
using Mimerex.Rest.Api.Services.Common.Implementation;
using Mimerex.Rest.Api.Services.Common.Request;
using Mimerex.Rest.Api.Services.Common.Response;
using System.Web;

namespace Mimerex.Rest.Api.Services.Addins.Implementation
{
    internal partial class OutlookAddinService : BaseService, IOutlookAddinService
    {
        private string GetNextActionSummary(dynamic model, Mimerex.API.Common.Model.Database.tPerson person)
        {
            if (!string.IsNullOrEmpty(model.NextAction))
            {
                // True only when the person is a requester, requester manager or participant and
                // is not a solver, solver team member or approver; a requester who also solves
                // gets the full text.
                bool requesterOnly = (Mimerex.API.Common.PersonRights.IsRequesterOrRequesterManager(person.iPersonId, model.iHdTicketId)
                        || Mimerex.API.Common.PersonRights.IsTicketRequestParticipant(person.iPersonId, model.iHdTicketId))
                    && !(Mimerex.API.Common.PersonRights.IsTicketSolverTeamMember(person.iPersonId, model.iHdTicketId)
                        || Mimerex.API.Common.PersonRights.IsTicketSolver(person.iPersonId, model.iHdTicketId)
                        || Mimerex.API.Common.PersonRights.HaveTicketRole(person.iPersonId, model.iHdTicketId, null, Mimerex.API.Common.PersonRights.TicketRoles.TicketApprover, false));

                if (!requesterOnly)
                {
                    return model.NextAction + "/" + GetNextActionDeadline(model, person, requesterOnly);
                }

                // With no requester-only text, "-" stands in, giving "-/" plus the deadline.
                return (!string.IsNullOrEmpty(model.NextActionForRequesterOnly) ? model.NextActionForRequesterOnly : "-") + "/" + GetNextActionDeadline(model, person, requesterOnly);
            }

            // Keeps the two-part shape when no next action exists.
            return "-/-";
        }
    }
}
