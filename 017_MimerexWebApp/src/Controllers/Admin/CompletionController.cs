/*
 * Editor support endpoints for script code: completion, signature help, hover and code checks.
 * Each action gets a workspace from GetWorkspace, which caches one per script and current person
 * and loads the request's code into it, then asks that workspace for the answer. Any exception is
 * swallowed and turned into an empty JSON array, so the editor gets no results instead of an
 * error.
 */
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.CompletionProvider;
using Mimerex.WebApp.Infrastructure.CompletionProvider.Api;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "CustomApplicationsManager, Administrator")]
    public class CompletionController : Microsoft.AspNetCore.Mvc.Controller
    {
        private IScriptService scriptService;

        public CompletionController(IScriptService scriptService)
        {
            this.scriptService = scriptService;
        }

        [HttpPost]
        public async Task<ActionResult> Complete([FromBody] CompletionRequest request, CancellationToken cancellationToken)
        {
            try
            {
                var workspace = GetWorkspace(request);
                var items = await workspace.GetTabCompletion(request.Position, cancellationToken);

                return Json(items);
            }
            catch
            {
                return Json(Array.Empty<TabCompletionResult>());
            }
        }

        [HttpPost]
        public async Task<ActionResult> Signature([FromBody] CompletionRequest request, CancellationToken cancellationToken)
        {
            try
            {
                var workspace = GetWorkspace(request);
                var item = await workspace.GetSignatureHelp(request.Position, cancellationToken);

                return Json(item);
            }
            catch
            {
                return Json(Array.Empty<SignatureHelpResult>());
            }
        }

        [HttpPost]
        public async Task<ActionResult> Hover([FromBody] CompletionRequest request)
        {
            try
            {
                var workspace = GetWorkspace(request);
                // No cancellation token is passed here, unlike the other actions.
                var item = await workspace.GetHoverInformation(request.Position);

                return Json(item);
            }
            catch
            {
                return Json(Array.Empty<HoverInfoResult>());
            }
        }

        [HttpPost]
        public async Task<ActionResult> CodeCheck([FromBody] CompletionRequest request, CancellationToken cancellationToken)
        {
            try
            {
                // Empty code is answered at once, without building or updating a workspace.
                if (string.IsNullOrEmpty(request.Code))
                    return Json(Array.Empty<CodeCheckResult>());

                var workspace = GetWorkspace(request);
                var items = await workspace.GetCodeCheckResults(cancellationToken);

                return Json(items);
            }
            catch
            {
                return Json(Array.Empty<CodeCheckResult>());
            }
        }

        private CompletionWorkspace GetWorkspace(CompletionRequest request)
        {
            // When the request is itself library code, no library code is loaded with it.
            // Otherwise the app's library code is fetched for AppId on every call.
            string? libCode = request.IsLibCode
                ? null
                : scriptService.GetLibCode(request.AppId);

            // One workspace is kept per script and person, cached with a 10-minute span. For
            // example, ScriptId 5 and person 12 use key CompletionWorkspace_S5_P12, and two people
            // editing the same script get separate workspaces.
            var workspace = CacheUtil.GetOrCreateCachedItem(
            $"CompletionWorkspace_S{request.ScriptId}_P{PersonPrincipal.CurrentPersonId}",
            () => CompletionWorkspace.Create(),
            TimeSpan.FromMinutes(10)
            , CacheUtil.SpecialCacheFlags.NoAppIdOnKeyNeeded);

            // The cached workspace gets the request's code on every call, so answers follow the
            // text just sent and not what was cached before.
            workspace.UpdateCode(request.Code, libCode);
            return workspace;
        }
    }
}
