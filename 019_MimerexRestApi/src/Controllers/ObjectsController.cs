/*
 * Serves assets over OData, each action handing its route key, body or query options to one of
 * four injected services. Reads build query parameters from the options, narrowing to one object
 * with ForKey for the single read, and lists are wrapped with GetPageResult. Writes answer 201
 * with the created object or 204 with no body. Software and linked tickets are sub-lists whose
 * owner key travels beside the query parameters.
 */
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Services.AM.Interfaces;
using Mimerex.RestApi.Services.SD.Interfaces;
using Mimerex.RestApi.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Deltas;
using Microsoft.AspNetCore.OData.Extensions;
using Microsoft.AspNetCore.OData.Formatter;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.AspNetCore.OData.Results;
using Object = Mimerex.RestApi.Models.AM.Object;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// Assets (the Objects set): listing and reading through the rights filter of the object
    /// service, creating from a template, moving, trashing, updating properties, the CSV import,
    /// the installed software and the tickets linked to an object.
    /// </summary>
    [RequiredModule(RequiredModuleAttribute.ModulesCombination.SDOrAMEnterpriseApiOrSnmp)]
    public class ObjectsController : BaseApiController
    {
        /// <summary>
        /// Prefix of the attribute-routed sub-resources; the plain Get, Post, Patch and Delete
        /// actions carry no route attribute.
        /// </summary>
        private const string ObjectsRoutePrefix = "v1/objects";

        private readonly IObjectService objectService;
        private readonly IPropertyService propertyService;
        private readonly IImportCsvService importCsvService;
        private readonly ITicketService ticketService;

        public ObjectsController(IObjectService objectService, IPropertyService propertyService, IImportCsvService importCsvService,
            ITicketService ticketService)
        {
            this.objectService = objectService;
            this.propertyService = propertyService;
            this.importCsvService = importCsvService;
            this.ticketService = ticketService;
        }

        public async Task<PageResult<Object>> Get(ODataQueryOptions options)
        {
            // Handing the $select/$expand clause to the OData feature lets the serializer shape
            // each object in the page; without those options there is nothing to copy.
            if (options.SelectExpand != null)
            {
                Request.ODataFeature().SelectExpandClause = options.SelectExpand.SelectExpandClause;
            }
            var queryParams = options.ToQueryParams(dynamicQuery: true);
            return Request.GetPageResult(await objectService.GetByParamsAsync(queryParams), queryParams);
        }

        public async Task<IActionResult> Get([FromODataUri] int key, ODataQueryOptions<Object> options)
        {
            if (options.SelectExpand != null)
            {
                Request.ODataFeature().SelectExpandClause = options.SelectExpand.SelectExpandClause;
            }
            // ForKey narrows the same option-derived parameters to the one object with this key.
            var queryParams = options.ToQueryParams(dynamicQuery: true).ForKey(key);
            // The object service reads through the rights filter: an object the caller may not
            // see is as absent as one that does not exist.
            var asset = await objectService.GetById(queryParams);
            if (asset == null)
            {
                throw new NotFoundException($"Object {key} not found");
            }
            return Ok(asset);
        }

        public async Task<IActionResult> Post([FromBody] CreateObject createObject)
        {
            // Created wraps whatever the service returns for the CreateObject request, so the
            // response body is the new object rather than the input.
            return Created(await objectService.CreateObject(createObject));
        }

        public IActionResult Patch([FromODataUri] int key, Delta<Object> change)
        {
            // The whole delta goes to Move, which is called synchronously; the 204 follows once it
            // returns, and any exception it throws propagates instead.
            objectService.Move(key, change);
            return new StatusCodeResult(StatusCodes.Status204NoContent);
        }

        public IActionResult Delete([FromODataUri] int key)
        {
            // DELETE is answered by moving the object to the trash through the service, again with
            // a bare 204.
            objectService.MoveToTrash(key);
            return new StatusCodeResult(StatusCodes.Status204NoContent);
        }

        [HttpPost(ObjectsRoutePrefix + "/{key}/properties")]
        public async Task<IActionResult> PostProperties([FromODataUri] int key, [FromBody] UpdateProperties properties)
        {
            // The update is awaited before the 204, so a failure in the property service surfaces
            // as an error rather than as a success.
            await propertyService.Update(key, properties);
            return new StatusCodeResult(StatusCodes.Status204NoContent);
        }

        [HttpGet(ObjectsRoutePrefix + "/importCsv")]
        public async Task<ImportCsvResponse> ImportCsv([FromBody] ImportCsv importCsv)
        {
            // The import description is read from the request body, and the service's
            // ImportCsvResponse is returned as is.
            return await importCsvService.ImportCsv(importCsv);
        }

        [HttpGet(ObjectsRoutePrefix + "/{key}/software")]
        public async Task<PageResult<InstalledSoftware>> GetSoftware([FromODataUri] int key, ODataQueryOptions<InstalledSoftware> options)
        {
            // The key is not folded into queryParams here: it is passed beside them, and the
            // options apply to that object's software rows.
            var queryParams = options.ToQueryParams(dynamicQuery: true);
            return Request.GetPageResult(await objectService.GetInstalledSoftwareByObjectIdAsync(key, queryParams), queryParams);
        }

        [HttpGet(ObjectsRoutePrefix + "/{key}/tickets")]
        public async Task<PageResult<Ticket>> GetTickets([FromODataUri] int key, ODataQueryOptions<Ticket> options, CancellationToken cancellationToken)
        {
            // As with software, the object key travels separately, and the OData options page and
            // filter the linked tickets.
            var queryParams = options.ToQueryParams(dynamicQuery: true);
            return Request.GetPageResult(await ticketService.GetTicketsLinkedToObjectAsync(key, queryParams, cancellationToken), queryParams);
        }
    }
}
