/*
 * Reads, saves and deletes MS SCCM connection settings through a repository that the service
 * creates itself. A lookup by ID throws InvalidOperationException when nothing is found, and
 * saving chooses create or update from the entity's id.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Repository.AM;
using System;
using Mimerex.WebApp.Models.Admin.SettingsAM;
using Mimerex.WebApp.Repository.AM.Implementation;

namespace Mimerex.WebApp.Service.AM.Implementation;

public class SccmConnectionService : ISccmConnectionService
{
    /// <summary>
    /// A public field set when the service is constructed, so it can be reassigned from outside
    /// afterward.
    /// </summary>
    public ISccmConnectionRepository sccmConnectionRepository = new SccmConnectionRepository();

    public SccmConnectionModel GetById(int connId)
    {
        // A null from the repository becomes an exception, so the mapper never receives null.
        var sccmConnection = sccmConnectionRepository.GetById(connId) ?? throw new InvalidOperationException($"MS SCCM connection with ID {connId} not found");

        var model = SettingsAMMapper.ToSccmConnectionModel(sccmConnection);
        return model;
    }

    public void UpdateOrCreate(SccmConnection sccmConnection)
    {
        ArgumentNullException.ThrowIfNull(sccmConnection, nameof(sccmConnection));

        // An id of 0 marks a connection that is not yet stored. Any other value, including a
        // negative one, goes to Update.
        if (sccmConnection.id == 0)
        {
            sccmConnectionRepository.Create(sccmConnection);
        }
        else
        {
            sccmConnectionRepository.Update(sccmConnection);
        }
    }

    public void Delete(int connId)
    {
        var sccmConnection = sccmConnectionRepository.GetById(connId) ?? throw new InvalidOperationException($"MS SCCM connection with ID {connId} not found.");

        sccmConnectionRepository.Delete(sccmConnection);
    }
}
