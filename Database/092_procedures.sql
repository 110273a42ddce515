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
    UPDATE dbo.tblIdSeq SET @n = NextNumber = ISNULL(NextNumber, 0) + 1 WHERE intIdSeqId = @IdSeqId;
    SELECT @actualNum = LEFT(ISNULL(txtPrefix, N'') + CAST(@n - 1 AS nvarchar(20)) + ISNULL(txtSuffix, N''), 50)
    FROM dbo.tblIdSeq WHERE intIdSeqId = @IdSeqId;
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

-- Persons matching a text: PersonId, emails and display lines (the caller inserts them into its temp table).
CREATE PROCEDURE dbo.spPersonSearch
    @sample nvarchar(400) = NULL,
    @accountId int = NULL,
    @includeRemoved bit = 0,
    @personId int = NULL,
    @where nvarchar(max) = NULL,
    @top int = 100,
    @onlyCustomizableUsers bit = 0,
    @rightLimitationPersonId int = NULL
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
      AND (@accountId IS NULL OR p.liAccountId = @accountId)
      AND (ISNULL(@sample, N'''') = N'''' OR p.sPerson LIKE N''%'' + @sample + N''%'' OR p.sPersonEmail LIKE N''%'' + @sample + N''%''
           OR p.sPersonLogin LIKE N''%'' + @sample + N''%'')
    ' + ISNULL(@where, N'') + N'
    ORDER BY p.sPerson';
    EXEC sp_executesql @sql, N'@top int, @sample nvarchar(400), @accountId int, @includeRemoved bit, @personId int, @rightLimitationPersonId int',
        @top = @top, @sample = @sample, @accountId = @accountId, @includeRemoved = @includeRemoved, @personId = @personId, @rightLimitationPersonId = @rightLimitationPersonId;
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

-- Refreshes the cached names of a section (all when NULL): the names are kept in the Loc cache.
CREATE PROCEDURE dbo.spHdSection_UpdateName
    @iHdSectionId int = NULL,
    @SectionId int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @id int = COALESCE(@iHdSectionId, @SectionId);
    DELETE dbo.HdSectionLoc WHERE @id IS NULL OR HdSectionId = @id;
    INSERT dbo.HdSectionLoc (HdSectionId, LocaleId, HdSection, HdSectionShort, HdSectionDesc, DescriptionHtml, HdSectionKeywords)
    SELECT v.iHdSectionId, v.iHdSectionLocaleId, v.LocalizedSection, v.LocalizedSectionShort, v.LocalizedSectionDesc, v.LocalizedSectionDescriptionHtml, v.Keywords
    FROM dbo.vHdSectionLoc v WHERE @id IS NULL OR v.iHdSectionId = @id;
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
        DECLARE c CURSOR LOCAL FAST_FORWARD FOR
            SELECT iHdSectionId FROM dbo.tHdSection WHERE liHdSectionParentHdSectionId = @srcSectionId AND dHdSectionRemoved IS NULL;
        OPEN c;
        FETCH NEXT FROM c INTO @child;
        WHILE @@FETCH_STATUS = 0
        BEGIN
            EXEC dbo.spCopySection @child, @newSectionId, 1, @newChild OUTPUT;
            FETCH NEXT FROM c INTO @child;
        END;
        CLOSE c; DEALLOCATE c;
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
    DECLARE c CURSOR LOCAL FAST_FORWARD FOR SELECT id FROM dbo.TicketState WHERE TicketTypeId = @processId AND Removed IS NULL;
    OPEN c;
    FETCH NEXT FROM c INTO @old;
    WHILE @@FETCH_STATUS = 0
    BEGIN
        INSERT dbo.TicketState (TicketState, Description, TicketStateBehaviorId, TicketTypeId, [Order], PauseSla, SendNotificationForRequester, SolverGroupRoleId,
            SolverInstructions, TransitToAllStates, CloseAfterSolution, IsApprovalState, ApprovalAutoStart, ApprovalExpirationHours, ApprovalPersonId, ApprovalSchemaId,
            DisplayCommandAssignToSolver, DisplayCommandMoveObjects, DisplayCommandMoveToService, DisplayCommandNewObject)
        SELECT TicketState, Description, TicketStateBehaviorId, @newProcessId, [Order], PauseSla, SendNotificationForRequester, SolverGroupRoleId,
            SolverInstructions, TransitToAllStates, CloseAfterSolution, IsApprovalState, ApprovalAutoStart, ApprovalExpirationHours, ApprovalPersonId, ApprovalSchemaId,
            DisplayCommandAssignToSolver, DisplayCommandMoveObjects, DisplayCommandMoveToService, DisplayCommandNewObject
        FROM dbo.TicketState WHERE id = @old;
        SET @new = SCOPE_IDENTITY();
        INSERT @map VALUES (@old, @new);
        FETCH NEXT FROM c INTO @old;
    END;
    CLOSE c; DEALLOCATE c;

    INSERT dbo.TicketStateRelation (BeginTicketStateId, EndTicketStateId)
    SELECT b.newId, ISNULL(e.newId, r.EndTicketStateId)
    FROM dbo.TicketStateRelation r
    JOIN @map b ON b.oldId = r.BeginTicketStateId
    LEFT JOIN @map e ON e.oldId = r.EndTicketStateId;
END;
GO

-- Sections a staff member may open requests in for a requester, matching @filter.
CREATE PROCEDURE dbo.spHdSectionForRequesterSearch
    @filter nvarchar(400) = NULL,
    @defaultResults int = 100,
    @currentStaff int = NULL,
    @requester int = NULL,
    @moveToService bit = 0
AS
BEGIN
    SET NOCOUNT ON;
    SELECT DISTINCT TOP (ISNULL(@defaultResults, 100)) s.iHdSectionId AS Id, s.sHdSection AS Name, s.sHdSectionShort AS ShortName, dbo.fnHdSectionWithoutLast(s.iHdSectionId) AS [Path]
    FROM dbo.tHdSection s
    JOIN dbo.vSlaAccess sa ON sa.liSlaAccessHdSectionId = s.iHdSectionId AND sa.liSlaAccessPersonId = @requester
    WHERE s.dHdSectionRemoved IS NULL AND s.bHdSectionFolder = 0
      AND (ISNULL(@filter, N'') = N'' OR s.sHdSection LIKE N'%' + @filter + N'%' OR s.sHdSectionShort LIKE N'%' + @filter + N'%')
    ORDER BY s.sHdSection;
END;
GO

-- Opening hours: the cached open intervals (UTC) for the next year, from the week pattern, exceptions and bank holidays.
CREATE PROCEDURE dbo.spOpeningHoursCache_Update
    @openingHoursId int = NULL,
    @id int = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SET @openingHoursId = COALESCE(@openingHoursId, @id);
    DELETE dbo.tOpeningHoursCache WHERE @openingHoursId IS NULL OR liOpeningHoursId = @openingHoursId;

    DECLARE @oh int, @tz nvarchar(128), @region int;
    DECLARE c CURSOR LOCAL FAST_FORWARD FOR
        SELECT o.iOpeningHoursId, z.uid, o.BankHolidayRegionId
        FROM dbo.tOpeningHours o LEFT JOIN dbo.TimeZone z ON z.id = o.TimeZoneId
        WHERE @openingHoursId IS NULL OR o.iOpeningHoursId = @openingHoursId;
    OPEN c;
    FETCH NEXT FROM c INTO @oh, @tz, @region;
    WHILE @@FETCH_STATUS = 0
    BEGIN
        DECLARE @day date = CAST(GETUTCDATE() AS date), @last date = DATEADD(YEAR, 1, CAST(GETUTCDATE() AS date));
        WHILE @day < @last
        BEGIN
            IF NOT EXISTS (SELECT 1 FROM dbo.tBankHoliday b WHERE b.liBankHolidayRegionId = @region AND CAST(b.dBankHoliday AS date) = @day)
                INSERT dbo.tOpeningHoursCache (liOpeningHoursId, dFrom, dTo)
                SELECT @oh,
                    dbo.fnUtcTime(CAST(@day AS datetime) + CAST(CAST(w.dValidSince AS time) AS datetime), @tz),
                    dbo.fnUtcTime(CAST(@day AS datetime) + CAST(CAST(w.dInvalidSince AS time) AS datetime), @tz)
                FROM dbo.tWeekOpeningHours w
                WHERE w.liOpeningHoursId = @oh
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
        FETCH NEXT FROM c INTO @oh, @tz, @region;
    END;
    CLOSE c; DEALLOCATE c;
END;
GO
