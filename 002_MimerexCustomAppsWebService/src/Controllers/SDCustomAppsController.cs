/*
 * Exposes HTTP POST endpoints that pass service-desk events, periodic runs, and custom command and
 * view requests to handlers supplied by the cached app invoker. Each endpoint builds a lambda for
 * one handler interface and hands it to Invoke. Event lambdas run the handler inside a fresh
 * connection scope and transaction. Query lambdas copy data into locals captured by the closure,
 * and those locals are read after Invoke returns. Failures come back as CustomAppException
 * carrying the request's identifiers.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.Apps;
using Mimerex.Apps.API;
using Mimerex.Context;
using Mimerex.Custom.Apps.WebService.AAD;
using Mimerex.Custom.Apps.WebService.Exceptions;
using Mimerex.Custom.Apps.WebService.Infrastructure;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace Mimerex.Custom.Apps.WebService.Controllers
{
    /// <summary>
    /// CustomApps Controller
    /// </summary>
    [Activation(RequiredModules = ActivationAttribute.ModulesCombination.SDCustomApps)]
    [AADAuthorize]
    [RoutePrefix("SD")]
    public class SDCustomAppsController : ApiController
    {
        /// <summary>
        /// The property is expression-bodied, so every access repeats the cache lookup. It uses the
        /// same WS_AppInvoker key as CombinedAppInvoker, so both reach whatever instance the cache
        /// holds under that key.
        /// </summary>
        private IAppInvoker AppInvoker => Mimerex.API.Utils.CacheUtil.GetOrCreateCachedItem("WS_AppInvoker", () => new AppInvoker(), 1140, 0, true);

        /// <summary>
        /// This action type set its parameters at the moment of ticket's action creation.
        /// </summary>
        [HttpPost]
        [Route("OnActCreated")]
        public IHttpActionResult OnActCreated([FromBody] OnActCreatedRequest request)
        {
            try
            {
                // Every handler call opens its own scope and transaction. If a handler throws,
                // CommitTransaction is skipped and the using block disposes the scope without a
                // commit.
                Action<IActAutoAction> action = action =>
                {
                    using (var scope = MimerexContext.GetConnectionScope())
                    {
                        // The transaction is begun before the handler runs so the handler can
                        // enlist its own commands through LegacyTransaction.
                        scope.BeginTransaction();

                        action.OnActCreated(scope.LegacyConnection, scope.LegacyTransaction, request.ActId, request.PersonId);

                        scope.CommitTransaction();
                    }
                };

                // Invoke receives the lambda, not handler instances; the invoker decides which
                // handlers run and in what order.
                AppInvoker.Invoke(action);

                return Ok();
            }
            catch (Exception ex)
            {
                // Any exception from the invoker or a handler is rethrown as CustomAppException
                // with the act and person ids, so Ok is returned only when Invoke completes
                // without throwing.
                throw new CustomAppException($"Exception during automatic action OnActCreated (actId = {request.ActId}, personId = {request.PersonId})", ex);
            }
        }

        /// <summary>
        /// Follows the same scope-per-handler pattern as OnActCreated and also passes the changed
        /// Properties from the request to each handler.
        /// </summary>
        [HttpPost]
        [Route("OnActChanged")]
        public IHttpActionResult OnActChanged([FromBody]OnActChangedRequest request)
        {
            try
            {
                Action<IActAutoAction> action = action =>
                {
                    using (var scope = MimerexContext.GetConnectionScope())
                    {
                        scope.BeginTransaction();

                        action.OnActChanged(scope.LegacyConnection, scope.LegacyTransaction, request.ActId, request.PersonId, request.Properties);

                        scope.CommitTransaction();
                    }
                };

                AppInvoker.Invoke(action);

                return Ok();
            }
            catch (Exception ex)
            {
                throw new CustomAppException($"Exception during automatic action OnActChanged (ticketId = {request.ActId}, personId = {request.PersonId})", ex);
            }
        }

        /// <summary>
        /// Follows the same pattern for an act that was removed; handlers receive only the act id
        /// and the person id.
        /// </summary>
        [HttpPost]
        [Route("OnActRemoved")]
        public IHttpActionResult OnActRemoved([FromBody] OnActRemovedRequest request)
        {
            try
            {
                Action<IActAutoAction> action = action =>
                {
                    using (var scope = MimerexContext.GetConnectionScope())
                    {
                        scope.BeginTransaction();

                        action.OnActRemoved(scope.LegacyConnection, scope.LegacyTransaction, request.ActId, request.PersonId);

                        scope.CommitTransaction();
                    }
                };

                AppInvoker.Invoke(action);

                return Ok();
            }
            catch (Exception ex)
            {
                throw new CustomAppException($"Exception during automatic action OnActRemoved (actId = {request.ActId}, personId = {request.PersonId})", ex);
            }
        }

        /// <summary>
        /// Dispatches to ITicketAutoAction handlers, using the ticket id where the act endpoints
        /// use the act id.
        /// </summary>
        [HttpPost]
        [Route("OnTicketCreated")]
        public IHttpActionResult OnTicketCreated([FromBody]OnTicketCreatedRequest request)
        {
            try
            {
                Action<ITicketAutoAction> action = action =>
                {
                    using (var scope = MimerexContext.GetConnectionScope())
                    {
                        scope.BeginTransaction();

                        action.OnTicketCreated(scope.LegacyConnection, scope.LegacyTransaction, request.TicketId, request.PersonId);

                        scope.CommitTransaction();
                    }
                };

                AppInvoker.Invoke(action);

                return Ok();
            }
            catch (Exception ex)
            {
                throw new CustomAppException($"Exception during automatic action OnTicketCreated (ticketId = {request.TicketId}, personId = {request.PersonId})", ex);
            }
        }

        [HttpPost]
        [Route("OnTicketChanged")]
        public IHttpActionResult OnTicketChanged([FromBody] OnTicketChangedRequest request)
        {
            try
            {
                // A PersonId of 0 is replaced with the system person's id before the lambda is
                // built. The lambda captures request, so a request sent with PersonId 0 reaches
                // the handlers, and any error message, with Person.GetSystem().iPersonId instead.
                if (request.PersonId == 0)
                {
                    request.PersonId = Person.GetSystem().iPersonId;
                }
                Action<ITicketAutoAction> action = action =>
                {
                    using (var scope = MimerexContext.GetConnectionScope())
                    {
                        scope.BeginTransaction();

                        action.OnTicketChanged(scope.LegacyConnection, scope.LegacyTransaction, request.TicketId, request.PersonId, request.Properties);

                        scope.CommitTransaction();
                    }
                };

                AppInvoker.Invoke(action);

                return Ok();
            }
            catch (Exception ex)
            {
                throw new CustomAppException($"Exception during automatic action OnTicketChanged (ticketId = {request.TicketId}, personId = {request.PersonId})", ex);
            }
        }

        /// <summary>
        /// The approval endpoints dispatch to ITicketApprovalAutoAction handlers. They pass the
        /// ticket id and the approval item id instead of a person id.
        /// </summary>
        [HttpPost]
        [Route("OnApproved")]
        public IHttpActionResult OnApproved([FromBody] OnApprovedRequest request)
        {
            try
            {
                Action<ITicketApprovalAutoAction> action = action =>
                {
                    using (var scope = MimerexContext.GetConnectionScope())
                    {
                        scope.BeginTransaction();

                        action.OnApproved(scope.LegacyConnection, scope.LegacyTransaction, request.TicketId, request.ApprovalItemId);

                        scope.CommitTransaction();
                    }
                };

                AppInvoker.Invoke(action);

                return Ok();
            }
            catch (Exception ex)
            {
                throw new CustomAppException($"Exception during automatic action OnApproved (ticketId = {request.TicketId}, approvalItemId = {request.ApprovalItemId})", ex);
            }
        }

        /// <summary>
        /// Uses the same transaction pattern as OnApproved; only the handler method differs.
        /// </summary>
        [HttpPost]
        [Route("OnRejected")]
        public IHttpActionResult OnRejected([FromBody] OnRejectedRequest request)
        {
            try
            {
                Action<ITicketApprovalAutoAction> action = action =>
                {
                    using (var scope = MimerexContext.GetConnectionScope())
                    {
                        scope.BeginTransaction();

                        action.OnRejected(scope.LegacyConnection, scope.LegacyTransaction, request.TicketId, request.ApprovalItemId);

                        scope.CommitTransaction();
                    }
                };

                AppInvoker.Invoke(action);

                return Ok();
            }
            catch (Exception ex)
            {
                throw new CustomAppException($"Exception during automatic action OnRejected (ticketId = {request.TicketId}, approvalItemId = {request.ApprovalItemId})", ex);
            }
        }

        /// <summary>
        /// This endpoint and OnApproverCanceled take a collection of approval item ids rather than
        /// a single one.
        /// </summary>
        [HttpPost]
        [Route("OnApproverAdded")]
        public IHttpActionResult OnApproverAdded([FromBody] OnApproverAddedRequest request)
        {
            try
            {
                Action<ITicketApprovalAutoAction> action = action =>
                {
                    using (var scope = MimerexContext.GetConnectionScope())
                    {
                        scope.BeginTransaction();

                        // ApprovalItemIds is passed on as received, so each handler gets every id
                        // in a single call.
                        action.OnApproverAdded(scope.LegacyConnection, scope.LegacyTransaction, request.TicketId, request.ApprovalItemIds);

                        scope.CommitTransaction();
                    }
                };

                AppInvoker.Invoke(action);

                return Ok();
            }
            catch (Exception ex)
            {
                throw new CustomAppException($"Exception during automatic action OnApproverAdded (ticketId = {request.TicketId}, approvalItemIds = {request.ApprovalItemIds})", ex);

            }
        }

        /// <summary>
        /// Mirrors OnApproverAdded for approvers that were canceled.
        /// </summary>
        [HttpPost]
        [Route("OnApproverCanceled")]
        public IHttpActionResult OnApproverCanceled([FromBody] OnApproverCanceledRequest request)
        {
            try
            {
                Action<ITicketApprovalAutoAction> action = action =>
                {
                    using (var scope = MimerexContext.GetConnectionScope())
                    {
                        scope.BeginTransaction();

                        action.OnApproverCanceled(scope.LegacyConnection, scope.LegacyTransaction, request.TicketId, request.ApprovalItemIds);

                        scope.CommitTransaction();
                    }
                };

                AppInvoker.Invoke(action);

                return Ok();
            }
            catch (Exception ex)
            {
                throw new CustomAppException($"Exception during automatic action OnApproverCanceled (ticketId = {request.TicketId}, approvalItemIds = {request.ApprovalItemIds})", ex);
            }
        }

        [HttpPost]
        [Route("OnMessageReceived")]
        public IHttpActionResult OnMessageReceived([FromBody] OnMessageReceivedRequest request)
        {
            try
            {
                // The message is created before the lookup and captured by the lambda below, so
                // every handler receives this same loaded instance.
                Rebex.Mail.MailMessage message = new Rebex.Mail.MailMessage();

                //Get message content
                using (var scope = MimerexContext.GetConnectionScope())
                {
                    //Command
                    using (var sqlCmd = new SqlCommand("SELECT EmlMail FROM ReceivedMessage WHERE id = @id", scope.LegacyConnection))
                    {
                        // The message id is bound as a SQL parameter, not spliced into the command
                        // text.
                        sqlCmd.Parameters.AddWithValue("@id", request.MessageId);
                        //Get data
                        byte[] eml = (byte[])sqlCmd.ExecuteScalar();
                        
                        //Process message
                        message.Load(eml);
                    }
                }

                //Invoke action
                bool processNext = true;
                // processNext becomes false once any handler returns false, and later handlers
                // cannot set it back to true.
                Action<IMailMessageAutoAction> action = action =>
                {
                    // Handlers get their own scope and transaction, separate from the scope used
                    // above to read the stored message.
                    using (var scope = MimerexContext.GetConnectionScope())
                    {
                        scope.BeginTransaction();

                        // The handler is called on the left of && so it still runs after
                        // processNext is already false. For example, handler results true, false,
                        // true leave processNext false, and all three handlers still run.
                        processNext = action.OnMessageReceived(scope.LegacyConnection, scope.LegacyTransaction, message, request.SectionId, request.TicketId, request.FromPersonId) && processNext;

                        scope.CommitTransaction();
                    }
                };

                AppInvoker.Invoke(action);
                
                // processNext is sent back in the response body and stays true when no handler
                // returns false or no handler runs.
                return Ok(processNext);
            }
            catch (Exception ex)
            {
                throw new CustomAppException($"Exception during automatic action OnMessageReceived (messageId = {request.MessageId}, sectionId = {request.SectionId}, ticketId = {request.TicketId}, fromPersonId = {request.FromPersonId})", ex);
            }
        }

        /// <summary>
        /// Periodic custom actions
        /// </summary>
        [HttpPost]
        [Route("RunPeriodicCustomActions")]
        public IHttpActionResult RunPeriodicCustomActions()
        {
            try
            {
                // Periodic handlers receive only a connection; no transaction is begun for them
                // here.
                Action<IPeriodicAction> action = action =>
                {
                    using (var scope = MimerexContext.GetConnectionScope())
                    {
                        action.OnPeriod(scope.LegacyConnection);
                    }
                };

                AppInvoker.Invoke(action);

                return Ok();

            }
            catch (Exception ex)
            {
                throw new CustomAppException("Exception during periodic custom actions, no more periodic actions will be executed during this period.", ex);

            }
        }

        [HttpPost]
        [Route("TicketCustomCommands")]
        public IHttpActionResult TicketCustomCommands([FromBody] GetCustomTicketCommandsRequest request)
        {
            // The closure fills this list while the commands are asked whether to show. Entries
            // appear in the order in which Invoke calls the lambda.
            List<CommandDesc> commandsDesc = new List<CommandDesc>();

            try
            {
                Action<ICommand> action = command =>
                {
                    using (var scope = MimerexContext.GetConnectionScope())
                    {
                        // A command is listed only when Show returns true for this ticket and
                        // person. Show gets a connection but no transaction.
                        if (command.Show(scope.LegacyConnection, request.TicketId, request.PersonId))
                        {
                            commandsDesc.Add(command.CommandDesc);
                        }
                    }
                };

                AppInvoker.Invoke(action);

                return Ok(commandsDesc);
            }
            catch (Exception ex)
            {
                throw new CustomAppException($"Exception during TicketCustomCommands (ticketId = {request.TicketId}, personId = {request.PersonId})", ex);
            }
        }

        [HttpPost]
        [Route("RunTicketCustomCommand")]
        public IHttpActionResult RunTicketCustomCommand([FromBody] RunCustomTicketCommandRequest request)
        {
            Tuple<bool, string, string> tupleResult = null;

            try
            {
                Action<ICommand> action = command =>
                {
                    using (var scope = MimerexContext.GetConnectionScope())
                    {
                        // Every command whose CommandDesc.Id equals the requested id is run. When
                        // several commands match, the last result overwrites the earlier ones in
                        // tupleResult.
                        if (command.CommandDesc.Id == request.CommandId)
                        {
                            tupleResult = command.Run(scope.LegacyConnection, request.TicketId, request.PersonId);
                        }
                    }
                };

                AppInvoker.Invoke(action);

                // Item1 picks the message type: true gives Info and false gives Warning. Item2 and
                // Item3 are passed to CommandResult in that order.
                var resultType = tupleResult.Item1 ? MessageType.Info : MessageType.Warning;

                var result = new CommandResult(resultType, tupleResult.Item2, tupleResult.Item3);

                return Ok(result);
            }
            catch (Exception ex)
            {
                throw new CustomAppException($"Exception during RunTicketCustomCommand (commandId = {request.CommandId}, ticketId = {request.TicketId}, personId = {request.PersonId})", ex);
            }
        }

        [HttpPost]
        [Route("GetCommand")]
        public IHttpActionResult GetCommand([FromBody] GetCommandRequest request)
        {
            // The request starts with an empty CommandDesc, which is what the client receives when
            // no command has the requested id. When several commands match, the last one wins.
            CommandDesc result = new CommandDesc();

            try
            {

                Action<ICommand> action = command =>
                {
                    // Only descriptions are compared here, so no connection scope is opened.
                    if (command.CommandDesc.Id == request.CommandId)
                    {
                        result = command.CommandDesc;
                    }
                };

                AppInvoker.Invoke(action);

                return Ok(result);
            }
            catch (Exception ex)
            {
                throw new CustomAppException($"Exception during GetCommand (commandId = {request.CommandId})", ex);
            }
        }

        [HttpPost]
        [Route("CustomGeneralCommands")]
        public IHttpActionResult CustomGeneralCommands([FromBody] CustomGeneralCommandsRequest request)
        {
            List<CommandDesc> commandsDesc = new List<CommandDesc>();
            try
            {
                Action<IGeneralCommand> action = command =>
                {
                    using (var scope = MimerexContext.GetConnectionScope())
                    {
                        // General commands are filtered by person only; no ticket id takes part.
                        if (command.Show(scope.LegacyConnection, request.PersonId))
                        {
                            commandsDesc.Add(command.CommandDesc);
                        }
                    }
                };

                AppInvoker.Invoke(action);

                return Ok(commandsDesc);
            }
            catch (Exception ex)
            {
                throw new CustomAppException($"Exception during CustomGeneralCommnads (personId = {request.PersonId})", ex);
            }
        }

        [HttpPost]
        [Route("RunCustomGeneralCommand")]
        public IHttpActionResult RunCustomGeneralCommand([FromBody] RunCustomGeneralCommandRequest request)
        {
            Tuple<bool, string, string> tupleResult;
            try
            {
                // Assigning null here makes tupleResult definitely assigned for the read after
                // Invoke. The assignment inside the lambda does not count toward definite
                // assignment.
                tupleResult = null;
                Action<IGeneralCommand> action = command =>
                {
                    using (var scope = MimerexContext.GetConnectionScope())
                    {
                        if (command.CommandDesc.Id == request.CommandId)
                        {
                            // As with ticket commands, a later matching general command overwrites
                            // the result of an earlier one.
                            tupleResult = command.Run(scope.LegacyConnection, request.PersonId);
                        }
                    }
                };

                AppInvoker.Invoke(action);

                var resultType = tupleResult.Item1 ? MessageType.Info : MessageType.Warning;

                var result = new CommandResult(resultType, tupleResult.Item2, tupleResult.Item3);

                return Ok(result);
            }
            catch (Exception ex)
            {
                throw new CustomAppException($"Exception during RunCustomGeneralCommand (commandId = {request.CommandId}, personId = {request.PersonId})", ex);
            }
        }

        [HttpPost]
        [Route("GetGeneralCommand")]
        public IHttpActionResult GetGeneralCommand([FromBody] GetGeneralCommandRequest request)
        {
            try
            {
                // This value is returned unchanged when no general command has the requested id.
                CommandDesc result = new CommandDesc();
                Action<IGeneralCommand> action = command =>
                {
                    if (command.CommandDesc.Id == request.CommandId)
                    {
                        result = command.CommandDesc;
                    }
                };

                AppInvoker.Invoke(action);

                return Ok(result);
            }
            catch (Exception ex)
            {
                throw new CustomAppException($"Exception during GetGeneralCommand (commandId = {request.CommandId})", ex);
            }
        }

        [HttpPost]
        [Route("GetTicketCustomViews")]
        public IHttpActionResult GetTicketCustomViews([FromBody] GetTicketCustomViewsRequest request)
        {
            // The closure collects one entry per view that yields a non-empty URL.
            var result = new List<CustomViewDesc>();

            // This endpoint has no outer try, so the CustomAppException built inside the lambda is
            // not wrapped a second time here.
            Action<IView> action = customView =>
            {
                using (var scope = MimerexContext.GetConnectionScope())
                {
                    // Each view computes its URL inside its own transaction. The transaction is
                    // committed only after the view has been added to the result.
                    scope.BeginTransaction();
                    try
                    {
                        var url = customView.Show(scope.LegacyConnection, scope.LegacyTransaction, request.TicketId, request.PersonId);

                        if (string.IsNullOrEmpty(url))
                        {
                            // A null or empty URL ends this view's turn without adding it and
                            // without CommitTransaction; the using block still disposes the scope.
                            return;
                        }

                        // The Uri constructor throws on a string it cannot parse as an absolute
                        // URI. Such a URL sends this view into the rollback path below, so it is
                        // never added.
                        var uri = new Uri(url);
                        result.Add(new CustomViewDesc(customView.name, url, customView.id));

                        scope.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // The transaction is rolled back before the exception is rethrown, so work
                        // done in this view's transaction is not committed.
                        scope.RollbackTransaction();
                        var customex = new CustomAppException($"Exception during computing custom views. (ticketId = {request.TicketId}, personId = {request.PersonId}, ViewId = {customView.id})", ex);
                        // Gathering context is guarded separately. If reading a view property or
                        // adding a key throws, that second exception is stored under its own key
                        // and the wrapped original is still thrown.
                        try
                        {
                            customex.Data.Add("ticketId", request.TicketId);
                            customex.Data.Add("personId", request.PersonId);
                            customex.Data.Add("ViewName", customView.name);
                            customex.Data.Add("ViewId", customView.id);
                            customex.Data.Add("ViewClass", customView.GetType().FullName);
                        }
                        catch (Exception ex2) { customex.Data.Add("Data collect exception", ex2); }

                        throw customex;
                    }
                }

            };

            AppInvoker.Invoke(action);

            // When no view qualifies, Ok() returns no body rather than an empty list.
            if (result.Count <= 0)
            {
                return Ok();
            }

            return Ok(result);
        }
    }
}
