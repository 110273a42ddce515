/*
 * Hardware scan returning named results for a DNS domain.
 */
using System.Collections.Generic;

namespace Mimerex.AgentService.Services;

public interface IScanHwService
{
    Dictionary<string, object> Scan(string dnsDomain);
}
