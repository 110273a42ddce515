/*
 * Builds the detail view of one data query: LoadModel reads the record through the data query
 * service, maps it, then adds whether query editing is offered and the members holding permissions
 * on it. An unknown id returns a placeholder whose Name is the localized not-found text and whose
 * Exists is false, so views test Exists rather than null.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Mappers.Common;
using static Mimerex.WebApp.Models.GroupMembers;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.ViewModels.Admin
{
    public class DataQueryDetailViewModel : DataQuery
    {
        public bool ShowEditQuery { get; set; }

        public static DataQueryDetailViewModel LoadModel(int id)
        {
            var dataQueryService = DIContainerAccessor.Get<IDataQueryService>();
            DataQuery result = dataQueryService.GetById(id);

            if (result == null)
            {
                return new DataQueryDetailViewModel { Name = Localization.RecordDoesNotExist, Exists = false };
            }
            else
            {
                DataQueryDetailViewModel model = DataQueryMapper.ToDataQueryDetailViewModel(result);
                // Editing is offered only to admins, and only while the SaaS hide-settings flag is
                // off.
                model.ShowEditQuery = PersonPrincipal.CurrentPerson.IsAdmin() && API.Common.DbProperty.SaaS_HideSettings == false;
                model.Permissions = dataQueryService.GetPermissions(id, false).ToList();
                return model;
            }
        }

        public List<Members> Permissions { get; set; } = new List<Members>();

        public bool Exists { get; set; } = true;
    }
}
