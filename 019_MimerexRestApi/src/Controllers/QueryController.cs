/*
 * Serves read-only queries over many entity sets by turning each request's OData query options
 * into query parameters and handing them to the query service. Every action follows the same path:
 * ToQueryParams combines the options with the configured DefaultTop, IQueryService runs the query
 * with the request's cancellation token, and the captured HttpRequest builds the page result from
 * the service result and those parameters. The only state the actions share is DefaultTop, which
 * the constructor reads from configuration before any action runs. All but one action use the
 * generic GetQueryAsync with the entity type as the type argument; the risk-management action
 * calls its own service method.
 */
using Mimerex.RestApi.Models.Query;
using Mimerex.RestApi.Services.Query.Interfaces;
using Mimerex.RestApi.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// Applies to every action in the class, so each query needs a caller that passes the app's
    /// authorization setup; a caller who fails it is turned away before any action code or service
    /// call runs.
    /// </summary>
    [Authorize]
    public class QueryController : BaseApiController
    {
        /// <summary>
        /// Holds the parsed DefaultQueryTop setting, or 0 when it cannot be parsed. Only the
        /// constructor writes it; afterwards every action passes it unchanged as the second
        /// argument of ToQueryParams, so all actions use the same value.
        /// </summary>
        private int DefaultTop;

        /// <summary>
        /// Every action reads through this service. The controller does no filtering of its own: it
        /// only builds parameters before the call and a page result after it.
        /// </summary>
        private readonly IQueryService queryService;

        /// <summary>
        /// The service is supplied by the dependency resolver. Each action reads through it with
        /// the entity type as the only thing that varies.
        /// </summary>
        public QueryController(IQueryService queryService, IConfiguration configuration)
        {
            // If IQueryService cannot be resolved, the dependency container cannot build the
            // controller, so no action ever runs without a service.
            this.queryService = queryService;
            // TryParse leaves DefaultTop at 0 when the DefaultQueryTop setting is missing, empty
            // or not a whole number, and no error is raised.
            int.TryParse(configuration["DefaultQueryTop"], out DefaultTop);
        }

        /// <summary>
        /// ASP.NET Core binds the CancellationToken to the request's abort signal. OData binds the
        /// ODataQueryOptions from the query string ($filter, $orderby, $top, $skip and similar).
        /// The options are not applied to the result here; they are only converted and passed on.
        /// </summary>
        public async Task<IEnumerable<Request>> GetRequest(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            // The parameters are built once and the same object goes to both the service and
            // GetPageResult. Example: with DefaultQueryTop set to 50, ToQueryParams receives 50
            // and both steps see the parameters produced from it.
            var queryParams = options.ToQueryParams(DefaultTop);
            // The request is captured before the await so that GetPageResult works on the
            // HttpRequest of this call. Paging is built from it, not from the options
            // object.
            var request = this.Request;
            // The token is passed on so the service can stop when the client disconnects. If the
            // service throws, including on cancellation, the exception leaves the action and no
            // page result is built.
            var result = await queryService.GetQueryAsync<Request>(queryParams, cancellationToken);
            // GetPageResult gets both the service result and the parameters that produced it, so
            // the page it returns matches the query that actually ran.
            return request.GetPageResult(result, queryParams);
        }

        /// <summary>
        /// Same flow as GetRequest with RequestLogRecord as the entity type. The difference is that
        /// ToQueryParams runs twice: once for the service call and once for GetPageResult, each
        /// time with the same options and DefaultTop.
        /// </summary>
        public async Task<IEnumerable<RequestLogRecord>> GetRequestLogRecord(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            // The parameters built inline here are used only by the service call and are not kept
            // for the paging step.
            var result = await queryService.GetQueryAsync<RequestLogRecord>(options.ToQueryParams(DefaultTop), cancellationToken);

            // A second conversion from the same inputs supplies the parameters for paging. If one
            // of the two calls is changed, the other must be changed too, or the page result would
            // describe a different query from the one that ran.
            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        /// <summary>
        /// The namespace-qualified name keeps this Object separate from System.Object wherever both
        /// names are in scope.
        /// </summary>
        public async Task<IEnumerable<Models.Query.Object>> GetObject(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            // The generic type argument is the only thing that chooses which entity set the
            // service queries; everything else is the same as in the other actions.
            var result = await queryService.GetQueryAsync<Models.Query.Object>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        /// <summary>
        /// Organization results follow the same steps: convert the options, run the query, then
        /// build the page from a second conversion of the same options.
        /// </summary>
        public async Task<IEnumerable<Organization>> GetOrganization(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<Organization>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        public async Task<IEnumerable<DiskDrive>> GetDiskDrive(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<DiskDrive>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        public async Task<IEnumerable<Document>> GetDocument(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<Document>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        /// <summary>
        /// Adding a new entity set means copying this pattern with a new type argument; the action
        /// name and return element type must match the entity type used in GetQueryAsync.
        /// </summary>
        public async Task<IEnumerable<ExecutedSoftware>> GetExecutedSoftware(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<ExecutedSoftware>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        public async Task<IEnumerable<HdSectionRightsLog>> GetHdSectionRightsLog(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<HdSectionRightsLog>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        /// <summary>
        /// NodeParent is queried through the same generic service path; only the type argument
        /// differs from its neighbours.
        /// </summary>
        public async Task<IEnumerable<NodeParent>> GetNodeParent(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<NodeParent>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        public async Task<IEnumerable<NodeRightLog>> GetNodeRightLog(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<NodeRightLog>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        public async Task<IEnumerable<ObjectLastDetection>> GetObjectLastDetection(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<ObjectLastDetection>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        /// <summary>
        /// Like most actions here, this calls ToQueryParams twice with identical inputs for the
        /// query and for paging.
        /// </summary>
        public async Task<IEnumerable<ObjectLog>> GetObjectLog(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<ObjectLog>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        public async Task<IEnumerable<ObjectPersonRead>> GetObjectPersonRead(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<ObjectPersonRead>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        public async Task<IEnumerable<Process>> GetProcess(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<Process>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        public async Task<IEnumerable<RequestChange>> GetRequestChange(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<RequestChange>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        public async Task<IEnumerable<RequestObject>> GetRequestObject(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<RequestObject>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        public async Task<IEnumerable<RequestObjectRelation>> GetRequestObjectRelation(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<RequestObjectRelation>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        /// <summary>
        /// The cancellation token and DefaultTop flow through exactly as in the other generic
        /// actions.
        /// </summary>
        public async Task<IEnumerable<RequestPersonRead>> GetRequestPersonRead(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<RequestPersonRead>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        public async Task<IEnumerable<RequestRelation>> GetRequestRelation(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<RequestRelation>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        public async Task<IEnumerable<RequestState>> GetRequestState(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<RequestState>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        public async Task<IEnumerable<RoleMembershipLog>> GetRoleMembershipLog(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<RoleMembershipLog>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        /// <summary>
        /// Returns whatever GetPageResult produces for the SearchLog result. The controller adds no
        /// projection or ordering of its own.
        /// </summary>
        public async Task<IEnumerable<SearchLog>> GetSearchLog(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<SearchLog>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        public async Task<IEnumerable<SlaRightsLog>> GetSlaRightsLog(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<SlaRightsLog>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        public async Task<IEnumerable<Software>> GetSoftware(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<Software>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        public async Task<IEnumerable<SwInstallation>> GetSwInstallation(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<SwInstallation>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        /// <summary>
        /// UserLogonLog uses the shared pattern unchanged, so any change to paging behaviour
        /// belongs in GetPageResult rather than here.
        /// </summary>
        public async Task<IEnumerable<UserLogonLog>> GetUserLogonLog(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<UserLogonLog>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        /// <summary>
        /// Person results pass through the same service and paging helpers as every other entity
        /// type in this controller.
        /// </summary>
        public async Task<IEnumerable<Person>> GetPerson(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<Person>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        public async Task<IEnumerable<RequestContinualResponse>> GetRequestContinualResponse(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<RequestContinualResponse>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        /// <summary>
        /// Like GetRequest and GetObjectRiskManagement, this action converts the options only once.
        /// </summary>
        public async Task<IEnumerable<RequestOperation>> GetRequestOperation(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            // A single parameters object built here serves both the query and the page result, so
            // the two cannot drift apart.
            var queryParams = options.ToQueryParams(DefaultTop);
            var request = this.Request;
            // The RequestOperation type argument selects the entity set; the parameters are the
            // ones built just above.
            var result = await queryService.GetQueryAsync<RequestOperation>(queryParams, cancellationToken);

            // Reuses the same parameters for paging, as in GetRequest.
            return request.GetPageResult(result, queryParams);
        }

        /// <summary>
        /// Returns to the double-conversion form used by most actions: both calls get the same
        /// options and DefaultTop.
        /// </summary>
        public async Task<IEnumerable<RequestReopen>> GetRequestReopen(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<RequestReopen>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        public async Task<IEnumerable<RequestSubsequentResponse>> GetRequestSubsequentResponse(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<RequestSubsequentResponse>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        /// <summary>
        /// Section is queried through the generic path with the standard conversion and paging
        /// steps.
        /// </summary>
        public async Task<IEnumerable<Section>> GetSection(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<Section>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        public async Task<IEnumerable<Sla>> GetSla(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<Sla>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        /// <summary>
        /// SwLicense results go through the same flow as the other generic actions.
        /// </summary>
        public async Task<IEnumerable<SwLicense>> GetSwLicense(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            var request = this.Request;
            var result = await queryService.GetQueryAsync<SwLicense>(options.ToQueryParams(DefaultTop), cancellationToken);

            return request.GetPageResult(result, options.ToQueryParams(DefaultTop));
        }

        /// <summary>
        /// The only action that does not call the generic GetQueryAsync. Its data comes from a
        /// service method named for ObjectRiskManagement, while conversion and paging follow the
        /// same steps as GetRequest.
        /// </summary>
        public async Task<IEnumerable<ObjectRiskManagement>> GetObjectRiskManagement(CancellationToken cancellationToken, ODataQueryOptions options)
        {
            // Built once so that the dedicated service method and GetPageResult receive the same
            // parameters object.
            var queryParams = options.ToQueryParams(DefaultTop);
            var request = this.Request;
            // No type argument is supplied: the dedicated method decides what it returns, and the
            // action's return type requires GetPageResult's output to fit
            // IEnumerable<ObjectRiskManagement>.
            var result = await queryService.GetObjectRiskManagementQueryAsync(queryParams, cancellationToken);

            // Paging uses the parameters that were sent to the service, so the page matches the
            // risk-management query that ran.
            return request.GetPageResult(result, queryParams);
        }
    }
}
