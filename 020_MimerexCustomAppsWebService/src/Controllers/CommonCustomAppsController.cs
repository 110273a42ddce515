/*
 * Serves the Common routes that let the site ask custom apps which entity commands and tabs to
 * show, and run a chosen command, each through the base Invoke under CertifiedMode. The show
 * requests keep only apps registered for the requested entity that answer Show true, tagging each
 * result with the app's own Id. Run keeps the result of the app whose Id matches the command id.
 * Exceptions are logged to the tenant diagnostics log and rethrown as CustomAppException: per
 * request for commands, per app callback for tabs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Internal;
using Mimerex.Apps.API;
using Mimerex.Apps;
using Mimerex.CustomApps.WebService.AAD;
using Microsoft.AspNetCore.Mvc;
using Mimerex.Global;
using Mimerex.Context;
using Mimerex.CustomApps.WebService.Exceptions;
using CommandResult = Mimerex.Apps.API.CommandResult;

namespace Mimerex.CustomApps.WebService.Controllers
{
    [AADAuthorize]
    [Route("Common")]
    public class CommonCustomAppsController : BaseController
    {
        internal bool NestedCallMode { get; set; } = false;
        /// <summary>
        /// Same decision as the AM controller, except that activation of either the certified-apps
        /// module or the certified-WS module counts as activated. For example, with the property
        /// off, only the WS module active and NestedCallMode false, the result is
        /// CertifiedAppsOnly.
        /// </summary>
        IAppInvoker.CertifiedAppsMode CertifiedMode
        {
            get
            {
                if (DbProperty.CustomApps_ProcessAllApplications)
                {
                    if (Activation.IsModuleActivated(ModuleInfo.ModuleId.MimerexCertifiedApps) ||
                        Activation.IsModuleActivated(ModuleInfo.ModuleId.MimerexCertifiedWS))

                        return IAppInvoker.CertifiedAppsMode.AllApps;
                    return IAppInvoker.CertifiedAppsMode.CertifiedAppsOnly;
                }
                else
                {
                    if (Activation.IsModuleActivated(ModuleInfo.ModuleId.MimerexCertifiedApps) ||
                        Activation.IsModuleActivated(ModuleInfo.ModuleId.MimerexCertifiedWS))
                    {
                        if (!NestedCallMode)
                            return IAppInvoker.CertifiedAppsMode.CertifiedAppsOnly;
                        return IAppInvoker.CertifiedAppsMode.AllApps;
                    }
                    else
                    {
                        if (!NestedCallMode)
                            return IAppInvoker.CertifiedAppsMode.AllApps;
                        return IAppInvoker.CertifiedAppsMode.CertifiedAppsOnly;
                    }
                }
            }
        }

        [HttpPost]
        [Route("IEntityCommand_Show")]
        public IActionResult IEntityCommand_Show([FromBody] GetCustomEntityCommandRequest request)
        {
            List<EntityCommandShowResult> showResult = new List<EntityCommandShowResult>();
            try
            {
                Invoke<IEntityCommand>(
                    command =>
                    {
                        // Apps registered for other entities are skipped without calling Show.
                        if (command.Entity == request.Entity)
                        {
                            EntityCommandShowResult showCommandResult = command.Show(request.EntityId, request.PersonId);

                            if (showCommandResult.Show)
                            {
                                // A new result is built so that Id and Entity come from the
                                // command itself, while Icon, Position and Name come from the
                                // app's answer.
                                showResult.Add(
                                    new EntityCommandShowResult
                                    {
                                        Id = command.Id,
                                        Entity = command.Entity,
                                        Icon = showCommandResult.Icon,
                                        Position = showCommandResult.Position,
                                        Name = showCommandResult.Name
                                    });
                            }
                        }
                    }, CertifiedMode);
                // An empty list is still returned as a 200 with an empty array.
                return Ok(showResult);
            }
            catch (Exception ex)
            {
                string errorMessage = $"Exception during {nameof(IEntityCommand_Show)} ({nameof(request.Entity)} = {request.Entity}, {nameof(request.EntityId)} = {request.EntityId},  {nameof(request.PersonId)} = {request.PersonId})";
                TenantDiagnosticsLog.Get().Error(ex, errorMessage);
                throw new CustomAppException(errorMessage, ex);
            }
        }

        [HttpPost]
        [Route("IEntityCommand_Run")]
        public IActionResult IEntityCommand_Run([FromBody] RunCustomEntityCommandRequest request)
        {
            CommandResult result = null;
            try
            {
                Invoke<IEntityCommand>(
                    command =>
                    {
                        // The connection scope is opened for every app callback, including those
                        // whose Id does not match.
                        using (MimerexContext.GetConnectionScope())
                        {
                            // If several apps share the command id, each one overwrites result,
                            // and the last one run wins.
                            if(command.Id == request.CommandId)
                                result = command.Run(request.EntityId, request.PersonId);
                        }    
                    }, CertifiedMode);

                // Reached when no app matched the command id or the matching app returned null.
                // The exception is caught below and rewrapped with the request details.
                if (result == null)
                {
                    throw new Exception("Execution ended with error");
                }
                // Answered as the site reads it (008's CommandResult: MessageType, Message, NavigateToUrl), the app's
                // result handed on as the site's own invoker hands on a local app's (information when complete).
                return Ok(new Mimerex.API.Common.Model.CustomApps.CommandResult(result.Complete ? MessageType.Information : MessageType.Error, result.Message, result.Url));
            }
            catch (Exception ex)
            {
                string errorMessage = $"Exception during {nameof(IEntityCommand_Run)} ({nameof(request.Entity)} = {request.Entity}, {nameof(request.EntityId)} = {request.EntityId},  {nameof(request.PersonId)} = {request.PersonId})";
                TenantDiagnosticsLog.Get().Error(ex, errorMessage);
                throw new CustomAppException(errorMessage, ex);
            }
        }

        [HttpPost]
        [Route("IEntityTab_Show")]
        public IActionResult IEntityTab_Show([FromBody] GetCustomEntityTabRequest request)
        {
            List<EntityTabShowResult> result = new List<EntityTabShowResult>();
            Invoke<IEntityTab>(
                customView =>
                {
                    // The try sits inside the callback here, so the log entry can include the
                    // failing tab's Id.
                    try
                    {
                        if (customView.Entity == request.Entity)
                        {
                            EntityTabShowResult showCustomViewResult = customView.Show(request.EntityId, request.PersonId);
                            // A null answer is treated the same as Show false.
                            if (showCustomViewResult != null && showCustomViewResult.Show)
                            {
                                // A visible tab without a Url is dropped rather than reported as
                                // an error.
                                if (string.IsNullOrEmpty(showCustomViewResult.Url))
                                {
                                    return;
                                }
                                // Constructed only to validate the Url. A relative or malformed
                                // Url throws UriFormatException, which the catch below logs and
                                // rethrows with the tab's Id.
                                Uri validUri = new Uri(showCustomViewResult.Url);
                                // The app's own Id overwrites any Id its answer carried.
                                showCustomViewResult.Id = customView.Id;
                                result.Add(showCustomViewResult);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string errorMessage = $"Exception during {nameof(IEntityTab_Show)} (TabId = {customView.Id}, {nameof(request.Entity)} = {request.Entity}, {nameof(request.EntityId)} = {request.EntityId},  {nameof(request.PersonId)} = {request.PersonId})";
                        TenantDiagnosticsLog.Get().Error(ex, errorMessage);
                        throw new CustomAppException(errorMessage, ex);
                    }
                }, CertifiedMode);

            // With no tabs, the response is a 200 with no body rather than an empty array, unlike
            // IEntityCommand_Show.
            if (result.Any())
            {
                return Ok(result);
            }
            else
            {
                return Ok();
            }
        }
    }
}
