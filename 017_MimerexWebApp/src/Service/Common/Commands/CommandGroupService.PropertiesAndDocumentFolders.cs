/*
 * Builds the command groups (toolbar button sets) for several screens: script and code editing,
 * SCCM connections, document folders and their rights, application import and export, link types,
 * icons, print preview, object properties and property definitions. Each method creates a fresh
 * group and adds Command entries, each with a localized label, an onclick JavaScript handler
 * string and an icon name. Loosely typed object arguments are converted with
 * Command.GetIntFromObject, Command.GetBoolFromObject, direct casts or JSON deserialization, and
 * they decide which commands are included. The display-mode choosers use CommandChooserGroup with
 * CommandOption entries and copy the selected option's text into VariableText. Two methods
 * delegate to the shared _commandService; the others depend only on their arguments and on static
 * settings and user context.
 */
using Mimerex.API.AM.Model.Print;
using Mimerex.API.Common.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.Grid;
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
        /// <summary>
        /// Offers two script actions: compile-and-save, which calls editHelper.saveScript, and
        /// rename, which calls editHelper.renameScript.
        /// </summary>
        public CommandGroup EditScriptGroup()
        {
            var group = new CommandGroup();
            group.Commands.Add(new Command(Localization.CompileAndSave, "", "", null, "", "onclick=editHelper.saveScript()", new CommandIcon(null, "checkmark_20_regular"))
            {
                Class = "save-loader",
            });
            group.Commands.Add(new Command(Localization.Rename, "", "", null, "", "onclick=editHelper.renameScript()", new CommandIcon(null, "edit_20_regular")));
            return group;
        }

        /// <summary>
        /// Unlike EditScriptGroup, the save button here calls a global saveScript() rather than a
        /// method on editHelper.
        /// </summary>
        public CommandGroup CodeEditorSaveGroup()
        {
            var group = new CommandGroup();
            group.Commands.Add(new Command(Localization.Save, "", "", null, "", "onclick=saveScript()", new CommandIcon(null, "checkmark_20_regular"))
            {
                Class = "save-loader",
            });
            return group;
        }

        public CommandGroup AddSccmConnectionGroup()
        {
            var group = new CommandGroup();
            group.Commands.Add(new Command(Localization.NewConnection, "", "", null, "", "onclick = gridHelper.newSccmConnection();", new CommandIcon(null, "add_circle_20_regular"), true, true));
            return group;
        }

        /// <summary>
        /// param1 is read as the connection id and param2 as the connection kind, both converted
        /// through Command.GetIntFromObject.
        /// </summary>
        public CommandGroup EditDeleteSccmConnectionGroup(object param1, object param2)
        {
            CommandGroup group = new CommandGroup(true);
            int connectionId = Command.GetIntFromObject(param1);
            int authentMode = Command.GetIntFromObject(param2);

            // The commands are collected in a local list and then assigned to group.Commands,
            // replacing whatever list the group started with.
            List<Command> commands = new List<Command>();

            // Edit is offered only for an existing connection (id > 0) of the kind the edit form
            // makes (through the SCCM database). Delete is always offered.
            if (connectionId > 0 && authentMode == (int)Mimerex.API.AM.Model.Detection.Sccm.SccmConnectionKind.Database)
            {
                commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick = gridHelper.editSccmConnection();", new CommandIcon(null, "edit_20_regular"), true, true));
            }
            commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick = gridHelper.deleteSccmConnections();", new CommandIcon(null, "delete_20_regular")));
            group.Commands = commands;
            return group;
        }

        public CommandGroup NewObjectGroup()
        {
            var group = new CommandGroup(true);
            // The whole set of new-object commands comes from _commandService, with null passed as
            // its argument.
            group.Commands.Add(_commandService.CommandsForNewObject(null));
            return group;
        }

        public CommandGroup CreateTemplate()
        {
            var group = new CommandGroup();
            group.Commands.Add(new Command(Localization.NewTemplate, "", "", null, "", "onclick=$('.treeContainer').assetObjectsTree('NewTemplate');", new CommandIcon(null, "add_circle_20_regular")));
            return group;
        }

        /// <summary>
        /// Returns an empty CommandGroup when tableName is null or its text is empty; otherwise
        /// returns a chooser whose options reflect the display mode stored for that table.
        /// </summary>
        public CommandGroup ToggleTicketsDisplayModeGroup(object tableName, object showDashboard)
        {
            if (tableName != null)
            {
                string t = tableName.ToString();
                if (!string.IsNullOrEmpty(t))
                {
                    var group = new CommandChooserGroup("display-type-chooser-command", string.Empty, string.Empty, new CommandIcon(null, "shape_subtract_20_regular"));
                    // The current mode decides which option is marked Selected; for example, Tile
                    // selects the Tiles option, and that option's text then becomes VariableText.
                    TableDisplayMode displayMode = TableViewSettings.GetDisplaySettings(t);

                    // The interpolated bool is formatted by C# as "True" or "False", so the
                    // JavaScript handler receives those capitalized strings.
                    group.Commands.Add(new CommandOption(Localization.Tiles, null, $"onclick=toggleTicketsDisplayMode('{true}');", displayMode == TableDisplayMode.Tile ? true : false));
                    group.Commands.Add(new CommandOption(Localization.Table, null, $"onclick=toggleTicketsDisplayMode('{false}');", displayMode == TableDisplayMode.Table ? true : false));

                    // The Dashboard option needs all three conditions: the caller asks for it, the
                    // current principal has InsiderPreview set, and the current person has a role
                    // in at least one section.
                    if (Command.GetBoolFromObject(showDashboard) && PersonPrincipal.Current.InsiderPreview && PersonPrincipal.CurrentPerson.HaveAnySectionAnyRole())
                    {
                        group.Commands.Add(new CommandOption(Localization.Dashboard, null, "onclick=switchToTicketsDashboard();", displayMode == TableDisplayMode.Dash ? true : false, false));
                    }

                    // Every entry added above is a CommandOption, so these casts succeed. If no
                    // option is selected, for example when the stored mode is Dash but the
                    // dashboard option was not added, VariableText is not set.
                    if (group.Commands.Any(x => ((CommandOption)x).Selected))
                    {
                        group.VariableText = group.Commands.FirstOrDefault(x => ((CommandOption)x).Selected).Text;
                    }

                    return group;
                }
            }

            return new CommandGroup();
        }

        public CommandGroup AddDocumentFolder()
        {
            var group = new CommandGroup();
            group.Commands.Add(new Command(Localization.NewFolder, "", "", null, "", "onclick=gridHelper.addDocumentFolder();", new CommandIcon(null, "add_circle_20_regular")));
            return group;
        }

        /// <summary>
        /// When param1 converts to 1, an Edit submenu with Properties and Security is added before
        /// Delete; for any other value only Delete is offered.
        /// </summary>
        public CommandGroup EditDocumentFolder(object param1)
        {
            var group = new CommandGroup(true);
            var commands = new List<Command>();

            var rollableSub = new List<Command>();

            if (Command.GetIntFromObject(param1) == 1)
            {
                rollableSub.Add(new Command(Localization.Properties, "", "", null, "", "onclick=gridHelper.editDocumentFolder();"));
                rollableSub.Add(new Command(Localization.Security, "", "", null, "", "onclick=gridHelper.documentFolderRights();", null, false, true));

                commands.Add(new RollableCommand(Localization.Edit, new CommandIcon(null, "edit_20_regular"), rollableSub));
            }
            commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=gridHelper.deleteDocumentFolder();", new CommandIcon(null, "delete_20_regular")));

            // ToList copies the local list into a new list before assigning it to the group.
            group.Commands = commands.ToList();
            return group;
        }

        public CommandGroup AddDocumentFolderRightGorup()
        {
            var group = new CommandGroup(true);
            group.Commands.Add(new Command(Localization.NewRight, "", "", null, "", "onclick=gridHelper.createFolderRight();", new CommandIcon(null, "add_circle_20_regular")));
            return group;
        }

        /// <summary>
        /// Edit appears only when param1 converts to exactly 1; Delete is always added.
        /// </summary>
        public CommandGroup EditDeleteDocumentFolderRightGroup(object param1)
        {
            CommandGroup group = new CommandGroup(true);
            if (Command.GetIntFromObject(param1) == 1)
            {
                group.Commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick=gridHelper.editFolderRight();", new CommandIcon(null, "edit_20_regular")));
            }
            group.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=gridHelper.deleteFolderRight();", new CommandIcon(null, "delete_20_regular")));
            return group;
        }

        public CommandGroup EditApprovalItemGroup()
        {
            var group = new CommandGroup(true);
            group.Commands.Add(new Command(Localization.CancelApproval, "", "", null, "", "onclick=cancelApprovalItems();", new CommandIcon(null, "person_delete_20_regular")));
            return group;
        }

        /// <summary>
        /// Export is added for any non-zero appId, negative values included.
        /// </summary>
        public CommandGroup ImportExportApplication(object appId, object inDetail)
        {
            var group = new CommandGroup(true);

            if (Command.GetIntFromObject(appId) != 0)
            {
                group.Commands.Add(new Command(Localization.Export, "", "", null, "", "onclick=gridHelper.exportApplication();", new CommandIcon(null, "arrow_download_20_regular")));
            }

            bool showimport;
            // TryParse leaves showimport false for null or non-boolean text, so Upload is shown
            // unless inDetail reads as "true" (case-insensitive).
            bool.TryParse(inDetail != null ? inDetail.ToString(): null, out showimport);

            if (!showimport)
            {
                group.Commands.Add(new Command(Localization.Upload, "", "", null, "", "onclick=gridHelper.importApplication();", new CommandIcon(null, "arrow_upload_20_regular")));
            }

            return group;
        }

        /// <summary>
        /// Returns an empty group unless id converts to a positive number; for a positive id Edit
        /// is always added, and Delete only for the behavior checked below.
        /// </summary>
        private CommandGroup SelectedLinkTypeGroup(object id, object linkBehaviorId)
        {
            var group = new CommandGroup(true);
            if (Command.GetIntFromObject(id) > 0)
            {
                group.Commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick=gridHelper.editLinkType();", new CommandIcon(null, "edit_20_regular")));
                if ((int)Mimerex.API.AM.ObjectRelationBehavior.StandardRelationship == Command.GetIntFromObject(linkBehaviorId)) // standard relationship
                {
                    group.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=gridHelper.deleteLinkType();", new CommandIcon(null, "delete_20_regular")));
                }
            }
            return group;
        }

        private CommandGroup NewLinkTypeGroup()
        {
            var group = new CommandGroup();
            group.Commands.Add(new Command(Localization.NewRelationType, "", "", null, "", "onclick = gridHelper.createNewLinkType();", new CommandIcon(null, "add_circle_20_regular")));
            return group;
        }

        private CommandGroup NewAMIconGroup()
        {
            var group = new CommandGroup();
            group.Commands.Add(new Command(Localization.NewIcon, "", "", null, "", "onclick = gridHelper.newIcon();", new CommandIcon(null, "add_circle_20_regular")));
            return group;
        }

        /// <summary>
        /// confirmType is unboxed straight to TransferConfirmType, so it must hold that enum or a
        /// compatible integer. Null throws NullReferenceException and any other type throws
        /// InvalidCastException.
        /// </summary>
        private CommandGroup SendOrPrintObjectPreviewGroup(object confirmType)
        {
            CommandGroup group = new CommandGroup();

            // Every branch calls the same SavePrintPreview handler; only the label and icon
            // change. Any value other than AttachmentSending or FileSaving falls through to Print.
            if (((ObjectsPrintModel.TransferConfirmType)confirmType) == ObjectsPrintModel.TransferConfirmType.AttachmentSending)
            {
                group.Commands.Add(new Command(Localization.Send, "", "", null, "", "onclick = SavePrintPreview();", new CommandIcon(null, "send_20_regular")));
            }
            else if (((ObjectsPrintModel.TransferConfirmType)confirmType) == ObjectsPrintModel.TransferConfirmType.FileSaving)
            {
                group.Commands.Add(new Command(Localization.Save, "", "", null, "", "onclick = SavePrintPreview();", new CommandIcon(null, "save_20_regular")));
            }
            else
            {
                group.Commands.Add(new Command(Localization.Print, "", "", null, "", "onclick = SavePrintPreview();", new CommandIcon(null, "print_20_regular")));
            }
            return group;
        }

        /// <summary>
        /// Accepts either an ObjectDetailPropertiesHelper instance or a value whose ToString yields
        /// its JSON. Single-selection helpers get an empty group.
        /// </summary>
        public CommandGroup ObjectsIndexBulkActionsGroup(object detailHelper)
        {
            CommandGroup group = new CommandGroup(true);
            ObjectDetailPropertiesHelper helper = detailHelper as ObjectDetailPropertiesHelper;

            if (helper == null)
            {
                // This path parses with Newtonsoft.Json, while GetHelper uses System.Text.Json;
                // the two libraries differ in defaults such as case-sensitive property matching.
                helper = JsonConvert.DeserializeObject<ObjectDetailPropertiesHelper>(detailHelper.ToString());
            }

            if (!helper.MultipleSelection)
            {
                return group;
            }

            // ToList runs the query once, so the two filters below read the same materialized
            // sequence.
            List<Command> commands = _commandService.GetCommandFor(Command.CommandsFor.CommandsForObjectIndex, helper).ToList();

            // Entries whose Action is "FILLER" act as markers. All of them are removed from the
            // list, and the count of commands before the first one becomes VisibleCommandsCount.
            // For example, [A, B, FILLER, C, D] yields Commands [A, B, C, D] and
            // VisibleCommandsCount 2.
            group.Commands = commands.Where(coms => coms.Action != "FILLER").ToList();
            group.VisibleCommandsCount = commands.TakeWhile(com => com.Action != "FILLER").Count();

            return group;
        }

        /// <summary>
        /// Both arguments are unboxed to bool and so must be non-null booleans. Edit appears only
        /// for a single selection, Delete only when showDelete is true, and Download always.
        /// </summary>
        private CommandGroup AMIconSelectedGroup(object multiselect, object showDelete)
        {
            CommandGroup group = new CommandGroup(true);

            if (!((bool)multiselect)) // Not multiselect
            {
                group.Commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick=gridHelper.editIcon();", new CommandIcon(null, "edit_20_regular")));
            }

            if (((bool)showDelete))
            {
                group.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=gridHelper.deleteIcons();", new CommandIcon(null, "delete_20_regular")));
            }

            group.Commands.Add(new Command(Localization.Download, "", "", null, "", "onclick=gridHelper.downloadIcons();", new CommandIcon(null, "arrow_download_20_regular")));
            return group;
        }

        public CommandGroup AddPropertyGroup(object param1, object hideCommand)
        {
            CommandGroup group = new CommandGroup(true);

            // GetHelper may return null when param1's text is the JSON null, so a missing helper
            // falls back to the non-template label.
            ObjectDetailPropertiesHelper helper = GetHelper<ObjectDetailPropertiesHelper>(param1);
            bool isTemplate = helper?.IsTemplate ?? false;

            group.Commands.Add(new Command(isTemplate ? Localization.AddProperties : Localization.AddProperty, "", "", null, "", "onclick=objectCommands.objectCommands('addProperty');", new CommandIcon(null, "add_circle_20_regular")));

            // hideCommand is unboxed to bool. Setting VisibleCommandsCount to 0 keeps the Add
            // command in the group but sets its visible count to zero.
            if ((bool)hideCommand)
            {
                group.VisibleCommandsCount = 0;
            }

            return group;
        }

        /// <summary>
        /// Returns param itself when it is already a T. Otherwise param.ToString() is parsed as
        /// JSON with System.Text.Json, so param must not be null and its text must be valid JSON
        /// for T.
        /// </summary>
        private T GetHelper<T>(object param) where T : class
        {
            T helper = param as T;
            if (helper == null)
            {
                helper = System.Text.Json.JsonSerializer.Deserialize<T>(param.ToString());
            }
            return helper;
        }

        public CommandGroup ManagePropertyGroup(object param1)
        {
            CommandGroup group = new CommandGroup(true);
            // Both commands call functions on the client-side tabDetailHelper object.
            group.Commands.Add(new Command(Localization.EditProperty, "", "", null, "", "onclick=tabDetailHelper.templateEditProperty()", new CommandIcon(null, "edit_20_regular")));
            group.Commands.Add(new Command(Localization.RemoveProperty, "", "", null, "", "onclick=tabDetailHelper.removeProperty()", new CommandIcon(null, "delete_20_regular")));
            return group;
        }

        /// <summary>
        /// Display type 0 selects Tiles and 1 selects Table, matching the arguments sent to
        /// changeMyAssetDisplayMode. Any other value selects neither option and leaves VariableText
        /// unset.
        /// </summary>
        private CommandGroup ChangeMyAssetDisplayModeGroup()
        {
            int display = PersonAssetTabModel.GetMyAssetDisplayType();

            var group = new CommandChooserGroup("display-type-chooser-command-asset", string.Empty, string.Empty, new CommandIcon(null, "shape_subtract_20_regular"));

            group.Commands.Add(new CommandOption(Localization.Tiles, null, "onclick=changeMyAssetDisplayMode(0);", display == 0 ? true : false));
            group.Commands.Add(new CommandOption(Localization.Table, null, "onclick=changeMyAssetDisplayMode(1);", display == 1 ? true : false));
            if (group.Commands.Any(x => ((CommandOption)x).Selected))
            {
                group.VariableText = group.Commands.FirstOrDefault(x => ((CommandOption)x).Selected).Text;
            }
            return group;
        }

        private CommandGroup ObjectDetailShowTreeGroup(object objectId, object isTemplate)
        {
            // When isTemplate converts to true, the showTree call targets 'ObjectTemplates';
            // otherwise it targets 'Objects'.
            bool showObjectTree = Command.GetBoolFromObject(isTemplate);
            // A single icon-only command is returned directly as the group, so CommandJustIcon
            // must be usable where a CommandGroup is expected.
            return new CommandJustIcon(Localization.ShowTree, new CommandIcon(null, "chevron_left_20_regular"), "onclick=objectCommands.objectCommands('showTree'," + (showObjectTree ? "'ObjectTemplates'" : "'Objects'") + ");");
        }


        private CommandGroup NewRelatedTicketRuleGroup()
        {
            var group = new CommandGroup();
            group.Commands.Add(new Command(Localization.NewRule, "", "", null, "", "onclick = gridHelper.newRule();", new CommandIcon(null, "add_circle_20_regular")));
            return group;
        }
        /// <summary>
        /// Edit is added only when param1 converts to a positive id; Delete is always offered.
        /// </summary>
        private CommandGroup EditDeleteRelatedTicketRuleGroup(object param1)
        {
            var group = new CommandGroup(true);

            if (Command.GetIntFromObject(param1) > 0)
            {
                group.Commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick=gridHelper.editRule();", new CommandIcon(null, "edit_20_regular")));
            }
            group.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=gridHelper.deleteRules();", new CommandIcon(null, "delete_20_regular")));
            return group;
        }

        private CommandGroup NewPropertyGroup()
        {
            var group = new CommandGroup();
            // This Command uses the overload that takes the names "Edit" and "PropertyDefinition"
            // and an icon, instead of an onclick handler string.
            group.Commands.Add(new Command(Localization.NewProperty, "Edit", "PropertyDefinition", null, new CommandIcon(null, "add_circle_20_regular")));
            return group;
        }

        /// <summary>
        /// helperClass is cast directly, so it must already be a PropertyDefinitionsHelper; unlike
        /// the other helpers, no JSON fallback applies here.
        /// </summary>
        private CommandGroup PropertySelectedGroup(object helperClass)
        {
            PropertyDefinitionsHelper helper = (PropertyDefinitionsHelper)helperClass;
            var group = new CommandGroup(true);
            // For a single selection, the Edit submenu always holds ValueCheck and Security.
            // Properties and ValueList are added only when their flags are set, and every entry
            // carries the helper's KindId as Id.
            if (!helper.Multiselect)
            {
                var commands = new List<Command>();
                if (helper.ShowEditProperties)
                {
                    commands.Add(new Command(Localization.Properties, "Edit", "PropertyDefinition", new { Id = helper.KindId }, null));
                }
                if (helper.ShowEditValueList)
                {
                    commands.Add(new Command(Localization.ValueList, "ValueList", "PropertyDefinition", new { Id = helper.KindId }, null));
                }
                commands.Add(new Command(Localization.ValueCheck, "ValueCheck", "PropertyDefinition", new { Id = helper.KindId }, null));
                commands.Add(new Command(Localization.Security, "Security", "PropertyDefinition", new { Id = helper.KindId }, null));
                group.Commands.Add(new RollableCommand(Localization.Edit, new CommandIcon(null, "edit_20_regular"), commands));
            }

            // System property definitions never get the Delete command.
            if (!helper.System)
            {
                group.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=gridHelper.deleteProperty();", new CommandIcon(null, "delete_20_regular")));
            }

            return group;
        }
    }
}
