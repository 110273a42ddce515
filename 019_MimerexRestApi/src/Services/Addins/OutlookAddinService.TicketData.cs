/*
 * Builds the label and value rows that the Outlook add-in shows for a ticket, and resolves the
 * author of an incoming email. GetGeneralDataAsync loads a ticket detail model and works out the
 * viewer's role flags. It then appends rows in a fixed display order, passing most of them through
 * AddIfVisible, which asks ShowColumn whether the column is allowed and turns empty values into a
 * dash. GetHeaderDataAsync builds a shorter header from a separate repository model. Dates are
 * converted from UTC to the viewer's local time and printed in the viewer's culture, which
 * GetPersonCultureInfo picks from the person and an optional preferred locale.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD;
using Mimerex.API.SD.Model;
using Mimerex.Context.DB;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Models;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Repositories.Addins.Interfaces;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Mimerex.RestApi.Resources;
using Mimerex.RestApi.Services.Addins.Interfaces;
using Mimerex.RestApi.Services.SD.Interfaces;
using Mimerex.RestApi.Services.Common;
using Microsoft.Graph.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Person = Mimerex.API.Common.Person;

namespace Mimerex.RestApi.Services.Addins
{
    internal partial class OutlookAddinService : BaseService, IOutlookAddinService
    {
        /// <summary>
        /// Resolves the author of an act from a mail sender. When an address is present, the author
        /// is the person that GetByEmailUnique matches to it; otherwise, or when no person matches,
        /// the author is a guest from Person.GetGuest. The guest takes the sender's address and
        /// display name, and the address stands in for an empty name. With no sender or no email
        /// object, the guest is returned as GetGuest built it.
        /// </summary>
        private tPerson PrepareActAuthor(Recipient sender)
        {
            tPerson actAuthor = null;
            var e = sender?.EmailAddress;
            if (e != null && !string.IsNullOrEmpty(e.Address))
                actAuthor = personService.GetByEmailUnique(e.Address);
            if (actAuthor == null)
            {
                actAuthor = Person.GetGuest();
                // If the email object exists but its address was empty, the guest still takes that
                // empty address.
                if (e != null)
                {
                    actAuthor.sPersonEmail = e.Address;
                    actAuthor.sPerson = !string.IsNullOrEmpty(e.Name) ? e.Name : e.Address;
                }
            }
            return actAuthor;
        }


        /// <summary>
        /// Returns the rows of the General tab. The order of the Add calls below is the order in
        /// which the rows appear.
        /// </summary>
        private async Task<List<TicketData>> GetGeneralDataAsync(int ticketId, tPerson person, int? preferredLocaleId, CancellationToken cancellationToken)
        {
            var culture = GetPersonCultureInfo(person, preferredLocaleId);
            int localeId = culture.LCID;
            int personId = person.iPersonId;
            // The time zone is used only for custom column values; a person without one falls back
            // to the database default.
            string timeZone = person.TimeZone ?? DbProperty.DefaultTimeZone;


            var list = new List<TicketData>();

            // The throw turns a missing ticket for this id and locale into NotFoundException
            // before any rights checks run.
            var model = await outlookAddinRepository.GetTicketGeneralDataAsync(ticketId, localeId, cancellationToken)
                  ?? throw new NotFoundException();

            // Normalized to an empty string, which makes IsInDisplayFields return false, so gated
            // columns can then be opened only through the solver-role flag.
            model.sHdSectionUserShowFields ??= string.Empty;

            // True only for someone outside the ticket's solver team who is a request participant
            // or the requester. When it is true, the notices, work time and follower rows are left
            // out.
            bool isSolver = !PersonRights.IsTicketSolverTeamMember(personId, ticketId) && (PersonRights.IsTicketRequestParticipant(personId, ticketId) || model.liHdTicketUserPersonId == personId);
            // Broader than isSolver: a solver or owner role in any section, request participation,
            // or being the requester each shows the participants row.
            bool isFollower =
                PersonRights.IsAnySectionRoleMember(personId, PersonRights.SectionRoles.IsSectionSolver | PersonRights.SectionRoles.IsSectionOwner) ||
                PersonRights.IsTicketRequestParticipant(personId, ticketId) ||
                model.liHdTicketUserPersonId == personId;

            bool requestedForDifferent = PersonRights.IsTicketRequestedForDifferent(ticketId);
            // Passed to ShowColumn as hasAnySolverTeamRole, so it both unlocks the role-gated
            // columns and turns on the custom columns at the end.
            bool showCustomColumns = ticketRepository.ShowCustomColumns(ticketId, personId);

            AddIfVisible(ticketId, model.TicketProcessId, personId, "sHdTicketUser", Localization.Requester, model.sHdTicketUser, model.sHdSectionUserShowFields, showCustomColumns, ref list);

            if (requestedForDifferent)
            {
                // This row has no visibility check, and a null name becomes an empty string rather
                // than a dash.
                list.Add(new TicketData(Localization.RequestedForShort, model.RequestedForPersonName ?? string.Empty));
            }

            if (isFollower)
            {
                // Example: with 3 participants the label gets " (3)" and the value is the first
                // name followed by ", ..."; with 1 it is " (1)" and just the name; with none the
                // value is a dash.
                if (model.TicketParticipantsCount > 0)
                {
                    string participantName = model.FirstTicketParticipant + (model.TicketParticipantsCount > 1 ? ", ..." : "");
                    list.Add(new TicketData(Localization.TicketParticipants + " (" + model.TicketParticipantsCount.ToString() + ")", participantName));
                }
                else
                {
                    list.Add(new TicketData(Localization.TicketParticipants, "-"));
                }
            }

            AddIfVisible(ticketId, model.TicketProcessId, personId, "SolverGroup", Localization.SolverGroup, model.SolverGroup, model.sHdSectionUserShowFields, showCustomColumns, ref list);
            AddIfVisible(ticketId, model.TicketProcessId, personId, "sHdTicketSolverPerson", Localization.Solver, model.sHdTicketSolverPerson, model.sHdSectionUserShowFields, showCustomColumns, ref list);
            AddIfVisible(ticketId, model.TicketProcessId, personId, "sHdSection", Localization.Section, model.sHdSection, model.sHdSectionUserShowFields, showCustomColumns, ref list);
            AddIfVisible(ticketId, model.TicketProcessId, personId, "processOnTicket", Localization.Process, model.processOnTicket, model.sHdSectionUserShowFields, showCustomColumns, ref list);
            AddIfVisible(ticketId, model.TicketProcessId, personId, "sHdTicketSla", Localization.Sla, model.sHdTicketSla, model.sHdSectionUserShowFields, showCustomColumns, ref list);
            // The deadline, internal target and next action texts are computed before AddIfVisible
            // checks visibility, so they run even when the row ends up hidden.
            AddIfVisible(ticketId, model.TicketProcessId, personId, "StringDeadline", Localization.Deadline, GetDeadline(model, person, preferredLocaleId), model.sHdSectionUserShowFields, showCustomColumns, ref list);
            AddIfVisible(ticketId, model.TicketProcessId, personId, "Priority", Localization.Priority, model.Priority, model.sHdSectionUserShowFields, showCustomColumns, ref list);
            AddIfVisible(ticketId, model.TicketProcessId, personId, "TicketState", Localization.State, model.TicketState, model.sHdSectionUserShowFields, showCustomColumns, ref list);
            AddIfVisible(ticketId, model.TicketProcessId, personId, "InternalTargetSummary", Localization.InternalTargetAndDeadline, GetInternalTargetSummary(model, person, preferredLocaleId), model.sHdSectionUserShowFields, showCustomColumns, ref list);
            AddIfVisible(ticketId, model.TicketProcessId, personId, "NextActionSummary", Localization.NextActionTargetAndDeadline, GetNextActionSummary(model, person, preferredLocaleId), model.sHdSectionUserShowFields, showCustomColumns, ref list);

            if (!isSolver)
            {

                AddIfVisible(ticketId, model.TicketProcessId, personId, "mHdTicketNotice", Localization.Notices, model.mHdTicketNotice, model.sHdSectionUserShowFields, showCustomColumns, ref list);
            }

            AddIfVisible(ticketId, model.TicketProcessId, personId, "dHdTicket", Localization.Created, model.dHdTicket, model.sHdSectionUserShowFields, person, preferredLocaleId, showCustomColumns, ref list);
            // A null order prints as 0 rather than a dash, because GetValueOrDefault supplies 0
            // before ValueOrDash sees the value.
            AddIfVisible(ticketId, model.TicketProcessId, personId, "iHdTicketSolverOrder", Localization.Order, model.iHdTicketSolverOrder.GetValueOrDefault().ToString(), model.sHdSectionUserShowFields, showCustomColumns, ref list);
            AddIfVisible(ticketId, model.TicketProcessId, personId, "RelatedAccount", Localization.RelatedOrganization, model.RelatedAccount, model.sHdSectionUserShowFields, showCustomColumns, ref list);
            AddIfVisible(ticketId, model.TicketProcessId, personId, "sHdTicketDeviceCode", Localization.DeviceCode, model.sHdTicketDeviceCode, model.sHdSectionUserShowFields, showCustomColumns, ref list);
            AddIfVisible(ticketId, model.TicketProcessId, personId, "dHdTicketResolved", Localization.Resolved, model.dHdTicketResolved, model.sHdSectionUserShowFields, person, preferredLocaleId, showCustomColumns, ref list);
            AddIfVisible(ticketId, model.TicketProcessId, personId, "ClosedDate", Localization.Closed, model.ClosedDate, model.sHdSectionUserShowFields, person, preferredLocaleId, showCustomColumns, ref list);

            if (!isSolver)
            {
                // Work hours plus travel hours, with the travel kilometres in parentheses, each
                // printed by the number's default ToString.
                list.Add(new TicketData(Localization.WorkTimeHours, model.nHdTicketWorkHours.ToString() + " + " + model.nHdTicketTravelHours.ToString() + " (" + model.nHdTicketTravelKm.ToString() + " " + Localization.Km + ")"));

                // Same count and first-name pattern as the participants row above.
                if (model.SubscribersCount > 0)
                {
                    string subsName = model.FirstSubscriber + (model.SubscribersCount > 1 ? ", ..." : "");
                    list.Add(new TicketData(Localization.Followers + " (" + model.SubscribersCount.ToString() + ")", subsName));
                }
                else
                {
                    list.Add(new TicketData(Localization.Followers, "-"));
                }
            }

            if (showCustomColumns)
            {
                var columns = TicketProcess.GetColumns(model.TicketProcessId, culture);
                // Only columns of the tHdTicketCust table are listed, and any column with a
                // Removed value is skipped; each value is read for this ticket and falls back to a
                // dash when empty.
                foreach (var column in columns.Where(c => c.Column.sTable == "tHdTicketCust"))
                {
                    if (!column.Column.Removed.HasValue)
                    {
                        string cv = CustomColumn.GetValue(column.Column.sTable, column.Column.sColumn, model.iHdTicketId, culture, timeZone, true, false, true, true);
                        list.Add(new TicketData(column.Column.LocalizedTitle, ValueOrDash(cv)));
                    }
                }
            }

            return list;
        }
        /// <summary>
        /// Appends a text row when ShowColumn allows the column, with null or empty text replaced
        /// by a dash. Callers here pass the ticket's process id as ticketTypeId.
        /// </summary>
        private void AddIfVisible(int ticketId, int ticketTypeId, int personId, string column, string name, string value, string displayFields, bool hasAnySolverTeamRole, ref List<TicketData> list)
        {
            if (ShowColumn(ticketId, ticketTypeId, personId, column, displayFields, hasAnySolverTeamRole))
            {
                list.Add(new TicketData(name, ValueOrDash(value)));
            }
        }
        /// <summary>
        /// Date variant of the row adder. A null date prints a dash; a present one is treated as
        /// UTC, converted to the person's local time and written with the "g" pattern (short date
        /// plus short time) in the person's culture.
        /// </summary>
        private void AddIfVisible(int ticketId, int ticketTypeId, int personId, string column, string name, DateTime? value, string displayFields, tPerson person, int? preferredLocaleId, bool hasAnySolverTeamRole, ref List<TicketData> list)
        {
            if (ShowColumn(ticketId, ticketTypeId, personId, column, displayFields, hasAnySolverTeamRole))
            {
                string displayValue = value.HasValue
                    ? Person.ConvertUtcToPersonLocal(person, value.Value).ToString("g", GetPersonCultureInfo(person, preferredLocaleId))
                    : "-";

                list.Add(new TicketData(name, displayValue));
            }
        }

        /// <summary>
        /// Shared placeholder for empty values: null and empty text both become "-", so a row's
        /// value is never blank.
        /// </summary>
        private string ValueOrDash(string val)
        {
            if (!string.IsNullOrEmpty(val))
                return val;

            return "-";
        }

        /// <summary>
        /// Builds the compact header. Unlike the general data, a missing model yields an empty list
        /// instead of an exception. The section id decides whether the solver group row may appear.
        /// </summary>
        private async Task<List<TicketData>> GetHeaderDataAsync(int ticketId, tPerson person, int? preferredLocaleId, int ticketSectionId, CancellationToken cancellationToken)
        {
            int localeId = GetPersonCultureInfo(person, preferredLocaleId).LCID;

            var list = new List<TicketData>();
            var model = await outlookAddinRepository.GetTicketHeaderDataAsync(ticketId, localeId, cancellationToken);
            if (model == null)
            {
                return list;
            }

            // Example: a requester with an account and two participants reads "Name, Account + 2";
            // without an account the comma part is dropped.
            string requester = model.Requester + (string.IsNullOrEmpty(model.RequesterAccount) ? "" : ", " + model.RequesterAccount);
            if (model.TicketParticipantsCount > 0)
            {
                requester += " + " + model.TicketParticipantsCount;
            }
            // The solver's account is appended only when there is a solver name; an empty solver
            // shows a dash.
            string solver = string.IsNullOrEmpty(model.Solver) ? "-" : (model.Solver + (string.IsNullOrEmpty(model.SolverAccount) ? "" : ", " + model.SolverAccount));
            string ticketState = model.TicketState;

            list.Add(new TicketData(Localization.Requester, requester));

            var isSolverGroup = !string.IsNullOrEmpty(model.SolverGroup);
            // The string test comes first, so the section query is awaited only when the ticket
            // actually has a solver group.
            if (isSolverGroup && await outlookAddinRepository.SectionHasSolverGroups(ticketSectionId))
            {
                list.Add(new TicketData(Localization.SolverGroup, model.SolverGroup));
            }
            list.Add(new TicketData(Localization.Solver, solver));
            list.Add(new TicketData(Localization.State, ticketState ?? string.Empty));
            list.Add(new TicketData(Localization.NextActionTargetAndDeadline, GetNextActionSummary(model, person, preferredLocaleId)));

            return list;
        }

        /// <summary>
        /// The two tabs the add-in offers, communication and general, paired with 0 and 1.
        /// </summary>
        private List<TicketTabs> GetTabs()
        {
            return new List<TicketTabs>
            {
                new TicketTabs(Localization.Communication, 0),
                new TicketTabs(Localization.General, 1),
            };
        }

        /// <summary>
        /// Decides visibility by column name. Most gated columns first need ColumnVisible for the
        /// ticket type on the tHdTicket table, then either the solver-team role or the field listed
        /// in displayFields. Solver order and internal target need the role and cannot be opened
        /// through displayFields. Names not listed, such as requester, state, notices and the dates
        /// used above, fall to the default and are always shown.
        /// </summary>
        private bool ShowColumn(int ticketId, int ticketTypeId, int personId, string columnName, string displayFields, bool hasAnySolverTeamRole)
        {
            switch (columnName)
            {
                // The SLA row has no ticket-type check, and its display field key is
                // liHdTicketSlaId rather than the column name.
                case "sHdTicketSla": return hasAnySolverTeamRole || IsInDisplayFields(displayFields, "liHdTicketSlaId");
                case "PriorityOrder":
                    bool priorityColumnVisible = ticketTypeRepository.ColumnVisible(ticketTypeId, "tHdTicket", "Priority");
                    // PriorityOrder is decided by the same Priority column and display field as
                    // Priority itself.
                    return priorityColumnVisible && (hasAnySolverTeamRole || IsInDisplayFields(displayFields, "Priority"));
                case "Priority":
                    bool priorityOrderColumnVisible = ticketTypeRepository.ColumnVisible(ticketTypeId, "tHdTicket", "Priority");
                    return priorityOrderColumnVisible && (hasAnySolverTeamRole || IsInDisplayFields(displayFields, "Priority"));
                case "NextAction": return hasAnySolverTeamRole;
                case "iHdTicketSolverOrder":
                    bool solverOrderColumnVisible = ticketTypeRepository.ColumnVisible(ticketTypeId, "tHdTicket", "iHdTicketSolverOrder");
                    return hasAnySolverTeamRole && solverOrderColumnVisible;
                // The related account likewise needs only the role or the RelatedAccountId display
                // field.
                case "RelatedAccount": return hasAnySolverTeamRole || IsInDisplayFields(displayFields, "RelatedAccountId");
                case "sHdTicketGroup":
                    bool ticketGroupColumnVisible = ticketTypeRepository.ColumnVisible(ticketTypeId, "tHdTicket", "sHdTicketGroup");
                    return ticketGroupColumnVisible && (hasAnySolverTeamRole || IsInDisplayFields(displayFields, "sHdTicketGroup"));
                case "sHdTicketDeviceCode":
                    bool deviceCodeColumnVisible = ticketTypeRepository.ColumnVisible(ticketTypeId, "tHdTicket", "sHdTicketDeviceCode");
                    return deviceCodeColumnVisible && (hasAnySolverTeamRole || IsInDisplayFields(displayFields, "sHdTicketDeviceCode"));
                case "Impact":
                    bool impactColumnVisible = ticketTypeRepository.ColumnVisible(ticketTypeId, "tHdTicket", "Impact");
                    return impactColumnVisible && (hasAnySolverTeamRole || IsInDisplayFields(displayFields, "Impact"));
                case "Urgency":
                    bool urgencyColumnVisible = ticketTypeRepository.ColumnVisible(ticketTypeId, "tHdTicket", "Urgency");
                    return urgencyColumnVisible && (hasAnySolverTeamRole || IsInDisplayFields(displayFields, "Urgency"));
                case "InternalTarget":
                    bool iTargetColumnVisible = ticketTypeRepository.ColumnVisible(ticketTypeId, "tHdTicket", "InternalTarget");
                    return hasAnySolverTeamRole && iTargetColumnVisible;
                case "InternalTargetSummary":
                    bool itColumnVisible = ticketTypeRepository.ColumnVisible(ticketTypeId, "tHdTicket", "InternalTarget");
                    return hasAnySolverTeamRole && itColumnVisible;
                default: return true;
            }
        }

        /// <summary>
        /// Adds the "thdticket." prefix when field lacks it, then searches displayFields for it as
        /// a substring, ignoring case under the current culture. Example: field Priority becomes
        /// thdticket.Priority, which matches a list containing THDTICKET.PRIORITY.
        /// </summary>
        private bool IsInDisplayFields(string displayFields, string field)
        {
            if (!field.StartsWith("thdticket."))
            {
                field = "thdticket." + field;
            }
            // A null or empty list never matches, whatever the field.
            if (string.IsNullOrEmpty(displayFields))
            {
                return false;
            }

            return displayFields.IndexOf(field, StringComparison.CurrentCultureIgnoreCase) != -1;
        }

        /// <summary>
        /// Chooses one of three texts. While the SLA is paused and the deadline was not set by
        /// hand, no date is given: a waiting act gives the waiting-for-requester text, otherwise
        /// the state name is filled into the unknown message. In the other cases a set deadline
        /// shows in local time, with the can-vary reason appended only under the conditions tested
        /// below; with no deadline the result is a dash.
        /// </summary>
        private string GetDeadline(TicketDetailModel model, tPerson person, int? preferredLocaleId)
        {
            var ticketDeadline = "-";

            if (model.IsSlaPaused && !model.IsDeadlineSetManually)
            {
                ticketDeadline = model.WaitingActId != null
                    ? Localization.UnknownWaitingForRequester
                    : string.Format(Localization.UnknownDashStateName, model.TicketState);
            }
            else
            {
                // The reason is added only when a deadline and a next action deadline both exist,
                // the SlaPause flag is on, the ticket is unresolved and the deadline is automatic.
                if (model.dHdTicketDeadline != null && model.SlaPause && model.NextActionDeadline != null && model.dHdTicketResolved == null && !model.IsDeadlineSetManually)
                {
                    // This branch also opens a database scope through GetDeadlineCanVaryReason.
                    ticketDeadline = (model.dHdTicketDeadline != null ? Person.ConvertUtcToPersonLocal(person, model.dHdTicketDeadline.Value).ToString("g", GetPersonCultureInfo(person, preferredLocaleId)) + " " : string.Empty) +
                               GetDeadlineCanVaryReason(model.iHdTicketId, person, preferredLocaleId);
                }
                else
                {
                    if (model.dHdTicketDeadline != null)
                    {
                        ticketDeadline = Person.ConvertUtcToPersonLocal(person, model.dHdTicketDeadline.Value).ToString("g", GetPersonCultureInfo(person, preferredLocaleId));
                    }
                }
            }

            return ticketDeadline;
        }

        /// <summary>
        /// Joins the target text and its deadline as target/date. Without an internal target
        /// deadline the result is "-/-", and the target text alone is not shown. A null target with
        /// a deadline leaves the part before the slash empty.
        /// </summary>
        private string GetInternalTargetSummary(TicketDetailModel model, tPerson person, int? preferredLocaleId)
        {
            var internalTargetSummary = "-/-";

            if (model.InternalTargetDeadline != null)
            {
                internalTargetSummary = model.InternalTarget + "/" + Person.ConvertUtcToPersonLocal(person, model.InternalTargetDeadline.Value).ToString("g", GetPersonCultureInfo(person, preferredLocaleId));
            }

            return internalTargetSummary;
        }

        /// <summary>
        /// Loads the SLA pausing states for the ticket in the viewer's locale, then passes them to
        /// the reason builder on the same legacy connection and wraps the resulting text in
        /// DeadlineCanVaryWhen. Both calls share the scope's connection, so they stay inside the
        /// using block, which disposes the scope at its end.
        /// </summary>
        private string GetDeadlineCanVaryReason(int ticketId, tPerson person, int? preferredLocaleId)
        {
            int localeId = GetPersonCultureInfo(person, preferredLocaleId).LCID;
            IEnumerable<Hd.SlaPausingState> slaPausingStates;

            string deadlineCanVaryReason = null;
            using (var scope = dbContext.GetScope())
            {
                slaPausingStates = Hd.Deadline.GetSlaPausingStates(ticketId, localeId, scope.LegacyConnection, null);
                deadlineCanVaryReason = string.Format(Localization.DeadlineCanVaryWhen, Hd.Deadline.GetDeadlineCanVaryReason(ticketId, slaPausingStates, scope.LegacyConnection, null));
            }
            return deadlineCanVaryReason;
        }
    }
}
