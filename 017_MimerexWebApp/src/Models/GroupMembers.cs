/*
 * Lists the membership of one role in both directions. Users holds the role's direct members,
 * persons and member roles told apart by IsGroup. Groups holds the names of roles this role itself
 * belongs to. Get fills both lists from one connection scope.
 */
using System.Collections.Generic;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;

namespace Mimerex.WebApp.Models
{
    public class GroupMembers
    {
        public const string _usersIco = ""; // ico-users
        public const string _groupIco = ""; //ico-group

        public List<string> Groups { get; set; }
        public List<Members> Users { get; set; }

        public static GroupMembers Get(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                GroupMembers model = new GroupMembers();
                // Persons count only when added directly: rows with liRolePersonIncludedRoleId set
                // are excluded, as are removed or hidden persons, and Login falls back to
                // SamAccountName. Member roles get IsGroup 1, an empty Login and a null hash.
                // Names are sorted as nvarchar(255), with a null name treated as '' so it sorts
                // first.
                model.Users = scope.Connection.Query<Members>(@"
SELECT [Name],[IsGroup], [Login], [Id], [PersonPortraitHash] FROM 
	(select 
	0 as IsGroup,
    p.sPerson as Name,
    isnull(p.sPersonLogin, p.SamAccountName) as Login,
     p.iPersonId as Id, 
     p.PersonPortraitHash as PersonPortraitHash
	 from 
    (tRolePerson as rp 
	inner join tRole as r on r.iRoleId=rp.liRolePersonRoleId) 
	inner join tPerson as p on p.iPersonId=rp.liRolePersonPersonId 
		where rp.liRolePersonRoleId=@RoleId 
		  and rp.liRolePersonIncludedRoleId is null 
		  and p.dPersonRemoved is null 
		  and p.bHidden=0
union all
	select 
		1 as IsGroup,
		rmember.sRole as Name,
		'' as Login,
        rmember.iRoleId as Id, 
        null as PersonPortraitHash
	from tRoleRole as rr 
		inner join tRole as r on r.iRoleId=rr.liRoleRoleRoleId 
		inner join tRole as rmember on rmember.iRoleId=rr.liRoleRoleMemberRoleId 
	where rr.liRoleRoleRoleId=@RoleId) GC   ORDER BY CONVERT(nvarchar(255),ISNULL([Name],''))",
    new { RoleId = id }, scope.Transaction).AsList();

                // This is the reverse of the second branch above: roles in which this role is the
                // member, not roles that are members of it.
                model.Groups = scope.Connection.Query<string>(@"
select r.sRole from tRoleRole as rr inner join tRole as r on r.iRoleId=rr.liRoleRoleRoleId where rr.liRoleRoleMemberRoleId=@RoleId",
new { RoleId = id }, scope.Transaction).AsList();

                return model;
            }
        }

        /// <summary>
        /// Row shape for the Users query. Dapper turns the 0/1 IsGroup column into the bool.
        /// </summary>
        public class Members
        {
            public string Name { get; set; }
            public string Login { get; set; }
            public int Id { get; set; }
            public string PersonPortraitHash { get; set; }
            public bool IsGroup { get; set; }
        }
    }
}
