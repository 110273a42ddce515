-- Stored procedures, written from their callers: the parameters each caller passes (by name or
-- position), the result sets or temp tables it reads, and what its names and comments say the
-- procedure does. Where a caller's use does not tell the logic, the body is minimal but gives the
-- caller the shape it reads.

-- Settings, session, sequences

CREATE PROCEDURE dbo.spUpdateInsertProperty
    @sProperty nvarchar(400) = NULL,
    @sPropertyValue nvarchar(max) = NULL,
    @bPropertyValue bit = NULL,
    @iPropertyValue int = NULL,
    @dPropertyValue datetime = NULL,
    @DbName nvarchar(400) = NULL,
    @value nvarchar(max) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF @sProperty IS NULL AND @DbName IS NOT NULL
    BEGIN
        SET @sProperty = @DbName;
        SET @sPropertyValue = @value;
    END;
    IF EXISTS (SELECT 1 FROM dbo.tProperty WHERE sProperty = @sProperty)
        UPDATE dbo.tProperty
        SET sPropertyValue = @sPropertyValue, bPropertyValue = @bPropertyValue, iPropertyValue = @iPropertyValue, dPropertyValue = @dPropertyValue
        WHERE sProperty = @sProperty;
    ELSE
        INSERT dbo.tProperty (sProperty, sPropertyValue, bPropertyValue, iPropertyValue, dPropertyValue)
        VALUES (@sProperty, @sPropertyValue, @bPropertyValue, @iPropertyValue, @dPropertyValue);
END;
GO

-- Puts the acting person (and time) into CONTEXT_INFO for triggers and logs.
CREATE PROCEDURE dbo.spSetContextInfo
    @personId int = NULL,
    @date datetime = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ci varbinary(128) = CAST(ISNULL(@personId, 0) AS varbinary(4)) + CAST(ISNULL(@date, GETUTCDATE()) AS varbinary(8));
    SET CONTEXT_INFO @ci;
END;
GO

-- Seconds a sign-in must wait after @loginTry failed attempts: none for the first three, then doubling up to a minute.
CREATE PROCEDURE dbo.spWebAppLoginDelay
    @loginTry int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CASE WHEN ISNULL(@loginTry, 0) <= 3 THEN 0
                WHEN @loginTry >= 9 THEN 60
                ELSE POWER(2, @loginTry - 3) END AS Delay;
END;
GO

-- Next value of a numeric sequence: prefix + number + suffix; the sequence moves on by one.
CREATE PROCEDURE dbo.spGetNextNumFromIdSeq
    @IdSeqId int,
    @actualNum nvarchar(50) OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @n int;
    SELECT @n = ISNULL(NextNumber, 1), @actualNum = LEFT(ISNULL(txtPrefix, N'') + CAST(ISNULL(NextNumber, 1) AS nvarchar(20)) + ISNULL(txtSuffix, N''), 50)
    FROM dbo.tblIdSeq WHERE intIdSeqId = @IdSeqId;
    UPDATE dbo.tblIdSeq SET NextNumber = @n + 1 WHERE intIdSeqId = @IdSeqId;
END;
GO

CREATE PROCEDURE dbo.spGetExternalServiceMetricId
    @externalServiceId int,
    @metricName nvarchar(400),
    @feature nvarchar(400) = NULL,
    @groupName nvarchar(400) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @id int = (SELECT TOP 1 Id FROM dbo.ExternalServiceMetric
                       WHERE ExternalServiceId = @externalServiceId AND MetricName = @metricName
                         AND ISNULL(Feature, N'') = ISNULL(@feature, N'') AND ISNULL(GroupName, N'') = ISNULL(@groupName, N''));
    IF @id IS NULL
    BEGIN
        INSERT dbo.ExternalServiceMetric (ExternalServiceId, MetricName, Feature, GroupName) VALUES (@externalServiceId, @metricName, @feature, @groupName);
        SET @id = SCOPE_IDENTITY();
    END;
    RETURN @id;
END;
GO

-- Adds @value to the metric's row for today.
CREATE PROCEDURE dbo.spIncrementMetricValue
    @metricId int,
    @value int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @day date = CAST(GETUTCDATE() AS date);
    UPDATE dbo.ExternalServiceMetricValue SET IntValue = ISNULL(IntValue, 0) + @value WHERE ExternalServiceMetricId = @metricId AND [Date] = @day;
    IF @@ROWCOUNT = 0
        INSERT dbo.ExternalServiceMetricValue (ExternalServiceMetricId, [Date], IntValue) VALUES (@metricId, @day, @value);
END;
GO

-- Localization: rebuilds the *Loc cache tables from the base rows and tLocalization.
CREATE PROCEDURE dbo.spRebuildLocalizationCache
AS
BEGIN
    SET NOCOUNT ON;
    DELETE dbo.StringLoc;
    INSERT dbo.StringLoc (StringId, LocaleId, String)
    SELECT iStringId, StringLocaleId, LocalizedString FROM dbo.vStringLoc;

    DELETE dbo.HdSectionLoc;
    INSERT dbo.HdSectionLoc (HdSectionId, LocaleId, HdSection, HdSectionShort, HdSectionDesc, DescriptionHtml, HdSectionKeywords)
    SELECT v.iHdSectionId, v.iHdSectionLocaleId, v.LocalizedSection, v.LocalizedSectionShort, v.LocalizedSectionDesc, v.LocalizedSectionDescriptionHtml, v.Keywords
    FROM dbo.vHdSectionLoc v;

    DELETE dbo.TicketStateLoc;
    INSERT dbo.TicketStateLoc (TicketStateId, LocaleId, TicketState, Description, SolverInstructions, CustomMessageForApproverTemplate, CustomNotificationForRequesterTemplate)
    SELECT v.id, v.TicketStateLocaleId, v.LocalizedState, v.LocalizedDescription, v.LocalizedInstructions, v.LocalizedMessageForApproverTemplate, v.LocalizedNotificationForRequesterTemplate
    FROM dbo.vTicketStateLoc v;

    DELETE dbo.SlaLoc;
    INSERT dbo.SlaLoc (SlaId, LocaleId, Sla, SlaDesc)
    SELECT v.iSlaId, v.SlaLocaleId, v.LocalizedSla, v.LocalizedSlaDesc FROM dbo.vSlaLoc v;

    DELETE dbo.ColumnValueLoc;
    INSERT dbo.ColumnValueLoc (ColumnValueId, ColumnId, LocaleId, ColumnValue, ColumnValueShort)
    SELECT v.iColumnValueId, v.liColumnId, v.ColumnValueLocaleId, v.LocalizedColumnValue, v.LocalizedColumnValueShort FROM dbo.vColumnValueLoc v;

    DELETE dbo.TicketTypeLoc;
    INSERT dbo.TicketTypeLoc (TicketTypeId, LocaleId, TicketType, TicketTypeDesc)
    SELECT v.id, v.TicketTypeLocaleId, v.LocalizedType, v.LocalizedDescription FROM dbo.vTicketTypeLoc v;
END;
GO

-- Maintenance

CREATE PROCEDURE dbo.spUpdateStatistics
AS
BEGIN
    SET NOCOUNT ON;
    EXEC sp_updatestats;
END;
GO

CREATE PROCEDURE dbo.spRebuildReorganizeIndexes
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @sql nvarchar(max) = N'';
    SELECT @sql = @sql + N'ALTER INDEX ALL ON ' + QUOTENAME(s.name) + N'.' + QUOTENAME(t.name) + N' REORGANIZE;' + NCHAR(10)
    FROM sys.tables t JOIN sys.schemas s ON s.schema_id = t.schema_id;
    EXEC sp_executesql @sql;
END;
GO

-- Drops performance records older than the retention setting (days, default 30).
CREATE PROCEDURE Perf.spPerfPurgeData
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @days int = ISNULL((SELECT iPropertyValue FROM dbo.tProperty WHERE sProperty = N'Perf.RetentionDays'), 30);
    DELETE d FROM Perf.AppOperationRecordData d
    WHERE d.AppOperationRecordId IN (SELECT r.Id FROM Perf.AppOperationRecord r WHERE r.OperationStart < DATEADD(DAY, -@days, GETUTCDATE()));
    DELETE Perf.AppOperationRecord WHERE OperationStart < DATEADD(DAY, -@days, GETUTCDATE());
END;
GO

-- Full-text data of tickets: the searchable text of one ticket (or of all when none is given).
CREATE PROCEDURE dbo.spUpdateFTS
    @iHdTicketId int = NULL,
    @First int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE t SET FullTextSearch = LEFT(ISNULL(t.sHdTicketMessageTag, N'') + N' ' + ISNULL(t.sHdTicket, N'') + N' ' + ISNULL(t.mHdTicketNotice, N''), 4000)
    FROM dbo.tHdTicket t
    WHERE @iHdTicketId IS NULL OR t.iHdTicketId = @iHdTicketId;
END;
GO

-- Persons and roles

-- Rebuilds the derived role memberships: the everyone-roles hold every active person; a role that
-- has member roles holds their persons (liRolePersonIncludedRoleId = the member role).
CREATE PROCEDURE dbo.spRefreshRolePersonMembership
    @fqdn nvarchar(400) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DELETE dbo.tRolePerson WHERE liRolePersonIncludedRoleId IS NOT NULL;

    INSERT dbo.tRolePerson (liRolePersonRoleId, liRolePersonPersonId, liRolePersonIncludedRoleId)
    SELECT r.iRoleId, p.iPersonId, r.iRoleId
    FROM dbo.tRole r CROSS JOIN dbo.tPerson p
    WHERE r.bRoleEveryone = 1 AND p.dPersonRemoved IS NULL AND p.bPersonSystem = 0
      AND NOT EXISTS (SELECT 1 FROM dbo.tRolePerson x WHERE x.liRolePersonRoleId = r.iRoleId AND x.liRolePersonPersonId = p.iPersonId);

    DECLARE @added int = 1, @guard int = 0;
    WHILE @added > 0 AND @guard < 20
    BEGIN
        INSERT dbo.tRolePerson (liRolePersonRoleId, liRolePersonPersonId, liRolePersonIncludedRoleId)
        SELECT DISTINCT rr.liRoleRoleRoleId, rp.liRolePersonPersonId, rr.liRoleRoleMemberRoleId
        FROM dbo.tRoleRole rr
        JOIN dbo.tRolePerson rp ON rp.liRolePersonRoleId = rr.liRoleRoleMemberRoleId
        WHERE NOT EXISTS (SELECT 1 FROM dbo.tRolePerson x WHERE x.liRolePersonRoleId = rr.liRoleRoleRoleId AND x.liRolePersonPersonId = rp.liRolePersonPersonId);
        SET @added = @@ROWCOUNT;
        SET @guard = @guard + 1;
    END;
END;
GO

-- Rebuilds PersonManager: every manager above a person, with the distance (1 = direct manager).
CREATE PROCEDURE dbo.spUpdatePersonManager
    @fqdn nvarchar(400) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DELETE dbo.PersonManager;
    INSERT dbo.PersonManager (EmployeePersonId, ManagerPersonId, Distance)
    SELECT iPersonId, liPersonManagerPersonId, 1 FROM dbo.tPerson
    WHERE liPersonManagerPersonId IS NOT NULL AND liPersonManagerPersonId <> iPersonId AND dPersonRemoved IS NULL;
    DECLARE @d int = 1;
    WHILE @@ROWCOUNT > 0 AND @d < 30
    BEGIN
        SET @d = @d + 1;
        INSERT dbo.PersonManager (EmployeePersonId, ManagerPersonId, Distance)
        SELECT DISTINCT pm.EmployeePersonId, p.liPersonManagerPersonId, @d
        FROM dbo.PersonManager pm
        JOIN dbo.tPerson p ON p.iPersonId = pm.ManagerPersonId
        WHERE pm.Distance = @d - 1 AND p.liPersonManagerPersonId IS NOT NULL AND p.liPersonManagerPersonId <> pm.EmployeePersonId
          AND NOT EXISTS (SELECT 1 FROM dbo.PersonManager x WHERE x.EmployeePersonId = pm.EmployeePersonId AND x.ManagerPersonId = p.liPersonManagerPersonId);
    END;
END;
GO

CREATE PROCEDURE dbo.spInsertToPersonEmailUsage
    @personId int,
    @personEmail nvarchar(400)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.PersonEmailUsage SET UsageCount = ISNULL(UsageCount, 0) + 1, LastUsed = GETUTCDATE()
    WHERE PersonId = @personId AND Email = @personEmail;
    IF @@ROWCOUNT = 0
        INSERT dbo.PersonEmailUsage (PersonId, Email, UsageCount, LastUsed) VALUES (@personId, @personEmail, 1, GETUTCDATE());
END;
GO

-- Persons matching a text: PersonId, emails and display lines (the caller inserts them into its temp table);
-- @guest 0 leaves the guests out (the callers' includeGuest).
CREATE PROCEDURE dbo.spPersonSearch
    @sample nvarchar(400) = NULL,
    @accountId int = NULL,
    @includeRemoved bit = 0,
    @personId int = NULL,
    @where nvarchar(max) = NULL,
    @top int = 100,
    @onlyCustomizableUsers bit = 0,
    @rightLimitationPersonId int = NULL,
    @guest bit = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @sql nvarchar(max) = N'
    SELECT TOP (@top) p.iPersonId, p.sPersonEmail, p.Email2,
        p.sPerson, ISNULL(p.sPersonEmail, N''''),
        p.sPerson + CASE WHEN p.sPersonEmail IS NULL THEN N'''' ELSE N'' <'' + p.sPersonEmail + N''>'' END
    FROM dbo.tPerson p
    WHERE (@includeRemoved = 1 OR p.dPersonRemoved IS NULL)
      AND p.bPersonSystem = 0 AND p.bHidden = 0
      AND (ISNULL(@guest, 1) = 1 OR p.bPersonGuest = 0)
      AND (@accountId IS NULL OR p.liAccountId = @accountId)
      AND (ISNULL(@sample, N'''') = N'''' OR p.sPerson LIKE N''%'' + @sample + N''%'' OR p.sPersonEmail LIKE N''%'' + @sample + N''%''
           OR p.sPersonLogin LIKE N''%'' + @sample + N''%'')
    ' + ISNULL(@where, N'') + N'
    ORDER BY p.sPerson';
    EXEC sp_executesql @sql, N'@top int, @sample nvarchar(400), @accountId int, @includeRemoved bit, @personId int, @rightLimitationPersonId int, @guest bit',
        @top = @top, @sample = @sample, @accountId = @accountId, @includeRemoved = @includeRemoved, @personId = @personId, @rightLimitationPersonId = @rightLimitationPersonId, @guest = @guest;
END;
GO

-- The person node (user object) and person of a login.
CREATE PROCEDURE Internal.spNodePersonFromLogin
    @username nvarchar(400)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 aup.NodeId, f.id AS PersonId
    FROM dbo.ftPersonFromLogin(@username) f
    LEFT JOIN dbo.vAssetUserPerson aup ON aup.PersonId = f.id;
END;
GO

-- Sections

-- Rebuilds the per-person section rights (HdSectionManager/Operator/Solver/Reader) from tHdSectionRights.
CREATE PROCEDURE dbo.spUpdateHdSectionRightsCache
    @fqdn nvarchar(400) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @r TABLE (HdSectionId int, PersonId int, RequesterRoleId int, Manager bit, Operator bit, Solver bit, Reader bit);
    INSERT @r
    SELECT r.liHdSectionRightsHdSectionId, ISNULL(rp.liRolePersonPersonId, r.liHdSectionRightsPersonId), r.RequesterRoleId,
        r.Manager, r.MainSolver, r.Solver, r.Reader
    FROM dbo.tHdSectionRights r
    LEFT JOIN dbo.tRolePerson rp ON rp.liRolePersonRoleId = r.liHdSectionRightsRoleId;

    DELETE dbo.HdSectionManager;
    INSERT dbo.HdSectionManager (HdSectionId, PersonId, RequesterRoleId) SELECT DISTINCT HdSectionId, PersonId, RequesterRoleId FROM @r WHERE Manager = 1 AND PersonId IS NOT NULL;
    DELETE dbo.HdSectionOperator;
    INSERT dbo.HdSectionOperator (HdSectionId, PersonId, RequesterRoleId) SELECT DISTINCT HdSectionId, PersonId, RequesterRoleId FROM @r WHERE Operator = 1 AND PersonId IS NOT NULL;
    DELETE dbo.HdSectionSolver;
    INSERT dbo.HdSectionSolver (HdSectionId, PersonId, RequesterRoleId) SELECT DISTINCT HdSectionId, PersonId, RequesterRoleId FROM @r WHERE Solver = 1 AND PersonId IS NOT NULL;
    DELETE dbo.HdSectionReader;
    INSERT dbo.HdSectionReader (HdSectionId, PersonId, RequesterRoleId) SELECT DISTINCT HdSectionId, PersonId, RequesterRoleId FROM @r WHERE Reader = 1 AND PersonId IS NOT NULL;
END;
GO

-- Rebuilds the stored full name (sHdSection) of a section and its subtree (all when NULL): the parent's full name
-- and the short name joined by '\' (a service without a short name keeps its own), then their names in the Loc cache.
CREATE PROCEDURE dbo.spHdSection_UpdateName
    @iHdSectionId int = NULL,
    @SectionId int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @id int = COALESCE(@iHdSectionId, @SectionId);
    DECLARE @names TABLE (id int PRIMARY KEY, name nvarchar(max));
    ;WITH t AS (
        SELECT s.iHdSectionId, CAST(ISNULL(ISNULL(p.sHdSection + N'\', N'') + s.sHdSectionShort, s.sHdSection) AS nvarchar(max)) AS name, 0 AS lvl
        FROM dbo.tHdSection s LEFT JOIN dbo.tHdSection p ON p.iHdSectionId = s.liHdSectionParentHdSectionId
        WHERE s.iHdSectionId = @id OR (@id IS NULL AND s.liHdSectionParentHdSectionId IS NULL)
        UNION ALL
        SELECT c.iHdSectionId, CAST(ISNULL(t.name + N'\' + c.sHdSectionShort, c.sHdSection) AS nvarchar(max)), t.lvl + 1
        FROM t JOIN dbo.tHdSection c ON c.liHdSectionParentHdSectionId = t.iHdSectionId
        WHERE t.lvl < 90
    )
    INSERT @names (id, name) SELECT iHdSectionId, name FROM t;
    UPDATE s SET sHdSection = n.name FROM dbo.tHdSection s JOIN @names n ON n.id = s.iHdSectionId;
    DELETE dbo.HdSectionLoc WHERE HdSectionId IN (SELECT id FROM @names);
    INSERT dbo.HdSectionLoc (HdSectionId, LocaleId, HdSection, HdSectionShort, HdSectionDesc, DescriptionHtml, HdSectionKeywords)
    SELECT v.iHdSectionId, v.iHdSectionLocaleId, v.LocalizedSection, v.LocalizedSectionShort, v.LocalizedSectionDesc, v.LocalizedSectionDescriptionHtml, v.Keywords
    FROM dbo.vHdSectionLoc v WHERE v.iHdSectionId IN (SELECT id FROM @names);
END;
GO

-- Refreshes the path texts of column values (the "parent / child" names of tree-like values).
CREATE PROCEDURE dbo.spUpdateColumnValuePath
    @ColumnId int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE cv SET sExtra1 = ISNULL(p.ColumnValueShort + N' / ', N'') + ISNULL(cv.ColumnValueShort, N'')
    FROM dbo.tColumnValue cv
    LEFT JOIN dbo.tColumnValue p ON p.iColumnValueId = cv.ParentValue
    WHERE cv.ParentValue IS NOT NULL AND (@ColumnId IS NULL OR cv.liColumnId = @ColumnId);
END;
GO

CREATE PROCEDURE dbo.spReplaceSectionRights
    @sectionId int,
    @sectionReplaceWithId int
AS
BEGIN
    SET NOCOUNT ON;
    DELETE dbo.tHdSectionRights WHERE liHdSectionRightsHdSectionId = @sectionId;
    INSERT dbo.tHdSectionRights (liHdSectionRightsHdSectionId, liHdSectionRightsRoleId, liHdSectionRightsPersonId, MainSolver, Solver, Manager, Reader, ExceptionalSolver, TicketReporter, SolverGroup, RequesterRoleId)
    SELECT @sectionId, liHdSectionRightsRoleId, liHdSectionRightsPersonId, MainSolver, Solver, Manager, Reader, ExceptionalSolver, TicketReporter, SolverGroup, RequesterRoleId
    FROM dbo.tHdSectionRights WHERE liHdSectionRightsHdSectionId = @sectionReplaceWithId;
    EXEC dbo.spUpdateHdSectionRightsCache;
END;
GO

CREATE PROCEDURE dbo.spReplaceSectionSLA
    @sectionId int,
    @sectionReplaceWithId int
AS
BEGIN
    SET NOCOUNT ON;
    DELETE dbo.tSlaRights WHERE liHdSectionId = @sectionId;
    INSERT dbo.tSlaRights (liSlaRightsSlaId, liSlaRightsRoleId, liSlaRightsPersonId, bSlaRightsDefault, liHdSectionId)
    SELECT liSlaRightsSlaId, liSlaRightsRoleId, liSlaRightsPersonId, bSlaRightsDefault, @sectionId
    FROM dbo.tSlaRights WHERE liHdSectionId = @sectionReplaceWithId;
END;
GO

-- Copies a section (with its rights and SLA; with its subtree when asked) under @dstParentSectionId.
CREATE PROCEDURE dbo.spCopySection
    @srcSectionId int = NULL,
    @dstParentSectionId int = NULL,
    @copyChildren bit = 0,
    @newSectionId int = NULL OUTPUT,
    @id int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SET @srcSectionId = COALESCE(@srcSectionId, @id);
    SET @newSectionId = dbo.fnGetNextSectionId();
    UPDATE dbo.SectionSequence SET NextSectionId = @newSectionId + 1;
    SELECT * INTO #s FROM dbo.tHdSection WHERE iHdSectionId = @srcSectionId;
    UPDATE #s SET iHdSectionId = @newSectionId, liHdSectionParentHdSectionId = @dstParentSectionId;
    INSERT dbo.tHdSection SELECT * FROM #s;
    DROP TABLE #s;
    INSERT dbo.tHdSectionRights (liHdSectionRightsHdSectionId, liHdSectionRightsRoleId, liHdSectionRightsPersonId, MainSolver, Solver, Manager, Reader, ExceptionalSolver, TicketReporter, SolverGroup, RequesterRoleId)
    SELECT @newSectionId, liHdSectionRightsRoleId, liHdSectionRightsPersonId, MainSolver, Solver, Manager, Reader, ExceptionalSolver, TicketReporter, SolverGroup, RequesterRoleId
    FROM dbo.tHdSectionRights WHERE liHdSectionRightsHdSectionId = @srcSectionId;
    INSERT dbo.tSlaRights (liSlaRightsSlaId, liSlaRightsRoleId, liSlaRightsPersonId, bSlaRightsDefault, liHdSectionId)
    SELECT liSlaRightsSlaId, liSlaRightsRoleId, liSlaRightsPersonId, bSlaRightsDefault, @newSectionId
    FROM dbo.tSlaRights WHERE liHdSectionId = @srcSectionId;
    IF @copyChildren = 1
    BEGIN
        DECLARE @child int, @newChild int;
        DECLARE @c_q TABLE (n int IDENTITY(1,1) PRIMARY KEY, v1 int);
        INSERT @c_q (v1)
            SELECT iHdSectionId FROM dbo.tHdSection WHERE liHdSectionParentHdSectionId = @srcSectionId AND dHdSectionRemoved IS NULL;
        DECLARE @c_i int = 1, @c_cnt int = (SELECT COUNT(*) FROM @c_q);
        WHILE @c_i <= @c_cnt
        BEGIN
            SELECT @child = v1 FROM @c_q WHERE n = @c_i;
            SET @c_i = @c_i + 1;
            EXEC dbo.spCopySection @child, @newSectionId, 1, @newChild OUTPUT;
        END;
    END;
    EXEC dbo.spUpdateHdSectionRightsCache;
END;
GO

-- Copies a process (ticket type) with its states and transitions under a new name.
CREATE PROCEDURE dbo.spDuplicateProcess
    @processId int,
    @processName nvarchar(400),
    @processDescription nvarchar(max) = NULL,
    @objectHealthImpact int = NULL,
    @newProcessId int = NULL OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    INSERT dbo.TicketType (TicketType, Description, TicketTypeBehaviorId, TicketTypeNodeHealthImpactId, BackResolveDeadlineHours, CustomField1)
    SELECT @processName, @processDescription, TicketTypeBehaviorId, ISNULL(@objectHealthImpact, TicketTypeNodeHealthImpactId), BackResolveDeadlineHours, CustomField1
    FROM dbo.TicketType WHERE id = @processId;
    SET @newProcessId = SCOPE_IDENTITY();

    DECLARE @map TABLE (oldId int, newId int);
    DECLARE @old int, @new int;
    DECLARE @c_q TABLE (n int IDENTITY(1,1) PRIMARY KEY, v1 int);
    INSERT @c_q (v1)
        SELECT id FROM dbo.TicketState WHERE TicketTypeId = @processId AND Removed IS NULL;
    DECLARE @c_i int = 1, @c_cnt int = (SELECT COUNT(*) FROM @c_q);
    WHILE @c_i <= @c_cnt
    BEGIN
        SELECT @old = v1 FROM @c_q WHERE n = @c_i;
        SET @c_i = @c_i + 1;
        INSERT dbo.TicketState (TicketState, Description, TicketStateBehaviorId, TicketTypeId, [Order], PauseSla, SendNotificationForRequester, SolverGroupRoleId,
            SolverInstructions, TransitToAllStates, CloseAfterSolution, IsApprovalState, ApprovalAutoStart, ApprovalExpirationHours, ApprovalPersonId, ApprovalSchemaId,
            DisplayCommandAssignToSolver, DisplayCommandMoveObjects, DisplayCommandMoveToService, DisplayCommandNewObject)
        SELECT TicketState, Description, TicketStateBehaviorId, @newProcessId, [Order], PauseSla, SendNotificationForRequester, SolverGroupRoleId,
            SolverInstructions, TransitToAllStates, CloseAfterSolution, IsApprovalState, ApprovalAutoStart, ApprovalExpirationHours, ApprovalPersonId, ApprovalSchemaId,
            DisplayCommandAssignToSolver, DisplayCommandMoveObjects, DisplayCommandMoveToService, DisplayCommandNewObject
        FROM dbo.TicketState WHERE id = @old;
        SET @new = SCOPE_IDENTITY();
        INSERT @map VALUES (@old, @new);
    END;

    INSERT dbo.TicketStateRelation (BeginTicketStateId, EndTicketStateId)
    SELECT b.newId, ISNULL(e.newId, r.EndTicketStateId)
    FROM dbo.TicketStateRelation r
    JOIN @map b ON b.oldId = r.BeginTicketStateId
    LEFT JOIN @map e ON e.oldId = r.EndTicketStateId;
END;
GO

-- Sections a staff member may open requests in for a requester, matching @filter, as the section rows
-- tHdSection.SuggestSectionForRequester reads (its suggestion names them by LocalizedSection).
CREATE PROCEDURE dbo.spHdSectionForRequesterSearch
    @filter nvarchar(400) = NULL,
    @defaultResults int = 100,
    @currentStaff int = NULL,
    @requester int = NULL,
    @moveToService bit = 0
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP (ISNULL(@defaultResults, 100)) s.*, s.sHdSection AS LocalizedSection, s.mHdSectionDesc AS LocalizedSectionDesc, s.DescriptionHtml AS LocalizedSectionDescriptionHtml
    FROM dbo.tHdSection s
    WHERE s.dHdSectionRemoved IS NULL AND s.bHdSectionFolder = 0
      AND EXISTS (SELECT 1 FROM dbo.vSlaAccess sa WHERE sa.liSlaAccessHdSectionId = s.iHdSectionId AND sa.liSlaAccessPersonId = @requester)
      AND (ISNULL(@filter, N'') = N'' OR s.sHdSection LIKE N'%' + @filter + N'%' OR s.sHdSectionShort LIKE N'%' + @filter + N'%')
    ORDER BY s.sHdSection;
END;
GO

-- Opening hours: the cached open intervals (UTC) for the next year, from the week pattern (opening and
-- closing hour of each valid day), exceptions and bank holidays.
CREATE PROCEDURE dbo.spOpeningHoursCache_Update
    @openingHoursId int = NULL,
    @id int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SET @openingHoursId = COALESCE(@openingHoursId, @id);
    DELETE dbo.tOpeningHoursCache WHERE @openingHoursId IS NULL OR liOpeningHoursId = @openingHoursId;

    DECLARE @oh int, @tz nvarchar(128), @region int, @day date, @last date;
    DECLARE @c_q TABLE (n int IDENTITY(1,1) PRIMARY KEY, v1 int, v2 nvarchar(128), v3 int);
    INSERT @c_q (v1, v2, v3)
        SELECT o.iOpeningHoursId, z.uid, o.BankHolidayRegionId FROM dbo.tOpeningHours o LEFT JOIN dbo.TimeZone z ON z.id = o.TimeZoneId WHERE @openingHoursId IS NULL OR o.iOpeningHoursId = @openingHoursId;
    DECLARE @c_i int = 1, @c_cnt int = (SELECT COUNT(*) FROM @c_q);
    WHILE @c_i <= @c_cnt
    BEGIN
        SELECT @oh = v1, @tz = v2, @region = v3 FROM @c_q WHERE n = @c_i;
        SET @c_i = @c_i + 1;
        SET @day = CAST(GETUTCDATE() AS date);
        SET @last = DATEADD(YEAR, 1, @day);
        WHILE @day < @last
        BEGIN
            INSERT dbo.tOpeningHoursCache (liOpeningHoursId, dFrom, dTo)
                SELECT @oh,
                    dbo.fnUtcTime(DATEADD(MINUTE, CAST(ISNULL(w.nOpeningHour, 0) * 60 AS int), CAST(@day AS datetime)), @tz),
                    dbo.fnUtcTime(DATEADD(MINUTE, CAST(ISNULL(w.nClosingHour, 24) * 60 AS int), CAST(@day AS datetime)), @tz)
                FROM dbo.tWeekOpeningHours w
                WHERE w.liOpeningHoursId = @oh
                  AND (w.dValidSince IS NULL OR w.dValidSince <= @day) AND (w.dInvalidSince IS NULL OR w.dInvalidSince > @day)
                  AND NOT EXISTS (SELECT 1 FROM dbo.tBankHoliday b WHERE b.liBankHolidayRegionId = @region AND CAST(b.dBankHoliday AS date) = @day)
                  AND 1 = CASE DATEDIFF(DAY, '19000101', @day) % 7
                              WHEN 0 THEN w.bMonday WHEN 1 THEN w.bTuesday WHEN 2 THEN w.bWednesday WHEN 3 THEN w.bThursday
                              WHEN 4 THEN w.bFriday WHEN 5 THEN w.bSaturday ELSE w.bSunday END;
            SET @day = DATEADD(DAY, 1, @day);
        END;
        -- exceptions: closed ones cut the day out, open ones add their interval
        DELETE c2 FROM dbo.tOpeningHoursCache c2
        JOIN dbo.tOpeningHoursException e ON e.liOpeningHoursId = @oh AND e.bOpen = 0 AND c2.dFrom < e.dTo AND c2.dTo > e.dFrom
        WHERE c2.liOpeningHoursId = @oh;
        INSERT dbo.tOpeningHoursCache (liOpeningHoursId, dFrom, dTo)
        SELECT @oh, e.dFrom, e.dTo FROM dbo.tOpeningHoursException e WHERE e.liOpeningHoursId = @oh AND e.bOpen = 1 AND e.dTo > GETUTCDATE();
    END;
END;
GO

-- Tickets

-- First reaction deadline from the SLA's reaction hours and the opening hours.
CREATE PROCEDURE dbo.spHdTicketRecalcFirstReaction
    @ticketId int
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE t SET FirstReactionDeadline = CASE WHEN s.nSlaReactionHours IS NULL THEN NULL
                                              ELSE dbo.fDeadline(s.liOpeningHoursId, t.dHdTicket, s.nSlaReactionHours + ISNULL(t.SlaPausedHours, 0)) END
    FROM dbo.tHdTicket t LEFT JOIN dbo.tSla s ON s.iSlaId = t.liHdTicketSlaId
    WHERE t.iHdTicketId = @ticketId;
END;
GO

-- NextActionDeadline: the first reaction deadline while the SLA has reaction hours and the ticket
-- has neither a reaction nor a resolution; otherwise the resolution deadline while unresolved;
-- otherwise NULL. OriginalDeadline is set once, from the first deadline.
CREATE PROCEDURE dbo.spHdTicketRecalcNextActionDeadline
    @ticketId int
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE t SET
        NextActionDeadline = CASE WHEN t.dHdTicketResolved IS NOT NULL THEN NULL
                                  WHEN s.nSlaReactionHours IS NOT NULL AND t.FirstReactionActId IS NULL THEN ISNULL(t.ShiftedFirstReactionDeadline, t.FirstReactionDeadline)
                                  ELSE ISNULL(t.ShiftedDeadline, t.dHdTicketDeadline) END,
        OriginalDeadline = ISNULL(t.OriginalDeadline, t.dHdTicketDeadline)
    FROM dbo.tHdTicket t LEFT JOIN dbo.tSla s ON s.iSlaId = t.liHdTicketSlaId
    WHERE t.iHdTicketId = @ticketId;
END;
GO

-- The solver reopens a resolved or closed ticket (TicketRepository.ReopenBySolver, in StateChangeService's reopen,
-- after the ticket moved to the reopen state): it is no longer resolved or closed, and becomes the person's if it has
-- no solver. One row changed = success.
CREATE PROCEDURE dbo.spHdTicketSolverOpen
    @ticketId int,
    @personId int
AS
BEGIN
    UPDATE dbo.tHdTicket SET dHdTicketResolved = NULL, liHdTicketResolvedPersonId = NULL, ClosedDate = NULL, ClosedByPersonId = NULL,
        liHdTicketSolverPersonId = ISNULL(liHdTicketSolverPersonId, @personId), LastActionDate = GETUTCDATE()
    WHERE iHdTicketId = @ticketId AND (dHdTicketResolved IS NOT NULL OR ClosedDate IS NOT NULL) AND dHdTicketRemoved IS NULL;
END;
GO

-- Hours the SLA was paused (closed pause intervals plus the running one).
CREATE PROCEDURE dbo.spUpdateSlaPausedHours
    @id int
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.tHdTicket
    SET SlaPausedHours = ISNULL(SlaPausedHours, 0)
        + CASE WHEN CurrentSlaPauseStart IS NULL THEN 0 ELSE DATEDIFF(MINUTE, CurrentSlaPauseStart, GETUTCDATE()) / 60.0 END,
        CurrentSlaPauseStart = CASE WHEN CurrentSlaPauseStart IS NULL THEN NULL ELSE GETUTCDATE() END
    WHERE iHdTicketId = @id;
END;
GO

-- Hours spent waiting for the requester: from the act that started the wait until now.
CREATE PROCEDURE dbo.spUpdateSlaHoursWithoutResponse
    @id int
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE t SET WaitedForUserHours = DATEDIFF(MINUTE, a.dAct, GETUTCDATE()) / 60.0
    FROM dbo.tHdTicket t JOIN dbo.tAct a ON a.iActId = t.WaitingActId
    WHERE t.iHdTicketId = @id AND t.dHdTicketResolved IS NULL;
END;
GO

-- Raises the SLA alerts of a ticket that are due (deadline, first reaction, internal target) and
-- points TopTicketAlertId at the most severe one.
CREATE PROCEDURE dbo.spUpdateTicketAlert
    @ticketId int
AS
BEGIN
    SET NOCOUNT ON;
    INSERT dbo.TicketAlert (TicketId, TicketAlertTypeId, SeverityId, Param1, Raised)
    SELECT a.liHdTicketId, 1, r.TicketAlertSeverityId, NULL, GETUTCDATE()
    FROM dbo.vSlaAlertDeadline a JOIN dbo.tSlaAlertRule r ON r.id = a.iSlaAlertRuleId
    WHERE a.liHdTicketId = @ticketId AND NOT EXISTS (SELECT 1 FROM dbo.TicketAlert x WHERE x.TicketId = @ticketId AND x.TicketAlertTypeId = 1);
    INSERT dbo.TicketAlert (TicketId, TicketAlertTypeId, SeverityId, Param1, Raised)
    SELECT a.liHdTicketId, 2, r.TicketAlertSeverityId, NULL, GETUTCDATE()
    FROM dbo.vSlaAlertFirstReaction a JOIN dbo.tSlaAlertRule r ON r.id = a.iSlaAlertRuleId
    WHERE a.liHdTicketId = @ticketId AND NOT EXISTS (SELECT 1 FROM dbo.TicketAlert x WHERE x.TicketId = @ticketId AND x.TicketAlertTypeId = 2);
    INSERT dbo.TicketAlert (TicketId, TicketAlertTypeId, SeverityId, Param1, Raised)
    SELECT a.liHdTicketId, 3, r.TicketAlertSeverityId, a.Title, GETUTCDATE()
    FROM dbo.vSlaAlertInternalTarget a JOIN dbo.tSlaAlertRule r ON r.id = a.iSlaAlertRuleId
    WHERE a.liHdTicketId = @ticketId AND NOT EXISTS (SELECT 1 FROM dbo.TicketAlert x WHERE x.TicketId = @ticketId AND x.TicketAlertTypeId = 3);

    UPDATE dbo.tHdTicket
    SET TopTicketAlertId = (SELECT TOP 1 a.id FROM dbo.TicketAlert a WHERE a.TicketId = @ticketId ORDER BY a.SeverityId DESC, a.Raised DESC)
    WHERE iHdTicketId = @ticketId;
END;
GO

-- Sum of the opening-hours time from the ticket's creation to its current target (first reaction
-- or deadline), for one ticket or all open ones.
CREATE PROCEDURE dbo.spUpdateTicketHoursToCurrentTarget
    @messageType int = NULL,
    @id int = NULL,
    @ForceAll bit = 0,
    @TicketId int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SET @id = COALESCE(@id, @TicketId);
    UPDATE t SET SumOfAllOpeningHoursIntervalsToCurrentTarget =
        CASE WHEN t.NextActionDeadline IS NULL THEN NULL
             WHEN s.liOpeningHoursId IS NULL OR NOT EXISTS (SELECT 1 FROM dbo.tOpeningHoursCache c0 WHERE c0.liOpeningHoursId = s.liOpeningHoursId)
                 THEN DATEDIFF(MINUTE, t.dHdTicket, t.NextActionDeadline) / 60.0
             ELSE (SELECT SUM(DATEDIFF(MINUTE, CASE WHEN c.dFrom < t.dHdTicket THEN t.dHdTicket ELSE c.dFrom END,
                                                CASE WHEN c.dTo > t.NextActionDeadline THEN t.NextActionDeadline ELSE c.dTo END)) / 60.0
                   FROM dbo.tOpeningHoursCache c
                   WHERE c.liOpeningHoursId = s.liOpeningHoursId AND c.dTo > t.dHdTicket AND c.dFrom < t.NextActionDeadline) END
    FROM dbo.tHdTicket t LEFT JOIN dbo.tSla s ON s.iSlaId = t.liHdTicketSlaId
    WHERE (@id IS NULL OR t.iHdTicketId = @id) AND (@id IS NOT NULL OR ISNULL(@ForceAll, 0) = 1 OR t.dHdTicketResolved IS NULL);
END;
GO

-- Read marks: PersonTicketDisplay holds when a person last displayed a ticket and whether events are
-- left unread; PersonEventDisplay the events (acts, approval items) the person has displayed (read), as
-- 017's tHdTicket.MarkAsReadSingleEvent inserts and MarkAsUnreadSingleEvent deletes them. Displaying the
-- ticket leaves its events' marks alone: its log shows the unread ones, which Ticket/ReadAllEvents
-- (spReadAllDiary) marks read.
CREATE PROCEDURE dbo.spSavePersonTicketDisplay
    @TicketId int,
    @PersonId int
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.PersonTicketDisplay SET LastDisplayed = GETUTCDATE(), EventsNotDisplayed = 0 WHERE TicketId = @TicketId AND PersonId = @PersonId;
    IF @@ROWCOUNT = 0
        INSERT dbo.PersonTicketDisplay (TicketId, PersonId, LastDisplayed, EventsNotDisplayed) VALUES (@TicketId, @PersonId, GETUTCDATE(), 0);
END;
GO

-- A ticket's unread events recounted after a read mark changed (017's tHdTicket.CalcUnreadTicket, 008's
-- RecalcUnreadEvents after an act's author was marked as its reader): the ticket (given, or the act's or
-- approval item's) is unread for each person who displayed it while one of its acts has no read mark of
-- theirs. Gives the count of the person's unread acts on the ticket.
CREATE PROCEDURE dbo.spCalcUnreadTicket
    @PersonId int = NULL,
    @TicketId int = NULL,
    @ActId int = NULL,
    @ApprovalItemId int = NULL,
    @HdTicketId int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SET @TicketId = COALESCE(@TicketId, @HdTicketId, (SELECT liActHdTicketId FROM dbo.tAct WHERE iActId = @ActId),
        (SELECT a.liHdTicketApprovalHdTicketId FROM dbo.tHdTicketApprovalItem i
         JOIN dbo.tHdTicketApproval a ON a.iHdTicketApprovalId = i.liHdTicketApprovalItemHdTicketApprovalId
         WHERE i.iHdTicketApprovalItemId = @ApprovalItemId));
    UPDATE d SET EventsNotDisplayed = CASE WHEN EXISTS (SELECT 1 FROM dbo.tAct a WHERE a.liActHdTicketId = @TicketId AND a.dActRemoved IS NULL
            AND NOT EXISTS (SELECT 1 FROM dbo.PersonEventDisplay e WHERE e.PersonId = d.PersonId AND e.ActId = a.iActId)) THEN 1 ELSE 0 END
    FROM dbo.PersonTicketDisplay d WHERE d.TicketId = @TicketId;
    SELECT COUNT(*) FROM dbo.tAct a WHERE a.liActHdTicketId = @TicketId AND a.dActRemoved IS NULL
        AND NOT EXISTS (SELECT 1 FROM dbo.PersonEventDisplay e WHERE e.PersonId = @PersonId AND e.ActId = a.iActId);
END;
GO

-- Position (1-based, newest first) of the person's oldest unread act, and whether anything is unread.
CREATE PROCEDURE dbo.spGetUnreadActPosition
    @ticketId int,
    @personId int,
    @tabMode int = NULL,
    @localeId int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @oldestUnread datetime = (SELECT MIN(a.dAct) FROM dbo.tAct a
                                      WHERE a.liActHdTicketId = @ticketId AND a.dActRemoved IS NULL
                                        AND NOT EXISTS (SELECT 1 FROM dbo.PersonEventDisplay e WHERE e.PersonId = @personId AND e.ActId = a.iActId));
    SELECT CASE WHEN @oldestUnread IS NULL THEN NULL
                ELSE (SELECT COUNT(*) FROM dbo.tAct a WHERE a.liActHdTicketId = @ticketId AND a.dActRemoved IS NULL AND a.dAct >= @oldestUnread) END AS LastUnreadActPosition,
           CAST(CASE WHEN @oldestUnread IS NOT NULL
                       OR EXISTS (SELECT 1 FROM dbo.PersonTicketDisplay d WHERE d.TicketId = @ticketId AND d.PersonId = @personId AND d.EventsNotDisplayed = 1)
                     THEN 1 ELSE 0 END AS bit) AS TicketUnread;
END;
GO

CREATE PROCEDURE dbo.spReadAllDiary
    @personId int,
    @ticketId int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    INSERT dbo.PersonEventDisplay (PersonId, ActId)
    SELECT @personId, a.iActId FROM dbo.tAct a
    WHERE (@ticketId IS NULL OR a.liActHdTicketId = @ticketId)
      AND NOT EXISTS (SELECT 1 FROM dbo.PersonEventDisplay e WHERE e.PersonId = @personId AND e.ActId = a.iActId);
    UPDATE dbo.PersonTicketDisplay SET EventsNotDisplayed = 0, LastDisplayed = GETUTCDATE()
    WHERE PersonId = @personId AND (@ticketId IS NULL OR TicketId = @ticketId);
END;
GO

CREATE PROCEDURE dbo.spReadAllCommunication
    @personId int,
    @ticketId int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.spReadAllDiary @personId, @ticketId;
END;
GO

-- Columns that must be filled to move a ticket into a state (rows of vColumnLoc in the locale).
CREATE PROCEDURE dbo.spStateReqCol
    @ticketId int = NULL,
    @stateId int,
    @localeId int,
    @newTicket bit = 0
AS
BEGIN
    SET NOCOUNT ON;
    SELECT c.*, CAST(CASE WHEN c.sTable = N'tHdTicket' THEN 1 ELSE 0 END AS bit) AS IsSystem
    FROM dbo.TicketStateRequiredColumn rc
    JOIN dbo.vColumnLoc c ON c.iColumnId = rc.ColumnId AND c.ColumnLocaleId = @localeId
    WHERE rc.TicketStateId = @stateId AND c.Removed IS NULL
    ORDER BY c.nOrder;
END;
GO

-- Tickets matching a search text, with what the suggestion list shows (the columns of the caller's #ids).
CREATE PROCEDURE dbo.spTicketSearch
    @suggest nvarchar(400),
    @personId int,
    @maxRows int = 100,
    @whereCondition nvarchar(max) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @sql nvarchar(max) = N'
    SELECT TOP (@maxRows) t.iHdTicketId AS TicketId, t.sHdTicket AS TicketName, t.sHdTicketUser AS TicketRequester, ru.PersonPortraitHash AS TicketRequesterPortraitHash,
        so.sPerson AS TicketSolver, s.sHdSection AS TicketSection,
        CASE WHEN t.ApprovalId IS NULL THEN 0 ELSE 1 END AS TicketApproving, CASE WHEN s.sHdSectionHdTicketCustomWorkflowUrl IS NULL THEN 0 ELSE 1 END AS TicketCustomWorkflow,
        ISNULL(t.liHdTicketUserPersonId, 0) AS TicketUserId, ts.TicketState, s.TileType, s.LibraryIconId AS ImgId, s.TileColor AS BackgroundColor, sa.sAccount AS SolverAccount, ra.sAccount AS RequesterAccount,
        t.sHdTicketMessageTag AS RequestTag, CAST(pr.OnlyRequester AS int) AS OnlyRequester, CAST(pr.Operator AS int) AS Operator
    FROM dbo.tHdTicket t
    JOIN dbo.vHdTicketPersonRead pr ON pr.liHdTicketId = t.iHdTicketId AND pr.liPersonId = @personId
    LEFT JOIN dbo.tHdSection s ON s.iHdSectionId = t.liHdTicketHdSectionId
    LEFT JOIN dbo.tPerson ru ON ru.iPersonId = t.liHdTicketUserPersonId
    LEFT JOIN dbo.tAccount ra ON ra.iAccountId = ru.liAccountId
    LEFT JOIN dbo.tPerson so ON so.iPersonId = t.liHdTicketSolverPersonId
    LEFT JOIN dbo.tAccount sa ON sa.iAccountId = so.liAccountId
    LEFT JOIN dbo.TicketState ts ON ts.id = t.TicketStateId
    WHERE t.dHdTicketRemoved IS NULL
      AND (ISNULL(@suggest, N'''') = N'''' OR t.sHdTicket LIKE N''%'' + @suggest + N''%'' OR t.sHdTicketMessageTag LIKE N''%'' + @suggest + N''%''
           OR CAST(t.iHdTicketId AS nvarchar(20)) = @suggest OR t.FullTextSearch LIKE N''%'' + @suggest + N''%'')
    ' + ISNULL(@whereCondition, N'') + N'
    ORDER BY t.iHdTicketId DESC';
    EXEC sp_executesql @sql, N'@suggest nvarchar(400), @personId int, @maxRows int', @suggest = @suggest, @personId = @personId, @maxRows = @maxRows;
END;
GO

-- Detail of one ticket as the ticket form reads it (the ticket row plus names and derived values; the second
-- Priority column, the value's localized name, is the one the readers' models take: Dapper sets the later one;
-- so is the second NextActionDeadline, vHdTicket's; the tag is the person's own, TicketTag).
CREATE PROCEDURE Internal.spTicketInfo
    @iHdTicketId int = NULL,
    @localeId int = NULL,
    @iPersonId int = NULL,
    @id int = NULL,
    @ticketId int = NULL,
    @personId int = NULL,
    @currentPersonId int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SET @iHdTicketId = COALESCE(@iHdTicketId, @id, @ticketId);
    SET @iPersonId = COALESCE(@iPersonId, @personId, @currentPersonId);
    SELECT t.*,
        t.iHdTicketId AS Id,
        s.LocalizedSection AS sHdSection, s.LocalizedSectionShort AS sHdSectionShort, s.LocalizedSectionDesc AS mHdSectionDesc,
        s.sHdSectionUserShowFields, s.sHdSectionEmail, s.sHdSectionHdTicketCustomWorkflowUrl AS sHdTicketCustomWorkflowUrl,
        so.sPerson AS sHdTicketSolverPerson, sg.sRole AS SolverGroup,
        pv.LocalizedColumnValueShort AS Priority, pv.nOrder AS PriorityOrder, uv.LocalizedColumnValueShort AS UrgencyLoc, iv.LocalizedColumnValueShort AS ImpactLoc,
        sl.LocalizedSla AS sHdTicketSla, t.liHdTicketSlaId AS iSlaId,
        sa.mActNotice AS mHdTicketStartingActNotice,
        ISNULL(t.WorkHours, 0) AS nHdTicketWorkHours, ISNULL(t.TravelHours, 0) AS nHdTicketTravelHours, ISNULL(t.TravelKm, 0) AS nHdTicketTravelKm,
        c.bHdTicketUserOpenProtected, ua.sAccount AS sUserAccount, tt.LocalizedType AS processOnTicket,
        v.SlaPause, v.IsSlaPaused, v.IsNextActionInternalTarget, v.IsNextActionCurrentTask,
        ts.LocalizedState AS TicketState, ts.[Order] AS TicketStatusOrder, ts.IsApprovalState AS IsInApprovalStatus,
        ts.DisplayCommandMoveToService, ts.DisplayCommandAssignToSolver, ts.DisplayCommandNewObject, ts.DisplayCommandMoveObjects,
        CAST(CASE WHEN t.RequestedForPersonId IS NOT NULL AND t.RequestedForPersonId <> t.liHdTicketUserPersonId THEN 1 ELSE 0 END AS bit) AS IsTicketRequestedForDifferentUser,
        rf.sPerson AS RequestedForName, rf.AzureAdObjectId AS RequestedForAzureAdObjectId, rfa.sAccount AS RequestedForAccountName,
        rp.ParticipantCount AS RequestParticipantsCount, rpp.sPerson AS FirstRequestParticipant,
        (SELECT COUNT(*) FROM dbo.Subscriber x WHERE x.TicketId = t.iHdTicketId) AS SubscribersCount,
        (SELECT TOP 1 p.sPerson FROM dbo.Subscriber x JOIN dbo.tPerson p ON p.iPersonId = x.PersonId WHERE x.TicketId = t.iHdTicketId ORDER BY p.sPerson) AS FirstSubscriber,
        al.Param1 AS TicketAlertText, al.SeverityId AS TicketAlertSeverityId,
        v.NextActionDeadline, tgt.Color AS TicketTagColor, tgl.Name AS TicketTagName
    FROM dbo.tHdTicket t
    LEFT JOIN dbo.vHdSectionLoc s ON s.iHdSectionId = t.liHdTicketHdSectionId AND s.iHdSectionLocaleId = @localeId
    LEFT JOIN dbo.tPerson so ON so.iPersonId = t.liHdTicketSolverPersonId
    LEFT JOIN dbo.tRole sg ON sg.iRoleId = t.SolverGroupRoleId
    LEFT JOIN dbo.vColumnValueLoc pv ON pv.iColumnValueId = t.Priority AND pv.ColumnValueLocaleId = @localeId
    LEFT JOIN dbo.vColumnValueLoc uv ON uv.iColumnValueId = t.Urgency AND uv.ColumnValueLocaleId = @localeId
    LEFT JOIN dbo.vColumnValueLoc iv ON iv.iColumnValueId = t.Impact AND iv.ColumnValueLocaleId = @localeId
    LEFT JOIN dbo.vSlaLoc sl ON sl.iSlaId = t.liHdTicketSlaId AND sl.SlaLocaleId = @localeId
    LEFT JOIN dbo.tAct sa ON sa.iActId = t.liHdTicketStartingActId
    LEFT JOIN dbo.vHdTicketCalc c ON c.iHdTicketId = t.iHdTicketId
    LEFT JOIN dbo.tPerson u ON u.iPersonId = t.liHdTicketUserPersonId
    LEFT JOIN dbo.tAccount ua ON ua.iAccountId = u.liAccountId
    LEFT JOIN dbo.tHdSection hs ON hs.iHdSectionId = t.liHdTicketHdSectionId
    LEFT JOIN dbo.vTicketTypeLoc tt ON tt.id = hs.TicketTypeId AND tt.TicketTypeLocaleId = @localeId
    LEFT JOIN dbo.vHdTicket v ON v.liHdTicketId = t.iHdTicketId
    LEFT JOIN dbo.vTicketStateLoc ts ON ts.id = t.TicketStateId AND ts.TicketStateLocaleId = @localeId
    LEFT JOIN dbo.tPerson rf ON rf.iPersonId = t.RequestedForPersonId
    LEFT JOIN dbo.tAccount rfa ON rfa.iAccountId = rf.liAccountId
    LEFT JOIN dbo.vRequestParticipant rp ON rp.TicketId = t.iHdTicketId
    LEFT JOIN dbo.tPerson rpp ON rpp.iPersonId = rp.FirstParticipantPersonId
    LEFT JOIN dbo.TicketAlert al ON al.id = t.TopTicketAlertId
    LEFT JOIN dbo.TicketTag tg ON tg.TicketId = t.iHdTicketId AND tg.PersonId = @iPersonId
    LEFT JOIN dbo.TicketTagType tgt ON tgt.id = tg.TicketTagTypeId
    LEFT JOIN dbo.TicketTagTypeLoc tgl ON tgl.TicketTagTypeId = tgt.id AND tgl.LocaleId = @localeId
    WHERE t.iHdTicketId = @iHdTicketId;
END;
GO

-- Values of the ticket's custom columns (tHdTicketCust) with their titles in the locale.
CREATE PROCEDURE Internal.spRequestCustomColumns
    @HdTicketId int,
    @LocaleId int = NULL,
    @PersonId int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    -- Each column as CustomColumns.GetValues reads it (tColumn's fields), with the ticket's values under the columns' names.
    SELECT c.bUseColumnValue, c.iColumnId, c.mDescription, c.Multiline, c.nOrder, c.Removed, c.sColumn, c.sTable, c.sTitle, c.[Type] AS sType,
        c.MaxLength AS nLength, c.Localize, c.ColumnLocaleId, c.LocalizedTitle, c.LocalizedDescription, c.RoleId, c.[Precision], c.IncludeInIntegrations, TC.*
    FROM dbo.vColumnLoc c
    LEFT JOIN dbo.tHdTicketCust TC ON TC.liHdTicketId = @HdTicketId
    WHERE c.sTable = N'tHdTicketCust' AND c.Removed IS NULL AND c.ColumnLocaleId = @LocaleId
    ORDER BY c.nOrder;
END;
GO

-- Counts of a ticket's links: related tickets, objects and parents.
CREATE PROCEDURE Internal.spRequestLinksCount
    @ticketId int,
    @personId int = NULL,
    @onlyParents bit = 0
AS
BEGIN
    SET NOCOUNT ON;
    SELECT
        (SELECT COUNT(*) FROM dbo.ftRelations(@ticketId, @personId, 1)) AS RelationsCount,
        (SELECT COUNT(*) FROM dbo.TicketNode n WHERE n.TicketId = @ticketId AND n.Removed IS NULL) AS ObjectsCount,
        (SELECT COUNT(*) FROM dbo.TicketRelation r WHERE r.EndHdTicketId = @ticketId AND r.Removed IS NULL) AS ParentsCount;
END;
GO

-- Communication of a ticket: its acts with what the communication tab shows (the caller's #communication).
-- Positional: (@request, @includeRemoved, @personId, @start, @actId, @mode, @localeId, @ftsConditions, @query, @top, @includeTotal).
CREATE PROCEDURE dbo.spRequestCommunication
    @request int = NULL,
    @includeRemoved bit = 0,
    @personId int = NULL,
    @start int = 0,
    @actId int = NULL,
    @mode int = 0,
    @localeId int = NULL,
    @ftsConditions nvarchar(max) = NULL,
    @query nvarchar(max) = NULL,
    @top int = NULL,
    @includeTotal bit = 0,
    @id int = NULL,
    @displayPersonId int = NULL,
    @tabMode int = NULL,
    @isCustomerPortal bit = 0,
    @operationId int = NULL,
    @personLocaleId int = NULL,
    @ftsQuery nvarchar(max) = NULL,
    -- The names 017's TicketRepository passes for the ticket, includeRemoved, actId and the tab mode.
    @p0 int = NULL,
    @p1 bit = NULL,
    @p3 int = NULL,
    @p4 int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SET @request = COALESCE(@request, @id, @p0);
    SET @includeRemoved = COALESCE(@p1, @includeRemoved);
    SET @actId = COALESCE(@actId, @p3);
    SET @tabMode = COALESCE(@tabMode, @p4);
    SET @personId = COALESCE(@personId, @displayPersonId);
    SET @localeId = COALESCE(@localeId, @personLocaleId);
    DECLARE @total int = (SELECT COUNT(*) FROM dbo.tAct a WHERE a.liActHdTicketId = @request AND (@includeRemoved = 1 OR a.dActRemoved IS NULL));
    SELECT x.iActId, x.liActHdTicketApprovalItemId, x.dAct, x.dActRemoved, x.sAct, x.mActNotice, x.bActNoticeOverflow, x.sActFrom, x.sActFromEmail,
        x.liActFromPersonId, x.sActTo, x.sActToEmail, x.sActCc, x.liActKindId, x.RelationId, x.TicketChangeId, x.SlaAlertId, x.UserRead,
        x.nActWorkHours, x.nActTravelHours, x.nActTravelKm, x.bNoCharge, x.sActKind, x.iHdTicketId, x.sHdTicket, x.liHdTicketStartingActId,
        x.liHdTicketUserPersonId, x.sHdTicketUser, x.sHdTicketUserEmail, x.ApprovalId, x.liHdTicketHdSectionId, x.bPersonSystem, x.PersonPortraitHash,
        x.AzureAdObjectId, x.PersonEventDisplayed, x.bDocument, x.sActDisplayStyle, x.ShowInBriefMode, x.HasHtml, x.ActOperationId, x.ActMarkId,
        x.TicketNodeId, x.TicketTaskId, x.RowNum, x.Total, x.TrId, x.Removed, x.TicketTaskCompleted
    FROM (
        SELECT a.iActId, a.liActHdTicketApprovalItemId, a.dAct, a.dActRemoved, a.sAct, a.mActNotice, CAST(0 AS bit) AS bActNoticeOverflow,
            a.sActFrom, a.sActFromEmail, a.liActFromPersonId, a.sActTo, a.sActToEmail, a.sActCc, a.liActKindId, a.RelationId,
            CAST(NULL AS int) AS TicketChangeId, CAST(NULL AS int) AS SlaAlertId, ISNULL(a.UserRead, 0) AS UserRead,
            ISNULL(a.nActWorkHours, 0) AS nActWorkHours, ISNULL(a.nActTravelHours, 0) AS nActTravelHours, ISNULL(a.nActTravelKm, 0) AS nActTravelKm,
            ISNULL(a.bNoCharge, 0) AS bNoCharge, k.sActKind, t.iHdTicketId, t.sHdTicket, t.liHdTicketStartingActId,
            ISNULL(t.liHdTicketUserPersonId, 0) AS liHdTicketUserPersonId, t.sHdTicketUser, t.sHdTicketUserEmail, t.ApprovalId,
            ISNULL(t.liHdTicketHdSectionId, 0) AS liHdTicketHdSectionId, p.bPersonSystem, p.PersonPortraitHash, p.AzureAdObjectId,
            CASE WHEN EXISTS (SELECT 1 FROM dbo.PersonEventDisplay e WHERE e.PersonId = @personId AND e.ActId = a.iActId) THEN 1 ELSE 0 END AS PersonEventDisplayed,
            CAST(CASE WHEN EXISTS (SELECT 1 FROM dbo.tDocument d WHERE d.liDocumentActId = a.iActId) THEN 1 ELSE 0 END AS bit) AS bDocument,
            CAST(N'normal' AS varchar(15)) AS sActDisplayStyle, 1 AS ShowInBriefMode,
            CAST(CASE WHEN a.ActHtml IS NULL THEN 0 ELSE 1 END AS bit) AS HasHtml, a.ActOperationId, CAST(a.ActMarkId AS tinyint) AS ActMarkId,
            CAST(NULL AS int) AS TicketNodeId, CAST(NULL AS int) AS TicketTaskId,
            ROW_NUMBER() OVER (ORDER BY a.dAct DESC, a.iActId DESC) AS RowNum,
            CASE WHEN @includeTotal = 1 THEN @total END AS Total, CAST(NULL AS int) AS TrId, a.dActRemoved AS Removed, CAST(NULL AS datetime) AS TicketTaskCompleted
        FROM dbo.tAct a
        JOIN dbo.tHdTicket t ON t.iHdTicketId = a.liActHdTicketId
        LEFT JOIN dbo.tActKind k ON k.iActKindId = a.liActKindId
        LEFT JOIN dbo.tPerson p ON p.iPersonId = a.liActFromPersonId
        WHERE a.liActHdTicketId = @request
          AND (@includeRemoved = 1 OR a.dActRemoved IS NULL)
          AND (@actId IS NULL OR a.iActId = @actId)
          AND (@operationId IS NULL OR a.ActOperationId = @operationId)
          AND (ISNULL(@isCustomerPortal, 0) = 0 OR ISNULL(a.UserRead, 0) = 1)
    ) x
    WHERE x.RowNum > ISNULL(@start, 0) AND (@top IS NULL OR x.RowNum <= ISNULL(@start, 0) + @top)
    ORDER BY x.RowNum;
END;
GO

-- Objects (asset management). tblNodeParent is the closure of tblNode.lintParentId: one row per
-- node and each of its ancestors, and one row of the node with itself.

CREATE PROCEDURE dbo.spRefreshNodeParent
    @nodeId int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @nodes TABLE (id int PRIMARY KEY);
    IF @nodeId IS NULL
        INSERT @nodes SELECT intNodeId FROM dbo.tblNode;
    ELSE
        INSERT @nodes SELECT DISTINCT lintNodeId FROM dbo.tblNodeParent WHERE lintParentNodeId = @nodeId
                      UNION SELECT @nodeId;
    DELETE np FROM dbo.tblNodeParent np JOIN @nodes n ON n.id = np.lintNodeId;
    ;WITH anc AS (
        SELECT n.intNodeId AS lintNodeId, n.intNodeId AS lintParentNodeId, n.lintParentId AS nextId, 0 AS lvl
        FROM dbo.tblNode n JOIN @nodes x ON x.id = n.intNodeId
        UNION ALL
        SELECT a.lintNodeId, p.intNodeId, p.lintParentId, a.lvl + 1
        FROM anc a JOIN dbo.tblNode p ON p.intNodeId = a.nextId
        WHERE a.lvl < 90
    )
    INSERT dbo.tblNodeParent (lintNodeId, lintParentNodeId)
    SELECT DISTINCT lintNodeId, lintParentNodeId FROM anc;
END;
GO

-- txtPath of a node and its subtree: the names of the ancestors joined by '\'.
CREATE PROCEDURE dbo.spRefreshNodePath
    @nodeId int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    ;WITH p AS (
        SELECT n.intNodeId, CAST(N'' AS nvarchar(max)) AS txtPath, 0 AS lvl
        FROM dbo.tblNode n WHERE n.lintParentId IS NULL
        UNION ALL
        SELECT c.intNodeId, CAST(CASE WHEN p.txtPath = N'' THEN par.txtName ELSE p.txtPath + N'\' + par.txtName END AS nvarchar(max)), p.lvl + 1
        FROM p JOIN dbo.tblNode par ON par.intNodeId = p.intNodeId
        JOIN dbo.tblNode c ON c.lintParentId = par.intNodeId
        WHERE p.lvl < 90
    )
    UPDATE n SET txtPath = p.txtPath, PathLen = LEN(p.txtPath)
    FROM dbo.tblNode n JOIN p ON p.intNodeId = n.intNodeId
    WHERE @nodeId IS NULL OR n.intNodeId IN (SELECT lintNodeId FROM dbo.tblNodeParent WHERE lintParentNodeId = @nodeId) OR n.intNodeId = @nodeId;
END;
GO

-- Object names generated from the class's ObjectNameTemplate: '[$NodeCust.ColumnName$]' (the product's
-- ObjectTemplateNameVariable) is replaced by the object's value of that property. Objects of classes
-- without a template keep their names.
CREATE PROCEDURE dbo.spCalcNodeNameList
    @objectIds nvarchar(max)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ids TABLE (id int PRIMARY KEY);
    INSERT @ids SELECT DISTINCT id FROM dbo.ftCommaListToTableIds(@objectIds);
    DECLARE @names TABLE (id int PRIMARY KEY, name nvarchar(max));
    INSERT @names
    SELECT n.intNodeId, c.ObjectNameTemplate
    FROM dbo.tblNode n JOIN @ids i ON i.id = n.intNodeId
    JOIN dbo.tblClass c ON c.intClassId = n.lintClassId
    WHERE ISNULL(c.ObjectNameTemplate, N'') <> N'' AND n.IsTemplate = 0;
    IF NOT EXISTS (SELECT 1 FROM @names) RETURN;
    DECLARE @kind nvarchar(400), @kindId int;
    DECLARE @k_q TABLE (n int IDENTITY(1,1) PRIMARY KEY, v1 int, v2 nvarchar(400));
    INSERT @k_q (v1, v2)
        SELECT intKindId, ColumnName FROM dbo.tblKind WHERE ColumnName IS NOT NULL;
    DECLARE @k_i int = 1, @k_cnt int = (SELECT COUNT(*) FROM @k_q);
    WHILE @k_i <= @k_cnt
    BEGIN
        SELECT @kindId = v1, @kind = v2 FROM @k_q WHERE n = @k_i;
        SET @k_i = @k_i + 1;
        UPDATE x SET name = REPLACE(x.name, N'[$NodeCust.' + @kind + N'$]', ISNULL(p.txtValue, N''))
        FROM @names x LEFT JOIN dbo.tblProperty p ON p.lintNodeId = x.id AND p.lintKindId = @kindId
        WHERE CHARINDEX(N'[$NodeCust.' + @kind + N'$]', x.name) > 0;
    END;
    UPDATE n SET txtName = LEFT(x.name, 400)
    FROM dbo.tblNode n JOIN @names x ON x.id = n.intNodeId
    WHERE ISNULL(n.txtName, N'') <> LEFT(x.name, 400) AND LTRIM(x.name) <> N'';
    -- the paths below a renamed object name it
    IF @@ROWCOUNT > 0 EXEC dbo.spRefreshNodePath;
END;
GO

CREATE PROCEDURE dbo.spCalcNodeName
    @objectId int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ids nvarchar(20) = CAST(@objectId AS nvarchar(20));
    EXEC dbo.spCalcNodeNameList @ids;
END;
GO

CREATE PROCEDURE dbo.spCalcNodeNameSubtree
    @objectId int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ids nvarchar(max) = (SELECT STRING_AGG(CAST(lintNodeId AS nvarchar(max)), N',') FROM dbo.tblNodeParent WHERE lintParentNodeId = @objectId);
    SET @ids = ISNULL(@ids, CAST(@objectId AS nvarchar(20)));
    EXEC dbo.spCalcNodeNameList @ids;
END;
GO

-- All objects of the class of a template (the argument is a template node or a class id).
CREATE PROCEDURE dbo.spCalcNodeNameClass
    @objectTemplateId int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @classId int = ISNULL((SELECT lintClassId FROM dbo.tblNode WHERE intNodeId = @objectTemplateId), @objectTemplateId);
    DECLARE @ids nvarchar(max) = (SELECT STRING_AGG(CAST(intNodeId AS nvarchar(max)), N',') FROM dbo.tblNode WHERE lintClassId = @classId);
    IF @ids IS NOT NULL EXEC dbo.spCalcNodeNameList @ids;
END;
GO

CREATE PROCEDURE dbo.spCalcNodeNameAll
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ids nvarchar(max) = (SELECT STRING_AGG(CAST(n.intNodeId AS nvarchar(max)), N',')
                                  FROM dbo.tblNode n JOIN dbo.tblClass c ON c.intClassId = n.lintClassId WHERE ISNULL(c.ObjectNameTemplate, N'') <> N'');
    IF @ids IS NOT NULL EXEC dbo.spCalcNodeNameList @ids;
END;
GO

-- Properties of the given objects (own, and inherited unless @inherited = 0), as the NodeProperty
-- table type; the property name is the kind's name (with @localeId, its name in that locale).
CREATE PROCEDURE dbo.spNodeProperty
    @nodes dbo.Node READONLY,
    @localeId int = NULL,
    @inherited bit = 1
AS
BEGIN
    SET NOCOUNT ON;
    SELECT p.NodeId, p.KindId, p.InheritedFromNodeId, p.KindCode, p.Inheritable,
        CASE WHEN @localeId IS NULL THEN kd.txtName
             ELSE ISNULL((SELECT k.LocalizedName FROM dbo.vKindLoc k WHERE k.intKindId = p.KindId AND k.KindLocaleId = @localeId), kd.ColumnName) END AS PropName,
        p.TextValue
    FROM dbo.vNodeProperty p
    JOIN dbo.tblKind kd ON kd.intKindId = p.KindId
    WHERE p.NodeId IN (SELECT NodeId FROM @nodes) AND (@inherited = 1 OR p.InheritedFromNodeId IS NULL);
END;
GO

-- NodeCust keeps one typed column per property kind (tblKind.ColumnName); these carry the values
-- inherited (NodeColumnInheritance) and those kept in tblProperty into it for the given objects, and
-- the objects' names made from them follow (spCalcNodeNameList).
CREATE PROCEDURE dbo.spUpdateNodeCust_Nodes
    @objectIds nvarchar(max)
AS
BEGIN
    SET NOCOUNT ON;
    INSERT dbo.NodeCust (NodeId)
    SELECT DISTINCT i.id FROM dbo.ftCommaListToTableIds(@objectIds) i
    JOIN dbo.tblNode n ON n.intNodeId = i.id
    WHERE NOT EXISTS (SELECT 1 FROM dbo.NodeCust c WHERE c.NodeId = i.id);

    DECLARE @kindId int, @col sysname, @type int, @sql nvarchar(max);
    DECLARE @k_q TABLE (n int IDENTITY(1,1) PRIMARY KEY, v1 int, v2 sysname, v3 int);
    INSERT @k_q (v1, v2, v3)
        SELECT k.intKindId, k.ColumnName, k.KindDataTypeId FROM dbo.tblKind k WHERE k.ColumnName IS NOT NULL AND COL_LENGTH(N'dbo.NodeCust', k.ColumnName) IS NOT NULL;
    DECLARE @k_i int = 1, @k_cnt int = (SELECT COUNT(*) FROM @k_q);
    WHILE @k_i <= @k_cnt
    BEGIN
        SELECT @kindId = v1, @col = v2, @type = v3 FROM @k_q WHERE n = @k_i;
        SET @k_i = @k_i + 1;
        -- an inherited value follows its source (the source's column, else its tblProperty value);
        -- a node's own column value stays, an empty one is filled from its tblProperty value
        SET @sql = N'UPDATE c SET ' + QUOTENAME(@col) + N' = CASE WHEN ci.InheritedFromNodeId IS NOT NULL THEN COALESCE(s.' + QUOTENAME(@col) + N', '
            + REPLACE(CASE @type WHEN 2 THEN N'TRY_CAST(p.txtValue AS datetime)' WHEN 3 THEN N'TRY_CAST(p.txtValue AS float)' WHEN 4 THEN N'TRY_CAST(p.txtValue AS int)' ELSE N'p.txtValue' END, N'p.', N'sp.')
            + N') ELSE COALESCE(c.' + QUOTENAME(@col) + N', '
            + CASE @type WHEN 2 THEN N'TRY_CAST(p.txtValue AS datetime)' WHEN 3 THEN N'TRY_CAST(p.txtValue AS float)' WHEN 4 THEN N'TRY_CAST(p.txtValue AS int)' ELSE N'p.txtValue' END
            + N') END FROM dbo.NodeCust c JOIN dbo.ftCommaListToTableIds(@ids) i ON i.id = c.NodeId'
            + N' OUTER APPLY (SELECT TOP 1 x.InheritedFromNodeId FROM dbo.NodeColumnInheritance x WHERE x.NodeId = c.NodeId AND x.KindId = @kindId AND x.InheritedFromNodeId IS NOT NULL) ci'
            + N' LEFT JOIN dbo.NodeCust s ON s.NodeId = ci.InheritedFromNodeId'
            + N' LEFT JOIN dbo.tblProperty sp ON sp.lintNodeId = ci.InheritedFromNodeId AND sp.lintKindId = @kindId'
            + N' LEFT JOIN dbo.tblProperty p ON p.lintNodeId = c.NodeId AND p.lintKindId = @kindId';
        EXEC sp_executesql @sql, N'@ids nvarchar(max), @kindId int', @ids = @objectIds, @kindId = @kindId;
    END;
    EXEC dbo.spCalcNodeNameList @objectIds;
END;
GO

CREATE PROCEDURE dbo.spUpdateNodeCust_ObjNew
    @objectId int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ids nvarchar(20) = CAST(@objectId AS nvarchar(20));
    EXEC dbo.spUpdateNodeCust_Nodes @ids;
END;
GO

CREATE PROCEDURE dbo.spUpdateNodeCust_PropValChanged
    @objectId int,
    @propertyKindId int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    -- the value may be inherited by the subtree
    DECLARE @ids nvarchar(max) = (SELECT STRING_AGG(CAST(lintNodeId AS nvarchar(max)), N',') FROM dbo.tblNodeParent WHERE lintParentNodeId = @objectId);
    SET @ids = ISNULL(@ids, CAST(@objectId AS nvarchar(20)));
    EXEC dbo.spUpdateNodeCust_Nodes @ids;
END;
GO

CREATE PROCEDURE dbo.spUpdateNodeCust_Subtree
    @objectId int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ids nvarchar(max) = (SELECT STRING_AGG(CAST(lintNodeId AS nvarchar(max)), N',') FROM dbo.tblNodeParent WHERE lintParentNodeId = @objectId);
    SET @ids = ISNULL(@ids, CAST(@objectId AS nvarchar(20)));
    EXEC dbo.spUpdateNodeCust_Nodes @ids;
END;
GO

-- A kind changed on templates: refresh every object that has or inherits it.
CREATE PROCEDURE dbo.spUpdateNodeCust_TemplateProp
    @kindId int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ids nvarchar(max) = (SELECT STRING_AGG(CAST(x.NodeId AS nvarchar(max)), N',')
                                  FROM (SELECT DISTINCT NodeId FROM dbo.vNodeProperty WHERE KindId = @kindId) x);
    IF @ids IS NOT NULL EXEC dbo.spUpdateNodeCust_Nodes @ids;
END;
GO

CREATE PROCEDURE dbo.spUpdateNodeCust_All
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ids nvarchar(max) = (SELECT STRING_AGG(CAST(intNodeId AS nvarchar(max)), N',') FROM dbo.tblNode);
    IF @ids IS NOT NULL EXEC dbo.spUpdateNodeCust_Nodes @ids;
END;
GO

-- Search data of objects: the cached columns are refreshed (no separate search index is kept).
CREATE PROCEDURE dbo.spUpdateNodeSearch
    @nodes dbo.Node READONLY
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ids nvarchar(max) = (SELECT STRING_AGG(CAST(NodeId AS nvarchar(max)), N',') FROM @nodes);
    IF @ids IS NOT NULL EXEC dbo.spUpdateNodeCust_Nodes @ids;
END;
GO

CREATE PROCEDURE dbo.spUpdateNodeCachedCols
    @nodeIds nvarchar(max) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE n SET PathLen = LEN(ISNULL(n.txtPath, N''))
    FROM dbo.tblNode n
    WHERE @nodeIds IS NULL OR n.intNodeId IN (SELECT id FROM dbo.ftCommaListToTableIds(@nodeIds));
END;
GO

-- Adds the NodeCust column of a property kind (type by KindDataTypeId: 2 date, 3 number, 4 object, else text).
CREATE PROCEDURE dbo.spAddNodeCustColumn
    @kindId int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @col sysname, @type int;
    SELECT @col = ColumnName, @type = KindDataTypeId FROM dbo.tblKind WHERE intKindId = @kindId;
    IF @col IS NULL
    BEGIN
        SET @col = N'Kind' + CAST(@kindId AS nvarchar(20));
        UPDATE dbo.tblKind SET ColumnName = @col WHERE intKindId = @kindId;
    END;
    IF COL_LENGTH(N'dbo.NodeCust', @col) IS NULL
    BEGIN
        DECLARE @sql nvarchar(max) = N'ALTER TABLE dbo.NodeCust ADD ' + QUOTENAME(@col) + N' '
            + CASE @type WHEN 2 THEN N'datetime' WHEN 3 THEN N'float' WHEN 4 THEN N'int' ELSE N'nvarchar(max)' END + N' NULL';
        EXEC sp_executesql @sql;
    END;
END;
GO

CREATE PROCEDURE dbo.spDropNodeCustColumn
    @kindId int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @col sysname = (SELECT ColumnName FROM dbo.tblKind WHERE intKindId = @kindId);
    IF @col IS NOT NULL AND COL_LENGTH(N'dbo.NodeCust', @col) IS NOT NULL
    BEGIN
        DECLARE @sql nvarchar(max) = N'ALTER TABLE dbo.NodeCust DROP COLUMN ' + QUOTENAME(@col);
        EXEC sp_executesql @sql;
    END;
END;
GO

-- Converts a kind's values to another data type. The old kind is kept as a backup under
-- @newKindName (with its values); the kind itself gets the new type and converted values.
CREATE PROCEDURE dbo.spConvertPropertiesToType
    @intKindId int,
    @newKindName nvarchar(400),
    @newType int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @backupId int;
    INSERT dbo.tblKind (txtName, KindDataTypeId, intFlags, intOrder, bolGlobalScope, bolUnique, bSelectOnly, Category, RequiredForAllClasses, [Precision])
    SELECT @newKindName, KindDataTypeId, intFlags, intOrder, bolGlobalScope, bolUnique, bSelectOnly, Category, 0, [Precision]
    FROM dbo.tblKind WHERE intKindId = @intKindId;
    SET @backupId = SCOPE_IDENTITY();
    INSERT dbo.ClassKind (ClassId, KindId) SELECT ClassId, @backupId FROM dbo.ClassKind WHERE KindId = @intKindId;
    INSERT dbo.tblProperty (lintNodeId, lintKindId, txtValue, ParentNodeId, intNameOrder)
    SELECT lintNodeId, @backupId, txtValue, ParentNodeId, intNameOrder FROM dbo.tblProperty WHERE lintKindId = @intKindId;
    UPDATE dbo.tblKind SET KindDataTypeId = @newType WHERE intKindId = @intKindId;
    IF @newType = 2
        UPDATE dbo.tblProperty SET txtValue = CONVERT(nvarchar(30), TRY_CAST(txtValue AS datetime), 126) WHERE lintKindId = @intKindId;
    IF @newType = 3
        UPDATE dbo.tblProperty SET txtValue = CONVERT(nvarchar(60), TRY_CAST(REPLACE(txtValue, N',', N'.') AS float), 3) WHERE lintKindId = @intKindId;
    DELETE dbo.tblProperty WHERE lintKindId = @intKindId AND txtValue IS NULL;
    DECLARE @col sysname = (SELECT ColumnName FROM dbo.tblKind WHERE intKindId = @intKindId);
    IF @col IS NOT NULL AND COL_LENGTH(N'dbo.NodeCust', @col) IS NOT NULL
    BEGIN
        EXEC dbo.spDropNodeCustColumn @intKindId;
        EXEC dbo.spAddNodeCustColumn @intKindId;
        EXEC dbo.spUpdateNodeCust_TemplateProp @intKindId;
    END;
END;
GO

CREATE PROCEDURE dbo.spConvertPropertiesToDate
    @intKindId int,
    @newKindName nvarchar(400)
AS
    EXEC dbo.spConvertPropertiesToType @intKindId, @newKindName, 2;
GO

CREATE PROCEDURE dbo.spConvertPropertiesToFloat
    @intKindId int,
    @newKindName nvarchar(400)
AS
    EXEC dbo.spConvertPropertiesToType @intKindId, @newKindName, 3;
GO

CREATE PROCEDURE dbo.spConvertPropertiesToNvarchar
    @intKindId int,
    @newKindName nvarchar(400)
AS
    EXEC dbo.spConvertPropertiesToType @intKindId, @newKindName, 1;
GO

-- Sets one property value of an object (the typed value given is stored as text in tblProperty,
-- and in the kind's NodeCust column); logs the change in tblHistory when asked. Returns 1 when the
-- value changed, 0 when it was the same.
CREATE PROCEDURE dbo.spUpdatePropertyValue
    @objectId int,
    @kindId int,
    @valueString nvarchar(max) = NULL,
    @valueDate datetime = NULL,
    @valueDouble float = NULL,
    @valueInt int = NULL,
    @personId int = NULL,
    @shouldLog bit = 1
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @new nvarchar(max) = COALESCE(@valueString, CONVERT(nvarchar(30), @valueDate, 126), CONVERT(nvarchar(60), @valueDouble, 3), CAST(@valueInt AS nvarchar(20)));
    DECLARE @old nvarchar(max), @exists bit = 0;
    SELECT @old = txtValue, @exists = 1 FROM dbo.tblProperty WHERE lintNodeId = @objectId AND lintKindId = @kindId;
    IF @exists = 1 AND ((@old IS NULL AND @new IS NULL) OR @old = @new) RETURN 0;
    IF @new IS NULL
        DELETE dbo.tblProperty WHERE lintNodeId = @objectId AND lintKindId = @kindId;
    ELSE IF @exists = 1
        UPDATE dbo.tblProperty SET txtValue = @new WHERE lintNodeId = @objectId AND lintKindId = @kindId;
    ELSE
        INSERT dbo.tblProperty (lintNodeId, lintKindId, txtValue) VALUES (@objectId, @kindId, @new);
    IF @shouldLog = 1
        INSERT dbo.tblHistory (lintNodeId, dteDateTime, liPersonId, intFlags, txtOpNodeName, txtOp2NodeName)
        VALUES (@objectId, GETUTCDATE(), @personId, @kindId, LEFT(@old, 400), LEFT(@new, 400));
    -- the column is emptied so that spUpdateNodeCust_Nodes fills it from the new tblProperty value
    DECLARE @clear nvarchar(max) = (SELECT N'UPDATE dbo.NodeCust SET ' + QUOTENAME(ColumnName) + N' = NULL WHERE NodeId = @id'
                                    FROM dbo.tblKind WHERE intKindId = @kindId AND COL_LENGTH(N'dbo.NodeCust', ColumnName) IS NOT NULL);
    IF @clear IS NOT NULL EXEC sp_executesql @clear, N'@id int', @id = @objectId;
    DECLARE @ids nvarchar(20) = CAST(@objectId AS nvarchar(20));
    EXEC dbo.spUpdateNodeCust_Nodes @ids;
    RETURN 1;
END;
GO

-- Marks objects that lack a value of a required property (RequiredClassKind, or kinds required
-- for all classes). @nodeIds NULL with @recalculateAll = 1 checks every object.
CREATE PROCEDURE dbo.spRequiredPropertyValuesCheck
    @nodeIds nvarchar(max) = NULL,
    @recalculateAll bit = 0
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE n SET RequiredPropertyAlert = CASE WHEN EXISTS (
            SELECT 1 FROM dbo.tblKind k
            WHERE (k.RequiredForAllClasses = 1 OR EXISTS (SELECT 1 FROM dbo.RequiredClassKind r WHERE r.ClassId = n.lintClassId AND r.KindId = k.intKindId))
              AND NOT EXISTS (SELECT 1 FROM dbo.vNodeProperty p WHERE p.NodeId = n.intNodeId AND p.KindId = k.intKindId AND ISNULL(p.TextValue, N'') <> N'')
              AND (k.RequiredForAllClasses = 0 OR EXISTS (SELECT 1 FROM dbo.ClassKind ck WHERE ck.ClassId = n.lintClassId AND ck.KindId = k.intKindId))
        ) THEN 1 ELSE 0 END
    FROM dbo.tblNode n
    WHERE n.IsTemplate = 0
      AND ((@nodeIds IS NULL AND @recalculateAll = 1) OR n.intNodeId IN (SELECT id FROM dbo.ftCommaListToTableIds(@nodeIds)));
END;
GO

CREATE PROCEDURE dbo.spRequiredPropertyValuesCheck_TemplateProp
    @kindId int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ids nvarchar(max) = (SELECT STRING_AGG(CAST(n.intNodeId AS nvarchar(max)), N',')
                                  FROM dbo.tblNode n JOIN dbo.ClassKind ck ON ck.ClassId = n.lintClassId AND ck.KindId = @kindId
                                  WHERE n.IsTemplate = 0);
    IF @ids IS NOT NULL EXEC dbo.spRequiredPropertyValuesCheck @ids, 0;
END;
GO

-- Marks relations that lack a mandatory relation field (NodeRelationTypeColumn.IsMandatory, values in NodeRelationCust).
CREATE PROCEDURE dbo.spRequiredRelationFieldsCheck
    @nodeRelationType int = NULL,
    @nodeRelationId int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE r SET RequiredRelationFieldAlert = CASE WHEN EXISTS (
            SELECT 1 FROM dbo.NodeRelationTypeColumn tc
            WHERE tc.NodeRelationTypeId = r.NodeRelationTypeId AND tc.IsMandatory = 1
              AND NOT EXISTS (SELECT 1 FROM dbo.NodeRelationCust c WHERE c.NodeRelationId = r.id)
        ) THEN 1 ELSE 0 END
    FROM dbo.NodeRelation r
    WHERE r.RemovedDate IS NULL
      AND (@nodeRelationType IS NULL OR r.NodeRelationTypeId = @nodeRelationType)
      AND (@nodeRelationId IS NULL OR r.id = @nodeRelationId);
END;
GO

-- Recomputes the custom-column bookkeeping (the live columns of tColumn that exist physically).
CREATE PROCEDURE dbo.spRecalcCustColInformation
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE c SET Removed = ISNULL(c.Removed, GETUTCDATE())
    FROM dbo.tColumn c
    WHERE c.Removed IS NULL AND c.sTable LIKE N'%Cust' AND COL_LENGTH(N'dbo.' + c.sTable, c.sColumn) IS NULL;
END;
GO

-- Custom columns of the *Cust tables: a tColumn row and the physical column.
CREATE PROCEDURE dbo.spCustomColumn_Add
    @sTable nvarchar(128),
    @sColumn nvarchar(128),
    @sTitle nvarchar(400) = NULL,
    @mDescription nvarchar(max) = NULL,
    @nOrder float = NULL,
    @bUseColumnValue bit = 0,
    @sType nvarchar(50) = N'nvarchar',
    @nLength int = NULL,
    @Multiline bit = 0,
    @Localize bit = 0,
    @RoleId int = NULL,
    @Precision int = NULL,
    @IncludeInIntegrations bit = 0
AS
BEGIN
    SET NOCOUNT ON;
    INSERT dbo.tColumn (sTable, sColumn, sTitle, mDescription, nOrder, bUseColumnValue, [Type], sType, MaxLength, Multiline, Localize, RoleId, [Precision], IncludeInIntegrations)
    VALUES (@sTable, @sColumn, @sTitle, @mDescription, ISNULL(@nOrder, 0), ISNULL(@bUseColumnValue, 0), @sType, @sType, @nLength, ISNULL(@Multiline, 0), ISNULL(@Localize, 0), @RoleId, @Precision, ISNULL(@IncludeInIntegrations, 0));
    IF COL_LENGTH(N'dbo.' + @sTable, @sColumn) IS NULL
    BEGIN
        DECLARE @type nvarchar(100) = CASE
            WHEN @bUseColumnValue = 1 THEN N'int'
            WHEN @sType IN (N'nvarchar', N'varchar', N'nchar') THEN N'nvarchar(' + CASE WHEN ISNULL(@nLength, -1) <= 0 OR @nLength > 4000 THEN N'max' ELSE CAST(@nLength AS nvarchar(10)) END + N')'
            WHEN @sType IN (N'int', N'bit', N'float', N'datetime', N'date', N'bigint', N'money', N'uniqueidentifier') THEN @sType
            WHEN @sType = N'decimal' THEN N'decimal(19,' + CAST(ISNULL(@Precision, 2) AS nvarchar(10)) + N')'
            ELSE N'nvarchar(max)' END;
        DECLARE @sql nvarchar(max) = N'ALTER TABLE dbo.' + QUOTENAME(@sTable) + N' ADD ' + QUOTENAME(@sColumn) + N' ' + @type + N' NULL';
        EXEC sp_executesql @sql;
    END;
END;
GO

CREATE PROCEDURE dbo.spCustomColumn_Drop
    @sTable nvarchar(128),
    @sColumn nvarchar(128)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.tColumn SET Removed = GETUTCDATE() WHERE sTable = @sTable AND sColumn = @sColumn AND Removed IS NULL;
    IF COL_LENGTH(N'dbo.' + @sTable, @sColumn) IS NOT NULL
    BEGIN
        DECLARE @sql nvarchar(max) = N'ALTER TABLE dbo.' + QUOTENAME(@sTable) + N' DROP COLUMN ' + QUOTENAME(@sColumn);
        EXEC sp_executesql @sql;
    END;
END;
GO

-- Creates an object from its class's template: the template's icon, properties and custom values
-- are copied; the object goes under @target. The new id is returned (RETURN and @nodeId).
CREATE PROCEDURE dbo.spCreateNodeFromTemplate
    @templateClass int,
    @name nvarchar(400) = NULL,
    @target int = NULL,
    @person int = NULL,
    @skipGenerateFromSequence bit = 0,
    @computerSetId int = NULL,
    @created datetime = NULL,
    @nodeId int = NULL OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @templateId int = (SELECT DefaultObjectTemplateNodeId FROM dbo.tblClass WHERE intClassId = @templateClass);
    IF @templateId IS NULL
        SET @templateId = (SELECT TOP 1 intNodeId FROM dbo.tblNode WHERE lintClassId = @templateClass AND IsTemplate = 1 AND IsRemoved = 0 ORDER BY intNodeId);
    INSERT dbo.tblNode (lintClassId, txtName, lintParentId, lintIconId, intState, IsActive, IsTemplate, IsHidden, IsRemoved, IsDiscarded, Created, liSwProfileId, DetectProfileId, UniqueId)
    SELECT @templateClass, ISNULL(@name, t.txtName), @target, t.lintIconId, ISNULL(t.intState, 0), 1, 0, 0, 0, 0, GETUTCDATE(), t.liSwProfileId, t.DetectProfileId, NEWID()
    FROM (SELECT 1 AS x) one LEFT JOIN dbo.tblNode t ON t.intNodeId = @templateId;
    SET @nodeId = SCOPE_IDENTITY();
    INSERT dbo.tblProperty (lintNodeId, lintKindId, txtValue, ParentNodeId, intNameOrder)
    SELECT @nodeId, p.lintKindId, p.txtValue, p.ParentNodeId, p.intNameOrder FROM dbo.tblProperty p WHERE p.lintNodeId = @templateId;
    INSERT dbo.tblNodeParent (lintNodeId, lintParentNodeId)
    SELECT @nodeId, lintParentNodeId FROM dbo.tblNodeParent WHERE lintNodeId = @target
    UNION SELECT @nodeId, @nodeId;
    EXEC dbo.spRefreshNodePath @nodeId;
    EXEC dbo.spUpdateNodeCust_ObjNew @nodeId;
    IF ISNULL(@skipGenerateFromSequence, 0) = 0
    BEGIN
        -- kinds numbered from a sequence (tIdSeqClass) get their next number
        DECLARE @seq int, @kind int, @val nvarchar(50);
        DECLARE @s_q TABLE (n int IDENTITY(1,1) PRIMARY KEY, v1 int, v2 nvarchar(400));
        INSERT @s_q (v1, v2)
            SELECT q.intIdSeqId, q.liKindId FROM dbo.tIdSeqClass sc JOIN dbo.tblIdSeq q ON q.intIdSeqId = sc.liIdSeqId WHERE sc.liClassId = @templateClass AND q.bUse = 1 AND q.liKindId IS NOT NULL;
        DECLARE @s_i int = 1, @s_cnt int = (SELECT COUNT(*) FROM @s_q);
        WHILE @s_i <= @s_cnt
        BEGIN
            SELECT @seq = v1, @kind = v2 FROM @s_q WHERE n = @s_i;
            SET @s_i = @s_i + 1;
            EXEC dbo.spGetNextNumFromIdSeq @seq, @val OUTPUT;
            EXEC dbo.spUpdatePropertyValue @nodeId, @kind, @val, NULL, NULL, NULL, @person, 0;
        END;
    END;
    EXEC dbo.spCalcNodeName @nodeId;
    RETURN @nodeId;
END;
GO

-- A computer found by name: the computer object (found by hostname or created under
-- @parentNodeId) and its computer set (class 2 object under the computer, created when missing).
CREATE PROCEDURE Internal.spCreateSimpleComputer
    @hostname nvarchar(400),
    @parentNodeId int,
    @personId int = NULL,
    @classId int = NULL,
    @createSet bit = 1,
    @pcNodeId int = NULL OUTPUT,
    @setNodeId int = NULL OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 @pcNodeId = n.intNodeId
    FROM dbo.tblNode n JOIN dbo.NodeCust nc ON nc.NodeId = n.intNodeId
    JOIN dbo.tblClass c ON c.intClassId = n.lintClassId AND c.bComputer = 1
    WHERE n.IsRemoved = 0 AND n.IsTemplate = 0 AND (nc.Hostname = @hostname OR n.txtName = @hostname)
    ORDER BY n.intNodeId;
    IF @pcNodeId IS NULL
    BEGIN
        SET @classId = ISNULL(@classId, (SELECT iPropertyValue FROM dbo.tProperty WHERE sProperty = N'AM.DefaultComputerClass'));
        EXEC dbo.spCreateNodeFromTemplate @classId, @hostname, @parentNodeId, @personId, 0, NULL, 1, @pcNodeId OUTPUT;
        UPDATE dbo.NodeCust SET Hostname = @hostname WHERE NodeId = @pcNodeId;
    END;
    SET @setNodeId = (SELECT TOP 1 intNodeId FROM dbo.tblNode WHERE lintParentId = @pcNodeId AND lintClassId = 2 AND IsRemoved = 0);
    IF @setNodeId IS NULL AND @createSet = 1
        EXEC dbo.spCreateNodeFromTemplate 2, @hostname, @pcNodeId, @personId, 1, NULL, 1, @setNodeId OUTPUT;
END;
GO

CREATE PROCEDURE dbo.spMoveNode
    @nodeId int,
    @targetId int,
    @personId int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM dbo.tblNodeParent WHERE lintNodeId = @targetId AND lintParentNodeId = @nodeId) RETURN 1;  -- into its own subtree
    INSERT dbo.tblHistory (lintNodeId, dteDateTime, liPersonId, lintOpNodeId, lintOp2NodeId, intFlags)
    SELECT @nodeId, GETUTCDATE(), @personId, lintParentId, @targetId, 768 FROM dbo.tblNode WHERE intNodeId = @nodeId;
    UPDATE dbo.tblNode SET lintParentId = @targetId WHERE intNodeId = @nodeId;
    EXEC dbo.spRefreshNodeParent @nodeId;
    EXEC dbo.spRefreshNodePath @nodeId;
    EXEC dbo.spUpdateNodeCust_Subtree @nodeId;
    RETURN 0;
END;
GO

-- Moves several objects; @out = the ObjectsBulkMoveResult flags (0 = Ok, 16 = a target inside a moved object).
CREATE PROCEDURE dbo.spMoveNodes
    @objectIds nvarchar(max),
    @destinationId int,
    @personId int = NULL,
    @date datetime = NULL,
    @out int = NULL OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SET @out = 0;
    DECLARE @id int, @r int;
    DECLARE @c_q TABLE (n int IDENTITY(1,1) PRIMARY KEY, v1 int);
    INSERT @c_q (v1)
        SELECT DISTINCT id FROM dbo.ftCommaListToTableIds(@objectIds);
    DECLARE @c_i int = 1, @c_cnt int = (SELECT COUNT(*) FROM @c_q);
    WHILE @c_i <= @c_cnt
    BEGIN
        SELECT @id = v1 FROM @c_q WHERE n = @c_i;
        SET @c_i = @c_i + 1;
        EXEC @r = dbo.spMoveNode @id, @destinationId, @personId;
        IF @r = 1 SET @out = 16;
    END;
END;
GO

-- Moves objects chosen by the automatic rules (the MovedObject rows) to their targets (the caller,
-- AutomaticObjectSortingService, writes their ObjectRuleLog rows).
CREATE PROCEDURE Internal.spMoveAutomaticallyMultipleNodes
    @objects dbo.MovedObject READONLY
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @id int, @target int, @rule int;
    DECLARE @c_q TABLE (n int IDENTITY(1,1) PRIMARY KEY, v1 int, v2 int, v3 int);
    INSERT @c_q (v1, v2, v3)
        SELECT NodeId, TargetId, RuleId FROM @objects WHERE ISNULL(IsAlreadyInTarget, 0) = 0 AND TargetId IS NOT NULL;
    DECLARE @c_i int = 1, @c_cnt int = (SELECT COUNT(*) FROM @c_q);
    WHILE @c_i <= @c_cnt
    BEGIN
        SELECT @id = v1, @target = v2, @rule = v3 FROM @c_q WHERE n = @c_i;
        SET @c_i = @c_i + 1;
        EXEC dbo.spMoveNode @id, @target, NULL;
    END;
END;
GO

-- Removes objects (or only their descendants) in batches of @batch; the row count tells the
-- caller whether to call again (0 = done).
CREATE PROCEDURE dbo.spRemoveObjects
    @objectIds nvarchar(max),
    @childOnly bit = 0,
    @batch int = 100
AS
BEGIN
    UPDATE TOP (ISNULL(@batch, 100)) n SET IsRemoved = 1, IsActive = 0
    FROM dbo.tblNode n
    WHERE n.IsRemoved = 0
      AND n.intNodeId IN (SELECT np.lintNodeId FROM dbo.tblNodeParent np JOIN dbo.ftCommaListToTableIds(@objectIds) i ON i.id = np.lintParentNodeId
                          WHERE @childOnly = 0 OR np.lintNodeId <> np.lintParentNodeId);
END;
GO

-- Relations of an object, into the caller's #NodeRelation (both directions; @onlyDirect = 0 adds
-- the relations of related objects one level further).
CREATE PROCEDURE Internal.spNodeRelations
    @nodeId int,
    @showHidden bit = 0,
    @onlyDirect bit = 0
AS
BEGIN
    SET NOCOUNT ON;
    INSERT #NodeRelation (id, NodeRelationTypeId, BeginNodeId, BeginNodeRelation, BeginNodeKind, BeginNodeName, BeginNodePath,
        EndNodeId, EndNodeRelation, EndNodeKind, EndNodeName, EndNodePath, ThroughNodeId, ThroughRelationName, Affects, IsAffected,
        CreatedDate, CreatedByPerson, Straight, [Level])
    SELECT r.id, r.NodeRelationTypeId,
        CASE WHEN r.BeginNodeId = @nodeId THEN r.BeginNodeId ELSE r.EndNodeId END,
        LEFT(CASE WHEN r.BeginNodeId = @nodeId THEN t.BeginName ELSE t.EndName END, 32), bc.txtClass, b.txtName, b.txtPath,
        CASE WHEN r.BeginNodeId = @nodeId THEN r.EndNodeId ELSE r.BeginNodeId END,
        LEFT(CASE WHEN r.BeginNodeId = @nodeId THEN t.EndName ELSE t.BeginName END, 32), ec.txtClass, e.txtName, e.txtPath,
        NULL, NULL, t.AffectsNodeHealth, CAST(CASE WHEN r.EndNodeId = @nodeId THEN t.AffectsNodeHealth ELSE 0 END AS bit),
        r.CreatedDate, p.sPerson, CAST(CASE WHEN r.BeginNodeId = @nodeId THEN 1 ELSE 0 END AS bit), 1
    FROM dbo.NodeRelation r
    JOIN dbo.NodeRelationType t ON t.id = r.NodeRelationTypeId
    JOIN dbo.tblNode b ON b.intNodeId = CASE WHEN r.BeginNodeId = @nodeId THEN r.BeginNodeId ELSE r.EndNodeId END
    JOIN dbo.tblNode e ON e.intNodeId = CASE WHEN r.BeginNodeId = @nodeId THEN r.EndNodeId ELSE r.BeginNodeId END
    LEFT JOIN dbo.vClass bc ON bc.intClassId = b.lintClassId
    LEFT JOIN dbo.vClass ec ON ec.intClassId = e.lintClassId
    LEFT JOIN dbo.tPerson p ON p.iPersonId = r.CreatedByPersonId
    WHERE r.RemovedDate IS NULL AND (r.BeginNodeId = @nodeId OR r.EndNodeId = @nodeId)
      AND (@showHidden = 1 OR e.IsHidden = 0);
END;
GO

-- Rights of a person on objects, into the caller's #objectsRights (id, and canWrite/canMove/
-- canDelete/canCreate when the caller's table has them).
CREATE PROCEDURE Internal.spPersonNodeRights
    @personId int
AS
BEGIN
    SET NOCOUNT ON;
    IF COL_LENGTH(N'tempdb..#objectsRights', N'canWrite') IS NOT NULL
        EXEC sp_executesql N'INSERT #objectsRights (id, canWrite, canMove, canDelete, canCreate)
            SELECT r.liNodeId, CAST(r.bWrite AS int), CAST(r.bMove AS int), CAST(r.bDelete AS int), CAST(r.bCreate AS int)
            FROM dbo.vPersonNodeRight r
            WHERE r.liPersonId = @personId AND r.bRead = 1
              AND (OBJECT_ID(N''tempdb..#objects'') IS NULL OR r.liNodeId IN (SELECT id FROM #objects))', N'@personId int', @personId = @personId;
    ELSE
        EXEC sp_executesql N'INSERT #objectsRights (id)
            SELECT r.liNodeId FROM dbo.vPersonNodeRight r
            WHERE r.liPersonId = @personId AND r.bRead = 1
              AND (OBJECT_ID(N''tempdb..#objects'') IS NULL OR r.liNodeId IN (SELECT id FROM #objects))', N'@personId int', @personId = @personId;
END;
GO

-- The object tree: roots (or @rootIds) and their descendants that the person may see, or the
-- objects matching @searchText with their ancestors.
CREATE PROCEDURE Internal.spObjectTree
    @personId int,
    @isAMAdmin bit = 0,
    @usingObjectsRights bit = 0,
    @haveAnyAmRole bit = 0,
    @searchText nvarchar(400) = NULL,
    @searchInNames bit = 1,
    @searchInProperties bit = 0,
    @selectedObjectIds nvarchar(max) = NULL,
    @showHidden bit = 0,
    @rootIds nvarchar(max) = NULL,
    @treeRootName nvarchar(400) = NULL,
    @showDiscardedAssets bit = 0,
    @showTemplates bit = 0,
    @includeTemplatesRoot bit = 0,
    @rightType int = 0
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @found TABLE (id int PRIMARY KEY);
    IF ISNULL(@searchText, N'') <> N''
        INSERT @found
        SELECT DISTINCT np.lintParentNodeId
        FROM dbo.tblNode n
        JOIN dbo.tblNodeParent np ON np.lintNodeId = n.intNodeId
        WHERE n.IsRemoved = 0
          AND ((@searchInNames = 1 AND n.txtName LIKE N'%' + @searchText + N'%')
               OR (@searchInProperties = 1 AND EXISTS (SELECT 1 FROM dbo.tblProperty p WHERE p.lintNodeId = n.intNodeId AND p.txtValue LIKE N'%' + @searchText + N'%')));

    SELECT n.intNodeId AS id, n.lintParentId AS pId, CAST(n.lintIconId AS nvarchar(20)) AS icon, n.txtName AS name,
        CAST(CASE WHEN EXISTS (SELECT 1 FROM dbo.tblNode ch WHERE ch.lintParentId = n.intNodeId AND ch.IsRemoved = 0) THEN 1 ELSE 0 END AS bit) AS isParent,
        n.lintClassId AS classId, n.ImportDuplicateAlert AS importDuplicateAlert, n.RequiredPropertyAlert AS requiredPropertyAlert,
        CAST(CASE WHEN EXISTS (SELECT 1 FROM dbo.NodeRelation r WHERE r.RemovedDate IS NULL AND r.RequiredRelationFieldAlert = 1 AND (r.BeginNodeId = n.intNodeId OR r.EndNodeId = n.intNodeId)) THEN 1 ELSE 0 END AS bit) AS requiredRelationFieldAlert,
        CAST(0 AS bit) AS hideRequiredRelationFieldAlert, CAST(0 AS bit) AS hideRequiredPropertyAlert,
        CAST(CASE WHEN c.DefaultObjectTemplateNodeId = n.intNodeId THEN 1 ELSE 0 END AS bit) AS isDefaultTemplate,
        c.txtClass AS className, CAST(NULL AS nvarchar(50)) AS [target], CAST(1 AS bit) AS drag
    FROM dbo.tblNode n
    JOIN dbo.vClass c ON c.intClassId = n.lintClassId
    WHERE n.IsRemoved = 0
      AND (@showHidden = 1 OR n.IsHidden = 0)
      AND (@showDiscardedAssets = 1 OR n.IsDiscarded = 0)
      AND (@showTemplates = 1 OR n.IsTemplate = 0)
      AND (@rootIds IS NULL OR EXISTS (SELECT 1 FROM dbo.tblNodeParent rp JOIN dbo.ftCommaListToTableIds(@rootIds) r ON r.id = rp.lintParentNodeId WHERE rp.lintNodeId = n.intNodeId))
      AND (ISNULL(@searchText, N'') = N'' OR n.intNodeId IN (SELECT id FROM @found))
      AND (@isAMAdmin = 1 OR @usingObjectsRights = 0
           OR EXISTS (SELECT 1 FROM dbo.vPersonNodeRight pr WHERE pr.liNodeId = n.intNodeId AND pr.liPersonId = @personId
                      AND (pr.bRead = 1 AND (@rightType = 0 OR pr.bWrite = 1))))
    ORDER BY n.txtName, n.intNodeId;
END;
GO

-- Objects whose name (or, below, a property value) matches the text; into the caller's #res when
-- it exists, else returned as tiles (Id, Name, Path, then the icon columns from ImgId).
CREATE PROCEDURE Internal.spSearchObjectByName
    @searchedText nvarchar(400) = NULL,
    @top int = 50,
    @personId int = NULL,
    @includeHidden bit = 0,
    @isAmAdmin bit = 0,
    @haveAnyAmRole bit = 0,
    @nodeRightsOn bit = 0,
    @treeRootName nvarchar(400) = NULL,
    @templates bit = 0,
    @query nvarchar(400) = NULL,
    @count int = NULL,
    @isOAdmin bit = NULL,
    @oAdmin bit = NULL,
    @hasAnyAMRole bit = NULL,
    @nodesRights bit = NULL,
    @customerId nvarchar(100) = NULL,
    @objId int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SET @searchedText = COALESCE(@searchedText, @query);
    SET @top = COALESCE(@count, @top, 50);
    SET @isAmAdmin = COALESCE(@isOAdmin, @oAdmin, @isAmAdmin);
    SET @nodeRightsOn = COALESCE(@nodesRights, @nodeRightsOn);
    DECLARE @r TABLE (Id int PRIMARY KEY, Name nvarchar(400), [Path] nvarchar(max), ImgId int);
    INSERT @r
    SELECT TOP (@top) n.intNodeId, n.txtName, n.txtPath, n.lintIconId
    FROM dbo.tblNode n
    WHERE n.IsRemoved = 0 AND n.IsTemplate = ISNULL(@templates, 0)
      AND (@includeHidden = 1 OR n.IsHidden = 0)
      AND (ISNULL(@objId, 0) = 0 OR n.intNodeId = @objId)
      AND n.txtName LIKE N'%' + ISNULL(@searchedText, N'') + N'%'
      AND (@isAmAdmin = 1 OR ISNULL(@nodeRightsOn, 0) = 0
           OR EXISTS (SELECT 1 FROM dbo.vPersonNodeRight pr WHERE pr.liNodeId = n.intNodeId AND pr.liPersonId = @personId AND pr.bRead = 1))
    ORDER BY n.txtName, n.intNodeId;
    IF OBJECT_ID(N'tempdb..#res') IS NOT NULL
        INSERT #res (Id, Name, [Path], ImgId) SELECT Id, LEFT(Name, 255), LEFT([Path], 1024), ImgId FROM @r;
    ELSE
        SELECT r.Id, r.Name, r.Name AS ShortName, r.[Path], r.ImgId, NULL AS ImgUrl, NULL AS BackgroundColor, NULL AS TileType FROM @r r;
END;
GO

CREATE PROCEDURE Internal.spSearchObjectByPropertyValue
    @searchedText nvarchar(400) = NULL,
    @top int = 50,
    @personId int = NULL,
    @includeHidden bit = 0,
    @isAmAdmin bit = 0,
    @haveAnyAmRole bit = 0,
    @nodeRightsOn bit = 0,
    @templates bit = 0,
    @query nvarchar(400) = NULL,
    @count int = NULL,
    @isOAdmin bit = NULL,
    @oAdmin bit = NULL,
    @hasAnyAMRole bit = NULL,
    @nodesRights bit = NULL,
    @customerId nvarchar(100) = NULL,
    @objId int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SET @searchedText = COALESCE(@searchedText, @query);
    SET @top = COALESCE(@count, @top, 50);
    SET @isAmAdmin = COALESCE(@isOAdmin, @oAdmin, @isAmAdmin);
    SET @nodeRightsOn = COALESCE(@nodesRights, @nodeRightsOn);
    SELECT TOP (@top) n.intNodeId AS Id, n.txtName AS Name, n.txtName AS ShortName, n.txtPath AS [Path],
        k.txtName AS PropertyName, p.txtValue AS Value, n.lintIconId AS ImgId, NULL AS ImgUrl, NULL AS BackgroundColor, NULL AS TileType
    FROM dbo.tblProperty p
    JOIN dbo.tblNode n ON n.intNodeId = p.lintNodeId
    JOIN dbo.tblKind k ON k.intKindId = p.lintKindId
    WHERE n.IsRemoved = 0 AND n.IsTemplate = ISNULL(@templates, 0)
      AND (@includeHidden = 1 OR n.IsHidden = 0)
      AND p.txtValue LIKE N'%' + ISNULL(@searchedText, N'') + N'%'
      AND (@isAmAdmin = 1 OR ISNULL(@nodeRightsOn, 0) = 0
           OR EXISTS (SELECT 1 FROM dbo.vPersonNodeRight pr WHERE pr.liNodeId = n.intNodeId AND pr.liPersonId = @personId AND pr.bRead = 1))
    ORDER BY n.txtName, n.intNodeId;
END;
GO

-- News a person may see now (the columns of the caller's #currentNews).
CREATE PROCEDURE Internal.spNewsForPerson
    @personId int,
    @currentTenantId int = NULL,
    @includeNotActive bit = 0
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @localeId int = (SELECT iPersonLocaleId FROM dbo.tPerson WHERE iPersonId = @personId);
    SELECT n.id, n.CreatedDate, COALESCE(l.Subject, n.Subject) AS Subject, CAST(NULL AS nvarchar(max)) AS [Text], COALESCE(l.HtmlText, n.HtmlText) AS HtmlText,
        CAST(CASE WHEN n.ShowEndDate IS NULL OR n.ShowEndDate > GETUTCDATE() THEN 1 ELSE 0 END AS bit) AS Active,
        n.[Order], n.ShowEndDate, n.Important, p.sPerson,
        CAST(1 AS bit) AS ShowToCurrentPerson,
        CAST(CASE WHEN EXISTS (SELECT 1 FROM dbo.NewsRead r WHERE r.NewsId = n.id AND r.PersonId = @personId) THEN 1 ELSE 0 END AS bit) AS [Read],
        ISNULL(l.LocaleId, n.LocaleId) AS LocaleId, n.ProviderId
    FROM dbo.News n
    LEFT JOIN dbo.NewsLoc l ON l.NewsId = n.id AND l.LocaleId = @localeId
    LEFT JOIN dbo.tPerson p ON p.iPersonId = n.CreatedByPersonId
    WHERE (@includeNotActive = 1 OR n.ShowEndDate IS NULL OR n.ShowEndDate > GETUTCDATE())
      AND (@currentTenantId IS NULL OR n.ProviderId IS NULL OR n.ProviderId = @currentTenantId OR n.PublishToTenants = 1)
      AND (NOT EXISTS (SELECT 1 FROM dbo.NewsHdSection s WHERE s.NewsId = n.id)
           OR EXISTS (SELECT 1 FROM dbo.NewsHdSection s JOIN dbo.vSlaAccess sa ON sa.liSlaAccessHdSectionId = s.HdSectionId AND sa.liSlaAccessPersonId = @personId WHERE s.NewsId = n.id)
           OR EXISTS (SELECT 1 FROM dbo.NewsHdSection s JOIN dbo.HdSectionOperator o ON o.HdSectionId = s.HdSectionId AND o.PersonId = @personId WHERE s.NewsId = n.id)
           OR EXISTS (SELECT 1 FROM dbo.NewsHdSection s JOIN dbo.HdSectionSolver so ON so.HdSectionId = s.HdSectionId AND so.PersonId = @personId WHERE s.NewsId = n.id))
    ORDER BY n.[Order], n.CreatedDate DESC;
END;
GO

-- Detection (scans)

-- Scan requests for computers (a list, or one node): one pending tblDetect row per computer and kind
-- of its detect profile (@profileId or the computer's own).
CREATE PROCEDURE dbo.spCreateDetectsBySetting
    @nodes nvarchar(max),
    @manual bit = 0,
    @personId int = NULL,
    @profileId int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    INSERT dbo.tblDetect (lintComputerNodeId, lintDetectKindId, lintDetectStatusId, dteRqCreated, liRqCreatedPersonId, ManualRq)
    SELECT n.intNodeId, CASE WHEN ISNULL(dp.DetectHw, 1) = 1 AND ISNULL(dp.DetectSw, 1) = 1 THEN 3 WHEN dp.DetectSw = 1 THEN 2 ELSE 1 END,
        1, GETUTCDATE(), @personId, @manual
    FROM dbo.tblNode n
    JOIN dbo.tblClass c ON c.intClassId = n.lintClassId AND c.bComputer = 1
    LEFT JOIN dbo.DetectProfile dp ON dp.id = COALESCE(@profileId, n.DetectProfileId)
    WHERE n.intNodeId IN (SELECT id FROM dbo.ftCommaListToTableIds(@nodes)) AND n.IsRemoved = 0
      AND NOT EXISTS (SELECT 1 FROM dbo.tblDetect d WHERE d.lintComputerNodeId = n.intNodeId AND d.dteImported IS NULL AND d.dteCreated IS NULL);
END;
GO

-- Evaluates the software found by a scan against the library: installed products become
-- tblInstHist rows; products no longer found are marked uninstalled.
CREATE PROCEDURE dbo.spEvalSwDetection
    @detectId int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @pc int = (SELECT lintComputerNodeId FROM dbo.tblDetect WHERE intDetectId = @detectId);
    DECLARE @found TABLE (productId int PRIMARY KEY, name nvarchar(400), version nvarchar(400));
    INSERT @found
    SELECT ru.lintProductId, MAX(ru.txtDisplayName), MAX(ru.txtDisplayVersion)
    FROM dbo.DetRegUninstall dr JOIN dbo.tblRegUninstall ru ON ru.intRegUninstallId = dr.RegUninstallId
    WHERE dr.DetectId = @detectId AND ru.lintProductId IS NOT NULL
    GROUP BY ru.lintProductId;
    INSERT @found
    SELECT f.ProductId, MAX(f.txtName), NULL
    FROM dbo.tblDetFile df JOIN dbo.tblFile f ON f.intFileId = df.lintFileId
    WHERE df.lintDetectId = @detectId AND f.ProductId IS NOT NULL AND f.ProductId NOT IN (SELECT productId FROM @found)
    GROUP BY f.ProductId;

    INSERT dbo.tblInstHist (lintProductId, lintComputerNodeId, dteInstallDetected, lintInstallDetectId, txtDetProductName, txtDetProductVersion, Installed)
    SELECT f.productId, @pc, GETUTCDATE(), @detectId, f.name, f.version, GETUTCDATE()
    FROM @found f
    WHERE NOT EXISTS (SELECT 1 FROM dbo.tblInstHist h WHERE h.lintComputerNodeId = @pc AND h.lintProductId = f.productId AND h.Uninstalled IS NULL);

    UPDATE h SET Uninstalled = GETUTCDATE(), dteUninstallDetected = GETUTCDATE(), lintUnistallDetectId = @detectId
    FROM dbo.tblInstHist h
    WHERE h.lintComputerNodeId = @pc AND h.Uninstalled IS NULL AND h.lintInstallDetectId IS NOT NULL
      AND h.lintProductId NOT IN (SELECT productId FROM @found);

    UPDATE dbo.tblDetect SET dteImported = ISNULL(dteImported, GETUTCDATE()) WHERE intDetectId = @detectId;
END;
GO

-- Removes what a scan loaded (its WMI objects, files, registry values and uninstall entries).
CREATE PROCEDURE dbo.spRemoveDetectResults
    @detectId int
AS
BEGIN
    SET NOCOUNT ON;
    DELETE r FROM dbo.tblWbemObjectRel r JOIN dbo.tblWbemObject o ON o.intWbemObjectId = r.lintWbemObjectId1 WHERE o.lintDetectId = @detectId;
    DELETE dbo.tblWbemObject WHERE lintDetectId = @detectId;
    DELETE dbo.tblDetFile WHERE lintDetectId = @detectId;
    DELETE dbo.tblRegValue WHERE lintDetectId = @detectId;
    DELETE dbo.DetRegUninstall WHERE DetectId = @detectId;
    UPDATE dbo.tblInstHist SET lintInstallDetectId = NULL WHERE lintInstallDetectId = @detectId;
    UPDATE dbo.tblDetect SET dteImported = NULL WHERE intDetectId = @detectId;
END;
GO

-- Removes scans (a comma list of ids) with their results.
CREATE PROCEDURE dbo.spRemoveDetects
    @list nvarchar(max)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @id int;
    DECLARE @c_q TABLE (n int IDENTITY(1,1) PRIMARY KEY, v1 int);
    INSERT @c_q (v1)
        SELECT DISTINCT id FROM dbo.ftCommaListToTableIds(@list);
    DECLARE @c_i int = 1, @c_cnt int = (SELECT COUNT(*) FROM @c_q);
    WHILE @c_i <= @c_cnt
    BEGIN
        SELECT @id = v1 FROM @c_q WHERE n = @c_i;
        SET @c_i = @c_i + 1;
        EXEC dbo.spRemoveDetectResults @id;
        DELETE dbo.tblDetectAction WHERE lintDetectId = @id;
        DELETE dbo.tblDetectOpts WHERE lintDetectId = @id;
        DELETE dbo.tblLog WHERE lintDetectId = @id;
        DELETE dbo.tblDetect WHERE intDetectId = @id;
    END;
END;
GO

-- Licences

-- Which licence covers which product on which computer (LicProductCoverage), for one licence or all.
CREATE PROCEDURE dbo.spRefreshLicProductCoverage
    @licenseId int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DELETE dbo.LicProductCoverage WHERE @licenseId IS NULL OR LicHistId = @licenseId;
    INSERT dbo.LicProductCoverage (LicHistId, intLicHistId, intLicHistItemId, ProductId, LicProductId, ComputerId, NodeId, LicensesCount)
    SELECT h.intLicHistId, h.intLicHistId, i.intLicHistItemId, ih.lintProductId, h.lintProductId, ih.lintComputerNodeId, i.NodeId, i.LicensesCount
    FROM dbo.tblLicHist h
    JOIN dbo.tblLicHistItem i ON i.lintLicHistId = h.intLicHistId
    JOIN dbo.tblNodeParent np ON np.lintParentNodeId = i.NodeId
    JOIN dbo.tblInstHist ih ON ih.lintComputerNodeId = np.lintNodeId AND ih.Uninstalled IS NULL
        AND (ih.lintProductId = h.lintProductId OR ih.lintProductId IN (SELECT pp.lintProductId FROM dbo.tblProductPack pp WHERE pp.lintProductPackId = h.lintProductId))
    WHERE ISNULL(h.IsValid, 1) = 1 AND (@licenseId IS NULL OR h.intLicHistId = @licenseId);
END;
GO

-- Gives a licence item's assignment to the children of its object that have the product.
CREATE PROCEDURE dbo.spAssignLicenceItemToChildren
    @itemId int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @lic int = (SELECT lintLicHistId FROM dbo.tblLicHistItem WHERE intLicHistItemId = @itemId);
    EXEC dbo.spRefreshLicProductCoverage @lic;
END;
GO

-- Releases a licence item (the licence goes back to the pool). One row affected = done.
CREATE PROCEDURE dbo.spTakeLicence
    @licenseItemId int
AS
BEGIN
    DECLARE @lic int = (SELECT lintLicHistId FROM dbo.tblLicHistItem WHERE intLicHistItemId = @licenseItemId);
    DELETE dbo.LicHistItemAssign WHERE LicHistItemId = @licenseItemId;
    DELETE dbo.tblLicHistItem WHERE intLicHistItemId = @licenseItemId;
    IF @lic IS NOT NULL
    BEGIN
        SET NOCOUNT ON;
        EXEC dbo.spRefreshLicProductCoverage @lic;
    END;
END;
GO

-- Moves a licence item to another object (and cost centre), logging the assignment.
CREATE PROCEDURE dbo.spTransferLicence
    @licenseItemId int,
    @personId int = NULL,
    @objectId int,
    @costCenter nvarchar(400) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @from int, @lic int;
    SELECT @from = NodeId, @lic = lintLicHistId FROM dbo.tblLicHistItem WHERE intLicHistItemId = @licenseItemId;
    UPDATE dbo.tblLicHistItem SET NodeId = @objectId, txtDepartment = ISNULL(@costCenter, txtDepartment) WHERE intLicHistItemId = @licenseItemId;
    INSERT dbo.LicHistItemAssign (LicHistItemId, LicHistId, SrcNodeId, DestNodeId, AssignedDate, AssignedPersonId)
    VALUES (@licenseItemId, @lic, @from, @objectId, GETUTCDATE(), @personId);
    EXEC dbo.spRefreshLicProductCoverage @lic;
END;
GO
