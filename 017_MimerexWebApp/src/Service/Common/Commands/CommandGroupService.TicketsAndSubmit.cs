/*
 * Builds the command groups (lists of menu or toolbar commands) for sections, asset objects and
 * their templates, user or role rights, tree or table display, tickets, ticket relations and form
 * submission. Each method creates a new CommandGroup and fills its Commands in one of two ways.
 * Some build Command objects directly, each with a label, an icon and an inline onclick script.
 * Others copy the list that _commandService.GetCommandFor returns for a CommandsFor category.
 * Inputs arrive as object and are cast to helper types or deserialized from their ToString() text
 * with Newtonsoft.Json. ShowAsTreeOrGridGroup can switch the per-user AdminSectionShowedAsGrid
 * setting to true, and that changes what ControlHiddenSectionGroup and CopySectionGroup return on
 * later calls.
 */
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Service.Common.Commands
{
    public partial class CommandGroupService : Interfaces.ICommandGroupService
    {
        #region Sections
        /// <summary>
        /// Builds the toolbar for several selected sections. param1 is used twice: its ToString()
        /// text is parsed as JSON into a SectionsHelper, and the same text is pasted unchanged into
        /// four onclick calls, so it must also be a valid script argument.
        /// </summary>
        public Models.Commands.CommandGroup MultiSelectedSectionGroup(object param1)
        {
            Models.SectionsHelper helper = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.SectionsHelper>(param1.ToString());
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup(true);
            bool isSectionFolder = false;
            // The loop checks every id and never stops early, so one folder anywhere in the
            // selection is enough to choose the plain Edit command. An empty SelectedIds leaves
            // the flag false, which selects the rollable branch.
            foreach (var id in helper.SelectedIds)
            {
                if (Models.Database.tHdSection.IsItSectionFolder(id))
                {
                    isSectionFolder = true;
                }
            }
            if (isSectionFolder)
            {
                // When any folder is selected, Edit is a single command that opens the multi-edit
                // dialog, with no submenu.
                command.Commands.Add(new Models.Commands.Command(Resources.Localization.Edit, "", "",null, "",
                    "onclick=sectionHelper.editMultiple();",
                    new Models.Commands.CommandIcon(null, "edit_20_regular"), contextMenuOnly: false));

            }
            else
            {
                // With no folders selected, Edit becomes a rollable command with two children:
                // Properties, and the form used for new tickets.
                var commandChildren = new List<Models.Commands.Command>() {
                new Models.Commands.Command(Resources.Localization.Properties, htmlExtraProperties: "onclick=sectionHelper.editMultiple();", contextMenuOnly: false),
                new Models.Commands.Command(Resources.Localization.FormForNewTicket, htmlExtraProperties: "onclick=sectionHelper.editFieldsForNewTicketForm();", contextMenuOnly: false),
                };
                command.Commands.Add(
                new Models.Commands.RollableCommand(
                    Resources.Localization.Edit,
                    new Models.Commands.CommandIcon(null, "edit_20_regular"), commandChildren)
                    );

            }

            // Interpolation inserts the raw param1 text, so the script function receives the same
            // JSON object that was deserialized above.
            command.Commands.Add(new Models.Commands.Command(Resources.Localization.RewriteRights, "", "", null, "", $@"onclick=replaceMultipleSectionsRights({param1});", new Models.Commands.CommandIcon(null, "shield_20_regular"), contextMenuOnly: false));
            command.Commands.Add(new Models.Commands.Command(Resources.Localization.DeleteRights, "", "", null, "", $@"onclick=removeMultipleSectionsRightsForSection({param1});", new Models.Commands.CommandIcon(null, "shield_dismiss_20_regular"), contextMenuOnly: false));
            command.Commands.Add(new Models.Commands.Command(Resources.Localization.RewriteRequesters, "", "", null, "", $@"onclick=replaceSlasRightsForSection({param1});", new Models.Commands.CommandIcon(null, "person_20_regular"), contextMenuOnly: false));
            command.Commands.Add(new Models.Commands.Command(Resources.Localization.RemoveRequesters, "", "", null, "", $@"onclick=removeSlasRightsForSection({param1});", new Models.Commands.CommandIcon(null, "person_delete_20_regular"), contextMenuOnly: false));

            // Both branches add exactly one Edit entry and four rights or requesters commands
            // follow, so 1 + 4 = 5 makes every command visible.
            command.VisibleCommandsCount = 5;

            return command;
        }

        #endregion Sections

        #region AM

        /// <summary>
        /// Builds the Copy and Paste context-menu entries for the asset objects tree. detailHelper
        /// may be an ObjectDetailPropertiesHelper instance or text that deserializes into one.
        /// </summary>
        public Models.Commands.CommandGroup CopyObjectGroup(object detailHelper)
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup(true);
            // Marks the whole group as context-menu only, while each Command is created with
            // contextMenuOnly: false.
            command.ContextMenuOnly = true;
            Models.Commands.ObjectDetailPropertiesHelper helper = detailHelper as Models.Commands.ObjectDetailPropertiesHelper;
            if (helper == null)
            {
                helper = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Commands.ObjectDetailPropertiesHelper>(detailHelper.ToString());
            }

            // A multiple selection returns the empty group, so neither Copy nor Paste is offered.
            if (helper.MultipleSelection)
            {
                return command;
            }

            // FirstOrDefault gives 0 when ClassIds is empty, and the same value is used for both
            // the special-class test and the comparison with 2.
            bool objectClassIsSpecial = Mimerex.API.AM.Model.ObjectClass.IsSpecial(helper.ClassIds.FirstOrDefault());
            bool isDownload = helper.ClassIds.FirstOrDefault() == 2;
            int objectId = helper.ObjectIds.FirstOrDefault();
            // The Insert right is checked even when objectId is 0, which happens when ObjectIds is
            // empty, and this runs before the Copy condition is evaluated.
            bool activeUserHasRightOfInserting = Mimerex.API.AM.ObjectRight.CheckForUser(Infrastructure.PersonPrincipal.CurrentPersonId, objectId, API.AM.Model.ObjectRight.Right.Insert);
            // Copy needs a real object id: 0 from an empty ObjectIds fails this test, as does a
            // class that IsSpecial reports as special.
            if ((objectId > 0) && !objectClassIsSpecial)
            {
                command.Commands.Add(new Models.Commands.Command(Resources.Localization.CopySection, "", "", null, "", @"onclick=$('.treeContainer').assetObjectsTree('CopyObject');", new Models.Commands.CommandIcon(null, "copy_20_regular"), contextMenuOnly: false));
            }
            if (activeUserHasRightOfInserting)
            {
                // Paste needs three things: the Insert right, a previously copied object id, and a
                // first class id other than 2. For example, with CopiedObjectId 15 and first class
                // id 2, no Paste entry is added.
                if (helper.CopiedObjectId.HasValue && !isDownload)
                {
                    command.Commands.Add(new Models.Commands.Command(Resources.Localization.Paste, "", "", null, "", @"onclick=$('.treeContainer').assetObjectsTree('PasteObject');", new Models.Commands.CommandIcon(null, "clipboard_paste_20_regular"), contextMenuOnly: false));
                }
            }
            return command;
        }

        /// <summary>
        /// Builds the Edit command for an object template. It accepts the same two input forms as
        /// CopyObjectGroup and returns an empty group for a multiple selection or when no object id
        /// is present.
        /// </summary>
        public Models.Commands.CommandGroup EditObjectTemplateGroup(object detailHelper)
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup(true);
            Models.Commands.ObjectDetailPropertiesHelper helper = detailHelper as Models.Commands.ObjectDetailPropertiesHelper;
            if (helper == null)
            {
                helper = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Commands.ObjectDetailPropertiesHelper>(detailHelper.ToString());
            }

            if (helper.MultipleSelection)
            {
                return command;
            }
            if (helper.ObjectIds.Count > 0)
            {
                command.Commands.Add(new Models.Commands.Command(Resources.Localization.Edit, "", "", null, "", @"onclick=objectCommands.objectCommands('editTemplate');", new Models.Commands.CommandIcon(null, "edit_20_regular"), contextMenuOnly: false));
            }
            return command;
        }

        /// <summary>
        /// Builds the Export and Upload commands for templates. param1 must already be an
        /// ObjectDetailHelper instance, because this method has no JSON fallback.
        /// </summary>
        public Models.Commands.CommandGroup ImportExportObjectTemplatesGroup(object param1)
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup();

            Models.Commands.ObjectDetailHelper helper = param1 as Models.Commands.ObjectDetailHelper;
            // Returns an empty group when the helper does not describe templates.
            if (!helper.IsTemplate)
            {
                return command;
            }

            // Export needs at least one selected id or a user who is an admin. For example, a
            // non-admin with 3 ids gets Export only, and an admin with 0 ids gets both Export and
            // Upload.
            if (helper.ObjectIds.Count > 0 || Infrastructure.PersonPrincipal.CurrentPerson.IsAMAdmin())
            {
                command.Commands.Add(new Models.Commands.Command(Resources.Localization.Export, "", "", null, "", @"onclick=objectCommands.objectCommands('exportTemplates');", new Models.Commands.CommandIcon(null, "arrow_download_20_regular"), contextMenuOnly: false));
            }

            // Upload is offered only for 0 or 1 selected ids. Selecting two or more leaves just
            // Export, or nothing at all for a non-admin.
            if (helper.ObjectIds.Count < 2)
            {
                command.Commands.Add(new Models.Commands.Command(Resources.Localization.Upload, "", "", null, "", @"onclick=objectCommands.objectCommands('importTemplates');", new Models.Commands.CommandIcon(null, "arrow_upload_20_regular"), contextMenuOnly: false));
            }
            return command;
        }

        public Models.Commands.CommandGroup ImportObjectTemplates(object param1)
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup();

            command.Commands.Add(new Models.Commands.Command(Resources.Localization.Upload, "", "", null, "", @"onclick=importTemplates();", new Models.Commands.CommandIcon(null, "arrow_upload_20_regular"), contextMenuOnly: false));

            return command;
        }

        public Models.Commands.CommandGroup MoveObjects(object param1, object param2)
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup();

            // When GetIntFromObject returns null, the interpolation writes an empty string in
            // place of the id.
            Int32? objectId = Models.Commands.Command.GetIntFromObject(param1);
            Boolean isRelationTicket = Models.Commands.Command.GetBoolFromObject(param2);
            // C# formats a bool as "True" or "False", so ToLower is needed to produce the script
            // literals true and false.
            command.Commands.Add(new Models.Commands.Command(Resources.Localization.MoveObjects, "", "", null, "", $@"onclick=MoveObjectsOnObjectsTab({objectId},{isRelationTicket.ToString().ToLower()});", new Models.Commands.CommandIcon(null, "arrow_move_20_regular"), contextMenuOnly: false));

            return command;
        }

        public Models.Commands.CommandGroup AddUserOrRoleRightGroup()
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup();
            command.Commands.Add(new Models.Commands.Command(Resources.Localization.Add, "", "", null, "", @"onclick=createUserOrRoleRight();", new Models.Commands.CommandIcon(null, "add_circle_20_regular"), contextMenuOnly: false));
            return command;
        }

        public Models.Commands.CommandGroup SelectedUserOrRoleRightGroup(object param1)
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup(true);
            var objectId = Models.Commands.Command.GetIntFromObject(param1);

            // A null objectId fails this comparison, just as 0 or a negative value does, and the
            // group stays empty.
            if (objectId > 0)
            {
                command.Commands.Add(new Models.Commands.Command(Resources.Localization.Remove2, "", "", null, "", @"onclick=removeUserOrRoleRight(" + objectId.ToString() + ");", new Models.Commands.CommandIcon(null, "delete_20_regular"), contextMenuOnly: false));
            }
            return command;
        }

        public Models.Commands.CommandGroup MultiSelectedUserOrRoleRightsGroup()
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup();
            command.Commands.Add(new Models.Commands.Command(Resources.Localization.Remove2, "", "", null, "", @"onclick=removeMultipleRights();", new Models.Commands.CommandIcon(null, "delete_20_regular"), contextMenuOnly: false));
            return command;
        }
        #endregion AM

        #region Commons

        /// <summary>
        /// Builds the Tree or Table chooser for the section view and marks which option is
        /// currently in effect. param1 text that does not parse as a bool leaves isShowedAsGrid
        /// false.
        /// </summary>
        public Models.Commands.CommandGroup ShowAsTreeOrGridGroup(object param1)
        {
            Models.Commands.CommandChooserGroup command = new Models.Commands.CommandChooserGroup("display-type-chooser-command", string.Empty, string.Empty,
                new Models.Commands.CommandIcon(null, "shape_subtract_20_regular"));
            bool isShowedAsGrid = false;
            bool.TryParse(param1.ToString(), out isShowedAsGrid);
            // The setting is only ever switched to true here, never back to false. A request with
            // false keeps whatever value is stored.
            if (isShowedAsGrid && !Infrastructure.CurrentUserSettings.AdminSectionShowedAsGrid.Value)
            {
                Infrastructure.CurrentUserSettings.AdminSectionShowedAsGrid.Value = true;
            }
            // The {false} and {true} placeholders become the quoted strings 'False' and 'True', so
            // the script receives strings rather than booleans.
            command.Commands.Add(new Models.Commands.CommandOption(Resources.Localization.Tree, icon: null, function: $"onclick=showAsTreeOrGrid(null,'{false}');", selected: !Infrastructure.CurrentUserSettings.AdminSectionShowedAsGrid.Value));
            command.Commands.Add(new Models.Commands.CommandOption(Resources.Localization.Table, icon: null, function: $"onclick=showAsTreeOrGrid(null,'{true}');", selected: Infrastructure.CurrentUserSettings.AdminSectionShowedAsGrid.Value));
            // Exactly one of the two options is selected, because their Selected flags are
            // opposite values of the same setting. The selected option's text becomes the
            // chooser's visible label.
            if (command.Commands.Any(x => ((Models.Commands.CommandOption)x).Selected))
            {
                command.VariableText = command.Commands.FirstOrDefault(x => ((Models.Commands.CommandOption)x).Selected).Text;
            }
            return command;
        }
        /// <summary>
        /// Builds the toggle for removed sections, and only in tree mode; in table mode the group
        /// is empty. Both labels call the same showRemoved(), so only the label and icon show the
        /// current state. When param1 parses as true, the label is ShowRemoved; otherwise it is
        /// HideRemoved.
        /// </summary>
        public Models.Commands.CommandGroup ControlHiddenSectionGroup(object param1)
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup();
            if (!Infrastructure.CurrentUserSettings.AdminSectionShowedAsGrid.Value)
            {
                bool showHidden = false;
                bool.TryParse(param1.ToString(), out showHidden);
                if (showHidden)
                {
                    command.Commands.Add(new Models.Commands.Command(Resources.Localization.ShowRemoved, "", "", null, "", @"onclick=showRemoved();", new Models.Commands.CommandIcon(null, "delete_dismiss_20_regular"), contextMenuOnly: false));
                }
                else
                {
                    command.Commands.Add(new Models.Commands.Command(Resources.Localization.HideRemoved, "", "", null, "", @"onclick=showRemoved();", new Models.Commands.CommandIcon(null, "eye_off_20_regular"), contextMenuOnly: false));
                }
            }
            return command;
        }

        /// <summary>
        /// Builds the Copy and Paste commands for sections, and only in tree mode. param1 must be a
        /// SectionsHelper instance.
        /// </summary>
        public Models.Commands.CommandGroup CopySectionGroup(object param1)
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup();
            if (!Infrastructure.CurrentUserSettings.AdminSectionShowedAsGrid.Value)
            {
                var helper = param1 as Models.SectionsHelper;
                // Copy needs exactly one selected section that is not removed.
                if (!helper.SectionRemoved && helper.SelectedCount == 1) command.Commands.Add(new Models.Commands.Command(Resources.Localization.CopySection, "", "", null, "", @"onclick=copySection();", new Models.Commands.CommandIcon(null, "copy_20_regular"), contextMenuOnly: false));
                // Paste is allowed when no section id is selected or the selected section is not
                // removed, and it also needs helper.Paste. For example, if section 7 is selected
                // and removed, Paste is suppressed.
                if (!helper.SelectedSectionId.HasValue || !helper.SectionRemoved)
                {
                    if (helper.Paste) command.Commands.Add(new Models.Commands.Command(Resources.Localization.Paste, "", "", null, "", @"onclick=pasteSection();", new Models.Commands.CommandIcon(null, "clipboard_paste_20_regular"), contextMenuOnly: false));
                }
            }
            // ShowInContextMenu is set even when the group is empty, for example in table mode.
            command.ShowInContextMenu = true;

            return command;
        }

        public Models.Commands.CommandGroup DownloadAndUploadSectionSectionGroup(object param1)
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup();
            var helper = param1 as Models.SectionsHelper;
            // Export and Upload appear together, only when 0 or 1 sections are selected. Any
            // larger selection gives an empty group.
            if (helper.SelectedCount == 0 || helper.SelectedCount == 1)
            {
                command.Commands.Add(new Models.Commands.Command(Resources.Localization.Export, "", "", null, "", @"onclick=downloadSection();", new Models.Commands.CommandIcon(null, "arrow_download_20_regular"), contextMenuOnly: false));
                command.Commands.Add(new Models.Commands.Command(Resources.Localization.Upload, "", "", null, "", @"onclick=uploadSection();", new Models.Commands.CommandIcon(null, "arrow_upload_20_regular"), contextMenuOnly: false));
            }
            command.ShowInContextMenu = true;

            return command;
        }

        #endregion Commons

        #region Tickets

        /// <summary>
        /// Builds the ticket detail toolbar from the command service. "FILLER" entries mark where
        /// the visible part ends.
        /// </summary>
        public Models.Commands.CommandGroup TicketIndexGroup(object param1, object param2)
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup(true);

            List<Models.Commands.Command> commands = _commandService.GetCommandFor(Models.Commands.Command.CommandsFor.TicketIndex, param1, param2).ToList();

            // Every FILLER entry is removed from the list that is shown.
            command.Commands = commands.Where(coms => coms.Action != "FILLER").ToList();
            // Counts the commands before the first FILLER. For example, [A, B, FILLER, C, D]
            // becomes Commands [A, B, C, D] with VisibleCommandsCount 2. A list with no FILLER
            // makes every command visible.
            command.VisibleCommandsCount = commands.TakeWhile(com => com.Action != "FILLER").Count();

            return command;
        }
        /// <summary>
        /// Builds the short rollable ticket menu. param1 must be a TicketIndexHelper, and its
        /// TicketId is loaded into a TicketDetailsModel. That model, not param1, is what goes to
        /// the command service.
        /// </summary>
        public Models.Commands.CommandGroup TicketIndexGroupShort(object param1, object param2)
        {
            var helper = param1 as Models.Commands.TicketIndexHelper;
            Models.TicketDetailsModel td = Models.TicketDetailsModel.Get(helper.TicketId);
            // The later assignments win. IsInObjects overrides IsRelationTicket, which overrides
            // the default ThisRequest, so a helper with both flags set gets SelectedRequests.
            string helperText = Resources.Localization.ThisRequest;
            if (helper.IsRelationTicket) helperText = Resources.Localization.SelectedLinkedTickets;
            if (helper.IsInObjects) helperText = Resources.Localization.SelectedRequests;
            Models.Commands.CommandIcon iconCommandTicketName = new Models.Commands.CommandIcon(null, "slide_multiple_20_regular");
            // Only relation tickets change the icon. IsInObjects alters the text but keeps the
            // default icon.
            if (helper.IsRelationTicket) iconCommandTicketName.FabricIconName = "task_list_ltr_20_regular";
            Models.Commands.Command firstCommand = new Models.Commands.Command(helperText, iconCommandTicketName);
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup(Models.Commands.CommandGroupType.Rollable, firstCommand, false);

            // FILLER entries are removed here as in TicketIndexGroup, but no visible count is set.
            command.Commands = _commandService.GetCommandFor(Models.Commands.Command.CommandsFor.TicketIndex, td, param2).ToList().Where(coms => coms.Action != "FILLER").ToList();
            if (!helper.IsRelationTicket)
            {
                // The CSS class is added only when the ticket is not a relation ticket.
                command.Class = "relation-tab-main-ticket-menu";
            }

            return command;
        }

        /// <summary>
        /// param2 must be a boxed bool, because the direct cast throws for any other value. true
        /// selects SelectedRequests and false selects SelectedLinkedTickets.
        /// </summary>
        public Models.Commands.CommandGroup TicketsIndexGroupShort(object param1, object param2)
        {
            string helperText = (bool)param2 ? Resources.Localization.SelectedRequests : Resources.Localization.SelectedLinkedTickets;
            Models.Commands.Command firstCommand = new Models.Commands.Command(helperText, new Models.Commands.CommandIcon(null, "task_list_ltr_20_regular"));
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup(Models.Commands.CommandGroupType.Rollable, firstCommand, true);

            command.Commands = _commandService.GetCommandFor(Models.Commands.Command.CommandsFor.CommandsForActions, param1).ToList();
            return command;
        }

        public Models.Commands.CommandGroup TicketsIndexGroup(object param1)
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup(true);

            command.Commands = _commandService.GetCommandFor(Models.Commands.Command.CommandsFor.CommandsForActions, param1).ToList();
            // Caps the visible commands at 4. For example, 6 commands shows 4 and 3 commands shows
            // all 3.
            command.VisibleCommandsCount = command.Commands.Count < 4 ? command.Commands.Count : 4;
            return command;
        }

        #endregion Tickets

        #region Relations

        public Models.Commands.CommandGroup AddRelationGroup()
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup();
            command.Commands = _commandService.GetCommandFor(Models.Commands.Command.CommandsFor.AddTicketRelations).ToList();
            return command;
        }

        public Models.Commands.CommandGroup EditRelationGroup()
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup(true);
            command.Commands = _commandService.GetCommandFor(Models.Commands.Command.CommandsFor.EditTicketRelations).ToList();
            return command;
        }

        #endregion Relations



        #region Sumbit

        /// <summary>
        /// Like the other submit builders, this wraps one CommandsFor category from the command
        /// service in a plain group. They differ only in the category and, for ActEdit, Manage and
        /// AdvancedSearch, in the parameter they pass through.
        /// </summary>
        public Models.Commands.CommandGroup SubmitOkGroup()
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup();
            command.Commands = _commandService.GetCommandFor(Models.Commands.Command.CommandsFor.SubmitOk).ToList();
            return command;
        }

        public Models.Commands.CommandGroup SubmitOkAndCancelGroup()
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup();
            // Union puts the OK commands first, then the Cancel commands, and drops any Cancel
            // command that compares equal to one already present under Command's equality.
            command.Commands = _commandService.GetCommandFor(Models.Commands.Command.CommandsFor.SubmitOk).Union(_commandService.GetCommandFor(Models.Commands.Command.CommandsFor.Cancel)).ToList();
            return command;
        }

        public Models.Commands.CommandGroup SubmitSendGroup()
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup();
            command.Commands = _commandService.GetCommandFor(Models.Commands.Command.CommandsFor.SubmitSend).ToList();
            return command;
        }

        public Models.Commands.CommandGroup SubmitEditGroup()
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup();
            command.Commands = _commandService.GetCommandFor(Models.Commands.Command.CommandsFor.SubmitEdit).ToList();
            return command;
        }

        public Models.Commands.CommandGroup SubmitCreateGroup()
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup();
            command.Commands = _commandService.GetCommandFor(Models.Commands.Command.CommandsFor.SubmitCreate).ToList();
            return command;
        }

        public Models.Commands.CommandGroup ActEditGroup(object param)
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup();
            // param is passed through unchanged, so the command service decides what it must
            // contain.
            command.Commands = _commandService.GetCommandFor(Models.Commands.Command.CommandsFor.ActEdit, param).ToList();
            return command;
        }

        public Models.Commands.CommandGroup SubmitSaveGroup()
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup();
            command.Commands = _commandService.GetCommandFor(Models.Commands.Command.CommandsFor.SubmitSave).ToList();
            return command;
        }

        public Models.Commands.CommandGroup SubmitLoadGroup()
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup();
            command.Commands = _commandService.GetCommandFor(Models.Commands.Command.CommandsFor.SubmitLoad).ToList();
            return command;
        }

        public Models.Commands.CommandGroup SubmitApproveOrRejectGroup()
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup();
            command.Commands = _commandService.GetCommandFor(Models.Commands.Command.CommandsFor.SubmitApproveOrReject).ToList();
            return command;
        }

        public Models.Commands.CommandGroup ManageGroup(object param1)
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup();
            // param1 is passed through unchanged to the Manage category.
            command.Commands = _commandService.GetCommandFor(Models.Commands.Command.CommandsFor.Manage, param1).ToList();
            return command;
        }

        public Models.Commands.CommandGroup AdvancedSearchGroup(object param1)
        {
            Models.Commands.CommandGroup command = new Models.Commands.CommandGroup();
            // param1 is passed through unchanged to the AdvancedSearch category.
            command.Commands = _commandService.GetCommandFor(Models.Commands.Command.CommandsFor.AdvancedSearch, param1).ToList();
            return command;
        }
        #endregion Sumbit
    }
}
