/*
 * Edit-form model over a tRole row. sRole is overridden only to attach the required-field rule and
 * the localized "GroupName" label, and Get loads the row by id, returning null when none matches.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Dapper;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    public class GroupEditModel : tRole
    {
        [Required]
        [Display(Name = "GroupName", ResourceType = typeof(Localization))]
        public override string sRole { get; set; }

        public static GroupEditModel Get(int id)
        {
            using (var scope = ConnectionScope.Get())
            {    
                var model = scope.Connection.Query<GroupEditModel>(@"select * from tRole where iRoleId = @RoleId", new { RoleId = id }, scope.Transaction).SingleOrDefault();
                return model;
            }    
        }      
    }          
}
