/*
 * Reads and updates recurring ticket templates with raw SQL through Dapper, on the connection and
 * transaction of a scope taken from the injected context. PlanNextDateAsync recomputes each
 * template's NextDate from its daily, weekly, monthly or yearly rule, and GetDataAsync returns the
 * templates whose NextDate has passed, with user, section and SLA details. The column, attachment
 * and node queries supply the rest of one template's content by id. SetTemplateDateAsync records a
 * created ticket in LastTicketId, LastTicketCreationDate and TicketCreatedCount, which both the
 * planning and the due-template queries read, so a planned date reflects a new ticket only when
 * planning runs after it. Two checks tell whether a requester may assign a given solver, or solver
 * groups, in a section.
 */
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.SD.Repository
{
    /// <summary>
    /// dbContext and Log are not declared here and come from RepositoryBase; each method takes a
    /// scope from dbContext.GetScope(), passes its Transaction to the command and disposes the
    /// scope on return.
    /// </summary>
    internal class TicketPlanningRepository : RepositoryBase, ITicketPlanningRepository
    {
        /// <summary>
        /// SQL fragment spliced into cmdText: the bank-holiday dates of the region on the opening
        /// hours of the SLA that dbo.DefaultSlaId gives for the template's section and user. It
        /// refers to the alias TT, so it only fits where the template row is in scope as TT, and it
        /// is evaluated per template row.
        /// </summary>
        private const string bankHolidays = @"(select BH.dBankHoliday from tBankHoliday BH WHERE BH.liBankHolidayRegionId = (SELECT TOP 1 OH.BankHolidayRegionId FROM tSla S LEFT JOIN tOpeningHours OH ON OH.iOpeningHoursId = S.liOpeningHoursId WHERE S.iSlaId = dbo.DefaultSlaId(TT.HdSectionId, TT.UserId)))";

        private const string cmdText = @"
                DECLARE @dteFirst int
                SET @dteFirst = (select @@DATEFIRST)
                DECLARE @timeZone nvarchar(max)
                set @timeZone = (select sPropertyValue from tProperty where sProperty='DefaultTimeZone')

                SET DATEFIRST 1

                update TicketTemplate set NextDate = null 
                where Planning = 0 
                        or (EndAfter is not null and EndAfter <= TicketCreatedCount) 
                        or (EndDate is not null and EndDate <= GETUTCDATE()) 

                update sub set sub.NextDate = isnull(dbo.fnUtcTime(cast(floor(cast(NextDateNew as float)) as datetime), @timeZone), StartDate)
                from (
                    select (case when Daily = 1 then (
                                case when DailyEveryXDays is not null then DATEADD(day, DailyEveryXDays, LastTicketCreationDateLocal) 
                                    when DailyEveryWeekday = 1 then (select top 1 dDay from tDay where DATEPART(dw, dDay) in (1,2,3,4,5) 
                                            and dDay not in " + bankHolidays + @" and dDay > isnull(LastTicketCreationDateLocal, DATEADD(day,-1,StartDateLocal)))
                                    else dbo.fnLocalTime((case when HDT.iHdTicketId is null then StartDate else DATEADD(day, DailyAfterClosing, isnull(HDT.dHdTicketResolved, getutcdate())) end), @timeZone) end)
                when Weekly = 1 then (
                                case when WeeklyEveryXDays is not null then (select top 1 dDay from tDay  where (DATEPART(wk, dDay) = DATEPART(wk, isnull(LastTicketCreationDateLocal, StartDateLocal)) 
                                                or DATEPART(wk, dDay) = DATEPART(wk, DATEADD(week, WeeklyEveryXDays, isnull(LastTicketCreationDateLocal, StartDateLocal))))
                                                and DATEPART(dw, dDay) not in ((case when WeeklyMonday = 0 then 1 else 0 end),
                                                    (case when WeeklyTuesday = 0 then 2 else 0 end),
                                                    (case when WeeklyWednesday = 0 then 3 else 0 end),
                                                    (case when WeeklyThursday = 0 then 4 else 0 end),
                                                    (case when WeeklyFriday = 0 then 5 else 0 end),
                                                    (case when WeeklySaturday = 0 then 6 else 0 end),
                                                    (case when WeeklySunday = 0 then 7 else 0 end))
                                                and dDay > isnull(LastTicketCreationDateLocal, DATEADD(day, -1, StartDateLocal)))
                                    else dbo.fnLocalTime((case when HDT.iHdTicketId is null then StartDate else DATEADD(week, WeeklyAfterClosing, isnull(HDT.dHdTicketResolved, getutcdate())) end), @timeZone) end)
                when Monthly = 1 then (
                                case when MonthlyDayInMonth is not null then isnull(DATEADD(month, MonthlyDayInMonthEveryXMonths-1, 
                                                    (select top 1 dDay from tDay where DATEPART(day, dDay) = MonthlyDayInMonth and LastTicketCreationDateLocal is not null and dDay > LastTicketCreationDateLocal)), 
                                                    (select top 1 dDay from tDay where DATEPART(day, dDay) = MonthlyDayInMonth and dDay >= StartDateLocal))
                                    when MonthlyDayInWeek is not null then (select top 1 dDay from tDay D where ((DATEPART(m, D.dDay) = DATEPART(m, StartDateLocal) AND LastTicketCreationDateLocal IS NULL)
                                                    or DATEPART(m, D.dDay) = DATEPART(m, DATEADD(month, MonthlyDayInWeekEveryXMonths, isnull(LastTicketCreationDateLocal, StartDateLocal))))
                                                and (MonthlyDayInWeek = 8 
                                                    or (DATEPART(dw, D.dDay) in (1,2,3,4,5) and D.dDay not in " + bankHolidays + @" and MonthlyDayInWeek = 9)
                                                    or (DATEPART(dw, D.dDay) = MonthlyDayInWeek))
                                                and ((MonthlyEveryXDayInWeek <> 5 and (((((DATEPART(dd, D.dDay) - 1) / 7) + 1) = MonthlyEveryXDayInWeek and MonthlyDayInWeek not in (8,9))
                                                        or (MonthlyDayInWeek = 8 and DATEPART(dd, D.dDay) = MonthlyEveryXDayInWeek)
                                                        or (MonthlyDayInWeek = 9 and MonthlyEveryXDayInWeek = 1 and not exists(select t.dDay from tDay t where DATEPART(yy, t.dDay) = DATEPART(yy, D.dDay) and DATEPART(m, t.dDay) = DATEPART(m, D.dDay) and DATEPART(d, t.dDay) < DATEPART(d, D.dDay) and DATEPART(dw, t.dDay) in (1,2,3,4,5) and t.dDay not in " + bankHolidays + @"))
                                                        or (MonthlyDayInWeek = 9 and MonthlyEveryXDayInWeek = 2 and 1 = (select count(t.dDay) from tDay t where DATEPART(yy, t.dDay) = DATEPART(yy, D.dDay) and DATEPART(m, t.dDay) = DATEPART(m, D.dDay) and DATEPART(d, t.dDay) < DATEPART(d, D.dDay) and DATEPART(dw, t.dDay) in (1,2,3,4,5) and t.dDay not in " + bankHolidays + @"))
                                                        or (MonthlyDayInWeek = 9 and MonthlyEveryXDayInWeek = 3 and 2 = (select count(t.dDay) from tDay t where DATEPART(yy, t.dDay) = DATEPART(yy, D.dDay) and DATEPART(m, t.dDay) = DATEPART(m, D.dDay) and DATEPART(d, t.dDay) < DATEPART(d, D.dDay) and DATEPART(dw, t.dDay) in (1,2,3,4,5) and t.dDay not in " + bankHolidays + @"))
                                                        or (MonthlyDayInWeek = 9 and MonthlyEveryXDayInWeek = 4 and 3 = (select count(t.dDay) from tDay t where DATEPART(yy, t.dDay) = DATEPART(yy, D.dDay) and DATEPART(m, t.dDay) = DATEPART(m, D.dDay) and DATEPART(d, t.dDay) < DATEPART(d, D.dDay) and DATEPART(dw, t.dDay) in (1,2,3,4,5) and t.dDay not in " + bankHolidays + @"))))
                                                    or (MonthlyEveryXDayInWeek = 5 and ((DATEPART(dw, D.dDay) = MonthlyDayInWeek and DATEPART(m, DATEADD(ww, 1, D.dDay)) <> DATEPART(m, D.dDay))
                                                        or (MonthlyDayInWeek = 8 and DATEPART(m, DATEADD(d, 1, D.dDay)) <> DATEPART(m, D.dDay)) 
                                                        or (MonthlyDayInWeek = 9 and DATEPART(dw, D.dDay) in (1,2,3,4,5) 
                                                            and ((DATEPART(dw, D.dDay) <> 5 and DATEPART(m, DATEADD(d, 1, D.dDay)) <> DATEPART(m, D.dDay)) 
                                                                or (DATEPART(dw, D.dDay) = 5 and (DATEPART(m, DATEADD(d, 3, D.dDay)) <> DATEPART(m, D.dDay)) 
                                                                or (DATEPART(dw, D.dDay) = 4 and DATEADD(d, 1, D.dDay) in " + bankHolidays + @" and DATEPART(m, DATEADD(d, 4, D.dDay)) <> DATEPART(m, dDay))))))))
                                                and D.dDay > isnull(LastTicketCreationDateLocal, DATEADD(day, -1, StartDateLocal)))
                                    else dbo.fnLocalTime((case when HDT.iHdTicketId is null then StartDate else DATEADD(month, MonthlyAfterClosing, isnull(HDT.dHdTicketResolved, getutcdate())) end), @timeZone) end)
                when Yearly = 1 then (
                                case when YearlyDayInMonth is not null then (select top 1 dDay from tDay where DATEPART(day, dDay) = YearlyDayInMonth and DATEPART(month, dDay) = YearlyDayInMonthOnMonth 
                                                    and dDay >= isnull(DATEADD(day,1,LastTicketCreationDateLocal), StartDateLocal))
                                when YearlyDayInWeek is not null then (select top 1 dDay from tDay where (((DATEPART(yy, dDay) = DATEPART(yy, StartDateLocal) and LastTicketCreationDateLocal IS NULL)
                                                    or DATEPART(yy, dDay) = DATEPART(yy, DATEADD(year, 1, isnull(LastTicketCreationDateLocal, StartDateLocal))))
                                                and (YearlyDayInWeek = 8 or (DATEPART(dw, dDay) in (1,2,3,4,5) 
                                                    and dDay not in " + bankHolidays + @" and YearlyDayInWeek = 9)
                                                    or (DATEPART(dw, dDay) = YearlyDayInWeek))
                                                and ((YearlyEveryXDayInWeek <> 5 and (((DATEPART(dd, dDay) - 1) / 7) + 1) = YearlyEveryXDayInWeek)
                                                    or (YearlyEveryXDayInWeek = 5 and ((DATEPART(dw, dDay) = YearlyDayInWeek and DATEPART(m, DATEADD(ww, 1, dDay)) <> DATEPART(m,dDay))
                                                        or (YearlyDayInWeek = 8 and DATEPART(m, DATEADD(d, 1, dDay)) <> DATEPART(m, dDay)) 
                                                        or (YearlyDayInWeek = 9 and DATEPART(dw, dDay) in (1,2,3,4,5) 
                                                            and ((DATEPART(dw, dDay) <> 5 and DATEPART(m, DATEADD(d, 1, dDay)) <> DATEPART(m, dDay)) 
                                                                or (DATEPART(dw, dDay) = 5 and (DATEPART(m, DATEADD(d, 3, dDay)) <> DATEPART(m, dDay)) 
                                                                or (DATEPART(dw, dDay) = 4 and DATEADD(d, 1, dDay) in " + bankHolidays + @" and DATEPART(m, DATEADD(d, 4, dDay)) <> DATEPART(m, dDay))))))))
                                                and DATEPART(m, dDay) = YearlyDayInWeekOnMonth 
                                                and dDay > isnull(LastTicketCreationDateLocal, DATEADD(day, -1, StartDateLocal))))
                                else dbo.fnLocalTime((case when HDT.iHdTicketId is null then StartDate else DATEADD(year, YearlyAfterClosing, isnull(HDT.dHdTicketResolved, getutcdate())) end), @timeZone) end)
                            end) as NextDateNew
                            , TT.id
                            , TT.NextDate
                            , TT.StartDate
                    from (select TicketTemplate.*, dbo.fnLocalTime(LastTicketCreationDate, @timeZone) LastTicketCreationDateLocal, dbo.fnLocalTime(StartDate, @timeZone) StartDateLocal from TicketTemplate) TT 
                    left join tHdTicket HDT on LastTicketId = iHdTicketId
                    where Planning = 1 
                        and (EndAfter > TicketCreatedCount or EndAfter is null) 
                        and (EndDate > GETUTCDATE() or EndDate is null) 
                ) sub
                where sub.id = @templateId or @templateId = 0

                SET DATEFIRST @dteFirst";

        private const string cmdTextGetData = @"
                select aux.*
                , sla.liSlaAccessSlaId
                ,(SELECT TOP 1 iSlaId FROM
                    (
                    SELECT
                        iSlaId,
                        sSla,
                        nSlaQuality,
                        CASE WHEN (dbo.DefaultSlaId(SA.liSlaAccessHdSectionId, SA.liSlaAccessPersonId))=iSlaId THEN 1 ELSE 0 END AS bDefaultSla
                    FROM tSla
                    LEFT JOIN vSlaAccess SA ON SA.liSlaAccessSlaId=tSla.iSlaId
                    WHERE
                        SA.liSlaAccessHdSectionId=aux.HdSectionId
                        AND SA.liSlaAccessPersonId=aux.UserId
                        AND tSla.dSlaRemoved IS NULL
                    ) sub
                    ORDER BY bDefaultSla DESC, nSlaQuality DESC
                ) as defaultSlaId
                from
                    (select tt.*
                        , P.sPerson
                        , P.sPersonEmail
                        , P.dPersonRemoved
                        , P.bHidden
                        , P.bPersonAccountDisabled
                        , thds.sHdSection
                        , (
                            select case when ISNUMERIC(DefaultValue) = 1 THEN isnull(cast(DefaultValue as int), 0) else 0 end
                            from TicketTemplateColumnValue
                            where TicketTemplateId = tt.id and ColumnId = (select iColumnId from tColumn where sColumn = 'liHdTicketSlaId')
                        ) liHdTicketSlaId
                        , (select DefaultValue from TicketTemplateColumnValue where TicketTemplateId = tt.id and ColumnId = (select iColumnId from tColumn where sColumn = 'sHdTicket')) sHdTicket
                        , (select DefaultValue from TicketTemplateColumnValue where TicketTemplateId = tt.id and ColumnId = (select iColumnId from tColumn where sColumn = 'mHdTicketNotice')) mHdTicketNotice
                        , (select DefaultValueHtml from TicketTemplateColumnValue where TicketTemplateId = tt.id and ColumnId = (select iColumnId from tColumn where sColumn = 'mHdTicketNotice')) mHdTicketNoticeHtml
                    from TicketTemplate tt  
                    LEFT JOIN tHdSection thds ON tt.HdSectionId = thds.iHdSectionId
                    left join tPerson P on iPersonId = UserId
                    where tt.RemovedDate is null and UserId is not null
                        and thds.dHdSectionRemoved is null 
                        and Planning = 1 
                        and NextDate <= GETUTCDATE()
                        and (EndAfter > TicketCreatedCount or EndAfter is null) 
                        and (EndDate > GETUTCDATE() or EndDate is null)
                        and (tt.id = @templateId or @templateId = 0)
                ) aux
                left join vSlaAccess sla on sla.liSlaAccessPersonId = aux.UserId and sla.liSlaAccessHdSectionId = aux.HdSectionId and aux.liHdTicketSlaId = sla.liSlaAccessSlaId
                ";

        /// <summary>
        /// Remaining column defaults of one template with their tColumn definition, whose Type
        /// returns as colType; mHdTicketNotice and liHdTicketSlaId are left out, as cmdTextGetData
        /// returns them as separate fields, and only rows with Removed null are kept.
        /// </summary>
        private const string cmdTextGetColumnsData = @"
                select *, tColumn.[Type] as colType
                from TicketTemplateColumnValue ttcv
                left join tColumn on iColumnId = ttcv.ColumnId
                where ttcv.TicketTemplateId = @templateId and Removed is null and sColumn <> 'mHdTicketNotice' and sColumn <> 'liHdTicketSlaId'
                ";

        private const string cmdTextCanAssignSolver = @"
                select case when count(*) >= 1 then 1 else 0 end
                from tPerson
                where bHidden <> 1 
                and bPersonAccountDisabled <> 1 
                and dPersonRemoved is null
                and (
                    EXISTS (SELECT 1 FROM HdSectionSolver WHERE PersonId = iPersonId AND HdSectionId = @sectionId AND RequesterRoleId IN (select liRolePersonRoleId from tRolePerson where liRolePersonPersonId = @requesterId))
                    or EXISTS (SELECT 1 FROM HdSectionOperator WHERE PersonId = iPersonId AND HdSectionId = @sectionId AND RequesterRoleId IN (select liRolePersonRoleId from tRolePerson where liRolePersonPersonId = @requesterId))
                    or EXISTS (SELECT 1 FROM vHdSectionExceptionalSolver WHERE PersonId = iPersonId AND SectionId = @sectionId AND RequesterRoleId IN (select liRolePersonRoleId from tRolePerson where liRolePersonPersonId = @requesterId))
                )
                and iPersonId = @solverId
                ";

        private const string cmdTextCanAssignSolverGroup = @"
                select case when count(*) >= 1 then 1 else 0 end
                from tRole r
                join tHdSectionRights hsr on hsr.liHdSectionRightsRoleId = r.iRoleId
                where hsr.liHdSectionRightsHdSectionId = @sectionId and hsr.SolverGroup = 1
                and hsr.RequesterRoleId in (select distinct liRolePersonRoleId from tRolePerson where liRolePersonPersonId = @requesterId)
                ";

        /// <summary>
        /// Gathers the template's document ids into #tpatta, then returns those documents' name,
        /// content type, content, Url and EmbededImage. The temp table is dropped first if present,
        /// so a session that still holds it does not fail on CREATE TABLE.
        /// </summary>
        private const string cmdTextGetAttachmentsData = @"
                if object_id('tempdb..#tpatta') is not null
                    drop table #tpatta

                create table #tpatta (iDocumentId int primary key)
                insert #tpatta (iDocumentId)
                SELECT iDocumentId
                FROM tDocument
                WHERE TicketTemplateId = @templateId

                SELECT T.iDocumentId, T.sDocument, T.sDocumentContentType, T.oDocument, T.Url, T.EmbededImage
                FROM tDocument T
                JOIN #tpatta ON #tpatta.iDocumentId = T.iDocumentId";

        /// <summary>
        /// Copies each node of the template onto the ticket with the current UTC time, credited to
        /// the person flagged bPersonSystem. The join gives one row per node per system person:
        /// with none nothing is inserted, with two each node is linked twice.
        /// </summary>
        private const string cmdTextLinkTicketNodes = @"
                insert into TicketNode (TicketId, NodeId, Created, CreatedByPersonId)
                select @ticketId, NodeId, GETUTCDATE(), iPersonId 
                from TicketTemplateNode
                join tPerson on bPersonSystem = 1
                where TicketTemplateId = @templateId";

        /// <summary>
        /// LastTicketCreationDate keeps NextDate when it lies before the server's date at midnight
        /// shifted by the whole-hour gap between GETDATE() and GETUTCDATE(), otherwise it takes the
        /// current UTC time. With GETDATE() two hours ahead of UTC that bound is 02:00 of the
        /// server's date. The count raised here is what the EndAfter filters compare.
        /// </summary>
        private const string cmdTextSetTemplateDate = @"
                update TicketTemplate set LastTicketId = @ticketId, 
                LastTicketCreationDate = (case when NextDate < DATEADD(hour, DATEDIFF(hour, GETUTCDATE(), GETDATE()), CONVERT(datetime, CONVERT(date, getdate()))) then NextDate else getutcdate() end), 
                TicketCreatedCount = TicketCreatedCount + 1 where id = @templateId";

        public TicketPlanningRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Candidate days come from tDay and must lie after the local LastTicketCreationDate, or on
        /// or after the local StartDate before any ticket exists. Daily every X days adds X days to
        /// the last creation; weekday mode wants Monday to Friday outside the bank holidays. Weekly
        /// looks in the week of the last creation or the week WeeklyEveryXDays later and keeps
        /// ticked weekdays: with only WeeklyMonday set the excluded list is 0,2,3,4,5,6,7, so only
        /// dw 1 passes. Each *AfterClosing mode adds its interval to the last ticket's resolve
        /// time, or now if unresolved, or takes StartDate without a last ticket.
        /// </summary>
        public async Task PlanNextDateAsync(int templateId = 0, CancellationToken cancellationToken = default)
        {
            // Monthly by day of month takes the next tDay with that day number after the last
            // creation and adds EveryXMonths - 1 months: last ticket on day 15, every 2 months,
            // gives the next day 15 plus one month. Before any ticket it is the first such day on
            // or after the start. Monthly by weekday looks in the start month, or the month X
            // months after the last creation. Yearly by day of month needs day and month to match
            // from the day after the last creation; yearly by weekday looks in
            // YearlyDayInWeekOnMonth of the start year, or the year after the last creation.
            Log.Trace("{TemplateId}", templateId);

            using var scope = dbContext.GetScope();
            // In the DayInWeek rules 1 to 7 is a weekday, 8 any day and 9 a working day;
            // EveryXDayInWeek 1 to 4 is an ordinal and 5 means last. The weekday ordinal is ((day
            // - 1) / 7) + 1, so day 15 gives 3, the third such weekday; for 8 the day number is
            // the ordinal, and for monthly 9 the count of earlier working days in the month must
            // be ordinal - 1. Last means a week later (weekday), a day later (8) or the next
            // working day lies in another month. The 300-second timeout applies to this command
            // only.
            await scope.Connection.ExecuteAsync(new CommandDefinition(cmdText, new
            {
                TemplateId = templateId
            }, scope.Transaction, commandTimeout: 300, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Returns the due templates of cmdTextGetData as a DataTable, all of them for templateId
        /// 0, and an empty table when none are due.
        /// </summary>
        public async Task<DataTable> GetDataAsync(int templateId = 0, CancellationToken cancellationToken = default)
        {
            Log.Trace("{TemplateId}", templateId);

            using var scope = dbContext.GetScope();

            var dt = new DataTable();
            var reader = await scope.Connection.ExecuteReaderAsync(new CommandDefinition(cmdTextGetData, new
            {
                TemplateId = templateId
            }, scope.Transaction, cancellationToken: cancellationToken));
            // DataTable.Load reads every row and builds the columns from the reader's schema; the
            // reader is closed right after, before the scope is disposed on return.
            dt.Load(reader);
            reader.Close();

            return dt;
        }

        /// <summary>
        /// Unlike GetDataAsync there is no default id: the query matches on equality, so 0 selects
        /// only a template whose id is 0.
        /// </summary>
        public async Task<DataTable> GetColumnsDataAsync(int templateId, CancellationToken cancellationToken)
        {
            Log.Trace("{TemplateId}", templateId);

            using var scope = dbContext.GetScope();

            var dt = new DataTable();
            var reader = await scope.Connection.ExecuteReaderAsync(new CommandDefinition(cmdTextGetColumnsData, new
            {
                TemplateId = templateId
            }, scope.Transaction, cancellationToken: cancellationToken));
            dt.Load(reader);
            reader.Close();

            return dt;
        }

        /// <summary>
        /// The 1 or 0 selected by cmdTextCanAssignSolver is converted to bool by
        /// ExecuteScalarAsync&lt;bool&gt;.
        /// </summary>
        public async Task<bool> CanAssignSolverAsync(int sectionId, int solverId, int requesterId, CancellationToken cancellationToken)
        {
            Log.Trace("{SectionId} {SolverId} {RequesterId}", sectionId, solverId, requesterId);

            using var scope = dbContext.GetScope();

            var result = await scope.Connection.ExecuteScalarAsync<bool>(new CommandDefinition(cmdTextCanAssignSolver, new
            {
                SectionId = sectionId,
                SolverId = solverId,
                RequesterId = requesterId,
            }, scope.Transaction, cancellationToken: cancellationToken));

            return result;
        }

        /// <summary>
        /// No group id is passed; the answer depends only on the section and the requester's roles.
        /// </summary>
        public async Task<bool> CanAssignSolverGroupAsync(int sectionId, int requesterId, CancellationToken cancellationToken)
        {
            Log.Trace("{SectionId} {RequesterId}", sectionId, requesterId);

            using var scope = dbContext.GetScope();

            var result = await scope.Connection.ExecuteScalarAsync<bool>(new CommandDefinition(cmdTextCanAssignSolverGroup, new
            {
                SectionId = sectionId,
                RequesterId = requesterId,
            }, scope.Transaction, cancellationToken: cancellationToken));

            return result;
        }

        /// <summary>
        /// Returns one row per document attached to the template, content included, or an empty
        /// table when it has none.
        /// </summary>
        public async Task<DataTable> GetAttachmentsDataAsync(int templateId, CancellationToken cancellationToken)
        {
            Log.Trace("{TemplateId}", templateId);

            using var scope = dbContext.GetScope();

            var dt = new DataTable();
            var reader = await scope.Connection.ExecuteReaderAsync(new CommandDefinition(cmdTextGetAttachmentsData, new
            {
                TemplateId = templateId
            }, scope.Transaction,  cancellationToken: cancellationToken));
            dt.Load(reader);
            reader.Close();

            return dt;
        }

        /// <summary>
        /// The insert does not check for existing rows, so calling it twice for the same template
        /// and ticket links the nodes again.
        /// </summary>
        public async Task LinkTicketNodesAsync(int templateId, int ticketId, CancellationToken cancellationToken)
        {
            Log.Trace("{TemplateId} {TicketId}", templateId, ticketId);

            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(new CommandDefinition(cmdTextLinkTicketNodes, new
            {
                TemplateId = templateId,
                TicketId = ticketId,
            }, scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Stores ticketId as the template's last ticket, raises its created count and sets its
        /// last creation date as cmdTextSetTemplateDate decides.
        /// </summary>
        public async Task SetTemplateDateAsync(int templateId, int ticketId, CancellationToken cancellationToken)
        {
            Log.Trace("{TemplateId} {TicketId}", templateId, ticketId);

            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(new CommandDefinition(cmdTextSetTemplateDate, new
            {
                TemplateId = templateId,
                TicketId = ticketId,
            }, scope.Transaction, cancellationToken: cancellationToken));
        }
    }
}
