/*
 * Runs a custom command on an entity and reports the outcome either as JSON for script callers or
 * as a page or redirect for browser navigation. Ticket and generic commands take a numeric id, and
 * all other entities take a URL-encoded id. The full JSON answer is made of a rendered modal, a
 * redirect URL to the entity's Index page and a toast header. Exceptions fall back to the same
 * shapes, built from whatever model exists at that point.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Custom;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Mimerex.WebApp.Controllers.Common
{
    public class CustomCommandsController : Infrastructure.Controller
    {
        public CustomCommandsController() : base("", AppIds.SD) { }

        public ActionResult CustomCommand(API.Common.Model.CustomApps.Entity entity, string commandId, int entityId = 0)
        {
            // Starts as an empty result so the early exit and the catch block still have a model
            // to render.
            CommandExecutedModel model = new CommandExecutedModel();

            try
            {
                if (entity == API.Common.Model.CustomApps.Entity.Ticket || entity == API.Common.Model.CustomApps.Entity.Generic)
                {
                    IExecuteCommandModel executeCommand;

                    int commandNumberId;
                    // A non-numeric id for these two entities ends the call at once with the empty
                    // result page, even for JSON callers.
                    if (int.TryParse(commandId, out commandNumberId))
                    {
                        // Only the ticket command uses entityId.
                        if (entity == API.Common.Model.CustomApps.Entity.Ticket)
                            executeCommand = new TicketCustomCommandModel(commandNumberId, entityId);
                        else
                            executeCommand = new CustomGeneralCommandModel(commandNumberId);

                        executeCommand.Execute();
                        model = new CommandExecutedModel(executeCommand.CommandResult);

                    }
                    else
                    {
                        return View("CustomCommandExecuted", model);
                    }
                }
                else
                {
                    // Ids for other entities arrive URL-encoded, so they are decoded before use.
                    string decodedCommandId = System.Web.HttpUtility.UrlDecode(commandId);
                    EntityCustomCommandModel executeCommand = new EntityCustomCommandModel(entity, decodedCommandId, entityId);
                    model = executeCommand.Execute();
                }

                var modalContent = RenderPartialView("_CustomCommandExecutedModal", model, new ViewDataDictionary(new EmptyModelMetadataProvider(), new ModelStateDictionary()));
                var result = new
                {
                    modalContent,
                    redirectUrl = Url.DefaultAction("Index", model.GetEntityControllerName(), new { id = entityId }),
                    toastHeader = model.HeaderText
                };
                var myResult = Json(result);
                // Callers are split by the Accept header: any application/json entry selects the
                // JSON answers.
                if (Request.GetTypedHeaders().Accept.Any(x => x.MediaType.Value == "application/json"))
                {
                    if (string.IsNullOrEmpty(model.NavigateToUrl))
                    {
                        // With no message to show, the script gets a bare marker with CommandId -1
                        // instead of the modal.
                        if (string.IsNullOrEmpty(model.Message) || model.MessageType == API.Common.Model.CustomApps.MessageType.None)
                            return Json(new { Command = "", CommandId = -1 });
                        else
                            return myResult;
                    }
                    else
                        return Json(new { Command = "", CommandId = -1, NavigateToUrl = model.NavigateToUrl });
                }
                else
                {
                    // Browser navigation redirects only when a URL is set and the message type is
                    // not NavigateToUrl; that type falls through to the result page.
                    if (model.MessageType != API.Common.Model.CustomApps.MessageType.NavigateToUrl && !string.IsNullOrEmpty(model.NavigateToUrl))
                    {
                        Uri uriResult;
                        // Absolute URLs are redirected to in their escaped form and relative ones
                        // as given; a string that is neither shows the result page.
                        if (Uri.TryCreate(model.NavigateToUrl, UriKind.Absolute, out uriResult) && uriResult.IsAbsoluteUri)
                        {
                            var encodedUri = uriResult.GetComponents(UriComponents.AbsoluteUri, UriFormat.UriEscaped);
                            return new RedirectResult(encodedUri);
                        }

                        Uri uri;
                        if (Uri.TryCreate(model.NavigateToUrl, UriKind.Relative, out uri))
                        {
                            return new RedirectResult(model.NavigateToUrl);
                        }
                        else
                        {
                            return View("CustomCommandExecuted", model);
                        }
                    }


                    return View("CustomCommandExecuted", model);
                }
            }
            catch (Exception)
            {
                // The model here is either the empty default or one assigned before the failure,
                // and the exception itself is not reported.
                if (Request.GetTypedHeaders().Accept.Any(x => x.MediaType.Value == "application/json"))
                {
                    var modalContent = RenderPartialView("_CustomCommandExecutedModal", model, new ViewDataDictionary(new EmptyModelMetadataProvider(), new ModelStateDictionary()));
                    var result = new
                    {
                        modalContent,
                        redirectUrl = Url.DefaultAction("Index", model.GetEntityControllerName(), new { id = entityId }),
                        toastHeader = model.HeaderText
                    };
                    return Json(result);

                }
                else
                {
                    return View("CustomCommandExecuted", model);
                }
            }
        }
    }
}
