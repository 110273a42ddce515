/*
 * Declares scan handling for computers: creating manual scan requests and setting a profile for
 * many ids, reading the last software scan time, and recalculating agent or SCCM property lockouts
 * on one object.
 */
using Mimerex.API.AM.Model.Detection;
using static Mimerex.API.AM.Model.Kind;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context.DB;
using Mimerex.Global;
using System.Data;
using System.Transactions;

namespace Mimerex.API.AM.Service.Interfaces;

public interface IScanService
{
    Task CreateManualScanRequestsAsync(IEnumerable<int> computerIds, int profileId, CancellationToken cancellationToken);

    void SetScanProfile(IEnumerable<int> computerIds, int profileId);

    DateTime? LastSWScan(int computerId);

    void RecalculateAgentScannerPropertyLockout(int objectId);

    void RecalculateSccmScannerPropertyLockout(int objectId);
}
