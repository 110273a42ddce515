/*
 * Builds the command groups (toolbar buttons and menus) for software products, software licenses,
 * their detail tabs, the navigation data panels and the software filter. Most methods take a
 * helper object, read its flags and selection counts, and return a CommandGroup. Each Command in
 * the group either routes to a controller action with route values or runs a client-side script
 * through an onclick string. Several methods also read the current person from PersonPrincipal and
 * check module activation, so the same helper can yield different commands for different users.
 * ProductSelectedGroup calls SoftwareLicensesGroup to append the license commands to the product
 * commands.
 */
using Mimerex.API.AM;
using Mimerex.API.Common;
using static Mimerex.Global.ModuleInfo;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Service.Common.Commands
{
    public partial class CommandGroupService : ICommandGroupService
    {

        #region Software

        /// <summary>
        /// Builds the edit and delete commands for a selected software license. Only CanModify
        /// users get any commands.
        /// </summary>
        public CommandGroup SoftwareLicenseSelectedGroup(object helperClass)
        {
            // The helper may arrive typed or as JSON text. Any object that is not a
            // SoftwareLicensesHelper is deserialized from its ToString(), so a null helperClass
            // throws here.
            SoftwareLicensesHelper helper = helperClass is SoftwareLicensesHelper ? (SoftwareLicensesHelper)helperClass : JsonConvert.DeserializeObject<SoftwareLicensesHelper>(helperClass.ToString());

            var group = new CommandGroup(!helper.Short);
            var commands = new List<Command>();

            if (helper.CanModify)
            {
                // Commands appear when at least one row is selected or when a nonzero
                // SoftwareLicenseId is known.
                if (helper.SelectedCount > 0 || helper.SoftwareLicenseId != 0)
                {//edit/delete proizvodu
                    // Edit needs exactly one selection or a known id. For example, SelectedCount 3
                    // with SoftwareLicenseId 0 yields only Delete. Edit always routes with
                    // SoftwareLicenseId, so with SelectedCount 1 and id 0 the route gets id = 0.
                    if (helper.SelectedCount == 1 || helper.SoftwareLicenseId != 0)
                    {
                        commands.Add(new Command(Localization.Edit, "Edit", "SoftwareLicense", new { id = helper.SoftwareLicenseId }, new CommandIcon("edit_20_regular"), !helper.IsNewPage, !helper.IsNewPage));
                    }
                    // Delete is a client-side call and is added whenever the outer condition
                    // holds, whatever the selection count.
                    commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=softwareLicensesHelper.deleteSoftwareLicense();", new CommandIcon("delete_20_regular")));
                }
            }

            // In Short mode with at least one command, the commands collapse into a single
            // rollable "ThisLicense" entry. Otherwise the plain list is used and
            // VisibleCommandsCount is fixed at 1, even when both Edit and Delete exist. Short mode
            // with no commands takes the else branch and yields an empty list.
            if (helper.Short && commands.Any())
            {
                group.Commands.Add(new RollableCommand(Localization.ThisLicense, new CommandIcon("certificate_20_regular"), commands));
            }
            else
            {
                group.Commands = commands;
                group.VisibleCommandsCount = 1;
            }

            return group;
        }

        /// <summary>
        /// Each of the following small groups holds one client-side command handled by
        /// tabDetailHelper and needs no helper state.
        /// </summary>
        public CommandGroup SoftwareLicenseAddDocumentGroup()
        {
            CommandGroup commands = new CommandGroup(false);
            commands.Commands.Add(new Command(Localization.AddDocument, "", "", null, "", "onclick=tabDetailHelper.addDocument();", new CommandIcon("link_20_regular")));
            return commands;
        }

        public CommandGroup SoftwareLicenseRemoveDocumentGroup()
        {
            CommandGroup commands = new CommandGroup(true);
            commands.Commands.Add(new Command(Localization.RemoveDocument, "", "", null, "", "onclick=tabDetailHelper.removeDocument();", new CommandIcon("delete_20_regular")));
            return commands;
        }

        public CommandGroup SoftwareLicenseAddProductGroup()
        {
            CommandGroup commands = new CommandGroup(false);
            commands.Commands.Add(new Command(Localization.Add, "", "", null, "", "onclick=tabDetailHelper.addProduct();", new CommandIcon("add_circle_20_regular")));
            return commands;
        }

        /// <summary>
        /// The helper is cast directly with no JSON fallback, so any other type throws
        /// InvalidCastException. Remove depends only on CanDelete, so it appears even when nothing
        /// is selected.
        /// </summary>
        public CommandGroup SoftwareLicenseAddProductSelectedGroup(object helperClass)
        {
            SoftwareLicensesHelper helper = (SoftwareLicensesHelper)helperClass;
            CommandGroup commands = new CommandGroup(true);

            if (helper.SelectedCount == 1)
            {
                commands.Commands.Add(new Command(Localization.EditProduct, "", "", null, "", "onclick=tabDetailHelper.editProduct();", new CommandIcon("edit_20_regular")));
            }

            if (helper.CanDelete)
            {
                commands.Commands.Add(new Command(Localization.RemoveProduct, "", "", null, "", "onclick=tabDetailHelper.removeProduct();", new CommandIcon("delete_20_regular")));
            }

            return commands;
        }

        public CommandGroup SoftwareLicenseNewRelationGroup(object helperClass)
        {
            CommandGroup commands = new CommandGroup(false);
            commands.Commands.Add(new Command(Localization.NewRelation, "", "", null, "", "onclick=tabDetailHelper.newRelation();", new CommandIcon("link_20_regular")));
            return commands;
        }

        /// <summary>
        /// Editing a relation needs exactly one selection, while deleting accepts any positive
        /// count. For example, 2 selected rows give only Delete, and 0 gives an empty group.
        /// </summary>
        public CommandGroup SoftwareLicenseRelatedLicensesSelectedGroup(object helperClass)
        {
            SoftwareLicensesHelper helper = (SoftwareLicensesHelper)helperClass;
            CommandGroup commands = new CommandGroup(true);
            if (helper.SelectedCount == 1)
            {
                commands.Commands.Add(new Command(Localization.EditLicenseRelation, "", "", null, "", "onclick=tabDetailHelper.editRelation();", new CommandIcon("edit_20_regular")));
            }

            if (helper.SelectedCount > 0)
            {
                commands.Commands.Add(new Command(Localization.DeleteRelation, "", "", null, "", "onclick=tabDetailHelper.removeRelation();", new CommandIcon("delete_20_regular")));
            }
            return commands;
        }

        /// <summary>
        /// Builds the software tab commands of an object detail. The order of the commands depends
        /// on whether the object is a computer.
        /// </summary>
        public CommandGroup ObjectDetailSoftwareGroup(object helperClass)
        {

            ObjectDetailSoftwareHelper helper = (ObjectDetailSoftwareHelper)helperClass;
            CommandGroup commands = new CommandGroup(true);

            bool isComputer = (helper.ObjectType == ObjectDetailSoftwareTabModel.SoftwareObjectType.Computer);
            // The recognition command is created once and added in at most one of two places.
            // Non-computers get it before the license commands, and computers get it after them.
            var sendForRecognitionCmnd = new Command(Localization.SendForRecognition, "", "", null, "", "onclick=tabDetailHelper.sendForRecognition();", new CommandIcon("send_20_regular"));

            // Someone counts as an asset manager if License.CanUserManageAny allows it for them or
            // if they hold the asset administrator global role.
            bool isAssetManager = License.CanUserManageAny(PersonPrincipal.CurrentPersonId) || PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators);
            bool isScannedObject = false;
            // With zero object ids the scan check is also skipped, so isScannedObject stays false.
            // A null ObjectIds list would throw on Count.
            if (helper.ObjectIds.Count == 1)
            {//pokud je používaný fce u vice objektù tak se nekontroluje
                isScannedObject = SwLib.HasScan(helper.ObjectIds[0]);
            }

            if (Activation.IsModuleActivated(ModuleId.SoftwareRecognition) && !isComputer && helper.SendForRecognition)
            {
                commands.Commands.Add(sendForRecognitionCmnd);
            }

            // The assign, move and unassign commands need both asset-manager rights and the
            // license center module. Each is then gated by its own helper flag.
            if (isAssetManager && Activation.IsModuleActivated(ModuleId.SgLicenseCenter))
            {
                if (helper.AssignLicense)
                {
                    commands.Commands.Add(new Command(Localization.AssignLicense, "", "", null, "", "onclick=tabDetailHelper.assignLicense();", new CommandIcon("checkmark_20_regular")));
                }

                if (helper.MoveLicense)
                {
                    commands.Commands.Add(new Command(Localization.MoveLicense, "", "", null, "", "onclick=tabDetailHelper.moveLicense();", new CommandIcon("arrow_move_20_regular")));
                }

                if (helper.UnassignLicense)
                {
                    commands.Commands.Add(new Command(Localization.UnassignLicense, "", "", null, "", "onclick=tabDetailHelper.unassignLicense();", new CommandIcon("dismiss_20_regular")));
                }
            }

            // This branch and the non-computer one above test opposite values of isComputer, so
            // sendForRecognitionCmnd is added at most once.
            if (Activation.IsModuleActivated(ModuleId.SoftwareRecognition))
            {
                if (isComputer && helper.SendForRecognition)
                {
                    commands.Commands.Add(sendForRecognitionCmnd);
                }
            }

            // The visible count is fixed here. The scan-issue and installation commands added
            // below fall outside VisibleCommandsCount.
            commands.VisibleCommandsCount = commands.Commands.Count();

            // Reporting a scan issue needs a computer, exactly one scanned object, and one of the
            // two roles. This is narrower than isAssetManager, because License.CanUserManageAny
            // alone does not qualify.
            if (isComputer && isScannedObject)
            {
                if (PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators) ||
                    PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.SoftwareManager))
                {//tlaèítko se zobrazí pouze administrátoru majetku a správci sw
                    commands.Commands.Add(new Command(Localization.ReportSwScanIssue, "", "", null, "", "onclick=tabDetailHelper.reportSwScanIssue();", new CommandIcon("error_circle_settings_20_regular")));
                }
            }

            // For computers, AddInstallation is added whenever the asset-manager and
            // license-center checks pass. RemoveInstallation additionally needs the helper flag.
            if (isAssetManager && Activation.IsModuleActivated(ModuleId.SgLicenseCenter))
            {
                if (isComputer)
                {
                    commands.Commands.Add(new Command(Localization.AddInstallation, "", "", null, "", "onclick=tabDetailHelper.addInstallation();", new CommandIcon("desktop_arrow_down_20_regular")));
                    if (helper.RemoveInstallation)
                    {
                        commands.Commands.Add(new Command(Localization.RemoveInstallation, "", "", null, "", "onclick=tabDetailHelper.removeInstallation();", new CommandIcon("delete_20_regular")));
                    }
                }
            }

            return commands;
        }

        /// <summary>
        /// Only the helper flags decide here. This method checks no module and no role.
        /// </summary>
        public CommandGroup ProductDetailObjectsGroup(object helperClass)
        {
            ProductDetailObjectsHelper helper = (ProductDetailObjectsHelper)helperClass;
            CommandGroup commands = new CommandGroup(true);

            if (helper.AssignLicense)
            {
                commands.Commands.Add(new Command(Localization.AssignLicense, "", "", null, "", "onclick=tabDetailHelper.assignLicense();", new CommandIcon("checkmark_20_regular")));
            }

            if (helper.UnassignLicense)
            {
                commands.Commands.Add(new Command(Localization.UnassignLicense, "", "", null, "", "onclick=tabDetailHelper.unassignLicense();", new CommandIcon("dismiss_20_regular")));
            }

            return commands;
        }

        /// <summary>
        /// Builds the recognition-rule commands of a product. NewRule is always first and routes to
        /// Product/EditRule with productId = SelectedId.
        /// </summary>
        public CommandGroup ProductDetailSoftwareRecognitionRules(object helperClass)
        {
            ProductDetailRecognitionRulesHelper helper = (ProductDetailRecognitionRulesHelper)helperClass;
            CommandGroup commands = new CommandGroup(true);

            commands.Commands.Add(new Command(Localization.NewRule, "EditRule", "Product", new { productId = helper.SelectedId }, new CommandIcon("add_circle_20_regular"), true, true));
            // Editing needs exactly one selected rule and a non-empty RuleIds value.
            if (helper.IsOnlyOneSelected && !string.IsNullOrEmpty(helper.RuleIds))
            {
                // RuleIds is expected to be a prefix, an underscore and a number. "F_12" edits
                // with fileId = 12; any other prefix, e.g. "R_7", edits with registryId = 7. If
                // the number does not parse, idRule stays 0.
                string[] splitedRuleId = helper.RuleIds.Split('_');
                int idRule;
                int.TryParse(splitedRuleId[1], out idRule);
                object editParam = new { productId = helper.SelectedId };
                // The comparison is case-sensitive, so "f_12" takes the registryId branch.
                if (splitedRuleId[0] == "F")
                {
                    editParam = new { productId = helper.SelectedId, fileId = idRule };
                }
                else
                {
                    editParam = new { productId = helper.SelectedId, registryId = idRule };
                }
                commands.Commands.Add(new Command(Localization.Edit, "EditRule", "Product", editParam, new CommandIcon("edit_20_regular"), true, true));
            }

            // Enable, Disable and Delete need Short and a non-empty RuleIds value. ShowDisabled
            // adds Enable (status 1) and ShowEnabled adds Disable (status 0). Both appear when
            // both flags are true, and Delete is always added in this branch.
            if (helper.Short && !string.IsNullOrEmpty(helper.RuleIds))
            {
                if (helper.ShowDisabled)
                {
                    commands.Commands.Add(new Command(Localization.Enable, "", "", null, "", "onclick=tabDetailHelper.changeRuleStatus(1);", new CommandIcon("checkmark_circle_20_regular")));
                }

                if (helper.ShowEnabled)
                {
                    commands.Commands.Add(new Command(Localization.Disable, "", "", null, "", "onclick=tabDetailHelper.changeRuleStatus(0);", new CommandIcon("prohibited_20_regular")));
                }

                commands.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=tabDetailHelper.removeRule();", new CommandIcon("delete_20_regular")));
            }

            return commands;
        }

        /// <summary>
        /// AddComponent is always present. RemoveComponent needs at least one selected component.
        /// </summary>
        public CommandGroup ProductDetailComponentsGroup(object helperClass)
        {
            ProductDetailComponentsHelper helper = (ProductDetailComponentsHelper)helperClass;
            CommandGroup commands = new CommandGroup(true);

            commands.Commands.Add(new Command(Localization.AddComponent, "", "", null, "", "onclick=tabDetailHelper.addComponent();", new CommandIcon("add_circle_20_regular")));
            if (helper.AnySelection)
            {
                commands.Commands.Add(new Command(Localization.RemoveComponent, "", "", null, "", "onclick=tabDetailHelper.removeComponent();", new CommandIcon("delete_20_regular")));
            }
            return commands;
        }

        #endregion

        #region Detaily produktù a licencí

        /// <summary>
        /// The "as int?" conversion gives null for anything that is not a boxed int, such as a long
        /// or a string. The route value Id is then null.
        /// </summary>
        public CommandGroup SoftwareLicenseCreateGroup(object productId)
        {
            int? id = productId as int?;

            var group = new CommandGroup();

            group.Commands.Add(new Command(Localization.NewLicense, "Edit", "SoftwareLicense", new { Id = id }, new CommandIcon("add_circle_20_regular"), true, true));

            return group;
        }

        public CommandGroup SoftwareLicenseAssignLicenseGroup()
        {
            CommandGroup commands = new CommandGroup();
            commands.Commands.Add(new Command(Localization.AssignLicense, "", "", null, "", "onclick=tabDetailHelper.newAssignment();", new CommandIcon("checkmark_20_regular")));
            return commands;
        }

        public CommandGroup SoftwareLicenseAssignmentSelectedGroup(object helperClass)
        {
            CommandGroup commands = new CommandGroup(true);

            // Edit and Delete are added without checking the selection.
            commands.Commands.Add(new Command(Localization.Edit, "", "", null, "", "onclick=tabDetailHelper.editAssignment();", new CommandIcon("edit_20_regular")));
            commands.Commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=tabDetailHelper.deleteAssignment();", new CommandIcon("delete_20_regular")));

            return commands;
        }

        #endregion

        #region Odkaz Licence

        /// <summary>
        /// Builds the Licenses navigation and the NewLicense command for a product. Without the
        /// license center module this returns an empty group, so ProductSelectedGroup then appends
        /// nothing.
        /// </summary>
        public CommandGroup SoftwareLicensesGroup(object helperClass, object rollableCommand)
        {
            if (!Activation.IsModuleActivated(ModuleId.SgLicenseCenter))
            {
                return new CommandGroup();
            }

            // A null or non-bool argument counts as false.
            bool rollCommand = (rollableCommand as bool?) ?? false;

            //vraci id produktu
            SoftwareHelper helper = (helperClass is SoftwareHelper) ? (SoftwareHelper)helperClass : JsonConvert.DeserializeObject<SoftwareHelper>(helperClass.ToString());

            // In rolled mode SelectedId is cleared. Licenses then routes without an id, and
            // NewLicense routes with Id = null.
            if (rollCommand) helper.SelectedId = null;

            // A null SelectedId compares as false, so only a positive id is allowed. For example,
            // SelectedId 5 gives route values { Id = 5 }, while null or 0 gives null route values.
            bool allowSoftwareLicense = (helper.SelectedId > 0);

            var licensesCommand = new Command(Localization.Licenses, "Index", "SoftwareLicenses", (allowSoftwareLicense ? new { Id = helper.SelectedId.Value } : null), new CommandIcon("certificate_20_regular"), true);
            var newLicenseCommand = new Command(Localization.NewLicense, "Edit", "SoftwareLicense", new { Id = helper.SelectedId }, new CommandIcon("add_circle_20_regular"), true, true);

            var group = new CommandGroup();

            var commandsList = new List<Command>();
            commandsList.Add(licensesCommand);

            // NewLicense is added only for CanModify users.
            if (helper.CanModify) commandsList.Add(newLicenseCommand);

            // The combined rollable-and-clickable entry needs both rolled mode and CanModify, and
            // its click target is licensesCommand. A rolled call without CanModify falls to the
            // plain list holding only Licenses.
            if (rollCommand && helper.CanModify)
            {
                group.Commands.Add(new RollableAndClickableCommand(Localization.Licenses, new CommandIcon("certificate_20_regular"), commandsList, licensesCommand, Localization.Licenses));
            }
            else
            {
                group.Commands = commandsList;
            }

            return group;
        }

        #endregion

        #region Datapanel

        public CommandGroup TicketsNavigationCommandsGroup()
        {
            var commands = new CommandGroup();

            // One combined role mask is passed to HaveGlobalRole, and its result gates both the
            // TicketTemplates command and the Services command below.
            bool isCurrentPersonAdmin = PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId, PersonRights.GlobalRoles.TicketAdministrators | PersonRights.GlobalRoles.TicketTemplateAdministrators | PersonRights.GlobalRoles.KBAdministrator);
            // Ticket templates are shown to admins and to anyone who is a manager, operator or
            // solver in any section.
            if (isCurrentPersonAdmin || tPerson.IsAnySectionManager(PersonPrincipal.CurrentPersonId) || tPerson.IsAnySectionOperator(PersonPrincipal.CurrentPersonId) || tPerson.IsAnySectionSolver(PersonPrincipal.CurrentPersonId))
            {
                commands.Commands.Add(new Command(Localization.TicketTemplates, "Index", "TicketTemplates", null, new CommandIcon("slide_hide_20_regular")));
            }

            // The diary needs any role in any section. Services needs the combined admin check.
            if (PersonPrincipal.CurrentPerson.HaveAnySectionAnyRole())
            {
                commands.Commands.Add(new Command(Localization.Diary, "Index", "Diary", null, new CommandIcon("book_20_regular")));
            }

            if (isCurrentPersonAdmin)
            {
                commands.Commands.Add(new Command(Localization.Services, "Index", "Sections", null, new CommandIcon("text_box_settings_20_regular")));
            }

            return commands;
        }

        public CommandGroup ObjectsNavigationCommandsGroup()
        {
            var commands = new CommandGroup();

            // Only a person with a positive UserNodeId gets the entrusted-asset link.
            if (PersonPrincipal.Current.LocalIdentity.UserNodeId > 0)
            {
                commands.Commands.Add(new Command(Localization.MyEntrustedAsset, "Index", "MyAsset", null, new CommandIcon("phone_laptop_20_regular")));
            }

            // Object templates are shown to organization or template administrators, or to anyone
            // allowed to modify any template.
            if (PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId, PersonRights.GlobalRoles.OrganizationAdministrators | PersonRights.GlobalRoles.TemplateAdministrators) || PersonPrincipal.CurrentPerson.UserCanModifyAnyTemplates())
            {
                commands.Commands.Add(new Command(Localization.ObjectTemplates, "Index", "ObjectTemplates", null, new CommandIcon("laptop_settings_20_regular")));
            }

            return commands;
        }

        public CommandGroup DocumentsNavigationCommandsGroup()
        {
            var commands = new CommandGroup();

            // My documents needs both a positive UserNodeId and the electronic handover forms
            // activation.
            if (PersonPrincipal.Current.LocalIdentity.UserNodeId > 0 && ActivationHelper.IsElectronicHandoverFormsActivated)
            {
                commands.Commands.Add(new Command(Localization.MyDocuments, "Index", "MyDocuments", null, new CommandIcon("document_folder_20_regular")));
            }

            return commands;
        }

        #endregion

        #region Filtry

        /// <summary>
        /// Returns the Filter command, which renders the _Filter partial view with a
        /// SoftwareFilterViewModel. The model is built from the helper's cost center, organization
        /// id and accessible organizations.
        /// </summary>
        public CommandGroup FilterSoftwareGroup(object helperClass)
        {
            // The helper is accepted typed or as JSON text. Any other object is deserialized from
            // its ToString().
            SoftwareHelper helper = (helperClass is SoftwareHelper) ? (SoftwareHelper)helperClass : JsonConvert.DeserializeObject<SoftwareHelper>(helperClass.ToString());

            var model = new SoftwareFilterViewModel(helper.CostCenter, helper.OrganizationId, helper.accessibleOrganizations);
            var ret = new CommandWithCustomOption(Localization.Filter, new CommandIcon("filter_20_regular"), "", "", null, "~/Views/AM/Software/_Filter.cshtml", model);
            // This sets the Class value that the filter command carries.
            ret.Class = "dropdown-no-resize-close";

            return ret;
        }

        #endregion

        #region Detail produktu

        /// <summary>
        /// Builds the commands for a selected product and appends the license commands. Only Edit,
        /// Replace and State count toward visibleCommandsCount. For example, with CanModify,
        /// SelectedId 7, ShowDelete true and SelectedCount 1, the list is Edit, Replace, State,
        /// Delete, then the license commands, and visibleCommandsCount is 3.
        /// </summary>
        public CommandGroup ProductSelectedGroup(object helperClass)
        {
            SoftwareHelper helper = (helperClass is SoftwareHelper) ? (SoftwareHelper)helperClass : JsonConvert.DeserializeObject<SoftwareHelper>(helperClass.ToString());

            var group = new CommandGroup(true);

            var commands = new List<Command>();
            int visibleCommandsCount = 0;

            if (helper.CanModify)
            {
                // Edit and Replace need a nonzero, non-null SelectedId.
                if (helper.SelectedId != null && helper.SelectedId != 0)
                {
                    //edit/delete produktu
                    commands.Add(new Command(Localization.Edit, "Edit", "Product", new { id = helper.SelectedId }, new CommandIcon("edit_20_regular"), !helper.IsNewPage, !helper.IsNewPage));
                    visibleCommandsCount++;

                    if (helper.ShowDelete)
                    {//pokud se rozptyluji SW nove pak admin smazal produkty
                        commands.Add(new Command(Localization.ReplaceWithCertifiedProduct, "", "", null, "", "onclick=softwareHelper.replaceProduct();", new CommandIcon("box_multiple_arrow_right_20_regular")));
                        visibleCommandsCount++;
                    }
                }

                // State works on any positive selection count, independent of SelectedId.
                if (helper.SelectedCount > 0)
                {
                    //stav produktu
                    commands.Add(new Command(Localization.State, "", "", null, "", "onclick=softwareHelper.statusProduct();", new CommandIcon("arrow_sync_circle_20_regular")));
                    visibleCommandsCount++;
                }

                // Delete depends only on ShowDelete, so it can appear without a SelectedId.
                if (helper.ShowDelete)
                {   //pokud se rozptyluji SW nove pak admin smazal produkty
                    commands.Add(new Command(Localization.Delete2, "", "", null, "", "onclick=softwareHelper.deleteProduct();", new CommandIcon("delete_20_regular")));
                }
            }

            // The original helperClass is passed on, so a JSON helper is deserialized again inside
            // SoftwareLicensesGroup. Passing false keeps the license commands as a plain list that
            // can be merged here.
            if (!helper.HideProductLicenseCommands)
            {
                commands.AddRange(this.SoftwareLicensesGroup(helperClass, false).Commands);
            }

            // Short mode with commands gives a single "ThisProduct" rollable entry. Otherwise the
            // list is used directly with the counted visible commands, and an empty list gives a
            // count of 0.
            if (helper.Short && commands.Any())
            {
                group.Commands.Add(new RollableCommand(Localization.ThisProduct, new CommandIcon("apps_20_regular"), commands));
            }
            else
            {
                group.Commands = commands;
                group.VisibleCommandsCount = visibleCommandsCount;
            }

            return group;
        }

        #endregion
    }
}
