/*
 * Wraps the Sccm connection service for the admin edit page. It loads a connection through the
 * mapper for editing, saves the mapped view model, and deletes by id.
 */
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using System.ComponentModel.DataAnnotations;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.ViewModels.Admin.SettingsAM;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Admin.SettingsAM
{
    public class SccmConnectionModel : SccmConnection
    {
        private ISccmConnectionService sccmConnectionService = new SccmConnectionService();

        public EditSccmConnectionViewModel ToEditSccmConnectionViewModel(int sccmConnId)
        {
            var sccmConn = sccmConnectionService.GetById(sccmConnId);
            return SettingsAMMapper.ToEditSccmConnectionViewModel(sccmConn);
        }

        public void CreateOrUpdate(EditSccmConnectionViewModel model)
        {
            var sccmConn = SettingsAMMapper.ToSccmConnection(model);

            sccmConnectionService.UpdateOrCreate(sccmConn);

            // The saved id is copied back, so after a create the caller's view model holds the id
            // the service assigned.
            model.Id = sccmConn.id;
        }

        public void Delete(int connId)
        {
            sccmConnectionService.Delete(connId);
        }
    }
}
