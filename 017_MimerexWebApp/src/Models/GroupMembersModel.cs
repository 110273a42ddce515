/*
 * Pairs a members grid for one role with that role's tRole row, both set up once in the
 * constructor. AllowEdit is derived from the loaded row.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Groups;
using Mimerex.WebApp.Resources;
using Dapper;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    public class GroupMembersModel
    {
        public GroupMembersModel(int roleId) 
        {
            Grid = new GroupMembersGrid(roleId);
            SetModel(roleId);
        }

        private void SetModel(int roleId)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // Role is null when no row has this id, and AllowEdit dereferences it.
                this.Role = scope.Connection.Query<tRole>("select * from tRole where iRoleId = @RoleId", new { RoleId = roleId }, scope.Transaction).SingleOrDefault();
            }
        }

        public GroupMembersGrid Grid { get; set; }

        public tRole Role { get; set; }

        public bool AllowEdit
        {
            get
            {
                // Editing is refused for roles with behavior id 20 and for the everyone role.
                return Role.RoleBehaviorId != 20 && !Role.bRoleEveryone;
            }
        }
    }
}
