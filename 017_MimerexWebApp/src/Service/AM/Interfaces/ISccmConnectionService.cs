/*
 * Reads an Sccm connection by id as an SccmConnectionModel. Writes take the SccmConnection entity,
 * and deletion takes the id.
 */
using Mimerex.WebApp.Models.Admin.SettingsAM;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface ISccmConnectionService
    {
        SccmConnectionModel GetById(int connId);
        void UpdateOrCreate(SccmConnection sccmConnection);
        void Delete(int connId);
    }
}
