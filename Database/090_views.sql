-- Views, written from what their callers read. Localized views give one row per base row and locale (tLocale),
-- each localized column from tLocalization (sTable, sAttribute = column name, iRecordId, iLocaleId) or the base value.
-- Ordered so that each view follows the views it reads.

CREATE VIEW dbo.vHdSectionLoc AS
SELECT s.[iHdSectionId], s.[bHdSectionDefault], s.[bHdSectionFolder], s.[bHdSectionHdTicketUserRead], s.[bHdSectionImapSsl], s.[bHdSectionMessageMarkRead], s.[bHdSectionMessageReadOnlyUnread], s.[bHdSectionMessageRemove], s.[CreateNewFollowingRequest], s.[CreateNewFollowingRequestToSection], s.[CustomFeedbackUrl], s.[DefaultLanguageId], s.[DefaultTicketTemplateId], s.[DefaultTimeZone], s.[DescriptionFieldName], s.[DescriptionHtml], s.[dHdSectionRemoved], s.[EwsClientId], s.[EwsClientSecret], s.[EwsServerName], s.[EwsTenantId], s.[ForceUseSolverLicense], s.[GraphChangeNotificationEnabled], s.[GuestCanSeeTickets], s.[HomePage], s.[IconName], s.[ImapPort], s.[Keywords], s.[KnowledgeSharepointFolders], s.[LibraryIconId], s.[liHdSectionParentHdSectionId], s.[MailServerConnectionTypeId], s.[mHdSectionDesc], s.[nHdSectionOrder], s.[nHdSectionUserReopenDays], s.[ObjectsFieldName], s.[sHdSection], s.[sHdSectionEmail], s.[sHdSectionHdTicketCustomWorkflowUrl], s.[sHdSectionImapServer], s.[sHdSectionMailboxLogin], s.[sHdSectionMailboxPassword], s.[sHdSectionMessageFolder], s.[sHdSectionMessageTagPrefix], s.[sHdSectionMessageTagSuffix], s.[sHdSectionNewHdTicketUrl], s.[sHdSectionPhone], s.[sHdSectionShort], s.[sHdSectionUserShowFields], s.[ShowInServiceCatalog], s.[SlaRightsSectionId], s.[TargetHdSectionId], s.[TicketNameTemplate], s.[TicketTypeId], s.[TileColor], s.[TileType], s.[UseDescriptionFieldName], s.[UseFeedback], s.[UserManagerCanReadTickets], s.[HasChildSections], s.[Type], s.[sHdSectionNonLocalized], s.[TileColorHexaString], s.[sHdSectionShortShortend], s.[mHdSectionDescShortend], s.[SectionName],
    loc.iLocaleId AS iHdSectionLocaleId,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'tHdSection' AND l.sAttribute = N'sHdSection' AND l.iRecordId = s.iHdSectionId AND l.iLocaleId = loc.iLocaleId), s.sHdSection) AS LocalizedSection,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'tHdSection' AND l.sAttribute = N'sHdSectionShort' AND l.iRecordId = s.iHdSectionId AND l.iLocaleId = loc.iLocaleId), s.sHdSectionShort) AS LocalizedSectionShort,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'tHdSection' AND l.sAttribute = N'mHdSectionDesc' AND l.iRecordId = s.iHdSectionId AND l.iLocaleId = loc.iLocaleId), s.mHdSectionDesc) AS LocalizedSectionDesc,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'tHdSection' AND l.sAttribute = N'DescriptionHtml' AND l.iRecordId = s.iHdSectionId AND l.iLocaleId = loc.iLocaleId), s.DescriptionHtml) AS LocalizedSectionDescriptionHtml,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'tHdSection' AND l.sAttribute = N'Keywords' AND l.iRecordId = s.iHdSectionId AND l.iLocaleId = loc.iLocaleId), s.Keywords) AS LocalizedKeywords
FROM dbo.tHdSection s CROSS JOIN dbo.tLocale loc;
GO

CREATE VIEW dbo.vTicketStateLoc AS
SELECT s.id, s.ApprovalAutoStart, s.ApprovalExpirationHours, s.ApprovalPersonId, s.ApprovalSchemaId, s.CloseAfterSolution, s.CustomField1, s.CustomMessageForApproverTemplate, s.CustomNotificationForRequesterTemplate, s.Description, s.DisplayCommandAssignToSolver, s.DisplayCommandMoveObjects, s.DisplayCommandMoveToService, s.DisplayCommandNewObject, s.IsApprovalState, s.OnApprovalStateId, s.OnCanceledStateId, s.OnExpiredStateId, s.OnRejectedStateId, s.[Order], s.PauseSla, s.Removed, s.SendNotificationForRequester, s.SolverGroupRoleId, s.SolverInstructions, s.TicketState, s.TicketStateBehaviorId, s.TicketTypeId, s.TransitToAllStates, s.ApprovalCommentForApproverEnabled,
    loc.iLocaleId AS TicketStateLocaleId,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'TicketState' AND l.sAttribute = N'TicketState' AND l.iRecordId = s.id AND l.iLocaleId = loc.iLocaleId), s.TicketState) AS LocalizedState,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'TicketState' AND l.sAttribute = N'Description' AND l.iRecordId = s.id AND l.iLocaleId = loc.iLocaleId), s.Description) AS LocalizedDescription,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'TicketState' AND l.sAttribute = N'SolverInstructions' AND l.iRecordId = s.id AND l.iLocaleId = loc.iLocaleId), s.SolverInstructions) AS LocalizedInstructions,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'TicketState' AND l.sAttribute = N'CustomMessageForApproverTemplate' AND l.iRecordId = s.id AND l.iLocaleId = loc.iLocaleId), s.CustomMessageForApproverTemplate) AS LocalizedMessageForApproverTemplate,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'TicketState' AND l.sAttribute = N'CustomNotificationForRequesterTemplate' AND l.iRecordId = s.id AND l.iLocaleId = loc.iLocaleId), s.CustomNotificationForRequesterTemplate) AS LocalizedNotificationForRequesterTemplate
FROM dbo.TicketState s CROSS JOIN dbo.tLocale loc;
GO

CREATE VIEW dbo.vSlaLoc AS
SELECT s.iSlaId, s.dSlaRemoved, s.liOpeningHoursId, s.mSlaDesc, s.mSlaNotes, s.nSlaDeadlineHours, s.nSlaQuality, s.nSlaReactionHours, s.Pause, s.sSla, s.sSlaContract,
    loc.iLocaleId AS SlaLocaleId,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'tSla' AND l.sAttribute = N'sSla' AND l.iRecordId = s.iSlaId AND l.iLocaleId = loc.iLocaleId), s.sSla) AS LocalizedSla,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'tSla' AND l.sAttribute = N'mSlaDesc' AND l.iRecordId = s.iSlaId AND l.iLocaleId = loc.iLocaleId), s.mSlaDesc) AS LocalizedSlaDesc
FROM dbo.tSla s CROSS JOIN dbo.tLocale loc;
GO

CREATE VIEW dbo.vTicketTypeLoc AS
SELECT s.[id], s.[BackResolveDeadlineHours], s.[CustomField1], s.[Description], s.[TicketType], s.[TicketTypeBehaviorId], s.[TicketTypeNodeHealthImpactId],
    loc.iLocaleId AS TicketTypeLocaleId,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'TicketType' AND l.sAttribute = N'TicketType' AND l.iRecordId = s.id AND l.iLocaleId = loc.iLocaleId), s.TicketType) AS LocalizedType,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'TicketType' AND l.sAttribute = N'Description' AND l.iRecordId = s.id AND l.iLocaleId = loc.iLocaleId), s.Description) AS LocalizedDescription
FROM dbo.TicketType s CROSS JOIN dbo.tLocale loc;
GO

CREATE VIEW dbo.vColumnLoc AS
SELECT s.iColumnId, s.bUseColumnValue, s.IncludeInIntegrations, s.Localize, s.MaxLength, s.mDescription, s.Multiline, s.nOrder, s.[Precision], s.Removed, s.RoleId, s.sColumn, s.sTable, s.sTitle, s.[Type], s.sType, s.ColSpan,
    loc.iLocaleId AS ColumnLocaleId,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'tColumn' AND l.sAttribute = N'sTitle' AND l.iRecordId = s.iColumnId AND l.iLocaleId = loc.iLocaleId), s.sTitle) AS LocalizedTitle,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'tColumn' AND l.sAttribute = N'mDescription' AND l.iRecordId = s.iColumnId AND l.iLocaleId = loc.iLocaleId), s.mDescription) AS LocalizedDescription
FROM dbo.tColumn s CROSS JOIN dbo.tLocale loc;
GO

CREATE VIEW dbo.vColumnValueLoc AS
SELECT s.iColumnValueId, s.ColumnValueShort, s.liColumnId, s.liHdSectionId, s.mColumnValue, s.nOrder, s.ParentValue, s.sExtra1,
    loc.iLocaleId AS ColumnValueLocaleId,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'tColumnValue' AND l.sAttribute = N'mColumnValue' AND l.iRecordId = s.iColumnValueId AND l.iLocaleId = loc.iLocaleId), s.mColumnValue) AS LocalizedColumnValue,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'tColumnValue' AND l.sAttribute = N'ColumnValueShort' AND l.iRecordId = s.iColumnValueId AND l.iLocaleId = loc.iLocaleId), s.ColumnValueShort) AS LocalizedColumnValueShort
FROM dbo.tColumnValue s CROSS JOIN dbo.tLocale loc;
GO

CREATE VIEW dbo.vKindLoc AS
SELECT s.intKindId, s.bolGlobalScope, s.bolUnique, s.bSelectOnly, s.Category, s.CleanValueByCopying, s.ColumnName, s.DbType, s.intFlags, s.intKindCode, s.intOrder, s.KindDataTypeId, s.lintValueKindId, s.[Precision], s.RequiredForAllClasses, s.txtName, s.CanReadAll, s.CannotReadAll,
    loc.iLocaleId AS KindLocaleId,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'tblKind' AND l.sAttribute = N'txtName' AND l.iRecordId = s.intKindId AND l.iLocaleId = loc.iLocaleId), s.txtName) AS LocalizedName
FROM dbo.tblKind s CROSS JOIN dbo.tLocale loc;
GO

CREATE VIEW dbo.vStringLoc AS
SELECT s.iStringId, s.mString,
    loc.iLocaleId AS StringLocaleId,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'tString' AND l.sAttribute = N'mString' AND l.iRecordId = s.iStringId AND l.iLocaleId = loc.iLocaleId), s.mString) AS LocalizedString
FROM dbo.tString s CROSS JOIN dbo.tLocale loc;
GO

CREATE VIEW dbo.vTicketRelationTypeLoc AS
SELECT s.id, s.BeginName, s.CustomField1, s.Cyclic, s.Directional, s.EndName, s.MenuOrder, s.OneToMany, s.TicketRelationTypeBehaviorId,
    loc.iLocaleId AS RelationTypeLocaleId,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'TicketRelationType' AND l.sAttribute = N'BeginName' AND l.iRecordId = s.id AND l.iLocaleId = loc.iLocaleId), s.BeginName) AS LocalizedBeginName,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'TicketRelationType' AND l.sAttribute = N'EndName' AND l.iRecordId = s.id AND l.iLocaleId = loc.iLocaleId), s.EndName) AS LocalizedEndName
FROM dbo.TicketRelationType s CROSS JOIN dbo.tLocale loc;
GO

CREATE VIEW dbo.vEmailTemplateLoc AS
SELECT s.[id], s.[mSubject], s.[mTextBody], s.[bActive], s.[liHdSectionId], s.[sNotificationKind], s.[SamAlertRuleId], s.[TransferConfirmAlertRuleId],
    loc.iLocaleId AS EmailTemplateLocaleId,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'tEmailTemplate' AND l.sAttribute = N'mSubject' AND l.iRecordId = s.id AND l.iLocaleId = loc.iLocaleId), s.mSubject) AS LocalizedSubject,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'tEmailTemplate' AND l.sAttribute = N'mTextBody' AND l.iRecordId = s.id AND l.iLocaleId = loc.iLocaleId), s.mTextBody) AS LocalizedTextBody
FROM dbo.tEmailTemplate s CROSS JOIN dbo.tLocale loc;
GO

CREATE VIEW dbo.vNewTicketFormSectionLoc AS
SELECT s.id, s.SectionId, s.Name, s.[Order], s.Expand,
    loc.iLocaleId AS LocaleId,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'NewTicketFormSection' AND l.sAttribute = N'Name' AND l.iRecordId = s.id AND l.iLocaleId = loc.iLocaleId), s.Name) AS LocalizedName
FROM dbo.NewTicketFormSection s CROSS JOIN dbo.tLocale loc;
GO

CREATE VIEW dbo.vNewTicketFormTextBlockLoc AS
SELECT s.id, s.SectionId, s.[Order], s.ColSpan, s.[Column], s.TextHtml,
    loc.iLocaleId AS LocaleId,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'NewTicketFormTextBlock' AND l.sAttribute = N'TextHtml' AND l.iRecordId = s.id AND l.iLocaleId = loc.iLocaleId), s.TextHtml) AS LocalizedTextHtml
FROM dbo.NewTicketFormTextBlock s CROSS JOIN dbo.tLocale loc;
GO

CREATE VIEW dbo.vTicketStatusTransitionFormSectionLoc AS
SELECT s.Id, s.StatusId, s.Name, s.Name AS Title, s.[Order], s.Expand,
    loc.iLocaleId AS LocaleId,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'TicketStatusTransitionFormSection' AND l.sAttribute = N'Name' AND l.iRecordId = s.Id AND l.iLocaleId = loc.iLocaleId), s.Name) AS LocalizedName
FROM dbo.TicketStatusTransitionFormSection s CROSS JOIN dbo.tLocale loc;
GO

CREATE VIEW dbo.vTicketStatusTransitionFormTextBlockLoc AS
SELECT s.Id, s.StatusId, s.[Order], s.ColSpan, s.[Column], s.TextHtml,
    loc.iLocaleId AS LocaleId,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'TicketStatusTransitionFormTextBlock' AND l.sAttribute = N'TextHtml' AND l.iRecordId = s.Id AND l.iLocaleId = loc.iLocaleId), s.TextHtml) AS LocalizedTextHtml
FROM dbo.TicketStatusTransitionFormTextBlock s CROSS JOIN dbo.tLocale loc;
GO

CREATE VIEW dbo.vTicketTemplateColumnValueLoc AS
SELECT s.id, s.TicketTemplateId, s.ColumnId, s.DefaultValue, s.DefaultValueHtml, c.[Type] AS DataType,
    loc.iLocaleId AS TicketTemplateColumnValueLocaleId,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'TicketTemplateColumnValue' AND l.sAttribute = N'DefaultValue' AND l.iRecordId = s.id AND l.iLocaleId = loc.iLocaleId), s.DefaultValue) AS LocalizedDefaultValue
FROM dbo.TicketTemplateColumnValue s CROSS JOIN dbo.tLocale loc LEFT JOIN dbo.tColumn c ON c.iColumnId = s.ColumnId;
GO

CREATE VIEW dbo.vAssetAssignmentSettingsLoc AS
SELECT s.[id], s.[ConfirmationPrintReportTemplateId], s.[GeneratePdfByConfirmation], s.[NotificationOfReturnedAssetPrintReportTemplateId], s.[NotificationOfReturnedAssetSubject], s.[NotificationOfReturnedAssetText], s.[ReceptionConfirmationSubject], s.[ReceptionConfirmationText], s.[RequireReceptionConfirmation], s.[SendNotificationOfReturnedAsset],
    loc.iLocaleId AS AssetAsssignmentSettingsLocaleId,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'AssetAssignmentSettings' AND l.sAttribute = N'ReceptionConfirmationSubject' AND l.iRecordId = s.id AND l.iLocaleId = loc.iLocaleId), s.ReceptionConfirmationSubject) AS LocalizedReceptionConfirmationSubject,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'AssetAssignmentSettings' AND l.sAttribute = N'ReceptionConfirmationText' AND l.iRecordId = s.id AND l.iLocaleId = loc.iLocaleId), s.ReceptionConfirmationText) AS LocalizedReceptionConfirmationText,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'AssetAssignmentSettings' AND l.sAttribute = N'NotificationOfReturnedAssetSubject' AND l.iRecordId = s.id AND l.iLocaleId = loc.iLocaleId), s.NotificationOfReturnedAssetSubject) AS LocalizedNotificationOfReturnedAssetSubject,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'AssetAssignmentSettings' AND l.sAttribute = N'NotificationOfReturnedAssetText' AND l.iRecordId = s.id AND l.iLocaleId = loc.iLocaleId), s.NotificationOfReturnedAssetText) AS LocalizedNotificationOfReturnedAssetText
FROM dbo.AssetAssignmentSettings s CROSS JOIN dbo.tLocale loc;
GO

CREATE VIEW dbo.vAssetCheckSettingsLoc AS
SELECT s.[id], s.[AssetConfirmationByResponsibleUsers], s.[ConfirmationNotificationSubject], s.[ConfirmationNotificationText], s.[SendNotificationForConfirmation],
    loc.iLocaleId AS AssetCheckSettingsLocaleId,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'AssetCheckSettings' AND l.sAttribute = N'ConfirmationNotificationSubject' AND l.iRecordId = s.id AND l.iLocaleId = loc.iLocaleId), s.ConfirmationNotificationSubject) AS LocalizedConfirmationNotificationSubject,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'AssetCheckSettings' AND l.sAttribute = N'ConfirmationNotificationText' AND l.iRecordId = s.id AND l.iLocaleId = loc.iLocaleId), s.ConfirmationNotificationText) AS LocalizedConfirmationNotificationText
FROM dbo.AssetCheckSettings s CROSS JOIN dbo.tLocale loc;
GO

CREATE VIEW dbo.vHdTicketApprovalItemResultLoc AS
SELECT s.[iHdTicketApprovalItemResultId], s.[sHdTicketApprovalItemResult],
    loc.iLocaleId AS ApprovalItemResultLocaleId,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'tHdTicketApprovalItemResult' AND l.sAttribute = N'sHdTicketApprovalItemResult' AND l.iRecordId = s.iHdTicketApprovalItemResultId AND l.iLocaleId = loc.iLocaleId), s.sHdTicketApprovalItemResult) AS LocalizedResult
FROM dbo.tHdTicketApprovalItemResult s CROSS JOIN dbo.tLocale loc;
GO

-- Rights on sections: who may request (SLA access), operate, solve, manage and read.

CREATE VIEW dbo.vSlaAccess AS
SELECT DISTINCT rp.liRolePersonPersonId AS liSlaAccessPersonId,
    sr.liHdSectionId AS liSlaAccessHdSectionId,
    sr.liSlaRightsSlaId AS liSlaAccessSlaId,
    sr.bSlaRightsDefault AS bSlaAccessDefault
FROM dbo.tSlaRights sr
JOIN dbo.tRolePerson rp ON rp.liRolePersonRoleId = sr.liSlaRightsRoleId
UNION
SELECT sr.liSlaRightsPersonId, sr.liHdSectionId, sr.liSlaRightsSlaId, sr.bSlaRightsDefault
FROM dbo.tSlaRights sr
WHERE sr.liSlaRightsPersonId IS NOT NULL;
GO

CREATE VIEW dbo.vHdSectionOperator AS
SELECT o.HdSectionId, o.PersonId, o.RequesterRoleId,
    o.HdSectionId AS liHdSectionOperatorHdSectionId, o.PersonId AS liHdSectionOperatorPersonId
FROM dbo.HdSectionOperator o;
GO

CREATE VIEW dbo.vHdSectionSolver AS
SELECT s.HdSectionId AS liHdSectionSolverHdSectionId, s.PersonId AS liHdSectionSolverPersonId, s.RequesterRoleId
FROM dbo.HdSectionSolver s;
GO

CREATE VIEW dbo.vHdSectionManager AS
SELECT m.HdSectionId AS liHdSectionManagerHdSectionId, m.PersonId AS liHdSectionManagerPersonId, m.RequesterRoleId
FROM dbo.HdSectionManager m;
GO

CREATE VIEW dbo.vHdSectionExceptionalSolver AS
SELECT DISTINCT r.liHdSectionRightsHdSectionId AS SectionId, rp.liRolePersonPersonId AS PersonId, r.RequesterRoleId
FROM dbo.tHdSectionRights r
JOIN dbo.tRolePerson rp ON rp.liRolePersonRoleId = r.liHdSectionRightsRoleId
WHERE r.ExceptionalSolver = 1;
GO

CREATE VIEW dbo.vHdSectionIrregularOperator AS
SELECT DISTINCT r.liHdSectionRightsHdSectionId AS SectionId, rp.liRolePersonPersonId AS PersonId, r.RequesterRoleId
FROM dbo.tHdSectionRights r
JOIN dbo.tRolePerson rp ON rp.liRolePersonRoleId = r.liHdSectionRightsRoleId
WHERE r.TicketReporter = 1;
GO

CREATE VIEW dbo.vHdSectionAllSolverGroup AS
SELECT DISTINCT r.liHdSectionRightsHdSectionId AS SectionId, rp.liRolePersonPersonId AS PersonId, r.RequesterRoleId,
    r.liHdSectionRightsRoleId AS RoleId
FROM dbo.tHdSectionRights r
JOIN dbo.tRolePerson rp ON rp.liRolePersonRoleId = r.liHdSectionRightsRoleId
WHERE r.SolverGroup = 1;
GO

CREATE VIEW dbo.vHdSectionPerson AS
SELECT p.* FROM dbo.tHdSectionPerson p;
GO

CREATE VIEW dbo.vOnlyReader AS
SELECT r.HdSectionId AS SectionId, r.PersonId
FROM dbo.HdSectionReader r
WHERE NOT EXISTS (SELECT 1 FROM dbo.HdSectionOperator o WHERE o.HdSectionId = r.HdSectionId AND o.PersonId = r.PersonId)
  AND NOT EXISTS (SELECT 1 FROM dbo.HdSectionSolver s WHERE s.HdSectionId = r.HdSectionId AND s.PersonId = r.PersonId)
  AND NOT EXISTS (SELECT 1 FROM dbo.HdSectionManager m WHERE m.HdSectionId = r.HdSectionId AND m.PersonId = r.PersonId);
GO

CREATE VIEW dbo.vHdSectionEffectiveShowInServiceCatalog AS
SELECT s.iHdSectionId,
    CAST(CASE WHEN s.ShowInServiceCatalog = 1 AND (p.iHdSectionId IS NULL OR p.ShowInServiceCatalog = 1) THEN 1 ELSE 0 END AS bit) AS EffectiveShowInServiceCatalog
FROM dbo.tHdSection s
LEFT JOIN dbo.tHdSection p ON p.iHdSectionId = s.liHdSectionParentHdSectionId;
GO

CREATE VIEW dbo.vSectionWithTreeOrder AS
WITH tree AS (
    SELECT s.iHdSectionId, CAST(RIGHT('0000000000' + CAST(CAST(ISNULL(s.nHdSectionOrder, 0) * 1000 AS bigint) AS nvarchar(20)), 10) + RIGHT('0000000000' + CAST(s.iHdSectionId AS nvarchar(10)), 10) AS nvarchar(4000)) AS TreeSorting
    FROM dbo.tHdSection s WHERE s.liHdSectionParentHdSectionId IS NULL
    UNION ALL
    SELECT c.iHdSectionId, CAST(t.TreeSorting + RIGHT('0000000000' + CAST(CAST(ISNULL(c.nHdSectionOrder, 0) * 1000 AS bigint) AS nvarchar(20)), 10) + RIGHT('0000000000' + CAST(c.iHdSectionId AS nvarchar(10)), 10) AS nvarchar(4000))
    FROM dbo.tHdSection c JOIN tree t ON c.liHdSectionParentHdSectionId = t.iHdSectionId
)
SELECT iHdSectionId, TreeSorting FROM tree;
GO

-- Tickets

CREATE VIEW dbo.vHdTicket AS
SELECT t.iHdTicketId AS liHdTicketId,
    CAST(ISNULL(ts.PauseSla, 0) AS bit) AS SlaPause,
    CAST(CASE WHEN t.CurrentSlaPauseStart IS NOT NULL THEN 1 ELSE 0 END AS bit) AS IsSlaPaused,
    CAST(CASE WHEN t.InternalTargetDeadline IS NOT NULL AND (t.NextActionDeadline IS NULL OR t.InternalTargetDeadline <= t.NextActionDeadline) THEN 1 ELSE 0 END AS bit) AS IsNextActionInternalTarget,
    CAST(CASE WHEN EXISTS (SELECT 1 FROM dbo.TicketTask k WHERE k.TicketId = t.iHdTicketId AND k.IsCurrent = 1 AND k.RemovedDate IS NULL AND k.CompletedDate IS NULL) THEN 1 ELSE 0 END AS bit) AS IsNextActionCurrentTask,
    CASE WHEN t.dHdTicketResolved IS NOT NULL THEN NULL
         WHEN t.FirstReactionActId IS NULL AND t.FirstReactionDeadline IS NOT NULL THEN 2
         WHEN t.dHdTicketDeadline IS NOT NULL THEN 1 END AS NextActionStringId,
    CASE WHEN t.dHdTicketResolved IS NOT NULL THEN NULL ELSE COALESCE(t.NextActionDeadline, t.dHdTicketDeadline) END AS NextActionDeadline,
    t.WaitedForUserHours AS nWaitingForUserHours,
    t.SlaPausedHours,
    -- the hours of the pause going on, the hours waited for the user, the ticket's open hours (to its
    -- resolution or now) with and without them
    CASE WHEN t.CurrentSlaPauseStart IS NOT NULL THEN DATEDIFF(SECOND, t.CurrentSlaPauseStart, GETUTCDATE()) / 3600.0 END AS SlaPausingHours,
    t.WaitedForUserHours AS nWaitedForUserHours,
    DATEDIFF(SECOND, t.dHdTicket, ISNULL(t.dHdTicketResolved, GETUTCDATE())) / 3600.0 AS nOpenTimeHours,
    DATEDIFF(SECOND, t.dHdTicket, ISNULL(t.dHdTicketResolved, GETUTCDATE())) / 3600.0 - ISNULL(t.WaitedForUserHours, 0) AS nOpenTimeWithoutWaitingHours
FROM dbo.tHdTicket t
LEFT JOIN dbo.TicketState ts ON ts.id = t.TicketStateId;
GO

CREATE VIEW dbo.vHdTicketCalc AS
SELECT t.iHdTicketId,
    CAST(CASE WHEN t.dHdTicketResolved IS NOT NULL AND s.nHdSectionUserReopenDays IS NOT NULL
              AND DATEADD(MINUTE, CAST(s.nHdSectionUserReopenDays * 1440 AS int), t.dHdTicketResolved) < GETUTCDATE() THEN 1 ELSE 0 END AS bit) AS bHdTicketUserOpenProtected
FROM dbo.tHdTicket t
LEFT JOIN dbo.tHdSection s ON s.iHdSectionId = t.liHdTicketHdSectionId;
GO

-- Approvers of a ticket: persons of the open approval items of the ticket's approvals.
CREATE VIEW dbo.vApprovalAuthority AS
SELECT DISTINCT i.liHdTicketApprovalItemPersonId AS liApprovalAuthorityPersonId, a.liHdTicketApprovalHdTicketId AS liApprovalAuthorityHdTicketId
FROM dbo.tHdTicketApprovalItem i
JOIN dbo.tHdTicketApproval a ON a.iHdTicketApprovalId = i.liHdTicketApprovalItemHdTicketApprovalId
WHERE i.liHdTicketApprovalItemPersonId IS NOT NULL
UNION
SELECT i.DeputyApproverPersonId, a.liHdTicketApprovalHdTicketId
FROM dbo.tHdTicketApprovalItem i
JOIN dbo.tHdTicketApproval a ON a.iHdTicketApprovalId = i.liHdTicketApprovalItemHdTicketApprovalId
WHERE i.DeputyApproverPersonId <> 0;
GO

-- Who may read a ticket, and in which capacity: Operator (the section's operator, the grids'
-- SectionMainSolver), Solver (the ticket's or the section's solver, SectionSolver) and SolverTeam (the
-- grids' TicketSolverOrSectionOperatorManagerSolver, an int as the ticket tile reads it: the ticket's
-- solver or a member of its solver group, or the section's operator, manager or solver).
CREATE VIEW dbo.vHdTicketPersonRead AS
SELECT x.liHdTicketId, x.liPersonId,
    CAST(MAX(x.Operator) AS bit) AS Operator,
    CAST(MAX(x.Solver) AS bit) AS Solver,
    CAST(MAX(x.SolverTeam) AS int) AS SolverTeam,
    CAST(CASE WHEN MAX(x.Operator) = 0 AND MAX(x.Solver) = 0 AND MAX(x.SolverTeam) = 0 AND MAX(x.Other) = 0 THEN 1 ELSE 0 END AS bit) AS OnlyRequester
FROM (
    SELECT t.iHdTicketId AS liHdTicketId, t.liHdTicketUserPersonId AS liPersonId, 0 AS Operator, 0 AS Solver, 0 AS SolverTeam, 0 AS Other
    FROM dbo.tHdTicket t WHERE t.liHdTicketUserPersonId IS NOT NULL
    UNION ALL
    SELECT t.iHdTicketId, t.RequestedForPersonId, 0, 0, 0, 0 FROM dbo.tHdTicket t WHERE t.RequestedForPersonId IS NOT NULL
    UNION ALL
    SELECT p.TicketId, p.PersonId, 0, 0, 0, 0 FROM dbo.TicketRequestParticipant p
    UNION ALL
    SELECT t.iHdTicketId, t.liHdTicketSolverPersonId, 0, 1, 1, 0 FROM dbo.tHdTicket t WHERE t.liHdTicketSolverPersonId IS NOT NULL
    UNION ALL
    SELECT t.iHdTicketId, rp.liRolePersonPersonId, 0, 0, 1, 0
    FROM dbo.tHdTicket t JOIN dbo.tRolePerson rp ON rp.liRolePersonRoleId = t.SolverGroupRoleId
    UNION ALL
    SELECT t.iHdTicketId, o.PersonId, 1, 0, 1, 0
    FROM dbo.tHdTicket t JOIN dbo.HdSectionOperator o ON o.HdSectionId = t.liHdTicketHdSectionId
    UNION ALL
    SELECT t.iHdTicketId, s.PersonId, 0, 1, 1, 0
    FROM dbo.tHdTicket t JOIN dbo.HdSectionSolver s ON s.HdSectionId = t.liHdTicketHdSectionId
    UNION ALL
    SELECT t.iHdTicketId, m.PersonId, 0, 0, 1, 1
    FROM dbo.tHdTicket t JOIN dbo.HdSectionManager m ON m.HdSectionId = t.liHdTicketHdSectionId
    UNION ALL
    SELECT t.iHdTicketId, r.PersonId, 0, 0, 0, 1
    FROM dbo.tHdTicket t JOIN dbo.HdSectionReader r ON r.HdSectionId = t.liHdTicketHdSectionId
    UNION ALL
    SELECT a.liApprovalAuthorityHdTicketId, a.liApprovalAuthorityPersonId, 0, 0, 0, 1 FROM dbo.vApprovalAuthority a
) x
GROUP BY x.liHdTicketId, x.liPersonId;
GO

-- Customisation point: extra readers as requester (empty in a new database).
CREATE VIEW dbo.vHdTicketPersonRead_Custom AS
SELECT CAST(NULL AS int) AS liHdTicketId, CAST(NULL AS int) AS liPersonId, CAST(NULL AS int) AS TicketId, CAST(NULL AS int) AS PersonId,
    CAST(0 AS bit) AS Requester
WHERE 1 = 0;
GO

CREATE VIEW dbo.vChildTicketPersonRead AS
SELECT r.EndHdTicketId AS ChildTicketId, r.BeginHdTicketId AS ParentTicketId, pr.liPersonId AS PersonId
FROM dbo.TicketRelation r
JOIN dbo.vHdTicketPersonRead pr ON pr.liHdTicketId = r.BeginHdTicketId
WHERE r.Removed IS NULL;
GO

CREATE VIEW dbo.vRequestParticipant AS
SELECT p.TicketId, COUNT(*) AS ParticipantCount, MIN(p.PersonId) AS FirstParticipantPersonId
FROM dbo.TicketRequestParticipant p
GROUP BY p.TicketId;
GO

-- One row per link, as it was made (its readers take either end themselves: the relations lists, the
-- merge's cycle check).
CREATE VIEW dbo.vTicketRelation AS
SELECT r.BeginHdTicketId, r.EndHdTicketId, r.TicketRelationTypeId, r.id, rt.BeginName AS Relation, r.BeginHdTicketId AS TrId, r.EndHdTicketId AS TrTicketId, r.Created, r.CreatedByPersonId
FROM dbo.TicketRelation r
JOIN dbo.TicketRelationType rt ON rt.id = r.TicketRelationTypeId
WHERE r.Removed IS NULL;
GO

-- Every column of tAct but ActLocaleId: the code joins vAct to tAct and reads ActLocaleId unqualified.
CREATE VIEW dbo.vAct AS
SELECT a.iActId, a.dAct, a.liActHdTicketId, a.liActKindId, a.sAct, a.mActNotice, a.ActHtml,
    a.sActTo, a.sActToEmail, a.bNoCharge, a.liActFromPersonId, a.sActMessageId, a.liActToPersonId,
    a.UserRead, a.sActAutoSubmitted, a.sActFrom, a.dRecordCreated, a.sActCc, a.sActFromEmail,
    a.dActRemoved, a.bWaitingForUser, a.ActOperationId, a.ActMarkId, a.CreatedByPersonId,
    a.nActWorkHours, a.nActTravelHours, a.nActTravelKm, a.sRecordCreatedByMachine,
    a.liActHdTicketApprovalItemId, a.RelationId, a.mActFromContact, a.sActFromCompany,
    a.sActFromDepartment, a.sActFromMobile, a.sActFromOffice, a.sActFromPhone,
    a.sActFromWorkPosition, a.WaitForUser
FROM dbo.tAct a WHERE a.dActRemoved IS NULL;
GO

-- SLA alerts due: one row per rule and ticket whose target has passed.
CREATE VIEW dbo.vSlaAlertDeadline AS
SELECT r.id AS iSlaAlertRuleId, r.id AS liSlaAlertRuleId, t.iHdTicketId AS liHdTicketId, t.iHdTicketId AS TicketId
FROM dbo.tSlaAlertRule r
JOIN dbo.tHdTicket t ON t.liHdTicketSlaId = r.liSlaId
WHERE r.fDeadlineExpireHours IS NOT NULL AND t.dHdTicketResolved IS NULL AND t.dHdTicketRemoved IS NULL
  AND t.dHdTicketDeadline IS NOT NULL AND DATEADD(MINUTE, CAST(r.fDeadlineExpireHours * 60 AS int), t.dHdTicketDeadline) < GETUTCDATE();
GO

CREATE VIEW dbo.vSlaAlertFirstReaction AS
SELECT r.id AS iSlaAlertRuleId, r.id AS liSlaAlertRuleId, t.iHdTicketId AS liHdTicketId, t.iHdTicketId AS TicketId
FROM dbo.tSlaAlertRule r
JOIN dbo.tHdTicket t ON t.liHdTicketSlaId = r.liSlaId
WHERE r.FirstReactionExpireHours IS NOT NULL AND t.FirstReactionActId IS NULL AND t.dHdTicketResolved IS NULL AND t.dHdTicketRemoved IS NULL
  AND t.FirstReactionDeadline IS NOT NULL AND DATEADD(MINUTE, CAST(r.FirstReactionExpireHours * 60 AS int), t.FirstReactionDeadline) < GETUTCDATE();
GO

CREATE VIEW dbo.vSlaAlertInternalTarget AS
SELECT r.id AS iSlaAlertRuleId, r.id AS liSlaAlertRuleId, t.iHdTicketId AS liHdTicketId, t.iHdTicketId AS TicketId,
    ISNULL(k.Title, t.InternalTarget) AS Title, ISNULL(k.DueDate, t.InternalTargetDeadline) AS DueDate,
    CAST(CASE WHEN k.id IS NULL THEN 0 ELSE 1 END AS bit) AS IsCurrentTask
FROM dbo.tSlaAlertRule r
JOIN dbo.tHdTicket t ON t.liHdTicketSlaId = r.liSlaId
LEFT JOIN dbo.TicketTask k ON k.TicketId = t.iHdTicketId AND k.IsCurrent = 1 AND k.RemovedDate IS NULL AND k.CompletedDate IS NULL
WHERE r.InternalTargetExpireHours IS NOT NULL AND t.dHdTicketResolved IS NULL AND t.dHdTicketRemoved IS NULL
  AND ISNULL(k.DueDate, t.InternalTargetDeadline) IS NOT NULL
  AND DATEADD(MINUTE, CAST(r.InternalTargetExpireHours * 60 AS int), ISNULL(k.DueDate, t.InternalTargetDeadline)) < GETUTCDATE();
GO

-- Inactivity alerts: tickets of the rule's SLA with no act for the rule's hours, by whom the rule watches.
CREATE VIEW dbo.vSlaAlertInactiveRequesters AS
SELECT r.id AS iSlaAlertRuleId, r.id AS liSlaAlertRuleId, t.iHdTicketId AS liHdTicketId, t.iHdTicketId AS TicketId, t.liHdTicketUserPersonId AS PersonId
FROM dbo.tSlaAlertRule r JOIN dbo.tHdTicket t ON t.liHdTicketSlaId = r.liSlaId
WHERE r.fInactiveHours IS NOT NULL AND t.dHdTicketResolved IS NULL AND t.dHdTicketRemoved IS NULL
  AND NOT EXISTS (SELECT 1 FROM dbo.tAct a WHERE a.liActHdTicketId = t.iHdTicketId AND a.liActFromPersonId = t.liHdTicketUserPersonId AND a.dActRemoved IS NULL AND a.dAct > DATEADD(MINUTE, -CAST(r.fInactiveHours * 60 AS int), GETUTCDATE()));
GO

CREATE VIEW dbo.vSlaAlertInactiveSolvers AS
SELECT r.id AS iSlaAlertRuleId, r.id AS liSlaAlertRuleId, t.iHdTicketId AS liHdTicketId, t.iHdTicketId AS TicketId, t.liHdTicketSolverPersonId AS PersonId
FROM dbo.tSlaAlertRule r JOIN dbo.tHdTicket t ON t.liHdTicketSlaId = r.liSlaId
WHERE r.fInactiveHours IS NOT NULL AND t.dHdTicketResolved IS NULL AND t.dHdTicketRemoved IS NULL AND t.liHdTicketSolverPersonId IS NOT NULL
  AND NOT EXISTS (SELECT 1 FROM dbo.tAct a WHERE a.liActHdTicketId = t.iHdTicketId AND a.liActFromPersonId = t.liHdTicketSolverPersonId AND a.dActRemoved IS NULL AND a.dAct > DATEADD(MINUTE, -CAST(r.fInactiveHours * 60 AS int), GETUTCDATE()));
GO

CREATE VIEW dbo.vSlaAlertInactiveSolverGroups AS
SELECT r.id AS iSlaAlertRuleId, r.id AS liSlaAlertRuleId, t.iHdTicketId AS liHdTicketId, t.iHdTicketId AS TicketId, t.SolverGroupRoleId AS RoleId
FROM dbo.tSlaAlertRule r JOIN dbo.tHdTicket t ON t.liHdTicketSlaId = r.liSlaId
WHERE r.fInactiveHours IS NOT NULL AND t.dHdTicketResolved IS NULL AND t.dHdTicketRemoved IS NULL
  AND t.SolverGroupRoleId IS NOT NULL AND t.liHdTicketSolverPersonId IS NULL
  AND ISNULL(t.LastActionDate, t.dHdTicket) < DATEADD(MINUTE, -CAST(r.fInactiveHours * 60 AS int), GETUTCDATE());
GO

CREATE VIEW dbo.vSlaAlertInactiveOperators AS
SELECT r.id AS iSlaAlertRuleId, r.id AS liSlaAlertRuleId, t.iHdTicketId AS liHdTicketId, t.iHdTicketId AS TicketId
FROM dbo.tSlaAlertRule r JOIN dbo.tHdTicket t ON t.liHdTicketSlaId = r.liSlaId
WHERE r.fInactiveHours IS NOT NULL AND t.dHdTicketResolved IS NULL AND t.dHdTicketRemoved IS NULL
  AND t.liHdTicketSolverPersonId IS NULL AND t.SolverGroupRoleId IS NULL
  AND ISNULL(t.LastActionDate, t.dHdTicket) < DATEADD(MINUTE, -CAST(r.fInactiveHours * 60 AS int), GETUTCDATE());
GO

CREATE VIEW dbo.vSlaAlertInactiveApprovers AS
SELECT r.id AS iSlaAlertRuleId, r.id AS liSlaAlertRuleId, t.iHdTicketId AS liHdTicketId, t.iHdTicketId AS TicketId, i.liHdTicketApprovalItemPersonId AS PersonId
FROM dbo.tSlaAlertRule r
JOIN dbo.tHdTicket t ON t.liHdTicketSlaId = r.liSlaId
JOIN dbo.tHdTicketApproval a ON a.liHdTicketApprovalHdTicketId = t.iHdTicketId
JOIN dbo.tHdTicketApprovalItem i ON i.liHdTicketApprovalItemHdTicketApprovalId = a.iHdTicketApprovalId
WHERE r.fInactiveHours IS NOT NULL AND t.dHdTicketResolved IS NULL AND t.dHdTicketRemoved IS NULL
  AND i.liHdTicketApprovalItemHdTicketApprovalItemResultId IS NULL AND i.Started IS NOT NULL
  AND i.Started < DATEADD(MINUTE, -CAST(r.fInactiveHours * 60 AS int), GETUTCDATE());
GO

-- Persons

CREATE VIEW dbo.Managers AS
SELECT pm.EmployeePersonId AS JuniorId, pm.ManagerPersonId AS SeniorId, pm.Distance AS [Level]
FROM dbo.PersonManager pm;
GO

CREATE VIEW dbo.RoleMembers AS
SELECT rr.liRoleRoleRoleId AS RoleId, rr.liRoleRoleMemberRoleId AS MemberRoleId
FROM dbo.tRoleRole rr;
GO

CREATE VIEW dbo.vUserLicence AS
SELECT p.iPersonId AS PersonId,
    CASE WHEN EXISTS (SELECT 1 FROM dbo.HdSectionSolver s WHERE s.PersonId = p.iPersonId)
           OR EXISTS (SELECT 1 FROM dbo.HdSectionOperator o WHERE o.PersonId = p.iPersonId)
           OR EXISTS (SELECT 1 FROM dbo.HdSectionManager m WHERE m.PersonId = p.iPersonId) THEN 2 ELSE 1 END AS LicenceType
FROM dbo.tPerson p
WHERE p.dPersonRemoved IS NULL;
GO

CREATE VIEW dbo.vSectionUserLicence AS
SELECT sa.liSlaAccessHdSectionId AS SectionId, 1 AS LicenceType, COUNT(DISTINCT sa.liSlaAccessPersonId) AS PersonCount
FROM dbo.vSlaAccess sa
GROUP BY sa.liSlaAccessHdSectionId;
GO

CREATE VIEW dbo.vSectionSolverLicence AS
SELECT x.SectionId, 2 AS LicenceType, COUNT(DISTINCT x.PersonId) AS PersonCount
FROM (
    SELECT HdSectionId AS SectionId, PersonId FROM dbo.HdSectionSolver
    UNION SELECT HdSectionId, PersonId FROM dbo.HdSectionOperator
    UNION SELECT HdSectionId, PersonId FROM dbo.HdSectionManager
) x
GROUP BY x.SectionId;
GO

CREATE VIEW dbo.vLang AS
SELECT l.iLocaleId, l.sLocale, l.iLocaleId AS intNameLangId, l.sLocale AS txtLang
FROM dbo.tLocale l;
GO

CREATE VIEW dbo.vPropertyLoc AS
SELECT p.sProperty, loc.iLocaleId AS LocaleId,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'tProperty' AND l.sAttribute = p.sProperty AND l.iLocaleId = loc.iLocaleId), p.sPropertyValue) AS LocalizedStringValue
FROM dbo.tProperty p CROSS JOIN dbo.tLocale loc;
GO

-- Knowledge

CREATE VIEW dbo.vKnowledgeRead AS
SELECT DISTINCT ah.ArticleId, sa.liSlaAccessPersonId AS PersonId, ah.SectionId
FROM dbo.ArticleHdSection ah
JOIN dbo.vSlaAccess sa ON sa.liSlaAccessHdSectionId = ah.SectionId
UNION
SELECT ah.ArticleId, o.PersonId, ah.SectionId
FROM dbo.ArticleHdSection ah
JOIN dbo.HdSectionOperator o ON o.HdSectionId = ah.SectionId
UNION
SELECT ah.ArticleId, s.PersonId, ah.SectionId
FROM dbo.ArticleHdSection ah
JOIN dbo.HdSectionSolver s ON s.HdSectionId = ah.SectionId;
GO

CREATE VIEW dbo.vArticleRead AS
SELECT a.iArticleId AS ArticleId, r.PersonId, r.SectionId, a.iArticleId AS liArticleReadArticleId, r.PersonId AS liArticleReadPersonId
FROM dbo.tArticle a
JOIN dbo.vKnowledgeRead r ON r.ArticleId = a.iArticleId
WHERE a.Removed IS NULL;
GO

-- Objects (asset management)

CREATE VIEW dbo.vClass AS
SELECT c.intClassId, d.txtText AS txtClass, c.bComputer, c.DefaultObjectTemplateNodeId, c.ObjectNameTemplate
FROM dbo.tblClass c
OUTER APPLY (SELECT TOP 1 x.txtText FROM dbo.tblDict x WHERE x.lintClassId = c.intClassId ORDER BY x.intDictId) d;
GO

CREATE VIEW dbo.vClassLoc AS
SELECT c.intClassId AS lintClassId, c.intClassId, c.bComputer, c.DefaultObjectTemplateNodeId, c.ObjectNameTemplate,
    loc.iLocaleId AS ClassLocaleId,
    COALESCE((SELECT TOP 1 l.mLocalization FROM dbo.tLocalization l WHERE l.sTable = N'tblClass' AND l.sAttribute = N'txtName' AND l.iRecordId = c.intClassId AND l.iLocaleId = loc.iLocaleId), c.txtClass) AS LocalizedText
FROM dbo.vClass c CROSS JOIN dbo.tLocale loc;
GO

CREATE VIEW dbo.vNodeClass AS
SELECT n.intNodeId, n.lintClassId, n.txtName, n.lintIconId, n.IsActive, n.lintParentId, n.txtPath, n.IsTemplate, n.IsDiscarded,
    n.intState, n.IsHidden, n.IsRemoved, n.IsSample, n.Created, c.txtClass, c.bComputer, nc.AdGuid
FROM dbo.tblNode n
JOIN dbo.vClass c ON c.intClassId = n.lintClassId
LEFT JOIN dbo.NodeCust nc ON nc.NodeId = n.intNodeId;
GO

CREATE VIEW dbo.vComputer AS
SELECT n.*, n.txtName AS txtComputerName, ISNULL(nc.Hostname, n.txtName) AS txtFullComputerName
FROM dbo.tblNode n
JOIN dbo.tblClass c ON c.intClassId = n.lintClassId AND c.bComputer = 1
LEFT JOIN dbo.NodeCust nc ON nc.NodeId = n.intNodeId
WHERE n.IsTemplate = 0 AND n.IsRemoved = 0;
GO

CREATE VIEW dbo.vNodeDisposed AS
SELECT n.intNodeId AS NodeId
FROM dbo.tblNode n
WHERE n.IsDiscarded = 1;
GO

CREATE VIEW dbo.vInventoriedAsset AS
SELECT n.intNodeId
FROM dbo.tblNode n
WHERE n.IsActive = 1 AND n.IsTemplate = 0 AND n.IsRemoved = 0 AND n.IsSample = 0;
GO

-- Property values of a node, own or inherited; a property of the node's type (ClassKind, as Add property
-- makes it) with no value yet is the node's own with no value.
CREATE VIEW dbo.vNodeProperty AS
SELECT p.lintNodeId AS NodeId, p.lintKindId AS KindId, CAST(NULL AS int) AS InheritedFromNodeId, k.intKindCode AS KindCode,
    CAST(CASE WHEN k.intFlags & 1 = 1 THEN 1 ELSE 0 END AS bit) AS Inheritable, p.txtValue AS TextValue
FROM dbo.tblProperty p
JOIN dbo.tblKind k ON k.intKindId = p.lintKindId
UNION ALL
SELECT n.intNodeId, ck.KindId, CAST(NULL AS int), k.intKindCode, CAST(CASE WHEN k.intFlags & 1 = 1 THEN 1 ELSE 0 END AS bit), CAST(NULL AS nvarchar(max))
FROM dbo.tblNode n
JOIN dbo.ClassKind ck ON ck.ClassId = n.lintClassId
JOIN dbo.tblKind k ON k.intKindId = ck.KindId
WHERE NOT EXISTS (SELECT 1 FROM dbo.tblProperty p WHERE p.lintNodeId = n.intNodeId AND p.lintKindId = ck.KindId)
UNION ALL
SELECT ci.NodeId, ci.KindId, ci.InheritedFromNodeId, k.intKindCode, CAST(1 AS bit), p.txtValue
FROM dbo.NodeColumnInheritance ci
JOIN dbo.tblKind k ON k.intKindId = ci.KindId
JOIN dbo.tblProperty p ON p.lintNodeId = ci.InheritedFromNodeId AND p.lintKindId = ci.KindId;
GO

CREATE VIEW dbo.vProperty AS
SELECT p.intPropertyId, p.lintNodeId, p.lintKindId, p.txtValue, p.ParentNodeId, p.intNameOrder
FROM dbo.tblProperty p;
GO

CREATE VIEW dbo.vPropertyKind AS
SELECT p.intPropertyId, p.lintNodeId, p.lintKindId, p.txtValue, k.txtName AS txtKind, k.intKindCode
FROM dbo.tblProperty p
JOIN dbo.tblKind k ON k.intKindId = p.lintKindId;
GO

CREATE VIEW dbo.vPropertyKindInherited AS
SELECT p.intPropertyId, np.lintNodeId, p.lintKindId, p.txtValue, k.intKindCode, p.lintNodeId AS InheritedFromNodeId
FROM dbo.tblNodeParent np
JOIN dbo.tblProperty p ON p.lintNodeId = np.lintParentNodeId
JOIN dbo.tblKind k ON k.intKindId = p.lintKindId;
GO

CREATE VIEW dbo.vPropertyKind_ComputerName AS
SELECT p.lintNodeId, p.txtValue FROM dbo.tblProperty p JOIN dbo.tblKind k ON k.intKindId = p.lintKindId WHERE k.ColumnName = N'Hostname';
GO

CREATE VIEW dbo.vPropertyKind_SerialNumber AS
SELECT p.lintNodeId, p.txtValue FROM dbo.tblProperty p JOIN dbo.tblKind k ON k.intKindId = p.lintKindId WHERE k.ColumnName = N'SerialNumber';
GO

CREATE VIEW dbo.vPropertyKind_BIOSSerialNumber AS
SELECT p.lintNodeId, p.txtValue FROM dbo.tblProperty p JOIN dbo.tblKind k ON k.intKindId = p.lintKindId WHERE k.ColumnName = N'BiosSerialNumber';
GO

CREATE VIEW dbo.vPropertyKind_MACAddress AS
SELECT p.lintNodeId, p.txtValue FROM dbo.tblProperty p JOIN dbo.tblKind k ON k.intKindId = p.lintKindId WHERE k.ColumnName = N'MacAddresses';
GO

CREATE VIEW dbo.vPropertyKind_Department AS
SELECT p.lintNodeId, p.txtValue FROM dbo.tblProperty p JOIN dbo.tblKind k ON k.intKindId = p.lintKindId WHERE k.ColumnName = N'Department';
GO

CREATE VIEW dbo.vPropertyKind_Asset AS
SELECT DISTINCT p.lintNodeId AS intNodeId, p.txtValue FROM dbo.tblProperty p JOIN dbo.tblKind k ON k.intKindId = p.lintKindId WHERE k.ColumnName IN (N'AssetNumber', N'InventoryNumber');
GO

-- Properties whose value came from Active Directory (import map) and may not be edited by hand.
CREATE VIEW dbo.vPropertyFromAD AS
SELECT p.intPropertyId, p.lintNodeId AS intNodeId, p.lintKindId AS KindId,
    CAST(CASE WHEN m.lintKindId IS NULL THEN 0 ELSE 1 END AS bit) AS bFromAD,
    CAST(CASE WHEN m.lintKindId IS NULL THEN 1 ELSE 0 END AS bit) AS bCanModify
FROM dbo.tblProperty p
LEFT JOIN (SELECT DISTINCT lintKindId FROM dbo.tblADMap) m ON m.lintKindId = p.lintKindId;
GO

-- The person node of a user object, and the tPerson it stands for.
CREATE VIEW dbo.vAssetUserPerson AS
SELECT n.intNodeId AS NodeId, p.iPersonId AS PersonId, p.liPersonManagerPersonId AS PersonManagerId
FROM dbo.tblNode n
JOIN dbo.NodeCust nc ON nc.NodeId = n.intNodeId
JOIN dbo.tPerson p ON (p.sPersonAdGuid IS NOT NULL AND p.sPersonAdGuid = nc.AdGuid)
                   OR (nc.AdGuid IS NULL AND p.sPersonEmail IS NOT NULL AND p.sPersonEmail = nc.Email)
WHERE n.lintClassId = 7 AND n.IsRemoved = 0 AND p.dPersonRemoved IS NULL;
GO

CREATE VIEW dbo.vAssetUser AS
SELECT n.intNodeId, n.txtName AS [User], nc.PersonalNumber AS PersonalNum, nc.AdGuid, nc.UserName AS [Login], nc.Email
FROM dbo.tblNode n
LEFT JOIN dbo.NodeCust nc ON nc.NodeId = n.intNodeId
WHERE n.lintClassId = 7;
GO

CREATE VIEW dbo.vPersonalMonitors AS
SELECT n.intNodeId AS NodeId
FROM dbo.tblNode n
JOIN dbo.tblNode pc ON pc.intNodeId = n.lintParentId
JOIN dbo.tblClass c ON c.intClassId = pc.lintClassId AND c.bComputer = 1
WHERE n.lintClassId = 17;
GO

CREATE VIEW dbo.vNodeCostCentre AS
SELECT nc.NodeId, nc.CostCenter, nc.Department, ISNULL(nc.CostCenter, nc.Department) AS Centre
FROM dbo.NodeCust nc
WHERE nc.CostCenter IS NOT NULL OR nc.Department IS NOT NULL;
GO

-- Health of an object: the worst impact among open tickets attached to it.
CREATE VIEW dbo.vNodeHealth AS
SELECT tn.NodeId, MAX(tt.TicketTypeNodeHealthImpactId) AS NodeHealthStatusId
FROM dbo.TicketNode tn
JOIN dbo.tHdTicket t ON t.iHdTicketId = tn.TicketId AND t.dHdTicketResolved IS NULL AND t.dHdTicketRemoved IS NULL
JOIN dbo.tHdSection s ON s.iHdSectionId = t.liHdTicketHdSectionId
JOIN dbo.TicketType tt ON tt.id = s.TicketTypeId
WHERE tn.Removed IS NULL AND tt.TicketTypeNodeHealthImpactId IS NOT NULL
GROUP BY tn.NodeId;
GO

-- Rights on objects: a person's rights on each node, from own and role grants (recursive grants cover descendants).
CREATE VIEW dbo.vPersonNodeRight AS
SELECT x.liNodeId, x.liPersonId,
    CAST(MAX(CAST(x.bRead AS int)) AS bit) AS bRead, CAST(MAX(CAST(x.bWrite AS int)) AS bit) AS bWrite,
    CAST(MAX(CAST(x.bMove AS int)) AS bit) AS bMove, CAST(MAX(CAST(x.bDelete AS int)) AS bit) AS bDelete,
    CAST(MAX(CAST(x.bCreate AS int)) AS bit) AS bCreate
FROM (
    SELECT np.lintNodeId AS liNodeId, ISNULL(r.liPersonId, rp.liRolePersonPersonId) AS liPersonId,
        r.bolRead AS bRead, r.bolWrite AS bWrite, r.bolMove AS bMove, r.bolDelete AS bDelete, r.CreateObj AS bCreate
    FROM dbo.tblUserNodeRight r
    LEFT JOIN dbo.tRolePerson rp ON rp.liRolePersonRoleId = r.liRoleId
    JOIN dbo.tblNodeParent np ON np.lintParentNodeId = r.lintNodeId AND (r.bolRecursive = 1 OR np.lintNodeId = np.lintParentNodeId)
) x
WHERE x.liPersonId IS NOT NULL
GROUP BY x.liNodeId, x.liPersonId;
GO

CREATE VIEW dbo.vPersonNodeRight_Read AS
SELECT liNodeId, liPersonId FROM dbo.vPersonNodeRight WHERE bRead = 1;
GO

CREATE VIEW dbo.vPersonNodeRight_Delete AS
SELECT liNodeId, liPersonId FROM dbo.vPersonNodeRight WHERE bDelete = 1;
GO

-- Licence rights: per organisation node (NULL = licences without organisation).
CREATE VIEW dbo.vLicRight_Read AS
SELECT lr.NodeId, ISNULL(lr.PersonId, rp.liRolePersonPersonId) AS PersonId
FROM dbo.LicRight lr
LEFT JOIN dbo.tRolePerson rp ON rp.liRolePersonRoleId = lr.RoleId
WHERE lr.CanRead = 1 OR lr.CanModify = 1;
GO

CREATE VIEW dbo.vLicRight_Modify AS
SELECT lr.NodeId, ISNULL(lr.PersonId, rp.liRolePersonPersonId) AS PersonId
FROM dbo.LicRight lr
LEFT JOIN dbo.tRolePerson rp ON rp.liRolePersonRoleId = lr.RoleId
WHERE lr.CanModify = 1;
GO

-- Products, software and licences

CREATE VIEW dbo.vProduct AS
SELECT p.intProductId, p.txtName AS txtProductName, p.lintProductTypeId, p.lintProductCategoryId, p.lintProducerCompanyId, p.lintLangId,
    p.SamTypeId, p.ProductStateId, p.ProductStateModifiedPersonId, p.ProductStateModifiedDate, p.bolValid, p.txtVersion, p.txtEdition,
    p.FullName, c.txtName AS txtProducerName
FROM dbo.tblProduct p
LEFT JOIN dbo.tblCompany c ON c.intCompanyId = p.lintProducerCompanyId;
GO

CREATE VIEW dbo.vProductType AS
SELECT d.lintProductTypeId AS intProductTypeId, d.txtText AS txtProductType
FROM dbo.tblDict d WHERE d.lintProductTypeId IS NOT NULL;
GO

CREATE VIEW dbo.vProductCategory AS
SELECT v.id AS intProductCategoryId, v.Name AS txtProductCategory
FROM (VALUES (1, N'Operating system'), (2, N'Application'), (3, N'Component')) v(id, Name);
GO

CREATE VIEW dbo.vDetectKind AS
SELECT v.id AS intDetectKindId, v.Name AS txtDetectKind
FROM (VALUES (1, N'Hardware'), (2, N'Software'), (3, N'Hardware and software')) v(id, Name);
GO

CREATE VIEW dbo.vSwInst AS
SELECT h.* FROM dbo.tblInstHist h WHERE h.Uninstalled IS NULL;
GO

CREATE VIEW dbo.vSwInst_ProductComputer AS
SELECT h.intInstHistId, h.lintComputerNodeId, h.lintProductId, h.txtDetCDKey, h.txtDetProductVersion, h.txtDetProductName, h.dteInstallDetected
FROM dbo.tblInstHist h WHERE h.Uninstalled IS NULL;
GO

CREATE VIEW dbo.vSwInst_ProductComputerDetect AS
SELECT h.intInstHistId, h.lintComputerNodeId, h.lintProductId, d.intDetectId, h.txtDetProductName, h.txtDetProductVersion, h.txtDetCDKey
FROM dbo.tblInstHist h
JOIN dbo.tblDetect d ON d.lintComputerNodeId = h.lintComputerNodeId
WHERE h.Uninstalled IS NULL;
GO

-- Products a scan found (through the uninstall entries it loaded and the library).
CREATE VIEW dbo.vInstDetect AS
SELECT d.intDetectId, d.lintComputerNodeId, d.lintDetectKindId, d.dteCreated, d.dteImported, d.lintDetectStatusId,
    ru.lintProductId, dr.CD_KEY AS txtDetCDKey, ru.txtDisplayVersion AS txtProductVersion, ru.txtDisplayName AS txtProductName, ru.intLanguage
FROM dbo.tblDetect d
JOIN dbo.DetRegUninstall dr ON dr.DetectId = d.intDetectId
JOIN dbo.tblRegUninstall ru ON ru.intRegUninstallId = dr.RegUninstallId
WHERE ru.lintProductId IS NOT NULL;
GO

CREATE VIEW dbo.vComputerDetectLast AS
SELECT d.lintComputerNodeId, d.lintDetectKindId, MAX(d.intDetectId) AS lintDetectId
FROM dbo.tblDetect d WHERE d.dteImported IS NOT NULL
GROUP BY d.lintComputerNodeId, d.lintDetectKindId;
GO

CREATE VIEW dbo.vLastEvaluatedSwDetect AS
SELECT d.lintComputerNodeId, MAX(d.intDetectId) AS intDetectId, MAX(d.dteCreated) AS dteCreated
FROM dbo.tblDetect d WHERE d.dteImported IS NOT NULL
GROUP BY d.lintComputerNodeId;
GO

CREATE VIEW dbo.vLog_DetectLast AS
SELECT l.lintDetectId, MAX(l.intLogId) AS lintMaxLogId
FROM dbo.tblLog l WHERE l.lintDetectId IS NOT NULL
GROUP BY l.lintDetectId;
GO

CREATE VIEW dbo.vDetFiles AS
SELECT df.lintDetectId, df.txtFolderPath, f.txtName AS txtFileName, f.txtExt, f.ProductId AS lintProductId,
    si.txtProductName, si.txtProductVersion, si.intLanguage
FROM dbo.tblDetFile df
JOIN dbo.tblFile f ON f.intFileId = df.lintFileId
LEFT JOIN dbo.tblFileStringInfo si ON si.lintFileId = f.intFileId;
GO

CREATE VIEW dbo.vInstTrial AS
SELECT t.lintProductId, t.lintComputerNodeId, t.txtDesc, t.ValidUntil FROM dbo.tblInstTrial t;
GO

CREATE VIEW dbo.vLicTrans AS
SELECT t.lintProductId, t.NodeId, t.LicNodeId, t.txtDesc FROM dbo.tblLicTrans t;
GO

CREATE VIEW dbo.vSwLic_ProductComputer AS
SELECT i.NodeId, h.lintProductId, h.intLicHistId, i.intLicHistItemId, i.ActivationKey, i.txtInventoryNum, i.txtDepartment
FROM dbo.tblLicHistItem i
JOIN dbo.tblLicHist h ON h.intLicHistId = i.lintLicHistId
WHERE h.IsValid = 1;
GO

CREATE VIEW dbo.vSwLic_UserComputer AS
SELECT c.LicHistId, c.ProductId, c.ComputerId, CAST(NULL AS int) AS UserId, c.LicProductId
FROM dbo.LicProductCoverage c;
GO

CREATE VIEW dbo.vLicProductCoveredOnComputer AS
SELECT DISTINCT c.ProductId, c.ComputerId, CAST(NULL AS int) AS UserId, c.LicHistId
FROM dbo.LicProductCoverage c;
GO

CREATE VIEW dbo.vLicHist_InvoiceDocumentLast AS
SELECT d.LicHistId, MAX(d.AMDocumentId) AS AMDocumentId
FROM dbo.LicHistDocument d
GROUP BY d.LicHistId;
GO

CREATE VIEW dbo.vLicHistLog AS
SELECT l.LicHistId, l.LogDate, k.MsgTemplate AS LogKind, l.Message, p.sPerson AS Author,
    CASE WHEN l.IsExternalObject = 1 THEN N'External object' ELSE N'Object' END AS ObjKind, l.PropName AS ObjName
FROM dbo.LicHistLog l
LEFT JOIN dbo.LicHistLogKind k ON k.id = l.LicHistLogKindId
LEFT JOIN dbo.tPerson p ON p.iPersonId = l.PersonId;
GO

-- Software profiles: the presence rule each node gets for each product.
CREATE VIEW dbo.vSwProfileProduct_Node AS
SELECT n.intNodeId AS liNodeId, pp.liProductId, pp.liSwPresenceId
FROM dbo.tblNode n
JOIN dbo.tSwProfileProduct pp ON pp.liSwProfileId = n.liSwProfileId
UNION
SELECT np.liNodeId, np.liProductId, np.liSwPresenceId
FROM dbo.tNodeProduct np;
GO

CREATE VIEW dbo.vSamAlertLast AS
SELECT a.*
FROM dbo.SamAlert a
WHERE a.SequenceNum = (SELECT MAX(b.SequenceNum) FROM dbo.SamAlert b WHERE b.SamAlertRuleId = a.SamAlertRuleId AND b.ComputerId = a.ComputerId AND b.ProductId = a.ProductId);
GO

CREATE VIEW dbo.vTransferConfirmAlertLast AS
SELECT a.DocumentId, a.RuleId, MAX(a.SentDate) AS SentDate
FROM dbo.TransferConfirmAlert a
GROUP BY a.DocumentId, a.RuleId;
GO

CREATE VIEW dbo.vDocument AS
SELECT d.id, d.IdNumber, c.txtName AS txtResellerCompany, CAST(NULL AS nvarchar(400)) AS txtLink, d.lintDocumentKindId, d.IssuedDate, d.Name
FROM dbo.tblDocument d
LEFT JOIN dbo.tblCompany c ON c.intCompanyId = d.lintResellerCompanyId
WHERE d.dteRemoved IS NULL;
GO

-- WMI data of a detection (one row per object of a class).
CREATE VIEW dbo.vWbemObject_BIOS AS
SELECT o.lintDetectId, o.intWbemObjectId, o.SerialNumber, o.Manufacturer
FROM dbo.tblWbemObject o WHERE o.[__CLASS] = N'Win32_BIOS';
GO

CREATE VIEW dbo.vWbemObject_SystemEnclosure AS
SELECT o.lintDetectId, o.intWbemObjectId, o.SerialNumber, o.txtChassisTypesDesc
FROM dbo.tblWbemObject o WHERE o.[__CLASS] = N'Win32_SystemEnclosure';
GO

CREATE VIEW dbo.vWbemObjectPhysicalMedia AS
SELECT r.lintWbemObjectId1, r.lintWbemObjectId2, o.SerialNumber, o.Model
FROM dbo.tblWbemObjectRel r
JOIN dbo.tblWbemObject o ON o.intWbemObjectId = r.lintWbemObjectId2 AND o.[__CLASS] = N'Win32_PhysicalMedia';
GO

-- Handover documents with their source and destination names.
CREATE VIEW dbo.wDocument AS
SELECT d.*, s.txtName AS txtSrcNodeName, t.txtName AS txtDestNodeName,
    d.lintDocumentKindId AS intDocumentKindId, k.txtText AS txtDocumentKind, rc.txtName AS txtResellerCompany,
    pc.sPerson AS sCreatedPersonName, pr.sPerson AS sRemovedPersonName, CAST(NULL AS nvarchar(400)) AS txtLink
FROM dbo.tblDocument d
LEFT JOIN dbo.tblNode s ON s.intNodeId = d.lintSrcNodeId
LEFT JOIN dbo.tblNode t ON t.intNodeId = d.lintDestNodeId
LEFT JOIN dbo.tblDict k ON k.lintDocumentKindId = d.lintDocumentKindId
LEFT JOIN dbo.tblCompany rc ON rc.intCompanyId = d.lintResellerCompanyId
LEFT JOIN dbo.tPerson pc ON pc.iPersonId = d.liCreatedPersonId
LEFT JOIN dbo.tPerson pr ON pr.iPersonId = d.liRemovedPersonId;
GO

-- Numeric sequences with their kind names.
CREATE VIEW dbo.wIdSeq AS
SELECT s.intIdSeqId, s.bUse, s.sName, s.txtPrefix, s.NextNumber, s.txtSuffix, s.liKindId, s.IdSeqTypeId,
    t.IdSeqType, k.txtName AS sKindName
FROM dbo.tblIdSeq s
LEFT JOIN dbo.IdSeqType t ON t.id = s.IdSeqTypeId
LEFT JOIN dbo.tblKind k ON k.intKindId = s.liKindId;
GO

-- The reporting sets of the REST API's v1/query (schema Query): the API reads each view's text
-- (OBJECT_DEFINITION of Query.<set>2Enu, else Query.<set>Enu), keeps what follows its first AS, and puts its
-- OData filter and paging around the SELECT marked /*ODATAFILTER*/ (so no view here ends in a semicolon).
-- Columns by the names the query models read. DB maintenance's "Update report views" (QueryViewUpdaterService)
-- rewrites the views of requests, persons, services, SLAs, organizations, licences, states and objects in each
-- language (Csy, Enu, Deu): a custom table's columns go after its marker (/*CC*/ and the like, each alone at the
-- end of the select list, the table joined under that alias), the preferred object properties before the object
-- view's "FROM (" (its rows' source) between the object properties' start and end marks. A view's text begins
-- with its CREATE (which the update turns into ALTER): no comment stands before it in its batch.
GO

-- A request's context as the reporting views of its events show it (by the names the query models read), with
-- the ids its custom tables join on.
CREATE VIEW dbo.vQueryRequest AS
SELECT t.iHdTicketId AS [Request number], t.sHdTicket AS [Request name],
    t.sHdTicket + N' (' + t.sHdTicketMessageTag + N')' AS [Request tag and title], t.dHdTicket AS [Created (UTC)],
    s.sHdSection AS Service, t.liHdTicketHdSectionId AS [Service ID], tt.TicketType AS Process, sla.sSla AS SLA, t.liHdTicketSlaId AS [SLA ID],
    rq.sPerson AS Requester, t.liHdTicketUserPersonId AS [Requester ID], rq.sPersonDepartment AS [Department (requester)],
    rq.sPersonWorkPosition AS [Job title (requester)], ra.sAccount AS [Organization (requester)], rq.liAccountId AS [Requesters organization ID],
    rel.sAccount AS [Related organization], sv.sPerson AS Solver, t.liHdTicketSolverPersonId AS [Solver ID],
    sv.sPersonDepartment AS [Department (solver)], sv.sPersonWorkPosition AS [Job title (solver)], r.sRole AS [Solver group],
    t.sHdTicketGroup AS [Group], t.TicketPriority AS Priority, t.InternalTarget AS [Internal target],
    t.InternalTargetDeadline AS [Internal target (due date) (UTC)], t.dHdTicketDeadline AS [Due date (UTC)],
    t.dHdTicketResolved AS [Resolved (UTC)], t.ClosedDate AS [Ticket closed (UTC)]
FROM dbo.tHdTicket t
LEFT JOIN dbo.tHdSection s ON s.iHdSectionId = t.liHdTicketHdSectionId
LEFT JOIN dbo.TicketType tt ON tt.id = s.TicketTypeId
LEFT JOIN dbo.tSla sla ON sla.iSlaId = t.liHdTicketSlaId
LEFT JOIN dbo.tPerson rq ON rq.iPersonId = t.liHdTicketUserPersonId
LEFT JOIN dbo.tAccount ra ON ra.iAccountId = rq.liAccountId
LEFT JOIN dbo.tAccount rel ON rel.iAccountId = t.RelatedAccountId
LEFT JOIN dbo.tPerson sv ON sv.iPersonId = t.liHdTicketSolverPersonId
LEFT JOIN dbo.tRole r ON r.iRoleId = t.SolverGroupRoleId
WHERE t.dHdTicketRemoved IS NULL;
GO

-- A request's state changes as the product logs them (TicketChange of tHdTicket.TicketStateId; the state's id as
-- int, or as text when the column's type is not given).
CREATE VIEW dbo.vTicketStateChange AS
SELECT ch.id, ch.TicketId, ch.ChangeDate, ch.PersonId, TRY_CAST(ISNULL(ch.ValueOldInt, ch.ValueOldNvarchar) AS int) AS OldStateId,
    TRY_CAST(ISNULL(ch.ValueNewInt, ch.ValueNewNvarchar) AS int) AS NewStateId
FROM dbo.TicketChange ch
JOIN dbo.tColumn c ON c.iColumnId = ch.ColumnId AND c.sTable = N'tHdTicket' AND c.sColumn = N'TicketStateId';
GO

CREATE VIEW Query.ObjectEnu AS
/*ODATAFILTER*/
SELECT n.intNodeId AS [Object id], n.txtName AS [Object name], c.txtClass AS [Object kind], n.txtPath AS [Path in tree],
    CASE c.bComputer WHEN 1 THEN N'Yes' ELSE N'No' END AS [Object of Computer type],
    n.Created AS [Created (UTC)], DATEADD(month, DATEDIFF(month, 0, n.Created), 0) AS [Created - Month starting (UTC)],
    CAST(NULL AS nvarchar(400)) AS Warning, CAST(NULL AS nvarchar(400)) AS LinkDiagramUrl,
    (SELECT sPropertyValue FROM dbo.tProperty WHERE sProperty = N'WebAppURL') + N'/Object/' + CAST(n.intNodeId AS nvarchar(20)) AS Url,
    n.lintParentId AS [Parent id]
/* Select object properties - start */
/* Select object properties - end */
FROM (SELECT intNodeId, txtName, txtPath, lintClassId, lintParentId, Created FROM dbo.tblNode WHERE IsTemplate = 0 AND IsHidden = 0 AND IsRemoved = 0) n
JOIN dbo.vClass c ON c.intClassId = n.lintClassId
LEFT JOIN dbo.NodeCust nc ON nc.NodeId = n.intNodeId
LEFT JOIN dbo.tblNode nResp ON nResp.intNodeId = nc.PersonResponsibleForAsset
LEFT JOIN (SELECT TOP 1 1 AS IsAdmin FROM dbo.tRolePerson rp JOIN dbo.tRole r ON r.iRoleId = rp.liRolePersonRoleId
    WHERE r.RoleBehaviorId = 8 AND rp.liRolePersonPersonId IN (SELECT p.iPersonId FROM dbo.tPerson p WHERE p.sPersonLogin = ORIGINAL_LOGIN())) AmAdmin ON 1 = 1
/* props joins */
GO

CREATE VIEW Query.PersonEnu AS
/*ODATAFILTER*/
SELECT p.iPersonId AS id, p.dPersonRemoved AS Deleted, p.sPersonDepartment AS Department, p.liPersonDelegatePersonId AS DeputyPersonId,
    p.bPersonAccountDisabled AS Disabled, p.sPersonEmail AS [E-mail], p.Email2 AS [E-mail 2], p.bHidden AS [Hidden in menus],
    p.liPersonManagerPersonId AS ManagerPersonId, p.sPersonMobile AS [Mobile phone], p.sPerson AS [Name and Surname],
    p.sPersonOffice AS Office, p.liAccountId AS OrganizationId, p.mPersonContact AS [Other contacts],
    p.sPersonPersonalNumber AS [Personal number], p.sPersonWorkPosition AS Position, p.sPersonPreferredLanguage AS [Preferred language],
    p.bPersonShared AS Shared, p.TimeZone AS [Time zone], p.sPersonPhone AS [Work phone], p.Phone2 AS [Work phone 2],
    CAST(NULL AS nvarchar(400)) AS AdminUrl, CAST(NULL AS nvarchar(400)) AS Url
/*CC*/
FROM dbo.tPerson p
LEFT JOIN dbo.tPersonCust CC ON CC.liPersonId = p.iPersonId
WHERE p.bPersonSystem = 0
GO

CREATE VIEW Query.OrganizationEnu AS
/*ODATAFILTER*/
SELECT a.iAccountId AS id, CONCAT_WS(N', ', ad1.Street, LTRIM(CONCAT(ad1.ZIP, N' ', ad1.City)), ad1.Country) AS Address,
    CONCAT_WS(N', ', ad2.Street, LTRIM(CONCAT(ad2.ZIP, N' ', ad2.City)), ad2.Country) AS [Address 2],
    a.IdentificationNumber AS [Company ID], a.Email AS [E-mail], a.Email2 AS [E-mail 2], a.Fax, a.sAccount AS Name, a.Phone,
    a.Phone2 AS [Phone 2], a.TaxIdentificationNumber AS [VAT ID], a.Web AS Website,
    CAST(NULL AS nvarchar(400)) AS Url, CAST(NULL AS nvarchar(400)) AS AdminUrl
/*CC*/
FROM dbo.tAccount a
LEFT JOIN dbo.tAddress ad1 ON ad1.id = a.AddressId
LEFT JOIN dbo.tAddress ad2 ON ad2.id = a.Address2Id
LEFT JOIN dbo.tAccountCust CC ON CC.liAccountId = a.iAccountId
WHERE a.dRemoved IS NULL
GO

CREATE VIEW Query.NodeParentEnu AS
/*ODATAFILTER*/
SELECT np.lintNodeId AS ChildNodeId, np.lintParentNodeId AS ParentNodeId
FROM dbo.tblNodeParent np
GO

CREATE VIEW Query.ObjectPersonReadEnu AS
/*ODATAFILTER*/
SELECT r.liNodeId AS ObjectId, r.liPersonId AS PersonId
FROM dbo.vPersonNodeRight_Read r
GO

CREATE VIEW Query.SlaEnu AS
/*ODATAFILTER*/
SELECT s.iSlaId AS id, s.sSlaContract AS [Contract (number)], s.mSlaDesc AS Description, s.sSla AS Name, s.mSlaNotes AS Notes,
    oh.sOpeningHours AS [Operating hours], s.nSlaQuality AS [Quality index],
    s.nSlaDeadlineHours AS [Time to resolve (hours during the operating hours)],
    s.nSlaReactionHours AS [Time until the first response (hours during the operating hours)],
    CAST(NULL AS nvarchar(400)) AS AdminUrl
/*CC*/
FROM dbo.tSla s
LEFT JOIN dbo.tOpeningHours oh ON oh.iOpeningHoursId = s.liOpeningHoursId
LEFT JOIN dbo.tSlaCust CC ON CC.liSlaId = s.iSlaId
WHERE s.dSlaRemoved IS NULL
GO

CREATE VIEW Query.ProcessEnu AS
/*ODATAFILTER*/
SELECT t.id, t.Description, t.TicketType AS Name, CAST(NULL AS nvarchar(400)) AS AdminUrl
FROM dbo.TicketType t
GO

CREATE VIEW Query.RequestRelationEnu AS
/*ODATAFILTER*/
SELECT r.BeginHdTicketId AS RequestId, r.EndHdTicketId AS RelatedRequestId, r.Relation AS [Link type]
FROM dbo.vTicketRelation r
GO

CREATE VIEW Query.RequestObjectRelationEnu AS
/*ODATAFILTER*/
SELECT tn.NodeId AS ObjectId, tn.TicketId AS RequestId
FROM dbo.TicketNode tn
WHERE tn.Removed IS NULL
GO

CREATE VIEW Query.RequestPersonReadEnu AS
/*ODATAFILTER*/
SELECT r.liPersonId AS PersonId, r.liHdTicketId AS RequestId, t.ClosedDate AS [Ticket closed (UTC)]
FROM dbo.vHdTicketPersonRead r
JOIN dbo.tHdTicket t ON t.iHdTicketId = r.liHdTicketId
WHERE t.dHdTicketRemoved IS NULL
GO

CREATE VIEW Query.RequestObjectEnu AS
/*ODATAFILTER*/
SELECT t.iHdTicketId AS [Request number], t.sHdTicket AS [Request name], t.sHdTicket + N' (' + t.sHdTicketMessageTag + N')' AS [Request tag and title],
    n.intNodeId AS [Object id], n.txtName AS [Object name], c.txtClass AS [Object kind], n.txtPath AS [Path in tree],
    st.TicketState AS [Overall status], tt.TicketType AS Process, s.sHdSection AS Service, sla.sSla AS SLA, t.ClosedDate AS [Ticket closed (UTC)]
FROM dbo.TicketNode tn
JOIN dbo.tHdTicket t ON t.iHdTicketId = tn.TicketId
JOIN dbo.tblNode n ON n.intNodeId = tn.NodeId
LEFT JOIN dbo.vClass c ON c.intClassId = n.lintClassId
LEFT JOIN dbo.TicketState st ON st.id = t.TicketStateId
LEFT JOIN dbo.tHdSection s ON s.iHdSectionId = t.liHdTicketHdSectionId
LEFT JOIN dbo.TicketType tt ON tt.id = s.TicketTypeId
LEFT JOIN dbo.tSla sla ON sla.iSlaId = t.liHdTicketSlaId
WHERE tn.Removed IS NULL AND t.dHdTicketRemoved IS NULL
GO

CREATE VIEW Query.RoleMembershipLogEnu AS
/*ODATAFILTER*/
SELECT l.Id AS id, l.[Group], l.Member, l.MemberType, l.ModifiedBy, l.Operation, l.[TimeStamp]
FROM dbo.RoleMembershipLog l
GO

CREATE VIEW Query.SearchLogEnu AS
/*ODATAFILTER*/
SELECT l.Id AS id, l.Query, DATEADD(month, DATEDIFF(month, 0, l.[TimeStamp]), 0) AS [Search date - Month from (UTC)],
    DATEADD(week, DATEDIFF(week, 0, l.[TimeStamp]), 0) AS [Search date - Week from (UTC)], YEAR(l.[TimeStamp]) AS [Search date - Year (UTC)],
    l.[TimeStamp] AS [Search date (UTC)], l.[User], l.PersonId AS [User ID]
FROM dbo.SearchLog l
GO

CREATE VIEW Query.NodeRightLogEnu AS
/*ODATAFILTER*/
SELECT l.Id AS id, l.Class, l.ClassOld, l.[Create], l.CreateOld, l.[Delete], l.DeleteOld, l.[Group], l.ModifiedBy, l.Move, l.MoveOld,
    l.[Object], l.ObjectOld, l.[Read], l.ReadOld, l.Recursive, l.RecursiveOld, l.[TimeStamp], l.[User], l.[Write], l.WriteOld
FROM dbo.NodeRightLog l
GO

CREATE VIEW Query.SlaRightsLogEnu AS
/*ODATAFILTER*/
SELECT l.Id AS id, l.Access, l.AccessOld, l.[Default], l.DefaultOld, l.HdSection, l.HdSectionId AS [HdSection ID], l.HdSectionOld,
    l.HdSectionIdOld AS [HdSectionOld ID], l.ModifiedByPerson, l.ModifiedByPersonId AS [ModifiedByPerson ID], l.Person, l.PersonId AS [Person ID],
    l.PersonOld, l.PersonIdOld AS [PersonOld ID], l.Role, l.RoleId AS [Role ID], l.RoleOld, l.RoleIdOld AS [RoleOld ID], l.Sla, l.SlaId AS [Sla ID],
    l.SlaOld, l.SlaIdOld AS [SlaOld ID], l.[TimeStamp]
FROM dbo.SlaRightsLog l
GO

CREATE VIEW Query.RequestEnu AS
/*ODATAFILTER*/
-- (the hours counted in operating hours, the first response's and resolution's texts, the submission method,
-- the root request, URLs whose page no caller names, and the like are worked out by no table here: NULL)
SELECT t.iHdTicketId AS id, t.ClosedDate AS [Closed (UTC)], t.TravelKm AS [Cost - Distance traveled (km)],
    t.TravelHours AS [Cost - Time traveled (hours)], t.WorkHours AS [Cost - Work (hours)],
    ISNULL(t.WorkHours, 0) + ISNULL(t.TravelHours, 0) AS [Cost (hours)], t.dHdTicket AS [Created (UTC)],
    t.sHdTicketDeviceCode AS [Device number], CAST(NULL AS nvarchar(400)) AS [First response],
    t.FirstReactionDeadline AS [First response - Due date (UTC)],
    CAST(NULL AS float) AS [First response - Exceeding of due date (hours during the operation hours)],
    CAST(NULL AS float) AS [First response - Meeting of due date (hours during the operation hours)],
    CAST(NULL AS float) AS [First response - Remaining (hours during the operation hours)],
    CAST(NULL AS float) AS [First response - Time to response (hours during the operation hours)],
    fr.dAct AS [First response (UTC)], t.FirstReactionActId AS FirstReactionRequestLogRecordId,
    t.FirstReactionTriggeredByActId AS FirstReactionTriggeredByRequestLogRecordId, t.sHdTicketGroup AS [Group],
    CAST(t.Impact AS nvarchar(20)) AS Impact, t.InternalTarget AS [Internal target],
    t.InternalTargetDeadline AS [Internal target - Due date (UTC)], t.mHdTicketNotice AS Note, st.TicketState AS [Overall status],
    t.TicketPriority AS Priority, t.RelatedAccountId AS RelatedOrganizationId, t.sHdTicket AS [Request name],
    CAST(NULL AS nvarchar(400)) AS [Request submission method], t.sHdTicketMessageTag AS [Request tag],
    t.sHdTicket + N' (' + t.sHdTicketMessageTag + N')' AS [Request tag and title],
    (SELECT sPropertyValue FROM dbo.tProperty WHERE sProperty = N'WebAppURL') + N'/Ticket/' + CAST(t.iHdTicketId AS nvarchar(20)) AS [Request URL],
    t.RequestedForPersonId, t.liHdTicketUserPersonId AS RequesterPersonId, t.TicketStateId AS RequestStateId,
    CAST(NULL AS nvarchar(max)) AS Resolution, t.dHdTicketDeadline AS [Resolution - Due date (UTC)],
    CAST(NULL AS float) AS [Resolution - Exceeding of due date (hours during the operation hours)],
    CAST(NULL AS float) AS [Resolution - Meeting of due date (hours during the operation hours)],
    CAST(NULL AS float) AS [Resolution - Remaining (hours during the operation hours)],
    CAST(NULL AS float) AS [Resolution - SLA breached by (hours during the operation hours)],
    CAST(NULL AS float) AS [Resolution - SLA met by (hours during the operation hours)],
    CAST(NULL AS float) AS [Resolution - Time to resolve (hours during the operation hours)],
    CAST(NULL AS int) AS ResolutionRequestLogRecordId, t.dHdTicketResolved AS [Resolved (UTC)], CAST(NULL AS int) AS RootRequestId,
    t.FeedbackComment AS [Satisfaction survey - Comments and remarks],
    CAST(t.FeedbackExpertise AS nvarchar(20)) AS [Satisfaction survey - Expertise],
    CAST(t.FeedbackGeneral AS nvarchar(20)) AS [Satisfaction survey - General satisfaction],
    CAST(t.FeedbackProfessionality AS nvarchar(20)) AS [Satisfaction survey - Professionalism],
    CAST(t.FeedbackSolveSpeed AS nvarchar(20)) AS [Satisfaction survey - Resolution speed],
    t.liHdTicketHdSectionId AS SectionId, CAST(NULL AS float) AS [SLA pause (hours during the operation hours)],
    t.SlaPausedHours AS [SLA paused (hours during the operation hours)], t.liHdTicketSlaId AS SlaId,
    r.sRole AS [Solver group], t.liHdTicketSolverPersonId AS SolverPersonId
/*CC*/
/*REQCC*/
/*SOLVERCC*/
/*SCC*/
/*SLACC*/
/*ACC*/
FROM dbo.tHdTicket t
LEFT JOIN dbo.TicketState st ON st.id = t.TicketStateId
LEFT JOIN dbo.tAct fr ON fr.iActId = t.FirstReactionActId
LEFT JOIN dbo.tRole r ON r.iRoleId = t.SolverGroupRoleId
LEFT JOIN dbo.tPerson rq ON rq.iPersonId = t.liHdTicketUserPersonId
LEFT JOIN dbo.tHdTicketCust CC ON CC.liHdTicketId = t.iHdTicketId
LEFT JOIN dbo.tPersonCust REQCC ON REQCC.liPersonId = t.liHdTicketUserPersonId
LEFT JOIN dbo.tPersonCust SOLVERCC ON SOLVERCC.liPersonId = t.liHdTicketSolverPersonId
LEFT JOIN dbo.tHdSectionCust SCC ON SCC.liHdSectionId = t.liHdTicketHdSectionId
LEFT JOIN dbo.tSlaCust SLACC ON SLACC.liSlaId = t.liHdTicketSlaId
LEFT JOIN dbo.tAccountCust ACC ON ACC.liAccountId = rq.liAccountId
WHERE t.dHdTicketRemoved IS NULL
GO

CREATE VIEW Query.SectionEnu AS
/*ODATAFILTER*/
SELECT s.iHdSectionId AS id, s.sHdSectionEmail AS [E-mail], s.bHdSectionFolder AS Folder, CAST(s.HomePage AS int) AS [Link on the homepage],
    s.sHdSection AS Name, s.SectionName AS [Name (including the path in tree)], s.liHdSectionParentHdSectionId AS ParentSectionId,
    s.sHdSectionPhone AS Phone, l.sLocale AS [Preferred language], s.TicketTypeId AS ProcessId,
    s.sHdSectionMessageTagPrefix AS [Request tag prefix], s.sHdSectionMessageTagSuffix AS [Request tag suffix],
    CAST(NULL AS int) AS RootSectionId, s.TargetHdSectionId AS TargetSectionId, s.DefaultTimeZone AS [Time zone],
    CAST(NULL AS nvarchar(400)) AS AdminUrl, CAST(NULL AS nvarchar(400)) AS CatalogUrl
/*CC*/
FROM dbo.tHdSection s
LEFT JOIN dbo.tLocale l ON l.iLocaleId = s.DefaultLanguageId
LEFT JOIN dbo.tHdSectionCust CC ON CC.liHdSectionId = s.iHdSectionId
WHERE s.dHdSectionRemoved IS NULL
GO

CREATE VIEW Query.RequestLogRecordEnu AS
/*ODATAFILTER*/
SELECT a.iActId AS id, TRY_CAST(a.nActTravelKm AS float) AS [Cost - Distance traveled (km)], a.nActTravelHours AS [Cost - Time traveled (hours)],
    a.nActWorkHours AS [Cost - Work (hours)], ISNULL(a.nActWorkHours, 0) + ISNULL(a.nActTravelHours, 0) AS [Cost (hours)],
    a.dAct AS [Created (UTC)], a.bNoCharge AS [Exclude from invoice], a.liActFromPersonId AS FromPersonId, k.sActKind AS [Log record type],
    CAST(NULL AS nvarchar(400)) AS [Log record URL], CASE WHEN a.ActMarkId IS NULL THEN 0 ELSE 1 END AS [Marked as important],
    CAST(NULL AS nvarchar(400)) AS Operation, CAST(NULL AS int) AS [Request solution],
    a.liActHdTicketId AS RequestId, a.sAct AS Subject, a.dRecordCreated AS [Last changed (UTC)], t.ClosedDate AS [Ticket closed (UTC)]
FROM dbo.tAct a
LEFT JOIN dbo.tActKind k ON k.iActKindId = a.liActKindId
LEFT JOIN dbo.tHdTicket t ON t.iHdTicketId = a.liActHdTicketId
WHERE a.dActRemoved IS NULL
GO

CREATE VIEW Query.RequestStateEnu AS
/*ODATAFILTER*/
SELECT s.id, s.IsApprovalState AS Approving, s.Description AS [Description for the requester], s.TicketState AS Name,
    s.[Order] AS [Order in solving process], s.TicketTypeId AS ProcessId, s.PauseSla AS [SLA paused]
/*CC*/
FROM dbo.TicketState s
LEFT JOIN dbo.TicketStateCust CC ON CC.TicketStateId = s.id
WHERE s.Removed IS NULL
GO

-- The events of requests (operations, reopenings, responses, resolutions, log records), each row an event with
-- its request's context; the custom tables of the request (CC), its requester (REQCC), solver (SOLVERCC),
-- service (SCC), SLA (SLACC) and requester's organization (ACC) joined for the update's columns.
CREATE VIEW Query.RequestOperationEnu AS
/*ODATAFILTER*/
SELECT r.[Request number], r.[Request name], r.[Request tag and title], r.Service, r.[Service ID], r.Process, r.SLA, r.[SLA ID],
    r.Requester, r.[Requester ID], r.[Department (requester)], r.[Job title (requester)], r.[Organization (requester)],
    r.[Requesters organization ID], r.[Related organization], r.Solver, r.[Solver ID], r.[Department (solver)], r.[Job title (solver)],
    r.[Group], r.Priority, r.[Internal target], r.[Internal target (due date) (UTC)], r.[Due date (UTC)], r.[Ticket closed (UTC)],
    e.Operation, e.Change AS [Change of the number of open requests], e.d AS [Date (UTC)], DATEPART(hour, e.d) AS [Hour (UTC)],
    DATEPART(week, e.d) AS [Week (UTC)], MONTH(e.d) AS [Month (UTC)], DATEPART(quarter, e.d) AS [Quarter (UTC)], YEAR(e.d) AS [Year (UTC)],
    DATEADD(week, DATEDIFF(week, 0, e.d), 0) AS [Week starting (UTC)], DATEADD(month, DATEDIFF(month, 0, e.d), 0) AS [Month starting (UTC)]
/*CC*/
/*REQCC*/
/*SOLVERCC*/
/*SCC*/
/*SLACC*/
/*ACC*/
FROM (SELECT t.iHdTicketId AS TicketId, t.dHdTicket AS d, N'Created' AS Operation, 1 AS Change FROM dbo.tHdTicket t
    UNION ALL
    SELECT sc.TicketId, sc.ChangeDate, st.TicketState,
        CASE WHEN st.TicketStateBehaviorId = 11 THEN -1 WHEN os.TicketStateBehaviorId = 11 THEN 1 ELSE 0 END
    FROM dbo.vTicketStateChange sc
    JOIN dbo.TicketState st ON st.id = sc.NewStateId
    LEFT JOIN dbo.TicketState os ON os.id = sc.OldStateId) e
JOIN dbo.vQueryRequest r ON r.[Request number] = e.TicketId
LEFT JOIN dbo.tHdTicketCust CC ON CC.liHdTicketId = r.[Request number]
LEFT JOIN dbo.tPersonCust REQCC ON REQCC.liPersonId = r.[Requester ID]
LEFT JOIN dbo.tPersonCust SOLVERCC ON SOLVERCC.liPersonId = r.[Solver ID]
LEFT JOIN dbo.tHdSectionCust SCC ON SCC.liHdSectionId = r.[Service ID]
LEFT JOIN dbo.tSlaCust SLACC ON SLACC.liSlaId = r.[SLA ID]
LEFT JOIN dbo.tAccountCust ACC ON ACC.liAccountId = r.[Requesters organization ID]
GO

-- A reopening: a change to a state of the reopen behaviour (4), with the resolution it undid.
CREATE VIEW Query.RequestReopenEnu AS
/*ODATAFILTER*/
SELECT r.[Request number], r.[Request name], r.[Request tag and title], r.Service, r.[Service ID], r.Process, r.SLA, r.[SLA ID],
    r.Requester, r.[Requester ID], r.[Organization (requester)], r.[Requesters organization ID], r.[Related organization],
    r.Solver, r.[Solver ID], r.[Internal target], r.[Internal target (due date) (UTC)], r.[Due date (UTC)],
    e.ChangeDate AS [Reopened (UTC)], res.ChangeDate AS [Resolved (UTC)], rp.sPerson AS [Resolved by],
    CAST(DATEDIFF(minute, r.[Created (UTC)], res.ChangeDate) / 60.0 AS float) AS [Resolution time (hours)],
    e.ChangeDate AS [Date (UTC)], DATEPART(hour, e.ChangeDate) AS [Hour (UTC)], DATEPART(week, e.ChangeDate) AS [Week (UTC)],
    MONTH(e.ChangeDate) AS [Month (UTC)], DATEPART(quarter, e.ChangeDate) AS [Quarter (UTC)], YEAR(e.ChangeDate) AS [Year (UTC)],
    DATEADD(week, DATEDIFF(week, 0, e.ChangeDate), 0) AS [Week starting (UTC)], DATEADD(month, DATEDIFF(month, 0, e.ChangeDate), 0) AS [Month starting (UTC)]
/*CC*/
/*REQCC*/
/*SOLVERCC*/
/*SCC*/
/*SLACC*/
/*ACC*/
FROM dbo.vTicketStateChange e
JOIN dbo.TicketState st ON st.id = e.NewStateId AND st.TicketStateBehaviorId = 4
JOIN dbo.vQueryRequest r ON r.[Request number] = e.TicketId
OUTER APPLY (SELECT TOP 1 x.ChangeDate, x.PersonId FROM dbo.vTicketStateChange x JOIN dbo.TicketState xs ON xs.id = x.NewStateId
    WHERE x.TicketId = e.TicketId AND xs.TicketStateBehaviorId = 3 AND x.ChangeDate <= e.ChangeDate ORDER BY x.ChangeDate DESC, x.id DESC) res
LEFT JOIN dbo.tPerson rp ON rp.iPersonId = res.PersonId
LEFT JOIN dbo.tHdTicketCust CC ON CC.liHdTicketId = r.[Request number]
LEFT JOIN dbo.tPersonCust REQCC ON REQCC.liPersonId = r.[Requester ID]
LEFT JOIN dbo.tPersonCust SOLVERCC ON SOLVERCC.liPersonId = r.[Solver ID]
LEFT JOIN dbo.tHdSectionCust SCC ON SCC.liHdSectionId = r.[Service ID]
LEFT JOIN dbo.tSlaCust SLACC ON SLACC.liSlaId = r.[SLA ID]
LEFT JOIN dbo.tAccountCust ACC ON ACC.liAccountId = r.[Requesters organization ID]
GO

-- A continual response: a log record of someone else to the requester, with the hours since the previous one
-- (or since the request was made).
CREATE VIEW Query.RequestContinualResponseEnu AS
/*ODATAFILTER*/
SELECT r.[Request number], r.[Request name], r.[Request tag and title], r.Service, r.[Service ID], r.Process, r.SLA, r.[SLA ID],
    r.Requester, r.[Requester ID], r.[Organization (requester)], r.[Requesters organization ID], r.[Related organization],
    r.Solver, r.[Solver ID], r.[Internal target], r.[Internal target (due date) (UTC)], r.[Due date (UTC)],
    e.InformedBy AS [Informed by], CAST(DATEDIFF(minute, ISNULL(e.PreviousDate, r.[Created (UTC)]), e.d) / 60.0 AS float) AS [Time (hours)],
    e.d AS [Date (UTC)], DATEPART(hour, e.d) AS [Hour (UTC)], DATEPART(week, e.d) AS [Week (UTC)], MONTH(e.d) AS [Month (UTC)],
    DATEPART(quarter, e.d) AS [Quarter (UTC)], YEAR(e.d) AS [Year (UTC)],
    DATEADD(week, DATEDIFF(week, 0, e.d), 0) AS [Week starting (UTC)], DATEADD(month, DATEDIFF(month, 0, e.d), 0) AS [Month starting (UTC)]
/*CC*/
/*REQCC*/
/*SOLVERCC*/
/*SCC*/
/*SLACC*/
/*ACC*/
FROM (SELECT a.liActHdTicketId AS TicketId, a.dAct AS d, p.sPerson AS InformedBy,
        LAG(a.dAct) OVER (PARTITION BY a.liActHdTicketId ORDER BY a.dAct, a.iActId) AS PreviousDate
    FROM dbo.tAct a
    JOIN dbo.tHdTicket t ON t.iHdTicketId = a.liActHdTicketId
    LEFT JOIN dbo.tPerson p ON p.iPersonId = a.liActFromPersonId
    WHERE a.dActRemoved IS NULL AND a.liActToPersonId = t.liHdTicketUserPersonId AND a.liActFromPersonId <> t.liHdTicketUserPersonId) e
JOIN dbo.vQueryRequest r ON r.[Request number] = e.TicketId
LEFT JOIN dbo.tHdTicketCust CC ON CC.liHdTicketId = r.[Request number]
LEFT JOIN dbo.tPersonCust REQCC ON REQCC.liPersonId = r.[Requester ID]
LEFT JOIN dbo.tPersonCust SOLVERCC ON SOLVERCC.liPersonId = r.[Solver ID]
LEFT JOIN dbo.tHdSectionCust SCC ON SCC.liHdSectionId = r.[Service ID]
LEFT JOIN dbo.tSlaCust SLACC ON SLACC.liSlaId = r.[SLA ID]
LEFT JOIN dbo.tAccountCust ACC ON ACC.liAccountId = r.[Requesters organization ID]
GO

-- A subsequent response: a later log record of the requester, with the first log record of someone else to the
-- requester after it.
CREATE VIEW Query.RequestSubsequentResponseEnu AS
/*ODATAFILTER*/
SELECT r.[Request number], r.[Request name], r.[Request tag and title], r.Service, r.[Service ID], r.Process, r.SLA, r.[SLA ID],
    r.Requester, r.[Requester ID], r.[Organization (requester)], r.[Requesters organization ID], r.[Related organization],
    r.Solver, r.[Solver ID], r.[Internal target], r.[Internal target (due date) (UTC)], r.[Due date (UTC)],
    rp.sPerson AS Responded, CAST(DATEDIFF(minute, q.dAct, ISNULL(resp.dAct, GETUTCDATE())) / 60.0 AS float) AS [Time until response (hours)],
    q.dAct AS [Date (UTC)], DATEPART(hour, q.dAct) AS [Hour (UTC)], DATEPART(week, q.dAct) AS [Week (UTC)], MONTH(q.dAct) AS [Month (UTC)],
    DATEPART(quarter, q.dAct) AS [Quarter (UTC)], YEAR(q.dAct) AS [Year (UTC)],
    DATEADD(week, DATEDIFF(week, 0, q.dAct), 0) AS [Week starting (UTC)], DATEADD(month, DATEDIFF(month, 0, q.dAct), 0) AS [Month starting (UTC)]
/*CC*/
/*REQCC*/
/*SOLVERCC*/
/*SCC*/
/*SLACC*/
/*ACC*/
FROM dbo.tAct q
JOIN dbo.vQueryRequest r ON r.[Request number] = q.liActHdTicketId
OUTER APPLY (SELECT TOP 1 x.dAct, x.liActFromPersonId FROM dbo.tAct x WHERE x.liActHdTicketId = q.liActHdTicketId AND x.dActRemoved IS NULL
    AND x.dAct > q.dAct AND x.liActToPersonId = r.[Requester ID] AND x.liActFromPersonId <> r.[Requester ID] ORDER BY x.dAct, x.iActId) resp
LEFT JOIN dbo.tPerson rp ON rp.iPersonId = resp.liActFromPersonId
LEFT JOIN dbo.tHdTicketCust CC ON CC.liHdTicketId = r.[Request number]
LEFT JOIN dbo.tPersonCust REQCC ON REQCC.liPersonId = r.[Requester ID]
LEFT JOIN dbo.tPersonCust SOLVERCC ON SOLVERCC.liPersonId = r.[Solver ID]
LEFT JOIN dbo.tHdSectionCust SCC ON SCC.liHdSectionId = r.[Service ID]
LEFT JOIN dbo.tSlaCust SLACC ON SLACC.liSlaId = r.[SLA ID]
LEFT JOIN dbo.tAccountCust ACC ON ACC.liAccountId = r.[Requesters organization ID]
WHERE q.dActRemoved IS NULL AND q.liActFromPersonId = r.[Requester ID]
    AND q.iActId > (SELECT MIN(f.iActId) FROM dbo.tAct f WHERE f.liActHdTicketId = q.liActHdTicketId)
GO

CREATE VIEW Query.RequestFirstReactionEnu AS
/*ODATAFILTER*/
SELECT r.[Request number], r.[Request name], r.[Request tag and title], r.Service, r.[Service ID], r.SLA, r.[SLA ID],
    r.Requester, r.[Requester ID], r.Solver, r.[Solver ID], fr.dAct AS [Date (UTC)]
/*CC*/
/*REQCC*/
/*SOLVERCC*/
/*SCC*/
/*SLACC*/
/*ACC*/
FROM dbo.tHdTicket t
JOIN dbo.tAct fr ON fr.iActId = t.FirstReactionActId
JOIN dbo.vQueryRequest r ON r.[Request number] = t.iHdTicketId
LEFT JOIN dbo.tHdTicketCust CC ON CC.liHdTicketId = r.[Request number]
LEFT JOIN dbo.tPersonCust REQCC ON REQCC.liPersonId = r.[Requester ID]
LEFT JOIN dbo.tPersonCust SOLVERCC ON SOLVERCC.liPersonId = r.[Solver ID]
LEFT JOIN dbo.tHdSectionCust SCC ON SCC.liHdSectionId = r.[Service ID]
LEFT JOIN dbo.tSlaCust SLACC ON SLACC.liSlaId = r.[SLA ID]
LEFT JOIN dbo.tAccountCust ACC ON ACC.liAccountId = r.[Requesters organization ID]
GO

CREATE VIEW Query.RequestResolutionEnu AS
/*ODATAFILTER*/
SELECT r.[Request number], r.[Request name], r.[Request tag and title], r.Service, r.[Service ID], r.SLA, r.[SLA ID],
    r.Requester, r.[Requester ID], r.Solver, r.[Solver ID], r.[Resolved (UTC)] AS [Date (UTC)]
/*CC*/
/*REQCC*/
/*SOLVERCC*/
/*SCC*/
/*SLACC*/
/*ACC*/
FROM dbo.vQueryRequest r
LEFT JOIN dbo.tHdTicketCust CC ON CC.liHdTicketId = r.[Request number]
LEFT JOIN dbo.tPersonCust REQCC ON REQCC.liPersonId = r.[Requester ID]
LEFT JOIN dbo.tPersonCust SOLVERCC ON SOLVERCC.liPersonId = r.[Solver ID]
LEFT JOIN dbo.tHdSectionCust SCC ON SCC.liHdSectionId = r.[Service ID]
LEFT JOIN dbo.tSlaCust SLACC ON SLACC.liSlaId = r.[SLA ID]
LEFT JOIN dbo.tAccountCust ACC ON ACC.liAccountId = r.[Requesters organization ID]
WHERE r.[Resolved (UTC)] IS NOT NULL
GO

CREATE VIEW Query.RequestLogEnu AS
/*ODATAFILTER*/
SELECT a.iActId AS id, r.[Request number], r.[Request name], r.[Request tag and title], r.Service, r.[Service ID], r.SLA, r.[SLA ID],
    r.Requester, r.[Requester ID], r.Solver, r.[Solver ID], a.dAct AS [Date (UTC)], a.sAct AS Subject
/*CC*/
/*REQCC*/
/*SOLVERCC*/
/*SCC*/
/*SLACC*/
/*ACC*/
FROM dbo.tAct a
JOIN dbo.vQueryRequest r ON r.[Request number] = a.liActHdTicketId
LEFT JOIN dbo.tHdTicketCust CC ON CC.liHdTicketId = r.[Request number]
LEFT JOIN dbo.tPersonCust REQCC ON REQCC.liPersonId = r.[Requester ID]
LEFT JOIN dbo.tPersonCust SOLVERCC ON SOLVERCC.liPersonId = r.[Solver ID]
LEFT JOIN dbo.tHdSectionCust SCC ON SCC.liHdSectionId = r.[Service ID]
LEFT JOIN dbo.tSlaCust SLACC ON SLACC.liSlaId = r.[SLA ID]
LEFT JOIN dbo.tAccountCust ACC ON ACC.liAccountId = r.[Requesters organization ID]
WHERE a.dActRemoved IS NULL
GO

-- A request's periods between its state changes.
CREATE VIEW Query.RequestChangeEnu AS
/*ODATAFILTER*/
SELECT e.TicketId AS [Request number], e.ChangeDate AS [Start (UTC)], ISNULL(e.EndDate, r.[Ticket closed (UTC)]) AS [End (UTC)],
    CAST(DATEDIFF(minute, e.ChangeDate, ISNULL(ISNULL(e.EndDate, r.[Ticket closed (UTC)]), GETUTCDATE())) / 60.0 AS float) AS [Duration (hours)],
    e.NewStateId AS [Status ID], r.[Service ID], r.[SLA ID], r.[Solver ID], r.[Solver group], r.[Ticket closed (UTC)]
FROM (SELECT sc.TicketId, sc.ChangeDate, sc.NewStateId, LEAD(sc.ChangeDate) OVER (PARTITION BY sc.TicketId ORDER BY sc.ChangeDate, sc.id) AS EndDate
    FROM dbo.vTicketStateChange sc) e
JOIN dbo.vQueryRequest r ON r.[Request number] = e.TicketId
GO

CREATE VIEW Query.HdSectionRightsLogEnu AS
/*ODATAFILTER*/
SELECT l.Id AS id, l.[TimeStamp], l.ModifiedByPerson, l.ModifiedByPersonId AS [ModifiedByPerson ID], l.HdSection, l.HdSectionId AS [HdSection ID],
    l.HdSectionOld, l.HdSectionIdOld AS [HdSectionOld ID], l.Role, l.RoleId AS [Role ID], l.RoleOld, l.RoleIdOld AS [RoleOld ID],
    l.Person, l.PersonId AS [Person ID], l.PersonOld, l.PersonIdOld AS [PersonOld ID], l.RequesterRole, l.RequesterRoleId AS [RequesterRole ID],
    l.RequesterRoleOld, l.RequesterRoleIdOld AS [RequesterRoleOld ID], l.Solver, l.SolverOld, l.Manager, l.ManagerOld, l.Reader, l.ReaderOld,
    l.ExceptionalSolver, l.ExceptionalSolverOld, l.TicketReporter AS IrregularOperator, l.TicketReporterOld AS IrregularOperatorOld
FROM dbo.HdSectionRightsLog l
GO

-- Sign-ins to the product as its tenant log records them.
CREATE VIEW Query.UserLogonLogEnu AS
/*ODATAFILTER*/
SELECT l.Id AS id, l.LoggedDate AS [TimeStamp], p.sPerson AS [User], p.sPersonLogin AS Username, l.Message AS Action,
    CASE WHEN EXISTS (SELECT 1 FROM dbo.tRolePerson rp JOIN dbo.tRole r ON r.iRoleId = rp.liRolePersonRoleId
        WHERE rp.liRolePersonPersonId = l.PersonId AND r.RoleBehaviorId = 3) THEN CAST(1 AS bit) ELSE CAST(0 AS bit) END AS IsAdmin
FROM dbo.TenantSigninLog l
LEFT JOIN dbo.tPerson p ON p.iPersonId = l.PersonId
GO

-- An object's log: the records the product writes on a change of its properties and on its detections.
CREATE VIEW Query.ObjectLogEnu AS
/*ODATAFILTER*/
SELECT l.intLogId AS id, l.lintNodeId AS [Object id], l.dteLog AS [Record date (UTC)], MONTH(l.dteLog) AS [Record date - Month],
    DATEADD(month, DATEDIFF(month, 0, l.dteLog), 0) AS [Record date - Month starting (UTC)],
    DATEADD(week, DATEDIFF(week, 0, l.dteLog), 0) AS [Record date - Week starting (UTC)], YEAR(l.dteLog) AS [Record date - Year],
    CASE WHEN l.KindId IS NULL THEN N'Detection' ELSE N'Property change' END AS [Record kind], k.txtName AS Title, l.txtLog AS Message,
    p.sPerson AS [User], l.liLogPersonId AS [User ID]
FROM dbo.tblLog l
LEFT JOIN dbo.tblKind k ON k.intKindId = l.KindId
LEFT JOIN dbo.tPerson p ON p.iPersonId = l.liLogPersonId
WHERE l.RemovedDate IS NULL
GO

-- Each computer's last imported hardware and software detections.
CREATE VIEW Query.ObjectLastDetectionEnu AS
/*ODATAFILTER*/
SELECT n.intNodeId AS [Object id], hw.dteImported AS [Last HW detection date (UTC)],
    DATEADD(month, DATEDIFF(month, 0, hw.dteImported), 0) AS [Last HW detection date - Month starting (UTC)],
    hw.DetectSourceMethod AS [Last HW detection method], sw.dteImported AS [Last SW detection date (UTC)],
    DATEADD(month, DATEDIFF(month, 0, sw.dteImported), 0) AS [Last SW detection date - Month starting (UTC)],
    sw.DetectSourceMethod AS [Last SW detection method]
FROM dbo.vComputer n
OUTER APPLY (SELECT TOP 1 d.dteImported, d.DetectSourceMethod FROM dbo.tblDetect d
    WHERE d.lintComputerNodeId = n.intNodeId AND d.dteImported IS NOT NULL AND d.lintDetectKindId IN (1, 3) ORDER BY d.dteImported DESC) hw
OUTER APPLY (SELECT TOP 1 d.dteImported, d.DetectSourceMethod FROM dbo.tblDetect d
    WHERE d.lintComputerNodeId = n.intNodeId AND d.dteImported IS NOT NULL AND d.lintDetectKindId IN (2, 3) ORDER BY d.dteImported DESC) sw
GO

-- The local disks (WMI Win32_LogicalDisk, drive type 3) of each computer's last hardware detection (the detection
-- keeps no capacity or free space: NULL).
CREATE VIEW Query.DiskDriveEnu AS
/*ODATAFILTER*/
SELECT o.intWbemObjectId AS id, cdl.lintComputerNodeId AS [Object id], o.DeviceID AS [Logical drive], CAST(NULL AS float) AS [Capacity (GB)]
FROM dbo.vComputerDetectLast cdl
JOIN dbo.tblWbemObject o ON o.lintDetectId = cdl.lintDetectId AND o.[__CLASS] = N'Win32_LogicalDisk' AND o.DriveType = 3
WHERE cdl.lintDetectKindId <> 2
GO

-- The files each computer's last software detection found run.
CREATE VIEW Query.ExecutedSoftwareEnu AS
/*ODATAFILTER*/
SELECT cdl.lintComputerNodeId AS [Computer Id], n.txtName AS Computer, f.txtName AS Filename, df.txtFolderPath AS Path,
    df.LastRun AS [Last run], df.RunCount AS [Run count], f.intSize AS [Size (B)], si.txtProductName AS Product,
    si.txtProductVersion AS [Product version], si.txtCompanyName AS Company, si.txtFileDescription AS [File description],
    si.txtFileVersion AS [File version], CAST(NULL AS nvarchar(400)) AS [User]
FROM dbo.vComputerDetectLast cdl
JOIN dbo.tblNode n ON n.intNodeId = cdl.lintComputerNodeId
JOIN dbo.tblDetFile df ON df.lintDetectId = cdl.lintDetectId
JOIN dbo.tblFile f ON f.intFileId = df.lintFileId
LEFT JOIN dbo.tblFileStringInfo si ON si.lintFileId = f.intFileId
WHERE cdl.lintDetectKindId = 2 AND df.LastRun IS NOT NULL
GO

CREATE VIEW Query.DocumentEnu AS
/*ODATAFILTER*/
SELECT d.id, d.IdNumber AS [Identification number], d.txtIdNumber2 AS [Identification number 2], k.txtText AS [Document type],
    d.IssuedDate AS [Issue date], DATEADD(month, DATEDIFF(month, 0, d.IssuedDate), 0) AS [Issue date - Month starting], d.txtMemo AS Note,
    pc.sPerson AS [Created by], d.liCreatedPersonId AS [Created by ID], t.txtName AS [Person accepting], d.lintDestNodeId AS [Person accepting object id],
    s.txtName AS [Person handing over], d.lintSrcNodeId AS [Person handing over object id], rc.txtName AS Vendor,
    d.dteRemoved AS [Voided (UTC)], pr.sPerson AS [Voided by], d.liRemovedPersonId AS [Voided by ID]
FROM dbo.tblDocument d
LEFT JOIN dbo.tblDict k ON k.lintDocumentKindId = d.lintDocumentKindId
LEFT JOIN dbo.tblNode s ON s.intNodeId = d.lintSrcNodeId
LEFT JOIN dbo.tblNode t ON t.intNodeId = d.lintDestNodeId
LEFT JOIN dbo.tblCompany rc ON rc.intCompanyId = d.lintResellerCompanyId
LEFT JOIN dbo.tPerson pc ON pc.iPersonId = d.liCreatedPersonId
LEFT JOIN dbo.tPerson pr ON pr.iPersonId = d.liRemovedPersonId
GO

-- The software installed on each computer now, with the licence assigned to it there.
CREATE VIEW Query.SoftwareEnu AS
/*ODATAFILTER*/
SELECT h.intInstHistId AS id, h.lintComputerNodeId AS ComputerNodeId, n.lintParentId AS ParentNodeId, p.txtName AS Product,
    c.txtName AS Publisher, p.lintProductCategoryId AS Category, p.lintProductTypeId AS [Type], p.txtDescription AS Description,
    h.txtDetCDKey AS CDKey, h.txtMemo AS Comment, h.dteInstallDetected AS FirstInstallationDetected, h.Installed,
    h.txtDetProductName AS LastDetectedProductName, h.txtDetProductVersion AS LastDetectedProductVersion, d.dteImported AS LastDetectionDateTime,
    lh.txtLicName AS LicenceName, l.ActivationKey AS LicenseActivationKey, l.txtInventoryNum AS LicenseInventoryNumber
FROM dbo.vSwInst h
JOIN dbo.tblNode n ON n.intNodeId = h.lintComputerNodeId
JOIN dbo.tblProduct p ON p.intProductId = h.lintProductId
LEFT JOIN dbo.tblCompany c ON c.intCompanyId = p.lintProducerCompanyId
LEFT JOIN dbo.vComputerDetectLast cdl ON cdl.lintComputerNodeId = h.lintComputerNodeId AND cdl.lintDetectKindId = 2
LEFT JOIN dbo.tblDetect d ON d.intDetectId = cdl.lintDetectId
OUTER APPLY (SELECT TOP 1 i.intLicHistId, i.ActivationKey, i.txtInventoryNum FROM dbo.vSwLic_ProductComputer i
    WHERE i.NodeId = h.lintComputerNodeId AND i.lintProductId = h.lintProductId ORDER BY i.intLicHistItemId) l
LEFT JOIN dbo.tblLicHist lh ON lh.intLicHistId = l.intLicHistId
GO

-- The software installations found on computers, the uninstalled ones too, with the licences assigned there.
CREATE VIEW Query.SwInstallationEnu AS
/*ODATAFILTER*/
SELECT h.intInstHistId AS id, h.lintComputerNodeId AS [Object id], p.txtName AS Product, pt.txtProductType AS [Product type],
    h.txtDetProductName AS [Detected product name], h.txtDetProductVersion AS [Detected product version],
    CASE WHEN h.Uninstalled IS NULL THEN N'Installed' ELSE N'Uninstalled' END AS [Installation status],
    h.Installed, DATEADD(month, DATEDIFF(month, 0, h.Installed), 0) AS [Installed - Month from],
    h.dteInstallDetected AS [Product found (UTC)], DATEADD(month, DATEDIFF(month, 0, h.dteInstallDetected), 0) AS [Product found date - Month starting (UTC)],
    h.Uninstalled, DATEADD(month, DATEDIFF(month, 0, h.Uninstalled), 0) AS [Uninstalled - Month from],
    h.dteUninstallDetected AS [Software uninstallation detected (UTC)],
    DATEADD(month, DATEDIFF(month, 0, h.dteUninstallDetected), 0) AS [Uninstallation detected - Month from (UTC)],
    lh.txtLicName AS License, lt.Name AS [License type], l.Assigned AS [Number of assigned licenses],
    cc.Centre AS [Cost center], nc.OperatingSystem AS [Operating system], nc.[User] AS [User]
FROM dbo.tblInstHist h
JOIN dbo.tblProduct p ON p.intProductId = h.lintProductId
LEFT JOIN dbo.vProductType pt ON pt.intProductTypeId = p.lintProductTypeId
LEFT JOIN dbo.NodeCust nc ON nc.NodeId = h.lintComputerNodeId
LEFT JOIN dbo.vNodeCostCentre cc ON cc.NodeId = h.lintComputerNodeId
OUTER APPLY (SELECT COUNT(*) AS Assigned, MIN(i.intLicHistId) AS intLicHistId FROM dbo.vSwLic_ProductComputer i
    WHERE i.NodeId = h.lintComputerNodeId AND i.lintProductId = h.lintProductId) l
LEFT JOIN dbo.tblLicHist lh ON lh.intLicHistId = l.intLicHistId
LEFT JOIN dbo.LicType lt ON lt.id = lh.LicTypeId
GO

-- The software licences, a row for each of their items (assignments) or for a licence with none.
CREATE VIEW Query.SwLicenseEnu AS
/*ODATAFILTER*/
SELECT h.intLicHistId AS id, h.txtLicName AS [License name], p.txtName AS Product, pt.txtProductType AS [Product type],
    lt.Name AS [License type], lk.Name AS [License model], ISNULL(i.LicensesCount, h.LicenseCount) AS [Count],
    h.dteDate AS [Valid from], h.dteDateExpire AS [Valid to], h.dteUpgradeTo AS [Upgrade/Support to],
    h.CreatedDate AS [Creation date (UTC)], DATEADD(month, DATEDIFF(month, 0, h.CreatedDate), 0) AS [Creation date - Month starting (UTC)],
    cp.sPerson AS [Created by], h.CreatedPersonId AS [Created by ID],
    ISNULL(i.ActivationKey, h.txtActivationKey) AS [License activation key], ISNULL(i.txtInventoryNum, h.txtInventoryNum) AS [License inventory number],
    CASE WHEN i.NodeId IS NULL THEN N'Not assigned' ELSE N'Assigned' END AS [Assignment status], i.NodeId AS [Object id],
    cn.txtName AS Computer, cnc.[User] AS [User], i.txtDepartment AS [Cost center]
/*CC*/
FROM dbo.tblLicHist h
LEFT JOIN dbo.tblLicHistItem i ON i.lintLicHistId = h.intLicHistId
LEFT JOIN dbo.tblProduct p ON p.intProductId = h.lintProductId
LEFT JOIN dbo.vProductType pt ON pt.intProductTypeId = p.lintProductTypeId
LEFT JOIN dbo.LicType lt ON lt.id = h.LicTypeId
LEFT JOIN dbo.LicKind lk ON lk.id = h.LicKindId
LEFT JOIN dbo.tPerson cp ON cp.iPersonId = h.CreatedPersonId
LEFT JOIN dbo.tblNode cn ON cn.intNodeId = i.NodeId
LEFT JOIN dbo.NodeCust cnc ON cnc.NodeId = i.NodeId
LEFT JOIN dbo.LicHistCust CC ON CC.LicHistId = h.intLicHistId
WHERE h.InvalidatedDate IS NULL
GO

-- The views "Update report views" rewrites in Czech and German: the English view's text under each one's name;
-- and Request2 (which the API's Request set reads first) the Request view's, in all three.
DECLARE @views TABLE (Source sysname, Target sysname);
INSERT @views (Source, Target)
SELECT v.name + N'Enu', v.name + l.lang
FROM (VALUES (N'Request'), (N'RequestOperation'), (N'RequestFirstReaction'), (N'RequestSubsequentResponse'), (N'RequestContinualResponse'),
    (N'RequestResolution'), (N'RequestReopen'), (N'RequestLog'), (N'RequestState'), (N'Person'), (N'Section'), (N'Sla'), (N'Organization'),
    (N'SwLicense'), (N'Object')) v(name)
CROSS JOIN (VALUES (N'Csy'), (N'Deu')) l(lang)
UNION ALL
SELECT N'RequestEnu', N'Request2' + l.lang FROM (VALUES (N'Csy'), (N'Enu'), (N'Deu')) l(lang);
DECLARE @source sysname, @target sysname, @sql nvarchar(max);
WHILE EXISTS (SELECT 1 FROM @views)
BEGIN
    SELECT TOP 1 @source = Source, @target = Target FROM @views ORDER BY Target;
    SET @sql = REPLACE(OBJECT_DEFINITION(OBJECT_ID(N'Query.' + @source)), N'Query.' + @source + N' ', N'Query.' + @target + N' ');
    EXEC sp_executesql @sql;
    DELETE @views WHERE Target = @target;
END;
GO
