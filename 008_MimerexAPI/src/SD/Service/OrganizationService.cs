/*
 * Creates organization accounts and looks them up by name or id through the account repository;
 * only creation has a side effect, an audit record with the new id and name.
 */
using static Mimerex.API.Common.AuditLog;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;

namespace Mimerex.API.SD.Service;

internal class OrganizationService(IAccountRepository accountRepository, ITenantLogService tenantLogService)
    : ServiceBase, IOrganizationService
{
    public int Create(tAccount organization)
    {
        // The id assigned by the repository is used for both the audit entry and the return value.
        var id = accountRepository.Create(organization);

        var parameters = new List<KeyValuePair<string, string>>
        {
            new("Id", id.ToString()),
            new("Name", organization.sAccount)
        };

        tenantLogService.LogAuditRecord(MessageType.OrganizationCreated, parameters, true);
        return id;
    }

    public tAccount? GetByName(string name)
    {
        return accountRepository.GetByName(name);
    }

    public tAccount? GetById(int id)
    {
        return accountRepository.GetById(id);
    }
}
