using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;

namespace Mimerex.API.Common.Service.Interfaces;

/// <summary>
/// The custom-app client as one contract: the Asset Management, Service Desk and common calls.
/// </summary>
public interface ICustomAppsClientService : IAMCustomAppsClientService, ISDCustomAppsClientService, ICommonCustomAppsClientService
{
}
