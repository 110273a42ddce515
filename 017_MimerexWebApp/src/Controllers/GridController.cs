/*
 * Handles grid requests. Each action resolves a WebGrid with GetGrid, which asks GridFactory for
 * the grid named in the CallbackModel, for the current person and the model's additional data. A
 * grid that throws UnauthorizedAccessException while being resolved is turned into a 403 Forbid
 * result. Otherwise the action hands the model to the grid and writes the grid's JSON back.
 * GetGrid links the request-abort token into the grid's cancellation token. DownloadExcelReport
 * takes its model from the cache rather than the request, loads every row and returns an xlsx
 * file.
 */
using System;
using System.IO;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Mimerex.API.Internal;
using Mimerex.API.Utils;
using Mimerex.Global.Performance.Models;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc;
using System.Threading;
using System.Net;
using System.Runtime.CompilerServices;

namespace Mimerex.WebApp.Controllers
{
    public class GridController : Infrastructure.Controller
    {
        public GridController() : base("", Models.AppIds.SD)
        {
        }

        [HttpPost]
        public async Task<ActionResult> CommonCallbackAsync([FromBody] CallbackModel model, CancellationToken cancellationToken)
        {
            WebGrid grid;
            try
            {
                // Only UnauthorizedAccessException is mapped here; the CustomHttpException that
                // GetGrid throws for a missing name or an unknown grid propagates.
                grid = GetGrid(model, cancellationToken);
            }
            catch (UnauthorizedAccessException)
            {
                return Forbid();
            }

            // A null response from the grid is written as an empty JSON object.
            return Content((await grid.HandleCommonCallbackAsync(model))?.GetJson() ?? "{}", "application/json");
        }

        [AsyncTimeout(300000)]
        [HttpPost]
        public async Task<ActionResult> CallbackAsync([FromBody] CallbackModel model, CancellationToken cancellationToken)
        {
            WebGrid grid;
            try
            {
                grid = GetGrid(model, cancellationToken);
            }
            catch (UnauthorizedAccessException)
            {
                return Forbid();
            }

            // Unlike CommonCallbackAsync, this response is used directly, with no null fallback.
            var resp = await grid.HandleCallbackAsync(model);

            // The performance headers are added only when an operation type exists (the objects'
            // and most other grids' responses have none).
            if (resp.GetAppOperation()?.Type != null)
                PerformanceHelper.AddPerformanceHeaders(Response, resp.GetAppOperation().Type, resp.GetAppOperationData(), this);

            return Content(resp.GetJson(), "application/json");
        }

        [HttpPost]
        public async Task<ActionResult> GetViewColsAsync([FromBody] CallbackModel model, CancellationToken cancellationToken)
        {
            WebGrid grid;
            try
            {
                grid = GetGrid(model, cancellationToken);
            }
            catch (UnauthorizedAccessException)
            {
                return Forbid();
            }

            // The columns response is built from the model and grid, executed, then serialized.
            GetColumnsCallbackResponse resp = new GetColumnsCallbackResponse(model, grid);
            await resp.ExecuteAsync();
            
            return Content(resp.GetJson(), "application/json");              
        }

        [AsyncTimeout(300000)]
        [HttpPost("Grid/CallbackForUnreadTicketsCountAsync")]
        public async Task<ActionResult> CallbackForUnreadTicketsCountAsync(CallbackModel model, CancellationToken cancellationToken)
        {
            bool isTicketMarkBehaviorDisabled = CurrentUserSettings.TicketMarkBehavior.Value == (int)Models.Tickets.TicketsGrid.TicketMarkBehavior.eTicketMarkBehaviorNone;
            // When the user's mark behavior is eTicketMarkBehaviorNone, JSON null is returned
            // before any grid is created.
            if (isTicketMarkBehaviorDisabled) return Json(null);
            
            WebGrid grid;
            try
            {
                grid = GetGrid(model, cancellationToken);
            }
            catch (UnauthorizedAccessException)
            {
                return Forbid();
            }

            var resp = await grid.HandleCallbackAsync(model);

            if (resp.GetAppOperation()?.Type != null)
                PerformanceHelper.AddPerformanceHeaders(Response, resp.GetAppOperation().Type, resp.GetAppOperationData(), this);

            return Content(resp?.GetJson(), "application/json");
        }

        public async Task<ActionResult> DownloadExcelReport(CancellationToken cancellationToken)
        {
            // The model is read from the cache under the AnalyzeInExcel key. The method ignores
            // whether the read succeeded; when nothing is cached, model is null and GetGrid throws
            // a bad-request exception.
            CacheUtil.TryGetFromCache(CacheIdUtils.AnalyzeInExcel(), out CallbackModel model);

            WebGrid grid;
            try
            {
                grid = GetGrid(model, cancellationToken);
            }
            catch (UnauthorizedAccessException)
            {
                return Forbid();
            }
            // Forcing a "select" callback with QueryAll and GetDataOnly makes the grid load all
            // rows as plain data before AnalyzeInExcel builds the workbook stream from them.
            model.callback = "select";
            grid.QueryAll = true;
            grid.GetDataOnly = true;
            var response = await grid.HandleCallbackAsync(model);
            var stream = grid.AnalyzeInExcel(model);
            // For example, viewName "Open" gives "MIMEREX - Open.xlsx". Invalid file-name
            // characters are then replaced with '_'.
            var fileName = string.IsNullOrEmpty(model.viewName) ? "MIMEREX.xlsx" : "MIMEREX - " + model.viewName + ".xlsx";
            // The content type is the Open XML spreadsheet type that matches the .xlsx name.
            return File(stream.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", fileName.ReplaceInvalidFileNameChars('_'));
        }

        private WebGrid GetGrid(CallbackModel model, CancellationToken cancellationToken = default)
        {
            // A null model or an empty grid name gives 400.
            if (model == null || string.IsNullOrEmpty(model.name))
                throw new CustomHttpException(HttpStatusCode.BadRequest);

            var grid = GridFactory.Create(model.name, PersonPrincipal.CurrentPersonId, model.additionalData);
            if (grid == null)
            {
                throw new CustomHttpException(HttpStatusCode.InternalServerError, $"Grid {model.name} does not exist");
            }

            // A default token equals CancellationToken.None, so the grid's token is replaced only
            // when a token was passed. The linked token then cancels when either that token or the
            // request abort fires.
            if (cancellationToken != CancellationToken.None)
            {
                var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
                grid.currentCancellationToken = linkedCts.Token;
            }
            return grid;
        }
    }
}
