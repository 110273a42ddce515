/*
 * Reads, adds and deletes rows of the EmailSubscription table, where a row targets a role, a
 * person or a raw email address according to which of RoleId, PersonId and Email is filled.
 * GetSubscribersAsync turns those rows into display models whose name comes from the role, the
 * person or the address. GetEmailsAsync flattens all three kinds into distinct (type, address)
 * pairs and expands roles to their members through tRolePerson. Each method opens its own scope
 * from the injected context and passes that scope's transaction to Dapper.
 */
using System.Data;
using System.Data.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.Common.Repository
{
    internal class EmailSubscriptionsRepository : RepositoryBase, IEmailSubscriptionsRepository
    {
        public EmailSubscriptionsRepository(IDbContext dbContext) : base(dbContext)
        {
            
        }

        public async Task<List<EmailSubscriptionModel>> GetSubscribersAsync(EmailSubscriptionsType? type = null, CancellationToken cancellationToken = default)
        {
            Log.Trace("{Type}", type?.ToString() ?? "All");

            using var scope = dbContext.GetScope();
            // The same filter text is spliced into all three branches of the UNION ALL. Its only
            // variable part is the @type parameter, so no caller value ends up in the SQL text;
            // when type is null the string is empty and every subscription type is returned.
            var whereTypeClause = type.HasValue ? "AND ESS.EmailSubscriptionTypeId = @type" : "";
            // Each branch accepts one row shape: role-only rows joined to tRole, person-only rows
            // joined to tPerson, and email-only rows that reuse the address as the name. Person
            // rows are dropped when the person is hidden, removed or disabled, and rows of any
            // other shape, such as both RoleId and PersonId set, are not returned. Matching column
            // aliases let Dapper map all three branches into EmailSubscriptionModel.
            string sqlCommand = $"""
                SELECT 
                    ESS.Id, 
                    ESS.EmailSubscriptionTypeId, 
                    ESS.PersonId, 
                    ESS.RoleId, 
                    ESS.Email,
                    R.sRole as Name,
                    R.sDesc as Description, 
                    null as PortraitHash
                FROM dbo.EmailSubscription ESS
                JOIN tRole R on ESS.RoleId = R.iRoleId
                WHERE ESS.RoleId IS NOT NULL AND ESS.PersonId IS NULL AND ESS.Email IS NULL {whereTypeClause}

                UNION ALL

                SELECT 
                    ESS.Id, 
                    ESS.EmailSubscriptionTypeId, 
                    ESS.PersonId, 
                    ESS.RoleId, 
                    ESS.Email,
                    P.sPerson as Name,
                    null as Description, 
                    P.PersonPortraitHash as PortraitHash
                FROM dbo.EmailSubscription ESS
                JOIN tPerson P on ESS.PersonId = P.iPersonId
                WHERE ESS.RoleId IS NULL AND ESS.PersonId IS NOT NULL AND P.bHidden = 0 and P.dPersonRemoved is null 
                and P.bPersonAccountDisabled = 0 AND ESS.Email IS NULL  {whereTypeClause}

                UNION ALL

                SELECT 
                    ESS.Id, 
                    ESS.EmailSubscriptionTypeId, 
                    ESS.PersonId, 
                    ESS.RoleId, 
                    ESS.Email,
                    ESS.Email as Name,
                    null as Description, 
                    null as PortraitHash
                FROM dbo.EmailSubscription ESS
                WHERE ESS.RoleId IS NULL AND ESS.PersonId IS NULL AND ESS.Email IS NOT NULL {whereTypeClause}
                """;

            // A parameter object is passed only when the text contains @type; the enum is cast to
            // int to compare with the numeric type column.
            var response = await scope.Connection.QueryAsync<EmailSubscriptionModel>(
                new CommandDefinition(
                    sqlCommand, 
                    type.HasValue ? new { type = (int)type.Value } : null, 
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));

            return response?.ToList() ?? new List<EmailSubscriptionModel>();
        }

        /// <summary>
        /// Builds one parameter object per target and hands the whole list to a single
        /// ExecuteAsync, which Dapper runs once per item. For personIds [4, 7], roleIds [2] and one
        /// email this writes four rows: two person rows, one role row and one email row, each with
        /// the other two target columns null. Duplicate inputs become duplicate rows, because no
        /// check against existing subscriptions is made. A null list or array throws in Select.
        /// </summary>
        public async Task AddSubscribersAsync(EmailSubscriptionsType subscriptionsType, List<int> personIds, List<int> roleIds, string[] emails, CancellationToken cancellationToken)
        {
            Log.Trace("{SubscriptionsType}", subscriptionsType);

            string sqlCommand = @"INSERT INTO EmailSubscription (EmailSubscriptionTypeId, PersonId, RoleId, Email)
                             VALUES (@typeId, @personId, @roleId, @email)";

            using var scope = dbContext.GetScope();

            var parameters = new List<object>();

            // The explicit nullable casts type the null properties so they bind as NULL parameters
            // for the columns a row does not use.
            parameters.AddRange(
                personIds.Select(pid => new
                {
                    typeId = (int)subscriptionsType,
                    personId = (int?)pid,
                    roleId = (int?)null,
                    email = (string?)null
                })
            );

            parameters.AddRange(
                roleIds.Select(rid => new
                {
                    typeId = (int)subscriptionsType,
                    personId = (int?)null,
                    roleId = (int?)rid,
                    email = (string?)null
                })
            );

            parameters.AddRange(
                emails.Select(e => new
                {
                    typeId = (int)subscriptionsType,
                    personId = (int?)null,
                    roleId = (int?)null,
                    email = e
                })
            );

            // When all three inputs are empty the method returns before any SQL runs; the scope
            // opened above is still disposed.
            if (parameters.Count == 0)
                return;

            await scope.Connection.ExecuteAsync(
                new CommandDefinition(
                    sqlCommand,
                    parameters,
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken
                )
            );
        }

        public async Task RemoveSubscribersByIdsAsync(IEnumerable<int> ids, CancellationToken cancellationToken = default)
        {
            Log.Trace("");

            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(new CommandDefinition("DELETE FROM EmailSubscription WHERE Id IN @ids", new { ids }, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Returns one entry per distinct (subscription type, address) pair. Direct email rows are
        /// taken as stored, while person rows and the members of role rows use sPersonEmail and
        /// fall back to Email2 when it is null. Hidden, removed and disabled people are skipped.
        /// UNION and the outer DISTINCT both remove duplicates, so someone subscribed both directly
        /// and through a role appears once per type. The final filter drops empty strings, which
        /// ISNULL does not replace.
        /// </summary>
        public async Task<List<(int subscriptionType, string email)>> GetEmailsAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            using var scope = dbContext.GetScope();
            const string sqlCommand = @"
SELECT DISTINCT EmailSubscriptionTypeId, Email
FROM (
    SELECT EmailSubscriptionTypeId, Email
    FROM dbo.EmailSubscription
    WHERE Email IS NOT NULL
    
    UNION

    SELECT s.EmailSubscriptionTypeId, ISNULL(p.sPersonEmail, p.Email2) AS Email
    FROM dbo.EmailSubscription s
    INNER JOIN dbo.tPerson p ON s.PersonId = p.iPersonId
    WHERE s.PersonId IS NOT NULL
      AND p.bPersonAccountDisabled = 0
      AND (p.sPersonEmail IS NOT NULL OR p.Email2 IS NOT NULL)
      AND p.dPersonRemoved IS NULL
      AND p.bHidden = 0
    
    UNION
    
    SELECT s.EmailSubscriptionTypeId, ISNULL(p.sPersonEmail, p.Email2) AS Email
    FROM dbo.EmailSubscription s
    INNER JOIN dbo.tRolePerson rp ON s.RoleId = rp.liRolePersonRoleId
    INNER JOIN dbo.tPerson p ON rp.liRolePersonPersonId = p.iPersonId
    WHERE s.RoleId IS NOT NULL
      AND p.bPersonAccountDisabled = 0
      AND (p.sPersonEmail IS NOT NULL OR p.Email2 IS NOT NULL)
      AND p.dPersonRemoved IS NULL
      AND p.bHidden = 0
) AS AllEmails
WHERE Email IS NOT NULL AND Email <> ''";
            // Dapper fills the value tuple from the two selected columns in order.
            var subscriptions = await scope.Connection.QueryAsync<(int subscriptionType, string email)>(new CommandDefinition(sqlCommand, transaction: scope.Transaction, cancellationToken: cancellationToken));
            return subscriptions?.ToList();
        }

        /// <summary>
        /// Removes subscriptions of every type that target this role; person and email rows are
        /// left alone.
        /// </summary>
        public void DeleteByRoleId(int id)
        {
            Log.Trace("{Id}", id);

            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute("DELETE FROM EmailSubscription WHERE RoleId = @id", new { id }, transaction: scope.Transaction);
            }
        }
    }
}
