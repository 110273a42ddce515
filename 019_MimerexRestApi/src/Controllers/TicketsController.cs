/*
 * Exposes the ticket endpoints by handing each request to one of three injected services and
 * shaping what comes back. The list and single reads copy any $select/$expand clause onto the
 * request's OData feature, turn the query options into query params, then page the result or check
 * it for null. The solver, read-mark, approve and reject commands call the ticket service and
 * answer 204 with no body. The Outlook lookups pass their route values unchanged to the add-in
 * service and return its id or flag as is.
 */
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Services.Addins.Interfaces;
using Mimerex.RestApi.Services.SD.Interfaces;
using Mimerex.RestApi.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Deltas;
using Microsoft.AspNetCore.OData.Extensions;
using Microsoft.AspNetCore.OData.Formatter;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.AspNetCore.OData.Results;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// Tickets: listing and reading as the ticket service lets the caller, creating, updating, the
    /// ticket's log, links, solver, reading mark and approval steps, and the lookups the Outlook
    /// add-in makes (a ticket id from text or from a mail, whether a mail is in a ticket).
    /// </summary>
    [RequiredModule(RequiredModuleAttribute.ModulesCombination.SDEnterpriseApiOrTAOrOA)]
    public class TicketsController : BaseApiController
    {
        /// <summary>
        /// Route prefix shared by every attribute route below, so changing it moves all of them
        /// together.
        /// </summary>
        private const string TicketsRoutePrefix = "v1/tickets";

        /// <summary>
        /// Services are injected per controller and hold no request state here; each action uses
        /// exactly one of them.
        /// </summary>
        private readonly ITicketService ticketService;
        private readonly IActService actService;
        private readonly IOutlookAddinService outlookAddinService;

        public TicketsController(ITicketService ticketService, IActService actService, IOutlookAddinService outlookAddinService)
        {
            this.ticketService = ticketService;
            this.actService = actService;
            this.outlookAddinService = outlookAddinService;
        }

        public async Task<PageResult<Ticket>> Get(ODataQueryOptions options, CancellationToken cancellationToken)
        {
            // Setting the clause on the request's OData feature makes the response carry only the
            // selected and expanded properties; when no $select or $expand is sent, this step is
            // skipped.
            if (options.SelectExpand != null)
            {
                Request.ODataFeature().SelectExpandClause = options.SelectExpand.SelectExpandClause;
            }
            // The same queryParams object goes to the service and to GetPageResult, so the page is
            // described by the query that actually ran.
            var queryParams = options.ToQueryParams(dynamicQuery: true);
            return Request.GetPageResult(await ticketService.GetByParamsAsync(queryParams, cancellationToken), queryParams);
        }

        public async Task<IActionResult> Get([FromODataUri] int key, ODataQueryOptions<Ticket> options, CancellationToken cancellationToken)
        {
            if (options.SelectExpand != null)
            {
                Request.ODataFeature().SelectExpandClause = options.SelectExpand.SelectExpandClause;
            }
            // ForKey narrows the list-style params to the single ticket addressed by the URL key.
            var queryParams = options.ToQueryParams(dynamicQuery: true).ForKey(key);
            var ticket = await ticketService.GetById(queryParams, cancellationToken);
            // A null from the service becomes a NotFoundException; for example, key 42 yields the
            // message "Ticket 42 not found".
            if (ticket == null)
            {
                throw new NotFoundException($"Ticket {key} not found");
            }
            return Ok(ticket);
        }

        public async Task<IActionResult> Post([FromBody] CreateTicket ticket)
        {
            var created = await ticketService.Create(ticket);
            // The service returns a wrapper, and only its Ticket part is sent back in the Created
            // response.
            return Created(created.Ticket);
        }

        public async Task<IActionResult> Patch([FromODataUri] int key, Delta<UpdateTicket> ticket)
        {
            // The Delta carries only the properties present in the PATCH body, and the URL key
            // picks which ticket they apply to.
            await ticketService.Update(ticket, key);
            return new StatusCodeResult(StatusCodes.Status204NoContent);
        }

        [HttpPost(TicketsRoutePrefix + "/{key}/log")]
        public async Task<PageResult<Act>> Log([FromODataUri] int key, ODataQueryOptions<Act> options, [FromQuery] ActsModeEnum? mode)
        {
            var queryParams = options.ToQueryParams(dynamicQuery: true);
            // checkTicketRights asks the act service to check the caller's rights on the ticket
            // itself; mode is optional and may be null.
            return Request.GetPageResult(await actService.GetByTicketId(key, mode, queryParams: queryParams, checkTicketRights: true), queryParams);
        }

        [HttpPost(TicketsRoutePrefix + "/{key}/links")]
        public async Task<IEnumerable<TicketLink>> Links([FromODataUri] int key)
        {
            // Each link entry is unwrapped through its Result property before being returned.
            return (await ticketService.GetLinks(key)).Select(r => r.Result);
        }

        [HttpPost(TicketsRoutePrefix + "/{key}/solver")]
        public IActionResult Solver([FromODataUri] int key, [FromBody] ChangeSolver solver)
        {
            // Whatever ChangeSolver returns is not used; the reply is 204 once the call returns
            // without throwing.
            ticketService.ChangeSolver(key, solver);
            return new StatusCodeResult(StatusCodes.Status204NoContent);
        }

        [HttpPost(TicketsRoutePrefix + "/{key}/markAsRead")]
        public IActionResult MarkAsRead([FromODataUri] int key)
        {
            ticketService.MarkAsRead(key);
            return new StatusCodeResult(StatusCodes.Status204NoContent);
        }

        [HttpPost(TicketsRoutePrefix + "/{key}/approve")]
        public IActionResult Approve([FromODataUri] int key, [FromBody] TicketApproval approval)
        {
            ticketService.Approve(key, approval);
            return new StatusCodeResult(StatusCodes.Status204NoContent);
        }

        [HttpPost(TicketsRoutePrefix + "/{key}/reject")]
        public IActionResult Reject([FromODataUri] int key, [FromBody] TicketApproval approval)
        {
            ticketService.Reject(key, approval);
            return new StatusCodeResult(StatusCodes.Status204NoContent);
        }

        [HttpGet(TicketsRoutePrefix + "/GetIdFromText(text={text})")]
        public async Task<int> GetIdFromText([FromODataUri] string text, CancellationToken cancellationToken)
        {
            // The text comes straight from the OData route segment and is passed through without
            // any checks here.
            return await outlookAddinService.GetTicketIdFromTextAsync(text, cancellationToken);
        }

        [HttpGet(TicketsRoutePrefix + "/GetIdFromInternetMessageId(internetMessageId={internetMessageId},dateTimeCreated={dateTimeCreated})")]
        public async Task<int> GetIdFromInternetMessageId([FromODataUri] string internetMessageId, [FromODataUri] string dateTimeCreated, CancellationToken cancellationToken)
        {
            // dateTimeCreated stays a string here and is handed to the add-in service without
            // being parsed.
            return await outlookAddinService.GetIdFromInternetMessageIdAsync(internetMessageId, dateTimeCreated, cancellationToken);
        }

        [HttpGet(TicketsRoutePrefix + "/{key}/MessageExists(messageId={messageId},internetMessageId={internetMessageId})")]
        public async Task<bool> MessageExists([FromODataUri] int key, [FromODataUri] string messageId, [FromODataUri] string internetMessageId, CancellationToken cancellationToken)
        {
            // Both the message id and the internet message id are forwarded together with the
            // ticket key.
            return await outlookAddinService.MessageExistsInTicketAsync(key, messageId, internetMessageId, cancellationToken);
        }
    }
}
