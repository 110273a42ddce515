/*
 * Sends two kinds of scheduled asset-assignment emails. RunUserConfirmAsync, when settings require
 * reception confirmation, groups pending assets by responsible person, logs a notification for
 * each new or changed asset and mails a localized message that lists the assets' comments.
 * RunAutoSendAsync, when returned-asset notifications are enabled, groups returned assets by the
 * person they came from, logs each asset, optionally attaches a PDF handover protocol built by
 * GetPdfAttachment, sends the mail and then deletes that person's returned-asset entries. Each
 * person's group runs in its own database scope and transaction, and an exception is logged before
 * the loop moves on to the next person. A group with any asset changed in the last hour is left
 * without commit.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.Service.HelperExtensions;
using Mimerex.Service.Providers;
using Mimerex.Service.Repository;
using Mimerex.Service.Constants;
using Microsoft.Extensions.Logging;
using Rebex.Mail;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Implementation;

/// <summary>
/// Service for managing the sending of notifications related to asset assignment, reception confirmation, and returns
/// </summary>
public class AssetAssignmentService : ServiceBase, IAssetAssignmentService
{
	private readonly IDbContext dbContext;
	private readonly IAssetAssignmentRepository assetAssignmentRepository;
	private readonly IPersonRepository personRepository;
	private readonly IPropertyService propertyService;
	private readonly IDateTimeProvider dateTimeProvider;
	private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;

	private readonly IPersonService personService;
	/// <summary>
	/// Has the same interface name as the one this class implements, so it is written fully
	/// qualified; it supplies settings, localized messages, placeholder replacement and mail
	/// sending.
	/// </summary>
	private readonly Mimerex.API.AM.Service.IAssetAssignmentService assetAssignmentService;
	private readonly Mimerex.API.AM.Service.IObjectPrintService objectPrintService;
	private readonly Mimerex.API.AM.Service.IAMDocumentService amDocumentService;

	public AssetAssignmentService(ILogger<AssetAssignmentService> logger, IDbContext dbContext,
		IAssetAssignmentRepository assetAssignmentRepository, IPersonRepository personRepository,
		IPropertyService propertyService, IDateTimeProvider dateTimeProvider,
		ITenantDiagnosticsLogService tenantDiagnosticsLogService,
		IPersonService personService, Mimerex.API.AM.Service.IAssetAssignmentService assetAssignmentService,
		Mimerex.API.AM.Service.IObjectPrintService objectPrintService,
		Mimerex.API.AM.Service.IAMDocumentService amDocumentService)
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
	}

	/// <summary>
	/// Handles group-based notifications when reception confirmation is required
	/// </summary>
	public async Task RunUserConfirmAsync(CancellationToken cancellationToken)
	{
		Logger.LogInformation("Starting Asset Assignment - User Confirmation notifications.");
		AssetAssignmentSettings settings = await assetAssignmentService.GetSettingsAsync(cancellationToken);
		if (settings.RequireReceptionConfirmation)
		{
			string senderAddress = propertyService.MimerexStandardSenderAddress;
			// At most this many asset names are listed under one comment; the rest are summarized
			// as a count.
			int maxComments = 10;

			var assignedAssets = await assetAssignmentRepository.GetAllPendingAssetsAsync(cancellationToken);
			// Assets whose ResponsiblePersonId is 0 are dropped here, so they never get a
			// confirmation notification.
			var assetsByGroup = assignedAssets.Where(aa => aa.ResponsiblePersonId != 0)
				.GroupBy(aa => aa.ResponsiblePersonId);
			// The system person is recorded as the author of every notification log entry written
			// below.
			int systemPersonId = personService.GetSystem().iPersonId;
			foreach (var group in assetsByGroup)
			{
				Logger.LogDebug("Processing Asset Assignment - User Confirmation for person with ID: {PersonId}, assigned assets count: {AssetCount}.", group.Key, group.Count());
				try
				{
					// Each person gets a separate scope and transaction, so log entries and the
					// mail for one group are committed together, and a failure in one group does
					// not stop the others.
					using var scope = dbContext.GetScope();
					scope.BeginTransaction(null, false);

					bool skipGroup = false;
					List<Mimerex.Service.Models.AM.AssetCheck.AssignedAssetModel> assetsToNotice = new();
					int personId = group.Key;
					// The address may be null; the notifications are then still logged and
					// committed, but no mail is sent.
					string personEmail = personRepository.GetPersonEmailAddress(personId);
					CultureInfo cultureInfo = personService.GetCultureInfoOrDefaultFromId(personId);
					Mimerex.API.AM.Model.AssetSettings.MessageModel message = await assetAssignmentService.GetLocalizedUserConfirmMessageAsync(cultureInfo.LCID, cancellationToken);
					foreach (var asset in group)
					{
						Logger.LogTrace("Checking asset with Node ID: {NodeId} for notification eligibility.", asset.NodeId);
						// An asset qualifies if it was never notified with this kind and code, or
						// if it changed after the last such notification.
						DateTime? myLastNotification = await assetAssignmentRepository.LastNotificationAsync(asset.NodeId,
							Mimerex.API.AM.Model.Log.Kind.Assets_Notification, Mimerex.API.AM.Model.Kind.KindCode.Assets_Notification_AssetReceptionWaitConfirm, cancellationToken);
						if (myLastNotification is null || asset.ChangeDate > myLastNotification)
						{
							assetsToNotice.Add(asset);
						}

						// One asset changed within the last hour aborts the whole group, including
						// assets already collected. For example, with now at 10:00 and a
						// ChangeDate of 09:30, nothing is logged or sent for this person on this
						// run.
						if (asset.ChangeDate > dateTimeProvider.UtcNow.AddHours(-1))
						{
							skipGroup = true;
							break;
						}
					}
					// The continue leaves without CommitTransaction, just as it does when every
					// asset was already notified.
					if (skipGroup || !assetsToNotice.Any())
					{
						Logger.LogTrace("Skipping notification for person with ID: {PersonId} due to recent asset change or prior notification.", personId);
						continue;
					}

					// The log entries are written before sending, but the commit only happens
					// after SendMessage returns, so a throwing send leaves them uncommitted.
					foreach (var by in assetsToNotice)
					{
						await assetAssignmentRepository.LogNotificationAsync(by.NodeId, systemPersonId,
							Mimerex.API.AM.Model.Log.Kind.Assets_Notification, Mimerex.API.AM.Model.Kind.KindCode.Assets_Notification_AssetReceptionWaitConfirm, cancellationToken);
					}

					var comment = new StringBuilder();
					// Assets are grouped by identical comment text. Three assets with comment
					// "Check cable" named A, B and C give "Check cable<br />&nbsp;- A<br />&nbsp;-
					// B<br />&nbsp;- C"; with 12 such assets, only ten names are shown, followed
					// by "<br />&nbsp;... +(2)".
					var commentGroups = assetsToNotice.Where(asset => !string.IsNullOrEmpty(asset.Comment))
						.GroupBy(asset => asset.Comment);
					var first = true;
					foreach (var commentGroup in commentGroups)
					{
						// Separates one comment group from the next with a line break, with none
						// before the first.
						if (!first)
						{
							comment.Append("<br />");
						}
						first = false;
						// Comment text and node names are HTML-encoded because they are inserted
						// into the HTML mail body.
						comment.Append(WebUtility.HtmlEncode(commentGroup.First().Comment));
						comment.Append("<br />&nbsp;- ");
						comment.Append(string.Join("<br />&nbsp;- ", commentGroup.Take(maxComments).Select(asset => WebUtility.HtmlEncode(asset.NodeName))));
						if (commentGroup.Count() > maxComments)
						{
							comment.AppendFormat("<br />&nbsp;... +({0})", commentGroup.Count() - maxComments);
						}
					}

					if (personEmail != null)
					{
						// The message was fetched for this group before this edit, so the replaced
						// text applies only to this person's mail.
						message.Text = message.Text.Replace("[$CommentForRecipient$]", comment.ToString());
						message.Text = assetAssignmentService.ReplaceMyAsset(message.Text, message.MyAsset);
						assetAssignmentService.SendMessage(senderAddress, message.Subject, message.Text, new List<string> { personEmail }, null);
					}
					scope.CommitTransaction();
				}
				catch (Exception ex)
				{
					tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error during sending Asset assignment notifications to person with ID: {PersonId}.", group.Key);
				}
			}
		}
	}

	/// <summary>
	/// Handles group-based notifications when automatic sending of a report on returned assets is enabled
	/// </summary>
	public async Task RunAutoSendAsync(CancellationToken cancellationToken)
	{
		Logger.LogInformation("Starting Asset Assignment - Notifications for returned assets.");
		AssetAssignmentSettings settings = await assetAssignmentService.GetSettingsAsync(cancellationToken);
		if (settings.SendNotificationOfReturnedAsset)
		{
			// Materialized once so that the grouping and later enumerations all work on the same
			// list.
			var returnedAssets = (await assetAssignmentRepository.GetAllReturnedAssetsAsync(cancellationToken)).ToList();
			string senderAddress = propertyService.MimerexStandardSenderAddress;
			// Grouped by the person the assets came from, and the mail goes to the FromPersonEmail
			// of the group's first asset.
			var assetsByRecipient = returnedAssets.GroupBy(ra => ra.FromPersonId);
			int systemPersonId = personService.GetSystem().iPersonId;
			foreach (var group in assetsByRecipient)
			{
				Logger.LogDebug("Processing Asset Assignment - Returned Asset notifications for person with ID: {PersonId}, returned assets count: {AssetCount}.",
					group.Key, group.Count());
				try
				{
					using var scope = dbContext.GetScope();
					scope.BeginTransaction(null, false);

					bool skipGroup = false;
					int fromPersonId = group.Key;
					CultureInfo cultureInfo = personService.GetCultureInfoOrDefaultFromId(fromPersonId);
					Mimerex.API.AM.Model.AssetSettings.MessageModel message = await assetAssignmentService.GetLocalizedAutoSendMessageAsync(cultureInfo.LCID, cancellationToken);
					foreach (var asset in group)
					{
						Logger.LogTrace("Checking returned asset with Node ID: {NodeId} for notification eligibility.", asset.NodeId);
						// Assets before the recent one have already been logged in this
						// transaction, which is then left without commit by the continue below.
						if (asset.ChangeDate > dateTimeProvider.UtcNow.AddHours(-1))
						{
							skipGroup = true;
							break;
						}
						// Unlike the confirmation run, this notification is logged with a null
						// kind code.
						await assetAssignmentRepository.LogNotificationAsync(asset.NodeId, systemPersonId,
							Mimerex.API.AM.Model.Log.Kind.Assets_Notification, null, cancellationToken);
					}
					if (skipGroup)
					{
						Logger.LogTrace("Skipping returned asset notification for person with ID: {PersonId} due to recent asset change.", fromPersonId);
						continue;
					}

					// The attachment is created only when a template is configured; otherwise the
					// message is sent without one.
					Attachment att = null;
					if (settings.NotificationOfReturnedAssetPrintReportTemplateId != null)
					{
						//Get the handover protocol data for the print template
						var handoverProtocolModel = await assetAssignmentRepository.GetHandoverProtocolModelAsync(
							settings.NotificationOfReturnedAssetPrintReportTemplateId.Value, group.First().AuthorPersonId, fromPersonId, cancellationToken);

						//Create a new DocumentNumber
						int? handoverProtocolSequenceId = await assetAssignmentRepository.GetHandoverProtocolSequenceIdAsync(cancellationToken);
						// A missing sequence id is passed as 0. The PDF gets the group's node ids
						// joined with commas (for example "12,15,40") and, as transfer date, the
						// latest ChangeDate in the group, falling back to the current UTC time.
						string documentNumber = objectPrintService.GetNewDocumentNumber(handoverProtocolSequenceId ?? 0);

						//Generate PDF attachment with the handover protocol
						var pdfAttachment = GetPdfAttachment(handoverProtocolModel, documentNumber, fromPersonId,
							string.Join(",", group.Select(g => g.NodeId)), group.MaxBy(g => g.ChangeDate)?.ChangeDate ?? dateTimeProvider.UtcNow);
						// The attachment file is named after the document number, for example "X"
						// gives "X.pdf".
						string fileName = documentNumber + ".pdf";
						using var ms = new MemoryStream(pdfAttachment);
						att = new Attachment();
						att.SetContent(ms, fileName, "application/pdf");
					}
					else
					{
						Logger.LogInformation("Returned Asset - NotificationOfReturnedAssetPrintReportTemplateId is not set, skipping PDF attachment.");
					}

					// This inner try logs a failed send separately; SendMessage must succeed
					// before the returned-asset entries are deleted and before anything is
					// committed.
					try
					{
						assetAssignmentService.SendMessage(senderAddress, message.Subject, message.Text, new List<string> { group.First().FromPersonEmail }, att != null ? new List<Attachment> { att } : null);
						// Deletion joins the notification logs in the same transaction and is
						// committed only together with them.
						await assetAssignmentRepository.DeleteReturnedAssetsAsync(fromPersonId, cancellationToken);
						scope.CommitTransaction();
					}
					catch (Exception ex)
					{
						tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error during sending Asset assignment notifications to person with ID: {PersonId}.", group.Key);
					}
				}
				catch (Exception ex)
				{
					// Catches failures while preparing the group, such as loading the message or
					// building the PDF.
					tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error during processing returned asset notification to person with ID: {PersonId}.", group.Key);
				}
			}
		}
	}

	/// <summary>
	/// Maps the handover model into a print model, where the author is the handing-over user and
	/// the "From" person is the recipient user, assembles the report HTML and converts it to PDF
	/// bytes. A missing node id on either person becomes ObjectId 0.
	/// </summary>
	private byte[] GetPdfAttachment(Mimerex.Service.Models.AM.AssetCheck.HandoverProtocolModel handoverProtocolModel,
		string documentNumber, int fromPersonId, string nodeIds, DateTime transferDate)
	{
		var printModel = new Mimerex.API.AM.Model.Print.ObjectsPrintModel()
		{
			DocumentNumber = documentNumber,
			FlagList = new() {
				Mimerex.API.AM.Model.Print.ObjectsPrintModel.Flag.ConnectCompany,
				Mimerex.API.AM.Model.Print.ObjectsPrintModel.Flag.ConnectLocation,
				Mimerex.API.AM.Model.Print.ObjectsPrintModel.Flag.ConnectUser,
				Mimerex.API.AM.Model.Print.ObjectsPrintModel.Flag.SourceCompany,
				Mimerex.API.AM.Model.Print.ObjectsPrintModel.Flag.SourceLocation,
				Mimerex.API.AM.Model.Print.ObjectsPrintModel.Flag.SourceUser,
				Mimerex.API.AM.Model.Print.ObjectsPrintModel.Flag.TransferDate
			},
			HandingOverUser = new()
			{
				ObjectId = handoverProtocolModel.AuthorNodeId ?? 0,
				Name = handoverProtocolModel.AuthorName,
				Location = handoverProtocolModel.AuthorLocation,
				PersonalNumber = handoverProtocolModel.AuthorPersonalNumber
			},
			IssueDate = dateTimeProvider.UtcNow,
			NodeIds = nodeIds,
			RecipientUser = new()
			{
				ObjectId = handoverProtocolModel.FromNodeId ?? 0,
				Name = handoverProtocolModel.FromName,
				Location = handoverProtocolModel.FromLocation,
				PersonalNumber = handoverProtocolModel.FromPersonalNumber
			},
			PersonId = fromPersonId,
			PersonName = handoverProtocolModel.FromName,
			PrintReportTemplateId = handoverProtocolModel.PrintReportTemplateId,
			PrintReportTemplateName = handoverProtocolModel.PrintReportTemplateName,
			PrintReportTemplateType = Mimerex.API.AM.Model.Print.ObjectsPrintModel.PrintTemplateType.HandoverProtocol_AssetMove,
			HandingOverOrganization = new(),
			RecipientOrganization = new(),
			Text = "",
			TransferDate = transferDate
		};
		// Only the assembled HTML is used; the second tuple element is discarded.
		var (assembledHtml, _) = objectPrintService.AssemblePrintReport(printModel, false);
		// GenerateNewDocument is set, and the folder comes from GetFirstDocumentFolder, so the
		// print service is also given enough data to record the document.
		var dataModel = new Mimerex.API.AM.Model.Print.GeneratePdfModel()
		{
			CreatorId = printModel.PersonId,
			Html = assembledHtml,
			DocumentNumber = printModel.DocumentNumber,
			IssuedDate = printModel.IssueDate,
			GenerateNewDocument = true,
			HandingOverUserName = printModel.HandingOverUser?.Name,
			ObjectIds = printModel.NodeIds,
			PrintTemplateType = printModel.PrintReportTemplateType,
			Invalidated = false,
			TransferConfirmType = 1,
			SourceObjectId = printModel.RecipientUser.ObjectId,
			DocumentFolderId = GetFirstDocumentFolder()
		};
		return objectPrintService.HtmlToPdfConverter(dataModel);
	}

	/// <summary>
	/// Returns the id of the first document folder available to the current person, or 0 when there
	/// is none.
	/// </summary>
	private int GetFirstDocumentFolder()
	{
		return amDocumentService.GetDocumentFoldersForCurrentPerson().FirstOrDefault()?.id ?? 0;
	}
}
