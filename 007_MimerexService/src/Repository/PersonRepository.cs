/*
 * Reads and writes tPerson rows through Dapper. It looks people up by email, lists active
 * Microsoft Entra linked users (optionally for one tenant), stores portrait data, and resolves a
 * person's address.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.Service.Repository.Interfaces;
using Dapper;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Repository
{
    class PersonRepository : RepositoryBase, IPersonRepository
    {
        private readonly IDbContext dbContext;

        public PersonRepository(ILogger<PersonRepository> logger, IDbContext dbContext) : base(logger)
        {
            this.dbContext = dbContext;
        }

        /// <summary>
        /// Both sides are lowered, so the match ignores case, and it checks both sPersonEmail and
        /// Email2. Removed persons are excluded. Sorting on bPersonAccountDisabled ascending puts
        /// enabled accounts (0) before disabled ones (1).
        /// </summary>
        public async Task<IEnumerable<tPerson>?> GetAllByEmailAsync(string email, CancellationToken cancellationToken)
        {
            logger.LogTrace("{Email}", email);
            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryAsync<tPerson>(new CommandDefinition(
                """
                SELECT *
                    FROM tPerson 
                    WHERE (LOWER(sPersonEmail)=LOWER(@email) or LOWER(Email2)=LOWER(@email)) AND dPersonRemoved IS NULL 
                    order by bPersonAccountDisabled
                """,
                parameters: new { email },
                transaction: scope.Transaction,
                cancellationToken: cancellationToken
            ));
        }

        /// <summary>
        /// The tenant filter is appended only when tenantId has a value. The trailing space after
        /// "= 0" keeps the appended AND separate. The parameter object always carries tenantId,
        /// even when the SQL does not use it.
        /// </summary>
        public async Task<IEnumerable<tPerson?>> GetActiveMsEntraUsersAsync(CancellationToken cancellationToken, int? tenantId = null)
        {
            using var scope = dbContext.GetScope();
            var sql = @$"
                SELECT * 
                FROM tPerson P
                WHERE P.AzureAdObjectId IS NOT NULL 
	                AND P.dPersonRemoved IS NULL 
	                AND P.bPersonAccountDisabled = 0 " + (tenantId.HasValue ? "AND AzureAdTenantId=@tenantId" : string.Empty);
            return await scope.Connection.QueryAsync<tPerson>(new CommandDefinition(
                sql,
                parameters: new { tenantId },
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));
        }

        /// <summary>
        /// All three portrait columns are overwritten together, so passing null for portrait or
        /// ETag clears that column.
        /// </summary>
        public async Task UpdatePortraitDataAsync(int personId, byte[]? portrait, string? portraitETag, string portraitHash, CancellationToken cancellationToken)
        {
            using var scope = dbContext.GetScope();
            var sql = @$"
                UPDATE tPerson SET PersonPortrait = @portrait, PersonPortraitETag = @portraitETag, PersonPortraitHash = @portraitHash WHERE iPersonId = @personId";
            var result = await scope.Connection.ExecuteAsync(new CommandDefinition(
                sql,
                parameters: new { personId, portrait, portraitETag, portraitHash },
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Synchronous. ISNULL falls back to Email2 only when sPersonEmail is NULL, not when it is
        /// empty. The result is null when no row matches or both columns are NULL.
        /// </summary>
        public string? GetPersonEmailAddress(int personId)
        {
            logger.LogTrace("{PersonId}", personId);
            using var scope = dbContext.GetScope();
            return scope.Connection.ExecuteScalar<string?>(@"
            SELECT ISNULL(sPersonEmail, Email2)
            FROM tPerson 
            WHERE iPersonId = @personId", new { personId }, transaction: scope.Transaction);
        }
    }
}
