/*
 * Command-line entry point that parses the switches, checks them, copies them into the static
 * settings of AD, Admin and AM and the connection string of Db, then walks the directory from the
 * /path object. Main keeps a fixed order: the database version check and the Db load, fill and map
 * calls all run before the root object is read. Import recurses over the directory, handing users,
 * computers and groups to Admin and AM, and descending only through OUs, containers and the root.
 * After the walk, manager, removal, group and rights updates run only with /admin, the last-found
 * update only when AM.ImportEnabled is set, and the required-property alert always.
 */
using System;
using System.DirectoryServices;
using System.IO;
using Mimerex.ImportAD.Util;

namespace Mimerex.ImportAD
{
    /// <summary>
    /// Imports from Active Directory: users and groups into persons and roles (/admin), users,
    /// computers and OUs into asset objects (/amusers, /amcomputers, /amou), starting at /path.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Each member is registered with CmdLine under its own name and int value, and Parse
        /// matches switch text to that name ignoring case, so renaming a member renames the switch.
        /// </summary>
        enum CmdParam { path, con, server, db, user, pswd, admin, removeusers, outsidegroups, noportraits, amusers, amcomputers, amou, flat, includedisabled, parentnodeid, datetimeformat, map, log }

        static readonly CmdLine CmdLine = new CmdLine();
        /// <summary>
        /// Stays null unless /log is given, so Log writes nothing then; errors found while checking
        /// the arguments reach only the console, because the file is opened afterwards.
        /// </summary>
        static StreamWriter LogWriter;

        /// <summary>
        /// Portraits go with the persons unless /noportraits is given.
        /// </summary>
        public static bool ImportPortraits => Admin.ImportPortraits;

        /// <summary>
        /// Shown after any argument error; the doubled quotes in the map example are how a verbatim
        /// string holds a quote.
        /// </summary>
        private static void ShowHelp()
        {
            Console.WriteLine(@"
Syntax:
-------
ImportAD /path <LDAP path> {[/con <conn. string>] | [/server <name> /db <name>]}
         [/user <name> /pswd <password>]
         [/admin [/removeusers] [/outsidegroups] [/noportraits]]
         [/amusers] [/amcomputers] [/amou] [/flat] [/includedisabled] [/parentnodeid <id>]
         [/datetimeformat <format>] [/map <maps>] [/log <file>]

Params:
-------
 /path <LDAP path>      - where the import starts: the domain, an OU, a group, a user or a
                          computer, e.g. LDAP://dc01/OU=Staff,DC=corp,DC=local
 /con <conn. string>    - MIMEREX database connection string.
 /server <name>         - SQL Server instance name (with /db, integrated security).
 /db <name>             - MIMEREX database name.
 /user, /pswd           - account to read the directory with (default: the current one).
 /admin                 - import users and groups into persons and roles.
 /removeusers           - mark persons and remove roles no longer found in the directory.
 /outsidegroups         - with an OU path, also members and groups outside the OU.
 /noportraits           - don't import the users' pictures.
 /amusers, /amcomputers, /amou - import users, computers, OUs into asset objects.
 /flat                  - asset objects only from the level right below the path.
 /includedisabled       - create asset objects for disabled accounts too.
 /parentnodeid <id>     - asset folder for new objects (default: the AD import folder).
 /datetimeformat <f>    - format of date and time values in the directory.
 /map <maps>            - person columns: ""@key=attribute"" or ""@key==value"", ';' between,
                          e.g. ""@company=department;@tPersonCust_Badge=employeeID"".
 /log <file>            - write the detailed log to this file.
");
        }

        private static void ShowBanner()
        {
            string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            version = version.Substring(0, version.LastIndexOf("."));
            Console.WriteLine("MIMEREX Active Directory import v{0}\n", version);
        }

        public static void Log(string text, params object[] args)
        {
            // The text is a composite format string, so literal braces in it must be doubled.
            Log(string.Format(text, args));
        }

        public static void Log(string text)
        {
            // Each line gets a local timestamp to the millisecond.
            LogWriter?.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, text);
        }

        private static void WriteRedLine(string str)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(str);
            // The color is reset after each line so later console output is not colored; the same
            // text also goes to the log file.
            Console.ResetColor();
            Log(str);
        }

        public static void WriteYellowLine(string str)
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine(str);
            Console.ResetColor();
            Log(str);
        }

        /// <summary>
        /// Returns 1 for an argument, database version, path type or runtime error, and 0 after a
        /// completed import.
        /// </summary>
        static int Main(string[] args)
        {
            ShowBanner();

            // Every CmdParam is registered before parsing; Parse rejects any switch not registered
            // here.
            foreach (CmdParam p in Enum.GetValues<CmdParam>())
                CmdLine.AddParam(p.ToString(), (int)p);

            try
            {
                // Throws CmdLineException for an unknown or repeated switch or a value with no
                // switch before it, caught below.
                CmdLine.Parse(args);

                if (!CmdLine[(int)CmdParam.path].IsPresent)
                    throw new CmdLineException("Error: Missing parameter 'path'");
                // Either /con alone or both /server and /db are needed; /server or /db on its own
                // fails here.
                if (!CmdLine[(int)CmdParam.con].IsPresent && !(CmdLine[(int)CmdParam.server].IsPresent && CmdLine[(int)CmdParam.db].IsPresent))
                    throw new CmdLineException("Error: Missing parameter 'con' (or 'server' and 'db')");
                // Switches in this list need a value; one given last or followed directly by
                // another switch has a null Value and is rejected. Switches not listed act as
                // flags.
                foreach (CmdParam p in new[] { CmdParam.path, CmdParam.con, CmdParam.server, CmdParam.db, CmdParam.user, CmdParam.pswd, CmdParam.parentnodeid, CmdParam.datetimeformat, CmdParam.map, CmdParam.log })
                {
                    if (CmdLine[(int)p].IsPresent && CmdLine[(int)p].Value == null)
                        throw new CmdLineException(string.Format("Error: Parameter '{0}' needs value", p));
                }
                // Malformed map entries throw CmdLineException, so they are reported like other
                // argument errors.
                if (CmdLine[(int)CmdParam.map].IsPresent)
                    CmdLine.MapCmdLineParameter.Parse(CmdLine[(int)CmdParam.map].Value);
                if (CmdLine[(int)CmdParam.parentnodeid].IsPresent)
                {
                    // A non-numeric id is an argument error, found before any database work.
                    if (!int.TryParse(CmdLine[(int)CmdParam.parentnodeid].Value, out int parentNodeId))
                        throw new CmdLineException("Error: Parameter 'parentnodeid' needs a number");
                    AM.ParentNodeId = parentNodeId;
                }
            }
            catch (CmdLineException ex)
            {
                WriteRedLine(ex.Message);
                ShowHelp();
                return 1;
            }

            if (CmdLine[(int)CmdParam.log].IsPresent)
                LogWriter = new StreamWriter(CmdLine[(int)CmdParam.log].Value, false) { AutoFlush = true };

            // User, password and date-time format stay null when their switches are absent.
            AD.UserName = CmdLine[(int)CmdParam.user].Value;
            AD.UserPswd = CmdLine[(int)CmdParam.pswd].Value;
            AD.DateTimeFormat = CmdLine[(int)CmdParam.datetimeformat].Value;
            Admin.ImportEnabled = CmdLine[(int)CmdParam.admin].IsPresent;
            Admin.RemoveUsers = CmdLine[(int)CmdParam.removeusers].IsPresent;
            Admin.IncludeOutsideGroups = CmdLine[(int)CmdParam.outsidegroups].IsPresent;
            // Portraits are on by default; /noportraits turns them off.
            Admin.ImportPortraits = !CmdLine[(int)CmdParam.noportraits].IsPresent;
            AM.ImportUsers = CmdLine[(int)CmdParam.amusers].IsPresent;
            AM.ImportComputers = CmdLine[(int)CmdParam.amcomputers].IsPresent;
            AM.ImportOu = CmdLine[(int)CmdParam.amou].IsPresent;
            AM.FlatImport = CmdLine[(int)CmdParam.flat].IsPresent;
            AM.IncludeDisabled = CmdLine[(int)CmdParam.includedisabled].IsPresent;

            try
            {
                // With /con the string is used as given; otherwise it is built from /server and
                // /db with integrated security, e.g. /server sql1 /db assets gives Data
                // source=sql1;Initial catalog=assets;Integrated
                // security=True;TrustServerCertificate=True.
                Db.ConString = CmdLine[(int)CmdParam.con].IsPresent
                    ? CmdLine[(int)CmdParam.con].Value
                    : string.Format("Data source={0};Initial catalog={1};Integrated security=True;TrustServerCertificate=True", CmdLine[(int)CmdParam.server].Value, CmdLine[(int)CmdParam.db].Value);

                // A wrong version ends the run before any other database call; the return still
                // passes through finally, so the log is closed.
                if (!Db.IsCorrectDatabaseVersion(out string errMsg))
                {
                    WriteRedLine(errMsg);
                    return 1;
                }

                // These calls run once, before the root object is read; MapMandatoryProperties
                // fills AM.MandatoryProperties through its out argument.
                Db.LoadSystemPersonId();
                Db.LoadKindInfo();
                Db.FillPropertyMap();
                Db.MapMandatoryProperties(out AM.MandatoryProperties);

                Console.WriteLine("Reading {0}", CmdLine[(int)CmdParam.path].Value);
                var root = new AdObject(CmdLine[(int)CmdParam.path].Value, AD.UserName, AD.UserPswd);
                // The schema class name is matched lower-cased; organizationalUnit and container
                // both count as an OU start, and any class not listed ends the run with an error.
                AD.SelectedPathType = root.SchemaClassName.ToLower() switch
                {
                    "domaindns" => AD.ImportType.Dc,
                    "organizationalunit" or "container" => AD.ImportType.Ou,
                    "group" => AD.ImportType.Group,
                    "user" => AD.ImportType.User,
                    "computer" => AD.ImportType.Computer,
                    _ => AD.ImportType.Invalid
                };
                if (AD.SelectedPathType == AD.ImportType.Invalid)
                {
                    WriteRedLine($"Error: Can't import from '{root.SchemaClassName}' object.");
                    return 1;
                }
                // The root's sink level is stored before the walk, and for an OU start its path is
                // also given to Admin.
                AM.InitialSinkLevel = AD.GetSinkLevel(root);
                if (AD.SelectedPathType == AD.ImportType.Ou)
                    Admin.SetStartingOuPath(root);

                Import(root, true);

                if (Admin.ImportEnabled)
                {
                    // These steps run only with /admin, after every object has been walked.
                    if (Db.IsSetPersonManagersSettingsEnabled())
                        Admin.UpdateManagers();
                    if (Admin.RemoveUsers)
                    {
                        // Old users and groups are removed only when both /admin and /removeusers
                        // are given.
                        Admin.RemoveOldUsers();
                        Admin.RemoveOldAdGroups();
                    }
                    Db.AddAllUsersToRegisteredUsersGroup();
                    Db.UpdateGroupInGroupMembership();
                    Db.UpdateSectionsRightsCache();
                }
                if (AM.ImportEnabled)
                    Db.UpdateLastFoundPropertyBulk();
                // Runs whether or not any import was enabled, over the nodes AM has collected.
                Db.CalculateRequiredPropertyAlert(AM.NodesToRecalculateErrorState, false);
            }
            catch (Exception ex)
            {
                // Any directory or database failure prints the full exception in red and returns
                // 1.
                WriteRedLine(ex.ToString());
                return 1;
            }
            finally
            {
                LogWriter?.Dispose();
            }

            Console.WriteLine("Import finished.");
            return 0;
        }

        /// <summary>
        /// Imports the object, then the objects below the start, an OU or a container, each OU
        /// before its contents so that these land in its folder.
        /// </summary>
        static void Import(AdObject de, bool isRoot)
        {
            switch (de.Class)
            {
                // Admin.ProcessUser is called for every user, with or without /admin; AM gets
                // users only with /amusers. Users, computers and groups end the recursion.
                case AdObject.AdClass.User:
                    Admin.ProcessUser(de);
                    if (AM.ImportUsers)
                        AM.ProcessUser(de);
                    return;
                case AdObject.AdClass.Computer:
                    if (AM.ImportComputers)
                        AM.ProcessComputer(de);
                    return;
                case AdObject.AdClass.Group:
                    if (Admin.ImportEnabled)
                        Admin.ProcessGroup(de);
                    return;
                // An OU is handed to AM before its children, so they come after it, and it is
                // walked even without /amou.
                case AdObject.AdClass.OrganizationalUnit:
                    if (AM.ImportOu)
                        AM.ProcessOU(de);
                    break;
                case AdObject.AdClass.Container:
                    break;
                // Any other class is walked only as the root, e.g. a domain; below the root it is
                // skipped with its whole subtree.
                default:
                    if (!isRoot)
                        return;
                    break;
            }

            foreach (DirectoryEntry child in de.Children)
            {
                // Each child is opened anew from its path with the same credentials, and its entry
                // is disposed once its subtree is done.
                using (child)
                    Import(new AdObject(child.Path, AD.UserName, AD.UserPswd), false);
            }
        }
    }
}
