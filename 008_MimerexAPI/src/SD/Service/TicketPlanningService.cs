/*
 * Creates tickets from planning templates as a background job. RunAllAsync alternates
 * PlanNextDateAsync and CreateTicketsAsync with template id 0 until a pass creates nothing.
 * RunForTemplate enqueues RunForTemplateAsync through Hangfire, which runs one plan, create,
 * replan cycle for a single template. CreateTicketsAsync turns each row from GetDataAsync into a
 * ticket with custom columns and attachments. It creates the ticket through ICreateTicketService,
 * then links the template nodes and the previous ticket, assigns a solver, sends notifications and
 * stores the template date. Each row runs in its own transaction scope, so a failing template is
 * logged and the loop moves on to the next row.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Context.DB;
using Mimerex.Global;
using Hangfire;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Database = Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Service
{
    internal class TicketPlanningService : Common.Service.ServiceBase, ITicketPlanningService
    {
        /// <summary>
        /// Templates that cannot produce a ticket get an error formatted with the template Name
        /// column. Warnings are formatted with the new ticket id and, for solvers, the solver or
        /// solver group id from the template.
        /// </summary>
        const string ErrorRequestNotCreated = "Error: Planned ticket by template {0} could not be created on one of the following reasons: 1) Requester has not enough rights for creating ticket, 2) Requester is hidden, 3) blocked, 4) removed or 5) template doesn’t have set every required field. After repairing the template will be additionally created all failed tickets.";
        const string ErrorRequesterHasNotSla = "Error: Planned ticket by template {0} could not be created, because requester has not any SLA for selected service.";
        const string WarningNoSla = "Warning: Planned ticket number {0} was created with different SLA, because requester has no access to the SLA selected in the template.";
        const string WarningSolverHasNoRights = "Warning: Planned ticket number {0} was not assigned to the solver (ID {1}) according the template, because solver has no rights to solve this ticket, solver is hidden, blocked or removed.";
        const string WarningSolverGroupHasNoRights = "Warning: Planned ticket number {0} was not assigned to the solver group (ID {1}) according the template, because selected solver group is not supported for this requester.";

        private readonly IDbContext dbContext;
        private readonly ITicketPlanningRepository ticketPlanningRepository;
        private readonly ITenantLogService tenantLogService;
        private readonly IChangeSolverService changeSolverService;
        private readonly INotificationService notificationService;
        private readonly ISpecialPersonTypeService specialPersonTypeService;
        private readonly ITicketRelationService ticketRelationService;
        private readonly ICreateTicketService createTicketService;
        private readonly IBackgroundJobService backgroundJobService;

        public TicketPlanningService(
            IDbContext dbContext,
            ITicketPlanningRepository ticketPlanningRepository,
            ITenantLogService tenantLogService,
            IChangeSolverService changeSolverService,
            INotificationService notificationService,
            ISpecialPersonTypeService specialPersonTypeService,
            ITicketRelationService ticketRelationService,
            ICreateTicketService createTicketService,
            IBackgroundJobService backgroundJobService)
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

        /// <summary>
        /// After the first planning pass, the loop keeps replanning and creating as long as the
        /// previous pass committed at least one ticket. It ends on a pass where no rows come back
        /// or every row fails.
        /// </summary>
        public async Task RunAllAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            await ticketPlanningRepository.PlanNextDateAsync(0, cancellationToken);

            while (await CreateTicketsAsync(0, cancellationToken) > 0)
            {
                await ticketPlanningRepository.PlanNextDateAsync(0, cancellationToken);
            }
        }

        public void RunForTemplate(int templateId)
        {
            Log.Trace("{TemplateId}", templateId);

            // Hangfire serializes the call expression, so the job later runs RunForTemplateAsync
            // on an ITicketPlanningService it resolves itself, with CancellationToken.None as the
            // stored argument.
            backgroundJobService.BackgroundJobClient.Enqueue<ITicketPlanningService>(s =>
                s.RunForTemplateAsync(templateId, CancellationToken.None));
        }

        public async Task RunForTemplateAsync(int templateId, CancellationToken cancellationToken)
        {
            Log.Trace("{TemplateId}", templateId);

            // Unlike RunAllAsync, this runs a single create pass, and replans afterwards only when
            // that pass committed a ticket.
            await ticketPlanningRepository.PlanNextDateAsync(templateId, cancellationToken);

            if (await CreateTicketsAsync(templateId, cancellationToken) > 0)
            {
                await ticketPlanningRepository.PlanNextDateAsync(templateId, cancellationToken);
            }
        }

        /// <summary>
        /// Returns how many rows reached CommitTransaction. Rows that throw are logged and not
        /// counted.
        /// </summary>
        private async Task<int> CreateTicketsAsync(int templateId = 0, CancellationToken cancellationToken = default)
        {
            Log.Trace("{TemplateId}", templateId);

            int count = 0;

            foreach (DataRow row in (await ticketPlanningRepository.GetDataAsync(templateId, cancellationToken)).Rows)
            {
                try
                {
                    // The whole row, from ticket creation to SetTemplateDateAsync, is one
                    // transaction. Any exception skips CommitTransaction and is caught outside the
                    // scope.
                    using (IConnectionScope scope = dbContext.GetScope())
                    {
                        scope.BeginTransaction();

                        // tId is the template id. It keys the column defaults, attachments, node
                        // linking and the template date update.
                        int tId = (int)row["id"];

                        Log.Info("Planning request from template with ID {TemplateId}.", tId);

                        int personId = (int)row["UserId"];
                        // Null requester name and email become empty strings before they are
                        // copied onto the ticket.
                        string sPerson = row["sPerson"] != DBNull.Value ? (string)row["sPerson"] : "";
                        string sPersonEmail = row["sPersonEmail"] != DBNull.Value ? (string)row["sPersonEmail"] : "";

                        int sectionId = (int)row["HdSectionId"];

                        // slaId stays 0 when the template has no SLA. Only a non-zero SLA is later
                        // checked against the SLA the created ticket got.
                        int slaId = 0;
                        if (row["liHdTicketSlaId"] != DBNull.Value)
                        {
                            slaId = (int)row["liHdTicketSlaId"];
                        }

                        string sHdTicket = row["sHdTicket"] == DBNull.Value ? "" : (string)row["sHdTicket"];
                        if (row["mHdTicketNotice"] != DBNull.Value)
                        {
                            string mHdTicketNotice = (string)row["mHdTicketNotice"];
                        }

                        string mHdTicketNoticeHtml = row["mHdTicketNoticeHtml"] == DBNull.Value ? "" : (string)row["mHdTicketNoticeHtml"];

                        Database.tHdTicket ticket = new Database.tHdTicket
                        {
                            liHdTicketUserPersonId = personId,
                            sHdTicketUser = sPerson,
                            sHdTicketUserEmail = sPersonEmail,
                            liHdTicketHdSectionId = sectionId,
                            sHdTicket = sHdTicket,
                            liHdTicketSlaId = slaId
                        };

                        List<Common.Model.ColumnValue> ticketCustColumnValues = new List<Common.Model.ColumnValue>();

                        // Column defaults are stored as text and converted with
                        // StringLib.ParseColumnValue according to colType. Rows for tHdTicket set
                        // ticket properties, rows for tHdTicketCust become custom column values,
                        // and rows for other tables are skipped.
                        foreach (DataRow columnRow in (await ticketPlanningRepository.GetColumnsDataAsync(tId, cancellationToken)).Rows)
                        {
                            string sColumn = (string)columnRow["sColumn"];
                            string sTable = (string)columnRow["sTable"];
                            string value = (string)columnRow["DefaultValue"];
                            object ogValue = StringLib.ParseColumnValue(columnRow["colType"].ToString(), value);

                            if (sTable == "tHdTicket")
                            {
                                try
                                {
                                    // GetProperty matches sColumn case-sensitively. A missing
                                    // property, or a SetValue that throws because the parsed value
                                    // does not fit the property type, skips just that column.
                                    PropertyInfo prop = ticket.GetType().GetProperty(sColumn);
                                    if (prop == null)
                                        continue;

                                    prop.SetValue(ticket, ogValue, null);
                                }
                                catch (Exception)
                                {
                                    continue;
                                }
                            }
                            else if (sTable == "tHdTicketCust")
                            {
                                Common.Model.ColumnValue ogCol = new Common.Model.ColumnValue
                                {
                                    ColumnName = sColumn,
                                    Value = ogValue
                                };

                                ticketCustColumnValues.Add(ogCol);
                            }
                        }

                        List<Attachment> attachments = new List<Attachment>();
                        // Attachments are collected into the list, and the returned HTML has its
                        // inline image placeholders rewritten to the attachments' new content ids.
                        mHdTicketNoticeHtml = await PrepareAttachmentsAsync(tId, mHdTicketNoticeHtml, attachments, cancellationToken);

                        // SendNotification is false because NotifyOnTicketCreated is called
                        // explicitly further down, after the solver assignment.
                        NewTicketModel newTicket = new NewTicketModel
                        {
                            Ticket = ticket,
                            Description = new HtmlTextModel(mHdTicketNoticeHtml, attachments),
                            CustomColumns = new CustomColumnsModel
                            {
                                ColumnValues = ticketCustColumnValues,
                                CustomTableName = "tHdTicketCust"
                            },
                            LoadRequesterData = true,
                            CreateSubjectFromTemplate = true,
                            SendNotification = false,
                            NullColumnsNotSetOnProcess = false
                        };
                                                
                        Database.tHdTicket result;

                        // SlaAccessException becomes the SLA-specific error and every other
                        // failure the generic one. Both are rethrown as TicketPlanningException,
                        // which the outer catch writes to the tenant diagnostics log.
                        try
                        {
                            result = createTicketService.Create(newTicket);
                        }
                        catch (SlaAccessException ex)
                        {
                            throw new TicketPlanningException(string.Format(ErrorRequesterHasNotSla, (string)row["Name"]), ex);
                        }
                        catch (Exception ex)
                        {
                            throw new TicketPlanningException(string.Format(ErrorRequestNotCreated, (string)row["Name"]), ex);
                        }


                        int newTicketId = result.iHdTicketId;
                        // A missing starting act id becomes 0, and that value is passed to both
                        // notifications.
                        int startingActId = result.liHdTicketStartingActId ?? default;

                        // A template SLA that the created ticket did not receive only produces a
                        // warning; the ticket is kept.
                        if (slaId != 0
                            && result.liHdTicketSlaId != slaId)
                        {
                            tenantLogService.GetDiagnosticsLogger().Warn(string.Format(WarningNoSla, newTicketId));
                        }

                        await ticketPlanningRepository.LinkTicketNodesAsync(tId, newTicketId, cancellationToken);

                        // When the template remembers its last ticket, that ticket is linked as
                        // preceding the new one, recorded under the system person.
                        if (row["LastTicketId"] != DBNull.Value)
                        {
                            ticketRelationService.Create((int)row["LastTicketId"], newTicketId, TicketRelationTypes.Precedes, specialPersonTypeService.GetSystem().iPersonId);
                        }

                        // -1 marks "not requested or not allowed". Only ids that pass the
                        // repository checks replace it.
                        int? solverId = -1;
                        int? solverGroupId = -1;
                        int id;

                        if (row["SolverId"] != DBNull.Value)
                        {
                            id = (int)row["SolverId"];
                            if (await ticketPlanningRepository.CanAssignSolverAsync(sectionId, id, personId, cancellationToken))
                            {
                                solverId = id;
                            }
                            else
                            {
                                tenantLogService.GetDiagnosticsLogger().Warn(string.Format(WarningSolverHasNoRights, newTicketId, id));
                            }
                        }

                        if (row["SolverGroupId"] != DBNull.Value)
                        {
                            id = (int)row["SolverGroupId"];
                            // When this check fails, the template's solver group is dropped with a
                            // warning, and the ticket is still created.
                            if (await ticketPlanningRepository.CanAssignSolverGroupAsync(sectionId, personId, cancellationToken))
                            {
                                solverGroupId = id;
                            }
                            else
                            {
                                tenantLogService.GetDiagnosticsLogger().Warn(string.Format(WarningSolverGroupHasNoRights, newTicketId, id));
                            }
                        }

                        var isSolverSet = false;
                        // Change is called only when at least one of the two ids was accepted; the
                        // other is passed as -1. isSolverSet is true only when Change returns a
                        // positive number.
                        if (solverId != -1 || solverGroupId != -1)
                        {
                            try
                            {
                                isSolverSet =
                                    changeSolverService.Change(newTicketId, solverId, solverGroupId,
                                        flags: Ticket.ChangeSolverFlags.DontSendNotification) > 0;
                            }
                            catch (Common.Exceptions.MissingPermissionException)
                            {
                                // A missing permission is treated as no solver set, so the ticket
                                // is kept and no passed notification is sent.
                                isSolverSet = false;
                                // planning api in client must ignored missing rights for set solver
                            }
                        }

                        if (result != null)
                        {
                            // The created notification goes out for every committed ticket. The
                            // passed notification follows only after a successful solver change,
                            // with -1 ids sent as 0 and an empty description.
                            notificationService.NotifyOnTicketCreated(startingActId, true, true);
                            if (isSolverSet)
                            {
                                HtmlTextModel emptyDescription = new HtmlTextModel();

                                notificationService.NotifyOnTicketPassed(startingActId, 0, solverId != -1 ? solverId.Value : 0, 0, solverGroupId != -1 ? solverGroupId.Value : 0, emptyDescription.Plaintext, emptyDescription.HtmlText);
                            }
                        }

                        // The template date update runs inside the same transaction, so a failure
                        // here also discards the created ticket and leaves the template to be
                        // tried again.
                        await ticketPlanningRepository.SetTemplateDateAsync(tId, newTicketId, cancellationToken);

                        scope.CommitTransaction();
                        count++;
                    }
                }
                catch (TicketPlanningException ex)
                {
                    // Planning errors go to the tenant diagnostics log with the original exception
                    // attached. Anything else goes to the application log, and in both cases the
                    // loop continues with the next row.
                    tenantLogService.GetDiagnosticsLogger().Error(ex.InnerException, "{Message}", ex.Message);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Unexpected error during ticket planning occurred.");
                }
            }

            return count;
        }

        /// <summary>
        /// Each attachment row gets a fresh content GUID. For a row with document id 42,
        /// "[$cid:42$]" in the HTML becomes "[$cid:&lt;new guid&gt;$]". Rows with no document id
        /// add the attachment without any replacement.
        /// </summary>
        private async Task<string> PrepareAttachmentsAsync(int templateId, string noticeHtml, List<Attachment> attachments, CancellationToken cancellationToken)
        {
            Log.Trace("{TemplateId} {AttachmentsCount}", templateId, attachments?.Count ?? 0);

            foreach (DataRow attachmentRow in (await ticketPlanningRepository.GetAttachmentsDataAsync(templateId, cancellationToken)).Rows)
            {
                var contentId = Guid.NewGuid();

                Database.tDocument document = new Database.tDocument
                {
                    iDocumentId = (attachmentRow["iDocumentId"] as int?) ?? 0,
                    sDocument = attachmentRow["sDocument"] as string,
                    sDocumentContentType = attachmentRow["sDocumentContentType"] as string,
                    oDocument = (byte[])attachmentRow["oDocument"],
                    Url = attachmentRow["Url"] as string,
                    EmbededImage = (attachmentRow["EmbededImage"] as bool?) ?? false
                };

                if (noticeHtml != null && document.iDocumentId != 0)
                {
                    noticeHtml = noticeHtml.Replace($"[$cid:{document.iDocumentId}$]", $"[$cid:{contentId}$]");
                }

                // The id is cleared after it has been used for the placeholder, so the Attachment
                // is built without the template's document id.
                document.iDocumentId = 0;

                var attachment = new Attachment(document, contentId);

                attachments.Add(attachment);
            }

            return noticeHtml;
        }
    }
}
