/*
 * SLA queries matching ISlaRepository, except that the final int argument is named key rather than
 * userId.
 */
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Models.SD;
using Microsoft.AspNet.OData;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Services.SD
{
    public interface ISlaService
    {
        Task<IEnumerable<QueryResult<SlaForService>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken, int key);
    }
}
