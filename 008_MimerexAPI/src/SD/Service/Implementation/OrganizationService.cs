/*
 * Service for organizations stored as accounts. Creating one saves it through the account
 * repository and then records an audit entry with its id and name; lookups by name or id pass
 * straight through to the repository.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.SD.Model.Database;
using Mimerex.API.SD.Repository;
using System.Collections.Generic;

namespace Mimerex.API.SD.Service.Implementation
{
    internal class OrganizationService : ServiceBase, IOrganizationService
    {
        private readonly IAccountRepository accountRepository;
        private readonly ITenantLogService tenantLogService;

        public OrganizationService(IAccountRepository accountRepository, ITenantLogService tenantLogService)
        {
            this.accountRepository = accountRepository;
            this.tenantLogService = tenantLogService;
        }

        /// <summary>
        /// Creates the account, then writes an OrganizationCreated audit record containing the new
        /// id and name, and returns the id from the repository.
        /// </summary>
        public int Create(tAccount organization)
        {
            var organizationId = accountRepository.Create(organization);
            var formParams = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Id", organizationId.ToString()),
                new KeyValuePair<string, string>("Name", organization.sAccount),
            };
            tenantLogService.LogAuditRecord(Common.AuditLog.MessageType.OrganizationCreated, formParams, true);

            return organizationId;
        }

        public tAccount GetByName(string name)
        {
            return accountRepository.GetByName(name);
        }

        public tAccount GetById(int id)
        {
            return accountRepository.GetById(id);
        }
    }
}
