/*
 * Builds the toolbar and context-menu command groups for the Entra tenant pages, the object rule
 * pages, statistics reset and print preview. Each method creates a CommandGroup, decides which
 * Command entries to add from its arguments, module activation and a helper object, and returns
 * the group. A command either names an action and controller with route values, or carries an
 * onclick script that runs in the browser. The rule methods turn a JSON string into an
 * ObjectRuleHelper, whose comma-separated selected ids decide which commands appear.
 */
using Newtonsoft.Json;

using Mimerex.API.Common;
using Mimerex.API.Utils;
using static Mimerex.Global.ModuleInfo;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Service.Common.Commands
{
    public partial class CommandGroupService : ICommandGroupService
    {
        public CommandGroup EntraIndexGroup(object newCommand, object entraHelper)
        {
            // The helper carries the tenant count and the current selection that the branches
            // below test.
            EntraCommandsHelper? helper = EntraCommandsHelper.LoadFrom(entraHelper);

            // The selected tenants' half is the selection's group (the bar and the row's menu).
            var group = new CommandGroup(!Command.GetBoolFromObject(newCommand));
            // newCommand picks between the two halves: true builds the new-item group and false
            // builds the selection group, and the constructor receives the inverse flag.
            if (Command.GetBoolFromObject(newCommand))
            {
                // Add Tenant shows when the module is activated, and otherwise only while no
                // tenant exists yet.
                if (Activation.IsModuleActivated(ModuleId.EntraID) || helper.TenantsCount < 1)
                    group.Commands.Add(new Command(Localization.AddTenant, "Edit", "Entra", null, new CommandIcon(null, "add_circle_20_regular", "", ""), true, true));
            }
            else
            {
                // Edit and Set Features need exactly one selected tenant because their route
                // carries a single id.
                if (helper.SelectedCount == 1)
                {
                    group.Commands.Add(new Command(Localization.Edit, "Edit", "Entra", new { id = helper.SelectedId }, new CommandIcon(null, "edit_20_regular", "", ""), true, true));
                    group.Commands.Add(new Command(Localization.SetFeatures, "SetFeatures", "Entra", new { id = helper.SelectedId }, new CommandIcon(null, "task_list_ltr_20_regular", "", ""), true, true));
                }
                // Removal runs in the browser through entra.removeTenants, so the command has no
                // action, controller or route values.
                if (helper.SelectedToDeleteCount > 0)
                    group.Commands.Add(new Command(Localization.Remove2, "", "", null, "", "onclick=entra.removeTenants();", new CommandIcon(null, "delete_20_regular", "", ""), false, false));
            }

            return group;
        }

        public CommandGroup EntraFeaturesSingleTenantGroup(object objectId)
        {
            var group = new CommandGroup();
            // objectId is converted to an int before it goes into the Edit route values.
            int objId = Command.GetIntFromObject(objectId);
            group.Commands.Add(new Command(Localization.Edit, "Edit", "Entra", new { id = objId }, new CommandIcon(null, "edit_20_regular", "", ""), true, true));

            // Unlike the index group, this group offers Add Tenant only when the module is
            // activated.
            if (Activation.IsModuleActivated(ModuleId.EntraID))
                group.Commands.Add(new Command(Localization.AddTenant, "Edit", "Entra", null, new CommandIcon(null, "add_circle_20_regular", "", "")));

            return group;
        }

        public CommandGroup ResetStatisticsGroup()
        {
            var group = new CommandGroup();
            // Resetting is done by the page's resetStatistics script, so the command names no
            // action or controller.
            group.Commands.Add(new Command(Localization.ResetStatistics, "", "", null, "", "onclick=resetStatistics();", new CommandIcon(null, "arrow_reset_20_regular", "", ""), false, false));
            return group;
        }

        public CommandGroup ObjectRulesGroup(object newCommand, object helperJson)
        {
            int id = 0;
            var group = new CommandGroup(true);
            var helper = new ObjectRuleHelper();
            var ids = new List<int>();

            // Interpolation turns null into an empty string, so null, "" and "0" all skip parsing
            // and keep the empty defaults.
            string helperJsonS = $"{helperJson}";
            if (helperJsonS != "" && helperJsonS != "0")
            {
                helper = JsonConvert.DeserializeObject<ObjectRuleHelper>(helperJsonS);
                ids = StringExtensions.ToIntList(helper.SelectedIds, ',');
            }

            if (Command.GetBoolFromObject(newCommand))
            {
                // id is never changed in this method, so New Rule opens Edit with id 0.
                group.Commands.Add(new Command(Localization.NewRule, "Edit", "ObjectRule", new { id }, new CommandIcon(null, "add_circle_20_regular", "", ""), true, true));
            }
            else
            {
                // Run All Rules targets the ObjectRules controller, while the Diary targets
                // ObjectRule.
                group.Commands.Add(new Command(Localization.RunAllRules, "RunAllRules", "ObjectRules", null, new CommandIcon(null, "play_20_regular", "", ""), false, false));
                group.Commands.Add(new Command(Localization.Diary, "OpenLogs", "ObjectRule", null, new CommandIcon(null, "book_20_regular", "", ""), true, true));
            }

            return group;
        }

        public CommandGroup ObjectRuleGroup(object helperJson)
        {
            int id = 0;
            var group = new CommandGroup(true);
            var ids = new List<int>();
            var helper = new ObjectRuleHelper();

            string helperJsonS = $"{helperJson}";
            if (helperJsonS != "" && helperJsonS != "0")
            {
                helper = JsonConvert.DeserializeObject<ObjectRuleHelper>(helperJsonS);
                ids = StringExtensions.ToIntList(helper.SelectedIds, ',');
            }
            // Nothing is added when no id was parsed or when the first id is 0, for example when
            // the JSON was "" or "0".
            if (ids.Count() > 0 && ids[0] != 0)
            {
                // Edit and the move commands need exactly one id and the AM Autopilot activation.
                // With ids [4, 9] they are skipped, and only the bulk commands below remain.
                if(ActivationHelper.IsAMAutopilotActivated && ids.Count() == 1)
                {
                    id = ids[0];
                    // Certified rules get no Edit command here and no Delete command further down.
                    if(!helper.IsCertified)
                        group.Commands.Add(new Command(Localization.Edit, "Edit", "ObjectRule", new { id }, new CommandIcon(null, "edit_20_regular", "", ""), true,true));
                    if(helper.ShowMoveUp)
                        group.Commands.Add(new Command(Localization.MoveUp, "MoveUp", "ObjectRule", new { id }, new CommandIcon(null, "arrow_up_20_regular", "", "")));
                    if (helper.ShowMoveDown)
                        group.Commands.Add(new Command(Localization.MoveDown, "MoveDown", "ObjectRule", new { id }, new CommandIcon(null, "arrow_down_20_regular", "", "")));
                }

                // Joining the parsed integers rebuilds the list from numbers only. For example,
                // ids [3, 7] give "3,7", which is used in enableRule([3,7]) and removeRule('3,7').
                string safeIds = string.Join(",", ids);

                // Disable posts the id list as route values, while Enable and Delete run page
                // scripts with the joined string.
                if(helper.ShowDisable)
                    group.Commands.Add(new Command(Localization.Disable, "Disable", "ObjectRule", new { ids }, new CommandIcon(null, "prohibited_20_regular", "", "")));
                if (helper.ShowEnable)
                    group.Commands.Add(new Command(Localization.Enable, "", "", null, "", "onclick=enableRule(["+ safeIds + "]);", new CommandIcon(null, "checkmark_circle_20_regular", "", ""), false, false));

                if(!helper.IsCertified && ActivationHelper.IsAMAutopilotActivated)
                    group.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=removeRule('"+safeIds+"');", new CommandIcon(null, "delete_20_regular", "", ""), false, false));
            }

            return group;
        }

        public CommandGroup PrintPreviewGroup()
        {
            var group = new CommandGroup();
            // The command clicks the #previewSubmitButton element, and returning false from the
            // onclick handler stops the default action of the clicked element.
            group.Commands.Add(new Command(Localization.Preview, "", "", null, "", "onclick=$('#previewSubmitButton').click();return(false);", new CommandIcon(null, "checkmark_20_regular", "", ""), false, false));
            return group;
        }
    }
}
