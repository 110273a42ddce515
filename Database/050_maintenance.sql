-- Mail queue, Graph and Teams sync, webhooks, imports, service settings, logs, performance records.
-- Written from the columns the code's SQL and table classes use. Apply in file order.

CREATE TABLE [dbo].[AutomaticRepliesStatus] (
    [Id] int NOT NULL,
    [Name] nvarchar(400) NULL,
    CONSTRAINT [PK_AutomaticRepliesStatus] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[CalendarEvent] (
    [Id] bigint IDENTITY(1,1) NOT NULL,
    [CalendarId] int NOT NULL DEFAULT 0,
    [End] datetime NOT NULL DEFAULT GETUTCDATE(),
    [GraphEventId] nvarchar(400) NULL,
    [GraphSeriesMasterId] nvarchar(400) NULL,
    [IsAllDay] bit NOT NULL DEFAULT 0,
    [ShowAsId] tinyint NOT NULL DEFAULT 0,
    [Start] datetime NOT NULL DEFAULT GETUTCDATE(),
    CONSTRAINT [PK_CalendarEvent] PRIMARY KEY ([Id])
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
    [DateProcessed] nvarchar(400) NULL,
    [ErrorCount] int NULL,
    [LastErrorMessage] nvarchar(max) NULL,
    [MessageId] nvarchar(400) NULL
);
GO

CREATE TABLE [dbo].[GraphSubscription] (
    [GraphSubscriptionStatusId] int NULL,
    [LastStatusChangeDate] datetime NULL
);
GO

CREATE TABLE [dbo].[GraphSubscriptionSectionSettings] (
    [SectionId] int NULL
);
GO

CREATE TABLE [dbo].[GraphSubscriptionStatus] (
    [Id] int NOT NULL,
    [Name] nvarchar(400) NULL,
    CONSTRAINT [PK_GraphSubscriptionStatus] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[Import] (
    [Error] nvarchar(400) NULL,
    [ImportFinished] nvarchar(400) NULL,
    [ValidationFinished] nvarchar(400) NULL,
    [Progress] nvarchar(400) NULL,
    [Printout] nvarchar(400) NULL,
    [UpdatedAmount] float NULL,
    [CreatedAmount] float NULL,
    [CreatedObjectId] nvarchar(400) NULL,
    [JobId] int NULL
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
    [IsExternalObject] bit NOT NULL DEFAULT 0
);
GO

CREATE TABLE [dbo].[MailMessage] (
    [LastAttemptTime] datetime NULL,
    [SendAttempts] bit NOT NULL DEFAULT 0,
    [LastErrorMsg] nvarchar(400) NULL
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

CREATE TABLE [dbo].[MimerexServiceSettings] (
    [id] int IDENTITY(1,1) NOT NULL,
    [AutoLoadActive] bit NOT NULL DEFAULT 0,
    [AutoloadDeleteOnFail] bit NOT NULL DEFAULT 0,
    [AutoLoadDeleteOnSucc] bit NOT NULL DEFAULT 0,
    [AutoLoadFolder] nvarchar(400) NULL,
    [AutoLoadStorageConString] nvarchar(400) NULL,
    [DetAfterErrorMinutes] int NOT NULL DEFAULT 0,
    [DetAfterPcOffMinutes] int NOT NULL DEFAULT 0,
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

CREATE TABLE [dbo].[NodeRightLog] (
    [TimeStamp] datetimeoffset NULL,
    [ModifiedBy] nvarchar(400) NULL,
    [User] nvarchar(400) NULL,
    [Group] nvarchar(400) NULL,
    [Object] nvarchar(400) NULL,
    [Recursive] bit NOT NULL DEFAULT 0,
    [Class] nvarchar(400) NULL,
    [ReadOld] bit NOT NULL DEFAULT 0,
    [WriteOld] bit NOT NULL DEFAULT 0,
    [MoveOld] bit NOT NULL DEFAULT 0,
    [CreateOld] bit NOT NULL DEFAULT 0,
    [DeleteOld] bit NOT NULL DEFAULT 0
);
GO

CREATE TABLE [dbo].[ObjectRuleLog] (
    [id] int IDENTITY(1,1) NOT NULL,
    [NodeId] int NULL,
    [FromNodeId] int NULL,
    [ObjectRuleId] int NULL,
    [NodeName] nvarchar(400) NULL,
    [FromNodeName] nvarchar(400) NULL,
    CONSTRAINT [PK_ObjectRuleLog] PRIMARY KEY ([id])
);
GO

CREATE TABLE [Perf].[AppOperationRecord] (
    [AppOperationId] int NULL,
    [OperationStart] datetime NULL,
    [ServerDurationSeconds] real NULL,
    [ClientDurationSeconds] real NULL,
    [UserPersonId] int NULL
);
GO

CREATE TABLE [Perf].[AppOperationRecordData] (
    [AppOperationRecordId] int NULL,
    [DataName] nvarchar(400) NULL,
    [TextDataValue] nvarchar(max) NULL,
    [IntDataValue] int NULL,
    [FloatDataValue] real NULL
);
GO

CREATE TABLE [dbo].[ReceivedMessage] (
    [EmlMail] nvarchar(400) NULL,
    [Created] datetimeoffset NULL
);
GO

CREATE TABLE [dbo].[ReceivedMessageRule] (
    [MoveToSectionId] int NULL,
    [ModifiedByPersonId] int NULL
);
GO

CREATE TABLE [dbo].[RoleMembershipLog] (
    [TimeStamp] datetimeoffset NULL,
    [MemberTypeId] int NULL,
    [Member] nvarchar(400) NULL,
    [OperationId] nvarchar(400) NULL,
    [Group] nvarchar(400) NULL,
    [ModifiedBy] nvarchar(400) NULL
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
    [id] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(400) NULL,
    CONSTRAINT [PK_SccmConnectionKind] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[SearchLog] (
    [TimeStamp] datetimeoffset NULL,
    [Query] nvarchar(max) NULL,
    [PersonId] int NULL
);
GO

CREATE TABLE [dbo].[TeamsSchedule] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [LastUpdate] datetime NOT NULL DEFAULT GETUTCDATE(),
    [PersonId] int NOT NULL DEFAULT 0,
    CONSTRAINT [PK_TeamsSchedule] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[TeamsShift] (
    [Id] bigint IDENTITY(1,1) NOT NULL,
    [End] datetime NOT NULL DEFAULT GETUTCDATE(),
    [GraphShiftId] nvarchar(400) NULL,
    [Start] datetime NOT NULL DEFAULT GETUTCDATE(),
    [TeamsScheduleId] int NOT NULL DEFAULT 0,
    CONSTRAINT [PK_TeamsShift] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[TenantDiagnosticsLog] (
    [LoggedDate] datetime NOT NULL,
    [Application] nvarchar(400) NULL,
    [Callsite] nvarchar(400) NULL,
    [Exception] nvarchar(400) NULL,
    [id] int NOT NULL DEFAULT 0,
    [LogLevelId] int NOT NULL DEFAULT 0,
    [Message] nvarchar(max) NULL,
    [Parameters] nvarchar(400) NULL,
    CONSTRAINT [PK_TenantDiagnosticsLog] PRIMARY KEY ([LoggedDate])
);
GO

CREATE TABLE [dbo].[Webhook] (
    [id] int IDENTITY(1,1) NOT NULL,
    [Enabled] bit NOT NULL DEFAULT 0,
    [TopicId] int NULL,
    [NodeClassId] int NULL,
    [SectionId] int NULL,
    [TicketTypeId] int NULL,
    [ParentNodeId] int NULL,
    [MovedFromNodeId] int NULL,
    [MovedToNodeId] int NULL,
    [ErrorMessage] nvarchar(max) NULL,
    [ColumnId] int NULL,
    [TicketStateId] int NULL,
    [Name] nvarchar(400) NULL,
    [LastInvoked] nvarchar(400) NULL,
    [Created] datetimeoffset NULL,
    [Url] nvarchar(max) NULL,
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
    [ClientId] nvarchar(400) NULL,
    [TenantId] nvarchar(400) NULL,
    [SendEmailMethodTypeId] int NULL,
    [sSmtpAddress] nvarchar(400) NULL,
    [sSmtpLogin] nvarchar(400) NULL,
    [ClientSecret] nvarchar(400) NULL,
    [nSmtpPort] nvarchar(400) NULL,
    [bSmtpSsl] bit NOT NULL DEFAULT 0,
    [sSmtpPswd] nvarchar(400) NULL
);
GO

CREATE TABLE [dbo].[tblLog] (
    [intLogId] int IDENTITY(1,1) NOT NULL,
    [dteLog] datetime NULL,
    [txtLog] nvarchar(400) NULL,
    [lintNodeId] int NULL,
    [liLogPersonId] int NULL,
    [lintLogKindId] int NULL,
    [KindId] int NULL,
    [lintDetectId] int NULL,
    [DetectKindId] int NULL,
    [RemovedDate] datetimeoffset NULL,
    [RemovedByPersonId] int NULL,
    CONSTRAINT [PK_tblLog] PRIMARY KEY ([intLogId])
);
GO

CREATE TABLE [dbo].[tblSystemSetting] (
    [bolNode_Rights] bit NOT NULL DEFAULT 0,
    [bolDetect_RestrictDetectionCnt] bit NOT NULL DEFAULT 0
);
GO

CREATE TABLE [dbo].[tblVersion] (
    [dteSwLib] datetime NULL,
    [intVersion] int NULL
);
GO
