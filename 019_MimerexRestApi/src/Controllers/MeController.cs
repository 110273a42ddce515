/*
 * Answers requests about the caller, whose identity comes from PersonPrincipal.CurrentPersonId
 * rather than from the URL. Most endpoints follow one pattern: the OData options become query
 * parameters with dynamicQuery set, a service reads with them, and Request.GetPageResult wraps the
 * rows as a page from those same parameters. The three ticket lists differ only in the filter word
 * they hand to a shared private helper.
 */
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Services.Common.Interfaces;
using Mimerex.RestApi.Services.SD.Interfaces;
using Mimerex.RestApi.Utils;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Extensions;
using Microsoft.AspNetCore.OData.Formatter;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.AspNetCore.OData.Results;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// The signed-in person: their own record, the tickets they saw last, are to approve or solve
    /// or follow, their recent communication, the current news, the knowledge base and the service
    /// they used last.
    /// </summary>
    [RequiredModule(RequiredModuleAttribute.ModulesCombination.SDorAMEnterpriseApiOrTAOrOA)]
    public class MeController : BaseApiController
    {
        /// <summary>
        /// Shared prefix of the attribute routes below; the caller's own record is served by Get,
        /// which carries no route attribute.
        /// </summary>
        private const string MeRoutePrefix = "v1/me";

        private readonly IUserService userService;
        private readonly ITicketService ticketService;
        private readonly INewsService newsService;
        private readonly IKnowledgeBaseService knowledgeBaseService;
        private readonly ISectionService sectionService;

        public MeController(IUserService userService, ITicketService ticketService, INewsService newsService,
            IKnowledgeBaseService knowledgeBaseService, ISectionService sectionService)
        {
            this.userService = userService;
            this.ticketService = ticketService;
            this.newsService = newsService;
            this.knowledgeBaseService = knowledgeBaseService;
            this.sectionService = sectionService;
        }

        public async Task<IActionResult> Get(ODataQueryOptions<User> options, CancellationToken cancellationToken)
        {
            // Copying the parsed $select/$expand clause onto the request's OData feature lets the
            // OData serializer shape the output to it; without those options there is nothing to
            // copy.
            if (options.SelectExpand != null)
            {
                Request.ODataFeature().SelectExpandClause = options.SelectExpand.SelectExpandClause;
            }
            // ForKey pins the query to the signed-in person, so no key from the request can point
            // it at someone else.
            var queryParams = options.ToQueryParams(dynamicQuery: true).ForKey(PersonPrincipal.CurrentPersonId);
            var me = await userService.GetById(queryParams, cancellationToken);
            // A null from the service becomes a NotFoundException instead of an empty 200 body.
            if (me == null)
            {
                throw new NotFoundException("User not found");
            }
            return Ok(me);
        }

        [HttpGet(MeRoutePrefix + "/LastSeenTickets")]
        public async Task<PageResult<Ticket>> LastSeenTickets(ODataQueryOptions<Ticket> options, CancellationToken cancellationToken)
        {
            var queryParams = options.ToQueryParams(dynamicQuery: true);
            // The same queryParams go to the service and to GetPageResult, so the page is
            // described by exactly the options that produced the rows.
            return Request.GetPageResult(await ticketService.GetLastSeenTickets(queryParams, cancellationToken), queryParams);
        }

        /// <summary>
        /// The literal "toApprove", like "toSolve" and "subscribed" below, is the only thing that
        /// separates these three routes.
        /// </summary>
        [HttpGet(MeRoutePrefix + "/TicketsToApprove")]
        public Task<PageResult<Ticket>> TicketsToApprove(ODataQueryOptions<Ticket> options, CancellationToken cancellationToken)
            => TicketsTo(options, "toApprove", cancellationToken);

        [HttpGet(MeRoutePrefix + "/TicketsToSolve")]
        public Task<PageResult<Ticket>> TicketsToSolve(ODataQueryOptions<Ticket> options, CancellationToken cancellationToken)
            => TicketsTo(options, "toSolve", cancellationToken);

        [HttpGet(MeRoutePrefix + "/SubscribedTickets")]
        public Task<PageResult<Ticket>> SubscribedTickets(ODataQueryOptions<Ticket> options, CancellationToken cancellationToken)
            => TicketsTo(options, "subscribed", cancellationToken);

        /// <summary>
        /// senderEmail is bound from the function-style segment of the route and passed on
        /// unchecked, together with the ordinary OData options.
        /// </summary>
        [HttpGet(MeRoutePrefix + "/RecentCommunication(senderEmail={senderEmail})")]
        public async Task<PageResult<Ticket>> RecentCommunication([FromODataUri] string senderEmail, ODataQueryOptions<Ticket> options, CancellationToken cancellationToken)
        {
            var queryParams = options.ToQueryParams(dynamicQuery: true);
            return Request.GetPageResult(await ticketService.GetRecentCommunication(senderEmail, queryParams, cancellationToken), queryParams);
        }

        [HttpPost(MeRoutePrefix + "/CurrentNews")]
        public async Task<PageResult<CurrentNews>> CurrentNews(ODataQueryOptions<CurrentNews> options, CancellationToken cancellationToken)
        {
            var queryParams = options.ToQueryParams(dynamicQuery: true);
            return Request.GetPageResult(await newsService.GetByParamsAsync(queryParams, cancellationToken), queryParams);
        }

        [HttpPost(MeRoutePrefix + "/KnowledgeBase")]
        public async Task<PageResult<KnowledgeBaseArticle>> KnowledgeBase(ODataQueryOptions<KnowledgeBaseArticle> options, CancellationToken cancellationToken)
        {
            // Here resultLimit is passed explicitly as null, whereas the other calls in this
            // controller leave that parameter at its default.
            var queryParams = options.ToQueryParams(resultLimit: null, dynamicQuery: true);
            return Request.GetPageResult(await knowledgeBaseService.GetByParamsAsync(queryParams, cancellationToken), queryParams);
        }

        /// <summary>
        /// No query options are read: the service alone decides which single Service is the last
        /// one used, and the result is not paged.
        /// </summary>
        [HttpPost(MeRoutePrefix + "/LastUsedService")]
        public async Task<Service> LastUsedService(CancellationToken cancellationToken)
        {
            return await sectionService.GetLastUsedService(cancellationToken);
        }

        /// <summary>
        /// Shared body of the three ticket-list actions: filterType reaches GetTicketsTo verbatim,
        /// and the page is built the same way as elsewhere.
        /// </summary>
        private async Task<PageResult<Ticket>> TicketsTo(ODataQueryOptions<Ticket> options, string filterType, CancellationToken cancellationToken)
        {
            var queryParams = options.ToQueryParams(dynamicQuery: true);
            return Request.GetPageResult(await ticketService.GetTicketsTo(queryParams, filterType, cancellationToken), queryParams);
        }
    }
}
