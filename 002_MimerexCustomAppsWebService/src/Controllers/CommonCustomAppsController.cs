/*
 * Serves POST endpoints under the Common prefix that list and run custom entity commands and list
 * custom entity tabs supplied by apps. Each endpoint hands a delegate to AppInvoker.Invoke, which
 * calls it with IEntityCommand or IEntityTab implementations. The delegate filters by entity or
 * command id and accumulates into a list or variable captured from the endpoint. The controller is
 * reachable when either the AM or the SD custom-apps module is activated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Mimerex.API.Common.Http;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Context;
using Mimerex.API.Utils;
using Mimerex.Apps;
using Mimerex.Apps.API;
using Mimerex.Context.DB;
using Mimerex.Custom.Apps.WebService.AAD;
using Mimerex.Context;
using ActivationAttribute = Mimerex.Custom.Apps.WebService.Infrastructure.ActivationAttribute;
using Mimerex.Custom.Apps.WebService.Exceptions;

namespace Mimerex.Custom.Apps.WebService.Controllers
{
    [Activation(RequiredModules = ActivationAttribute.ModulesCombination.AMorSDCustomApps)]
    [AADAuthorize]
    [RoutePrefix("Common")]
    public class CommonCustomAppsController : ApiController
    {
        private IAppInvoker AppInvoker => CacheUtil.GetOrCreateCachedItem("WS_AppInvoker",
                () => new AppInvoker(), 1140, 0, true);

        [HttpPost]
        [Route("GetCustomEntityCommands")]
        public IHttpActionResult GetCustomEntityCommands([FromBody] GetCustomEntityCommandRequest request)
        {
            var showResult = new List<EntityCommandShowResult>();

            try
            {
                // Commands for another entity, or whose Show result says not to show, are skipped;
                // the rest become EntityCommandShowResult entries in the order the delegate is
                // called.
                AppInvoker.Invoke<IEntityCommand>(delegate (IEntityCommand command)
                {
                    if (command.Entity != request.Entity)
                    {
                        return;
                    }

                    var canShow = command.Show(request.EntityId, request.PersonId);
                    if (!canShow.Show)
                    {
                        return;
                    }

                    showResult.Add(new EntityCommandShowResult
                    {
                        Id = command.Id,
                        Entity = command.Entity,
                        Icon = canShow.Icon,
                        Position = canShow.Position,
                        Name = canShow.Name
                    });
                });

                return Ok(showResult);
            }
            catch (Exception exc)
            {
                throw new CustomAppException(
                    $"Exception during {nameof(GetCustomEntityCommands)} ({nameof(request.Entity)} = {request.Entity}, {nameof(request.EntityId)} = {request.EntityId},  {nameof(request.PersonId)} = {request.PersonId})", exc);
            }
        }

        [HttpPost]
        [Route("RunCustomEntityCommand")]
        public IHttpActionResult RunCustomEntityCommand([FromBody] RunCustomEntityCommandRequest request)
        {

            CommandResult result = null;
            try
            {
                // If several commands share the requested id, the last one invoked overwrites
                // result.
                AppInvoker.Invoke<IEntityCommand>(delegate (IEntityCommand command)
                {
                    using (var scope = MimerexContext.GetConnectionScope())
                    {
                        if (command.Id != request.CommandId)
                        {
                            return;
                        }

                        result = command.Run(request.EntityId, request.PersonId);
                    }
                });

                // A request with no matching command and a command that returns null both end up
                // here, and both are reported as a CustomAppException wrapping this generic
                // exception.
                if (result == null)
                {
                    throw new Exception("Execution ended with error");
                }

                return Ok(result);
            }
            catch (Exception exc)
            {
                throw new CustomAppException(
                    $"Exception during {nameof(RunCustomEntityCommandRequest)} ({nameof(request.Entity)} = {request.Entity}, {nameof(request.EntityId)} = {request.EntityId},  {nameof(request.PersonId)} = {request.PersonId})", exc);
            }
        }

        [HttpPost]
        [Route("GetCustomEntityTabs")]

        public IHttpActionResult GetCustomEntityTabs([FromBody] GetCustomEntityTabRequest request)
        {
            var result = new List<EntityTabShowResult>();

            AppInvoker.Invoke<IEntityTab>(delegate (IEntityTab customView) 
            {
                // The try sits inside the delegate, so the wrapped exception names the failing
                // tab; an exception thrown by Invoke outside a delegate call is not wrapped.
                try
                {
                    if (customView.Entity != request.Entity)
                    {
                        return;
                    }

                    var showResult = customView.Show(request.EntityId, request.PersonId);
                    // Tabs that return no result, are hidden or have no URL are dropped silently.
                    if (showResult == null || !showResult.Show)
                    {
                        return;
                    }

                    if (String.IsNullOrEmpty(showResult.Url))
                    {
                        return;
                    }

                    // Constructing a Uri throws UriFormatException for an invalid or relative URL,
                    // and that exception fails the whole request through the catch below.
                    Uri hostpath = new Uri(showResult.Url);

                    // The tab's own Id overwrites whatever Id the app put in its show result.
                    showResult.Id = customView.Id;
                    result.Add(showResult);
                }
                catch (Exception exc)
                {
                    throw new CustomAppException(
                        $"Exception during {nameof(GetCustomEntityTabs)} (TabId = {customView.Id}, {nameof(request.Entity)} = {request.Entity}, {nameof(request.EntityId)} = {request.EntityId},  {nameof(request.PersonId)} = {request.PersonId})", exc);
                }
            });

            // An empty list is answered with a 200 that has no body rather than an empty JSON
            // array.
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
