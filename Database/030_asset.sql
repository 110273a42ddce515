-- Asset management: objects (tblNode), classes, properties (tblKind), software library, detection, licences, relations.
-- Written from the columns the code's SQL and table classes use. Apply in file order.

CREATE TABLE [dbo].[AssetAssignmentSettings] (
    [id] tinyint NOT NULL,
    [ConfirmationPrintReportTemplateId] int NULL,
    [GeneratePdfByConfirmation] bit NOT NULL DEFAULT 0,
    [NotificationOfReturnedAssetPrintReportTemplateId] int NULL,
    [NotificationOfReturnedAssetSubject] nvarchar(400) NULL,
    [NotificationOfReturnedAssetText] nvarchar(max) NULL,
    [ReceptionConfirmationSubject] nvarchar(400) NULL,
    [ReceptionConfirmationText] nvarchar(max) NULL,
    [RequireReceptionConfirmation] bit NOT NULL DEFAULT 0,
    [SendNotificationOfReturnedAsset] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_AssetAssignmentSettings] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[AssetCheckSettings] (
    [id] tinyint NOT NULL,
    [AssetConfirmationByResponsibleUsers] bit NOT NULL DEFAULT 0,
    [ConfirmationNotificationSubject] nvarchar(400) NULL,
    [ConfirmationNotificationText] nvarchar(max) NULL,
    [SendNotificationForConfirmation] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_AssetCheckSettings] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[AutomaticMonitorCreation] (
    [Id] tinyint NOT NULL,
    [CreateAnywhere] bit NOT NULL DEFAULT 0,
    [IsEnabled] bit NOT NULL DEFAULT 0,
    [PlaceAlongside] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_AutomaticMonitorCreation] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[AutomaticMonitorCreationException] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [ClassId] int NULL,
    CONSTRAINT [PK_AutomaticMonitorCreationException] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[AutomaticMonitorCreationScope] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [ParentNodeId] int NULL,
    CONSTRAINT [PK_AutomaticMonitorCreationScope] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[ClassKind] (
    [KindId] int NULL,
    [ClassId] int NULL
);
GO

CREATE TABLE [dbo].[DetRegUninstall] (
    [DetectId] int NULL,
    [RegUninstallId] int NULL,
    [InstallDate] nvarchar(400) NULL,
    [ProductID] nvarchar(400) NULL,
    [CD_KEY] nvarchar(400) NULL,
    [DigitalProductId] int NULL,
    [InstallLocation] nvarchar(400) NULL,
    [InstallSource] nvarchar(400) NULL,
    [ModifyPath] nvarchar(max) NULL,
    [EstimatedSize] int NULL,
    [NoRepair] bit NOT NULL DEFAULT 0,
    [NoModify] bit NOT NULL DEFAULT 0,
    [NoRemove] bit NOT NULL DEFAULT 0,
    [Readme] nvarchar(400) NULL,
    [UninstallString] nvarchar(400) NULL,
    [ALC_ProductPath] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[DetectMethod] (
    [id] int NOT NULL,
    [Name] nvarchar(400) NULL,
    [BehaviorId] int NULL,
    CONSTRAINT [PK_DetectMethod] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[DetectProfile] (
    [id] int IDENTITY(1,1) NOT NULL,
    [DefaultProfile] bit NOT NULL DEFAULT 0,
    [ProfileName] nvarchar(400) NULL,
    [DetectPeriod] int NULL,
    [SwMethodId] int NULL,
    [SwIsFull] bit NOT NULL DEFAULT 0,
    [HwMethodId] int NULL,
    [IsHwAndSwSettingsCommon] bit NOT NULL DEFAULT 0,
    [CommonMethodId] int NULL,
    [DetectHw] bit NOT NULL DEFAULT 0,
    [DetectSw] bit NOT NULL DEFAULT 0,
    [SwIncludeFiles] nvarchar(255) NULL,
    [SwExcludeFiles] nvarchar(255) NULL,
    CONSTRAINT [PK_DetectProfile] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[KindDataType] (
    [KindDataTypeId] int NOT NULL,
    [DataTypeName] nvarchar(400) NULL,
    CONSTRAINT [PK_KindDataType] PRIMARY KEY ([KindDataTypeId])
);
GO

CREATE TABLE [dbo].[KindRight] (
    [id] int IDENTITY(1,1) NOT NULL,
    [KindId] int NULL,
    [ClassId] int NULL,
    [CanRead] bit NOT NULL DEFAULT 0,
    [RoleId] int NULL,
    [CanModify] bit NULL DEFAULT 0,
    [ADGroupName] nvarchar(400) NULL,
    [bolApproveReserveResolve] bit NOT NULL DEFAULT 0,
    [bolMyRequestsWithPriorityCanSelect] bit NOT NULL DEFAULT 0,
    [intWorkGroupType] int NULL,
    [KindDataType] nvarchar(400) NULL,
    [KindRightId] int NULL,
    [Order] int NULL,
    [PrecisionOrEditorHeight] nvarchar(400) NULL,
    [ReadOnlyInForm] bit NOT NULL DEFAULT 0,
    [RequiredGlobalRole] nvarchar(400) NULL,
    [RequiredGlobalRoleId] int NULL,
    [RequiredGlobalRoleName] nvarchar(400) NULL,
    [RequiredKind] nvarchar(400) NULL,
    [RequiredKindId] int NULL,
    [RequiredKindName] nvarchar(400) NULL,
    [RequiredRoleClass] nvarchar(400) NULL,
    [RequiredRoleClassId] int NULL,
    [RequiredRoleClassName] nvarchar(400) NULL,
    [RequiredRoleInClass] nvarchar(400) NULL,
    [RequiredRoleInClassId] int NULL,
    [RequiredRoleInClassName] nvarchar(400) NULL,
    [RequiredRoleOption] nvarchar(400) NULL,
    [RoleAccessLevel] nvarchar(400) NULL,
    [RoleType] nvarchar(400) NULL,
    [RuleActionLog] nvarchar(400) NULL,
    [RuleApplyFrom] nvarchar(400) NULL,
    [RuleDescription] nvarchar(max) NULL,
    [RuleId] int NULL,
    [SelectOnly] bit NOT NULL DEFAULT 0,
    [SortText] nvarchar(max) NULL,
    [SystemCodeIdentifier] nvarchar(400) NULL,
    [TextTypeSearchOperatorId] int NULL,
    [txtRoleName] nvarchar(max) NULL,
    [TypeSearchCountChars] nvarchar(400) NULL,
    [ValueKindIdMimerexWorkGroup] nvarchar(400) NULL,
    [ValueList] nvarchar(400) NULL,
    CONSTRAINT [PK_KindRight] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[LibraryIcon] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(400) NULL,
    [Content] varbinary(max) NULL,
    [SystemIcon] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_LibraryIcon] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[LicDowngrade] (
    [Desc] nvarchar(400) NULL,
    [ProductId] int NULL,
    [LicHistId] int NULL
);
GO

CREATE TABLE [dbo].[LicHistCust] (
    [LicHistId] int NOT NULL,
    CONSTRAINT [PK_LicHistCust] PRIMARY KEY ([LicHistId])
);
GO

CREATE TABLE [dbo].[LicHistDocument] (
    [LicHistId] int NULL,
    [AMDocumentId] int NULL
);
GO

CREATE TABLE [dbo].[LicHistItemAssign] (
    [LicHistItemId] int NULL,
    [LicInfo] nvarchar(400) NULL,
    [ItemInfo] nvarchar(400) NULL,
    [DestNodeId] int NULL,
    [SrcNodeId] int NULL,
    [AssignedDate] datetime NULL,
    [LicHistId] int NULL,
    [AssignedPersonId] int NULL
);
GO

CREATE TABLE [dbo].[LicHistLogKind] (
    [id] int NOT NULL,
    [MsgTemplate] nvarchar(max) NULL,
    CONSTRAINT [PK_LicHistLogKind] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[LicHistRelation] (
    [id] int IDENTITY(1,1) NOT NULL,
    [LicHistRelationTypeId] int NULL,
    [BeginLicHistId] int NULL,
    [EndLicHistId] int NULL,
    [ModifiedDate] datetime NULL,
    [ModifiedByPersonId] int NULL,
    CONSTRAINT [PK_LicHistRelation] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[LicHistRelationType] (
    [id] int NOT NULL,
    [RelationName] nvarchar(400) NULL,
    [RelationTypeId] int NULL,
    [Name] nvarchar(400) NULL,
    [BeginName] nvarchar(400) NULL,
    [EndName] nvarchar(400) NULL,
    [Directional] bit NOT NULL DEFAULT 0,
    [OneToMany] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_LicHistRelationType] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[LicKind] (
    [id] int NOT NULL,
    [Name] nvarchar(400) NULL,
    [LicKind] nvarchar(400) NULL,
    CONSTRAINT [PK_LicKind] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[LicProductCoverage] (
    [ProductPackId] int NULL,
    [ProductId] int NULL,
    [LicHistId] int NULL,
    [ComputerId] int NULL,
    [intLicHistItemId] int NULL,
    [LicProductId] int NULL,
    [txtMemo] nvarchar(400) NULL,
    [intLicHistId] int NULL,
    [LicensesCount] int NULL,
    [NodeId] int NULL
);
GO

CREATE TABLE [dbo].[LicRight] (
    [id] int IDENTITY(1,1) NOT NULL,
    [CanModify] tinyint NULL,
    [CanRead] tinyint NULL,
    [NodeId] int NULL,
    [PersonId] int NULL,
    [RoleId] int NULL,
    CONSTRAINT [PK_LicRight] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[LicType] (
    [id] int NOT NULL,
    [Name] nvarchar(400) NULL,
    [LicType] nvarchar(400) NULL,
    CONSTRAINT [PK_LicType] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[MediaLend] (
    [MediaId] int NULL,
    [lintPersonNodeId] int NULL,
    [dteLended] datetime NULL,
    [liLendingPersonId] int NULL,
    [dteReturned] datetime NULL,
    [liAcceptingPersonId] int NULL
);
GO

CREATE TABLE [dbo].[NodeColumnInheritance] (
    [NodeId] int NULL,
    [KindId] int NULL,
    [InheritedFromNodeId] int NULL
);
GO

CREATE TABLE [dbo].[NodeCust] (
    [NodeId] int NOT NULL,
    [PersonResponsibleForAsset] nvarchar(400) NULL,
    [Hostname] nvarchar(400) NULL,
    [SerialNumber] nvarchar(400) NULL,
    [StatusAssetAssignment] nvarchar(400) NULL,
    [StatusAssetCheck] nvarchar(400) NULL,
    [OrganizationName] nvarchar(400) NULL,
    [InventoryNumber] nvarchar(400) NULL,
    [AssetNumber] nvarchar(400) NULL,
    [AdGuid] nvarchar(400) NULL,
    [User] nvarchar(400) NULL,
    [PersonalNumber] nvarchar(400) NULL,
    [BiosSerialNumber] nvarchar(400) NULL,
    [Email] nvarchar(400) NULL,
    [Name] nvarchar(400) NULL,
    [IntuneLastCheckIn] datetime NULL,
    [Location] nvarchar(400) NULL,
    [IntuneDeviceId] nvarchar(400) NULL,
    [AccountIsDisabled] bit NOT NULL DEFAULT 0,
    [Order] int NULL,
    [CommentForRecipientAssetAssignment] nvarchar(400) NULL,
    [UserName] nvarchar(400) NULL,
    [TotalAssetValue] nvarchar(max) NULL,
    [Availability] nvarchar(400) NULL,
    [Confidentiality] nvarchar(400) NULL,
    [Integrity] nvarchar(400) NULL,
    [Address] nvarchar(400) NULL,
    [NoteForAdministratorAssetCheck] nvarchar(400) NULL,
    [ReasonForNotBeingFoundAssetCheck] nvarchar(400) NULL,
    [LastImportedFromAd] nvarchar(400) NULL,
    [MimerexAgentDeviceId] nvarchar(400) NULL,
    [Ownership] nvarchar(400) NULL,
    [RiskLevel] int NULL,
    [CostCenter] nvarchar(400) NULL,
    [Street] nvarchar(400) NULL,
    [City] nvarchar(400) NULL,
    [StateOrProvince] nvarchar(400) NULL,
    [Country] nvarchar(400) NULL,
    [Currency] nvarchar(400) NULL,
    [Manufacturer] nvarchar(400) NULL,
    [Model] nvarchar(400) NULL,
    [MacAddresses] nvarchar(400) NULL,
    [CiscoMerakiDeviceId] nvarchar(400) NULL,
    [AssetCheckDate] datetime NULL,
    [Price] nvarchar(400) NULL,
    [PartNumber] nvarchar(400) NULL,
    [Phone] nvarchar(400) NULL,
    [Website] nvarchar(400) NULL,
    [UserUpn] nvarchar(400) NULL,
    [DnsDomain] nvarchar(400) NULL,
    [AssetCyberSecurityCategory] nvarchar(400) NULL,
    [HiddenProperties] nvarchar(400) NULL,
    [UserGroups] nvarchar(400) NULL,
    [Department] nvarchar(400) NULL,
    [Position] int NULL,
    [Office] nvarchar(400) NULL,
    [Company] nvarchar(400) NULL,
    [NumberOfPhysicalCpuCores] nvarchar(400) NULL,
    [Main] bit NOT NULL DEFAULT 0,
    [OperatingSystem] nvarchar(400) NULL,
    [DefaultIncidentService] int NULL,
    [DefaultIncidentSla] int NULL,
    [Room] nvarchar(400) NULL,
    [ResourceGroup] nvarchar(400) NULL,
    [AzureSqlServer] nvarchar(400) NULL,
    [AzureSqlDatabase] nvarchar(400) NULL,
    [Supplier] nvarchar(400) NULL,
    [PurchaseDate] datetime NULL,
    [Description] nvarchar(400) NULL,
    [WarrantyUntil] datetime NULL,
    CONSTRAINT [PK_NodeCust] PRIMARY KEY ([NodeId])
);
GO

CREATE TABLE [dbo].[NodeDocument] (
    [lintNodeId] int NULL,
    [RemovedDate] datetime NULL,
    [AMDocumentId] int NULL,
    [RemovedByPersonId] int NULL
);
GO

CREATE TABLE [dbo].[NodeHealthStatus] (
    [id] int NOT NULL,
    [Description] nvarchar(max) NULL,
    CONSTRAINT [PK_NodeHealthStatus] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[NodeHealthStatusLoc] (
    [Description] nvarchar(max) NULL,
    [NodeHealthStatusId] int NULL,
    [LocaleId] int NULL
);
GO

CREATE TABLE [dbo].[NodeRelation] (
    [id] int IDENTITY(1,1) NOT NULL,
    [BeginNodeId] int NULL,
    [EndNodeId] int NULL,
    [CreatedByPersonId] int NULL,
    [CreatedDate] datetime NULL,
    [NodeRelationTypeId] int NULL,
    [RemovedByPersonId] int NULL,
    [RemovedDate] datetime NULL,
    [RequiredRelationFieldAlert] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_NodeRelation] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[NodeRelationCust] (
    [NodeRelationId] int NOT NULL,
    [ThreatOccurrenceLikelihood] nvarchar(400) NULL,
    [ProbabilityOfVulnerabilityBeingExploited] nvarchar(400) NULL,
    [RiskLevel] int NULL,
    [Separator] nvarchar(400) NULL,
    CONSTRAINT [PK_NodeRelationCust] PRIMARY KEY ([NodeRelationId])
);
GO

CREATE TABLE [dbo].[NodeRelationCustChange] (
    [PersonId] int NULL,
    [ChangeDate] datetime NULL,
    [NodeRelationId] int NULL,
    [ColumnId] int NULL,
    [ValueOldNvarchar] nvarchar(400) NULL,
    [ValueOldInt] nvarchar(400) NULL,
    [ValueOldFloat] nvarchar(400) NULL,
    [ValueOldDate] datetime NULL,
    [ValueOldDateTime] datetime NULL,
    [ValueOldBit] nvarchar(400) NULL,
    [ValueNewNvarchar] nvarchar(400) NULL,
    [ValueNewInt] nvarchar(400) NULL,
    [ValueNewFloat] nvarchar(400) NULL,
    [ValueNewDate] datetime NULL,
    [ValueNewDateTime] datetime NULL,
    [ValueNewBit] nvarchar(400) NULL
);
GO

CREATE TABLE [dbo].[NodeRelationType] (
    [id] int IDENTITY(1,1) NOT NULL,
    [BeginName] nvarchar(400) NULL,
    [EndName] nvarchar(400) NULL,
    [NodeRelationTypeBehaviorId] int NULL,
    [Directional] bit NOT NULL DEFAULT 0,
    [DeterminesParametersOfCybersecurity] bit NOT NULL DEFAULT 0,
    [LineStyle] nvarchar(400) NULL,
    [LineColor] nvarchar(400) NULL,
    [AffectsNodeHealth] bit NOT NULL DEFAULT 0,
    [RelationName] nvarchar(400) NULL,
    [OneToMany] bit NOT NULL DEFAULT 0,
    [RelationTypeId] int NULL,
    [CreatedByPersonId] int NULL,
    [CreatedOnDateTime] datetime NULL,
    [InterfaceOrder] int NULL,
    [ModifiedByPersonId] int NULL,
    [ModifiedOnDateTime] datetime NULL,
    [NodeRelationTypeBehavior] nvarchar(400) NULL,
    [NodeRelationTypeSensor] nvarchar(400) NULL,
    [ValidForClasses] nvarchar(400) NULL,
    [Validon] datetime NULL,
    [ValidOnAlertMessage] nvarchar(max) NULL,
    [Version] int NULL,
    [Cyclic] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_NodeRelationType] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[NodeRelationTypeBehavior] (
    [id] int NOT NULL,
    CONSTRAINT [PK_NodeRelationTypeBehavior] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[NodeRelationTypeColumn] (
    [ColumnId] int NULL,
    [IsMandatory] bit NOT NULL DEFAULT 0,
    [NodeRelationTypeId] int NULL
);
GO

CREATE TABLE [dbo].[ObjectEmbedding] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [DescriptionVector] vector(1536) NULL,
    [EmbeddingModelId] int NULL,
    [DescriptionTime] datetime NULL,
    CONSTRAINT [PK_ObjectEmbedding] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[ObjectRule] (
    [id] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(400) NULL,
    [Description] nvarchar(max) NULL,
    [Condition] nvarchar(400) NULL,
    [ToObjectTypeId] int NULL,
    [ToObjectId] int NULL,
    [IsEnabled] bit NOT NULL DEFAULT 0,
    [Order] int NULL,
    [MimerexModuleId] int NULL,
    [Removed] datetime NULL,
    [Error] nvarchar(400) NULL,
    CONSTRAINT [PK_ObjectRule] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[ObjectRuleMapping] (
    [ObjectRuleId] int NULL,
    [FromAllObjects] bit NOT NULL DEFAULT 0,
    [ObjectsOfAllTypes] bit NOT NULL DEFAULT 0,
    [FromObjectId] int NULL,
    [FromObjectTypeId] int NULL,
    [ObjectsOfTypeId] int NULL
);
GO

CREATE TABLE [dbo].[ProductCust] (
    [ProductId] int NOT NULL,
    CONSTRAINT [PK_ProductCust] PRIMARY KEY ([ProductId])
);
GO

CREATE TABLE [dbo].[ProductState] (
    [id] int NOT NULL,
    [Name] nvarchar(400) NULL,
    [ProductState] nvarchar(400) NULL,
    CONSTRAINT [PK_ProductState] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[ProfileValue] (
    [StringValue] nvarchar(max) NULL,
    [IntValue] int NULL,
    [PersonId] int NULL,
    [ValueName] nvarchar(400) NULL,
    [Backup] bit NOT NULL DEFAULT 0
);
GO

CREATE TABLE [dbo].[PropertyRight] (
    [ClassId] int NULL,
    [KindId] int NULL,
    [ColumnName] nvarchar(128) NULL
);
GO

CREATE TABLE [dbo].[RequiredClassKind] (
    [ClassId] int NULL,
    [KindId] int NULL
);
GO

CREATE TABLE [dbo].[ReturnedAsset] (
    [id] int IDENTITY(1,1) NOT NULL,
    [AuthorPersonId] int NULL,
    [ChangeDate] datetime NULL,
    [NodeId] int NULL,
    [FromPersonId] int NULL,
    CONSTRAINT [PK_ReturnedAsset] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[SamAlert] (
    [id] int IDENTITY(1,1) NOT NULL,
    [ProductId] int NULL,
    [ComputerId] int NULL,
    [SentDate] datetime NULL,
    [SamAlertRuleId] int NULL,
    [SequenceNum] nvarchar(400) NULL,
    [Recipients] nvarchar(400) NULL,
    [ResolvedDate] datetime NULL,
    [A1SentDate] datetime NULL,
    [A2SentDate] datetime NULL,
    [A3SentDate] datetime NULL,
    [AlertNum] int NULL,
    [AlternateApprovedProduct] nvarchar(400) NULL,
    [Computer] nvarchar(400) NULL,
    [PersonEmail] nvarchar(400) NULL,
    [Product] nvarchar(400) NULL,
    [SuperiorEmail] nvarchar(400) NULL,
    [SwManager] nvarchar(400) NULL,
    [User] nvarchar(400) NULL,
    CONSTRAINT [PK_SamAlert] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[SamAlertConfig] (
    [RepeatLastAlertAfterDays] nvarchar(400) NULL,
    [MaxDetectAgeDays] nvarchar(400) NULL,
    [CheckingDetectPeriod] nvarchar(400) NULL,
    [SendTimeHour] float NOT NULL DEFAULT 0
);
GO

CREATE TABLE [dbo].[SamAlertRule] (
    [id] int IDENTITY(1,1) NOT NULL,
    [AlertAfterDays] nvarchar(400) NULL,
    [AlertSwManager] nvarchar(400) NULL,
    [AlertSuperior] nvarchar(400) NULL,
    [AlertRoleId] int NULL,
    [Active] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_SamAlertRule] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[SamType] (
    [id] int NOT NULL,
    [Name] nvarchar(400) NULL,
    CONSTRAINT [PK_SamType] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[ScannerPropertyLockout] (
    [id] int IDENTITY(1,1) NOT NULL,
    [LockingKindId] int NULL,
    [ClassId] int NULL,
    [LockedKindId] int NULL,
    [ScannerId] int NULL,
    CONSTRAINT [PK_ScannerPropertyLockout] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[ServiceEmbedding] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [PresentFlag] int NULL,
    [EmbeddingModelId] int NULL,
    [DescriptionVector] vector(1536) NULL,
    [CommunicationTime] datetime NULL,
    [DescriptionTime] datetime NULL,
    CONSTRAINT [PK_ServiceEmbedding] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[SnmpDeviceTypeMap] (
    [id] int IDENTITY(1,1) NOT NULL,
    [Total] int NULL,
    [ClassId] int NULL,
    CONSTRAINT [PK_SnmpDeviceTypeMap] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[SwItemKind] (
    [id] int NOT NULL,
    [Kind] nvarchar(400) NULL,
    [sInstalledPerson] nvarchar(400) NULL,
    [sLicenseStatus] nvarchar(400) NULL,
    [sProfileStatus] nvarchar(400) NULL,
    [bError] bit NOT NULL DEFAULT 0,
    [sErrorMsg] nvarchar(400) NULL,
    [sLicenceNote] nvarchar(max) NULL,
    CONSTRAINT [PK_SwItemKind] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TransferConfirmAlert] (
    [id] int IDENTITY(1,1) NOT NULL,
    [DocumentId] int NULL,
    [RuleId] int NULL,
    [PersonId] int NULL,
    [SentDate] datetime NULL,
    CONSTRAINT [PK_TransferConfirmAlert] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TransferConfirmAlertConfig] (
    [SendTimeHour] float NOT NULL DEFAULT 0,
    [RepeatTeamAlertAfterDays] int NULL,
    [RequireUserAuthentication] bit NOT NULL DEFAULT 0
);
GO

CREATE TABLE [dbo].[TransferConfirmAlertRule] (
    [id] int IDENTITY(1,1) NOT NULL,
    [Active] bit NOT NULL DEFAULT 0,
    [AfterDays] int NULL,
    [Team] int NULL,
    [RepeatUntilAccepted] bit NOT NULL DEFAULT 0,
    [RepeatAfterDays] int NULL,
    [Subject] nvarchar(max) NULL,
    [Text] nvarchar(max) NULL,
    [Rule] int NULL,
    [AlertAfterDays] int NULL,
    [AlertRoleId] int NULL,
    CONSTRAINT [PK_TransferConfirmAlertRule] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[TransferConfirmType] (
    [id] int NOT NULL,
    [Name] nvarchar(400) NULL,
    CONSTRAINT [PK_TransferConfirmType] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[tNodeProduct] (
    [liNodeId] int NOT NULL,
    [liProductId] int NULL,
    [liSwPresenceId] int NULL,
    CONSTRAINT [PK_tNodeProduct] PRIMARY KEY ([liNodeId])
);
GO

CREATE TABLE [dbo].[tSwLibAddUnknown] (
    [iSwLibAddUnknownId] int IDENTITY(1,1) NOT NULL,
    [dCreated] datetime NULL,
    [liCreatedPersonId] int NULL,
    [bInform] bit NOT NULL DEFAULT 0,
    [oAttachment] varbinary(max) NULL,
    [sAttachmentName] nvarchar(400) NULL,
    [sEmail] nvarchar(400) NULL,
    [Comments] nvarchar(max) NULL,
    [IsSwScanIssue] bit NOT NULL DEFAULT 0,
    [liProductId] int NULL,
    [dNextTry] datetime NULL,
    [iNewProductUID] int NULL,
    [iRequestUID] int NULL,
    CONSTRAINT [PK_tSwLibAddUnknown] PRIMARY KEY ([iSwLibAddUnknownId])
);
GO

CREATE TABLE [dbo].[tSwPresence] (
    [iSwPresenceId] int NOT NULL,
    [sSwPresence] nvarchar(400) NULL,
    CONSTRAINT [PK_tSwPresence] PRIMARY KEY ([iSwPresenceId])
);
GO

CREATE TABLE [dbo].[tSwProfile] (
    [iSwProfileId] int IDENTITY(1,1) NOT NULL,
    [bMemberSwProfile] bit NOT NULL DEFAULT 0,
    [mDescription] nvarchar(max) NULL,
    [mNotes] nvarchar(max) NULL,
    [sSwProfile] nvarchar(400) NULL,
    [sIcon] nvarchar(400) NULL,
    CONSTRAINT [PK_tSwProfile] PRIMARY KEY ([iSwProfileId])
);
GO

CREATE TABLE [dbo].[tSwProfileProduct] (
    [liProductId] int NOT NULL,
    [liSwProfileId] int NOT NULL,
    [liMemberSwProfileId] int NULL,
    [liSwPresenceId] int NULL,
    CONSTRAINT [PK_tSwProfileProduct] PRIMARY KEY ([liProductId], [liSwProfileId])
);
GO

CREATE TABLE [dbo].[tSwProfileSwProfile] (
    [liSwProfileId] int NOT NULL,
    [liMemberSwProfileId] int NULL,
    CONSTRAINT [PK_tSwProfileSwProfile] PRIMARY KEY ([liSwProfileId])
);
GO

CREATE TABLE [dbo].[tblADMap] (
    [txtADAttr] nvarchar(400) NULL,
    [bolKey] bit NOT NULL DEFAULT 0,
    [lintKindId] int NULL,
    [lintClassId] int NULL
);
GO

CREATE TABLE [dbo].[tblClass] (
    [intClassId] int NOT NULL,
    [bComputer] bit NOT NULL DEFAULT 0,
    [DefaultObjectTemplateNodeId] int NULL,
    [ObjectNameTemplate] nvarchar(max) NULL,
    CONSTRAINT [PK_tblClass] PRIMARY KEY ([intClassId])
);
GO

CREATE TABLE [dbo].[tblComputerIdClass] (
    [lintClassId] int NULL
);
GO

CREATE TABLE [dbo].[tblCsNode] (
    [intCsNodeId] int IDENTITY(1,1) NOT NULL,
    [intCsNodePersonId] int NULL,
    CONSTRAINT [PK_tblCsNode] PRIMARY KEY ([intCsNodeId])
);
GO

CREATE TABLE [dbo].[tblDetFile] (
    [lintDetectId] int NULL,
    [lintFileId] int NULL,
    [txtFolderPath] nvarchar(max) NULL,
    [dteCreated] datetime NULL,
    [dteAccessed] datetime NULL,
    [dteModified] datetime NULL,
    [intAttribs] int NULL,
    [LastRun] datetime NULL,
    [RunCount] int NULL
);
GO

CREATE TABLE [dbo].[tblDetect] (
    [intDetectId] int IDENTITY(1,1) NOT NULL,
    [lintComputerNodeId] int NULL,
    [lintDetectKindId] int NULL,
    [lintDetectStatusId] int NULL,
    [dteRqCreated] datetime NULL,
    [liRqCreatedPersonId] int NULL,
    [dteCreated] datetime NULL,
    [dteImported] datetime NULL,
    [DetectSourceMethod] nvarchar(400) NULL,
    [ManualRq] nvarchar(400) NULL,
    [dUpdated] datetime NULL,
    CONSTRAINT [PK_tblDetect] PRIMARY KEY ([intDetectId])
);
GO

CREATE TABLE [dbo].[tblDetectAction] (
    [intDetectActionId] int IDENTITY(1,1) NOT NULL,
    [lintDetectId] int NULL,
    [ManualRq] nvarchar(400) NULL,
    [lintDetectActionKindId] int NULL,
    CONSTRAINT [PK_tblDetectAction] PRIMARY KEY ([intDetectActionId])
);
GO

CREATE TABLE [dbo].[tblDetectOpts] (
    [bolUpdate] bit NOT NULL DEFAULT 0,
    [lintDetectId] int NULL,
    [lintComputerNodeId] int NULL,
    [lintDetectMethodId] int NULL,
    [lintDetectKindId] int NULL,
    [bolSwFull] bit NOT NULL DEFAULT 0,
    [txtSwInclude] nvarchar(400) NULL,
    [txtSwExclude] nvarchar(400) NULL,
    [intDetectPeriod] int NULL
);
GO

CREATE TABLE [dbo].[tblDict] (
    [intDictId] int IDENTITY(1,1) NOT NULL,
    [txtText] nvarchar(max) NULL,
    [lintClassId] int NULL,
    [lintDocumentKindId] int NULL,
    [lintProductTypeId] int NULL,
    [lintNameLangId] int NULL,
    [lintMediaTypeId] int NULL,
    [lintAllClassObjId] int NULL,
    [lintDiaryKindId] int NULL,
    [iLicErrMsgId] int NULL,
    [iSwProfErrMsgId] int NULL,
    [iLicenseStatusId] int NULL,
    [liSwPresenceId] int NULL,
    [lintPropEditMsgId] int NULL,
    [lintHistoryFlags] int NULL,
    [lintInstallMsgId] int NULL,
    [lintLendSubjId] int NULL,
    [lintLendMsgId] int NULL,
    CONSTRAINT [PK_tblDict] PRIMARY KEY ([intDictId])
);
GO

CREATE TABLE [dbo].[tblDocument] (
    [id] int IDENTITY(1,1) NOT NULL,
    [CreatedDate] datetime NOT NULL DEFAULT GETUTCDATE(),
    [DocumentFolderId] int NULL,
    [dteRemoved] datetime NULL,
    [GiverFlags] int NULL,
    [HtmlText] nvarchar(max) NULL,
    [IdNumber] nvarchar(400) NULL,
    [IssuedDate] datetime NULL,
    [liCreatedPersonId] int NULL,
    [lintDestNodeId] int NULL,
    [lintDocumentKindId] int NULL,
    [lintResellerCompanyId] int NULL,
    [lintSrcNodeId] int NULL,
    [liRemovedPersonId] int NULL,
    [Name] nvarchar(400) NULL,
    [ReceiverFlags] int NULL,
    [SignComputer] nvarchar(400) NULL,
    [SignDate] datetime NULL,
    [SignedBy] nvarchar(400) NULL,
    [SignPersonId] int NULL,
    [SummaryProtocol] bit NOT NULL DEFAULT 0,
    [TransferConfirmTypeId] int NULL,
    [txtIdNumber2] nvarchar(max) NULL,
    [txtMemo] nvarchar(max) NULL,
    CONSTRAINT [PK_tblDocument] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[tblFile] (
    [intFileId] int IDENTITY(1,1) NOT NULL,
    [txtName] nvarchar(400) NULL,
    [txtExt] nvarchar(400) NULL,
    [intSize] int NULL,
    [Hash] varbinary(max) NULL,
    [ProductId] int NULL,
    [FileImageId] int NULL,
    [OriginalProductId] int NULL,
    [EvalSwLibDate] datetime NULL,
    CONSTRAINT [PK_tblFile] PRIMARY KEY ([intFileId])
);
GO

CREATE TABLE [dbo].[tblFileImage] (
    [intFileImageId] int IDENTITY(1,1) NOT NULL,
    [bolValid] bit NOT NULL DEFAULT 0,
    [lintProductId] int NULL,
    [bolProductKey] bit NOT NULL DEFAULT 0,
    [dteTimeStamp] datetime NULL,
    [txtCertifiedBy] nvarchar(400) NULL,
    [txtName] nvarchar(400) NULL,
    [txtExt] nvarchar(400) NULL,
    [intSize] int NULL,
    [intLanguage] int NULL,
    [intCodePage] int NULL,
    [txtComments] nvarchar(max) NULL,
    [txtCompanyName] nvarchar(400) NULL,
    [txtFileDescription] nvarchar(max) NULL,
    [txtFileVersion] nvarchar(400) NULL,
    [txtInternalName] nvarchar(400) NULL,
    [txtLegalCopyright] nvarchar(400) NULL,
    [txtLegalTrademarks] nvarchar(400) NULL,
    [txtOriginalFilename] nvarchar(400) NULL,
    [txtProductName] nvarchar(400) NULL,
    [txtProductVersion] nvarchar(400) NULL,
    [txtPrivateBuild] nvarchar(400) NULL,
    [txtSpecialBuild] nvarchar(400) NULL,
    [intOrder] int NULL,
    [intFlags] int NULL,
    [intFileImageUID] int NULL,
    [intFileVersionMSLo] int NULL,
    [intFileVersionMSHi] int NULL,
    [intFileVersionLSLo] int NULL,
    [intFileVersionLSHi] int NULL,
    [intProductVersionMSLo] int NULL,
    [intProductVersionMSHi] int NULL,
    [intProductVersionLSLo] int NULL,
    [intProductVersionLSHi] int NULL,
    [ProductName] nvarchar(400) NULL,
    [ProductVersion] nvarchar(400) NULL,
    [FileDescription] nvarchar(max) NULL,
    [Comments] nvarchar(max) NULL,
    [FileVersion] nvarchar(400) NULL,
    [bIgnore] bit NOT NULL DEFAULT 0,
    [FileId] int NULL,
    [intDays] int NULL,
    [intFileImageId2] int NULL,
    [intFilesCount] int NULL,
    [lintSkippedId] int NULL,
    [lintUseTypeId] int NULL,
    [MD5] nvarchar(400) NULL,
    [NidParentProduct] nvarchar(400) NULL,
    [txtDeviceName] nvarchar(max) NULL,
    [txtHostName] nvarchar(max) NULL,
    [txtLastUser] nvarchar(max) NULL,
    [txtNodeStatus] nvarchar(max) NULL,
    [txtPath] nvarchar(max) NULL,
    [txtSource] nvarchar(max) NULL,
    CONSTRAINT [PK_tblFileImage] PRIMARY KEY ([intFileImageId])
);
GO

CREATE TABLE [dbo].[tblFileStringInfo] (
    [lintFileId] int NULL,
    [intLanguage] int NULL,
    [intCodePage] int NULL,
    [txtComments] nvarchar(max) NULL,
    [txtCompanyName] nvarchar(400) NULL,
    [txtFileDescription] nvarchar(max) NULL,
    [txtFileVersion] nvarchar(400) NULL,
    [txtInternalName] nvarchar(400) NULL,
    [txtLegalCopyright] nvarchar(400) NULL,
    [txtLegalTrademarks] nvarchar(400) NULL,
    [txtOriginalFilename] nvarchar(400) NULL,
    [txtPrivateBuild] nvarchar(400) NULL,
    [txtProductName] nvarchar(400) NULL,
    [txtProductVersion] nvarchar(400) NULL,
    [txtSpecialBuild] nvarchar(400) NULL
);
GO

CREATE TABLE [dbo].[tblFileVerInfo] (
    [lintFileId] int NULL,
    [intFileVersionMS] int NULL,
    [intFileVersionLS] int NULL,
    [intProductVersionMS] int NULL,
    [intProductVersionLS] int NULL,
    [intFileFlagsMask] int NULL,
    [intFileFlags] int NULL,
    [intFileOS] int NULL,
    [intFileType] int NULL,
    [intFileSubtype] int NULL,
    [intFileDateMS] int NULL,
    [intFileDateLS] int NULL
);
GO

CREATE TABLE [dbo].[tblHistory] (
    [intHistoryId] int IDENTITY(1,1) NOT NULL,
    [intFlags] int NULL,
    [dteDateTime] datetime NULL,
    [lintNodeId] int NULL,
    [lintOpNodeId] int NULL,
    [lintOp2NodeId] int NULL,
    [txtOpNodeName] nvarchar(400) NULL,
    [txtOp2NodeName] nvarchar(400) NULL,
    [lintDetectId] int NULL,
    [liPersonId] int NULL,
    [RemovedDate] datetime NULL,
    [RemovedByPersonId] int NULL,
    [ObjectRuleId] int NULL,
    CONSTRAINT [PK_tblHistory] PRIMARY KEY ([intHistoryId])
);
GO

CREATE TABLE [dbo].[tblIcon] (
    [intIconId] int IDENTITY(1,1) NOT NULL,
    [Svg] varbinary(max) NULL,
    [txtDesc] nvarchar(400) NULL,
    [uid] nvarchar(400) NULL,
    CONSTRAINT [PK_tblIcon] PRIMARY KEY ([intIconId])
);
GO

CREATE TABLE [dbo].[tblInstHist] (
    [intInstHistId] int IDENTITY(1,1) NOT NULL,
    [lintProductId] int NULL,
    [lintComputerNodeId] int NULL,
    [Uninstalled] datetime NULL,
    [dteInstallDetected] datetime NULL,
    [liInstalledPersonId] int NULL,
    [dteUninstalled] datetime NULL,
    [dteUninstallDetected] datetime NULL,
    [lintUnistallDetectId] int NULL,
    [txtDetProductName] nvarchar(400) NULL,
    [txtDetProductVersion] nvarchar(400) NULL,
    [intDetLanguage] int NULL,
    [txtDetProductId] nvarchar(400) NULL,
    [txtDetCDKey] nvarchar(400) NULL,
    [txtDetInstallDate] nvarchar(400) NULL,
    [txtDetRecognizedBy] nvarchar(400) NULL,
    [liUninstalledPersonId] int NULL,
    [dteInstalled] datetime NULL,
    [lintInstallDetectId] int NULL,
    [txtMemo] nvarchar(400) NULL,
    [Installed] datetime NULL,
    CONSTRAINT [PK_tblInstHist] PRIMARY KEY ([intInstHistId])
);
GO

CREATE TABLE [dbo].[tblInstTrial] (
    [lintProductId] int NULL,
    [lintComputerNodeId] int NULL,
    [txtDesc] nvarchar(400) NULL,
    [ValidUntil] datetime NULL
);
GO

CREATE TABLE [dbo].[tblKind] (
    [intKindId] int IDENTITY(1,1) NOT NULL,
    [LocalizedName] nvarchar(400) NULL,
    [CanReadAll] bit NOT NULL DEFAULT 0,
    [CannotReadAll] bit NOT NULL DEFAULT 0,
    [bolGlobalScope] bit NOT NULL DEFAULT 0,
    [bolUnique] bit NOT NULL DEFAULT 0,
    [bSelectOnly] bit NOT NULL DEFAULT 0,
    [Category] nvarchar(400) NULL,
    [CleanValueByCopying] bit NOT NULL DEFAULT 0,
    [ColumnName] nvarchar(400) NULL,
    [DbType] int NULL,
    [intFlags] int NULL,
    [intKindCode] int NULL,
    [intOrder] int NULL,
    [KindDataTypeId] int NULL,
    [lintValueKindId] int NULL,
    [Precision] int NULL,
    [RequiredForAllClasses] bit NOT NULL DEFAULT 0,
    [txtName] nvarchar(max) NULL,
    [ClassId] int NULL,
    CONSTRAINT [PK_tblKind] PRIMARY KEY ([intKindId])
);
GO

CREATE TABLE [dbo].[tblKindValue] (
    [lintKindId] int NULL,
    [KindValueBehaviorId] int NULL,
    [txtValue] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[tblLicHist] (
    [intLicHistId] int IDENTITY(1,1) NOT NULL,
    [txtLicName] nvarchar(400) NULL,
    [lintProductId] int NULL,
    [dteDate] datetime NULL,
    [CreatedDate] datetime NULL,
    [LicKindId] int NULL,
    [LicTypeId] int NULL,
    [AutoAssign] nvarchar(400) NULL,
    [UId] int NULL,
    [CoverPackPartsWithoutPackageInstalled] nvarchar(400) NULL,
    [IsValid] bit NOT NULL DEFAULT 0,
    [LicenseCount] int NULL,
    [OrganizationNodeId] int NULL,
    [NoProductInstallation] bit NOT NULL DEFAULT 0,
    [AutoAssignFilter] nvarchar(max) NULL,
    [txtDepartment] nvarchar(400) NULL,
    [InvalidatedDate] datetime NULL,
    [txtActivationKey] nvarchar(400) NULL,
    [InvalidatedByPersonId] int NULL,
    [AutoAssignNow] nvarchar(400) NULL,
    [txtMemo] nvarchar(400) NULL,
    [ValidLicCnt] nvarchar(400) NULL,
    [dteDateExpire] datetime NULL,
    [txtInventoryNum] nvarchar(400) NULL,
    [ProductNotes] nvarchar(max) NULL,
    [CreatedPersonId] int NULL,
    [MultiAssign] nvarchar(400) NULL,
    [dteUpgradeTo] datetime NULL,
    [Created] datetime NULL,
    [dteDateCreated] datetime NULL,
    [HasActivationKeys] bit NOT NULL DEFAULT 0,
    [HasCostCenters] bit NOT NULL DEFAULT 0,
    [HasInventoryNumbers] bit NOT NULL DEFAULT 0,
    [HasMemos] bit NOT NULL DEFAULT 0,
    [intGroupId] int NULL,
    [intUserId] int NULL,
    [Organization] nvarchar(400) NULL,
    [OrganizationGroupId] int NULL,
    [tblLicHistItems] nvarchar(400) NULL,
    [txtKey] nvarchar(max) NULL,
    [txtUserName] nvarchar(max) NULL,
    CONSTRAINT [PK_tblLicHist] PRIMARY KEY ([intLicHistId])
);
GO

CREATE TABLE [dbo].[tblLicHistItem] (
    [intLicHistItemId] int IDENTITY(1,1) NOT NULL,
    [NodeId] int NULL,
    [ExternalObjectId] nvarchar(400) NULL,
    [lintLicHistId] int NULL,
    [AutoAssigned] nvarchar(400) NULL,
    [LicensesCount] int NULL,
    [txtDepartment] nvarchar(400) NULL,
    [ActivationKey] nvarchar(400) NULL,
    [txtMemo] nvarchar(400) NULL,
    [txtInventoryNum] nvarchar(400) NULL,
    [txtRequest] nvarchar(max) NULL,
    [AllItmCnt] nvarchar(400) NULL,
    CONSTRAINT [PK_tblLicHistItem] PRIMARY KEY ([intLicHistItemId])
);
GO

CREATE TABLE [dbo].[tblLicTrans] (
    [lintProductId] int NULL,
    [LicNodeId] int NULL,
    [txtDesc] nvarchar(400) NULL,
    [NodeId] int NULL
);
GO

CREATE TABLE [dbo].[tblMedia] (
    [id] int IDENTITY(1,1) NOT NULL,
    [IdNumber] nvarchar(400) NULL,
    [lintMediaTypeId] int NULL,
    CONSTRAINT [PK_tblMedia] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[tblNode] (
    [intNodeId] int IDENTITY(1,1) NOT NULL,
    [lintClassId] int NULL,
    [txtName] nvarchar(400) NULL,
    [lintIconId] int NULL,
    [IsActive] bit NOT NULL DEFAULT 1,
    [lintParentId] int NULL,
    [txtPath] nvarchar(max) NULL,
    [IsTemplate] bit NOT NULL DEFAULT 0,
    [IsDiscarded] bit NOT NULL DEFAULT 0,
    [intState] int NULL,
    [IsHidden] bit NOT NULL DEFAULT 0,
    [IsRemoved] bit NOT NULL DEFAULT 0,
    [PathLen] int NULL,
    [bSwAllAllowed] bit NOT NULL DEFAULT 0,
    [DetectProfileId] int NULL,
    [liSwProfileId] int NULL,
    [Created] datetime NULL,
    [AssetLabelHtml] nvarchar(max) NULL,
    [LastAgentWSContact] datetime NULL,
    [ImportDuplicateAlert] bit NOT NULL DEFAULT 0,
    [IsSample] bit NOT NULL DEFAULT 0,
    [AssetLabelCreatedDate] datetime NULL,
    [RequiredPropertyAlert] bit NOT NULL DEFAULT 0,
    [UniqueId] nvarchar(400) NULL,
    [bolAutoUpdate] bit NOT NULL DEFAULT 0,
    [bolIgnoreDifferences] bit NOT NULL DEFAULT 0,
    [Name] nvarchar(400) NULL,
    [CsNodeId] int NULL,
    [NotNullParentId] AS ISNULL([lintParentId], 0),
    CONSTRAINT [PK_tblNode] PRIMARY KEY ([intNodeId])
);
GO

CREATE TABLE [dbo].[tblNodeParent] (
    [lintNodeId] int NULL,
    [lintParentNodeId] int NULL
);
GO

CREATE TABLE [dbo].[tblNotice] (
    [intNoticeId] int IDENTITY(1,1) NOT NULL,
    [lintNodeId] int NULL,
    [liPersonId] int NULL,
    [txtSubject] nvarchar(400) NULL,
    [txtDesc] nvarchar(400) NULL,
    [dteDateTime] datetime NULL,
    [RemovedDate] datetime NULL,
    [RemovedByPersonId] int NULL,
    CONSTRAINT [PK_tblNotice] PRIMARY KEY ([intNoticeId])
);
GO

CREATE TABLE [dbo].[tblOsVersionInfo] (
    [intMajorVersion] int NULL,
    [intMinorVersion] int NULL,
    [intBuildNumber] int NULL,
    [intPlatformId] int NULL,
    [txtCSDVersion] nvarchar(400) NULL,
    [intServicePackMajor] int NULL,
    [intServicePackMinor] int NULL,
    [intSuiteMask] int NULL,
    [intProductType] int NULL,
    [lintDetectId] int NULL
);
GO

CREATE TABLE [dbo].[tblProduct] (
    [intProductId] int IDENTITY(1,1) NOT NULL,
    [txtName] nvarchar(400) NULL,
    [lintProducerCompanyId] int NULL,
    [lintProductTypeId] int NULL,
    [SamTypeId] int NULL,
    [ProductStateId] int NULL,
    [bolValid] bit NOT NULL DEFAULT 0,
    [dteTimeStamp] datetime NULL,
    [lintProductCategoryId] int NULL,
    [FullName] nvarchar(400) NULL,
    [intProductUID] int NULL,
    [txtVersion] nvarchar(400) NULL,
    [lintLangId] int NULL,
    [txtEdition] nvarchar(400) NULL,
    [txtDescription] nvarchar(max) NULL,
    [txtCertifiedBy] nvarchar(400) NULL,
    [txtPlatform] nvarchar(400) NULL,
    [intFlags] int NULL,
    [ProductCpe] nvarchar(400) NULL,
    [nPrice] float NULL,
    [AlternateApprovedProduct] nvarchar(400) NULL,
    [ProductStateModifiedPersonId] int NULL,
    [ProductRejectedFrom] datetime NULL,
    [SupportedVersion] nvarchar(400) NULL,
    [ProductStateModifiedDate] datetime NULL,
    [IsProductCpeManual] bit NOT NULL DEFAULT 0,
    [Name] nvarchar(400) NULL,
    [AddToSoftwareLibrary] bit NOT NULL DEFAULT 0,
    [BuyingPrice] nvarchar(400) NULL,
    [cPriceTypeId] int NULL,
    [dteImportedBegin] datetime NULL,
    [dteImportedEnd] datetime NULL,
    [EAsoftwareApproved] nvarchar(400) NULL,
    [EAsoftwareLicenseGroup] nvarchar(400) NULL,
    [EAsoftwareProducer] nvarchar(400) NULL,
    [EAsoftwareSource] nvarchar(400) NULL,
    [Hashtags] nvarchar(400) NULL,
    [intAmountIT_HW] int NULL,
    [intInUse] int NULL,
    [intPcsAll] int NULL,
    [intPcsBuy] int NULL,
    [intStatusId] int NULL,
    [IsCompliant] bit NOT NULL DEFAULT 0,
    [IsIT] bit NOT NULL DEFAULT 0,
    [lbActive] bit NOT NULL DEFAULT 0,
    [lbSam] bit NOT NULL DEFAULT 0,
    [lintProductKategorieId] int NULL,
    [lintProductTypeId2] int NULL,
    [MainProductOrGroup] nvarchar(400) NULL,
    [MaxUsers] int NULL,
    [nStdot] float NULL,
    [PcsLicenseCalculeted] nvarchar(400) NULL,
    [Placement] nvarchar(400) NULL,
    [Precedence] int NULL,
    [Precedence2] int NULL,
    [ProductGroupId] int NULL,
    [tPriceTypeId] int NULL,
    [tProducerCompanyId] int NULL,
    [TransferId] int NULL,
    [txtAreaOfActivity] nvarchar(max) NULL,
    [txtDtEol] nvarchar(max) NULL,
    [txtDtMain] nvarchar(max) NULL,
    [txtEan] nvarchar(max) NULL,
    [txtKnowledgeBase] nvarchar(max) NULL,
    [txtPhoto] nvarchar(max) NULL,
    [txtProductCategory] nvarchar(max) NULL,
    [txtProductType] nvarchar(max) NULL,
    CONSTRAINT [PK_tblProduct] PRIMARY KEY ([intProductId])
);
GO

CREATE TABLE [dbo].[tblProductPack] (
    [lintProductPackId] int NULL,
    [lintProductId] int NULL,
    [dteTimeStamp] datetime NULL,
    [bolValid] bit NOT NULL DEFAULT 0,
    [txtCertifiedBy] nvarchar(400) NULL,
    [intFlags] int NULL
);
GO

CREATE TABLE [dbo].[tblProperty] (
    [intPropertyId] int IDENTITY(1,1) NOT NULL,
    [lintNodeId] int NULL,
    [lintKindId] int NULL,
    [txtValue] nvarchar(max) NULL,
    [ParentNodeId] int NULL,
    [intNameOrder] int NULL,
    CONSTRAINT [PK_tblProperty] PRIMARY KEY ([intPropertyId])
);
GO

CREATE TABLE [dbo].[tblRegImage] (
    [intRegImageId] int IDENTITY(1,1) NOT NULL,
    [bolValid] bit NOT NULL DEFAULT 0,
    [lintProductId] int NULL,
    [bolProductKey] bit NOT NULL DEFAULT 0,
    [dteTimeStamp] datetime NULL,
    [intRegImageUID] int NULL,
    [txtCertifiedBy] nvarchar(400) NULL,
    [txtDisplayName] nvarchar(400) NULL,
    [txtDisplayVersion] nvarchar(400) NULL,
    [intVersionMajorLo] int NULL,
    [intVersionMajorHi] int NULL,
    [intVersionMinorLo] int NULL,
    [intVersionMinorHi] int NULL,
    [intLanguage] int NULL,
    [txtPublisher] nvarchar(400) NULL,
    [txtComments] nvarchar(max) NULL,
    [txtPath] nvarchar(max) NULL,
    [intOrder] int NULL,
    [intFlags] int NULL,
    [intDays] int NULL,
    [lintRegKeyTypeId] int NULL,
    [lintUseTypeId] int NULL,
    [NidParentProduct] nvarchar(400) NULL,
    [nOccurance] float NULL,
    [txtDeviceName] nvarchar(max) NULL,
    [txtHostName] nvarchar(max) NULL,
    [txtLastUser] nvarchar(max) NULL,
    [txtNodeStatus] nvarchar(max) NULL,
    [txtSource] nvarchar(max) NULL,
    CONSTRAINT [PK_tblRegImage] PRIMARY KEY ([intRegImageId])
);
GO

CREATE TABLE [dbo].[tblRegUninstall] (
    [intRegUninstallId] int IDENTITY(1,1) NOT NULL,
    [txtDisplayName] nvarchar(400) NULL,
    [txtDisplayVersion] nvarchar(400) NULL,
    [txtPublisher] nvarchar(400) NULL,
    [txtPath] nvarchar(max) NULL,
    [Hash] varbinary(max) NULL,
    [lintRootRegKeyId] int NULL,
    [lintProductId] int NULL,
    [lintRegImageId] int NULL,
    [intLanguage] int NULL,
    [lintOriginalProductId] int NULL,
    [EvalSwLibDate] datetime NULL,
    [txtComments] nvarchar(max) NULL,
    [FullName] nvarchar(400) NULL,
    [intVersionMajor] int NULL,
    [intVersionMinor] int NULL,
    [intVersion] int NULL,
    [txtContact] nvarchar(400) NULL,
    [txtHelpLink] nvarchar(400) NULL,
    [txtHelpTelephone] nvarchar(400) NULL,
    [txtSize] nvarchar(400) NULL,
    [txtURLInfoAbout] nvarchar(400) NULL,
    [txtURLUpdateInfo] nvarchar(400) NULL,
    [intSystemComponent] int NULL,
    [intWindowsInstaller] int NULL,
    [Id] int NULL,
    [CsvSignature] nvarchar(max) NULL,
    CONSTRAINT [PK_tblRegUninstall] PRIMARY KEY ([intRegUninstallId])
);
GO

CREATE TABLE [dbo].[tblRegValue] (
    [txtName] nvarchar(400) NULL,
    [txtValue] nvarchar(max) NULL,
    [lintDetectId] int NULL,
    [lintRootRegKeyId] int NULL,
    [txtPath] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[tblTransferConfirmationAlertRule] (
    [Active] bit NOT NULL DEFAULT 0,
    [AfterDays] int NULL DEFAULT 0,
    [Team] int NULL,
    [RepeatUntilAccepted] bit NULL,
    [RepeatAfterDays] int NULL,
    [Rule] int NULL
);
GO

CREATE TABLE [dbo].[tblUserNodeRight] (
    [intUserNodeRightId] int IDENTITY(1,1) NOT NULL,
    [lintNodeId] int NULL,
    [lintClassId] int NULL,
    [liPersonId] int NULL,
    [liRoleId] int NULL,
    [bolRecursive] bit NULL,
    [bolRead] bit NULL,
    [bolWrite] bit NULL,
    [bolMove] bit NULL,
    [CreateObj] bit NULL,
    [bolDelete] bit NULL,
    CONSTRAINT [PK_tblUserNodeRight] PRIMARY KEY ([intUserNodeRightId])
);
GO

CREATE TABLE [dbo].[tblWbemClassDesc] (
    [ClassName] nvarchar(400) NULL,
    [PropName] nvarchar(400) NULL,
    [txtCLASS] nvarchar(400) NULL,
    [txtPropName] nvarchar(400) NULL,
    [txtDesc] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[tblWbemObject] (
    [intWbemObjectId] int IDENTITY(1,1) NOT NULL,
    [__CLASS] nvarchar(400) NULL,
    [lintDetectId] int NULL,
    [PNPDeviceID] nvarchar(400) NULL,
    [Manufacturer] nvarchar(400) NULL,
    [MACAddress] nvarchar(400) NULL,
    [bolVirtualObject] bit NOT NULL DEFAULT 0,
    [ServiceName] nvarchar(400) NULL,
    [DeviceID] nvarchar(400) NULL,
    [MaxHorizontalImageSize] nvarchar(400) NULL,
    [MaxVerticalImageSize] nvarchar(400) NULL,
    [IPEnabled] bit NOT NULL DEFAULT 0,
    [Description] nvarchar(max) NULL,
    [SerialNumber] nvarchar(400) NULL,
    [Caption] nvarchar(400) NULL,
    [TypeDetail] nvarchar(400) NULL,
    [PartOfDomain] nvarchar(400) NULL,
    [txtWakeUpTypeDesc] nvarchar(400) NULL,
    [Model] nvarchar(400) NULL,
    [Prop_Domain] nvarchar(400) NULL,
    [UserName] nvarchar(400) NULL,
    [NumberOfLogicalProcessors] nvarchar(400) NULL,
    [IPAddress] nvarchar(400) NULL,
    [MimerexVirtualMachineHostname] nvarchar(400) NULL,
    [DriveType] int NULL,
    [MonitorManufacturer] nvarchar(400) NULL,
    [DnsDomain] nvarchar(400) NULL,
    [Hostname] nvarchar(400) NULL,
    [txtChassisTypesDesc] nvarchar(400) NULL,
    [UniqueId] nvarchar(400) NULL,
    [Prop_Name] nvarchar(400) NULL,
    CONSTRAINT [PK_tblWbemObject] PRIMARY KEY ([intWbemObjectId])
);
GO

CREATE TABLE [dbo].[tblWbemObjectProcess] (
    [lintNodeId] int NULL,
    [txtCLASS] nvarchar(400) NULL,
    [txtPropName] nvarchar(400) NULL,
    [txtPropValue] nvarchar(max) NULL,
    [intInstance] int NULL,
    [bolSetObjectAsVirtual] bit NOT NULL DEFAULT 0,
    [bolClearObjectProp] bit NOT NULL DEFAULT 0
);
GO

CREATE TABLE [dbo].[tblWbemObjectRel] (
    [lintWbemObjectId1] int NULL,
    [lintWbemObjectId2] int NULL
);
GO
