/*
 * Passes SNMP object type queries and their cancellation token straight to the repository, without
 * checking rights here.
 */
using Mimerex.API.Common;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Services.AM.Interfaces;
using Mimerex.RestApi.Services.Common;

namespace Mimerex.RestApi.Services.AM
{
    public class SnmpObjectTypeService : BaseService, ISnmpObjectTypeService
    {
        private readonly ISnmpObjectTypeRepository snmpObjectTypeRepository;

        public SnmpObjectTypeService(ISnmpObjectTypeRepository snmpObjectTypeRepository)
        {
            this.snmpObjectTypeRepository = snmpObjectTypeRepository;
        }

        /// <summary>
        /// Returns the repository's task without awaiting it, so any repository exception surfaces
        /// when the caller awaits.
        /// </summary>
        public Task<IEnumerable<QueryResult<SnmpObjectType>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken)
        {
            return snmpObjectTypeRepository.GetByParamsAsync(queryParams, cancellationToken);
        }
    }
}
