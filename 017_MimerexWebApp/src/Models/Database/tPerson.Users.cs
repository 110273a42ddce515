using System;
using Dapper.Contrib.Extensions;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Mappers.Common;
using Mimerex.WebApp.ViewModels.Admin;
using ApiRoleBehavior = Mimerex.API.Common.Model.Database.RoleBehavior;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// The user form's save, apart from the other person members: it needs the form's view model and
    /// mapper.
    /// </summary>
    public partial class tPerson
    {
        /// <summary>Saves the user form: a new person when it has no id, else the person's fields it carries; then its custom columns.</summary>
        public static void CreateOrUpdate(EditUserViewModel model)
        {
            using (var scope = ConnectionScope.Get())
            {
                if (model.iPersonId > 0)
                {
                    var person = scope.Connection.Get<tPerson>(model.iPersonId, scope.Transaction);
                    PersonMapper.MapEditUserViewModelToPerson(model, person);
                    scope.Connection.Update(person, scope.Transaction);
                }
                else
                {
                    var person = PersonMapper.ToTPerson(model);
                    person.dPersonCreated = DateTime.UtcNow;
                    person.PersonBehaviorId = (int)ApiRoleBehavior.BehaviorId.Custom;
                    model.iPersonId = (int)scope.Connection.Insert(person, scope.Transaction);
                }
            }
            if (model.customCols != null)
            {
                model.customCols.Id = model.iPersonId;
                model.customCols.UpdateValues();
            }
            ClearUserRightsCache(model.iPersonId);
        }
    }
}
