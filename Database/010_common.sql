-- Shared tables: schemas, persons, roles, rights, settings (tProperty), localization, documents, calendars, tDb.
-- Written from the columns the code's SQL and table classes use. Apply in file order.

CREATE SCHEMA [Internal];
GO
CREATE SCHEMA [Apps];
GO
CREATE SCHEMA [Perf];
GO
CREATE SCHEMA [Query];
GO

CREATE TABLE [dbo].[AdTrustedDomain] (
    [id] int IDENTITY(1,1) NOT NULL,
    [DomainName] nvarchar(400) NULL,
    [Hostname] nvarchar(400) NULL,
    [Order] int NULL DEFAULT 0,
    [Skip] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_AdTrustedDomain] PRIMARY KEY ([id])
);
GO

CREATE TABLE [Apps].[App] (
    [id] int IDENTITY(1,1) NOT NULL,
    [AdvancedSettings] nvarchar(400) NULL,
    [Description] nvarchar(max) NULL,
    [IsEnabled] bit NOT NULL DEFAULT 0,
    [Name] nvarchar(400) NULL,
    [UniqueId] uniqueidentifier NULL,
    [Version] int NULL DEFAULT 0,
    CONSTRAINT [PK_App] PRIMARY KEY ([id])
);
GO

CREATE TABLE [Apps].[Script] (
    [id] int IDENTITY(1,1) NOT NULL,
    [Code] nvarchar(max) NULL,
    [Name] nvarchar(400) NULL,
    [IsLibCode] bit NOT NULL DEFAULT 0,
    [Codesign] nvarchar(400) NULL,
    [AppId] int NULL,
    [IsCompilable] bit NOT NULL DEFAULT 0,
    [Warning] bit NOT NULL DEFAULT 0,
    [LastChanged] datetime NULL,
    CONSTRAINT [PK_Script] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[AzureAdTenant] (
    [id] int IDENTITY(1,1) NOT NULL,
    [AzureTenantId] nvarchar(400) NULL,
    [Name] nvarchar(400) NULL,
    [ScimSecretTokenHash] nvarchar(max) NULL,
    [ScimSecretTokenHashLastGenerated] datetime NULL,
    [AutomaticReplies] bit NOT NULL DEFAULT 0,
    [Calendar] bit NOT NULL DEFAULT 0,
    [ImportUserObjects] bit NOT NULL DEFAULT 0,
    [Intune] bit NOT NULL DEFAULT 0,
    [KnowledgeBaseSharepointIndex] bit NOT NULL DEFAULT 0,
    [M365Licenses] bit NOT NULL DEFAULT 0,
    [Shifts] bit NOT NULL DEFAULT 0,
    [UseOrganizationStructure] bit NOT NULL DEFAULT 0,
    [UserPortraits] bit NOT NULL DEFAULT 0,
    [UserPresence] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_AzureAdTenant] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[ColumnValueLoc] (
    [ColumnValueId] int NULL,
    [LocaleId] int NULL,
    [ColumnValue] nvarchar(max) NULL,
    [ColumnValueShort] nvarchar(400) NULL,
    [ColumnId] int NULL
);
GO

CREATE TABLE [dbo].[CustomThemeProperty] (
    [Value] nvarchar(max) NULL,
    [Name] nvarchar(400) NULL
);
GO

CREATE TABLE [dbo].[DataQuery] (
    [id] int IDENTITY(1,1) NOT NULL,
    [IsEnabled] bit NOT NULL DEFAULT 0,
    [Name] nvarchar(400) NULL,
    [SqlQuery] nvarchar(max) NULL,
    [ErrorMessage] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [Hidden] bit NOT NULL DEFAULT 0,
    [ShowItemsInTotal] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_DataQuery] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[DataQueryPermission] (
    [DataQueryId] int NULL,
    [RoleId] int NULL,
    [PersonId] int NULL
);
GO

CREATE TABLE [dbo].[DocumentFolder] (
    [id] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(400) NULL,
    [Objects] bit NOT NULL DEFAULT 0,
    [SwLicenses] bit NOT NULL DEFAULT 0,
    [Stocktakings] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_DocumentFolder] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[DocumentFolderRight] (
    [id] int IDENTITY(1,1) NOT NULL,
    [CanDelete] bit NULL,
    [CanModify] bit NULL,
    [DocumentFolderId] int NULL,
    [RoleId] int NULL,
    [PersonId] int NULL,
    [CanRead] bit NULL,
    CONSTRAINT [PK_DocumentFolderRight] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[EmailSubscription] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [PersonId] int NULL,
    [RoleId] int NULL,
    [Email] nvarchar(400) NULL,
    [EmailSubscriptionTypeId] int NULL,
    CONSTRAINT [PK_EmailSubscription] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[ExternalObject] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [ExternalId] nvarchar(400) NULL,
    [ExternalObjectTypeId] int NULL,
    [Name] nvarchar(400) NULL,
    CONSTRAINT [PK_ExternalObject] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[FormScriptExtension] (
    [id] int IDENTITY(1,1) NOT NULL,
    [Javascript] nvarchar(400) NULL,
    [SectionId] int NULL,
    [StatusId] int NULL,
    CONSTRAINT [PK_FormScriptExtension] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[IdSeqType] (
    [id] int NOT NULL,
    [IdSeqType] nvarchar(400) NULL,
    [Name] nvarchar(400) NULL,
    CONSTRAINT [PK_IdSeqType] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[IntegratedAuthIpRange] (
    [id] int IDENTITY(1,1) NOT NULL,
    [UseOneAddress] bit NOT NULL DEFAULT 0,
    [FromIPAddress] nvarchar(100) NULL,
    [ToIPAddress] nvarchar(100) NULL,
    [FromIP] bigint NULL,
    [ToIP] bigint NULL,
    CONSTRAINT [PK_IntegratedAuthIpRange] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[PeriodicAlert] (
    [id] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(400) NULL,
    [Description] nvarchar(max) NULL,
    [SqlQuery] nvarchar(max) NULL,
    [RunOverAnalyticalDatabase] bit NOT NULL DEFAULT 0,
    [AttachCSV] bit NOT NULL DEFAULT 0,
    [StartDate] datetime NULL,
    [IsEnabled] bit NOT NULL DEFAULT 0,
    [PeriodicAlertPeriodId] int NULL,
    [LastModified] datetime NULL,
    [ErrorMessage] nvarchar(max) NULL,
    [LastSent] datetime NULL,
    CONSTRAINT [PK_PeriodicAlert] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[PeriodicAlertPeriod] (
    [id] int NOT NULL,
    [Name] nvarchar(400) NULL,
    CONSTRAINT [PK_PeriodicAlertPeriod] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[PersonEmailUsage] (
    [PersonId] int NULL,
    [Email] nvarchar(400) NULL,
    [UsageCount] int NULL,
    [LastUsed] datetime NULL
);
GO

CREATE TABLE [dbo].[PersonEventDisplay] (
    [PersonId] int NULL,
    [ActId] int NULL,
    [TicketApprovalItemId] int NULL
);
GO

CREATE TABLE [dbo].[PersonGridView] (
    [PersonId] int NULL,
    [GridName] nvarchar(400) NULL,
    [ViewName] nvarchar(400) NULL,
    [UnreadTicketsCount] int NULL,
    [Updated] datetime NULL
);
GO

CREATE TABLE [dbo].[PersonManager] (
    [ManagerPersonId] int NULL,
    [EmployeePersonId] int NULL,
    [Distance] float NULL
);
GO

CREATE TABLE [dbo].[PersonPasswordHistory] (
    [id] int IDENTITY(1,1) NOT NULL,
    [SinceDate] datetime NULL,
    [PersonId] int NULL,
    [Password] nvarchar(400) NULL,
    CONSTRAINT [PK_PersonPasswordHistory] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[PersonTicketDisplay] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [EventsNotDisplayed] bit NULL,
    [PersonId] int NULL,
    [LastDisplayed] datetime NULL,
    [TicketId] int NULL,
    CONSTRAINT [PK_PersonTicketDisplay] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[PrintReportTemplate] (
    [id] int IDENTITY(1,1) NOT NULL,
    [PrintReportTemplateTypeId] int NULL,
    [Name] nvarchar(400) NULL,
    [LastModified] datetime NULL,
    [LastModifiedByPersonId] int NULL,
    [AssetCodeTypeId] int NULL,
    [Description] nvarchar(max) NULL,
    [BarcodeSourcePropKindId] int NULL,
    [HeightMm] float NULL,
    [MarginBottomMm] float NULL,
    [MarginLeftMm] float NULL,
    [MarginRightMm] float NULL,
    [MarginTopMm] float NULL,
    [PageOrientation] bit NOT NULL DEFAULT 0,
    [ShowPageNumbers] bit NULL DEFAULT 0,
    [WidthMm] float NULL,
    CONSTRAINT [PK_PrintReportTemplate] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[RoleBehavior] (
    [id] int NOT NULL,
    [Name] nvarchar(400) NULL,
    [RoleBehavior] nvarchar(400) NULL,
    CONSTRAINT [PK_RoleBehavior] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[SharedView] (
    [id] int IDENTITY(1,1) NOT NULL,
    [Removed] datetime NULL,
    [OwnerPersonId] int NULL,
    [GridName] nvarchar(400) NULL,
    CONSTRAINT [PK_SharedView] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[SharedViewRecipient] (
    [SharedViewId] int NULL,
    [RoleId] int NULL,
    [PersonId] int NULL
);
GO

CREATE TABLE [dbo].[StringLoc] (
    [String] nvarchar(max) NULL,
    [StringId] int NULL,
    [LocaleId] int NULL
);
GO

CREATE TABLE [dbo].[Subscriber] (
    [PersonId] int NULL,
    [SinceDate] datetime NULL,
    [TicketId] int NULL,
    [SubscribedByPerson] nvarchar(400) NULL
);
GO

CREATE TABLE [dbo].[TimeZone] (
    [id] int IDENTITY(1,1) NOT NULL,
    [DisplayName] nvarchar(400) NULL,
    [uid] nvarchar(400) NULL,
    CONSTRAINT [PK_TimeZone] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TimeZoneBias] (
    [TimeZoneId] int NOT NULL,
    [Bias] int NULL DEFAULT 0,
    [FromDate] datetime NULL,
    [ToDate] datetime NULL,
    CONSTRAINT [PK_TimeZoneBias] PRIMARY KEY ([TimeZoneId])
);
GO

CREATE TABLE [dbo].[Token] (
    [PersonId] int NOT NULL,
    [Scope] nvarchar(400) NOT NULL,
    [AccessToken] nvarchar(max) NULL,
    [Expiration] datetime NOT NULL DEFAULT GETUTCDATE(),
    CONSTRAINT [PK_Token] PRIMARY KEY ([PersonId], [Scope])
);
GO

CREATE TABLE [dbo].[WebAppActiveSession] (
    [id] int IDENTITY(1,1) NOT NULL,
    [ClientAddress] nvarchar(400) NULL,
    [ExpireDate] datetime NOT NULL DEFAULT GETUTCDATE(),
    [PersonId] int NULL,
    [TicketGUID] uniqueidentifier NULL,
    CONSTRAINT [PK_WebAppActiveSession] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[WorkOvertimeDisposal] (
    [id] int IDENTITY(1,1) NOT NULL,
    [PersonId] int NULL,
    [Hours] float NULL,
    [Date] datetime NULL,
    [Notes] nvarchar(max) NULL,
    [CreatedByPersonId] int NULL,
    [RemovedDate] datetime NULL,
    [RemovedByPersonId] int NULL,
    CONSTRAINT [PK_WorkOvertimeDisposal] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[tAccount] (
    [iAccountId] int IDENTITY(1,1) NOT NULL,
    [sAccount] nvarchar(400) NULL,
    [dCreated] datetime NULL,
    [dModified] datetime NULL,
    [liCreatedPersonId] int NULL,
    [dRemoved] datetime NULL,
    [AddressId] int NULL,
    [Address2Id] int NULL,
    [liModifiedPersonId] int NULL,
    [liRemovedPersonId] int NULL,
    [Email] nvarchar(400) NULL,
    [Email2] nvarchar(400) NULL,
    [Fax] nvarchar(400) NULL,
    [IdentificationNumber] nvarchar(400) NULL,
    [Phone] nvarchar(400) NULL,
    [Phone2] nvarchar(400) NULL,
    [TaxIdentificationNumber] nvarchar(400) NULL,
    [Web] nvarchar(400) NULL,
    CONSTRAINT [PK_tAccount] PRIMARY KEY ([iAccountId])
);
GO

CREATE TABLE [dbo].[tAccountCust] (
    [liAccountId] int NOT NULL,
    CONSTRAINT [PK_tAccountCust] PRIMARY KEY ([liAccountId])
);
GO

CREATE TABLE [dbo].[tAddress] (
    [id] int IDENTITY(1,1) NOT NULL,
    [City] nvarchar(400) NULL,
    [Country] nvarchar(400) NULL,
    [Street] nvarchar(400) NULL,
    [ZIP] nvarchar(400) NULL,
    CONSTRAINT [PK_tAddress] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[tBankHoliday] (
    [dBankHoliday] datetime NULL,
    [liBankHolidayRegionId] int NULL
);
GO

CREATE TABLE [dbo].[tBankHolidayRegion] (
    [iBankHolidayRegionId] int IDENTITY(1,1) NOT NULL,
    [CountryCode] nvarchar(max) NULL,
    [sBankHolidayRegion] nvarchar(400) NULL,
    CONSTRAINT [PK_tBankHolidayRegion] PRIMARY KEY ([iBankHolidayRegionId])
);
GO

CREATE TABLE [dbo].[tBankHolidayRegionYear] (
    [liBankHolidayRegionId] int NOT NULL,
    [iYear] int NOT NULL,
    [dRevision] datetime NOT NULL,
    CONSTRAINT [PK_tBankHolidayRegionYear] PRIMARY KEY ([liBankHolidayRegionId], [iYear])
);
GO

CREATE TABLE [dbo].[tColumn] (
    [iColumnId] int IDENTITY(1,1) NOT NULL,
    [bUseColumnValue] bit NOT NULL DEFAULT 0,
    [IncludeInIntegrations] bit NOT NULL DEFAULT 0,
    [Localize] bit NOT NULL DEFAULT 0,
    [MaxLength] int NULL,
    [mDescription] nvarchar(max) NULL,
    [Multiline] bit NOT NULL DEFAULT 0,
    [nOrder] float NULL DEFAULT 0,
    [Precision] int NULL,
    [Removed] datetime NULL,
    [RoleId] int NULL,
    [sColumn] nvarchar(400) NULL,
    [sTable] nvarchar(400) NULL,
    [sTitle] nvarchar(400) NULL,
    [Type] nvarchar(400) NULL,
    [Title] nvarchar(400) NULL,
    [IsNameShown] bit NOT NULL DEFAULT 0,
    [TableName] nvarchar(400) NULL,
    [ColumnName] nvarchar(400) NULL,
    [sType] nvarchar(400) NULL,
    [ColSpan] int NULL,
    [bNull] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_tColumn] PRIMARY KEY ([iColumnId])
);
GO

CREATE TABLE [dbo].[tColumnValue] (
    [iColumnValueId] int IDENTITY(1,1) NOT NULL,
    [ColumnValueShort] nvarchar(400) NULL,
    [liColumnId] int NULL,
    [liHdSectionId] int NULL,
    [mColumnValue] nvarchar(max) NULL,
    [nOrder] float NULL DEFAULT 0,
    [ParentValue] int NULL,
    [sExtra1] nvarchar(400) NULL,
    [LocalizedColumnValue] nvarchar(max) NULL,
    [LocalizedColumnValueShort] nvarchar(400) NULL,
    [ColumnValueId] int NULL,
    CONSTRAINT [PK_tColumnValue] PRIMARY KEY ([iColumnValueId])
);
GO

CREATE TABLE [dbo].[tDay] (
    [dDay] datetime NOT NULL,
    CONSTRAINT [PK_tDay] PRIMARY KEY ([dDay])
);
GO

CREATE TABLE [dbo].[tDb] (
    [iDbVersion] int NOT NULL,
    [MimerexVersion] nvarchar(400) NULL,
    [iDbLocaleId] int NULL,
    [sDb] nvarchar(400) NULL,
    [sDbActivation] nvarchar(400) NULL,
    [Version] nvarchar(400) NULL,
    CONSTRAINT [PK_tDb] PRIMARY KEY ([iDbVersion])
);
GO

CREATE TABLE [dbo].[tDocument] (
    [iDocumentId] int IDENTITY(1,1) NOT NULL,
    [AMDocumentId] int NULL,
    [AMNoticeId] int NULL,
    [Created] datetime NULL,
    [CreatedByPersonId] int NULL,
    [EmailSignatureId] int NULL,
    [EmbededImage] bit NOT NULL DEFAULT 0,
    [HdTicketApprovalItemId] int NULL,
    [liDocumentActId] int NULL,
    [liDocumentArticleId] int NULL,
    [NewsId] int NULL,
    [NewTicketFormTextBlockId] int NULL,
    [NodeId] int NULL,
    [OcrLastError] nvarchar(400) NULL,
    [OcrText] nvarchar(max) NULL,
    [oDocument] varbinary(max) NULL,
    [PrintReportTemplateId] int NULL,
    [RelatedTicketRuleId] int NULL,
    [sDocument] nvarchar(400) NULL,
    [sDocumentContentType] nvarchar(400) NULL,
    [SolverInstructionsTicketStateId] int NULL,
    [TicketStatusTransitionFormTextBlockId] int NULL,
    [TicketTemplateId] int NULL,
    [Url] nvarchar(max) NULL,
    [UniqueGUID] uniqueidentifier NULL,
    [IsAssetLabel] bit NOT NULL DEFAULT 0,
    [ApprovalItemId] int NULL,
    [ActId] int NULL,
    [mHdTicketNotice] nvarchar(max) NULL,
    CONSTRAINT [PK_tDocument] PRIMARY KEY ([iDocumentId])
);
GO

CREATE TABLE [dbo].[tEmailSignature] (
    [iEmailSignatureId] int IDENTITY(1,1) NOT NULL,
    [EmailSignatureHtml] nvarchar(max) NULL,
    [liEmailSignaturePersonId] int NULL,
    [mEmailSignatureText] nvarchar(max) NULL,
    [sEmailSignature] nvarchar(max) NULL,
    CONSTRAINT [PK_tEmailSignature] PRIMARY KEY ([iEmailSignatureId])
);
GO

CREATE TABLE [dbo].[tEmailTemplate] (
    [id] int IDENTITY(1,1) NOT NULL,
    [mSubject] nvarchar(max) NULL,
    [mTextBody] nvarchar(max) NULL,
    [bActive] bit NOT NULL DEFAULT 0,
    [liHdSectionId] int NULL,
    [sNotificationKind] nvarchar(400) NULL,
    [SamAlertRuleId] int NULL,
    [TransferConfirmAlertRuleId] int NULL,
    CONSTRAINT [PK_tEmailTemplate] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[tIdSeqClass] (
    [liIdSeqId] int NOT NULL,
    -- a sequence's classes, one row each (a null class: all classes); no key, as a sequence holds several
    [liClassId] int NULL
);
GO

CREATE TABLE [dbo].[tLocale] (
    [iLocaleId] int NOT NULL,
    [bLocaleEnabled] bit NOT NULL DEFAULT 0,
    [CultureCode] nvarchar(max) NULL,
    [sLangAbbr] nvarchar(400) NULL,
    [sLocale] nvarchar(400) NULL,
    [Id] int NULL,
    [Abbr] nvarchar(400) NULL,
    [Name] nvarchar(400) NULL,
    CONSTRAINT [PK_tLocale] PRIMARY KEY ([iLocaleId])
);
GO

CREATE TABLE [dbo].[tLocalization] (
    [iLocalizationId] int IDENTITY(1,1) NOT NULL,
    [iLocaleId] int NULL,
    [iRecordId] int NULL,
    [mLocalization] nvarchar(max) NULL,
    [NeedsUpdate] bit NOT NULL DEFAULT 0,
    [sAttribute] nvarchar(400) NULL,
    [sTable] nvarchar(400) NULL,
    [Name] nvarchar(400) NULL,
    CONSTRAINT [PK_tLocalization] PRIMARY KEY ([iLocalizationId])
);
GO

CREATE TABLE [dbo].[tOpeningHours] (
    [iOpeningHoursId] int IDENTITY(1,1) NOT NULL,
    [BankHolidayRegionId] int NULL,
    [sOpeningHours] nvarchar(400) NULL,
    [mDescription] nvarchar(max) NULL,
    [TimeZoneId] int NULL,
    [mNotes] nvarchar(max) NULL,
    -- End of the current opening-hours interval and start of the next (the ticket list's remaining hours read them).
    [ActualOpeningHoursEnd] datetime NULL,
    [NextOpeningHoursStart] datetime NULL,
    CONSTRAINT [PK_tOpeningHours] PRIMARY KEY ([iOpeningHoursId])
);
GO

CREATE TABLE [dbo].[tOpeningHoursCache] (
    [liOpeningHoursId] int NULL,
    [dTo] datetime NULL,
    [dFrom] datetime NULL
);
GO

CREATE TABLE [dbo].[tOpeningHoursException] (
    [iOpeningHoursExceptionId] int IDENTITY(1,1) NOT NULL,
    [dFrom] datetime NULL,
    [dTo] datetime NULL,
    [bOpen] bit NOT NULL DEFAULT 0,
    [mNotes] nvarchar(max) NULL,
    [liOpeningHoursId] int NULL,
    CONSTRAINT [PK_tOpeningHoursException] PRIMARY KEY ([iOpeningHoursExceptionId])
);
GO

CREATE TABLE [dbo].[tPerson] (
    [iPersonId] int IDENTITY(1,1) NOT NULL,
    [sPerson] nvarchar(400) NULL,
    [sPersonLogin] nvarchar(400) NULL,
    [sPersonEmail] nvarchar(400) NULL,
    [sPersonPhone] nvarchar(400) NULL,
    [sPersonPersonalNumber] nvarchar(400) NULL,
    [AzureAdObjectId] nvarchar(400) NULL,
    [AzureAdTenantId] int NULL,
    [bHidden] bit NOT NULL DEFAULT 0,
    [bPersonShared] bit NOT NULL DEFAULT 0,
    [liAccountId] int NULL,
    [mPersonContact] nvarchar(max) NULL,
    [sPersonMobile] nvarchar(400) NULL,
    [sPersonOffice] nvarchar(400) NULL,
    [sPersonDepartment] nvarchar(400) NULL,
    [sPersonWorkPosition] nvarchar(400) NULL,
    [Email2] nvarchar(400) NULL,
    [Phone2] nvarchar(400) NULL,
    [sPersonCompany] nvarchar(400) NULL,
    [PersonPortraitHash] nvarchar(400) NULL,
    [iPersonLocaleId] int NULL,
    [dPersonRemoved] datetime NULL,
    [bPersonAccountDisabled] bit NOT NULL DEFAULT 0,
    [liPersonManagerPersonId] int NULL,
    [bPersonGuest] bit NOT NULL DEFAULT 0,
    [PersonBehaviorId] int NULL,
    [SamAccountName] nvarchar(400) NULL,
    [bPersonSystem] bit NOT NULL DEFAULT 0,
    [TimeZone] nvarchar(400) NULL,
    [liPersonDelegatePersonId] int NULL,
    [sPersonAdGuid] nvarchar(400) NULL,
    [App] bit NOT NULL DEFAULT 0,
    [sPersonAdPath] nvarchar(max) NULL,
    [sPersonSID] nvarchar(400) NULL,
    [IsOutOfOffice] bit NOT NULL DEFAULT 0,
    [dPersonAdCreated] datetime NULL,
    [ImportAdLastFound] datetime NULL,
    [sPersonCountry] nvarchar(400) NULL,
    [sPersonCountryAbbr] nvarchar(400) NULL,
    [sPersonCity] nvarchar(400) NULL,
    [OutOfOfficeSince] datetime NULL,
    [OutOfOfficeUntil] datetime NULL,
    [strPersonEmail] nvarchar(400) NULL,
    [sPersonPswd] nvarchar(400) NULL,
    [sPersonAdName] nvarchar(400) NULL,
    [iPersonCountryCode] int NULL,
    [oPersonSID] varbinary(max) NULL,
    [sPersonPreferredLanguage] nvarchar(400) NULL,
    [sAdDisplayName] nvarchar(400) NULL,
    [sFirstName] nvarchar(400) NULL,
    [sLastName] nvarchar(400) NULL,
    [PersonPortrait] varbinary(max) NULL,
    [PersonPortraitETag] nvarchar(400) NULL,
    [IsSample] bit NOT NULL DEFAULT 0,
    [sPersonAD] nvarchar(400) NULL,
    [dPersonCreated] datetime NULL,
    [sPersonName] nvarchar(400) NULL,
    [sPersonLastName] nvarchar(400) NULL,
    [sPersonUrgentEmail] nvarchar(400) NULL,
    [AadAppClientId] nvarchar(400) NULL,
    [AadAppTenantId] nvarchar(400) NULL,
    [CsNodeId] int NULL,
    [intPersonId] int NULL,
    [IsFromAad] bit NOT NULL DEFAULT 0,
    [LoginUpnOrSan] nvarchar(400) NULL,
    [mPersonNotes] nvarchar(max) NULL,
    [PersonEmail] nvarchar(400) NULL,
    [RefreshToken] nvarchar(max) NULL,
    [TeamsConversationId] nvarchar(400) NULL,
    [TimeZoneWithFallback] nvarchar(400) NULL,
    CONSTRAINT [PK_tPerson] PRIMARY KEY ([iPersonId])
);
GO

CREATE TABLE [dbo].[tPersonCust] (
    [liPersonId] int NOT NULL,
    CONSTRAINT [PK_tPersonCust] PRIMARY KEY ([liPersonId])
);
GO

CREATE TABLE [dbo].[tProperty] (
    [id] int IDENTITY(1,1) NOT NULL,
    [iPropertyValue] int NULL,
    [sProperty] nvarchar(400) NOT NULL,
    [sPropertyValue] nvarchar(max) NULL,
    [bPropertyValue] bit NULL,
    [dPropertyValue] datetime NULL,
    [nPropertyValue] float NULL,
    [mPropertyValue] nvarchar(max) NULL,
    [gPropertyValue] uniqueidentifier NULL,
    CONSTRAINT [UQ_tProperty_sProperty] UNIQUE ([sProperty]),
    CONSTRAINT [PK_tProperty] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[tRole] (
    [iRoleId] int IDENTITY(1,1) NOT NULL,
    [AdCreated] datetime NULL,
    [AdDistributionGroup] bit NOT NULL DEFAULT 0,
    [AdPath] nvarchar(max) NULL,
    [AzureAdObjectId] nvarchar(400) NULL,
    [AzureAdTenantId] int NULL,
    [bRoleEveryone] bit NOT NULL DEFAULT 0,
    [DistributionEmail] nvarchar(400) NULL,
    [dRoleCreated] datetime NULL,
    [IsSample] bit NOT NULL DEFAULT 0,
    [LastImport] datetime NULL,
    [RoleBehaviorId] int NULL,
    [sDesc] nvarchar(400) NULL,
    [sRole] nvarchar(400) NULL,
    [sRoleAdGuid] nvarchar(400) NULL,
    CONSTRAINT [PK_tRole] PRIMARY KEY ([iRoleId])
);
GO

CREATE TABLE [dbo].[tRolePerson] (
    [iRolePersonId] int IDENTITY(1,1) NOT NULL,
    [liRolePersonPersonId] int NULL,
    [liRolePersonRoleId] int NULL,
    [liRolePersonIncludedRoleId] int NULL,
    CONSTRAINT [PK_tRolePerson] PRIMARY KEY ([iRolePersonId])
);
GO

CREATE TABLE [dbo].[tRoleRole] (
    [iRoleRoleId] int IDENTITY(1,1) NOT NULL,
    [liRoleRoleRoleId] int NULL,
    [liRoleRoleMemberRoleId] int NULL,
    CONSTRAINT [PK_tRoleRole] PRIMARY KEY ([iRoleRoleId])
);
GO

CREATE TABLE [dbo].[tRoom] (
    [iRoomId] int IDENTITY(1,1) NOT NULL,
    [sRoom] nvarchar(400) NULL,
    CONSTRAINT [PK_tRoom] PRIMARY KEY ([iRoomId])
);
GO

CREATE TABLE [dbo].[tString] (
    [iStringId] int NOT NULL,
    [mString] nvarchar(max) NULL,
    CONSTRAINT [PK_tString] PRIMARY KEY ([iStringId])
);
GO

CREATE TABLE [dbo].[tTimeOff] (
    [iTimeOffId] int IDENTITY(1,1) NOT NULL,
    [bHalf] bit NOT NULL DEFAULT 0,
    [liPersonId] int NULL,
    [liTimeOffKindId] int NULL,
    [dTimeOff] datetime NULL,
    [mNotes] nvarchar(max) NULL,
    [dCreated] datetime NULL,
    [liCreatedPersonId] int NULL,
    [dModified] datetime NULL,
    [liModifiedPersonId] int NULL,
    CONSTRAINT [PK_tTimeOff] PRIMARY KEY ([iTimeOffId])
);
GO

CREATE TABLE [dbo].[tTimeOffKind] (
    [iTimeOffKindId] int IDENTITY(1,1) NOT NULL,
    [sTimeOffKind] nvarchar(400) NULL,
    CONSTRAINT [PK_tTimeOffKind] PRIMARY KEY ([iTimeOffKindId])
);
GO

CREATE TABLE [dbo].[tWeekOpeningHours] (
    [iWeekOpeningHoursId] int IDENTITY(1,1) NOT NULL,
    [dValidSince] datetime NULL,
    [dInvalidSince] datetime NULL,
    [bSunday] bit NOT NULL DEFAULT 0,
    [bMonday] bit NOT NULL DEFAULT 0,
    [bTuesday] bit NOT NULL DEFAULT 0,
    [bWednesday] bit NOT NULL DEFAULT 0,
    [bThursday] bit NOT NULL DEFAULT 0,
    [bFriday] bit NOT NULL DEFAULT 0,
    [bSaturday] bit NOT NULL DEFAULT 0,
    [liOpeningHoursId] int NULL,
    [nOpeningHour] float NULL,
    [nClosingHour] float NULL,
    CONSTRAINT [PK_tWeekOpeningHours] PRIMARY KEY ([iWeekOpeningHoursId])
);
GO

CREATE TABLE [dbo].[tWorkLoad] (
    [iWorkLoadId] int IDENTITY(1,1) NOT NULL,
    [liPersonId] int NULL,
    [dEnd] datetime NULL,
    [dStart] datetime NULL,
    [iWorkHoursPerDay] int NULL,
    CONSTRAINT [PK_tWorkLoad] PRIMARY KEY ([iWorkLoadId])
);
GO

CREATE TABLE [dbo].[tWorkTime] (
    [iWorkTimeId] int IDENTITY(1,1) NOT NULL,
    [dModified] datetime NULL,
    [liModifiedPersonId] int NULL,
    [mNotes] nvarchar(max) NULL,
    [liPersonId] int NULL,
    [dStart] datetime NULL,
    [dStop] datetime NULL,
    [dStopped] datetime NULL,
    [liStoppedPersonId] int NULL,
    [dCreated] datetime NULL,
    [liCreatedPersonId] int NULL,
    [bIsWorking] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_tWorkTime] PRIMARY KEY ([iWorkTimeId])
);
GO

CREATE TABLE [dbo].[tblCompany] (
    [intCompanyId] int IDENTITY(1,1) NOT NULL,
    [txtName] nvarchar(400) NULL,
    [bolValid] bit NOT NULL DEFAULT 0,
    [VendorCpe] nvarchar(400) NULL,
    [intCompanyUID] int NULL,
    [dteTimeStamp] datetime NULL,
    [txtAddress1] nvarchar(400) NULL,
    [txtAddress2] nvarchar(400) NULL,
    [txtCity] nvarchar(400) NULL,
    [txtZIP] nvarchar(400) NULL,
    [txtState] nvarchar(400) NULL,
    [txtWeb] nvarchar(400) NULL,
    [txtPhone] nvarchar(400) NULL,
    [bolProducer] bit NOT NULL DEFAULT 0,
    [bolReseller] bit NOT NULL DEFAULT 0,
    [bolPrint] bit NOT NULL DEFAULT 0,
    [intFlags] int NULL,
    [txtDescription] nvarchar(max) NULL,
    [txtCertifiedBy] nvarchar(400) NULL,
    [IsVendorCpeManual] bit NOT NULL DEFAULT 0,
    [Name] nvarchar(400) NULL,
    [Certified] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_tblCompany] PRIMARY KEY ([intCompanyId])
);
GO

CREATE TABLE [dbo].[tblIdSeq] (
    [intIdSeqId] int IDENTITY(1,1) NOT NULL,
    [bUse] bit NOT NULL DEFAULT 0,
    [sName] nvarchar(400) NULL,
    [txtPrefix] nvarchar(400) NULL,
    [txtSuffix] nvarchar(400) NULL,
    [NextNumber] nvarchar(400) NULL,
    [liKindId] int NULL,
    [IdSeqTypeId] int NULL,
    CONSTRAINT [PK_tblIdSeq] PRIMARY KEY ([intIdSeqId])
);
GO
