/*
 * Backs the ticket detail page with one ticket row, loaded by Get from the stored procedure
 * Internal.spTicketInfo. Dapper maps the result columns onto the inherited and declared properties
 * by name. On top of that raw data, the model builds display strings for the ticket deadline and
 * the next-action deadline. Which text is shown depends on the SLA pause flags, on whether the
 * deadline was changed by hand, and on whether the current user only holds a requester role. The
 * requester-role check and the solver text are computed lazily and cached per instance. The
 * deadline-variation reason runs database calls every time it is read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Mimerex.API.Utils;
using Mimerex.Hd;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Metadata;
using Mimerex.WebApp.Models.Settings;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Detail;
using System.Data;
using Dapper;
using Mimerex.WebApp.Models.SD.Ticket.Detail;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Model for ticket detail page
    /// </summary>
    [TicketConditionalDisplay]
    public class TicketDetailsModel : tHdTicket
    {
        /// <summary>
        /// Static set shared by every instance, so feature names can be checked for membership
        /// without a scan.
        /// </summary>
        public static readonly HashSet<string> AssistantFeatures = new HashSet<string> {
            { "AssistantDetectMajorIncident" },
            { "AssistantFindSimilarTickets" },
            { "AssistantFindTicketsSolution" },
            { "AssistantRecommendServicesForTickets" },
            { "AssistantShowSolutionProposal" },
            { "AssistantShowSummary" }
        };

        /// <summary>
        /// Read-only alias of the inherited iHdTicketId.
        /// </summary>
        public int Id { get { return iHdTicketId; } }

        [Display(Name = "Service", ResourceType = typeof(Localization))]
        public string sHdSection { get; set; }

        [Display(Name = "Service", ResourceType = typeof(Localization))]
        public string sHdSectionShort { get; set; }

        [Display(Name = "Service", ResourceType = typeof(Localization))]
        public string mHdSectionDesc { get; set; }

        [DisplayFieldsProperty]
        public string sHdSectionUserShowFields { get; set; }


        [Display(Name = "Solver", ResourceType = typeof(Localization))]
        public string sHdTicketSolverPerson { get; set; }

        [Display(Name = "SolverGroup", ResourceType = typeof(Localization))]
        public string SolverGroup { get; set; }

        [Display(Name = "Priority", ResourceType = typeof(Localization))]
        public string Priority { get; set; }

        public int PriorityOrder { get; set; }

        public bool HasPriorityField { get; set; }

        [Display(Name = "NextAction", ResourceType = typeof(Localization))]
        public string NextAction { get; set; }

        [DisplayConditionAs(nameof(NextAction))]
        [Display(Name = "NextActionDeadline", ResourceType = typeof(Localization))]
        public DateTime? NextActionDeadline { get; set; }

        [Display(Name = "SLA", ResourceType = typeof(Localization))]
        public string sHdTicketSla { get; set; }

        [Display(Name = "SLA", ResourceType = typeof(Localization))]
        [DisplayConditionAs(nameof(sHdTicketSla))]
        public int iSlaId { get; set; }

        [Display(Name = "Notes", ResourceType = typeof(Localization))]
        public string mHdTicketStartingActNotice { get; set; }

        [Display(Name = "Cost", ResourceType = typeof(Localization))]
        public double nHdTicketWorkHours { get; set; }
        [Display(Name = "Cost", ResourceType = typeof(Localization))]
        public double nHdTicketTravelHours { get; set; }
        [Display(Name = "Cost", ResourceType = typeof(Localization))]
        public double nHdTicketTravelKm { get; set; }

        public bool bHdTicketUserOpenProtected { get; set; }

        public string sUserAccount { get; set; }

        public string sHdSectionEmail { get; set; }

        public string processOnTicket { get; set; }

        [Display(Name = "RelatedAccount", ResourceType = typeof(Localization))]
        [DisplayConditionAs("DisplayRelatedAccount")]
        public int? RelatedAccountId { get; set; }

        public string sHdTicketCustomWorkflowUrl { get; set; }

        public bool SlaPause { get; set; }

        public bool IsInApprovalStatus { get; set; }

        public int TicketStatusOrder { get; set; }

        public bool IsTicketRequestedForDifferentUser { get; set; }

        public bool IsSlaPaused { get; set; }
        
        public bool IsNextActionInternalTarget { get; set; }

        public bool IsNextActionCurrentTask { get; set; }

        public string FirstSubscriber { get; set; }

        public int SubscribersCount { get; set; }

        public string NextActionForRequesterOnly { get; set; }

        public DateTime? NextActionDeadlineForRequesterOnly { get; set; }

        /// <summary>
        /// Checks cases in a fixed order and returns at the first match. (1) An internal target or
        /// current task, seen by a non-requester-only user, gives the local NextActionDeadline. (2)
        /// A paused SLA whose deadline is not manual, or that has no first reaction, gives the
        /// waiting text. (3) SlaPause with a first reaction and a deadline suited to the role gives
        /// that deadline plus a variation reason. (4) and (5) give the plain deadline for the role.
        /// Otherwise the result is an empty string.
        /// </summary>
        public string StringNextActionDeadline(bool addVaryReason = true)
        {
            string strDeadline = string.Empty;

            if (IsNextActionInternalTarget || IsNextActionCurrentTask) {
                if (!UserIsOnlyAnyRequesterRole) {
                    // --- Deadline for another next action defined ---
                    strDeadline = PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(NextActionDeadline, "g");
                    // --- Done ---

                    return strDeadline;
                }
            }
            
            // When user is only requester it is necessary to show default "Waiting for requester" or "Waiting for state change" 
            // deadline, because if some another next action is defined it is shown only for service members or higher roles 
            if (IsSlaPaused) {
                // When SLA pause is absolute it is necessary to do nothing
                // When SLA pause is positive and deadline is overwritten it is recomputed as the new base (The base "Waiting for requester" or "Waiting for state change" deadline is neglected)
                if (!IsDeadlineSetManually || !FirstReactionActId.HasValue) {
                    // Lowercased here, whereas StringDeadline capitalises the same text. A set
                    // WaitingActId selects the waiting-for-requester text; otherwise the ticket
                    // state name is formatted in.
                    strDeadline = WaitingActId.HasValue ? Localization.UnknownWaitingForRequester.ToLower() :
                        string.Format(Localization.UnknownDashStateName, TicketState);
                    return strDeadline;
                }
            }

            if (SlaPause) {
                if (FirstReactionActId.HasValue) {
                    // Picks the deadline that matches the role. Non-requester users use
                    // NextActionDeadline; requester-only users use
                    // NextActionDeadlineForRequesterOnly. When this holds, exactly one inner
                    // branch assigns, so the return below never gives an empty string.
                    if ((!UserIsOnlyAnyRequesterRole && NextActionDeadline.HasValue) ||
                        (UserIsOnlyAnyRequesterRole && NextActionDeadlineForRequesterOnly.HasValue)) {
                        if (!UserIsOnlyAnyRequesterRole) {
                            if (NextActionDeadline.HasValue) {
                                strDeadline = PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(NextActionDeadline, "g");
                                // With addVaryReason false the reason is not appended but stored
                                // in UsedDeadlineReason. Example: a requester-only user, SlaPause
                                // on, a first reaction and a requester deadline return only the
                                // local date, and the reason goes to the property.
                                if (addVaryReason)
                                    strDeadline += " " + DeadlineCanVaryReason;
                                else
                                    UsedDeadlineReason = DeadlineCanVaryReason;
                            }
                        } else if (UserIsOnlyAnyRequesterRole && NextActionDeadlineForRequesterOnly.HasValue) {
                            strDeadline = PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(NextActionDeadlineForRequesterOnly, "g");
                            if (addVaryReason)
                                strDeadline += " " + DeadlineCanVaryReason;
                            else
                                UsedDeadlineReason = DeadlineCanVaryReason;
                        }


                        return strDeadline;
                    }
                }
            }

            // --- Deadline for another next action defined ---            
            if (!UserIsOnlyAnyRequesterRole) {
                if (NextActionDeadline.HasValue) {
                    strDeadline = PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(NextActionDeadline, "g");
                    return strDeadline;
                }
            }

            // Requester-only users never see NextActionDeadline, only their own deadline. Without
            // one, the empty initial value is returned.
            if (UserIsOnlyAnyRequesterRole) {
                if (NextActionDeadlineForRequesterOnly.HasValue) {
                    strDeadline = PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(NextActionDeadlineForRequesterOnly, "g");
                }
            }
            // --- Standard next action deadline defined only or no deadline defined ---

            return strDeadline;
        }


        [Display(Name = "InternalTargetSummary", ResourceType = typeof(Localization))]
        public string InternalTargetSummary { get {
                string result = "-";
                if( InternalTargetDeadline.HasValue )
                    result = InternalTarget + "/" + PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(InternalTargetDeadline,"g");
                return result;
            } }
        
        public string TicketState { get; set; }

        public DetailTabMode TabMode { get; set; }

        public bool IsCommunicationModeActive => TabMode == DetailTabMode.Communication;

        public bool IsDetailedModeActive => TabMode == DetailTabMode.Detailed;

        public bool IsImportantModeActive => TabMode == DetailTabMode.Important;

        public string ActiveLogModeName {
            get {
                switch (TabMode) {
                    case DetailTabMode.Detailed:
                        return Localization.LogDetailed;
                    case DetailTabMode.Important:
                        return Localization.Important2;
                    case DetailTabMode.Attachments:
                        return Localization.Attachments;
                    case DetailTabMode.Requester:
                        return Localization.Requester;
                    case DetailTabMode.CommunicationDiary:
                        return Localization.CommunicationDiary;
                    default:
                        return Localization.LogCommunication;
                }
            }
        }

        public bool DisplayCommandMoveToService { get; set; }
        public bool DisplayCommandAssignToSolver { get; set; }
        public bool DisplayCommandNewObject { get; set; }
        public bool DisplayCommandMoveObjects { get; set; }

        public string FirstRequestParticipant { get; set; }

        public int RequestParticipantsCount { get; set; }
        public string RequestedForName { get; set; }

        public string RequestedForAzureAdObjectId { get; set; }
        public string RequestedForAccountName { get; set; }

        /// <summary>
        /// Value for ticket detail button time filter
        /// </summary>
        public double? NextActionDeadlineHoursLeft { get; set; }

        public string TicketAlertText { get; set; }

        public int? TicketAlertSeverityId { get; set; }
        public string TicketTagColor { get; set; }
        public string TicketTagName { get; set; }
        public int? TicketTagTypeId { get; set; }

        public string UrgencyLoc { get; set; }
        public string ImpactLoc { get; set; }

        /// <summary>
        /// QueryFirstOrDefault returns null when the procedure gives no row, so callers must handle
        /// a null ticket. Locale and current person id are passed so the procedure can localise and
        /// scope its output. The scope's transaction is reused so the call joins any open
        /// transaction.
        /// </summary>
        public static TicketDetailsModel Get(int id)
        {
            using var connection = ConnectionScope.Get();

            var ticket = connection.Connection.QueryFirstOrDefault<TicketDetailsModel>(
                sql: "Internal.spTicketInfo",
                param: new { iHdTicketId = id, localeId = PersonPrincipal.CurrentPerson.LocaleId(), iPersonId = PersonPrincipal.CurrentPersonId },
                transaction: connection.Transaction,
                commandType: CommandType.StoredProcedure);

            return ticket;
        }

        /// <summary>
        /// Cache for SolverWithApprovalAuthoritiesText; null means not yet computed. After the
        /// first read it is never null, so it is built once per instance.
        /// </summary>
        string _solverWithApprovalAuthorities;

        [IgnoreAttribute]
        [Display(Name = "Solver", ResourceType = typeof(Localization))]
        [DisplayConditionAs(nameof(sHdTicketSolverPerson))]
        public string SolverWithApprovalAuthoritiesText {
            get {
                if (_solverWithApprovalAuthorities == null) {
                    // Approval authority names are combined with a ", " separator. Example: solver
                    // "S" and authorities giving "A, B" yield "S, A, B". With no authorities the
                    // value is the solver alone, and "" when there is no solver.
                    string approvalStr = ApprovalAuthorities().Reduce(", ", person => person.sPerson);
                    if (!string.IsNullOrEmpty(approvalStr)) {
                        _solverWithApprovalAuthorities = (this.sHdTicketSolverPerson ?? "") + ", " + approvalStr;
                    }
                    else {
                        _solverWithApprovalAuthorities = this.sHdTicketSolverPerson;
                    }

                    if (_solverWithApprovalAuthorities == null) {
                        _solverWithApprovalAuthorities = "";
                    }
                }

                return _solverWithApprovalAuthorities;
            }
        }

        [IgnoreAttribute]
        [Display(Name = "Solver", ResourceType = typeof(Localization))]
        [DisplayConditionAs(nameof(sHdTicketSolverPerson))]
        public IEnumerable<tPerson> SolverWithApprovalAuthorities {
            // Built again on every read and not cached. The solver comes first, added only when
            // liHdTicketSolverPersonId has a value, followed by each approval authority in the
            // order returned.
            get {
                List<tPerson> ret = new List<tPerson>();
                if (liHdTicketSolverPersonId.HasValue) {
                    ret.Add(this.SolverPerson);
                }

                foreach(var person in ApprovalAuthorities()) {
                    ret.Add(person);
                }
                return ret;
            }
        }

        /// <summary>
        /// SingleOrDefault yields false when no section row matches, and throws if more than one
        /// row matches.
        /// </summary>
        public static bool ShowFeedback(int sectionId)
        {
            using (var connection = ConnectionScope.Get()) {
                string query = @"SELECT UseFeedback FROM dbo.tHdSection WHERE iHdSectionId = @sectionId";
                bool showFeedback = connection.Connection.Query<bool>(query, new { sectionId }, connection.Transaction, commandType: System.Data.CommandType.Text).SingleOrDefault();

                return showFeedback;
            }
        }

        bool IsDeadlineSetManually {
            // True when the current deadline differs from OriginalDeadline, including when only
            // one of them is null. Example: a deadline set while OriginalDeadline is null gives
            // true.
            get =>
                // HasValue comparison is necessary because of null values
                dHdTicketDeadline.HasValue != OriginalDeadline.HasValue || dHdTicketDeadline != OriginalDeadline;
        }

        /// <summary>
        /// Every read opens a connection scope and runs two Deadline lookups: the pausing states,
        /// then the reason built from them. Callers read it at most once per string they build.
        /// </summary>
        string DeadlineCanVaryReason {
            get {
                IEnumerable<SlaPausingState> slaPausingStates = null;
                string result = null;
                using (var scope = ConnectionScope.Get()) {
                    slaPausingStates = Deadline.GetSlaPausingStates(iHdTicketId, PersonPrincipal.CurrentPerson.LocaleId(), scope.LegacyConnection, scope.LegacyTransaction);
                    result = string.Format(Localization.DeadlineCanVaryWhen, 
                        Deadline.GetDeadlineCanVaryReason(iHdTicketId, slaPausingStates, scope.LegacyConnection, scope.LegacyTransaction));
                }
                return result;
            }
        }
                
        /// <summary>
        /// Starts from "-". A paused SLA without a manual deadline gives the capitalised waiting
        /// text. SlaPause with a next-action deadline, an unresolved ticket and no manual change
        /// gives the ticket deadline plus the reason; NextActionDeadline only gates this case, it
        /// is not shown. Otherwise the result is the ticket deadline when set, or "-".
        /// </summary>
        public string StringDeadline {
            get {
                string strDeadline = "-";
                if (IsSlaPaused && !IsDeadlineSetManually) {
                    strDeadline = WaitingActId.HasValue ? Localization.UnknownWaitingForRequester :
                        string.Format(Localization.UnknownDashStateName, TicketState);
                    strDeadline = FirstCharToUpper(strDeadline);
                    return strDeadline;
                }

                if (SlaPause) {
                    if (NextActionDeadline.HasValue && !this.IsResolved() && !IsDeadlineSetManually) {
                        strDeadline = string.Format("{0} {1}", PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(dHdTicketDeadline, "g"), DeadlineCanVaryReason);
                        return strDeadline;
                    }
                }

                if (dHdTicketDeadline.HasValue)
                    strDeadline = PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(dHdTicketDeadline, "g");

                return strDeadline;
            }
        }

        /// <summary>
        /// Null or empty input is returned unchanged. ToUpper uses the current culture, so
        /// "unknown" becomes "Unknown".
        /// </summary>
        string FirstCharToUpper(string orig)
        {
            if (string.IsNullOrEmpty(orig))
                return orig;

            return orig[0].ToString().ToUpper() + orig.Substring(1);
        }

        /// <summary>
        /// Cache for the role check; null means it has not been queried yet.
        /// </summary>
        bool? userIsOnlyAnyRequesterRole = null;

        public bool UserIsOnlyAnyRequesterRole {
            get {
                if (!userIsOnlyAnyRequesterRole.HasValue) {
                    // Queried at most once per instance, since the deadline methods read this
                    // property several times.
                    userIsOnlyAnyRequesterRole = PersonPrincipal.CurrentPerson.IsOnlyTicketAnyRequesterRole(iHdTicketId);
                }

                return userIsOnlyAnyRequesterRole.Value;
            }
        }

        /// <summary>
        /// Set only by StringNextActionDeadline when it is called with addVaryReason false. Other
        /// paths leave any earlier value in place.
        /// </summary>
        public string UsedDeadlineReason { get; set; }

        public IEnumerable<TicketSolverHistoryModel> SolverHistory { get; set; }
    }
}
