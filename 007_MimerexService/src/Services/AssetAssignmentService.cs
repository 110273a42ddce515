/*
 * Runs two background email jobs for asset assignments: reminders asking people to confirm the
 * assets they hold, and notices to people whose assets were returned. Each job stops early when
 * email sending is not configured, when its setting is off, or when the standard sender address is
 * blank. Records are grouped by person, and each group gets its own database scope and
 * transaction. A failure for one person is written to the tenant diagnostics log, and the loop
 * moves on to the next person. Groups with any change in the last hour are skipped in that run,
 * and for returned assets a handover protocol PDF can be built by GetPdfAttachment and attached.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.AssetSettings;
using static Mimerex.API.AM.Model.Kind;
using Mimerex.API.AM.Model.Log;
using Mimerex.API.AM.Model.Print;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.Service.Models.AM.AssetCheck;
using Mimerex.Service.Providers.Interfaces;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;
using Rebex.Mail;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LogKind = Mimerex.API.AM.Model.Log.Kind;
using IPersonService = Mimerex.Service.Services.Interfaces.IPersonService;

namespace Mimerex.Service.Services
{
    /// <summary>
    /// Decides who gets mail and when. The API-level assignment service in the
    /// assetAssignmentService field supplies the settings and localized texts, replaces the
    /// placeholders and does the actual sending.
    /// </summary>
    public class AssetAssignmentService : ServiceBase, Interfaces.IAssetAssignmentService
    {
        private readonly IDbContext dbContext;
        private readonly IAssetAssignmentRepository assetAssignmentRepository;
        private readonly IPersonRepository personRepository;
        private readonly IPropertyService propertyService;
        private readonly IDateTimeProvider dateTimeProvider;
        private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;

        private readonly IPersonService personService;
        /// <summary>
        /// This is the API-level interface, not the one this class implements. It provides
        /// GetSettingsAsync, the localized messages, ReplaceMyAsset and SendMessage.
        /// </summary>
        private readonly API.AM.Service.Interfaces.IAssetAssignmentService assetAssignmentService;
        private readonly IObjectPrintService objectPrintService;
        private readonly IAMDocumentService amDocumentService;
        private readonly ISmtpService smtpService;

        public AssetAssignmentService(
            ILogger<AssetAssignmentService> logger,
            IDbContext dbContext,
            IAssetAssignmentRepository assetAssignmentRepository,
            IPersonRepository personRepository,
            IPropertyService propertyService,
            IDateTimeProvider dateTimeProvider,
            ITenantDiagnosticsLogService tenantDiagnosticsLogService,
            IPersonService personService,
            API.AM.Service.Interfaces.IAssetAssignmentService assetAssignmentService,
            IObjectPrintService objectPrintService,
            IAMDocumentService amDocumentService,
            ISmtpService smtpService)
            : base(logger)
        {
            this.dbContext = dbContext;
            this.assetAssignmentRepository = assetAssignmentRepository;
            this.personRepository = personRepository;
            this.propertyService = propertyService;
            this.dateTimeProvider = dateTimeProvider;
            this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;

            this.personService = personService;
            this.assetAssignmentService = assetAssignmentService;
            this.objectPrintService = objectPrintService;
            this.amDocumentService = amDocumentService;
            this.smtpService = smtpService;

        }

        /// <summary>
        /// Sends each responsible person at most one message per run. The message lists the assets
        /// they have not been reminded about since each asset's last change. It runs only when
        /// RequireReceptionConfirmation is set.
        /// </summary>
        public async Task RunUserConfirmAsync(CancellationToken cancellationToken)
        {
            logger.LogInformation("Starting Asset assignment - User confirmation notifications.");

            // Returns without logging and without reading settings, so nothing is marked as
            // notified.
            if (!smtpService.IsSendingEmailsConfigured())
            {
                return;
            }

            var settings = await assetAssignmentService.GetSettingsAsync(cancellationToken);
            if (settings.RequireReceptionConfirmation)
            {
                // Caps the asset names listed under one comment. For example, 13 assets sharing a
                // comment show 10 names followed by "... +(3)".
                int maxComments = 10;
                var senderAddress = propertyService.MimerexStandardSenderAddress;
                if (string.IsNullOrWhiteSpace(senderAddress))
                {
                    logger.LogWarning("Asset assignment - User confirmation notifications cannot be sent because message sender is not set.");
                    return;
                }

                // Records with ResponsiblePersonId 0 are dropped before grouping, so they never
                // produce a mail.
                var assetsToNotice = await assetAssignmentRepository.GetAllPendingAssetsAsync(cancellationToken);

                // Group by ResponsiblePersonId
                var assetsByPerson = assetsToNotice
                    .Where(aa => aa.ResponsiblePersonId != 0)
                    .GroupBy(aa => aa.ResponsiblePersonId);

                // The system person is recorded as the author of every notification log entry
                // written below.
                int systemPersonId = personService.GetSystem().iPersonId;

                foreach (var group in assetsByPerson)
                {
                    logger.LogDebug("Processing Asset assignment - User confirmation for person with ID: {PersonId}, assigned assets count: {AssetCount}.", group.Key, group.Count());

                    try
                    {
                        // Each person has a separate scope and transaction. Groups skipped below
                        // leave the scope through continue without CommitTransaction being called.
                        using (var scope = dbContext.GetScope())
                        {
                            scope.BeginTransaction();

                            bool skipGroup = false;
                            var assetsToNoticeForPerson = new List<AssignedAssetModel>();
                            var personId = group.Key;

                            // If no address is found, the log entries are still written and
                            // committed; only the send step is left out.
                            var personEmail = personRepository.GetPersonEmailAddress(personId);

                            CultureInfo userCulture = personService.GetCultureInfoOrDefaultFromId(personId);
                            // The message is loaded once per person, in that person's culture or
                            // the default culture, identified by its LCID.
                            MessageModel message = await assetAssignmentService.GetLocalizedUserConfirmMessageAsync(userCulture.LCID, cancellationToken);

                            foreach (var asset in group)
                            {
                                logger.LogTrace("Checking asset with Node ID: {NodeId} for notification eligibility.", asset.NodeId);

                                // An asset is included if it was never notified or has changed
                                // since its last notification. For example, changed at 10:00 and
                                // notified at 11:00 means it is left out; changed again at 12:00
                                // means it is included.
                                DateTime? lastNotification = await assetAssignmentRepository.LastNotificationAsync(asset.NodeId, LogKind.AssetUserConfirmNotification, KindCode.AssetAssignment, cancellationToken);
                                if (lastNotification == null || asset.ChangeDate > lastNotification)
                                {
                                    // add to notification list
                                    assetsToNoticeForPerson.Add(asset);
                                }

                                // Any asset changed within the last hour holds back the whole
                                // person. For example, at 14:00 a ChangeDate of 13:30 is later
                                // than 13:00, so the group is skipped. The break also discards
                                // assets already collected for this person.
                                if (asset.ChangeDate > dateTimeProvider.UtcNow.AddHours(-1))
                                {
                                    skipGroup = true;
                                    break;
                                }
                            }

                            // Persons whose assets were all notified after their last change are
                            // skipped as well.
                            if (skipGroup || assetsToNoticeForPerson.Count == 0)
                            {
                                logger.LogTrace("Skipping notification for person with ID: {PersonId} due to recent asset change or prior notification.", personId);
                                continue;
                            }

                            // log users' confirm notifications
                            foreach (var by in assetsToNoticeForPerson)
                            {
                                // Log entries are written before sending, inside the transaction,
                                // so the next run's LastNotificationAsync check sees these assets
                                // as notified once committed.
                                await assetAssignmentRepository.LogNotificationAsync(by.NodeId, systemPersonId, LogKind.AssetUserConfirmNotification, KindCode.AssetAssignment, cancellationToken);
                            }

                            // format comments
                            var comments = new StringBuilder();

                            // Assets are grouped by identical comment text. Assets without a
                            // comment are left out of the comment block but were still logged
                            // above.
                            var assetsByComment = assetsToNoticeForPerson
                                .Where(asset => !string.IsNullOrEmpty(asset.Comment))
                                .GroupBy(asset => asset.Comment);

                            // The first flag separates blocks with a line break only between
                            // blocks, not before the first one.
                            bool first = true;
                            foreach (var ev in assetsByComment)
                            {
                                if (!first)
                                {
                                    comments.Append("<br />");
                                }
                                first = false;

                                // The message text is HTML, so the comment and the node names are
                                // HTML-encoded before insertion.
                                comments.Append(System.Net.WebUtility.HtmlEncode(ev.First().Comment)); // asset.Comment is never null or empty
                                comments.Append("<br />&nbsp;- ");
                                // Each block is the comment on one line, followed by up to
                                // maxComments node names, each on its own line prefixed with
                                // "&nbsp;- ".
                                comments.Append(string.Join("<br />&nbsp;- ", ev.Take(maxComments).Select(asset => System.Net.WebUtility.HtmlEncode(asset.NodeName))));

                                // if too many assets, just skip them
                                if (ev.Count() > maxComments)
                                {
                                    // Shows how many names were left out, computed as the group
                                    // size minus maxComments.
                                    comments.AppendFormat("<br />&nbsp;... +({0})", ev.Count() - maxComments);
                                }
                            }

                            if (personEmail != null)
                            {
                                // When no asset has a comment, the placeholder is replaced with an
                                // empty string.
                                message.Text = message.Text.Replace("[$CommentForRecipient$]", comments.ToString());
                                message.Text = assetAssignmentService.ReplaceMyAsset(message.Text, message.MyAsset);

                                // Sent to the single address of this person, with no attachments.
                                assetAssignmentService.SendMessage(senderAddress, message.Subject, message.Text, new List<string> { personEmail }, null);
                            }

                            // Commit happens only after SendMessage returns. If sending throws,
                            // the catch below logs the error and the log entries are not
                            // committed.
                            scope.CommitTransaction();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches errors per person, so one failing person does not stop the
                        // remaining groups.
                        tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error during sending Asset assignment notifications to person with ID: {PersonId}.", group.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Mails each person from whom assets were returned, optionally with a handover protocol
        /// PDF. It runs only when SendNotificationOfReturnedAsset is set.
        /// </summary>
        public async Task RunAutoSendAsync(CancellationToken cancellationToken)
        {
            logger.LogInformation("Starting Asset assignment - Notifications for returned assets.");

            if (!smtpService.IsSendingEmailsConfigured())
            {
                return;
            }

            var settings = await assetAssignmentService.GetSettingsAsync(cancellationToken);
            if (settings.SendNotificationOfReturnedAsset)
            {
                // Materialized with ToList so grouping and the repeated group.First calls work on
                // one fetched list.
                var returnedAssets = (await assetAssignmentRepository.GetAllReturnedAssetsAsync(cancellationToken)).ToList();

                var senderAddress = propertyService.MimerexStandardSenderAddress;
                if (string.IsNullOrWhiteSpace(senderAddress))
                {
                    logger.LogWarning("Asset assignment - Notifications for returned assets cannot be sent because message sender is not set.");
                    return;
                }

                // Group by FromPersonId
                var returnedAssetsByPerson = returnedAssets.GroupBy(ra => ra.FromPersonId);

                // The system person is the author of the return notification log entries.
                int systemPersonId = personService.GetSystem().iPersonId;

                foreach (var group in returnedAssetsByPerson)
                {
                    logger.LogDebug("Processing Asset assignment - Returned Asset notifications for person with ID: {PersonId}, returned assets count: {AssetCount}.", group.Key, group.Count());

                    try
                    {
                        using (var scope = dbContext.GetScope())
                        {
                            scope.BeginTransaction();

                            bool skipGroup = false;
                            int fromPersonId = group.Key;

                            CultureInfo userCulture = personService.GetCultureInfoOrDefaultFromId(fromPersonId);
                            // The text is sent as returned; no placeholder replacement is done in
                            // this job.
                            MessageModel message = await assetAssignmentService.GetLocalizedAutoSendMessageAsync(userCulture.LCID, cancellationToken);

                            foreach (var assets in group)
                            {
                                logger.LogTrace("Checking returned asset with Node ID: {NodeId} for notification eligibility.", assets.NodeId);

                                // Uses the same one-hour rule as the confirmation job. Log entries
                                // for earlier assets in the group, written with the confirmation
                                // log kind and no kind code, are already made when a recent change
                                // triggers the skip, and the scope is then left without a commit.
                                if (assets.ChangeDate > dateTimeProvider.UtcNow.AddHours(-1))
                                {
                                    skipGroup = true;
                                    break;
                                }
                                // log assets' return notifications
                                await assetAssignmentRepository.LogNotificationAsync(assets.NodeId, systemPersonId, LogKind.AssetUserConfirmNotification, null, cancellationToken);
                            }

                            if (skipGroup)
                            {
                                logger.LogTrace("Skipping returned asset notification for person with ID: {PersonId} due to recent asset change.", fromPersonId);
                                continue;
                            }

                            // create attachment
                            Attachment att = null;
                            // A PDF is attached only when a print report template is configured;
                            // otherwise the mail goes out without an attachment.
                            if (settings.NotificationOfReturnedAssetPrintReportTemplateId.HasValue)
                            {
                                // The handing-over author is taken from the first record of the
                                // group.
                                var handoverProtocolModel = await assetAssignmentRepository.GetHandoverProtocolModelAsync(
                                    settings.NotificationOfReturnedAssetPrintReportTemplateId.Value, group.First().AuthorPersonId, fromPersonId, cancellationToken);

                                // A missing sequence id is passed as 0 to GetNewDocumentNumber.
                                var docNumber = objectPrintService.GetNewDocumentNumber(await assetAssignmentRepository.GetHandoverProtocolSequenceIdAsync(cancellationToken) ?? 0);
                                // Node ids are joined with commas, for example "12,15,40". The
                                // transfer date is the latest ChangeDate in the group, with the
                                // current UTC time as a fallback.
                                var pdfAttachment = GetPdfAttachment(handoverProtocolModel, docNumber, fromPersonId, string.Join(",", group.Select(g => g.NodeId)), group.MaxBy(g => g.ChangeDate)?.ChangeDate ?? dateTimeProvider.UtcNow);

                                // The file name is the document number plus ".pdf", with
                                // non-printable characters stripped and invalid file name
                                // characters replaced by '_'.
                                var pdfName = docNumber + ".pdf";
                                pdfName = pdfName.StripNonPrintableCharacters();
                                pdfName = pdfName.ReplaceInvalidFileNameChars('_');

                                // The stream is disposed when this block ends, after SetContent
                                // has been called with it.
                                using var ms = new MemoryStream(pdfAttachment);
                                att = new Attachment();
                                att.SetContent(ms, pdfName, System.Net.Mime.MediaTypeNames.Application.Pdf);
                            }
                            else
                            {
                                logger.LogInformation("Returned asset - NotificationOfReturnedAssetPrintReportTemplateId is not set, skipping PDF attachment.");
                            }

                            try
                            {
                                // The recipient is the FromPersonEmail of the group's first
                                // record. The attachment list is passed only when a PDF was built,
                                // and null otherwise.
                                assetAssignmentService.SendMessage(senderAddress, message.Subject, message.Text, new List<string> { group.First().FromPersonEmail }, att != null ? new List<Attachment> { att } : null);

                                // to avoid sending a lot of notifications delete all info about assets returned to this person
                                await assetAssignmentRepository.DeleteReturnedAssetsAsync(fromPersonId, cancellationToken);

                                // The commit covers both the log entries and the deletion of all
                                // returned-asset records for this person. If the send or the
                                // delete throws, nothing is committed.
                                scope.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                // Handles failures of sending or deleting. The outer catch handles
                                // earlier failures such as loading the message or building the
                                // PDF.
                                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error during sending Asset assignment notifications to person with ID: {PersonId}.", group.Key);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error during processing returned asset notification to person with ID: {PersonId}.", group.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a handover protocol print model, with the author as the handing-over user, the
        /// returning person as recipient, and empty organizations. It assembles the report HTML and
        /// converts it to PDF bytes through the print service.
        /// </summary>
        private byte[] GetPdfAttachment(HandoverProtocolModel handoverProtocolModel, string documentNumber, int fromPersonId, string nodeIds, DateTime transferDate)
        {
            var objectsPrintModel = new ObjectsPrintModel
            {
                DocumentNumber = documentNumber,
                FlagList = new()
                {
                    ObjectsPrintModel.Flag.HandingOverUserSign,
                    ObjectsPrintModel.Flag.HandingOverOrganization,
                    ObjectsPrintModel.Flag.HandingOverUserName,
                    ObjectsPrintModel.Flag.IssueDate,
                    ObjectsPrintModel.Flag.RecipientUserSign,
                    ObjectsPrintModel.Flag.RecipientUserName,
                    ObjectsPrintModel.Flag.RecipientOrganization
                },
                HandingOverUser = new PrintTemplateTransferObject
                {
                    ObjectId = handoverProtocolModel.AuthorNodeId.GetValueOrDefault(),
                    Name = handoverProtocolModel.AuthorName,
                    Location = handoverProtocolModel.AuthorLocation,
                    PersonalNumber = handoverProtocolModel.AuthorPersonalNumber
                },
                IssueDate = dateTimeProvider.UtcNow,
                NodeIds = nodeIds,
                RecipientUser = new PrintTemplateTransferObject
                {
                    ObjectId = handoverProtocolModel.FromNodeId.GetValueOrDefault(),
                    Name = handoverProtocolModel.FromName,
                    Location = handoverProtocolModel.FromLocation,
                    PersonalNumber = handoverProtocolModel.FromPersonalNumber
                },
                PersonId = fromPersonId,
                PersonName = handoverProtocolModel.FromName,
                PrintReportTemplateId = handoverProtocolModel.PrintReportTemplateId,
                PrintReportTemplateName = handoverProtocolModel.PrintReportTemplateName,
                PrintReportTemplateType = ObjectsPrintModel.PrintTemplateType.HandoverProtocol,

                HandingOverOrganization = new PrintTemplateTransferObject(),
                RecipientOrganization = new PrintTemplateTransferObject(),

                Text = "",
                TransferDate = transferDate,
            };

            // Item1 of the returned tuple is the assembled HTML passed to the converter.
            var assembledReport = objectPrintService.AssemblePrintReport(objectsPrintModel, false);
            // The conversion is recorded as a new document confirmed automatically. The
            // recipient's node is the source object, and the file goes into the current person's
            // first document folder.
            var convert = new GeneratePdfModel
            {
                CreatorId = objectsPrintModel.PersonId,
                Html = assembledReport.Item1,
                DocumentNumber = objectsPrintModel.DocumentNumber,
                IssuedDate = objectsPrintModel.IssueDate,
                GenerateNewDocument = true,
                HandingOverUserName = objectsPrintModel.HandingOverUser?.Name,
                ObjectIds = objectsPrintModel.NodeIds,
                PrintTemplateType = objectsPrintModel.PrintReportTemplateType,
                Invalidated = false,
                TransferConfirmType = (int)ObjectsPrintModel.TransferConfirmType.Automatically,
                SourceObjectId = objectsPrintModel.RecipientUser.ObjectId,
                DocumentFolderId = GetFirstDocumentFolder()
            };

            return objectPrintService.HtmlToPdfConverter(convert);
        }

        /// <summary>
        /// Returns the id of the first folder listed for the current person, or 0 when there is
        /// none.
        /// </summary>
        private int GetFirstDocumentFolder()
        {
            var folders = amDocumentService.GetDocumentFoldersForCurrentPerson();
            return folders.FirstOrDefault()?.id ?? 0;
        }
    }
}
