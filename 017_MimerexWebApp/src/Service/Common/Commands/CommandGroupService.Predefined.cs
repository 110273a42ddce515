/*
 * Maps a predefined command-group identifier to a built CommandGroup by dispatching to one builder
 * method of this class per identifier. Callers pass a CommandGroupPredefined value plus up to
 * three untyped optional arguments. The switch forwards only the arguments each builder's
 * signature takes, from none to all three, and silently drops the rest. Nothing is read from or
 * written to shared state here: each call returns whatever the chosen builder returns. An
 * identifier with no matching case gets a newly constructed CommandGroup instead of an error.
 */
using ACommand = Mimerex.WebApp.Models.Commands.Command;
using CmdGrp = Mimerex.WebApp.Models.Commands.CommandGroup;
using CmdGrpPre = Mimerex.WebApp.Models.Commands.CommandGroupPredefined;
using Cmd = Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Microsoft.IdentityModel.Tokens;

namespace Mimerex.WebApp.Service.Common.Commands;

/// <summary>
/// Service for managing command groups, including retrieval and initialization of command sets.
/// </summary>
public partial class CommandGroupService : ICommandGroupService
{
	/// <summary>
	/// Retrieves and populates a predefined group of commands based on the specified group type.
	/// </summary>
	public CmdGrp GetPredefinedCommandGroup(Cmd.CommandGroupPredefined group, object param1 = null, object param2 = null, object param3 = null)
	{
		// Every case ends in return, so there is no fall-through and control leaves the method
		// from exactly one branch. C# rejects duplicate case labels, so each identifier maps to
		// exactly one builder and the order of the cases has no effect on which one runs. The
		// three arguments travel as object with no type check here, so giving them the meaning the
		// builder expects is left to the caller.
		switch (group)
		{
			// Builders called with empty parentheses ignore param1 to param3 entirely. For
			// example, GetPredefinedCommandGroup(CmdGrpPre.NewTicket, x) still calls
			// NewTicketGroup() and x is never used.
			case CmdGrpPre.NewTicket: return NewTicketGroup();
			case CmdGrpPre.SubmitOkAndCancel: return SubmitOkAndCancelGroup();
			// Two-argument builders receive param1 and param2 in that order and never param3. For
			// example, GetPredefinedCommandGroup(CmdGrpPre.TicketIndex, a, b, c) becomes
			// TicketIndexGroup(a, b) and c is discarded. When a caller omits trailing arguments,
			// the builder receives their default of null.
			case CmdGrpPre.TicketIndex: return TicketIndexGroup(param1, param2);
			case CmdGrpPre.TicketIndexShort: return TicketIndexGroupShort(param1, param2);
			case CmdGrpPre.TicketsIndexShort: return TicketsIndexGroupShort(param1, param2);
			// TicketsIndex passes only param1, while TicketsIndexShort on the line above passes
			// two. The full and short variants of one identifier family therefore do not share an
			// argument list, and callers must supply arguments per identifier.
			case CmdGrpPre.TicketsIndex: return TicketsIndexGroup(param1);
			case CmdGrpPre.AddRelation: return AddRelationGroup();
			case CmdGrpPre.EditRelation: return EditRelationGroup();
			case CmdGrpPre.Attachment: return AttachmentGroup();
			case CmdGrpPre.SubmitOk: return SubmitOkGroup();
			case CmdGrpPre.SubmitSend: return SubmitSendGroup();
			// ActEdit forwards only param1, whereas EditAct further down forwards param1 and
			// param2 to a different builder, so the two similarly named identifiers are not
			// interchangeable.
			case CmdGrpPre.ActEdit: return ActEditGroup(param1);
			case CmdGrpPre.SubmitSave: return SubmitSaveGroup();
			case CmdGrpPre.SubmitLoad: return SubmitLoadGroup();
			// Manage and AdvancedSearch each pass only the first argument; a second argument
			// supplied with either identifier is dropped.
			case CmdGrpPre.Manage: return ManageGroup(param1);
			case CmdGrpPre.AdvancedSearch: return AdvancedSearchGroup(param1);
			// EditAndDelete forwards the first two arguments in order; swapping them at the call
			// site changes what the builder receives, since no type check here would catch it.
			case CmdGrpPre.EditAndDelete: return EditAndDeleteGroup(param1, param2);
			case CmdGrpPre.NewKnowledge: return NewKnowledgeGroup(param1);
			case CmdGrpPre.NewNewsPost: return NewNewsPostGroup();
			case CmdGrpPre.AddToServices: return AddToServicesGroup();
			case CmdGrpPre.EditAndSendAndHideAndTranslate: return EditAndSendAndHideAndTranslateGroup(param1);
			case CmdGrpPre.AttendanceInsertWorkAndTimeOff: return AttendanceInsertWorkAndTimeOffGroup(param1);
			case CmdGrpPre.AttendanceDisposedOvertimes: return AttendanceDisposedOvertimesGroup(param1);
			case CmdGrpPre.AddOvertime: return AddOvertimeGroup();
			case CmdGrpPre.EditOrRemoveOvertime: return EditOrRemoveOvertimeGroup();
			case CmdGrpPre.ObjectIndex: return ObjectIndexGroup(param1);
			case CmdGrpPre.AddPerson: return AddPersonGroup();
			case CmdGrpPre.SubmitCreate: return SubmitCreateGroup();
			case CmdGrpPre.SubmitEdit: return SubmitEditGroup();
			case CmdGrpPre.AddSignature: return AddSignatureGroup();
			// The label ApproveOrReject maps to SubmitApproveOrRejectGroup. Case labels and
			// builder names do not always match, so when tracing an identifier, search for its
			// case label rather than guessing the method name.
			case CmdGrpPre.ApproveOrReject: return SubmitApproveOrRejectGroup();
			case CmdGrpPre.NewTicketTemplate: return NewTicketTemplateGroup();
			case CmdGrpPre.ShowAndEditAndRemoveKnowledge: return ShowAndEditAndRemoveKnowledgeGroup(param1, param2);
			case CmdGrpPre.EditAndScheduleAndRemoveTicketTemplate: return EditAndScheduleAndRemoveTicketTemplateGroup(param1, param2);
			case CmdGrpPre.EditAndRemoveSignature: return EditAndRemoveSignatureGroup(param1);
			case CmdGrpPre.SetOutOfOfficeForPerson: return SetOutOfOfficeForPersonGroup(param1);
			case CmdGrpPre.EditSetPswrdAndRemovePerson: return EditSetPswrdAndRemovePersonGroup(param1, param2);
			case CmdGrpPre.ShowAndEditAndSend: return ShowAndEditAndSendGroup(param1, param2);
			case CmdGrpPre.UseTemplate: return UseTemplateGroup();
			case CmdGrpPre.CopyValues: return CopyValuesGroup();
			case CmdGrpPre.RequesterTickets: return RequesterTicketsGroup(param1);
			case CmdGrpPre.AddUser: return AddUserGroup();
			case CmdGrpPre.SelectedUser: return SelectedUserGroup(param1, param2);
			case CmdGrpPre.MultiSelectedUser: return MultiSelectedUserGroup(param1, param2);
			case CmdGrpPre.SectionRight: return SectionRightGroup();
			case CmdGrpPre.SelectedSectionRight: return SelectedSectionRightGroup(param1);
			case CmdGrpPre.MultiSelectedSectionRight: return MultiSelectedSectionRightGroup();
			case CmdGrpPre.AddSection: return AddSectionGroup(param1);
			case CmdGrpPre.SelectedSection: return SelectedSectionGroup(param1);
			case CmdGrpPre.MultiSelectedSection: return MultiSelectedSectionGroup(param1);
			case CmdGrpPre.SelectedGroup: return SelectedGroup(param1);
			case CmdGrpPre.MultiSelectedGroup: return MultiSelectedGroup();
			case CmdGrpPre.NewGroup: return NewGroup();
			case CmdGrpPre.AddMember: return AddMemberGroup();
			case CmdGrpPre.AddMembership: return AddMembershipGroup(param1);
			case CmdGrpPre.DeleteMember: return DeleteMemberGroup();
			case CmdGrpPre.AddUserOrRoleRight: return AddUserOrRoleRightGroup();
			case CmdGrpPre.SelectedUserOrRoleRight: return SelectedUserOrRoleRightGroup(param1);
			case CmdGrpPre.MultiSelectedUserOrRoleRights: return MultiSelectedUserOrRoleRightsGroup();
			case CmdGrpPre.ShowAsTreeOrGrid: return ShowAsTreeOrGridGroup(param1);
			case CmdGrpPre.ControlHiddenSection: return ControlHiddenSectionGroup(param1);
			case CmdGrpPre.CopySection: return CopySectionGroup(param1);
			case CmdGrpPre.AddOrganization: return AddOrganizationGroup();
			// EditAndRecoverOrRemove goes to OrganizationEditAndRecoverOrRemoveGroup with two
			// arguments; the label itself carries no Organization prefix.
			case CmdGrpPre.EditAndRecoverOrRemove: return OrganizationEditAndRecoverOrRemoveGroup(param1, param2);
			case CmdGrpPre.AddOpeningHours: return AddOpeningHoursGroup();
			case CmdGrpPre.AddWeekOpeningHours: return AddWeekOpeningHoursGroup();
			case CmdGrpPre.AddOpeningHoursException: return AddOpeningHoursExceptionGroup();
			case CmdGrpPre.EditWeekOpeningHours: return EditWeekOpeningHoursGroup();
			case CmdGrpPre.EditOpeningHoursException: return EditOpeningHoursExceptionGroup();
			case CmdGrpPre.DeleteWeekOpeningHours: return DeleteWeekOpeningHoursGroup();
			case CmdGrpPre.DeleteOpeningHoursException: return DeleteOpeningHoursExceptionGroup();
			case CmdGrpPre.AddProcess: return AddProcessGroup();
			case CmdGrpPre.EditAndDuplicateAndDeleteProcess: return EditAndDuplicateAndDeleteProcessGroup(param1);
			case CmdGrpPre.AddTicketColumn: return AddTicketColumnGroup();
			case CmdGrpPre.DeleteTicketColumn: return DeleteTicketColumnGroup();
			case CmdGrpPre.AddIntegratedAuthentication: return AddIntegratedAuthenticationGroup();
			case CmdGrpPre.EditIntegratedAuthentication: return EditIntegratedAuthenticationGroup();
			case CmdGrpPre.DeleteIntegratedAuthentication: return DeleteIntegratedAuthenticationGroup();
			case CmdGrpPre.AddRecivedMessageRule: return AddRecivedMessageRuleGroup();
			case CmdGrpPre.EditOrMoveOrRemoveReceivedMessageRule: return EditOrMoveOrRemoveReceivedMessageRuleGroup(param1, param2);
			case CmdGrpPre.EditOrRemoveReceivedMessageRule: return EditOrRemoveReceivedMessageRuleGroup(param1);
			case CmdGrpPre.RemoveReceivedMessageRules: return RemoveReceivedMessageRulesGroup();
			case CmdGrpPre.CreateState: return CreateStateGroup(param1);
			case CmdGrpPre.EditAndRemoveOpeningHours: return EditAndRemoveOpeningHoursGroup(param1, param2);
			case CmdGrpPre.EnterActivationKey: return EnterActivationKeyGroup();
			case CmdGrpPre.AddSla: return AddSlaGroup();
			case CmdGrpPre.AddSlaAlertRule: return AddSlaAlertRuleGroup();
			case CmdGrpPre.RemoveOrRecoverSla: return RemoveOrRecoverSlaGroup(param1, param2);
			// The multi-select SLA variant takes the same two arguments as the single-select
			// RemoveOrRecoverSla on the line above, but calls its own builder.
			case CmdGrpPre.RemoveOrRecoverSlaMultiSelect: return RemoveOrRecoverSlaMultiSelectGroup(param1, param2);
			case CmdGrpPre.EditOrRemoveSlaAlertRule: return EditOrRemoveSlaAlertRuleGroup(param1);
			case CmdGrpPre.RemoveSlaAlertRulesMultiSelect: return RemoveSlaAlertRulesMultiSelectGroup(param1);
			case CmdGrpPre.AddSlasRight: return AddSlasRightGroup();
			case CmdGrpPre.DeleteSlasRights: return DeleteSlasRightsGroup(param1);
			case CmdGrpPre.AddOrReplaceSectionSlasRight: return AddOrReplaceSectionSlasRightGroup();
			case CmdGrpPre.EditOrDeleteSectionSlasRights: return EditOrDeleteSectionSlasRightsGroup(param1);
			case CmdGrpPre.DeleteSectionSlasRights: return DeleteSectionSlasRightsGroup(param1);
			case CmdGrpPre.ImportOrExportLanguage: return ImportOrExportLanguageGroup();
			case CmdGrpPre.DefaultHtmlFontType: return DefaultHtmlFontTypeGroup();
			case CmdGrpPre.AddApprovalScheme: return AddApprovalSchemeGroup();
			case CmdGrpPre.ApprovalSchemeOperations: return ApprovalSchemeOperationsGroup(param1, param2);
			case CmdGrpPre.ApprovalSchemeDetail: return ApprovalSchemeDetailGroup(param1, param2);
			case CmdGrpPre.AddApprovalItem: return AddApprovalItemGroup();
			case CmdGrpPre.ApprovalItemsOperations: return ApprovalItemsOperationsGroup(param1);
			// MoveApprovalItems forwards two arguments, while ApprovalItemsOperations just above
			// forwards one, even though both concern approval items.
			case CmdGrpPre.MoveApprovalItems: return MoveApprovalItemsGroup(param1, param2);
			case CmdGrpPre.CreateCustomItem: return CreateCustomItemGroup();
			case CmdGrpPre.DeleteCustomItem: return DeleteCustomItemGroup(param1);
			case CmdGrpPre.EditAndDeleteCustomItem: return EditAndDeleteCustomItemGroup(param1, param2);
			case CmdGrpPre.NewColumnVaue: return NewColumnVaueGroup();
			case CmdGrpPre.EditAndRemoveColumnValue: return EditAndRemoveColumnValueGroup();
			case CmdGrpPre.MoveColumnValue: return MoveColumnValueGroup(param1);
			// EditAct receives two arguments here, unlike ActEdit near the top of the switch,
			// which receives one.
			case CmdGrpPre.EditAct: return EditActGroup(param1, param2);
			case CmdGrpPre.SelectedSWProfile: return SelectedSWProfileGroup(param1);
			case CmdGrpPre.MultiSelectedSWProfile: return MultiSelectedSWProfileGroup();
			case CmdGrpPre.NewSWProfile: return NewSWProfileGroup();
			case CmdGrpPre.AddProductOrProfile: return AddProductOrProfileGroup();
			case CmdGrpPre.EditProduct: return EditProductGroup();
			case CmdGrpPre.RemoveProduct: return RemoveProductGroup();
			// TicketActIndex dispatches to TicketIndexGroupAct, and ActDiary on the next line to
			// ActFromDiary; both are further cases where the method name is not the label plus a
			// Group suffix.
			case CmdGrpPre.TicketActIndex: return TicketIndexGroupAct(param1, param2);
			case CmdGrpPre.ActDiary: return ActFromDiary(param1);
			// These three node-security builders have no Group suffix in their names, but their
			// results are still returned directly as the CmdGrp of this method.
			case CmdGrpPre.AddNodeSecurityRight: return AddNodeSecurityRight();
			case CmdGrpPre.EditNodeSecurityRight: return EditNodeSecurityRight();
			case CmdGrpPre.DeleteNodeSecurityRight: return DeleteNodeSecurityRight();
			case CmdGrpPre.AddObject: return AddObjectGroup();
			case CmdGrpPre.NewDetectProfile: return NewDetectProfileGroup();
			case CmdGrpPre.EditAndDeleteDetectProfile: return EditAndDeleteDetectProfileGroup(param1);
			case CmdGrpPre.AddWorkLoad: return AddWorkLoadGroup();
			case CmdGrpPre.EditAndDeleteWorkLoad: return EditAndDeleteWorkLoadGroup();
			case CmdGrpPre.CreatePeriodicAlert: return CreatePeriodicAlertGroup();
			case CmdGrpPre.EditDeleteAndAllowOrForbidPeriodicAlert: return EditDeleteAndAllowOrForbidPeriodicAlertGroup(param1, param2);
			case CmdGrpPre.ActKindChooser: return ActKindChooserGroup(param1);
			case CmdGrpPre.MoveToStateChooser: return MoveToStateChooserGroup(param1);
			case CmdGrpPre.UploadPrintReportTemplate: return UploadPrintReportTemplateGroup();
			case CmdGrpPre.EditDeletePrintReportTemplate: return EditDeletePrintReportTemplateGroup(param1);
			case CmdGrpPre.DownloadAndUploadSection: return DownloadAndUploadSectionSectionGroup(param1);
			case CmdGrpPre.SaveAndExit: return SaveAndExitGroup();
			case CmdGrpPre.ImportSections: return ImportSectionsGroup(param1, param2);
			case CmdGrpPre.RemoveAndRestoreTicketTemplate: return RemoveAndRestoreTicketTemplateGroup(param1);
			case CmdGrpPre.AddSoftwareLicenseRight: return AddSoftwareLicenseRightGroup();
			case CmdGrpPre.EditDeleteSoftwareLicenseRight: return EditDeleteSoftwareLicenseRightGroup(param1);
			// ManageTicketObjects is called with the first two arguments; its builder name has no
			// Group suffix.
			case CmdGrpPre.ManageTicketObjects: return ManageTicketObjects(param1, param2);
			case CmdGrpPre.AddObjectTicketRelation: return AddObjectTicketRelationGroup();
			case CmdGrpPre.RemoveObjectTicketRelation: return RemoveObjectTicketRelationGroup();
			case CmdGrpPre.RelatedTemplatesToObject: return RelatedTemplatesToObjectGroup();
			case CmdGrpPre.NewTicketObjectRelationSectionList: return NewTicketObjectRelationSectionListGroup(param1);
			case CmdGrpPre.NewTicketObjectRelation: return NewTicketObjectRelationGroup();
			case CmdGrpPre.OpenObjectDiaryAttachments: return OpenObjectDiaryAttachmentsGroup();
			case CmdGrpPre.SaveAsImage: return SaveAsImageGroup();
			case CmdGrpPre.LinkDiagramObjectSelected: return LinkDiagramObjectSelectedGroup(param1);
			case CmdGrpPre.LinkDiagramEdgeSelected: return LinkDiagramEdgeSelectedGroup(param1, param2);
			case CmdGrpPre.ShowWorkflowDiagram: return ShowWorkflowDiagramGroup(param1);
			case CmdGrpPre.ShowWorkflowList: return ShowWorkflowListGroup(param1);
			case CmdGrpPre.FormKindChooser: return FormKindChooserGroup(param1);
			// NewFormEditorOthers is one of only two identifiers whose builder receives all three
			// arguments; the other is ObjectIndexShort. Every other case discards param3, so a
			// third argument matters only for these two identifiers.
			case CmdGrpPre.NewFormEditorOthers: return NewFormEditorOthersGroup(param1, param2, param3);
			case CmdGrpPre.EditPropertyValue: return EditPropertyValueGroup(param1, param2);
			case CmdGrpPre.CopyObject: return CopyObjectGroup(param1);
			// The label SelectedObjectTemplateGroup dispatches to EditObjectTemplateGroup, not to
			// a method named after the label.
			case CmdGrpPre.SelectedObjectTemplateGroup: return EditObjectTemplateGroup(param1);
			case CmdGrpPre.ImportExportObjectTemplatesGroup: return ImportExportObjectTemplatesGroup(param1);
			// ImportObjectTemplates and MoveObjects call builders named exactly like their labels,
			// without a Group suffix.
			case CmdGrpPre.ImportObjectTemplates: return ImportObjectTemplates(param1);
			case CmdGrpPre.MoveObjects: return MoveObjects(param1, param2);
			case CmdGrpPre.NewApplication: return NewApplicationGroup();
			case CmdGrpPre.ApplicationSelected: return ApplicationSelectedGroup(param1);
			case CmdGrpPre.NewScript: return NewScriptGroup();
			case CmdGrpPre.SelectedScript: return SelectedScriptGroup();
			case CmdGrpPre.EditScript: return EditScriptGroup();
			case CmdGrpPre.CodeEditorSave: return CodeEditorSaveGroup();
			case CmdGrpPre.AddSccmConnection: return AddSccmConnectionGroup();
			case CmdGrpPre.EditDeleteSccmConnection: return EditDeleteSccmConnectionGroup(param1, param2);
			// CreateObject dispatches to NewObjectGroup with no arguments, which is separate from
			// the AddObject case handled earlier by AddObjectGroup.
			case CmdGrpPre.CreateObject: return NewObjectGroup();
			case CmdGrpPre.AddDocumentFolder: return AddDocumentFolder();
			case CmdGrpPre.EditDocumentFolder: return EditDocumentFolder(param1);
			// AddDocumentFolderRight calls AddDocumentFolderRightGorup with no arguments; the
			// method name is used exactly as written.
			case CmdGrpPre.AddDocumentFolderRight: return AddDocumentFolderRightGorup();
			case CmdGrpPre.EditDeleteDocumentFolderRight: return EditDeleteDocumentFolderRightGroup(param1);
			// CancelApprovalItem dispatches to EditApprovalItemGroup with no arguments, so the
			// label and the builder name describe the action differently.
			case CmdGrpPre.CancelApprovalItem: return EditApprovalItemGroup();
			case CmdGrpPre.ToggleTicketsDisplayMode: return ToggleTicketsDisplayModeGroup(param1, param2);
			// ImportExportApplication forwards the first two arguments to a builder without a
			// Group suffix.
			case CmdGrpPre.ImportExportApplication: return ImportExportApplication(param1, param2);
			case CmdGrpPre.NewLinkType: return NewLinkTypeGroup();
			case CmdGrpPre.SelectedLinkType: return SelectedLinkTypeGroup(param1, param2);
			case CmdGrpPre.ObjectsIndexBulkActions: return ObjectsIndexBulkActionsGroup(param1);
			case CmdGrpPre.SendOrPrintObjectPreview: return SendOrPrintObjectPreviewGroup(param1);
			case CmdGrpPre.NewAMIcon: return NewAMIconGroup();
			case CmdGrpPre.AMIconSelected: return AMIconSelectedGroup(param1, param2);
			case CmdGrpPre.ObjectDetailShowTree: return ObjectDetailShowTreeGroup(param1, param2);
			case CmdGrpPre.ChangeMyAssetDisplayMode: return ChangeMyAssetDisplayModeGroup();
			case CmdGrpPre.NewRelatedTicketRule: return NewRelatedTicketRuleGroup();
			case CmdGrpPre.EditDeleteRelatedTicketRule: return EditDeleteRelatedTicketRuleGroup(param1);
			// ObjectIndexShort passes all three arguments, while ObjectIndex earlier passes only
			// param1. The short form is the one that needs the most input, so it cannot be called
			// with the ObjectIndex argument list alone.
			case CmdGrpPre.ObjectIndexShort: return ObjectIndexShortGroup(param1, param2, param3);
			case CmdGrpPre.ObjectsDisplayType: return ObjectsDisplayTypeGroup(param1);
			case CmdGrpPre.NewProperty: return NewPropertyGroup();
			case CmdGrpPre.PropertySelected: return PropertySelectedGroup(param1);
			case CmdGrpPre.AddPropertySecurity: return AddPropertySecurityGroup();
			case CmdGrpPre.EditDeletePropertySecurity: return EditDeletePropertySecurityGroup(param1);
			case CmdGrpPre.NewDocument: return NewDocumentGroup();
			case CmdGrpPre.DocumentSelected: return DocumentSelectedGroup(param1, param2);
			case CmdGrpPre.AddDocumentAttachment: return AddDocumentAttachmentGroup();
			case CmdGrpPre.AddObjectDocument: return AddObjectDocumentGroup();
			case CmdGrpPre.AddLicenseDocument: return AddLicenseDocumentGroup();
			case CmdGrpPre.RemoveObjectDocument: return RemoveObjectDocumentGroup(param1);
			case CmdGrpPre.RemoveLicenseDocument: return RemoveLicenseDocumentGroup(param1);
			case CmdGrpPre.ObjectDetailAttachments: return ObjectDetailAttachmentsGroup(param1);
			case CmdGrpPre.NewDataQuery: return NewDataQueryGroup();
			case CmdGrpPre.SelectedDataQuery: return SelectedDataQueryGroup(param1);
			case CmdGrpPre.CodeEditorResults: return CodeEditorResultsGroup();
			case CmdGrpPre.AddDataQueryPermission: return AddDataQueryPermissionGroup();
			case CmdGrpPre.DeleteDataQueryPermission: return DeleteDataQueryPermissionGroup();
			// DataQueryResult and MyAssetDisplay on the next line each forward two arguments;
			// SectionInheritance below takes one and has no Group suffix.
			case CmdGrpPre.DataQueryResult: return DataQueryResultGroup(param1, param2);
			case CmdGrpPre.MyAssetDisplay: return MyAssetDisplayGroup(param1, param2);
			case CmdGrpPre.SectionInheritance: return SectionInheritance(param1);
			case CmdGrpPre.DeleteAndAllowOrForbidWebhook: return DeleteAndAllowOrForbidWebhookGroup(param1);
			case CmdGrpPre.NewAdvancedSetting: return NewAdvancedSettingGroup();
			case CmdGrpPre.ManageAdvancedSettings: return ManageAdvancedSettingsGroup(param1);
			case CmdGrpPre.AddProperty: return AddPropertyGroup(param1, param2);
			case CmdGrpPre.ManageProperty: return ManagePropertyGroup(param1);
			case CmdGrpPre.CreateTemplate: return CreateTemplate();
			case CmdGrpPre.FilterLicenses: return FilterLicensesGroup(param1);
			case CmdGrpPre.SoftwareLicenseSelected: return SoftwareLicenseSelectedGroup(param1);
			case CmdGrpPre.SoftwareLicenseAddDocument: return SoftwareLicenseAddDocumentGroup();
			case CmdGrpPre.SoftwareLicenseRemoveDocument: return SoftwareLicenseRemoveDocumentGroup();
			case CmdGrpPre.SoftwareLicenseAddProduct: return SoftwareLicenseAddProductGroup();
			case CmdGrpPre.SoftwareLicenseAddProductSelected: return SoftwareLicenseAddProductSelectedGroup(param1);
			case CmdGrpPre.SoftwareLicenseNewRelation: return SoftwareLicenseNewRelationGroup(param1);
			case CmdGrpPre.SoftwareLicenseRelatedLicensesSelected: return SoftwareLicenseRelatedLicensesSelectedGroup(param1);
			case CmdGrpPre.ObjectDetailSoftware: return ObjectDetailSoftwareGroup(param1);
			case CmdGrpPre.SoftwareLicenseCreate: return SoftwareLicenseCreateGroup(param1);
			case CmdGrpPre.SoftwareLicenseAssignLicense: return SoftwareLicenseAssignLicenseGroup();
			case CmdGrpPre.SoftwareLicenseAssignmentSelected: return SoftwareLicenseAssignmentSelectedGroup(param1);
			case CmdGrpPre.SoftwareLicenses: return SoftwareLicensesGroup(param1, param2);
			case CmdGrpPre.FilterSoftware: return FilterSoftwareGroup(param1);	
			case CmdGrpPre.AddNewApplicationAccount: return AddNewApplicationAccountGroup();
			case CmdGrpPre.ProductDetailObjects: return ProductDetailObjectsGroup(param1);
			case CmdGrpPre.ProductDetailRecognitionRules: return ProductDetailSoftwareRecognitionRules(param1);
			case CmdGrpPre.ProductDetailComponents: return ProductDetailComponentsGroup(param1);
			case CmdGrpPre.ProductSelected: return ProductSelectedGroup(param1);
			// EntraIndex forwards two arguments, and SequenceDetail below forwards two as well,
			// while NewSequence takes none.
			case CmdGrpPre.EntraIndex: return EntraIndexGroup(param1, param2);
			case CmdGrpPre.NewSequence: return  NewSequence();
			case CmdGrpPre.SequenceDetail: return SequenceDetail(param1, param2);
			case CmdGrpPre.RemoveCompany: return RemoveCompanyGroup();
			// Splitting the return onto its own line does not change behaviour; it still exits the
			// method like every other case.
			case CmdGrpPre.NewObjectDiaryNote:
				return NewObjectDiaryNote();
			case CmdGrpPre.EditObjectDiaryNote: return EditObjectDiaryNote(param1);

			// Translate forwards only param1 to TranslateGroup.
			case CmdGrpPre.Translate: return  TranslateGroup(param1);

			case CmdGrpPre.EntraFeaturesSingleTenant: return EntraFeaturesSingleTenantGroup(param1);
			case CmdGrpPre.ResetStatistics: return ResetStatisticsGroup();
			// ObjectRulesGroup passes two arguments and the singular ObjectRuleGroup on the next
			// line passes one. The near-identical labels are separate identifiers with separate
			// builders.
			case CmdGrpPre.ObjectRulesGroup: return ObjectRulesGroup(param1, param2);
			case CmdGrpPre.ObjectRuleGroup: return ObjectRuleGroup(param1);

			// From here on, the print-preview, navigation-command and tile-view identifiers take
			// no arguments, so whatever param1 to param3 hold is ignored for them.
			case CmdGrpPre.PrintPreview: return PrintPreviewGroup();
			case CmdGrpPre.TicketsNavigationCommands: return TicketsNavigationCommandsGroup();
			case CmdGrpPre.ObjectsNavigationCommands: return ObjectsNavigationCommandsGroup();
			case CmdGrpPre.DocumentsNavigationCommands: return DocumentsNavigationCommandsGroup();
			case CmdGrpPre.TileViewsSandwichMenu: return TileViewsSandwichMenuGroup();

			// Reached for any CommandGroupPredefined value without a case above, including an
			// integer cast to the enum that names no member. The caller then gets a new
			// CommandGroup rather than an exception or null. If an enum member is added without a
			// matching case here, it silently falls back to this result.
			default: return new Mimerex.WebApp.Models.Commands.CommandGroup();
		}
	}
}
