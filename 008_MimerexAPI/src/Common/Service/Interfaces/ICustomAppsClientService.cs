using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;

namespace Mimerex.API.Common.Service.Interfaces;

/// <summary>
/// The whole custom-apps client contract: asset (AM), service desk (SD) and entity commands and
/// tabs in one.
/// </summary>
public interface ICustomAppsClientService : IAMCustomAppsClientService, ISDCustomAppsClientService, ICommonCustomAppsClientService
{
}
