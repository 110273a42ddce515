-- User-defined table types and functions, written from their callers (arguments passed, columns read back).

-- Table types passed between the SQL of the code and the procedures below.
CREATE TYPE dbo.Node AS TABLE (NodeId int NOT NULL);
GO
CREATE TYPE dbo.NodeProperty AS TABLE (
    NodeId int NOT NULL,
    KindId int NOT NULL,
    InheritedFromNodeId int NULL,
    KindCode int NULL,
    Inheritable bit NULL,
    PropName nvarchar(400) NULL,
    TextValue nvarchar(max) NULL
);
GO
CREATE TYPE dbo.MovedObject AS TABLE (NodeId int NOT NULL, TargetId int NULL, RuleId int NULL, IsAlreadyInTarget bit NULL);
GO
CREATE TYPE dbo.AssetLabel AS TABLE (NodeId int NOT NULL, PrintTemplateId int NULL, Html nvarchar(max) NULL, AssetLabelName nvarchar(400) NULL, PdfFile varbinary(max) NULL);
GO

-- Lists and strings

-- '1,2,3' -> rows of id; blanks are skipped.
CREATE FUNCTION dbo.ftCommaListToTableIds (@list nvarchar(max))
RETURNS TABLE
AS RETURN
    SELECT CAST(LTRIM(RTRIM(value)) AS int) AS id
    FROM STRING_SPLIT(ISNULL(@list, N''), N',')
    WHERE LTRIM(RTRIM(value)) <> N'';
GO

CREATE FUNCTION dbo.tfSplitString (@text nvarchar(max), @separator nvarchar(10))
RETURNS TABLE
AS RETURN
    SELECT LTRIM(RTRIM(value)) AS word
    FROM STRING_SPLIT(ISNULL(@text, N''), LEFT(@separator, 1))
    WHERE LTRIM(RTRIM(value)) <> N'';
GO

-- 'DOMAIN\user' -> 'user', 'user@domain' -> 'user'.
CREATE FUNCTION dbo.fStripDomain (@login nvarchar(400))
RETURNS nvarchar(400)
AS
BEGIN
    DECLARE @s nvarchar(400) = @login;
    IF CHARINDEX(N'\', @s) > 0 SET @s = SUBSTRING(@s, CHARINDEX(N'\', @s) + 1, 400);
    IF CHARINDEX(N'@', @s) > 0 SET @s = LEFT(@s, CHARINDEX(N'@', @s) - 1);
    RETURN @s;
END;
GO

CREATE FUNCTION dbo.fAddressString (@addressId int)
RETURNS nvarchar(max)
AS
BEGIN
    DECLARE @s nvarchar(max);
    SELECT @s = NULLIF(LTRIM(RTRIM(
        ISNULL(a.Street, N'')
        + CASE WHEN ISNULL(a.ZIP, N'') + ISNULL(a.City, N'') <> N'' THEN N', ' + LTRIM(ISNULL(a.ZIP, N'') + N' ' + ISNULL(a.City, N'')) ELSE N'' END
        + CASE WHEN ISNULL(a.Country, N'') <> N'' THEN N', ' + a.Country ELSE N'' END)), N'')
    FROM dbo.tAddress a WHERE a.id = @addressId;
    IF LEFT(@s, 2) = N', ' SET @s = SUBSTRING(@s, 3, 4000);
    RETURN @s;
END;
GO


CREATE FUNCTION Internal.fnFormatDate (@date date, @format nvarchar(20) = N'yyyy-MM-dd')
RETURNS nvarchar(40)
AS
BEGIN
    RETURN CONVERT(nvarchar(10), @date, 120);
END;
GO

CREATE FUNCTION Internal.fnFormatFloat (@value float, @decimals int = NULL)
RETURNS nvarchar(60)
AS
BEGIN
    IF @value IS NULL RETURN NULL;
    IF @decimals IS NOT NULL RETURN CONVERT(nvarchar(60), CAST(ROUND(@value, @decimals) AS decimal(38, 10)));
    RETURN CONVERT(nvarchar(60), @value, 3);
END;
GO

-- Times. A time zone is a TimeZone.uid; its offset comes from TimeZoneBias (UTC = local + Bias minutes),
-- the row valid at the given time. A zone without bias rows is treated as UTC.

CREATE FUNCTION dbo.fnLocalTime (@utc datetime, @timeZone nvarchar(128))
RETURNS datetime
AS
BEGIN
    DECLARE @bias int;
    SELECT TOP 1 @bias = b.Bias
    FROM dbo.TimeZone z JOIN dbo.TimeZoneBias b ON b.TimeZoneId = z.id
    WHERE z.uid = @timeZone AND (b.FromDate IS NULL OR b.FromDate <= @utc) AND (b.ToDate IS NULL OR b.ToDate > @utc)
    ORDER BY b.FromDate DESC;
    RETURN DATEADD(MINUTE, -ISNULL(@bias, 0), @utc);
END;
GO

CREATE FUNCTION dbo.fnUtcTime (@local datetime, @timeZone nvarchar(128))
RETURNS datetime
AS
BEGIN
    DECLARE @bias int;
    SELECT TOP 1 @bias = b.Bias
    FROM dbo.TimeZone z JOIN dbo.TimeZoneBias b ON b.TimeZoneId = z.id
    WHERE z.uid = @timeZone AND (b.FromDate IS NULL OR b.FromDate <= @local) AND (b.ToDate IS NULL OR b.ToDate > @local)
    ORDER BY b.FromDate DESC;
    RETURN DATEADD(MINUTE, ISNULL(@bias, 0), @local);
END;
GO

CREATE FUNCTION dbo.fnLocalTimeString (@utc datetime, @timeZone nvarchar(128), @localeId int)
RETURNS nvarchar(40)
AS
BEGIN
    IF @utc IS NULL RETURN NULL;
    RETURN CONVERT(nvarchar(16), dbo.fnLocalTime(@utc, @timeZone), 120);
END;
GO

-- The UTC time of the last local midnight before @utc.
CREATE FUNCTION dbo.fnLastLocalMidnightUtc (@utc datetime, @timeZone nvarchar(128))
RETURNS datetime
AS
BEGIN
    RETURN dbo.fnUtcTime(CAST(CAST(dbo.fnLocalTime(@utc, @timeZone) AS date) AS datetime), @timeZone);
END;
GO

-- A date cut to whole minutes.
CREATE FUNCTION dbo.fDateHoursMinutes (@date datetime)
RETURNS datetime
AS
BEGIN
    RETURN DATEADD(MINUTE, DATEDIFF(MINUTE, 0, @date), 0);
END;
GO

-- Start of the person's running work record (NULL when not working).
CREATE FUNCTION dbo.fnStartWorkTime (@utc datetime, @timeZone nvarchar(128), @personId int)
RETURNS datetime
AS
BEGIN
    DECLARE @start datetime;
    SELECT TOP 1 @start = w.dStart FROM dbo.tWorkTime w
    WHERE w.liPersonId = @personId AND w.dStart <= @utc AND w.dStop IS NULL
    ORDER BY w.dStart DESC;
    RETURN @start;
END;
GO

-- Hours worked since the last local midnight.
CREATE FUNCTION dbo.fnWorkTimeToday (@utc datetime, @timeZone nvarchar(128), @personId int)
RETURNS float
AS
BEGIN
    DECLARE @midnight datetime = dbo.fnLastLocalMidnightUtc(@utc, @timeZone);
    DECLARE @minutes int;
    SELECT @minutes = SUM(DATEDIFF(MINUTE,
        CASE WHEN w.dStart < @midnight THEN @midnight ELSE w.dStart END,
        CASE WHEN w.dStop IS NULL OR w.dStop > @utc THEN @utc ELSE w.dStop END))
    FROM dbo.tWorkTime w
    WHERE w.liPersonId = @personId AND w.dStart < @utc AND (w.dStop IS NULL OR w.dStop > @midnight);
    RETURN ISNULL(@minutes, 0) / 60.0;
END;
GO

-- Deadline: @hours of opening time after @from. The opening intervals are the cached ones
-- (tOpeningHoursCache, UTC); without opening hours or cache rows the hours run continuously.
-- The result is cut to minutes, so @hours = 0 inside an interval gives @from itself.
CREATE FUNCTION dbo.fDeadline (@openingHoursId int, @from datetime, @hours float)
RETURNS datetime
AS
BEGIN
    DECLARE @left int = CAST(ROUND(ISNULL(@hours, 0) * 60, 0) AS int);
    DECLARE @at datetime = dbo.fDateHoursMinutes(@from);
    IF @openingHoursId IS NULL OR NOT EXISTS (SELECT 1 FROM dbo.tOpeningHoursCache c WHERE c.liOpeningHoursId = @openingHoursId AND c.dTo > @at)
        RETURN DATEADD(MINUTE, @left, @at);
    DECLARE @f datetime, @t datetime, @len int;
    WHILE 1 = 1
    BEGIN
        SET @f = NULL;
        SELECT TOP 1 @f = c.dFrom, @t = c.dTo FROM dbo.tOpeningHoursCache c
        WHERE c.liOpeningHoursId = @openingHoursId AND c.dTo > @at ORDER BY c.dFrom;
        IF @f IS NULL RETURN DATEADD(MINUTE, @left, @at);
        IF @f > @at SET @at = @f;
        SET @len = DATEDIFF(MINUTE, @at, @t);
        IF @left <= @len RETURN DATEADD(MINUTE, @left, @at);
        SET @left = @left - @len;
        SET @at = @t;
    END;
    RETURN @at;
END;
GO

-- Sequences

CREATE FUNCTION dbo.fnGetNextTicketId ()
RETURNS int
AS
BEGIN
    DECLARE @next int = (SELECT TOP 1 NextTicketId FROM dbo.TicketSequence);
    DECLARE @max int = (SELECT MAX(iHdTicketId) FROM dbo.tHdTicket);
    IF @next IS NULL OR @next <= ISNULL(@max, 0) SET @next = ISNULL(@max, 0) + 1;
    RETURN @next;
END;
GO

CREATE FUNCTION dbo.fnGetNextSectionId ()
RETURNS int
AS
BEGIN
    DECLARE @next int = (SELECT TOP 1 NextSectionId FROM dbo.SectionSequence);
    DECLARE @max int = (SELECT MAX(iHdSectionId) FROM dbo.tHdSection);
    IF @next IS NULL OR @next <= ISNULL(@max, 0) SET @next = ISNULL(@max, 0) + 1;
    RETURN @next;
END;
GO

-- Sections and SLA

-- The names of the section's ancestors, root first, joined by ' / ' (a sort key for the section tree).
CREATE FUNCTION dbo.fnHdSectionWithoutLast (@sectionId int)
RETURNS nvarchar(max)
AS
BEGIN
    DECLARE @path nvarchar(max) = N'';
    DECLARE @id int = (SELECT liHdSectionParentHdSectionId FROM dbo.tHdSection WHERE iHdSectionId = @sectionId);
    DECLARE @guard int = 0;
    WHILE @id IS NOT NULL AND @guard < 100
    BEGIN
        SELECT @path = ISNULL(sHdSection, N'') + CASE WHEN @path = N'' THEN N'' ELSE N' / ' + @path END,
               @id = liHdSectionParentHdSectionId
        FROM dbo.tHdSection WHERE iHdSectionId = @id;
        SET @guard = @guard + 1;
    END;
    RETURN @path;
END;
GO

-- The SLA a requester gets in a section by default: the access marked default, else the first one.
CREATE FUNCTION dbo.DefaultSlaId (@sectionId int, @personId int)
RETURNS int
AS
BEGIN
    RETURN (SELECT TOP 1 sa.liSlaAccessSlaId
            FROM dbo.vSlaAccess sa JOIN dbo.tSla s ON s.iSlaId = sa.liSlaAccessSlaId AND s.dSlaRemoved IS NULL
            WHERE sa.liSlaAccessHdSectionId = @sectionId AND sa.liSlaAccessPersonId = @personId
            ORDER BY CASE WHEN sa.bSlaAccessDefault = 1 THEN 0 ELSE 1 END, sa.liSlaAccessSlaId);
END;
GO

-- No impact/urgency matrix is stored: the requester's default SLA of the section.
CREATE FUNCTION dbo.fnGetSlaByImpactUrgency (@impactId int, @urgencyId int, @sectionId int, @personId int)
RETURNS int
AS
BEGIN
    RETURN dbo.DefaultSlaId(@sectionId, @personId);
END;
GO

-- Which sections a person holds one of @roles in. Bits: 1 manager, 2 operator, 4 solver,
-- 8 exceptional solver, 16 requester (SLA access), 32 reader, 64 irregular operator.
-- @withPath = 1 adds the ancestors of those sections (so the tree can reach them).
-- ParentSectionId and PathToRoot (the ids from the root down to the section, '/'-separated) come along.
CREATE FUNCTION dbo.ftHdSectionAccess (@personId int, @roles int, @withPath bit)
RETURNS @result TABLE (SectionId int PRIMARY KEY, ParentSectionId int NULL, PathToRoot nvarchar(4000) NULL)
AS
BEGIN
    INSERT @result (SectionId)
    SELECT DISTINCT x.SectionId FROM (
        SELECT HdSectionId AS SectionId FROM dbo.HdSectionManager WHERE PersonId = @personId AND @roles & 1 = 1
        UNION SELECT HdSectionId FROM dbo.HdSectionOperator WHERE PersonId = @personId AND @roles & 2 = 2
        UNION SELECT HdSectionId FROM dbo.HdSectionSolver WHERE PersonId = @personId AND @roles & 4 = 4
        UNION SELECT SectionId FROM dbo.vHdSectionExceptionalSolver WHERE PersonId = @personId AND @roles & 8 = 8
        UNION SELECT liSlaAccessHdSectionId FROM dbo.vSlaAccess WHERE liSlaAccessPersonId = @personId AND @roles & 16 = 16
        UNION SELECT HdSectionId FROM dbo.HdSectionReader WHERE PersonId = @personId AND @roles & 32 = 32
        UNION SELECT SectionId FROM dbo.vHdSectionIrregularOperator WHERE PersonId = @personId AND @roles & 64 = 64
    ) x WHERE x.SectionId IS NOT NULL;

    IF @withPath = 1
    BEGIN
        DECLARE @added int = 1;
        WHILE @added > 0
        BEGIN
            INSERT @result (SectionId)
            SELECT DISTINCT s.liHdSectionParentHdSectionId
            FROM @result r JOIN dbo.tHdSection s ON s.iHdSectionId = r.SectionId
            WHERE s.liHdSectionParentHdSectionId IS NOT NULL
              AND NOT EXISTS (SELECT 1 FROM @result r2 WHERE r2.SectionId = s.liHdSectionParentHdSectionId);
            SET @added = @@ROWCOUNT;
        END;
    END;
    UPDATE r SET ParentSectionId = s.liHdSectionParentHdSectionId FROM @result r JOIN dbo.tHdSection s ON s.iHdSectionId = r.SectionId;
    UPDATE @result SET PathToRoot = CAST(SectionId AS nvarchar(20));
    DECLARE @guard int = 0;
    WHILE @guard < 50 AND EXISTS (SELECT 1 FROM @result r JOIN dbo.tHdSection s ON s.iHdSectionId = CAST(LEFT(r.PathToRoot, CHARINDEX(N'/', r.PathToRoot + N'/') - 1) AS int) WHERE s.liHdSectionParentHdSectionId IS NOT NULL)
    BEGIN
        UPDATE r SET PathToRoot = CAST(s.liHdSectionParentHdSectionId AS nvarchar(20)) + N'/' + r.PathToRoot
        FROM @result r JOIN dbo.tHdSection s ON s.iHdSectionId = CAST(LEFT(r.PathToRoot, CHARINDEX(N'/', r.PathToRoot + N'/') - 1) AS int)
        WHERE s.liHdSectionParentHdSectionId IS NOT NULL;
        SET @guard = @guard + 1;
    END;
    RETURN;
END;
GO

-- Tickets

-- States a ticket may be in or move to: its current state and the states reachable from it
-- (TicketStateRelation, or all when the current state has TransitToAllStates), of the ticket's
-- type (the section's TicketTypeId) or untyped, not removed.
CREATE FUNCTION dbo.ftTicketStateListIncResolved (@ticketId int)
RETURNS TABLE
AS RETURN
    SELECT ts.id, ts.TicketState, ts.[Order], ts.TicketStateBehaviorId
    FROM dbo.tHdTicket t
    LEFT JOIN dbo.tHdSection s ON s.iHdSectionId = t.liHdTicketHdSectionId
    LEFT JOIN dbo.TicketState cur ON cur.id = t.TicketStateId
    JOIN dbo.TicketState ts ON ts.Removed IS NULL
        AND (ts.TicketTypeId IS NULL OR ts.TicketTypeId = s.TicketTypeId)
        AND (ts.id = t.TicketStateId
             OR cur.id IS NULL
             OR cur.TransitToAllStates = 1
             OR EXISTS (SELECT 1 FROM dbo.TicketStateRelation r WHERE r.BeginTicketStateId = cur.id AND r.EndTicketStateId = ts.id))
    WHERE t.iHdTicketId = @ticketId;
GO

-- As above without the resolving states (behaviour 3).
CREATE FUNCTION dbo.ftTicketStateList (@ticketId int)
RETURNS TABLE
AS RETURN
    SELECT f.id, f.TicketState, f.[Order], f.TicketStateBehaviorId
    FROM dbo.ftTicketStateListIncResolved(@ticketId) f
    WHERE f.TicketStateBehaviorId <> 3;
GO

-- States available to at least one of the listed tickets.
CREATE FUNCTION dbo.ftTicketStateMultiList (@ticketIds nvarchar(max))
RETURNS TABLE
AS RETURN
    SELECT DISTINCT f.id, f.TicketState, f.[Order], f.TicketStateBehaviorId
    FROM dbo.ftCommaListToTableIds(@ticketIds) ids
    CROSS APPLY dbo.ftTicketStateList(ids.id) f;
GO

-- States available to every listed ticket.
CREATE FUNCTION dbo.ftTicketsStateIntersectList (@ticketIds nvarchar(max))
RETURNS TABLE
AS RETURN
    SELECT f.id, f.TicketState, f.[Order], f.TicketStateBehaviorId
    FROM dbo.ftCommaListToTableIds(@ticketIds) ids
    CROSS APPLY dbo.ftTicketStateList(ids.id) f
    GROUP BY f.id, f.TicketState, f.[Order], f.TicketStateBehaviorId
    HAVING COUNT(DISTINCT ids.id) = (SELECT COUNT(DISTINCT id) FROM dbo.ftCommaListToTableIds(@ticketIds));
GO

-- Tickets related to a ticket (either direction); @onlyReadable = 1 keeps those the person may read.
CREATE FUNCTION dbo.ftRelations (@ticketId int, @personId int, @onlyReadable bit)
RETURNS TABLE
AS RETURN
    SELECT DISTINCT x.iHdTicketId
    FROM (
        SELECT r.EndHdTicketId AS iHdTicketId FROM dbo.TicketRelation r WHERE r.BeginHdTicketId = @ticketId AND r.Removed IS NULL
        UNION
        SELECT r.BeginHdTicketId FROM dbo.TicketRelation r WHERE r.EndHdTicketId = @ticketId AND r.Removed IS NULL
    ) x
    JOIN dbo.tHdTicket t ON t.iHdTicketId = x.iHdTicketId AND t.dHdTicketRemoved IS NULL
    WHERE ISNULL(@onlyReadable, 0) = 0
       OR EXISTS (SELECT 1 FROM dbo.vHdTicketPersonRead pr WHERE pr.liHdTicketId = x.iHdTicketId AND pr.liPersonId = @personId);
GO

-- Creating the relation (@begin -> @end) would close a cycle among relations of that type: 1, else 0.
CREATE FUNCTION dbo.fnCheckRelCycles (@relationId int, @beginId int, @endId int, @typeId int)
RETURNS int
AS
BEGIN
    IF @beginId = @endId RETURN 1;
    DECLARE @reach TABLE (id int PRIMARY KEY);
    INSERT @reach VALUES (@endId);
    DECLARE @added int = 1;
    WHILE @added > 0
    BEGIN
        INSERT @reach (id)
        SELECT DISTINCT r.EndHdTicketId FROM dbo.TicketRelation r JOIN @reach x ON x.id = r.BeginHdTicketId
        WHERE r.TicketRelationTypeId = @typeId AND r.Removed IS NULL AND ISNULL(r.id, 0) <> ISNULL(@relationId, 0)
          AND NOT EXISTS (SELECT 1 FROM @reach y WHERE y.id = r.EndHdTicketId);
        SET @added = @@ROWCOUNT;
    END;
    RETURN CASE WHEN EXISTS (SELECT 1 FROM @reach WHERE id = @beginId) THEN 1 ELSE 0 END;
END;
GO

-- The same relation (either direction) exists already: 1, else 0.
CREATE FUNCTION dbo.fnCheckRelDuplicity (@relationId int, @beginId int, @endId int, @typeId int)
RETURNS int
AS
BEGIN
    RETURN CASE WHEN EXISTS (
        SELECT 1 FROM dbo.TicketRelation r
        WHERE r.TicketRelationTypeId = @typeId AND r.Removed IS NULL AND ISNULL(r.id, 0) <> ISNULL(@relationId, 0)
          AND ((r.BeginHdTicketId = @beginId AND r.EndHdTicketId = @endId) OR (r.BeginHdTicketId = @endId AND r.EndHdTicketId = @beginId))
    ) THEN 1 ELSE 0 END;
END;
GO

-- A one-to-many type lets a ticket be the end of one such relation only: 1 when @end has one already.
CREATE FUNCTION dbo.fnCheckRelOneToMany (@relationId int, @beginId int, @endId int, @typeId int)
RETURNS int
AS
BEGIN
    IF NOT EXISTS (SELECT 1 FROM dbo.TicketRelationType WHERE id = @typeId AND OneToMany = 1) RETURN 0;
    RETURN CASE WHEN EXISTS (
        SELECT 1 FROM dbo.TicketRelation r
        WHERE r.TicketRelationTypeId = @typeId AND r.Removed IS NULL AND ISNULL(r.id, 0) <> ISNULL(@relationId, 0)
          AND r.EndHdTicketId = @endId
    ) THEN 1 ELSE 0 END;
END;
GO

-- Last resolution date proposed for a ticket: the time of its last act, else its creation.
CREATE FUNCTION dbo.fSuggestResolutionDate (@ticketId int)
RETURNS datetime
AS
BEGIN
    RETURN (SELECT COALESCE(MAX(a.dAct), MAX(t.dHdTicket))
            FROM dbo.tHdTicket t LEFT JOIN dbo.tAct a ON a.liActHdTicketId = t.iHdTicketId AND a.dActRemoved IS NULL
            WHERE t.iHdTicketId = @ticketId);
END;
GO

-- The company a ticket relates to: its related account, else the requester's.
CREATE FUNCTION dbo.fRelatedCompany (@ticketId int)
RETURNS nvarchar(400)
AS
BEGIN
    RETURN (SELECT TOP 1 a.sAccount
            FROM dbo.tHdTicket t
            LEFT JOIN dbo.tPerson p ON p.iPersonId = t.liHdTicketUserPersonId
            JOIN dbo.tAccount a ON a.iAccountId = COALESCE(t.RelatedAccountId, p.liAccountId)
            WHERE t.iHdTicketId = @ticketId);
END;
GO

-- Persons who may decide an approval item: its approver, else the members of the schema item's
-- authority role; a deputy (and the delegate of an absent approver) is added with isDelegateApprover = 1.
CREATE FUNCTION dbo.ftApprovers (@approvalItemId int)
RETURNS TABLE
AS RETURN
    SELECT p.iPersonId, p.sPerson, p.sPersonEmail, CAST(0 AS bit) AS isDelegateApprover
    FROM dbo.tHdTicketApprovalItem i
    JOIN dbo.tPerson p ON p.iPersonId = i.liHdTicketApprovalItemPersonId
    WHERE i.iHdTicketApprovalItemId = @approvalItemId
    UNION
    SELECT p.iPersonId, p.sPerson, p.sPersonEmail, CAST(0 AS bit)
    FROM dbo.tHdTicketApprovalItem i
    JOIN dbo.tApprovalSchemaItem si ON si.iApprovalSchemaItemId = i.liHdTicketApprovalItemApprovalSchemaItemId
    JOIN dbo.tRolePerson rp ON rp.liRolePersonRoleId = si.liApprovalSchemaItemAuthorityRoleId
    JOIN dbo.tPerson p ON p.iPersonId = rp.liRolePersonPersonId
    WHERE i.iHdTicketApprovalItemId = @approvalItemId AND i.liHdTicketApprovalItemPersonId IS NULL
    UNION
    SELECT p.iPersonId, p.sPerson, p.sPersonEmail, CAST(1 AS bit)
    FROM dbo.tHdTicketApprovalItem i
    JOIN dbo.tPerson p ON p.iPersonId = i.DeputyApproverPersonId
    WHERE i.iHdTicketApprovalItemId = @approvalItemId
    UNION
    SELECT d.iPersonId, d.sPerson, d.sPersonEmail, CAST(1 AS bit)
    FROM dbo.tHdTicketApprovalItem i
    JOIN dbo.tPerson p ON p.iPersonId = i.liHdTicketApprovalItemPersonId AND p.IsOutOfOffice = 1
    JOIN dbo.tPerson d ON d.iPersonId = p.liPersonDelegatePersonId
    WHERE i.iHdTicketApprovalItemId = @approvalItemId;
GO

-- Knowledge

-- Articles the person may edit: own ones and those of sections the person manages, operates or solves.
CREATE FUNCTION dbo.ftCanManageKnowledge (@personId int)
RETURNS TABLE
AS RETURN
    SELECT a.iArticleId AS ArticleId FROM dbo.tArticle a WHERE a.liArticleAuthorPersonId = @personId
    UNION
    SELECT ah.ArticleId FROM dbo.ArticleHdSection ah
    WHERE ah.SectionId IN (SELECT HdSectionId FROM dbo.HdSectionManager WHERE PersonId = @personId
                           UNION SELECT HdSectionId FROM dbo.HdSectionOperator WHERE PersonId = @personId
                           UNION SELECT HdSectionId FROM dbo.HdSectionSolver WHERE PersonId = @personId);
GO

-- Persons and companies

-- Persons a Windows/SQL login stands for ('DOMAIN\user', 'user@domain' or plain).
CREATE FUNCTION dbo.ftPersonFromLogin (@login nvarchar(400))
RETURNS TABLE
AS RETURN
    SELECT p.iPersonId AS id, p.sPersonAdGuid AS AdGuid, p.bPersonAccountDisabled AS AccountDisabled, p.bPersonGuest AS Guest
    FROM dbo.tPerson p
    WHERE p.dPersonRemoved IS NULL
      AND (p.sPersonLogin = @login
           OR dbo.fStripDomain(p.sPersonLogin) = dbo.fStripDomain(@login)
           OR p.SamAccountName = dbo.fStripDomain(@login));
GO

CREATE FUNCTION dbo.ftPersonSearchExtended (@expression nvarchar(400), @accountId int, @onlyActive bit, @roleId int)
RETURNS TABLE
AS RETURN
    SELECT p.iPersonId AS PersonId
    FROM dbo.tPerson p
    LEFT JOIN dbo.tAccount a ON a.iAccountId = p.liAccountId
    WHERE (@accountId IS NULL OR p.liAccountId = @accountId)
      AND (ISNULL(@onlyActive, 0) = 0 OR (p.dPersonRemoved IS NULL AND p.bPersonAccountDisabled = 0))
      AND (@roleId IS NULL OR EXISTS (SELECT 1 FROM dbo.tRolePerson rp WHERE rp.liRolePersonPersonId = p.iPersonId AND rp.liRolePersonRoleId = @roleId))
      AND (ISNULL(@expression, N'') = N''
           OR p.sPerson LIKE N'%' + @expression + N'%' OR p.sPersonEmail LIKE N'%' + @expression + N'%'
           OR p.sPersonLogin LIKE N'%' + @expression + N'%' OR p.sPersonPhone LIKE N'%' + @expression + N'%'
           OR p.sPersonMobile LIKE N'%' + @expression + N'%' OR p.sPersonDepartment LIKE N'%' + @expression + N'%'
           OR a.sAccount LIKE N'%' + @expression + N'%');
GO

CREATE FUNCTION dbo.ftCompanySearch (@expression nvarchar(400), @accountId int)
RETURNS TABLE
AS RETURN
    SELECT a.iAccountId AS AccountId, dbo.fAddressString(a.AddressId) AS [Address], dbo.fAddressString(a.Address2Id) AS Address2
    FROM dbo.tAccount a
    WHERE (@accountId IS NULL OR a.iAccountId = @accountId)
      AND (ISNULL(@expression, N'') = N'' OR a.sAccount LIKE N'%' + @expression + N'%'
           OR dbo.fAddressString(a.AddressId) LIKE N'%' + @expression + N'%');
GO

-- Attendance of a person in a month: one row per day.
CREATE FUNCTION dbo.ftAttendanceMonthReport (@month int, @year int, @personId int, @curPersonId int, @holidayRegionId int)
RETURNS @days TABLE (id int, [day] datetime, holiday nvarchar(400), isWeekend bit, workTime float, doLink bit,
                     lastMidnight datetime, nextMidnight datetime, coverWithWorkLoad bit, tolerance int)
AS
BEGIN
    DECLARE @tz nvarchar(128) = ISNULL((SELECT TimeZone FROM dbo.tPerson WHERE iPersonId = @personId),
                                       (SELECT sPropertyValue FROM dbo.tProperty WHERE sProperty = N'DefaultTimeZone'));
    DECLARE @tolerance int = ISNULL((SELECT iPropertyValue FROM dbo.tProperty WHERE sProperty = N'UnreportedTimeTolerance'), 0);
    DECLARE @d datetime = DATEFROMPARTS(@year, @month, 1);
    DECLARE @end datetime = DATEADD(MONTH, 1, @d);
    WHILE @d < @end
    BEGIN
        DECLARE @from datetime = dbo.fnUtcTime(@d, @tz), @to datetime = dbo.fnUtcTime(DATEADD(DAY, 1, @d), @tz);
        INSERT @days
        SELECT DAY(@d), @d,
            ISNULL((SELECT TOP 1 N'*' FROM dbo.tBankHoliday b WHERE b.liBankHolidayRegionId = @holidayRegionId AND CAST(b.dBankHoliday AS date) = CAST(@d AS date)), N''),
            CAST(CASE WHEN (DATEPART(WEEKDAY, @d) + @@DATEFIRST) % 7 IN (0, 1) THEN 1 ELSE 0 END AS bit),
            ISNULL((SELECT SUM(DATEDIFF(MINUTE, CASE WHEN w.dStart < @from THEN @from ELSE w.dStart END,
                                        CASE WHEN ISNULL(w.dStop, GETUTCDATE()) > @to THEN @to ELSE ISNULL(w.dStop, GETUTCDATE()) END)) / 60.0
                    FROM dbo.tWorkTime w WHERE w.liPersonId = @personId AND w.dStart < @to AND ISNULL(w.dStop, GETUTCDATE()) > @from), 0),
            CAST(CASE WHEN @personId = @curPersonId THEN 1 ELSE 0 END AS bit),
            @from, @to,
            CAST(CASE WHEN EXISTS (SELECT 1 FROM dbo.tWorkLoad l WHERE l.liPersonId = @personId AND l.dStart <= @to AND ISNULL(l.dEnd, @to) >= @from) THEN 1 ELSE 0 END AS bit),
            @tolerance;
        SET @d = DATEADD(DAY, 1, @d);
    END;
    RETURN;
END;
GO

-- Objects

-- The person (user) node a tPerson is linked to.
CREATE FUNCTION dbo.fnFindAssetUserFromPerson (@personId int)
RETURNS int
AS
BEGIN
    RETURN (SELECT TOP 1 NodeId FROM dbo.vAssetUserPerson WHERE PersonId = @personId ORDER BY NodeId);
END;
GO

-- Name for the copy of a property kind kept before its data type is converted.
CREATE FUNCTION dbo.fnGetBackupKindName (@kindId int)
RETURNS nvarchar(400)
AS
BEGIN
    DECLARE @name nvarchar(400) = (SELECT LEFT(txtName, 380) FROM dbo.tblKind WHERE intKindId = @kindId);
    DECLARE @candidate nvarchar(400) = @name + N' (backup)';
    DECLARE @i int = 2;
    WHILE EXISTS (SELECT 1 FROM dbo.tblKind WHERE txtName = @candidate)
    BEGIN
        SET @candidate = @name + N' (backup ' + CAST(@i AS nvarchar(10)) + N')';
        SET @i = @i + 1;
    END;
    RETURN @candidate;
END;
GO

-- A cycle among object relations of the type if @begin -> @end were added: count of such paths (0 = none).
CREATE FUNCTION dbo.fnCheckRelCyclesNode (@relationId int, @beginId int, @endId int, @typeId int)
RETURNS int
AS
BEGIN
    IF @beginId = @endId RETURN 1;
    DECLARE @reach TABLE (id int PRIMARY KEY);
    INSERT @reach VALUES (@endId);
    DECLARE @added int = 1;
    WHILE @added > 0
    BEGIN
        INSERT @reach (id)
        SELECT DISTINCT r.EndNodeId FROM dbo.NodeRelation r JOIN @reach x ON x.id = r.BeginNodeId
        WHERE r.NodeRelationTypeId = @typeId AND r.RemovedDate IS NULL AND r.id <> ISNULL(@relationId, 0)
          AND NOT EXISTS (SELECT 1 FROM @reach y WHERE y.id = r.EndNodeId);
        SET @added = @@ROWCOUNT;
    END;
    RETURN CASE WHEN EXISTS (SELECT 1 FROM @reach WHERE id = @beginId) THEN 1 ELSE 0 END;
END;
GO

CREATE FUNCTION dbo.fnCheckRelCyclesLicHist (@relationId int, @beginId int, @endId int, @typeId int)
RETURNS int
AS
BEGIN
    IF @beginId = @endId RETURN 1;
    DECLARE @reach TABLE (id int PRIMARY KEY);
    INSERT @reach VALUES (@endId);
    DECLARE @added int = 1;
    WHILE @added > 0
    BEGIN
        INSERT @reach (id)
        SELECT DISTINCT r.EndLicHistId FROM dbo.LicHistRelation r JOIN @reach x ON x.id = r.BeginLicHistId
        WHERE r.LicHistRelationTypeId = @typeId AND r.id <> ISNULL(@relationId, 0)
          AND NOT EXISTS (SELECT 1 FROM @reach y WHERE y.id = r.EndLicHistId);
        SET @added = @@ROWCOUNT;
    END;
    RETURN CASE WHEN EXISTS (SELECT 1 FROM @reach WHERE id = @beginId) THEN 1 ELSE 0 END;
END;
GO

-- Licences related to a licence (either direction), with the relation's name.
CREATE FUNCTION dbo.ftLicHistRelations (@licHistId int)
RETURNS TABLE
AS RETURN
    SELECT r.id, r.BeginLicHistId, r.EndLicHistId, r.LicHistRelationTypeId AS RelationTypeId, t.Name AS RelationName, r.ModifiedDate, r.ModifiedByPersonId
    FROM dbo.LicHistRelation r LEFT JOIN dbo.LicHistRelationType t ON t.id = r.LicHistRelationTypeId
    WHERE r.BeginLicHistId = @licHistId
    UNION ALL
    SELECT r.id, r.EndLicHistId, r.BeginLicHistId, r.LicHistRelationTypeId, t.Name, r.ModifiedDate, r.ModifiedByPersonId
    FROM dbo.LicHistRelation r LEFT JOIN dbo.LicHistRelationType t ON t.id = r.LicHistRelationTypeId
    WHERE r.EndLicHistId = @licHistId;
GO

-- Software managers of computers (all computers when @computerId is NULL): the person responsible
-- for the computer, as node and as tPerson.
CREATE FUNCTION dbo.ftComputerSwManager (@computerId int)
RETURNS TABLE
AS RETURN
    SELECT n.intNodeId AS ComputerId, nc.PersonResponsibleForAsset AS SwManagerNodeId, aup.PersonId AS SwManagerPersonId
    FROM dbo.tblNode n
    JOIN dbo.tblClass c ON c.intClassId = n.lintClassId AND c.bComputer = 1
    JOIN dbo.NodeCust nc ON nc.NodeId = n.intNodeId
    LEFT JOIN dbo.vAssetUserPerson aup ON aup.NodeId = nc.PersonResponsibleForAsset
    WHERE (@computerId IS NULL OR n.intNodeId = @computerId) AND nc.PersonResponsibleForAsset IS NOT NULL;
GO

-- Devices matching a search text (name, path or a searched property), up to @top rows, ordered by name.
CREATE FUNCTION dbo.ftDeviceSearch (@search nvarchar(400), @skip int, @top int, @personId int, @requesterId int, @classIds nvarchar(max))
RETURNS TABLE
AS RETURN
    SELECT TOP (ISNULL(@top, 50)) n.intNodeId AS DeviceId, n.txtName AS DeviceName, c.txtClass AS DeviceInfo, n.txtPath AS DevicePath,
        n.lintIconId AS DeviceIconId, ROW_NUMBER() OVER (ORDER BY n.txtName, n.intNodeId) AS ItemOrder
    FROM dbo.tblNode n
    JOIN dbo.vClass c ON c.intClassId = n.lintClassId
    LEFT JOIN dbo.NodeCust nc ON nc.NodeId = n.intNodeId
    WHERE n.IsRemoved = 0 AND n.IsTemplate = 0 AND n.lintClassId <> 3
      AND (ISNULL(@classIds, N'') = N'' OR n.lintClassId IN (SELECT id FROM dbo.ftCommaListToTableIds(@classIds)))
      AND (ISNULL(@search, N'') = N'' OR n.txtName LIKE N'%' + @search + N'%' OR nc.SerialNumber LIKE N'%' + @search + N'%'
           OR nc.InventoryNumber LIKE N'%' + @search + N'%' OR nc.Hostname LIKE N'%' + @search + N'%')
    ORDER BY n.txtName, n.intNodeId;
GO

-- 'company;description;version;...' of a file's version strings (part of the file's CSV signature).
CREATE FUNCTION dbo.fnFileStringInfoCsvSignature (@fileId int)
RETURNS nvarchar(max)
AS
BEGIN
    DECLARE @s nvarchar(max) = N'';
    SELECT @s = @s
        + ISNULL(N'"' + REPLACE(si.txtCompanyName, N'"', N'""') + N'"', N'') + N';'
        + ISNULL(N'"' + REPLACE(si.txtFileDescription, N'"', N'""') + N'"', N'') + N';'
        + ISNULL(N'"' + REPLACE(si.txtFileVersion, N'"', N'""') + N'"', N'') + N';'
        + ISNULL(N'"' + REPLACE(si.txtProductName, N'"', N'""') + N'"', N'') + N';'
        + ISNULL(N'"' + REPLACE(si.txtProductVersion, N'"', N'""') + N'"', N'') + N';'
        + ISNULL(CAST(si.intLanguage AS nvarchar(12)), N'') + N';'
    FROM dbo.tblFileStringInfo si WHERE si.lintFileId = @fileId
    ORDER BY si.intLanguage;
    RETURN @s;
END;
GO

-- Object print (XML pieces). @props holds the property rows the printing person may read.

CREATE FUNCTION Internal.fnXmlPropList (@props dbo.NodeProperty READONLY, @nodeId int, @ownProp bit, @inheritedProp bit, @inheritedInfo bit, @ownInfo bit, @specialInfo bit)
RETURNS xml
AS
BEGIN
    RETURN (SELECT p.KindId [@kindId], p.PropName [@name], k.txtName [@title],
                   CASE WHEN p.InheritedFromNodeId IS NULL THEN 0 ELSE 1 END [@inherited], p.TextValue [text()]
            FROM @props p LEFT JOIN dbo.tblKind k ON k.intKindId = p.KindId
            WHERE p.NodeId = @nodeId
              AND ((@ownProp = 1 AND p.InheritedFromNodeId IS NULL) OR (@inheritedProp = 1 AND p.InheritedFromNodeId IS NOT NULL))
            FOR XML PATH('prop'), TYPE);
END;
GO

CREATE FUNCTION Internal.fnXmlNoticeList (@nodeId int)
RETURNS xml
AS
BEGIN
    RETURN (SELECT n.dteDateTime [@date], n.txtSubject [@subject], p.sPerson [@author], n.txtDesc [text()]
            FROM dbo.tblNotice n LEFT JOIN dbo.tPerson p ON p.iPersonId = n.liPersonId
            WHERE n.lintNodeId = @nodeId AND n.RemovedDate IS NULL
            ORDER BY n.dteDateTime
            FOR XML PATH('notice'), TYPE);
END;
GO

CREATE FUNCTION Internal.fnXmlHistoryList (@nodeId int)
RETURNS xml
AS
BEGIN
    RETURN (SELECT h.dteDateTime [@date], h.intFlags [@flags], h.txtOpNodeName [@op], h.txtOp2NodeName [@op2], p.sPerson [@author]
            FROM dbo.tblHistory h LEFT JOIN dbo.tPerson p ON p.iPersonId = h.liPersonId
            WHERE h.lintNodeId = @nodeId AND h.RemovedDate IS NULL
            ORDER BY h.dteDateTime
            FOR XML PATH('history'), TYPE);
END;
GO

CREATE FUNCTION Internal.fnXmlSwList (@nodeId int)
RETURNS xml
AS
BEGIN
    RETURN (SELECT h.lintProductId [@productId], pr.txtName [@name], h.txtDetProductVersion [@version], h.dteInstallDetected [@detected]
            FROM dbo.tblInstHist h LEFT JOIN dbo.tblProduct pr ON pr.intProductId = h.lintProductId
            WHERE h.lintComputerNodeId = @nodeId AND h.Uninstalled IS NULL
            ORDER BY pr.txtName
            FOR XML PATH('sw'), TYPE);
END;
GO

-- Objects the node's person is responsible for, each with its properties.
CREATE FUNCTION Internal.fnXmlResponsibleList (@props dbo.NodeProperty READONLY, @nodeId int, @ownProp bit, @inheritedProp bit, @inheritedInfo bit, @ownInfo bit, @specialInfo bit, @notice bit, @history bit)
RETURNS xml
AS
BEGIN
    RETURN (SELECT n.intNodeId [@nodeId], n.txtName [@name], n.txtPath [@path], n.lintClassId [@classid],
                   Internal.fnXmlPropList(@props, n.intNodeId, @ownProp, @inheritedProp, @inheritedInfo, @ownInfo, @specialInfo) [proplist],
                   CASE WHEN @notice = 1 THEN Internal.fnXmlNoticeList(n.intNodeId) END [noticelist],
                   CASE WHEN @history = 1 THEN Internal.fnXmlHistoryList(n.intNodeId) END [historylist]
            FROM dbo.NodeCust nc JOIN dbo.tblNode n ON n.intNodeId = nc.NodeId
            WHERE nc.PersonResponsibleForAsset = @nodeId AND n.intNodeId <> @nodeId
            FOR XML PATH('node'), TYPE);
END;
GO

-- The printed node's children (within @nodes), each with its properties.
CREATE FUNCTION Internal.fnXmlNodeList (@props dbo.NodeProperty READONLY, @nodes dbo.Node READONLY, @nodeId int, @ownProp bit, @inheritedProp bit, @inheritedInfo bit, @ownInfo bit, @specialInfo bit, @notice bit, @history bit)
RETURNS xml
AS
BEGIN
    RETURN (SELECT n.intNodeId [@nodeId], n.txtName [@name], n.txtPath [@path], n.lintClassId [@classid],
                   Internal.fnXmlPropList(@props, n.intNodeId, @ownProp, @inheritedProp, @inheritedInfo, @ownInfo, @specialInfo) [proplist],
                   CASE WHEN @notice = 1 THEN Internal.fnXmlNoticeList(n.intNodeId) END [noticelist],
                   CASE WHEN @history = 1 THEN Internal.fnXmlHistoryList(n.intNodeId) END [historylist],
                   Internal.fnXmlSwList(n.intNodeId) [swlist]
            FROM dbo.tblNodeParent np
            JOIN dbo.tblNode n ON n.intNodeId = np.lintNodeId
            JOIN @nodes x ON x.NodeId = n.intNodeId
            WHERE np.lintParentNodeId = @nodeId AND np.lintNodeId <> np.lintParentNodeId
            ORDER BY n.txtName
            FOR XML PATH('node'), TYPE);
END;
GO
