/*
 * Turns a requested command set, named by a CommandsFor value plus up to three loosely typed
 * parameters, into an ordered list of Command objects that pages render as buttons, split buttons
 * and drop-down menus. GetCommandFor is the entry point: it switches on the enum and hands its
 * parameters to one builder per case. Each builder reads the current person from PersonPrincipal
 * and checks roles, rights, activation flags and entity state. Each command it adds either routes
 * to a controller action or carries a client-side script string. The ticket and object builders
 * split their output into a leading part and a trailing part around a "SEPARATOR" filler command,
 * and merge app-supplied custom commands by numeric position through GetCustomCommands. No state
 * is kept between calls; every list is built fresh.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Global;
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.SD;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Mimerex.WebApp.ViewModels;
using Mimerex.WebApp.ViewModels.AM;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using static Mimerex.WebApp.Models.Commands.Command;

namespace Mimerex.WebApp.Service.Common.Commands
{
    /// <summary>
    /// Holds no fields besides the three script constants, so one instance can serve any number of
    /// calls. Most builders are static. The instance members are SendNewsCommand,
    /// CommandsForNewObject and the two builders that call them.
    /// </summary>
    public class CommandService : ICommandService
    {
        /// <summary>
        /// Inline click handler shared by the Ok, Save, Edit, Load, Create and act-edit Save
        /// buttons. It hands the clicked element to a page script, and the trailing return(false)
        /// cancels the browser's default action for the click.
        /// </summary>
        const string ClickPrimaryButton = "onclick=mimerexClickPrimary(this);return(false);";
        /// <summary>
        /// Approve and reject use separate handlers so that the two buttons on the same form reach
        /// different page scripts while still passing the clicked element and cancelling the
        /// default action.
        /// </summary>
        const string ClickApproveButton = "onclick=mimerexClickApprove(this);return(false);";
        const string ClickRejectButton = "onclick=mimerexClickReject(this);return(false);";
        /// <summary>
        /// Dispatches on element to the matching builder and passes on only the parameters that
        /// builder reads. param2 is read as a flag for the ticket cases and as a window target for
        /// EditAndDelete, and no case reads param3. An enum value without a case yields an empty
        /// list rather than null, so callers can enumerate the result without checking.
        /// </summary>
        public ICollection<Command> GetCommandFor(CommandsFor element, object param1 = null, object param2 = null, object param3 = null)
        {
            switch (element)
            {
                case CommandsFor.TicketIndex:
                case CommandsFor.TicketActIndex:
                    // Both ticket views share one builder. param2 counts as true only when it is a
                    // boxed bool true, so null or a non-bool value gives false. fromAct is set
                    // only for TicketActIndex, which adds a DisplayTicket link. param1 must be a
                    // TicketDetailsModel, because the builder reads its fields without a null
                    // check.
                    return CommandsForTicketIndex(param1 as TicketDetailsModel, param2 as bool? == true, (element == CommandsFor.TicketActIndex));
                case CommandsFor.CommandsForActions:
                    // For the ticket list multi-selection: param1 is expected to carry the
                    // selected rows as a JSON array, which CommandsForActions parses on its own.
                    return CommandsForActions(param1);
                case CommandsFor.EditTicketRelations:
                    return EditCommandsForRelations();
                case CommandsFor.AddTicketRelations:
                    return AddCommandsForRelations();
                case CommandsFor.SubmitOk:
                    return CommandSubmitOk();
                case CommandsFor.Cancel:
                    return CommandCancel();
                case CommandsFor.SubmitSend:
                    return CommandSubmitSend();
                case CommandsFor.SubmitCreate:
                    return CommandSubmitCreate();
                case CommandsFor.SubmitEdit:
                    return CommandSubmitEdit();
                case CommandsFor.SubmitSave:
                    return CommandSubmitSave();
                case CommandsFor.SubmitLoad:
                    return CommandSubmitLoad();
                case CommandsFor.SubmitApproveOrReject:
                    return CommandSubmitApproveOrReject();
                case CommandsFor.ActEdit:
                    // param1 must be the ActEditModel of the act being edited; the builder only
                    // decides whether a Save button appears.
                    return CommandActEdit(param1);
                case CommandsFor.Manage:
                    // param1 picks the controller: the string News selects News, anything else the
                    // knowledge base.
                    return CommandManage(param1);
                case CommandsFor.AdvancedSearch:
                    return CommandAdvancedSearch(param1);
                case CommandsFor.EditAndDelete:
                    // param1 is the knowledge article id, and param2 is compared with the string
                    // _blank to choose a new window.
                    return CommandEditAndDelete(param1, param2);
                case CommandsFor.EditAndSendAndHideAndTranslate:
                    // param1 must be a NewsHelper, because the builder casts it directly and that
                    // cast throws for any other type.
                    return CommandEditAndSendAndHideAndTranslate(param1);
                case CommandsFor.ProductPresenceChange:
                    return CommandProductPresenceChange();
                case CommandsFor.ActDiary:
                    return CommandsForActFromDiary(param1);
                case CommandsFor.CommandsForObjectIndex:
                    return CommandsForObjectIndex(param1);
                case CommandsFor.GenerateSecretToken:
                    // param1 is written straight into the generated script call, so its ToString
                    // form becomes the script argument.
                    return CommandsForGenerateSecretToken(param1);
                default:
                    return new List<Command>();
            }
        }

        /// <summary>
        /// A single link button whose click runs the page's addRelation script and cancels the
        /// default action. It has no controller route, so nothing is posted unless the script does
        /// so.
        /// </summary>
        static ICollection<Command> AddCommandsForRelations()
        {
            var result = new List<Command>();
            result.Add(new Command(Localization.AddTicketLink, "", "", null, "", $"onclick=addRelation();return(false);", icon: new CommandIcon("link_20_regular")));
            return result;
        }

        /// <summary>
        /// The id is interpolated through ToString, so a null id gives an empty argument list in
        /// the generated script. Unlike most script commands in this class, the handler has no
        /// return(false) suffix.
        /// </summary>
        static ICollection<Command> CommandsForGenerateSecretToken(object id)
        {
            List<Command> commands = new()
            {
                new Command(Localization.GenerateSecretToken, "", "", null, "", $"onclick=entra.openGenerateTokenWindow({id});", icon: new CommandIcon("key_20_regular"))
            };

            return commands;
        }

        static ICollection<Command> CommandSubmitSend()
        {
            var result = new List<Command>();
            // Behaves like the ClickPrimaryButton constant, but the script text is written inline
            // and the button carries a send icon.
            result.Add(new Command(Localization.Send, "", "", null, "", $"onclick=mimerexClickPrimary(this);return(false);", icon: new CommandIcon("send_20_regular")));

            return result;
        }

        /// <summary>
        /// Two buttons for an existing relation. Each calls a page script with no arguments, so the
        /// page itself must know which relation the action applies to.
        /// </summary>
        static ICollection<Command> EditCommandsForRelations()
        {
            var result = new List<Command>();
            result.Add(new Command(Localization.EditLink, "", "", null, "", $"onclick=editRelation();return(false);", icon: new CommandIcon("edit_20_regular")));
            result.Add(new Command(Localization.DeleteLink, "", "", null, "", $"onclick=removeRelation();return(false);", icon: new CommandIcon("delete_20_regular")));

            return result;
        }

        /// <summary>
        /// "News".Equals(param) is true only when param is the string News. Any other value, null
        /// included, routes Manage to the KnowledgeBase controller. In both cases the command uses
        /// the Manage action with no route values.
        /// </summary>
        static ICollection<Command> CommandManage(object param)
        {
            var result = new List<Command>();
            var controller = "News".Equals(param) ? "News" : "KnowledgeBase";
            result.Add(new Command(Localization.Manage, "Manage", controller, null, icon: new CommandIcon("settings_20_regular")));

            return result;
        }

        /// <summary>
        /// Produces nothing unless the id read from knowledgeId is positive and the current person
        /// may manage that article. Edit always comes first. The article is then loaded to see
        /// whether its Removed value is set: a removed article gets Restore and any other gets
        /// Delete, so exactly one of the two follows Edit.
        /// </summary>
        static ICollection<Command> CommandEditAndDelete(object knowledgeId, object param2)
        {
            var commands = new List<Command>();

            var id = Command.GetIntFromObject(knowledgeId);
            if (id > 0)
            {
                var person = PersonPrincipal.CurrentPerson;
                if (person.CanManageTargetKnowledge(id))
                {
                    var knowledge = Knowledge.GetArticle(id, false);
                    var isRemoved = knowledge.Removed != null;
                    // Only the exact string _blank makes Edit open in a new window. Edit always
                    // requests a popup regardless of this flag.
                    var inNewWindow = "_blank".Equals(param2);
                    commands.Add(new Command(Localization.Edit, "Edit", "Knowledge", new {id = id}, icon: new CommandIcon("edit_20_regular"), openInNewWindow: inNewWindow, openInPopup: true));
                    if (isRemoved)
                    {
                        commands.Add(new Command(Localization.RestoreRemoved, "", "", null, "", $"onclick=restore({id});return(false);", icon: new CommandIcon("delete_off_20_regular")));
                    }
                    else
                    {
                        commands.Add(new Command(Localization.Delete2, "", "", null, "", $"onclick=removeKnowledge({id});return(false);", icon: new CommandIcon("delete_20_regular")));
                    }
                }
            }

            return commands;
        }
        /// <summary>
        /// An instance method because the send entry comes from SendNewsCommand. A NewsId of 0
        /// yields an empty list. Otherwise Edit comes first, and both its popup and its new-window
        /// flags follow helper.OpenInPopup, which is also passed twice to SendNewsCommand.
        /// </summary>
        ICollection<Command> CommandEditAndSendAndHideAndTranslate(object param1)
        {
            var commands = new List<Command>();

            var helper = (NewsHelper) param1;
            if (helper.NewsId != 0)
            {
                commands.Add(new Command(Localization.Edit, "Edit", "News", new {id = helper.NewsId}, "", "", icon: new CommandIcon("edit_20_regular"), openInNewWindow: helper.OpenInPopup, openInPopup: helper.OpenInPopup, showLikeButton: false, openInDrawer: false));
                // The send entry is offered only when a standard sender address is configured; a
                // null or empty property hides it.
                if (!string.IsNullOrEmpty(DbProperty.MimerexStandardSenderAddress))
                {
                    commands.Add(SendNewsCommand(helper.NewsId, helper.OpenInPopup, helper.OpenInPopup));
                }
                // Hide for all is offered only while helper.Hide is false, so an already hidden
                // item never gets it.
                if (!helper.Hide)
                {
                    commands.Add(new Command(Localization.HideForAll, "", "", null, "", $"onclick=hide();return(false);", icon: new CommandIcon("eye_off_20_regular")));
                }

                if (helper.ShowTranslate)
                {
                    // The script receives the news id followed by a literal true argument.
                    commands.Add(new Command(Localization.Translate, "", "", null, "", $"onclick=translateContent({helper.NewsId},true);return(false);", icon: new CommandIcon("translate_20_regular")));
                }
            }

            return commands;
        }
        /// <summary>
        /// Three sibling commands call the same page script with the values 1, 2 and 3, each paired
        /// with the label added beside it. None of them ends with return(false).
        /// </summary>
        static ICollection<Command> CommandProductPresenceChange()
        {
            var commands = new List<Command>();

            commands.Add(new Command(Localization.Optional, "", "", null, "", $"onclick=manageProductPresence(1);", icon: new CommandIcon("edit_20_regular")));
            commands.Add(new Command(Localization.Obligatory, "", "", null, "", $"onclick=manageProductPresence(2);", icon: new CommandIcon("edit_20_regular")));
            commands.Add(new Command(Localization.Forbidden, "", "", null, "", $"onclick=manageProductPresence(3);", icon: new CommandIcon("edit_20_regular")));

            return commands;
        }

        /// <summary>
        /// The label works as a toggle. When param1 reads as true the button offers BasicSearch,
        /// otherwise AdvancedSearch. The css slot carries advancedSearchType, and the click calls
        /// the page's changeText script.
        /// </summary>
        static ICollection<Command> CommandAdvancedSearch(object param1)
        {
            var result = new List<Command>();

            var showText = GetBoolFromObject(param1);
            result.Add(new Command(showText ? Localization.BasicSearch : Localization.AdvancedSearch, "", "", null, "advancedSearchType", $"onclick=changeText();return(false);", icon: new CommandIcon("folder_search_20_regular")));

            return result;
        }

        static ICollection<Command> CommandSubmitOk()
        {
            var result = new List<Command>();
            result.Add(new Command(Localization.Ok, "", "", null, "", ClickPrimaryButton, icon: new CommandIcon("checkmark_20_regular")));

            return result;
        }

        static ICollection<Command> CommandCancel()
        {
            var result = new List<Command>();
            // Instead of posting anything itself, the click forwards to the page element with id
            // cancel, so the page must render such an element for this button to have an effect.
            result.Add(new Command(Localization.Cancel, "", "", null, "", $"onclick=$('#cancel').click();return(false);", icon: new CommandIcon("dismiss_20_regular")));

            return result;
        }


        /// <summary>
        /// Returns either an empty list or a single Save button. Save appears when the current
        /// person authored the act; or holds one of the listed ticket roles and the act is editable
        /// or is an email; or is section manager on the ticket, holds the global section-roles
        /// behaviour, and the act kind id is 9. param must be an ActEditModel with Act set, since
        /// both are dereferenced.
        /// </summary>
        static ICollection<Command> CommandActEdit(object param)
        {
            var result = new List<Command>();
            var act = param as ActEditModel;
            // The extra null check keeps isAuthor false for an act with no author. Without it,
            // comparing two null nullable ids would give true.
            bool isAuthor = (PersonPrincipal.CurrentPersonId == act.Act.liActFromPersonId && act.Act.liActFromPersonId != null);
            // Holding any one of the seven roles in the mask on this ticket is enough; the roles
            // are joined with | into a single flags value.
            var personTicketRole = PersonPrincipal.CurrentPerson.HaveTicketRole(act.TicketId, roles: tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketApprovalAuthority | tPerson.TicketRoles.SectionExceptionalSolver | tPerson.TicketRoles.TicketSolverGroupMember);
            // A separate query for the section manager role alone, used only by the act-kind-9
            // clause.
            var personRoleInTicketManager = PersonPrincipal.CurrentPerson.HaveTicketRole(act.TicketId, roles: tPerson.TicketRoles.SectionManager);
            var personHaveRoleInMngAssets = PersonPrincipal.CurrentPerson.HaveGlobalRole(RoleBehavior.BehaviorId.SectionRoles);
            var shouldDisplay = (isAuthor || ((personTicketRole) && (act.Act.IsEditable() || act.Act.IsEmail())) || ((personRoleInTicketManager) && (personHaveRoleInMngAssets) && (act.Act.liActKindId == 9)));

            if (shouldDisplay)
            {
                result.Add(new Command(Localization.Save, "", "", null, "", ClickPrimaryButton, icon: new CommandIcon("checkmark_20_regular")));
            }

            return result;
        }

        static ICollection<Command> CommandSubmitEdit()
        {
            var result = new List<Command>();
            result.Add(new Command(Localization.Edit, "", "", null, "", ClickPrimaryButton, icon: new CommandIcon("edit_20_regular")));

            return result;
        }

        /// <summary>
        /// Produces the same Save button as CommandActEdit, but without any permission check.
        /// </summary>
        static ICollection<Command> CommandSubmitSave()
        {
            var result = new List<Command>();
            result.Add(new Command(Localization.Save, "", "", null, "", ClickPrimaryButton, icon: new CommandIcon("checkmark_20_regular")));

            return result;
        }

        static ICollection<Command> CommandSubmitLoad()
        {
            var result = new List<Command>();
            // Uses the Load2 label with the shared primary click handler.
            result.Add(new Command(Localization.Load2, "", "", null, "", ClickPrimaryButton, icon: new CommandIcon("checkmark_20_regular")));

            return result;
        }

        /// <summary>
        /// Approve and Reject use different handler constants so that the page can tell which
        /// decision was clicked.
        /// </summary>
        static ICollection<Command> CommandSubmitApproveOrReject()
        {
            var result = new List<Command>();
            result.Add(new Command(Localization.Approve, "", "", null, "", ClickApproveButton, icon: new CommandIcon("checkmark_20_regular")));
            result.Add(new Command(Localization.Reject, "", "", null, "", ClickRejectButton, icon: new CommandIcon("dismiss_20_regular")));

            return result;
        }


        static ICollection<Command> CommandSubmitCreate()
        {
            var result = new List<Command>();
            // A Create button with an add icon and the shared primary click handler.
            result.Add(new Command(Localization.Create, "", "", null, "", ClickPrimaryButton, icon: new CommandIcon("add_circle_20_regular")));

            return result;
        }

        /// <summary>
        /// Builds the toolbar for several selected tickets. Every command carries the same
        /// comma-separated id list, so one click acts on all selected rows. Most permission tests
        /// use Any, so one qualifying row is enough to show a command; Merge is the exception and
        /// needs every row. Commands in primaryCommands show directly, and those in
        /// secondaryCommands are grouped under a More menu appended last.
        /// </summary>
        public static ICollection<Command> CommandsForActions(object ticketsData)
        {
            // ToString lets callers pass either a string or another object whose text form is the
            // JSON array. Null or empty text returns an empty list before any parsing.
            var ticketsDataString = ticketsData?.ToString();
            if (string.IsNullOrEmpty(ticketsDataString))
            {
                return new List<Command>();
            }
            
            List<TicketRowData> selectedTickets;
            // Any exception thrown while parsing is swallowed and turned into an empty list, so
            // malformed selection data hides the toolbar instead of failing the request.
            try
            {
                selectedTickets = JsonConvert.DeserializeObject<List<TicketRowData>>(ticketsDataString);
            }
            catch
            {
                return new List<Command>();
            }
            
            var personId = PersonPrincipal.CurrentPersonId;
            // Example: rows with ids 4, 7 and 9 give the string 4,7,9. The multiSelectPost calls
            // take it quoted as a single string, while the TakeThis, Remove, Restore and Mark
            // calls place it inside square brackets as a script array.
            var ticketIdsString = string.Join(",", selectedTickets.Select(t => t.Id));
            // allNotRemoved is true when at least one selected row is not removed, and allRemoved
            // when at least one row is removed; only allTicketsRemoved requires every row.
            // Example: with rows 4 and 7 live and 9 removed, the first two are true and the third
            // is false, so Restore goes to the secondary list and Delete stays available.
            var allNotRemoved = selectedTickets.Any(t => !t.Removed);
            var allRemoved = selectedTickets.Any(t => t.Removed);
            var allTicketsRemoved = selectedTickets.All(t => t.Removed);
            
            var primaryCommands = new List<Command>();
            var secondaryCommands = new List<Command>();

            // Assign needs a row where the person is solver or operator/manager, or is that row's
            // named solver.
            if ((selectedTickets.Any(t => t.SolverOrOpMgr || t.SolverPersonId == personId)) && allNotRemoved)
            {
                primaryCommands.Add(MakeMultiSelectCommand(Localization.Assign, "person_arrow_right_20_regular", "AssignToSolverMultiselect", 
                    $"multiSelectPost('Tickets/Assign','{ticketIdsString}')"));
            }
            
            // Resolve is withheld from rows with a custom workflow or an approval, and needs the
            // row to allow resolving.
            if (selectedTickets.Any(t => t.SolverOrOpMgr && t.CanResolve && !t.CustomWorkflow && !t.HasApproval) && allNotRemoved)
            {
                primaryCommands.Add(MakeMultiSelectCommand(Localization.Resolve, "checkmark_circle_20_regular", "ResolveMultiselect",
                    $"multiSelectPost('Tickets/Resolve','{ticketIdsString}')"));
            }
            
            // Edit needs the solver-or-manager or section-solver flag on at least one row.
            if (selectedTickets.Any(t => t.SolverOrOpMgr || t.SectionSolver) && allNotRemoved)
            {
                primaryCommands.Add(MakeMultiSelectCommand(Localization.Edit, "edit_20_regular", "EditMultiselect",
                    $"multiSelectPost('Tickets/Edit','{ticketIdsString}')"));
            }
            
            // Send message has no role or removed-state test, so it is added for every selection
            // that parsed, including an empty array.
            primaryCommands.Add(MakeMultiSelectCommand(Localization.SendMessage, "mail_20_regular", "SendMessageMultiselect",
                $"multiSelectPost('Tickets/Act?type=1','{ticketIdsString}')"));

            // Note is the only role-gated primary command here that ignores whether rows are
            // removed.
            if (selectedTickets.Any(t => t.SolverOrOpMgr || t.SectionSolver))
            {
                primaryCommands.Add(MakeMultiSelectCommand(Localization.Note, "note_20_regular", "NewActMultiselect",
                    $"multiSelectPost('Tickets/Act?type=8','{ticketIdsString}')"));
            }

            // Reopen needs a resolved or closed row without a custom workflow, held by a solver or
            // manager.
            if (selectedTickets.Any(t => (t.SolverOrOpMgr && (t.Resolved || t.Closed) && !t.CustomWorkflow)) && allNotRemoved)
            {
                primaryCommands.Add(MakeMultiSelectCommand(Localization.Reopen, "arrow_hook_up_right_20_regular", "ReopenMultiselect",
                    $"multiSelectPost('Tickets/Reopen','{ticketIdsString}')"));
            }

            // TakeThis is hidden when every selected row already has the current person as solver.
            // For an empty array All returns true, so it is hidden there as well.
            var allForMe = selectedTickets.All(t => t.SolverPersonId == personId);
            if (!allForMe && selectedTickets.Any(t => t.SectionSolver || t.SectionMainSolver) && allNotRemoved)
            {
                primaryCommands.Add(MakeMultiSelectCommand(Localization.TakeThis, "hand_left_20_regular", "TakeThisMultiselect",
                    $"TakeThisControl(AppBase+'Tickets/TakeThisMultiselect',[{ticketIdsString}])"));
            }

            // Set deadline excludes rows with a custom workflow, like Resolve and Reopen.
            if (selectedTickets.Any(t => t.SolverOrOpMgr && !t.CustomWorkflow) && allNotRemoved)
            {
                primaryCommands.Add(MakeMultiSelectCommand(Localization.SetDeadline, "clock_20_regular", "DeadlineMultiselect",
                    $"multiSelectPost('Tickets/Deadline','{ticketIdsString}')"));
            }

            if (selectedTickets.Any(t => t.SolverOrOpMgr) && allNotRemoved)
            {
                // Return to main solver also needs at least one row that has a solver person at
                // all. It is built with a null icon name.
                if (selectedTickets.Any(t => t.SolverPersonId != null))
                {
                    primaryCommands.Add(MakeMultiSelectCommand(Localization.ReturnToMainSolver, null, "ReturnToOperatorMultiselect",
                        $"multiSelectPost('Tickets/Assign?returnToMainSolver=true','{ticketIdsString}')"));
                }
            }

            if (selectedTickets.Any(t => t.SolverOrOpMgr || t.SectionSolver) && allNotRemoved)
            {
                primaryCommands.Add(MakeMultiSelectCommand(Localization.MoveToService, "column_arrow_right_20_regular", "MoveToServiceMultiselect",
                    $"multiSelectPost('Tickets/MoveToService','{ticketIdsString}')"));
            }

            // Restore removed button (shown as primary only if all selected tickets are removed)
            if (selectedTickets.Any(t => t.SolverOrOpMgr || t.SectionSolver) && allTicketsRemoved)
            {
                // Primary Restore, used only when every selected row is removed. The script's
                // final false argument marks a restore, while the Remove call below passes true.
                primaryCommands.Add(MakeMultiSelectCommand(Localization.RestoreRemoved, "delete_off_20_regular", "RestoreRemovedInNavbarMultiselect",
                    $"RemoveTicket(AppBase+'Tickets/RestoreRemoved',[{ticketIdsString}],false)"));
            }
            
            // Tag button (always shown)
            primaryCommands.Add(new CommandWithCustomOption(Localization.Tag2, new CommandIcon("tag_20_regular"), "", "", null, "~/Views/SD/Ticket/_TicketTagList.cshtml", new TicketTagTypes(null))
            {
                Class = "multiselect-action"
            });

            // Secondary commands
            
            if (selectedTickets.Any(t => t.AnyRole && (t.MarkBehavior == 1 || t.MarkBehavior == 2) && !t.Removed))
            {
                // Mark as read and Mark as unread share the same condition, so they appear
                // together. A row qualifies when it has any role, its MarkBehavior is 1 or 2, and
                // it is not removed. The extra ticket-more-item class tags both as overflow
                // entries.
                secondaryCommands.Add(MakeMultiSelectCommand(Localization.MarkAsRead, "mail_read_20_regular", "MarkAsReadMultiselect ticket-more-item",
                    $"MarkAsReadUnreadMultiselect(AppBase+'Tickets/MarkAsRead',[{ticketIdsString}])"));
            }
            
            if (selectedTickets.Any(t => t.AnyRole && (t.MarkBehavior == 1 || t.MarkBehavior == 2) && !t.Removed))
            {
                secondaryCommands.Add(MakeMultiSelectCommand(Localization.MarkAsNotRead, "mail_20_regular", "MarkAsUnreadMultiselect ticket-more-item",
                    $"MarkAsReadUnreadMultiselect(AppBase+'Tickets/MarkAsUnread',[{ticketIdsString}])"));
            }

            // Merge button (shown if user is solver/manager of all tickets)
            if (selectedTickets.All(t => t.SolverOrOpMgr) && allNotRemoved)
            {
                // Uses All, so a single row without the solver-or-manager flag hides Merge.
                secondaryCommands.Add(MakeMultiSelectCommand(Localization.MergeTickets, "add_circle_20_regular", "MergeMultiselect ticket-more-item",
                    $"mergeTickets('{ticketIdsString}')"));
            }
            
            // Restore removed button (shown as secondary if some are removed and some are not)
            if (selectedTickets.Any(t => t.SolverOrOpMgr || t.SectionSolver) && allRemoved && !allTicketsRemoved)
            {
                // Secondary Restore covers a mixed selection: at least one removed row, but not
                // all of them.
                secondaryCommands.Add(MakeMultiSelectCommand(Localization.RestoreRemoved, "delete_off_20_regular", "RestoreRemovedMultiselect ticket-more-item",
                    $"RemoveTicket(AppBase+'Tickets/RestoreRemoved',[{ticketIdsString}],false)"));
            }
            
            if (selectedTickets.Any(t => t.SolverOrOpMgr || t.SectionSolver) && allNotRemoved)
            {
                // Delete passes true as the last script argument and needs at least one row that
                // is not removed.
                secondaryCommands.Add(MakeMultiSelectCommand(Localization.Delete2, "delete_20_regular", "RemoveMultiselect ticket-more-item",
                    $"RemoveTicket(AppBase+'Tickets/Remove',[{ticketIdsString}],true)"));
            }

            // Create rollable command with secondary commands
            if (secondaryCommands.Count > 0)
            {
                // Added only when at least one secondary command qualified, so no empty More menu
                // is rendered. Its icon is built from a null name.
                primaryCommands.Add(new RollableCommand(Localization.More, new CommandIcon(null), secondaryCommands)
                {
                    Class = "multiselect-action"
                });
            }

            return primaryCommands;
        }
        
        /// <summary>
        /// Wraps a script call as a command with no controller route. The onClick text gets the
        /// onclick= prefix, and cssClass may hold several space-separated class names. A null icon
        /// name is passed to CommandIcon unchanged.
        /// </summary>
        static Command MakeMultiSelectCommand(string text, string icon, string cssClass, string onClick)
        {
            return new Command(text, "", "", null, cssClass, $"onclick={onClick}", icon: new CommandIcon(icon));
        }

        /// <summary>
        /// Builds the full command bar for one ticket. It first computes role flags for the current
        /// person on this ticket, then follows one of two paths. A removed ticket gets only
        /// messaging, restore and tagging. A live ticket gets the full set, routed into commands
        /// (shown directly) or moreCommands (overflow). Several pairs of conditions are exact
        /// complements, so Assign, Take this, Move to service and Start approval each land in at
        /// most one list. target becomes openInNewWindow on most commands.
        /// </summary>
        ICollection<Command> CommandsForTicketIndex(TicketDetailsModel model, bool target, bool fromAct = false)
        {
            // Always true in this method, so every openInModalForm fed from it requests a modal
            // form. The approve button is the one exception: it turns the modal off for custom
            // approval pages.
            bool showExtendedText = true;
            // The connection scope is held until the method returns because the feedback branch
            // loads the activation key through its LegacyConnection.
            using var scope = ConnectionScope.Get();
            var person = PersonPrincipal.CurrentPerson;
            // Each flag below is one HaveTicketRole query with its own role mask and
            // someSectionRole set, so the masks, not the long names, define them. This first flag,
            // combined with the section-solver and solver-group-member flags, is the recurring
            // test for solver-level access in the rest of the method.
            var personIsConditionSatisfiedForRoleBehavior = person.HaveTicketRole(model.iHdTicketId, roles: tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver, someSectionRole:true);
            // Covers the section solver, operator and manager roles. It gates Restore, Delete,
            // Resolve, and the staff Reopen through hasSectionSolverRealtion.
            var personIsConditionSatisfiedForRoleBehaviorWithoutSectionRole = person.HaveTicketRole(model.iHdTicketId, roles: tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager, someSectionRole:true);
            // Subscription and relevance only feed the More submenu, choosing between the
            // notification toggles and the read markers.
            var isSubscriber = person.IsTicketSubscriber(model.iHdTicketId);
            var isRelevant = person.IsTicketRelevant(model.iHdTicketId);
            var personTicketRequestRole = person.HaveTicketRole(model.iHdTicketId, roles: tPerson.TicketRoles.TicketRequester | tPerson.TicketRoles.TicketRequestParticipant, someSectionRole:true);
            // True when either of two masks matches. The second mask adds requester managers,
            // participant managers, and readers through section SLA or a parent ticket to the
            // plain requester roles.
            var personIsRequestOrRequestParticipant = (personTicketRequestRole || person.HaveTicketRole(model.iHdTicketId, roles: tPerson.TicketRoles.TicketRequesterOrRequesterManager | tPerson.TicketRoles.TicketRequestParticipant | tPerson.TicketRoles.TicketReaderDueToSectionSla | tPerson.TicketRoles.TicketRequestParticipantManager | tPerson.TicketRoles.TicketReaderDueToParentTicket, someSectionRole:true));
            var personIsConditionSatisfiedForRoleBehaviorSolver = person.HaveTicketRole(model.iHdTicketId, roles: tPerson.TicketRoles.SectionSolver, someSectionRole:true);
            var personIsConditionSatisfiedForRoleBehaviorTicketRelation = person.HaveTicketRole(model.iHdTicketId, roles: tPerson.TicketRoles.SectionReader | tPerson.TicketRoles.TicketFollower, someSectionRole: true);
            var personCanSetOperatorOnly = person.HaveTicketRole(model.iHdTicketId, roles: tPerson.TicketRoles.SectionOperator, someSectionRole: true);
            var personIsConditionSatisfiedForRoleBehaviorSolverManager = person.HaveTicketRole(model.iHdTicketId, roles: tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager, someSectionRole: true);
            // A ticket solver who is not also section operator or manager; it feeds
            // hasSectionSolverRealtion.
            var personIsConditionSatisfiedForRoleBehaviorLocalSolver = person.HaveTicketRole(model.iHdTicketId, roles: tPerson.TicketRoles.TicketSolver, someSectionRole: true) && !personIsConditionSatisfiedForRoleBehaviorSolverManager;
            var personIsConditionSatisfiedForRoleBehaviorApprover = person.HaveTicketRole(model.iHdTicketId, roles: tPerson.TicketRoles.TicketApprovalAuthority, someSectionRole: true);
            // True when the ticket's solver is the current person. With no solver on the ticket
            // this compares null with the person id.
            var authorizedSolver = (model.liHdTicketSolverPersonId == person.iPersonId);
            var isSolverDefined = model.liHdTicketSolverPersonId != null;
            var personIsConditionSatisfiedForRoleBehaviorSolverGroupMember = person.HaveTicketRole(model.iHdTicketId, roles: tPerson.TicketRoles.TicketSolverGroupMember, someSectionRole: true);
            var personIsConditionSatisfiedForRoleBehaviorSectionExceptionalSolver = person.HaveTicketRole(model.iHdTicketId, roles: tPerson.TicketRoles.SectionExceptionalSolver, someSectionRole: true);
            var inProcessApproval = tHdTicket.ApprovalInProgress(model.iHdTicketId);
            // True only while an approval is in progress and some current approval item has result
            // id 1. When true, the state, resolve and staff reopen commands call
            // ApprovalChangeStateControl instead of routing to a ticket action.
            var approveTicket = inProcessApproval && Mimerex.API.SD.Approval.GetCurrentApprovalItems(model.iHdTicketId).Any(i => i.liHdTicketApprovalItemHdTicketApprovalItemResultId == 1);
            // Requester-type roles with none of the three solver-level flags. This flag chooses
            // the requester send-message form, the feedback position, and whether forwarding is
            // offered.
            var isOnlyRequester = personIsRequestOrRequestParticipant && !(personIsConditionSatisfiedForRoleBehaviorSolver | personIsConditionSatisfiedForRoleBehavior | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember);
            // Starts true and turns false only for a requester or participant when the ticket has
            // a resolved or closed date and the user-open protection flag is off.
            var requesterCannotReopen = true;
            bool ticketIsAdHoc = Mimerex.API.SD.TicketState.IsAdHocApproval(model.TicketStateId);
            // Both values require no linked approval id and no custom workflow URL.
            // ticketCustomApproval also needs the current state to be an approval state;
            // ticketHaveApproval needs approval enabled on the ticket. Between them they choose
            // where Start approval appears.
            var ticketCustomApproval = model.ApprovalId == null && string.IsNullOrEmpty(model.sHdTicketCustomWorkflowUrl) && tHdTicket.IsCurrentStateApprovalState(model.iHdTicketId);
            bool ticketHaveApproval = model.ApprovalId == null && string.IsNullOrEmpty(model.sHdTicketCustomWorkflowUrl) && tHdTicket.TicketEnableApproval(model.iHdTicketId);
            // Gates the staff Reopen: either a local solver or a holder of section solver,
            // operator or manager.
            var hasSectionSolverRealtion = personIsConditionSatisfiedForRoleBehaviorLocalSolver | personIsConditionSatisfiedForRoleBehaviorWithoutSectionRole;
            // Set when the requester Reopen is added, so the staff Reopen is not added as well.
            var requesterCanReopenTicket = false;
            if (personIsRequestOrRequestParticipant && (model.dHdTicketResolved != null || model.ClosedDate != null) && !model.bHdTicketUserOpenProtected)
            {
                requesterCannotReopen = false;
            }
            var appsEnabled = Mimerex.Apps.Apps.AreAppsEnabled;
            // A ticket with a removal date takes the reduced removed-ticket path below.
            var removedTicket = model.dHdTicketRemoved != null;
            // True only when a running approval is at the requester step and the person is both an
            // approval authority and only a requester. It blocks solverSendMessage.
            var requesterSendMessage = (inProcessApproval && tHdTicket.ApprovalRequesterStep(model.iHdTicketId)) && personIsConditionSatisfiedForRoleBehaviorApprover && (isOnlyRequester);
            // Also requires a solver on the ticket. Without a solver, staff get their send-message
            // command through the later branch guarded by !solverSendMessage instead.
            var solverSendMessage = (personIsConditionSatisfiedForRoleBehavior | personIsConditionSatisfiedForRoleBehaviorSolver | authorizedSolver | personIsConditionSatisfiedForRoleBehaviorTicketRelation | personIsConditionSatisfiedForRoleBehaviorApprover | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember) && isSolverDefined
                                      && !requesterSendMessage;

            // Lists the states reachable from the current one. The approval-in-progress flag
            // passed in excludes ad hoc approvals, and showResolved is false.
            var moveToNextState = new MoveToNextStateHelper(model.iHdTicketId, approvalInProgress: (inProcessApproval && !ticketIsAdHoc), showResolved: false);
            // The inner test reduces to the person being the ticket's solver or holding the
            // section operator role, and the model flag must also allow it. When true, Assign goes
            // on the main bar and both later Assign placements are skipped.
            var displayAssignToSolver = model.DisplayCommandAssignToSolver && (authorizedSolver || (!authorizedSolver & personCanSetOperatorOnly));
            var dontShowWarningStatus = DIContainerAccessor.Get<ITicketStatusChangeService>().GetDontShowWarningStatus();
            // The stored preference is negated and written as lowercase text so it can be spliced
            // into ChangeStateControl calls as a script boolean. Example: a stored false gives the
            // text true.
            var showWarningText = (!dontShowWarningStatus).ToString().ToLower();
            // All three parts must hold: the ticket type has the Objects column (looked up with
            // cachedValue true), the person is asset admin or asset manager, and they hold one of
            // four ticket roles. It gates New object and Move objects, whose placement is then
            // chosen by the model's display flags.
            var kindOfObjectAreEnabled = (model.Type.HaveColumn("tHdTicket", "Objects", cachedValue: true) && (PersonPrincipal.CurrentPerson.IsAMAdmin() || PersonPrincipal.CurrentPerson.IsAssetManager()))
                                         && (personIsConditionSatisfiedForRoleBehavior | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember | personIsConditionSatisfiedForRoleBehaviorSolver | personIsConditionSatisfiedForRoleBehaviorSectionExceptionalSolver);
            // Filled once when apps are enabled and then filtered four times by position. On the
            // removed path it stays empty.
            var ticketCustomCommands = new List<EntityCommandShowResult>();

            List<Command> commands = new List<Command>();
            List<Command> moreCommands = new List<Command>();
            // On a removed ticket only one send-message variant is offered, tried in order: the
            // requester form, the staff form when solverSendMessage holds, and the staff form for
            // anyone who is not only a requester or is a ticket reader or follower. The last two
            // add the same commands.
            if (removedTicket)
            {
                if (isOnlyRequester && !personIsConditionSatisfiedForRoleBehaviorTicketRelation && (model.dHdTicketResolved == null || !model.bHdTicketUserOpenProtected))
                {
                    // The requester form posts to Ticket/SendMessage with requester set to true.
                    // It is skipped when the ticket is resolved and protected against user
                    // reopening.
                    commands.Add(new Command(Localization.SendMessage, "SendMessage", "Ticket", new {id = model.iHdTicketId, requester = true}, icon: new CommandIcon("mail_20_regular"), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText));
                }
                else if (solverSendMessage)
                {
                    commands.Add(new Command(Localization.SendMessage, "New", "Act", new { id = model.iHdTicketId, kind = 1, message = 0 }, icon: new CommandIcon("mail_20_regular"), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText));
                    commands.Add(NewEventCommand(model.iHdTicketId, target, showExtendedText));
                }
                else if (!isOnlyRequester | personIsConditionSatisfiedForRoleBehaviorTicketRelation)
                {
                    commands.Add(new Command(Localization.SendMessage, "New", "Act", new { id = model.iHdTicketId, kind = 1, message = 0 }, icon: new CommandIcon("mail_20_regular"), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText));
                    commands.Add(NewEventCommand(model.iHdTicketId, target, showExtendedText));
                }

                if (personIsConditionSatisfiedForRoleBehaviorWithoutSectionRole)
                {
                    // Restore is limited to the section solver, operator or manager roles. The
                    // script gets a placeholder token and the ticket id as a one-element array,
                    // with false as the last argument, whereas Delete passes true.
                    commands.Add(new Command(Localization.RestoreRemoved, "RestoreRemoved", "Tickets", null, null, $"RemoveTicket('#placeholder#', [{model.iHdTicketId}], false);", icon: new CommandIcon("delete_off_20_regular"), false, false, true, false));
                }

                // On a removed ticket Tag goes to the main list; on a live ticket it goes to
                // moreCommands.
                commands.Add(new CommandWithCustomOption(Localization.Tag2, new CommandIcon("tag_20_regular"), "", "", null, "~/Views/SD/Ticket/_TicketTagList.cshtml", new TicketTagTypes(model.TicketTagTypeId, model.iHdTicketId)));
            }
            else
            {
                if (appsEnabled)
                {
                    // Obtain custom commands
                    ticketCustomCommands.AddRange(Mimerex.API.SD.CustomApps.TicketCustomCommands(new GetCustomTicketCommandsRequest { TicketId = model.iHdTicketId, PersonId = person.iPersonId })?.Select( x =>  EntityCommandShowResult.CommandDescToShowResult(x)).ToList() ?? Enumerable.Empty<EntityCommandShowResult>());
                    ticketCustomCommands.AddRange(CustomApps.GetEntityCustomCommands(new GetCustomEntityCommandRequest { EntityId = model.iHdTicketId, PersonId = person.iPersonId, Entity = Entity.Ticket }));

                    commands.AddRange(GetCustomCommands(ticketCustomCommands, 1, model.iHdTicketId));
                    moreCommands.AddRange(GetCustomCommands(ticketCustomCommands, 3, model.iHdTicketId));
                }

                if (personIsConditionSatisfiedForRoleBehaviorApprover)
                {
                    // Null when no approval item is waiting for this person. The command is still
                    // added, then with a null approvalItemId.
                    int? approvalItem = tHdTicketApproval.GetApprovalItemToApprove(model.iHdTicketId, PersonPrincipal.CurrentPersonId);
                    bool customApproveButton = false;
                    if (approvalItem != null)
                    {
                        var approvalService = DIContainerAccessor.Get<IApprovalService>();
                        var approvalSchemaItemId = approvalService.GetApprovalItemById(approvalItem.Value)?.liHdTicketApprovalItemApprovalSchemaItemId;
                        if (approvalSchemaItemId != null)
                        {
                            var approvalItemService = DIContainerAccessor.Get<IApprovalItemService>();
                            // An approval schema item with a custom URL turns off the modal form
                            // for the approve button, while the other flags stay unchanged.
                            customApproveButton = !string.IsNullOrEmpty(approvalItemService.GetApprovalSchemaItemById(approvalSchemaItemId.Value)?.sApprovalSchemaItemCustomUrl);
                        }
                    }
                    commands.Add(new Command(Localization.ApproveOrReject, "Approve", "Ticket", new { approvalItemId = approvalItem }, icon: new CommandIcon("thumb_like_dislike_20_regular"), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText && !customApproveButton));
                }

                if (displayAssignToSolver)
                {
                    var assignCommand = new Command(Localization.Assign, "Assign", "Ticket", new { id = model.iHdTicketId, CheckLastSolverId = model.liHdTicketSolverPersonId ?? 0 }, icon: new CommandIcon("person_arrow_right_20_regular"), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText);
                    // The extra assign-command class is appended to whatever class the constructor
                    // set, so the default class is kept.
                    assignCommand.Class += " assign-command";
                    commands.Add(assignCommand);
                }

                // Main-bar Move to service when the model flag is set; the overflow copy needs
                // that flag to be false, so at most one appears.
                if ((personIsConditionSatisfiedForRoleBehavior | personIsConditionSatisfiedForRoleBehaviorSolver | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember) && model.DisplayCommandMoveToService)
                {
                    commands.Add(new Command(Localization.MoveToService, "MoveToService", "Ticket", new { id = model.iHdTicketId }, icon: new CommandIcon("column_arrow_right_20_regular"), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText));
                }
                
                if (model.DisplayCommandNewObject && kindOfObjectAreEnabled)
                {
                    var newObjectCommand = CommandsForNewObject(model.iHdTicketId);
                    commands.Add(newObjectCommand);
                }

                if (model.DisplayCommandMoveObjects && kindOfObjectAreEnabled)
                {
                    // The script receives the ticket id and target as a lowercase true or false
                    // literal.
                    commands.Add(new Command(Localization.MoveObjects, "", "", null, "", $"onclick=MoveObjects({model.iHdTicketId},{target.ToString().ToLower()});", icon: new CommandIcon("arrow_move_20_regular")));
                }
                
                if (solverSendMessage)
                {
                    // Section operators and the ticket's own solver get the split
                    // Reply-to-requester button, which also offers Send message; other staff get
                    // plain Send message. The New event split button follows either one.
                    if (personCanSetOperatorOnly | authorizedSolver)
                    {
                        commands.Add(ReplyToRequesterCommand(model.iHdTicketId, target, showExtendedText));
                    }
                    else
                    {
                        commands.Add(new Command(Localization.SendMessage, "New", "Act", new { id = model.iHdTicketId, kind = 1, message = 0 }, icon: new CommandIcon("mail_20_regular"), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText));
                    }
                    commands.Add(NewEventCommand(model.iHdTicketId, target, showExtendedText));
                }

                // Main-bar Take this applies only when the ticket has no solver and Move to
                // service is not on the main bar. The overflow Take this needs the opposite, so
                // Take this appears at most once. The script receives a placeholder token.
                if (model.liHdTicketSolverPersonId != PersonPrincipal.CurrentPersonId && !isSolverDefined && (personIsConditionSatisfiedForRoleBehaviorSolver | personCanSetOperatorOnly | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember) && !model.DisplayCommandMoveToService)
                {
                    commands.Add(new Command(Localization.TakeThis, "TakeThis", "Ticket", new {id = model.iHdTicketId, Person = person.iPersonId}, null, "TakeThisControl('#placeholder#');", icon: new CommandIcon("hand_left_20_regular"), false, false, true, false));
                }

                // Main-bar Assign for a ticket without a solver when the person is a section
                // operator. With the solver-level flags set and displayAssignToSolver false,
                // exactly one of this and the overflow Assign applies.
                if ((personIsConditionSatisfiedForRoleBehavior | personIsConditionSatisfiedForRoleBehaviorSolver | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember) && (!isSolverDefined & personCanSetOperatorOnly) && !model.DisplayCommandMoveToService && !displayAssignToSolver)
                {
                    var assignCommand = new Command(Localization.Assign, "Assign", "Ticket", new { id = model.iHdTicketId, CheckLastSolverId = model.liHdTicketSolverPersonId ?? 0 }, icon: new CommandIcon("person_arrow_right_20_regular"), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText);
                    assignCommand.Class += " assign-command";
                    commands.Add(assignCommand);
                }
                
                // The staff send-message path when solverSendMessage is false, for example because
                // no solver is set. Section operators get the reply split button here; others get
                // plain Send message.
                if (!solverSendMessage && (!isOnlyRequester | personIsConditionSatisfiedForRoleBehaviorTicketRelation))
                {
                    if (personCanSetOperatorOnly)
                    {
                        commands.Add(ReplyToRequesterCommand(model.iHdTicketId, target, showExtendedText));
                    }
                    else
                    {
                        commands.Add(new Command(Localization.SendMessage, "New", "Act", new { id = model.iHdTicketId, kind = 1, message = 0 }, icon: new CommandIcon("mail_20_regular"), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText));
                    }
                    commands.Add(NewEventCommand(model.iHdTicketId, target, showExtendedText));
                }

                // Offered while the ticket has no closed date, either when no approval runs and
                // the current state is an approval state, or when the state is ad hoc. The
                // overflow Start approval needs the opposite of both conditions, so at most one
                // appears.
                if (((!inProcessApproval & ticketCustomApproval) | ticketIsAdHoc) && (personIsConditionSatisfiedForRoleBehavior | personIsConditionSatisfiedForRoleBehaviorSolver | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember))
                {
                    if (model.ClosedDate == null)
                    {
                        commands.Add(new Command(Localization.StartApproval, "StartApproval", "Ticket", new { id = model.iHdTicketId}, icon: new CommandIcon("question_circle_20_regular"), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText));
                    }
                }

                // Direct state change for holders of the first role flag and solver group members.
                // It is skipped when a non-ad-hoc approval waits on the person, or when the next
                // state is resolved or a change of solver; in the last two cases the overflow
                // state menu below covers them.
                if ((personIsConditionSatisfiedForRoleBehavior | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember) && (!approveTicket | ticketIsAdHoc) && !moveToNextState.NextStateIsResolved && !moveToNextState.NextStateIsChangeSolver)
                {
                    // More than one reachable state gives a submenu, exactly one gives a single
                    // button, and none gives nothing. In the submenu each state picks one of three
                    // actions: the approval script when approveTicket is set, the
                    // ChangeTicketState form when ShowStateChangeWindow allows it, or otherwise
                    // the warning-script variant.
                    if (moveToNextState.AvailableStates.Count > 1)
                    {
                        var statesSubMenu = new List<Command>();

                        foreach (var state in moveToNextState.AvailableStates)
                        {
                            if (approveTicket)
                            {
                                statesSubMenu.Add(new Command(state.LocalizedState, "", "", null, null, "onclick=ApprovalChangeStateControl()", icon: GetStateCommandIcon(state), false, false, false, state.id == moveToNextState.LastStateId && moveToNextState.ShowSeparator));
                            }
                            else if (TicketState.ShowStateChangeWindow(model.iHdTicketId, state))
                            {
                                statesSubMenu.Add(new Command(state.LocalizedState, "ChangeTicketState", "Ticket", new { id = model.iHdTicketId, state = state.id }, icon: GetStateCommandIcon(state), openInNewWindow: target, openInPopup: false, showLikeButton: state.id == moveToNextState.LastStateId && moveToNextState.ShowSeparator, openInDrawer: false, openInModalForm: showExtendedText));
                            }
                            else
                            {
                                statesSubMenu.Add(new Command(state.LocalizedState, "ChangeTicketStateWarning", "Ticket", new { id = model.iHdTicketId, state = state.id, dontShowWarningStatus = dontShowWarningStatus }, null, "ChangeStateControl('#placeholder#', " + showWarningText + ")", icon: GetStateCommandIcon(state), false, false, true, state.id == moveToNextState.LastStateId && moveToNextState.ShowSeparator));
                            }
                        }

                        // When next states exist, the first submenu entry becomes the default
                        // click of a split button whose text is the localized MoveToState followed
                        // by that entry's text. Otherwise the submenu sits under a plain
                        // ChangeStatus drop-down without a default click.
                        if (moveToNextState.NextStates.Any())
                        {
                            commands.Add(new RollableAndClickableCommand(Localization.MoveToState, new CommandIcon("arrow_circle_right_20_regular"), statesSubMenu, statesSubMenu.First(), Localization.MoveToState + " " + statesSubMenu.First().Text));
                        }
                        else
                        {
                            commands.Add(new RollableCommand(Localization.ChangeStatus, new CommandIcon("arrow_circle_right_20_regular"), statesSubMenu));
                        }
                    }
                    else if (moveToNextState.AvailableStates.Any())
                    {
                        var state = moveToNextState.AvailableStates.First();
                        var text = Localization.MoveToState + " " + state.LocalizedState;
                        if (approveTicket)
                        {
                            commands.Add(new Command(text, "", "", null, "", "onclick=ApprovalChangeStateControl()", icon: GetStateCommandIcon(state)));
                        }
                        else if (TicketState.ShowStateChangeWindow(model.iHdTicketId, state))
                        {
                            commands.Add(new Command(text, "ChangeTicketState", "Ticket", new { id = model.iHdTicketId, state = state.id }, icon: new CommandIcon("arrow_circle_right_20_regular"), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText));
                        }
                        else
                        {
                            commands.Add(new Command(text, "ChangeTicketStateWarning", "Ticket", new { id = model.iHdTicketId, state = state.id, dontShowWarningStatus = dontShowWarningStatus }, null, "ChangeStateControl('#placeholder#', " + showWarningText + ")", icon: new CommandIcon("arrow_circle_right_20_regular"), target, true, true, false));
                        }
                    }
                }

                // resolve button
                if (model.CanBeResolved() && (personIsConditionSatisfiedForRoleBehaviorWithoutSectionRole | personIsConditionSatisfiedForRoleBehavior | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember) && !model.IsInResolvedState() && !model.IsClosed() && (!inProcessApproval | ticketIsAdHoc))
                {
                    // Resolve needs a ticket that can be resolved, is neither resolved nor closed,
                    // and is not in a running non-ad-hoc approval, plus section or solver-level
                    // roles. An approval waiting on the person replaces the Resolve route with the
                    // approval script.
                    if (approveTicket)
                    {
                        commands.Add(new Command(Localization.Resolve, "", "", null, "", "onclick=ApprovalChangeStateControl()", icon: new CommandIcon("checkmark_circle_20_regular")));
                    }
                    else
                    {
                        commands.Add(new Command(Localization.Resolve, "Resolve", "Ticket", new {id = model.iHdTicketId}, icon: new CommandIcon("checkmark_circle_20_regular"), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText));
                    }
                }

                // The requester send-message form on a live ticket uses the same test as on the
                // removed path, so it is absent for resolved tickets that are protected against
                // user reopening.
                if (isOnlyRequester && !personIsConditionSatisfiedForRoleBehaviorTicketRelation && (model.dHdTicketResolved == null || !model.bHdTicketUserOpenProtected))
                {
                    commands.Add(new Command(Localization.SendMessage, "SendMessage", "Ticket", new { id = model.iHdTicketId, requester = true }, icon: new CommandIcon("mail_20_regular"), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText));
                }

                // Since & binds tighter than &&, this reads: the requester may reopen and holds a
                // requester role, and the person has no solver-level or section role and no
                // approval is running. In the insert case Reopen goes to index 0, ahead of
                // everything added so far.
                if (!requesterCannotReopen & personTicketRequestRole && !(personIsConditionSatisfiedForRoleBehaviorSolver | personIsConditionSatisfiedForRoleBehaviorWithoutSectionRole | inProcessApproval | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember))
                {
                    if (requesterSendMessage)
                        moreCommands.Add(new Command(Localization.Reopen, "RequesterReopen", "Ticket", new { id = model.iHdTicketId }, icon: new CommandIcon("arrow_hook_up_right_20_regular"), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText));
                    else
                        commands.Insert(0, new Command(Localization.Reopen, "RequesterReopen", "Ticket", new { id = model.iHdTicketId }, icon: new CommandIcon("arrow_hook_up_right_20_regular"), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText));

                    // Recording the requester Reopen stops the staff Reopen below from being
                    // inserted too.
                    requesterCanReopenTicket = true;
                }

                if (personIsConditionSatisfiedForRoleBehavior | personIsConditionSatisfiedForRoleBehaviorSolver | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember)
                {
                    moreCommands.Add(new Command(Localization.SetDeadline, "Deadline", "Ticket", new { id = model.iHdTicketId }, icon: new CommandIcon("clock_20_regular"), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText));
                }

                // Reopen Button
                if (!requesterCanReopenTicket & hasSectionSolverRealtion)
                {
                    // Staff Reopen for a ticket with a resolved or closed date. It also goes to
                    // index 0, so it leads the main bar.
                    if ((model.dHdTicketResolved != null) || (model.ClosedDate != null))
                    {
                        if (approveTicket)
                        {
                            commands.Insert(0, new Command(Localization.Reopen, "", "", null, "", "onclick=ApprovalChangeStateControl()", icon: new CommandIcon("arrow_hook_up_right_20_regular")));
                        }
                        else
                        {
                            commands.Insert(0, new Command(Localization.Reopen, "Reopen", "Ticket", new { id = model.iHdTicketId }, icon: new CommandIcon("arrow_hook_up_right_20_regular"), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText));
                        }
                    }
                }

                if (personIsConditionSatisfiedForRoleBehavior | personIsConditionSatisfiedForRoleBehaviorSolver | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember)
                {
                    // Edit of the ticket itself always sits in overflow and needs solver-level
                    // access.
                    moreCommands.Add(new Command(Localization.Edit, "Edit", "Ticket", new {id = model.iHdTicketId}, icon: new CommandIcon("edit_20_regular"), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText));
                }

                // Used by section solvers who lack the other two solver-level flags, and by the
                // other solver-level holders when the next state is resolved or a change of
                // solver. In both cases no approval may be waiting on the person. This submenu has
                // no approval-script variant and is a plain drop-down without a default click.
                if ((personIsConditionSatisfiedForRoleBehaviorSolver && !personIsConditionSatisfiedForRoleBehaviorSolverGroupMember && !personIsConditionSatisfiedForRoleBehavior && !approveTicket) || ((personIsConditionSatisfiedForRoleBehavior | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember) && !approveTicket && (moveToNextState.NextStateIsResolved || moveToNextState.NextStateIsChangeSolver)))
                {
                    if (moveToNextState.AvailableStates.Count > 1)
                    {
                        var statesSubMenu = new List<Command>();

                        foreach (var state in moveToNextState.AvailableStates)
                        {
                            if (TicketState.ShowStateChangeWindow(model.iHdTicketId, state))
                            {
                                statesSubMenu.Add(new Command(state.LocalizedState, "ChangeTicketState", "Ticket", new { id = model.iHdTicketId, state = state.id }, icon: GetStateCommandIcon(state), openInNewWindow: target, openInPopup: false, showLikeButton: state.id == moveToNextState.LastStateId && moveToNextState.ShowSeparator, openInDrawer: false, openInModalForm: showExtendedText));
                            }
                            else
                            {
                                statesSubMenu.Add(new Command(state.LocalizedState, "ChangeTicketStateWarning", "Ticket", new { id = model.iHdTicketId, state = state.id, dontShowWarningStatus = dontShowWarningStatus }, null, "ChangeStateControl('#placeholder#', " + showWarningText + ")", icon: GetStateCommandIcon(state), false, false, true, state.id == moveToNextState.LastStateId && moveToNextState.ShowSeparator));
                            }
                        }

                        moreCommands.Add(new RollableCommand(Localization.MoveToState, new CommandIcon("arrow_circle_right_20_regular"), statesSubMenu));
                    }
                    else if (moveToNextState.AvailableStates.Any())
                    {
                        var state = moveToNextState.AvailableStates.First();
                        var text = Localization.MoveToState + " " + state.LocalizedState;
                        if (TicketState.ShowStateChangeWindow(model.iHdTicketId, state))
                        {
                            moreCommands.Add(new Command(text, "ChangeTicketState", "Ticket", new { id = model.iHdTicketId, state = state.id }, icon: new CommandIcon("arrow_circle_right_20_regular"), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText));
                        }
                        else
                        {
                            moreCommands.Add(new Command(text, "ChangeTicketStateWarning", "Ticket", new { id = model.iHdTicketId, state = state.id, dontShowWarningStatus = dontShowWarningStatus }, null, "ChangeStateControl('#placeholder#', " + showWarningText + ")", icon: new CommandIcon("arrow_circle_right_20_regular"), target, true, true, false));
                        }
                    }
                }

                // Overflow Assign, the complement of the main-bar placement: it applies when a
                // solver is set, when the person is not a section operator, or when Move to
                // service is on the main bar.
                if ((personIsConditionSatisfiedForRoleBehavior | personIsConditionSatisfiedForRoleBehaviorSolver | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember) && (!(!isSolverDefined & personCanSetOperatorOnly) | model.DisplayCommandMoveToService) && !displayAssignToSolver)
                {
                    var assignCommand = new Command(Localization.Assign, "Assign", "Ticket", new { id = model.iHdTicketId, CheckLastSolverId = model.liHdTicketSolverPersonId ?? 0 }, icon: new CommandIcon("person_arrow_right_20_regular"), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText);
                    assignCommand.Class += " assign-command";
                    moreCommands.Add(assignCommand);
                }

                // Overflow Take this for a ticket that already has a different solver, or when
                // Move to service is on the main bar.
                if (model.liHdTicketSolverPersonId != PersonPrincipal.CurrentPersonId && (personIsConditionSatisfiedForRoleBehaviorSolver | personCanSetOperatorOnly | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember) && (isSolverDefined | model.DisplayCommandMoveToService))
                {
                    moreCommands.Add(new Command(Localization.TakeThis, "TakeThis", "Ticket", new { id = model.iHdTicketId, Person = person.iPersonId }, null, "TakeThisControl('#placeholder#');", icon: new CommandIcon("hand_left_20_regular"), false, false, true, false));
                }

                // Return to main solver needs either a solver person or a solver group role on the
                // ticket, and it routes to Assign with returnToMainSolver set.
                if ((personIsConditionSatisfiedForRoleBehavior | personIsConditionSatisfiedForRoleBehaviorSolver | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember) && (model.liHdTicketSolverPersonId != null || model.SolverGroupRoleId != null))
                {
                    moreCommands.Add(new Command(Localization.ReturnToMainSolver, "Assign", "Ticket", new { id = model.iHdTicketId, returnToMainSolver = true }, icon: new CommandIcon(null), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText));
                }

                if ((personIsConditionSatisfiedForRoleBehavior | personIsConditionSatisfiedForRoleBehaviorSolver | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember) && PersonPrincipal.Current.InsiderPreview)
                {
                    // Shown only for insider-preview users. HideInContextMenu keeps it out of the
                    // context menu built from the same list.
                    moreCommands.Add(new Command(Localization.AddTask, "", "", null, "", $"onclick=TicketTasks.show()", icon: new CommandIcon("task_list_square_ltr_20_regular"))
                    {
                        HideInContextMenu = true
                    });
                }

                if ((personIsConditionSatisfiedForRoleBehavior | personIsConditionSatisfiedForRoleBehaviorSolver | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember) && !model.DisplayCommandMoveToService)
                {
                    moreCommands.Add(new Command(Localization.MoveToService, "MoveToService", "Ticket", new { id = model.iHdTicketId }, icon: new CommandIcon("column_arrow_right_20_regular"), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText));
                }

                // Overflow Start approval applies only outside any approval, on a ticket with
                // approval enabled whose current state is not an approval state.
                if ((!inProcessApproval && !ticketIsAdHoc) && ticketHaveApproval && !ticketCustomApproval && (personIsConditionSatisfiedForRoleBehavior | personIsConditionSatisfiedForRoleBehaviorSolver | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember))
                {
                    if (model.ClosedDate == null)
                    {
                        moreCommands.Add(new Command(Localization.StartApproval, "StartApproval", "Ticket", new { id = model.iHdTicketId }, icon: new CommandIcon(null), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText));
                    }
                }

                if (PersonPrincipal.CurrentPerson.HaveAnySectionAnyRole()) 
                {
                    // When nothing has reached the main bar yet, the linked-request command
                    // becomes the first main entry; otherwise it goes to overflow. Either way it
                    // opens in a new window and passes the current ticket as linkedTicketId.
                    if (commands.Count == 0)
                    {
                        commands.Add(new Command(Localization.NewLinkedRequest, "New", "Ticket", new { linkedTicketId = model.iHdTicketId }, icon: new CommandIcon(null), openInNewWindow: true, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: false));
                    }
                    else
                    {
                        moreCommands.Add(new Command(Localization.NewLinkedRequest, "New", "Ticket", new { linkedTicketId = model.iHdTicketId }, icon: new CommandIcon(null), openInNewWindow: true, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: false));
                    }
                }

                // New object and Move objects go to overflow only when their model display flag is
                // off, mirroring the main-bar placements above.
                if (!model.DisplayCommandNewObject && kindOfObjectAreEnabled)
                {
                    moreCommands.Add(CommandsForNewObject(model.iHdTicketId));
                }
                
                if (!model.DisplayCommandMoveObjects && kindOfObjectAreEnabled)
                {
                    moreCommands.Add(new Command(Localization.MoveObjects, "", "", null, "", $"onclick=MoveObjects({model.iHdTicketId},{target.ToString().ToLower()});", icon: new CommandIcon("arrow_move_20_regular")));
                }

                // Offered to requesters when the section shows feedback and the activation key
                // validates module 2290. OpenInModal is set only when the section has no custom
                // feedback URL.
                if (personTicketRequestRole && TicketDetailsModel.ShowFeedback(model.liHdTicketHdSectionId))
                {
                    Mimerex.ActivationKey.ActivationKey ak = new Mimerex.ActivationKey.ActivationKey();

                    ak.LoadKey(scope.LegacyConnection, null);
                    if (ak.CheckModuleValidity(2290))
                    {
                        var sectionCustomFeedback = tHdSection.Get(model.liHdTicketHdSectionId, false);
                        var showCustomFeedback = !string.IsNullOrEmpty(sectionCustomFeedback?.CustomFeedbackUrl);
                        var feedbackCommand = new Command(Localization.Feedback, Mimerex.API.SD.Ticket.GetFeedbackUrl(model.iHdTicketId), new CommandIcon("heart_20_regular"), showCustomFeedback, false, null) 
                        { OpenInModal = !showCustomFeedback };

                        // For a pure requester who already has main commands, feedback goes
                        // second, right after the first entry; otherwise it is appended at the
                        // end.
                        if (isOnlyRequester && commands.Count > 0)
                        {
                            commands.Insert(1, feedbackCommand);
                        }
                        else
                        {
                            commands.Add(feedbackCommand);
                        }
                    }
                }

                if (appsEnabled)
                {
                    // Custom positions 2 and 4 come after every built-in command in their lists.
                    commands.AddRange(GetCustomCommands(ticketCustomCommands, 2, model.iHdTicketId));
                    moreCommands.AddRange(GetCustomCommands(ticketCustomCommands, 4, model.iHdTicketId));
                }
                
                moreCommands.Add(new CommandWithCustomOption(Localization.Tag2, new CommandIcon("tag_20_regular"), "", "", null, "~/Views/SD/Ticket/_TicketTagList.cshtml", new TicketTagTypes(model.TicketTagTypeId, model.iHdTicketId)));
                // The full More submenu goes to anyone who is not only a requester, lacks a
                // requester role, or has solver-level access. Section solvers count only outside
                // an approval; the other two solver-level flags count regardless. Pure requesters
                // who subscribe instead get just Cancel notifications, and relevant ones with some
                // section role get only the read markers.
                if (!isOnlyRequester || !personTicketRequestRole || (!inProcessApproval && (personIsConditionSatisfiedForRoleBehavior | personIsConditionSatisfiedForRoleBehaviorSolver | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember)) || (personIsConditionSatisfiedForRoleBehavior | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember))
                {
                    var moreSubMenu = new List<Command>();
                    if (isRelevant && PersonPrincipal.CurrentPerson.HaveAnySectionAnyRole())
                    {
                        // The read and unread URLs are generated on the server with
                        // UrlHelper.Action and embedded quoted in the script calls; only read-all
                        // passes fullMode set to 1.
                        moreSubMenu.Add(new Command(Localization.MarkAsRead, "", "", null, "", $"onclick=markAsRead('{UrlHelper.Action("ReadAllEvents", "Ticket", new { ticketId = model.iHdTicketId, personId = person.iPersonId, fullMode = 1 })}')", icon: new CommandIcon("mail_read_20_regular")));
                        moreSubMenu.Add(new Command(Localization.MarkAsNotRead, "", "", null, "", $"onclick=markAsUnread('{UrlHelper.Action("MarkTicketAsUnread", "Ticket", new { ticketId = model.iHdTicketId })}')", icon: new CommandIcon("mail_20_regular")));
                    }
                    if (!isOnlyRequester)
                    {
                        // Forward passes the email act kind with operation 3 and the fromSolver
                        // flag.
                        moreSubMenu.Add(new Command(Localization.ForwardRequest, "New", "Act", new { id = model.iHdTicketId, actionKind = tActKind.ActKind.Email, actionOperation = 3, fromSolver = true }, icon: new CommandIcon(null), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: showExtendedText));
                    }
                    // Get notifications and Cancel notifications are mutually exclusive through
                    // isSubscriber. Get notifications also requires that the person holds no
                    // requester role.
                    if (!personTicketRequestRole && !isOnlyRequester && !isSubscriber)
                    {
                        moreSubMenu.Add(new Command(Localization.GetNotifications, "GetNotifications", "Ticket", new { personId = person.iPersonId, ticketId = model.iHdTicketId }, icon: new CommandIcon(null), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: false));
                    }
                    if (isSubscriber)
                    {
                        moreSubMenu.Add(new Command(Localization.CancelNotifications, "CancelNotifications", "Ticket", new { personId = person.iPersonId, ticketId = model.iHdTicketId }, icon: new CommandIcon(null), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: false));
                    }
                    if (!inProcessApproval && (personIsConditionSatisfiedForRoleBehavior | personIsConditionSatisfiedForRoleBehaviorSolver | personIsConditionSatisfiedForRoleBehaviorSolverGroupMember))
                    {
                        // Merge starts from this single ticket id and is hidden while an approval
                        // runs.
                        moreSubMenu.Add(new Command(Localization.MergeTickets, "", "", null, "", $"onclick=mergeTickets('{model.iHdTicketId}')", icon: new CommandIcon(null)));
                    }
                    if (personIsConditionSatisfiedForRoleBehaviorWithoutSectionRole)
                    {
                        // Delete is limited to the section solver, operator or manager roles and
                        // passes true as the last script argument.
                        moreSubMenu.Add(new Command(Localization.Delete2, "Remove", "Tickets", null, null, $"RemoveTicket('#placeholder#', [{model.iHdTicketId}], true);", icon: new CommandIcon("delete_20_regular"), false, false, true, false));
                    }
                    // More is added only when the submenu has at least one entry.
                    if (moreSubMenu.Any())
                    {
                        moreCommands.Add(new RollableCommand(Localization.More, new CommandIcon(null), moreSubMenu));
                    }
                }
                else if (isSubscriber)
                {
                    var moreSubMenu = new List<Command>();
                    moreSubMenu.Add(new Command(Localization.CancelNotifications, "CancelNotifications", "Ticket", new { personId = person.iPersonId, ticketId = model.iHdTicketId }, icon: new CommandIcon(null), openInNewWindow: target, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: false));
                    if (moreSubMenu.Any())
                    {
                        moreCommands.Add(new RollableCommand(Localization.More, new CommandIcon(null), moreSubMenu));
                    }
                }
                else if (isRelevant && PersonPrincipal.CurrentPerson.HaveAnySectionAnyRole())
                {
                    var moreSubMenu = new List<Command>();
                    moreSubMenu.Add(new Command(Localization.MarkAsRead, "", "", null, "", $"onclick=markAsRead('{UrlHelper.Action("ReadAllEvents", "Ticket", new { ticketId = model.iHdTicketId, personId = person.iPersonId, fullMode = 1 })}')", icon: new CommandIcon("mail_read_20_regular")));
                    moreSubMenu.Add(new Command(Localization.MarkAsNotRead, "", "", null, "", $"onclick=markAsUnread('{UrlHelper.Action("MarkTicketAsUnread", "Ticket", new { ticketId = model.iHdTicketId })}')", icon: new CommandIcon("mail_20_regular")));
                    if (moreSubMenu.Any())
                    {
                        moreCommands.Add(new RollableCommand(Localization.More, new CommandIcon(null), moreSubMenu));
                    }
                }
                
                if (fromAct)
                {
                    // Only the act view adds this link back to the ticket, and it always opens in
                    // a new window.
                    moreCommands.Add(new Command(Localization.DisplayTicket, "Index", "Ticket", new { id = model.iHdTicketId }, icon: new CommandIcon(null), openInNewWindow: true));
                }
            }

            // Using right-aligned item to add extra-space
            commands.Add(new Command("SEPARATOR", "FILLER", "FILLER", new { }, icon: null, openInNewWindow: false, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: false));
            // The separator is the last item in commands, so after concatenation it sits between
            // the main entries and the overflow entries.
            return commands.Concat(moreCommands).ToList();
        }
        
        /// <summary>
        /// A split button whose default click is its first entry, Note. The four entries post to
        /// Act/New with different kind values paired with their labels and message -1. openPopup is
        /// passed as openInNewWindow, openDrawer as openInModalForm, and openInDrawer is always
        /// true.
        /// </summary>
        private static Command NewEventCommand(int ticketId, bool openPopup, bool openDrawer)
        {
            var extraCommands = new List<Command>();
            
            extraCommands.Add(new Command(Localization.Note, "New", "Act", new { id = ticketId, kind = 8, message = -1 }, icon: new CommandIcon(null, "note_20_regular", iconClass: "collapsed-command-fabric__green"), openInNewWindow: openPopup, openInPopup: false, showLikeButton: false, openInDrawer: true, openInModalForm: openDrawer));
            extraCommands.Add(new Command(Localization.PhoneCall, "New", "Act", new { id = ticketId, kind = 2, message = -1 }, icon: new CommandIcon(null, "call_20_regular", iconClass: "collapsed-command-fabric__blue"), openInNewWindow: openPopup, openInPopup: false, showLikeButton: false, openInDrawer: true, openInModalForm: openDrawer));
            extraCommands.Add(new Command(Localization.Meeting, "New", "Act", new { id = ticketId, kind = 3, message = -1 }, icon: new CommandIcon(null, "drink_coffee_20_regular", iconClass: "collapsed-command-fabric__red"), openInNewWindow: openPopup, openInPopup: false, showLikeButton: false, openInDrawer: true, openInModalForm: openDrawer));
            extraCommands.Add(new Command(Localization.Other, "New", "Act", new { id = ticketId, kind = 10, message = -1 }, icon: new CommandIcon(null, "chat_20_regular", iconClass: "collapsed-command-fabric__blue"), openInNewWindow: openPopup, openInPopup: false, showLikeButton: false, openInDrawer: true, openInModalForm: openDrawer));

            return new RollableAndClickableCommand(Localization.Note, new CommandIcon("note_20_regular"), extraCommands, extraCommands.First(), Localization.Note);
        }

        /// <summary>
        /// Icon precedence: a state that pauses the SLA gets the pause icon even if it is also an
        /// approval state; approval states come next; otherwise the state's Order decides. An order
        /// of 1 gives the new icon, 1000 and 2000 the checkmark, and anything else the half-filled
        /// circle. Example: order 500, no pause, no approval gives the half circle.
        /// </summary>
        static CommandIcon GetStateCommandIcon(TicketState state)
        {
            var icon = string.Empty;

            if (state.PauseSla)
            {
                icon = "pause_20_regular";
            }
            else if (state.IsApprovalState)
            {
                icon = "thumb_like_dislike_20_regular";
            }
            else
            {
                switch (state.Order)
                {
                    case 1:
                        icon = "new_20_regular";
                        break;
                    case 1000:
                    case 2000:
                        icon = "checkmark_circle_20_regular";
                        break;
                    default:
                        icon = "circle_half_fill_20_regular";
                        break;
                }
            }

            return new CommandIcon(icon);
        }

        /// <summary>
        /// param1 is cast directly to ActDetailModel. Acts whose kind id is neither 9 nor 11 and
        /// that have an id give non-requesters Forward. Kind 9 acts give Forward only when the
        /// operation id is 2, 9 or 10, whether or not they have an id. Kind 11 acts, and acts of
        /// other kinds without an id, get nothing.
        /// </summary>
        static ICollection<Command> CommandsForActFromDiary(object param1)
        {
            var actHelper = (ActDetailModel) param1;
            var commands = new List<Command>();
            var isOnlyRequester = PersonPrincipal.CurrentPerson.IsOnlyRequester();

            if (actHelper.liActKindId != 9 && actHelper.liActKindId != 11 && actHelper.iActId != null)
            {
                if (!isOnlyRequester)
                {
                    commands.Add(new Command(Localization.Forward, "New", "Act", new { tikId = actHelper.iActId, actKind = tActKind.ActKind.Email, actOperation = 2, fromSolver = true }, icon: new CommandIcon("arrow_forward_20_regular"), openInNewWindow: true, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: true));
                }
            }
            else
            {
                if (!isOnlyRequester)
                {
                    if (actHelper.liActKindId == 9)
                    {
                        if (actHelper.ActOperationId == 2 
                            || actHelper.ActOperationId == 9 
                            || actHelper.ActOperationId == 10)
                        {
                            // Forward always sends the email act kind with operation 2 and the act
                            // id as tikId, whatever the original operation was.
                            commands.Add(new Command(Localization.Forward, "New", "Act", new { tikId = actHelper.iActId, actKind = tActKind.ActKind.Email, actOperation = 2, fromSolver = true }, icon: new CommandIcon("arrow_forward_20_regular"), openInNewWindow: true, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: true));
                        }
                    }
                }
            }
            
            var tertiaryMenu = new List<Command>();
            // Concatenating with the empty tertiary list returns the same commands in a new list.
            return Enumerable.Concat(commands, tertiaryMenu).ToList();
        }

        /// <summary>
        /// On a provider host, for news marked to publish to tenants, returns a split Send button
        /// whose default click is the normal send and whose second entry sends through ProviderNews
        /// to all tenants. Otherwise returns a single Send button. Because &amp;&amp;
        /// short-circuits, the news is loaded only when the host is a provider.
        /// </summary>
        public Command SendNewsCommand(int newsId, bool openInNewWindow, bool openInPopup)
        {
            if (Mimerex.Global.Connection.Multitenant.CurrentIsProvider(HttpContextExtensions.GetDnsSafeHost()) && DIContainerAccessor.Get<Mimerex.API.SD.Service.Interfaces.INewsService>().GetById(newsId).PublishToTenants)
            {
                var sendMenu = new List<Command>();
                sendMenu.Add(new Command(Localization.Send, "Send", "News", new { id = newsId }, icon: new CommandIcon("mail_20_regular"), openInNewWindow: openInNewWindow, openInPopup: openInPopup, showLikeButton: false, openInDrawer: false));
                // The tenant entry has no icon, and openInNewWindow is passed positionally.
                sendMenu.Add(new Command(Localization.SendToAllTenants, "Send", "ProviderNews", new { id = newsId }, icon: null, openInNewWindow, openInPopup: openInPopup, showLikeButton: false, openInDrawer: false));

                return new RollableAndClickableCommand(Localization.Send, new CommandIcon("mail_20_regular"), sendMenu, sendMenu.First(), Localization.Send);
            }

            return new Command(Localization.Send, "Send", "News", new { id = newsId }, icon: new CommandIcon("mail_20_regular"), openInNewWindow: openInNewWindow, openInPopup: openInPopup, showLikeButton: false, openInDrawer: false);
        }

        /// <summary>
        /// A split button whose default click replies to the requester through
        /// Ticket/ReplyToRequester, with plain Send message as the second choice. openPopup and
        /// openDrawer map to openInNewWindow and openInModalForm, as in NewEventCommand.
        /// </summary>
        static Command ReplyToRequesterCommand(int ticketId, bool openPopup, bool openDrawer)
        {
            var extraCommands = new List<Command>();

            extraCommands.Add(new Command(Localization.ReplyToRequester, "ReplyToRequester", "Ticket", new { ticketId = ticketId }, icon: new CommandIcon("arrow_reply_all_20_regular"), openInNewWindow: openPopup, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: openDrawer));
            extraCommands.Add(new Command(Localization.SendMessage, "New", "Act", new { id = ticketId, kind = 1, message = 0 }, icon: new CommandIcon("mail_20_regular"), openInNewWindow: openPopup, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: openDrawer));

            return new RollableAndClickableCommand(Localization.ReplyToRequester, new CommandIcon("arrow_reply_all_20_regular"), extraCommands, extraCommands.First(), Localization.ReplyToRequester);
        }

        /// <summary>
        /// Builds the New object drop-down, which a partial view renders from a
        /// NewObjectCommandViewModel. Template, duplicate and CSV-import entries are always
        /// present. The from-document entry needs the intelligence activation, two DbProperty
        /// switches, insider preview and the global asset-manager role; the load-scan entry needs
        /// the discovery agent. ticketId is null when the caller passes none.
        /// </summary>
        public Command CommandsForNewObject(int? ticketId = null)
        {
            var model = new NewObjectCommandViewModel(ticketId);
            model.Commands.Add(new CommandViewModel()
            {
                Name = Localization.FromTemplate,
                Description = Localization.FromTemplateDescription,
                Icon = "phone_laptop_20_regular",
                CommandType = NewObjectType.FromTemplate
            });
            model.Commands.Add(new CommandViewModel()
            {
                Name = Localization.DuplicateExisting,
                Description = Localization.DuplicateExistingDescription,
                Icon = "copy_20_regular",
                CommandType = NewObjectType.DuplicateExisting
            });
            // The sample CSV URL is generated on the server so that the link stays valid under the
            // application's base path.
            var downloadSampleCsvUrl = UrlHelper.Action("DownloadSampleCsv", "ImportCsv");
            // The localized text is a format string: {0} receives the opening anchor to the sample
            // CSV download and {1} the closing tag. stopPropagation keeps a click on the link from
            // also reaching the surrounding entry. Example: a text of Get {0}sample{1} becomes a
            // span in which the word sample is the link.
            var downloadCsv = "<span>" + string.Format(Localization.ImportCsvDownloadSampleCsv, "<a href=\"" + downloadSampleCsvUrl + "\" style=\"display:inline;\" download onclick=\"event.stopPropagation();\">", "</a>") + "</span>";
            model.Commands.Add(new CommandViewModel()
            {
                Name = Localization.LoadCSV,
                Description = Localization.ImportCsvDescription + downloadCsv,
                Icon = "document_table_20_regular",
                CommandType = NewObjectType.ImportCSV
            });

            bool haveInvoiceDocument = PersonPrincipal.CurrentPerson.HaveGlobalRole(RoleBehavior.BehaviorId.AssetManager);
            if (ActivationHelper.IsIntelligenceAIActivated && DbProperty.DocumentIntelligence_Enabled && DbProperty.AzureOpenAI_Enabled && PersonPrincipal.Current.InsiderPreview && haveInvoiceDocument)
            {
                model.Commands.Add(new CommandViewModel()
                {
                    Name = Localization.FromDocument,
                    Description = Localization.FromInvoiceDescription,
                    Icon = "document_pdf_20_regular",
                    CommandType = NewObjectType.FromInvoice
                });
            }

            if (ActivationHelper.IsDiscoveryAgentActivated)
            {
                model.Commands.Add(new CommandViewModel()
                {
                    Name = Localization.LoadScan,
                    Description = Localization.LoadScanDescription,
                    Icon = "search_info_20_regular",
                    CommandType = NewObjectType.LoadScan
                });
            }
            CommandWithCustomOption command = new(Localization.NewObject, new CommandIcon("add_circle_20_regular"), "", "", null, "~/Views/AM/Objects/_NewObjectCommands.cshtml", model, false);
            // The class is assigned outright, replacing whatever class the constructor set.
            command.Class = "dropdown-no-resize-close";

            return command;
        }

        /// <summary>
        /// Builds the object toolbar for a multi-selection or for a single object. The argument is
        /// used as an ObjectDetailHelper when it is one; otherwise its text is parsed as JSON into
        /// one. Commands are first gathered in one list, numberOfFirstCommands decides how many of
        /// them come before the separator, and custom app commands are merged around both parts by
        /// position.
        /// </summary>
        static ICollection<Command> CommandsForObjectIndex(object detailHelper)
        {
            ObjectDetailHelper helper = detailHelper as ObjectDetailHelper;
            if (helper == null)
                helper = JsonConvert.DeserializeObject<ObjectDetailHelper>(detailHelper.ToString());

            // Zero and negative ids are dropped and a null list becomes empty, so every later
            // count refers to real ids. Example: 0, 12, -1, 15 becomes 12, 15.
            helper.ObjectIds = (helper.ObjectIds ?? new List<int>()).Where(id => id > 0).ToList();

            var commands = new List<Command>();
            // Defaults to 2, which still applies to templates in the multi path; the other paths
            // overwrite it.
            int numberOfFirstCommands = 2;

            // Is 0 when no ids remain; the custom-command requests and single-object checks then
            // use 0.
            int firstObjectId = helper.ObjectIds.FirstOrDefault();
            IObjectsService objectsService = DIContainerAccessor.Get<IObjectsService>();

            // The multi path covers more than one id, or any ids when the helper asks for detail
            // commands. A single id without that flag takes the single-object path, and no ids
            // skips both, leaving only custom commands. Example: one id with CommandsForDetail
            // true takes the multi path.
            if (helper.ObjectIds.Count > 1 || (helper.CommandsForDetail && helper.ObjectIds.Count > 0))
            {
                bool haveSpecialObject = false;
                bool haveComponentSet = false;

                // One special class anywhere in the selection blocks Move, Change type and Delete
                // for the whole selection, and one component-set class blocks Change type.
                foreach (int classId in helper.ClassIds)
                {
                    haveSpecialObject |= ObjectClass.IsSpecial(classId);
                    haveComponentSet |= classId == (int) ObjectClass.Code.SW_PRODUCT_DISTRIB;
                }

                // For more than ten objects the per-object node-rights checks for move, software
                // profile and delete are skipped and the commands are offered. For ten or fewer,
                // one object with the right is enough. Example: eleven ids show Move without any
                // rights query.
                bool greaterThan10 = helper.ObjectIds.Count > 10;
                // The flag is turned into a lowercase true or false so it can appear as a script
                // boolean in every objectCommands call below.
                string commandsForDetailLow = helper.CommandsForDetail.ToString().ToLower();
                bool canModifyAnyObject = PersonPrincipal.CurrentPerson.HasRightToModifyAnyObject(helper.ObjectIds);

                if (!haveSpecialObject)
                {
                    // Templates get a template-specific Move with no rights check and no detail
                    // flag.
                    if (helper.IsTemplate)
                    {
                        commands.Add(new Command(Localization.Move, "", "", null, "", "onclick=objectCommands.objectCommands('moveTemplate');", icon: new CommandIcon("arrow_move_20_regular")));
                    }
                    else if (greaterThan10 || helper.ObjectIds.Any(id => PersonPrincipal.CurrentPerson.HaveNodeRights(id, tPerson.NodeRights.Move)))
                    {
                        commands.Add(new Command(Localization.Move, "", "", null, "", $"onclick=objectCommands.objectCommands('move',{commandsForDetailLow});", icon: new CommandIcon("arrow_move_20_regular")));
                        
                        if (ActivationHelper.IsConfigurationManagementActivated)
                        {
                            commands.Add(new Command(Localization.Replace, "", "", null, "", $"onclick=objectCommands.objectCommands('replace',{commandsForDetailLow});", icon: new CommandIcon("arrow_swap_20_regular")));
                        }
                    }
                }

                // Template Edit and Add properties need asset admin, admin or settings manager.
                if (helper.IsTemplate && (PersonPrincipal.CurrentPerson.IsAMAdmin() || PersonPrincipal.CurrentPerson.IsAdmin() || PersonPrincipal.CurrentPerson.IsSettingsManager()))
                {
                    commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick=objectCommands.objectCommands('editTemplate');", icon: new CommandIcon("edit_20_regular")));
                    commands.Add(new Command(Localization.AddProperties, "", "", null, "", $"onclick=objectCommands.objectCommands('addProperty',{commandsForDetailLow});", icon: new CommandIcon("add_circle_20_regular")));
                }

                if (!helper.IsTemplate)
                {
                    // One lookup over all ids decides the scan, software and license entries.
                    var haveComputerOrComputerSetAmongObjects = objectsService.GetComputersOrComputerSets(helper.ObjectIds).Any();

                    var personalMonitor = false;
                    // The personal-monitor check runs only for a single id, which the multi path
                    // sees when CommandsForDetail is set; Print is shown for every larger
                    // selection.
                    if (helper.ObjectIds.Count == 1)
                    {
                        var objectService = new ObjectService();
                        if (objectService.IsPersonalMonitor(helper.ObjectIds.First()))
                        {
                            personalMonitor = true;
                        }
                    }
                    // Print
                    if (!personalMonitor)
                    {
                        commands.Add(new Command(Localization.Print, "", "", null, "", $"onclick=objectCommands.objectCommands('print',{commandsForDetailLow});", icon: new CommandIcon("print_20_regular")));
                    }
                    // Everything added so far, meaning Move, Replace and Print, goes before the
                    // separator, and the rest after it. Example: with Move and Print only, the
                    // value is 2.
                    numberOfFirstCommands = commands.Count;

                    // OnDemand Scan
                    if (haveComputerOrComputerSetAmongObjects)
                    {
                        // On-demand scan needs the scan-engine or asset-manager global role and at
                        // least one computer or computer set in the selection.
                        if (PersonPrincipal.CurrentPerson.HaveGlobalRole(RoleBehavior.BehaviorId.ScanEngine) || PersonPrincipal.CurrentPerson.HaveGlobalRole(RoleBehavior.BehaviorId.AssetManager))
                        {
                            commands.Add(new Command(Localization.ScanProfile, "", "", null, "", $"onclick=objectCommands.objectCommands('onDemandScan',{commandsForDetailLow});", icon: new CommandIcon("desktop_arrow_down_20_regular")));
                        }
                    }
                    
                    //edit properties
                    if (canModifyAnyObject)
                    {
                        commands.Add(new Command(Localization.EditPropertyValues, "", "", null, "", $"onclick=objectCommands.objectCommands('editProperty',{commandsForDetailLow});", icon: new CommandIcon("table_cell_edit_20_regular")));
                    }

                    // Edit Documents
                    var documentFolderService = new DocumentFolderService();
                    // Add document depends only on reading any document folder, not on rights to
                    // the selected objects.
                    if (documentFolderService.CanUserReadAnyDocumentFolder())
                    {
                        commands.Add(new Command(Localization.AddDocument, "", "", null, "", $"onclick=objectCommands.objectCommands('addDocument',{commandsForDetailLow});", icon: new CommandIcon("document_folder_20_regular")));
                    }

                    // Change type
                    if (!haveSpecialObject && !haveComponentSet)
                    {
                        if (PersonPrincipal.CurrentPerson.HaveGlobalRole(RoleBehavior.BehaviorId.AssetManager) || PersonPrincipal.CurrentPerson.HaveGlobalRole(RoleBehavior.BehaviorId.AssetTypeManager))
                        {
                            commands.Add(new Command(Localization.ChangeObjectType, "", "", null, "", $"onclick=objectCommands.objectCommands('changeType',{commandsForDetailLow});", icon: new CommandIcon("edit_20_regular")));
                        }
                    }

                    // The two asset-check entries have no rights check on the multi path, unlike
                    // the single-object path.
                    if (PersonPrincipal.Current.InsiderPreview)
                    {
                        commands.Add(new Command(Localization.AddToAssetCheck, "", "", null, "", $"onclick=objectCommands.objectCommands('addToAssetCheck',{commandsForDetailLow});", icon: new CommandIcon("checkmark_circle_20_regular")));
                        commands.Add(new Command(Localization.ConfirmAssetCheck, "", "", null, "", $"onclick=objectCommands.objectCommands('confirmAssetCheck',{commandsForDetailLow});", icon: new CommandIcon("checkmark_circle_20_regular")));
                    }

                    //new tickets section & Software tickets section
                    List<Command> softWareCommands = new List<Command>();
                    // Software entries are withheld when any selected object is discarded or in
                    // the recycle bin.
                    if (haveComputerOrComputerSetAmongObjects && !objectsService.IsSomeObjectInDiscardedAssessOfRecycleBin(helper.ObjectIds))
                    {
                        if (PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, false) || PersonPrincipal.CurrentPerson.UserCanModifyAnyLicenses())
                        {
                            softWareCommands.Add(new Command(Localization.AssignLicense, "", "", null, "", $"onclick=objectCommands.objectCommands('assignLicense',{commandsForDetailLow});", icon: new CommandIcon("checkmark_20_regular")));
                            softWareCommands.Add(new Command(Localization.AddInstallation, "", "", null, "", $"onclick=objectCommands.objectCommands('addInstallation',{commandsForDetailLow});", icon: new CommandIcon("desktop_arrow_down_20_regular")));
                        }
                    }

                    var ticketsSubCommands = new List<Command>();
                    // Ticket entries need service desk activation and a person who is not only a
                    // requester.
                    if (ActivationHelper.IsSdActivated && !PersonPrincipal.CurrentPerson.IsOnlyRequester())
                    {
                        ticketsSubCommands.Add(new Command(Localization.NewTicket, "", "", null, "", $"onclick=objectCommands.objectCommands('newRelatedTicket',{commandsForDetailLow});", icon: new CommandIcon("add_circle_20_regular")));
                        ticketsSubCommands.Add(new Command(Localization.AddTicketRelation, "", "", null, "", $"onclick=objectCommands.objectCommands('addRelation',{commandsForDetailLow});", icon: new CommandIcon("add_circle_20_regular")));
                    }


                    if (SWProfileController.SoftwareProfileExists() && haveComputerOrComputerSetAmongObjects)
                    {
                        if (greaterThan10 || helper.ObjectIds.Any(id => PersonPrincipal.CurrentPerson.HaveNodeRights(id, tPerson.NodeRights.Write)))
                        {
                            softWareCommands.Add(new Command(Localization.SoftwareProfile, "", "", null, "", $"onclick=objectCommands.objectCommands('softwareProfile',{commandsForDetailLow});", icon: new CommandIcon("preview_link_20_regular")));
                        }
                    }

                    // The software submenu also needs the licensing module, even though its
                    // entries were gathered without checking it.
                    if (Activation.IsModuleActivated(ModuleInfo.ModuleId.SoftwareLicensing) && softWareCommands.Any())
                    {
                        commands.Add(new RollableCommand(Localization.Software, new CommandIcon("apps_20_regular"), softWareCommands));
                    }
                    
                    if (ticketsSubCommands.Any())
                    {
                        commands.Add(new RollableCommand(Localization.Tickets, new CommandIcon("slide_multiple_20_regular"), ticketsSubCommands));
                    }

                    if (!haveSpecialObject)
                    {
                        // Delete is skipped for selections containing a special class. Otherwise
                        // it follows the same ten-object rule as Move.
                        if (greaterThan10 || helper.ObjectIds.Any(id => PersonPrincipal.CurrentPerson.HaveNodeRights(id, tPerson.NodeRights.Delete)))
                        {
                            commands.Add(new Command(Localization.Delete2, "", "", null, "", $"onclick=objectCommands.objectCommands('remove',{commandsForDetailLow});", icon: new CommandIcon("delete_20_regular")));
                        }
                    }
                }
                else //is template
                {
                    // The template path keeps the default of two leading commands, which are the
                    // first two added for the template.
                    var haveComputerOrComputerSetAmongObjects = objectsService.GetComputersOrComputerSets(helper.ObjectIds).Any();
                    if (haveComputerOrComputerSetAmongObjects)
                    {
                        if (PersonPrincipal.CurrentPerson.HaveGlobalRole(RoleBehavior.BehaviorId.ScanEngine) || PersonPrincipal.CurrentPerson.HaveGlobalRole(RoleBehavior.BehaviorId.AssetManager))
                        {
                            commands.Add(new Command(Localization.ScanProfile, "", "", null, "", $"onclick=objectCommands.objectCommands('scanProfileTemplate',{commandsForDetailLow});", icon: new CommandIcon("desktop_arrow_down_20_regular")));
                        }
                    }

                    if (canModifyAnyObject)
                    {
                        commands.Add(new Command(Localization.EditPropertyValues, "", "", null, "", $"onclick=objectCommands.objectCommands('editProperty',{commandsForDetailLow});", icon: new CommandIcon("table_cell_edit_20_regular")));
                    }
                    // Export and Delete are added for templates on this path without any rights
                    // check.
                    commands.Add(new Command(Localization.Export, "", "", null, "", "onclick=objectCommands.objectCommands('exportTemplates');", icon: new CommandIcon("arrow_download_20_regular")));
                    commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=objectCommands.objectCommands('deleteTemplate');", icon: new CommandIcon("delete_20_regular")));
                }
            }
            else if (helper.ObjectIds.Count == 1)
            {
                // Single-object path. The class is the first of ClassIds, or 0 when the list is
                // empty, and it drives the special, component-set, bin and component flags.
                int classId = helper.ClassIds.FirstOrDefault();
                bool haveSpecialObject = ObjectClass.IsSpecial(classId);
                bool componentSetType = classId == (int) ObjectClass.Code.SW_PRODUCT_DISTRIB;
                bool binType = classId == (int) ObjectClass.Code.bin;
                bool componentType = classId == (int) ObjectClass.Code.SW_INSTANCE;
                ObjectService objectService = new ObjectService();
                bool haveComputerOrComputerSetAmongObjects = objectsService.GetComputersOrComputerSets(new List<int> {firstObjectId}).Any();
                // Only asset admins may empty the bin, and only on the bin object itself.
                bool canEmptyBin = PersonPrincipal.CurrentPerson.IsAMAdmin() && binType;
                string commandsForDetailLow = helper.CommandsForDetail.ToString().ToLower();

                if (canEmptyBin)
                {
                    commands.Add(new Command(Localization.EmptyBin, "", "", null, "", "onclick=objectCommands.objectCommands('emptyBin');", icon: new CommandIcon("delete_dismiss_20_regular")));
                }

                // Insider preview adds notes and New ticket entries here, and later moves
                // document, license and relation actions into the leading part.
                if (PersonPrincipal.Current.InsiderPreview && !helper.IsTemplate)
                {
                    //Notes section
                    if (PersonPrincipal.CurrentPerson.IsAMAdmin() || PersonPrincipal.CurrentPerson.IsAssetManager())
                    {
                        commands.Add(new Command(Localization.NewNote, "", "", null, "", $"onclick=objectCommands.objectCommands('newNote',{commandsForDetailLow});", icon: new CommandIcon("note_20_regular")));
                    }
                    //New Ticket menu
                    ISectionService sectionService = new SectionService();
                    // Sections are looked up for the object's class and the person's locale. Any
                    // result turns New ticket into a section picker rendered by a partial view.
                    var sectionList = sectionService.GetSectionsForObjectClass(helper.ClassIds.FirstOrDefault(), PersonPrincipal.CurrentPersonId, PersonPrincipal.CurrentPerson.LocaleId()).ToList();
                    if (sectionList.Any())
                    {
                        var model = new NewTicketObjectsViewModel()
                        {
                            ObjectId = helper.ObjectIds.First(),
                            SectionList = sectionList
                        };
                        // Routes to Ticket/New with the object id. The final flag is true for
                        // anyone who is not only a requester.
                        commands.Add(new CommandWithCustomOption(Localization.NewTicket, new CommandIcon("slide_multiple_20_regular"), "New", "Ticket", new { objects = model.ObjectId }, "~/Views/AM/Object/_NewTicketCommandSectionList.cshtml", model, !PersonPrincipal.CurrentPerson.IsOnlyRequester()));
                    }
                    else if (PersonRights.IsAnySectionSolverTeamMember(PersonPrincipal.CurrentPersonId) || PersonRights.IsAnySectionRoleMember(PersonPrincipal.CurrentPersonId, PersonRights.SectionRoles.CabManagers))
                    {
                        // The fallback New ticket, used when no section matches, is limited to
                        // section solver team members and CAB managers.
                        commands.Add(new Command(Localization.NewTicket, "", "", null, "", $"onclick=objectCommands.objectCommands('newTicket',{commandsForDetailLow});", icon: new CommandIcon("slide_multiple_20_regular")));
                    }
                }

                // The MOVE right is checked on this one object, and special classes can never be
                // moved.
                bool canMove = Mimerex.API.AM.ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, firstObjectId, ObjectRight.Right.MOVE) && !haveSpecialObject;
                if (canMove)
                {
                    if (helper.IsTemplate)
                    {
                        commands.Add(new Command(Localization.Move, "", "", null, "", $"onclick=objectCommands.objectCommands('moveTemplate',{commandsForDetailLow});", icon: new CommandIcon("arrow_move_20_regular")));
                    }
                    else
                    {
                        commands.Add(new Command(Localization.Move, "", "", null, "", $"onclick=objectCommands.objectCommands('move',{commandsForDetailLow});", icon: new CommandIcon("arrow_move_20_regular")));
                        if (ActivationHelper.IsConfigurationManagementActivated)
                        {
                            commands.Add(new Command(Localization.Replace, "", "", null, "", $"onclick=objectCommands.objectCommands('replace',{commandsForDetailLow});", icon: new CommandIcon("arrow_swap_20_regular")));
                        }
                    }
                }

                if (PersonPrincipal.Current.InsiderPreview && !helper.IsTemplate && !binType)
                {
                    //Documents Section
                    bool haveRightToAddDocument = Mimerex.API.AM.ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, firstObjectId, ObjectRight.Right.READ) && !haveSpecialObject;
                    if (haveRightToAddDocument)
                    {
                        var addDocumentSubMenu = new List<Command>();
                        addDocumentSubMenu.Add(new Command(Localization.AddExisting, "", "", null, "", $"onclick=objectCommands.objectCommands('addDocument',{commandsForDetailLow});", icon: new CommandIcon("document_20_regular")));
                        // Generate new reuses the print action and is withheld for personal
                        // monitors, matching the Print rule.
                        if (!objectService.IsPersonalMonitor(firstObjectId))
                        {
                            addDocumentSubMenu.Add(new Command(Localization.GenerateNew, "", "", null, "", $"onclick=objectCommands.objectCommands('print',{commandsForDetailLow});", icon: new CommandIcon("print_20_regular")));
                        }
                        commands.Add(new RollableCommand(Localization.AddDocument, new CommandIcon("document_add_20_regular"), addDocumentSubMenu));
                    }

                    if (Activation.IsModuleActivated(ModuleInfo.ModuleId.SoftwareLicensing))
                    {
                        if (PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true) || Mimerex.API.AM.License.CanUserManageAny(PersonPrincipal.CurrentPersonId))
                        {
                            commands.Add(new Command(Localization.AssignLicense, "", "", null, "", $"onclick=objectCommands.objectCommands('assignLicense',{commandsForDetailLow});", icon: new CommandIcon("checkmark_20_regular")));
                        }
                    }

                    if (Activation.IsModuleActivated(ModuleInfo.ModuleId.ConfigurationManagement))
                    {
                        if (PersonPrincipal.CurrentPerson.IsAMAdmin() || PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetRelationsManagers, true))
                        {
                            commands.Add(new Command(Localization.AddRelatedObject, "", "", null, "", $"onclick=objectCommands.objectCommands('addObjectRelation',{commandsForDetailLow});", icon: new CommandIcon("phone_laptop_20_regular")));
                        }
                    }

                    // In insider preview every command added so far leads; that includes Empty
                    // bin, notes, New ticket, Move, Replace, documents, license and relation
                    // entries.
                    numberOfFirstCommands = commands.Count;
                }

                if (helper.IsTemplate) //for template
                {
                    // Template Edit on the single path has no role check.
                    commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick=objectCommands.objectCommands('editTemplate');", icon: new CommandIcon("edit_20_regular")));
                }

                if (!helper.IsTemplate && !binType)
                {
                    // Outside insider preview, Print is a standalone command; inside it, the same
                    // action sits in the Add document submenu.
                    if (!PersonPrincipal.Current.InsiderPreview && !objectService.IsPersonalMonitor(firstObjectId))
                    {
                        commands.Add(new Command(Localization.Print, "", "", null, "", $"onclick=objectCommands.objectCommands('print',{commandsForDetailLow});", icon: new CommandIcon("print_20_regular")));
                    }

                    //After commands will be rolled
                    if (haveComputerOrComputerSetAmongObjects && Activation.IsModuleActivated(ModuleInfo.ModuleId.OnDemandNetworkScan))
                    {
                        List<Command> scanSubMenu = new List<Command>();
                        if (PersonPrincipal.CurrentPerson.IsAMAdmin() || PersonPrincipal.CurrentPerson.HaveGlobalRole(RoleBehavior.BehaviorId.ScanEngine))
                        {
                            scanSubMenu.Add(new Command(Localization.ScanProfile, "", "", null, "", $"onclick=objectCommands.objectCommands('onDemandScan',{commandsForDetailLow});", icon: new CommandIcon("desktop_arrow_down_20_regular")));
                            // Load scan also needs the discovery agent and the LOCKS right on the
                            // object.
                            if (ActivationHelper.IsDiscoveryAgentActivated && Mimerex.API.AM.ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, firstObjectId, ObjectRight.Right.LOCKS))
                                scanSubMenu.Add(new Command(Localization.LoadScan, "", "", null, "", "onclick=NewObjectCommands.commands['LoadScan']();", icon: new CommandIcon("search_info_20_regular")));
                        }
                        // The Scan submenu is added only when the person passed the role check, so
                        // it never appears empty.
                        if (scanSubMenu.Any())
                            commands.Add(new RollableCommand(Localization.Scan, new CommandIcon("apps_20_regular"), scanSubMenu));
                    }
                    else if (Activation.IsModuleActivated(ModuleInfo.ModuleId.OnDemandNetworkScan))
                    {
                        // Without computers, Load scan can still appear as a standalone command
                        // under the same module, role and LOCKS right.
                        if (PersonPrincipal.CurrentPerson.IsAMAdmin() || PersonPrincipal.CurrentPerson.HaveGlobalRole(RoleBehavior.BehaviorId.ScanEngine))
                        {
                            if (Mimerex.API.AM.ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, firstObjectId, ObjectRight.Right.LOCKS))
                                commands.Add(new Command(Localization.LoadScan, "", "", null, "", "onclick=NewObjectCommands.commands['LoadScan']();", icon: new CommandIcon("search_info_20_regular")));
                        }
                    }

                    List<Command> softWareCommands = new List<Command>();
                    // The software licenses link opens in a new window and needs the licensing
                    // module, read access to any license, and either a component object or a
                    // computer.
                    if (Activation.IsModuleActivated(ModuleInfo.ModuleId.SoftwareLicensing) && PersonPrincipal.CurrentPerson.UserCanReadAnyLicenses() && (componentType || haveComputerOrComputerSetAmongObjects))
                    {
                        softWareCommands.Add(new Command(Localization.SoftwareLicenses, "Index", "SoftwareLicenses", new { objectId = firstObjectId }, icon: new CommandIcon("certificate_20_regular"), openInNewWindow: true, openInPopup: false, showLikeButton: false, openInDrawer: false));
                    }
                    
                    if (Activation.IsModuleActivated(ModuleInfo.ModuleId.SoftwareLicensing)
                    && SWProfileController.SoftwareProfileExists() && haveComputerOrComputerSetAmongObjects && Mimerex.API.AM.ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, firstObjectId, ObjectRight.Right.READ))
                    {
                        softWareCommands.Add(new Command(Localization.SoftwareProfile, "", "", null, "", $"onclick=objectCommands.objectCommands('softwareProfile',{commandsForDetailLow});", icon: new CommandIcon("preview_link_20_regular")));
                    }

                    if (softWareCommands.Any())
                    {
                        commands.Add(new RollableCommand(Localization.Software, new CommandIcon("apps_20_regular"), softWareCommands));
                    }

                    // The relation map is a standalone command outside insider preview only, and
                    // is hidden for discarded or hidden objects.
                    if (!PersonPrincipal.Current.InsiderPreview && ActivationHelper.IsConfigurationManagementActivated
                        && (PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators | tPerson.GlobalRoles.AssetRelationsManagers | tPerson.GlobalRoles.AssetRelationsReaders, true))
                        && !objectService.IsDiscardedOrHidden(firstObjectId))
                    {
                        commands.Add(new Command(Localization.RelationMap, "Index", "LinkDiagram", new {id = firstObjectId}, icon: new CommandIcon("flowchart_20_regular"), openInNewWindow: false, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: false));
                    }

                    if (!haveSpecialObject && !componentSetType)
                    {
                        // Asset admins may always change the type. Asset managers need a computer
                        // object and READ on it.
                        if (PersonPrincipal.CurrentPerson.IsAMAdmin() ||
                            (PersonPrincipal.CurrentPerson.IsAssetManager() && haveComputerOrComputerSetAmongObjects && Mimerex.API.AM.ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, firstObjectId, ObjectRight.Right.READ)))
                        {
                            commands.Add(new Command(Localization.ChangeObjectType, "", "", null, "", $"onclick=objectCommands.objectCommands('changeType',{commandsForDetailLow});", icon: new CommandIcon("edit_20_regular")));
                        }
                    }

                    if (PersonPrincipal.Current.InsiderPreview)
                    {
                        if (objectService.HasRightToAddToAssetCheck(firstObjectId))
                        {
                            commands.Add(new Command(Localization.AddToAssetCheck, "", "", null, "", $"onclick=objectCommands.objectCommands('addToAssetCheck',{commandsForDetailLow});", icon: new CommandIcon("checkmark_circle_20_regular")));
                        }
                        if (objectService.ShowConfirmAssetCheck(firstObjectId))
                        {
                            commands.Add(new Command(Localization.ConfirmAssetCheck, "", "", null, "", $"onclick=objectCommands.objectCommands('confirmAssetCheck',{commandsForDetailLow});", icon: new CommandIcon("checkmark_circle_20_regular")));
                        }
                    }
                }
                else if (haveComputerOrComputerSetAmongObjects)
                {
                    // Templates and bins with computers get only the template scan profile.
                    if (PersonPrincipal.CurrentPerson.IsAMAdmin() || PersonPrincipal.CurrentPerson.HaveGlobalRole(RoleBehavior.BehaviorId.ScanEngine))
                    {
                        commands.Add(new Command(Localization.ScanProfile, "", "", null, "", $"onclick=objectCommands.objectCommands('scanProfileTemplate',{commandsForDetailLow});", icon: new CommandIcon("desktop_arrow_down_20_regular")));
                    }
                }

                // Delete needs the object's DELETE right and a non-special class. Templates always
                // get the template delete. Other objects placed under the special bin object can
                // be deleted only by asset admins.
                if (Mimerex.API.AM.ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, firstObjectId, ObjectRight.Right.DELETE) && !haveSpecialObject)
                {
                    bool haveObjectParentSpecialReception = objectService.IsChildOfParent(firstObjectId, Mimerex.API.AM.Object.GetSpecialObject(ObjectClass.Code.bin).intNodeId);
                    if (helper.IsTemplate)
                    {
                        commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=objectCommands.objectCommands('deleteTemplate');", icon: new CommandIcon("delete_20_regular")));
                    }
                    else if (!haveObjectParentSpecialReception || PersonPrincipal.CurrentPerson.IsAMAdmin())
                    {
                        commands.Add(new Command(Localization.Delete2, "", "", null, "", $"onclick=objectCommands.objectCommands('remove',{commandsForDetailLow});", icon: new CommandIcon("delete_20_regular")));
                    }
                }

                if (!PersonPrincipal.Current.InsiderPreview)
                {
                    // Outside insider preview, | binds before ?:, so either Empty bin or Move
                    // gives two leading commands and neither gives one. Example: a movable object
                    // with Replace gets Move and Replace before the separator and Print after it.
                    numberOfFirstCommands = canEmptyBin | canMove ? 2 : 1;
                }
            }

            var finalcommands = new List<Command>();
            var customCommands = new List<EntityCommandShowResult>();
            
            // Custom commands are fetched only when apps are enabled and the selection is not
            // multiple; they are keyed by the first object id.
            if (Mimerex.Apps.Apps.AreAppsEnabled && !helper.MultipleSelection)
            {
                customCommands.AddRange(CustomApps.GetEntityCustomCommands(new GetCustomEntityCommandRequest() { EntityId = firstObjectId, PersonId = PersonPrincipal.CurrentPersonId, Entity = Entity.Object }));
            }
            
            // Final order: custom position 1, the leading built-ins, custom position 2, the
            // separator, custom position 3, the remaining built-ins, custom position 4. If
            // numberOfFirstCommands exceeds the list, Take returns all of it and Skip none.
            // Example: five built-ins with the value 2 and no custom commands give two commands,
            // the separator, then three.
            finalcommands.AddRange(GetCustomCommands(customCommands, 1, firstObjectId));
            finalcommands.AddRange(commands.Take(numberOfFirstCommands).ToList());
            finalcommands.AddRange(GetCustomCommands(customCommands, 2, firstObjectId));
            finalcommands.Add(new Command("SEPARATOR", "FILLER", "FILLER", new { }, icon: null, openInNewWindow: false, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: false));
            finalcommands.AddRange(GetCustomCommands(customCommands, 3, firstObjectId));
            finalcommands.AddRange(commands.Skip(numberOfFirstCommands));
            finalcommands.AddRange(GetCustomCommands(customCommands, 4, firstObjectId));
            return finalcommands;
        }

        /// <summary>
        /// Returns the custom commands for one position, in input order. Each becomes a route to
        /// CustomCommands/CustomCommand carrying its entity, its URL-encoded id and the entity id.
        /// An empty input returns early with an empty list.
        /// </summary>
        private static List<Command> GetCustomCommands(IEnumerable<EntityCommandShowResult> customCommands, int position, int entityId)
        {
            var commands = new List<Command>();
            if (!customCommands.Any())
                return commands;
            
            foreach (var customcommand in customCommands)
            {
                var command = new Command(customcommand.Name, "CustomCommand", "CustomCommands",
                    new
                    {
                        entity = customcommand.Entity,
                        commandId = HttpUtility.UrlEncode(customcommand.Id),
                        entityId = entityId
                    }, icon: null, openInNewWindow: false, openInPopup: false, showLikeButton: false, openInDrawer: false, openInModalForm: false);
                // Commands are built for every entry but kept only when their Position matches.
                // Only kept commands get an icon: the supplied one, or the flash icon when it is
                // null or empty.
                if (customcommand.Position == position)
                {
                    command.Icon = new CommandIcon(string.IsNullOrEmpty(customcommand.Icon) ? "flash_20_regular" : customcommand.Icon);
                    commands.Add(command);
                }
            }

            return commands;
        }
    }
}
