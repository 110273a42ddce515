/*
 * Holds a role id and a user id, builds a membership grid from the pair, and resolves a display
 * name for whichever one is the subject.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Groups;
using Mimerex.WebApp.Resources;
using Dapper;

namespace Mimerex.WebApp.Models
{
    public class GroupMembershipModel
    {
        public GroupMembershipModel(int roleId, int userId)
        {
            this.RoleId = roleId;
            this.UserId = userId;
            this.Grid = new GroupMembershipGrid(roleId, userId);
        }
        
        public GroupMembershipGrid Grid { get; set; }
        public int RoleId { get; set; }
        public int UserId { get; set; }

        public string Name
        {
            get
            {
                // A RoleId of 0 marks the user as the subject, so the person's name is shown.
                // Otherwise the role's first display line from tRole.SuggestOne is used.
                if (RoleId == 0)
                    return tPerson.Get(UserId).sPerson;

                return tRole.SuggestOne(RoleId).DisplayLine1;
            }
        }
    }
}
