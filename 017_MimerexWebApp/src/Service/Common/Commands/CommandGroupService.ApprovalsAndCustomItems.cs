/*
 * Builds the command sets (buttons, links and drop-down menus) for the organization,
 * opening-hours, ticket-column, state, license, approval-scheme, approval-item, custom-item,
 * column-value, software-profile and product screens. Each method creates a CommandGroup, adds
 * Command entries and returns the group. An entry either routes to a controller action with an id
 * route value or runs a client-side onclick script. Several methods collect entries in a local
 * list, nest the edit links under a RollableCommand, then assign a copy of the list to Commands.
 * Arguments arrive as object and are converted through Command.GetIntFromObject, casts, string
 * comparison or bool.Parse, so callers must pass values of the expected shape. Some choices also
 * depend on the current person, the activation key, database properties, ApprovalSchemeModel and a
 * query on tColumn.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.ApprovalSchemes;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Mimerex.WebApp.Service.Common.Commands
{
    public partial class CommandGroupService : ICommandGroupService
    {
        /// <summary>
        /// Adds an Edit link only when param1 converts to a positive id. param2 picks the removal
        /// buttons: 1 adds Delete, 2 adds Restore, 3 adds both, and any other value adds neither.
        /// Both buttons call the same script function, with true for delete and false for restore.
        /// </summary>
        public CommandGroup OrganizationEditAndRecoverOrRemoveGroup(object param1, object param2)
        {
            CommandGroup coms = new CommandGroup(true);
            int id = Command.GetIntFromObject(param1);
            if (id > 0)
            {
                coms.Commands.Add(new Command(Localization.Edit, "Edit", "Organization", new { id = id }, new CommandIcon(null, "edit_20_regular"), true, true));
            }
            int recovOrRemove = Command.GetIntFromObject(param2);
            if (recovOrRemove == 1)
            {
                coms.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=removeOrRecoverOrganization(true);", new CommandIcon(null, "delete_20_regular")));
            }
            if (recovOrRemove == 2)
            {
                coms.Commands.Add(new Command(Localization.RestoreRemoved, "", "", null, "", "onclick=removeOrRecoverOrganization(false);", new CommandIcon(null, "delete_off_20_regular")));
            }
            if (recovOrRemove == 3)
            {
                coms.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=removeOrRecoverOrganization(true);", new CommandIcon(null, "delete_20_regular")));
                coms.Commands.Add(new Command(Localization.RestoreRemoved, "", "", null, "", "onclick=removeOrRecoverOrganization(false);", new CommandIcon(null, "delete_off_20_regular")));
            }

            return coms;
        }
        /// <summary>
        /// When param1 converts to a positive id, adds an Edit menu of three links that all carry
        /// that id. param2 = 1 calls removeOpeningHours and param2 = 2 calls removeOpeningHour.
        /// Both buttons share the same label and icon but call different script functions. Any
        /// other value adds no delete button.
        /// </summary>
        public CommandGroup EditAndRemoveOpeningHoursGroup(object param1, object param2)
        {
            CommandGroup coms = new CommandGroup(true);
            int id = Command.GetIntFromObject(param1);
            List<Command> list = new List<Command>();
            List<Command> comsEdit = new List<Command>();
            if (id > 0)
            {
                comsEdit.Add(new Command(Localization.Properties, "Edit", "OpeningHour", new { id = id }, null));
                comsEdit.Add(new Command(Localization.OpeningHours, "WeekOpeningHours", "OpeningHour", new { id = id }, null));
                comsEdit.Add(new Command(Localization.OpeningHoursExceptions, "OpeningHoursExceptions", "OpeningHour", new { id = id }, null));
                list.Add(new RollableCommand(Localization.Edit, new CommandIcon(null, "edit_20_regular"), comsEdit));
            }

            int recovOrRemove = Command.GetIntFromObject(param2);
            if (recovOrRemove == 1)
            {
                list.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=removeOpeningHours();", new CommandIcon(null, "delete_20_regular")));
            }
            if (recovOrRemove == 2)
            {
                list.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=removeOpeningHour();", new CommandIcon(null, "delete_20_regular")));
            }
            // The group's Commands are replaced by a copy of the local list, so any entries the
            // constructor put there are dropped.
            coms.Commands = list.ToList();
            return coms;
        }
        public CommandGroup AddTicketColumnGroup()
        {
            CommandGroup coms = new CommandGroup();
            coms.Commands.Add(new Command(Localization.Add, "", "", null, "", "onclick=addTicketColumn();", new CommandIcon(null, "add_circle_20_regular")));
            return coms;
        }
        public CommandGroup DeleteTicketColumnGroup()
        {
            CommandGroup coms = new CommandGroup(true);
            coms.Commands.Add(new Command(Localization.Remove2, "", "", null, "", "onclick=deleteTicketColumn();", new CommandIcon(null, "delete_20_regular")));
            return coms;
        }
        /// <summary>
        /// fromEditor is unboxed directly, so a null argument or a non-bool argument throws. The
        /// editor variant clicks the first element with the new-form-editor-new-button class
        /// through jQuery instead of calling createState.
        /// </summary>
        public CommandGroup CreateStateGroup(object fromEditor)
        {
            CommandGroup coms = new CommandGroup();
            if ((bool)fromEditor)
            {
                coms.Commands.Add(new Command(Localization.NewState, "", "", null, "", "onclick=$('.new-form-editor-new-button').first().click();", new CommandIcon(null, "add_circle_20_regular")));
                return coms;
            }
            else {
                coms.Commands.Add(new Command(Localization.NewState, "", "", null, "", "onclick=createState()", new CommandIcon(null, "add_circle_20_regular")));
                return coms;
            }
        }
        public CommandGroup EnterActivationKeyGroup()
        {
            CommandGroup coms = new CommandGroup();
            // The activation-key link is shown only to an admin whose current key is not a SaaS
            // key.
            if (PersonPrincipal.CurrentPerson.IsAdmin() && !ActivationHelper.Key.isSaasKey())
            { 
                coms.Commands.Add(new Command(Localization.EnterActivationKey, "EnterKey", "License", null, new CommandIcon(null, "key_20_regular"), false, false));
            }
            // && binds tighter than ||, so this is true when an admin has never sent a request, or
            // when the last request is older than 14 days. For example, a request sent 20 days ago
            // passes and one sent 3 days ago does not. With a null date the lifted < gives false,
            // so only the first branch can pass.
            if((PersonPrincipal.CurrentPerson.IsAdmin() && DbProperty.LicenseChange_Sent == null) || DbProperty.LicenseChange_Sent < DateTime.UtcNow.AddDays(-14))
            {
                coms.Commands.Add(new Command(Localization.RequestLicenseChange, "LicenseChange", "License", null, new CommandIcon(null, "arrow_autofit_up_20_regular"), false, false));
            }
            return coms;
        }
        /// <summary>
        /// param1 must be a comma-separated "objectId,id" string. For example, "1,42" gives
        /// objectId 1 and id 42. Text with no comma leaves parameters with one element, and then
        /// reading parameters[1] throws IndexOutOfRangeException. Create copy is always offered.
        /// </summary>
        public CommandGroup ApprovalSchemeOperationsGroup(object showDelete, object param1)
        {
            CommandGroup coms = new CommandGroup(true);
            string[] parameters = param1.ToString().Split(',');
            int objectId = Command.GetIntFromObject(parameters[0]);
            int id = Command.GetIntFromObject(parameters[1]);
            List<Command> list = new List<Command>();
            List<Command> comsEdit = new List<Command>();
            // The Edit menu needs both objectId 1 and a scheme that ApprovalSchemeModel allows to
            // be edited. Replace, further down, checks only objectId.
            if (objectId == 1 && ApprovalSchemeModel.CanBeEditedOrDeleted(id))
            {
                comsEdit.Add(new Command(Localization.Properties, "Edit", "ApprovalScheme", new { id = id }, null));
                comsEdit.Add(new Command(Localization.ApprovalItems, "ApprovalItems", "ApprovalScheme", new { id = id }, null));
                list.Add(new RollableCommand(Localization.Edit, new CommandIcon(null, "edit_20_regular"), comsEdit));
            }
            list.Add(new Command(Localization.CreateCopy, "", "", null, "", "onclick=approvalSchemeHelper.createCopyApprovalScheme();", new CommandIcon(null, "copy_20_regular")));

            if (objectId == 1)
                list.Add(new Command(Localization.Replace, "", "", null, "", "onclick=approvalSchemeHelper.replaceApprovalScheme();", new CommandIcon(null, "padding_right_20_regular")));
            // Matches only the exact string "true", case-sensitively. A boxed bool true is not a
            // string, so it does not match and no Delete is added.
            if ("true".Equals(showDelete))
            {
                list.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=approvalSchemeHelper.deleteApprovalScheme();", new CommandIcon(null, "delete_20_regular")));
            }
            coms.Commands = list.ToList(); ;
            return coms;
        }
        /// <summary>
        /// param1 is the scheme id and param2 the default flag. Edit depends on
        /// ApprovalSchemeModel.CanBeEditedOrDeleted, while Delete depends only on param2 converting
        /// to 0.
        /// </summary>
        public CommandGroup ApprovalSchemeDetailGroup(object param1, object param2)
        {
            CommandGroup coms = new CommandGroup(true);
            int approvalSchemeId = Command.GetIntFromObject(param1);
            int isDefault = Command.GetIntFromObject(param2);
            List<Command> list = new List<Command>();
            List<Command> comsEdit = new List<Command>();
            if (ApprovalSchemeModel.CanBeEditedOrDeleted(approvalSchemeId))
            {
                comsEdit.Add(new Command(Localization.Properties, "Edit", "ApprovalScheme", new { id = approvalSchemeId }, null));
                comsEdit.Add(new Command(Localization.ApprovalItems, "ApprovalItems", "ApprovalScheme", new { id = approvalSchemeId }, null));
                list.Add(new RollableCommand(Localization.Edit, new CommandIcon(null, "edit_20_regular"), comsEdit));
            }
            if (isDefault == 0)
            {
                list.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=deleteApprovalScheme();", new CommandIcon(null, "delete_20_regular")));
            }

            coms.Commands = list.ToList();
            return coms;
        }
        public CommandGroup AddApprovalSchemeGroup()
        {
            CommandGroup coms = new CommandGroup();
            coms.Commands.Add(new Command(Localization.NewSchema, "Create", "ApprovalScheme", null, new CommandIcon(null, "add_circle_20_regular")));
            return coms;
        }
        public CommandGroup AddApprovalItemGroup()
        {
            CommandGroup coms = new CommandGroup();
            coms.Commands.Add(new Command(Localization.NewApprovalItem, "", "", null, "", "onclick=approvalItemHelper.addApprovalItem();", new CommandIcon(null, "add_circle_20_regular")));
            return coms;
        }
        public CommandGroup ApprovalItemsOperationsGroup(object param1)
        {

            CommandGroup coms = new CommandGroup(true);
            // The pattern test is true only for a boxed bool. So the Edit button appears for a
            // boxed true and is skipped for false, null or any other type. Delete is always added.
            if (param1 is bool? && (bool?)param1 == true)
            {
                coms.Commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick=approvalItemHelper.editApprovalItem();", new CommandIcon(null, "edit_20_regular")));
            }
            coms.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=approvalItemHelper.deleteApprovalItems();", new CommandIcon(null, "delete_20_regular")));

            return coms;
        }
        /// <summary>
        /// Each arrow needs its own argument to be a boxed true. The up button calls
        /// moveItems(false) and the down button calls moveItems(true).
        /// </summary>
        public CommandGroup MoveApprovalItemsGroup(object showUpArrow, object showDownArrow)
        {
            CommandGroup coms = new CommandGroup(true);
            if (showUpArrow is bool? && (bool?)showUpArrow == true)
            {
                coms.Commands.Add(new Command(Localization.Up, "", "", null, "", "onclick=approvalItemHelper.moveItems(false);", new CommandIcon(null, "arrow_up_20_regular")));
            }
            if (showDownArrow is bool? && (bool?)showDownArrow == true)
            {
                coms.Commands.Add(new Command(Localization.Down, "", "", null, "", "onclick=approvalItemHelper.moveItems(true);", new CommandIcon(null, "arrow_down_20_regular")));
            }
            return coms;
        }
        public CommandGroup CreateCustomItemGroup()
        {
            CommandGroup coms = new CommandGroup();
            coms.Commands.Add(new Command(Localization.NewCustomItem, "Create", "CustomItem", null, new CommandIcon(null, "add_circle_20_regular")));
            return coms;
        }
        public CommandGroup DeleteCustomItemGroup(object param1)
        {
            CommandGroup coms = new CommandGroup(true);
            // param1 is written inside quotes in the script through string interpolation, so the
            // client receives it as a string. A null value becomes an empty string.
            coms.Commands.Add(new Command(Localization.Delete2, "", "", null, "", $"onclick=deleteCustomItem('{param1}');", new CommandIcon(null, "delete_20_regular")));
            return coms;
        }
        /// <summary>
        /// item is converted to the custom-item id used by every link and by the delete script.
        /// Here the id is written without quotes, unlike in DeleteCustomItemGroup.
        /// </summary>
        public CommandGroup EditAndDeleteCustomItemGroup(object item, object showEditValues)
        {
            CommandGroup coms = new CommandGroup(true);
            int custormItemId = Command.GetIntFromObject(item);
            List<Command> list = new List<Command>();
            // showEditValues is turned into text and parsed. Only "True" or "False", in any letter
            // case, pass. Other text throws FormatException and null throws
            // NullReferenceException. True gives an Edit menu that also holds the value-list link;
            // false gives a single Edit link.
            if (bool.Parse(showEditValues.ToString()))
            {
                List<Command> comsEdit = new List<Command>();
                comsEdit.Add(new Command(Localization.Properties, "Edit", "CustomItem", new { id = custormItemId }, null));
                comsEdit.Add(new Command(Localization.ValueList, "ColumnValues", "CustomItem", new { id = custormItemId }, null));
                list.Add(new RollableCommand(Localization.Edit, new CommandIcon(null, "edit_20_regular"), comsEdit));
            }
            else
            {
                list.Add(new Command(Localization.Edit, "Edit", "CustomItem", new { id = custormItemId }, new CommandIcon(null, "edit_20_regular")));
            }
            // The query runs on every call. Items whose id is in the returned list get no Delete
            // button.
            List<int> noDeleteColumns = GetIdsNoDeleteCustomItems();
            if (!noDeleteColumns.Contains(custormItemId))
            {
                list.Add(new Command(Localization.Delete2, "", "", null, "", $"onclick=deleteCustomItem({custormItemId});", new CommandIcon(null, "delete_20_regular")));
            }
            coms.Commands = list.ToList();
            return coms;
        }
        /// <summary>
        /// Returns the iColumnId of the tColumn rows whose sColumn matches one of four fixed names.
        /// The result can hold zero to many ids, and an empty list means no item is protected. The
        /// query runs on the scoped connection and inside its transaction, and the scope is
        /// disposed when the using block ends.
        /// </summary>
        public List<int> GetIdsNoDeleteCustomItems()
        {
            using (ScopeInfo sc = ConnectionScope.Get())
            {
                return sc.Connection.Query<int>(@"
                SELECT iColumnId 
                FROM tColumn
                WHERE sColumn IN ('Weight', 'ThreatOccurrenceLikelihood', 'ProbabilityOfVulnerabilityBeingExploited', 'RiskLevel')", transaction: sc.Transaction).ToList();
            }
        }
        /// <summary>
        /// Adds a single New value button that calls addColumnValue on the client.
        /// </summary>
        public CommandGroup NewColumnVaueGroup()
        {
            CommandGroup coms = new CommandGroup();
            coms.Commands.Add(new Command(Localization.NewValue, "", "", null, "", "onclick=addColumnValue();", new CommandIcon(null, "add_circle_20_regular")));
            return coms;
        }
        /// <summary>
        /// Both buttons work through client script; nothing here passes an id to them.
        /// </summary>
        public CommandGroup EditAndRemoveColumnValueGroup()
        {
            CommandGroup coms = new CommandGroup(true);
            coms.Commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick=editColumnValue();", new CommandIcon(null, "edit_20_regular")));
            coms.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=deleteColumnValue();", new CommandIcon(null, "delete_20_regular")));
            return coms;
        }
        public CommandGroup MoveColumnValueGroup(object columnHelper)
        {
            CommandGroup coms = new CommandGroup();
            // The cast throws InvalidCastException for any other type, and a null argument throws
            // when the first flag is read. Each true flag adds one button. The fifth constructor
            // argument gives each button its own name, such as moveUp.
            CustomItemColumnValuesHelper columnValue = (CustomItemColumnValuesHelper)columnHelper;
            if (columnValue.ShowPrevNode)
            {
                coms.Commands.Add(new Command(Localization.MoveUp, "", "", null, "moveUp", "onclick=sendUpdate('prevNode');", new CommandIcon(null, "arrow_up_20_regular")));
            }
            if (columnValue.ShowNextNode)
            {
                coms.Commands.Add(new Command(Localization.MoveDown, "", "", null, "moveDown", "onclick=sendUpdate('nextNode');", new CommandIcon(null, "arrow_down_20_regular")));
            }
            // ShowNextParent adds Increase level with a left arrow, and ShowInner adds Decrease
            // level with a right arrow. Each sends its own key to sendUpdate.
            if (columnValue.ShowNextParent)
            {
                coms.Commands.Add(new Command(Localization.IncreaseLevel, "", "", null, "increaseLevel", "onclick=sendUpdate('nextParent');", new CommandIcon(null, "arrow_left_20_regular")));
            }
            if (columnValue.ShowInner)
            {
                coms.Commands.Add(new Command(Localization.DecreaseLevel, "", "", null, "decreaseLevel", "onclick=sendUpdate('inner');", new CommandIcon(null, "arrow_right_20_regular")));
            }
            return coms;
        }
        /// <summary>
        /// The Edit menu is built whatever param converts to, with no positive-id check. The delete
        /// script is the same one the multi-select group uses.
        /// </summary>
        public CommandGroup SelectedSWProfileGroup(object param)
        {
            CommandGroup coms = new CommandGroup(true);
            int id = Command.GetIntFromObject(param);
            List<Command> list = new List<Command>();
            List<Command> comsEdit = new List<Command>();
            comsEdit.Add(new Command(Localization.Properties, "Edit", "SWProfile", new { id = id }, null));
            comsEdit.Add(new Command(Localization.Products, "Products", "SWProfile", new { id = id }, null));
            list.Add(new RollableCommand(Localization.Edit, new CommandIcon(null, "edit_20_regular"), comsEdit));
            list.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=deleteSWProfile();", new CommandIcon(null, "delete_20_regular")));
            coms.Commands = list.ToList();
            return coms;
        }
        /// <summary>
        /// Offers only Delete when several profiles are selected, because the edit links need a
        /// single id.
        /// </summary>
        public CommandGroup MultiSelectedSWProfileGroup()
        {
            CommandGroup coms = new CommandGroup(true);
            coms.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=deleteSWProfile();", new CommandIcon(null, "delete_20_regular")));
            return coms;
        }
        public CommandGroup NewSWProfileGroup()
        {
            CommandGroup coms = new CommandGroup();
            coms.Commands.Add(new Command(Localization.NewProfile, "Create", "SWProfile", null, new CommandIcon(null, "add_circle_20_regular")));
            return coms;
        }
        /// <summary>
        /// Both buttons run client scripts: Add calls addProduct and Subprofiles calls
        /// manageSubprofiles.
        /// </summary>
        public CommandGroup AddProductOrProfileGroup()
        {
            CommandGroup coms = new CommandGroup();
            coms.Commands.Add(new Command(Localization.Add, "", "", null, "", "onclick=addProduct();", new CommandIcon(null, "add_circle_20_regular")));
            coms.Commands.Add(new Command(Localization.Subprofiles, "", "", null, "", "onclick=manageSubprofiles();", new CommandIcon(null, "content_view_gallery_20_regular")));
            return coms;
        }
        /// <summary>
        /// Builds a rollable group headed by the ChangeProductPresence command and marks it to
        /// appear in the context menu. Its children come from the command service.
        /// </summary>
        public CommandGroup EditProductGroup()
        {
            Command command = new Command(Localization.ChangeProductPresence, new CommandIcon(null, "edit_20_regular"));
            CommandGroup commandGroup = new CommandGroup(CommandGroupType.Rollable, command);
            commandGroup.ShowInContextMenu = true;
            // Entries whose Action is "FILLER" are filtered out, and the filtered copy replaces
            // the group's Commands list.
            commandGroup.Commands = _commandService.GetCommandFor(Command.CommandsFor.ProductPresenceChange).Where(coms => coms.Action != "FILLER").ToList();
            return commandGroup;
        }
        public CommandGroup RemoveProductGroup()
        {
            // A single Remove button that calls removeProduct on the client.
            CommandGroup coms = new CommandGroup(true);
            coms.Commands.Add(new Command(Localization.Remove2, "", "", null, "", "onclick=removeProduct();", new CommandIcon(null, "delete_20_regular")));
            return coms;
        }
    }
}
