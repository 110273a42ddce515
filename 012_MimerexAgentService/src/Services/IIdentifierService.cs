/*
 * Identifies the machine: agent id, BIOS serial, chassis, host names, MACs, model, and DNS domain
 * (fetched asynchronously).
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.AgentService.Services;

public interface IIdentifierService
{
    string GetAgentId();

    string GetBiosSerialNumber();

    int GetChassisType();

    string GetHostName();

    IEnumerable<string> GetMacAddresses();

    string GetModel();

    Task<string> GetDnsDomainAsync(CancellationToken cancellationToken);

    string GetVirtualHostName();
}
