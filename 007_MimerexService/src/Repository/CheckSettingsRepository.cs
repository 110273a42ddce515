/*
 * Runs two counting queries through Dapper, each in its own scope taken from the injected context,
 * and returns a single integer from each. The first counts pairs of a person and a section where
 * the person can reach the section, the section has no solver group on the relevant ticket state,
 * and no live operator is mapped for the person's role. The second counts sections that are not
 * removed, have an EWS client id, and use one fixed mail connection type.
 */
using Mimerex.Context.DB;
using Mimerex.Service.Repository.Interfaces;
using Dapper;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Repository
{
    public class CheckSettingsRepository : RepositoryBase, ICheckSettingsRepository
    {
        /// <summary>
        /// Passed as commandTimeout only by the requester count query. The section count query
        /// keeps the connection's default timeout.
        /// </summary>
        private const int TimeoutForCountingCommands = 300; //in seconds = 5min 
        private readonly IDbContext dbContext;

        public CheckSettingsRepository(ILogger<CheckSettingsRepository> logger, IDbContext dbContext) : base(logger)
        {
            this.dbContext = dbContext;
        }

        /// <summary>
        /// Builds the section set in a temp table first so that the counting query can join it by
        /// primary key. Dropping an existing #TempHdSection beforehand lets the batch run again on
        /// the same connection.
        /// </summary>
        public async Task<int> GetRequestersWithoutMainSolverCountAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            using var scope = dbContext.GetScope();
            // A section qualifies when it is live, is not a folder, is neither the home page nor a
            // direct child of it, is not open to the everyone role, and its ticket type has a
            // state with behavior 1 and no solver group. The HAVING clause keeps a pair only when
            // no non-removed operator person matched, because a missing match becomes 0.
            const string sql = """
                declare @HomePageSectionId int = (SELECT top 1 HPsec.iHdSectionId from tHdSection HPsec WHERE HPsec.HomePage = 1)
                declare @EveryOneRoleId int = (SELECT iRoleId FROM tRole WHERE bRoleEveryone = 1)

                if object_id('tempdb..#TempHdSection') is not null drop table #TempHdSection
                CREATE TABLE #TempHdSection (
                    iHdSectionId INT PRIMARY KEY,
                    sHdSection NVARCHAR(300),
                    TicketTypeId INT
                )

                INSERT INTO #TempHdSection (iHdSectionId, sHdSection, TicketTypeId)
                SELECT DISTINCT
                    S.iHdSectionId,
                    S.sHdSection,
                    S.TicketTypeId
                FROM tHdSection S
                JOIN TicketState ts ON ts.TicketTypeId = S.TicketTypeId AND ts.TicketStateBehaviorId = 1
                WHERE 
                    iHdSectionId NOT IN (
                        SELECT DISTINCT SO.HdSectionId
                        FROM HdSectionOperator SO 
                        WHERE SO.RequesterRoleId = @EveryOneRoleId
                    )
                    AND S.dHdSectionRemoved IS NULL 
                    AND S.bHdSectionFolder = 0 
                    AND S.HomePage != 1 
                    AND (S.liHdSectionParentHdSectionId != @HomePageSectionId OR S.liHdSectionParentHdSectionId IS NULL)
                    AND ts.SolverGroupRoleId IS NULL

                SELECT COUNT(1)
                FROM (
                    SELECT
                        rpr.liRolePersonPersonId,
                        sa.liSlaAccessHdSectionId
                    FROM tRolePerson rpr
                    JOIN vSlaAccess sa ON sa.liSlaAccessPersonId = rpr.liRolePersonPersonId
                    JOIN #TempHdSection sec ON sec.iHdSectionId = sa.liSlaAccessHdSectionId
                    LEFT JOIN HdSectionOperator op ON op.HdSectionId = sa.liSlaAccessHdSectionId AND op.RequesterRoleId = rpr.liRolePersonRoleId
                    LEFT JOIN tPerson per ON per.iPersonId = op.PersonId AND per.dPersonRemoved IS NULL
                    GROUP BY rpr.liRolePersonPersonId, sa.liSlaAccessHdSectionId
                    HAVING MAX(ISNULL(per.iPersonId, 0)) = 0 
                ) t
                JOIN tPerson p ON p.iPersonId = t.liRolePersonPersonId
                WHERE p.dPersonRemoved IS NULL
                """;
            // ExecuteScalarAsync<int> reads the single COUNT value. The query runs inside the
            // scope's transaction when one is open.
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(
                sql,
                commandTimeout: TimeoutForCountingCommands,
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));            
        }

        /// <summary>
        /// The type id is fixed at 5 in the parameters. Sections without an EwsClientId are not
        /// counted.
        /// </summary>
        public async Task<int> GetSectionsEwsExchangeOnlineCountAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            using var scope = dbContext.GetScope();
            const string sql = """
                SELECT COUNT(*)
                FROM tHdSection s
                WHERE 
                    s.MailServerConnectionTypeId = @mailServerConnectionTypeId
                    AND s.EwsClientId IS NOT NULL
                    AND s.dHdSectionRemoved IS NULL
                """;
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(
                sql,
                parameters: new { mailServerConnectionTypeId = 5 },
                cancellationToken: cancellationToken));
        }
    }
}
