/*
 * Turns section-rights records into labelled key/value pairs appended to a list supplied by the
 * caller. AppendSetAttributesToLog writes every right of one record. AppendChangedAttributesToLog
 * compares an original record with an updated one: it always names the group or person and the
 * requester group, and it passes each right flag with both values to LogUtils.AppendIfDifferent.
 * Person and role IDs are resolved to names through the repositories passed in, so each call may
 * query them.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;

namespace Mimerex.API.Utils
{
    public static class SectionRightsLogExtensions
    {
        public static void AppendSetAttributesToLog(this tHdSectionRights rights, List<KeyValuePair<string, string>> properties, IPersonRepository personRepository, IRoleRepository roleRepository)
        {
            // Pairs are appended in a fixed order, so the rendered entry lists the rights in the
            // order shown below.
            properties.Add(new("Group/person", GetRoleOrPersonName(rights, personRepository, roleRepository)));
            properties.Add(new("Main solver", LogUtils.BoolToAllowDeny(rights.MainSolver)));
            properties.Add(new("Manager", LogUtils.BoolToAllowDeny(rights.Manager)));
            properties.Add(new("Solver", LogUtils.BoolToAllowDeny(rights.Solver)));
            properties.Add(new("Irregular solver", LogUtils.BoolToAllowDeny(rights.ExceptionalSolver)));
            properties.Add(new("Reader", LogUtils.BoolToAllowDeny(rights.Reader)));
            properties.Add(new("Requests reporter", LogUtils.BoolToAllowDeny(rights.TicketReporter)));
            properties.Add(new("Solver group", LogUtils.BoolToAllowDeny(rights.SolverGroup)));
            // The requester group is looked up by ID unconditionally, and its sRole is read
            // straight from the result.
            properties.Add(new("For requesters from the group", roleRepository.GetById(rights.RequesterRoleId).sRole));
        }

        public static void AppendChangedAttributesToLog(this tHdSectionRights rights, List<KeyValuePair<string, string>> properties, tHdSectionRights originalRights, IPersonRepository personRepository, IRoleRepository roleRepository)
        {
            // A change in either the person ID or the role ID logs both names as an original/new
            // pair. Otherwise the unchanged name is logged once, so the entry still identifies
            // whose rights were edited.
            if (originalRights.liHdSectionRightsPersonId != rights.liHdSectionRightsPersonId || originalRights.liHdSectionRightsRoleId != rights.liHdSectionRightsRoleId)
            {
                properties.Add(new("Group/person (original)", GetRoleOrPersonName(originalRights, personRepository, roleRepository)));
                properties.Add(new("Group/person (new)", GetRoleOrPersonName(rights, personRepository, roleRepository)));
            }
            else
            {
                properties.Add(new("Group/person", GetRoleOrPersonName(originalRights, personRepository, roleRepository)));
            }

            LogUtils.AppendIfDifferent("Main solver", originalRights.MainSolver, rights.MainSolver, properties);
            LogUtils.AppendIfDifferent("Manager", originalRights.Manager, rights.Manager, properties);
            LogUtils.AppendIfDifferent("Solver", originalRights.Solver, rights.Solver, properties);
            LogUtils.AppendIfDifferent("Irregular solver", originalRights.ExceptionalSolver, rights.ExceptionalSolver, properties);
            LogUtils.AppendIfDifferent("Reader", originalRights.Reader, rights.Reader, properties);
            LogUtils.AppendIfDifferent("Requests reporter", originalRights.TicketReporter, rights.TicketReporter, properties);
            LogUtils.AppendIfDifferent("Solver group", originalRights.SolverGroup, rights.SolverGroup, properties);

            // The requester group is always logged: under a single label when its ID is unchanged,
            // or as an original/new pair when it differs.
            if (originalRights.RequesterRoleId != rights.RequesterRoleId)
            {
                properties.Add(new("For requesters from the group (original)", roleRepository.GetById(originalRights.RequesterRoleId).sRole));
                properties.Add(new("For requesters from the group (new)", roleRepository.GetById(rights.RequesterRoleId).sRole));
            }
            else
            {
                properties.Add(new("For requesters from the group", roleRepository.GetById(originalRights.RequesterRoleId).sRole));
            }
        }
        public static string GetRoleOrPersonName(this tHdSectionRights rights, IPersonRepository personRepository, IRoleRepository roleRepository)
        {
            string roleOrPersonName = null;
            // The person ID takes precedence when both IDs are set, and the result is "name
            // (login)". For example, sPerson "A" with sPersonLogin "a1" gives "A (a1)". When
            // neither ID is set, the method returns null.
            if (rights.liHdSectionRightsPersonId != null)
            {
                var person = personRepository.GetById(rights.liHdSectionRightsPersonId.Value);
                roleOrPersonName = person.sPerson + " (" + person.sPersonLogin + ")";
            }
            else if (rights.liHdSectionRightsRoleId != null)
            {
                roleOrPersonName = roleRepository.GetById(rights.liHdSectionRightsRoleId.Value).sRole;
            }
            return roleOrPersonName;
        }
    }
}
