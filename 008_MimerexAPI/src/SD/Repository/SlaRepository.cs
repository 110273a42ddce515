/*
 * Reads and updates SLA rows and the ticket fields that depend on them. Each method opens a
 * context scope and runs one Dapper command on its connection inside its transaction. Lookups find
 * SLA rows by id, by localized name or by impact and urgency. Other methods flag localization rows
 * for refresh or rewrite ticket deadlines. Deadlines are computed in SQL by dbo.fDeadline from
 * each ticket's own dHdTicket value, and UpdateShiftedDeadlineAsync then rebuilds paused hours,
 * alerts and the next-action deadline per ticket.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.API.SD.Repository
{
    internal class SlaRepository : RepositoryBase, ISlaRepository
    {
        public SlaRepository(IDbContext dbContext) : base(dbContext) { }

        public tSla GetById(int slaId)
        {
            Log.Trace("GetById SlaId={0}", slaId);
            using var sql = dbContext.GetScope();
            // QueryFirst throws when no tSla row has this id, while GetByIdLocalized below returns
            // null instead.
            return sql.Connection.QueryFirst<tSla>("SELECT TOP 1 * FROM tSla WHERE iSlaId = @SlaId", new { SlaId = slaId}, sql.Transaction);
        }

        public vSlaLoc GetByIdLocalized(int slaId, CultureInfo language)
        {
            Log.Trace("GetByIdLocalized SlaId={0}, Language={1}", slaId, language.LCID);
            using var sql = dbContext.GetScope();
            // Only the row that matches both the SLA id and the culture's LCID qualifies, and
            // FirstOrDefault gives null when that locale has no row.
            return sql.Connection.Query<vSlaLoc>($@"
                    SELECT *
                    FROM vSlaLoc
                    WHERE iSlaId = @SlaId AND SlaLocaleId = @LocaleId"
                , new
                {
                    SlaId = slaId,
                    LocaleId = language.LCID,
                }, sql.Transaction).FirstOrDefault();
        }

        public void UpdateTicketId(int originalTicketId, int newTicketId)
        {
            Log.Trace("{OriginalTicketId} {NewTicketId}", originalTicketId, newTicketId);
            using var sql = dbContext.GetScope();
            // Moves every SLA alert row from the original ticket id to the new one, so the alerts
            // follow the ticket to its new id.
            sql.Connection.Execute("update tSlaAlert set liHdTicketId=@dst where liHdTicketId=@src", new { src = originalTicketId, dst = newTicketId }, sql.Transaction);
        }

        public int GetByImpactUrgency(int impactId, int urgencyId, int sectionId, int personId)
        {
            Log.Trace("{ImpactId} {UrgencyId} {SectionId} {PersonId}", impactId, urgencyId, sectionId, personId);
            using var sql = dbContext.GetScope();
            // The choice of SLA is made entirely by dbo.fnGetSlaByImpactUrgency from the four ids,
            // and the method returns that function's single scalar result.
            return sql.Connection.QueryFirstOrDefault<int>("select dbo.fnGetSlaByImpactUrgency(@impactId, @urgencyId, @sectionId, @personId)", new {impactId, urgencyId, sectionId, personId}, sql.Transaction);
        }

        public tSla GetByNameLocalized(string name, int localeId)
        {
            Log.Trace("{Name} {LocaleId}", name, localeId);
            using var sql = dbContext.GetScope();
            // Matches an SLA whose localized name in the given locale equals name exactly, and
            // returns its tSla columns or null when none matches.
            return sql.Connection.QueryFirstOrDefault<tSla>("select * from tSla s\r\n                    join vSlaLoc sl on s.iSlaId=sl.iSlaId\r\n                    where sl.LocalizedSla=@name and sl.SlaLocaleId=@localeId", new { name = name, localeId = localeId }, sql.Transaction);
        }

        public void Update(tSla sla)
        {
            Log.Trace("");
            using var sql = dbContext.GetScope();
            // Dapper.Contrib updates the tSla row that matches the entity's key, with the entity's
            // mapped values.
            sql.Connection.Update(sla, sql.Transaction);
        }

        public void UpdateLocalizationForSlaName(int slaId)
        {
            Log.Trace("{SlaId}", slaId);
            using var sql = dbContext.GetScope();
            // Flags only the localization entry for this SLA's sSla attribute. The description is
            // stored under a separate attribute and is flagged by the next method.
            sql.Connection.Execute(new CommandDefinition((@"
                UPDATE tLocalization SET NeedsUpdate = 1 WHERE (sTable = 'tSla' AND sAttribute = 'sSla' and iRecordId = @slaId)"), new { slaId }, sql.Transaction, flags: CommandFlags.Buffered));
        }

        public void UpdateLocalizationForSlaDescription(int slaId)
        {
            Log.Trace("{SlaId}", slaId);
            using var sql = dbContext.GetScope();
            // Same as the name flag above, but for the mSlaDesc attribute of this SLA.
            sql.Connection.Execute(new CommandDefinition((@"
                UPDATE tLocalization SET NeedsUpdate = 1 WHERE (sTable = 'tSla' AND sAttribute = 'mSlaDesc' and iRecordId = @slaId)"), new { slaId }, sql.Transaction, flags: CommandFlags.Buffered));
        }

        public async Task RecalculateFirstReactionAsync(IEnumerable<int> ticketIds, int? openingHoursId, double? slaReactionHours, CancellationToken cancellationToken)
        {
            Log.Trace("{OpeningHoursId} {SlaReactionHours}", openingHoursId, slaReactionHours);
            using var sql = dbContext.GetScope();
            // Each listed ticket's FirstReactionDeadline is computed from its own dHdTicket value,
            // shifted by slaReactionHours within the given opening hours, by the same function
            // GetDeadline calls. Dapper expands ticketIds into an IN parameter list.
            await sql.Connection.ExecuteAsync(new CommandDefinition((@"
                UPDATE tHdTicket SET FirstReactionDeadline = dbo.fDeadline(@openingHoursId, dHdTicket, @slaReactionHours) 
                WHERE iHdTicketId in @ticketIds"), new
            {
                ticketIds,
                openingHoursId,
                slaReactionHours
            }, sql.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        }

        public async Task RecalculateDeadlineAsync(IEnumerable<int> ticketIds, int? openingHoursId, double? slaDeadlineHours, CancellationToken cancellationToken)
        {
            Log.Trace("{OpeningHoursId} {SlaDeadlineHours}", openingHoursId, slaDeadlineHours);
            using var sql = dbContext.GetScope();
            // Same calculation as RecalculateFirstReactionAsync, but it uses slaDeadlineHours and
            // writes dHdTicketDeadline.
            await sql.Connection.ExecuteAsync(new CommandDefinition((@"
                UPDATE tHdTicket SET dHdTicketDeadline = dbo.fDeadline(@openingHoursId, dHdTicket, @slaDeadlineHours)
                WHERE iHdTicketId in @ticketIds"), new
            {
                ticketIds,
                openingHoursId,
                slaDeadlineHours
            }, sql.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// The temp table queues the listed ticket ids that exist in tHdTicket. Each loop pass
        /// takes one unprocessed id and recomputes its paused hours and hours without response. It
        /// then clears TopTicketAlertId, deletes that ticket's alerts of the given types, rebuilds
        /// alerts through spUpdateTicketAlert, and marks the id processed. Because every pass marks
        /// one row processed, the loop ends after one pass per ticket.
        /// </summary>
        public async Task UpdateShiftedDeadlineAsync(IEnumerable<int> ticketIds, IEnumerable<int> ticketAlertTypeIds, CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var sql = dbContext.GetScope();
            // After the loop, NextActionDeadline becomes FirstReactionDeadline while the SLA has
            // reaction hours and the ticket has no first reaction and is unresolved. Failing that,
            // it becomes dHdTicketDeadline if that is set and the ticket is unresolved, else NULL.
            // For example, an unresolved ticket with a recorded first reaction gets
            // dHdTicketDeadline. OriginalDeadline is copied from dHdTicketDeadline only while it
            // is NULL, so the first value is kept on later calls. The inner join leaves out
            // tickets with no matching tSla row.
            await sql.Connection.ExecuteAsync(new CommandDefinition((@"
            CREATE TABLE #ticketsToUpdate (id int PRIMARY KEY, processed int)

            INSERT INTO #ticketsToUpdate
                SELECT iHdTicketId, 0 FROM tHdTicket WHERE iHdTicketId in @ticketIds

            WHILE (EXISTS(SELECT 1 FROM #ticketsToUpdate WHERE processed = 0))
            BEGIN
	            DECLARE @id int;
	            SELECT @id = id FROM #ticketsToUpdate WHERE processed = 0

	            EXEC spUpdateSlaPausedHours @id
                EXEC spUpdateSlaHoursWithoutResponse @id

	            UPDATE tHdTicket SET TopTicketAlertId = NULL WHERE iHdTicketId = @id
		        DELETE FROM TicketAlert WHERE TicketId = @id AND TicketAlertTypeId in @ticketAlertTypeIds
	            EXEC spUpdateTicketAlert @id

	            UPDATE #ticketsToUpdate SET processed = 1 WHERE id = @id
            END

            DROP TABLE #ticketsToUpdate

            UPDATE t
            SET [NextActionDeadline] =
            (
	            CASE
		            WHEN (s.nSlaReactionHours IS NOT NULL) AND (t.FirstReactionActId IS NULL) AND (t.dHdTicketResolved IS NULL) THEN t.FirstReactionDeadline
		            WHEN (dHdTicketDeadline IS NOT NULL) AND (dHdTicketResolved IS NULL) THEN dHdTicketDeadline
		            ELSE NULL
	            END
            ),
            [OriginalDeadline] = CASE
                WHEN [OriginalDeadline] IS NOT NULL THEN [OriginalDeadline]
                ELSE dHdTicketDeadline
            END
            FROM tHdTicket AS t
            INNER JOIN tSla AS s ON s.iSlaId = t.liHdTicketSlaId
            WHERE t.iHdTicketId in @ticketIds"), new
            {
                ticketIds,
                ticketAlertTypeIds
            }, sql.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        }

        public async Task UpdateTicketHoursToCurrentTargetAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var sql = dbContext.GetScope();
            // CommandType.StoredProcedure runs the name directly as a procedure, with the
            // anonymous object's members passed as its named parameters.
            await sql.Connection.ExecuteAsync(new CommandDefinition("spUpdateTicketHoursToCurrentTarget", new
            {
                messageType = 1,
                id = (int?)null
            }, sql.Transaction, commandType: CommandType.StoredProcedure, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        }
    }
}
