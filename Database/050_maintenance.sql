-- Mail queue, Graph and Teams sync, webhooks, imports, service settings, logs, performance records.
-- Written from the columns the code's SQL and table classes use. Apply in file order.

CREATE TABLE [dbo].[AutomaticRepliesStatus] (
    [Id] int NOT NULL,
    [Name] nvarchar(400) NULL,
    CONSTRAINT [PK_AutomaticRepliesStatus] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[Calendar] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [PersonId] int NOT NULL,
    CONSTRAINT [PK_Calendar] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[CalendarEvent] (
    [Id] bigint IDENTITY(1,1) NOT NULL,
    [CalendarId] int NULL,
    [End] datetime NOT NULL DEFAULT GETUTCDATE(),
    [GraphEventId] nvarchar(400) NULL,
    [GraphSeriesMasterId] nvarchar(400) NULL,
    [IsAllDay] bit NOT NULL DEFAULT 0,
    [ShowAsId] tinyint NULL,
    [Start] datetime NOT NULL DEFAULT GETUTCDATE(),
    CONSTRAINT [PK_CalendarEvent] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[DataPack] (
    [id] nvarchar(400) NOT NULL,
    CONSTRAINT [PK_DataPack] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[ExternalServiceMetric] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [Feature] nvarchar(400) NULL,
    [ExternalServiceId] int NULL,
    [MetricName] nvarchar(400) NULL,
    [GroupName] nvarchar(400) NULL,
    CONSTRAINT [PK_ExternalServiceMetric] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[ExternalServiceMetricValue] (
    [IntValue] int NULL,
    [ExternalServiceMetricId] int NULL,
    [Date] datetime NULL
);
GO

CREATE TABLE [dbo].[GraphMailInfo] (
    [MessageId] nvarchar(400) NULL,
    [DateCreated] datetime NULL,
    [DateProcessed] nvarchar(400) NULL,
    [ErrorCount] int NULL,
    [LastErrorMessage] nvarchar(max) NULL,
    [GraphSubscriptionId] int NULL,
    [Resource] nvarchar(400) NULL,
    [TenantId] nvarchar(400) NULL
);
GO

CREATE TABLE [dbo].[GraphSubscription] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [SubscriptionId] int NULL,
    [ChangeType] int NULL,
    [ClientState] nvarchar(400) NULL,
    [ExpirationDateTime] datetime NULL,
    [NotificationUrl] nvarchar(max) NULL,
    [LifecycleNotificationUrl] nvarchar(max) NULL,
    [Resource] nvarchar(400) NULL,
    [LastSupportedTlsVersion] nvarchar(400) NULL,
    [NotificationQueryOptions] nvarchar(400) NULL,
    [GraphSubscriptionStatusId] int NULL,
    [LastStatusChangeDate] datetime NULL,
    CONSTRAINT [PK_GraphSubscription] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[GraphSubscriptionSectionSettings] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [SectionId] int NULL,
    [ClientState] nvarchar(400) NULL,
    [GraphSubscriptionId] int NULL,
    CONSTRAINT [PK_GraphSubscriptionSectionSettings] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[GraphSubscriptionStatus] (
    [Id] int NOT NULL,
    [Name] nvarchar(400) NULL,
    CONSTRAINT [PK_GraphSubscriptionStatus] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[Import] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [PersonId] int NULL,
    [Source] varbinary(max) NULL,
    [StartedDate] datetime NULL,
    [ValidationFinished] bit NULL,
    [CreatedAmount] int NULL,
    [ImportFinished] bit NULL,
    [Printout] nvarchar(max) NULL,
    [Progress] int NULL,
    [UpdatedAmount] int NULL,
    [Error] bit NULL,
    [JobId] bigint NULL,
    [CreatedObjectId] int NULL,
    CONSTRAINT [PK_Import] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[LicHistLog] (
    [LicHistId] int NULL,
    [LicHistLogKindId] int NULL,
    [PersonId] int NULL,
    [Message] nvarchar(max) NULL,
    [PropName] nvarchar(400) NULL,
    [OldVal] nvarchar(400) NULL,
    [NewVal] nvarchar(400) NULL,
    [IsExternalObject] bit NOT NULL DEFAULT 0,
    [LogDate] datetime NULL
);
GO

CREATE TABLE [dbo].[MailMessage] (
    [id] int IDENTITY(1,1) NOT NULL,
    [From] nvarchar(max) NULL,
    [To] nvarchar(max) NULL,
    [Subject] nvarchar(max) NULL,
    [BodyHtml] nvarchar(max) NULL,
    [DefaultCharset] nvarchar(400) NULL,
    [BodyText] nvarchar(max) NULL,
    [SendAttempts] int NOT NULL DEFAULT 0,
    [EmlMail] varbinary(max) NULL,
    [Priority] int NOT NULL DEFAULT 0,
    [LastAttemptTime] datetime NULL,
    [LastErrorMsg] nvarchar(400) NULL,
    CONSTRAINT [PK_MailMessage] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[MailServerConnectionType] (
    [Id] int NOT NULL,
    [Name] nvarchar(400) NULL,
    CONSTRAINT [PK_MailServerConnectionType] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[MimerexModule] (
    [Id] int NOT NULL,
    [Name] nvarchar(400) NULL,
    CONSTRAINT [PK_MimerexModule] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[AutomaticRepliesSettings] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [PersonId] int NOT NULL,
    [StatusId] int NOT NULL,
    [ScheduledStart] datetime NULL,
    [ScheduledEnd] datetime NULL,
    CONSTRAINT [PK_AutomaticRepliesSettings] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[MimerexServiceSettings] (
    [id] int IDENTITY(1,1) NOT NULL,
    [AutoLoadActive] bit NOT NULL DEFAULT 0,
    [AutoloadDeleteOnFail] bit NOT NULL DEFAULT 0,
    [AutoLoadDeleteOnSucc] bit NOT NULL DEFAULT 0,
    [AutoLoadFolder] nvarchar(400) NULL,
    [AutoLoadStorageConString] nvarchar(400) NULL,
    [DetAfterErrorMinutes] int NULL DEFAULT 0,
    [DetAfterPcOffMinutes] int NULL DEFAULT 0,
    [SchedEvalActive] bit NOT NULL DEFAULT 0,
    [SchedEvalDayExc] int NULL,
    [SchedEvalTimeFrom] float NULL,
    [SchedEvalTimeTo] float NULL,
    [SwlibCheckNewLibDays] int NULL,
    [SwLibDownloadLib] bit NOT NULL DEFAULT 0,
    [SwlibEvalAllDetAfterDownload] bit NOT NULL DEFAULT 0,
    [SwLibLoadFromPath] nvarchar(max) NULL,
    [SwLibSearchUnknownSW] bit NOT NULL DEFAULT 0,
    [SwlibSendAnon] bit NOT NULL DEFAULT 0,
    [SwLibSendContactEmail] nvarchar(400) NULL,
    CONSTRAINT [PK_MimerexServiceSettings] PRIMARY KEY ([id])
);
GO

-- Audit rows of changes to section rights and SLA rights (RightsChangeDbLoggerService), one column a
-- value of HdSectionRightsLog / SlaRightsLog and its previous one (Old).
CREATE TABLE [dbo].[HdSectionRightsLog] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [TimeStamp] datetime NOT NULL,
    [ModifiedByPersonId] int NULL,
    [ModifiedByPerson] nvarchar(400) NULL,
    [HdSectionId] int NULL,
    [HdSection] nvarchar(400) NULL,
    [HdSectionIdOld] int NULL,
    [HdSectionOld] nvarchar(400) NULL,
    [RoleId] int NULL,
    [Role] nvarchar(400) NULL,
    [RoleIdOld] int NULL,
    [RoleOld] nvarchar(400) NULL,
    [PersonId] int NULL,
    [Person] nvarchar(400) NULL,
    [PersonIdOld] int NULL,
    [PersonOld] nvarchar(400) NULL,
    [MainSolver] bit NULL,
    [MainSolverOld] bit NULL,
    [Solver] bit NULL,
    [SolverOld] bit NULL,
    [Manager] bit NULL,
    [ManagerOld] bit NULL,
    [Reader] bit NULL,
    [ReaderOld] bit NULL,
    [ExceptionalSolver] bit NULL,
    [ExceptionalSolverOld] bit NULL,
    [TicketReporter] bit NULL,
    [TicketReporterOld] bit NULL,
    [SolverGroup] bit NULL,
    [SolverGroupOld] bit NULL,
    [RequesterRoleId] int NULL,
    [RequesterRole] nvarchar(400) NULL,
    [RequesterRoleIdOld] int NULL,
    [RequesterRoleOld] nvarchar(400) NULL,
    CONSTRAINT [PK_HdSectionRightsLog] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[SlaRightsLog] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [TimeStamp] datetime NOT NULL,
    [ModifiedByPersonId] int NULL,
    [ModifiedByPerson] nvarchar(400) NULL,
    [HdSectionId] int NULL,
    [HdSection] nvarchar(400) NULL,
    [HdSectionIdOld] int NULL,
    [HdSectionOld] nvarchar(400) NULL,
    [RoleId] int NULL,
    [Role] nvarchar(400) NULL,
    [RoleIdOld] int NULL,
    [RoleOld] nvarchar(400) NULL,
    [PersonId] int NULL,
    [Person] nvarchar(400) NULL,
    [PersonIdOld] int NULL,
    [PersonOld] nvarchar(400) NULL,
    [Access] bit NULL,
    [AccessOld] bit NULL,
    [Default] bit NULL,
    [DefaultOld] bit NULL,
    [SlaId] int NULL,
    [Sla] nvarchar(400) NULL,
    [SlaIdOld] int NULL,
    [SlaOld] nvarchar(400) NULL,
    [Inheritance] bit NULL,
    [InheritanceOld] bit NULL,
    CONSTRAINT [PK_SlaRightsLog] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[NodeRightLog] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [TimeStamp] datetime NULL,
    [Class] nvarchar(400) NULL,
    [Create] bit NULL,
    [Group] nvarchar(400) NULL,
    [ModifiedBy] nvarchar(400) NULL,
    [Move] bit NULL,
    [Object] nvarchar(400) NULL,
    [Read] bit NULL,
    [Recursive] bit NULL,
    [Write] bit NULL,
    [Delete] bit NULL,
    [User] nvarchar(400) NULL,
    [ClassOld] nvarchar(400) NULL,
    [CreateOld] bit NULL,
    [MoveOld] bit NULL,
    [ObjectOld] nvarchar(400) NULL,
    [ReadOld] bit NULL,
    [RecursiveOld] bit NULL,
    [WriteOld] bit NULL,
    [DeleteOld] bit NULL,
    CONSTRAINT [PK_NodeRightLog] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[ObjectRuleLog] (
    [id] int IDENTITY(1,1) NOT NULL,
    [NodeId] int NULL,
    [NodeName] nvarchar(400) NULL,
    [FromNodeId] int NULL,
    [FromNodeName] nvarchar(400) NULL,
    [ObjectRuleId] int NULL,
    CONSTRAINT [PK_ObjectRuleLog] PRIMARY KEY ([id])
);
GO

CREATE TABLE [Perf].[AppOperationRecord] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [AppOperation] nvarchar(400) NULL,
    [ServerDurationSeconds] real NULL,
    [OperationStart] datetime NULL,
    [ClientDurationSeconds] real NULL,
    [UserPersonId] int NULL,
    [AppOperationData] nvarchar(max) NULL,
    [AppOperationId] int NULL,
    CONSTRAINT [PK_AppOperationRecord] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [Perf].[AppOperationRecordData] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [AppOperationRecordId] int NULL,
    [DataName] nvarchar(400) NULL,
    [TextDataValue] nvarchar(max) NULL,
    [IntDataValue] int NULL,
    [FloatDataValue] real NULL,
    CONSTRAINT [PK_AppOperationRecordData] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[ReceivedMessage] (
    [id] int IDENTITY(1,1) NOT NULL,
    [EmlMail] varbinary(max) NULL,
    [Created] datetime NULL,
    CONSTRAINT [PK_ReceivedMessage] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[ReceivedMessageRule] (
    [id] int IDENTITY(1,1) NOT NULL,
    [MoveToSectionId] int NULL,
    [ModifiedByPersonId] int NULL,
    [ModifiedDate] datetime NULL,
    [RuleName] nvarchar(400) NULL,
    [OrderNum] int NULL,
    [SubjectCondition] nvarchar(max) NULL,
    [BodyCondition] nvarchar(max) NULL,
    [SenderCondition] nvarchar(max) NULL,
    [ReceiverCondition] nvarchar(max) NULL,
    [SendMessage] bit NOT NULL DEFAULT 0,
    [MailTo] nvarchar(max) NULL,
    [MailSubject] nvarchar(max) NULL,
    [MailText] nvarchar(max) NULL,
    [MoveRequestToService] bit NOT NULL DEFAULT 0,
    [ResolveRequest] bit NOT NULL DEFAULT 0,
    [DeleteRequest] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_ReceivedMessageRule] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[RoleMembershipLog] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [TimeStamp] datetime NULL,
    [MemberTypeId] int NULL,
    [Member] nvarchar(400) NULL,
    [OperationId] nvarchar(400) NULL,
    [Group] nvarchar(400) NULL,
    [ModifiedBy] nvarchar(400) NULL,
    [MemberType] nvarchar(400) NULL,
    [Operation] nvarchar(400) NULL,
    CONSTRAINT [PK_RoleMembershipLog] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[SccmConnection] (
    [id] int IDENTITY(1,1) NOT NULL,
    [SccmConnectionKindId] int NULL,
    [ConnectionString] nvarchar(400) NULL,
    [Url] nvarchar(max) NULL,
    [Username] nvarchar(400) NULL,
    CONSTRAINT [PK_SccmConnection] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[SccmConnectionKind] (
    [id] int NOT NULL,
    [Name] nvarchar(400) NULL,
    CONSTRAINT [PK_SccmConnectionKind] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[SearchLog] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [PersonId] int NULL,
    [TimeStamp] datetime NULL,
    [Query] nvarchar(400) NULL,
    [User] nvarchar(400) NULL,
    CONSTRAINT [PK_SearchLog] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[tCalendarDeltaLink] (
    [PersonId] int NOT NULL,
    [DeltaLink] nvarchar(max) NULL,
    [DeltaStart] datetime NULL,
    [DeltaEnd] datetime NULL,
    CONSTRAINT [PK_tCalendarDeltaLink] PRIMARY KEY ([PersonId])
);
GO

CREATE TABLE [dbo].[tPersonNotificationSetting] (
    [PersonId] int NOT NULL,
    [AutoRepliesStatusId] int NULL,
    [AutoRepliesMessage] nvarchar(max) NULL,
    [AutoRepliesStart] datetime NULL,
    [AutoRepliesEnd] datetime NULL,
    [CalendarLastUpdated] datetime NULL,
    [ShiftsLastUpdated] datetime NULL,
    CONSTRAINT [PK_tPersonNotificationSetting] PRIMARY KEY ([PersonId])
);
GO

CREATE TABLE [dbo].[TeamsSchedule] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [LastUpdate] datetime NOT NULL DEFAULT GETUTCDATE(),
    [PersonId] int NULL,
    CONSTRAINT [PK_TeamsSchedule] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[TeamsShift] (
    [Id] bigint IDENTITY(1,1) NOT NULL,
    [End] datetime NOT NULL DEFAULT GETUTCDATE(),
    [GraphShiftId] nvarchar(400) NULL,
    [Start] datetime NOT NULL DEFAULT GETUTCDATE(),
    [TeamsScheduleId] int NULL,
    CONSTRAINT [PK_TeamsShift] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[TenantDiagnosticsLog] (
    [LoggedDate] datetime NOT NULL,
    [Application] nvarchar(400) NULL,
    [Callsite] nvarchar(400) NULL,
    [Exception] nvarchar(400) NULL,
    [id] int NULL DEFAULT 0,
    [LogLevelId] int NULL,
    [Message] nvarchar(max) NULL,
    [Parameters] nvarchar(400) NULL,
    CONSTRAINT [PK_TenantDiagnosticsLog] PRIMARY KEY ([LoggedDate])
);
GO

CREATE TABLE [dbo].[TenantSecurityChangeLog] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [LoggedDate] datetime NULL,
    [PersonId] int NULL,
    [Message] nvarchar(max) NULL,
    CONSTRAINT [PK_TenantSecurityChangeLog] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[TenantSigninLog] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [LoggedDate] datetime NULL,
    [PersonId] int NULL,
    [Message] nvarchar(max) NULL,
    CONSTRAINT [PK_TenantSigninLog] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[Webhook] (
    [id] int IDENTITY(1,1) NOT NULL,
    [Created] datetime NULL,
    [Enabled] bit NOT NULL DEFAULT 0,
    [TicketStateId] int NULL,
    [TicketTypeId] int NULL,
    [SectionId] int NULL,
    [Url] nvarchar(max) NULL,
    [TopicId] int NULL,
    [Name] nvarchar(400) NULL,
    [ColumnId] int NULL,
    [NodeClassId] int NULL,
    [ParentNodeId] int NULL,
    [MovedFromNodeId] int NULL,
    [MovedToNodeId] int NULL,
    [NodePropertyKindId] int NULL,
    [NodePropertyNewValue] nvarchar(max) NULL,
    [ErrorMessage] nvarchar(max) NULL,
    [LastInvoked] nvarchar(400) NULL,
    [ModifiedBy] nvarchar(400) NULL,
    [Modified] datetime NULL,
    CONSTRAINT [PK_Webhook] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[WebhookTopic] (
    [id] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(400) NULL,
    CONSTRAINT [PK_WebhookTopic] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[tSmtp] (
    [sSmtpAddress] nvarchar(400) NULL,
    [ClientId] nvarchar(400) NULL,
    [TenantId] nvarchar(400) NULL,
    [ClientSecret] nvarchar(400) NULL,
    [SendEmailMethodTypeId] int NULL,
    [nSmtpPort] nvarchar(400) NULL,
    [bSmtpSsl] bit NOT NULL DEFAULT 0,
    [sSmtpLogin] nvarchar(400) NULL,
    [sSmtpPswd] nvarchar(400) NULL
);
GO

CREATE TABLE [dbo].[tblLog] (
    [intLogId] int IDENTITY(1,1) NOT NULL,
    [lintNodeId] int NULL,
    [liLogPersonId] int NULL,
    [dteLog] datetime NULL,
    [txtLog] nvarchar(400) NULL,
    [lintLogKindId] int NULL,
    [KindId] int NULL,
    [lintDetectId] int NULL,
    [DetectKindId] int NULL,
    [RemovedDate] datetime NULL,
    [RemovedByPersonId] int NULL,
    CONSTRAINT [PK_tblLog] PRIMARY KEY ([intLogId])
);
GO

CREATE TABLE [dbo].[tblSetting] (
    [txtKey] nvarchar(400) NOT NULL,
    [intValue] int NULL,
    [txtValue] nvarchar(max) NULL,
    CONSTRAINT [PK_tblSetting] PRIMARY KEY ([txtKey])
);
GO

CREATE TABLE [dbo].[tblSystemSetting] (
    [bolNode_Rights] bit NOT NULL DEFAULT 0,
    [bolDetect_RestrictDetectionCnt] bit NOT NULL DEFAULT 0
);
GO

CREATE TABLE [dbo].[tblVersion] (
    [dteSwLib] datetime NULL,
    [intVersion] int NULL,
    [intLangId] int NULL
);
GO
