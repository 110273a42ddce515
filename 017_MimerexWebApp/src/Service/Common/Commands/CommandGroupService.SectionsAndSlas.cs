/*
 * Builds the command groups (toolbar and menu entries) for sections, organizations, processes,
 * opening hours, integrated authentication, received-message rules, SLAs, SLA alert rules, SLA
 * rights, language import and export, and the default text font. Each method creates a fresh
 * CommandGroup, adds Command objects, and returns it, so no state is shared between calls and they
 * can be called in any order. A command either routes to an action and controller with route
 * values, or carries an empty action and an onclick script string that calls a page-side function.
 * Some methods nest several route commands under one RollableCommand labelled Edit. Parameters
 * arrive as object and are turned into ints with Command.GetIntFromObject or pasted into scripts
 * with ToString.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Processes;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Service.Common.Commands
{
    public partial class CommandGroupService : ICommandGroupService
    {
        /// <summary>
        /// Converts param1 to an int and passes it as the parentSectionId route value to
        /// Section/Create, so the new section is created under that parent.
        /// </summary>
        public CommandGroup AddSectionGroup(object param1)
        {
            var commandGroup = new CommandGroup(true);
            int parentId = Command.GetIntFromObject(param1);

            commandGroup.Commands.Add(new Command(Localization.NewSection, "Create", "Section", new { parentSectionId = parentId }, new CommandIcon(null, "add_circle_20_regular", "", "")));

            return commandGroup;
        }

        /// <summary>
        /// Unlike the item-level groups below, the "add" groups use the parameterless CommandGroup
        /// constructor and take no arguments, because they do not depend on a selected record.
        /// </summary>
        public CommandGroup AddOrganizationGroup()
        {
            var commandGroup = new CommandGroup();
            commandGroup.Commands.Add(new Command(Localization.NewOrganization, "Create", "Organization", null, new CommandIcon(null, "add_circle_20_regular", "", "")));
            return commandGroup;
        }

        public CommandGroup AddProcessGroup()
        {
            var commandGroup = new CommandGroup();
            // Has no route, only a script handler, so the page must define newProcess().
            commandGroup.Commands.Add(new Command(Localization.NewProcess, "", "", null, "", "onclick=newProcess()", new CommandIcon(null, "add_circle_20_regular", "", "")));
            return commandGroup;
        }

        /// <summary>
        /// Reads the process from ProcessModel by the id in param. It builds an Edit submenu plus
        /// Duplicate and Delete script commands. The process id reaches the scripts only through
        /// the Edit submenu routes; duplicateProcess() and deleteProcess() get no arguments.
        /// </summary>
        public CommandGroup EditAndDuplicateAndDeleteProcessGroup(object param)
        {
            var commandGroup = new CommandGroup(true);
            int processId = Command.GetIntFromObject(param);
            List<Command> commands = new List<Command>();
            List<Command> editCommands = new List<Command>();
            var process = ProcessModel.GetProcess(processId);

            // Only processes with TicketTypeBehaviorId 1 get the Properties entry. For example, a
            // process with value 2 gets an Edit submenu with just TicketColumns and Workflow.
            if (process.TicketTypeBehaviorId == 1)
            {
                string url = UrlHelper.DefaultAction("Edit", "Process", new { id = processId });
                // The URL is wrapped in single quotes inside the script. The trailing "return
                // false;" stops the browser from following the link after the modal is opened.
                editCommands.Add(new Command(Localization.Properties, "", "", null, "", "onclick=ShowModalWindow('" + url + "');return false;"));
            }

            editCommands.Add(new Command(Localization.TicketColumns, "TicketColumns", "Process", new { id = processId }));
            editCommands.Add(new Command(Localization.Workflow, "Workflow", "Process", new { id = processId }));

            // Fixes the order as Edit submenu, then Duplicate, then Delete.
            commands.Add(new RollableCommand(Localization.Edit, new CommandIcon(null, "edit_20_regular", "", ""), editCommands));
            commands.Add(new Command(Localization.Duplicate, "", "", null, "", "onclick=duplicateProcess();", new CommandIcon(null, "copy_20_regular", "", "")));
            commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=deleteProcess();", new CommandIcon(null, "delete_20_regular", "", "")));

            // Replaces the group's Commands with a copy of the local list instead of appending to
            // it.
            commandGroup.Commands = commands.ToList();
            return commandGroup;
        }

        /// <summary>
        /// The opening-hours groups follow one pattern: the add group for regular hours routes to
        /// OpeningHour/Create, while exceptions and week intervals are added, edited and deleted
        /// only through page scripts without arguments.
        /// </summary>
        public CommandGroup AddOpeningHoursGroup()
        {
            var commandGroup = new CommandGroup();
            commandGroup.Commands.Add(new Command(Localization.NewOpeningHour, "Create", "OpeningHour", null, new CommandIcon(null, "add_circle_20_regular", "", "")));
            return commandGroup;
        }

        public CommandGroup AddOpeningHoursExceptionGroup()
        {
            var commandGroup = new CommandGroup();
            commandGroup.Commands.Add(new Command(Localization.NewException, "", "", null, "", "onclick=addOpeningHoursExceptions();", new CommandIcon(null, "add_circle_20_regular", "", "")));
            return commandGroup;
        }

        public CommandGroup AddWeekOpeningHoursGroup()
        {
            var commandGroup = new CommandGroup();
            commandGroup.Commands.Add(new Command(Localization.NewInterval, "", "", null, "", "onclick=addWeekOpeningHours();", new CommandIcon(null, "add_circle_20_regular", "", "")));
            return commandGroup;
        }

        /// <summary>
        /// The delete and edit groups for opening hours pass true to the CommandGroup constructor,
        /// like the other groups that act on a chosen item.
        /// </summary>
        public CommandGroup DeleteOpeningHoursExceptionGroup()
        {
            var commandGroup = new CommandGroup(true);
            commandGroup.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=deleteOpeningHoursExceptions();", new CommandIcon(null, "delete_20_regular", "", "")));
            return commandGroup;
        }

        public CommandGroup DeleteWeekOpeningHoursGroup()
        {
            var commandGroup = new CommandGroup(true);
            commandGroup.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=deleteWeekOpeningHours();", new CommandIcon(null, "delete_20_regular", "", "")));
            return commandGroup;
        }

        public CommandGroup EditOpeningHoursExceptionGroup()
        {
            var commandGroup = new CommandGroup(true);
            commandGroup.Commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick=editOpeningHoursExceptions();", new CommandIcon(null, "edit_20_regular", "", "")));
            return commandGroup;
        }

        public CommandGroup EditWeekOpeningHoursGroup()
        {
            var commandGroup = new CommandGroup(true);
            commandGroup.Commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick=editWeekOpeningHours();", new CommandIcon(null, "edit_20_regular", "", "")));
            return commandGroup;
        }

        /// <summary>
        /// All three integrated-authentication groups are script-only and take no parameters, so
        /// the page decides which entry they act on.
        /// </summary>
        public CommandGroup EditIntegratedAuthenticationGroup()
        {
            var commandGroup = new CommandGroup();
            commandGroup.Commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick=editIntegratedAuthentication();", new CommandIcon(null, "edit_20_regular", "", "")));
            return commandGroup;
        }

        public CommandGroup AddIntegratedAuthenticationGroup()
        {
            var commandGroup = new CommandGroup();
            commandGroup.Commands.Add(new Command(Localization.Add, "", "", null, "", "onclick=addIntegratedAuthentication();", new CommandIcon(null, "add_circle_20_regular", "", "")));
            return commandGroup;
        }

        public CommandGroup DeleteIntegratedAuthenticationGroup()
        {
            var commandGroup = new CommandGroup();
            commandGroup.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=deleteIntegratedAuthentication();", new CommandIcon(null, "delete_20_regular", "", "")));
            return commandGroup;
        }

        public CommandGroup AddRecivedMessageRuleGroup()
        {
            var commandGroup = new CommandGroup();
            // An empty string is passed as the route values here, while other create commands pass
            // null.
            commandGroup.Commands.Add(new Command(Localization.NewRule, "Create", "ReceivedMessageRule", "", new CommandIcon(null, "add_circle_20_regular", "", "")));
            return commandGroup;
        }

        /// <summary>
        /// param1 must be a string of the form "index,maximum", for example "2,5", where index is
        /// the rule's 1-based position and maximum the rule count. param2 is the rule id for the
        /// Edit route. Edit and Delete are always added, and Up and Down are added only when both
        /// halves parse as integers.
        /// </summary>
        public CommandGroup EditOrMoveOrRemoveReceivedMessageRuleGroup(object param1, object param2)
        {
            var commandGroup = new CommandGroup(true);
            // param1 must contain a comma, because the next lines read both elements of the split.
            string[] ruleCounts = param1.ToString().Split(',');
            var isRuleCount0 = int.TryParse(ruleCounts[0].ToString(), out int index);
            var isRuleCount1 = int.TryParse(ruleCounts[1].ToString(), out int maximum);
            int receivedMessageRuleId = Command.GetIntFromObject(param2);

            //edit rule
            commandGroup.Commands.Add(new Command(Localization.Edit, "Edit", "ReceivedMessageRule", new { ruleId = receivedMessageRuleId }, new CommandIcon(null, "edit_20_regular", "", "")));

            //remove rule
            commandGroup.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=removeRules();", new CommandIcon(null, "delete_20_regular", "", "")));

            //move rule
            if (isRuleCount0 && isRuleCount1)
            {
                // Position 1 is the top, so it has no Up. For "1,3" the group holds Edit, Delete,
                // Down; for "3,3" it holds Edit, Delete, Up; for "2,3" both moves appear.
                if (index > 1)
                {
                    commandGroup.Commands.Add(new Command(Localization.Up, "", "", null, "", "onclick=moveRule(true);", new CommandIcon(null, "arrow_up_20_regular", "", "")));
                }

                // When index equals maximum the rule is last and gets no Down. With "1,1" neither
                // move is added.
                if (index < maximum)
                {
                    commandGroup.Commands.Add(new Command(Localization.Down, "", "", null, "", "onclick=moveRule(false);", new CommandIcon(null, "arrow_down_20_regular", "", "")));
                }
            }

            return commandGroup;
        }

        /// <summary>
        /// Same Edit and Delete commands as the group above but without the move entries, for cases
        /// where no position is supplied.
        /// </summary>
        public CommandGroup EditOrRemoveReceivedMessageRuleGroup(object param)
        {
            int receivedMessageRuleId = Command.GetIntFromObject(param);
            var commandGroup = new CommandGroup(true);

            //edit rule
            commandGroup.Commands.Add(new Command(Localization.Edit, "Edit", "ReceivedMessageRule", new { ruleId = receivedMessageRuleId }, new CommandIcon(null, "edit_20_regular", "", "")));

            //remove rule
            commandGroup.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=removeRules();", new CommandIcon(null, "delete_20_regular", "", "")));

            return commandGroup;
        }

        /// <summary>
        /// Only the removeRules() script, with no id, so it can act on a multi-selection made on
        /// the page.
        /// </summary>
        public CommandGroup RemoveReceivedMessageRulesGroup()
        {
            var commandGroup = new CommandGroup(true);

            //remove rule
            commandGroup.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=removeRules();", new CommandIcon(null, "delete_20_regular", "", "")));

            return commandGroup;
        }

        public CommandGroup AddSlaGroup()
        {
            var commandGroup = new CommandGroup();
            // The route values here are an empty string, as in AddRecivedMessageRuleGroup.
            commandGroup.Commands.Add(new Command(Localization.NewSLA, "Create", "Sla", "", new CommandIcon(null, "add_circle_20_regular", "", "")));
            return commandGroup;
        }

        public CommandGroup AddSlaAlertRuleGroup()
        {
            var commandGroup = new CommandGroup();
            // Alert rules are created through a page script rather than a route.
            commandGroup.Commands.Add(new Command(Localization.NewRule, "", "", null, "", "onclick=createRule();", new CommandIcon(null, "add_circle_20_regular", "", "")));
            return commandGroup;
        }

        /// <summary>
        /// param1 is the SLA id and param2 signals the removal state: null or empty means the SLA
        /// is active and gets Delete, while any other value means it is removed and gets Restore.
        /// Both also get an Edit submenu with Properties and the warning-rules entry.
        /// </summary>
        public CommandGroup RemoveOrRecoverSlaGroup(object param1, object param2)
        {
            var commandGroup = new CommandGroup(true);
            int slaId = Command.GetIntFromObject(param1);
            List<Command> commands = new List<Command>();
            List<Command> editCommands = new List<Command>();

            //Edit in RollableList
            editCommands.Add(new Command(Localization.Properties, "Edit", "Sla", new { slaId = slaId }));
            // Passes an empty action with the SlaAlertRules controller and the SLA id as slaId.
            editCommands.Add(new Command(Localization.RulesForSendingWarnings, "", "SlaAlertRules", new { slaId = slaId }));
            commands.Add(new RollableCommand(Localization.Edit, new CommandIcon(null, "edit_20_regular", "", ""), editCommands));

            // Replacing null with an empty string lets the next ToString call run without a
            // NullReferenceException.
            if (param2 == null)
                param2 = "";

            if (string.IsNullOrEmpty(param2.ToString()))
            {
                // The raw param1 text, not the parsed slaId, is placed inside single quotes in the
                // script call.
                commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=removeSla('" + param1.ToString() + "');", new CommandIcon(null, "delete_20_regular", "", "")));
            }
            else
            {
                commands.Add(new Command(Localization.RestoreRemoved, "", "", null, "", "onclick=recoverSla('" + param1.ToString() + "');", new CommandIcon(null, "delete_off_20_regular", "", "")));
            }

            commandGroup.Commands = commands.ToList();
            return commandGroup;
        }

        /// <summary>
        /// param2 carries an operation code for the selected SLAs: 1 adds Delete, 0 adds Restore,
        /// and 2 adds both. Any other number or non-integer text leaves the group empty. param2
        /// must not be null here, since ToString is called on it directly. param1 is passed
        /// unchanged into the scripts.
        /// </summary>
        public CommandGroup RemoveOrRecoverSlaMultiSelectGroup(object param1, object param2)
        {
            var commandGroup = new CommandGroup(true);
            bool isSameSlaOperation = int.TryParse(param2.ToString(), out int slaOperation);
            if (isSameSlaOperation)
            {
                if (slaOperation == 1)
                {
                    commandGroup.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=removeSla('" + param1.ToString() + "');", new CommandIcon(null, "delete_20_regular", "", "")));
                }
                else if (slaOperation == 0)
                {
                    commandGroup.Commands.Add(new Command(Localization.RestoreRemoved, "", "", null, "", "onclick=recoverSla('" + param1.ToString() + "');", new CommandIcon(null, "delete_off_20_regular", "", "")));
                }
                else if (slaOperation == 2)
                {
                    // Code 2 yields both commands, Delete first and then Restore.
                    commandGroup.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=removeSla('" + param1.ToString() + "');", new CommandIcon(null, "delete_20_regular", "", "")));
                    commandGroup.Commands.Add(new Command(Localization.RestoreRemoved, "", "", null, "", "onclick=recoverSla('" + param1.ToString() + "');", new CommandIcon(null, "delete_off_20_regular", "", "")));
                }
            }

            return commandGroup;
        }

        /// <summary>
        /// param1 goes in single quotes into both editRule and removeRule, so the two scripts
        /// receive the same value.
        /// </summary>
        public CommandGroup EditOrRemoveSlaAlertRuleGroup(object param1)
        {
            var commandGroup = new CommandGroup(true);

            commandGroup.Commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick=editRule('" + param1.ToString() + "');", new CommandIcon(null, "edit_20_regular", "", "")));
            commandGroup.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=removeRule('" + param1.ToString() + "');", new CommandIcon(null, "delete_20_regular", "", "")));

            return commandGroup;
        }

        public CommandGroup RemoveSlaAlertRulesMultiSelectGroup(object param1)
        {
            var commandGroup = new CommandGroup(true);

            // Same removeRule script as in the single-item group, but without Edit.
            commandGroup.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=removeRule('" + param1.ToString() + "');", new CommandIcon(null, "delete_20_regular", "", "")));

            return commandGroup;
        }

        public CommandGroup AddSlasRightGroup()
        {
            var commandGroup = new CommandGroup();

            // Uses the same createSlasRight() script as AddOrReplaceSectionSlasRightGroup, which
            // adds a Rewrite entry.
            commandGroup.Commands.Add(new Command(Localization.Add, "", "", null, "", "onclick=createSlasRight();", new CommandIcon(null, "add_circle_20_regular", "", "")));

            return commandGroup;
        }

        public CommandGroup DeleteSlasRightsGroup(object param1)
        {
            var commandGroup = new CommandGroup(true);
            // Uses the Remove2 label instead of Delete2, and param1 is passed as text in single
            // quotes.
            commandGroup.Commands.Add(new Command(Localization.Remove2, "", "", null, "", "onclick=removeSlasRights('" + param1.ToString() + "');", new CommandIcon(null, "delete_20_regular", "", "")));
            return commandGroup;
        }

        public CommandGroup AddOrReplaceSectionSlasRightGroup()
        {

            var commandGroup = new CommandGroup();
            commandGroup.Commands.Add(new Command(Localization.Add, "", "", null, "", "onclick=createSlasRight();", new CommandIcon(null, "add_circle_20_regular", "", "")));
            // Rewrite calls replaceSlasRights() without arguments and uses a person icon instead
            // of an add or delete icon.
            commandGroup.Commands.Add(new Command(Localization.Rewrite, "", "", null, "", "onclick=replaceSlasRights();", new CommandIcon(null, "person_20_regular", "", "")));
            return commandGroup;
        }

        public CommandGroup EditOrDeleteSectionSlasRightsGroup(object param1)
        {
            var commandGroup = new CommandGroup(true);

            // Both commands receive param1 as the same quoted string argument.
            commandGroup.Commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick=editSectionSlasRights('" + param1.ToString() + "');", new CommandIcon(null, "edit_20_regular", "", "")));
            commandGroup.Commands.Add(new Command(Localization.Remove2, "", "", null, "", "onclick=removeSectionSlasRights('" + param1.ToString() + "');", new CommandIcon(null, "delete_20_regular", "", "")));

            return commandGroup;
        }

        public CommandGroup DeleteSectionSlasRightsGroup(object param1)
        {
            var commandGroup = new CommandGroup(true);
            commandGroup.Commands.Add(new Command(Localization.Remove2, "", "", null, "", "onclick=removeSectionSlasRights('" + param1.ToString() + "');", new CommandIcon(null, "delete_20_regular", "", "")));
            return commandGroup;
        }

        public CommandGroup ImportOrExportLanguageGroup()
        {
            var commandGroup = new CommandGroup();
            // Both language commands pass "dont-show-shimmer" in the argument slot where other
            // commands pass an empty string. Export routes to Settings/ExportLanguages, while
            // import runs a page script.
            commandGroup.Commands.Add(new Command(Localization.DownloadDocumentForTranslation, "ExportLanguages", "Settings", null, "dont-show-shimmer", "", new CommandIcon(null, "arrow_download_20_regular", "", "")));
            commandGroup.Commands.Add(new Command(Localization.ImportTranslation, "", "", null, "dont-show-shimmer", "onclick=importLanguage();", new CommandIcon(null, "arrow_upload_20_regular", "", "")));
            return commandGroup;
        }

        public CommandGroup DefaultHtmlFontTypeGroup()
        {
            var commandGroup = new CommandGroup();
            // A single script command with no arguments.
            commandGroup.Commands.Add(new Command(Localization.RestoreDefaultTextFont, "", "", null, "", "onclick=restoreDefaultTextFont();", new CommandIcon(null, "settings_20_regular", "", "")));
            return commandGroup;
        }

        /// <summary>
        /// param1 must be a SectionsHelper. The as cast yields null for any other type, and the
        /// first property access would then throw. The group depends on TargetSectionId, HomePage,
        /// Folder, SectionRemoved, SelectedSectionId and the current user's roles.
        /// </summary>
        public CommandGroup SelectedSectionGroup(object param1)
        {
            var commandGroup = new CommandGroup(true);
            SectionsHelper sectionsHelper = param1 as SectionsHelper;
            List<Command> commands = new List<Command>();

            // Kept as text because it is inserted unquoted into the script, where it reads as a
            // JavaScript boolean.
            string isSection = "false";
            // A lifted comparison on the nullable TargetSectionId: null > 0 is false, so a null
            // target falls to the submenu branch. A positive target outside the home page gets a
            // single Edit link to the selected section.
            if (sectionsHelper.TargetSectionId > 0 && !sectionsHelper.HomePage)
            {
                commands.Add(new Command(Localization.Edit, "Edit", "Section", new { id = sectionsHelper.SelectedSectionId }, new CommandIcon(null, "edit_20_regular", "", "")));
            }
            else
            {
                // Properties is left out on the home page and the new-ticket form is left out for
                // folders. Service requesters and service team are always present. For example,
                // HomePage true and Folder false gives a submenu of form, requesters and team.
                List<Command> editCommands = new List<Command>();
                if (!sectionsHelper.HomePage)
                {
                    editCommands.Add(new Command(Localization.Properties, "Edit", "Section", new { id = sectionsHelper.SelectedSectionId }));
                }

                if (!sectionsHelper.Folder)
                {
                    // processId -1 is passed as a fixed value for every section: the form takes the
                    // section's own process.
                    editCommands.Add(new Command(Localization.FormForNewTicket, "EditFieldsForNewTicketFormInit", "FormEditor", new { sectionId = sectionsHelper.SelectedSectionId, processId = -1 }));
                }

                editCommands.Add(new Command(Localization.ServiceRequesters, "SectionSlas", "Slas", new { sectionId = sectionsHelper.SelectedSectionId }));
                editCommands.Add(new Command(Localization.ServiceTeam, "SectionRights", "Rights", new { sectionId = sectionsHelper.SelectedSectionId }));
                commands.Add(new RollableCommand(Localization.Edit, new CommandIcon(null, "edit_20_regular", "", ""), editCommands));
            }
            // Any non-zero value counts here, including negatives. A target of -1 therefore gets
            // the submenu from the branch above and still has isSection set to "true".
            if (sectionsHelper.TargetSectionId.HasValue && sectionsHelper.TargetSectionId.Value != 0)
            {
                isSection = "true";
            }

            // A removed section, other than the home page, gets only Restore, with false as the
            // second script argument. Otherwise the Delete entry below passes true.
            if (sectionsHelper.SectionRemoved && !sectionsHelper.HomePage)
            {
                commands.Add(new Command(Localization.RestoreRemoved, "", "", null, "", "onclick=removeOrRecoverSection(" + sectionsHelper.SelectedSectionId.ToString() + ",false," + isSection + ");", new CommandIcon(null, "delete_off_20_regular", "", "")));
            }
            else
            {
                // Delete depends on the signed-in person being an admin or a settings manager.
                // Other users get no delete or restore entry for an active section.
                if (PersonPrincipal.CurrentPerson.IsAdmin() || PersonPrincipal.CurrentPerson.IsSettingsManager())
                {
                    // The home page never gets Delete. Together with the check above, it never
                    // gets Restore either.
                    if (!sectionsHelper.HomePage)
                    {
                        commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=removeOrRecoverSection(" + sectionsHelper.SelectedSectionId.ToString() + ",true," + isSection + ");", new CommandIcon(null, "delete_20_regular", "", "")));
                    }
                }
            }

            // Order is the edit entry first, then at most one of Restore or Delete.
            commandGroup.Commands = commands.ToList();

            return commandGroup;
        }
    }
}
