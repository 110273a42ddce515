/*
 * Turns a tblUserNodeRight record into label/value pairs for an audit log, looking up readable
 * names through the repositories passed in. AppendSetAttributesToLog describes one record as it
 * stands. AppendChangedAttributesToLog compares the record with an earlier copy. For the object,
 * the recursion flag, the object kind and the group/person, it writes an '(original)'/'(new)' pair
 * when the value changed and one plain entry when it did not. Both methods append to the caller's
 * list in a fixed order and share GetRoleOrPersonName for the group/person label, while the
 * permission flags are handed to LogUtils helpers.
 */
using System.Collections.Generic;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;

namespace Mimerex.API.Utils;

public static class UserNodeRightLogExtensions
{
    /// <summary>
    /// Object and recursion entries are added only when a node id is set, and the object-kind entry
    /// only when a class id is set. The group/person entry is always added, even when it resolves
    /// to null.
    /// </summary>
    public static void AppendSetAttributesToLog(this tblUserNodeRight rights,
                                                                List<KeyValuePair<string, string>> properties,
                                                                IPersonRepository personRepository, IRoleRepository roleRepository,
                                                                IObjectRepository nodeRepository, IDictRepository dictRepository)
    {   
        if(rights.lintNodeId != null)
        {
            properties.Add(new KeyValuePair<string, string>("Object", nodeRepository.GetById(rights.lintNodeId.Value).txtName));
            // Recursion is logged only inside this branch, so a right that has only a class id
            // produces no 'Including child objects' entry.
            properties.Add(new KeyValuePair<string, string>("Including child objects", LogUtils.BoolToYesNoNotSet(rights.bolRecursive)));
        }

        if(rights.lintClassId != null)
        {
            properties.Add(new KeyValuePair<string, string>("Object kind", dictRepository.GetByClassId(rights.lintClassId.Value).txtText));
        }

        properties.Add(new KeyValuePair<string, string>("Group/person", rights.GetRoleOrPersonName(personRepository, roleRepository)));
        LogUtils.AppendIfHasValue("Read", rights.bolRead, properties);
        LogUtils.AppendIfHasValue("Change", rights.bolWrite, properties);
        LogUtils.AppendIfHasValue("Move", rights.bolMove, properties);
        LogUtils.AppendIfHasValue("Delete", rights.bolDelete, properties);
        LogUtils.AppendIfHasValue("Create any objects", rights.CreateObj, properties);
    }

    /// <summary>
    /// Names are looked up for both records before the comparison, so each non-null id costs a
    /// repository call even when nothing changed.
    /// </summary>
    public static void AppendChangedAttributesToLog(this tblUserNodeRight rights,
                                                                List<KeyValuePair<string, string>> properties,
                                                                tblUserNodeRight originalRights,
                                                                IPersonRepository personRepository, IRoleRepository roleRepository,
                                                                IObjectRepository nodeRepository, IDictRepository dictRepository)
    {
        // If the node lookup returns null, the name stays null instead of throwing.
        string? originalNodeName = originalRights.lintNodeId != null
                ? nodeRepository.GetById(originalRights.lintNodeId.Value)?.txtName : null;
        string? updatedNodeName = rights.lintNodeId != null
                ? nodeRepository.GetById(rights.lintNodeId.Value)?.txtName : null;
        // This is a nullable comparison: null versus 5 counts as changed, and null versus null
        // counts as unchanged.
        if (rights.lintNodeId != originalRights.lintNodeId)
        {
            properties.Add(new KeyValuePair<string, string>("Object (original)", LogUtils.StringToStringOrNotSet(originalNodeName)));
            properties.Add(new KeyValuePair<string, string>("Object (new)", LogUtils.StringToStringOrNotSet(updatedNodeName)));
        }
        else
        {
            // When the id is unchanged, a single entry is written under the plain label using the
            // original record's name.
            properties.Add(new KeyValuePair<string, string>("Object", LogUtils.StringToStringOrNotSet(originalNodeName)));
        }

        if (originalRights.bolRecursive != rights.bolRecursive)
        {
            properties.Add(new KeyValuePair<string, string>("Including child objects (original)", LogUtils.BoolToYesNoNotSet(originalRights.bolRecursive)));
            properties.Add(new KeyValuePair<string, string>("Including child objects (new)", LogUtils.BoolToYesNoNotSet(rights.bolRecursive)));
        }
        else
        {
            properties.Add(new KeyValuePair<string, string>("Including child objects", LogUtils.BoolToYesNoNotSet(originalRights.bolRecursive)));
        }

        string? originalClassName = originalRights.lintClassId != null
                ? dictRepository.GetByClassId(originalRights.lintClassId.Value).txtText : null;
        string? updatedClassName = rights.lintClassId != null
                ? dictRepository.GetByClassId(rights.lintClassId.Value).txtText : null;
        if (rights.lintClassId != originalRights.lintClassId)
        {
            properties.Add(new KeyValuePair<string, string>("Object kind (original)", LogUtils.StringToStringOrNotSet(originalClassName)));
            properties.Add(new KeyValuePair<string, string>("Object kind (new)", LogUtils.StringToStringOrNotSet(updatedClassName)));
        }
        else
        {
            properties.Add(new KeyValuePair<string, string>("Object kind", LogUtils.StringToStringOrNotSet(originalClassName)));
        }

        // A change in either id counts as a change. For example, switching from person 7 to role 3
        // changes both ids and logs both resolved names.
        if ((originalRights.liPersonId != rights.liPersonId) || (originalRights.liRoleId != rights.liRoleId))
        {
            properties.Add(new KeyValuePair<string, string>("Group/person (original)", originalRights.GetRoleOrPersonName(personRepository, roleRepository)));
            properties.Add(new KeyValuePair<string, string>("Group/person (new)", rights.GetRoleOrPersonName(personRepository, roleRepository)));
        }
        else
        {
            properties.Add(new KeyValuePair<string, string>("Group/person", originalRights.GetRoleOrPersonName(personRepository, roleRepository)));
        }

        // Both values go to AppendIfDifferent, original first and new second, so each flag is
        // compared rather than just logged.
        LogUtils.AppendIfDifferent("Read", originalRights.bolRead, rights.bolRead, properties);
        LogUtils.AppendIfDifferent("Change", originalRights.bolWrite, rights.bolWrite, properties);
        LogUtils.AppendIfDifferent("Move", originalRights.bolMove, rights.bolMove, properties);
        LogUtils.AppendIfDifferent("Delete", originalRights.bolDelete, rights.bolDelete, properties);
        LogUtils.AppendIfDifferent("Create any objects", originalRights.CreateObj, rights.CreateObj, properties);
    }

    /// <summary>
    /// The person takes precedence: when liPersonId is set, the role id is never read. A person is
    /// shown as the name followed by the login in parentheses, for example 'A (a1)'. Returns null
    /// when neither id is set.
    /// </summary>
    public static string? GetRoleOrPersonName(this tblUserNodeRight rights, IPersonRepository personRepository, IRoleRepository roleRepository )
    {
        string? roleName = null;
        if (rights.liPersonId != null)
        {
            var person = personRepository.GetById(rights.liPersonId.Value);
            roleName = $"{person.sPerson} ({person.sPersonLogin})";
        }
        else if (rights.liRoleId != null)
        {
            roleName = roleRepository.GetById(rights.liRoleId.Value)!.sRole;
        }

        return roleName;
    }
}
