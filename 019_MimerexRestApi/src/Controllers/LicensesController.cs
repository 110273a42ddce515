using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Services.AM.Interfaces;
using Mimerex.RestApi.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.AspNetCore.OData.Results;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// Provides endpoints for reading software licenses.
    /// </summary>
    public class LicensesController : BaseApiController
    {
        private readonly ILicenseService _licenseService;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicensesController"/> class.
        /// </summary>
        /// <param name="licenseService">Service for license operations.</param>
        public LicensesController(ILicenseService licenseService)
        {
            _licenseService = licenseService;
        }

        /// <summary>
        /// Gets software licenses.
        /// </summary>
        /// <param name="options">OData query options for filtering, ordering, paging, and field selection.</param>
        /// <param name="cancellationToken">Cancellation token to cancel the operation.</param>
        /// <returns>Paginated collection of licenses.</returns>
        public async Task<PageResult<License>> Get(ODataQueryOptions options, CancellationToken cancellationToken)
        {
            // Unlike the knowledge-base list, no result limit is passed here. That leaves
            // ToQueryParams to apply whatever default it has.
            var queryParams = options.ToQueryParams(dynamicQuery: true);
            // GetPageResult receives the same query parameters used for the lookup. This keeps the
            // paging in the response consistent with the query that produced the rows.
            return Request.GetPageResult(await this._licenseService.GetByQueryParamsAsync(queryParams, cancellationToken), queryParams);
        }
    }
}
