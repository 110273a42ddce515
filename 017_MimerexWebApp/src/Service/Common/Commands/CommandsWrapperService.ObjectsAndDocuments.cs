/*
 * Builds the command sets that list and detail screens for objects, applications, scripts,
 * documents, data queries, webhooks and related settings show. Each method returns a new
 * CommandsWrapper, filling its General, Second, ContextMenu and Others sections with groups
 * fetched by predefined key from _commandGroupService. Parameters arrive loosely typed, either as
 * the typed helper object or as text that JsonConvert can deserialize into it, or as scalars read
 * through Command.GetIntFromObject and Command.GetBoolFromObject. Selection state, ids, module
 * activation and the current person's rights decide which groups are added. Groups show in the
 * order they are added to a section, and no state is kept between calls.
 */
using System;
using System.Linq;
using Mimerex.Global;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Infrastructure;
using Newtonsoft.Json;
using NPOI.Util;
using Mimerex.WebApp.Resources;
using static Mimerex.API.SD.Ticket;
using Mimerex.WebApp.Service.Common.Commands;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;

namespace Mimerex.WebApp.Service.Common.Commands
{
    public partial class CommandsWrapperService : ICommandsWrapperService
    {
        #region Generate various commands sections
        /// <summary>
        /// Builds the object list commands. The main group depends on the selection: several
        /// selected objects give bulk actions, and a single non-zero first id gives the one-object
        /// group. Without a usable helper, only the display-type and navigation groups further down
        /// can be added.
        /// </summary>
        private CommandsWrapper CommandsForObjectsTableIndex(object detailHelper)
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();

            // A helper already typed by the caller is used as is. Otherwise its ToString() text is
            // deserialized, so serialized JSON is also accepted.
            ObjectDetailPropertiesHelper helper = detailHelper as ObjectDetailPropertiesHelper;
            if (helper == null)
                helper = JsonConvert.DeserializeObject<ObjectDetailPropertiesHelper>(detailHelper.ToString());

            // Deserialization can yield null, for example from the JSON text "null". In that case
            // this whole block is skipped, and the checks below then work through the
            // null-conditional operator.
            if (helper != null)
            {
                // This is a placeholder that is replaced only in the two cases below. If neither
                // case matches, whether anything is added depends on the Any() check further down.
                CommandGroup commands = new CommandGroup();
                // With single selection, ObjectIds must hold at least one entry for First(). A
                // first id of 0 means nothing is selected and leaves the placeholder in place.
                if (helper.MultipleSelection)
                    commands = _commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectsIndexBulkActions, helper);
                else if (helper.ObjectIds.First() != 0)
                    commands = _commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectIndex, helper);

                // Import/export Object Template
                if (helper.IsTemplate && !helper.MultipleSelection)
                    commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ImportExportObjectTemplatesGroup, helper));

                // An empty group is never added. While a detail view is open, the object commands
                // go to the context menu instead of the second toolbar section.
                if (commands.Commands.Any())
                {
                    if (!helper.IsDetailOpened)
                        commandsWrapper.SecondSection.Groups.Add(commands);
                    else
                        commandsWrapper.ContextMenuSection.Groups.Add(commands);
                }
            }


            // With a null helper the first operand is true, so the display-type group is added and
            // helper.IsTemplate is never dereferenced. In a ticket list (TicketList true) the
            // group is added only for templates. For example, TicketList=true and IsTemplate=false
            // adds nothing here.
            if (helper?.TicketList != true || helper.IsTemplate)
                commandsWrapper.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectsDisplayType, false));

            // Navigation commands are added when there is no helper or the helper is not a
            // template. For templates they are left out.
            if (helper?.IsTemplate != true)
                commandsWrapper.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectsNavigationCommands));

            return commandsWrapper;
        }

        /// <summary>
        /// The print-preview group gets confirmType unchanged. The decision about what it means is
        /// left to the command-group service.
        /// </summary>
        private CommandsWrapper CommandsForObjectPrintPreview(object confirmType)
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();
            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SendOrPrintObjectPreview, confirmType));
            return commandsWrapper;
        }

        /// <summary>
        /// Unlike the object helper, a null result from deserialization is not checked here. The
        /// helper must therefore resolve to an object before ApplicationId is read.
        /// </summary>
        private CommandsWrapper CommandsForApplicationsIndex(object helperParam)
        {
            ApplicationsHelper helper = helperParam as ApplicationsHelper ?? JsonConvert.DeserializeObject<ApplicationsHelper>(helperParam.ToString());
            CommandsWrapper commandsWrapper = new CommandsWrapper();

            // Creating an application is offered if at least one of the two modules is activated.
            // Neither activated means no group in the general section.
            if (Activation.IsModuleActivated(ModuleInfo.ModuleId.CMDBModule)
                || Activation.IsModuleActivated(ModuleInfo.ModuleId.SWUPackagesModule))
            {
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewApplication));
            }

            // An ApplicationId of 0 means no row is selected, so the selection commands are
            // skipped.
            if (helper.ApplicationId != 0)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ApplicationSelected, helper));
            }
            // Import/export is added whether or not an application is selected, and it receives
            // the raw id, which may be 0.
            commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ImportExportApplication, helper.ApplicationId));
            return commandsWrapper;
        }
        /// <summary>
        /// This is the single-application counterpart of CommandsForApplicationsIndex. It offers no
        /// creation, puts the selection group in the general section, and passes an extra true flag
        /// to the import/export group.
        /// </summary>
        private CommandsWrapper CommandsForApplicationIndex(object helperParam)
        {
            ApplicationsHelper helper = helperParam as ApplicationsHelper ?? JsonConvert.DeserializeObject<ApplicationsHelper>(helperParam.ToString());
            CommandsWrapper commandsWrapper = new CommandsWrapper();

            if (helper.ApplicationId != 0)
            {
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ApplicationSelected, helper));
            }
            commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ImportExportApplication, helper.ApplicationId, true));
            return commandsWrapper;
        }


        /// <summary>
        /// The id is converted with Command.GetIntFromObject. A result of 0 is treated as nothing
        /// selected, so only the creation group appears.
        /// </summary>
        private CommandsWrapper CommandsForScriptsIndex(object id)
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();
            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewScript));

            if (Command.GetIntFromObject(id) != 0)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SelectedScript));
            }
            return commandsWrapper;
        }
        /// <summary>
        /// The edit screen has no conditions and gets a single fixed group.
        /// </summary>
        private CommandsWrapper CommandsForScriptEdit()
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();
            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditScript));
            return commandsWrapper;
        }

        /// <summary>
        /// The save group is unconditional. The results group is added only when showExecute
        /// converts to true through Command.GetBoolFromObject.
        /// </summary>
        private CommandsWrapper CommandsForCodeEditor(object showExecute)
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();
            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.CodeEditorSave));

            if (Command.GetBoolFromObject(showExecute))
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.CodeEditorResults));
            }
            return commandsWrapper;
        }

        /// <summary>
        /// param1 is read as the selected id, and 0 means nothing is selected. When an id is
        /// present, both raw parameters are forwarded to the edit/delete group unchanged.
        /// </summary>
        private CommandsWrapper CommandsForSccmConnectionsIndex(object param1, object param2)
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();
            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddSccmConnection));

            if (Command.GetIntFromObject(param1) != 0)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditDeleteSccmConnection, param1, param2));
            }
            return commandsWrapper;
        }

        /// <summary>
        /// Only param1 decides whether a folder is selected. Only param2 is handed on to the edit
        /// group.
        /// </summary>
        private CommandsWrapper CommandsForDocumentFoldersIndex(object param1, object param2)
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();
            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddDocumentFolder));

            if (Command.GetIntFromObject(param1) != 0)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditDocumentFolder, param2));
            }
            return commandsWrapper;
        }

        /// <summary>
        /// This follows the same pattern as the folder list. param1 gates the edit/delete group,
        /// and param2 is its argument.
        /// </summary>
        private CommandsWrapper CommandsForDocumentFolderRightsIndex(object param1, object param2)
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();
            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddDocumentFolderRight));

            if (Command.GetIntFromObject(param1) != 0)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditDeleteDocumentFolderRight, param2));
            }
            return commandsWrapper;
        }

        /// <summary>
        /// param1 carries the ticket id and param2 the TicketIndexHelper or its JSON. The current
        /// person's right to cancel an approval on that ticket chooses between two layouts.
        /// </summary>
        private CommandsWrapper CommandsForTicketIndexApprovals(object param1, object param2)
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();

            int ticketId = Command.GetIntFromObject(param1);
            bool canPersonCancelApproval = Mimerex.WebApp.Models.Database.tHdTicket.canPersonCancelApproval(ticketId, PersonPrincipal.CurrentPersonId);
            Mimerex.API.Common.Model.Database.tHdTicket ticket = Mimerex.API.SD.Ticket.GetById(ticketId);

            TicketIndexHelper helper = param2 as TicketIndexHelper;
            if (helper == null)
                helper = JsonConvert.DeserializeObject<TicketIndexHelper>(param2.ToString());

            // The id from param1 overwrites any TicketId that came with the helper, so the groups
            // below see the ticket the caller named.
            helper.TicketId = ticketId;

            // A reduced layout is used only when both conditions hold: the person may cancel the
            // approval and at least one item is selected. Otherwise the full ticket group is
            // built.
            if (canPersonCancelApproval && helper.SelectedCount > 0)
            {
                //Get only cancel approval group with ShowInContextMenu = true for the ticket
                CommandGroup cancelApproval = _commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.CancelApprovalItem);
                // The flags differ on purpose between the two groups. The cancel-approval group is
                // marked for the context menu and the short object commands are not, so only the
                // cancel action shows there.
                cancelApproval.ShowInContextMenu = true;
                commandsWrapper.GeneralSection.Groups.Add(cancelApproval);

                //And get ONLY the object commands without cancel approval
                CommandGroup objectShortCommands = _commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.TicketIndexShort, helper, helper.IsInDetail);
                objectShortCommands.ShowInContextMenu = false;
                commandsWrapper.SecondSection.Groups.Add(objectShortCommands);
            }
            else
            {
                // The full group is built from TicketDetailsModel.Get(ticketId) instead of the
                // helper. The helper contributes only IsInDetail.
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.TicketIndex, TicketDetailsModel.Get(ticketId), helper.IsInDetail));
            }

            return commandsWrapper;
        }

        /// <summary>
        /// A non-zero id enables the selection group. The group receives the id and linkBehaviorId
        /// as passed in.
        /// </summary>
        private CommandsWrapper CommandsForLinkTypesIndex(object id, object linkBehaviorId)
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();
            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewLinkType));

            if (Command.GetIntFromObject(id) != 0)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SelectedLinkType, id, linkBehaviorId));
            }
            return commandsWrapper;
        }

        /// <summary>
        /// This helper is always deserialized from ToString() without first trying a cast. The
        /// parameter must therefore produce JSON text.
        /// </summary>
        private CommandsWrapper CommandsForAMIconsIndex(object helperJson)
        {
            AMIconsHelper helper = JsonConvert.DeserializeObject<AMIconsHelper>(helperJson.ToString());
            CommandsWrapper commandsWrapper = new CommandsWrapper();
            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewAMIcon));

            // The selection group appears for a multi-selection or when a single icon id is
            // present.
            if (helper.Multiselect || helper.IconId.HasValue)
            {
                // A multi-selection is always treated as deletable. A single icon counts as
                // deletable only if it is neither a system icon nor in use. For example,
                // System=false and IsUsed=true gives false.
                bool onlyDeleteable = helper.Multiselect ? true : (!helper.System && !helper.IsUsed);

                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AMIconSelected, helper.Multiselect, onlyDeleteable));
            }

            return commandsWrapper;
        }

        /// <summary>
        /// Like the icon helper, this one is deserialized from ToString() with no cast attempt.
        /// ShowNewButton controls creation, and selection is recognized by Multiselect or a present
        /// KindId.
        /// </summary>
        private CommandsWrapper CommandsForPropertyDefinitions(object helperJson)
        {
            PropertyDefinitionsHelper helper = JsonConvert.DeserializeObject<PropertyDefinitionsHelper>(helperJson.ToString());
            CommandsWrapper commandsWrapper = new CommandsWrapper();

            if (helper.ShowNewButton)
            {
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewProperty));
            }

            if (helper.Multiselect || helper.KindId.HasValue)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.PropertySelected, helper));
            }

            return commandsWrapper;
        }

        /// <summary>
        /// Both groups are unconditional. countSelected is passed on, so the edit/delete group
        /// itself must handle a count of zero.
        /// </summary>
        private CommandsWrapper CommandsForPropertySecurity(object countSelected)
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();
            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddPropertySecurity));
            commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditDeletePropertySecurity, countSelected));
            return commandsWrapper;
        }

        private CommandsWrapper CommandsForMyAssetIndex()
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();
            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ChangeMyAssetDisplayMode));
            return commandsWrapper;
        }

        /// <summary>
        /// Read rights on the node are checked with the converted id. The group still receives the
        /// original id and openNewPage objects unchanged.
        /// </summary>
        private CommandsWrapper CommandsForMyAssetDisplay(object id, object openNewPage)
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();
            int objectId = Command.GetIntFromObject(id);

            if (PersonPrincipal.CurrentPerson.HaveNodeRights(objectId, tPerson.NodeRights.Read))
            {
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.MyAssetDisplay, id, openNewPage));
            }

            return commandsWrapper;
        }

        /// <summary>
        /// A non-zero param1 marks a selected rule and is forwarded to the edit/delete group.
        /// </summary>
        private CommandsWrapper CommandsForRelatedTicketRulesIndex(object param1)
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();
            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewRelatedTicketRule));

            if (Command.GetIntFromObject(param1) != 0)
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditDeleteRelatedTicketRule, param1));

            return commandsWrapper;
        }

        /// <summary>
        /// This builds commands for the child-objects tab of an object detail. Its helper is
        /// resolved by cast or JSON, like the other object helpers.
        /// </summary>
        private CommandsWrapper CommandsForObjectDetailChildOjects(object detailHelper)
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();

            ObjectDetailChildObjectsHelper helper = detailHelper as ObjectDetailChildObjectsHelper;
            if (helper == null)
                helper = JsonConvert.DeserializeObject<ObjectDetailChildObjectsHelper>(detailHelper.ToString());

            // On a separate page a show-tree command is added. It is given the first object id
            // (null if ObjectIds is null) and the template flag.
            if (helper.IsOnNewPage)
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectDetailShowTree, helper.ObjectIds?.FirstOrDefault(), helper.IsTemplate));

            // When children are selected, the Others section gets two groups, one labeled for the
            // selected children and one for this object. Without a selection it gets just the full
            // group for this object.
            if (helper.SelectedCount > 0)
            {
                // The ids are reassigned on the copy, not on helper. This way helper still
                // describes the current object for the second group below.
                ObjectDetailChildObjectsHelper selectedChildObjectsHelper = helper.Copy();
                selectedChildObjectsHelper.ObjectIds = selectedChildObjectsHelper.SelectedObjectIds;
                selectedChildObjectsHelper.ClassIds = selectedChildObjectsHelper.SelectedClassIds;
                selectedChildObjectsHelper.CommandsForDetail = true;

                commandsWrapper.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectIndexShort, selectedChildObjectsHelper, Localization.SelectedChildObjects));
                commandsWrapper.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectIndexShort, helper, Localization.ThisObject, false));
            }
            else
            {
                commandsWrapper.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectIndex, helper, Localization.ThisObject));
            }
            return commandsWrapper;
        }


        /// <summary>
        /// This builds commands for the attachments tab of an object detail. The show-tree logic is
        /// the same as in the child-objects tab.
        /// </summary>
        private CommandsWrapper CommandsForObjectDetailAttachments(object detailHelper)
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();

            ObjectDetailAttachmentsHelper helper = detailHelper as ObjectDetailAttachmentsHelper;
            if (helper == null)
                helper = JsonConvert.DeserializeObject<ObjectDetailAttachmentsHelper>(detailHelper.ToString());

            if (helper.IsOnNewPage)
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectDetailShowTree, helper.ObjectIds?.FirstOrDefault(), helper.IsTemplate));

            CommandGroup attachments = _commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectDetailAttachments, helper);
            // The attachments group is added only if it holds at least one command. An empty group
            // would otherwise leave a blank section.
            if (attachments.Commands.Any())
                commandsWrapper.SecondSection.Groups.Add(attachments);

            // The short object group labeled as this object is always added here, with the same
            // trailing false used for the unselected group in the child-objects tab.
            commandsWrapper.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectIndexShort, helper, Localization.ThisObject, false));

            return commandsWrapper;
        }

        /// <summary>
        /// Creation needs both the helper's ShowNewButton flag and the user's permission to change
        /// at least one document folder. That permission comes from a DocumentFolderService created
        /// for this call.
        /// </summary>
        private CommandsWrapper CommandsForDocumentsIndex(object helper)
        {
            DocumentsHelper helperDocuments = helper is DocumentsHelper ? (DocumentsHelper)helper : JsonConvert.DeserializeObject<DocumentsHelper>(helper.ToString());
            CommandsWrapper commandsWrapper = new CommandsWrapper();

            DocumentFolderService documentFolderService = new DocumentFolderService();
            if (helperDocuments.ShowNewButton && documentFolderService.CanUserChangeAnyDocumentFolder())
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewDocument));

            // A selection shows the document's commands, and no selection shows the navigation
            // commands instead. Exactly one of the two groups is added.
            if (helperDocuments.Selected)
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.DocumentSelected, helperDocuments, false));
            }
            else
            {
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.DocumentsNavigationCommands));
            }

            return commandsWrapper;
        }

        /// <summary>
        /// The helper is forwarded without being cast or deserialized. The DocumentSelected group
        /// receives whatever form the caller supplied.
        /// </summary>
        private CommandsWrapper CommandsForDocumentDetail(object helper)
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();
            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.DocumentSelected, helper, false));

            return commandsWrapper;
        }

        private CommandsWrapper CommandsForDocumentsDetailAttachments(object helper)
        {
            DocumentsHelper helperDocuments = helper is DocumentsHelper ? (DocumentsHelper)helper : JsonConvert.DeserializeObject<DocumentsHelper>(helper.ToString());
            CommandsWrapper commandsWrapper = new CommandsWrapper();

            // ChangePermissions gates the add-attachment group. It is also passed into the
            // DocumentSelected group, so both reflect the same permission.
            if (helperDocuments.ChangePermissions)
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddDocumentAttachment));

            commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.DocumentSelected, helperDocuments, helperDocuments.ChangePermissions));

            return commandsWrapper;
        }

        private CommandsWrapper CommandsForDocumentsDetailObjects(object helper)
        {
            DocumentsHelper helperDocuments = helper is DocumentsHelper ? (DocumentsHelper)helper : JsonConvert.DeserializeObject<DocumentsHelper>(helper.ToString());
            // When the helper carries an id, it is reloaded from the database before any group
            // reads it. Without an id, the values as sent are used.
            if (helperDocuments.Id.HasValue)
                helperDocuments.LoadFromDB();

            CommandsWrapper commandsWrapper = new CommandsWrapper();

            // Add and remove are both added without a permission check here. The remove group
            // receives the reloaded helper.
            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddObjectDocument));
            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.RemoveObjectDocument, helperDocuments));
            commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.DocumentSelected, helperDocuments, true));


            return commandsWrapper;
        }

        private CommandsWrapper CommandsForDocumentsDetailLicenses(object helper)
        {
            DocumentsHelper helperDocuments = helper is DocumentsHelper ? (DocumentsHelper)helper : JsonConvert.DeserializeObject<DocumentsHelper>(helper.ToString());
            // This reloads from the database in the same way as the objects tab, so SelectedItem
            // and the document data come from storage when an id is present.
            if (helperDocuments.Id.HasValue)
                helperDocuments.LoadFromDB();

            CommandsWrapper commandsWrapper = new CommandsWrapper();
            // Add and remove license links are offered only to a person who may modify at least
            // one license. The DocumentSelected group below is added regardless.
            if (PersonPrincipal.CurrentPerson.UserCanModifyAnyLicenses())
            {
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddLicenseDocument));
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.RemoveLicenseDocument, helperDocuments.SelectedItem));
            }
            commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.DocumentSelected, helperDocuments, true));

            return commandsWrapper;
        }

        private CommandsWrapper CommandsForDataQueriesIndex(object helper)
        {
            DataQueriesHelper helperQueries = helper is DataQueriesHelper ? (DataQueriesHelper)helper : JsonConvert.DeserializeObject<DataQueriesHelper>(helper.ToString());
            CommandsWrapper commandsWrapper = new CommandsWrapper();

            // ShowNew gates creation, and a SelectedCount above 0 adds the selection group, which
            // receives the helper.
            if (helperQueries.ShowNew)
                commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewDataQuery));

            if (helperQueries.SelectedCount > 0)
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SelectedDataQuery, helperQueries));

            return commandsWrapper;

        }

        private CommandsWrapper CommandsForDataQueryPermmissions(object selected)
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();

            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddDataQueryPermission));

            // Deletion is offered only when selected converts to true. Adding a permission is
            // always available.
            if (Command.GetBoolFromObject(selected))
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.DeleteDataQueryPermission));

            return commandsWrapper;
        }

        /// <summary>
        /// Both parameters go unchanged to a single result group.
        /// </summary>
        private CommandsWrapper CommandsForDataQueryResult(object id, object queries)
        {
            CommandsWrapper commandsWrapper = new CommandsWrapper();
            commandsWrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.DataQueryResult, id, queries));
            return commandsWrapper;
        }

        private CommandsWrapper CommandsForWebhooksIndex(object helper)
        {
            WebhooksHelper helperWebhooks = helper is WebhooksHelper ? (WebhooksHelper)helper : JsonConvert.DeserializeObject<WebhooksHelper>(helper.ToString());
            CommandsWrapper commandsWrapper = new CommandsWrapper();

            // GetValueOrDefault(0) turns a missing id into 0, so both null and non-positive ids
            // add nothing. For example, a WebhookId of 5 adds the group and null does not.
            if (helperWebhooks.WebhookId.GetValueOrDefault(0) > 0)
                commandsWrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.DeleteAndAllowOrForbidWebhook, helperWebhooks));

            return commandsWrapper;
        }
        #endregion
    }
}
