/*
 * Builds the toolbar and context-menu command groups for property security, documents and
 * attachments, data queries, inheritance, webhooks, advanced settings and software-license
 * filtering. Each method creates a new CommandGroup and fills it with Command objects. A command
 * either names an action and controller to open, or carries an onclick string that calls a
 * client-side helper such as documentsHelper or gridHelper. Several methods take dynamic arguments
 * and cast them to helper models whose flags (permissions, selection count, enabled or removed
 * state) decide which commands are added. The methods share no state and can be called in any
 * order.
 */
using Mimerex.API.AM;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.AM.SoftwareLicenses;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Service.Common.Commands
{
    public partial class CommandGroupService : ICommandGroupService
    {
        #region Property security

        /// <summary>
        /// Always returns a single Add command; the client helper opens the right editor, so no
        /// route values are passed.
        /// </summary>
        private CommandGroup AddPropertySecurityGroup()
        {
            CommandGroup group = new CommandGroup();

            group.Commands.Add(new Command(Localization.Add, "", "", null, "", "onclick=propertyDefinitionSecurityHelper.addRight();",
                new CommandIcon(null, "add_circle_20_regular")));

            return group;
        }

        /// <summary>
        /// Selection count decides the commands: 1 gives Edit and Delete, 3 gives Delete only, and
        /// 0 or a negative count gives an empty group.
        /// </summary>
        private CommandGroup EditDeletePropertySecurityGroup(dynamic count)
        {
            CommandGroup group = new CommandGroup();

            // The count arrives as a dynamic value, so it is converted to an int before the
            // comparisons below.
            int selectedCount = Command.GetIntFromObject(count);

            if (selectedCount == 1)
            {
                group.Commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick=propertyDefinitionSecurityHelper.editRight();",
                    new CommandIcon(null, "edit_20_regular")));
            }

            if (selectedCount > 0)
            {
                group.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=propertyDefinitionSecurityHelper.deleteRight();",
                    new CommandIcon(null, "delete_20_regular")));
            }

            return group;
        }

        #endregion

        #region Documents

        /// <summary>
        /// Opens the Edit action of AMDocument, passing an empty commands list as a route value.
        /// </summary>
        private CommandGroup NewDocumentGroup()
        {
            CommandGroup group = new CommandGroup();

            group.Commands.Add(new Command(Localization.NewDocument, "Edit", "AMDocument", new { commands = new List<int>() },
                new CommandIcon(null, "add_circle_20_regular"), true, true, false));

            return group;
        }

        /// <summary>
        /// Casts the dynamic helper directly, so the argument must already be a DocumentsHelper or
        /// the cast throws at runtime.
        /// </summary>
        private CommandGroup DocumentSelectedGroup(dynamic helperClass, dynamic gridInDetail)
        {
            DocumentsHelper helper = (DocumentsHelper)helperClass;
            CommandGroup group = new CommandGroup(false);

            List<Command> commands = new List<Command>();

            // Permission and removed flags combine as follows: ChangePermissions with
            // Removed=false gives Edit only, RemovePermissions with Removed=false adds Delete, and
            // ChangePermissions with Removed=true gives Edit and RestoreRemoved but never Delete.
            if (helper.ChangePermissions)
            {
                commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick=documentsHelper.edit();",
                    new CommandIcon(null, "edit_20_regular")));
            }

            if (helper.RemovePermissions && !helper.Removed)
            {
                commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=documentsHelper.delete();",
                    new CommandIcon(null, "delete_20_regular")));
            }

            if (helper.ChangePermissions && helper.Removed)
            {
                commands.Add(new Command(Localization.RestoreRemoved, "", "", null, "", "onclick=documentsHelper.restoreDeleted();",
                    new CommandIcon(null, "delete_off_20_regular")));
            }

            // gridInDetail is bound at runtime, so it must evaluate to a bool. In a detail grid
            // the commands are folded under one "this document" roll-out button. Otherwise they
            // sit flat in the group, and that is also the case when the list is empty.
            if (gridInDetail && commands.Any())
            {
                group.Commands.Add(new RollableCommand(Localization.ThisDocument, new CommandIcon(null, "document_folder_20_regular"), commands));
            }
            else
            {
                group.Commands = commands;
            }

            // Set after either branch, so the group is offered in the context menu even when it
            // holds no commands.
            group.ShowInContextMenu = true;

            return group;
        }

        private CommandGroup AddDocumentAttachmentGroup()
        {
            CommandGroup group = new CommandGroup();

            // Clicking the hidden upload input with that id opens the browser file picker from the
            // toolbar button.
            group.Commands.Add(new Command(Localization.AddFile, "", "", null, "", "onclick=$('#upload-documentAttachment').click();",
                new CommandIcon(null, "attach_20_regular")));

            group.Commands.Add(new Command(Localization.AddLink, "", "", null, "", "onclick=documentsHelper.addLink();",
                new CommandIcon(null, "link_20_regular")));

            return group;
        }

        private CommandGroup AddObjectDocumentGroup()
        {
            CommandGroup group = new CommandGroup();

            group.Commands.Add(new Command(Localization.AddObject, "", "", null, "", "onclick=documentsHelper.addObject();",
                new CommandIcon(null, "link_20_regular")));

            return group;
        }

        /// <summary>
        /// The Remove Object command needs a selected item and Delete rights on at least one of the
        /// helper's objects for the current person. Any() stops at the first object that passes the
        /// check. An empty ObjectIds list, or no selection, yields an empty group, and the rights
        /// check is skipped when nothing is selected.
        /// </summary>
        private CommandGroup RemoveObjectDocumentGroup(dynamic helperClass)
        {
            DocumentsHelper helper = (DocumentsHelper)helperClass;
            CommandGroup group = new CommandGroup();

            if (helper.SelectedItem && helper.ObjectIds.Any(objectId => ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, objectId, API.AM.Model.ObjectRight.Right.Delete)))
            {
                group.Commands.Add(new Command(Localization.RemoveObject, "", "", null, "", "onclick=documentsHelper.deleteObject();",
                    new CommandIcon(null, "delete_20_regular")));
                group.ShowInContextMenu = true;
            }

            return group;
        }

        private CommandGroup AddLicenseDocumentGroup()
        {
            CommandGroup group = new CommandGroup();

            group.Commands.Add(new Command(Localization.AddLicense, "", "", null, "", "onclick=documentsHelper.addLicense();",
                new CommandIcon(null, "add_circle_20_regular")));

            return group;
        }

        /// <summary>
        /// selected is bound at runtime as a bool. Only a true value adds the command and turns on
        /// the context menu for it.
        /// </summary>
        private CommandGroup RemoveLicenseDocumentGroup(dynamic selected)
        {
            CommandGroup group = new CommandGroup();

            if (selected)
            {
                group.Commands.Add(new Command(Localization.RemoveLicense, "", "", null, "", "onclick=documentsHelper.deleteLicense();",
                    new CommandIcon(null, "delete_20_regular")));
                group.ShowInContextMenu = true;
            }

            return group;
        }

        /// <summary>
        /// Accepts either a ready ObjectDetailAttachmentsHelper or any value whose ToString()
        /// yields its JSON form, which is deserialized as a fallback. Without object change
        /// permission the returned group is empty.
        /// </summary>
        public CommandGroup ObjectDetailAttachmentsGroup(dynamic detailHelper)
        {
            CommandGroup group = new CommandGroup(true);

            ObjectDetailAttachmentsHelper helper = detailHelper as ObjectDetailAttachmentsHelper;
            if (helper == null)
            {
                helper = JsonConvert.DeserializeObject<ObjectDetailAttachmentsHelper>(detailHelper.ToString());
            }

            if (helper.HasObjectChangePermission)
            {
                List<Command> rollableCommands = new List<Command>();

                // This command is passed below as the clickable part of the combined button, so a
                // direct click starts a file upload while the roll-out offers the full list.
                Command addFileCommand = new Command(Localization.AddFile, "", "", null, "", "$('#upload-objectAttachment').click();",
                                               new CommandIcon(null, "document_add_20_regular"));

                rollableCommands.Add(new Command(Localization.AddFile, "", "", null, "", "onclick=$('#upload-objectAttachment').click();",
                    new CommandIcon(null, "document_add_20_regular")));

                rollableCommands.Add(new Command(Localization.AddLink, "", "", null, "", "onclick=tabDetailHelper.addLink();",
                    new CommandIcon(null, "link_20_regular")));

                if (helper.HasAnyDocumentFolderChangePermission)
                {
                    // CommandsForDetail is converted to text and lowercased, then placed into the
                    // script as the second argument of objectCommands.
                    rollableCommands.Add(new Command(Localization.AddDocument, "", "", null, "", "onclick=objectCommands.objectCommands('addDocument'," + (helper.CommandsForDetail.ToString()).ToLower() + ");",
                        new CommandIcon(null, "document_folder_20_regular")));
                }

                // The combined button uses AddFile for both its label and its tooltip. Its
                // roll-out holds two or three commands, depending on document-folder permission.
                group.Commands.Add(new RollableAndClickableCommand(Localization.AddFile, new CommandIcon(null, "document_add_20_regular"),
                                                rollableCommands, addFileCommand, Localization.AddFile, null));
                
                // Removal is offered only when the helper reports a selection and the user can
                // change the object.
                if (helper.AnySelection)
                {
                    group.Commands.Add(new Command(Localization.RemoveAttachment, "", "", null, "", "onclick=tabDetailHelper.removeAttachment();", new CommandIcon(null, "delete_20_regular")));
                }
            }

            return group;
        }

        #endregion

        #region Data queries

        /// <summary>
        /// Offers six fixed entries. Two more come with the discovery agent and two with autopilot
        /// activation, giving up to ten.
        /// </summary>
        private CommandGroup NewDataQueryGroup()
        {
            CommandGroup group = new CommandGroup();

            List<Command> commands = new List<Command>();

            commands.Add(new Command(Localization.NewDataQuery, "Edit", "DataQuery", null, null, true, true));
            commands.Add(new Command(Localization.NewSigninLogName, "", "", null, "", "onclick=createExample('SigninLogExample');"));
            commands.Add(new Command(Localization.NewSecurityChangeLogName, "", "", null, "", "onclick=createExample('SecurityChangeLogExample');"));
            commands.Add(new Command(Localization.NewDiagnosticsLogName, "", "", null, "", "onclick=createExample('DiagnosticsLogExample');"));
            commands.Add(new Command(Localization.NewApplicationPerformanceName, "", "", null, "", "onclick=createExample('ApplicationPerformanceExample');"));
            commands.Add(new Command(Localization.NewObjectLog, "", "", null, "", "onclick=createExample('ObjectLogExample');"));

            if (ActivationHelper.IsDiscoveryAgentActivated)
            {
                commands.Add(new Command(Localization.NewSwScanDetails, "", "", null, "", "onclick=createExample('SWScanDetailsExample');"));
                commands.Add(new Command(Localization.NewHwScanDetails, "", "", null, "", "onclick=createExample('HWScanDetailsExample');"));
            }
            if (ActivationHelper.IsAMAutopilotActivated)
            {
                commands.Add(new Command(Localization.NewRiskManagementThreatsName, "", "", null, "", "onclick=createExample('RiskManagementThreatsExample');"));
                commands.Add(new Command(Localization.NewRiskManagementVulnerabilitiesName, "", "", null, "", "onclick=createExample('RiskManagementVulnerabilitiesExample');"));
            }

            // commands.First() is always the New Data Query entry added first, so a direct click
            // on the main button opens the query editor, while the roll-out lists every example
            // template.
            group.Commands.Add(new RollableAndClickableCommand(Localization.NewDataQuery, new CommandIcon(null, "add_circle_20_regular"), commands, commands.First(),
                Localization.NewDataQuery, null));

            return group;
        }

        /// <summary>
        /// Worked case: one enabled query selected by an admin with settings not hidden gives Edit
        /// (Properties, Question, Permissions), Disable, Delete and User View. No selection of a
        /// disabled query gives only Enable.
        /// </summary>
        private CommandGroup SelectedDataQueryGroup(dynamic helperClass)
        {
            CommandGroup group = new CommandGroup(true);

            if (((DataQueriesHelper)helperClass).SelectedCount == 1)
            {
                List<Command> commands = new List<Command>();

                commands.Add(new Command(Localization.Properties, "Edit", "DataQuery", new { id = ((DataQueriesHelper)helperClass).QueryId }, null, true, true));

                // The Question editor is added only for admins, and only when the settings pages
                // are not hidden by DbProperty.SaaS_HideSettings.
                if (PersonPrincipal.CurrentPerson.IsAdmin() && !DbProperty.SaaS_HideSettings)
                {
                    commands.Add(new Command(Localization.Question, "Query", "DataQuery", new { id = ((DataQueriesHelper)helperClass).QueryId }, null, true, true));
                }

                commands.Add(new Command(Localization.Permissions, "Permissions", "DataQuery", new { id = ((DataQueriesHelper)helperClass).QueryId }, null, true, true));

                group.Commands.Add(new RollableCommand(Localization.Edit, new CommandIcon(null, "edit_20_regular"), commands));
            }

            // The Enable/Disable toggle is added whatever the selection count, with its direction
            // taken from the helper's Enabled flag.
            if (((DataQueriesHelper)helperClass).Enabled)
            {
                group.Commands.Add(new Command(Localization.Disable, "", "", null, "", "onclick=gridHelper.enableDataQuery(false);",
                    new CommandIcon(null, "prohibited_20_regular")));
            }
            else
            {
                group.Commands.Add(new Command(Localization.Enable, "", "", null, "", "onclick=gridHelper.enableDataQuery(true);",
                    new CommandIcon(null, "checkmark_circle_20_regular")));
            }

            if (((DataQueriesHelper)helperClass).SelectedCount > 0)
            {
                group.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=gridHelper.deleteQuery();",
                    new CommandIcon(null, "delete_20_regular")));
            }

            // User View opens the Result page, so it needs exactly one query and that query must
            // be enabled.
            if (((DataQueriesHelper)helperClass).SelectedCount == 1)
            {
                if (((DataQueriesHelper)helperClass).Enabled)
                {
                    group.Commands.Add(new Command(Localization.UserView, "Result", "DataQuery", new { id = ((DataQueriesHelper)helperClass).QueryId },
                        new CommandIcon(null, "calendar_person_20_regular")));
                }
            }

            return group;
        }

        private CommandGroup CodeEditorResultsGroup()
        {
            CommandGroup group = new CommandGroup();

            group.Commands.Add(new Command(Localization.Execute, "", "", null, "", "onclick=executeScript();",
                new CommandIcon(null, "play_20_regular")));

            return group;
        }

        public CommandGroup AddDataQueryPermissionGroup()
        {
            CommandGroup group = new CommandGroup();

            group.Commands.Add(new Command(Localization.Add, "", "", null, "", "onclick=gridHelper.addPermission();",
                new CommandIcon(null, "add_circle_20_regular")));

            return group;
        }

        public CommandGroup DeleteDataQueryPermissionGroup()
        {
            CommandGroup group = new CommandGroup(true);

            group.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=gridHelper.deletePermission();",
                new CommandIcon(null, "delete_20_regular")));

            return group;
        }

        /// <summary>
        /// Builds a chooser listing the visible queries, with the one matching the selected id
        /// marked as chosen. Elements of queriesList must be DataQuery instances, or Cast throws
        /// when the list is enumerated. An empty list returns a plain empty CommandGroup instead of
        /// a chooser.
        /// </summary>
        public CommandGroup DataQueryResultGroup(dynamic selectedId, dynamic queriesList)
        {
            int id = Command.GetIntFromObject(selectedId);
            List<DataQuery> queries = ((IEnumerable<object>)queriesList).Cast<DataQuery>().ToList();
            if (queries.Any())
            {
                // An id that matches no query shows "Empty" as the chooser caption. A hidden query
                // that matches still supplies the caption, though it is left out of the options
                // below.
                string selectedName = queries.Any(x => x.id == id) ? queries.First(x => x.id == id).Name : "Empty";
                CommandChooserGroup group = new CommandChooserGroup("display-type-chooser-command", string.Empty, selectedName, new CommandIcon(null, "shape_subtract_20_regular"));
                foreach (var item in queries.Where(x => !x.Hidden))
                {
                    // Each option links to the Result action for its own query id, and only the
                    // option whose id equals the selected id is marked as selected.
                    group.Commands.Add(new CommandOption(item.Name, null, "Result", "DataQuery", new { id = item.id }, item.id == id, true));
                }
                return group;
            }
            else
            {
                return new CommandGroup();
            }
        }

        /// <summary>
        /// Produces one DisplayInTree command to Objects/Index; the parsed openNewPage flag decides
        /// whether it opens in a new page.
        /// </summary>
        public CommandGroup MyAssetDisplayGroup(dynamic objectId, dynamic openNewPage)
        {
            int dataQueryId = Command.GetIntFromObject(objectId);
            bool openInNewPage = Command.GetBoolFromObject(openNewPage);

            CommandGroup group = new CommandGroup();

            group.Commands.Add(new Command(Localization.DisplayInTree, "Index", "Objects",
                    new { id = objectId }, new CommandIcon(null, "phone_laptop_20_regular"), openInNewPage));

            return group;
        }

        #endregion

        #region Inherit object structure

        public CommandGroup SectionInheritance(dynamic objectId)
        {
            // The JS handler works out its target on the client side.
            CommandGroup group = new CommandGroup();

            group.Commands.Add(new Command(Localization.StopInheriting, "", "", null, "", "onclick=disableInheritance()",
                new CommandIcon(null, "plug_disconnected_20_regular")));


            return group;
        }

        #endregion


        #region Weebhooks

        /// <summary>
        /// Three outcomes follow from the flags: a negative WebhookId gives Delete, Enable and
        /// Disable. An enabled webhook with id 5 gives Delete and Disable. A disabled one with id 5
        /// gives Delete and Enable.
        /// </summary>
        public CommandGroup DeleteAndAllowOrForbidWebhookGroup(dynamic helperClass)
        {

            WebhooksHelper helper = (WebhooksHelper)helperClass;
            CommandGroup group = new CommandGroup(true);
            List<Command> commands = new List<Command>();

            // Delete is added before any check, so it is present in every outcome.
            commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=gridHelper.deleteWebhooks();",
                    new CommandIcon(null, "delete_20_regular")));
            bool showEnable = false;
            bool showDisable = false;
            if (helper.WebhookId < 0 || !helper.Enabled)
            {
                showEnable = true;
            }
            // Disable is offered when the webhook is not in the enable-only state, or alongside
            // Enable when the id is negative.
            if (showEnable)
            {
                showDisable = helper.WebhookId < 0;
            }
            else
            {
                showDisable = true;
            }

            if (showEnable)
            {
                commands.Add(new Command(Localization.Enable, "", "", null, "", "onclick=gridHelper.enableWebhooks(true);",
                        new CommandIcon(null, "checkmark_circle_20_regular")));
            }

            if (showDisable)
            {
                commands.Add(new Command(Localization.Disable, "", "", null, "", "onclick=gridHelper.enableWebhooks(false);",
                        new CommandIcon(null, "prohibited_20_regular")));
            }

            group.Commands = commands.ToList();
            return group;
        }

        #endregion

        #region Advanced settings

        public CommandGroup NewAdvancedSettingGroup()
        {
            CommandGroup group = new CommandGroup(true);

            group.Commands.Add(new Command(Localization.NewSetting, "", "", null, "", "onclick=gridHelper.new();", new CommandIcon(null, "add_circle_20_regular")));

            return group;
        }

        /// <summary>
        /// Edit needs exactly one selected setting, while Delete is added whatever the selection
        /// count, including zero.
        /// </summary>
        public CommandGroup ManageAdvancedSettingsGroup(dynamic helperClass)
        {
            AdvancedSettingsHelper helper = (AdvancedSettingsHelper)helperClass;
            CommandGroup group = new CommandGroup(true);

            if (helper.SelectedCount == 1)
            {
                group.Commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick=gridHelper.edit();",
                    new CommandIcon(null, "edit_20_regular")));
            }

            group.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=gridHelper.delete();",
                new CommandIcon(null, "delete_20_regular")));

            return group;
        }

        #endregion

        #region Software licenses

        /// <summary>
        /// The helper may arrive as a SoftwareLicensesHelper or as a value whose ToString() yields
        /// its JSON form, which is then deserialized.
        /// </summary>
        public CommandGroup FilterLicensesGroup(dynamic helperClass)
        {
            SoftwareLicensesHelper helper = helperClass is SoftwareLicensesHelper ? (SoftwareLicensesHelper)helperClass : JsonConvert.DeserializeObject<SoftwareLicensesHelper>(helperClass.ToString());

            // The filter model is seeded from the helper's object and product ids, so the partial
            // view opens with that scope.
            SoftwareLicensesFilterModel model = new SoftwareLicensesFilterModel(helper.ObjectId, helper.ProductId);

            // The command renders the _Filter partial view with the model inside its dropdown, and
            // the extra CSS class is applied to that dropdown. It is returned directly as the
            // method's CommandGroup result.
            var command = new CommandWithCustomOption(Localization.Filter, new CommandIcon(null, "filter_20_regular"), "", "", null, "~/Views/AM/SoftwareLicenses/_Filter.cshtml", model)
            {
                Class = "dropdown-no-resize-close"
            };

            return command;
        }

        #endregion

    }
}
