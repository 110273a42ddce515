/*
 * Backs a mail queue kept in the MailMessage table. One method picks the next due message and
 * another reads its EML bytes; after that the message is either deleted or marked with a failed
 * attempt. SendAttempts and LastAttemptTime decide retries: a message stops being picked once its
 * attempts reach the caller's maximum, and from then on it is counted as unsent. SMTP credentials
 * are read from tSmtp. Each method opens its own scope from the context.
 */
using Mimerex.Context.DB;
using Mimerex.Service.Models.Common.Email;
using Mimerex.Service.Repository.Interfaces;
using Dapper;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Repository
{
    public class MailSenderRepository : RepositoryBase, IMailSenderRepository
    {
        private readonly IDbContext dbContext;

        public MailSenderRepository(ILogger<MailSenderRepository> logger, IDbContext dbContext) : base(logger)
        {
            this.dbContext = dbContext;
        }

        /// <summary>
        /// A message is due when its attempts are below the maximum and it was either never tried
        /// or the retry interval has passed in UTC. For example, with max 3 and interval 10, a
        /// message tried twice 12 minutes ago is due, and one tried 3 times never is. The order is
        /// Priority first, then fewest attempts, then oldest attempt, then lowest id. When no row
        /// matches, Dapper returns default(int), so an empty queue yields 0.
        /// </summary>
        public async Task<int> GetFirstMailIdInQueueAsync(int mailSendMaxAttempts, int mailSendRetryIntervalMinutes, CancellationToken cancellationToken)
        {
            logger.LogTrace("{MailSendMaxAttempts}, {MailSendRetryIntervalMinutes}", mailSendMaxAttempts, mailSendRetryIntervalMinutes);
            using var scope = dbContext.GetScope();
            const string sql = """
                select top 1 id
                    from MailMessage
                    where SendAttempts < @mailSendMaxAttempts
                    and (LastAttemptTime is null or dateadd(mi, @mailSendRetryIntervalMinutes, LastAttemptTime)<getutcdate())
                    ORDER BY Priority DESC, SendAttempts ASC, LastAttemptTime ASC, id ASC
                """;
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(
                sql,
                parameters: new { mailSendMaxAttempts, mailSendRetryIntervalMinutes },
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));
        }

        /// <summary>
        /// The columns are aliased to the model's property names. With no row in tSmtp the result
        /// is null, and with several rows the first one returned is used, since there is no ORDER
        /// BY.
        /// </summary>
        public async Task<SendEmailCredentialsModel?> GetSmptCredentialsAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryFirstOrDefaultAsync<SendEmailCredentialsModel>(new CommandDefinition(
                "SELECT sSmtpLogin as LoginEmail, sSmtpPswd as Password, ClientId, TenantId, ClientSecret FROM tSmtp",
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Counts the messages that have used up their attempts. These are exactly the messages the
        /// queue query above no longer selects.
        /// </summary>
        public async Task<int> GetUnsentMailCountAsync(int mailSendMaxAttempts, CancellationToken cancellationToken)
        {
            logger.LogTrace("{MailSendMaxAttempts}", mailSendMaxAttempts);
            using var scope = dbContext.GetScope();
            return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(
                "SELECT COUNT (*) FROM MailMessage WHERE SendAttempts >= @mailSendMaxAttempts",
                parameters: new { mailSendMaxAttempts },
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Returns null when no message has this id.
        /// </summary>
        public async Task<byte[]?> GetEmlFromMailAsync(int messageId, CancellationToken cancellationToken)
        {
            logger.LogTrace("{MessageId}", messageId);
            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryFirstOrDefaultAsync<byte[]?>(new CommandDefinition(
                "SELECT EmlMail FROM MailMessage WHERE id = @messageId",
                parameters: new { messageId },
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Deleting an id that is already gone affects zero rows and raises no error.
        /// </summary>
        public async Task DeleteMailAsync(int messageId, CancellationToken cancellationToken)
        {
            logger.LogTrace("{MessageId}", messageId);
            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(new CommandDefinition(
                "DELETE FROM MailMessage WHERE id = @messageId",
                parameters: new { messageId },
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Stamps the attempt in UTC so that it lines up with the getutcdate() check in the queue
        /// query. Incrementing SendAttempts here is what eventually moves a failing message out of
        /// the queue and into the unsent count.
        /// </summary>
        public async Task UpdateUnsentMailAsync(int messageId, string errorMessage, CancellationToken cancellationToken)
        {
            logger.LogTrace("{MessageId}, {ErrorMessage}", messageId, errorMessage);
            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(new CommandDefinition(
                """
                UPDATE MailMessage
                SET LastAttemptTime = GETUTCDATE(),
                SendAttempts = SendAttempts + 1,
                LastErrorMsg = @errorMessage
                WHERE id = @messageId
                """,
                parameters: new { messageId, errorMessage },
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));
        }
    }
}
