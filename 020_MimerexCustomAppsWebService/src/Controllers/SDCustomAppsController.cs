/*
 * Exposes custom-app hooks as AAD-authorized POST endpoints under the SD route: act, ticket,
 * approval and mail events, periodic runs, ticket and general commands, and ticket views. Each
 * endpoint builds a local callback for one app interface and passes it, with a certified-apps mode
 * and the endpoint name, to the inherited Invoke. CertifiedMode governs the ticket-level hooks and
 * CommonCertifiedMode governs periodic actions and general commands; both read NestedCallMode on
 * every access. Callbacks that change data open their own connection scope, begin a transaction,
 * call the app, then commit. Results land in locals captured by the callbacks and are returned
 * after Invoke finishes, and failures are logged to the tenant diagnostics log and rethrown as
 * CustomAppException carrying the request ids.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Internal;
using Mimerex.API.Common;
using Microsoft.Data.SqlClient;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.CustomApps.WebService.AAD;
using Mimerex.CustomApps.WebService.Exceptions;
using Rebex.Mail;
using Mimerex.Apps.API;
using Mimerex.Context;
using Mimerex.Apps;
using Mimerex.Global;
using CommandDesc = Mimerex.Apps.API.CommandDesc;
using Person = Mimerex.API.Common.Person;
using CommandResult = Mimerex.API.Common.Model.CustomApps.CommandResult;
using CustomViewDesc = Mimerex.Apps.API.CustomViewDesc;

namespace Mimerex.CustomApps.WebService.Controllers;

/// <summary>
/// The class-level AADAuthorize covers every action here, and the SD prefix joins each action's
/// Route, so a call reaches for example SD/ICommand_Run.
/// </summary>
[AADAuthorize]
[Route("SD")]
public class SDCustomAppsController : BaseController
{
    /// <summary>
    /// It defaults to false and is internal, so only code in this assembly can set it. Nothing in
    /// this class writes it. It changes the chosen mode only when the process-all setting is off.
    /// </summary>
    internal bool NestedCallMode { get; set; }

    /// <summary>
    /// Chooses which installed apps a call may run, from the global setting, the certified-apps
    /// module and whether this is a nested call. The global setting overrides the nested flag. For
    /// example, with the setting off and the module active, a top-level call gets
    /// CertifiedAppsOnly and a nested call gets AllApps (the four modes of the app invoker).
    /// </summary>
    private IAppInvoker.CertifiedAppsMode CertifiedMode
    {
        get
        {
            // With the process-all setting on, module activation alone decides and NestedCallMode
            // is never read.
            if (DbProperty.CustomApps_ProcessAllApplications)
            {
                if (Activation.IsModuleActivated(ModuleInfo.ModuleId.Common_MimerexCertifiedApps))
                {
                    return IAppInvoker.CertifiedAppsMode.AllApps;
                }

                return IAppInvoker.CertifiedAppsMode.CertifiedAppsOnly;
            }

            if (Activation.IsModuleActivated(ModuleInfo.ModuleId.Common_MimerexCertifiedApps))
            {
                // Without the setting, nested calls are widened to AllApps here.
                // Top-level calls are limited to CertifiedAppsOnly.
                return NestedCallMode ? IAppInvoker.CertifiedAppsMode.AllApps : IAppInvoker.CertifiedAppsMode.CertifiedAppsOnly;
            }

            // With the module inactive, the pairing is the reverse of the branch above: top-level
            // calls get AllApps and nested calls get CertifiedAppsOnly.
            return NestedCallMode ? IAppInvoker.CertifiedAppsMode.CertifiedAppsOnly : IAppInvoker.CertifiedAppsMode.AllApps;
        }
    }

    /// <summary>
    /// Same decision table as CertifiedMode, except that either of two modules counts as active.
    /// For example, with the setting off and only Helpdesk_Kit_10 active, a top-level call gets
    /// CertifiedAppsOnly.
    /// </summary>
    private IAppInvoker.CertifiedAppsMode CommonCertifiedMode
    {
        get
        {
            if (DbProperty.CustomApps_ProcessAllApplications)
            {
                if (Activation.IsModuleActivated(ModuleInfo.ModuleId.Helpdesk_Kit_10) ||
                    Activation.IsModuleActivated(ModuleInfo.ModuleId.Common_MimerexCertifiedApps))
                {
                    return IAppInvoker.CertifiedAppsMode.AllApps;
                }

                return IAppInvoker.CertifiedAppsMode.CertifiedAppsOnly;    
            }


            if (Activation.IsModuleActivated(ModuleInfo.ModuleId.Helpdesk_Kit_10) ||
                Activation.IsModuleActivated(ModuleInfo.ModuleId.Common_MimerexCertifiedApps))
            {
                return NestedCallMode  ? IAppInvoker.CertifiedAppsMode.AllApps : IAppInvoker.CertifiedAppsMode.CertifiedAppsOnly;
            }

            // Reached only when neither module is active and the setting is off, which mirrors the
            // last branch of CertifiedMode.
            return NestedCallMode ? IAppInvoker.CertifiedAppsMode.CertifiedAppsOnly : IAppInvoker.CertifiedAppsMode.AllApps;
        }
    }

    [HttpPost]
    [Route("IActAutoAction_OnActCreated")]
    public IActionResult IActAutoAction_OnActCreated([FromBody] OnActCreatedRequest request)
    {
        try
        {
            // A new scope and transaction are opened per app, so each app's work commits on its
            // own. If OnActCreated throws, CommitTransaction is skipped, the using declaration
            // disposes the scope, and the exception reaches the outer catch.
            void action(IActAutoAction act)
            {
                using var scope = MimerexContext.GetConnectionScope();
                scope.BeginTransaction();
                act.OnActCreated(scope.LegacyConnection!, scope.LegacyTransaction!, request.ActId, request.PersonId);
                scope.CommitTransaction();

            }

            Invoke<IActAutoAction>(action, CertifiedMode, "IActAutoAction_OnActCreated");

            return Ok();
        }
        catch (Exception e)
        {
            // Puts both request ids in the logged text, and the wrapper keeps the original
            // exception as its inner exception.
            string text = "Exception during automatic action OnActCreated (actId = " + request.ActId +
                          ", personId = " + request.PersonId + ")";
            TenantDiagnosticsLog.Get().Error(e, text);
            throw new CustomAppException(text, e);
        }
    }

    [HttpPost]
    [Route("IActAutoAction_OnActChanged")]
    public IActionResult IActAutoAction_OnActChanged([FromBody] OnActChangedRequest request)
    {
        try
        {
            void action(IActAutoAction act)
            {
                using var scope = MimerexContext.GetConnectionScope();
                scope.BeginTransaction();
                // Properties from the request reach the app unchanged, alongside the same
                // connection and transaction pair the other act hooks use.
                act.OnActChanged(scope.LegacyConnection!, scope.LegacyTransaction!, request.ActId, request.PersonId, request.Properties);
                scope.CommitTransaction();
            }

            Invoke<IActAutoAction>(action, CertifiedMode, "IActAutoAction_OnActChanged");

            return Ok();
        }
        catch (Exception e)
        {
            var text = "Exception during automatic action OnActChanged (ticketId = " + request.ActId +
                       ", personId = " + request.PersonId + ")";
            TenantDiagnosticsLog.Get().Error(e, text);
            throw new CustomAppException(text, e);
        }
    }

    [HttpPost]
    [Route("IActAutoAction_OnActRemoved")]
    public IActionResult IActAutoAction_OnActRemoved([FromBody] OnActRemovedRequest request)
    {
        try
        {
            void action(IActAutoAction act)
            {
                using var scope = MimerexContext.GetConnectionScope();
                scope.BeginTransaction();
                act.OnActRemoved(scope.LegacyConnection!, scope.LegacyTransaction!, request.ActId,
                    request.PersonId);
                scope.CommitTransaction();
            }

            Invoke<IActAutoAction>(action, CertifiedMode, "IActAutoAction_OnActRemoved");

            return Ok();
        }
        catch (Exception e)
        {
            var text = "Exception during automatic action OnActRemoved (actId = " + request.ActId +
                       ", personId = " + request.PersonId + ")";
            TenantDiagnosticsLog.Get().Error(e, text);
            throw new CustomAppException(text, e);
        }
    }

    [HttpPost]
    [Route("ITicketAutoAction_OnTicketCreated")]
    public IActionResult ITicketAutoAction_OnTicketCreated([FromBody] OnTicketCreatedRequest request)
    {
        try
        {
            void action(ITicketAutoAction ticket)
            {
                using var scope = MimerexContext.GetConnectionScope();
                scope.BeginTransaction();
                ticket.OnTicketCreated(scope.LegacyConnection!, scope.LegacyTransaction!, request.TicketId,
                    request.PersonId);
                scope.CommitTransaction();
            }

            Invoke<ITicketAutoAction>(action, CertifiedMode, "ITicketAutoAction_OnTicketCreated");

            return Ok();
        }
        catch (Exception e)
        {
            var text = "Exception during automatic action OnTicketCreated (ticketId = " + request.TicketId +
                       ", personId = " + request.PersonId + ")";
            TenantDiagnosticsLog.Get().Error(e, text);
            throw new CustomAppException(text, e);
        }
    }

    [HttpPost]
    [Route("ITicketAutoAction_OnTicketChanged")]
    public IActionResult ITicketAutoAction_OnTicketChanged([FromBody] OnTicketChangedRequest request)
    {
        try
        {
            // A PersonId of zero is swapped for the system person's id before any app runs, so
            // apps and the error text both see that id. Any nonzero id passes through as sent.
            if (request.PersonId == 0)
            {
                request.PersonId = Person.GetSystem().iPersonId;
            }

            void action(ITicketAutoAction ticket)
            {
                using var scope = MimerexContext.GetConnectionScope();
                scope.BeginTransaction();
                ticket.OnTicketChanged(scope.LegacyConnection!, scope.LegacyTransaction!, request.TicketId,
                    request.PersonId, request.Properties);
                scope.CommitTransaction();
            }

            Invoke<ITicketAutoAction>(action, CertifiedMode, "ITicketAutoAction_OnTicketChanged");

            return Ok();
        }
        catch (Exception e)
        {
            var text = "Exception during automatic action OnTicketChanged (ticketId = " + request.TicketId +
                       ", personId = " + request.PersonId + ")";
            TenantDiagnosticsLog.Get().Error(e, text);
            throw new CustomAppException(text, e);
        }
    }

    [HttpPost]
    [Route("ITicketApprovalAutoAction_OnApproved")]
    public IActionResult ITicketApprovalAutoAction_OnApproved([FromBody] OnApprovedRequest request)
    {
        try
        {
            void action(ITicketApprovalAutoAction task)
            {
                using var scope = MimerexContext.GetConnectionScope();
                scope.BeginTransaction();
                // Approval and rejection pass a single ApprovalItemId, while the approver-added
                // and approver-canceled hooks pass the ApprovalItemIds collection.
                task.OnApproved(scope.LegacyConnection!, scope.LegacyTransaction!, request.TicketId,
                    request.ApprovalItemId);
                scope.CommitTransaction();
            }

            Invoke<ITicketApprovalAutoAction>(action, CertifiedMode, "ITicketApprovalAutoAction_OnApproved");

            return Ok();
        }
        catch (Exception e)
        {
            var text = "Exception during automatic action OnApproved (ticketId = " + request.TicketId +
                       ", approvalItemId = " + request.ApprovalItemId + ")";
            TenantDiagnosticsLog.Get().Error(e, text);
            throw new CustomAppException(text, e);
        }
    }

    [HttpPost]
    [Route("ITicketApprovalAutoAction_OnRejected")]
    public IActionResult ITicketApprovalAutoAction_OnRejected([FromBody] OnRejectedRequest request)
    {
        try
        {
            void action(ITicketApprovalAutoAction task)
            {
                using var scope = MimerexContext.GetConnectionScope();
                scope.BeginTransaction();
                task.OnRejected(scope.LegacyConnection!, scope.LegacyTransaction!, request.TicketId,
                    request.ApprovalItemId);
                scope.CommitTransaction();
            }

            Invoke<ITicketApprovalAutoAction>(action, CertifiedMode, "ITicketApprovalAutoAction_OnRejected");

            return Ok();
        }
        catch (Exception e)
        {
            var text = "Exception during automatic action OnRejected (ticketId = " + request.TicketId +
                       ", approvalItemId = " + request.ApprovalItemId + ")";
            TenantDiagnosticsLog.Get().Error(e, text);
            throw new CustomAppException(text, e);
        }
    }

    [HttpPost]
    [Route("ITicketApprovalAutoAction_OnApproverAdded")]
    public IActionResult ITicketApprovalAutoAction_OnApproverAdded([FromBody] OnApproverAddedRequest request)
    {
        try
        {
            void action(ITicketApprovalAutoAction task)
            {
                using var scope = MimerexContext.GetConnectionScope();
                scope.BeginTransaction();
                // The whole ApprovalItemIds value from the request is handed to the app as it
                // stands.
                task.OnApproverAdded(scope.LegacyConnection!, scope.LegacyTransaction!, request.TicketId,
                    request.ApprovalItemIds);
                scope.CommitTransaction();
            }

            Invoke<ITicketApprovalAutoAction>(action, CertifiedMode, "ITicketApprovalAutoAction_OnApproverAdded");

            return Ok();
        }
        catch (Exception e)
        {
            var text = "Exception during automatic action OnApproverAdded (ticketId = " + request.TicketId +
                       ", approvalItemIds = " + request.ApprovalItemIds + ")";
            TenantDiagnosticsLog.Get().Error(e, text);
            throw new CustomAppException(text, e);
        }
    }

    [HttpPost]
    [Route("ITicketApprovalAutoAction_OnApproverCanceled")]
    public IActionResult ITicketApprovalAutoAction_OnApproverCanceled([FromBody] OnApproverCanceledRequest request)
    {
        try
        {
            void action(ITicketApprovalAutoAction task)
            {
                using var scope = MimerexContext.GetConnectionScope();
                scope.BeginTransaction();
                task.OnApproverCanceled(scope.LegacyConnection!, scope.LegacyTransaction!, request.TicketId,
                    request.ApprovalItemIds);
                scope.CommitTransaction();
            }

            Invoke<ITicketApprovalAutoAction>(action, CertifiedMode, "ITicketApprovalAutoAction_OnApproverCanceled");

            return Ok();
        }
        catch (Exception e)
        {
            var text = "Exception during automatic action OnApproverCanceled (ticketId = " + request.TicketId +
                       ", approvalItemIds = " + request.ApprovalItemIds + ")";
            TenantDiagnosticsLog.Get().Error(e, text);
            throw new CustomAppException(text, e);
        }
    }

    [HttpPost]
    [Route("IMailMessageAutoAction_OnMessageReceived")]
    public IActionResult IMailMessageAutoAction_OnMessageReceived([FromBody] OnMessageReceivedRequest request)
    {
        try
        {
            var message = new MailMessage();
            using (var scope = MimerexContext.GetConnectionScope())
            {
                // The stored EML bytes are read once with a parameterized query and parsed into
                // one MailMessage before any app runs. Every app then receives that same instance,
                // so changes one app makes to it are visible to the next.
                using (SqlCommand cmd = new SqlCommand("SELECT EmlMail FROM ReceivedMessage WHERE id = @id", scope.LegacyConnection))
                {
                    cmd.Parameters.AddWithValue("@id", request.MessageId);
                    // If the EmlMail column holds NULL, the returned DBNull cannot be cast to
                    // byte[]. The InvalidCastException then goes to the outer catch.
                    byte[] rawMessage = (byte[])cmd.ExecuteScalar();
                    message.Load(rawMessage);    
                }
            }

            // Shared across callbacks: once any app returns false from OnMessageReceived, it stays
            // false for the rest of the request.
            bool processNext = true;

            bool action(IMailMessageAutoAction mail)
            {
                // After an app has asked to stop, later callbacks return false without opening a
                // scope or calling their app.
                if (!processNext) return false;
                using var scope = MimerexContext.GetConnectionScope();
                scope.BeginTransaction();
                var processNextMethod = mail.OnMessageReceived(scope.LegacyConnection!, scope.LegacyTransaction!,
                    message, request.SectionId, request.TicketId, request.FromPersonId);

                if (!processNextMethod)
                {
                    processNext = false;
                }

                scope.CommitTransaction();

                // Returns true whenever the app was called, whatever the app answered; that answer
                // travels only through processNext.
                return true;
            }

            Invoke<IMailMessageAutoAction>(action, CertifiedMode, "IMailMessageAutoAction_OnMessageReceived");

            // The response body is processNext: true when no app returned false, or when no app
            // was called at all.
            return Ok(processNext);

        }
        catch (Exception e)
        {
            var text = "Exception during automatic action OnMessageReceived (messageId = " + request.MessageId +
                       ", sectionId = " + request.SectionId + ", ticketId = " + request.TicketId + ", fromPersonId = " + request.FromPersonId + ")";
            TenantDiagnosticsLog.Get().Error(e, text);
            throw new CustomAppException(text, e);
        }
    }

    [HttpPost]
    [Route("IPeriodicAction_OnPeriod")]
    public IActionResult IPeriodicAction_OnPeriod()
    {
        try
        {
            void action(IPeriodicAction periodic)
            {
                // Periodic apps get only a connection. No transaction is begun or committed here,
                // so any transaction handling rests with the app.
                using var scope = MimerexContext.GetConnectionScope();
                periodic.OnPeriod(scope.LegacyConnection!);
            }

            // Uses CommonCertifiedMode, so either module enables the wider app set for periodic
            // runs.
            Invoke<IPeriodicAction>(action, CommonCertifiedMode, "IPeriodicAction_OnPeriod");
            return Ok();
        }
        catch (Exception e)
        {
            var text =
                $"Exception during periodic custom actions, no more periodic actions will be executed during this period.";
            TenantDiagnosticsLog.Get().Error(e, text);
            throw new CustomAppException(text, e);
        }
    }

    [HttpPost]
    [Route("ICommand_Show")]
    public IActionResult ICommand_Show([FromBody] GetCustomTicketCommandsRequest request)
    {
        // Declared outside the try so the callback can fill it. It is returned empty, as a JSON
        // array with no items, when no app chooses to show its command.
        var commandsDesc = new List<CommandDesc>();
        try
        {
            void action(ICommand command)
            {
                using var scope = MimerexContext.GetConnectionScope();
                // Each app decides by its own Show result for this ticket and person. Descriptions
                // are appended in the order the callback is invoked.
                if (command.Show(scope.LegacyConnection!, request.TicketId, request.PersonId))
                {
                    commandsDesc.Add(command.CommandDesc);
                }
            }
            Invoke<ICommand>(action, CertifiedMode, "ICommand_Show");
            return Ok(commandsDesc);
        }
        catch (Exception e)
        {
            var text = "Exception during TicketCustomCommands (ticketId = " + request.TicketId + ", personId = " +
                       request.PersonId + ")";
            TenantDiagnosticsLog.Get().Error(e, text);
            throw new CustomAppException(text, e);
        }
    }

    [HttpPost]
    [Route("ICommand_Run")]
    public IActionResult ICommand_Run([FromBody] RunCustomTicketCommandRequest request)
    {
        // This default stands when no command matches CommandId, so the caller gets an Error
        // result with the text "Command was not evaluated." and an empty third value.
        Tuple<bool, string, string> tupleResult = new Tuple<bool, string, string>(false, "Command was not evaluated.", string.Empty);
        try
        {
            bool action(ICommand command)
            {
                using var scope = MimerexContext.GetConnectionScope();
                // The scope is opened before the id check, so every app the callback visits gets a
                // connection even when its command does not match.
                if (command.CommandDesc.Id == request.CommandId)
                {
                    tupleResult = command.Run(scope.LegacyConnection!, request.TicketId, request.PersonId);
                    return true;
                }
                return false;
            }
            Invoke<ICommand>(action, CertifiedMode, "ICommand_Run");
            // For example, Run returning (true, "Done", "x") gives a Success result with "Done"
            // and "x", and Run returning false for its first item gives Error with the same two
            // strings.
            MessageType type = tupleResult.Item1 ? MessageType.Success : MessageType.Error;
            CommandResult result = new CommandResult(type, tupleResult.Item2, tupleResult.Item3);
            return Ok(result);
        }
        catch (Exception e)
        {
            var text = "Exception during RunTicketCustomCommand (commandId = " + request.CommandId + ", ticketId = " + request.TicketId + ", personId = " +
                       request.PersonId + ")";
            TenantDiagnosticsLog.Get().Error(e, text);
            throw new CustomAppException(text, e);
        }
    }

    [HttpPost]
    [Route("GetCommand")]
    public IActionResult GetCommand([FromBody] GetCommandRequest request)
    {
        // Returned as-is, a default CommandDesc, when no app's command has the requested id.
        CommandDesc result = new ();
        try
        {
            bool action(ICommand command)
            {
                // No connection is needed because only the description is read. The callback
                // returns false even on a match, and if several apps share the id, the last one
                // visited wins.
                if (command.CommandDesc.Id == request.CommandId)
                {
                    result = command.CommandDesc;
                }
                return false;
            }
            Invoke<ICommand>(action, CertifiedMode, "GetCommand");
            return Ok(result);
        }
        catch (Exception e)
        {
            var text = "Exception during GetCommand (commandId = " + request.CommandId + ")";
            TenantDiagnosticsLog.Get().Error(e, text);
            throw new CustomAppException(text, e);
        }
    }

    [HttpPost]
    [Route("IGeneralCommand_Show")]
    public IActionResult IGeneralCommand_Show([FromBody] CustomGeneralCommandsRequest request)
    {
        var commandsDesc = new List<CommandDesc>();
        try
        {
            void action(IGeneralCommand command)
            {
                using var scope = MimerexContext.GetConnectionScope();
                // Same collection pattern as ticket commands, but Show gets only the person and no
                // ticket. The mode is CommonCertifiedMode.
                if (command.Show(scope.LegacyConnection!, request.PersonId))
                {
                    commandsDesc.Add(command.CommandDesc);
                }
            }
            Invoke<IGeneralCommand>(action, CommonCertifiedMode, "IGeneralCommand_Show");
            return Ok(commandsDesc);
        }
        catch (Exception e)
        {
            var text = "Exception during CustomGeneralCommnads (personId = " + request.PersonId + ")";
            TenantDiagnosticsLog.Get().Error(e, text);
            throw new CustomAppException(text, e);
        }
    }

    [HttpPost]
    [Route("IGeneralCommand_Run")]
    public IActionResult IGeneralCommand_Run([FromBody] RunCustomGeneralCommandRequest request)
    {
        Tuple<bool, string, string> tupleResult;
        try
        {
            // Assigned inside the try so the variable is definitely assigned before the callback
            // captures it. Its default message lacks the trailing period used for ticket commands.
            tupleResult = new Tuple<bool, string, string>(false, "Command was not evaluated", string.Empty);
            void action(IGeneralCommand command)
            {
                using var scope = MimerexContext.GetConnectionScope();
                if (command.CommandDesc.Id == request.CommandId)
                {
                    // The callback returns nothing, so each matching app overwrites tupleResult
                    // and the last match's result is the one returned.
                    tupleResult = command.Run(scope.LegacyConnection!, request.PersonId);
                }
            }
            Invoke<IGeneralCommand>(action, CommonCertifiedMode, "IGeneralCommand_Run");
            MessageType type = tupleResult.Item1 ? MessageType.Success : MessageType.Error;
            CommandResult result = new CommandResult(type, tupleResult.Item2, tupleResult.Item3);
            return Ok(result);
        }
        catch (Exception e)
        {
            var text = "Exception during RunCustomGeneralCommand (commandId = " + request.CommandId + ", personId = " +
                       request.PersonId + ")";
            TenantDiagnosticsLog.Get().Error(e, text);
            throw new CustomAppException(text, e);
        }
    }

    [HttpPost]
    [Route("GetGeneralCommand")]
    public IActionResult GetGeneralCommand([FromBody] GetGeneralCommandRequest request)
    {
        CommandDesc result;
        try
        {
            // Stays a default CommandDesc when nothing matches; as with GetCommand, the last
            // matching app visited wins.
            result = new CommandDesc();
            bool action(IGeneralCommand command)
            {
                if (command.CommandDesc.Id == request.CommandId)
                {
                    result = command.CommandDesc;
                }
                return false;
            }
            Invoke<IGeneralCommand>(action, CommonCertifiedMode, "GetGeneralCommand");
            return Ok(result);
        }
        catch (Exception e)
        {
            var text = "Exception during GetGeneralCommand (commandId = " + request.CommandId + ")";
            TenantDiagnosticsLog.Get().Error(e, text);
            throw new CustomAppException(text, e);
        }
    }

    [HttpPost]
    [Route("IView_Show")]
    public IActionResult IView_Show([FromBody] GetCustomTicketViewRequest request)
    {
        // Filled by the callback with one entry per app that returns a non-empty address.
        var result = new List<CustomViewDesc>();

        // The action is evaluated on each custom app.
        void action(IView customView)
        {
            using var scope = MimerexContext.GetConnectionScope();
            scope.BeginTransaction();
            // The try sits inside the callback so that a rollback targets this app's own scope
            // before the exception leaves.
            try
            {
                string viewResult = customView.Show(scope.LegacyConnection!, scope.LegacyTransaction!, request.TicketId, request.PersonId);
                // A null or empty result means the app offers no view. The callback returns before
                // committing, and disposing the scope ends the uncommitted transaction.
                if (string.IsNullOrEmpty(viewResult))
                {
                    return;
                }
                // The Uri constructor throws UriFormatException for a relative or malformed
                // string. That happens before Add, so a bad address is never listed and instead
                // lands in the catch below.
                Uri mcf = new(viewResult);
                result.Add(new CustomViewDesc(customView.name, viewResult, customView.id));
                scope.CommitTransaction();
            }
            catch (Exception e)
            {
                scope.RollbackTransaction();
                CustomAppException ex = new CustomAppException("Exception during computing custom views. (ticketId = " + request.TicketId + ", personId = " +
                                                                         request.PersonId + ", ViewId = " + customView.id + ")", e);
                // Kept in a nested try so that a failure while reading the view's members or type
                // does not replace the wrapped exception. The failure is stored under its own key
                // instead.
                try
                {
                    ex.Data.Add("ticketId", request.TicketId);
                    ex.Data.Add("personId", request.PersonId);
                    ex.Data.Add("ViewName", customView.name);
                    ex.Data.Add("ViewId", customView.id);
                    ex.Data.Add("ViewClass", customView.GetType().FullName);
                }
                catch (Exception dataEx)
                {
                    ex.Data.Add("Data collect exception", dataEx);
                }

                // Throws the new wrapper, so its stack trace starts here, while the app's original
                // exception and stack remain in InnerException.
                throw ex;
            }
        }

        // There is no outer try here, so nothing is written to the diagnostics log in this method.
        // Exceptions leave as the CustomAppException built in the callback.
        Invoke<IView>(action, CertifiedMode, "IView_Show");

        // With no views, this returns a bare Ok with no body rather than an empty list, unlike the
        // command endpoints.
        return result.Count > 0 ? Ok(result) : Ok();
    }
}
