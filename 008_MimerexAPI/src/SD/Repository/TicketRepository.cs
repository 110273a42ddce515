/*
 * Reads and writes help-desk tickets and their related people, states, SLA data and counters with
 * Dapper and Dapper.Contrib. Every method opens a scope from the shared context, runs one SQL
 * batch or stored procedure on scope.Connection, and passes scope.Transaction, so the command
 * joins whatever transaction the scope carries. The scope is released when the method returns.
 * Results are either mapped to model types, returned as scalars, or returned as untyped Dapper
 * rows. No state is kept between calls except in the database. The async methods pass their
 * cancellation token through a CommandDefinition.
 */
using System.Data;
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.Context.DB;
using Mimerex.API.Utils;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Model;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.Database.tActKind;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;

namespace Mimerex.API.SD.Repository;

internal class TicketRepository : RepositoryBase, ITicketRepository
{
    /// <summary>
    /// The context handed to the base is the dbContext that every method below opens its scopes
    /// from.
    /// </summary>
    public TicketRepository(IDbContext dbContext)
        : base(dbContext)
    {
    }

    /// <summary>
    /// Dapper.Contrib looks the row up by the key property of tHdTicket and returns null when no
    /// row has that id.
    /// </summary>
    public tHdTicket GetById(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        // The using declaration disposes the scope at the end of the method, after Get has already
        // produced its result.
        using var scope = dbContext.GetScope();
        return scope.Connection.Get<tHdTicket>(ticketId, scope.Transaction);
    }

    /// <summary>
    /// Returns the batches' results in batch order, with no ordering inside a batch. An id repeated
    /// within one batch matches its row only once. An id repeated across batches is returned once
    /// per batch, for example an id at positions 1 and 2001.
    /// </summary>
    public IEnumerable<tHdTicket> GetByIds(IEnumerable<int> ids)
    {
        // Count() and Any() enumerate the sequence again, so a lazily built sequence is evaluated
        // several times.
        Log.Trace("{Count}", ids?.Count());
        if (ids == null || !ids.Any())
        {
            // Returns before any scope is opened, so a null or empty input never touches the
            // database.
            return Array.Empty<tHdTicket>();
        }

        var list = new List<tHdTicket>();
        using var scope = dbContext.GetScope();
        // Splits the ids into batches of 2000 so the expanded IN list stays under SQL Server's
        // limit of 2100 parameters per command.
        foreach (var chunk in ids.Chunk(2000))
        {
            // Dapper expands @ids into one parameter per element of the chunk, for example (@ids1,
            // @ids2, @ids3) for three ids.
            var part = scope.Connection.Query<tHdTicket>(
                "SELECT * FROM tHdTicket WHERE iHdTicketId IN @ids",
                new { ids = chunk },
                scope.Transaction);

            // Gathers each batch's rows before the scope is disposed, so the returned list no
            // longer depends on the connection.
            list.AddRange(part);
        }

        return list;
    }

    /// <summary>
    /// Dapper.Contrib writes every mapped property of the ticket to the row whose key equals the
    /// ticket's key property, so a partly filled object overwrites columns with its defaults. The
    /// bool result of Update is not passed on.
    /// </summary>
    public void Update(tHdTicket ticket)
    {
        Log.Trace("");
        using var scope = dbContext.GetScope();
        scope.Connection.Update(ticket, scope.Transaction);
    }

    public bool IsRemoved(int id)
    {
        Log.Trace("{Id}", id);
        using var scope = dbContext.GetScope();
        // The id is matched against the key column, so at most one row comes back and
        // QuerySingleOrDefault yields null for a missing ticket.
        var res = scope.Connection.QuerySingleOrDefault<DateTime?>(
            "select dHdTicketRemoved from tHdTicket where iHdTicketId = @iHdTicketId",
            new { iHdTicketId = id },
            scope.Transaction);

        // True only when the removal date is set; a ticket that does not exist also gives false.
        return res.HasValue;
    }

    public bool Exists(int id)
    {
        Log.Trace("{Id}", id);
        using var scope = dbContext.GetScope();
        // COUNT(*) always returns one row, so the result is never null here.
        var cnt = scope.Connection.QuerySingleOrDefault<int?>(
            "SELECT COUNT(*) FROM tHdTicket WHERE iHdTicketId = @TicketId",
            new { TicketId = id },
            scope.Transaction);

        return cnt > 0;
    }

    /// <summary>
    /// An empty or null input yields false rather than the vacuous true, and no query runs.
    /// </summary>
    public bool ExistsAll(IEnumerable<int> ids)
    {
        Log.Trace("");
        if (ids == null || (ids != null && ids.Count() == 0))
        {
            return false;
        }

        using var scope = dbContext.GetScope();
        // The ids are written into the SQL text as their integer forms, for example [3, 7] becomes
        // "in (3, 7)", so no parameters are used here.
        var cnt = scope.Connection.QuerySingleOrDefault<int?>(
            "SELECT COUNT(*) FROM tHdTicket WHERE iHdTicketId in (" + string.Join(", ", ids!) + ")",
            null,
            scope.Transaction);

        // Duplicate ids make the input count larger than the number of matching rows, so any
        // repeated id gives false.
        return cnt == ids!.Count();
    }

    /// <summary>
    /// Deletes the row outright, unlike the dHdTicketRemoved date that other methods here test. An
    /// unknown id deletes nothing and raises no error.
    /// </summary>
    public void Remove(int id)
    {
        Log.Trace("{Id}", id);
        using var scope = dbContext.GetScope();
        scope.Connection.Execute(
            "DELETE FROM tHdTicket WHERE iHdTicketId = @src",
            new { src = id },
            scope.Transaction);
    }

    public void UpdateTicketAlert(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        using var scope = dbContext.GetScope();
        scope.Connection.Execute(
            "EXEC spUpdateTicketAlert @ticketId",
            new { ticketId },
            scope.Transaction);
    }

    /// <summary>
    /// Returns true when no live child of the configured relation type exists at all, because MIN
    /// over zero rows is NULL and ISNULL turns that into 1.
    /// </summary>
    public bool HasClosedAllChildRequests(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        // Only children reached through relation type behavior 3 count, and removed children are
        // skipped. Example: two live children, one with ClosedDate set and one without, give
        // MIN(1, 0) = 0 and so false. The type subquery must yield a single id for the comparison
        // to run.
        using var scope = dbContext.GetScope();
        //WARNING: Must be able to parse to int, not bool!

        int? exists = scope.Connection.QuerySingleOrDefault<int?>(@"
                SELECT ISNULL(MIN(S.Closed), 1) as AllChildRequestsClosed
                FROM
	                (SELECT
		                ET.iHdTicketId,
		                CASE WHEN
			                ET.ClosedDate IS NULL
			                THEN 0
			                ELSE 1
		                END AS Closed
	                FROM tHdTicket AS BT
	                LEFT JOIN vTicketRelation AS TR ON TR.BeginHdTicketId = BT.iHdTicketId
	                LEFT JOIN tHdTicket AS ET ON TR.EndHdTicketId = ET.iHdTicketId
	                LEFT JOIN TicketRelationType AS TRT ON TRT.id = TR.TicketRelationTypeId
	                WHERE
	                TR.BeginHdTicketId = @ticketId
	                AND ET.dHdTicketRemoved IS NULL
	                AND TR.TicketRelationTypeId = (SELECT id FROM TicketRelationType WHERE TicketRelationTypeBehaviorId = 3)
	                ) S",
            new { ticketId },
            scope.Transaction);
        // Anything other than exactly 1, including a null result, counts as "not all closed".
        return exists == 1;
    }

    public (BackResolutionState, DateTime) CheckBackResolutionDeadline(
        int ticketId,
        DateTime? resolved)
    {
        Log.Trace("{TicketId} {Resolved}", ticketId, resolved);
        // dbo.fDeadline receives the current UTC time and the negated BackResolveDeadlineHours of
        // the ticket's process, with the SLA's opening hours. Its result is the limit that the
        // query compares the resolution date against.
        using var scope = dbContext.GetScope();

        // Picks the highest-ranked row that applies: 2 when the resolution date is later than now,
        // with now as the suggestion; 1 when it is before ticket creation or before the
        // back-resolve limit; otherwise 0 with the date unchanged. Example: with a 24 h allowance
        // and a limit of yesterday 09:00, a date of yesterday 08:00 on an older ticket gives state
        // 1 and suggests yesterday 09:10.
        var res = scope.Connection.Query<dynamic>(@"WITH dates AS 
		            ( 
			            SELECT dbo.fDeadline(Sla.liOpeningHoursId,GETUTCDATE(),- ISNULL(TT.BackResolveDeadlineHours,0.0)) BackResolveDeadline, GETUTCDATE() DateNow, T.dHdTicket TicketCreation 
			            FROM tHdTicket T  
				            INNER JOIN tHdSection S ON S.iHdSectionId = T.liHdTicketHdSectionId  
				            INNER JOIN TicketType TT ON TT.id = S.TicketTypeId 
				            INNER JOIN tSla Sla ON Sla.iSlaId = T.liHdTicketSlaId 
			            WHERE iHdTicketId = @TicketId 
		            ) 
		            SELECT TOP 1 result, suggest 
                    FROM ( 
                        SELECT 2 result, DateNow suggest 
			            FROM dates D 
                        WHERE @Resolved > DateNow 
                        UNION 
                        SELECT 1, CASE WHEN @Resolved < TicketCreation AND TicketCreation > BackResolveDeadline THEN TicketCreation ELSE DATEADD(MINUTE, 10, BackResolveDeadline) END 
                        FROM dates 
                        WHERE @Resolved < TicketCreation OR @Resolved < BackResolveDeadline 
                        UNION SELECT 0, @Resolved 
                        ) R 
                    ORDER BY result DESC",
            new { TicketId = ticketId, Resolved = resolved },
            scope.Transaction).First();

        // The query always returns at least the fallback row, so First() does not throw even for
        // an unknown ticket id; the result column is cast directly to the enum, so its values must
        // stay 0, 1 and 2.
        return ((BackResolutionState)res.result, res.suggest);
    }

    /// <summary>
    /// Returns null when the section does not exist or its template column is empty, because
    /// FirstOrDefault of no rows is null.
    /// </summary>
    public string GetTicketNameTemplate(int sectionId)
    {
        Log.Trace("{SectionId}", sectionId);
        using var scope = dbContext.GetScope();
        return scope.Connection.Query<string>(@"
                    select
	                    TicketNameTemplate
                    from tHdSection where iHdSectionId=@sectionId",
            new { sectionId },
            scope.Transaction).FirstOrDefault();
    }

    /// <summary>
    /// TOP 1 without ORDER BY picks an arbitrary row when several localized rows match. Returns
    /// null when the state is removed or has no entry for the locale.
    /// </summary>
    public string GetTicketStateChangeTemplate(int stateId, int localeId)
    {
        Log.Trace("{StateId} {LocaleId}", stateId, localeId);
        using var scope = dbContext.GetScope();
        var res = scope.Connection.Query<string>(@"
                        select top 1
		LocalizedNotificationForRequesterTemplate
    from 
		vTicketStateLoc
    where id = @stateId
        and Removed IS NULL
		and TicketStateLocaleId = @localeId",
            new { stateId, localeId },
            scope.Transaction);

        return res.FirstOrDefault();
    }

    public void ReopenByRequester(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        // Only the ticket's own row is updated, and the inner subquery reads the ticket's section
        // through the same id.
        using var scope = dbContext.GetScope();
        // Reopens only a ticket that is resolved or closed; the WHERE guard makes repeated calls
        // do nothing. The new state is the first non-removed state with behavior 4, and ordering
        // by TicketTypeId DESC puts a state bound to the service's process before a global one,
        // because NULLs sort first in ascending order and last in descending order.
        scope.Connection.Execute(@"update tHdTicket
                        set
                        dHdTicketResolved=null,
                        liHdTicketResolvedPersonId=null,
                        ClosedDate = null,
                        ClosedByPersonId = null,
                        TicketStateId =
                        (
                            SELECT TOP 1 ts.id FROM TicketState ts 
                            WHERE ts.TicketStateBehaviorId=4 AND ts.Removed IS NULL 
                                AND (ts.TicketTypeId IS NULL 
                                    OR ts.TicketTypeId = (SELECT s.TicketTypeId FROM tHdTicket t JOIN tHdSection s ON t.liHdTicketHdSectionId=s.iHdSectionId WHERE t.iHdTicketId = @ticketId)) 
                            ORDER BY ts.TicketTypeId DESC
                        )
                        where iHdTicketId=@ticketId
                            and (dHdTicketResolved is not null or ClosedDate is not null)",
            new { ticketId },
            scope.Transaction);
    }

    /// <summary>
    /// Dapper binds the anonymous object's members to the procedure's parameters by name, so they
    /// must stay ticketId and personId.
    /// </summary>
    public bool ReopenBySolver(int ticketId, int personId)
    {
        Log.Trace("{TicketId} {PersonId}", ticketId, personId);
        using var scope = dbContext.GetScope();
        // Returns true only when the procedure reports exactly one affected row, so a procedure
        // that touches more or fewer rows reads as failure.
        return scope.Connection.Execute("spHdTicketSolverOpen",
            new { ticketId, personId },
            scope.Transaction, commandType: CommandType.StoredProcedure) == 1;
    }

    /// <summary>
    /// An unknown stateId gives false. For an unknown ticket, both subqueries yield NULL, so only a
    /// global state passes. The CASE always returns one row, so FirstOrDefault never falls back to
    /// its default.
    /// </summary>
    public bool CanMoveToState(int ticketId, int stateId)
    {
        Log.Trace("{TicketId} {StateId}", ticketId, stateId);
        using var scope = dbContext.GetScope();
        // A state is allowed when it is global (no process), belongs to the process of the
        // ticket's current service, or matches the process of the ticket's current state.
        return scope.Connection.Query<bool>(@"
SELECT CASE WHEN EXISTS
(
	SELECT TOP 1 TS.id 
	FROM TicketState TS
	WHERE TS.id = @stateId
		AND 
		(
            -- old process was deleted
			TS.TicketTypeId IS NULL 
            -- according to the process set on the service
			OR TS.TicketTypeId = 
			(
				SELECT TOP 1 S.TicketTypeId 
				FROM tHdTicket T
				JOIN tHdSection S ON T.liHdTicketHdSectionId = S.iHdSectionId
				WHERE T.iHdTicketId = @ticketId 
			)
            -- according to the old process set on the request
            OR TS.TicketTypeId = 
			(
				SELECT TOP 1 TSE.TicketTypeId
				FROM tHdTicket T
				JOIN TicketState TSE ON TSE.id = T.TicketStateId
				WHERE T.iHdTicketId = @ticketId 
			)
		)
)
THEN CAST(1 AS BIT) ELSE CAST(0 AS BIT) END",
            new { ticketId, stateId },
            scope.Transaction).FirstOrDefault();
    }

    public bool IsSolverInactive(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        using var scope = dbContext.GetScope();

        // A ticket with no solver has no joined person and returns no row, so res stays null and
        // the result is false. Any one of the disabled, hidden or removed flags is enough for
        // true.
        int? res = scope.Connection.Query<int?>(@"
SELECT tPerson.iPersonId AS result 
FROM tHdTicket 
JOIN tPerson ON tPerson.iPersonId = tHdTicket.liHdTicketSolverPersonId
WHERE tHdTicket.iHdTicketId = @ticketId AND (tPerson.bPersonAccountDisabled = 1 OR tPerson.bHidden= 1 OR tPerson.dPersonRemoved IS NOT NULL)",
            new { ticketId },
            scope.Transaction).FirstOrDefault();

        return res.HasValue;
    }

    /// <summary>
    /// Always returns either zero or three entries, in the order ticket email, person email, second
    /// email; any entry may be null, so callers filter before sending.
    /// </summary>
    public IEnumerable<string> GetRequesterEmails(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        var emails = new List<string>();
        using var scope = dbContext.GetScope();
        // The untyped Query returns dynamic rows whose members are looked up by column name at run
        // time, so the three names read below must match the selected columns exactly.
        var ticketEmail = scope.Connection.Query(@"
                    select 
	                    T.sHdTicketUserEmail,
	                    P.sPersonEmail,
	                    P.Email2
                    from tHdTicket T
                    left join tPerson P on P.iPersonId = T.liHdTicketUserPersonId
                    where
	                    iHdTicketId=@ticketId",
            new { ticketId },
            scope.Transaction).FirstOrDefault();
        // A missing ticket returns no row, which leaves the list empty. The left join keeps the
        // row even when no person is linked, and the person fields are then null.
        if (ticketEmail != null)
        {
            emails.Add(ticketEmail.sHdTicketUserEmail);
            emails.Add(ticketEmail.sPersonEmail);
            emails.Add(ticketEmail.Email2);
        }

        return emails;
    }

    /// <summary>
    /// Counts the matching row rather than reading a flag, so an unknown or removed ticket also
    /// yields false.
    /// </summary>
    public bool CanRequesterReopen(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        using var scope = dbContext.GetScope();
        // Matching on the key column makes the count either 0 or 1.
        int emailCount = scope.Connection.Query<int>(@"select count(*) as Cnt
                            from tHdTicket as hdt
                            inner join vHdTicketCalc as hdtc on hdtc.iHdTicketId=hdt.iHdTicketId
                            where hdt.dHdTicketRemoved is null
                            and hdtc.bHdTicketUserOpenProtected=0
                            and hdt.iHdTicketId=@ticketId",
            new { ticketId = ticketId },
            scope.Transaction).FirstOrDefault();

        return emailCount > 0;
    }

    /// <summary>
    /// Hands out an id by locking the sequence row, then reading the next value and advancing the
    /// sequence, so two callers in their own transactions can't read the same value.
    /// </summary>
    public int GetNextId()
    {
        Log.Trace("");
        using var scope = dbContext.GetScope();
        // The first UPDATE assigns the column to itself, which changes nothing but locks the row
        // before the function reads the next value.
        string sql = @"
                    UPDATE TicketSequence SET NextTicketId = NextTicketId
                    DECLARE @nextId int = dbo.fnGetNextTicketId()
                    UPDATE TicketSequence SET NextTicketId = @nextId + 1
                    SELECT @nextId";
        // ExecuteScalar takes the first column of the first result set, and only the final SELECT
        // produces one.
        return scope.Connection.ExecuteScalar<int>(sql, null, scope.Transaction);
    }

    /// <summary>
    /// Inserts through the base class's generic Create with the ticket's own type.
    /// </summary>
    public void Create(tHdTicket ticket)
        => Create<tHdTicket>(ticket);

    /// <summary>
    /// Priority is the value whose order equals impact order plus urgency order minus 1; for
    /// example, impact 2 and urgency 3 gives priority order 4. If no value matches, or either input
    /// id is unknown, the scalar is null and ExecuteScalar&lt;int&gt; yields 0.
    /// </summary>
    public int CalcPriority(int impactColumnValueId, int urgencyColumnValueId)
    {
        Log.Trace("{ImpactColumnValueId} {UrgencyColumnValueId}", impactColumnValueId, urgencyColumnValueId);
        using var scope = dbContext.GetScope();
        // The priority values are the column values of tColumn row Priority on tHdTicket. If
        // several values share the computed nOrder, ExecuteScalar takes the first row returned.
        var sql = @"
                    declare @score int = ((select nOrder from tColumnValue where iColumnValueId=@impactColumnValueId) + (select nOrder from tColumnValue where iColumnValueId=@urgencyColumnValueId)  - 1)
                    select iColumnValueId from tColumnValue where nOrder = @score and liColumnId = (select iColumnId from tColumn where sColumn = N'Priority' and sTable = N'tHdTicket' )";
        return scope.Connection.ExecuteScalar<int>(sql,
            new { impactColumnValueId = impactColumnValueId, urgencyColumnValueId = urgencyColumnValueId },
            scope.Transaction);
    }

    /// <summary>
    /// A null email is sent as a database NULL and clears the waiting address. An unknown ticket
    /// updates no row.
    /// </summary>
    public void SetWaitForReply(int ticketId, string email)
    {
        // Only the email is logged, not the ticket id.
        Log.Trace("{Email}", email);
        using var scope = dbContext.GetScope();

        scope.Connection.Execute(@"
                    UPDATE tHdTicket
                    SET sHdTicketWaitingForEmail = @email
                    WHERE iHdTicketId = @ticketId",
            new { email = email, ticketId = ticketId },
            scope.Transaction);
    }

    /// <summary>
    /// Same pattern as SetWaitForReply: a null description clears the column, and an unknown id
    /// changes nothing.
    /// </summary>
    public void SetAIDescription(int ticketId, string description)
    {
        Log.Trace("{Description}", description);
        using var scope = dbContext.GetScope();

        scope.Connection.Execute(@"
                    UPDATE tHdTicket
                    SET AIDescription = @description
                    WHERE iHdTicketId = @ticketId",
            new { description, ticketId },
            scope.Transaction);
    }

    /// <summary>
    /// The procedure parameter is named iHdTicketId, so the anonymous member keeps that name rather
    /// than ticketId.
    /// </summary>
    public void UpdateFts(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        using var scope = dbContext.GetScope();
        scope.Connection.Execute("spUpdateFTS",
            new { iHdTicketId = ticketId },
            scope.Transaction, commandType: CommandType.StoredProcedure);
    }

    public bool IsRequestedForDifferent(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        using var scope = dbContext.GetScope();
        // SELECT 1 maps to true and no row maps to the default false. When either person column is
        // NULL, the != comparison is unknown, so the ticket counts as not requested for someone
        // else.
        return scope.Connection.Query<bool>(@"SELECT TOP 1 1 FROM tHdTicket WHERE (liHdTicketUserPersonId != RequestedForPersonId) AND iHdTicketId = @ticketId", new { ticketId }, scope.Transaction).FirstOrDefault();
    }

    public void RecalcNextActionDeadline(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        using var scope = dbContext.GetScope();
        // Binds the id to the procedure parameter named ticketId.
        scope.Connection.Execute("spHdTicketRecalcNextActionDeadline",
            new { ticketId },
            scope.Transaction, commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Creates the feedback link id lazily on first request and stores it, so later calls return
    /// the same GUID as 36-character text.
    /// </summary>
    public string GetFeedbackLinkId(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        using var scope = dbContext.GetScope();
        // For an id with no ticket, the SELECT leaves @linkId NULL, so a new GUID is generated and
        // returned, but the UPDATE touches no row and the value is not stored.
        return scope.Connection.Query<string>(@"
declare @linkId uniqueidentifier

select @linkId = FeedbackLinkId 
from tHdTicket
where iHdTicketId = @ticketId

if @linkId is null 
begin
    set @linkId = NEWID()
    update tHdTicket
    set FeedbackLinkId = @linkId
    where iHdTicketId = @ticketId
end

select convert(nvarchar(36), @linkId)",
            new { ticketId = ticketId },
            scope.Transaction).FirstOrDefault();
    }

    /// <summary>
    /// columnName must match a property of TicketForeignInfoModel exactly, including case. An
    /// unknown ticket gives a null info object, and an unknown name gives a null property; both
    /// make the reflection calls throw.
    /// </summary>
    public string ForeignKeyInfo(int ticketId, string columnName)
    {
        Log.Trace("{TicketId} {ColumnName}", ticketId, columnName);
        using var scope = dbContext.GetScope();
        // All joins are left joins, so a known ticket always gives one row even when the solver,
        // priority, section, SLA, starting act or state is missing. The related fields are then
        // null.
        var info = scope.Connection.Query<TicketForeignInfoModel>(@"
                    SELECT
                        tPerson.sPerson AS SolverName,
                        tPerson.sPersonEmail AS SolverEmail,
                        PRI.mColumnValue AS TicketPriority,
                        tHdSection.sHdSection AS SectionName,
                        tSla.sSla AS SLAname,
                        tAct.mActNotice AS FirstActText,
                        ts.TicketState AS StateName
                    FROM tHdTicket T
                        LEFT JOIN tPerson ON tPerson.iPersonId = T.liHdTicketSolverPersonId
                        LEFT JOIN tColumnValue AS PRI ON PRI.iColumnValueId=T.Priority
                        LEFT JOIN tHdSection ON tHdSection.iHdSectionId = T.liHdTicketHdSectionId
                        LEFT JOIN tSla ON tSla.iSlaId = T.liHdTicketSlaId
                        LEFT JOIN tAct ON tAct.iActId = T.liHdTicketStartingActId
                        LEFT JOIN TicketState ts ON ts.id = T.TicketStateId
                    WHERE T.iHdTicketId = @ticketId", new { ticketId }, scope.Transaction).FirstOrDefault();

        var infoType = info.GetType();
        var property = infoType.GetProperty(columnName);

        // Null-valued properties come back as null. Other values come back as their ToString text,
        // for example a number as its digits.
        return property.GetValue(info, null)?.ToString();
    }

    /// <summary>
    /// Column aliases must match NotificationModel property names for Dapper to fill them.
    /// liHdTicketHdSectionId and liHdTicketSlaId keep their raw names. Returns null for an unknown
    /// ticket.
    /// </summary>
    public NotificationModel GetNotificationInfo(int ticketId, int localeId)
    {
        Log.Trace("{TicketId} {LocaleId}", ticketId, localeId);
        using var scope = dbContext.GetScope();
        // Every localized join also filters on @localeId, so a missing translation gives an empty
        // string where ISNULL wraps the column, and null elsewhere, for example PriorityName or
        // TicketStatus.
        return scope.Connection.QueryFirstOrDefault<NotificationModel>(@"
                    SELECT
                        HDT.iHdTicketId as TicketId,
                        HDT.dHdTicket as TickedCreated,
                        HDT.sHdTicketDeviceCode as DeviceCode,
                        ISNULL(HDT.sHdTicketMessageTag, '') AS TicketMessageTag,
                        ISNULL(HDT.sHdTicket, '') AS TicketTitle,
                        HDT.dHdTicketDeadline AS TicketDeadline,
                        HDT.FirstReactionDeadline AS FirstReactionDeadline,
                        ISNULL(SLA.LocalizedSla, '') AS TicketSla,
                        ISNULL(HDS.LocalizedSection, '') AS TicketService,
                        ISNULL(HDS.sHdSectionPhone, '') AS TicketServicePhone,
                        ISNULL(TT.TicketType, '') AS TicketServiceProcess,
                        HDT.liHdTicketHdSectionId, 
                        HDT.liHdTicketSlaId,
                        ISNULL(HDT.Urgency,0) AS Urgency,
                        ISNULL(HDT.Impact,0) AS Impact,
                        ISNULL(HDT.Priority,0) AS Priority,
                        ISNULL(HDT.RelatedAccountId,0) AS RelatedAccountId,
						HDTSR.sRole SolverGroup,
						HDTSP.sPerson Solver,
						HDTUP.sPerson UserName,
						HDTUP.sPersonEmail UserEmail,
						HDTUP.sPersonPhone UserPhone,
						HDTUP.sPersonMobile UserMobile,
						HDTUA.sAccount UserAccount,
						PRI.ColumnValueShort AS PriorityName,
						IMP.ColumnValueShort AS ImpactName,
						URG.ColumnValueShort AS UrgencyName,
                        TS.TicketState AS TicketStatus
                    FROM tHdTicket AS HDT
                        LEFT JOIN vHdSectionLoc AS HDS ON HDS.iHdSectionId = HDT.liHdTicketHdSectionId AND HDS.iHdSectionLocaleId = @localeId
                        LEFT JOIN vSlaLoc AS SLA ON SLA.iSlaId = HDT.liHdTicketSlaId AND SLA.SlaLocaleId = @localeId
					    LEFT JOIN vTicketTypeLoc AS TT on HDS.TicketTypeId = TT.id AND TT.TicketTypeLocaleId = @localeId
						LEFT JOIN tRole AS HDTSR ON HDTSR.iRoleId = HDT.SolverGroupRoleId
						LEFT JOIN tPerson AS HDTSP ON HDTSP.iPersonId = HDT.liHdTicketSolverPersonId
                        LEFT JOIN tPerson AS HDTUP ON HDTUP.iPersonId = HDT.liHdTicketUserPersonId
						LEFT JOIN tAccount AS HDTUA ON HDTUA.iAccountId = HDTUP.liAccountId
						LEFT JOIN ColumnValueLoc AS PRI ON PRI.ColumnValueId = HDT.Priority AND PRI.LocaleId = @localeId
						LEFT JOIN ColumnValueLoc AS IMP ON IMP.ColumnValueId = HDT.Impact AND IMP.LocaleId = @localeId
						LEFT JOIN ColumnValueLoc AS URG ON URG.ColumnValueId = HDT.Urgency AND URG.LocaleId = @localeId
                        LEFT JOIN vTicketStateLoc AS TS ON TS.id = HDT.TicketStateId AND TS.TicketStateLocaleId = @localeId
                    WHERE iHdTicketId = @ticketId",
            new { ticketId, localeId },
            scope.Transaction);
    }

    /// <summary>
    /// The inner join on the requester person makes this return null when the ticket has no linked
    /// person, whereas the requested-for and solver variants below still return a row filled with
    /// '-'.
    /// </summary>
    public IDictionary<string, object> GetRequesterNotificationVariables(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        using var scope = dbContext.GetScope();
        // The untyped QueryFirstOrDefault returns a Dapper row that is returned as an IDictionary,
        // so the keys are the column aliases below. TicketRequesterName is not wrapped in isnull
        // and can be null.
        return scope.Connection.QueryFirstOrDefault(
             @"
                    select
	                    t.sHdTicketUser TicketRequesterName,
	                    isnull(t.sHdTicketUserMobile, '-') TicketRequesterMobile, 
	                    isnull(t.sHdTicketUserEmail, '-') TicketRequesterEmail,
	                    isnull(t.UserEmail2, '-') TicketRequesterEmail2, 
	                    isnull(t.sHdTicketUserPhone, '-') TicketRequesterPhoneToWork, 
	                    isnull(t.UserPhone2, '-') TicketRequesterPhoneToWork2, 
	                    isnull(t.mHdTicketUserContact, '-') TicketRequesterOtherContacts,
	                    isnull(t.sHdTicketUserDepartment, '-') TicketRequesterDepartment,
	                    isnull(t.sHdTicketUserWorkPosition, '-') TicketRequesterPosition,
	                    isnull(t.sHdTicketUserOffice, '-') TicketRequesterOffice,
	                    isnull(m.sPerson, '-') TicketRequesterManagerName,
	                    isnull(p.sPersonPersonalNumber, '-') TicketRequesterPersonalNumber,
	                    isnull(a.sAccount, '-') TicketRequesterAccountName
                    from tHdTicket t
	                    inner join tPerson p on t.liHdTicketUserPersonId = p.iPersonId
	                    left join tPerson m on m.iPersonId = p.liPersonManagerPersonId
	                    left join tAccount a on a.iAccountId = p.liAccountId
                    where t.iHdTicketId = @ticketId",
                new { ticketId },
                scope.Transaction);
    }

    /// <summary>
    /// The left joins keep a row for any existing ticket, with '-' filling every field when no
    /// requested-for person is set. An unknown ticket gives null.
    /// </summary>
    public IDictionary<string, object> GetRequestedForNotificationVariables(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirstOrDefault(
             @"
                    select
	                    isnull(p.sPerson, '-') TicketRequestedForName,
	                    isnull(p.sPersonMobile, '-') TicketRequestedForMobile,
	                    isnull(p.sPersonEmail, '-') TicketRequestedForEmail,
	                    isnull(p.Email2, '-') TicketRequestedForEmail2,
	                    isnull(p.sPersonPhone, '-') TicketRequestedForPhoneToWork,
	                    isnull(p.Phone2, '-') TicketRequestedForPhoneToWork2,
	                    isnull(p.mPersonContact, '-') TicketRequestedForOtherContacts,
	                    isnull(p.sPersonDepartment, '-') TicketRequestedForDepartment,
	                    isnull(p.sPersonWorkPosition, '-') TicketRequestedForPosition,
	                    isnull(p.sPersonOffice, '-') TicketRequestedForOffice,
	                    isnull(m.sPerson, '-') TicketRequestedForManagerName,
	                    isnull(p.sPersonPersonalNumber, '-') TicketRequestedForPersonalNumber,
	                    isnull(a.sAccount, '-') TicketRequestedForAccountName
                    from tHdTicket t
	                    left join tPerson p on t.RequestedForPersonId = p.iPersonId
	                    left join tPerson m on m.iPersonId = p.liPersonManagerPersonId
	                    left join tAccount a on a.iAccountId = p.liAccountId
                    where t.iHdTicketId = @ticketId",
                new { ticketId },
                scope.Transaction);
    }

    /// <summary>
    /// Mirrors the requested-for variant for the solver person, and keys use the TicketSolver
    /// prefix.
    /// </summary>
    public IDictionary<string, object> GetSolverNotificationVariables(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirstOrDefault(
             @"
                    select
	                    isnull(p.sPerson, '-') TicketSolverName,
	                    isnull(p.sPersonMobile, '-') TicketSolverMobile,
	                    isnull(p.sPersonEmail, '-') TicketSolverEmail,
	                    isnull(p.Email2, '-') TicketSolverEmail2,
	                    isnull(p.sPersonPhone, '-') TicketSolverPhoneToWork,
	                    isnull(p.Phone2, '-') TicketSolverPhoneToWork2,
	                    isnull(p.mPersonContact, '-') TicketSolverOtherContacts,
	                    isnull(p.sPersonDepartment, '-') TicketSolverDepartment,
	                    isnull(p.sPersonWorkPosition, '-') TicketSolverPosition,
	                    isnull(p.sPersonOffice, '-') TicketSolverOffice,
	                    isnull(m.sPerson, '-') TicketSolverManagerName,
	                    isnull(p.sPersonPersonalNumber, '-') TicketSolverPersonalNumber,
	                    isnull(a.sAccount, '-') TicketSolverAccountName
                    from tHdTicket t
	                    left join tPerson p on t.liHdTicketSolverPersonId = p.iPersonId
	                    left join tPerson m on m.iPersonId = p.liPersonManagerPersonId
	                    left join tAccount a on a.iAccountId = p.liAccountId
                    where t.iHdTicketId = @ticketId",
                new { ticketId },
                scope.Transaction);
    }

    public IEnumerable<tPerson> GetUsersFromQuery(string query, int actId)
    {
        Log.Trace("{Query} {ActId}", query, actId);
        using var scope = dbContext.GetScope();
        return scope.Connection.Query<tPerson>(query, new { actId }, scope.Transaction);
    }

    /// <summary>
    /// The condition is inserted into the SQL verbatim and must be a valid predicate over the
    /// aliases HDT, RP, HDSO, P, HDSP and PV. Without teams, a person with no profile value counts
    /// as opted in; with teams, only an explicit 1 counts.
    /// </summary>
    public IEnumerable<tPerson> GetMainSolvers(int ticketId, string condition, bool teams = false)
    {
        Log.Trace("{TicketId} {Teams}", ticketId, teams);
        using var scope = dbContext.GetScope();
        // The profile value name depends on teams, and the interpolated parts are fixed before the
        // string reaches SQL. The outer join back to tPerson loads the full person rows for the
        // grouped ids.
        var sql = string.Format($@"
                    SELECT * FROM(
                        SELECT P.iPersonId
                        FROM tHdTicket AS HDT
                        INNER JOIN tRolePerson RP ON RP.liRolePersonPersonId = HDT.liHdTicketUserPersonId
                        INNER JOIN vHdSectionOperator HDSO ON HDSO.HdSectionId = HDT.liHdTicketHdSectionId and HDSO.RequesterRoleId = RP.liRolePersonRoleId
                        INNER JOIN tPerson AS P ON P.iPersonId= HDSO.PersonId
                        INNER JOIN vHdSectionPerson AS HDSP ON HDSP.liHdSectionPersonHdSectionId = HDT.liHdTicketHdSectionId AND HDSP.liHdSectionPersonPersonId= P.iPersonId
                        LEFT JOIN ProfileValue PV ON ValueName = '{NotificationUtil.GetProfileValueItemName(teams)}' AND PV.PersonId = P.iPersonId AND[Backup] = 0
                        WHERE HDT.iHdTicketId = @ticketId  AND P.sPersonEmail IS NOT NULL
                            AND P.dPersonRemoved IS NULL AND P.bHidden = 0 AND P.bPersonAccountDisabled = 0
                            AND (PV.IntValue = 1 {(teams ? "" : "OR PV.IntValue IS NULL")})
                            AND {condition}
                        GROUP BY P.iPersonId) P1
                    JOIN tPerson P2 on P1.iPersonId = P2.iPersonId");
        // Only @ticketId is bound as a parameter. Everything else is already part of the text.
        var res = scope.Connection.Query<tPerson>(sql, new { ticketId = ticketId }, scope.Transaction);
        // Grouping already makes ids unique; Distinct on tPerson instances only removes further
        // duplicates if the type defines equality.
        return res.Distinct().ToList();
    }

    /// <summary>
    /// Counts other tickets that share the requester email and were received no more than 24 hours
    /// before this one; tickets received after it give a negative DATEDIFF and are also counted. A
    /// null email never joins, so the result is 0.
    /// </summary>
    public int GetCreatedTicketCountByUserInLastDay(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        using var scope = dbContext.GetScope();
        var sql = @"
                    SELECT COUNT(*) AS Cnt
                    FROM tHdTicket AS HDT
                    INNER JOIN tHdTicket AS HDTREF ON HDTREF.sHdTicketUserEmail=HDT.sHdTicketUserEmail
                    WHERE HDTREF.iHdTicketId = @ticketId
                        AND HDT.iHdTicketId <> HDTREF.iHdTicketId
                        AND DATEDIFF(hour, HDT.dHdTicketReceived, HDTREF.dHdTicketReceived) < 24";
        // COUNT(*) always yields one row, so ExecuteScalar never returns null here.
        return scope.Connection.ExecuteScalar<int>(sql, new { ticketId }, scope.Transaction);
    }

    /// <summary>
    /// The first flag is the SLA's own pause setting. The second is set only when the process has a
    /// pausing state and the deadline is still the original one, or a first reaction is still
    /// pending on an SLA that has reaction hours. The inner joins make an unknown ticket return
    /// (false, false).
    /// </summary>
    public (bool, bool) GetSlaPausingStatus(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        using var scope = dbContext.GetScope();

        var sql = @"
                    select 
                    tSla.[Pause] SlaPause,
                    case when exists(select 1 from TicketState where PauseSla=1 and TicketTypeId=tt.id) 
                            and (dHdTicketDeadline = OriginalDeadline or (FirstReactionActId is null and tSla.nSlaReactionHours is not null)) then 1 
                        else 0 end as ProcessSlaPause
                    from tHdTicket t 
                    join tHdSection s on t.liHdTicketHdSectionId = s.iHdSectionId
                    join TicketType tt on s.TicketTypeId = tt.id
                    join tSla on t.liHdTicketSlaId=iSlaId
                    join vHdTicket vt on vt.liHdTicketId=t.iHdTicketId
                    where t.iHdTicketId=@ticketId";

        // Dapper fills the value tuple by column position, so SlaPause must stay first and
        // ProcessSlaPause second. The join to vHdTicket only acts as a filter.
        return scope.Connection.QueryFirstOrDefault<(bool, bool)>(sql, new { ticketId }, scope.Transaction);
    }

    /// <summary>
    /// Applies the same opt-in rule as GetMainSolvers: a missing profile value counts only when
    /// teams is false.
    /// </summary>
    public IEnumerable<tPerson> GetApprovalAuthorities(int ticketId, bool teams = false)
    {
        Log.Trace("{TicketId} {Teams}", ticketId, teams);
        using var scope = dbContext.GetScope();

        // No DISTINCT is applied, so a person listed in several approval rows for the ticket
        // appears once per row.
        var sql = $@"
                    SELECT tPerson.*
					from tHdTicket 
					INNER JOIN tHdSection ON iHdSectionId = liHdTicketHdSectionId
					INNER JOIN vApprovalAuthority ON liApprovalAuthorityHdTicketId = iHdTicketId
					INNER JOIN tPerson ON iPersonId = liApprovalAuthorityPersonId
					INNER JOIN vHdSectionPerson ON liHdSectionPersonHdSectionId = liHdTicketHdSectionId AND liHdSectionPersonPersonId = iPersonId
                    LEFT JOIN ProfileValue PV ON PV.ValueName = '{NotificationUtil.GetProfileValueItemName(teams)}' AND PV.PersonId=iPersonId AND [Backup] = 0
				    WHERE
					    iHdTicketId = @ticketId
					    AND sPersonEmail IS NOT NULL
					    AND bHidden = 0
					    AND dPersonRemoved IS NULL
                        AND bPersonAccountDisabled = 0
                        AND (PV.IntValue = 1 {(teams ? "" : "OR PV.IntValue IS NULL")})";

        return scope.Connection.Query<tPerson>(sql, new { ticketId }, scope.Transaction);
    }

    public TicketDetailsModel GetTicketDetailsModel(int ticketId, int currentPersonId, int localeId)
    {
        Log.Trace("{TicketId} {CurrentPersonId} {LocaleId}", ticketId, currentPersonId, localeId);
        using var scope = dbContext.GetScope();
        // The procedure's first result row is mapped to TicketDetailsModel. No row gives null.
        return scope.Connection.QueryFirstOrDefault<TicketDetailsModel>("Internal.spTicketInfo",
            new { ticketId, localeId, currentPersonId },
            scope.Transaction,
            commandType: CommandType.StoredProcedure);
    }

    public void MarkAsRead(int ticketId, int personId)
    {
        Log.Trace("{TicketId} {PersonId}", ticketId, personId);
        using var scope = dbContext.GetScope();
        // Binds TicketId and PersonId by name to the procedure's parameters.
        scope.Connection.Execute("spSavePersonTicketDisplay",
            new { TicketId = ticketId, PersonId = personId },
            scope.Transaction,
            commandType: CommandType.StoredProcedure);
    }

    public void MarkAsUnread(int ticketId, int personId)
    {
        Log.Trace("{TicketId} {PersonId}", ticketId, personId);
        using var scope = dbContext.GetScope();
        // Only updates an existing display row. A person who never opened the ticket has no row,
        // so nothing changes. The 'True' text is converted to the bit value 1 by SQL Server.
        scope.Connection.Execute("UPDATE PersonTicketDisplay SET EventsNotDisplayed = 'True' WHERE PersonId = @PersonId AND TicketId = @TicketId",
            new { PersonId = personId, TicketId = ticketId },
            scope.Transaction);
    }

    public void RecalcUnreadEvents(int personId, int? ticketId = null, int? actId = null, int? approvalItemId = null)
    {
        Log.Trace("{PersonId} {TicketId} {ActId} {ApprovalItemId}", personId, ticketId, actId, approvalItemId);
        using var scope = dbContext.GetScope();
        // Optional arguments left null are sent as NULL parameters, so the procedure decides what
        // an unset ticket, act or approval item means.
        scope.Connection.Execute("spCalcUnreadTicket",
            new { PersonId = personId, TicketId = ticketId, ActId = actId, ApprovalItemId = approvalItemId },
            scope.Transaction,
            commandType: CommandType.StoredProcedure);
    }

    public async Task<IEnumerable<int>> GetTicketIdsWithSlaAsync(int slaId, CancellationToken cancellationToken)
    {
        Log.Trace("{SlaId}", slaId);
        using var scope = dbContext.GetScope();
        // Awaiting inside the method keeps the scope alive until the query finishes. Returning the
        // task directly would dispose the scope before the query ran.
        return await scope.Connection.QueryAsync<int>(
            new CommandDefinition("select iHdTicketId from tHdTicket WHERE liHdTicketSlaId = @slaId",
                new { slaId },
                scope.Transaction,
                cancellationToken: cancellationToken));
    }

    public async Task<IEnumerable<int>> GetTicketIdsInSectionAsync(
        int sectionId,
        CancellationToken cancellationToken)
    {
        Log.Trace("{SectionId}", sectionId);
        using var scope = dbContext.GetScope();
        // Returns ids of every ticket in the section, removed ones included, since no removal
        // filter is applied.
        return await scope.Connection.QueryAsync<int>(
            new CommandDefinition(@"                    
                select iHdTicketId from tHdTicket where liHdTicketHdSectionId = @sectionId",
                new { sectionId },
                scope.Transaction,
                cancellationToken: cancellationToken));
    }

    public async Task<IEnumerable<int>> GetTicketIdsWithProcessAsync(int processId, CancellationToken cancellationToken)
    {
        Log.Trace("{ProcessId}", processId);
        using var scope = dbContext.GetScope();
        // The process is the section's TicketTypeId, so a ticket follows its section's current
        // process.
        return await scope.Connection.QueryAsync<int>(
            new CommandDefinition(@"                    
                select iHdTicketId 
                from tHdTicket t 
			    join tHdSection s on t.liHdTicketHdSectionId = s.iHdSectionId
			    where s.TicketTypeId = @processId",
                new { processId = processId },
                scope.Transaction,
                cancellationToken: cancellationToken));
    }

    public async Task RecalcSlaPausedHoursAsync(IEnumerable<int> ticketIds, CancellationToken cancellationToken)
    {
        Log.Trace("");
        // Runs the procedure once per ticket through a work table; each id is marked as processed
        // after its call, so the loop ends after exactly one pass per existing id. Ids that do not
        // exist are simply skipped.
        var sql = @"create table #ticketsToUpdate ( id int primary key, processed int)

            insert into #ticketsToUpdate 
		    select iHdTicketId,0 
            from tHdTicket t
			where t.iHdTicketId in @ticketIds

            while(exists(select 1 from #ticketsToUpdate where processed=0))
            begin

	            declare @id int;
	            select @id=id from #ticketsToUpdate where processed=0

	            exec spUpdateSlaPausedHours @id
	            update #ticketsToUpdate set processed=1 where id = @id
            end

            drop table #ticketsToUpdate";

        // Dapper expands @ticketIds in the IN clause. An empty list inserts no rows, so the loop
        // body never runs and the table is dropped at once.
        using var scope = dbContext.GetScope();

        await scope.Connection.ExecuteAsync(
            new CommandDefinition(sql,
                new { ticketIds },
                scope.Transaction,
                cancellationToken: cancellationToken));
    }

    public async Task<int> GetTicketCountWithInternalTargetWithinLast12MonthsAsync(
        CancellationToken cancellationToken)
    {
        Log.Trace("");
        using var scope = dbContext.GetScope();
        // The >= test also counts tickets whose internal target lies in the future. A NULL target
        // is never counted.
        return await scope.Connection.QueryFirstOrDefaultAsync<int>(
             new CommandDefinition(
                 @"
SELECT COUNT(iHdTicketId)
FROM tHdTicket
WHERE InternalTargetDeadline >= DATEADD(MONTH, -12, GETUTCDATE())",
                null,
                scope.Transaction,
                cancellationToken: cancellationToken));
    }

    public async Task<int> GetCountAsync(CancellationToken cancellationToken)
    {
        Log.Trace("");
        using var scope = dbContext.GetScope();
        // count(1) never returns NULL, so the scalar is always an int. Removed tickets are
        // excluded.
        return await scope.Connection.ExecuteScalarAsync<int>(
            new CommandDefinition(
                "select count(1) from tHdTicket where dHdTicketRemoved is null",
                null,
                scope.Transaction,
                cancellationToken: cancellationToken));
    }

    public async Task<int> GetCountCreatedThroughAsync(ActKind actKindId, CancellationToken cancellationToken)
    {
        Log.Trace("{ActKindId}", actKindId);
        using var scope = dbContext.GetScope();
        // The enum is cast to its int value to match liActKindId. Only tickets created in the last
        // 30 days and not removed are counted.
        return await scope.Connection.ExecuteScalarAsync<int>(
            new CommandDefinition(@"select count(1) cnt 
                    from tHdTicket t
                    join tAct a on a.iActId = t.liHdTicketStartingActId
                    where t.dHdTicketRemoved is null and t.dHdTicket >= DATEADD(DAY, -30, GETUTCDATE())
	                    and a.liActKindId = @actKindId",
                new { actKindId = (int)actKindId },
                scope.Transaction,
                cancellationToken: cancellationToken));
    }

    public async Task<int> GetAverageCountCreatedInMonthAsync(CancellationToken cancellationToken)
    {
        Log.Trace("");
        using var scope = dbContext.GetScope();
        // Averages per-month counts over months that have at least one ticket, so empty months do
        // not lower the average. AVG over int truncates, and removed tickets are included.
        return await scope.Connection.ExecuteScalarAsync<int>(
            new CommandDefinition(@"select avg(Cnt) as Average
                    from (
	                    select count(iHdTicketId) as Cnt, MonthFrom 
	                    from (
		                    select iHdTicketId, CONVERT(datetime, STR(MONTH(dHdTicket)) + '/1/' + STR(YEAR(dHdTicket)), 101) AS MonthFrom
		                    from tHdTicket
	                    ) sub
	                    group by MonthFrom
                    ) sub2",
                null,
                scope.Transaction,
                cancellationToken: cancellationToken));
    }

    public async Task<int> GetCountLinkedToNodeAsync(CancellationToken cancellationToken)
    {
        Log.Trace("");
        using var scope = dbContext.GetScope();
        // Counts each ticket once even when it has several live node links. Removed links and
        // removed tickets are excluded.
        return await scope.Connection.ExecuteScalarAsync<int>(
            new CommandDefinition(@"select count(distinct tn.TicketId) cnt
                    from TicketNode tn
                    join tHdTicket t on tn.TicketId = t.iHdTicketId
                    where t.dHdTicketRemoved is null and tn.Removed is null",
                null,
                scope.Transaction,
                cancellationToken: cancellationToken));
    }

    public async Task<int> GetCountConnectedToExternalApplicationAsync(
        IEnumerable<int> serviceIds,
        CancellationToken cancellationToken)
    {
        Log.Trace("");
        // An empty list returns 0 without opening a scope.
        if (!serviceIds.Any())
        {
            return 0;
        }

        using var scope = dbContext.GetScope();
        // The inner SELECT sits in an exec string, so SQL Server compiles it only when the
        // ExtAppTicketId column is registered. Naming the column directly would fail to compile
        // when it is absent. The service ids are written into the text as integers.
        return await scope.Connection.ExecuteScalarAsync<int>(
            new CommandDefinition(@"if exists (select top 1 1 from tColumn where sTable = 'tHdTicketCust' and sColumn = 'ExtAppTicketId')
	                    exec('select count(1) cnt
                                from tHdTicketCust cust
                                join tHdTicket t on t.iHdTicketId = cust.liHdTicketId
                                where ExtAppTicketId is not null and t.liHdTicketHdSectionId in (" +
                                    string.Join(", ", serviceIds) +
                                    @")')
                    else
	                    select 0 cnt",
                null,
                scope.Transaction,
                cancellationToken: cancellationToken));
    }

    public tHdTicket GetByActId(int actId)
    {
        Log.Trace("{ActId}", actId);
        using var scope = dbContext.GetScope();
        // Returns null when the act does not exist or is not linked to a ticket.
        return scope.Connection.QueryFirstOrDefault<tHdTicket>(@"select t.*
from tAct a
join tHdTicket t on t.iHdTicketId = a.liActHdTicketId
where a.iActId = @actId",
            new { actId },
            scope.Transaction);
    }

    public async Task<IEnumerable<int>> GetIdsByPersonAsync(
        int personId,
        IEnumerable<int> filterTicketIds,
        CancellationToken cancellationToken)
    {
        Log.Trace("{PersonId}", personId);
        var joins = "";
        // With no filter ids, no join is added and all of the person's tickets are returned.
        if (filterTicketIds != null && filterTicketIds.Any())
        {
            // Filter ids are joined into one comma list passed to the function, for example [4, 9]
            // becomes '4,9'. The inner join keeps only those tickets.
            joins =
                $"INNER JOIN dbo.ftCommaListToTableIds('{string.Join(',', filterTicketIds)}') AS ids ON ids.id = t.iHdTicketId";
        }

        // DISTINCT collapses the several rows the read view can give for one ticket and person.
        var sql =
            $@"
SELECT DISTINCT t.iHdTicketId
FROM tHdTicket AS t
{joins}
INNER JOIN vHdTicketPersonRead AS r ON r.liHdTicketId = t.iHdTicketId AND r.liPersonId = @personId
WHERE t.dHdTicketRemoved IS NULL
";

        using var scope = dbContext.GetScope();
        return await scope.Connection.QueryAsync<int>(
            new CommandDefinition(sql,
                new { personId },
                scope.Transaction,
                cancellationToken: cancellationToken));
    }

    public async Task<IEnumerable<int>> GetIdsByRequesterAsync(
        int personId,
        IEnumerable<int> filterTicketIds,
        CancellationToken cancellationToken)
    {
        Log.Trace("{PersonId}", personId);
        var joins = "";
        // Same filter join as GetIdsByPersonAsync. Without filter ids, every ticket the person
        // requested or takes part in is returned.
        if (filterTicketIds != null && filterTicketIds.Any())
        {
            joins =
                $"INNER JOIN dbo.ftCommaListToTableIds('{string.Join(',', filterTicketIds)}') AS ids ON ids.id = t.iHdTicketId";
        }

        // The left join repeats a ticket once per participant, so DISTINCT is needed to return
        // each id once.
        var sql =
            $@"
SELECT DISTINCT t.iHdTicketId
FROM tHdTicket AS t
{joins}
LEFT JOIN TicketRequestParticipant TRP ON TRP.TicketId = t.iHdTicketId
WHERE t.dHdTicketRemoved IS NULL
    AND (t.liHdTicketUserPersonId = @personId OR TRP.PersonId = @personId)
";

        using var scope = dbContext.GetScope();
        return await scope.Connection.QueryAsync<int>(
            new CommandDefinition(sql,
                new { personId },
                scope.Transaction,
                cancellationToken: cancellationToken));
    }

    public async Task<int?> GetRequesterIdAsync(int ticketId, CancellationToken cancellationToken)
    {
        Log.Trace("{TicketId}", ticketId);
        using var scope = dbContext.GetScope();
        // Returns null both for an unknown ticket and for a ticket without a requester, because
        // ExecuteScalar<int?> maps no row and a NULL value alike.
        return await scope.Connection.ExecuteScalarAsync<int?>(
            new CommandDefinition(@"select liHdTicketUserPersonId from tHdTicket where iHdTicketId = @ticketId",
                new { ticketId },
                scope.Transaction,
                cancellationToken: cancellationToken));
    }

    public async Task<IEnumerable<TicketEmbedding>> GetEmbeddingsToReindexAsync(
        int prevModelId,
        int newModelId,
        int top,
        CancellationToken cancellationToken = default)
    {
        Log.Trace("{PrevModelId} {NewModelId} {Top}", prevModelId, newModelId, top);
        // Selects up to top rows, in id order, that have an embedding for the previous model but
        // none yet for the new one, so repeated calls move forward as new rows are written.
        var sql = $@"select top({top}) e1.Id, e1.EmbeddingModelId, e1.PresentFlag
from TicketEmbedding as e1
left join TicketEmbedding as e2 on e1.Id = e2.Id
    and e2.EmbeddingModelId = @newModelId
where e1.EmbeddingModelId = @prevModelId
    and e2.Id is null
order by e1.Id";

        // Dapper buffers the rows by default, so the awaited result stays valid after the scope is
        // disposed.
        using var scope = dbContext.GetScope();

        // top is inserted into the text as an int; zero gives an empty batch.
        return await scope.Connection.QueryAsync<TicketEmbedding>(
            new CommandDefinition(sql,
                new { prevModelId, newModelId },
                scope.Transaction,
                cancellationToken: cancellationToken));
    }

    public tHdTicket GetByFeedbackLinkId(System.Guid feedbackLinkId)
    {
        Log.Trace("{FeedbackLinkId}", feedbackLinkId);
        using var scope = dbContext.GetScope();
        // Compares the GUID parameter with the stored FeedbackLinkId. Null is returned when no
        // ticket carries that link.
        return scope.Connection.QueryFirstOrDefault<tHdTicket>("select * from tHdTicket where FeedbackLinkId = @feedbackLinkId",
            new { feedbackLinkId },
            scope.Transaction);
    }

    public async Task MarkAsReadAsync(int ticketId, int personId, CancellationToken cancellationToken)
    {
        Log.Trace("{TicketId} {PersonId}", ticketId, personId);
        using var scope = dbContext.GetScope();
        // The async form of MarkAsRead, calling the same procedure with the same parameter names.
        await scope.Connection.ExecuteAsync(new CommandDefinition("spSavePersonTicketDisplay",
            new { TicketId = ticketId, PersonId = personId },
            scope.Transaction,
            commandType: CommandType.StoredProcedure,
            cancellationToken: cancellationToken));
    }

    /// <summary>
    /// No record of which ticket another was merged into is kept where this repository can read
    /// it, so no id is resolved: 0 means "not merged".
    /// </summary>
    public Task<int> GetMergedTicketIdAsync(int id, CancellationToken cancellationToken)
    {
        Log.Trace("{Id}", id);
        return Task.FromResult(0);
    }

    public async Task<bool> ExistsAsync(int id, CancellationToken cancellationToken)
    {
        Log.Trace("{Id}", id);
        using var scope = dbContext.GetScope();
        // The CASE always yields one row with 1 or 0, which Dapper converts to true or false.
        return await scope.Connection.ExecuteScalarAsync<bool>(new CommandDefinition(
            "select case when exists(select 1 from tHdTicket where iHdTicketId = @id) then 1 else 0 end",
            new { id },
            scope.Transaction,
            cancellationToken: cancellationToken));
    }

    public async Task<int> GetTeamViewerAttendedConnectionRequestCountAsync(CancellationToken cancellationToken)
    {
        Log.Trace("");
        using var scope = dbContext.GetScope();
        // Counts log rows whose text equals the fixed message exactly. Any change in wording or
        // spacing drops a row from the count.
        return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(
            "select count(1) from tblLog where txtLog = 'TeamViewer Connector: Attended connection requested.'",
            null,
            scope.Transaction,
            cancellationToken: cancellationToken));
    }
}
