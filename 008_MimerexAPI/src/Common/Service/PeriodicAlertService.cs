/*
 * Runs one periodic alert: it executes the alert's SQL query against either the given database or
 * the analytical one, groups the returned rows into emails and queues them with an optional CSV
 * attachment. SendAsync is the entry point and records the outcome on the alert. It calls
 * ProcessQueryAndSendAlertsAsync, which opens and closes the shared injected connection and then
 * hands the grouped rows to SendAlerts. SendAlerts queues every message inside one database scope
 * transaction. LastSent is stamped after every completed run, including runs whose query returns
 * no rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Context.DB;
using Mimerex.Global;
using Microsoft.Data.SqlClient;
using Rebex.Mail;
using MailMessage = Rebex.Mail.MailMessage;
using Attachment = Rebex.Mail.Attachment;
using Rebex.Mime;

namespace Mimerex.API.Common.Service
{
    internal class PeriodicAlertService : ServiceBase, IPeriodicAlertService
    {
        private readonly IDbContext dbContext;
        private readonly IPeriodicAlertRepository periodicAlertRepository;
        private readonly ISmtpService smtpService;
        private readonly IPropertyRepository propertyRepository;
        private readonly INotificationHelperService notificationHelperService;
        private readonly IMailQueueService mailQueueService;
        private readonly IDbConnection dbConnection;
        private readonly IDbRepository dbRepository;

        /// <summary>
        /// Caps the addresses per To, Cc and Bcc field in one queued message; for example, 120 To
        /// addresses become chunks of 50, 50 and 20.
        /// </summary>
        private readonly int recipientsChunkSize = 50;
        /// <summary>
        /// Columns every query row must carry; they are also passed to GetDataTableHtml when the
        /// row table is built.
        /// </summary>
        private readonly List<string> systemColumns = new List<string>() {"From", "To", "Cc", "Bcc", "Subject", "Text"};


        public PeriodicAlertService(IDbContext dbContext,
            IPeriodicAlertRepository periodicAlertRepository, ISmtpService smtpService, IPropertyRepository propertyRepository, INotificationHelperService notificationHelperService, IMailQueueService mailQueueService, IDbConnection dbConnection, IDbRepository dbRepository)
        {
            this.dbContext = dbContext;
            this.periodicAlertRepository = periodicAlertRepository;
            this.smtpService = smtpService;
            this.propertyRepository = propertyRepository;
            this.notificationHelperService = notificationHelperService;
            this.mailQueueService = mailQueueService;
            this.dbConnection = dbConnection;
            this.dbRepository = dbRepository;
        }

        /// <summary>
        /// A null alert or unconfigured SMTP returns silently, leaving LastSent and the stored
        /// error untouched; any other failure is recorded on the alert and rethrown to the caller.
        /// </summary>
        public async Task SendAsync(PeriodicAlert? periodicAlert, string connectionString, CancellationToken cancellationToken)
        {
            Log.Trace("{Id}", periodicAlert?.id);
            
            if (periodicAlert == null || !smtpService.IsSendingEmailsConfigured())
            {
                return;
            }

            try
            {
                await ProcessQueryAndSendAlertsAsync(periodicAlert, connectionString, cancellationToken);

                await RemoveErrorMessageAsync(periodicAlert);
            }
            catch (Exception e)
            {
                await LogErrorMessageAsync(periodicAlert, e.Message);
                throw;
            }
        }

        private async Task ProcessQueryAndSendAlertsAsync(PeriodicAlert periodicAlert, string connectionString, CancellationToken cancellationToken)
        {
            // The analytical database is used only when both the global property and the alert's
            // own flag are set.
            var useAnalyticalDb = (bool)propertyRepository.AnalysisEnabled.Value! && periodicAlert.RunOverAnalyticalDatabase;
            // The builder keeps every other setting of the passed connection string, so only the
            // catalog and server are swapped.
            var dbConnectionString = new SqlConnectionStringBuilder(connectionString);
            if (useAnalyticalDb)
            {
                dbConnectionString.InitialCatalog = propertyRepository.AnalysisDatabase.Value;
                dbConnectionString.DataSource = propertyRepository.AnalysisServer.Value;
            }
            
            // The injected connection is shared state, and its connection string is overwritten on
            // every run.
            dbConnection.ConnectionString = dbConnectionString.ConnectionString;

            IEnumerable<dynamic>? entities;
            
            try
            {
                dbConnection.Open();
                // The transaction is committed at once; with SqlClient the isolation level it set
                // stays on the session, so the following query reads uncommitted data.
                dbConnection.BeginTransaction(IsolationLevel.ReadUncommitted).Commit();
                // The analytical database gets a timeout of 600 instead of 30.
                entities = await periodicAlertRepository
                    .QueryAsyncOnSpecificConnection(dbConnection, periodicAlert.SqlQuery, useAnalyticalDb ? 600 : 30, cancellationToken);
            }
            finally
            {
                // Closing in finally releases the connection even when the query throws or is
                // cancelled.
                dbConnection.Close();
            }

            // An empty result is a normal outcome: no mail is sent, but the run still counts as
            // done.
            if (entities == null || !entities.Any())
            {
                await SetLastSentToNow(periodicAlert);
                return;
            }
                
            // Query must contain all system columns, otherwise we don't know senders, recipients and email content
            foreach (var requiredColumn in systemColumns)
            {
                // Only the first row is checked, because all rows of one query share the same
                // columns.
                if (!DynamicHasProperty(entities.First(), requiredColumn))
                {
                    throw new PeriodicAlertException($"Periodic alert \"{periodicAlert.Name}\" was not send because the query doesn't contain all required columns. \"{requiredColumn}\" is missing.");
                }
            }

            // Rows with equal values in all six system columns collapse into one email; for
            // example, three rows with the same To and Subject plus one with another To give two
            // emails whose Data holds 3 and 1 rows.
            var emailGroups = entities.GroupBy(row => new
            {
                From = row.From,
                To = row.To,
                Cc = row.Cc,
                Bcc = row.Bcc,
                Subject = row.Subject,
                Text = row.Text
            }).Select(g => new PeriodicAlertEmail
            {
                From = g.Key.From,
                To = g.Key.To,
                Cc = g.Key.Cc,
                Bcc = g.Key.Bcc,
                Subject = g.Key.Subject,
                Text = g.Key.Text,
                Data = g.ToList()
            });

            // Messages are only queued here, so this call does not wait for delivery.
            SendAlerts(periodicAlert, emailGroups, cancellationToken);

            // This also runs when cancellation ended the send loop early, so a partly queued alert
            // is still stamped as sent.
            await SetLastSentToNow(periodicAlert);
        }

        private async Task SetLastSentToNow(PeriodicAlert periodicAlert)
        {
            periodicAlert.LastSent = DateTime.UtcNow;
            await periodicAlertRepository.UpdateAsync(periodicAlert);
        }

        private bool DynamicHasProperty(dynamic item, string propertyName)
        {
            // Expects each dynamic row to implement IDictionary<string, object> so that columns
            // can be looked up by name.
            return (item as IDictionary<string, object>)!.ContainsKey(propertyName);
        }

        private void SendAlerts(PeriodicAlert periodicAlert, IEnumerable<PeriodicAlertEmail> groups, CancellationToken cancellationToken)
        {
            // Every message queued for this alert shares this transaction, which is committed only
            // after the loop.
            using var scope = dbContext.GetScope();
            
            scope.BeginTransaction();

            // Global settings are read once, before the loop, and reused for each email.
            var standardSenderAddress = propertyRepository.MimerexStandardSenderAddress.Value!;

            var defaultTimeZone = propertyRepository.DefaultTimeZone.Value;

            var dateTimeFormatting = dbRepository.GetCultureInfo().DateTimeFormat;

            foreach (var alertEmail in groups)
            {
                // Cancellation is checked between emails; messages already queued stay queued, and
                // the transaction is still committed.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                
                var message = new MailMessage();
                // Both headers mark the message as automatically generated.
                message.Headers.Add("Auto-Submitted", "auto-generated");
                message.Headers.Add("X-Mimerex-Auto-Submitted", "auto-generated");

                if (string.IsNullOrEmpty(alertEmail.From))
                {
                    alertEmail.From = standardSenderAddress;
                }

                try
                {
                    message.From = notificationHelperService.TryMailAddress(alertEmail.From);
                }
                catch (Exception)
                {
                    // One invalid sender aborts the whole alert; the exception reaches SendAsync,
                    // which stores the message.
                    throw new PeriodicAlertException($"Periodic alert \"{periodicAlert.Name}\" was not send because sender address \"{alertEmail.From}\" is invalid.");
                }
                
                message.Subject = alertEmail.Subject;

                var mailContent = "";
                mailContent = notificationHelperService.GetClearHtmlHead();
                mailContent += "<div class=\"msgbodyform\">" + alertEmail.Text + "</div>";
                mailContent += "<br /><br />";
                mailContent += alertEmail.GetDataTableHtml(systemColumns, defaultTimeZone, dateTimeFormatting);
                mailContent += notificationHelperService.GetHtmlEnd();
                // Line breaks are stripped from the assembled HTML before it goes into the
                // message.
                mailContent = mailContent.Replace("\r\n", "");
                notificationHelperService.AddContentToEmail(ref message, null, mailContent);

                using var memoryStream = new MemoryStream();
                using var writer = new CsvWriter(memoryStream, Encoding.UTF8);

                // A CSV is attached only when the alert asks for one and the group has both a
                // header and rows.
                if (periodicAlert.AttachCSV && alertEmail.CsvHeader.Any() && alertEmail.CsvRows.Any())
                {
                    // The UTF-8 byte order mark is written first so that readers of the file can
                    // detect its encoding.
                    memoryStream.Write(Encoding.UTF8.GetPreamble(), 0, Encoding.UTF8.GetPreamble().Length);
                    
                    writer.WriteHeaders(alertEmail.CsvHeader);
                    writer.WriteRows(alertEmail.CsvRows);
                    writer.Flush();
                    // After flushing, the stream is rewound so SetContent reads the CSV from its
                    // start.
                    memoryStream.Seek(0, SeekOrigin.Begin);

                    var at = new Attachment { Options = MimeOptions.UniqueBoundaries };
                    at.SetContent(memoryStream, GetCsvAttachmentName(periodicAlert.id), "text/plain");
                    message.Attachments.Add(at);
                }

                // Each field is split, deduplicated and cut into chunks of recipientsChunkSize.
                var recipientsChunksTo = GetRecipientsList(alertEmail.To).ToChunks(recipientsChunkSize).ToList();
                var recipientsChunksCc = GetRecipientsList(alertEmail.Cc).ToChunks(recipientsChunkSize).ToList();
                var recipientsChunksBcc = GetRecipientsList(alertEmail.Bcc).ToChunks(recipientsChunkSize).ToList();

                // The non-short-circuit | refills all three fields on every pass, and the same
                // message is queued with new recipients. For example, with 120 To, 10 Cc and no
                // Bcc addresses, pass 1 sends To 50 and Cc 10. Pass 2 sends To 50 with Cc empty,
                // pass 3 sends To 20, and pass 4 returns false everywhere and ends the loop.
                while (WriteRecipientsAndRemove(message.To, recipientsChunksTo) | WriteRecipientsAndRemove(message.CC, recipientsChunksCc) | WriteRecipientsAndRemove(message.Bcc, recipientsChunksBcc))
                {
                    mailQueueService.Queue(message);
                }
            }

            scope.CommitTransaction();
        }

        /// <summary>
        /// Clears the field first, so an exhausted list leaves that header empty. It returns true
        /// while a chunk remained and removes the consumed front chunk. Addresses that
        /// TryMailAddress rejects are skipped silently.
        /// </summary>
        private bool WriteRecipientsAndRemove(Rebex.Mime.Headers.MailAddressCollection addrCol, List<IEnumerable<string>> recipients)
        {
            addrCol.Clear();
            if (recipients == null || !recipients.Any())
            {
                return false;
            }

            var recipient = recipients.First();
            foreach (var email in recipient)
            {
                try
                {
                    addrCol.Add(notificationHelperService.TryMailAddress(email));
                }
                catch (Exception)
                {
                }
            }

            recipients.RemoveAt(0);

            return true;
        }

        private List<string> GetRecipientsList(string? rec)
        {
            if (!string.IsNullOrEmpty(rec))
            {
                // Entries are split on semicolons as written, without trimming, and exact
                // duplicates are dropped.
                return rec.Split(";").Distinct().ToList();
            }
            else
            {
                return new List<string>();
            }
        }

        private string GetCsvAttachmentName(int alertId)
        {
            // Uses the local date, giving names such as "7 (dd-MM-yyyy).csv" for alert 7.
            return $"{alertId} ({DateTime.Now:dd-MM-yyyy}).csv";
        }
        
        private async Task LogErrorMessageAsync(PeriodicAlert periodicAlert, string message)
        {
            // The stored error is prefixed with the local time of the failure.
            await periodicAlertRepository.UpdateErrorMessageAsync(periodicAlert.id, $"{DateTime.Now} {message}");
        }

        private async Task RemoveErrorMessageAsync(PeriodicAlert periodicAlert)
        {
            // Writing null clears the error left by an earlier failed run.
            await periodicAlertRepository.UpdateErrorMessageAsync(periodicAlert.id, null);
        }
    }
}
