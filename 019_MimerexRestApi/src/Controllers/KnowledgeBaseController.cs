/*
 * Serves knowledge base articles over OData: paged listing, fetch by key, creation, and recording
 * a reader's rating or view. Reads and creation go through the injected service. The feedback
 * endpoint instead calls static Article methods with the current person's id, after checking that
 * this person may read the article. The listing endpoint turns the query options into query params
 * and passes those same params both to the service and to the page builder.
 */
using Mimerex.API.SD;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Services.SD.Interfaces;
using Mimerex.RestApi.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Extensions;
using Microsoft.AspNetCore.OData.Formatter;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.AspNetCore.OData.Results;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Controllers
{
    public class KnowledgeBaseController : BaseApiController
    {
        private const string KnowledgeBaseRoutePrefix = "v1/knowledgeBase";

        private readonly IKnowledgeBaseService knowledgeBaseService;
    
        public KnowledgeBaseController(IKnowledgeBaseService knowledgeBaseService)
        {
            this.knowledgeBaseService = knowledgeBaseService;
        }

        public async Task<PageResult<KnowledgeBaseArticle>> Get(ODataQueryOptions options, bool skipTimeConversion, CancellationToken cancellationToken)
        {
            if (options.SelectExpand != null)
            {
                // Copying the parsed select/expand clause onto the request's OData feature lets
                // response serialization apply the client's $select and $expand.
                this.Request.ODataFeature().SelectExpandClause = options.SelectExpand.SelectExpandClause;
            }
            var queryParams = options.ToQueryParams(resultLimit: null, dynamicQuery: true);

            queryParams.SkipTimeConversion = skipTimeConversion;

            return this.Request.GetPageResult(await this.knowledgeBaseService.GetByParamsAsync(queryParams, cancellationToken), queryParams);
        }

        public async Task<KnowledgeBaseArticle> Get([FromODataUri] int key, CancellationToken cancellationToken)
        {
            return await this.knowledgeBaseService.GetByIdAsync(key, cancellationToken);
        }

        public async Task<IActionResult> Post([FromBody] CreateKnowledge article, CancellationToken cancellationToken)
        {
            var articleResult = await this.knowledgeBaseService.CreateAsync(article, cancellationToken);

            // Responds with 201 Created and the article the service returned, not the submitted
            // body.
            return this.Created(articleResult);
        }

        [HttpPost(KnowledgeBaseRoutePrefix + "/{knowledgeId}/feedback")]
        public async Task<IActionResult> PostKnowledgeBaseFeedback([FromODataUri] int knowledgeId, [FromBody] KnowledgeFeedback feedback, CancellationToken cancellationToken)
        {
            try
            {
                // Read permission is checked before anything is recorded. ForbiddenException is
                // not an ArgumentException, so the catch below does not handle it and it
                // propagates.
                var canRead = await Article.CanReadAsync(knowledgeId, PersonPrincipal.CurrentPersonId, cancellationToken);
                if (!canRead)
                    throw new ForbiddenException("Insufficient permissions to read the knowledge");

                // A missing body or a body with no rating is recorded as a plain view rather than
                // a rating.
                if (feedback?.Rating != null)
                    await Article.FeedbackAsync(knowledgeId, PersonPrincipal.CurrentPersonId, feedback.Rating.Value, cancellationToken);
                else
                    await Article.ViewAsync(knowledgeId, PersonPrincipal.CurrentPersonId, cancellationToken);
                return new StatusCodeResult(StatusCodes.Status204NoContent);
            }
            catch (ArgumentException ex)
            {
                // Only an ArgumentException from the Article calls becomes a 400 response carrying
                // its message.
                return BadRequest(ex.Message);
            }
        }
    }
}
