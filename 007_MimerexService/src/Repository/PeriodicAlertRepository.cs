/*
 * Selects the enabled periodic alerts that are due now. All of the scheduling logic runs in SQL
 * against UTC time, so the caller receives only rows to send. The query runs on the connection and
 * transaction of a scope taken from the shared database context, and Dapper maps each row to a
 * PeriodicAlert by column name.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.Service.Repository.Interfaces;
using Dapper;

namespace Mimerex.Service.Repository;

public class PeriodicAlertRepository : RepositoryBase, IPeriodicAlertRepository
{
    private readonly IDbContext dbContext;

    //--------------------------------

    public PeriodicAlertRepository(ILogger<PeriodicAlertRepository> logger, IDbContext dbContext) : base(logger)
    {
        this.dbContext = dbContext;
    }

    //--------------------------------

    public async Task<IEnumerable<PeriodicAlert>> GetAllToSendAsync(CancellationToken cancellationToken)
    {
        logger.LogTrace("");
        // An alert is due when StartDate has passed and it has never been sent, or when its next
        // slot after LastSent has arrived. For period 1 the slot is the day after LastSent's date,
        // plus StartDate's time of day. For periods 2 and 3 the slot is the first tDay date after
        // LastSent that has StartDate's weekday or day of month, and LastSent must also be before
        // today, so these send at most once per UTC day. Example: for period 1 with LastSent on
        // the 4th and a StartDate time of 08:00, the alert is due from 08:00 UTC on the 5th. Any
        // other period id with LastSent set yields 0.
        const string sql = "select *\r\n                from PeriodicAlert \r\n                where IsEnabled = 1\r\n\t                and (case\r\n\t\t\t            -- not to send yet\r\n\t\t\t            when StartDate > GETUTCDATE()\r\n\t\t\t\t            then 0\r\n\t\t\t            -- first send\r\n\t\t\t            when LastSent is null and StartDate <= GETUTCDATE()\r\n\t\t\t\t            then 1\r\n\t\t\t            -- dayly: check if not send already and for right time\r\n\t\t\t            when PeriodicAlertPeriodId = 1 and \r\n\t\t\t\t            DATEADD(DAY, 1, cast(convert(Date,LastSent) as datetime) + cast(convert(Time,StartDate) as datetime)) <= GETUTCDATE()\r\n\t\t\t\t            then 1\r\n\t\t\t            -- weekly: check if not send already and for right date and time of next sending\r\n\t\t\t            when PeriodicAlertPeriodId = 2 and \r\n\t\t\t\t            (cast(convert(Date,LastSent) as datetime) < cast(convert(Date,GETUTCDATE()) as datetime)) and \r\n\t\t\t\t            (select top 1 cast(convert(Date,dDay) as datetime) + cast(convert(Time,StartDate) as datetime)\r\n\t\t\t\t\t            from tDay where dDay > LastSent and DATEPART(DW, StartDate) = DATEPART(DW, dDay) order by dDay asc) <= GETUTCDATE()\r\n\t\t\t\t            then 1\r\n\t\t\t            -- monthly: check if not send already and for right date and time of next sending\r\n\t\t\t            when PeriodicAlertPeriodId = 3 and\r\n\t\t\t\t            (cast(convert(Date,LastSent) as datetime) < cast(convert(Date,GETUTCDATE()) as datetime)) and\r\n\t\t\t\t            (select top 1 cast(convert(Date,dDay) as datetime) + cast(convert(Time,StartDate) as datetime) \r\n\t\t\t\t\t            from tDay where dDay > LastSent and DATEPART(D, DATEADD(DAY, 1, StartDate)) = DATEPART(D, DATEADD(DAY, 1, dDay)) order by dDay asc) <= GETUTCDATE()\r\n\t\t\t\t            then 1\r\n\t\t\t            else 0\r\n\t\t            end) = 1";

        using var scope = dbContext.GetScope();
        // The query takes no parameters, so null is passed in their place.
        IEnumerable<PeriodicAlert> answer = await scope.Connection.QueryAsync<PeriodicAlert>(new CommandDefinition(sql, null, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));

        return answer;
    }
}
