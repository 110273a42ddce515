/*
 * Builds the command groups for the toolbars and context menus of several screens: ticket acts,
 * print report templates, the form editor, software license rights, workflow views, ticket
 * objects, object relations and the link diagram, and applications and scripts. Each public method
 * creates a new CommandGroup, or a chooser or custom-option variant, and fills it with commands. A
 * command either runs a client-side JavaScript call held in an onclick string, or points at an
 * action and controller pair. Which commands appear depends on the current person's roles from
 * PersonPrincipal, on activation and module checks, and on the untyped parameters that callers
 * pass in. Two methods return null when nothing should be shown. Other methods may return an empty
 * group.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.ViewModels;
using System.Collections.Generic;
using System.Linq;


namespace Mimerex.WebApp.Service.Common.Commands
{
    public partial class CommandGroupService: Interfaces.ICommandGroupService
    {

        /// <summary>
        /// Builds the status chooser for a new act. The actHelper argument must be an ActNewHelper,
        /// because the `as` cast gives null for any other type and `act` is dereferenced at once.
        /// Returns null when the person lacks all of the checked ticket roles, when an approval is
        /// in progress, or when the helper offers no states.
        /// </summary>
        public CommandGroup MoveToStateChooserGroup(object actHelper)
        {
            var act = actHelper as ActNewHelper;
            var approvalInProgress = tHdTicket.ApprovalInProgress(act.TicketId);
            // The third argument is true only when the act kind selected on the form is Solution.
            // The helper's AvailableStates, LastStateId and ShowSeparator then drive the loop
            // below.
            var helper = new MoveToNextStateHelper(act.TicketId, approvalInProgress, act.SelectedActKindId == (int)tActKind.ActKind.Solution);

            var commands = new CommandChooserGroup("move-to-state-chooser-command", Localization.ChangeStatus, string.Empty, new CommandIcon("arrow_circle_right_20_regular"));
            var anySelected = false;

            // The first call checks a combined flag mask of operator, manager and solver roles.
            // The second call checks solver-group membership on its own. Passing either check is
            // enough.
            var havePermission = PersonPrincipal.CurrentPerson.HaveTicketRole(act.TicketId, null, tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver) ||
                                 PersonPrincipal.CurrentPerson.HaveTicketRole(act.TicketId, null, tPerson.TicketRoles.TicketSolverGroupMember);

            if (havePermission && !approvalInProgress && helper.AvailableStates.Any())
            {

                foreach (var state in helper.AvailableStates)
                {
                    // A separator goes after the final state in the list. When the helper asks for
                    // it, a separator also goes after the state whose id equals LastStateId.
                    // Example: with states 3, 5 and 7, LastStateId 5 and ShowSeparator true,
                    // separators follow 5 and 7.
                    var showSeparator = (helper.AvailableStates.Last().id == state.id ||
                                         (state.id == helper.LastStateId && helper.ShowSeparator));

                    var selectedState = (act.SelectedStateId == state.id);
                    // The OR-assignment keeps anySelected true once any state matches. The closing
                    // "don't change" option is therefore preselected only when no state matched.
                    anySelected |= selectedState;

                    // Only states with the AnalysisAndTreatment behavior pass true as the second
                    // JavaScript argument, so the client knows extra input is needed.
                    var informationInputRequired = state.TicketStateBehaviorId == (int)TicketStateBehavior.BehaviorId.AnalysisAndTreatment;
                    // When this state is the selected one, its localized name becomes the
                    // chooser's caption. Otherwise the caption keeps whatever it already held.
                    commands.VariableText = selectedState ? state.LocalizedState : commands.VariableText;
                    // The script string embeds the state id and the lowercased boolean. For
                    // example, id 7 and true give "$('.act-action').newact('changeState',7,
                    // true)". Lowercasing turns .NET's "True" into a valid JavaScript literal.
                    commands.Commands.Add(new CommandOption(
                        state.LocalizedState, 
                        new CommandIcon("arrow_circle_right_20_regular"),
                        string.Format("$('.act-action').newact('changeState',{0}, {1})", state.id, informationInputRequired.ToString().ToLower()), 
                        selectedState, 
                        false,
                        null,
                        showSeparator));
                }

                // Adds a closing option that sends state id 0 and false. It is selected only when
                // none of the listed states matched SelectedStateId.
                commands.Commands.Add(new CommandOption(Localization.DontChangeState, null, "$('.act-action').newact('changeState',0, false)", !anySelected, false, string.Empty, false));
                return commands;
            }


            return null;
        }

        public CommandGroup UploadPrintReportTemplateGroup()
        {
            var group = new CommandGroup();
            // The command triggers a click on the page element #uploadPrintReportTemplates, so the
            // upload itself is handled by that element.
            group.Commands.Add(new Command(Localization.UploadTemplate, "",  "",  null,  "", "onclick=$('#uploadPrintReportTemplates').click();", new CommandIcon("add_circle_20_regular"), true, true));
            return group;

        }

        /// <summary>
        /// Edit is offered only when the converted template id is greater than zero. It points at
        /// the Edit action of PrintReportTemplate with that id as a route value. Delete is always
        /// added and calls a client function that takes no id.
        /// </summary>
        public CommandGroup EditDeletePrintReportTemplateGroup(object param1)
        {
            var group = new CommandGroup(true);
            var templateId = Command.GetIntFromObject(param1);
            var commandList = new List<Command>();

            if (templateId > 0)
            {
                commandList.Add(new Command(Localization.Edit, "Edit", "PrintReportTemplate", new { id = templateId }, icon: new CommandIcon("edit_20_regular"), true, true));
            }
            commandList.Add(new Command(Localization.Delete2, "",  "",  null, "", "onclick=deletePrintReportTemplates();", new CommandIcon("delete_20_regular")));

            // Assigning a new list replaces the group's command collection rather than appending
            // to it.
            group.Commands = commandList.ToList();

            return group;
        }

        public CommandGroup SaveAndExitGroup()
        {
            var group = new CommandGroup();
            group.Commands.Add(new Command(Localization.SaveAndExit,"","",default, default, "onclick=$('#form-editor').formEditor(null,'saveAndExit');", new CommandIcon("checkmark_20_regular")));
            return group;
        }

        /// <summary>
        /// Neither parameter is read here. The group always holds a single Upload command.
        /// </summary>
        public CommandGroup ImportSectionsGroup(object param1, object param2)
        {
            var group = new CommandGroup();
            group.Commands.Add(new Command(Localization.Upload, "", "", null, "", "onclick=importSections();", new CommandIcon("arrow_upload_20_regular")));
            return group;
        }

        public CommandGroup AddSoftwareLicenseRightGroup()
        {
            var group = new CommandGroup();
            group.Commands.Add(new Command(Localization.Add, "","",null, "", "onclick = addSoftwareLicenseRight();", new CommandIcon("add_circle_20_regular"), true, true));
            return group;
        }

        /// <summary>
        /// Same pattern as the print report templates. Edit needs an id above zero, but here it
        /// calls a client function without passing the id. Remove is always present.
        /// </summary>
        public CommandGroup EditDeleteSoftwareLicenseRightGroup(object param1)
        {
            var group = new CommandGroup(true);
            var softwareLicenseRightId = Command.GetIntFromObject(param1);
            var commandList = new List<Command>();
            if (softwareLicenseRightId > 0)
            {
                commandList.Add(new Command(Localization.Edit, "",  "",  null, "", "onclick = editSoftwareLicenseRight();", new CommandIcon("edit_20_regular"), true, true));
            }

            commandList.Add(new Command(Localization.Remove2, "",  "",  null, "", "onclick=removeSoftwareLicenseRights();", new CommandIcon("delete_20_regular")));
            group.Commands = commandList.ToList();

            return group;
        }

        /// <summary>
        /// The parameter is not read. The group holds one command that loads the diagram on the
        /// client.
        /// </summary>
        public CommandGroup ShowWorkflowDiagramGroup(object param1)
        {

            var group = new CommandGroup(true);
            group.Commands.Add(new Command(Localization.ShowDiagram, "", "",  null,  "", "onclick=loadWorkflowDiagram();", new CommandIcon("flowchart_20_regular")));
            return group;
        }

        /// <summary>
        /// The parameter is not read. The group holds one command that loads the workflow list on
        /// the client.
        /// </summary>
        public CommandGroup ShowWorkflowListGroup(object param1)
        {
            var group = new CommandGroup(true);
            group.Commands.Add(new Command(Localization.ShowList, "", "", null,  "", "onclick=loadWorkflowList();", new CommandIcon("apps_list_20_regular")));
            return group;
        }

        /// <summary>
        /// The result is null whenever param2 does not convert to true, so only callers with remove
        /// rights get a group. The first check returns early without the node lookup when there is
        /// also no ticket id.
        /// </summary>
        public CommandGroup ManageTicketObjects(object param1, object param2)
        {
            var canRemove = Command.GetBoolFromObject(param2);
            if (param1 == null && !canRemove)
            {
                return null;
            }
            var group = new CommandGroup(true);
            int ticketId = Command.GetIntFromObject(param1);
            // The nodes linked to the ticket decide which remove command is offered below.
            var ticketNodes = TicketNode.GetNodes(ticketId);

            // A non-null ticket without remove rights ends here, after the node lookup, with no
            // group.
            if (!canRemove)
            {
                return null;
            }

            // When the ticket already has linked nodes, the command removes those links. Otherwise
            // it falls back to the ticket user's own node.
            if (ticketNodes.Count() > 0)
            {
                group.Commands.Add(new Command(Localization.RemoveLink, "", "", null, "", "onclick=removeObjects();return(false);", new CommandIcon("delete_20_regular")));
            }
            else
            {
                var ticket = tHdTicket.Get(ticketId);
                // A user node id of 0 means the ticket's user person has no node. In that case the
                // group is returned empty.
                var userNodeId = Mimerex.WebApp.Infrastructure.Person.GetUserNodeId(ticket.liHdTicketUserPersonId);

                if (userNodeId != 0)
                {
                    group.Commands.Add(new Command(Localization.RemoveObject, "", "", null, "", "onclick=removeObjects();return(false);", new CommandIcon("delete_20_regular")));
                }
            }

            return group;
        }


        /// <summary>
        /// isEditorShown must render as "True" or "False" in any casing. bool.Parse throws on any
        /// other text, and a null argument fails on ToString.
        /// </summary>
        public CommandGroup FormKindChooserGroup(object isEditorShown)
        {
            var isEditor = bool.Parse(isEditorShown.ToString());
            var commands = new CommandChooserGroup("act-kind-chooser-command", string.Empty, string.Empty, new CommandIcon("slide_text_20_regular"));

            commands.Commands.Add(new CommandOption(Localization.FormEditor, new CommandIcon("slide_text_20_regular"), "$('#form-editor').formEditor(true,'changeType');", isEditor));
            commands.Commands.Add(new CommandOption(Localization.CustomFormURL, new CommandIcon("slide_text_20_regular"), "$('#form-editor').formEditor(false,'changeType');", !isEditor));
            // Exactly one of the two options is marked selected, depending on isEditor. This check
            // therefore always succeeds, and the chooser's caption becomes that option's text.
            if (commands.Commands.Any(x => ((CommandOption)x).Selected))
            {
                commands.VariableText = commands.Commands.FirstOrDefault(x => ((CommandOption)x).Selected).Text;
            }

            return commands;
        }


        /// <summary>
        /// The default-template command needs the editor to be shown and a single service to be
        /// selected. The JavaScript command also needs a nonzero type id and one of two
        /// activations. The Process link depends only on a nonzero type id. Example: editor hidden
        /// and id 4 give only Process.
        /// </summary>
        public CommandGroup NewFormEditorOthersGroup(object typeId, object isEditorShown, object multipleServicesSelected)
        {
            var group = new CommandGroup(true);
            var id = Command.GetIntFromObject(typeId);

            if (Command.GetBoolFromObject(isEditorShown) && !Command.GetBoolFromObject(multipleServicesSelected))
            {
                var commandDefaultTemplate = new Command(
                    Localization.DefaultTemplate, "", "",
                    null, "",
                    "onclick=$('#form-editor').formEditor(null,'setTicketTemplateShowModal');",
                    new CommandIcon("slide_hide_20_regular"));
                // The tooltip text differs from the button label, so the label stays short while
                // the tooltip explains the action.
                commandDefaultTemplate.Tooltip = Localization.SetDefaultValues;
                
                group.Commands.Add(commandDefaultTemplate);

                if (id != 0)
                {
                    if (ActivationHelper.IsSdCustomAppsActivated || ActivationHelper.IsSDAdvancedWorkflowActivated)
                    {
                        group.Commands.Add(new Command(Localization.Javascript, "", "", null, "", "onclick=$('#form-editor').formEditor(null,'openJavascriptPopup');", new CommandIcon("javascript_20_regular")));
                    }
                }
            }

            if (id != 0)
            {
                // Points at Process/Index with the type id as a route value and sets
                // putUrlIntoJSFunction. The onclick is an openPopup call containing the
                // '#placeholder#' token.
                group.Commands.Add(new Command(Localization.Process, "Index",  "Process",  new { id = Command.GetIntFromObject(id) }, null, "openPopup(event, '#placeholder#',false);", new CommandIcon("flowchart_20_regular"), putUrlIntoJSFunction: true));
            }

            group.VisibleCommandsCount = 0;

            return group;
        }


        /// <summary>
        /// propSelected must be a boxed bool. The direct cast throws for any other type or null.
        /// param1 is not read. Both branches use the same label and icon, and only the client
        /// function differs: editPropertyValue when a property is selected, and editProperty
        /// otherwise.
        /// </summary>
        public CommandGroup EditPropertyValueGroup(object param1, object propSelected)
        {
            var group = new CommandGroup(true);
            if ((bool)propSelected)
            {
                group.Commands.Add(new Command(Localization.EditPropertyValue, "", "", null,  "", "onclick=tabDetailHelper.editPropertyValue()", new CommandIcon("table_cell_edit_20_regular")));
            }
            else
            {
                group.Commands.Add(new Command(Localization.EditPropertyValue, "", "", null,  "", "onclick=tabDetailHelper.editProperty()", new CommandIcon("table_cell_edit_20_regular")));
            }
            return group;
        }

        public CommandGroup AddObjectTicketRelationGroup()
        {
            var group = new CommandGroup();
            group.Commands.Add(new Command(Localization.AddTicketRelation, "", "", null,  "", "onclick=tabDetailHelper.addTicketRelation();", new CommandIcon("link_20_regular")));
            return group;
        }
        public CommandGroup RemoveObjectTicketRelationGroup()
        {
            var group = new CommandGroup(true);
            group.Commands.Add(new Command(Localization.RemoveTicketRelation, "", "",null, "", "onclick=tabDetailHelper.removeTicketRelation();", new CommandIcon("delete_20_regular")));
            return group;
        }

        public CommandGroup RelatedTemplatesToObjectGroup()
        {
            var group = new CommandGroup();
            group.Commands.Add(new Command(Localization.RelatedTemplates, "", "",null, "", "onclick=tabDetailHelper.relatedTemplates();", new CommandIcon("slide_hide_20_regular")));
            return group;
        }

        /// <summary>
        /// optionModel must be a NewTicketObjectsViewModel, because its ObjectId is read directly.
        /// The id is sent as the "objects" route value to Ticket/New. The model is also handed to
        /// the partial view that renders the section list. The final flag is false only for people
        /// who are nothing but requesters.
        /// </summary>
        public CommandGroup NewTicketObjectRelationSectionListGroup(object optionModel)
        {
            var model = optionModel as NewTicketObjectsViewModel;

            var group = new CommandWithCustomOption(Localization.NewTicket, new CommandIcon("add_circle_20_regular"), "New", "Ticket", new { objects = model.ObjectId }, "~/Views/AM/Object/_NewTicketCommandSectionList.cshtml", optionModel, !PersonPrincipal.CurrentPerson.IsOnlyRequester());
            return group;
        }

        public CommandGroup NewTicketObjectRelationGroup()
        {
            var group = new CommandGroup();

            // People who are neither on a section solver team nor hold the requester section role
            // get an empty group, not null.
            if (PersonRights.IsAnySectionSolverTeamMember(PersonPrincipal.CurrentPersonId) || PersonRights.IsAnySectionRoleMember(PersonPrincipal.CurrentPersonId, PersonRights.SectionRoles.SDRequester))
            {
                group.Commands.Add(new Command(Localization.NewTicket, "", "",null,  "", "onclick=objectCommands.objectCommands('newTicket',true);", new CommandIcon("add_circle_20_regular")));
            }
            
            return group;
        }

        public CommandGroup OpenObjectDiaryAttachmentsGroup()
        {
            var group = new CommandGroup();
            group.Commands.Add(new Command(Localization.OpenAttachment, "", "", null,  "", "onclick=tabDetailHelper.openAttachment();", new CommandIcon("attach_20_regular")));
            return group;
        }

        public CommandGroup SaveAsImageGroup()
        {
            var group = new CommandGroup();
            group.Commands.Add(new Command(Localization.SaveAsImage, "", "", null,  "", "onclick=$('#cy').linkDiagram('saveAsImage');", new CommandIcon("save_20_regular")));
            return group;
        }
        /// <summary>
        /// Only asset-management admins and asset relations managers get commands, and all other
        /// people get an empty group. Only an isTable value that parses as false picks the diagram
        /// commands on #cy. True or unparsable text picks the table versions. ShowInContextMenu is
        /// set only when commands were added.
        /// </summary>
        public CommandGroup LinkDiagramObjectSelectedGroup(object isTable)
        {
            var group = new CommandGroup();

            if (PersonPrincipal.CurrentPerson.IsAMAdmin() || PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetRelationsManagers))
            {
                if (bool.TryParse(isTable.ToString(), out bool value) && !value)
                {
                    group.Commands.Add(new Command(Localization.AddRelation, "", "", null,  "", "onclick=$('#cy').linkDiagram('createRelation');", new CommandIcon("add_circle_20_regular")));
                    group.Commands.Add(new Command(Localization.CopyRelations, "", "", null, "", "onclick=$('#cy').linkDiagram('copyRelations');", new CommandIcon("copy_20_regular")));
                    group.Commands.Add(new Command(Localization.MoveRelations, "", "", null, "", "onclick=$('#cy').linkDiagram('moveRelations');", new CommandIcon("arrow_move_20_regular")));

                }
                else
                {
                    group.Commands.Add(new Command(Localization.AddRelation, "", "", null, "", "onclick=objectCommands.objectCommands('addObjectRelation',true);", new CommandIcon("add_circle_20_regular")));
                    group.Commands.Add(new Command(Localization.CopyRelations, "", "", null, "", "onclick=tabDetailHelper.copyRelations();", new CommandIcon("copy_20_regular")));
                    group.Commands.Add(new Command(Localization.MoveRelations, "", "", null, "", "onclick=tabDetailHelper.moveRelations();", new CommandIcon("arrow_move_20_regular")));
                }
                group.ShowInContextMenu = true;
            }
          
            return group;
        }

        /// <summary>
        /// edgeId must render as an integer, or the group stays empty. The parsed id itself is not
        /// used further. The role and isTable rules match LinkDiagramObjectSelectedGroup, and here
        /// they choose between edit and remove commands for the diagram or the table.
        /// </summary>
        public CommandGroup LinkDiagramEdgeSelectedGroup(object edgeId, object isTable)
        {
            var group = new CommandGroup();
            bool isSuccess;
            int id;
            isSuccess = int.TryParse(edgeId.ToString(), out id);

            if (isSuccess)
            {
                if (PersonPrincipal.CurrentPerson.IsAMAdmin() || PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetRelationsManagers))
                {
                    if (bool.TryParse(isTable.ToString(), out bool value) && !value)
                    {
                        group.Commands.Add(new Command(Localization.EditRelation, "", "", null,  "", "onclick=$('#cy').linkDiagram('editRelation');", new CommandIcon("edit_20_regular")));
                        group.Commands.Add(new Command(Localization.RemoveRelation, "", "", null,  "", "onclick=$('#cy').linkDiagram('removeRelation');", new CommandIcon("delete_20_regular")));
                    }
                    else
                    {
                        group.Commands.Add(new Command(Localization.EditRelation, "", "",null, "", "onclick=tabDetailHelper.editRelation();", new CommandIcon("edit_20_regular")));
                        group.Commands.Add(new Command(Localization.RemoveRelation, "", "", null, "", "onclick=tabDetailHelper.removeRelation();", new CommandIcon("delete_20_regular")));
                    }
                    group.ShowInContextMenu = true;
                }
            }

            return group;
        }

        public CommandGroup NewApplicationGroup()
        {
            var group = new CommandGroup();
            group.Commands.Add(new Command(Localization.NewApplication, "", "", null, "", "onclick=gridHelper.newApplication()", new CommandIcon("add_circle_20_regular")));
            return group;
        }

        /// <summary>
        /// A missing or wrong-typed helper is replaced by a new ApplicationsHelper, so the flags
        /// below are always readable. Certified applications get no Edit sub-menu. Delete is always
        /// offered.
        /// </summary>
        public CommandGroup ApplicationSelectedGroup(object helperParam)
        {
            var helper = (helperParam as ApplicationsHelper) ?? new ApplicationsHelper();
            var group = new CommandGroup(true);

            if (!helper.IsCertified)
            {
                var rolCommandList = new List<Command>();
                rolCommandList.Add(new Command(Localization.Properties, "",  "",  null, "", "onclick=gridHelper.editApplication()"));
                rolCommandList.Add(new Command(Localization.Scripts, "",  "",  null, "", "onclick=onclick=gridHelper.editScriptsApplication()"));
                // Properties and Scripts are grouped under one Edit entry as a rollable command
                // instead of two separate buttons.
                group.Commands.Add(new RollableCommand(Localization.Edit, new CommandIcon("edit_20_regular"), rolCommandList));
            }
                
            group.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=gridHelper.deleteApplication()", new CommandIcon("delete_20_regular")));
          
            // Disable is offered for enabled applications. A disabled application can be
            // re-enabled only when one of the two modules is activated or the application is
            // certified. Example: a disabled, uncertified application without those modules shows
            // only Edit and Delete.
            if (helper.IsEnabled)
            {
                group.Commands.Add(new Command(Localization.Disable, "", "", null, "", "onclick=gridHelper.allowApplication(false)", new CommandIcon("prohibited_20_regular")));
            }
            else if (Activation.IsModuleActivated(Global.ModuleInfo.ModuleId.CAT_USHADOWIT) ||
                    Activation.IsModuleActivated(Global.ModuleInfo.ModuleId.CAT_PREMIUMPROGRAMS) ||
                    helper.IsCertified)
            {
                group.Commands.Add(new Command(Localization.Enable, "", "", null, "", "onclick=gridHelper.allowApplication(true)", new CommandIcon("checkmark_circle_20_regular")));
            }
      
            return group;
        }

        public CommandGroup NewScriptGroup()
        {
            var group = new CommandGroup();
            group.Commands.Add(new Command(Localization.NewScript, "", "", null,  "", "onclick=gridHelper.newScript()", new CommandIcon("add_circle_20_regular")));
            return group;
        }

        /// <summary>
        /// Both commands act on the script selected in the grid, and the group is created with the
        /// constructor flag that the other selection groups also pass.
        /// </summary>
        public CommandGroup SelectedScriptGroup()
        {
            var group = new CommandGroup(true);
            group.Commands.Add(new Command(Localization.Edit, "", "", null,  "", "onclick=gridHelper.editScript()", new CommandIcon("edit_20_regular")));
            group.Commands.Add(new Command(Localization.Delete2, "", "", null,  "", "onclick=gridHelper.deleteScript()", new CommandIcon("delete_20_regular")));
            return group;
        }
    }
}
