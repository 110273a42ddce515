/*
 * Builds the command bars for the web pages: each result is a CommandsWrapper whose GeneralSection
 * and SecondSection hold CommandGroup objects. SetCommands chooses a page-specific builder from a
 * CommandsForPage value and passes it up to three untyped arguments. Each builder asks
 * ICommandGroupService for predefined groups by CommandGroupPredefined key and adds them to the
 * wrapper in order. SetCommand instead returns one CommandGroup, for callers that need a single
 * group rather than a full bar. The only state is the two injected services, assigned once in the
 * constructor, so the builders below create a new wrapper on each call and share no results
 * between calls.
 */
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;

namespace Mimerex.WebApp.Service.Common.Commands
{
    public partial class CommandsWrapperService : ICommandsWrapperService
    {
        /// <summary>
        /// Supplies every predefined CommandGroup that the builders below add, and the custom-form
        /// base group in SetCommand; readonly and assigned only in the constructor.
        /// </summary>
        private readonly ICommandGroupService _commandGroupService;
        private readonly ICommandService _commandService;

        /// <summary>
        /// Both services are stored exactly as received, with no null check, so a null group
        /// service surfaces as a NullReferenceException the first time a builder calls into it, not
        /// here.
        /// </summary>
        public CommandsWrapperService(ICommandGroupService commandGroupService, ICommandService commandService)
        {
            _commandGroupService = commandGroupService;
            _commandService = commandService;
        }

        /// <summary>
        /// Routes a page type to its builder and returns that builder's wrapper unchanged. The
        /// meaning of param1 to param3 depends entirely on the case: most cases forward only a
        /// leading subset (TicketIndex forwards param1 and param2, SubmitOkAndCancel forwards
        /// none), and whatever a case does not forward is ignored. A page type with no case gets an
        /// empty wrapper from Reset instead of an exception.
        /// </summary>
        public CommandsWrapper SetCommands(CommandsForPage commandType, object? param1 = null, object? param2 = null, object? param3 = null)
        {
            // Every case returns directly, so there is no fall-through and case order has no
            // effect on the result; to support a new page, add a case with its builder before the
            // default.
            switch (commandType)
            {
                case CommandsForPage.TicketIndex:
                    // param2 is passed through untyped; CommandsForTicketIndex reads it as the
                    // open-in-popup flag through Command.GetBoolFromObject.
                    return CommandsForTicketIndex(param1, param2);
                case CommandsForPage.GuestTicketDetail:
                    // The only case that types its argument here: the as operator gives null
                    // instead of an InvalidCastException when param1 is not a TicketDetailsModel,
                    // so the builder must cope with a null model.
                    return CommandsForGuestTicketDetail(param1 as Models.TicketDetailsModel);
                case CommandsForPage.TicketIndexRelationsTab:
                    return CommandsForTicketIndexRelations(param1, param2);
                case CommandsForPage.TicketsIndexWithDetail:
                    return CommandsForTicketsIndexWithDetail(param1);
                case CommandsForPage.TicketsIndex:
                    return CommandsForTicketsIndex(param1, param2);
                case CommandsForPage.TicketsMultiSelect:
                    return CommandsForTicketsMultiSelect(param1);
                case CommandsForPage.NewTicket:
                    return CommandsForNewTicket(param1, param2);
                case CommandsForPage.NewLinkedTicket:
                    return CommandsForNewLinkedTicket(param1, param2);
                case CommandsForPage.SubmitOkAndCancel:
                    // Generic form button bars such as this one take no arguments, so any
                    // parameters a caller supplies for these page types are dropped.
                    return CommandsForSubmitOkAndCancel();
                case CommandsForPage.OnlySubmitOk:
                    return CommandsForOnlySubmit();
                case CommandsForPage.SubmitLoad:
                    return CommandsForSubmitLoad();
                case CommandsForPage.SubmitOkAndAttachment:
                    return CommandsForSubmitOkAndAttachment();
                case CommandsForPage.SubmitSendAndAttachment:
                    return CommandsForSubmitSendAndAttachment();
                case CommandsForPage.ActEdit:
                    return CommandsForActEdit(param1);
                case CommandsForPage.KnowledgeBaseIndex:
                    // Only this case and NewFormEditorIndex forward param3; every other case
                    // ignores it.
                    return CommandsForKnowledgeBaseIndex(param1, param2, param3);
                case CommandsForPage.ManageKnowledge:
                    return CommandsForManageKnowledge();
                case CommandsForPage.NewKnowledge:
                    return CommandsForNewKnowledge();
                case CommandsForPage.IndexKnowledge:
                    return CommandsForIndexKnowledge(param1);
                case CommandsForPage.ManageNews:
                    return CommandsForManageNews();
                case CommandsForPage.IndexNews:
                    return CommandsForIndexNews();
                case CommandsForPage.IndexNew:
                    return CommandsForIndexNew(param1);
                case CommandsForPage.NewNewsPost:
                    return CommandsForNewNewsPost();
                case CommandsForPage.AttendanceIndex:
                    return CommandsForAttendanceIndex(param1);
                case CommandsForPage.OvertimeDisposal:
                    return CommandsForOvertimeDisposal();
                case CommandsForPage.OvertimeDisposalSingleSelect:
                    return CommandsForOvertimeDisposalSingleSelect(param1);
                case CommandsForPage.TeamManagement:
                    return CommandsForTeamManagement();
                case CommandsForPage.PersonCreate:
                    return CommandsForPersonCreate();
                case CommandsForPage.PersonEdit:
                    return CommandsForPersonEdit();
                case CommandsForPage.OnlySubmitSave:
                    return CommandsForOnlySubmitSave();
                case CommandsForPage.Signatures:
                    return CommandsForSignatures();
                case CommandsForPage.ApproveOrReject:
                    return CommandsForApproveOrReject();
                case CommandsForPage.OnlySubmitSend:
                    return CommandsForOnlySubmitSend();
                case CommandsForPage.TicketTemplates:
                    return CommandsForTicketTemplates();
                case CommandsForPage.Attachment:
                    return CommandsForAttachment();
                case CommandsForPage.Diary:
                    return CommandsForDiary(param1, param2);
                case CommandsForPage.ManageKnowledgeSingleSelect:
                    return CommandsForManageKnowledgeSingleSelect(param1, param2);
                case CommandsForPage.ManageNewsSingleSelect:
                    return CommandsForManageNewsSingleSelect(param1, param2);
                case CommandsForPage.TicketTemplatesSingleSelect:
                    return CommandsForTicketTemplatesSingleSelect(param1, param2);
                case CommandsForPage.SignatureSelect:
                    return CommandsForSignatureSelect(param1);
                case CommandsForPage.PersonAbsence:
                    return CommandsForPersonAbsence(param1);
                case CommandsForPage.TeamManagementSelect:
                    return CommandsForTeamManagementSelect(param1, param2);

                // Cases from here on are grouped by administration area; like those above, each
                // forwards only the arguments its builder declares.
                case CommandsForPage.CustomForms:
                    return CommandsForCustomForms(param1);
                case CommandsForPage.UsersIndex:
                    return CommandsForUsersIndex();
                case CommandsForPage.UserSingleSelect:
                    return CommandsForUserSingleSelect(param1, param2);
                case CommandsForPage.UserMultiSelect:
                    return CommandsForUserMultiSelect(param1, param2);
                case CommandsForPage.UserIndex:
                    return CommandsForUserIndex(param1, param2);
                case CommandsForPage.SectionRightsIndex:
                    return CommandsForSectionRightsIndex();
                case CommandsForPage.SectionRightsSingleSelect:
                    return CommandsForSectionRightsSingleSelect(param1);
                case CommandsForPage.SectionRightsMultiSelect:
                    return CommandsForSectionRightsMultiSelect();
                case CommandsForPage.SectionIndex:
                    return CommandsForSectionIndex(param1);
                case CommandsForPage.SectionSingleSelect:
                    return CommandsForSectionSingleSelect(param1);
                case CommandsForPage.SectionMultiSelect:
                    return CommandsForSectionMultiSelect(param1);
                case CommandsForPage.SectionDetail:
                    return CommandsForSectionDetail(param1);
                case CommandsForPage.GroupsIndex:
                    return CommandsForGroupsIndex(param1, param2);
                case CommandsForPage.GroupIndex:
                    return CommandsForGroupIndex(param1, param2);
                case CommandsForPage.MembersIndex:
                    return CommandsForMembersIndex(param1);
                case CommandsForPage.MembersSelect:
                    return CommandsForMembersSelect(param1);
                case CommandsForPage.MembershipIndex:
                    return CommandsForMembershipIndex(param1);
                case CommandsForPage.MembershipSelect:
                    return CommandsForMembershipSelect(param1, param2);
                case CommandsForPage.UserOrRoleRightsIndex:
                    return CommandsForUserOrRoleRightsIndex();
                case CommandsForPage.UserOrRoleRightsSingleSelect:
                    return CommandsForUserOrRoleRightsSingleSelect(param1, param2);
                case CommandsForPage.UserOrRoleRightsMultiSelect:
                    return CommandsForUserOrRoleRightsMultiSelect(param1);
                case CommandsForPage.OrganizationsIndex:
                    return CommandsForOrganizationsIndex(param1, param2);
                case CommandsForPage.OrganizationIndex:
                    return CommandsForOrganizationIndex(param1, param2);
                case CommandsForPage.OpeningHoursIndex:
                    return CommandsForOpeningHoursIndex(param1, param2);
                case CommandsForPage.WeekOpeningHours:
                    return CommandsForWeekOpeningHours(param1);
                case CommandsForPage.OpeningHoursExceptions:
                    return CommandsForOpeningHoursExceptions(param1);
                case CommandsForPage.ProcessesIndex:
                    return CommandsForProcessesIndex(param1, param2);
                case CommandsForPage.TicketColumnsIndex:
                    return TicketColumnsIndex(param1, param2);
                case CommandsForPage.IntegratedAuthentication:
                    return CommandsForIntegratedAuthentication(param1);
                case CommandsForPage.ReceivedMessageRulesIndex:
                    return CommandsForReceivedMessageRulesIndex();
                case CommandsForPage.ReceivedMessageRuleSingleSelect:
                    return CommandsForReceivedMessageRuleSingleSelect(param1, param2);
                case CommandsForPage.CommandsForReceivedMessageRuleDetail:
                    return CommandsForReceivedMessageRuleDetail(param1);
                case CommandsForPage.ReceivedMessageRulesMultiSelect:
                    return CommandsForReceivedMessageRulesMultiSelect();
                case CommandsForPage.SlasIndex:
                    return CommandsForSlasIndex();
                case CommandsForPage.SlaSingleSelect:
                    return CommandsForSlaSingleSelect(param1, param2);
                case CommandsForPage.SlasMultiSelect:
                    return CommandsForSlasMultiSelect(param1, param2);
                case CommandsForPage.SlaAlertRulesIndex:
                    return CommandsForSlaAlertRulesIndex();
                case CommandsForPage.SlaIndex:
                    return CommandsForSlaIndex(param1, param2);
                case CommandsForPage.SlaAlertRulesSingleSelect:
                    return CommandsForSlaAlertRulesSingleSelect(param1);
                case CommandsForPage.SlaAlertRulesMultiSelect:
                    return CommandsForSlaAlertRulesMultiSelect(param1);
                case CommandsForPage.LicenseIndex:
                    return CommandsForLicenseIndex();
                case CommandsForPage.SlasRightsIndex:
                    return CommandsForSlasRightsIndex();
                case CommandsForPage.SlasRightsSingleSelect:
                    return CommandsForSlasRightsSingleSelect(param1, param2);
                case CommandsForPage.SlasRightsMultiSelect:
                    return CommandsForSlasRightsMultiSelect(param1, param2);
                case CommandsForPage.SectionSlasRightsIndex:
                    return CommandsForSectionSlasRightsIndex(param1);
                case CommandsForPage.SectionSlasRightsSingleSelect:
                    return CommandsForSectionSlasRightsSingleSelect(param1, param2);
                case CommandsForPage.SectionSlasRightsMultiSelect:
                    return CommandsForSectionSlasRightsMultiSelect(param1, param2);
                case CommandsForPage.LanguagesAndTimeZone:
                    return CommandsForLanguagesAndTimeZone();
                case CommandsForPage.WorkflowIndex:
                    return WorkflowIndex(param1);
                case CommandsForPage.SettingsSDGeneral:
                    return CommandsForSettingsSDGeneral();
                case CommandsForPage.ApprovalSchemesIndex:
                    return CommandsForApprovalSchemesIndex(param1, param2);
                case CommandsForPage.ApprovalItems:
                    return CommandsForApprovalItems(param1);
                case CommandsForPage.ApprovalSchemeDetail:
                    return CommandsForApprovalSchemeDetail(param1, param2);
                case CommandsForPage.CustomItemsIndex:
                    return CommandsForCustomItemsIndex(param1, param2);
                case CommandsForPage.CustomItemIndex:
                    return CommandsForCustomItemIndex(param1, param2);
                case CommandsForPage.CustomItemColumnValues:
                    return CommandsForCustomItemColumnValues(param1);
                case CommandsForPage.ActDetail:
                    return CommandsForActDetail(param1, param2);
                case CommandsForPage.SWProfilesIndex:
                    return CommandsForSWProfilesIndex(param1);
                case CommandsForPage.SWProfileIndex:
                    return CommandsForSWProfileIndex(param1);
                case CommandsForPage.ProductsIndex:
                    return CommandsForProductsIndex(param1, param2);
                case CommandsForPage.ProductsMultiselect:
                    return CommandsForProductsMultiselect();
                case CommandsForPage.TicketsIndexObjectsTab:
                    return CommandsForTicketIndexObjects(param1, param2);
                case CommandsForPage.NodeSecurity:
                    return CommandsForNodeSecurity(param1);
                case CommandsForPage.AssetAssignmentSettingsIndex:
                    return CommandsForAssetAssignmentsIndex();
                case CommandsForPage.AssetCheckSettingsIndex:
                    return CommandsForAssetCheckSettingsIndex();
                case CommandsForPage.AssetCheckView:
                    return CommandsForAssetCheckView();
                case CommandsForPage.AutomaticMonitorCreationIndex:
                    return CommandsForAutomaticMonitorCreationIndex();
                case CommandsForPage.DetectProfilesIndex:
                    return CommandsForDetectProfilesIndex(param1);
                case CommandsForPage.DetectProfileIndex:
                    return CommandsForDetectProfileIndex(param1);
                case CommandsForPage.WorkLoads:
                    return CommandsForWorkLoads(param1);
                case CommandsForPage.PeriodicAlertsIndex:
                    return CommandsForPeriodicAlertsIndex(param1, param2);
                case CommandsForPage.NewAct:
                    return CommandsForNewAct(param1);
                case CommandsForPage.PrintReportTemplatesIndex:
                    return CommandsForPrintReportTemplatesIndex(param1);
                case CommandsForPage.NewFormEditorIndex:
                    return CommandsForNewFormEditorIndex(param1, param2, param3);
                case CommandsForPage.StateFormEditorIndex:
                    return CommandsForStateFormEditorIndex();
                case CommandsForPage.ImportSections:
                    return CommandsForImportSections();
                case CommandsForPage.TicketTemplatesMultiSelect:
                    return CommandsForTicketTemplatesMultiSelect(param1);
                case CommandsForPage.SoftwareLicenseSecurityIndex:
                    return CommandsForSoftwareLicenseSecurityIndex(param1);
                case CommandsForPage.ObjectDetailProperties:
                    return CommandsForObjectDetailProperties(param1, param2);
                case CommandsForPage.ObjectDetailRelatedTickets:
                    return CommandsForObjectDetailRelatedTickets(param1);
                case CommandsForPage.ObjectDetailDiary:
                    return CommandsForObjectDetailDiary(param1);
                case CommandsForPage.LinkDiagramIndex:
                    return CommandsForLinkDiagramIndex();
                case CommandsForPage.LinkDiagramObjectSelected:
                    return CommandsForLinkDiagramObjectSelected(param1);
                case CommandsForPage.LinkDiagramEdgeSelected:
                    return CommandsForLinkDiagramEdgeSelected(param1);
                case CommandsForPage.ObjectsTreeIndex:
                    return CommandsForObjectsTreeIndex(param1);
                case CommandsForPage.ObjectsTableIndex:
                    return CommandsForObjectsTableIndex(param1);
                case CommandsForPage.ObjectPrintPreview:
                    return CommandsForObjectPrintPreview(param1);
                case CommandsForPage.ApplicationsIndex:
                    return CommandsForApplicationsIndex(param1);
                case CommandsForPage.ApplicationIndex:
                    return CommandsForApplicationIndex(param1);
                case CommandsForPage.ScriptsIndex:
                    return CommandsForScriptsIndex(param1);
                case CommandsForPage.ScriptEdit:
                    return CommandsForScriptEdit();
                case CommandsForPage.CodeEditor:
                    return CommandsForCodeEditor(param1);
                case CommandsForPage.SccmConnectionsIndex:
                    return CommandsForSccmConnectionsIndex(param1, param2);
                case CommandsForPage.DocumentFoldersIndex:
                    return CommandsForDocumentFoldersIndex(param1, param2);
                case CommandsForPage.DocumentFolderRightsIndex:
                    return CommandsForDocumentFolderRightsIndex(param1, param2);
                case CommandsForPage.TicketsIndexApprovalsTab:
                    return CommandsForTicketIndexApprovals(param1, param2);
                case CommandsForPage.LinkTypesIndex:
                    return CommandsForLinkTypesIndex(param1, param2);
                case CommandsForPage.AmIconsIndex:
                    return CommandsForAMIconsIndex(param1);
                case CommandsForPage.MyAssetIndex:
                    return CommandsForMyAssetIndex();
                case CommandsForPage.MyAssetDisplay:
                    return CommandsForMyAssetDisplay(param1, param2);
                case CommandsForPage.RelatedTicketRulesIndex:
                    return CommandsForRelatedTicketRulesIndex(param1);
                case CommandsForPage.ObjectDetailChildOjects:
                    return CommandsForObjectDetailChildOjects(param1);
                case CommandsForPage.PropertyDefinitionsIndex:
                    return CommandsForPropertyDefinitions(param1);
                case CommandsForPage.PropertySecurity:
                    return CommandsForPropertySecurity(param1);
                case CommandsForPage.DocumentsIndex:
                    return CommandsForDocumentsIndex(param1);
                case CommandsForPage.DocumentDetail:
                    return CommandsForDocumentDetail(param1);
                case CommandsForPage.DocumentsDetailAttachments:
                    return CommandsForDocumentsDetailAttachments(param1);
                case CommandsForPage.DocumentsDetailObjects:
                    return CommandsForDocumentsDetailObjects(param1);
                case CommandsForPage.DocumentsDetailLicenses:
                    return CommandsForDocumentsDetailLicenses(param1);
                case CommandsForPage.ObjectDetailAttachments:
                    return CommandsForObjectDetailAttachments(param1);
                case CommandsForPage.DataQueriesIndex:
                    return CommandsForDataQueriesIndex(param1);
                case CommandsForPage.DataQueryPermissions:
                    return CommandsForDataQueryPermmissions(param1);
                case CommandsForPage.DataQueryResult:
                    return CommandsForDataQueryResult(param1, param2);
                case CommandsForPage.ObjectDetailCustom:
                    return CommandsForObjectDetailCustom(param1, param2);
                case CommandsForPage.WebhooksIndex:
                    return CommandsForWebhooksIndex(param1);
                case CommandsForPage.AdvancedIndex:
                    return CommandsForAdvancedIndex(param1);
                case CommandsForPage.ProductDetailRecognitionRules:
                    return CommandsForProductDetailRecognitionRules(param1);
                case CommandsForPage.SoftwareLicensesIndex:
                    return CommandsForSoftwareLicensesIndex(param1);
                case CommandsForPage.SoftwareLicenseDetail:
                    return CommandsForSoftwareLicenseDetail(param1);
                case CommandsForPage.SoftwareLicensesDetailProducts:
                    return CommandsForSoftwareLicenseDetailProducts(param1);
                case CommandsForPage.SoftwareLicensesDetailAttachments:
                    return CommandsForSoftwareLicenseDetailAttachments(param1);
                case CommandsForPage.SoftwareLicensesRelatedLicenses:
                    return CommandsForSoftwareLicenseDetailRelatedLicenses(param1);
                case CommandsForPage.ObjectDetailSoftware:
                    return CommandsForObjectDetailSoftware(param1);
                case CommandsForPage.ProductDetailObjects:
                    return CommandsForProductDetailObjects(param1);
                case CommandsForPage.ProductDetailComponents:
                    return CommandsForProductDetailComponents(param1);
                case CommandsForPage.SoftwareLicensesDetailAssignment:
                    return CommandsForSoftwareLicenseDetailAssignment(param1);
                case CommandsForPage.SoftwareIndex:
                    return CommandsForSoftwareIndex(param1);
                case CommandsForPage.ProductDetail:
                    return CommandsForProductDetail(param1);
                case CommandsForPage.EntraIndex:
                    return CommandsForEntraIndex(param1);
                case CommandsForPage.NumericSequences:
                    // Receives param1 as the sequence id and param2 as the enabled value, in that
                    // order; see the builder below for how each is used.
                    return CommansForNumericSequences(param1, param2);
                case CommandsForPage.CompanyEdit:
                    // param1 must be a boxed bool here, because the builder unboxes it with a
                    // direct cast rather than a tolerant conversion.
                    return CommandsForCompanyEdit(param1);
                case CommandsForPage.Translate:
                    return CommandsForTranslate(param1);
                case CommandsForPage.ObjectDetailRelations:
                    return CommandsForObjectDetailRelations(param1);
                case CommandsForPage.EntraFeaturesSingleTenant:
                    return CommandsForEntraFeaturesSingleTenant(param1);
                case CommandsForPage.ImportObjectTemplates:
                    return CommandsForImportObjectTemplates();
                case CommandsForPage.ObjectRules:
                    return CommandsForObjectRules(param1);
                case CommandsForPage.PrintPreview:
                    return CommandsForPrintPreview();
                // Any enum value without a case, including an integer cast to CommandsForPage
                // outside the defined members, lands here and yields an empty command bar.
                default:
                    return Reset();
            }
        }

        /// <summary>
        /// Returns a single group rather than a wrapper. Only CustomFormBaseCommands is recognised,
        /// and only when param1 reads as a positive integer through Command.GetIntFromObject; for
        /// example, param1 = 5 returns CustomFormBaseGroup(5, param2). The original param1 object,
        /// not the converted integer, is forwarded. Every other key, and a custom-form id that
        /// converts to zero or less, gets a fresh empty group.
        /// </summary>
        public CommandGroup SetCommand(CommandGroupPredefined commandType, object? param1 = null, object? param2 = null)
        {
            switch (commandType)
            {
                case CommandGroupPredefined.CustomFormBaseCommands:
                    // The integer conversion is used only for this guard; CustomFormBaseGroup
                    // still receives param1 as the caller passed it.
                    if (Command.GetIntFromObject(param1) > 0)
                    {
                        return _commandGroupService.CustomFormBaseGroup(param1, param2);
                    }

                    // An id that does not convert to a positive integer returns an empty group
                    // rather than null, so the caller can render it without a null check on this
                    // path.
                    return EmptyButtonGroup();
                default:
                    return EmptyButtonGroup();
            }
        }

        /// <summary>
        /// Creates a new instance on each call, so a caller that adds commands to the result cannot
        /// affect any other group returned by this service.
        /// </summary>
        public CommandGroup EmptyButtonGroup()
        {
            return new CommandGroup();
        }

        /// <summary>
        /// The fallback for unmatched page types in SetCommands: a new wrapper with nothing added,
        /// so both sections contain whatever a new CommandsWrapper starts with.
        /// </summary>
        private CommandsWrapper Reset()
        {
            var returnObj = new CommandsWrapper();

            return returnObj;
        }

        /// <summary>
        /// Always adds the NewSequence group, and adds SequenceDetail only when id converts to a
        /// positive integer. For example, id = 3 with enabled = true gives two groups in
        /// GeneralSection, NewSequence then SequenceDetail(3, true), while id = 0 or a non-positive
        /// value gives NewSequence alone.
        /// </summary>
        private CommandsWrapper CommansForNumericSequences(object? id = null, object? enabled = null)
        {
            CommandsWrapper returnObj = new CommandsWrapper();
            // Added before the positivity check, so the create command appears even when no
            // sequence is selected, and it always comes first in the group list.
            returnObj.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewSequence));
            if (Command.GetIntFromObject(id) > 0)
            {
                // id and enabled are forwarded as the original objects; enabled is not converted
                // or checked here, so the group service has to interpret it.
                returnObj.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SequenceDetail, id, enabled));
            }

            return returnObj;
        }
        /// <summary>
        /// Always adds SubmitOk and adds RemoveCompany after it only when the flag is true; for
        /// example, true gives two groups and false gives SubmitOk alone.
        /// </summary>
        private CommandsWrapper CommandsForCompanyEdit(object? addDeleteCommand)
        {
            CommandsWrapper returnObj = new CommandsWrapper();
            returnObj.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitOk));
            // A direct unboxing cast: a null argument throws NullReferenceException and a value of
            // any other type throws InvalidCastException. In either case the wrapper that already
            // holds SubmitOk is discarded, because the exception leaves the method before the
            // return.
            bool addDelete = (bool)addDeleteCommand;
            if (addDelete)
            {
                returnObj.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.RemoveCompany));
            }

            return returnObj;
        }        
        /// <summary>
        /// Builds the ticket list bar in a fixed order. The tile-view menu comes first, and only in
        /// tile mode. Next come the new-ticket and display-mode toggle groups in GeneralSection.
        /// Last, the navigation group goes in SecondSection. In tile mode GeneralSection therefore
        /// holds three groups and SecondSection one; in any other mode GeneralSection holds two.
        /// </summary>
        private CommandsWrapper CommandsForTicketsIndex(object? tableName, object? showDashboard)
        {
            var returnObj = new CommandsWrapper();

            // The display mode is read from stored settings under a fixed layout key for the
            // ticket list. Only TableDisplayMode.Tile adds the sandwich menu; every other mode
            // omits it.
            if (TableViewSettings.GetDisplaySettings("Software\\ALC\\Service Desk\\Layout\\Console\\HdTicketListCtrl_AllRequest") == API.Common.Model.TableDisplayMode.Tile)
            {
                // Added before NewTicket, so in tile mode the menu is first in GeneralSection's
                // group list.
                returnObj.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.TileViewsSandwichMenu));
            }

            returnObj.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewTicket));
            // tableName and showDashboard are forwarded unconverted, so the toggle group receives
            // exactly what SetCommands got as param1 and param2.
            returnObj.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ToggleTicketsDisplayMode, tableName, showDashboard));
            // Navigation commands go into SecondSection, the only place in this listing where that
            // section is filled, which keeps them apart from the action groups in GeneralSection.
            returnObj.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.TicketsNavigationCommands));

            return returnObj;
        }

        /// <summary>
        /// Produces a wrapper with exactly one group in GeneralSection. param is forwarded
        /// untouched, and openInPopup goes through Command.GetBoolFromObject instead of a cast,
        /// unlike the unboxing in CommandsForCompanyEdit.
        /// </summary>
        private CommandsWrapper CommandsForTicketIndex(object? param, object? openInPopup)
        {
            var returnObj = new CommandsWrapper();

            // The TicketIndex group gets the converted bool rather than the raw object, so the
            // group service always receives a bool value here.
            returnObj.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.TicketIndex, param, Command.GetBoolFromObject(openInPopup)));

            return returnObj;
        }
    }
}
