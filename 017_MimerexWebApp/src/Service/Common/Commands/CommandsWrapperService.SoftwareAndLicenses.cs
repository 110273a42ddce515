/*
 * Builds the command bars (CommandsWrapper) for the advanced settings, software licence, software
 * and product, Entra, import, object rule and relation diagram pages. Most methods accept a helper
 * that is either already the expected type or an object whose ToString() yields JSON for it, and
 * they deserialize only in the second case. Each method then fills the General, Second, Third and
 * Others sections of a new wrapper with predefined groups from _commandGroupService. What gets
 * added depends on permissions, activated modules, selection counts and view flags. Groups that
 * depend on a selection are added only when something is selected, and several groups are added
 * only if they contain at least one command.
 */
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Resources;
using NPOI.Util;
using System.Collections.Generic;
using System.Linq;
using static Mimerex.WebApp.Models.AM.Object.Detail.ObjectDetailSoftwareTabModel;

namespace Mimerex.WebApp.Service.Common.Commands
{
    public partial class CommandsWrapperService : ICommandsWrapperService
    {
        #region Commands

        /// <summary>
        /// The "new advanced setting" group is always present. The manage group needs SelectedCount
        /// above zero, so with 0 selected only the General section is filled.
        /// </summary>
        private CommandsWrapper CommandsForAdvancedIndex(object helper)
        {
            // The `is` check reuses a typed helper as it is. Any other value is parsed from its
            // ToString() text, so a null helper throws here.
            var advancedSettingsHelper = helper is AdvancedSettingsHelper ? (AdvancedSettingsHelper)helper : JsonConvert.DeserializeObject<AdvancedSettingsHelper>(helper.ToString());
            var commands = new CommandsWrapper();

            commands.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewAdvancedSetting));

            if (advancedSettingsHelper.SelectedCount > 0)
            {
                commands.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ManageAdvancedSettings, advancedSettingsHelper));
            }

            return commands;
        }

        /// <summary>
        /// The create-licence command depends on the current person's right to modify licences, not
        /// on the helper. The selected-licence group appears only in list mode (no detail
        /// displayed) and only if it has commands.
        /// </summary>
        private CommandsWrapper CommandsForSoftwareLicensesIndex(object helper)
        {
            var commands = new CommandsWrapper();
            var helperClass = helper is SoftwareLicensesHelper ? (SoftwareLicensesHelper)helper : JsonConvert.DeserializeObject<SoftwareLicensesHelper>(helper.ToString());

            if (PersonPrincipal.CurrentPerson.UserCanModifyAnyLicenses())
            {
                commands.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SoftwareLicenseCreate, helperClass.ProductId));
            }

            if (!helperClass.DetailIsDisplayed)
            {
                var groupSoftwareLicenseSelected = _commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SoftwareLicenseSelected, helperClass);
                if (groupSoftwareLicenseSelected.Commands.Any())
                {
                    commands.SecondSection.Groups.Add(groupSoftwareLicenseSelected);
                }
            }

            // The filter group receives the helper exactly as passed in, not the deserialized
            // SoftwareLicensesHelper.
            commands.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.FilterLicenses, helper));

            return commands;
        }

        /// <summary>
        /// No deserialization happens here, so the command group service receives the helper in
        /// whatever form the caller supplied.
        /// </summary>
        private CommandsWrapper CommandsForSoftwareLicenseDetail(object helper)
        {
            var commands = new CommandsWrapper();
            commands.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SoftwareLicenseSelected, helper));

            return commands;
        }

        /// <summary>
        /// Add and remove document commands both need CanModify. Adding also needs permission on
        /// some document folder, and removing needs a selection. The licence-selected group is
        /// added regardless, so a read-only user still gets it.
        /// </summary>
        private CommandsWrapper CommandsForSoftwareLicenseDetailAttachments(object helper)
        {
            var attachmentProperties = helper is SoftwareLicensesDetailAttachmentsHelper ? (SoftwareLicensesDetailAttachmentsHelper)helper : JsonConvert.DeserializeObject<SoftwareLicensesDetailAttachmentsHelper>(helper.ToString());
            var commands = new CommandsWrapper();

            if (attachmentProperties.CanModify)
            {
                if (attachmentProperties.HasAnyDocumentFolderChangePermission)
                {
                    commands.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SoftwareLicenseAddDocument));
                }

                if (attachmentProperties.AnySelection)
                {
                    commands.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SoftwareLicenseRemoveDocument));
                }
            }

            commands.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SoftwareLicenseSelected, attachmentProperties));

            return commands;
        }

        /// <summary>
        /// Without CanModify this method returns an empty wrapper. For example, CanModify true with
        /// SelectedCount 0 fills General and Others but leaves Second empty.
        /// </summary>
        private CommandsWrapper CommandsForSoftwareLicenseDetailProducts(object helper)
        {
            var productsProperties = helper is SoftwareLicensesHelper ? (SoftwareLicensesHelper)helper : JsonConvert.DeserializeObject<SoftwareLicensesHelper>(helper.ToString());
            var commands = new CommandsWrapper();

            if (productsProperties.CanModify)
            {
                commands.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SoftwareLicenseAddProduct, productsProperties));

                if (productsProperties.SelectedCount > 0)
                {
                    commands.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SoftwareLicenseAddProductSelected, productsProperties));
                }

                commands.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SoftwareLicenseSelected, productsProperties));
            }

            return commands;
        }

        /// <summary>
        /// Works the same way as the products tab: nothing unless CanModify, and the
        /// assignment-selected group only when SelectedCount &gt; 0.
        /// </summary>
        private CommandsWrapper CommandsForSoftwareLicenseDetailAssignment(object helper)
        {
            var assignmentProperties = helper is SoftwareLicensesHelper ? (SoftwareLicensesHelper)helper : JsonConvert.DeserializeObject<SoftwareLicensesHelper>(helper.ToString());
            var commands = new CommandsWrapper();

            if (assignmentProperties.CanModify)
            {
                commands.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SoftwareLicenseAssignLicense, assignmentProperties));

                if (assignmentProperties.SelectedCount > 0)
                {
                    commands.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SoftwareLicenseAssignmentSelected, assignmentProperties));
                }

                commands.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SoftwareLicenseSelected, assignmentProperties));
            }

            return commands;
        }

        /// <summary>
        /// Works the same way as the products and assignment tabs, with the new-relation and
        /// related-licences-selected groups.
        /// </summary>
        private CommandsWrapper CommandsForSoftwareLicenseDetailRelatedLicenses(object helper)
        {
            var relatedLicensesProperties = helper is SoftwareLicensesHelper ? (SoftwareLicensesHelper)helper : JsonConvert.DeserializeObject<SoftwareLicensesHelper>(helper.ToString());
            var commands = new CommandsWrapper();

            if (relatedLicensesProperties.CanModify)
            {
                commands.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SoftwareLicenseNewRelation, relatedLicensesProperties));

                if (relatedLicensesProperties.SelectedCount > 0)
                {
                    commands.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SoftwareLicenseRelatedLicensesSelected, relatedLicensesProperties));
                }

                commands.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SoftwareLicenseSelected, relatedLicensesProperties));
            }

            return commands;
        }

        /// <summary>
        /// On a new page the tree command comes first. Software commands need an activated software
        /// module and an object outside discarded assets and the recycle bin. The object index
        /// group is then chosen according to whether anything was added.
        /// </summary>
        private CommandsWrapper CommandsForObjectDetailSoftware(object detailHelper)
        {
            var helper = detailHelper is ObjectDetailSoftwareHelper ? (ObjectDetailSoftwareHelper)detailHelper :
                         JsonConvert.DeserializeObject<ObjectDetailSoftwareHelper>(detailHelper.ToString());

            var commands = new CommandsWrapper();
            
			if (helper.IsOnNewPage)
            {
                // FirstOrDefault gives null when ObjectIds is null or empty, so the tree group may
                // receive no object id.
                commands.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectDetailShowTree, helper.ObjectIds?.FirstOrDefault(), helper.IsTemplate));
            }
            

            // Activating either software module is enough to offer the software commands.
            if (Activation.IsModuleActivated(Global.ModuleInfo.ModuleId.AMSoftwareAssetManagement) ||
                Activation.IsModuleActivated(Global.ModuleInfo.ModuleId.AMSoftwareLicenses))
            {
				if (!helper.IsInDiscardedAssetsOrRecycleBin)
                {
                    // Because && binds tighter than ||, the inner condition reads (User and any
                    // licence action) or SendForRecognition. Computers always qualify, users need
                    // assign, move or unassign, and any object type qualifies when
                    // SendForRecognition is set. For example, a user with no licence flags but
                    // SendForRecognition true still gets the group.
                    if (helper.ObjectType == SoftwareObjectType.Computer ||
                                (helper.ObjectType == SoftwareObjectType.User && (helper.AssignLicense || helper.MoveLicense || helper.UnassignLicense) ||
								 helper.SendForRecognition))
                    {
                        commands.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectDetailSoftware, helper));
                    }
                }
            }

            // This choice reads VisibleSectionsCount after the earlier groups were added, so it
            // must stay the last step. If any section is visible, the full ObjectIndex group is
            // used; otherwise the shorter ObjectIndexShort group is used.
            commands.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                commands.VisibleSectionsCount > 0 ? CommandGroupPredefined.ObjectIndex : CommandGroupPredefined.ObjectIndexShort,
                helper, Localization.ThisObject, false));

            return commands;
        }

        /// <summary>
        /// The filter and licences groups are always added. The product-selected group is added
        /// only when a product id is selected and the returned group is non-null with commands. The
        /// raw helper goes to the service, and the parsed copy is only used to read SelectedId.
        /// </summary>
        private CommandsWrapper CommandsForSoftwareIndex(object helper)
        {
            var commands = new CommandsWrapper();
            var helperClass = helper is SoftwareHelper ? (SoftwareHelper)helper : JsonConvert.DeserializeObject<SoftwareHelper>(helper.ToString());

            commands.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.FilterSoftware, helper));
            commands.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SoftwareLicenses, helper, true));

            if (helperClass.SelectedId != 0)
            {
                var commandGroup = _commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ProductSelected, helper);
                if (commandGroup != null && commandGroup.Commands.Count > 0)
                {
                    commands.OthersSection.Groups.Add(commandGroup);
                }
            }

            return commands;
        }

        /// <summary>
        /// The objects group needs both a licence action (assign or unassign) and CanModify. The
        /// product-selected group is added in every case.
        /// </summary>
        private CommandsWrapper CommandsForProductDetailObjects(object detailHelper)
        {
            var helper = detailHelper is ProductDetailObjectsHelper ? (ProductDetailObjectsHelper)detailHelper : JsonConvert.DeserializeObject<ProductDetailObjectsHelper>(detailHelper.ToString());
            var commands = new CommandsWrapper();

            if (helper.AssignLicense || helper.UnassignLicense)
            {
                if (helper.CanModify)
                {
                    commands.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ProductDetailObjects, helper));
                }
            }

            commands.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ProductSelected, helper));

            return commands;
        }

        /// <summary>
        /// The product-selected group receives the helper as passed in.
        /// </summary>
        private CommandsWrapper CommandsForProductDetail(object helper)
        {
            var helperClass = helper is SoftwareHelper ? (SoftwareHelper)helper : JsonConvert.DeserializeObject<SoftwareHelper>(helper.ToString());
            var commands = new CommandsWrapper();

            commands.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ProductSelected, helper));

            return commands;
        }

        /// <summary>
        /// Both groups receive the deserialized helper, so the service always sees a
        /// ProductDetailRecognitionRulesHelper here.
        /// </summary>
        private CommandsWrapper CommandsForProductDetailRecognitionRules(object helper)
        {
            var helperClass = helper is ProductDetailRecognitionRulesHelper ? (ProductDetailRecognitionRulesHelper)helper : JsonConvert.DeserializeObject<ProductDetailRecognitionRulesHelper>(helper.ToString());
            var commands = new CommandsWrapper();

            commands.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ProductDetailRecognitionRules, helperClass));
            commands.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ProductSelected, helperClass));

            return commands;
        }

        /// <summary>
        /// Component editing is offered only for products not certified by MIMEREX and only when
        /// the user can modify them.
        /// </summary>
        private CommandsWrapper CommandsForProductDetailComponents(object detailHelper)
        {
            var helper = detailHelper is ProductDetailComponentsHelper ? (ProductDetailComponentsHelper)detailHelper : JsonConvert.DeserializeObject<ProductDetailComponentsHelper>(detailHelper.ToString());
            var commands = new CommandsWrapper();

            if (!helper.IsCertifiedByMIMEREX)
            {
                if (helper.CanModify)
                {
                    commands.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ProductDetailComponents, helper));
                }
            }

            // Short must be set before the product-selected group is built, so that group knows
            // whether a section is already visible. For a certified product nothing is added
            // above, and Short is false. When a typed helper was passed in, this assignment
            // changes the caller's object, since the `is` check keeps the same reference.
            helper.Short = commands.VisibleSectionsCount > 0;
            commands.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ProductSelected, helper));

            return commands;
        }

        #region AM Entra

        /// <summary>
        /// The first EntraIndex group, with flag true, gets the raw helper.
        /// EntraCommandsHelper.LoadFrom then turns it into a typed helper whose SelectedCount
        /// decides whether the second group, with flag false, is added. Here the flag comes before
        /// the helper in the call.
        /// </summary>
        private CommandsWrapper CommandsForEntraIndex(object helperClass)
        {
            var commands = new CommandsWrapper();
            commands.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EntraIndex,true, helperClass));

            var helper = EntraCommandsHelper.LoadFrom(helperClass);
            if (helper.SelectedCount > 0)
            {
                commands.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EntraIndex, false, helper));
            }

            return commands;
        }

        /// <summary>
        /// An OK submit group is followed by the single-tenant features group, which receives the
        /// id unchanged.
        /// </summary>
        private CommandsWrapper CommandsForEntraFeaturesSingleTenant(object id)
        {
            var commands = new CommandsWrapper();
            commands.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitOk));
            commands.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EntraFeaturesSingleTenant, id));

            return commands;
        }

        #endregion

        #region Import - Export

        /// <summary>
        /// Has no helper and no conditions, so this page always gets the same single group.
        /// </summary>
        private CommandsWrapper CommandsForImportObjectTemplates()
        {
            var commands = new CommandsWrapper();
            commands.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ImportObjectTemplates));

            return commands;
        }

        #endregion

        #region Rules since 26.2

        /// <summary>
        /// The ids argument is either empty, "0" or JSON for ObjectRuleHelper. The selected ids are
        /// parsed only to decide whether the single-rule group is shown, and every group receives
        /// the original ids object.
        /// </summary>
        private CommandsWrapper CommandsForObjectRules(object ids)
        {
            var commands = new CommandsWrapper();
            var helperClass = new ObjectRuleHelper();
            var selectedIds = new List<int>();
            // String interpolation turns a null ids into "", so null, "" and 0 all skip parsing
            // and leave selectedIds empty. For example, ids = 0 yields only the Third section,
            // plus General when the Autopilot module is active.
            var idsStr = $"{ids}";

            if (idsStr != "" && idsStr != "0")
            {
                helperClass = JsonConvert.DeserializeObject<ObjectRuleHelper>(idsStr);
                // ToIntList converts the helper's SelectedIds into integers. The Second section
                // group depends only on whether this list is non-empty.
                selectedIds = helperClass.SelectedIds.ToIntList();
            }

            if (ActivationHelper.IsAMAutopilotActivated)
            {
                commands.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectRulesGroup, true, ids));
            }

            if(selectedIds.Count > 0)
            {
                commands.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectRuleGroup, ids));
            }

            // The same ObjectRulesGroup is requested with flag false for the Third section, and
            // this group is added regardless of activation or selection.
            commands.ThirdSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectRulesGroup, false, ids));

            return commands;
        }

        #endregion

        #region Relations

        /// <summary>
        /// Handles the relation diagram and its table view. The commands depend on whether the page
        /// is new, on diagram or table mode, and on how many objects and edges are selected.
        /// </summary>
        private CommandsWrapper CommandsForObjectDetailRelations(object detailHelper)
        {
            var commands = new CommandsWrapper();
            // `as` yields null for anything that is not an ObjectDetailRelationsHelper, which then
            // falls back to JSON parsing of ToString().
            var helper = detailHelper as ObjectDetailRelationsHelper;

            if (helper == null)
            {
                helper = JsonConvert.DeserializeObject<ObjectDetailRelationsHelper>(detailHelper.ToString());
            }

            if (helper.IsOnNewPage)
            {
                commands.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ObjectDetailShowTree, helper.ObjectIds?.FirstOrDefault(), helper.IsTemplate));
            }

            // Saving as an image is offered only in diagram view, not in table view.
            if (!helper.IsTable)
            {
                commands.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SaveAsImage));
            }

            if (helper.SelectedObjectIds?.Any() == true)
            {
                // Link commands for a selected object require exactly one selected object. With
                // several selected, only the index groups below are added.
                if (helper.SelectedObjectIds?.Count == 1)
                {
                    var groupLinkDiagramObjectSelected = _commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.LinkDiagramObjectSelected, helper.IsTable);
                    if (groupLinkDiagramObjectSelected.Commands.Any())
                    {
                        commands.ThirdSection.Groups.Add(groupLinkDiagramObjectSelected);
                    }
                }
                

                // The selected-objects group gets a helper from Copy() whose ObjectIds and
                // ClassIds are replaced by the selection and whose CommandsForDetail is set. The
                // helper itself then backs the "this object" group, which passes false.
                var helperSelected = helper.Copy();
                helperSelected.ObjectIds = helperSelected.SelectedObjectIds;
                helperSelected.ClassIds = helperSelected.SelectedClassIds;
                helperSelected.CommandsForDetail = true;

                commands.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                    CommandGroupPredefined.ObjectIndexShort, helperSelected, Localization.SelectedObject));
                commands.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                    CommandGroupPredefined.ObjectIndexShort, helper, Localization.ThisObject, false));
            }
            else
            {
                // In table view the link-object group is still requested without a selection, and
                // it is kept only if it has commands.
                if (helper.IsTable)
                {
                    var commandsGroup = _commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.LinkDiagramObjectSelected, helper.IsTable);
                    if (commandsGroup.Commands.Any())
                    {
                        commands.ThirdSection.Groups.Add(commandsGroup);
                    }
                }

                commands.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(
                    CommandGroupPredefined.ObjectIndexShort, helper, Localization.ThisObject));
            }

            // An edge group appears only when exactly one edge is selected, and it receives that
            // edge's id. A null SelectedEdgeIds makes the comparison false.
            if (helper.SelectedEdgeIds?.Count == 1)
            {
                var commandsGroup = _commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.LinkDiagramEdgeSelected, helper.SelectedEdgeIds?.FirstOrDefault(), helper.IsTable);
                if (commandsGroup.Commands.Any())
                {
                    commands.ThirdSection.Groups.Add(commandsGroup);
                }
            }

            return commands;
        }

        /// <summary>
        /// Print preview gets one fixed group and no helper.
        /// </summary>
        private CommandsWrapper CommandsForPrintPreview()
        {
            var commands = new CommandsWrapper();
            commands.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.PrintPreview));

            return commands;
        }
		#endregion
		#endregion
	}
}
