/*
 * Creates tickets from planning templates. Each public entry point first has the repository plan
 * next dates. CreateTicketsAsync then reads the template rows for one template, or for all when
 * the ID is 0, and handles each row in its own transaction. For each row it builds the ticket with
 * its default and custom column values, copies attachments, creates and links the ticket, assigns
 * a solver, sends notifications and stores the template date. A failing row is logged and skipped,
 * and the count of committed tickets decides whether planning runs again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Resources;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository;
using Mimerex.Context.DB;
using Mimerex.Global;
using Hangfire;
using BackgroundJobService = Mimerex.API.Common.Service.IBackgroundJobService;
using PersonService = Mimerex.API.Common.Service.ISpecialPersonTypeService;
using TenantLogService = Mimerex.API.Common.Service.ITenantLogService;

namespace Mimerex.API.SD.Service.Implementation
{
    internal class TicketPlanningService : ServiceBase, ITicketPlanningService
    {
        #region CONSTANTS
        /// <summary>
        /// Format strings for the tenant diagnostics log: {0} is the template name or ticket
        /// number, {1} a solver or solver group ID.
        /// </summary>
        private const string ErrorRequestNotCreated = "Error: Planned ticket by template {0} could not be created on one of the following reasons: 1) Requester has not enough rights for creating ticket, 2) Requester is hidden, 3) blocked, 4) removed or 5) template doesn’t have set every required field. After repairing the template will be additionally created all failed tickets.";
        private const string ErrorRequesterHasNotSla = "Error: Planned ticket by template {0} could not be created, because requester has not any SLA for selected service.";
        private const string WarningNoSla = "Warning: Planned ticket number {0} was created with different SLA, because requester has no access to the SLA selected in the template.";
        private const string WarningSolverHasNoRights = "Warning: Planned ticket number {0} was not assigned to the solver (ID {1}) according the template, because solver has no rights to solve this ticket, solver is hidden, blocked or removed.";
        private const string WarningSolverGroupHasNoRights = "Warning: Planned ticket number {0} was not assigned to the solver group (ID {1}) according the template, because selected solver group is not supported for this requester.";
        #endregion

        #region FIELDS
        private readonly IDbContext dbContext;
        private readonly ITicketPlanningRepository ticketPlanningRepository;
        private readonly TenantLogService tenantLogService;
        private readonly IChangeSolverService changeSolverService;
        private readonly INotificationService notificationService;
        private readonly PersonService specialPersonTypeService;
        private readonly ITicketRelationService ticketRelationService;
        private readonly ICreateTicketService createTicketService;
        private readonly BackgroundJobService backgroundJobService;
        #endregion

        #region CONSTRUCTORS
        public TicketPlanningService(IDbContext dbContext,
            ITicketPlanningRepository ticketPlanningRepository,
            TenantLogService tenantLogService,
            IChangeSolverService changeSolverService,
            INotificationService notificationService,
            PersonService specialPersonTypeService,
            ITicketRelationService ticketRelationService,
            ICreateTicketService createTicketService,
            BackgroundJobService backgroundJobService)
        {
            this.dbContext = dbContext;
            this.ticketPlanningRepository = ticketPlanningRepository;
            this.tenantLogService = tenantLogService;
            this.changeSolverService = changeSolverService;
            this.notificationService = notificationService;
            this.specialPersonTypeService = specialPersonTypeService;
            this.ticketRelationService = ticketRelationService;
            this.createTicketService = createTicketService;
            this.backgroundJobService = backgroundJobService;
        }
        #endregion

        #region  PUBLIC METHODS
        public async Task RunAllAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            await ticketPlanningRepository.PlanNextDateAsync(0, cancellationToken);

            // Passes repeat while the previous one created at least one ticket, so a template
            // still due after re-planning is processed again; the loop ends with a pass that
            // creates none.
            while (await CreateTicketsAsync(0, cancellationToken) > 0)
                await ticketPlanningRepository.PlanNextDateAsync(0, cancellationToken);
        }

        public void RunForTemplate(int templateId)
        {
            Log.Trace("{TemplateId}", templateId);

            // Only queues the work as a Hangfire job; the ticket creation happens later in
            // RunForTemplateAsync.
            backgroundJobService.BackgroundJobClient.Enqueue<ITicketPlanningService>(s => s.RunForTemplateAsync(templateId, CancellationToken.None));
        }

        public async Task RunForTemplateAsync(int templateId, CancellationToken cancellationToken)
        {
            Log.Trace("{TemplateId}", templateId);

            await ticketPlanningRepository.PlanNextDateAsync(templateId, cancellationToken);

            // Unlike RunAllAsync, a single pass runs, followed by at most one extra planning step.
            if (await CreateTicketsAsync(templateId, cancellationToken) > 0)
                await ticketPlanningRepository.PlanNextDateAsync(templateId, cancellationToken);
        }
        #endregion

        #region PRIVATE METHODS
        /// <summary>
        /// Returns the number of rows whose transaction was committed; rows that failed are not
        /// counted.
        /// </summary>
        private async Task<int> CreateTicketsAsync(int templateId = 0, CancellationToken cancellationToken = default)
        {
            Log.Trace("{TemplateId}", templateId);

            var count = 0;
            var dt = await ticketPlanningRepository.GetDataAsync(templateId, cancellationToken);
            foreach (DataRow dr in dt.Rows)
            {
                try
                {
                    // Commit happens only after every step below has succeeded. Any exception
                    // skips CommitTransaction before the scope is disposed.
                    using var scope = dbContext.GetScope();
                    scope.BeginTransaction();

                    int tId = (int)dr["id"];
                    Log.Info("Planning request from template with ID {TemplateId}.", tId);

                    int personId = (int)dr["UserId"];
                    string userName = dr["sPerson"] != DBNull.Value ? (string)dr["sPerson"] : "";
                    string userEmail = dr["sPersonEmail"] != DBNull.Value ? (string)dr["sPersonEmail"] : "";
                    int sectionId = (int)dr["HdSectionId"];
                    // 0 stands for "no SLA in the template" and turns off the SLA mismatch warning
                    // below.
                    int slaId = 0;
                    if (dr["liHdTicketSlaId"] != DBNull.Value)
                        slaId = (int)dr["liHdTicketSlaId"];
                    string subject = dr["sHdTicket"] == DBNull.Value ? "" : (string)dr["sHdTicket"];
                    if (dr["mHdTicketNotice"] != DBNull.Value)
                        _ = (string)dr["mHdTicketNotice"];
                    // Null in mHdTicketNoticeHtml gives an empty HTML description.
                    string noticeHtml = dr["mHdTicketNoticeHtml"] == DBNull.Value ? "" : (string)dr["mHdTicketNoticeHtml"];

                    var ticket = new tHdTicket
                    {
                        liHdTicketUserPersonId = personId,
                        sHdTicketUser = userName,
                        sHdTicketUserEmail = userEmail,
                        liHdTicketHdSectionId = sectionId,
                        sHdTicket = subject,
                        liHdTicketSlaId = slaId,
                    };

                    var ticketCustColumnValues = new List<ColumnValue>();
                    // Default column values are parsed by their column type. Values for tHdTicket
                    // are set by reflection on the property of the same name; an unknown name is
                    // skipped through ?. and a failed SetValue is swallowed, leaving the property
                    // unset. Values for tHdTicketCust become custom column values, and other
                    // tables are ignored.
                    var dtColumn = await ticketPlanningRepository.GetColumnsDataAsync(tId, cancellationToken);
                    foreach (DataRow dr1 in dtColumn.Rows)
                    {
                        var column = (string)dr1["sColumn"];
                        var tableName = (string)dr1["sTable"];
                        var defaultValueText = (string)dr1["DefaultValue"];
                        var value = StringLib.ParseColumnValue(dr1["colType"].ToString(), defaultValueText);

                        if (tableName == "tHdTicket")
                        {
                            try
                            {
                                var prop = ticket.GetType().GetProperty(column);
                                prop?.SetValue(ticket, value, null);
                            }
                            catch (Exception) { /* ignored */ }
                        }
                        else if (tableName == "tHdTicketCust")
                        {
                            var colVal = new ColumnValue() { ColumnName = column, Value = value };
                            ticketCustColumnValues.Add(colVal);
                        }
                    }

                    var attachments = new List<Attachment>();
                    // Rewrites inline image references in the HTML to the new attachment GUIDs and
                    // fills the attachments list.
                    noticeHtml = await PrepareAttachmentsAsync(tId, noticeHtml, attachments, cancellationToken);

                    var htmlModel = new HtmlTextModel(noticeHtml, attachments);
                    // SendNotification is false because creation and solver change notifications
                    // are sent explicitly further down, after the solver assignment.
                    var newTicketModel = new NewTicketModel() 
                    { 
                        Ticket = ticket,
                        Description = htmlModel,
                        CustomColumns = new CustomColumnsModel() 
                        { 
                            ColumnValues = ticketCustColumnValues, 
                            CustomTableName = "tHdTicketCust" 
                        },
                        LoadRequesterData = true,
                        CreateSubjectFromTemplate = true, 
                        SendNotification = false,
                        NullColumnsNotSetOnProcess = false 
                    };
                    tHdTicket createdTicket;
                    // Any creation failure is wrapped in TicketPlanningException with the template
                    // name. The catch at the end of the loop writes it to the tenant diagnostics
                    // log and skips the row. An SLA access failure gets its own message.
                    try
                    {
                        createdTicket = createTicketService.Create(newTicketModel);
                    }
                    catch (SlaAccessException ex)
                    {
                        throw new TicketPlanningException(string.Format(ErrorRequesterHasNotSla, (string)dr["Name"]), ex);
                    }
                    catch (Exception ex)
                    {
                        throw new TicketPlanningException(string.Format(ErrorRequestNotCreated, (string)dr["Name"]), ex);
                    }

                    int ticketId = createdTicket.iHdTicketId;
                    int startingActId = createdTicket.liHdTicketStartingActId ?? 0;

                    // Warns when the template named an SLA but the created ticket ended up with
                    // another one.
                    if (slaId != 0 && createdTicket.liHdTicketSlaId != slaId)
                        tenantLogService.GetDiagnosticsLogger().Warn(string.Format(WarningNoSla, ticketId));

                    await ticketPlanningRepository.LinkTicketNodesAsync(tId, ticketId, cancellationToken);

                    // When the template row carries a LastTicketId, a clone relation is created
                    // from that ticket to the new one, in the system person's name.
                    if (dr["LastTicketId"] != DBNull.Value)
                        ticketRelationService.Create((int)dr["LastTicketId"], ticketId, (int)TicketRequestRelationType.Clone, specialPersonTypeService.GetSystem().iPersonId);

                    // -1 means "leave unchanged"; it stays -1 when the template sets no value or
                    // the rights check fails.
                    var solverId = (int?)-1;
                    var solverGroupId = (int?)-1;
                    if (dr["SolverId"] != DBNull.Value) // solver is set
                    {
                        int id = (int)dr["SolverId"];

                        if (await ticketPlanningRepository.CanAssignSolverAsync(sectionId, id, personId, cancellationToken))
                        {
                            solverId = id;
                        }
                        else
                        {
                            tenantLogService.GetDiagnosticsLogger().Warn(string.Format(WarningSolverHasNoRights, ticketId, id));
                        }
                    }
                    if (dr["SolverGroupId"] != DBNull.Value) // group is set
                    {
                        int id = (int)dr["SolverGroupId"];

                        // The group check receives the section and requester but not the group ID
                        // itself.
                        if (await ticketPlanningRepository.CanAssignSolverGroupAsync(sectionId, personId, cancellationToken))
                        {
                            solverGroupId = id;
                        }
                        else
                        {
                            tenantLogService.GetDiagnosticsLogger().Warn(string.Format(WarningSolverGroupHasNoRights, ticketId, id));
                        }
                    }

                    var solverChanged = false;
                    // Change runs only when at least one of the two IDs was accepted. A
                    // MissingPermissionException counts as "not changed" and the row still
                    // commits; any other exception rolls the row back.
                    if (solverId != -1 || solverGroupId != -1)
                    {
                        try
                        {
                            solverChanged = changeSolverService.Change(ticketId, solverId, solverGroupId, null, null, null, Ticket.ChangeSolverFlags.DontSendNotification) > 0;
                        }
                        catch (MissingPermissionException)                                              // solver or groupsolver change is not allowed
                        {
                            solverChanged = false;
                        }
                    }

                    if (createdTicket != null)
                    {
                        notificationService.NotifyOnTicketCreated(startingActId, sendSituationNotifications: true, ignorePersonNotifyForNewTicket: true);

                        if (solverChanged)
                        {
                            var emptyModel = new HtmlTextModel(null, null);
                            // Fields that were not changed are passed as 0. For example, with
                            // solverId -1 and solverGroupId 12, the solver argument is 0 and the
                            // group argument is 12.
                            notificationService.NotifyOnTicketPassed(startingActId, 0, solverId != null && solverId != -1 ? (int)solverId : 0, 0, solverGroupId != null && solverGroupId != -1 ? (int)solverGroupId : 0, emptyModel.Plaintext, emptyModel.HtmlText, null);
                        }
                    }

                    // Stores the created ticket ID against the template inside the same
                    // transaction, so it is kept only if the row commits.
                    await ticketPlanningRepository.SetTemplateDateAsync(tId, ticketId, cancellationToken);

                    scope.CommitTransaction();

                    count++;
                }
                catch (TicketPlanningException e)
                {
                    // Planning errors go to the tenant diagnostics log with their inner exception;
                    // unexpected ones go to the application log. Either way the loop continues
                    // with the next row.
                    tenantLogService.GetDiagnosticsLogger().Error(e.InnerException, "{Message}", e.Message);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Unexpected error during ticket planning occurred.");
                }
            }

            return count;
        }

        /// <summary>
        /// Copies the template's attachments as new attachments. Each gets a fresh GUID, and
        /// references of the form [$cid:42$] in the HTML become [$cid:&lt;new GUID&gt;$]. Missing
        /// nullable columns become null or the default, but oDocument is cast directly, so a DBNull
        /// there throws and the row is skipped.
        /// </summary>
        private async Task<string> PrepareAttachmentsAsync(int templateId, string noticeHtml, List<Attachment> attachments, CancellationToken cancellationToken)
        {
            Log.Trace("{TemplateId} {AttachmentsCount}", templateId, attachments?.Count ?? 0);

            var dtAttachments = await ticketPlanningRepository.GetAttachmentsDataAsync(templateId, cancellationToken);
            foreach (DataRow row in dtAttachments.Rows)
            {
                var documentGuid = Guid.NewGuid();
                var document = new tDocument
                {
                    iDocumentId = (row["iDocumentId"] as int?) ?? default,
                    sDocument = row["sDocument"] as string,
                    sDocumentContentType = row["sDocumentContentType"] as string,
                    oDocument = (byte[])row["oDocument"],
                    Url = row["Url"] as string,
                    EmbededImage = (row["EmbededImage"] as bool?) ?? default,
                };

                // Rewriting is skipped when there is no HTML or the template document ID is 0,
                // since no reference can match.
                if (noticeHtml is not null && document.iDocumentId != default)
                    noticeHtml = noticeHtml.Replace($"[$cid:{document.iDocumentId}$]", $"[$cid:{documentGuid}$]");

                // Reset after the rewrite so the attachment carries no template document ID; the
                // GUID now links it to the HTML.
                document.iDocumentId = 0;

                var attachment = new Attachment(document, documentGuid);
                attachments.Add(attachment);
            }

            return noticeHtml;
        }
        #endregion
    }
}
