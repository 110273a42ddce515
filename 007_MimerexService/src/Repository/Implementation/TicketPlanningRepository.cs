/*
 * Reads and updates the scheduling state of recurring ticket templates through Dapper, using the
 * connection and transaction that MimerexContext.GetConnectionScope supplies. GetDataAsync lists
 * templates whose NextDate has arrived, enriched with person, section, default column values and
 * SLA choices. GetColumnsDataAsync and GetAttachmentsDataAsync return the remaining column values
 * and the documents of one template, and the two CanAssign methods answer yes/no permission
 * questions for a section and requester. LinkTicketNodesAsync and SetTemplateDateAsync write back
 * to a created ticket and to its template, and PlanNextDateAsync recomputes NextDate from the
 * fields SetTemplateDateAsync writes, so a template stays in GetDataAsync's result until its
 * NextDate moves past the current UTC time. The methods share no in-memory state, and each opens
 * and disposes its own connection scope.
 */
using System;
using Microsoft.Extensions.Logging;

using System.Data;
using Dapper;
using System.Linq;
using Mimerex.Context;
using Mimerex.Context.DB;
using static Mimerex.Context.DB.Statement;
using Microsoft.Extensions.Primitives;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Implementation
{
    /// <summary>
    /// Every method logs its arguments at trace level and opens a scope with a using declaration,
    /// so the scope is disposed when the method returns. Each command is enlisted in the scope's
    /// Transaction, so the calls join whatever transaction that scope carries, and cancellation
    /// reaches Dapper through CommandDefinition.
    /// </summary>
    public class TicketPlanningRepository : RepositoryBase, ITicketPlanningRepository
    {
        /// <summary>
        /// Only forwards the typed logger to RepositoryBase; the class declares no fields of its
        /// own.
        /// </summary>
        public TicketPlanningRepository(ILogger<TicketPlanningRepository> logger) 
            : base(logger)
        {
        }

        /// <summary>
        /// Nastavenie nového dátumu pre spúšťanie
        /// </summary>
        public async Task PlanNextDateAsync(int templateId = 0, CancellationToken cancellationToken = default)
        {
            // With the default templateId of 0 the second update recalculates every planned
            // template, otherwise only the one with that id. The first update ignores templateId
            // and clears NextDate on all templates with Planning = 0, EndAfter reached or EndDate
            // passed, which keeps them out of GetDataAsync. Each recurrence kind ends in an
            // after-closing branch that adds N days, weeks, months or years to the last ticket's
            // resolve time, to now while that ticket is unresolved, or to StartDate when there is
            // no last ticket. MonthlyDayInMonth 15 every 3 months finds the next 15th after the
            // last creation and adds 2 months.
            logger.LogTrace("{templateId}", templateId);
            using IConnectionScope connectionScope = MimerexContext.GetConnectionScope(); 
            // The batch stores the session's DATEFIRST and sets it to 1, so DATEPART(dw) gives
            // Monday 1 through Sunday 7 as every weekday list below assumes; it restores the
            // stored value at the end. Dates are found as local days in the DefaultTimeZone read
            // from tProperty, floored to midnight (a local 14:30 becomes 00:00) and converted back
            // by fnUtcTime; if no date is found, NextDate falls back to StartDate. Weekly maps
            // each unticked weekday to its number and each ticked one to 0, which matches no
            // weekday, so ticking only Monday and Thursday excludes 2, 3, 5, 6 and 7.
            var sql = @"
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
																				                    and dDay not in (select BH.dBankHoliday from tBankHoliday BH WHERE BH.liBankHolidayRegionId = (SELECT TOP 1 OH.BankHolidayRegionId FROM tSla S LEFT JOIN tOpeningHours OH ON OH.iOpeningHoursId = S.liOpeningHoursId WHERE S.iSlaId = dbo.DefaultSlaId(TT.HdSectionId, TT.UserId))) and dDay > isnull(LastTicketCreationDateLocal, DATEADD(day,-1,StartDateLocal)))
						                    else dbo.fnLocalTime(DATEADD(day, DailyAfterClosing, case when HDT.iHdTicketId is null then StartDate else isnull(HDT.dHdTicketResolved, getutcdate()) end), @timeZone) end)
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
						                    else dbo.fnLocalTime(DATEADD(week, WeeklyAfterClosing, case when HDT.iHdTicketId is null then StartDate else isnull(HDT.dHdTicketResolved, getutcdate()) end), @timeZone) end)
                when Monthly = 1 then (
						                    case when MonthlyDayInMonth is not null then isnull(DATEADD(month, MonthlyDayInMonthEveryXMonths-1, 
                                                                                    (select top 1 dDay from tDay where DATEPART(day, dDay) = MonthlyDayInMonth and LastTicketCreationDateLocal is not null and dDay > LastTicketCreationDateLocal)), 
								                                                    (select top 1 dDay from tDay where DATEPART(day, dDay) = MonthlyDayInMonth and dDay >= StartDateLocal))
								                    when MonthlyDayInWeek is not null then (select top 1 dDay from tDay D where ((DATEPART(m, D.dDay) = DATEPART(m, StartDateLocal) AND LastTicketCreationDateLocal IS NULL)
                                                                                    or DATEPART(m, D.dDay) = DATEPART(m, DATEADD(month, MonthlyDayInWeekEveryXMonths, isnull(LastTicketCreationDateLocal, StartDateLocal))))
                                                                                and (MonthlyDayInWeek = 8 
                                                                                    or (DATEPART(dw, D.dDay) in (1,2,3,4,5) and D.dDay not in (select BH.dBankHoliday from tBankHoliday BH WHERE BH.liBankHolidayRegionId = (SELECT TOP 1 OH.BankHolidayRegionId FROM tSla S LEFT JOIN tOpeningHours OH ON OH.iOpeningHoursId = S.liOpeningHoursId WHERE S.iSlaId = dbo.DefaultSlaId(TT.HdSectionId, TT.UserId))) and MonthlyDayInWeek = 9)
                                                                                    or (DATEPART(dw, D.dDay) = MonthlyDayInWeek))
                                                                                and ((MonthlyEveryXDayInWeek <> 5 and (((((DATEPART(dd, D.dDay) - 1) / 7) + 1) = MonthlyEveryXDayInWeek and MonthlyDayInWeek not in (8,9))
                                                                                        or (MonthlyDayInWeek = 8 and DATEPART(dd, D.dDay) = MonthlyEveryXDayInWeek)
                                                                                        or (MonthlyDayInWeek = 9 and MonthlyEveryXDayInWeek = 1 and not exists(select t.dDay from tDay t where DATEPART(yy, t.dDay) = DATEPART(yy, D.dDay) and DATEPART(m, t.dDay) = DATEPART(m, D.dDay) and DATEPART(d, t.dDay) < DATEPART(d, D.dDay) and DATEPART(dw, t.dDay) in (1,2,3,4,5) and t.dDay not in (select BH.dBankHoliday from tBankHoliday BH WHERE BH.liBankHolidayRegionId = (SELECT TOP 1 OH.BankHolidayRegionId FROM tSla S LEFT JOIN tOpeningHours OH ON OH.iOpeningHoursId = S.liOpeningHoursId WHERE S.iSlaId = dbo.DefaultSlaId(TT.HdSectionId, TT.UserId)))))
                                                                                        or (MonthlyDayInWeek = 9 and MonthlyEveryXDayInWeek = 2 and 1 = (select count(t.dDay) from tDay t where DATEPART(yy, t.dDay) = DATEPART(yy, D.dDay) and DATEPART(m, t.dDay) = DATEPART(m, D.dDay) and DATEPART(d, t.dDay) < DATEPART(d, D.dDay) and DATEPART(dw, t.dDay) in (1,2,3,4,5) and t.dDay not in (select BH.dBankHoliday from tBankHoliday BH WHERE BH.liBankHolidayRegionId = (SELECT TOP 1 OH.BankHolidayRegionId FROM tSla S LEFT JOIN tOpeningHours OH ON OH.iOpeningHoursId = S.liOpeningHoursId WHERE S.iSlaId = dbo.DefaultSlaId(TT.HdSectionId, TT.UserId)))))
                                                                                        or (MonthlyDayInWeek = 9 and MonthlyEveryXDayInWeek = 3 and 2 = (select count(t.dDay) from tDay t where DATEPART(yy, t.dDay) = DATEPART(yy, D.dDay) and DATEPART(m, t.dDay) = DATEPART(m, D.dDay) and DATEPART(d, t.dDay) < DATEPART(d, D.dDay) and DATEPART(dw, t.dDay) in (1,2,3,4,5) and t.dDay not in (select BH.dBankHoliday from tBankHoliday BH WHERE BH.liBankHolidayRegionId = (SELECT TOP 1 OH.BankHolidayRegionId FROM tSla S LEFT JOIN tOpeningHours OH ON OH.iOpeningHoursId = S.liOpeningHoursId WHERE S.iSlaId = dbo.DefaultSlaId(TT.HdSectionId, TT.UserId)))))
                                                                                        or (MonthlyDayInWeek = 9 and MonthlyEveryXDayInWeek = 4 and 3 = (select count(t.dDay) from tDay t where DATEPART(yy, t.dDay) = DATEPART(yy, D.dDay) and DATEPART(m, t.dDay) = DATEPART(m, D.dDay) and DATEPART(d, t.dDay) < DATEPART(d, D.dDay) and DATEPART(dw, t.dDay) in (1,2,3,4,5) and t.dDay not in (select BH.dBankHoliday from tBankHoliday BH WHERE BH.liBankHolidayRegionId = (SELECT TOP 1 OH.BankHolidayRegionId FROM tSla S LEFT JOIN tOpeningHours OH ON OH.iOpeningHoursId = S.liOpeningHoursId WHERE S.iSlaId = dbo.DefaultSlaId(TT.HdSectionId, TT.UserId)))))))
                                                                                    or (MonthlyEveryXDayInWeek = 5 and ((DATEPART(dw, D.dDay) = MonthlyDayInWeek and DATEPART(m, DATEADD(ww, 1, D.dDay)) <> DATEPART(m, D.dDay))
                                                                                        or (MonthlyDayInWeek = 8 and DATEPART(m, DATEADD(d, 1, D.dDay)) <> DATEPART(m, D.dDay)) 
                                                                                        or (MonthlyDayInWeek = 9 and DATEPART(dw, D.dDay) in (1,2,3,4,5) 
			                                                                                        and ((DATEPART(dw, D.dDay) <> 5 and DATEPART(m, DATEADD(d, 1, D.dDay)) <> DATEPART(m, D.dDay)) 
				                                                                                        or (DATEPART(dw, D.dDay) = 5 and (DATEPART(m, DATEADD(d, 3, D.dDay)) <> DATEPART(m, D.dDay)) 
				                                                                                        or (DATEPART(dw, D.dDay) = 4 and DATEADD(d, 1, D.dDay) in (select BH.dBankHoliday from tBankHoliday BH WHERE BH.liBankHolidayRegionId = (SELECT TOP 1 OH.BankHolidayRegionId FROM tSla S LEFT JOIN tOpeningHours OH ON OH.iOpeningHoursId = S.liOpeningHoursId WHERE S.iSlaId = dbo.DefaultSlaId(TT.HdSectionId, TT.UserId))) and DATEPART(m, DATEADD(d, 4, D.dDay)) <> DATEPART(m, dDay))))))))
                                                                                and D.dDay > isnull(LastTicketCreationDateLocal, DATEADD(day, -1, StartDateLocal)))
						                    else dbo.fnLocalTime(DATEADD(month, MonthlyAfterClosing, case when HDT.iHdTicketId is null then StartDate else isnull(HDT.dHdTicketResolved, getutcdate()) end), @timeZone) end)
                when Yearly = 1 then (
						                    case when YearlyDayInMonth is not null then (select top 1 dDay from tDay where DATEPART(day, dDay) = YearlyDayInMonth and DATEPART(month, dDay) = YearlyDayInMonthOnMonth 
								                                                    and dDay >= isnull(DATEADD(day,1,LastTicketCreationDateLocal), StartDateLocal))
						                    when YearlyDayInWeek is not null then (select top 1 dDay from tDay where (((DATEPART(yy, dDay) = DATEPART(yy, StartDateLocal) and LastTicketCreationDateLocal IS NULL)
								                                                    or DATEPART(yy, dDay) = DATEPART(yy, DATEADD(year, 1, isnull(LastTicketCreationDateLocal, StartDateLocal))))
								                                                    and (YearlyDayInWeek = 8 or (DATEPART(dw, dDay) in (1,2,3,4,5) 
								                                                    and dDay not in (select BH.dBankHoliday from tBankHoliday BH WHERE BH.liBankHolidayRegionId = (SELECT TOP 1 OH.BankHolidayRegionId FROM tSla S LEFT JOIN tOpeningHours OH ON OH.iOpeningHoursId = S.liOpeningHoursId WHERE S.iSlaId = dbo.DefaultSlaId(TT.HdSectionId, TT.UserId))) and YearlyDayInWeek = 9)
								                                                    or (DATEPART(dw, dDay) = YearlyDayInWeek))
								                                                    and ((YearlyEveryXDayInWeek <> 5 and (((DATEPART(dd, dDay) - 1) / 7) + 1) = YearlyEveryXDayInWeek)
								                                                    or (YearlyEveryXDayInWeek = 5 and ((DATEPART(dw, dDay) = YearlyDayInWeek and DATEPART(m, DATEADD(ww, 1, dDay)) <> DATEPART(m,dDay))
								                                                    or (YearlyDayInWeek = 8 and DATEPART(m, DATEADD(d, 1, dDay)) <> DATEPART(m, dDay)) 
								                                                    or (YearlyDayInWeek = 9 and DATEPART(dw, dDay) in (1,2,3,4,5) 
								                                                    and ((DATEPART(dw, dDay) <> 5 and DATEPART(m, DATEADD(d, 1, dDay)) <> DATEPART(m, dDay)) 
								                                                    or (DATEPART(dw, dDay) = 5 and (DATEPART(m, DATEADD(d, 3, dDay)) <> DATEPART(m, dDay)) 
								                                                    or (DATEPART(dw, dDay) = 4 and DATEADD(d, 1, dDay) in (select BH.dBankHoliday from tBankHoliday BH WHERE BH.liBankHolidayRegionId = (SELECT TOP 1 OH.BankHolidayRegionId FROM tSla S LEFT JOIN tOpeningHours OH ON OH.iOpeningHoursId = S.liOpeningHoursId WHERE S.iSlaId = dbo.DefaultSlaId(TT.HdSectionId, TT.UserId))) and DATEPART(m, DATEADD(d, 4, dDay)) <> DATEPART(m, dDay))))))))
								                                                    and DATEPART(m, dDay) = YearlyDayInWeekOnMonth 
								                                                    and dDay > isnull(LastTicketCreationDateLocal, DATEADD(day, -1, StartDateLocal))))
						                    else dbo.fnLocalTime(DATEADD(year, YearlyAfterClosing, case when HDT.iHdTicketId is null then StartDate else isnull(HDT.dHdTicketResolved, getutcdate()) end), @timeZone) end)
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
            // In monthly and yearly day-in-week rules, kind 8 means any day and 1–7 means that
            // weekday. Kind 9 means a Monday–Friday day that is not a bank holiday of the region
            // reached through the default SLA's opening hours, the same test DailyEveryWeekday
            // uses. Positions 1–4 are counted as ((day - 1) / 7) + 1, so day 15 is the third;
            // monthly kind 8 uses the day number itself, and monthly kind 9 counts earlier working
            // days. Position 5 means last: the same weekday one week later falls in another month,
            // the month's last day, or the last working day.
            await connectionScope.Connection.ExecuteAsync(
                new CommandDefinition(
                    sql,
                    new 
                    { 
                        templateId 
                    },
                    transaction: connectionScope.Transaction,
                    commandTimeout: 300,
                    flags: CommandFlags.Buffered,
                    cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Vyhľadá všetky šablony, ktoré spĺňajú kritéria a sú pripravené na spustenie
        /// </summary>
        public async Task<DataTable> GetDataAsync(CancellationToken cancellationToken)
        {
            // Takes no filter parameters; whether a template is due depends on the database's
            // current UTC time, so a later call can return more rows.
            logger.LogTrace("");
            using IConnectionScope connectionScope = MimerexContext.GetConnectionScope();
            // Load creates the columns from the reader's schema; when no template is due, the
            // table has columns but no rows.
            DataTable dt = new DataTable();
            // The inner query aux keeps templates that are not removed and have a UserId, Planning
            // = 1, NextDate at or before UTC now, and neither EndAfter nor EndDate reached. It
            // adds the person's and section's fields plus the template's default liHdTicketSlaId
            // (0 when not numeric), sHdTicket, and notice text and HTML, each looked up by column
            // name. The outer left join leaves liSlaAccessSlaId NULL when that SLA is not granted
            // to the user in the section. defaultSlaId prefers the SLA that DefaultSlaId returns,
            // then the one with the highest nSlaQuality, among non-removed accessible SLAs.
            var sql = @"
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
                ) aux
                left join vSlaAccess sla on sla.liSlaAccessPersonId = aux.UserId and sla.liSlaAccessHdSectionId = aux.HdSectionId and aux.liHdTicketSlaId = sla.liSlaAccessSlaId
                ";
            // Loading has to finish inside this method, because the using declaration disposes the
            // connection scope on return; the DataTable is what outlives it.
            IDataReader rd = await connectionScope.Connection.ExecuteReaderAsync(
                new CommandDefinition(
                    sql,
                    transaction: connectionScope.Transaction,
                    flags: CommandFlags.Buffered,
                    cancellationToken: cancellationToken));
            dt.Load(rd);
            // The reader is not wrapped in a using block, so it is closed here explicitly once
            // Load has consumed it.
            rd.Close();
            return dt;
        }

        /// <summary>
        /// Zistí všetky stĺpce, ktoré sa nakopírujú do newHD
        /// </summary>
        public async Task<DataTable> GetColumnsDataAsync(int templateId, CancellationToken cancellationToken)
        {
            logger.LogTrace("{templateId}", templateId);
            using IConnectionScope connectionScope = MimerexContext.GetConnectionScope(); 
            DataTable dt = new DataTable();
            // Returns every value row of the template with tColumn's fields, plus Type aliased as
            // colType. Notice and SLA, which GetDataAsync already returns as separate columns, are
            // left out. Rows whose ColumnId has no tColumn match are dropped too, because
            // comparing a NULL sColumn with <> is never true.
            var sql = @"
                select *, tColumn.[Type] as colType
                from TicketTemplateColumnValue ttcv
                left join tColumn on iColumnId = ttcv.ColumnId
                where ttcv.TicketTemplateId = @templateId and Removed is null and sColumn <> 'mHdTicketNotice' and sColumn <> 'liHdTicketSlaId'
                ";
            // templateId is bound as a parameter; an id with no value rows yields an empty table.
            IDataReader rd = await connectionScope.Connection.ExecuteReaderAsync(
                new CommandDefinition(
                    sql,
                    new
                    {
                        templateId
                    },
                    transaction: connectionScope.Transaction,
                    flags: CommandFlags.Buffered,
                    cancellationToken: cancellationToken));
            dt.Load(rd);
            rd.Close();
            return dt;
        }

        /// <summary>
        /// Overí či riešiteľ je v skupine active directory
        /// </summary>
        public async Task<bool> CanAssignSolverAsync(int sectionId, int solverId, int requesterId, CancellationToken cancellationToken)
        {
            logger.LogTrace("{sectionId}, {solverId}, {requesterId}", sectionId, solverId, requesterId);
            using IConnectionScope connectionScope = MimerexContext.GetConnectionScope(); 
            // True only when solverId is a person with bHidden and bPersonAccountDisabled not
            // equal to 1 and no removal date. That person must also be listed as solver, operator
            // or exceptional solver of the section for a RequesterRoleId that requesterId holds in
            // tRolePerson. A NULL bHidden or bPersonAccountDisabled also fails, since NULL <> 1 is
            // not true.
            var sql = @"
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
            // The query returns 1 or 0, which ExecuteScalarAsync<bool> converts to true or false.
            bool exists = await connectionScope.Connection.ExecuteScalarAsync<bool>(
                new CommandDefinition(
                    sql,
                    new
                    {
                        sectionId,
                        solverId,
                        requesterId
                    },
                    transaction: connectionScope.Transaction,
                    flags: CommandFlags.Buffered,
                    cancellationToken: cancellationToken));
            return exists;
        }

        /// <summary>
        /// Overí či riešiteľská skupina je v skupine active directory
        /// </summary>
        public async Task<bool> CanAssignSolverGroupAsync(int sectionId, int requesterId, CancellationToken cancellationToken)
        {
            logger.LogTrace("{sectionId}, {requesterId}", sectionId, requesterId);
            using IConnectionScope connectionScope = MimerexContext.GetConnectionScope(); 
            // Counts section rights rows flagged SolverGroup = 1 whose RequesterRoleId is one of
            // requesterId's roles and whose role exists in tRole. No group id is passed, so any
            // such group in the section makes the result true.
            var sql = @"
                select case when count(*) >= 1 then 1 else 0 end
                from tRole r
                join tHdSectionRights hsr on hsr.liHdSectionRightsRoleId = r.iRoleId
                where hsr.liHdSectionRightsHdSectionId = @sectionId and hsr.SolverGroup = 1
                and hsr.RequesterRoleId in (select distinct liRolePersonRoleId from tRolePerson where liRolePersonPersonId = @requesterId)
                ";
            // As in CanAssignSolverAsync, the 1 or 0 becomes the returned bool.
            bool exists = await connectionScope.Connection.ExecuteScalarAsync<bool>(
                new CommandDefinition(
                    sql,
                    new
                    {
                        sectionId,
                        requesterId
                    },
                    transaction: connectionScope.Transaction,
                    flags: CommandFlags.Buffered,
                    cancellationToken: cancellationToken));
            return exists;
        }

        /// <summary>
        /// Vráti prílohy, ktoré sa prekopírujú do vznikajúceho požiadavku
        /// </summary>
        public async Task<DataTable> GetAttachmentsDataAsync(int templateId, CancellationToken cancellationToken)
        {
            logger.LogTrace("{templateId}", templateId);
            using IConnectionScope connectionScope = MimerexContext.GetConnectionScope(); 
            DataTable dt = new DataTable();
            // The temp table is dropped first when it already exists, so running the batch again
            // on the same session does not fail at CREATE TABLE. Its primary key holds each
            // document id once. The documents are then read through a join with it and returned
            // with name, content type, content, Url and EmbededImage; a template without documents
            // gives an empty table.
            var sql = @"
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
            // Only the last SELECT produces rows, so that result set is the one Load reads.
            IDataReader rd = await connectionScope.Connection.ExecuteReaderAsync(
                new CommandDefinition(
                    sql,
                    new 
                    {
                        templateId
                    },
                    transaction: connectionScope.Transaction,
                    flags: CommandFlags.Buffered,
                    cancellationToken: cancellationToken));
            dt.Load(rd);
            rd.Close();
            return dt;
        }

        /// <summary>
        /// Prepojenie vznikajúceho požiadavku so vzorom
        /// </summary>
        public async Task LinkTicketNodesAsync(int templateId, int ticketId, CancellationToken cancellationToken)
        {
            logger.LogTrace("{templateId}, {ticketId}", templateId, ticketId);
            using IConnectionScope connectionScope = MimerexContext.GetConnectionScope(); 
            // Copies every node of the template to the ticket, stamped with UTC now and a person
            // flagged bPersonSystem = 1. The join on that flag pairs each node with each system
            // person, so nothing is inserted when no such person exists, and every node is
            // inserted twice when two exist.
            var sql = @"
                insert into TicketNode (TicketId, NodeId, Created, CreatedByPersonId)
                select @ticketId, NodeId, GETUTCDATE(), iPersonId 
                from TicketTemplateNode
                join tPerson on bPersonSystem = 1
                where TicketTemplateId = @templateId";
            // A template without nodes inserts no rows and raises no error.
            await connectionScope.Connection.ExecuteAsync(
                new CommandDefinition(
                    sql,
                    new
                    {
                        ticketId,
                        templateId
                    },
                    transaction: connectionScope.Transaction,
                    flags: CommandFlags.Buffered,
                    cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Aktualizuje šablónu o posledný dátum spustenia
        /// </summary>
        public async Task SetTemplateDateAsync(int templateId, int ticketId, CancellationToken cancellationToken)
        {
            logger.LogTrace("{templateId}, {ticketId}", templateId, ticketId);
            using IConnectionScope connectionScope = MimerexContext.GetConnectionScope(); 
            // LastTicketCreationDate keeps NextDate when NextDate is earlier than a threshold
            // built from the server clock: the server's current local date at midnight plus its
            // whole-hour offset from UTC. On a server two hours ahead of UTC, that threshold is
            // 02:00 of that date; otherwise the current UTC time is stored. PlanNextDateAsync
            // counts the next occurrence from this value, and the EndAfter limit compares against
            // the incremented TicketCreatedCount.
            var sql = @"
                update TicketTemplate set LastTicketId = @ticketId, 
                LastTicketCreationDate = (case when NextDate < DATEADD(hour, DATEDIFF(hour, GETUTCDATE(), GETDATE()), CONVERT(datetime, CONVERT(date, getdate()))) then NextDate else getutcdate() end), 
                TicketCreatedCount = TicketCreatedCount + 1 where id = @templateId";
            // A templateId with no matching row updates nothing and raises no error.
            await connectionScope.Connection.ExecuteAsync(
                new CommandDefinition(
                    sql,
                    new
                    {
                        ticketId,
                        templateId
                    },
                    transaction: connectionScope.Transaction,
                    flags: CommandFlags.Buffered,
                    cancellationToken: cancellationToken));
        }
    }
}
