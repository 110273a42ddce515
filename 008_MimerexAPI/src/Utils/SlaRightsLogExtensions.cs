/*
 * Builds log key/value pairs for SLA-rights records in the same way as the section-rights helpers.
 * One method lists the SLA, the group or person and the default flag of a record. The other
 * compares an original record with an updated one. SLA, person and role IDs are resolved to names
 * through the repositories passed in.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;

namespace Mimerex.API.Utils
{
    public static class SlaRightsLogExtensions
    {
        public static void AppendSetAttributesToLog(this tSlaRights rights, List<KeyValuePair<string, string>> properties, IPersonRepository personRepository, IRoleRepository roleRepository, ISlaRepository slaRepository)
        {
            properties.Add(new("SLA", slaRepository.GetById(rights.liSlaRightsSlaId).sSla));
            properties.Add(new("Group/person", GetRoleOrPersonName(rights, personRepository, roleRepository)));
            // Unlike the two pairs above, the default flag is passed to LogUtils.AppendIfHasValue
            // rather than added directly.
            LogUtils.AppendIfHasValue("Default SLA", rights.bSlaRightsDefault, properties);
        }

        public static void AppendChangedAttributesToLog(this tSlaRights rights, List<KeyValuePair<string, string>> properties, tSlaRights originalRights, IPersonRepository personRepository, IRoleRepository roleRepository, ISlaRepository slaRepository)
        {
            // The original SLA name is fetched before the comparison because both branches need
            // it.
            var original = slaRepository.GetById(originalRights.liSlaRightsSlaId).sSla;
            if (originalRights.liSlaRightsSlaId != rights.liSlaRightsSlaId)
            {
                // When the SLA ID changed, both names are passed to AppendIfDifferent, so the two
                // SLAs are compared by name rather than by ID.
                LogUtils.AppendIfDifferent("SLA", original, slaRepository.GetById(rights.liSlaRightsSlaId).sSla, properties);
            }
            else
            {
                properties.Add(new("SLA", original));
            }

            if (originalRights.liSlaRightsPersonId != rights.liSlaRightsPersonId || originalRights.liSlaRightsRoleId != rights.liSlaRightsRoleId)
            {
                properties.Add(new("Group/person (original)", GetRoleOrPersonName(originalRights, personRepository, roleRepository)));
                properties.Add(new("Group/person (new)", GetRoleOrPersonName(rights, personRepository, roleRepository)));
            }
            else
            {
                properties.Add(new("Group/person", GetRoleOrPersonName(originalRights, personRepository, roleRepository)));
            }

            LogUtils.AppendIfDifferent("Default SLA", originalRights.bSlaRightsDefault, rights.bSlaRightsDefault, properties);
        }

        public static string GetRoleOrPersonName(this tSlaRights rights, IPersonRepository personRepository, IRoleRepository roleRepository)
        {
            string roleOrPersonName = null;
            // As for section rights, a person ID takes precedence over a role ID, and null is
            // returned when neither is set.
            if (rights.liSlaRightsPersonId != null)
            {
                var person = personRepository.GetById(rights.liSlaRightsPersonId.Value);
                roleOrPersonName = person.sPerson + " (" + person.sPersonLogin + ")";
            }
            else if (rights.liSlaRightsRoleId != null)
            {
                roleOrPersonName = roleRepository.GetById(rights.liSlaRightsRoleId.Value).sRole;
            }
            return roleOrPersonName;
        }
    }
}
