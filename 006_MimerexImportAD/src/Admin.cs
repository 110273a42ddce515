/*
 * Imports AD users and groups into the database through Db, one group tree at a time: ProcessGroup
 * stores the role, then ProcessGroupMembers gathers users whose primary group it is and the
 * entries of its member attribute, processes the users and recurses into nested groups. Static
 * dictionaries remember each user by GUID and each group by SID, so repeated or cyclic memberships
 * are written once. After processing, RemoveOldUsers and RemoveOldAdGroups pass those dictionaries
 * to Db, and UpdateManagers stores the manager links gathered along the way. SetStartingOuPath
 * must run before an OU import, because members are filtered against it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.DirectoryServices;
using System.Linq;

namespace Mimerex.ImportAD
{
    public static class Admin
    {
        public static bool ImportPortraits = true;
        /// <summary>
        /// When false, ProcessUser returns 0 without reading or storing anything.
        /// </summary>
        public static bool ImportEnabled = false;
        public static bool RemoveUsers = false;
        /// <summary>
        /// Consulted only when SelectedPathType is Ou: lets members outside the starting OU be
        /// imported.
        /// </summary>
        public static bool IncludeOutsideGroups = false;
        /// <summary>
        /// Lowercased DN text of the imported OU, set by SetStartingOuPath; ObjectInsideImportedOu
        /// looks for it inside member paths.
        /// </summary>
        private static string StartingOuPath = "";
        /// <summary>
        /// User GUID text to the kind id Db returned; this is also the set handed to
        /// Db.RemoveOldUsers.
        /// </summary>
        private static Dictionary<string, int> ProcessedUsers = new Dictionary<string, int>();
        private static Dictionary<string, int> ProcessedGroups = new Dictionary<string, int>(); //finding over SID (GUIDs doesnt work for primary/Domain Users)
        /// <summary>
        /// User kind id to the raw manager attribute value, or null; written in one batch by
        /// UpdateManagers once all users exist.
        /// </summary>
        private static Dictionary<int, string> Managers = new Dictionary<int, string>();

        private static void Log(string text, params object[] args)
        {
            Program.Log(text, args);
        }

        private static void Log(string text)
        {
            Program.Log(text);
        }

        /// <summary>
        /// Returns the user's kind id, writing it through Db only the first time its GUID is seen
        /// in this run; later calls return the stored id.
        /// </summary>
        public static int ProcessUser(AdObject de)
        {
            if (!ImportEnabled)
                return 0;

            Log("Processing: {0}", de.Path);
            Guid guid = de.Guid;
            string guidString = guid.ToString();

            if (ProcessedUsers.ContainsKey(guidString))
            {
                Log("This User was processed before...returning.");
                return ProcessedUsers[guidString];
            }

            int kindId = Db.ProcessUser(de);
            ProcessedUsers.Add(guidString, kindId);

            // Save relation user -> manager: could not create here, 
            // because manager (Kind is managed by its GUID, but
            // we need a pair SchemaClassName + GUID (kind + adguid)
            // wich is unsuppoted by MasterObjectManager
            if (Db.IsSetPersonManagersSettingsEnabled())
            {
                // The manager value is kept as text and resolved later in UpdateManagers; Add
                // requires each kind id to be recorded only once.
                object pval = de.Properties["manager"].Value;
                if (pval != null)
                {
                    Managers.Add(kindId, pval.ToString());
                }
                else
                {
                    Managers.Add(kindId, null);
                }
            }

            // In InsertImportedUser, new user is saved into DB with proper Actualised state
            // but since v16.12 (department is mandatory), imported user to be stored into
            // DB with defalut "Non-Actualised" state.
            // To procced actualisation, add user into RecalculateErrorState:
            if (AM.MandatoryProperties.ContainsKey(7))
                AM.NodesToRecalculateErrorState.Add(kindId);

            Log("------------ Return ---------------------");
            return kindId;
        }

        //return roleID
        public static int ProcessGroup(AdObject de)
        {
            Log("Processing: {0}", de.Path);
            if (ProcessedGroups.ContainsKey(de.SID))
            {
                Log("This Group was processed before...returning.");
                return ProcessedGroups[de.SID];
            }

            int roleId = Db.ProcessRole(de);
            // The SID is recorded before members are processed, so a nested group that contains
            // this one again gets the stored role id instead of recursing: with A holding B and B
            // holding A, ProcessGroup(A) reaches B, and B's call for A returns at once.
            ProcessedGroups.Add(de.SID, roleId);
            ProcessGroupMembers(roleId, de);
            Log("------------ Return ---------------------");
            return roleId;
        }

        /// <summary>
        /// Collects the kind ids of a group's users and nested groups, then hands both lists to Db
        /// for the role. Users whose primary group this is are found first, by a primaryGroupID
        /// search from the domain root, because the member attribute does not list them; the member
        /// attribute entries follow.
        /// </summary>
        public static void ProcessGroupMembers(int roleId, AdObject group)
        {
            Log("Processing: {0}", group.Path);
            List<int> retPersonKindIds = new List<int>();
            List<int> retRoleKindIds = new List<int>();

            Log("Searching for primary users...");
            List<string> primaryUsers = AD.SearchObjects(new AdObject(AD.GetAdRootPath(group), AD.UserName, AD.UserPswd), string.Format("(&(objectCategory=user)(primaryGroupID={0}))", group.RID));
            Log("Found {0} primary users.", primaryUsers.Count);
            foreach (var item in primaryUsers)
            {
                Log("Processing primary user '{0}'", item);
                AdObject usr = new AdObject(item, AD.UserName, AD.UserPswd);
                // In an OU import without IncludeOutsideGroups, users outside the starting OU are
                // left out of the role.
                if (AD.SelectedPathType == AD.ImportType.Ou &&
                    !IncludeOutsideGroups && !ObjectInsideImportedOu(usr))
                {
                    Log("Member user is outside OU and 'outsidegroups' option not present, skipping...");
                    continue;
                }
                var userId = ProcessUser(usr);
                retPersonKindIds.Add(userId);
            }
            Log("Searching for members...");
            List<string> members = AD.GetGroupMembers(group);
            Log("Found {0} members.", members.Count);
            foreach (var item in members)
            {
                AdObject member = new AdObject(item, AD.UserName, AD.UserPswd);

                AdObject.AdClass m = AdObject.AdClass.Unknown;
                // Reading the class can fail for entries that cannot be opened: the one checked
                // extended error code, and any COMException that is not a
                // DirectoryServicesCOMException, are reported and the member skipped, while other
                // directory errors are rethrown.
                try
                {
                    m = member.Class;
                }
                catch (DirectoryServicesCOMException ex)
                {
                    if (ex.ExtendedError == 8235)
                    {
                        Program.WriteYellowLine($"Can't read object \"{item}\"");
                        continue;
                    }
                    throw;
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {

                    Program.WriteYellowLine($"Unknown COM error accessing \"{item}\". The object may be inaccessible. ({ex.Message})");
                    continue;
                }
                
                
                // A foreign security principal stands for an object in another domain; Resolve
                // replaces member with that object only on Resolved, and every other outcome skips
                // the entry.
                if (m == AdObject.AdClass.ForeignSecurityPrincipal)
                {
                    Log("Memeber is Foreign Security Principal (FSP)");
                    var fsp = member;
                    switch (ForeignSecurityPrincipal.Resolve(fsp, out member))
                    {
                        case ForeignSecurityPrincipal.ResolveResult.Skipped:
                            Program.WriteYellowLine($"Warning: Skipped ForeignSecurityPrincipal \"{fsp.Path}\" (due settings).");
                            continue;
                        case ForeignSecurityPrincipal.ResolveResult.NotFound:
                            Program.WriteYellowLine($"Warning: Skipped nonexisting ForeignSecurityPrincipal \"{fsp.Path}\".");
                            continue;
                        case ForeignSecurityPrincipal.ResolveResult.Ignored:
                            Log("FSP was ignored");
                            continue;
                        case ForeignSecurityPrincipal.ResolveResult.UnknownDomain:
                            Program.WriteYellowLine("Warning: Unknown domain for FSP: " + fsp.Path + ". FSP was skipped.");
                            Log("FSP - unknown domain");
                            continue;
                        case ForeignSecurityPrincipal.ResolveResult.Resolved:
                            m = member.Class;
                            break;
                        default:
                            Program.WriteYellowLine($"Warning: Skipped ForeignSecurityPrincipal \"" + fsp.Path + "\" (unknown resolution result).");
                            continue;
                    }
                }

                Log("Processing member '{0}': {1}", member.SchemaClassName, item);
                // Only User and Group members are kept; any other class falls through unrecorded.
                switch (m)
                {
                    case AdObject.AdClass.User:
                        
                        if (AD.SelectedPathType == AD.ImportType.Ou &&
                                    !IncludeOutsideGroups && !ObjectInsideImportedOu(member))
                        {
                            Log("Member user is outside OU and 'outsidegroups' option not present, skipping...");
                            break;
                        }

                        var userId = ProcessUser(member);
                        retPersonKindIds.Add(userId);
                        break; 
                    case AdObject.AdClass.Group:

                        if (AD.SelectedPathType == AD.ImportType.Ou &&
                                     !IncludeOutsideGroups && !ObjectInsideImportedOu(member))
                        {
                            Log("Member group is outside OU and 'outsidegroups' option not present, skipping...");
                            break;
                        }

                        var innerRoleId = ProcessGroup(member);
                        retRoleKindIds.Add(innerRoleId);
                        break;
                }
            }

            // Called even when both lists are empty, so a group with no importable members still
            // reaches Db.
            Db.SetRoleMemberUsers(roleId, retPersonKindIds);
            Db.SetRoleMemeberGroups(roleId, retRoleKindIds);
            Log("------------ Return ---------------------");
        }

        private static bool ObjectInsideImportedOu(AdObject obj)
        {
            return obj.Path.ToLower().IndexOf(StartingOuPath) > 0;
        }

        /// <summary>
        /// Call only after all groups and users are processed, since the dictionary is the full set
        /// seen in this run.
        /// </summary>
        internal static void RemoveOldUsers()
        {
            Db.RemoveOldUsers(ProcessedUsers);
        }

        internal static void RemoveOldAdGroups()
        {
            Db.RemoveOldAdGroups(ProcessedGroups);
        }

        internal static void SetStartingOuPath(AdObject ou)
        {
            StartingOuPath = ou.Path.Substring(ou.Path.LastIndexOf('/') + 1).ToLower();
        }

        /// <summary>
        /// Stores the manager links first, then refreshes the manager cache from them.
        /// </summary>
        internal static void UpdateManagers()
        {
            Db.SetPersonManagers(Managers);
            Db.UpdatePersonManagerCache();
        }
    }
}
