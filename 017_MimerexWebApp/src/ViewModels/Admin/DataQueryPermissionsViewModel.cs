/*
 * Gathers the id, name and permissions grid for a data query's permissions page. The constructor
 * can call the service because field initializers run before the constructor body.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Admin.DataQueries;
using Mimerex.WebApp.Service.Common.Interfaces;

namespace Mimerex.WebApp.ViewModels.Admin
{
    public class DataQueryPermissionsViewModel
    {
        public DataQueryPermissionsViewModel(int id)
        {
            Id = id;
            var dataQuery = dataQueryService.GetById(id);
            Grid = new DataQueryPermissionsGrid(id);
            Name = dataQuery.Name;
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public bool IsPopup { get; set; }

        public DataQueryPermissionsGrid Grid { get; set; }

        private IDataQueryService dataQueryService = DIContainerAccessor.Get<IDataQueryService>();
    }
}
