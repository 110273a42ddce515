/*
 * Loads one ticket's communication entries (acts) with paging, an optional filter and an optional
 * total, and returns each as an Act wrapped in a QueryResult. GetByTicketId runs a single SQL
 * batch from BuildQuery. The batch fills the #communication temp table from
 * spRequestCommunication, numbers and pages its rows, joins them back to tAct, approval items and
 * ticket changes, then drops the table. Dapper splits each row at Separator so MapResults can read
 * Total. Attachment links for all acts are then fetched in one call, and dates are converted to
 * the person's timezone.
 */
using Mimerex.Context.DB;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Infrastructure.Helpers;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Repositories.Common;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Repositories.SD
{
    public class ActRepository : BaseRepository, IActRepository
    {

        /// <summary>
        /// Loads the attachment links for all returned acts in one call after the main query.
        /// </summary>
        private readonly IAttachmentRepository attachmentRepository;

        public ActRepository(IDbContext dbContext, IAttachmentRepository attachmentRepository) : base(dbContext)
        {
            this.attachmentRepository = attachmentRepository;
        }
        private string BuildQuery(IQueryParams queryParams)
        {
            // Total stays NULL unless a count is requested. Without a filter it is the procedure's
            // Total column; with a filter COUNT(*) OVER() counts the rows left after the WHERE,
            // before OFFSET/FETCH.
            string totalOverProcedure = "NULL";

            if (queryParams != null && queryParams.Count)
            {
                if (string.IsNullOrEmpty(queryParams.SqlFilter?.Sql))
                {
                    totalOverProcedure = "TotalProc";
                }
                else
                {
                    totalOverProcedure = "COUNT(*) OVER()";
                }
                
            }

            // Rows are numbered newest first by created, and the final select orders by that
            // number. The filter SQL goes into the WHERE as is, and its values travel in
            // SqlFilter.Params. OFFSET/FETCH reads Top + 1 rows, so Skip 20 and Top 10 give
            // numbered rows 21 to 31. The final select reads kind and mark from tAct as numbers;
            // only operation keeps the CTE's enum name. Separator marks where Dapper splits each
            // row.
            string query = @$"
        {TempTableFill(queryParams)}
        WITH ActIds AS 
        (
                SELECT id, approvalItemId, subject, changeId, operation, [from], isRead, isInitialAct, isShownInCommunication, Total, ROW_NUMBER() OVER(ORDER BY created desc) customRowOrder, contentPlain, created, fromPersonId FROM 
            (
            SELECT *, {totalOverProcedure} as Total FROM
            (
            select a.ActHtml as contentHtml, c.iActId as id, c.liActHdTicketApprovalItemId as approvalItemId, TicketChangeId as changeId, @ticketId as ticketId, 
                c.sAct as subject, c.mActNotice as contentPlain, c.dAct as created, {DefineEnumField("c.liActKindId", typeof(ActBase.KindEnum), "kind")}, isnull(nullif(c.sActFrom, ''), c.sActFromEmail) as [from], 
                c.sActFromEmail as emailFrom, isnull(c.sActToEmail, c.sActTo) as emailTo, c.sActCc as emailCc, c.nActWorkHours as workHours, c.nActTravelHours as travelHours, 
                c.nActTravelKm as travelKm, c.liActFromPersonId as fromPersonId, a.liActToPersonId as toPersonId, a.UserRead as showToRequester, 
                {DefineEnumField("c.ActOperationId", typeof(Act.OperationEnum), "operation")}, a.bWaitingForUser as waitingForRequester, 
                c.PersonEventDisplayed as isRead, cast(case when c.liHdTicketStartingActId = c.iActId then 1 else 0 end as bit) as isInitialAct, 
                {DefineEnumField("c.ActMarkId", typeof(ActBase.MarkEnum), "mark")}, c.ShowInBriefMode as isShownInCommunication, Total as TotalProc
            from #communication c
            left join tAct a on c.iActId = a.iActId
            ) AllRows WHERE {queryParams?.SqlFilter?.Sql ?? "1=1"} 
        ) AllRowsFiltered
        {(!string.IsNullOrEmpty(queryParams?.SqlFilter?.Sql) ? $"ORDER BY customRowOrder OFFSET {queryParams.Skip} ROWS FETCH NEXT {queryParams.Top + 1} ROWS ONLY" : string.Empty)}
        )
        select 
            isnull(a.ActHtml, ai.ApprovalItemNotesHtml) as contentHtml,
            a.iActId as id,
            approvalItemId, 
            changeId, 
            @ticketId as ticketId, 
            subject, 
            contentPlain, 
            created, 
            a.liActKindId as kind, 
            [from], 
            a.sActFromEmail as emailFrom, 
            isnull(a.sActToEmail, a.sActTo) as emailTo,
            a.sActCc as emailCc, 
            a.nActWorkHours as workHours, 
            a.nActTravelHours as travelHours, 
            a.nActTravelKm as travelKm, 
            fromPersonId,
            a.liActToPersonId as toPersonId, 
            a.UserRead as showToRequester, 
            operation, 
            a.bWaitingForUser as waitingForRequester,
            ActIds.isRead, 
            ActIds.isInitialAct, 
            ActIds.isShownInCommunication, 
            a.ActMarkId as mark, 
            0 as Separator, 
            Total
        from ActIds 
        left join tAct a on ActIds.id = a.iActId    
        left join tHdTicketApprovalItem ai on ActIds.approvalItemId = ai.iHdTicketApprovalItemId    
        left join TicketChange tc on ActIds.changeId = tc.id
        order by customRowOrder

        {TempTableDrop()}
        ";

            return query;
        }
        /// <summary>
        /// INSERT ... EXECUTE needs the procedure's result columns to match this column list in
        /// number and order, with convertible types.
        /// </summary>
        public string TempTableFill(IQueryParams prms)
        {
            //for first query we need to get count of total number of possible results
            //that way we wont load it twice in our case it helps with pagination
            string Top = !string.IsNullOrEmpty(prms?.SqlFilter?.Sql) ? "null" : "@top";

            // With a filter, the procedure gets start 0 and top NULL, so all rows arrive and
            // filtering and paging happen afterwards in SQL.
            string FirstItem = !string.IsNullOrEmpty(prms?.SqlFilter?.Sql) ? "0" : "@start";

            string query = $@"CREATE TABLE #communication(
					[iActId][int] NULL,
					[liActHdTicketApprovalItemId] [int] NULL,
					[dAct] [datetime] NULL,
					[dActRemoved] [datetime] NULL,
					[sAct] [nvarchar](max)NULL,
					[mActNotice] [nvarchar](max)NULL,
					[bActNoticeOverflow] [bit] NULL,
					[sActFrom] [nvarchar](1024) NULL,
					[sActFromEmail] [nvarchar](255) NULL,
					[liActFromPersonId] [int] NULL,
					[sActTo] [nvarchar](4000) NULL,
					[sActToEmail] [nvarchar](1024) NULL,
					[sActCc] [nvarchar](4000) NULL,
					[liActKindId] [int] NULL,
					[RelationId] [int] NULL,
					[TicketChangeId] [int] NULL,
					[SlaAlertId] [int] NULL,
                    [UserRead] [bit] NOT NULL,
					[nActWorkHours] [float] NOT NULL,
					[nActTravelHours] [float] NOT NULL,
					[nActTravelKm] [float] NOT NULL,
					[bNoCharge] [bit] NOT NULL,
					[sActKind] [nvarchar](255) NULL,
					[iHdTicketId] [int] NOT NULL,
					[sHdTicket] [nvarchar](1024) NULL,
					[liHdTicketStartingActId] [int] NULL,
					[liHdTicketUserPersonId] [int] NOT NULL,
					[sHdTicketUser] [nvarchar](255) NULL,
					[sHdTicketUserEmail] [nvarchar](255) NULL,
					[ApprovalId] [int] NULL,
					[liHdTicketHdSectionId] [int] NOT NULL,
					[bPersonSystem] [bit] NULL,
					[PersonPortraitHash] [varchar](40) NULL,
                    [AzureAdObjectId] [varchar](40) NULL,
					[PersonEventDisplayed] [int] NULL,
					[bDocument] [bit] NULL,
					[sActDisplayStyle] [varchar](15) NOT NULL,
					[ShowInBriefMode] [int] NOT NULL,
					[HasHtml] [bit] NULL,
					[ActOperationId] [int] NULL,
					[ActMarkId] [tinyint] NULL,
					[TicketNodeId] [int] NULL,
					[TicketTaskId] [int] NULL,
					[RowNum] [bigint] NULL,
                    [Total] [int] NULL,
					[TrId] [int] NULL,
					[Removed] [datetime] NULL,
					[TicketTaskCompleted] [datetime] NULL
				) 
                INSERT #communication EXECUTE spRequestCommunication @ticketId, @showRemoved, @personId, {FirstItem}, @specificActId, @mode, @localeId, NULL, NULL, {Top}, @count
                ;       
            ";

            return query;
        }
        /// <summary>
        /// Dropping the table at the end of the batch lets a later call on the same open connection
        /// create #communication again.
        /// </summary>
        public string TempTableDrop()
        {
            return "drop table #communication";
        }
        /// <summary>
        /// Builds a CASE that maps an int column to enum member names. For an enum with Low = 1 and
        /// High = 2 this gives CASE WHEN c.ActMarkId = 1 THEN 'Low' WHEN c.ActMarkId = 2 THEN
        /// 'High' END as mark. Values with no member give NULL, and the (int) unboxing needs an
        /// int-based enum.
        /// </summary>
        private static string DefineEnumField(string columnName, Type enumType, string alias)
        {
            StringBuilder caseWhenBuilder = new StringBuilder("CASE ");

            foreach (var enumValue in Enum.GetValues(enumType))
            {
                caseWhenBuilder.Append($"WHEN {columnName} = {(int)enumValue} THEN '{enumValue}' ");
            }

            caseWhenBuilder.Append($"END as {alias}");
            return caseWhenBuilder.ToString();
        }

        /// <summary>
        /// With prms null there is no filter and no count, start is 0 and top is 51.
        /// </summary>
        public async Task<IEnumerable<QueryResult<Act>>> GetByTicketId(int ticketId, ActsModeEnum? mode, int? specificActId = null, IQueryParams prms = null)
        {
            var query = BuildQuery(prms);

            using (var scope = dbContext.GetScope())
            {
                // The filter's own parameter dictionary is extended, so its names must not clash
                // with the keys added here, or Add throws ArgumentException.
                IDictionary<string, object> queryParams = prms?.SqlFilter?.Params ?? new Dictionary<string, object>();
                queryParams.Add("personId", PersonPrincipal.CurrentPersonId);
                queryParams.Add("localeId", PersonPrincipal.CurrentPersonLocaleOrDefault);
                queryParams.Add("ticketId", ticketId);
                queryParams.Add("showRemoved", false);
                // Start is one-based, so Skip 20 gives 21.
                queryParams.Add("start", prms?.Skip + 1 ?? 0);
                queryParams.Add("specificActId", specificActId);
                queryParams.Add("mode", mode == null ? null : (int?)mode);
                // Asks for one row past the page, so Top 50 gives 51.
                queryParams.Add("top", prms?.Top + 1 ?? 51);
                queryParams.Add("count", prms?.Count ?? false);

                var command = new CommandDefinition(query, queryParams, scope.Transaction);

                // Columns up to Separator map to Act; the rest, including Total, go to a dynamic
                // row.
                IEnumerable<QueryResult<Act>> result = await scope.Connection.QueryAsync<Act, dynamic, QueryResult<Act>>(command, 
                    MapResults, 
                    splitOn: "Separator");

                var attachments = await this.attachmentRepository.GetAttachmentLinksForActs(result.Select(r => r.Result));
                result = result.Select(a => {
                    // A link carries either an approval item id or an act id, and the missing one
                    // becomes 0, which never equals a null id on the act. The Select is lazy, so
                    // Attachments is assigned again on each enumeration of result.
                    a.Result.Attachments = attachments.Where(att => (att.ApprovalItemId ?? 0) == a.Result.ApprovalItemId || (att.ActId ?? 0) == a.Result.Id);
                    return a;
                    });
                
                // The conversion changes the Act objects held in Dapper's buffered list, so it
                // persists when the caller enumerates result again.
                if (PersonPrincipal.CurrentPersonTimezone != TimeZoneInfo.Utc)
                {
                    if (!(prms?.SkipTimeConversion ?? false))
                    {
                        var tzProperties = ObjectExtensions.GetDateTimeOffsetProperties<Act>();

                        result.ForAll(t => t.Result.ConvertUtcDateTimeToLocal(tzProperties));
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// A NULL, missing or non-int Total leaves QueryResult.Total null.
        /// </summary>
        private QueryResult<Act> MapResults(Act act, dynamic totalsDynamic)
        {
            //mapping totals
            int? totalsMapped = ((IEnumerable<KeyValuePair<string, object>>)totalsDynamic).Where(t => t.Key == "Total")
                .FirstOrDefault().Value as int?;

            QueryResult<Act> queryResult = new QueryResult<Act>
            {
                Result = act,
                Total = totalsMapped
            };

            return queryResult;
        }
    }
}
