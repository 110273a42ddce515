/*
 * Imports directory users, computers and OUs as nodes, with the import switches and lookup state
 * held in static fields that every call shares. Each Process method skips objects that are nested
 * too deep when FlatImport is set, asks Db for an existing node, and creates one when none is
 * found. The new node goes under the import folder or under its parent OU's node, and flags
 * derived from these outcomes are then passed to Db.UpdateNodeProps. A user or computer lands
 * inside an OU node only if ProcessOU handled that OU earlier in the same run.
 */
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;

namespace Mimerex.ImportAD
{
    public class AM
    {
        public enum Class
        {
            Computer = -1,
            NULL = 0,
            Templates = 3,
            DesktopComputer = 5,
            ComputerSet = 6,
            User = 7,
            Folder = 30,
            AdLoadFolder = 34,
            Notebook = 47
        }

        public enum KindCode
        {
            AccountIsDisabled=144,
            LastImportedFromAd=146,
            AdGuid=181,
        }

        public const string UserAdClass = "user";
        public const string OuAdClass = "organizationalUnit";
        public const string ComputerAdClass = "computer";

        public static bool ImportUsers = false;
        public static bool ImportComputers = false;
        public static bool ImportOu = false;
        public static bool ImportEnabled { get { return ImportUsers || ImportComputers || ImportOu; } }

        /// <summary>
        /// When FlatImport is set, every Process method handles only objects whose sink level is at
        /// most InitialSinkLevel + 1. IncludeDisabled lets users and computers whose disable bit is
        /// set still be created.
        /// </summary>
        public static bool FlatImport = false;
        public static bool IncludeDisabled = false;

        /// <summary>
        /// When FlatImport is on and this stays at -1, objects whose sink level is above 0 are
        /// skipped.
        /// </summary>
        public static int InitialSinkLevel = -1;
        /// <summary>
        /// Caches the import folder node ID, where 0 means not yet known. The write-only
        /// ParentNodeId lets a caller preset it so that the Db lookup is skipped.
        /// </summary>
        static int AdImportedFoderNodeId = 0;
        public static int ParentNodeId { set { AdImportedFoderNodeId = value; } }

        /// <summary>
        /// Only ProcessOU writes to this map, keyed by the GUID's ToString form. Nothing here
        /// clears it, so it lasts for the whole process.
        /// </summary>
        static Dictionary<string, int> MapAdGuid2NodeId = new Dictionary<string, int>();  //ad guid adresaru => id nodu v mimerex

        #region Koreny

        public static List<int> NodesToRecalculateErrorState = new List<int>();

        #endregion

        #region Mapovani povinných atributů

        public static Dictionary<int, List<int>> MandatoryProperties = new Dictionary<int, List<int>>();

        #endregion

        #region ===== methods =====

        private static void Log(string text, params object[] args)
        {
            Program.Log(text, args);
        }
        private static void Log(string text)
        {
            Program.Log(text);
        }

        /// <summary>
        /// A positive cached value is returned as is. Otherwise Db is asked and its answer is
        /// cached, so a result of 0 or less is fetched again on the next call.
        /// </summary>
        private static int GetImportFolderNodeId()
        {
            if (AdImportedFoderNodeId > 0) return AdImportedFoderNodeId;
            AdImportedFoderNodeId = Db.GetAdImportFolderNodeId();
            return AdImportedFoderNodeId;
        }

        public static string GetQuery(string adClass)
        {
            int keyKindId = AdMap.GetKeyKindId(adClass);
            string classCond;
            // An argument of "Computer" or "computer" filters on the bComputer flag, so any
            // computer class matches. Every other class name is narrowed to the single class ID
            // from AdMap.
            if (adClass.ToLower() == ComputerAdClass)
                classCond = "and c.bComputer=1";
            else
            {
                int keyClassId = AdMap.GetKeyClassId(adClass);
                classCond = $"and n.lintClassId={keyClassId}";
            }

            return $@"
select intNodeId, lintClassId, 1 Prio
from tblNode n
    join NodeCust as nc on nc.NodeId = n.intNodeId and nc.AdGuid collate Latin1_General_CI_AI in (@guid,@guid2) 
    join tblClass c on c.intClassId=n.lintClassId
where n.IsHidden=0 
    {classCond}
union all
select intNodeId, lintClassId, 2 Prio
from tblNode n
    join tblClass c on c.intClassId=n.lintClassId
    join NodeCust nc on nc.NodeId = n.intNodeId
    {(keyKindId==0 ? "" : "join ClassKind ck on ck.ClassId = n.lintClassId and ck.KindId=@kindId")}
where n.IsHidden=0 
    {classCond}
    and isnull(nc.AdGuid,'')=''
    and lower(isnull({(keyKindId == 0 ? "n.txtName" : "nc.[" + Db.GetColumnNameCached(keyKindId) + "]")},''))=@value
order by Prio asc";
        }

        #region Uzivatele

        /// <summary>
        /// If no node is found, the disable bit is set and IncludeDisabled is off, nothing is
        /// created. The ID then stays 0 and the method returns before any update.
        /// </summary>
        public static void ProcessUser(AdObject de)
        {
            Log("Processing: {0}", de.Path);
            if (de == null) throw new System.Exception("de == null");

            #region Flat import
            if (FlatImport && AD.GetSinkLevel(de) > InitialSinkLevel + 1) // novinka - ploche naimportovani zarizeni
            {
                Log("InitialSinkLevel={0}, SinkLevel={1}, skipping object...", AD.GetSinkLevel(de), InitialSinkLevel);
                return;
            }
            #endregion
            #region Test na zakazany uzivatelsky ucet
            bool accountDisabled = false;
            try
            {
                // Bit 0x2 of userAccountControl is the account-disabled flag. A missing attribute
                // or a non-int value throws, and the account is then treated as enabled.
                accountDisabled = ((int)de.Properties["userAccountControl"].Value & 0x2) == 0x2;
            }
            catch (System.Exception)
            {
                Log("Getting userAccountControl value failed.");
            }
            Log($"accountDisabled={accountDisabled}");
            #endregion
            #region Vyhledani/vytvoreni uzivatele
            bool defaultNodePropsToClear = Db.FindAmUserId(de, out int amUserNodeId, out int currentUserClassId);
            Log($"NodeId={amUserNodeId}");
            bool createUserAccount = (amUserNodeId == 0);
            bool createUserAccessRights = (createUserAccount && (IncludeDisabled || !accountDisabled));
            if (createUserAccessRights)
            {
                // ucet neexistuje, zalozim
                Log($"Creating new user sAmAccountName: {de.Path}");
                int rootId = GetImportFolderNodeId();
                // The parent OU's node is used only when ImportOu is on and ProcessOU has already
                // mapped that OU. Otherwise the node goes under the import folder.
                if (ImportOu && de.Parent != null)
                {
                    if (MapAdGuid2NodeId.ContainsKey(de.Parent.Guid.ToString()))
                    {
                        rootId = MapAdGuid2NodeId[de.Parent.Guid.ToString()];
                    }
                }
                amUserNodeId = Db.CreateObject(Class.User,
                    AD.ParamStringOrEmpty(de, "cn"),
                    rootId,
                    out currentUserClassId);
            }
            if (amUserNodeId == 0) return;
            #endregion
            #region Update atributu uzivatele
            Log($"Updating AM user property values...");
            // An existing node with a true Db flag passes (false, false, true). A new node passes
            // (true, true, true). An existing node with a false flag passes (true, false, false).
            Db.UpdateNodeProps(de, amUserNodeId, currentUserClassId, createUserAccount || !defaultNodePropsToClear, createUserAccessRights, defaultNodePropsToClear || createUserAccessRights);
            #endregion
        }

        #endregion

        #region Notebooky

        public static void ProcessComputer(AdObject de)
        {
            Log("Processing: {0}", de.Path);

            if (de == null) throw new System.Exception("de == null");

            #region Flat import
            if (FlatImport && AD.GetSinkLevel(de) > InitialSinkLevel + 1) // novinka - ploche naimportovani zarizeni
            {
                Log("InitialSinkLevel={0}, SinkLevel={1}, skipping object...", AD.GetSinkLevel(de), InitialSinkLevel);
                return;
            }
            #endregion
            #region Test na zakazany uzivatelsky ucet
            bool accountDisabled = false;
            try
            {
                accountDisabled = ((int)de.Properties["userAccountControl"].Value & 0x2) == 0x2;
            }
            catch (System.Exception)
            {
                Log("Getting userAccountControl value failed.");
            }
            Log($"accountDisabled={accountDisabled}");
            #endregion
            #region Vyhledani/vytvoreni uzivatele
            string guid = de.Guid.ToString();
            Log("GUID: {0}", guid);

            bool defaultNodePropsToClear = Db.FindAmComputerNodeId(de, out int amComputerNodeId, out int currentComputerClassId); 
            Log($"NodeId={amComputerNodeId}");
            bool createUserAccount = (amComputerNodeId == 0);
            bool createUserAccessRights = (createUserAccount && (IncludeDisabled || !accountDisabled));
            if (createUserAccessRights)
            {
                // ucet neexistuje, zalozim
                Log($"Creating new computer: {de.Path}");
                int rootId = GetImportFolderNodeId();
                if (ImportOu && de.Parent != null)
                {
                    if (MapAdGuid2NodeId.ContainsKey(de.Parent.Guid.ToString()))
                    {
                        rootId = MapAdGuid2NodeId[de.Parent.Guid.ToString()];
                    }
                }
                amComputerNodeId = Db.CreateObject(Class.Computer,
                    AD.ParamStringOrEmpty(de, "cn"),
                    rootId,
                    out currentComputerClassId);
            }
            if (amComputerNodeId == 0) return;
            #endregion
            #region Update atributu uzivatele
            Log($"Updating AM computer property values...");
            Db.UpdateNodeProps(de, amComputerNodeId, currentComputerClassId, createUserAccount || !defaultNodePropsToClear, createUserAccessRights, defaultNodePropsToClear || createUserAccessRights);

            // Keys 6 and 5 equal ComputerSet and DesktopComputer, and -1 is Computer. The test
            // checks the dictionary keys, not this node's own class ID.
            if (MandatoryProperties.ContainsKey(6) || MandatoryProperties.ContainsKey(5) || MandatoryProperties.ContainsKey((int)AM.Class.Computer))
            {
                if (amComputerNodeId != 0) NodesToRecalculateErrorState.Add(amComputerNodeId);
            }
            #endregion
        }

        #endregion

        #region OU

        /// <summary>
        /// Unlike users and computers, OUs have no disable check, and the parent lookup here does
        /// not depend on ImportOu.
        /// </summary>
        public static void ProcessOU(AdObject de)
        {
            Log("Processing: {0}", de.Path);
            if (de == null) throw new System.Exception("de == null");

            #region Flat import
            if (FlatImport && AD.GetSinkLevel(de) > InitialSinkLevel + 1) // novinka - ploche naimportovani zarizeni
            {
                Log("InitialSinkLevel={0}, SinkLevel={1}, skipping object...", AD.GetSinkLevel(de), InitialSinkLevel);
                return;
            }
            #endregion
            #region Vyhledani/vytvoreni OU
            string guid = de.Guid.ToString();
            bool defaultNodePropsToClear = Db.FindAmOuId(de, out int amOuNodeId, out int currentOuClassId);
            Log($"NodeId={amOuNodeId}");
            bool createOu = (amOuNodeId == 0);
            if (createOu)
            {
                // ucet neexistuje, zalozim
                Log($"Creating new OU: {de.Name}");
                int rootId = GetImportFolderNodeId();
                if (de.Parent != null)
                {
                    if (MapAdGuid2NodeId.ContainsKey(de.Parent.Guid.ToString()))
                    {
                        rootId = MapAdGuid2NodeId[de.Parent.Guid.ToString()];
                    }
                }
                amOuNodeId = Db.CreateObject(Class.Folder,
                    AD.ParamStringOrEmpty(de, "cn"),
                    rootId,
                    out currentOuClassId);
            }
            if (amOuNodeId == 0) return;
            // Found and newly created OUs are both recorded here, and a repeated GUID overwrites
            // the earlier ID.
            MapAdGuid2NodeId[guid] = amOuNodeId;
            #endregion
            #region Update atributu ou
            Log($"Updating AM OU property values...");
            Db.UpdateNodeProps(de, amOuNodeId, currentOuClassId, createOu || !defaultNodePropsToClear, createOu, defaultNodePropsToClear || createOu);

            if (MandatoryProperties.ContainsKey((int)AM.Class.Folder))
            {
                NodesToRecalculateErrorState.Add(amOuNodeId);
            }
            #endregion
        }

        #endregion

        #endregion
    }


    public record AmObject(int NodeId, string PropColumnName, int KindDataTypeId, bool RecalcName, bool RecalcInheritance);
}
