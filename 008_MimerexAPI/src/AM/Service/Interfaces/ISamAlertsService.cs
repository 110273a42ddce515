/*
 * Declares an alert sender whose SendAsync returns a count as an int, alongside its config and an
 * activation check. This is the same SendAsync and GetConfig shape as
 * HandoverProtocolNotificationService.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.API.Utils;
using Mimerex.Global;
using System.Net;
using Mimerex.API.AM.Service;

namespace Mimerex.API.AM.Service.Interfaces;

public interface ISamAlertsService
{
    Task<int> SendAsync(CancellationToken cancellationToken);
    Common.Model.Database.SamAlertConfig GetConfig();
    bool IsActivated();
}
