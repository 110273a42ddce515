/*
 * Builds the command lists (CommandGroup objects) that drive toolbars and context menus for diary
 * notes, companies, grid sequences, tile views, tickets, users, groups and section rights. Each
 * method creates a new group, fills it with Command objects that pair a localized label and an
 * icon name with either route strings or an inline onclick script, and returns it. Methods that
 * take loosely typed object parameters convert them with Command.GetIntFromObject and
 * Command.GetBoolFromObject, or split comma-separated flag strings, and those values decide which
 * commands are added. Some builders also check the current person's rights, module activation
 * flags or the database, and CustomFormBaseGroup is made from the first command of two other
 * builders.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Dapper;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Service.Common.Commands
{
    public partial class CommandGroupService : ICommandGroupService
    {
        #region ObjectDiaryNote

        /// <summary>
        /// Create default group of object diary note commands.
        /// </summary>
        /// <returns></returns>
        private CommandGroup NewObjectDiaryNote()
        {
            CommandGroup group = new CommandGroup();

            // The route-like arguments are empty and route values are null, so this command acts
            // only through its onclick script, which passes the 'newNote' command name to the
            // client helper.
            group.Commands.Add(new Command(Localization.NewNote, "", "", null, "", "onclick=objectCommands.objectCommands('newNote',true);", new CommandIcon(null, "add_circle_20_regular", "", "")));

            return group;
        }

        /// <summary>
        /// Create default group of object diary note commands.
        /// </summary>
        /// <returns></returns>
        private CommandGroup EditObjectDiaryNote(object param1)
        {
            CommandGroup group = new CommandGroup(true);

            // param1 must be an ObjectDetailDiaryHelper: with any other type the as-cast gives
            // null and the property reads below throw.
            ObjectDetailDiaryHelper helper = param1 as ObjectDetailDiaryHelper;

            // Edit appears only when both counts are exactly 1. For example, 1 item with 1
            // editable gives Edit, while 2 items with 1 editable give no Edit.
            if (helper.EditableCount == 1 && helper.ItemsCount == 1)
            {
                group.Commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick=tabDetailHelper.editNote();", new CommandIcon(null, "edit_20_regular", "", "")));
            }
            // Delete is independent of Edit, so both, either or neither can be added; with
            // neither, the group is returned empty.
            if (helper.DeletableCount > 0)
            {
                group.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=tabDetailHelper.deleteNotes();", new CommandIcon(null, "delete_20_regular", "", "")));
            }

            return group;
        }
        #endregion

        #region CompanyTemplate

        /// <summary>
        /// Create default group of object remove commands.
        /// </summary>
        /// <returns></returns>
        private CommandGroup RemoveCompanyGroup()
        {
            CommandGroup group = new CommandGroup();
            group.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=companyHelper.deleteCompany();", new CommandIcon(null, "delete_20_regular", "", "")));

            return group;
        }
        #endregion CompanyTemplate

        #region GridSettings

        /// <summary>
        /// Create default group of sequence commands.
        /// </summary>
        /// <returns></returns>
        private CommandGroup NewSequence()
        {
            CommandGroup resultGroup = new CommandGroup();
            resultGroup.Commands.Add(new Command(Localization.NewSequence, "", "", null, "", "onclick=gridHelper.createNewSequence();", new CommandIcon(null, "add_circle_20_regular", "", "")));

            return resultGroup;
        }

        /// <summary>
        /// Create default group of commands for selected sequence.
        /// </summary>
        /// <returns></returns>
        private CommandGroup SequenceDetail(object param1, object param2)
        {
            // param2 is expected as "enabled,entry;entry;…": the comma separates the enabled flag
            // from a semicolon list. Without a comma, index 1 below is out of range and throws.
            int intId = Command.GetIntFromObject(param1);
            string[] enabledAndVisibleColumns = param2.ToString().Split(',');
            bool isEnabled = Command.GetBoolFromObject(enabledAndVisibleColumns[0]);
            bool isNotSystemSequence = true;
            string[] visibleColumns = enabledAndVisibleColumns[1].Split(";");
            // The flag starts true and stays true only if every entry equals "System"; any other
            // entry clears it. For "true,System" it stays true, so no Delete is added, Edit is
            // added for the single entry and TurnOff is added. For "false,System;Custom", "Custom"
            // clears it, so Delete and Enable are added but not Edit.
            foreach (string itemName in visibleColumns)
            {
                if (itemName != "System")
                {
                    isNotSystemSequence = false;
                }
            }

            CommandGroup resultGroup = new CommandGroup(true);

            // An empty list part such as "true," splits into one empty entry, and the method
            // returns the empty group before adding any command.
            if (visibleColumns[0] == "")
            {
                return resultGroup;
            }

            // Edit is offered only when the list holds exactly one entry.
            if (visibleColumns.Length == 1)
            {
                resultGroup.Commands.Add(new Command(Localization.Edit, "", "", new { id = intId }, "", "onclick=gridHelper.editSequence()", new CommandIcon(null, "edit_20_regular", "", "")));
            }
            if (!isNotSystemSequence)
            {
                resultGroup.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=gridHelper.deleteSequence()", new CommandIcon(null, "delete_20_regular", "", "")));
            }
            // Exactly one of Enable or TurnOff is always added, chosen by the parsed enabled flag.
            if (!isEnabled)
            {
                resultGroup.Commands.Add(new Command(Localization.Enable, "", "", null, "", "onclick=gridHelper.enableSequence()", new CommandIcon(null, "checkmark_circle_20_regular", "", "")));
            }
            else
            {
                resultGroup.Commands.Add(new Command(Localization.TurnOff, "", "", null, "", "onclick=gridHelper.disableSequence()", new CommandIcon(null, "prohibited_20_regular", "", "")));
            }

            return resultGroup;
        }
        #endregion

        #region GridHelper
        public CommandGroup TileViewsSandwichMenuGroup()
        {
            CommandGroup group = new CommandGroup();

            // CommandJustIcon takes its arguments in a different order from Command: label first,
            // then the icon with its CSS class and colour variable, then the onclick script.
            group.Commands.Add(new CommandJustIcon(
                Localization.ToggleViews,
                new CommandIcon(null, "navigation_20_regular", "tile-list__views__toggle-button__icon", "--secondary-color"),
                "onclick=gridSettings.toggleTileViewsVisibility()"
            ));

            return group;
        }
        #endregion GridHelper

        #region Ticket

        public CommandGroup NewTicketGroup()
        {
            CommandGroup group = new CommandGroup();

            // This placeholder is replaced in both branches below.
            Command command = new Command();
            // People who belong to any section solver team, or who hold the TicketRequester role
            // in any section, get a command targeting "New"/"Ticket". Everyone else gets
            // "Index"/"Portal". The label and icon are the same in both cases.
            if (PersonRights.IsAnySectionSolverTeamMember(PersonPrincipal.CurrentPersonId) || PersonRights.IsAnySectionRoleMember(PersonPrincipal.CurrentPersonId, PersonRights.SectionRoles.TicketRequester))
            {
                command = new Command(Localization.NewTicket, "New", "Ticket", null, new CommandIcon(null, "add_circle_20_regular", "", ""));
            }
            else
            {
                command = new Command(Localization.NewTicket, "Index", "Portal", null, new CommandIcon(null, "add_circle_20_regular", "", ""));
            }
            // Marks the single command as the group's primary command.
            command.PrimaryCommand = true;
            command.Icon = new CommandIcon(null, "add_circle_20_regular", "", "");
            group.Commands.Add(command);

            return group;
        }

        public CommandGroup CustomFormBaseGroup(object param1, object param2)
        {
            CommandGroup group = new CommandGroup();

            // Only the first command of each helper group is taken. When param1 is not a positive
            // id, RequesterTicketsGroup returns an empty group, FirstOrDefault yields null, and
            // that null is what gets added here.
            group.Commands.Add(UseTemplateGroup().Commands.FirstOrDefault());
            group.Commands.Add(RequesterTicketsGroup(param1).Commands.FirstOrDefault());
            // param2 becomes the group's Class through ToString, so a null param2 throws.
            group.Class = param2.ToString();

            return group;
        }

        public CommandGroup UseTemplateGroup()
        {
            CommandGroup group = new CommandGroup();

            group.Commands.Add(new Command(Localization.UseTemplate, "", "", null, "usetemplatesbutton", "onclick=selectTemplate();", new CommandIcon(null, "slide_hide_20_regular", "", "")));

            return group;
        }

        public CommandGroup CopyValuesGroup()
        {
            CommandGroup group = new CommandGroup();

            group.Commands.Add(new Command(Localization.CopyValues, "", "", null, "", "onclick=copyValues();", new CommandIcon(null, "copy_20_regular", "", "")));

            return group;
        }

        public CommandGroup RequesterTicketsGroup(object param)
        {
            CommandGroup group = new CommandGroup();

            int ticketCount = 0;

            // The count query runs only for a positive person id; otherwise the group is returned
            // without commands.
            if (Command.GetIntFromObject(param) > 0)
            {
                // The query runs on the scoped connection and inside its transaction, and the
                // scope is disposed when the using block ends.
                using (ScopeInfo scope = ConnectionScope.Get())
                {
                    // UNION removes duplicate ids, so a ticket on which the person is both the
                    // ticket user and a participant counts once. For example, being the user on
                    // tickets 5 and 7 and a participant on 7 and 9 gives {5, 7, 9}, a count of 3.
                    // Only tickets that are neither resolved nor removed are counted.
                    string query = @"
                    select count(*) from (
                        select iHdTicketId
                        from tHdTicket THD
                        where THD.liHdTicketUserPersonId = @personId and THD.dHdTicketResolved is null and THD.dHdTicketRemoved is null
                        UNION 
                        select iHdTicketId
                        from TicketRequestParticipant TRP
                        join tHdTicket THD on TRP.TicketId = THD.iHdTicketId
                        where TRP.PersonId = @personId and THD.dHdTicketResolved is null and THD.dHdTicketRemoved is null
                    ) cnt";

                    // count(*) returns a single row. FirstOrDefault would fall back to 0 if no row
                    // came back.
                    ticketCount = scope.Connection.Query<int>(query, new { personId = Command.GetIntFromObject(param) }, scope.Transaction).FirstOrDefault();
                }

                // The count is shown in the label, for example "… (3)", and the command targets
                // "RequesterTickets"/"Tickets" with the person id as its route value.
                group.Commands.Add(new Command(Localization.RequesterTickets + " (" + ticketCount.ToString() + ")", "RequesterTickets", "Tickets", new { id = Command.GetIntFromObject(param) }, "requesterticketsbutton", "", new CommandIcon(null, "slide_text_person_20_regular", "", ""), true));
            }

            return group;
        }

        #endregion

        #region User

        public CommandGroup AddUserGroup()
        {
            CommandGroup group = new CommandGroup();

            group.Commands.Add(new Command(Localization.NewUser, "Create", "User", null, new CommandIcon(null, "add_circle_20_regular", "", ""), true, true));

            return group;
        }

        private CommandGroup TranslateGroup(object param)
        {
            CommandGroup group = new CommandGroup();
            // param is inserted into the script through string interpolation. The trailing
            // return(false) in the inline handler cancels the element's default click action.
            group.Commands.Add(new Command(Localization.Translate, "", "", null, "", $"onclick=translateContent({param},true);return(false);", new CommandIcon(null, "translate_20_regular", "", "")));
            return group;
        }

        public CommandGroup AddNewApplicationAccountGroup()
        {
            CommandGroup group = new CommandGroup();

            group.Commands.Add(new Command(Localization.NewApplicationAccount, "CreateApplicationAccount", "User", null, new CommandIcon(null, "add_circle_20_regular", "", ""), true, true));

            return group;
        }

        public CommandGroup SelectedUserGroup(object param1, object param2)
        {
            CommandGroup group = new CommandGroup(true);

            int intId = Command.GetIntFromObject(param1);

            // param2 is expected as "hidden,removed,status" with at least three comma-separated
            // parts; fewer parts make the index reads below throw.
            string[] hiddenRemovedAndStatus = param2.ToString().Split(',');

            // canHide is true only when the first part parses as a boolean, and isHidden then
            // holds that value. Any other text leaves out both hide commands.
            bool canHide = bool.TryParse(hiddenRemovedAndStatus[0].ToString(), out bool isHidden);

            bool isStatusParsed = int.TryParse(hiddenRemovedAndStatus[2].ToString(), out int personStatus);

            // If tPerson.Get returns null for the id, the null-conditional chain falls back to
            // false, so no password command is offered.
            bool userCanSetPassword = tPerson.Get(intId)?.CanSetPassword() ?? false;

            // True when the target person is an admin and the current person is not. This
            // suppresses Properties, Membership, Delete/Restore and Change password for that
            // person.
            bool editingAdminByNonAdmin = PersonRights.IsAdmin(intId) && !PersonPrincipal.CurrentPerson.IsAdmin();

            List<Command> commands = new List<Command>();

            // The Edit roll-up and the out-of-office command appear only when the status part
            // parses and equals PersonStatus.Active. The roll-up is still added even if none of
            // the conditions below put an entry into justEdit.
            if (isStatusParsed && personStatus == (int)PersonStatus.Active)
            {
                List<Command> justEdit = new List<Command>();

                if (!editingAdminByNonAdmin)
                {
                    justEdit.Add(new Command(Localization.Properties, "Edit", "User", new { id = intId }, null, true, true));
                }
                // Admins always get Membership. Settings managers get it only when the target is
                // not an admin being edited by a non-admin.
                if (PersonPrincipal.CurrentPerson.IsAdmin() || (PersonPrincipal.CurrentPerson.IsSettingsManager() && !editingAdminByNonAdmin))
                {
                    justEdit.Add(new Command(Localization.Membership, "Membership", "Group", new { userId = intId }, null, true, true));
                }
                // Module activation adds further entries. SD adds the SLA and rights pages, and AM
                // adds NodeSecurity keyed by personId with roleId 0. SelectedGroup mirrors this
                // with personId 0.
                if (ActivationHelper.IsSdActivated)
                {
                    justEdit.Add(new Command(Localization.RequesterOfServices, "UserSlas", "Slas", new { userId = intId }, null, true, true));
                    justEdit.Add(new Command(Localization.ServiceTeamRoles, "UserRights", "Rights", new { userId = intId }, null, true, true));
                }
                if (ActivationHelper.IsAmActivated)
                {
                    justEdit.Add(new Command(Localization.NodeSecurity, "NodeSecurity", "Node", new { personId = intId, roleId = 0 }, null, true, true));
                }

                commands.Add(new RollableCommand(Localization.Edit, new CommandIcon(null, "edit_20_regular", "", ""), justEdit));
            }

            if (!editingAdminByNonAdmin)
            {
                // An empty removed part means the person is not removed, so Delete is offered; any
                // other text offers Restore instead. For "false,,x", canHide is true and isHidden
                // false, so Hide and Delete are added, but Edit and out-of-office are not because
                // "x" is not a number.
                if ("".Equals(hiddenRemovedAndStatus[1]))
                {
                    commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=removeOrRecoverUser(" + intId.ToString() + ",true);", new CommandIcon(null, "delete_20_regular", "", "")));
                }
                else
                {
                    commands.Add(new Command(Localization.RestoreRemoved, "", "", null, "", "onclick=removeOrRecoverUser(" + intId.ToString() + ",false);", new CommandIcon(null, "delete_off_20_regular", "", "")));
                }
            }

            if (canHide)
            {
                if (isHidden)
                {
                    commands.Add(new Command(Localization.RestoreHidden, "", "", null, "", "onclick=showOrHideUser(" + intId.ToString() + ",false);", new CommandIcon(null, "eye_20_regular", "", "")));
                }
                else
                {
                    commands.Add(new Command(Localization.Hide, "", "", null, "", "onclick=showOrHideUser(" + intId.ToString() + ",true);", new CommandIcon(null, "eye_off_20_regular", "", "")));
                }
            }

            if (isStatusParsed && personStatus == (int)PersonStatus.Active)
            {
                commands.Add(new Command(Localization.SetOutOfOfficeForPerson, "", "", null, "", "onclick=setUserOutOfOffice(" + intId.ToString() + ");", new CommandIcon(null, "settings_20_regular", "", "")));
            }

            // Set profile is added for every person, whatever their status or rights.
            commands.Add(new Command(Localization.SetProfile, "", "", null, "", "onclick=setUserProfile(" + intId.ToString() + ");", new CommandIcon(null, "settings_20_regular", "", "")));

            if (userCanSetPassword && !editingAdminByNonAdmin)
            {
                commands.Add(new Command(Localization.ChangePassword, "", "", null, "", "onclick=setUserPassword(" + intId.ToString() + ");", new CommandIcon(null, "password_20_regular", "", "")));
            }

            group.Commands = commands.ToList();
            // VisibleCommandsCount is the command count capped at 3: five commands give 3, two
            // give 2.
            group.VisibleCommandsCount = group.Commands.Count < 3 ? group.Commands.Count : 3;

            return group;
        }
        #endregion

        #region Group

        public CommandGroup SelectedGroup(object param)
        {
            CommandGroup groupCommands = new CommandGroup(true);

            int intId = Command.GetIntFromObject(param);

            List<Command> setCommands = new List<Command>();
            List<Command> justEdit = new List<Command>();

            GroupDetailModel group = GroupDetailModel.Get(intId);

            // The group counts as immutable when Role.IsMemberOfAnotherRole returns true for this
            // id with the Owener behaviour and the current person is not an admin. Immutable
            // groups lose Properties and Delete, and settings managers also lose Members and
            // Membership.
            bool isImmutableGroup = Role.IsMemberOfAnotherRole(intId, null, (int)Role.RoleBehavior.Owener) && !PersonPrincipal.CurrentPerson.IsAdmin();

            // Properties is also hidden for groups with the AllPersons behaviour and for groups
            // flagged bRoleEveryone, even for admins.
            if (group.RoleBehaviorId != (int)Role.RoleBehavior.AllPersons && !group.bRoleEveryone && !isImmutableGroup)
            {
                justEdit.Add(new Command(Localization.Properties, "Edit", "Group", new { id = intId }, null, true, true));
            }
            if (PersonPrincipal.CurrentPerson.IsAdmin() || (PersonPrincipal.CurrentPerson.IsSettingsManager() && !isImmutableGroup))
            {
                justEdit.Add(new Command(Localization.Members, "Members", "Group", new { id = intId }, null, true, true));
                // Membership here is keyed by roleId, while SelectedUserGroup keys the same page
                // by userId.
                justEdit.Add(new Command(Localization.Membership, "Membership", "Group", new { roleId = intId }, null, true, true));
            }
            if (ActivationHelper.IsSdActivated)
            {
                justEdit.Add(new Command(Localization.RequesterOfServices, "RoleSlas", "Slas", new { roleId = intId }, null, true, true));
                justEdit.Add(new Command(Localization.ServiceTeamRoles, "RoleRights", "Rights", new { roleId = intId }, null, true, true));
            }
            if (ActivationHelper.IsAmActivated)
            {
                justEdit.Add(new Command(Localization.NodeSecurity, "NodeSecurity", "Node", new { personId = 0, roleId = intId }, null, true, true));
            }

            // Unlike SelectedUserGroup, the Edit roll-up is added for every group without a status
            // check. VisibleCommandsCount is not set here.
            setCommands.Add(new RollableCommand(Localization.Edit, new CommandIcon(null, "edit_20_regular", "", ""), justEdit));
            if (!isImmutableGroup)
            {
                setCommands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=deleteGroup(" + intId.ToString() + ");", new CommandIcon(null, "delete_20_regular", "", "")));
            }

            groupCommands.Commands = setCommands.ToList();

            return groupCommands;
        }

        public CommandGroup MultiSelectedGroup()
        {
            CommandGroup group = new CommandGroup(true);

            // deleteGroup is called without an id, unlike the single-selection Delete in
            // SelectedGroup, which passes the group id.
            group.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=deleteGroup();", new CommandIcon(null, "delete_20_regular", "", "")));

            return group;
        }

        public CommandGroup NewGroup()
        {
            CommandGroup group = new CommandGroup();

            group.Commands.Add(new Command(Localization.NewGroup, "Create", "Group", null, new CommandIcon(null, "add_circle_20_regular", "", ""), true, true));

            return group;
        }

        public CommandGroup AddMemberGroup()
        {
            CommandGroup group = new CommandGroup();

            group.Commands.Add(new Command(Localization.Add, "", "", null, "", "onclick=addMember();", new CommandIcon(null, "add_circle_20_regular", "", "")));

            return group;
        }

        public CommandGroup AddMembershipGroup(object param1)
        {
            CommandGroup group = new CommandGroup();
            // A positive id selects the group variant of the add-membership script; any other
            // value selects the person variant.
            if (Command.GetIntFromObject(param1) > 0)
            {
                group.Commands.Add(new Command(Localization.Add, "", "", null, "", "onclick=addMembershipForGroup();", new CommandIcon(null, "add_circle_20_regular", "", "")));
            }
            else
            {
                group.Commands.Add(new Command(Localization.Add, "", "", null, "", "onclick=addMembershipForPerson();", new CommandIcon(null, "add_circle_20_regular", "", "")));
            }

            return group;
        }

        public CommandGroup DeleteMemberGroup()
        {
            CommandGroup group = new CommandGroup(true);

            group.Commands.Add(new Command(Localization.Remove2, "", "", null, "", "onclick=deleteMember();", new CommandIcon(null, "delete_20_regular", "", "")));

            return group;
        }

        public CommandGroup MultiSelectedUserGroup(object param1, object param2)
        {
            CommandGroup groupCommands = new CommandGroup(true);

            // Both states use three cases: 0, 1, and any other value, which offers both opposite
            // commands. Removal commands are added before hide commands. For example, hiddenState
            // 1 with removedState 2 gives Delete, RestoreRemoved and RestoreHidden.
            int hiddenState = Command.GetIntFromObject(param1);
            int removedState = Command.GetIntFromObject(param2);
            // removedState 0 offers only RestoreRemoved, and removedState 1 offers only Delete.
            if (removedState == 0)
            {
                groupCommands.Commands.Add(new Command(Localization.RestoreRemoved, "", "", null, "", "onclick=deleteOrRecoverMultipleUsers(false);", new CommandIcon(null, "delete_off_20_regular", "", "")));
            }
            else if (removedState == 1)
            {
                groupCommands.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=deleteOrRecoverMultipleUsers(true);", new CommandIcon(null, "delete_20_regular", "", "")));
            }
            else
            {
                groupCommands.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=deleteOrRecoverMultipleUsers(true);", new CommandIcon(null, "delete_20_regular", "", "")));
                groupCommands.Commands.Add(new Command(Localization.RestoreRemoved, "", "", null, "", "onclick=deleteOrRecoverMultipleUsers(false);", new CommandIcon(null, "delete_off_20_regular", "", "")));
            }

            // hiddenState 0 offers only Hide, and hiddenState 1 offers only RestoreHidden.
            if (hiddenState == 0)
            {
                groupCommands.Commands.Add(new Command(Localization.Hide, "", "", null, "", "onclick=hideMultipleUsers();", new CommandIcon(null, "eye_off_20_regular", "", "")));
            }
            else if (hiddenState == 1)
            {
                groupCommands.Commands.Add(new Command(Localization.RestoreHidden, "", "", null, "", "onclick=showMultipleUsers();", new CommandIcon(null, "eye_20_regular", "", "")));
            }
            else
            {
                groupCommands.Commands.Add(new Command(Localization.Hide, "", "", null, "", "onclick=hideMultipleUsers();", new CommandIcon(null, "eye_off_20_regular", "", "")));
                groupCommands.Commands.Add(new Command(Localization.RestoreHidden, "", "", null, "", "onclick=showMultipleUsers();", new CommandIcon(null, "eye_20_regular", "", "")));
            }

            return groupCommands;
        }

        public CommandGroup SectionRightGroup()
        {
            CommandGroup group = new CommandGroup();

            group.Commands.Add(new Command(Localization.Add, "", "", null, "", "onclick=createRight();", new CommandIcon(null, "add_circle_20_regular", "", "")));
            // The second command calls the client script that replaces all rights, rather than
            // adding a single right.
            group.Commands.Add(new Command(Localization.Rewrite, "", "", null, "", "onclick=replaceAllRights();", new CommandIcon(null, "shield_20_regular", "", "")));

            return group;
        }

        public CommandGroup SelectedSectionRightGroup(object param1)
        {
            CommandGroup group = new CommandGroup(true);

            group.Commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick=editRight();", new CommandIcon(null, "edit_20_regular", "", "")));
            group.Commands.Add(new Command(Localization.Remove2, "", "", null, "", "onclick=removeRight();", new CommandIcon(null, "delete_20_regular", "", "")));

            return group;
        }

        public CommandGroup MultiSelectedSectionRightGroup()
        {
            CommandGroup group = new CommandGroup(true);

            // For a multiple selection only removal is offered; editing is available only in the
            // single-selection group above.
            group.Commands.Add(new Command(Localization.Remove2, "", "", null, "", "onclick=removeMultipleSectionRights();", new CommandIcon(null, "delete_20_regular", "", "")));

            return group;
        }
        #endregion Group
    }
}
