/*
 * Asynchronously counts SCCM connections of one given SccmConnectionKind.
 */
using Mimerex.API.AM.Model.Detection.Sccm;

namespace Mimerex.Service.Repository;

internal interface ISccmRepository
{
    Task<int> GetSccmConnectinCountAsync(SccmConnectionKind sccmConnectinType, CancellationToken cancellationToken);
}
