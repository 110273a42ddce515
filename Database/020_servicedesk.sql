-- Service desk: sections (services), tickets, acts, states, types, SLA, approvals, forms, alerts.
-- Written from the columns the code's SQL and table classes use. Apply in file order.

CREATE TABLE [dbo].[ActMark] (
    [id] tinyint NOT NULL,
    [Name] nvarchar(400) NULL,
    CONSTRAINT [PK_ActMark] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[EmailSignatureHdSection] (
    [HdSectionId] int NULL,
    [EmailSignatureId] int NULL
);
GO

CREATE TABLE [dbo].[FeedbackForm] (
    [Guid] nvarchar(400) NULL,
    [FromDate] datetime NULL,
    [ToDate] datetime NULL,
    [UrlPattern] nvarchar(400) NULL,
    [RoleBehaviorIds] nvarchar(400) NULL,
    [ShowOnlyToRequester] bit NOT NULL DEFAULT 0,
    [ShowToAllSolvers] bit NOT NULL DEFAULT 0,
    [RequiredModules] nvarchar(400) NULL,
    [Title] nvarchar(400) NULL,
    [Description] nvarchar(max) NULL,
    [SubmitButtonText] nvarchar(max) NULL,
    [CancelButtonText] nvarchar(max) NULL,
    [FieldsJson] nvarchar(max) NULL,
    [FromMimerexVersion] nvarchar(400) NULL
);
GO

CREATE TABLE [dbo].[FeedbackResponse] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [FormGuid] uniqueidentifier NULL,
    [PersonId] int NULL,
    [SubmittedDate] datetime NULL,
    [AnswersJson] nvarchar(max) NULL,
    CONSTRAINT [PK_FeedbackResponse] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[HdSectionEwsTokens] (
    [HdSectionId] int NOT NULL,
    [AccessToken] nvarchar(max) NULL,
    [AccessTokenExpiration] datetime NULL,
    [LastErrorMessage] nvarchar(max) NULL,
    [RefreshToken] nvarchar(max) NULL,
    CONSTRAINT [PK_HdSectionEwsTokens] PRIMARY KEY ([HdSectionId])
);
GO

CREATE TABLE [dbo].[HdSectionLoc] (
    [HdSection] nvarchar(400) NULL,
    [HdSectionId] int NULL,
    [LocaleId] int NULL,
    [HdSectionShort] nvarchar(400) NULL,
    [HdSectionDesc] nvarchar(max) NULL,
    [DescriptionHtml] nvarchar(max) NULL,
    [HdSectionKeywords] nvarchar(max) NULL,
    [DescriptionFieldName] nvarchar(400) NULL,
    [ObjectsFieldName] nvarchar(400) NULL
);
GO

CREATE TABLE [dbo].[HdSectionManager] (
    [id] int IDENTITY(1,1) NOT NULL,
    [HdSectionId] int NULL,
    [PersonId] int NULL,
    [RequesterRoleId] int NULL,
    CONSTRAINT [PK_HdSectionManager] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[HdSectionMessageTag] (
    [Prefix] nvarchar(400) NULL,
    [Suffix] nvarchar(400) NULL
);
GO

CREATE TABLE [dbo].[HdSectionNodeClass] (
    [NodeClassId] int NULL,
    [HdSectionId] int NULL
);
GO

CREATE TABLE [dbo].[HdSectionNodeClassMyAssets] (
    [HdSectionId] int NULL,
    [NodeClassId] int NULL
);
GO

CREATE TABLE [dbo].[HdSectionOperator] (
    [id] int IDENTITY(1,1) NOT NULL,
    [PersonId] int NULL,
    [HdSectionId] int NULL,
    [RequesterRoleId] int NULL,
    CONSTRAINT [PK_HdSectionOperator] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[HdSectionReader] (
    [id] int IDENTITY(1,1) NOT NULL,
    [HdSectionId] int NULL,
    [PersonId] int NULL,
    [RequesterRoleId] int NULL,
    CONSTRAINT [PK_HdSectionReader] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[HdSectionSolver] (
    [id] int IDENTITY(1,1) NOT NULL,
    [PersonId] int NULL,
    [HdSectionId] int NULL,
    [RequesterRoleId] int NULL,
    CONSTRAINT [PK_HdSectionSolver] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[NewTicketFormColumn] (
    [id] int IDENTITY(1,1) NOT NULL,
    [ColumnId] int NULL,
    [SectionId] int NULL,
    [Order] int NULL,
    [Required] bit NOT NULL DEFAULT 0,
    [Column] int NULL,
    [iColumnId] int NULL,
    CONSTRAINT [PK_NewTicketFormColumn] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[NewTicketFormSection] (
    [id] int IDENTITY(1,1) NOT NULL,
    [SectionId] int NULL,
    [Name] nvarchar(400) NULL,
    [Order] int NULL,
    [Expand] bit NOT NULL DEFAULT 0,
    [StaticColumns] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_NewTicketFormSection] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[NewTicketFormTextBlock] (
    [id] int IDENTITY(1,1) NOT NULL,
    [SectionId] int NULL,
    [Order] int NULL,
    [ColSpan] int NULL,
    [Column] int NULL,
    [TextHtml] nvarchar(max) NULL,
    CONSTRAINT [PK_NewTicketFormTextBlock] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[OperatorServiceUsage] (
    [HdSectionId] int NULL,
    [PersonId] int NULL,
    [LastUsed] datetime NULL
);
GO

CREATE TABLE [dbo].[RelatedTicketRule] (
    [id] int IDENTITY(1,1) NOT NULL,
    [TicketTemplateId] int NULL,
    [TicketStateId] int NULL,
    [InDirection] bit NOT NULL DEFAULT 0,
    [SqlCondition] nvarchar(400) NULL,
    [TicketRelationTypeId] int NULL,
    [RelatedTicketRuleRequesterModeId] tinyint NULL,
    [RequesterColumnId] int NULL,
    [RequesterPersonId] int NULL,
    [SourceTicketTemplateId] int NULL,
    [TicketDescriptionTemplate] nvarchar(max) NULL,
    [TicketNameTemplate] nvarchar(max) NULL,
    CONSTRAINT [PK_RelatedTicketRule] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[RelatedTicketRuleColumn] (
    [ColumnId] int NULL,
    [RelatedTicketRuleId] int NULL
);
GO

CREATE TABLE [dbo].[SectionSequence] (
    [NextSectionId] int NULL
);
GO

CREATE TABLE [dbo].[SlaAlertRuleReceiver] (
    [id] int IDENTITY(1,1) NOT NULL,
    [PersonId] int NULL,
    [RoleId] int NULL,
    [SlaAlertRuleId] int NULL,
    CONSTRAINT [PK_SlaAlertRuleReceiver] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[SlaLoc] (
    [Sla] nvarchar(400) NULL,
    [SlaId] int NULL,
    [LocaleId] int NULL,
    [SlaDesc] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[TicketAlert] (
    [id] int IDENTITY(1,1) NOT NULL,
    [Raised] datetime NOT NULL DEFAULT GETUTCDATE(),
    [SeverityId] int NULL,
    [TicketAlertTypeId] int NULL,
    [TicketId] int NULL,
    [Param1] nvarchar(400) NULL,
    CONSTRAINT [PK_TicketAlert] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TicketAlertSeverity] (
    [id] int IDENTITY(1,1) NOT NULL,
    [TicketAlertSeverity] nvarchar(400) NULL,
    CONSTRAINT [PK_TicketAlertSeverity] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TicketAlertSeverityLoc] (
    [LocaleId] int NOT NULL,
    [TicketAlertSeverityId] int NOT NULL,
    [TicketAlertSeverity] nvarchar(400) NULL,
    CONSTRAINT [PK_TicketAlertSeverityLoc] PRIMARY KEY ([LocaleId], [TicketAlertSeverityId])
);
GO

CREATE TABLE [dbo].[TicketAlertType] (
    [id] int NOT NULL,
    [MsgTemplateNoParams] nvarchar(400) NULL,
    [MsgTemplateParam1] nvarchar(400) NULL,
    [Name] nvarchar(400) NULL,
    CONSTRAINT [PK_TicketAlertType] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TicketAlertTypeLoc] (
    [LocaleId] int NOT NULL,
    [TicketAlertTypeId] int NOT NULL,
    [MsgTemplateNoParams] nvarchar(400) NULL,
    [MsgTemplateParam1] nvarchar(400) NULL,
    CONSTRAINT [PK_TicketAlertTypeLoc] PRIMARY KEY ([LocaleId], [TicketAlertTypeId])
);
GO

CREATE TABLE [dbo].[TicketChange] (
    [id] int IDENTITY(1,1) NOT NULL,
    [PersonId] int NULL,
    [ChangeDate] datetime NULL,
    [TicketId] int NULL,
    [ColumnId] int NULL,
    [ValueOldInt] nvarchar(400) NULL,
    [ValueNewInt] nvarchar(400) NULL,
    [ValueNewBit] bit NOT NULL DEFAULT 0,
    [ValueNewDate] datetime NULL,
    [ValueNewDatetime] datetime NULL,
    [ValueNewFloat] float NULL,
    [ValueNewNvarchar] nvarchar(400) NULL,
    [ValueOldBit] bit NOT NULL DEFAULT 0,
    [ValueOldDate] datetime NULL,
    [ValueOldDatetime] datetime NULL,
    [ValueOldFloat] float NULL,
    [ValueOldNvarchar] nvarchar(400) NULL,
    CONSTRAINT [PK_TicketChange] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TicketEmbedding] (
    [EmbeddingModelId] int NOT NULL,
    [Id] int NOT NULL,
    [CommunicationTime] datetime NULL,
    [CommunicationVector] vector(1536) NULL,
    [DescriptionTime] datetime NULL,
    [DescriptionVector] vector(1536) NULL,
    [FieldsTime] datetime NULL,
    [FieldsVector] vector(1536) NULL,
    [ObjectsTime] datetime NULL,
    [ObjectsVector] vector(1536) NULL,
    [PresentFlag] int NULL DEFAULT 0,
    CONSTRAINT [PK_TicketEmbedding] PRIMARY KEY ([EmbeddingModelId], [Id])
);
GO

CREATE TABLE [dbo].[TicketNode] (
    [id] int IDENTITY(1,1) NOT NULL,
    [TicketId] int NULL,
    [NodeId] int NULL,
    [Removed] datetime NULL,
    [CreatedByPersonId] int NULL,
    [Created] datetime NULL,
    [RemovedByPersonId] int NULL,
    CONSTRAINT [PK_TicketNode] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TicketRelation] (
    [id] int IDENTITY(1,1) NOT NULL,
    [BeginHdTicketId] int NULL,
    [EndHdTicketId] int NULL,
    [TicketRelationTypeId] int NULL,
    [CreatedByPersonId] int NULL,
    [Removed] datetime NULL,
    [RemovedByPersonId] int NULL,
    [Created] datetime NULL,
    CONSTRAINT [PK_TicketRelation] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TicketRelationType] (
    [id] int IDENTITY(1,1) NOT NULL,
    [BeginName] nvarchar(400) NULL,
    [CustomField1] int NULL,
    [Cyclic] bit NOT NULL DEFAULT 0,
    [Directional] bit NOT NULL DEFAULT 0,
    [EndName] nvarchar(400) NULL,
    [MenuOrder] int NULL DEFAULT 0,
    [OneToMany] bit NOT NULL DEFAULT 0,
    [TicketRelationTypeBehaviorId] int NULL,
    [LocalizedBeginName] nvarchar(400) NULL,
    [LocalizedEndName] nvarchar(400) NULL,
    CONSTRAINT [PK_TicketRelationType] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TicketRelationTypeBehavior] (
    [id] int NOT NULL,
    [TicketRelationTypeBehavior] nvarchar(400) NULL,
    CONSTRAINT [PK_TicketRelationTypeBehavior] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TicketRequestParticipant] (
    [PersonId] int NOT NULL,
    [TicketId] int NOT NULL,
    CONSTRAINT [PK_TicketRequestParticipant] PRIMARY KEY ([PersonId], [TicketId])
);
GO

CREATE TABLE [dbo].[TicketSequence] (
    [NextTicketId] int NULL
);
GO

CREATE TABLE [dbo].[TicketState] (
    [id] int IDENTITY(1,1) NOT NULL,
    [ApprovalAutoStart] bit NOT NULL DEFAULT 0,
    [ApprovalExpirationHours] float NULL,
    [ApprovalPersonId] int NULL,
    [ApprovalSchemaId] int NULL,
    [CloseAfterSolution] bit NOT NULL DEFAULT 0,
    [CustomField1] int NULL,
    [CustomMessageForApproverTemplate] nvarchar(max) NULL,
    [CustomNotificationForRequesterTemplate] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [DisplayCommandAssignToSolver] bit NOT NULL DEFAULT 0,
    [DisplayCommandMoveObjects] bit NOT NULL DEFAULT 0,
    [DisplayCommandMoveToService] bit NOT NULL DEFAULT 0,
    [DisplayCommandNewObject] bit NOT NULL DEFAULT 0,
    [IsApprovalState] bit NOT NULL DEFAULT 0,
    [OnApprovalStateId] int NULL,
    [OnCanceledStateId] int NULL,
    [OnExpiredStateId] int NULL,
    [OnRejectedStateId] int NULL,
    [Order] int NULL DEFAULT 0,
    [PauseSla] bit NOT NULL DEFAULT 0,
    [Removed] datetime NULL,
    [SendNotificationForRequester] bit NOT NULL DEFAULT 0,
    [SolverGroupRoleId] int NULL,
    [SolverInstructions] nvarchar(max) NULL,
    [TicketStateBehaviorId] int NULL,
    [TicketTypeId] int NULL,
    [TransitToAllStates] bit NOT NULL DEFAULT 0,
    [LocalizedState] nvarchar(400) NULL,
    [LocalizedDescription] nvarchar(max) NULL,
    [LocalizedInstructions] nvarchar(max) NULL,
    [ApprovalCommentForApproverEnabled] bit NOT NULL DEFAULT 0,
    [TicketState] nvarchar(400) NULL,
    [EndTicketStateId] int NULL,
    [BeginTicketStateId] int NULL,
    [RelationType] int NULL,
    [TypeId] int NULL,
    CONSTRAINT [PK_TicketState] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TicketStateBehavior] (
    [id] int NOT NULL,
    [TicketStateBehavior] nvarchar(400) NULL,
    CONSTRAINT [PK_TicketStateBehavior] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TicketStateCust] (
    [TicketStateId] int NOT NULL,
    CONSTRAINT [PK_TicketStateCust] PRIMARY KEY ([TicketStateId])
);
GO

CREATE TABLE [dbo].[TicketStateLoc] (
    [TicketState] nvarchar(400) NULL,
    [TicketStateId] int NULL,
    [LocaleId] int NULL,
    [Description] nvarchar(max) NULL,
    [SolverInstructions] nvarchar(max) NULL,
    [CustomMessageForApproverTemplate] nvarchar(max) NULL,
    [CustomNotificationForRequesterTemplate] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[TicketStateRelation] (
    [id] int IDENTITY(1,1) NOT NULL,
    [BeginTicketStateId] int NULL,
    [EndTicketStateId] int NULL,
    CONSTRAINT [PK_TicketStateRelation] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TicketStateRequiredColumn] (
    [id] int IDENTITY(1,1) NOT NULL,
    [ColumnId] int NULL,
    [TicketStateId] int NULL,
    CONSTRAINT [PK_TicketStateRequiredColumn] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TicketStatusTransitionFormColumn] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [Column] int NULL,
    [ColumnId] int NULL,
    [Order] int NULL DEFAULT 0,
    [Required] bit NOT NULL DEFAULT 0,
    [StatusId] int NULL,
    CONSTRAINT [PK_TicketStatusTransitionFormColumn] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[TicketStatusTransitionFormSection] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [Expand] bit NOT NULL DEFAULT 0,
    [Name] nvarchar(400) NULL,
    [Order] int NULL DEFAULT 0,
    [StatusId] int NULL,
    CONSTRAINT [PK_TicketStatusTransitionFormSection] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[TicketStatusTransitionFormTextBlock] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [ColSpan] int NULL,
    [Column] int NULL,
    [Order] int NULL DEFAULT 0,
    [StatusId] int NULL,
    [TextHtml] nvarchar(max) NULL,
    CONSTRAINT [PK_TicketStatusTransitionFormTextBlock] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[TicketTag] (
    [id] int IDENTITY(1,1) NOT NULL,
    [PersonId] int NULL,
    [TicketId] int NULL,
    [TicketTagTypeId] int NULL,
    CONSTRAINT [PK_TicketTag] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TicketTagType] (
    [id] int NOT NULL,
    [Color] nvarchar(400) NULL,
    [Name] nvarchar(400) NULL,
    CONSTRAINT [PK_TicketTagType] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TicketTagTypeLoc] (
    [LocaleId] int NOT NULL,
    [TicketTagTypeId] int NOT NULL,
    [Name] nvarchar(400) NULL,
    CONSTRAINT [PK_TicketTagTypeLoc] PRIMARY KEY ([LocaleId], [TicketTagTypeId])
);
GO

CREATE TABLE [dbo].[TicketTask] (
    [id] int IDENTITY(1,1) NOT NULL,
    [CompletedByPersonId] int NULL,
    [CompletedDate] datetime NULL,
    [CreatedByPersonId] int NULL,
    [CreatedDate] datetime NOT NULL DEFAULT GETUTCDATE(),
    [DisplayOrder] int NULL,
    [DueDate] datetime NULL,
    [IsCurrent] bit NOT NULL DEFAULT 0,
    [RemovedByPersonId] int NULL,
    [RemovedDate] datetime NULL,
    [SolverPersonId] int NULL,
    [TicketId] int NULL,
    [Title] nvarchar(400) NULL,
    CONSTRAINT [PK_TicketTask] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TicketTemplate] (
    [id] int IDENTITY(1,1) NOT NULL,
    [HdSectionId] int NULL,
    [RemovedDate] datetime NULL,
    [LastTicketId] int NULL,
    [SolverGroupId] int NULL,
    [SolverId] int NULL,
    [NextDate] datetime NULL,
    [LastTicketCreationDate] datetime NULL,
    [TicketCreatedCount] int NULL,
    [Name] nvarchar(400) NULL,
    [Daily] bit NULL,
    [DailyAfterClosing] int NULL,
    [DailyEveryWeekday] bit NULL,
    [DailyEveryXDays] int NULL,
    [Description] nvarchar(max) NULL,
    [EndAfter] int NULL,
    [EndDate] datetime NULL,
    [Monthly] bit NULL,
    [MonthlyAfterClosing] int NULL,
    [MonthlyDayInMonth] int NULL,
    [MonthlyDayInMonthEveryXMonths] int NULL,
    [MonthlyDayInWeek] int NULL,
    [MonthlyDayInWeekEveryXMonths] int NULL,
    [MonthlyEveryXDayInWeek] int NULL,
    [Planning] bit NULL,
    [StartDate] datetime NULL,
    [Weekly] bit NULL,
    [WeeklyAfterClosing] int NULL,
    [WeeklyEveryXDays] int NULL,
    [WeeklyFriday] bit NULL,
    [WeeklyMonday] bit NULL,
    [WeeklySaturday] bit NULL,
    [WeeklySunday] bit NULL,
    [WeeklyThursday] bit NULL,
    [WeeklyTuesday] bit NULL,
    [WeeklyWednesday] bit NULL,
    [Yearly] bit NULL,
    [YearlyAfterClosing] int NULL,
    [YearlyDayInMonth] int NULL,
    [YearlyDayInMonthOnMonth] int NULL,
    [YearlyDayInWeek] int NULL,
    [YearlyDayInWeekOnMonth] int NULL,
    [YearlyEveryXDayInWeek] int NULL,
    [UserId] int NULL,
    [RemovedByPersonId] int NULL,
    [CreatedByPersonId] int NULL,
    CONSTRAINT [PK_TicketTemplate] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TicketTemplateColumnValue] (
    [id] int IDENTITY(1,1) NOT NULL,
    [ColumnId] int NULL,
    [DefaultValue] nvarchar(max) NULL,
    [DefaultValueHtml] nvarchar(max) NULL,
    [TicketTemplateId] int NULL,
    CONSTRAINT [PK_TicketTemplateColumnValue] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TicketTemplateNode] (
    [id] int IDENTITY(1,1) NOT NULL,
    [NodeId] int NULL,
    [TicketTemplateId] int NULL,
    CONSTRAINT [PK_TicketTemplateNode] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TicketType] (
    [id] int IDENTITY(1,1) NOT NULL,
    [BackResolveDeadlineHours] float NULL,
    [CustomField1] int NULL,
    [Description] nvarchar(max) NULL,
    [TicketType] nvarchar(400) NULL,
    [TicketTypeBehaviorId] int NULL,
    [TicketTypeNodeHealthImpactId] int NULL,
    CONSTRAINT [PK_TicketType] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TicketTypeBehavior] (
    [id] int NOT NULL,
    [TicketTypeBehavior] nvarchar(400) NULL,
    CONSTRAINT [PK_TicketTypeBehavior] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TicketTypeColumn] (
    [id] int IDENTITY(1,1) NOT NULL,
    [ColumnId] int NULL,
    [TicketTypeId] int NULL,
    CONSTRAINT [PK_TicketTypeColumn] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TicketTypeLoc] (
    [LocaleId] int NOT NULL,
    [TicketTypeId] int NOT NULL,
    [TicketType] nvarchar(400) NULL,
    [TicketTypeDesc] nvarchar(400) NULL,
    CONSTRAINT [PK_TicketTypeLoc] PRIMARY KEY ([LocaleId], [TicketTypeId])
);
GO

CREATE TABLE [dbo].[TicketTypeNodeHealthImpact] (
    [id] int NOT NULL,
    [Name] nvarchar(400) NULL,
    CONSTRAINT [PK_TicketTypeNodeHealthImpact] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[tAct] (
    [iActId] int IDENTITY(1,1) NOT NULL,
    [dAct] datetime NULL,
    [liActHdTicketId] int NULL,
    [liActKindId] int NULL,
    [sAct] nvarchar(max) NULL,
    [mActNotice] nvarchar(max) NULL,
    [ActHtml] nvarchar(max) NULL,
    [sActTo] nvarchar(max) NULL,
    [sActToEmail] nvarchar(max) NULL,
    [bNoCharge] bit NOT NULL DEFAULT 0,
    [liActFromPersonId] int NULL,
    [sActMessageId] nvarchar(400) NULL,
    [liActToPersonId] int NULL,
    [UserRead] bit NOT NULL DEFAULT 0,
    [ActSpamLevel] nvarchar(400) NULL,
    [ActSpamStatus] nvarchar(400) NULL,
    [sActAutoSubmitted] nvarchar(400) NULL,
    [sActFrom] nvarchar(max) NULL,
    [dRecordCreated] datetime NULL,
    [sActCc] nvarchar(max) NULL,
    [sActFromEmail] nvarchar(max) NULL,
    [dActRemoved] datetime NULL,
    [bWaitingForUser] bit NOT NULL DEFAULT 0,
    [ActOperationId] int NULL,
    [ActMarkId] int NULL,
    [CreatedByPersonId] int NULL,
    [nActWorkHours] float NULL,
    [nActTravelHours] float NULL,
    [nActTravelKm] nvarchar(400) NULL,
    [sRecordCreatedByMachine] nvarchar(400) NULL,
    [liActHdTicketApprovalItemId] int NULL,
    [RelationId] int NULL,
    [mActFromContact] nvarchar(max) NULL,
    [sActFromCompany] nvarchar(400) NULL,
    [sActFromDepartment] nvarchar(400) NULL,
    [sActFromMobile] nvarchar(400) NULL,
    [sActFromOffice] nvarchar(400) NULL,
    [sActFromPhone] nvarchar(400) NULL,
    [sActFromWorkPosition] nvarchar(400) NULL,
    [WaitForUser] bit NOT NULL DEFAULT 0,
    [ActLocaleId] int NULL,
    CONSTRAINT [PK_tAct] PRIMARY KEY ([iActId])
);
GO

CREATE TABLE [dbo].[tActHd] (
    [bActHdUserRead] bit NOT NULL DEFAULT 0,
    [liActHdActId] int NULL
);
GO

CREATE TABLE [dbo].[tActKind] (
    [iActKindId] int NOT NULL,
    [sActKind] nvarchar(400) NULL,
    CONSTRAINT [PK_tActKind] PRIMARY KEY ([iActKindId])
);
GO

CREATE TABLE [dbo].[tApprovalSchema] (
    [iApprovalSchemaId] int IDENTITY(1,1) NOT NULL,
    [dApprovalSchemaRemoved] datetime NULL,
    [AutoApproveStepsSameApprover] nvarchar(400) NULL,
    [sApprovalSchema] nvarchar(400) NULL,
    [dApprovalSchemaCreated] datetime NULL,
    [mApprovalSchemaDescription] nvarchar(max) NULL,
    CONSTRAINT [PK_tApprovalSchema] PRIMARY KEY ([iApprovalSchemaId])
);
GO

CREATE TABLE [dbo].[tApprovalSchemaItem] (
    [iApprovalSchemaItemId] int IDENTITY(1,1) NOT NULL,
    [iApprovalSchemaItemOrder] int NULL,
    [liApprovalSchemaItemApprovalSchemaId] int NULL,
    [liApprovalSchemaItemAuthorityRoleId] int NULL,
    [bApprovalSchemaItemAuthorityManagerOfUser] bit NOT NULL DEFAULT 0,
    [bApprovalSchemaItemAuthorityRootManagerOfUser] bit NOT NULL DEFAULT 0,
    [AuthorityRequester] bit NULL,
    [OnlyRequesterOrHisManager] bit NOT NULL DEFAULT 0,
    [nExpirationHours] float NULL,
    [AutoApproveByRequester] bit NOT NULL DEFAULT 0,
    [sCustom] nvarchar(400) NULL,
    [sApprovalSchemaItemCustomUrl] nvarchar(max) NULL,
    [ApprovalItemType] nvarchar(400) NULL,
    [IsCustomItem] bit NOT NULL DEFAULT 0,
    [IsGroupItem] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_tApprovalSchemaItem] PRIMARY KEY ([iApprovalSchemaItemId])
);
GO

CREATE TABLE [dbo].[tHdSection] (
    [iHdSectionId] int NOT NULL,
    [bHdSectionDefault] bit NOT NULL DEFAULT 0,
    [bHdSectionFolder] bit NOT NULL DEFAULT 0,
    [bHdSectionHdTicketUserRead] bit NOT NULL DEFAULT 0,
    [bHdSectionImapSsl] bit NOT NULL DEFAULT 0,
    [bHdSectionMessageMarkRead] bit NOT NULL DEFAULT 0,
    [bHdSectionMessageReadOnlyUnread] bit NOT NULL DEFAULT 0,
    [bHdSectionMessageRemove] bit NOT NULL DEFAULT 0,
    [CreateNewFollowingRequest] bit NOT NULL DEFAULT 0,
    [CreateNewFollowingRequestToSection] int NULL,
    [CustomFeedbackUrl] nvarchar(max) NULL,
    [DefaultLanguageId] int NULL,
    [DefaultTicketTemplateId] int NULL,
    [DefaultTimeZone] nvarchar(400) NULL,
    [DescriptionFieldName] nvarchar(400) NULL,
    [DescriptionHtml] nvarchar(max) NULL,
    [dHdSectionRemoved] datetime NULL,
    [EwsClientId] nvarchar(400) NULL,
    [EwsClientSecret] nvarchar(400) NULL,
    [EwsServerName] nvarchar(400) NULL,
    [EwsTenantId] nvarchar(400) NULL,
    [ForceUseSolverLicense] bit NOT NULL DEFAULT 0,
    [GraphChangeNotificationEnabled] bit NOT NULL DEFAULT 0,
    [GuestCanSeeTickets] bit NOT NULL DEFAULT 0,
    [HomePage] bit NOT NULL DEFAULT 0,
    [IconName] nvarchar(400) NULL,
    [ImapPort] int NULL,
    [Keywords] nvarchar(400) NULL,
    [KnowledgeSharepointFolders] nvarchar(400) NULL,
    [LibraryIconId] int NULL,
    [liHdSectionParentHdSectionId] int NULL,
    [MailServerConnectionTypeId] int NULL,
    [mHdSectionDesc] nvarchar(max) NULL,
    [nHdSectionOrder] float NULL,
    [nHdSectionUserReopenDays] float NULL,
    [ObjectsFieldName] nvarchar(400) NULL,
    [sHdSection] nvarchar(400) NULL,
    [sHdSectionEmail] nvarchar(400) NULL,
    [sHdSectionHdTicketCustomWorkflowUrl] nvarchar(max) NULL,
    [sHdSectionImapServer] nvarchar(400) NULL,
    [sHdSectionMailboxLogin] nvarchar(400) NULL,
    [sHdSectionMailboxPassword] nvarchar(400) NULL,
    [sHdSectionMessageFolder] nvarchar(400) NULL,
    [sHdSectionMessageTagPrefix] nvarchar(400) NULL,
    [sHdSectionMessageTagSuffix] nvarchar(400) NULL,
    [sHdSectionNewHdTicketUrl] nvarchar(max) NULL,
    [sHdSectionPhone] nvarchar(400) NULL,
    [sHdSectionShort] nvarchar(400) NULL,
    [sHdSectionUserShowFields] nvarchar(400) NULL,
    [ShowInServiceCatalog] bit NOT NULL DEFAULT 0,
    [SlaRightsSectionId] int NULL,
    [TargetHdSectionId] int NULL,
    [TicketNameTemplate] nvarchar(max) NULL,
    [TicketTypeId] int NULL,
    [TileColor] int NULL,
    [TileType] int NULL DEFAULT 0,
    [UseDescriptionFieldName] bit NOT NULL DEFAULT 0,
    [UseFeedback] bit NOT NULL DEFAULT 0,
    [UserManagerCanReadTickets] bit NOT NULL DEFAULT 0,
    [HasChildSections] bit NOT NULL DEFAULT 0,
    [Type] int NULL,
    [sHdSectionNonLocalized] nvarchar(400) NULL,
    [TileColorHexaString] nvarchar(400) NULL,
    [sHdSectionShortShortend] nvarchar(400) NULL,
    [mHdSectionDescShortend] nvarchar(max) NULL,
    [LocalizedSection] nvarchar(400) NULL,
    [LocalizedSectionShort] nvarchar(400) NULL,
    [LocalizedSectionDesc] nvarchar(400) NULL,
    [LocalizedSectionDescriptionHtml] nvarchar(max) NULL,
    [SectionName] nvarchar(400) NULL,
    CONSTRAINT [PK_tHdSection] PRIMARY KEY ([iHdSectionId])
);
GO

CREATE TABLE [dbo].[tHdSectionCust] (
    [liHdSectionId] int NOT NULL,
    [LastVectorTicketId] int NULL,
    [MajorIncidentScore] float NULL,
    [AssistantDetectMajorIncident] nvarchar(400) NULL,
    [AssistantFindSimilarTickets] nvarchar(400) NULL,
    [AssistantFindTicketsSolution] nvarchar(400) NULL,
    [AssistantRecommendServicesForTickets] nvarchar(400) NULL,
    [AssistantShowSummary] nvarchar(max) NULL,
    [AssistantShowSolutionProposal] nvarchar(400) NULL,
    [ExtAppSettings] nvarchar(max) NULL,
    [RequestForHwCatalogPath] nvarchar(max) NULL,
    [RequestForHwCategories] nvarchar(max) NULL,
    [RequestForHwCurrency] nvarchar(50) NULL,
    CONSTRAINT [PK_tHdSectionCust] PRIMARY KEY ([liHdSectionId])
);
GO

CREATE TABLE [dbo].[tHdSectionPerson] (
    [iHdSectionPersonId] int IDENTITY(1,1) NOT NULL,
    [liHdSectionPersonHdSectionId] int NULL,
    [bHdSectionPersonNotifySolverOnHdTicketCreated] bit NOT NULL DEFAULT 0,
    [bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged] bit NOT NULL DEFAULT 0,
    [bHdSectionPersonNotifySolverOnHdTicketOpen] bit NOT NULL DEFAULT 0,
    [bHdSectionPersonNotifySolverOnHdTicketPassed] bit NOT NULL DEFAULT 0,
    [bNotifySolverOnHdTicketReturnedToOperators] bit NOT NULL DEFAULT 0,
    [bHdSectionPersonNotifySolverOnNewMessageReceived] bit NOT NULL DEFAULT 0,
    [bHdSectionPersonNotifyUserOnHdTicketCreated] bit NOT NULL DEFAULT 0,
    [bHdSectionPersonNotifyUserOnHdTicketDeadlineChanged] bit NOT NULL DEFAULT 0,
    [bHdSectionPersonNotifyUserOnHdTicketResolved] bit NOT NULL DEFAULT 0,
    [bHdSectionPersonNotifyUserOnHdTicketSolverOpen] bit NOT NULL DEFAULT 0,
    [liHdSectionPersonPersonId] int NULL,
    CONSTRAINT [PK_tHdSectionPerson] PRIMARY KEY ([iHdSectionPersonId])
);
GO

CREATE TABLE [dbo].[tHdSectionRights] (
    [iHdSectionRightsId] int IDENTITY(1,1) NOT NULL,
    [liHdSectionRightsHdSectionId] int NULL,
    [liHdSectionRightsRoleId] int NULL,
    [MainSolver] bit NOT NULL DEFAULT 0,
    [Solver] bit NOT NULL DEFAULT 0,
    [Manager] bit NOT NULL DEFAULT 0,
    [Reader] bit NOT NULL DEFAULT 0,
    [ExceptionalSolver] bit NOT NULL DEFAULT 0,
    [TicketReporter] bit NOT NULL DEFAULT 0,
    [SolverGroup] bit NOT NULL DEFAULT 0,
    [RequesterRoleId] int NULL,
    [liHdSectionRightsPersonId] int NULL,
    CONSTRAINT [PK_tHdSectionRights] PRIMARY KEY ([iHdSectionRightsId])
);
GO

CREATE TABLE [dbo].[tHdTicket] (
    [iHdTicketId] int NOT NULL,
    [ApprovalId] int NULL,
    [ClosedByPersonId] int NULL,
    [ClosedDate] datetime NULL,
    [CurrentSlaPauseStart] datetime NULL,
    [dHdTicket] datetime NULL,
    [dHdTicketDeadline] datetime NULL,
    [dHdTicketReceived] datetime NULL,
    [dHdTicketRemoved] datetime NULL,
    [dHdTicketResolved] datetime NULL,
    [FeedbackComment] nvarchar(max) NULL,
    [FeedbackExpertise] int NULL,
    [FeedbackGeneral] int NULL,
    [FeedbackLinkId] uniqueidentifier NULL,
    [FeedbackProfessionality] int NULL,
    [FeedbackSolveSpeed] int NULL,
    [FirstReactionActId] int NULL,
    [FirstReactionDeadline] datetime NULL,
    [FirstReactionTriggeredByActId] int NULL,
    [FullTextSearch] nvarchar(400) NULL,
    [iHdTicketSolverOrder] int NULL,
    [Impact] int NULL DEFAULT 0,
    [InternalTarget] nvarchar(400) NULL,
    [InternalTargetDeadline] datetime NULL,
    [IsSample] bit NOT NULL DEFAULT 0,
    [Keywords] nvarchar(400) NULL,
    [LastActionDate] datetime NULL,
    [liHdTicketHdSectionId] int NULL,
    [liHdTicketResolvedPersonId] int NULL,
    [liHdTicketSlaId] int NULL,
    [liHdTicketSolverPersonId] int NULL,
    [liHdTicketStartingActId] int NULL,
    [liHdTicketUserPersonId] int NULL,
    [mHdTicketNotice] nvarchar(max) NULL,
    [mHdTicketUserContact] nvarchar(max) NULL,
    [NextActionDeadline] datetime NULL,
    [OriginalDeadline] datetime NULL,
    [Priority] int NULL,
    [RelatedAccountId] int NULL,
    [RequestedForPersonId] int NULL,
    [sHdTicket] nvarchar(1024) NULL,
    [sHdTicketDeviceCode] nvarchar(max) NULL,
    [sHdTicketGroup] nvarchar(400) NULL,
    [sHdTicketMessageTag] nvarchar(400) NULL,
    [sHdTicketUser] nvarchar(400) NULL,
    [sHdTicketUserCompany] nvarchar(400) NULL,
    [sHdTicketUserDepartment] nvarchar(400) NULL,
    [sHdTicketUserEmail] nvarchar(400) NULL,
    [sHdTicketUserMobile] nvarchar(400) NULL,
    [sHdTicketUserOffice] nvarchar(400) NULL,
    [sHdTicketUserPhone] nvarchar(400) NULL,
    [sHdTicketUserWorkPosition] nvarchar(400) NULL,
    [sHdTicketWaitingForEmail] nvarchar(max) NULL,
    [ShiftedDeadline] datetime NULL,
    [ShiftedFirstReactionDeadline] datetime NULL,
    [SlaPausedHours] float NULL,
    [SolverGroupRoleId] int NULL,
    [SumOfAllOpeningHoursIntervalsToCurrentTarget] float NULL,
    [TicketStateId] int NULL,
    [TopTicketAlertId] int NULL,
    [TravelHours] float NULL,
    [TravelKm] float NULL,
    [Urgency] int NULL DEFAULT 0,
    [UserEmail2] nvarchar(400) NULL,
    [UserPhone2] nvarchar(400) NULL,
    [WaitedForUserHours] float NULL,
    [WaitingActId] int NULL,
    [WorkHours] float NULL,
    [Type] int NULL,
    [BackResolutionEnabled] bit NOT NULL DEFAULT 0,
    [SuggestResolveDate] datetime NOT NULL DEFAULT GETUTCDATE(),
    [AIDescription] nvarchar(max) NULL,
    [liHdTicketRoomId] int NULL,
    [LanguageId] int NULL,
    [Order] int NULL,
    [FirstActText] nvarchar(max) NULL,
    [liHdTicketHdCsNodeId] int NULL,
    [SectionName] nvarchar(400) NULL,
    [sHdTicketRef] nvarchar(400) NULL,
    [SLAname] nvarchar(400) NULL,
    [SolverEmail] nvarchar(400) NULL,
    [SolverName] nvarchar(400) NULL,
    [StateName] nvarchar(400) NULL,
    [TableId] int NULL,
    [TicketPriority] nvarchar(400) NULL,
    [sTenantId] nvarchar(400) NULL,
    [sCustomerId] nvarchar(400) NULL,
    CONSTRAINT [PK_tHdTicket] PRIMARY KEY ([iHdTicketId])
);
GO

CREATE TABLE [dbo].[tHdTicketAltMessageTag] (
    [iHdTicketAltMessageTagId] int IDENTITY(1,1) NOT NULL,
    [liHdTicketAltMessageTagHdTicketId] int NULL,
    [sHdTicketAltMessageTag] nvarchar(400) NULL,
    CONSTRAINT [PK_tHdTicketAltMessageTag] PRIMARY KEY ([iHdTicketAltMessageTagId])
);
GO

CREATE TABLE [dbo].[tHdTicketApproval] (
    [iHdTicketApprovalId] int IDENTITY(1,1) NOT NULL,
    [liHdTicketApprovalHdTicketId] int NULL,
    [TicketStateId] int NULL,
    [liHdTicketApprovalApprovalSchemaId] int NULL,
    [CanceledPersonId] int NULL,
    [dHdTicketApprovalStarted] datetime NULL,
    [liHdTicketApprovalStartedPersonId] int NULL,
    CONSTRAINT [PK_tHdTicketApproval] PRIMARY KEY ([iHdTicketApprovalId])
);
GO

CREATE TABLE [dbo].[tHdTicketApprovalItem] (
    [iHdTicketApprovalItemId] int IDENTITY(1,1) NOT NULL,
    [liHdTicketApprovalItemHdTicketApprovalId] int NULL,
    [liHdTicketApprovalItemHdTicketApprovalItemResultId] int NULL,
    [liHdTicketApprovalItemPersonId] int NULL,
    [liHdTicketApprovalItemApprovalSchemaItemId] int NULL,
    [MessageForApproverActId] int NULL,
    [Started] datetime NULL,
    [dHdTicketApprovalItem] datetime NULL,
    [dExpiration] datetime NULL,
    [ApprovalItemNotesHtml] nvarchar(max) NULL,
    [mHdTicketApprovalItemNotes] nvarchar(max) NULL,
    [DeputyApproverPersonId] int NULL,
    CONSTRAINT [PK_tHdTicketApprovalItem] PRIMARY KEY ([iHdTicketApprovalItemId])
);
GO

CREATE TABLE [dbo].[tHdTicketApprovalItemResult] (
    [iHdTicketApprovalItemResultId] int NOT NULL,
    [sHdTicketApprovalItemResult] nvarchar(400) NULL,
    CONSTRAINT [PK_tHdTicketApprovalItemResult] PRIMARY KEY ([iHdTicketApprovalItemResultId])
);
GO

CREATE TABLE [dbo].[tHdTicketCust] (
    [liHdTicketId] int NOT NULL,
    [Summary] nvarchar(max) NULL,
    [SolutionProposal] nvarchar(400) NULL,
    [MajorIncidentScore] float NULL,
    [ExtAppTicketId] nvarchar(400) NULL,
    CONSTRAINT [PK_tHdTicketCust] PRIMARY KEY ([liHdTicketId])
);
GO

CREATE TABLE [dbo].[tSla] (
    [iSlaId] int IDENTITY(1,1) NOT NULL,
    [dSlaRemoved] datetime NULL,
    [liOpeningHoursId] int NULL,
    [mSlaDesc] nvarchar(max) NULL,
    [mSlaNotes] nvarchar(max) NULL,
    [nSlaDeadlineHours] float NULL,
    [nSlaQuality] float NULL,
    [nSlaReactionHours] float NULL,
    [Pause] bit NOT NULL DEFAULT 0,
    [sSla] nvarchar(400) NULL,
    [sSlaContract] nvarchar(400) NULL,
    [LocalizedSla] nvarchar(400) NULL,
    [sSlaOld] nvarchar(400) NULL,
    [mSlaDescOld] nvarchar(max) NULL,
    CONSTRAINT [PK_tSla] PRIMARY KEY ([iSlaId])
);
GO

CREATE TABLE [dbo].[tSlaAlert] (
    [liHdTicketId] int NULL,
    [liSlaAlertRuleId] int NULL,
    [dSent] datetime NULL,
    [sTo] nvarchar(400) NULL,
    [dHdTicketDeadline] datetime NULL,
    [FirstReactionDeadline] datetime NULL,
    [InternalTargetDeadline] datetime NULL,
    [sError] nvarchar(400) NULL
);
GO

CREATE TABLE [dbo].[tSlaAlertRule] (
    [id] int IDENTITY(1,1) NOT NULL,
    [liSlaId] int NULL,
    [TicketAlertSeverityId] int NULL,
    [SendByEmail] bit NOT NULL DEFAULT 0,
    [fDeadlineExpireHours] float NULL,
    [FirstReactionExpireHours] float NULL,
    [InternalTargetExpireHours] float NULL,
    [liInactiveRoleStringId] int NULL,
    [liToRoleStringId] int NULL,
    [fInactiveHours] float NULL,
    [fRepeatEveryHours] float NULL,
    [fSummarySendHour] float NULL,
    [dSummaryLastSent] datetime NULL,
    CONSTRAINT [PK_tSlaAlertRule] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[tSlaCust] (
    [liSlaId] int NOT NULL,
    CONSTRAINT [PK_tSlaCust] PRIMARY KEY ([liSlaId])
);
GO

CREATE TABLE [dbo].[tSlaRights] (
    [iSlaRightsId] int IDENTITY(1,1) NOT NULL,
    [liSlaRightsSlaId] int NULL,
    [liSlaRightsRoleId] int NULL,
    [bSlaRightsDefault] bit NOT NULL DEFAULT 0,
    [liHdSectionId] int NULL,
    [liSlaRightsPersonId] int NULL,
    CONSTRAINT [PK_tSlaRights] PRIMARY KEY ([iSlaRightsId])
);
GO
