/*
 * Builds the command toolbars for the user, group, section, rights, organization, opening-hours,
 * process, ticket-column and message-rule views. Each private method creates a fresh
 * CommandsWrapper. It puts page-wide command groups into GeneralSection and selection-dependent
 * groups into SecondSection, fetching every group from _commandGroupService by a
 * CommandGroupPredefined value and passing the caller's raw parameters through. Parameters arrive
 * untyped and are turned into decisions with Command.GetIntFromObject, bool.Parse or JSON
 * deserialization into SectionsHelper. Some choices also read DbProperty.SaaS_HideSettings or the
 * current person's admin and settings-manager status. No state is kept between calls apart from
 * the injected group service, and groups are added in the order the calls appear.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Newtonsoft.Json;
using System;

namespace Mimerex.WebApp.Service.Common.Commands
{
    public partial class CommandsWrapperService : ICommandsWrapperService
    {
        #region COMMANDS

        #region TEMPLATES

        /// <summary>
        /// Builds the ticket-template toolbar for a single selection. NewTicketTemplate is always
        /// offered. The edit/schedule/remove group is added only when param1 converts to a nonzero
        /// integer, and then both param1 and param2 are forwarded unchanged to the group service.
        /// For example, a param1 of 0 yields a wrapper with only the general group.
        /// </summary>
        private CommandsWrapper CommandsForTicketTemplatesSingleSelect(object param1, object param2)
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewTicketTemplate));

            if (Command.GetIntFromObject(param1) != 0)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                    CommandGroupPredefined.EditAndScheduleAndRemoveTicketTemplate, param1, param2));
            }
            return wrapper;
        }

        /// <summary>
        /// Unlike the single-select variant, param1 is not checked here, so the remove/restore
        /// group is added even when param1 converts to 0; param1 is its only argument.
        /// </summary>
        private CommandsWrapper CommandsForTicketTemplatesMultiSelect(object param1)
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewTicketTemplate));

            wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                    CommandGroupPredefined.RemoveAndRestoreTicketTemplate, param1));
            return wrapper;
        }
        #endregion

        #region SIGNATURES
        /// <summary>
        /// AddSignature is always present; edit/remove appears only for a nonzero param1, which is
        /// also handed to the group service.
        /// </summary>
        private CommandsWrapper CommandsForSignatureSelect(object param1)
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddSignature));
            if (Command.GetIntFromObject(param1) != 0)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                   CommandGroupPredefined.EditAndRemoveSignature, param1));
            }
            return wrapper;
        }
        #endregion

        #region PERSON ABSENCES
        /// <summary>
        /// SubmitSave is always present; SetOutOfOfficeForPerson is added and given param1 only
        /// when param1 converts to a nonzero integer.
        /// </summary>
        private CommandsWrapper CommandsForPersonAbsence(object param1)
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitSave));
            if (Command.GetIntFromObject(param1) != 0)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                   CommandGroupPredefined.SetOutOfOfficeForPerson, param1));
            }
            return wrapper;
        }

        #endregion

        #region CUSTOM FORMS

        /// <summary>
        /// Adds two general groups in a fixed order, SubmitOk then Attachment. RequesterTickets
        /// goes into SecondSection only for a nonzero param, which is forwarded to it.
        /// </summary>
        private CommandsWrapper CommandsForCustomForms(object param)
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitOk));
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.Attachment));
            if (Command.GetIntFromObject(param) != 0)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                   CommandGroupPredefined.RequesterTickets, param));
            }
            return wrapper;
        }

        #endregion

        #region USERS
        /// <summary>
        /// The users list has exactly one general group, chosen by DbProperty.SaaS_HideSettings:
        /// AddNewApplicationAccount when it is set, AddUser otherwise. The same branch is repeated
        /// in both selection variants below, so a change here must be mirrored there to keep the
        /// general section identical across list states.
        /// </summary>
        private CommandsWrapper CommandsForUsersIndex()
        {
            var wrapper = new CommandsWrapper();
            if (DbProperty.SaaS_HideSettings)
            {
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddNewApplicationAccount));
            }
            else
            {
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddUser));

            }
            return wrapper;
        }

        //param1 == personId
        //param2 == canSetPassword
        private CommandsWrapper CommandsForUserSingleSelect(object param1, object param2)
        {
            var wrapper = new CommandsWrapper();
            if (DbProperty.SaaS_HideSettings)
            {
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddNewApplicationAccount));
            }
            else
            {
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddUser));

            }
            // SelectedUser receives both the person id and the canSetPassword value. A zero id
            // leaves only the general group, as on the plain index.
            if (Command.GetIntFromObject(param1) != 0)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                    CommandGroupPredefined.SelectedUser, param1, param2));
            }

            return wrapper;
        }

        //param1 == numberOfSelected
        //param2 == actualOwnership
        private CommandsWrapper CommandsForUserMultiSelect(object param1, object param2)
        {
            var wrapper = new CommandsWrapper();
            if (DbProperty.SaaS_HideSettings)
            {
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddNewApplicationAccount));
            }
            else
            {
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddUser));

            }

            // MultiSelectedUser is added with no count check, even when param1 converts to 0; the
            // count and ownership values are forwarded as given.
            wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                 CommandGroupPredefined.MultiSelectedUser, param1, param2));

            return wrapper;
        }
        #endregion

        #region USER DETAIL

        /// <summary>
        /// The user detail page has no general group. It reuses the same SelectedUser group as the
        /// users list, added only for a nonzero param1.
        /// </summary>
        private CommandsWrapper CommandsForUserIndex(object param1, object param2)
        {
            var wrapper = new CommandsWrapper();
            if (Command.GetIntFromObject(param1) != 0)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                    CommandGroupPredefined.SelectedUser, param1, param2));
            }

            return wrapper;
        }
        #endregion

        #region USER OR ROLE GRANTED RIGHTS 
        private CommandsWrapper CommandsForSectionRightsIndex()
        {
            var wrapper = new CommandsWrapper();

            // The index state offers only the SectionRight group, which the two selection variants
            // below also keep in first place.
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SectionRight));

            return wrapper;
        }

        private CommandsWrapper CommandsForSectionRightsSingleSelect(object param1)
        {
            var wrapper = new CommandsWrapper();
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SectionRight));

            // SelectedSectionRight needs a nonzero param1, which is forwarded; otherwise only
            // SectionRight remains.
            if (Command.GetIntFromObject(param1) != 0)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                   CommandGroupPredefined.SelectedSectionRight, param1));
            }

            return wrapper;
        }

        private CommandsWrapper CommandsForSectionRightsMultiSelect()
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SectionRight));
            // MultiSelectedSectionRight is requested with no arguments and added without any count
            // check.
            wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                  CommandGroupPredefined.MultiSelectedSectionRight));
            return wrapper;
        }
        #endregion

        #region SECTIONS
        private CommandsWrapper CommandsForSectionIndex(object param1)
        {
            // The string form of param1 must be JSON for a SectionsHelper, so the caller has to
            // serialize the helper before calling. A null param1 throws on ToString, and malformed
            // text makes JsonConvert throw. The JSON literal null yields a null helper, and the
            // first property read below then throws.
            var helper = JsonConvert.DeserializeObject<SectionsHelper>(param1.ToString());

            var wrapper = new CommandsWrapper();
            // AddSection is restricted to admins and settings managers. No section is selected at
            // index level, so 0 is passed, whereas the single-select variant forwards
            // helper.SelectedSectionId.
            if (PersonPrincipal.CurrentPerson.IsAdmin() || PersonPrincipal.CurrentPerson.IsSettingsManager())
            {
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                  CommandGroupPredefined.AddSection, 0));
            }

            // ShowAsTreeOrGrid and ControlHiddenSection are always added, each given one flag from
            // helper so the group service can build them for the current view mode and the
            // hide-removed setting.
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                  CommandGroupPredefined.ShowAsTreeOrGrid, helper.IsSectionGridVisible));


            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                  CommandGroupPredefined.ControlHiddenSection, helper.HideRemoved));

            // paste only
            var group = _commandGroupService.GetPredefinedCommandGroup(
                    CommandGroupPredefined.CopySection, helper);
            // The CopySection group is fetched first and added only if it has at least one
            // command, which keeps an empty group out of SecondSection.
            if (group.Commands.Count > 0)
            {
                wrapper.SecondSection.Groups.Add(group);
            }


            // DownloadAndUploadSection is always added last, after any copy group, and receives
            // the whole helper.
            wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                  CommandGroupPredefined.DownloadAndUploadSection, helper));
            return wrapper;
        }

        private CommandsWrapper CommandsForSectionSingleSelect(object param1)
        {
            var helper = JsonConvert.DeserializeObject<SectionsHelper>(param1.ToString());
            var wrapper = new CommandsWrapper();

            // This is the same role check as on the index, but the selected section id is
            // forwarded here instead of 0.
            if (PersonPrincipal.CurrentPerson.IsAdmin() || PersonPrincipal.CurrentPerson.IsSettingsManager())
            {
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                   CommandGroupPredefined.AddSection, helper.SelectedSectionId));
            }


            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                  CommandGroupPredefined.ShowAsTreeOrGrid, helper.IsSectionGridVisible));

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                  CommandGroupPredefined.ControlHiddenSection, helper.HideRemoved));

            // SelectedSection receives the whole deserialized helper, not the raw param1.
            wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                  CommandGroupPredefined.SelectedSection, helper));

            // Unlike the index, CopySection is added here without checking its command count. It
            // is skipped entirely when helper.HomePage is true.
            if (!helper.HomePage)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                    CommandGroupPredefined.CopySection, helper));
            }

            wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                    CommandGroupPredefined.DownloadAndUploadSection, helper));

            return wrapper;
        }

        private CommandsWrapper CommandsForSectionMultiSelect(object param1)
        {
            // The same deserialization preconditions apply as in CommandsForSectionIndex: param1
            // must render as valid SectionsHelper JSON.
            var helper = JsonConvert.DeserializeObject<SectionsHelper>(param1.ToString());
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
              CommandGroupPredefined.ShowAsTreeOrGrid, helper.IsSectionGridVisible));

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                  CommandGroupPredefined.ControlHiddenSection, helper.HideRemoved));

            // MultiSelectedSection needs SelectedCount above 1, so a count of 0 or 1 leaves only
            // the two view groups. Note that it receives the raw param1 rather than the
            // deserialized helper.
            if (helper.SelectedCount > 1)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                    CommandGroupPredefined.MultiSelectedSection, param1));
            }

            return wrapper;
        }
        #region SECTION DETAIL

        /// <summary>
        /// The detail view adds only SelectedSection. Its argument is forwarded as given and is not
        /// deserialized here, unlike in the list variants.
        /// </summary>
        private CommandsWrapper CommandsForSectionDetail(object helper)
        {
            var wrapper = new CommandsWrapper();

            wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
               CommandGroupPredefined.SelectedSection, helper));

            return wrapper;
        }
        #endregion
        #endregion
        #region GROUPS
        //param1 == presence groupId | numOfSelected
        //param2 == is editable
        private CommandsWrapper CommandsForGroupsIndex(object param1, object param2)
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewGroup));

            // param1 serves as either a group id or a selection marker. Any positive value adds
            // SelectedGroup with param1 and param2 forwarded. Exactly -1 adds MultiSelectedGroup
            // with no arguments. Zero and every other negative value add nothing to SecondSection.
            // For example, 7 gives SelectedGroup(7, param2), while -3 gives only NewGroup.
            var numOfSelected = Command.GetIntFromObject(param1);
            if (numOfSelected > 0)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                    CommandGroupPredefined.SelectedGroup,
                 param1, param2));
            }
            else if (numOfSelected == -1)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                    CommandGroupPredefined.MultiSelectedGroup
                 ));
            }


            return wrapper;
        }
        //param1 == groupId
        //param2 == is editable
        private CommandsWrapper CommandsForGroupIndex(object param1, object param2)
        {
            var wrapper = new CommandsWrapper();

            // Group detail puts SelectedGroup into GeneralSection, not SecondSection as the groups
            // list does, and adds it without checking param1.
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SelectedGroup, param1, param2));

            return wrapper;
        }

        #region MEMBERSHIPS
        //param1 == is editable
        private CommandsWrapper CommandsForMembersIndex(object allowEdit)
        {
            var wrapper = new CommandsWrapper();
            // The string form of allowEdit must parse as a Boolean ("True" or "False",
            // case-insensitive); other text makes bool.Parse throw FormatException, and a null
            // allowEdit throws on ToString. The parsed flag is stored in projectId.
            var projectId = bool.Parse(allowEdit.ToString());
            //add button
            if (projectId)
            {
                // When editing is not allowed, nothing is added and the wrapper is returned empty.
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                 CommandGroupPredefined.AddMember));
            }


            return wrapper;
        }

        //param1 == is editable
        private CommandsWrapper CommandsForMembersSelect(object allowEdit)
        {
            var wrapper = new CommandsWrapper();
            // The same parse rule applies as in CommandsForMembersIndex. When the flag is true,
            // AddMember and DeleteMember are added together; when it is false, the wrapper stays
            // empty.
            var projectId = bool.Parse(allowEdit.ToString());
            //add button
            if (projectId)
            {
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                 CommandGroupPredefined.AddMember));
                //remove button
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                 CommandGroupPredefined.DeleteMember));
            }


            return wrapper;
        }
        #endregion

        #region MEMBERSHIP

        //param1 == personGroupId
        private CommandsWrapper CommandsForMembershipIndex(object param1)
        {
            var wrapper = new CommandsWrapper();

            // AddMembership is the only group and always receives param1.
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
             CommandGroupPredefined.AddMembership, param1));

            return wrapper;
        }

        //param1 == personGroupId
        //param2 == personGroupMemberId
        private CommandsWrapper CommandsForMembershipSelect(object param1, object param2)
        {
            var wrapper = new CommandsWrapper();

            // AddMembership is always present here too. Only the delete group below depends on the
            // checks that follow.
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                 CommandGroupPredefined.AddMembership, param1));

            // param2 is converted and used as the role id for all three checks below. The false
            // defaults are what the delete decision sees whenever the lookups are skipped.
            var roleId = Command.GetIntFromObject(param2);
            bool memberOfAdministrators = false;
            bool roleIsEveryone = false;
            bool roleIsAdmin = false;


            if (roleId > 0)
            {
                // Admins are never treated as members of another role here. For everyone else, the
                // result of Role.IsMemberOfAnotherRole for the Administrators behaviour decides, and it is
                // stored in memberOfAdministrators.
                memberOfAdministrators = !PersonPrincipal.CurrentPerson.IsAdmin() ?
                    Role.IsMemberOfAnotherRole(roleId, null, (int)RoleBehavior.BehaviorId.Administrators) :
                    false;
                // The result of Role.GetById is dereferenced directly, so any positive roleId must
                // match an existing role.
                roleIsEveryone = Role.GetById(roleId).bRoleEveryone;
                // This compares roleId with the id of the system role fetched for
                // BehaviorId.Administrator, which is a different BehaviorId value from the
                // Administrators one used in the membership check above.
                roleIsAdmin = Role.GetSystemRole(RoleBehavior.BehaviorId.Administrator).iRoleId == roleId;
            }

            // Delete is offered only when all three checks stay false. It is hidden for the
            // Everyone role, for the system Administrator role, and when memberOfAdministrators is set.
            // When roleId is 0 or negative, none of the lookups run and all flags stay false, so
            // delete is offered.
            if (!memberOfAdministrators && !roleIsAdmin && !roleIsEveryone)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                    CommandGroupPredefined.DeleteMember));
            }


            return wrapper;
        }
        #endregion
        #endregion

        #region USER OR ROLE RIGHTS
        #region USER OR ROLE RIGHTS INDEX
        private CommandsWrapper CommandsForUserOrRoleRightsIndex()
        {
            var wrapper = new CommandsWrapper();

            // The index offers only the AddUserOrRoleRight group, which both selection variants
            // also keep in GeneralSection.
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                CommandGroupPredefined.AddUserOrRoleRight));

            return wrapper;
        }
        #endregion

        #region USER OR ROLE RIGHTS SELECT
        // paramt1 == numberOfSelected
        // param2 == UserOrRoleRightId : Guid
        private CommandsWrapper CommandsForUserOrRoleRightsSingleSelect(object param1, object param2)
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                CommandGroupPredefined.AddUserOrRoleRight));

            // string.Equals(object) is true only when param2 is a string equal to "", so a Guid,
            // null or any non-empty string keeps the selection group out. Both conditions must
            // hold, and then only param1 is forwarded.
            if ("".Equals(param2) && Command.GetIntFromObject(param1) != 0)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                  CommandGroupPredefined.SelectedUserOrRoleRight, param1));
            }

            return wrapper;
        }
        // paramt1 == numberOfSelected
        private CommandsWrapper CommandsForUserOrRoleRightsMultiSelect(object param1)
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                CommandGroupPredefined.AddUserOrRoleRight));

            // The multi-selection group is added for any converted count other than exactly 1,
            // including 0 and negative values. It receives no arguments.
            if (Command.GetIntFromObject(param1) != 1)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                  CommandGroupPredefined.MultiSelectedUserOrRoleRights));
            }

            return wrapper;
        }
        #endregion
        #endregion

        #region ORGANIZATIONS
        //param1 == orgId
        //param2 == is default
        private CommandsWrapper CommandsForOrganizationsIndex(object param1, object param2)
        {
            var wrapper = new CommandsWrapper();

            // orgID controls the two sections independently: -2 suppresses AddOrganization, and 0
            // suppresses the edit/recover/remove group. For example, -2 yields only the
            // second-section group with param1 and param2, 0 yields only Add, and 5 yields both.
            var orgID = Command.GetIntFromObject(param1);

            if (orgID != -2)
            {
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                  CommandGroupPredefined.AddOrganization));
            }


            if (orgID != 0)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                    CommandGroupPredefined.EditAndRecoverOrRemove, param1, param2));
            }

            return wrapper;
        }



        //param1 == orgId
        //param2 == isDefault
        private CommandsWrapper CommandsForOrganizationIndex(object param1, object param2)
        {
            var wrapper = new CommandsWrapper();

            var orgID = Command.GetIntFromObject(param1);

            // The organization detail view never offers AddOrganization. Only the
            // edit/recover/remove group is added, for a nonzero orgID, with both raw parameters.
            if (orgID != 0)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                    CommandGroupPredefined.EditAndRecoverOrRemove, param1, param2));
            }

            return wrapper;
        }

        #endregion

        #region OPENING HOURS

        //param1 == openingHoursID
        //param2 == doRemoveExist
        private CommandsWrapper CommandsForOpeningHoursIndex(object param1, object param2)
        {
            var wrapper = new CommandsWrapper();

            var openingHoursID = Command.GetIntFromObject(param1);
            var doRemoveExist = Command.GetIntFromObject(param2);

            // Add is shown only when doRemoveExist converts to exactly 0 or 1; any other value
            // hides it. Independently, a nonzero openingHoursID adds the edit/remove group with
            // both raw parameters. For example, (3, 2) yields only edit/remove, and (0, 1) yields
            // only Add.
            if (doRemoveExist == 1 || doRemoveExist == 0)
            {
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                  CommandGroupPredefined.AddOpeningHours));
            }


            if (openingHoursID != 0)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                    CommandGroupPredefined.EditAndRemoveOpeningHours, param1, param2));
            }

            return wrapper;
        }
        #endregion

        #region TEAM MANAGEMENT
        private CommandsWrapper CommandsForTeamManagementSelect(object personId, object a)
        {
            var wrapper = new CommandsWrapper();
            // The condition is the reverse of the SaaS_HideSettings use in the users list:
            // AddPerson appears only when the flag is false, and otherwise there is no general
            // group at all.
            if (!DbProperty.SaaS_HideSettings)
            {
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddPerson));
            }

            if (Command.GetIntFromObject(personId) != 0)
            {
                // For a nonzero personId, the person is loaded through tPerson.Get so that
                // CanSetPassword can be computed and passed next to the raw personId. The id is
                // converted twice, once for the check and once for the lookup.
                var person = tPerson.Get(Command.GetIntFromObject(personId));
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                   CommandGroupPredefined.EditSetPswrdAndRemovePerson, personId, person.CanSetPassword()));
            }
            return wrapper;
        }
        #endregion

        #region WEEK OPENING HOURS
        private CommandsWrapper CommandsForWeekOpeningHours(object param1)
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddWeekOpeningHours));

            // Two independent checks follow. A positive param1 adds both Edit and Delete, a
            // negative value adds only Delete, and zero adds neither. Neither group receives the
            // id. For example, -4 yields AddWeekOpeningHours plus DeleteWeekOpeningHours.
            if (Command.GetIntFromObject(param1) > 0)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                   CommandGroupPredefined.EditWeekOpeningHours));
            }

            if (Command.GetIntFromObject(param1) != 0)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                   CommandGroupPredefined.DeleteWeekOpeningHours));
            }


            return wrapper;
        }

        private CommandsWrapper CommandsForOpeningHoursExceptions(object param1)
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddOpeningHoursException));

            // This follows the same pattern as the week opening hours: positive means edit and
            // delete, negative means delete only, zero means neither, and no id is forwarded.
            if (Command.GetIntFromObject(param1) > 0)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                   CommandGroupPredefined.EditOpeningHoursException));
            }

            if (Command.GetIntFromObject(param1) != 0)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                   CommandGroupPredefined.DeleteOpeningHoursException));
            }


            return wrapper;
        }

        #endregion

        #region PROCESS AUTOMATION
        private CommandsWrapper CommandsForProcessesIndex(object param1, object showAddProcess)
        {
            var wrapper = new CommandsWrapper();

            var actionId = Command.GetIntFromObject(param1);
            // The string form of showAddProcess must parse as a Boolean or bool.Parse throws. The
            // edit/duplicate/delete group is added, with param1, only when param1 converts to a
            // nonzero action id.
            if (bool.Parse(showAddProcess.ToString()))
            {
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddProcess));
            }

            if (actionId != 0)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                   CommandGroupPredefined.EditAndDuplicateAndDeleteProcess, param1));
            }
            return wrapper;
        }
        #endregion

        #region TICKET COLUMNS
        private CommandsWrapper TicketColumnsIndex(object param1, object param2)
        {
            var wrapper = new CommandsWrapper();

            var columnKey = Command.GetIntFromObject(param1);

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddTicketColumn));
            // AddTicketColumn is always present. DeleteTicketColumn is added with no arguments
            // when param1 converts to a nonzero key.
            if (columnKey != 0)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                   CommandGroupPredefined.DeleteTicketColumn));
            }

            return wrapper;
        }
        #endregion

        #region RECEIVED MESSAGE RULES
        private CommandsWrapper CommandsForReceivedMessageRulesIndex()
        {
            var wrapper = new CommandsWrapper();

            // The index offers only AddRecivedMessageRule, which the single and multi-selection
            // variants also place in GeneralSection.
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddRecivedMessageRule));

            return wrapper;
        }

        private CommandsWrapper CommandsForReceivedMessageRuleSingleSelect(object param1, object param2)
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddRecivedMessageRule));
            // The edit/move/remove group is added without any check on param1, with both
            // parameters forwarded as given.
            wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                   CommandGroupPredefined.EditOrMoveOrRemoveReceivedMessageRule, param1, param2));

            return wrapper;
        }

        private CommandsWrapper CommandsForReceivedMessageRuleDetail(object param)
        {
            var wrapper = new CommandsWrapper();

            // The detail view has no general group and uses the edit/remove group without move,
            // forwarding only param.
            wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                 CommandGroupPredefined.EditOrRemoveReceivedMessageRule, param));

            return wrapper;
        }

        private CommandsWrapper CommandsForReceivedMessageRulesMultiSelect()
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddRecivedMessageRule));
            // RemoveReceivedMessageRules takes no arguments and is added regardless of how many
            // rules are selected.
            wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                   CommandGroupPredefined.RemoveReceivedMessageRules));

            return wrapper;
        }
        #endregion

        #endregion
    }
}
