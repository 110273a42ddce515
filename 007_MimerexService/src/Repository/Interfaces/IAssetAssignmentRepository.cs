/*
 * Asynchronous data access for assigned and returned assets, notification logging per node and
 * person, and handover protocol data; every method accepts a cancellation token.
 */
using Mimerex.Service.Models.AM.AssetCheck;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System;
using static Mimerex.API.AM.Model.Kind;
using Mimerex.API.AM.Model.Log;
using Mimerex.API.AM.Model;
using Kind = Mimerex.API.AM.Model.Log.Kind;

namespace Mimerex.Service.Repository.Interfaces
{
  public interface IAssetAssignmentRepository
  {

    Task<IEnumerable<AssignedAssetModel>> GetAllPendingAssetsAsync(CancellationToken cancellationToken);
    /// <summary>
    /// Kind in these signatures is the alias for the Log namespace type; the nullable result means
    /// callers must cope with no date.
    /// </summary>
    Task<DateTime?> LastNotificationAsync(int nodeId, Kind logKind, KindCode kindCode, CancellationToken cancellationToken);
    /// <summary>
    /// Here kindCode is optional and defaults to null, unlike the required one in
    /// LastNotificationAsync.
    /// </summary>
    Task LogNotificationAsync(int nodeId, int personId, Kind logKind, KindCode? kindCode = default, CancellationToken cancellationToken = default);
    Task<IEnumerable<ReturnedAssetModel>> GetAllReturnedAssetsAsync(CancellationToken cancellationToken);
    Task DeleteReturnedAssetsAsync(int personId, CancellationToken cancellationToken);
    Task<int?> GetHandoverProtocolSequenceIdAsync(CancellationToken cancellationToken);
    Task<HandoverProtocolModel> GetHandoverProtocolModelAsync(int printReportTemplateId, int authorPersonId, int fromPersonId, CancellationToken cancellationToken);

  }
}
