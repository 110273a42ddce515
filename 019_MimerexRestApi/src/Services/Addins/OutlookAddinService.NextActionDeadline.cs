/*
 * Builds the display text for a ticket's next-action deadline from a dynamic model. The result is
 * a date converted to the person's local time and formatted with the short "g" pattern in their
 * culture, or a localized waiting note while the SLA is paused, or "-" when nothing applies.
 * Viewers limited to requester or participant scope read NextActionDeadlineForRequesterOnly
 * instead of NextActionDeadline.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.RestApi.Resources;
using Mimerex.RestApi.Services.Addins.Interfaces;
using Mimerex.RestApi.Services.Common;

namespace Mimerex.RestApi.Services.Addins
{
    internal partial class OutlookAddinService : BaseService, IOutlookAddinService
    {
        private string GetNextActionDeadline(dynamic model, tPerson person, bool onlyRequesterOrTicketParticipant, int? preferredLocaleId)
        {
            // Stays "-" when no branch matches, including when the deadline field for the viewer's
            // scope is null.
            string deadline = "-";
            // This branch is checked first, so for an internal target seen by a full-scope viewer
            // the date wins over any SLA-pause text below.
            if (model.IsNextActionInternalTarget && !onlyRequesterOrTicketParticipant)
            {
                deadline = Person.ConvertUtcToPersonLocal(person, model.NextActionDeadline).ToString("g", GetPersonCultureInfo(person, preferredLocaleId));
            }
            else if (model.IsSlaPaused && (!model.IsDeadlineSetManually || model.FirstReactionActId != null))
            {
                // Without a waiting act the text names the ticket state; with one it says the
                // ticket waits for the requester, lowercased.
                if (model.WaitingActId == null)
                    deadline = string.Format(Localization.UnknownDashStateName, model.TicketState);
                else
                    deadline = Localization.UnknownWaitingForRequester.ToLower();
            }
            else if (model.SlaPause && model.FirstReactionActId != null &&
                ((!onlyRequesterOrTicketParticipant && model.NextActionDeadline != null) ||
                 (onlyRequesterOrTicketParticipant && model.NextActionDeadlineForRequesterOnly != null)))
            {
                // Same date as the fallback branch, followed by a space and the text from
                // GetDeadlineCanVaryReason for this ticket.
                if (!onlyRequesterOrTicketParticipant && model.NextActionDeadline != null)
                {
                    deadline = Person.ConvertUtcToPersonLocal(person, model.NextActionDeadline).ToString("g", GetPersonCultureInfo(person, preferredLocaleId)) + " " +
                        GetDeadlineCanVaryReason(model.iHdTicketId, person, preferredLocaleId);
                }
                else if (onlyRequesterOrTicketParticipant && model.NextActionDeadlineForRequesterOnly != null)
                {
                    deadline = Person.ConvertUtcToPersonLocal(person, model.NextActionDeadlineForRequesterOnly).ToString("g", GetPersonCultureInfo(person, preferredLocaleId)) + " " +
                        GetDeadlineCanVaryReason(model.iHdTicketId, person, preferredLocaleId);
                }
            }
            else
            {
                // Fallback: picks the deadline field matching the viewer's scope.
                if (!onlyRequesterOrTicketParticipant && model.NextActionDeadline != null)
                {
                    deadline = Person.ConvertUtcToPersonLocal(person, model.NextActionDeadline).ToString("g", GetPersonCultureInfo(person, preferredLocaleId));
                }
                else if (onlyRequesterOrTicketParticipant && model.NextActionDeadlineForRequesterOnly != null)
                {
                    deadline = Person.ConvertUtcToPersonLocal(person, model.NextActionDeadlineForRequesterOnly).ToString("g", GetPersonCultureInfo(person, preferredLocaleId));
                }
            }

            return deadline;
        }
    }
}
