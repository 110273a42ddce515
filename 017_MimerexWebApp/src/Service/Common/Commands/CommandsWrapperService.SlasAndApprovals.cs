/*
 * Builds the toolbar command sets for SLA, rights, approval scheme, custom item, product, profile,
 * ticket object and settings pages. Each method creates an empty CommandsWrapper, asks
 * _commandGroupService for predefined groups by CommandGroupPredefined value, and adds them to the
 * wrapper's GeneralSection, SecondSection or OthersSection in call order. The loose object
 * parameters carry the page's selection state, such as a selected id, a comma-separated id list, a
 * flag or JSON text, and these decide which groups are added. A few methods also check section
 * inheritance, approval scheme editability, a current user setting or the current person's ticket
 * roles. No method keeps state; each call returns a fresh wrapper.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Tickets;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using HtmlAgilityPack;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Mimerex.WebApp.Models.ApprovalSchemes;

namespace Mimerex.WebApp.Service.Common.Commands
{
    public partial class CommandsWrapperService : ICommandsWrapperService
    {
        /// <summary>
        /// Takes no selection, so only the add-SLA group is offered.
        /// </summary>
        private CommandsWrapper CommandsForSlasIndex()
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddSla));

            return commandsWrapper;
        }

        /// <summary>
        /// param1 is read as the selected id. Only a positive value adds the remove-or-recover
        /// group, which gets param1, param2 and a null third argument; with id 0 the result holds
        /// just the add group.
        /// </summary>
        private CommandsWrapper CommandsForSlaSingleSelect(object param1, object param2)
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddSla));

            if (Command.GetIntFromObject(param1) > 0)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.RemoveOrRecoverSla, param1, param2, null));
            }

            return commandsWrapper;
        }

        /// <summary>
        /// param1 is the multi-selection as text. Any non-empty text adds the multi-select
        /// remove-or-recover group without checking that the ids parse, while an empty string
        /// leaves only the add group.
        /// </summary>
        private CommandsWrapper CommandsForSlasMultiSelect(object param1, object param2)
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddSla));

            if (!string.IsNullOrEmpty(param1.ToString()))
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.RemoveOrRecoverSlaMultiSelect, param1, param2, null));
            }

            return commandsWrapper;
        }

        /// <summary>
        /// The two checks use different bounds. A positive param1 adds both edit and delete, but
        /// any non-zero value, including a negative one, adds delete: -1 yields add and delete with
        /// no edit, and 0 yields only add.
        /// </summary>
        private CommandsWrapper CommandsForIntegratedAuthentication(object param1)
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddIntegratedAuthentication));

            if (Command.GetIntFromObject(param1) > 0)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditIntegratedAuthentication));
            }

            if (Command.GetIntFromObject(param1) != 0)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.DeleteIntegratedAuthentication));
            }

            return commandsWrapper;
        }

        /// <summary>
        /// The current user's list-or-diagram setting picks both groups. When true, CreateState
        /// gets true and the second section offers the diagram view; when false, CreateState gets
        /// false and it offers the list view. Either way the view group receives id read as an int.
        /// </summary>
        private CommandsWrapper WorkflowIndex(object id)
        {
            var commandsWrapper = new CommandsWrapper();

            if (CurrentUserSettings.AdminProcessesListOrDiagram.Value)
            {
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.CreateState, true));

                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ShowWorkflowDiagram, Command.GetIntFromObject(id)));
            }
            else
            {
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.CreateState, false));

                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ShowWorkflowList, Command.GetIntFromObject(id)));
            }

            return commandsWrapper;
        }

        /// <summary>
        /// Offers only the activation-key entry group.
        /// </summary>
        private CommandsWrapper CommandsForLicenseIndex()
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EnterActivationKey));
            
            return commandsWrapper;
        }

        /// <summary>
        /// No selection is taken, so only the add-rule group appears.
        /// </summary>
        private CommandsWrapper CommandsForSlaAlertRulesIndex()
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddSlaAlertRule));

            return commandsWrapper;
        }

        /// <summary>
        /// Unlike the SLA list variants, no add group is placed here. The remove-or-recover group
        /// goes into the general section, and only for a positive id; zero or a negative id returns
        /// an empty wrapper.
        /// </summary>
        private CommandsWrapper CommandsForSlaIndex(object param1, object param2)
        {
            var commandsWrapper = new CommandsWrapper();

            if (Command.GetIntFromObject(param1) > 0)
            {
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.RemoveOrRecoverSla, param1, param2, null));
            }

            return commandsWrapper;
        }

        /// <summary>
        /// A positive param1 adds the edit-or-remove group for that rule id next to the add group,
        /// which is always present.
        /// </summary>
        private CommandsWrapper CommandsForSlaAlertRulesSingleSelect(object param1)
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddSlaAlertRule));

            if (Command.GetIntFromObject(param1) > 0)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditOrRemoveSlaAlertRule, param1));
            }

            return commandsWrapper;
        }

        /// <summary>
        /// Non-empty param1 text adds the multi-select removal group, and the text is passed on
        /// unchanged.
        /// </summary>
        private CommandsWrapper CommandsForSlaAlertRulesMultiSelect(object param1)
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddSlaAlertRule));

            if (!string.IsNullOrEmpty(param1.ToString()))
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.RemoveSlaAlertRulesMultiSelect, param1));
            }

            return commandsWrapper;
        }

        private CommandsWrapper CommandsForSlasRightsIndex()
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddSlasRight));

            return commandsWrapper;
        }

        /// <summary>
        /// Delete is offered only when param2 is exactly the empty string and param1 is non-zero. A
        /// null param2 fails the first test because string.Equals(object) is false for null, so
        /// param1 = 4 with param2 = null gives only the add group.
        /// </summary>
        private CommandsWrapper CommandsForSlasRightsSingleSelect(object param1, object param2)
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddSlasRight));

            if ("".Equals(param2) && Command.GetIntFromObject(param1) != 0)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.DeleteSlasRights, param1));
            }

            return commandsWrapper;
        }

        /// <summary>
        /// Here param2 gates deletion: delete is added for every value except one that reads as 1,
        /// and it receives param1 unchanged.
        /// </summary>
        private CommandsWrapper CommandsForSlasRightsMultiSelect(object param1, object param2)
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddSlasRight));

            if (Command.GetIntFromObject(param2) != 1)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.DeleteSlasRights, param1));
            }

            return commandsWrapper;
        }

        /// <summary>
        /// param1 is the section id. When the section has inheritance enabled, the inheritance
        /// group for that id takes the place of the add-or-replace group rather than sitting beside
        /// it.
        /// </summary>
        private CommandsWrapper CommandsForSectionSlasRightsIndex(object param1)
        {
            var commandsWrapper = new CommandsWrapper();

            int sectionId = Command.GetIntFromObject(param1);

            if (Mimerex.API.SD.Section.IsInheritanceEnabled(sectionId))
            {
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SectionInheritance, sectionId));
            }
            else
            {
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddOrReplaceSectionSlasRight));
            }

            return commandsWrapper;
        }

        /// <summary>
        /// In the single- and multi-select variants the section id comes from param2, and param1 is
        /// the selection. With inheritance on, only the inheritance group is returned; otherwise
        /// add-or-replace is offered, and edit-or-delete is added for a non-zero selected id.
        /// </summary>
        private CommandsWrapper CommandsForSectionSlasRightsSingleSelect(object param1, object param2)
        {
            var commandsWrapper = new CommandsWrapper();

            int sectionId = Command.GetIntFromObject(param2);

            if (Mimerex.API.SD.Section.IsInheritanceEnabled(sectionId))
            {
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SectionInheritance, sectionId));
            }
            else
            {
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddOrReplaceSectionSlasRight));

                if (Command.GetIntFromObject(param1) != 0)
                {
                    commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditOrDeleteSectionSlasRights, param1));
                }
            }

            return commandsWrapper;
        }

        /// <summary>
        /// Without inheritance, the delete group is always added and receives param1 as given, with
        /// no check that anything is selected.
        /// </summary>
        private CommandsWrapper CommandsForSectionSlasRightsMultiSelect(object param1, object param2)
        {
            var commandsWrapper = new CommandsWrapper();

            int sectionId = Command.GetIntFromObject(param2);

            if (Mimerex.API.SD.Section.IsInheritanceEnabled(sectionId))
            {
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SectionInheritance, sectionId));
            }
            else
            {
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddOrReplaceSectionSlasRight));

                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.DeleteSectionSlasRights, param1));
            }

            return commandsWrapper;
        }

        /// <summary>
        /// Save goes in the general section and language import or export in the second.
        /// </summary>
        private CommandsWrapper CommandsForLanguagesAndTimeZone()
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitSave));

            commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ImportOrExportLanguage));

            return commandsWrapper;
        }

        /// <summary>
        /// Save is paired with the default HTML font type group.
        /// </summary>
        private CommandsWrapper CommandsForSettingsSDGeneral()
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitSave));

            commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.DefaultHtmlFontType));

            return commandsWrapper;
        }

        /// <summary>
        /// param1 is a comma-separated row value whose first field is the scheme id. Split always
        /// yields at least one element, so index 0 exists. For "12,abc", if "12" reads as 12, the
        /// operations group gets showDelete and the whole "12,abc" string; a first field reading as
        /// 0 leaves only the add group.
        /// </summary>
        public CommandsWrapper CommandsForApprovalSchemesIndex(object param1, object showDelete)
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddApprovalScheme));

            var selectedRow = param1.ToString().Split(',');

            var id = Command.GetIntFromObject(selectedRow[0]);

            if (id != 0)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ApprovalSchemeOperations, showDelete, param1));
            }

            return commandsWrapper;
        }

        /// <summary>
        /// param1 is JSON for an ApprovalItemsHelper. When the scheme named by its ApprovalSchemeId
        /// cannot be edited or deleted, the wrapper is returned before even the add group is
        /// placed, so that scheme shows no commands at all.
        /// </summary>
        private CommandsWrapper CommandsForApprovalItems(object param1)
        {
            var commandsWrapper = new CommandsWrapper();

            var commandsHelper = JsonConvert.DeserializeObject<ApprovalItemsHelper>(param1.ToString());

            if (!ApprovalSchemeModel.CanBeEditedOrDeleted(commandsHelper.ApprovalSchemeId))
            {
                return commandsWrapper;
            }

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddApprovalItem));

            // Operations need at least one selected item; ShowEdit is passed into the group.
            if (commandsHelper.SelectedCount > 0)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ApprovalItemsOperations, commandsHelper.ShowEdit));
            }

            // The move group is added when either arrow is allowed and receives both flags, up
            // first, then down.
            if (commandsHelper.ShowDownArrow || commandsHelper.ShowUpArrow)
            {
                commandsWrapper.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.MoveApprovalItems, commandsHelper.ShowUpArrow, commandsHelper.ShowDownArrow));
            }

            return commandsWrapper;
        }

        /// <summary>
        /// Both parameters go to the detail group unchanged, and the general section stays empty.
        /// </summary>
        private CommandsWrapper CommandsForApprovalSchemeDetail(object param1, object param2)
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ApprovalSchemeDetail, param1, param2));

            return commandsWrapper;
        }

        /// <summary>
        /// item is either one selected id or a comma-separated id list. A positive single id gets
        /// edit-and-delete with showEditValues. Otherwise, if the text contains a comma, the list
        /// is filtered to deletable ids, and only a non-empty result adds the delete group.
        /// </summary>
        private CommandsWrapper CommandsForCustomItemsIndex(object item, object showEditValues)
        {
            var commandsWrapper = new CommandsWrapper();

            // Ids in this list are kept out of the delete command; copying them into a HashSet
            // gives constant-time lookups in the filter below.
            List<int> prefdefinedIds = _commandGroupService.GetIdsNoDeleteCustomItems();

            HashSet<int> idsSet = new HashSet<int>(prefdefinedIds);

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.CreateCustomItem));

            var id = Command.GetIntFromObject(item);
            if (id > 0)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditAndDeleteCustomItem, item, showEditValues));
            }
            else if(item.ToString().Contains(','))
            {
                // Each entry is trimmed, then dropped if it is not an integer or is a protected
                // id. With "3, 7, x, 12" and 7 protected, item becomes "3,12"; if every entry is
                // dropped it becomes the empty string. Reassigning item means the delete group
                // gets the filtered list, not the original text.
                item = string.Join(",", item.ToString().Split(',').Select(p => p.Trim()).Where(p =>
                {
                    int id;
                    if (int.TryParse(p, out id))
                    {
                        return !idsSet.Contains(id);
                    }
                    return false;
                }));

                if (item.ToString() != "")
                {
                    commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.DeleteCustomItem, item));
                }
            }

            return commandsWrapper;
        }

        /// <summary>
        /// Applies the same edit-and-delete rule as the list page, with no create or delete-many
        /// group.
        /// </summary>
        private CommandsWrapper CommandsForCustomItemIndex(object param1, object showEditValues)
        {
            var commandsWrapper = new CommandsWrapper();

            var id = Command.GetIntFromObject(param1);

            if (id > 0)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditAndDeleteCustomItem, param1, showEditValues));
            }

            return commandsWrapper;
        }

        /// <summary>
        /// Only the edit group is offered, and it receives both parameters.
        /// </summary>
        private CommandsWrapper CommandsForActDetail(object param1, object param2)
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditAct, param1, param2));

            return commandsWrapper;
        }

        /// <summary>
        /// param1 is JSON for a CustomItemColumnValuesHelper; the new-value group is always
        /// offered.
        /// </summary>
        private CommandsWrapper CommandsForCustomItemColumnValues(object param1)
        {
            var commandsWrapper = new CommandsWrapper();

            var selectedColumnValue = JsonConvert.DeserializeObject<CustomItemColumnValuesHelper>(param1.ToString());

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewColumnVaue));

            // With a positive Selected, edit-and-remove is added. The move group is built from the
            // whole helper and is added only if it holds at least one command, so an empty move
            // group never appears.
            if (selectedColumnValue.Selected > 0)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditAndRemoveColumnValue));

                var commandMove = _commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.MoveColumnValue, selectedColumnValue);

                if (commandMove.Commands.Any())
                {
                    commandsWrapper.OthersSection.Groups.Add(commandMove);
                }
            }

            return commandsWrapper;
        }

        /// <summary>
        /// param1 is read as an int with three cases. A positive value passes param1 to the
        /// selected-profile group, -1 adds the multi-selection group, and 0 or any other negative
        /// adds nothing beyond the new-profile group.
        /// </summary>
        private CommandsWrapper CommandsForSWProfilesIndex(object param1)
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewSWProfile));

            var selected = Command.GetIntFromObject(param1);

            if (selected > 0)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SelectedSWProfile, param1));
            }

            if(selected == -1)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.MultiSelectedSWProfile));
            }            

            return commandsWrapper;
        }

        /// <summary>
        /// On the single profile page the selected-profile group sits in the general section, and
        /// no new-profile group is added.
        /// </summary>
        private CommandsWrapper CommandsForSWProfileIndex(object param1)
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SelectedSWProfile, param1));

            return commandsWrapper;
        }

        /// <summary>
        /// Edit and remove need both a positive product id and empty param2 text. Product 5 with
        /// param2 "x" gets only the add group, and neither group is passed the id.
        /// </summary>
        private CommandsWrapper CommandsForProductsIndex(object param1, object param2)
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddProductOrProfile));
            
            var productId = Command.GetIntFromObject(param1);

            if (productId > 0 && string.IsNullOrEmpty(param2.ToString()))
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditProduct));
                
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.RemoveProduct));
            }

            return commandsWrapper;
        }

        /// <summary>
        /// No selection checks are made: edit and remove are always offered next to add.
        /// </summary>
        private CommandsWrapper CommandsForProductsMultiselect()
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddProductOrProfile));

            commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditProduct));

            commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.RemoveProduct));

            return commandsWrapper;
        }

        /// <summary>
        /// Builds ticket object commands in three sections. Rights come from holding any of the
        /// four section roles on the ticket or from being a solver of it. Only with rights is add
        /// offered, along with create and move for AM admins or asset managers, and delete is
        /// enabled for a non-empty selection. The ManageTicketObjects and TicketIndexShort groups
        /// are added regardless of rights.
        /// </summary>
        private CommandsWrapper CommandsForTicketIndexObjects(object param1, object param2)
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();

            var ticketId = Command.GetIntFromObject(param1);

            bool haveRights = PersonPrincipal.CurrentPerson.HaveTicketRole(ticketId, null, tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.SectionExceptionalSolver, true) || tPerson.IsTicketSolver(PersonPrincipal.CurrentPersonId, ticketId);

            // param2 may arrive as a TicketIndexHelper instance or as its JSON text. The as-cast
            // yields null for anything else, and that case is parsed from ToString().
            TicketIndexHelper commandsHelper = param2 as TicketIndexHelper;
            if (commandsHelper is null)
            {
                commandsHelper = JsonConvert.DeserializeObject<TicketIndexHelper>(param2.ToString());
            }

            bool showDeleteObject = false;

            if (haveRights)
            {
                var ticket = TicketDetailsModel.Get(ticketId);
                if (PersonPrincipal.CurrentPerson.IsAMAdmin() || PersonPrincipal.CurrentPerson.IsAssetManager())
                {
                    commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.CreateObject));
                    commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.MoveObjects, param1, commandsHelper.IsInDetail));
                }
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddObject));

                if (commandsHelper.SelectedCount > 0)
                {
                    showDeleteObject = true;
                }
            }

            // On mobile devices the group gets null instead of the ticket id. The group service
            // may return null for this group, which is why this one result is checked before it is
            // added.
            var deleteObject = ContextParameters.IsMobileDevice ? null : (object)ticketId;
            var commandGroup = _commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ManageTicketObjects, deleteObject, showDeleteObject);
            if(commandGroup != null) commandsWrapper.SecondSection.Groups.Add(commandGroup);

            // TicketId is written into the helper before it is handed on. When param2 was already
            // a helper, the caller's object sees this change too, because the cast keeps the same
            // reference.
            commandsHelper.TicketId = ticketId;
            commandsWrapper.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.TicketIndexShort, commandsHelper, commandsHelper.IsInDetail));

            return commandsWrapper;
        }

        /// <summary>
        /// Offers only the save group.
        /// </summary>
        private CommandsWrapper CommandsForAssetAssignmentsIndex()
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitSave));

            return commandsWrapper;
        }

        private CommandsWrapper CommandsForAssetCheckSettingsIndex()
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitSave));

            return commandsWrapper;
        }

        /// <summary>
        /// Offers only the save group, as the two pages above do.
        /// </summary>
        private CommandsWrapper CommandsForAutomaticMonitorCreationIndex()
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitSave));

            return commandsWrapper;
        }

        /// <summary>
        /// Offers send instead of save.
        /// </summary>
        private CommandsWrapper CommandsForAssetCheckView()
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitSend));

            return commandsWrapper;
        }

        /// <summary>
        /// selectedItemsCount drives both checks. Exactly 1 adds edit and delete, 2 or more add
        /// delete only, and 0 leaves just the add group.
        /// </summary>
        private CommandsWrapper CommandsForNodeSecurity(object selectedItemsCount)
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddNodeSecurityRight));

            if (Command.GetIntFromObject(selectedItemsCount) == 1)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditNodeSecurityRight));
            }

            if (Command.GetIntFromObject(selectedItemsCount) > 0)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.DeleteNodeSecurityRight));
            }

            return commandsWrapper;
        }

        /// <summary>
        /// A positive param1 adds edit-and-delete for that profile. Unlike the SW profile list,
        /// there is no -1 multi-select case, so any non-positive value leaves only the new-profile
        /// group.
        /// </summary>
        private CommandsWrapper CommandsForDetectProfilesIndex(object param1)
        {
            var commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewDetectProfile));

            var selected = Command.GetIntFromObject(param1);

            if (selected > 0)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditAndDeleteDetectProfile, param1));
            }

            return commandsWrapper;
        }
        
    }
}
