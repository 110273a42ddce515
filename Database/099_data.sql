-- The rows a new database holds before anyone signs in. No demo data.

-- Database identity and version: Mimerex.Global's Db.CheckInstanceDbVersion reads the first tDb
-- row and wants sDb = 'alc.hd' and version 264 (iDbVersion, or Version when iDbVersion = 100);
-- GarteMex.CheckDbVersion wants the same "264". iDbLocaleId is the database's default language.
INSERT dbo.tDb (iDbVersion, sDb, Version, MimerexVersion, iDbLocaleId, sDbActivation)
VALUES (264, N'alc.hd', N'264', N'MIMEREX 26.4', 1033, NULL);
GO

-- Languages (ids are Windows LCIDs, as the code uses: 1033 English, 1029 Czech, 1031 German).
INSERT dbo.tLocale (iLocaleId, sLocale, sLangAbbr, Abbr, CultureCode, bLocaleEnabled) VALUES
    (1033, N'English', N'ENU', N'EN', N'en-US', 1),
    (1029, N'Čeština', N'CSY', N'CS', N'cs-CZ', 0),
    (1031, N'Deutsch', N'DEU', N'DE', N'de-DE', 0);
GO

-- Time zone used when neither the person nor a setting names one.
SET IDENTITY_INSERT dbo.TimeZone ON;
INSERT dbo.TimeZone (id, uid, DisplayName) VALUES (1, N'UTC', N'(UTC) Coordinated Universal Time');
SET IDENTITY_INSERT dbo.TimeZone OFF;
-- The other zones the settings, a user's and a service's time zone lists offer (LocaleRepository.GetTimeZones,
-- EditUserModel): Windows ids, as the code takes a uid (TimeZoneInfo.FindSystemTimeZoneById, which on Linux
-- finds them through ICU; the date fields' TryConvertWindowsIdToIanaId): the id of each zone .NET lists here,
-- once, with the display name .NET gives it.
INSERT dbo.TimeZone (uid, DisplayName) VALUES
    (N'UTC-11', N'(UTC-11:00) GMT-11:00'), (N'Aleutian Standard Time', N'(UTC-10:00) Hawaii-Aleutian Time (Adak)'),
    (N'Hawaiian Standard Time', N'(UTC-10:00) Hawaii-Aleutian Time (Honolulu)'), (N'Marquesas Standard Time', N'(UTC-09:30) Marquesas Time'),
    (N'Alaskan Standard Time', N'(UTC-09:00) Alaska Time (Anchorage)'), (N'UTC-09', N'(UTC-09:00) GMT-09:00'), (N'UTC-08', N'(UTC-08:00) GMT-08:00'),
    (N'Pacific Standard Time', N'(UTC-08:00) Pacific Time (Los Angeles)'), (N'Pacific Standard Time (Mexico)', N'(UTC-08:00) Pacific Time (Tijuana)'),
    (N'Mountain Standard Time', N'(UTC-07:00) Mountain Time (Denver)'), (N'US Mountain Standard Time', N'(UTC-07:00) Mountain Time (Phoenix)'),
    (N'Yukon Standard Time', N'(UTC-07:00) Yukon Time (Whitehorse)'), (N'Central Standard Time', N'(UTC-06:00) Central Time (Chicago)'),
    (N'Central America Standard Time', N'(UTC-06:00) Central Time (Guatemala)'), (N'Central Standard Time (Mexico)', N'(UTC-06:00) Central Time (Mexico City)'),
    (N'Canada Central Standard Time', N'(UTC-06:00) Central Time (Regina)'), (N'Easter Island Standard Time', N'(UTC-06:00) Easter Island Time'),
    (N'Mountain Standard Time (Mexico)', N'(UTC-06:00) Mexican Pacific Time (Chihuahua)'), (N'SA Pacific Standard Time', N'(UTC-05:00) Colombia Standard Time (Bogota)'),
    (N'Cuba Standard Time', N'(UTC-05:00) Cuba Time'), (N'Eastern Standard Time (Mexico)', N'(UTC-05:00) Eastern Time (Cancun)'),
    (N'Turks And Caicos Standard Time', N'(UTC-05:00) Eastern Time (Grand Turk)'), (N'US Eastern Standard Time', N'(UTC-05:00) Eastern Time (Indianapolis)'),
    (N'Eastern Standard Time', N'(UTC-05:00) Eastern Time (New York)'), (N'Haiti Standard Time', N'(UTC-05:00) Eastern Time (Port-au-Prince)'),
    (N'Central Brazilian Standard Time', N'(UTC-04:00) Amazon Standard Time (Cuiaba)'), (N'Atlantic Standard Time', N'(UTC-04:00) Atlantic Time (Halifax)'),
    (N'SA Western Standard Time', N'(UTC-04:00) Bolivia Time'), (N'Pacific SA Standard Time', N'(UTC-04:00) Chile Time'), (N'Venezuela Standard Time', N'(UTC-04:00) Venezuela Time'),
    (N'Newfoundland Standard Time', N'(UTC-03:30) Newfoundland Time (St. John’s)'), (N'Argentina Standard Time', N'(UTC-03:00) Argentina Standard Time (Buenos Aires)'),
    (N'Tocantins Standard Time', N'(UTC-03:00) Brasilia Standard Time (Araguaina)'), (N'Bahia Standard Time', N'(UTC-03:00) Brasilia Standard Time (Bahia)'),
    (N'E. South America Standard Time', N'(UTC-03:00) Brasilia Standard Time (Sao Paulo)'), (N'SA Eastern Standard Time', N'(UTC-03:00) French Guiana Time'),
    (N'Paraguay Standard Time', N'(UTC-03:00) Paraguay Time'), (N'Magallanes Standard Time', N'(UTC-03:00) Punta Arenas Time'),
    (N'Saint Pierre Standard Time', N'(UTC-03:00) St. Pierre & Miquelon Time'), (N'Montevideo Standard Time', N'(UTC-03:00) Uruguay Standard Time (Montevideo)'),
    (N'UTC-02', N'(UTC-02:00) GMT-02:00'), (N'Greenland Standard Time', N'(UTC-02:00) West Greenland Time (Nuuk)'), (N'Azores Standard Time', N'(UTC-01:00) Azores Time'),
    (N'Cape Verde Standard Time', N'(UTC-01:00) Cape Verde Standard Time'), (N'Greenwich Standard Time', N'(UTC+00:00) Iceland Time'),
    (N'Sao Tome Standard Time', N'(UTC+00:00) São Tomé & Príncipe Time'), (N'GMT Standard Time', N'(UTC+00:00) United Kingdom Time'),
    (N'W. Europe Standard Time', N'(UTC+01:00) Central European Time (Berlin)'), (N'Central Europe Standard Time', N'(UTC+01:00) Central European Time (Budapest)'),
    (N'Romance Standard Time', N'(UTC+01:00) Central European Time (Paris)'), (N'Central European Standard Time', N'(UTC+01:00) Central European Time (Warsaw)'),
    (N'Morocco Standard Time', N'(UTC+01:00) Morocco Time'), (N'W. Central Africa Standard Time', N'(UTC+01:00) West Africa Standard Time (Lagos)'),
    (N'South Sudan Standard Time', N'(UTC+02:00) Central Africa Time (Juba)'), (N'Sudan Standard Time', N'(UTC+02:00) Central Africa Time (Khartoum)'),
    (N'Namibia Standard Time', N'(UTC+02:00) Central Africa Time (Windhoek)'), (N'Middle East Standard Time', N'(UTC+02:00) Eastern European Time (Beirut)'),
    (N'GTB Standard Time', N'(UTC+02:00) Eastern European Time (Bucharest)'), (N'Egypt Standard Time', N'(UTC+02:00) Eastern European Time (Cairo)'),
    (N'E. Europe Standard Time', N'(UTC+02:00) Eastern European Time (Chisinau)'), (N'West Bank Standard Time', N'(UTC+02:00) Eastern European Time (Hebron)'),
    (N'Kaliningrad Standard Time', N'(UTC+02:00) Eastern European Time (Kaliningrad)'), (N'FLE Standard Time', N'(UTC+02:00) Eastern European Time (Kyiv)'),
    (N'Libya Standard Time', N'(UTC+02:00) Eastern European Time (Tripoli)'), (N'Israel Standard Time', N'(UTC+02:00) Israel Time'),
    (N'South Africa Standard Time', N'(UTC+02:00) South Africa Standard Time (Johannesburg)'), (N'Arabic Standard Time', N'(UTC+03:00) Arabian Standard Time (Baghdad)'),
    (N'Arab Standard Time', N'(UTC+03:00) Arabian Standard Time (Riyadh)'), (N'Belarus Standard Time', N'(UTC+03:00) Belarus Time'),
    (N'E. Africa Standard Time', N'(UTC+03:00) East Africa Time (Nairobi)'), (N'Jordan Standard Time', N'(UTC+03:00) Jordan Time'), (N'Russian Standard Time', N'(UTC+03:00) Moscow Time'),
    (N'Syria Standard Time', N'(UTC+03:00) Syria Time'), (N'Turkey Standard Time', N'(UTC+03:00) Turkey Time'), (N'Volgograd Standard Time', N'(UTC+03:00) Volgograd Standard Time'),
    (N'Iran Standard Time', N'(UTC+03:30) Iran Standard Time (Tehran)'), (N'Caucasus Standard Time', N'(UTC+04:00) Armenia Standard Time (Yerevan)'),
    (N'Astrakhan Standard Time', N'(UTC+04:00) Astrakhan Time'), (N'Azerbaijan Standard Time', N'(UTC+04:00) Azerbaijan Standard Time (Baku)'),
    (N'Georgian Standard Time', N'(UTC+04:00) Georgia Standard Time (Tbilisi)'), (N'Arabian Standard Time', N'(UTC+04:00) Gulf Standard Time (Dubai)'),
    (N'Mauritius Standard Time', N'(UTC+04:00) Mauritius Standard Time'), (N'Russia Time Zone 3', N'(UTC+04:00) Samara Standard Time'),
    (N'Saratov Standard Time', N'(UTC+04:00) Saratov Time'), (N'Afghanistan Standard Time', N'(UTC+04:30) Afghanistan Time'),
    (N'Central Asia Standard Time', N'(UTC+05:00) East Kazakhstan Time (Almaty)'), (N'Pakistan Standard Time', N'(UTC+05:00) Pakistan Standard Time (Karachi)'),
    (N'West Asia Standard Time', N'(UTC+05:00) Uzbekistan Standard Time (Tashkent)'), (N'Qyzylorda Standard Time', N'(UTC+05:00) West Kazakhstan Time (Qyzylorda)'),
    (N'Ekaterinburg Standard Time', N'(UTC+05:00) Yekaterinburg Standard Time'), (N'Sri Lanka Standard Time', N'(UTC+05:30) India Standard Time (Colombo)'),
    (N'India Standard Time', N'(UTC+05:30) India Standard Time (Kolkata)'), (N'Nepal Standard Time', N'(UTC+05:45) Nepal Time'),
    (N'Bangladesh Standard Time', N'(UTC+06:00) Bangladesh Standard Time (Dhaka)'), (N'Omsk Standard Time', N'(UTC+06:00) Omsk Standard Time'),
    (N'Myanmar Standard Time', N'(UTC+06:30) Myanmar Time (Yangon)'), (N'Altai Standard Time', N'(UTC+07:00) Barnaul Time'),
    (N'W. Mongolia Standard Time', N'(UTC+07:00) Hovd Standard Time'), (N'SE Asia Standard Time', N'(UTC+07:00) Indochina Time (Bangkok)'),
    (N'North Asia Standard Time', N'(UTC+07:00) Krasnoyarsk Standard Time'), (N'N. Central Asia Standard Time', N'(UTC+07:00) Novosibirsk Standard Time'),
    (N'Tomsk Standard Time', N'(UTC+07:00) Tomsk Time'), (N'W. Australia Standard Time', N'(UTC+08:00) Australian Western Standard Time (Perth)'),
    (N'China Standard Time', N'(UTC+08:00) China Standard Time (Shanghai)'), (N'North Asia East Standard Time', N'(UTC+08:00) Irkutsk Standard Time'),
    (N'Singapore Standard Time', N'(UTC+08:00) Singapore Standard Time'), (N'Taipei Standard Time', N'(UTC+08:00) Taipei Standard Time'),
    (N'Ulaanbaatar Standard Time', N'(UTC+08:00) Ulaanbaatar Standard Time'), (N'Aus Central W. Standard Time', N'(UTC+08:45) Australian Central Western Standard Time (Eucla)'),
    (N'Tokyo Standard Time', N'(UTC+09:00) Japan Standard Time (Tokyo)'), (N'North Korea Standard Time', N'(UTC+09:00) Korean Standard Time (Pyongyang)'),
    (N'Korea Standard Time', N'(UTC+09:00) Korean Standard Time (Seoul)'), (N'Yakutsk Standard Time', N'(UTC+09:00) Yakutsk Standard Time'),
    (N'Transbaikal Standard Time', N'(UTC+09:00) Yakutsk Standard Time (Chita)'), (N'Cen. Australia Standard Time', N'(UTC+09:30) Central Australia Time (Adelaide)'),
    (N'AUS Central Standard Time', N'(UTC+09:30) Central Australia Time (Darwin)'), (N'E. Australia Standard Time', N'(UTC+10:00) Eastern Australia Time (Brisbane)'),
    (N'Tasmania Standard Time', N'(UTC+10:00) Eastern Australia Time (Hobart)'), (N'AUS Eastern Standard Time', N'(UTC+10:00) Eastern Australia Time (Sydney)'),
    (N'West Pacific Standard Time', N'(UTC+10:00) Papua New Guinea Time (Port Moresby)'), (N'Vladivostok Standard Time', N'(UTC+10:00) Vladivostok Standard Time'),
    (N'Lord Howe Standard Time', N'(UTC+10:30) Lord Howe Time'), (N'Bougainville Standard Time', N'(UTC+11:00) Bougainville Time'),
    (N'Magadan Standard Time', N'(UTC+11:00) Magadan Standard Time'), (N'Norfolk Standard Time', N'(UTC+11:00) Norfolk Island Time'),
    (N'Sakhalin Standard Time', N'(UTC+11:00) Sakhalin Standard Time'), (N'Central Pacific Standard Time', N'(UTC+11:00) Solomon Islands Time'),
    (N'Russia Time Zone 10', N'(UTC+11:00) Srednekolymsk Time'), (N'Fiji Standard Time', N'(UTC+12:00) Fiji Time'), (N'UTC+12', N'(UTC+12:00) GMT+12:00'),
    (N'New Zealand Standard Time', N'(UTC+12:00) New Zealand Time'), (N'Russia Time Zone 11', N'(UTC+12:00) Petropavlovsk-Kamchatski Standard Time (Kamchatka)'),
    (N'Chatham Islands Standard Time', N'(UTC+12:45) Chatham Time'), (N'UTC+13', N'(UTC+13:00) GMT+13:00'), (N'Samoa Standard Time', N'(UTC+13:00) Samoa Time'),
    (N'Tonga Standard Time', N'(UTC+13:00) Tonga Standard Time (Tongatapu)'), (N'Line Islands Standard Time', N'(UTC+14:00) Line Islands Time (Kiritimati)');
GO

-- Settings the programs read at start and on the first requests.
INSERT dbo.tProperty (sProperty, iPropertyValue, sPropertyValue) VALUES
    (N'DefaultLanguageId', 1033, NULL),
    (N'DefaultTimeZone', NULL, N'UTC'),
    (N'WebAppURL', NULL, N'http://127.0.0.1:5000/'),
    (N'UnreportedTimeTolerance', 0, NULL),
    -- The first-run registration form (AccountController.Login shows it while this is above 0 and no
    -- administrator exists; AdminRegisterService.CreateAdmin sets it to 0).
    (N'AllowRegistration', 1, NULL),
    -- The counts of solvers and requesters the service's recount stores (SectionRepository updates these rows).
    (N'ServiceDesk.SolverCount', 0, NULL),
    (N'ServiceDesk.UserCount', 0, NULL);
GO

-- The built-in system person (ImportUtil and the service act as it: "bPersonSystem = 1").
INSERT dbo.tPerson (sPerson, sPersonLogin, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
VALUES (N'System', N'system', 1, 1, 0, 0, 0, 0, 0, 1033, 1, GETUTCDATE());
GO

-- The built-in guest person (requesters the site doesn't know are filed under it: "bPersonGuest = 1";
-- Person.GetGuest reads it).
INSERT dbo.tPerson (sPerson, sPersonLogin, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
VALUES (N'Guest', N'guest', 0, 1, 1, 0, 0, 0, 0, 1033, 1, GETUTCDATE());
GO

-- Role behaviours (the numbers of 008's RoleBehavior.BehaviorId; 4 only in 004's older enum) and the
-- built-in roles looked up by RoleBehaviorId. Everyone has a behaviour of its own (1001), by which the
-- initial setup finds it (Role.GetSystemRole); it grants nothing.
INSERT dbo.RoleBehavior (id, Name) VALUES
    (1, N'Custom'), (2, N'WorkTime'), (3, N'Administrators'), (4, N'ApplicationAdmins'), (5, N'SoftwareManagers'), (6, N'TeamManagers'), (1001, N'Everyone');
INSERT dbo.tRole (sRole, sDesc, RoleBehaviorId, bRoleEveryone, dRoleCreated, IsSample, AdDistributionGroup) VALUES
    (N'Everyone', N'All persons', 1001, 1, GETUTCDATE(), 0, 0),
    (N'Administrators', N'Administrators of the application', 3, 0, GETUTCDATE(), 0, 0),
    (N'Application administrators', N'Administrators of custom applications', 4, 0, GETUTCDATE(), 0, 0),
    (N'Software administrators', N'Administrators of the software library', 5, 0, GETUTCDATE(), 0, 0),
    (N'Team managers', N'Managers of solver teams', 6, 0, GETUTCDATE(), 0, 0);
GO

-- Number sequences of tickets and sections (fnGetNextTicketId / fnGetNextSectionId read them,
-- the callers move them on).
INSERT dbo.TicketSequence (NextTicketId) VALUES (1);
INSERT dbo.SectionSequence (NextSectionId) VALUES (1);
GO

-- Ticket state behaviours (004's TicketState enum: 1 new, 2 solver assigned, 3 resolved, 4 open,
-- 6 removed, 7 recovered, 9 expired; the code's SQL also names 10, a common state, and 11, closed).
INSERT dbo.TicketStateBehavior (id, TicketStateBehavior) VALUES
    (1, N'New'), (2, N'SolverAssigned'), (3, N'Resolved'), (4, N'Open'), (6, N'Removed'), (7, N'Recovered'), (9, N'Expired'),
    (10, N'Common'), (11, N'Closed');
GO

-- Data types of object properties (tblKind.KindDataTypeId: 2 date, 3 number, 4 object, as the code converts them).
INSERT dbo.KindDataType (KindDataTypeId, DataTypeName) VALUES (1, N'Text'), (2, N'Date'), (3, N'Number'), (4, N'Object');
GO

-- Software presence rules of profiles (2 required, 3 forbidden, as the profile checks read them).
INSERT dbo.tSwPresence (iSwPresenceId, sSwPresence) VALUES (1, N'Allowed'), (2, N'Required'), (3, N'Forbidden');
GO

-- Property kinds the background service names by code (Mimerex.API.AM.Model.Kind.KindCode 238-242):
-- the Intune not-synced date and reason, and the kinds its asset-assignment and asset-check
-- notices are logged under (tblLog.KindId).
INSERT dbo.tblKind (txtName, intKindCode, KindDataTypeId) VALUES
    (N'Intune not synced since', 238, 2), (N'Intune not synced reason', 239, 1),
    (N'Asset assignment', 240, 1), (N'Asset check request', 241, 1),
    (N'Notification about asset handover with protocol', 242, 1);
GO

-- Object classes the code names by id (Class.ClassCode: 1 general object, 2 recycle bin, 3 templates,
-- 7 user, 14 keyboard).
INSERT dbo.tblClass (intClassId, bComputer) VALUES (1, 1), (2, 0), (3, 0), (7, 0), (14, 0);
INSERT dbo.tblDict (lintClassId, txtText) VALUES (1, N'General object'), (2, N'Recycle bin'), (3, N'Templates'), (7, N'User'), (14, N'Keyboard');
GO

-- Single-row settings read by id 1.
INSERT dbo.AssetAssignmentSettings (id, RequireReceptionConfirmation, GeneratePdfByConfirmation, SendNotificationOfReturnedAsset) VALUES (1, 0, 0, 0);
INSERT dbo.AssetCheckSettings (id, AssetConfirmationByResponsibleUsers, SendNotificationForConfirmation) VALUES (1, 0, 0);
-- Automatic monitor creation off, with the defaults its page names: scope All, placement Alongside.
INSERT dbo.AutomaticMonitorCreation (Id, IsEnabled, CreateAnywhere, PlaceAlongside) VALUES (1, 0, 1, 1);
-- The one row of the outbound mail settings, no server yet (Settings → Sending messages reads it and replaces it
-- on save, SettingsSendingMessagesModel; SmtpRepository reads the first row): SMTP with a login and password
-- (SendEmailMethodTypes.SmtpBasicAuthentication), the method the page keeps.
INSERT dbo.tSmtp (SendEmailMethodTypeId) VALUES (3);
GO

-- The detection methods a scan profile chooses from (DetectProfileEditModel.DetectMethods, in its order 5, 7, 1, 2, 8),
-- by the ids the code names (Detection.Method, DetectMethodCode): the WBEM script run automatically (behaviour Wmi, which
-- the scan queue takes: DetectMethodBehavior), the autonomous agent, a scan request, a manual scan, the endpoint
-- connectors (offered with their module) and Microsoft Intune (never offered).
INSERT dbo.DetectMethod (id, Name, BehaviorId) VALUES (5, N'Automatically', 1), (7, N'Autonomous agent', NULL), (1, N'Scan request', NULL),
    (2, N'Manual', NULL), (8, N'Endpoint connectors', NULL), (9, N'Microsoft Intune', NULL);

-- The default scan profile.
INSERT dbo.DetectProfile (DefaultProfile, ProfileName, DetectHw, DetectSw, IsHwAndSwSettingsCommon) VALUES (1, N'Default', 1, 1, 1);
GO

-- Lookup rows whose ids the code's enums name.
-- MailServerConnectionType.MailServerConnectionTypeId
INSERT dbo.MailServerConnectionType (Id, Name) VALUES
    (1, N'None'), (2, N'MicrosoftGraphApi'), (3, N'ExchangeServerBasic'), (4, N'Imap'), (5, N'ExchangeOnlineOauth');
-- GraphSubscriptionStatus.GraphSubscriptionStatusId
INSERT dbo.GraphSubscriptionStatus (Id, Name) VALUES
    (1, N'Active'), (2, N'NewlyActivated'), (3, N'ServiceConfigurationChanged'), (4, N'ReauthorizationRequired'), (5, N'SubscriptionRemoved'), (6, N'Missed'), (7, N'Expired');
-- IdSeqType.IdSeqTypeId
INSERT dbo.IdSeqType (id, IdSeqType, Name) VALUES (1, N'System', N'System'), (2, N'Properties', N'Properties'), (3, N'HandoverProtocols', N'HandoverProtocols');
-- SccmConnectionKind (008's Detection.Sccm.SccmConnectionKind; the SCCM connections list joins it)
INSERT dbo.SccmConnectionKind (id, Name) VALUES (1, N'AdministrationService'), (2, N'Database');
-- 004's ActKind
INSERT dbo.tActKind (iActKindId, sActKind) VALUES
    (1, N'Email'), (2, N'Telephone'), (3, N'Meeting'), (4, N'Letter'), (5, N'VoiceMessage'), (6, N'WrittenWord'),
    (7, N'Form'), (8, N'Note'), (9, N'Process'), (10, N'Others'), (11, N'Notification');
-- 008's tActKind.ActKind kinds after those (the web app shows each by its localized name)
INSERT dbo.tActKind (iActKindId, sActKind) VALUES
    (100, N'ActKind2'), (101, N'AutomaticLog'), (102, N'Common'), (103, N'EmailSent'), (104, N'IncomingRequest'), (105, N'InfoMessageAdd'),
    (106, N'MAIL'), (107, N'MailIncome'), (108, N'Message'), (109, N'PersonalNote'), (110, N'RecordTicket'), (111, N'ServiceDesk'),
    (112, N'StateChange'), (113, N'System'), (114, N'TicketCreated'), (115, N'TicketFromLocalAgent'), (116, N'TicketNote'),
    (117, N'TicketReceivedByMail'), (118, N'ticketTransfer');
-- ObjectsPrintModel.TransferConfirmType
INSERT dbo.TransferConfirmType (id, Name) VALUES (1, N'Paper'), (2, N'Web'), (4, N'ElectronicPen'), (8, N'Automatically');
-- TransferConfirmAlertRule rows by rule id (RuleType): 2 recipient, 3 technician handing over, 4 team, 5 manager; off until set
SET IDENTITY_INSERT dbo.TransferConfirmAlertRule ON;
INSERT dbo.TransferConfirmAlertRule (id, Active, AlertAfterDays) VALUES (2, 0, 0), (3, 0, 0), (4, 0, 0), (5, 0, 0);
SET IDENTITY_INSERT dbo.TransferConfirmAlertRule OFF;
-- The one handover-alert configuration row the settings page updates (send time 0:00 UTC, no team repeat)
INSERT dbo.TransferConfirmAlertConfig (SendTimeHour, RepeatTeamAlertAfterDays, RequireUserAuthentication) VALUES (0, NULL, 0);
GO

-- The calendar of days the ticket planner picks dates from (2000-01-01 to 2099-12-31).
INSERT dbo.tDay (dDay)
SELECT DATEADD(DAY, d.n, CAST('20000101' AS datetime))
FROM (
    SELECT a.v + 10 * b.v + 100 * c.v + 1000 * e.v + 10000 * f.v AS n
    FROM (VALUES (0),(1),(2),(3),(4),(5),(6),(7),(8),(9)) a(v)
    CROSS JOIN (VALUES (0),(1),(2),(3),(4),(5),(6),(7),(8),(9)) b(v)
    CROSS JOIN (VALUES (0),(1),(2),(3),(4),(5),(6),(7),(8),(9)) c(v)
    CROSS JOIN (VALUES (0),(1),(2),(3),(4),(5),(6),(7),(8),(9)) e(v)
    CROSS JOIN (VALUES (0),(1),(2),(3),(4)) f(v)
) d
WHERE d.n < DATEDIFF(DAY, CAST('20000101' AS datetime), CAST('21000101' AS datetime));
GO

-- Texts the code reads from tString by id (localized through tLocalization, see vStringLoc).
-- 66: the subject of the act that carries the message for approvers when a ticket enters approval
-- (MessageTemplateService.GenerateUnevaluatedComment).
INSERT dbo.tString (iStringId, mString) VALUES (66, N'Request for approval');
-- 3 and 46: the To and Cc labels of each earlier act a forwarded ticket quotes, and 4 the text it begins with,
-- whose $$<signature>$$ marks where the signature goes (ActNewModel.PrepareMessage); 72 and 79: the default
-- messages of an approval state to its approvers and of a state to its requester, unless the state has its own
-- (TicketStateRepository); 164 and 165: the object log's entries of a ticket made for and removed from an object,
-- $1 its name (TicketNodeRepository); 167: the name of a licence's user the object tree doesn't hold (M365LicenseImportService).
INSERT dbo.tString (iStringId, mString) VALUES (3, N'To'), (46, N'Cc'), (4, CONCAT(NCHAR(13), NCHAR(10), NCHAR(13), NCHAR(10), N'$$<signature>$$', NCHAR(13), NCHAR(10))),
    (72, N'Please approve or reject the request [$TicketID$].[$CommentForApprover$]'),
    (79, N'The state of your request [$TicketID$] has changed.[$CommentForRequester$]'),
    (164, N'Request $1 created'), (165, N'Request $1 removed'), (167, N'External user');
GO

-- The base rows of a new installation that the first run builds on: the registration gives the first
-- administrator the SLA with the lowest id in every section (AdminRegisterService.AddSlasToAdmin), and
-- the sample data (SampleDataService) names the built-in groups 17 (operators), 29 (the integration
-- account's group) and RoleId's 1001-1003, sections 2 (Technical support) and 3 (Coffee break), the
-- service levels 1, 3, 4 and 8, the object classes it makes objects of (each with its default
-- template), the property kinds it fills and the ticket columns its templates fill.
INSERT dbo.RoleBehavior (id, Name) VALUES (8, N'AssetAdministrators'), (17, N'KindReaders'), (18, N'KindManagers');
-- The other behaviours the code looks up (Role.GetSystemRole, PersonRights.HaveGlobalRole), each with its system
-- group below: e.g. a data query example is shared with the SQL query managers (25) or, for the scans, with the
-- asset administrators and the detection managers (12) (DataQueryService.CreateExample).
INSERT dbo.RoleBehavior (id, Name) VALUES (7, N'ContactsManagers'), (9, N'SoftwareLicenseManagers'), (10, N'AssetReaders'), (11, N'AssetManagers'),
    (12, N'HwAndSwDetectionsManagers'), (13, N'Accountants'), (14, N'AssetRelationsManagers'), (15, N'AssetRelationsReaders'), (16, N'AssetSwProfilesManagers'),
    (19, N'InsiderPreviewTesters'), (20, N'RegisteredUsers'), (21, N'SectionAdmin'), (22, N'SettingsManager'), (23, N'CustomApplicationsManager'),
    (24, N'TicketRequesterAuthority'), (25, N'SqlQueryManagers'), (26, N'KnowledgeBaseRootAdministrator'), (27, N'ContactsReader'), (28, N'ReportReaders');
UPDATE dbo.RoleBehavior SET RoleBehavior = Name;
SET IDENTITY_INSERT dbo.tRole ON;
INSERT dbo.tRole (iRoleId, sRole, RoleBehaviorId, bRoleEveryone, dRoleCreated, IsSample, AdDistributionGroup) VALUES
    (17, N'Operators', 1, 0, GETUTCDATE(), 0, 0), (29, N'Integration', 1, 0, GETUTCDATE(), 0, 0),
    (1001, N'Section administrators', 1, 0, GETUTCDATE(), 0, 0), (1002, N'Solvers', 1, 0, GETUTCDATE(), 0, 0),
    (1003, N'Object editors', 1, 0, GETUTCDATE(), 0, 0);
SET IDENTITY_INSERT dbo.tRole OFF;
INSERT dbo.tRole (sRole, sDesc, RoleBehaviorId, bRoleEveryone, dRoleCreated, IsSample, AdDistributionGroup)
VALUES (N'Asset administrators', N'Administrators of the asset management', 8, 0, GETUTCDATE(), 0, 0),
    -- the readers and managers of property kinds a new kind gives rights to (RoleBehavior.EnumId)
    (N'Property readers', N'Readers of the object properties', 17, 0, GETUTCDATE(), 0, 0),
    (N'Property managers', N'Managers of the object properties', 18, 0, GETUTCDATE(), 0, 0),
    (N'Work time', N'Persons who report their work time', 2, 0, GETUTCDATE(), 0, 0),
    (N'Contacts managers', N'Managers of the contacts', 7, 0, GETUTCDATE(), 0, 0),
    (N'Software license managers', N'Managers of the software licenses', 9, 0, GETUTCDATE(), 0, 0),
    (N'Asset readers', N'Readers of the asset management', 10, 0, GETUTCDATE(), 0, 0),
    (N'Asset managers', N'Managers of the assets', 11, 0, GETUTCDATE(), 0, 0),
    (N'Detection managers', N'Managers of the hardware and software detections', 12, 0, GETUTCDATE(), 0, 0),
    (N'Accountants', N'Accountants of the assets', 13, 0, GETUTCDATE(), 0, 0),
    (N'Asset relations managers', N'Managers of the relations of assets', 14, 0, GETUTCDATE(), 0, 0),
    (N'Asset relations readers', N'Readers of the relations of assets', 15, 0, GETUTCDATE(), 0, 0),
    (N'Software profile managers', N'Managers of the software profiles', 16, 0, GETUTCDATE(), 0, 0),
    (N'Insider preview testers', N'Testers of the insider previews', 19, 0, GETUTCDATE(), 0, 0),
    (N'Registered users', N'Persons registered through the site', 20, 0, GETUTCDATE(), 0, 0),
    (N'Service administrators', N'Administrators of the services', 21, 0, GETUTCDATE(), 0, 0),
    (N'Settings managers', N'Managers of the settings', 22, 0, GETUTCDATE(), 0, 0),
    (N'Custom application managers', N'Managers of the custom applications', 23, 0, GETUTCDATE(), 0, 0),
    (N'Requesters for others', N'Persons who file requests for others', 24, 0, GETUTCDATE(), 0, 0),
    (N'SQL query managers', N'Managers of the data queries', 25, 0, GETUTCDATE(), 0, 0),
    (N'Knowledge base administrators', N'Administrators of the knowledge base', 26, 0, GETUTCDATE(), 0, 0),
    (N'Contacts readers', N'Readers of the contacts', 27, 0, GETUTCDATE(), 0, 0),
    (N'Report readers', N'Readers of the reports', 28, 0, GETUTCDATE(), 0, 0);
-- The requesters' group, which the initial setup gives the services' service level by name beside the solvers (1002)
-- (InitialSetupService.SetupServiceRightsAsync).
INSERT dbo.tRole (sRole, sDesc, RoleBehaviorId, bRoleEveryone, dRoleCreated, IsSample, AdDistributionGroup) VALUES (N'Requesters', N'Persons who file requests', 1, 0, GETUTCDATE(), 0, 0);
-- The administrators' group (the first administrator joins it at registration) is a member of the property managers.
INSERT dbo.tRoleRole (liRoleRoleRoleId, liRoleRoleMemberRoleId) SELECT m.iRoleId, a.iRoleId FROM dbo.tRole m JOIN dbo.tRole a ON a.RoleBehaviorId = 3 WHERE m.RoleBehaviorId = 18;
SET IDENTITY_INSERT dbo.TicketType ON;
INSERT dbo.TicketType (id, TicketType) VALUES (1, N'Request');
SET IDENTITY_INSERT dbo.TicketType OFF;
INSERT dbo.TicketState (TicketState, TicketStateBehaviorId, TicketTypeId, CustomMessageForApproverTemplate) SELECT s, b, 1, N'Please approve the request.'
    FROM (VALUES (N'New', 1), (N'Assigned', 2), (N'Resolved', 3), (N'Closed', 11)) v(s, b);
-- The shared expired state (no process, behaviour 9) an approval state's expiry leads to by default
-- (ProcessRepository.FindExpiredState, EditStateModel).
INSERT dbo.TicketState (TicketState, TicketStateBehaviorId, TicketTypeId) VALUES (N'Expired', 9, NULL);
-- The shared system states the recycle bin moves a ticket into and out of (RemoveTicketService takes the first
-- active state of behaviour 6, Remove, and 7, RestoreRemoved: TicketStateRepository.GetSystemStateByBehaviorId).
INSERT dbo.TicketState (TicketState, TicketStateBehaviorId, TicketTypeId) VALUES (N'Removed', 6, NULL), (N'Recovered', 7, NULL);
-- The shared state a reopened ticket moves to (behaviour 4, Open: the requester's and the solver's reopen,
-- TicketState.GetTicketStateIdByBehavior(UserReopen), TicketRepository.ReopenByRequester, a reply's reopen).
INSERT dbo.TicketState (TicketState, TicketStateBehaviorId, TicketTypeId) VALUES (N'Reopened', 4, NULL);
-- The template states a new process's New, Assigned, Resolved and Closed are copied from (no process, behaviours
-- 1, 2, 3 and 11: ProcessRepository.CreateDefaultStates).
INSERT dbo.TicketState (TicketState, TicketStateBehaviorId, TicketTypeId) VALUES (N'New', 1, NULL), (N'Assigned', 2, NULL), (N'Resolved', 3, NULL), (N'Closed', 11, NULL);
-- The request's workflow: the states a ticket may move to from its state (ftTicketStateList), so a new ticket
-- can be assigned or resolved, an assigned one resolved and a resolved one closed.
INSERT dbo.TicketStateRelation (BeginTicketStateId, EndTicketStateId) SELECT b.id, e.id
    FROM (VALUES (1, 2), (1, 3), (2, 3), (3, 11)) v(b, e)
    JOIN dbo.TicketState b ON b.TicketTypeId = 1 AND b.TicketStateBehaviorId = v.b
    JOIN dbo.TicketState e ON e.TicketTypeId = 1 AND e.TicketStateBehaviorId = v.e;
-- and a reopened request assigned or resolved again
INSERT dbo.TicketStateRelation (BeginTicketStateId, EndTicketStateId) SELECT b.id, e.id
    FROM dbo.TicketState b JOIN dbo.TicketState e ON e.TicketTypeId = 1 AND e.TicketStateBehaviorId IN (2, 3)
    WHERE b.TicketTypeId IS NULL AND b.TicketStateBehaviorId = 4;
-- The states' places in the workflow, as the workflow editor reads them (TicketStateOrder): New 1, the
-- states before resolving from 2, Resolved 1000, Closed 2000, the unusual states from 4000 (Reopened among them: a
-- move from Resolved to a state of lower order clears the resolved date, which StateChangeService's reopen reads).
UPDATE s SET [Order] = v.o FROM dbo.TicketState s
    JOIN (VALUES (1, 1), (2, 2), (3, 1000), (11, 2000), (9, 4000), (6, 4001), (7, 4002), (4, 4003)) v(b, o) ON v.b = s.TicketStateBehaviorId;
SET IDENTITY_INSERT dbo.TicketRelationType ON;
INSERT dbo.TicketRelationType (id, BeginName, EndName, Directional) VALUES (1, N'Related to', N'Related to', 0), (2, N'Parent', N'Child', 1), (3, N'Sub', N'Super', 1),
    -- a planned ticket follows the one its template made before (TicketPlanningService, TicketRelationTypes.Precedes)
    (20, N'Precedes', N'Follows', 1);
SET IDENTITY_INSERT dbo.TicketRelationType OFF;
-- (icon 1: the library's default icon, SectionController gives it to sections whose icon is removed; each uses its own
-- SLA rights, SlaRightsSectionId its own id, as SectionService makes a service; their ticket tags [#id], which every
-- save of a service registers in HdSectionMessageTag and refuses without)
-- The default icon itself, which Section/Icon serves: a blank placeholder (a transparent 1x1 PNG), a system icon.
SET IDENTITY_INSERT dbo.LibraryIcon ON;
INSERT dbo.LibraryIcon (Id, Name, Content, SystemIcon) VALUES (1, N'Default.png', 0x89504E470D0A1A0A0000000D49484452000000010000000108060000001F15C4890000000B49444154789C6360000200000500017A5EAB3F0000000049454E44AE426082, 1);
SET IDENTITY_INSERT dbo.LibraryIcon OFF;
INSERT dbo.tHdSection (iHdSectionId, sHdSection, sHdSectionShort, TicketTypeId, TileColor, LibraryIconId, SlaRightsSectionId, ShowInServiceCatalog, sHdSectionMessageTagPrefix, sHdSectionMessageTagSuffix) VALUES (2, N'Technical support', N'Technical support', 1, 16756255, 1, 2, 1, N'[#', N']'), (3, N'Coffee break', N'Coffee break', 1, 16756255, 1, 3, 1, N'[#', N']');
-- The extended service catalog (SectionRepository.GetExtendedCatalogFolderId: 4), a folder kept out of the catalog: the
-- initial setup offers its services for a custom catalog and moves the default services 2 and 3 into it.
INSERT dbo.tHdSection (iHdSectionId, sHdSection, sHdSectionShort, TicketTypeId, TileColor, LibraryIconId, SlaRightsSectionId, ShowInServiceCatalog, bHdSectionFolder, sHdSectionMessageTagPrefix, sHdSectionMessageTagSuffix) VALUES (4, N'Extended Service Catalog', N'Extended Service Catalog', 1, 16756255, 1, 4, 0, 1, N'[#', N']');
INSERT dbo.HdSectionMessageTag (Prefix, Suffix) VALUES (N'[#', N']');
SET IDENTITY_INSERT dbo.tSla ON;
INSERT dbo.tSla (iSlaId, sSla) VALUES (1, N'Standard'), (3, N'Standard'), (4, N'High'), (8, N'Low');
SET IDENTITY_INSERT dbo.tSla OFF;
GO
INSERT dbo.tblClass (intClassId, bComputer) SELECT value, 0 FROM string_split('5,21,30,37,42,46,47,50,51,58,59,63,64,65,68,79,80,5039', ',');
UPDATE dbo.tblClass SET bComputer = 1 WHERE intClassId IN (5, 47, 50);
-- (their names: Class.ClassCode's, else what the sample data's objects of the class hold)
INSERT dbo.tblDict (lintClassId, txtText) VALUES (5, N'Computer'), (21, N'Printer'), (30, N'Folder'), (37, N'Department'), (42, N'Store'),
    (46, N'Tablet'), (47, N'Notebook'), (50, N'Server'), (51, N'Organization'), (58, N'Mobile phone'), (59, N'Network device'),
    (63, N'Resource group'), (64, N'Azure SQL server'), (65, N'Azure SQL database'), (68, N'App service'), (79, N'Service'), (80, N'Storage'), (5039, N'Room');
-- An object is named by the property its class's objects carry as their name or host name (spCalcNodeNameList).
UPDATE c SET ObjectNameTemplate = v.t FROM dbo.tblClass c JOIN (VALUES (5, N'[$NodeCust.Hostname$]'), (7, N'[$NodeCust.User$]'),
    (21, N'[$NodeCust.Hostname$]'), (30, N'[$NodeCust.Name$]'), (37, N'[$NodeCust.Department$]'), (42, N'[$NodeCust.Name$]'), (46, N'[$NodeCust.Model$]'),
    (47, N'[$NodeCust.Hostname$]'), (50, N'[$NodeCust.Hostname$]'), (51, N'[$NodeCust.OrganizationName$]'), (58, N'[$NodeCust.Model$]'),
    (59, N'[$NodeCust.Hostname$]'), (63, N'[$NodeCust.ResourceGroup$]'), (64, N'[$NodeCust.AzureSqlServer$]'), (65, N'[$NodeCust.AzureSqlDatabase$]'),
    (68, N'[$NodeCust.Name$]'), (79, N'[$NodeCust.Name$]'), (80, N'[$NodeCust.Name$]'), (5039, N'[$NodeCust.Room$]')) v(id, t) ON v.id = c.intClassId;
INSERT dbo.tblNode (lintClassId, txtName, IsActive, IsHidden) VALUES (3, N'Templates', 1, 1);
INSERT dbo.tblNode (lintClassId, txtName, IsActive, IsTemplate, lintParentId) SELECT intClassId, N'Template', 1, 1, SCOPE_IDENTITY() FROM dbo.tblClass WHERE intClassId <> 3;
-- The recycle bin, the hidden object of class 2 removed objects go to (Object.GetSpecialObject; the objects list reads it).
INSERT dbo.tblNode (lintClassId, txtName, IsActive, IsHidden) VALUES (2, N'Recycle bin', 1, 1);
-- The other hidden special objects Object.GetSpecialObject finds by class (008's ObjectClass.Code): the groups
-- (Group, 20003; the move form tells of moving users and computers to it) and the "no object" placeholder
-- (SPECIAL_BEZ_OBJEKTU, 20007; a new ticket's objects leave it out). Their classes have no template.
INSERT dbo.tblClass (intClassId, bComputer) VALUES (20003, 0), (20007, 0);
INSERT dbo.tblDict (lintClassId, txtText) VALUES (20003, N'Groups'), (20007, N'No object');
INSERT dbo.tblNode (lintClassId, txtName, IsActive, IsHidden) VALUES (20003, N'Groups', 1, 1), (20007, N'No object', 1, 1);
UPDATE c SET DefaultObjectTemplateNodeId = n.intNodeId FROM dbo.tblClass c JOIN dbo.tblNode n ON n.lintClassId = c.intClassId AND n.IsTemplate = 1;
-- Their ancestors (tblNodeParent), which the trees read: the templates tree lists the templates under the templates root.
EXEC dbo.spRefreshNodeParent;
-- (a kind whose value has a column of NodeCust names it in ColumnName)
INSERT dbo.tblKind (txtName, intKindCode, KindDataTypeId, ColumnName) VALUES (N'Name', 0, 1, N'Name'), (N'Host name', 3, 1, N'Hostname'),
    (N'Serial number', 12, 1, N'SerialNumber'), (N'Manufacturer', 16, 1, N'Manufacturer'), (N'Supplier', 38, 1, N'Supplier'), (N'Purchase date', 40, 2, N'PurchaseDate'),
    (N'Description', 42, 1, N'Description'), (N'Email', 46, 1, N'Email'), (N'Organization', 48, 1, N'OrganizationName'), (N'Login', 54, 1, N'UserName'),
    (N'Model', 96, 1, N'Model'), (N'Warranty until', 106, 2, N'WarrantyUntil'), (N'Responsible person', 145, 4, N'PersonResponsibleForAsset'),
    (N'Azure SQL database', 10005, 1, N'AzureSqlDatabase'), (N'Azure SQL server', 10006, 1, N'AzureSqlServer'), (N'Department', 10012, 1, N'Department'), (N'Price', 10024, 1, N'Price'),
    (N'Resource group', 10025, 1, N'ResourceGroup'), (N'Room', 10026, 1, N'Room'), (N'User', 10043, 1, N'User'),
    (N'Assignment status', 191, 1, N'StatusAssetAssignment'), (N'Asset check status', 178, 1, N'StatusAssetCheck'), (N'Found', 103, 1, NULL),
    (N'Inventory number', 10014, 1, N'InventoryNumber');
-- The values of the assignment and asset check statuses by their behaviours (008's Asset.AssignmentStatus,
-- 017's AssetCheckStatusIds).
INSERT dbo.tblKindValue (lintKindId, KindValueBehaviorId, txtValue) SELECT k.intKindId, v.b, v.t FROM dbo.tblKind k
    JOIN (VALUES (191, 1, N'Pending'), (191, 2, N'Accepted'), (191, 3, N'Rejected'), (178, 1, N'Pending'), (178, 2, N'Found'), (178, 3, N'Not found')) v(c, b, t) ON v.c = k.intKindCode;
-- The kinds each class carries (ClassKind): those the sample data (SampleDataService.CreateObjects) fills on
-- the class's objects; the devices' kinds on every device class, the host name on those the sample names by it.
INSERT dbo.ClassKind (ClassId, KindId) SELECT c.id, k.intKindId FROM dbo.tblKind k CROSS JOIN (VALUES (5), (21), (46), (47), (50), (58), (59)) c(id)
    WHERE k.intKindCode IN (12, 16, 38, 40, 96, 106, 10024) OR k.intKindCode = 3 AND c.id NOT IN (46, 58);
INSERT dbo.ClassKind (ClassId, KindId) SELECT v.c, k.intKindId FROM dbo.tblKind k JOIN (VALUES (7, 10043), (7, 54), (7, 46), (51, 48), (37, 10012),
    (30, 0), (30, 145), (42, 0), (42, 145), (5039, 10026), (5039, 145), (79, 0), (79, 42), (80, 0), (80, 42), (63, 10025), (68, 0), (64, 10006),
    (65, 10005)) v(c, code) ON v.code = k.intKindCode;
-- The rights each kind gets when it is made (ObjectPropertyKindRepository.InsertDefaultValuesForNewKind): read for
-- the property readers, read and modify for the property managers, on every class.
INSERT dbo.KindRight (KindId, RoleId, ClassId, CanRead, CanModify) SELECT k.intKindId, r.iRoleId, NULL, 1, CASE r.RoleBehaviorId WHEN 18 THEN 1 END
    FROM dbo.tblKind k CROSS JOIN dbo.tRole r WHERE r.RoleBehaviorId IN (17, 18);
-- The object link types the sample data links by id (SampleDataService.CreateObjects: 1 devices to network
-- devices, 2 storages and services, 4 servers to what runs on them, 7 the link carrying the probability of a
-- vulnerability being exploited), as a link type an administrator makes (behaviour 1); no enum names them.
SET IDENTITY_INSERT dbo.NodeRelationType ON;
INSERT dbo.NodeRelationType (id, BeginName, EndName, NodeRelationTypeBehaviorId, Directional) VALUES (1, N'Connected to', N'Connected to', 1, 0),
    (2, N'Related to', N'Related to', 1, 0), (4, N'Parent', N'Child', 1, 1), (7, N'Vulnerability', N'Vulnerability', 1, 0);
SET IDENTITY_INSERT dbo.NodeRelationType OFF;
-- The documents' first folder (id 1, where AssetConfirmationService files the asset confirmations), which a
-- new document's form offers (a document's detail reads its folder by id).
SET IDENTITY_INSERT dbo.DocumentFolder ON;
INSERT dbo.DocumentFolder (id, Name, Objects, SwLicenses, Stocktakings) VALUES (1, N'Documents', 1, 1, 1);
SET IDENTITY_INSERT dbo.DocumentFolder OFF;
-- The document kinds by AMDocumentTypes (tblDocument.lintDocumentKindId; the attachment grids join their names).
INSERT dbo.tblDict (lintDocumentKindId, txtText) VALUES (1, N'Invoice'), (2, N'Transfer protocol'), (3, N'General document'), (4, N'Certificate'),
    (5, N'License agreement'), (6, N'Contract'), (7, N'Delivery note'), (8, N'Asset label'), (9, N'Invoice with product');
-- The object diary's texts the code reads by fixed ids. A property's change (tblLog.txtLog, ObjectPropertyRepository,
-- ImportAD's Db): lintPropEditMsgId 1, $1 the property's name, $2 the old value, $3 the new one; a property's value
-- removed with its property or the object's type (017's PropertyRepository.LogRemove, ObjectTypeRepository): 0, $1
-- the name, $2 the value.
INSERT dbo.tblDict (lintPropEditMsgId, txtText) VALUES (1, N'$1 changed from "$2" to "$3"'), (0, N'$1 removed (value "$2")');
-- The record kinds (ObjectDiaryGrid, 019's ObjectLogRepository: lintDiaryKindId): 1-3 tblLog's information, warning
-- and error (a property's change and the kinds it names no other way are information, 7-8 warnings), 4 the notes,
-- 5 tblHistory, 6 and 11 the documents and the removed ones, 7 the software found and installed, 8 tblLog's
-- notifications (11, 14), 9 the requests, 10 the loans, 12 the licences assigned and removed, 13 the SAM alerts,
-- 14 tblLog's asset assignment steps done by hand (13).
INSERT dbo.tblDict (lintDiaryKindId, txtText) VALUES (1, N'Information'), (2, N'Warning'), (3, N'Error'), (4, N'Note'), (5, N'History'),
    (6, N'Document'), (7, N'Software'), (8, N'Notification'), (9, N'Request'), (10, N'Loan'), (11, N'Removed document'), (12, N'License'),
    (13, N'SAM alert'), (14, N'Manual process');
-- A software entry's subject (lintInstallMsgId): 0 its installation detected, 1 installed by a person, 2 its
-- removal detected, 3 uninstalled by a person (the message names the product).
INSERT dbo.tblDict (lintInstallMsgId, txtText) VALUES (0, N'Installation detected'), (1, N'Installed'), (2, N'Uninstallation detected'), (3, N'Uninstalled');
-- A tblHistory entry's subject by its flags (lintHistoryFlags; only entries whose flags have one are listed): 768
-- moved (spMoveNode), 1024 an object made in the folder from a template and 1280 the object made (ObjectService),
-- 2816 moved by an object rule, 3072 a relation copied from the template (ModulFlags), 3329-3332 the relations
-- copied or moved from and to another object (ObjectRelationService), 3333 replaced by another object and 3334
-- the object replacing it (ObjectService.LogReplacement).
INSERT dbo.tblDict (lintHistoryFlags, txtText) VALUES (768, N'Moved'), (1024, N'Object created in folder'), (1280, N'Created from template'),
    (2816, N'Moved automatically'), (3072, N'Relation copied from template'), (3329, N'Relations copied from object'),
    (3330, N'Relations copied to object'), (3331, N'Relations moved from object'), (3332, N'Relations moved to object'),
    (3333, N'Replaced by object'), (3334, N'Replaces object');
-- A loan's subject and message (lintLendSubjId, lintLendMsgId: 0 lent, 1 returned; $1 the medium's type, $2 its
-- number) and the media types a loan names (tblMedia.lintMediaTypeId).
INSERT dbo.tblDict (lintLendSubjId, txtText) VALUES (0, N'Lent'), (1, N'Returned');
INSERT dbo.tblDict (lintLendMsgId, txtText) VALUES (0, N'$1 $2 lent'), (1, N'$1 $2 returned');
INSERT dbo.tblDict (lintMediaTypeId, txtText) VALUES (1, N'CD'), (2, N'DVD'), (3, N'USB flash drive'), (4, N'Other medium');
INSERT dbo.tColumn (sTable, sColumn, sTitle, sType) VALUES (N'NodeRelationCust', N'ProbabilityOfVulnerabilityBeingExploited', N'Probability', N'int'),
    (N'tHdTicket', N'mHdTicketNotice', N'Description', N'nvarchar');
GO
-- Who may file requests in the two sections (everyone, on service level 3) and who solves and manages
-- them (the administrators and the solvers' group).
INSERT dbo.tSlaRights (liSlaRightsSlaId, liSlaRightsRoleId, liHdSectionId, bSlaRightsDefault) SELECT 3, iRoleId, s, 1 FROM dbo.tRole CROSS JOIN (VALUES (2), (3)) v(s) WHERE bRoleEveryone = 1;
INSERT dbo.tHdSectionRights (liHdSectionRightsHdSectionId, liHdSectionRightsRoleId, Solver, Manager, RequesterRoleId)
    SELECT s, iRoleId, N'1', N'1', (SELECT iRoleId FROM dbo.tRole WHERE bRoleEveryone = 1) FROM dbo.tRole CROSS JOIN (VALUES (2), (3)) v(s) WHERE RoleBehaviorId = 3 OR iRoleId = 1002;
EXEC dbo.spUpdateHdSectionRightsCache;
GO

-- The derived role memberships of the persons above (the everyone-role holds every active person).
EXEC dbo.spRefreshRolePersonMembership;

-- The ticket's own columns the new-request form falls back to when its service's form places none
-- at the top (tHdSection.NewTicketTypeColumns reads them by table and column name).
INSERT dbo.tColumn (sTable, sColumn, sTitle, nOrder) VALUES
    (N'tHdTicket', N'RequestedForPersonId', N'Requested for', 0),
    (N'tHdTicket', N'sHdTicket', N'Request name', 1),
    (N'tHdTicket', N'@Description', N'Description', 2),
    (N'tHdTicket', N'@Attachments', N'Attachments', 3),
    (N'tHdTicket', N'liHdTicketSlaId', N'SLA', 4),
    (N'tHdTicket', N'TicketStateId', N'State', 5),
    (N'tHdTicket', N'liHdTicketUserPersonId', N'Requester', 6),
    (N'tHdTicket', N'liHdTicketSolverPersonId', N'Solver', 7);
GO

-- A ticket's impact, urgency and priority: a new ticket takes the impact and urgency of order 2 and the
-- priority marked by sExtra1 = '1' (ColumnValueService.GetDefault*); a priority's order is the impact's
-- plus the urgency's less one (TicketRepository.CalcPriority). The kinds of time off by the ids the
-- attendance report counts (1 illness, 2 vacation, 3 paid, 4 unpaid).
INSERT dbo.tColumn (sTable, sColumn, sTitle) VALUES (N'tHdTicket', N'Impact', N'Impact'), (N'tHdTicket', N'Urgency', N'Urgency'), (N'tHdTicket', N'Priority', N'Priority');
-- The ticket's other columns whose changes the ticket's history records (tHdTicket.Update and the
-- solver, group, state and service changes call Ticket.NewTicketChange by table and column name); the
-- organization and device code among them are those a ticket template stores its defaults under (TicketTemplateModel).
INSERT dbo.tColumn (sTable, sColumn, sTitle, Type) VALUES (N'tHdTicket', N'sHdTicketGroup', N'Group', N'nvarchar'),
    (N'tHdTicket', N'sHdTicketDeviceCode', N'Device code', N'nvarchar'), (N'tHdTicket', N'InternalTarget', N'Internal target', N'nvarchar'),
    (N'tHdTicket', N'InternalTargetDeadline', N'Internal target deadline', N'datetime'), (N'tHdTicket', N'iHdTicketSolverOrder', N'Solver order', N'int'),
    (N'tHdTicket', N'RelatedAccountId', N'Organization', N'int'), (N'tHdTicket', N'SolverGroupRoleId', N'Solver group', N'int'),
    (N'tHdTicket', N'liHdTicketHdSectionId', N'Service', N'int');
-- The ticket's objects (TicketNode), a field a process may take with asset management (CustomItemRepository.
-- FindColumnsForProcess, FormEditorService.FindColumnsAsync): its tickets show their Objects tab and the new-request form its objects.
INSERT dbo.tColumn (sTable, sColumn, sTitle) VALUES (N'tHdTicket', N'Objects', N'Objects');
INSERT dbo.tColumnValue (liColumnId, mColumnValue, ColumnValueShort, nOrder)
    SELECT c.iColumnId, v.Name, v.Name, v.nOrder
    FROM dbo.tColumn c CROSS JOIN (VALUES (N'Low', 1), (N'Medium', 2), (N'High', 3)) v(Name, nOrder)
    WHERE c.sTable = N'tHdTicket' AND c.sColumn IN (N'Impact', N'Urgency');
-- The priorities take the ids 18-22 (Very low ... Very high), the ones the sample tickets carry (SampleDataService).
SET IDENTITY_INSERT dbo.tColumnValue ON;
INSERT dbo.tColumnValue (iColumnValueId, liColumnId, mColumnValue, ColumnValueShort, nOrder, sExtra1)
    SELECT v.nOrder + 17, c.iColumnId, v.Name, v.Name, v.nOrder, CASE WHEN v.nOrder = 3 THEN N'1' END
    FROM dbo.tColumn c CROSS JOIN (VALUES (N'Very low', 1), (N'Low', 2), (N'Medium', 3), (N'High', 4), (N'Very high', 5)) v(Name, nOrder)
    WHERE c.sTable = N'tHdTicket' AND c.sColumn = N'Priority';
SET IDENTITY_INSERT dbo.tColumnValue OFF;
-- The ticket's feedback columns (their titles the resources FeedbackGeneral, ... name) and the ratings' values,
-- orders 0-4 named as the resources FeedbackValue0-4: the feedback page stores 5 less the stars given, and
-- the yes/no of FeedbackGeneral as order 1 (satisfied) or 4 (unsatisfied).
INSERT dbo.tColumn (sTable, sColumn, sTitle, Type, bUseColumnValue) VALUES (N'tHdTicket', N'FeedbackGeneral', N'General', N'int', 1),
    (N'tHdTicket', N'FeedbackSolveSpeed', N'Speed', N'int', 1), (N'tHdTicket', N'FeedbackProfessionality', N'Professionality', N'int', 1),
    (N'tHdTicket', N'FeedbackExpertise', N'Expertise', N'int', 1), (N'tHdTicket', N'FeedbackComment', N'Comment', N'nvarchar', 0);
INSERT dbo.tColumnValue (liColumnId, mColumnValue, ColumnValueShort, nOrder)
    SELECT c.iColumnId, v.Name, v.Name, v.nOrder
    FROM dbo.tColumn c CROSS JOIN (VALUES (N'Value 0', 0), (N'Value 1', 1), (N'Value 2', 2), (N'Value 3', 3), (N'Value 4', 4)) v(Name, nOrder)
    WHERE c.sTable = N'tHdTicket' AND c.sColumn IN (N'FeedbackGeneral', N'FeedbackSolveSpeed', N'FeedbackProfessionality', N'FeedbackExpertise');
-- The one row of each settings table (the object log joins tblSystemSetting; object rights and the scan
-- count limit off), the SAM alert rules 1-3 (inactive) with their messages (one tEmailTemplate row a rule,
-- which the Software alerts page fills and SamAlertsService sends) and the periodic alerts' periods by the ids
-- 007's planner reads.
INSERT dbo.tblSystemSetting DEFAULT VALUES;
INSERT dbo.MimerexServiceSettings DEFAULT VALUES;
INSERT dbo.SamAlertConfig DEFAULT VALUES;
INSERT dbo.SamAlertRule (Active) VALUES (0), (0), (0);
INSERT dbo.tEmailTemplate (SamAlertRuleId) VALUES (1), (2), (3);
INSERT dbo.PeriodicAlertPeriod (id, Name) VALUES (1, N'Daily'), (2, N'Weekly'), (3, N'Monthly');
INSERT dbo.tTimeOffKind (sTimeOffKind) VALUES (N'Illness'), (N'Vacation'), (N'Paid time off'), (N'Unpaid time off');
-- The alert severities (EHdTicketAlertSeverity: 1 low, 2 medium, 3 high) that SLA alert rules and ticket
-- alerts name, in each language of tLocale (the SLA alert rule form lists them in the person's language).
INSERT dbo.TicketAlertSeverity (TicketAlertSeverity) VALUES (N'Low'), (N'Medium'), (N'High');
INSERT dbo.TicketAlertSeverityLoc (LocaleId, TicketAlertSeverityId, TicketAlertSeverity)
SELECT l.iLocaleId, s.id, s.TicketAlertSeverity FROM dbo.tLocale l CROSS JOIN dbo.TicketAlertSeverity s;
GO

-- The webhooks' topics, by the ids 008's WebhookRepository joins them and 019's webhook models register
-- them with (the webhooks list shows a webhook with its topic's name).
SET IDENTITY_INSERT dbo.WebhookTopic ON;
INSERT dbo.WebhookTopic (id, Name) VALUES (1, N'Ticket transitions to status'), (2, N'Ticket field changed'),
    (3, N'Object created'), (4, N'Object moved'), (5, N'Object property changed');
SET IDENTITY_INSERT dbo.WebhookTopic OFF;
GO

-- The ticket tags a person marks tickets with (the tickets' Tag command lists TicketTagType in the person's
-- language, TicketTagTypeLoc), each with its colour, in each language of tLocale.
INSERT dbo.TicketTagType (id, Color, Name) VALUES (1, N'#D13438', N'Red'), (2, N'#CA5010', N'Orange'),
    (3, N'#FCE100', N'Yellow'), (4, N'#107C10', N'Green'), (5, N'#0078D4', N'Blue'), (6, N'#8764B8', N'Purple');
INSERT dbo.TicketTagTypeLoc (LocaleId, TicketTagTypeId, Name)
SELECT l.iLocaleId, t.id, t.Name FROM dbo.tLocale l CROSS JOIN dbo.TicketTagType t;
GO

-- The localized names of the states, ticket type, sections, service levels and column values above in
-- each language of tLocale (the *Loc tables the lists join on the person's language), as the admin
-- screens store them: a translation from tLocalization, else the record's own name.
EXEC dbo.spRebuildLocalizationCache;
GO
