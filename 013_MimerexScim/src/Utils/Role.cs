/*
 * Converts between stored roles and SCIM Core2Group objects and applies membership changes to
 * roles. Group identifiers take one of two forms, chosen by Scim_UseOldGroupIdentifiers: the
 * role's external object id, or the role id with a "g" prefix, written by ToRoleString and read
 * back by FromRoleString. In UpdateMembers, a member value that parses as an integer is handled as
 * a person id, and any other value as a role identifier.
 */
namespace Mimerex.Scim.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Mimerex.API.Common.Model.Database;
    using Mimerex.Context.DB;
    public class Role
    {
        public static Core2Group ToCore2Group(tRole role, bool includeMembers = false)
        {
            if (role == null)
            {
                return null;
            }

            var group =  new Core2Group
            {
                Identifier = API.Common.DbProperty.Scim_UseOldGroupIdentifiers ? role.AzureAdObjectId : ToRoleString(role.iRoleId),
                ExternalIdentifier = role.AzureAdObjectId,
                DisplayName = role.sRole,
                TenantId = role.AzureAdTenantId,
                Description = role.sDesc
            };


            if (includeMembers)
            {
                // Direct user members become their id as text, such as "12", and direct member
                // roles use the same identifier form as groups, such as "g7".
                group.Members = API.Common.Role.GetDirectMemberUserIds(role.iRoleId)
                    .Select(id => new Member { Value = id.ToString() })
                    .Concat(API.Common.Role.GetDirectMemberRoles(role.iRoleId).Select(memberRole =>
                        new Member {Value = API.Common.DbProperty.Scim_UseOldGroupIdentifiers ? memberRole.AzureAdObjectId : ToRoleString(memberRole.iRoleId) }));
            }
            else
            {
                group.Members = null;
            }

            return group;
        }

        public static tRole ToMimerexRole(Core2Group group)
        {
            var role = new tRole();

            // With an identifier, the stored role is loaded and overwritten, so its id and other
            // fields are kept. Without one, or when the lookup finds nothing, a new unsaved tRole
            // is filled instead.
            if (!string.IsNullOrEmpty(group.Identifier))
            {
                role = (API.Common.DbProperty.Scim_UseOldGroupIdentifiers
                    ? API.Common.Role.GetByAzureObjectId(group.Identifier)
                    : API.Common.Role.GetById(FromRoleString(group.Identifier))) ?? role;
            }

            role.AzureAdObjectId = group.ExternalIdentifier;
            role.sRole = group.DisplayName;
            role.AzureAdTenantId = group.TenantId;
            role.sDesc = group.Description;

            return role;
        }

        public static String ToRoleString(int roleId)
        {
            return $"g{roleId}";
        }

        public static int FromRoleString(String roleString)
        {
            // Removes every "g", not just the prefix, then parses the rest: "g42" gives 42, while
            // "abc" throws ArgumentException.
            roleString = roleString.Replace("g", "");

            if (Int32.TryParse(roleString, out var result))
            {
                return result;
            }
            else
            {
                throw new ArgumentException("Could not parse roleString " + roleString);
            }
        }

        public static void UpdateMembers(int roleId, IEnumerable<Member> originalMembers, IEnumerable<Member> actualMembers)
        {
            // Both lists are compared by Value as sets, so duplicates collapse. For example,
            // original {"5","g7"} and actual {"5","9"} add person 9 and remove role 7 from this
            // role. Both sequences must be non-null.
            var membersToAdd = actualMembers.Select(m => m.Value).Except(originalMembers.Select(m => m.Value)).ToList();
            var membersToDelete = originalMembers.Select(m => m.Value).Except(actualMembers.Select(m => m.Value)).ToList();

            foreach (var member in membersToAdd)
            {
                if (Int32.TryParse(member, out var result))
                {
                    API.Common.Person.AddToGroup(result, new List<int> { roleId });
                }
                else
                {
                    var addRole = API.Common.DbProperty.Scim_UseOldGroupIdentifiers ? API.Common.Role.GetByAzureObjectId(member) : API.Common.Role.GetById(FromRoleString(member));
                    // A role identifier that matches no role is skipped silently; in the newer
                    // mode an unparseable one throws.
                    if (addRole != null)
                    {
                        API.Common.Role.AddToRole(addRole.iRoleId, roleId);
                    }
                }
            }

            foreach (var member in membersToDelete)
            {
                if (Int32.TryParse(member, out var result))
                {
                    API.Common.Person.RemoveFromGroup(result, roleId);
                }
                else
                {
                    var deleteRole = API.Common.DbProperty.Scim_UseOldGroupIdentifiers ? API.Common.Role.GetByAzureObjectId(member) : API.Common.Role.GetById(FromRoleString(member));
                    if (deleteRole != null)
                    {
                        API.Common.Role.RemoveFromRole(deleteRole.iRoleId, roleId);
                    }
                }

            }
        }
    }
}
