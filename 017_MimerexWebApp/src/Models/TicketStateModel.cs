/*
 * Prepares the ticket state choice for a state-change form, for one ticket or for a group of
 * tickets. Each constructor loads the states offered for the given mode and picks a current state.
 * It then derives flags that control whether the form preselects a state automatically and whether
 * the form is shown at all. Selected uses the current state, its index and the autoChecked flag to
 * decide which offered state the form marks. LoadCommentForApproverEnabled can afterwards fill a
 * per-state flag on the offered states.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    public class TicketStateModel
    {
        /// <summary>
        /// Chooses which set of states GetAvailableStates returns; every constructor that takes a
        /// mode replaces it with ChangeSolver when solved states are not allowed.
        /// </summary>
        public enum ChangeStateMode
        {
            SendMessage,
            EditTicket,
            ChangeSolver,
            HaveApprove,
            QuickChange,
            MQChange
        }

        IEnumerable<TicketState> availableStates;
        int _ticketId;
        bool isInApprovalState;
        bool changeStateEnabled;
        List<tHdTicket> _ticketList = new List<tHdTicket>();
        bool show;
        bool autoChecked;
        bool approvalInProgress = false;
        int? _currentStateId;

        /// <summary>
        /// _current and _currentIndex are set by the constructors and read by Selected;
        /// _currentIndex is 0 when the current state id is not found or when the bulk constructor
        /// is used.
        /// </summary>
        TicketState _current;
        int _currentIndex;
        bool _noAvailableStates;
        bool _allowSolvedState;

        public string Signature
        {
            // Built on every read for the current person from the ticket id; the constructors that
            // take a ticket list leave that id at 0.
            get { return AttachmentHelper.InsertIntextImageToHtml(PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(_ticketId, 0), -1); }
        }

        /// <summary>
        /// Single-ticket constructor that works only from the id. Because the mode is forced to
        /// ChangeSolver without allowSolvedState, the HaveApprove branch runs only when solved
        /// states are allowed.
        /// </summary>
        public TicketStateModel(int ticketId, int? currentStateId, bool checkFirstPass, ChangeStateMode mode, bool allowSolvedState)
        {
            _ticketId = ticketId;
            _currentStateId = currentStateId;
            _allowSolvedState = allowSolvedState;
            if (!allowSolvedState)
            {
                mode = ChangeStateMode.ChangeSolver;
            }
            this.availableStates = tHdTicket.GetAvailableStates(_ticketId, mode);
            _noAvailableStates = availableStates.Count() <= 0;
            isInApprovalState = tHdTicket.IsInApprovalState(_ticketId);
            this.changeStateEnabled = tHdTicket.ApprovalInProgress(_ticketId);
            approvalInProgress = tHdTicket.ApprovalInProgress(_ticketId);
            show = true;
            // In approval mode the first offered state becomes current and is preselected unless
            // the ticket is already in its approval state.
            if (mode == ChangeStateMode.HaveApprove)
            {
                if (_noAvailableStates)
                {
                    autoChecked = false;
                }
                else
                {
                    _currentIndex = 0;
                    _current = availableStates.ElementAt(_currentIndex);
                    autoChecked = !this.isInApprovalState;
                }
            }
            else
            {
                // When the current state is not among the offered ones, the first offered state
                // stands in as current; with an empty list an empty state stands in.
                _currentIndex = availableStates.IndexOf(ts => ts.id == _currentStateId);
                if (_currentIndex == -1)
                {
                    _currentIndex = 0;
                }
                _current = _noAvailableStates ? new TicketState() : availableStates.ElementAt(_currentIndex);

                // Automatic preselection needs checkFirstPass, a current state with behavior id 1
                // and at least one offered state with behavior id 2; an approval in progress turns
                // it off.
                if (approvalInProgress)
                {
                    autoChecked = false;
                }
                else
                {
                    this.autoChecked = checkFirstPass && _current.TicketStateBehaviorId == 1 && availableStates.Any(ts => ts.TicketStateBehaviorId == 2);
                }
            }
        }
        /// <summary>
        /// Follows the same steps as the id-based constructor, with two additions. Automatic
        /// preselection also needs the ticket to have no solver person. The caller's autoChecked
        /// argument is OR-ed in at the end, so it can force preselection even while an approval is
        /// in progress.
        /// </summary>
        public TicketStateModel(tHdTicket ticket, int? currentStateId, bool checkFirstPass, ChangeStateMode mode, bool allowSolvedState, bool autoChecked = false)
        {
            _ticketId = ticket.iHdTicketId;
            _currentStateId = currentStateId;
            _allowSolvedState = allowSolvedState;
            if (!allowSolvedState)
            {
                mode = ChangeStateMode.ChangeSolver;
            }
            this.availableStates = tHdTicket.GetAvailableStates(_ticketId, mode);
            _noAvailableStates = availableStates.Count() <= 0;
            isInApprovalState = tHdTicket.IsInApprovalState(_ticketId);
            this.changeStateEnabled = tHdTicket.ApprovalInProgress(_ticketId);
            approvalInProgress = tHdTicket.ApprovalInProgress(_ticketId);
            show = true;
            if (mode == ChangeStateMode.HaveApprove)
            {
                if (_noAvailableStates)
                {
                    this.autoChecked = false;
                }
                else
                {
                    _currentIndex = 0;
                    _current = availableStates.ElementAt(_currentIndex);
                    this.autoChecked = !this.isInApprovalState;
                }
            }
            else
            {
                _currentIndex = availableStates.IndexOf(ts => ts.id == _currentStateId);
                if (_currentIndex == -1)
                {
                    _currentIndex = 0;
                }
                _current = _noAvailableStates ? new TicketState() : availableStates.ElementAt(_currentIndex);

                if (approvalInProgress)
                {
                    this.autoChecked = false;
                }
                else
                {
                    this.autoChecked = checkFirstPass && ticket.SolverPerson == null && _current.TicketStateBehaviorId == 1 && availableStates.Any(ts => ts.TicketStateBehaviorId == 2);
                }
            }

            // changeStateEnabled holds the ApprovalInProgress result here, so this clears the
            // computed value before the caller's flag is applied.
            if (changeStateEnabled)
            {
                this.autoChecked = false;
            }
            this.autoChecked |= autoChecked;
        }
        /// <summary>
        /// Group constructor with a chosen current state. States are looked up once for all ticket
        /// ids reduced with a comma separator, and the approval flags are fixed rather than queried
        /// per ticket.
        /// </summary>
        public TicketStateModel(List<tHdTicket> ticketList, int? currentStateId, bool checkFirstPass, ChangeStateMode mode, bool allowSolvedState, bool autoChecked = false)
        {
            this._ticketList = ticketList;
            _ticketId = 0;
            show = true;
            _currentStateId = currentStateId;
            _allowSolvedState = allowSolvedState;
            if (!allowSolvedState)
            {
                mode = ChangeStateMode.ChangeSolver;
            }
            string skupina = _ticketList.Reduce(",", t => t.iHdTicketId.ToString());
            availableStates = tHdTicket.GetAvailableStates(skupina, mode);
            _noAvailableStates = !availableStates.Any();
            isInApprovalState = false;
            changeStateEnabled = true;
            approvalInProgress = false;
            if (mode == ChangeStateMode.HaveApprove)
            {
                if (_noAvailableStates)
                {
                    this.autoChecked = false;
                }
                else
                {
                    _currentIndex = 0;
                    _current = availableStates.ElementAt(_currentIndex);
                    this.autoChecked = !isInApprovalState;
                }
            }
            else
            {
                _currentIndex = availableStates.IndexOf(ts => ts.id == _currentStateId);
                if (_currentIndex == -1)
                {
                    _currentIndex = 0;
                }
                _current = _noAvailableStates ? new TicketState() : availableStates.ElementAt(_currentIndex);
                if (approvalInProgress)
                {
                    this.autoChecked = false;
                }
                else
                {
                    this.autoChecked = checkFirstPass && _current.TicketStateBehaviorId == 1 && availableStates.Any(ts => ts.TicketStateBehaviorId == 2);
                }
            }
            // changeStateEnabled is always true in this constructor, so the computed preselection
            // is always dropped and AutoChecked ends up equal to the autoChecked argument.
            if (changeStateEnabled)
            {
                this.autoChecked = false;
            }
            this.autoChecked |= autoChecked;
        }
        /// <summary>
        /// Group constructor for bulk change: the form is hidden when some ticket grants the
        /// current person neither an edit role nor the section-solver role and does not name them
        /// as solver, or when no states are offered.
        /// </summary>
        public TicketStateModel(List<tHdTicket> ticketList, ChangeStateMode mode)
        {
            _ticketId = 0;
            _ticketList = ticketList;
            var tickets = _ticketList.Reduce(",", t => t.iHdTicketId.ToString());
            show = true;

            foreach (var ticket in ticketList)
            {
                //remozím vstup do hromadného stavu podle zodpovědností tj. vstupuje se jen pokud formular ma be zodpovednosti
                var roleEditTicketSelected = PersonPrincipal.CurrentPerson.HaveTicketRole(ticket.iHdTicketId, null, tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketSolverGroupMember, true);
                var roleSolverSelected = PersonPrincipal.CurrentPerson.HaveTicketRole(ticket.iHdTicketId, null, tPerson.TicketRoles.SectionSolver, true);
                var isTicketSolver = ticket.liHdTicketSolverPersonId == PersonPrincipal.CurrentPersonId;
                // One ticket lacking all three grants is enough to hide the form for the whole
                // group, so the loop stops there.
                if (!roleEditTicketSelected && !roleSolverSelected && !isTicketSolver)
                {
                    show = false;
                    break;
                }
            }

            isInApprovalState = false;
            changeStateEnabled = true;
            approvalInProgress = false;
            autoChecked = false;
            // States are loaded only when the role check passed; otherwise availableStates stays
            // null and the fallback below gives an empty current state.
            if (show)
            {
                availableStates = tHdTicket.GetAvailableStates(tickets, mode);
                _noAvailableStates = availableStates.Count() <= 0;
                if (_noAvailableStates)
                    show = false;
            }

            if (availableStates != null && availableStates.Count() > 0)
            {
                _current = availableStates.ElementAt(0);
            }
            else
            {
                _current = new TicketState();
            }
        }
        public IEnumerable<TicketState> AvailableStates { get { return availableStates; } }
        public bool IsInApprovalState { get { return isInApprovalState; } }
        public bool IsChangeStateEnabled { get { return this.changeStateEnabled; } }
        public bool AutoChecked { get { return this.autoChecked; } }
        public bool Show { get { return this.show; } }
        public bool ApprovalInProgress
        {
            get { return this.approvalInProgress; }
            private set
            {
                this.approvalInProgress = value;
            }
        }

        /// <summary>
        /// Returns whether the form should mark the given state. When autoChecked is set or the
        /// current state is last, a current state with behavior id 1 marks every state with
        /// behavior id 2; any other current state marks only itself. Otherwise the state after the
        /// current one is marked. Example: offered [A, B, C] with current A at index 0 and
        /// autoChecked false gives 0 + 1 &lt; 3, so B is marked; with current C at index 2, 3 &gt;=
        /// 3 takes the first branch.
        /// </summary>
        public bool Selected(TicketState state)
        {
            if (this.autoChecked || _currentIndex + 1 >= availableStates.Count())
            {
                if (_current.TicketStateBehaviorId == 1)
                {
                    return state.TicketStateBehaviorId == 2;
                }
                else
                {
                    return _current.id == state.id;
                }
            }
            else
            {

                var tmp = availableStates.ElementAt(_currentIndex + 1);
                // A next state with behavior id 3 is not proposed when solved states are
                // disallowed; the current state stays marked instead.
                if (tmp.TicketStateBehaviorId == 3 && !_allowSolvedState)
                {
                    return _current.id == state.id;
                }
                return tmp.id == state.id;
            }
        }

        /// <summary>
        /// Sets ApprovalCommentForApproverEnabled on each state that AvailableStates yields, looked
        /// up by the ticket id and the state's _TicketState value; models built from a ticket list
        /// pass id 0.
        /// </summary>
        public void LoadCommentForApproverEnabled()
        {
            foreach (var ts in this.AvailableStates)
            {
                ts.ApprovalCommentForApproverEnabled = TicketState.IsCommentForApproverEnabledForState(_ticketId, ts._TicketState);
            }
        }
    }
}
