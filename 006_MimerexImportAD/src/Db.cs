/*
 * Writes Active Directory objects into the SQL Server database through one static connection:
 * people go into tPerson, groups into tRole with their memberships, and other objects into tblNode
 * nodes whose property values live in NodeCust columns. The ConString setter must run before
 * anything else. LoadSystemPersonId, LoadKindInfo and FillPropertyMap must run before the
 * per-object calls that read their results. Each per-object call finds or creates a row and then
 * copies attributes onto it. Later bulk calls reconcile memberships, managers, removed users and
 * groups, and the queued lastFound dates, while settings and schema lookups stay cached in static
 * fields for the rest of the process.
 */
namespace Mimerex.ImportAD {
    using Microsoft.Data.SqlClient;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.DirectoryServices;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// All state is static, so every caller shares one connection, one property map and the caches
    /// below. Nothing here takes a lock.
    /// </summary>
    public static class Db
    {
        /// <summary>
        /// One entry of PropertyMap. When Static is false, Property names the AD attribute to read;
        /// when Static is true, Property is the literal value to write. A null Property is handled
        /// per method: CreateNewPerson and UpdatePersonCustom write NULL for it, while UpdatePerson
        /// and SetPersonCompany leave the column untouched.
        /// </summary>
        public class MapElement
        {
            public string Property;
            public bool Static;
            public MapElement(string prop, bool stat)
            {
                Property = prop;
                Static = stat;
            }
        }
        
        /// <summary>
        /// The single connection every method uses. The ConString setter opens it once and it stays
        /// open for the run, which is also what lets a #temp table created by one command be read
        /// by the next command.
        /// </summary>
        static SqlConnection Con=null;
        /// <summary>
        /// Queue of lastFound property writes. UpdateNodeProps collects them and
        /// UpdateLastFoundPropertyBulk writes them grouped by column, so the per-node batches do
        /// not need to carry them.
        /// </summary>
        static readonly List<AmObject> ObjectsWithLastFound = new List<AmObject>();

        /// <summary>
        /// Rows per multi-row INSERT ... VALUES statement when id lists are turned into SQL text.
        /// This keeps each statement below SQL Server's limit of 1000 row value expressions.
        /// </summary>
        private const int MaxSqlValuesPerInsert = 800;
        /// <summary>
        /// RoleBehaviorId of the 'Registered Users' role. ProcessRole's lookup excludes the same
        /// value, written there as the literal 20.
        /// </summary>
        private const int RegisteredUsersRoleBehavior = 20;

        private static Dictionary<string, MapElement> PropertyMap = new Dictionary<string, MapElement>();
        /// <summary>
        /// Column-to-SQL-type map for tPersonCust, built lazily by GetCustomPropertyMap and then
        /// reused for the rest of the run.
        /// </summary>
        private static Dictionary<string, string> _CustomPropertyMap = null;
        /// <summary>
        /// Id of the person recorded as creator or modifier on new accounts, membership log rows
        /// and node change logs. It is 0 until LoadSystemPersonId runs, and stays 0 when no system
        /// person exists.
        /// </summary>
        private static int SystemPersonId;

        /// <summary>
        /// fill person Id for "system" person. It is used when some data are inserted to Mimerex database.
        /// </summary>
        public static void LoadSystemPersonId()
        {
            // TOP 1 without ORDER BY takes any one system person when there are several. When no
            // row is found, ExecuteScalar returns null and the id becomes 0.
            SystemPersonId = (new SqlCommand("select top 1 iPersonId from tPerson where bPersonSystem=1", Con).ExecuteScalar() as int?) ?? 0;
        }

        #region primarily for optimization purposes

        private static string _userAccountEnabledValue = null;
        /// <summary>
        /// Text value of the kind with code 144 whose KindValueBehaviorId is 0. UpdateNodeProps
        /// writes it for the userAccountControl mapping when the account is enabled. A null query
        /// result is not stored, so the query runs again on the next read.
        /// </summary>
        private static string UserAccountEnabledValueCached
        {
            get
            {
                if (_userAccountEnabledValue == null)
                {
                    _userAccountEnabledValue = new SqlCommand($@"select 
    kv.txtValue 
from tblKindValue kv 
    join tblKind k on k.intKindId=kv.lintKindId and k.intKindCode=144
where kv.KindValueBehaviorId=0", Con).ExecuteScalar() as string;
                }

                return _userAccountEnabledValue;
            }
        }

        private static string _userAccountDisabledValue = null;
        /// <summary>
        /// Counterpart of UserAccountEnabledValueCached for KindValueBehaviorId 1, written when the
        /// disabled flag is set in userAccountControl. A null result is likewise not cached.
        /// </summary>
        private static string UserAccountDisabledValueCached
        {
            get
            {
                if (_userAccountDisabledValue == null)
                {
                    _userAccountDisabledValue = new SqlCommand($@"select 
    kv.txtValue 
from tblKindValue kv 
    join tblKind k on k.intKindId=kv.lintKindId and k.intKindCode=144
where kv.KindValueBehaviorId=1", Con).ExecuteScalar() as string;
                }

                return _userAccountDisabledValue;
            }
        }

        private static readonly Dictionary<int, DataTable> _classUpdatedProps = new Dictionary<int, DataTable>();
        /// <summary>
        /// Returns the AD-mapped kinds of a class: one row per kind that is attached to the class
        /// in ClassKind and also listed for it in tblADMap. The table is kept for the rest of the
        /// run, so later UpdateNodeProps calls for the same class skip the query.
        /// </summary>
        private static DataTable ClassAdUpdatedPropsCached(int classId)
        {
            if (_classUpdatedProps.TryGetValue(classId, out var classUpdatedProps))
            {
                return classUpdatedProps;
            }

            Log($"ClassAdUpdatedPropsCached for classId={classId}");
            // bolInheritable is 1 when the class's default template node has a
            // NodeColumnInheritance row for the kind that is not itself inherited.
            // IsPartOfObjectName is 1 when the class's ObjectNameTemplate contains the token
            // [$NodeCust.<ColumnName>$]; '[[]' in the LIKE pattern matches a literal '['. For a
            // column Serial, the pattern is '%[[]$NodeCust.Serial$]%'.
            var cmd = new SqlCommand(@"select 
    k.intKindId, 
    k.KindDataTypeId,
    m.txtADAttr,
    case when nci.NodeId is not null and nci.InheritedFromNodeId is null then 1 else 0 end as bolInheritable,
    k.ColumnName,
    m.bolKey IsAdKeyAttr,
    case when c.ObjectNameTemplate like '%[[]$NodeCust.'+k.ColumnName+'$]%' then 1 else 0 end IsPartOfObjectName
from tblClass c
    join ClassKind ck on c.intClassId = ck.ClassId
    join tblKind k on k.intKindId = ck.KindId
    join tblADMap m on m.lintKindId=k.intKindId and m.lintClassId=c.intClassId
    left join NodeColumnInheritance nci on nci.NodeId=c.DefaultObjectTemplateNodeId and nci.KindId = k.intKindId and nci.InheritedFromNodeId is null
where c.intClassId=@classId", Con);
            cmd.Parameters.Add("classId", SqlDbType.Int).Value = classId;
            var dt = new DataTable();
            using (var da = new SqlDataAdapter(cmd))
            {
                da.Fill(dt);
                // The table is cached only after a successful fill, so a failing query leaves
                // nothing cached and is tried again on the next call.
                _classUpdatedProps.Add(classId, dt);

                return dt;
            }
        }

        private static readonly Dictionary<int, string> _kindColumnNamesDict = new Dictionary<int, string>();
        private static readonly Dictionary<int, int> _kindCodeToIdDict = new Dictionary<int, int>();

        /// <summary>
        /// Loads every kind's id, code and column name into the two lookups used by
        /// GetColumnNameCached and GetKindIdByKindCodeCached, so it must run before them. A second
        /// call throws on the first duplicate key, because both lookups use Add.
        /// </summary>
        public static void LoadKindInfo()
        {
            using (var cmd = new SqlCommand("select intKindId,intKindCode,ColumnName from tblKind", Con))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // A NULL id or code reads as 0. Kinds whose code is 0 get no code entry, and
                    // two kinds sharing a non-zero code make Add throw.
                    var kindId = (reader["intKindId"] as int?) ?? 0;
                    var kindCode = (reader["intKindCode"] as int?) ?? 0;
                    var columnName = reader["ColumnName"] as string;

                    _kindColumnNamesDict.Add(kindId, columnName);
                    if (kindCode != 0)
                    {
                        _kindCodeToIdDict.Add(kindCode, kindId);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the NodeCust column name for a kind id from the lookup LoadKindInfo filled. An
        /// id it did not see throws instead of returning null; UpdateObjectPropertyValues pastes
        /// the returned name into generated SQL.
        /// </summary>
        public static string GetColumnNameCached(int kindId)
        {
            if (_kindColumnNamesDict.TryGetValue(kindId, out var columnName))
            {
                return columnName;
            }

            throw new Exception($"Unknown kindId={kindId}");
        }

        /// <summary>
        /// Maps an AM.KindCode enum value to a kind id through its integer value. UpdateNodeProps
        /// uses it to find the AdGuid kind when it adds the GUID.
        /// </summary>
        public static int GetKindIdByKindCodeCached(AM.KindCode kindCode)
        {
            if (_kindCodeToIdDict.TryGetValue((int)kindCode, out var kindId))
            {
                return kindId;
            }

            throw new Exception($"Unknown kindCode={(int)kindCode}");
        }

        private static bool? _createNewComputersWithFqdn = null;
        /// <summary>
        /// Setting that decides whether computer names get the domain FQDN appended. A missing or
        /// NULL setting counts as false and is cached as false, so the query runs at most once per
        /// run.
        /// </summary>
        private static bool CreateNewComputersWithFqdnCached
        {
            get
            {
                if (!_createNewComputersWithFqdn.HasValue)
                {
                    using (var cmd = new SqlCommand("select bPropertyValue from tProperty where sProperty='AssetManagement.NewComputer.SiteNameWithDomain'", Con))
                    {
                        var val = cmd.ExecuteScalar() as bool?;
                        _createNewComputersWithFqdn = val.HasValue && val.Value;
                    }
                }
                return _createNewComputersWithFqdn.Value;
            }
        }

        private static readonly Dictionary<int, bool> _checkedTemplatesForAdGuid = new Dictionary<int, bool>();
        /// <summary>
        /// Attaches the kind with code 181 to the class in ClassKind when it is not attached yet.
        /// The left join inserts only when no ClassKind row exists, so a repeated run adds nothing.
        /// The per-class dictionary limits it to one statement per class per run, and CreateObject
        /// calls it for each class it creates.
        /// </summary>
        private static void CheckAndAddAdGuidPropToTemplateCached(int classId)
        {
            if (_checkedTemplatesForAdGuid.TryGetValue(classId, out var x))
            {
                return;
            }

            var kindCode = 181; //AdGuid
            var cmd = new SqlCommand(@"insert ClassKind (ClassId,KindId)
select @classId,k.intKindId
from tblKind k
    left join ClassKind ck on ck.ClassId=@classId and ck.KindId=k.intKindId
where k.intKindCode=@kindCode
    and ck.ClassId is null", Con);
            cmd.Parameters.Add("classId", SqlDbType.Int).Value = classId;
            cmd.Parameters.Add("kindCode", SqlDbType.Int).Value = kindCode;
            cmd.ExecuteNonQuery();

            _checkedTemplatesForAdGuid.Add(classId, true);
        }

        #endregion primarily for optimization purposes

        /// <summary>
        /// Write-only property. The first assignment creates and opens the shared connection, and
        /// any later assignment is ignored, so the connection string cannot change once set.
        /// </summary>
        public static string ConString
        {
            set
            {
                if (Con == null)
                {
                    Con = new SqlConnection(value);
                    Con.Open();
                }
            }
        }

        private static int _DefaultComputerClass = 0;
        /// <summary>
        /// Class id used for new computers, read from the AM.DefaultComputerClass setting, with 47
        /// as the fallback when the setting is missing or NULL. The value 0 marks 'not loaded yet'.
        /// </summary>
        public static int DefaultComputerClassCached
        {
            get
            {
                if (_DefaultComputerClass == 0)
                {
                    using (var cmd = new SqlCommand("select iPropertyValue from tProperty where sProperty='AM.DefaultComputerClass'", Con))
                    {
                        _DefaultComputerClass = (cmd.ExecuteScalar() as int?) ?? 47;
                    }
                }

                return _DefaultComputerClass;
            }
        }

        /// <summary>
        /// Delegates the schema version check to GarteMex.CheckDbVersion over the shared
        /// connection; errMsg carries its message back.
        /// </summary>
        public static bool IsCorrectDatabaseVersion(out string errMsg)
        {
            return GarteMex.CheckDbVersion(Con, out errMsg);
        }

        public static void FillPropertyMap()
        {
            PropertyMap.Add("@company", new MapElement("Company", false));
            PropertyMap.Add("@personalnumber", new MapElement(null, true));
            foreach (var map in Util.CmdLine.MapCmdLineParameter.OverrideMap)
            {
                PropertyMap[map.Key] = map.Value;
            }
        }

        #region person

        /// <summary>
        /// Turns null and empty strings into DBNull so both are stored as SQL NULL; any other
        /// string passes through unchanged.
        /// </summary>
        private static object StringOrNull(string _str)
        {
            if (_str == null || _str.Length == 0) return DBNull.Value;
            else return _str;
        }


        /// <summary>
        /// Reads the space-separated list in ImportUsersLDAP.PersonNamePattern and defaults to 'cn'
        /// when the row is missing or NULL. For 'givenName sn' the result is {"givenName", "sn"}.
        /// Only single spaces split, so two adjacent spaces produce an empty entry.
        /// </summary>
        public static string[] GetPersonNamePattern()
        {
            string[] nap =
                new SqlCommand(
                    "select isnull((select sPropertyValue from tProperty where sProperty='ImportUsersLDAP.PersonNamePattern'),'cn') as PersonNamePattern",Con)
                    .ExecuteScalar().ToString().Split(' ');

            for (int i = 0; i < nap.Length; i++)
            {
                nap[i] = nap[i].Trim();
            }
            return nap;
        }


        /// <summary>
        /// Inserts a new tPerson row from the AD object and returns its identity, then fills its
        /// custom columns and company. The column list and the VALUES list are built with the same
        /// two conditions: LCID above 0, and portrait import on with a portrait present. Both lists
        /// therefore get the same optional entries in the same order, and any new column must be
        /// added to both at matching positions.
        /// </summary>
        public static int CreateNewPerson(AdObject de)
        {
            string sql =
                "INSERT INTO tPerson (\r\n" +
                "                    dPersonCreated,\r\n" +
                "                    sPersonAdGuid,\r\n" +
                "                    sPersonAdName,\r\n" +
                "                    sPersonLogin,\r\n" +
                "                    sPersonPhone,\r\n" +
                "                    sPersonMobile,\r\n" +
                "                    sPersonEmail,\r\n" +
                "                    sPersonOffice,\r\n" +
                "                    sPersonDepartment,\r\n" +
                "                    sPerson,\r\n" +
                "                    sPersonWorkPosition,\r\n" +
                "                    sPersonCountryAbbr,\r\n" +
                "                    sPersonCountry,\r\n" +
                "                    iPersonCountryCode,\r\n" +
                "                    sPersonCity,\r\n" +
                "                    oPersonSID,\r\n" +
                "                    dPersonAdCreated,\r\n" +
                "                    sPersonSID,\r\n" +
                "                    sPersonAdPath,\r\n" +
                "                    sPersonPreferredLanguage,\r\n" +
                "                    sAdDisplayName,\r\n" +
                "                    bPersonAccountDisabled,\r\n" +
                "                    bPersonSystem,\r\n" +
                "                    bHidden,\r\n" +
                "                    bPersonShared,\r\n" +
                "                    sPersonPersonalNumber,\r\n" +
                "                    sFirstName,\r\n" +
                "                    sLastName,\r\n" +
                "                    ImportAdLastFound,\r\n" +
                "                    SamAccountName";
            // The locale column is included only for a positive LCID; otherwise it is left out of
            // the insert.
            if (de.LCID > 0)
            {
                sql += ",iPersonLocaleId";
            }
            if (Program.ImportPortraits&&de.Portrait!=null)
            {
                sql += ",PersonPortrait";
                sql += ",PersonPortraitHash";
            }
            // The account-disabled, system, hidden and shared flags are SQL literals, not
            // parameters. The trailing SET @id = SCOPE_IDENTITY() runs in the same batch as the
            // insert, so @id receives this row's identity.
            sql += ") VALUES (\r\n" +
                "                    GETUTCDATE(),\r\n" +
                "                    @guid,\r\n" +
                "                    @adname,\r\n" +
                "                    @login,\r\n" +
                "                    @phone,\r\n" +
                "                    @mobile,\r\n" +
                "                    @email,\r\n" +
                "                    @office,\r\n" +
                "                    @dep,\r\n" +
                "                    @person,\r\n" +
                "                    @workpos,\r\n" +
                "                    @countryabbr,\r\n" +
                "                    @country,\r\n" +
                "                    @countrycode,\r\n" +
                "                    @city,\r\n" +
                "                    @osid,\r\n" +
                "                    @dcreated,\r\n" +
                "                    @ssid,\r\n" +
                "                    @adpath,\r\n" +
                "                    @preferredLanguage,\r\n" +
                "                    @sAdDisplayName," +
                (de.AccountIsDisabled ? "1" : "0") + ",\r\n" +
                "                    0,\r\n" +
                "                    0,\r\n" +
                "                    0,\r\n" +
                "                    @personalnumber,\r\n" +
                "                    @firstName,\r\n" +
                "                    @lastName,\r\n" +
                "                    GETUTCDATE(),\r\n" +
                "                    @samAccountName" +
                (de.LCID>0?",@lcid":"") +
                (Program.ImportPortraits&&de.Portrait!=null ? ",@PersonPortrait,@PersonPortraitHash)" : ")") +
                "SET @id = SCOPE_IDENTITY()\r\n";
            int iID = 0;

            using (SqlCommand comm = new SqlCommand(sql, Con))
            {
                // Output parameter filled by the SET @id statement at the end of the batch and
                // read back after execution.
                var paPersonId = comm.Parameters.Add("@id", SqlDbType.Int);
                paPersonId.Direction = ParameterDirection.Output;

                // Guid.ToString() gives the hyphenated 36-character form, the same form
                // FindPersonId searches with. That text is never empty, so StringOrNull passes it
                // through.
                comm.Parameters.Add("@guid", SqlDbType.NVarChar, 255).Value = StringOrNull(de.Guid.ToString());
                comm.Parameters.Add("@adname", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "cn");
                comm.Parameters.Add("@sAdDisplayName", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "DisplayName");
                comm.Parameters.Add("@login", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "userPrincipalName");
                comm.Parameters.Add("@phone", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "TelephoneNumber");
                comm.Parameters.Add("@mobile", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "Mobile");
                comm.Parameters.Add("@email", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "mail");
                comm.Parameters.Add("@office", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "physicalDeliveryOfficeName");
                comm.Parameters.Add("@dep", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "Department");
                comm.Parameters.Add("@person", SqlDbType.NVarChar, 255).Value = StringOrNull(de.PersonName);
                comm.Parameters.Add("@workpos", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "Title");
                // The country abbreviation parameter here, and the preferred language parameter
                // below, have size 2, so a longer input value is cut to its first two characters
                // when sent.
                comm.Parameters.Add("@countryabbr", SqlDbType.NVarChar, 2).Value = AD.ParamStringOrNull(de, "c");
                comm.Parameters.Add("@country", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "co");
                comm.Parameters.Add("@countrycode", SqlDbType.Int).Value = de.CountryCode;
                comm.Parameters.Add("@city", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "l");
                // The raw SID bytes go to oPersonSID and their string form from AD.SidToString
                // goes to sPersonSID. Both read the objectSid property directly.
                comm.Parameters.Add("@osid", SqlDbType.Image).Value = de.Properties["objectSid"].Value;
                comm.Parameters.Add("@dcreated", SqlDbType.DateTime).Value = AD.ParamDateTimeOrNull(de, "whenCreated", null);
                comm.Parameters.Add("@ssid", SqlDbType.NVarChar, 255).Value = AD.SidToString(de.Properties["objectSid"].Value);
                // distinguishedName is turned into a path by AD.DNtoPath. DBNull.ToString()
                // returns an empty string, so a missing DN reaches DNtoPath as "" rather than
                // throwing here.
                comm.Parameters.Add("@adpath", SqlDbType.NVarChar, 1024).Value = AD.DNtoPath(AD.ParamStringOrNull(de, "distinguishedName").ToString());
                comm.Parameters.Add("@preferredLanguage", SqlDbType.NVarChar, 2).Value = StringOrNull(de.PreferredLanguage);
                if (de.LCID > 0)
                {
                    comm.Parameters.Add("@lcid", SqlDbType.Int).Value = de.LCID;
                }
                if (Program.ImportPortraits && de.Portrait != null)
                {
                    // The varbinary parameter is sized to the portrait's byte length so the whole
                    // image is sent.
                    comm.Parameters.Add("@PersonPortrait", SqlDbType.VarBinary , de.Portrait.Length).Value = de.Portrait;
                    comm.Parameters.Add("@PersonPortraitHash", SqlDbType.NVarChar ,255).Value = de.PortraitHash;
                }
                comm.Parameters.Add("@firstName", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "GivenName");
                comm.Parameters.Add("@lastName", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "sn");
                {
                    var sAmAccountName = AD.ParamStringOrNull(de, "sAMaccountName");
                    bool bIsDbNull = sAmAccountName == DBNull.Value || string.IsNullOrEmpty((string)sAmAccountName);
                    comm.Parameters.Add("@samAccountName", SqlDbType.NVarChar, 255).Value = bIsDbNull ? sAmAccountName : $"{AD.GetNetbiosDomainName(de)}\\{sAmAccountName}";
                }

				#region properties from map

				// Supplies the mapped parameters, including @personalnumber. A non-static entry
				// reads its AD attribute, and a static one sends its literal or NULL. @company is
				// written later by SetPersonCompany, and custom-column entries by
				// UpdatePersonCustom.
				foreach (KeyValuePair<string, MapElement> map in PropertyMap)
                {
                    if (map.Key == "@company") continue;	// company is handled in different way
					if (map.Key.Length > "@tPersonCust_".Length && map.Key.Substring(0, "@tPersonCust.".Length) == "@tPersonCust.") continue;	// parameter is part of CustomProperties; see UpdatePersonCustom()
					if (!map.Value.Static)
					{
						comm.Parameters.Add(map.Key, SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, map.Value.Property);
					}
					else
					{
						comm.Parameters.Add(map.Key, SqlDbType.NVarChar, 255).Value = (map.Value.Property == null ? DBNull.Value : map.Value.Property);
					}
                }

                #endregion properties from map

                // After the insert, the output parameter holds the new id, which the custom-column
                // and company updates need as their key.
                comm.ExecuteNonQuery();

                iID = (int)paPersonId.Value;

				UpdatePersonCustom(iID, de);
                SetPersonCompany(iID, de);
            }
            return iID;
        }

        /// <summary>
        /// Overwrites the AD-sourced columns of an existing person and stamps ImportAdLastFound,
        /// then refreshes custom columns and company. Unlike CreateNewPerson, it sets the personal
        /// number only when the map gives it a value, keeps an existing locale id, and leaves the
        /// system, hidden and shared flags alone.
        /// </summary>
        public static void UpdatePerson(int id, AdObject de)
        {
            string sql =
                "UPDATE tPerson SET \r\n" +
                "sPersonAdGuid=@guid,sPersonAdName=@adname,sPersonLogin=@login,sPersonPhone=@phone,\r\n" +
                "sPersonMobile=@mobile,sPersonEmail=@email,sPersonOffice=@office,sPersonDepartment=@dep,sPerson=@person,\r\n" +
                "sPersonWorkPosition=@workpos,sPersonCountryAbbr=@countryabbr,sPersonCountry=@country,\r\n" +
                "iPersonCountryCode=@countrycode,sPersonCity=@city,oPersonSID=@osid,dPersonAdCreated=@dcreated,sPersonSID=@ssid,\r\n" +
                "sPersonAdPath=@adpath,sPersonPreferredLanguage=@preferredLanguage,sAdDisplayName=@sAdDisplayName,\r\n" +
                "sFirstName=@firstName, sLastName=@lastName, ImportAdLastFound = GETUTCDATE(), SamAccountName=@samAccountName";

            // PropertyMap must already hold @personalnumber, which FillPropertyMap adds; otherwise
            // the indexer throws KeyNotFoundException.
            if (PropertyMap["@personalnumber"].Property != null)
            {
                sql += ",sPersonPersonalNumber=@personalnumber";
            }
            int lcid = de.LCID;
            if (lcid > 0)
            {
                // COALESCE keeps a locale id already stored and fills it only when the column is
                // NULL.
                sql += ",\r\niPersonLocaleId=COALESCE(iPersonLocaleId, @lcid)";
            }
            if (de.AccountIsDisabled)
            {
                sql += ",\r\nbPersonAccountDisabled=1";
            }
            else
            {
                sql += ",\r\nbPersonAccountDisabled=0";
            }
            if (Program.ImportPortraits && de.Portrait!=null)
            {
                sql += ",PersonPortrait=@PersonPortrait";
                sql += ",PersonPortraitHash=@PersonPortraitHash";
            }
            // The row is addressed by the id passed in. If no row has that id, the update changes
            // nothing and the custom and company steps still run.
            sql += $" WHERE iPersonId={id}";

            using (SqlCommand comm = new SqlCommand(sql, Con))
            {
                Log("Processing standard attributes");

                comm.Parameters.Clear();
                comm.Parameters.Add("@guid", SqlDbType.NVarChar, 255).Value = StringOrNull(de.Guid.ToString());
                comm.Parameters.Add("@adname", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "cn");
				comm.Parameters.Add("@sAdDisplayName", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "DisplayName");
                comm.Parameters.Add("@login", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "userPrincipalName");
                comm.Parameters.Add("@phone", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "TelephoneNumber");
                comm.Parameters.Add("@mobile", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "Mobile");
                comm.Parameters.Add("@email", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "mail");
                comm.Parameters.Add("@office", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "physicalDeliveryOfficeName");
                comm.Parameters.Add("@dep", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "Department");
                comm.Parameters.Add("@person", SqlDbType.NVarChar, 255).Value = StringOrNull(de.PersonName);
                comm.Parameters.Add("@workpos", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "Title");
                comm.Parameters.Add("@countryabbr", SqlDbType.NVarChar, 2).Value = AD.ParamStringOrNull(de, "c");
                comm.Parameters.Add("@country", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "co");
                comm.Parameters.Add("@countrycode", SqlDbType.Int).Value = de.CountryCode;
                comm.Parameters.Add("@city", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "l");
                comm.Parameters.Add("@osid", SqlDbType.Image).Value = de.Properties["objectSid"].Value;
                comm.Parameters.Add("@dcreated", SqlDbType.DateTime).Value = AD.ParamDateTimeOrNull(de, "whenCreated", null);
                comm.Parameters.Add("@ssid", SqlDbType.NVarChar, 255).Value = AD.SidToString(de.Properties["objectSid"].Value);
                comm.Parameters.Add("@adpath", SqlDbType.NVarChar, 1024).Value = AD.DNtoPath(AD.ParamStringOrNull(de, "distinguishedName").ToString());
                comm.Parameters.Add("@preferredLanguage", SqlDbType.NVarChar, 2).Value = StringOrNull(de.PreferredLanguage);
                comm.Parameters.Add("@firstName", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "GivenName");
                comm.Parameters.Add("@lastName", SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, "sn");
                {
                    var sAmAccountName = AD.ParamStringOrNull(de, "sAMaccountName");
                    bool bIsDbNull = sAmAccountName == DBNull.Value || string.IsNullOrEmpty((string)sAmAccountName);
                    comm.Parameters.Add("@samAccountName", SqlDbType.NVarChar, 255).Value = bIsDbNull ? sAmAccountName : $"{AD.GetNetbiosDomainName(de)}\\{sAmAccountName}";
                }
                if (Program.ImportPortraits&&de.Portrait!=null)
                {
                    comm.Parameters.Add("@PersonPortrait", SqlDbType.VarBinary ,de.Portrait.Length).Value = de.Portrait;
                    comm.Parameters.Add("@PersonPortraitHash", SqlDbType.NVarChar, 255).Value = de.PortraitHash;
                }

				Log("Processing mapped attributes");
                // A static entry without a value adds no parameter. This matches the SET clause,
                // which leaves out sPersonPersonalNumber in that case.
                foreach (KeyValuePair<string, MapElement> map in PropertyMap)
                {
                    Log("Mapped attr. '{0}'", map.Key);
                    if (map.Key == "@company") continue;
					if (!map.Value.Static)
					{
						comm.Parameters.Add(map.Key, SqlDbType.NVarChar, 255).Value = AD.ParamStringOrNull(de, map.Value.Property);
					}
					else
					{
                        if (map.Value.Property != null)
                        {
                            comm.Parameters.Add(map.Key, SqlDbType.NVarChar, 255).Value = map.Value.Property;
                        }
                    }
                }
                // Bound under the same positive-LCID condition that added the COALESCE clause, so
                // the parameter exists exactly when the SQL names it.
                if (lcid > 0)
                {
                    Log("LCID: {0}", lcid);
                    comm.Parameters.Add("@lcid", SqlDbType.Int).Value = lcid;
                }

                Log("Executing query");
                comm.ExecuteNonQuery();

                UpdatePersonCustom(id, de);
                SetPersonCompany(id, de);
            }
        }

        /// <summary>
        /// Looks up an existing person for the AD object, trying four keys in order and stopping at
        /// the first hit. First comes the GUID. Then, only for rows with no GUID yet: the lowercase
        /// DOMAIN\sAMAccountName login, the lowercase UPN login, and finally the bare
        /// sAMAccountName compared to the stored login after dbo.fStripDomain. Returns 0 when
        /// nothing matches, and ProcessUser treats 0 as 'create'.
        /// </summary>
        internal static int FindPersonId(AdObject de)
        {
            int iUserId = 0;
            using (SqlCommand comm = new SqlCommand("SELECT iPersonId FROM tPerson WHERE sPersonAdGuid=@guid", Con))
            {
                // Uses the same 36-character hyphenated GUID text that CreateNewPerson and
                // UpdatePerson store.
                comm.Parameters.Add("@guid", SqlDbType.NVarChar, 255).Value = de.Guid.ToString();

                #region search with full GUID

                Log("Searching user based GUID...");
                iUserId = (comm.ExecuteScalar() as int?) ?? 0;

                #endregion

                #region search with old login (param sAMaccountName)...like "MYDOM\miso"
                // The login fallbacks match only people whose sPersonAdGuid is NULL, so a row
                // already linked to another AD object is never taken over by a login match.
                if (iUserId == 0 && de.Properties.Contains("sAMaccountName"))
                {
                    Log("personId=0");
                    string NetbiosName = AD.GetNetbiosDomainName(de);
                    comm.CommandText = "SELECT iPersonId FROM tPerson WHERE lower(sPersonLogin)=@login and sPersonAdGuid is null";

                    Log("Searching user based on full old login...");

                    comm.Parameters.Clear();
                    comm.Parameters.Add("login", SqlDbType.NVarChar, 255).Value =
                        NetbiosName.ToLower() + @"\" + de.Properties["sAMaccountName"].Value.ToString().ToLower();

                    iUserId = (comm.ExecuteScalar() as int?) ?? 0;
                }
                #endregion

                #region search with full new AD login (param userPrincipalName)...like "miso@mydom.mydom.domain.com"

                if (iUserId == 0 && de.Properties.Contains("userPrincipalName"))
                {
                    Log("personId=0");
                    comm.CommandText = "SELECT iPersonId FROM tPerson WHERE lower(sPersonLogin)=@login and sPersonAdGuid is null";

                    Log("Searching user based on full UPN login...");

                    comm.Parameters.Clear();
                    comm.Parameters.Add("login", SqlDbType.NVarChar, 255).Value =
                        de.Properties["userPrincipalName"].Value.ToString().ToLower();

                    iUserId = (comm.ExecuteScalar() as int?) ?? 0;
                }

                #endregion

                #region search with new login (param sAMaccountName)...without domain name like "miso"

                if (iUserId == 0 && de.Properties.Contains("sAMaccountName"))
                {
                    Log("personId=0");
                    // This last attempt compares the bare, lowercased sAMAccountName with
                    // lower(dbo.fStripDomain(sPersonLogin)). It runs only when the three earlier
                    // lookups returned 0.
                    comm.CommandText = "SELECT iPersonId FROM tPerson WHERE lower(dbo.fStripDomain(sPersonLogin))=@login and sPersonAdGuid is null";
                    Log("Searching user based on Login...");

                    comm.Parameters.Clear();
                    comm.Parameters.Add("login", SqlDbType.NVarChar, 255).Value =
                        de.Properties["sAMaccountName"].Value.ToString().ToLower();

                    iUserId = (comm.ExecuteScalar() as int?) ?? 0;
                }

                #endregion
            }

            Log("PersonId={0}", iUserId);
            return iUserId;
        }

        private static void SetPersonCompany(int personId, AdObject de)
        {
            object company = null;
            foreach (KeyValuePair<string, MapElement> map in PropertyMap)
            {
                if (map.Key == "@company")
                {
                    if (!map.Value.Static)
                    {
                        company = AD.ParamStringOrNull(de, map.Value.Property);    // use standard AD property
                        break;
                    }
                    else
                    {
                        if (map.Value.Property == null) break;
                        company = map.Value.Property;  // use static value
                        break;
                    }
                }
            }
            if (company == null) return;    // company was not set

            using (var comm=new SqlCommand("",Con))
            {
                object accountId = null;
                if (company!=DBNull.Value)
                {
                    // Account names match case-insensitively because both sides are lowercased.
                    comm.CommandText = "select iAccountId from tAccount where lower(sAccount)=@company";
                    comm.Parameters.Add("company", SqlDbType.NVarChar, 255).Value = company.ToString().ToLower();
                    accountId=comm.ExecuteScalar();
                }
                else
                {
                    accountId=DBNull.Value;
                }

                // ExecuteScalar returns null, not DBNull, when no account row matches. A cleared
                // company sets DBNull above and so skips this branch, and no account is created
                // for it.
                if (accountId==null)    // account does not exist
                {
                    // The new account is attributed to the system person, and SELECT
                    // scope_identity() in the same batch returns its id.
                    comm.CommandText =
                "insert into tAccount (sAccount,dCreated,liCreatedPersonId)\r\n" +
                "select @account, getutcdate(), @systemPersonId\r\n" +
                "select scope_identity()";

                    comm.Parameters.Clear();
                    comm.Parameters.Add("account", SqlDbType.NVarChar, 255).Value = company;
                    comm.Parameters.Add("systemPersonId", SqlDbType.Int).Value = SystemPersonId;
                    accountId = comm.ExecuteScalar();
                }

                // update person
                comm.CommandText =
                    "update tPerson \r\n" +
                    "set liAccountId=@accountId \r\n" +
                    "where iPersonId=@personId \r\n" +
                    "    and isnull(liAccountId,0)!=isnull(@accountId,0)";

                // The isnull comparison in the WHERE clause skips the write when the link is
                // already correct, treating NULL and 0 as the same 'no account' state.
                comm.Parameters.Clear();
                comm.Parameters.Add("accountId", SqlDbType.Int).Value = accountId;
                comm.Parameters.Add("personId", SqlDbType.Int).Value = personId;
                comm.ExecuteScalar();
            }
        }

        /// <summary>
        /// Maps an INFORMATION_SCHEMA DATA_TYPE name to a parameter type. Any type not listed, such
        /// as varchar or decimal, falls back to NVarChar.
        /// </summary>
        private static SqlDbType ParseDbType(string sType)
        {
            switch (sType)
            {
                case "nvarchar":
                    return SqlDbType.NVarChar;
                case "bit":
                    return SqlDbType.Bit;
                case "int":
                    return SqlDbType.Int;
                case "float":
                    return SqlDbType.Float;
                case "datetime":
                    return SqlDbType.DateTime;
                case "date":
                    return SqlDbType.Date;
                default:
                    return SqlDbType.NVarChar;
            }
        }

        /// <summary>
        /// Converts a static map value to the parameter type. Bit accepts only '0' or '1' and gives
        /// false for anything else; unparsable numbers give 0, and unparsable dates give null.
        /// Number and date parsing use the current culture. Date returns text in the current
        /// culture's short date pattern ('d'), not a DateTime.
        /// </summary>
        public static object ParseStaticProperty(string property, SqlDbType paramType)
        {
            int i_tmp;

            switch (paramType)
            {
                case SqlDbType.NVarChar:
                    return property;
                case SqlDbType.Bit:
                    if (int.TryParse(property, out i_tmp)) { if (i_tmp == 0 || i_tmp == 1) return (i_tmp == 0 ? false : true); }
                    return false;
                case SqlDbType.Int:
                    if (int.TryParse(property, out i_tmp)) return i_tmp;
                    return 0;
                case SqlDbType.Float:
                    double d_tmp;
                    if (double.TryParse(property, out d_tmp)) return d_tmp;
                    return 0;
                case SqlDbType.DateTime:
                    DateTime dt_tmp;
                    if (DateTime.TryParse(property, out dt_tmp)) return dt_tmp;
                    else return null;
                case SqlDbType.Date:
                    DateTime d_tmp2;
                    if (DateTime.TryParse(property, out d_tmp2)) return d_tmp2.ToString("d");
                    else return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads an AD attribute through the AD helper that matches the parameter type. A DBNull
        /// result is logged as a bad value before being returned. Types other than the six handled
        /// ones return null.
        /// </summary>
        public static object ParseADProperty(string property, SqlDbType paramType, AdObject de)
        {
            object oRet = null;

            switch (paramType)
            {
                case SqlDbType.NVarChar:
                    oRet = AD.ParamStringOrNull(de, property);
                    break;
                case SqlDbType.Bit:
                    oRet = AD.ParamBoolOrNull(de, property);
                    break;
                case SqlDbType.Int:
                    oRet = AD.ParamIntOrNull(de, property);
                    break;
                case SqlDbType.Float:
                    oRet = AD.ParamFloatOrNull(de, property);
                    break;
                case SqlDbType.DateTime:
                    oRet = AD.ParamDateTimeOrNull(de, property, null);
                    break;
                case SqlDbType.Date:
                    oRet = AD.ParamDateOrNull(de, property, null);
                    break;
            }

            if (oRet == DBNull.Value)
            {
                Log("Person " + de.Name + ", col " + property + ": bad value '" + de.Properties[property].Value + "', writing NULL");
            }

            return oRet;
        }

        public static void UpdatePersonCustom(int personId, AdObject de)
        {
            string sFormat = "";
            Dictionary<string, string> customMap = GetCustomPropertyMap();

            using (SqlCommand comm = new SqlCommand())
            {
                comm.Connection = Con;

                foreach (KeyValuePair<string, MapElement> map in PropertyMap)
                {
                    if (map.Key.Length >= "@tPersonCust_".Length && map.Key.Length >= "@tPersonCust_".Length && !(map.Key.Substring(0, "@tPersonCust_".Length) != "@tPersonCust_"))
                    {
                        // The key must be present in GetCustomPropertyMap; a column that query
                        // leaves out makes the dictionary indexer throw.
                        SqlDbType sdbParamType = ParseDbType(customMap[map.Key]);
                        // Substring drops the 13 characters of '@' plus 'tPersonCust_', leaving
                        // the bare column name.
                        sFormat += string.Format("{0}={1},", map.Key.Substring("tPersonCust_".Length + 1), map.Key);
                        if (!map.Value.Static)
                        {
                            comm.Parameters.Add(map.Key, sdbParamType, 255).Value = ParseADProperty(map.Value.Property, sdbParamType, de);
                        }
                        else
                        {
                            comm.Parameters.Add(map.Key, sdbParamType, 255).Value = (map.Value.Property == null ? DBNull.Value : ParseStaticProperty(map.Value.Property, sdbParamType));
                        }
                    }
                }

                // Removes the comma after the last 'column=@param,' pair. An empty result means no
                // custom columns are mapped.
                sFormat = sFormat.TrimEnd(',');

                if (sFormat.Length == 0)
                {
                    return;
                }

                // The person id is pasted in as an integer. If no tPersonCust row has that id, the
                // update changes nothing.
                comm.CommandText = string.Format(
                    "update tPersonCust set \r\n"
                    + "{0}     \r\n"
                    + "where liPersonId = " + personId.ToString()
                    , sFormat
                    );

                comm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Dictionary of custom columns from tPersonCust and its SQL type. We need to determine type of parameter for each used column.
        /// </summary>
        public static Dictionary<string, string> GetCustomPropertyMap()
        {
            // Built once per run; columns added to tPersonCust during the run are not seen.
            if (_CustomPropertyMap != null) { return _CustomPropertyMap; }

            _CustomPropertyMap = new Dictionary<string, string>();

            // Joins tColumn's registered tPersonCust columns with INFORMATION_SCHEMA.COLUMNS to
            // get each column's SQL type. It leaves out removed columns, int columns flagged
            // bUseColumnValue, and columns of Type 'user'.
            using (SqlCommand comm = new SqlCommand("SELECT \r\n" +
                "tColumn.iColumnId, tColumn.sTable, tColumn.sColumn, tColumn.sTitle, tColumn.Multiline, tColumn.mDescription, INFORMATION_SCHEMA.COLUMNS.DATA_TYPE AS sType, \r\n" +
                "INFORMATION_SCHEMA.COLUMNS.CHARACTER_MAXIMUM_LENGTH AS nLength, \r\n" +
                "CAST(CASE WHEN IS_NULLABLE = 'YES' THEN 1 WHEN IS_NULLABLE = 'NO' THEN 0 ELSE NULL END AS bit) AS bNull, tColumn.bUseColumnValue, \r\n" +
                "tColumn.nOrder \r\n" +
                "FROM tColumn INNER JOIN \r\n" +
                "INFORMATION_SCHEMA.COLUMNS ON INFORMATION_SCHEMA.COLUMNS.TABLE_NAME = tColumn.sTable AND \r\n" +
                "INFORMATION_SCHEMA.COLUMNS.COLUMN_NAME = tColumn.sColumn \r\n" +
                "WHERE (tColumn.sTable = 'tPersonCust') AND (tColumn.Removed IS NULL)\r\n" +
                "AND NOT (INFORMATION_SCHEMA.COLUMNS.DATA_TYPE = 'int' AND bUseColumnValue = 1)\r\n" +
                "AND NOT (tColumn.Type = 'user')", Con))
            {
                using (SqlDataReader reader = comm.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Keys carry the same '@tPersonCust_' prefix as the PropertyMap keys, so
                        // UpdatePersonCustom can look them up directly.
                        _CustomPropertyMap.Add("@tPersonCust_" + reader["sColumn"].ToString(), reader["sType"].ToString());
                    }
                }
            }

            return _CustomPropertyMap;
        }

        private static void Log(string text, params object[] args)
        {
            Program.Log(text, args);
        }

        private static void Log(string text)
        {
            Program.Log(text);
        }

        /// <summary>
        /// Entry point for one AD user: it updates the person FindPersonId matched, or inserts a
        /// new person when the lookup returns 0, and returns the person id either way.
        /// </summary>
        internal static int ProcessUser(AdObject de)
        {
            int iUserId = FindPersonId(de);

            if (iUserId > 0)
            {
                UpdatePerson(iUserId, de);
            }
            else
            {
                iUserId = CreateNewPerson(de);
            }

            return iUserId;
        }
        #endregion person

        #region role

        /// <summary>
        /// Creates or refreshes the tRole row for an AD group and returns its id. A role matches by
        /// GUID, or by name when it has no GUID yet; the everyone role and the Registered Users
        /// role are excluded. A new role is first inserted as a bare row, then filled by the same
        /// UPDATE that refreshes existing roles.
        /// </summary>
        internal static int ProcessRole(AdObject de)
        {
            string guid = de.Guid.ToString();
            // The group must have a cn value, which becomes the role name.
            string role = de.Properties["cn"].Value.ToString();

            Log(string.Format("GUID: {0}, CN: {1}", guid, role));

            // The highest bit of groupType, tested with int.MinValue as the mask, marks a security
            // group, so a clear bit means a distribution group. A missing or non-integer groupType
            // counts as not a distribution group.
            bool isDistributionGroup()
            {
                var val = de.Properties["groupType"].Value as int?;
                return val.HasValue && (val.Value & int.MinValue) == 0;
            }

            int iRoleId = 0;

            // RoleBehaviorId 20 equals RegisteredUsersRoleBehavior, so the Registered Users role
            // is never matched or renamed from AD.
            using (SqlCommand comm = new SqlCommand(
                @"SELECT TOP 1 iRoleId FROM tRole WHERE 
                ((sRoleAdGuid=@guid) OR (sRoleAdGuid is null and sRole=@role)) 
                and bRoleEveryone=0 and RoleBehaviorId!=20", Con
            ))
            {
                comm.Parameters.Add("@guid", SqlDbType.NVarChar, 255).Value = guid;
                comm.Parameters.Add("@role", SqlDbType.NVarChar, 255).Value = role;

                Log("Searching for role in DB");

                iRoleId = (comm.ExecuteScalar() as int?) ?? 0;

                comm.Parameters.Clear();

                if (iRoleId == 0)
                {
                    comm.CommandText = "insert into tRole (dRoleCreated,bRoleEveryone) values (GETUTCDATE(),0)\r\nselect scope_identity()";
                    // scope_identity runs in the same batch as the insert, so it returns the new id.
                    iRoleId = int.Parse(comm.ExecuteScalar().ToString());
                    Log(string.Format("Role not exists...creating new. ID: {0}", iRoleId));
                }
                else
                {
                    Log(string.Format("Role exists with ID: {0}", iRoleId));
                }

                Log("Updating role name and guid");

                // The same UPDATE stores the AD GUID on a role that was matched by name, so later
                // runs find it by GUID.
                comm.CommandText =
                @"update tRole set
                                        sRoleAdGuid = @guid,
	                                    sRole = @role,
	                                    sDesc = @Description,
	                                    AdDistributionGroup = @DistributionGroup,
	                                    AdPath = @AdPath,
	                                    DistributionEmail = @DistributionEmail,
	                                    LastImport = GETUTCDATE(),
	                                    AdCreated = @AdCreated
                                    where iRoleId = @roleid";

                comm.Parameters.Add("@guid", SqlDbType.NVarChar, 255).Value = guid;
                comm.Parameters.Add("@role", SqlDbType.NVarChar, 255).Value = role;
                comm.Parameters.Add("@roleid", SqlDbType.Int).Value = iRoleId;

                // Description, mail and creation time come straight from AD and may be DBNull,
                // which stores NULL.
                comm.Parameters.AddWithValue("@Description",
                    AD.ParamStringOrNull(de, "description"));
                comm.Parameters.AddWithValue("@DistributionGroup", isDistributionGroup());
                comm.Parameters.AddWithValue("@AdPath", AD.DNtoPath(AD.ParamStringOrNull(de, "distinguishedName").ToString()));
                comm.Parameters.AddWithValue("@DistributionEmail", AD.ParamStringOrNull(de, "mail"));
                comm.Parameters.AddWithValue("@AdCreated", AD.ParamDateTimeOrNull(de, "whenCreated", null));
                comm.ExecuteNonQuery();
            }

            return iRoleId;
        }
        #endregion

        /// <summary>
        /// Sends the node ids to spRequiredPropertyValuesCheck as one comma-separated string; ids
        /// 5, 9 and 12 arrive as '5,9,12', and an empty list sends an empty string.
        /// </summary>
        internal static void CalculateRequiredPropertyAlert (List<int> nodesToRecalculateErrorState, bool recalculateAll)
        {
            var nodeIds = string.Join(",", nodesToRecalculateErrorState);

            using (SqlCommand comm = new SqlCommand("exec spRequiredPropertyValuesCheck @nodeIds, @recalculateAll", Con))
            {
                comm.Parameters.Add("nodeIds", SqlDbType.VarChar).Value = nodeIds;
                comm.Parameters.Add("recalculateAll", SqlDbType.Bit).Value = recalculateAll;
                comm.ExecuteNonQuery();
            }
        }

        #region role members
        /// <summary>
        /// Makes the direct person members of a role equal the given list. Ids go into the session
        /// temp table #ids; people not yet directly in the role are added, and direct members
        /// missing from the list are removed. Each addition and removal is written to
        /// RoleMembershipLog with the system person as modifier. Rows with
        /// liRolePersonIncludedRoleId set are left alone.
        /// </summary>
        internal static void SetRoleMemberUsers(int roleId, List<int> memberUsers)
        {
            Log("Entered, roleID: {0}, memberUsers count: {1}", roleId, memberUsers.Count);
            // Builds one script of multi-row inserts. The counter closes a statement once it
            // exceeds MaxSqlValuesPerInsert, so each INSERT holds 802 ids, below the 1000-row
            // VALUES limit. The primary key makes a repeated id in the list fail the insert.
            string sql = "create table #ids (id int primary key)";
            int counter = 0;
            foreach (int id in memberUsers)
            {
                if (counter == 0)
                {
                    sql += "\r\n" + "insert #ids (id) values ";
                }
                sql += string.Format("({0}),", id);
                if (counter > MaxSqlValuesPerInsert)
                {
                    sql = sql.TrimEnd(',');
                    sql += "\r\n";
                    counter = 0;
                }
                else
                {
                    counter++;
                }
            }
            sql = sql.TrimEnd(',');

            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = Con;

                Log("Inserting {0} memeber users to #ids", memberUsers.Count);
                cmd.CommandText = sql;
                // The temp table lives in the shared connection's session, so the following
                // commands on this connection can read it until the explicit drop.
                cmd.ExecuteNonQuery();

                cmd.Parameters.Add("@roleId", SqlDbType.Int).Value = roleId;
                cmd.Parameters.Add("systemPersonId", SqlDbType.Int).Value = SystemPersonId;

                int rowsInseted = 0;

                // With an empty list, the add step is skipped but the removal step still runs and
                // removes every direct member of the role.
                if (memberUsers.Count > 0)
                {
                    Log("Inserting new members");
                    // The log insert runs before the membership insert because both use the same
                    // NOT EXISTS test, which would exclude the new rows once they are added. The
                    // member text falls back to the SID when the person's name is empty, and
                    // operation 1 marks an addition.
                    cmd.CommandText = @"insert into RoleMembershipLog([TimeStamp], MemberTypeId, Member, OperationId, [Group], ModifiedBy)
select GETUTCDATE(), 1, case when isnull(p.sPerson,'')= '' then p.sPersonSID else p.sPerson end, 1, isnull(r.sRole,''), @systemPersonId
from tPerson as p
    join tRole r on r.iRoleId=@roleId
    join #ids ids on ids.id=p.iPersonId
where not exists(select 1 from tRolePerson where liRolePersonRoleId=r.iRoleId
        and liRolePersonPersonId=p.iPersonId and liRolePersonIncludedRoleId is null);

insert into tRolePerson(liRolePersonRoleId, liRolePersonPersonId)
select r.iRoleId, p.iPersonId
from tPerson as p
    join tRole as r on r.iRoleId=@roleId
    join #ids ids on ids.id=p.iPersonId
where not exists(select 1 from tRolePerson where liRolePersonRoleId=r.iRoleId
        and liRolePersonPersonId=p.iPersonId and liRolePersonIncludedRoleId is null)";

                    rowsInseted = cmd.ExecuteNonQuery();
                    Log("{0} new members added", rowsInseted);
                }

                Log("Removing old members");
                // Operation 2 marks a removal. The log rows are written before the delete, while
                // the membership rows still exist to join against.
                cmd.CommandText = @"insert into RoleMembershipLog([TimeStamp], MemberTypeId, Member, OperationId, [Group], ModifiedBy)
select GETUTCDATE(), 1, case when isnull(P.sPerson,'') = '' then P.sPersonSID else P.sPerson end, 2, isnull(R.sRole,''), @systemPersonId
from tRolePerson RP
    join tRole R on R.iRoleId = RP.liRolePersonRoleId and R.iRoleId=@roleId
    join tPerson P on P.iPersonId = RP.liRolePersonPersonId
    left join #ids ids on ids.id=P.iPersonId
where RP.liRolePersonIncludedRoleId is null
    and ids.id is null;

delete from rp
from tRolePerson rp
    left join #ids ids on ids.id=rp.liRolePersonPersonId
where liRolePersonRoleId=@roleId
    and liRolePersonIncludedRoleId is null
    and ids.id is null";

                rowsInseted = cmd.ExecuteNonQuery();
                Log("{0} members were deleted", rowsInseted);

                // Dropping #ids lets the next call on the same connection create the table again.
                cmd.CommandText = @"drop table #ids";
                cmd.Parameters.Clear();
                cmd.ExecuteNonQuery();

                Log("Return");
            }
        }

        /// <summary>
        /// Performs the same reconciliation as SetRoleMemberUsers for roles nested in a role
        /// (tRoleRole), logged with member type 2. All tRoleRole rows of the role take part, with
        /// no filter like the included-role one used for people.
        /// </summary>
        internal static void SetRoleMemeberGroups(int roleId, List<int> memberRoles)
        {
            Log("Entered, roleID: {0}, memberRoles count: {1}", roleId, memberRoles.Count);
            // Uses the same batching as SetRoleMemberUsers: 802 ids per INSERT statement, and a
            // repeated id fails the primary key.
            string sql = "create table #ids (id int primary key)";
            int counter = 0;
            foreach (int id in memberRoles)
            {
                if (counter == 0)
                {
                    sql += "\r\n" + "insert #ids (id) values ";
                }
                sql += string.Format("({0}),", id);
                if (counter > MaxSqlValuesPerInsert)
                {
                    sql = sql.TrimEnd(',');
                    sql += "\r\n";
                    counter = 0;
                }
                else
                {
                    counter++;
                }
            }
            sql = sql.TrimEnd(',');

            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = Con;

                Log("Inserting {0} memeber roles to #ids", memberRoles.Count);
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();

                cmd.Parameters.Add("@roleId", SqlDbType.Int).Value = roleId;
                cmd.Parameters.Add("systemPersonId", SqlDbType.Int).Value = SystemPersonId;

                int rowsInseted = 0;

                // An empty list skips adding, but the removal below still deletes every nested
                // role of this role.
                if (memberRoles.Count > 0)
                {
                    Log("Inserting new members");
                    // As with people, the log rows are written first, while the NOT EXISTS test
                    // still sees the pairs as missing.
                    cmd.CommandText = @"insert into RoleMembershipLog([TimeStamp], MemberTypeId, Member, OperationId, [Group], ModifiedBy)
select GETUTCDATE(), 2, isnull(r2.sRole,''), 1, isnull(r.sRole,''), @systemPersonId
from tRole as r2
    join tRole as r on r.iRoleId=@roleId
    join #ids ids on ids.id=r2.iRoleId
where not exists(select 1 from tRoleRole where liRoleRoleRoleId=r.iRoleId and liRoleRoleMemberRoleId=r2.iRoleId);

insert into tRoleRole(liRoleRoleRoleId, liRoleRoleMemberRoleId)
select @roleId, r2.iRoleId
from tRole as r2
    join tRole as r on r.iRoleId=@roleId
    join #ids ids on ids.id=r2.iRoleId
where not exists(select 1 from tRoleRole where liRoleRoleRoleId=r.iRoleId and liRoleRoleMemberRoleId=r2.iRoleId)";

                    rowsInseted = cmd.ExecuteNonQuery();
                    Log("{0} new members added", rowsInseted);
                }

                Log("Removing old members");
                // Removals are logged before the delete so the member and parent names can still
                // be joined.
                cmd.CommandText = @"insert into RoleMembershipLog([TimeStamp], MemberTypeId, Member, OperationId, [Group], ModifiedBy)
select GETUTCDATE(), 2, isnull(MEM.sRole,''), 2, isnull(R.sRole,''), @systemPersonId
from tRoleRole RR
    join tRole R on R.iRoleId = RR.liRoleRoleRoleId and R.iRoleId=@roleId
    join tRole MEM on MEM.iRoleId = RR.liRoleRoleMemberRoleId
    left join #ids ids on ids.id=MEM.iRoleId
where ids.id is null

delete from rr
from tRoleRole rr
    left join #ids ids on ids.id=rr.liRoleRoleMemberRoleId
where rr.liRoleRoleRoleId=@roleId
    and ids.id is null";

                rowsInseted = cmd.ExecuteNonQuery();
                Log("{0} members were deleted", rowsInseted);

                cmd.CommandText = @"drop table #ids";
                cmd.Parameters.Clear();
                cmd.ExecuteNonQuery();

                Log("Return");
            }
        }
        #endregion

        /// <summary>
        /// Marks AD-linked people who were not processed in this run as removed by setting
        /// dPersonRemoved; rows are not deleted. Only ordinary people are touched: not system, not
        /// guest, PersonBehaviorId 1, with an AD GUID, and not already marked. An empty dictionary
        /// marks every such person, and a person id stored under two keys fails the #ids primary
        /// key.
        /// </summary>
        internal static void RemoveOldUsers(Dictionary<string, int> processedUsers)
        {
            Log(string.Format("Entered"));

            // Ids are loaded into #ids with the same 802-per-INSERT batching used for role
            // members.
            string sql = "create table #ids (id int primary key)";
            int counter = 0;
            foreach (int id in processedUsers.Values)
            {
                if (counter == 0)
                {
                    sql += "\r\n" + "insert #ids (id) values ";
                }
                sql += string.Format("({0}),", id);
                if (counter > MaxSqlValuesPerInsert)
                {
                    sql = sql.TrimEnd(',');
                    sql += "\r\n";
                    counter = 0;
                }
                else
                {
                    counter++;
                }
            }
            sql = sql.TrimEnd(',');

            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = Con;

                Log("Inserting {0} memeber users to #ids", processedUsers.Count);
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();

                // The dPersonRemoved IS NULL filter keeps existing removal dates, so the stored
                // date is the first run that missed the person.
                cmd.CommandText = @"UPDATE p 
SET dPersonRemoved = GETUTCDATE()
FROM tPerson p
    left join #ids ids on ids.id=p.iPersonId
WHERE bPersonSystem=0 
    AND bPersonGuest=0 
    AND PersonBehaviorId=1 
    AND sPersonAdGuid IS NOT NULL
    AND ids.id IS NULL
    AND dPersonRemoved IS NULL";
                int rowsUpdated = cmd.ExecuteNonQuery();

                Log("{0} users were removed", rowsUpdated);
            }

            Log("End");
        }

        /// <summary>
        /// Adds every non-guest person to every role whose RoleBehaviorId is
        /// RegisteredUsersRoleBehavior, skipping pairs that already have any tRolePerson row. The
        /// pairs are collected in a table variable first and then inserted.
        /// </summary>
        internal static void AddAllUsersToRegisteredUsersGroup()
        {
            Log($"Adding users to 'Registered Users' group...");

            using (var cmd = new SqlCommand($@"declare @mem table (RoleId int, PersonId int)
insert into @mem (RoleId,PersonId)
SELECT r.iRoleId, p.iPersonId
FROM tRole AS r
    CROSS JOIN tPerson AS p
WHERE r.RoleBehaviorId=@registeredUsers
    AND NOT EXISTS(SELECT 1 FROM tRolePerson WHERE liRolePersonRoleId=r.iRoleId AND liRolePersonPersonId=p.iPersonId)
    AND p.bPersonGuest = 0
INSERT INTO tRolePerson (liRolePersonRoleId, liRolePersonPersonId)
select RoleId,PersonId from @mem;", Con))
            {
                cmd.Parameters.AddWithValue("@registeredUsers", RegisteredUsersRoleBehavior);
                int rowsAffected = cmd.ExecuteNonQuery();
                Log($"Added {rowsAffected} people to 'Registered Users'");
            }
        }

        #region Calculated attributes

        #region Managers

        /// <summary>
        /// Runs the stored procedure spUpdatePersonManager without parameters, under SqlCommand's
        /// default 30-second timeout.
        /// </summary>
        internal static void UpdatePersonManagerCache()
        {
            using (SqlCommand comm = new SqlCommand("spUpdatePersonManager", Con))
            {
                comm.CommandType = CommandType.StoredProcedure;
                comm.ExecuteNonQuery();
            }
        }

        #endregion

        #region Node rights

        /// <summary>
        /// Runs spUpdateHdSectionRightsCache the same way, with no parameters and the default
        /// command timeout.
        /// </summary>
        internal static void UpdateSectionsRightsCache()
        {
            using (SqlCommand comm = new SqlCommand("spUpdateHdSectionRightsCache", Con))
            {
                comm.CommandType = CommandType.StoredProcedure;
                comm.ExecuteNonQuery();
            }
        }

        #endregion

        internal static void UpdateGroupInGroupMembership()
        {
            Log("Updating groups in groups membership...");

            using (SqlCommand comm = new SqlCommand("spRefreshRolePersonMembership", Con))
            {
                comm.CommandType = CommandType.StoredProcedure;
                comm.ExecuteNonQuery();
            }

            Log("return");
        }

        #endregion

        #region Domains

        /// <summary>
        /// Copies the hostname and skip flag from the first AdTrustedDomain row for the domain,
        /// ordered by [Order], into knownDomain. With no matching row, the object is left as it
        /// was.
        /// </summary>
        internal static void GetTrustedDomainInfo(KnownDomain knownDomain)
        {
            Log("Reading domain info from DB for: " + knownDomain.FQDN);

            using (SqlCommand cmd2 = new SqlCommand(
                "select top 1 Hostname,Skip from AdTrustedDomain where lower(DomainName)=@fqdn order by [Order]"
                , Db.Con))
            {
                // Lowercasing both the parameter and the column makes the domain match
                // case-insensitive.
                cmd2.Parameters.Add("fqdn", SqlDbType.NVarChar, 400).Value = knownDomain.FQDN.ToLower();
                using (SqlDataReader rdDomain = cmd2.ExecuteReader())
                {
                    while (rdDomain.Read())
                    {
                        string sHost = rdDomain["Hostname"].ToString();
                        // The cast requires Skip to be non-NULL; a NULL value makes it throw
                        // InvalidCastException.
                        bool skip = (bool)rdDomain["Skip"];
                        Log($"Found domaindef: {knownDomain.FQDN}: {sHost} | {skip}");
                        knownDomain.Hostname = sHost;
                        knownDomain.Skip = skip;
                    }
                }
            }            
            Log("return");
        }

        /// <summary>
        /// Returns the id of a visible node of class AM.Class.AdLoadFolder, creating one when none
        /// exists. Returns 0 if even the creation batch yields no id.
        /// </summary>
        public static int GetAdImportFolderNodeId()
        {
            Log("Finding AdImportedFoderNodeId...");

            int adImportFolderNodeId = 0;

            using (SqlCommand comm = new SqlCommand(
                "select top 1 intNodeId from tblNode where IsHidden=0 and lintClassId=@classId", Con))
            {
                comm.Parameters.Add("classId", SqlDbType.Int).Value = AM.Class.AdLoadFolder;

                adImportFolderNodeId = (comm.ExecuteScalar() as int?) ?? 0;

                if (adImportFolderNodeId == 0)
                {
                    Log("AdImportedFoderNodeId not found, creating new folder...");

                    // The new node takes its name and class from vClass, an icon from tblIcon and
                    // an empty path. It is given a tblNodeParent row pointing to itself, and the
                    // final select returns its id for ExecuteScalar.
                    comm.CommandText = @"
declare @newid int
insert into tblNode (lintIconId,intState,txtName,lintClassId,txtPath, Created)
select (select intIconId from tblIcon where uid=107), 0, txtClass, intClassId, '', GETUTCDATE() from vClass where intClassId=@classId
select @newid=scope_identity()
insert into tblNodeParent (lintNodeId, lintParentNodeId) values (@newid,@newid)
select @newid";
                    adImportFolderNodeId = (comm.ExecuteScalar() as int?) ?? 0;
                }
            }

            Log("returning AdImportedFoderNodeId={0}", adImportFolderNodeId);

            return adImportFolderNodeId;
        }

        #endregion

        /// <summary>
        /// Reads the current NodeCust values of the given columns for one node into a dictionary
        /// keyed by column name. Returns null when the node has no NodeCust row. NULL columns come
        /// back as DBNull.
        /// </summary>
        private static Dictionary<string, object> GetObjectPropertyValues(int nodeId, List<string> columnNames)
        {
            // Each column name is bracket-quoted with the nc. prefix, giving a select list like
            // nc.[Serial],nc.[Location].
            var columnNamesForSql = string.Join(",", columnNames.Select(x => $"nc.[{x}]"));
            using (var cmd = new SqlCommand($@"select
    {columnNamesForSql}
from tblNode n
    join NodeCust nc on nc.NodeId=n.intNodeId
where n.intNodeId=@nodeId", Con))
            {
                cmd.Parameters.Add("nodeId", SqlDbType.Int).Value = nodeId;
                using (var reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        return null;
                    }

                    var dict = new Dictionary<string, object>();
                    foreach (var columnName in columnNames)
                    {
                        // A NULL column yields DBNull, which DynamicToSqlValue renders as null,
                        // the same as a missing new value.
                        var val= reader.GetValue(columnName);
                        dict.Add(columnName, val);
                    }
                    return dict;
                }
            }
        }

        /// <summary>
        /// Renders a value as SQL literal text so old and new values can be compared as strings and
        /// pasted into the update script. null and DBNull become null. A DateTime with a DateTime
        /// parameter becomes an ODBC date literal {d'yyyy-MM-dd'}, dropping the time. Floats use
        /// the invariant culture, so 1.5 stays 1.5, not 1,5. Anything else, including a
        /// non-DateTime for a DateTime parameter, becomes N'...' with quotes doubled, so it's
        /// becomes N'it''s'.
        /// </summary>
        private static string DynamicToSqlValue(dynamic value, SqlDbType valueType)
        {
            if (value == null
                || Convert.IsDBNull(value)
            ) {
                return "null";
            }

            switch (valueType)
            {
                case SqlDbType.DateTime when value is DateTime:
                    return string.Format("{{d'{0}'}}", value.ToString("yyyy-MM-dd"));
                case SqlDbType.Float:
                    return string.Format(CultureInfo.InvariantCulture, "{0}", value);
                default:
                    return string.Format("N'{0}'", value.ToString().Replace("'", "''"));
            }
        }

        /// <summary>
        /// Copies the AD attributes mapped for a class onto a node. For existing nodes, it reads
        /// the current values first, renders each mapped attribute as a SQL literal, and skips
        /// unchanged values. lastFound values are queued for UpdateLastFoundPropertyBulk, and the
        /// rest are written in one batch by UpdateObjectPropertyValues. It returns early for a
        /// non-positive node id, a null object or class id 0.
        /// </summary>
        public static void UpdateNodeProps(AdObject de, int nodeId, int classId, bool updateKeyProp, bool isNewObject, bool updateGuid)
        {
            if (nodeId <= 0 || de==null || classId==0)
            {
                return;
            }

            var dt = ClassAdUpdatedPropsCached(classId);

            // Stays null for a new node, so every value counts as changed.
            Dictionary<string, dynamic> objectPropertyValues = null;
            if (!isNewObject)
            {
                var columnNames = new List<string>();
                foreach (DataRow row in dt.Rows)
                {
                    var columnName = row["ColumnName"] as string;
                    columnNames.Add(columnName);
                }
                objectPropertyValues = GetObjectPropertyValues(nodeId, columnNames);
            }

            Log($"Updating properties for nodeId={nodeId}");

            var newPropValues = new Dictionary<int, string>();
            bool recalcName = false;
            bool recalcInheritance = false;
            foreach (DataRow row in dt.Rows)
            {
                // Key attributes (bolKey in tblADMap) are skipped unless updateKeyProp is set;
                // every other mapped attribute is processed.
                if (!(row["IsAdKeyAttr"] as bool?).GetValueOrDefault() || updateKeyProp)
                {
                    var kindId = row.Field<int>("intKindId");
                    var kindDataTypeId = row.Field<int>("KindDataTypeId");
                    var adAttr = row.Field<string>("txtADAttr");
                    // bolInheritable and IsPartOfObjectName come back from the CASE expressions as
                    // int 1 or 0, hence the comparisons with 1.
                    var inheritable = row.Field<int>("bolInheritable") == 1;
                    var columnName = row.Field<string>("ColumnName");
                    var isKeyAdAttr = row.Field<int>("IsPartOfObjectName") == 1;
                    var paramType = SqlDbType.NVarChar;

                    Log("KindId: {0}, AdAttr: {1}, Inherit: {2}", kindId, adAttr, inheritable);

                    dynamic value = null;
                    if (adAttr == "sAMAccountNameWithDomain")
                    {
                        adAttr = "sAMaccountName";
                        value = AD.ParamStringOrEmpty(de, adAttr);

                        if (value.Length>0)
                        {
                            value = $"{AD.GetNetbiosDomainName(de)}\\{value}";
                        }
                    }
                    else if (adAttr == "userAccountControl")
                    {
                        // Bit 2 of userAccountControl is the account-disabled flag, and the value
                        // written is the kind-144 text for disabled or enabled. If the attribute
                        // is missing or not an int, the catch falls back to the enabled text.
                        try
                        {
                            value = ((int)de.Properties["userAccountControl"].Value & 2) == 2
                                ? UserAccountDisabledValueCached
                                : UserAccountEnabledValueCached;
                        }
                        catch (Exception)
                        {
                            value = UserAccountEnabledValueCached;
                        }
                    }
                    else if (adAttr=="lastFound")
                    {
                        // lastFound takes the current UTC time as a DateTime parameter. Old and
                        // new values then render as date-only literals, so a date column already
                        // holding today's date compares equal and is skipped. Otherwise the value
                        // is queued below instead of being written with this node.
                        value= DateTime.UtcNow;
                        paramType = SqlDbType.DateTime;
                    }
                    else if (adAttr == "Mimerex.computerName")    // computerName is not bebind directly to AD attribute
                    {
                        // The computer name is built from cn, with '.' and the domain FQDN
                        // appended when CreateNewComputersWithFqdnCached is on, so cn PC01 becomes
                        // PC01.<FQDN>. FindAmComputerNodeId builds the same value for its lookup.
                        adAttr = "cn";
                        value = AD.ParamStringOrEmpty(de, adAttr);
                        if (CreateNewComputersWithFqdnCached && value.Length > 0)
                        {
                            value = $"{value}.{AD.GetFQDN(de)}";
                        }
                    }
                    else
                    {
                        // Other attributes are converted by the kind's data type: 2 is a date, 3
                        // is a float, and anything else is read as text with ParamStringOrEmpty.
                        switch (kindDataTypeId)
                        {
                            case 2:
                                // A date is first parsed from text with AD.DateTimeFormat. A
                                // parsed value before 1900-01-01 is raised to that limit, and a
                                // later one keeps only its date part.
                                value = AD.ParamDateTimeOrNull(de, adAttr, AD.DateTimeFormat);
                                paramType = SqlDbType.DateTime;
                                DateTime dateLimit = new DateTime(1900, 1, 1);
                                if (value is DateTime)
                                {
                                    DateTime val2 = (DateTime)value;
                                    if (val2 < dateLimit)
                                    {
                                        value = dateLimit;
                                    } 
                                    else
                                    {
                                        value =  val2.Date;
                                    }
                                }
                                else
                                {
                                    // If the text parse fails, the attribute is read as a
                                    // large-integer timestamp. Here a result before the 1900 limit
                                    // becomes null instead of being raised, and an unreadable
                                    // value is logged and written as null.
                                    value = AD.ParamDateTimeOrNullLargeInteger(de, adAttr);
                                    if (value is DateTime)
                                    {
                                        DateTime val2 = (DateTime)value;
                                        if (val2 < dateLimit)
                                        {
                                            value = null;
                                        }
                                        else
                                        {
                                            value = val2.Date;
                                        }
                                    }
                                    else
                                    {
                                        Log(
                                        "Property for object NodeId={0} and ADAttr={1} has wrong date format, writting NULL.",
                                        nodeId, adAttr);
                                        value = null;
                                    }
                                }
                                break;
                            case 3:
                                // A float that cannot be read comes back as DBNull and is turned
                                // into null, which renders as the SQL literal null.
                                value = AD.ParamFloatOrNull(de, adAttr);
                                if (value == DBNull.Value)
                                {
                                    value = null;
                                    Log(
                                    "Property for object NodeId={0} and ADAttr={1} has wrong date format, writting NULL.",
                                    nodeId, adAttr);
                                }
                                paramType = SqlDbType.Float;
                                break;
                            default:
                                value = AD.ParamStringOrEmpty(de, adAttr);
                                break;
                        }
                    }

                    // The new value is rendered before the comparison, so old and new are compared
                    // as the exact literal text that would be written.
                    var newDbValue = DynamicToSqlValue(value, paramType);

                    // The old value is rendered with the new value's parameter type. A column
                    // missing from the values read, or a new node, always falls through to the
                    // write.
                    if (objectPropertyValues!=null && objectPropertyValues.TryGetValue(columnName, out dynamic oldValue))
                    {
                        var oldDbValue = DynamicToSqlValue(oldValue, paramType);

                        if (oldDbValue == newDbValue)
                        {
                            continue; //value is not changed
                        }
                    }
                    // Flags are raised only for values that actually change, so unchanged rows
                    // trigger no name, path or inheritance recalculation.
                    if (isKeyAdAttr)
                    {
                        recalcName = true;
                    }
                    if (inheritable)
                    {
                        recalcInheritance = true;
                    }

                    // lastFound rows are queued with their column, data type and recalculation
                    // flags instead of joining this node's batch. The flags raised above still
                    // apply to this node's own write when other values change.
                    if (adAttr == "lastFound")
                    {
                        ObjectsWithLastFound.Add(new AmObject(nodeId, columnName, kindDataTypeId, isKeyAdAttr, inheritable));
                        continue; //write last found to database by single query
                    }

                    // Keyed by kind id; UpdateObjectPropertyValues turns each entry into one
                    // #props row.
                    newPropValues.Add(kindId, newDbValue);
                }
            }

            // The GUID is added as a text literal without comparing it to the stored value. Add
            // throws if the AdGuid kind was already added by the mapped rows above.
            if (updateGuid)
            {
                Log("Adding GUID to properties");
                var guidKindId = GetKindIdByKindCodeCached(AM.KindCode.AdGuid);
                newPropValues.Add(guidKindId, $"N'{de.Guid}'");
            }

            // When nothing changed and no GUID was requested, no SQL is sent for the node.
            if (newPropValues.Count > 0)
            {
                UpdateObjectPropertyValues(nodeId, newPropValues, isNewObject, recalcName, recalcInheritance);
            }
        }

        /// <summary>
        /// Builds and runs one T-SQL batch, inside a transaction, that writes a node's changed
        /// values. The batch loads kind-id and new-value pairs into #props, generates ID-sequence
        /// values for a new node, reads the old values, and logs each real change to tblLog. It
        /// then updates NodeCust through dynamic SQL, optionally recalculates name, paths and
        /// inheritance, and always refreshes the search data. A failure is logged and rolled back
        /// without rethrowing, so the caller moves on.
        /// </summary>
        private static void UpdateObjectPropertyValues(int nodeId, Dictionary<int, string> newPropValues, bool isNewObject, bool recalcNodeName, bool recalcInheritance)
        {
            Log($"Updating {newPropValues.Count} values, isNewObject={(isNewObject ? 1 : 0)}");

            var sb = new StringBuilder(2048);
            // Each value is a DynamicToSqlValue literal cast to sql_variant, so dates, floats,
            // text and null fit one column. For example, kind 12 with N'abc' becomes
            // (12,cast(N'abc' as sql_variant)).
            var vals=string.Join(",\r\n", newPropValues.Select(row => $"({row.Key},cast({row.Value} as sql_variant))"));
            // #props is dropped first in case an earlier batch on this connection left it behind.
            sb.Append($@"if object_id('tempdb..#props') is not null drop table #props
create table #props (kindId int, newVal sql_variant, oldVal sql_variant)

insert #props (kindId,newVal) values
{vals}");

            // For a new node only, each ID sequence in use for a kind of the node's class gets its
            // next number from spGetNextNumFromIdSeq. A sequence qualifies when tIdSeqClass limits
            // it to this class or does not limit it at all. Only kinds not already in #props get a
            // number, so an AD value wins over a generated one.
            if (isNewObject)
            {
                sb.Append(
@"--generate values from numeric sequences (if new object created) - only values not changed from #props
if object_id('tempdb..#idseq') is not null drop table #idseq
create table #idseq (id int, kindId int, done bit not null default(0))

insert #idseq (id,kindId)
select
    i.intIdSeqId,
    i.liKindId
from tblIdSeq i
    join ClassKind ck on ck.KindId=i.liKindId
    join tblNode n on n.lintClassId=ck.ClassId and n.intNodeId=@nodeId
    left join tIdSeqClass isc on isc.liIdSeqId=i.intIdSeqId
    left join #props p on p.kindId=ck.KindId
where i.bUse=1
    and p.kindId is null
    and (isc.liClassId=n.lintClassId or isc.liClassId is null)

declare @id int, @kindId int
while exists(select 1 from #idseq where done=0)
begin
    select top 1 @id=id, @kindId=kindId from #idseq where done=0

    declare @generatedVal nvarchar(255)
    exec spGetNextNumFromIdSeq @id, @generatedVal output

    insert #props (kindId,newVal) values (@kindId,@generatedVal)

    update #idseq set done=1 where id=@id
end");
            }

            // Each changed kind contributes a (column name, current NodeCust value) pair to a
            // CROSS APPLY VALUES list. This turns the node's columns into rows, which are joined
            // back to #props by column name to fill oldVal. Generated sequence values are not in
            // the list, so their oldVal stays NULL.
            vals = string.Join(",\r\n", newPropValues.Select(row => $@"('{GetColumnNameCached(row.Key)}',cast(nc.[{GetColumnNameCached(row.Key)}] as sql_variant))"));
            sb.Append($@"--fill old values to #props
update p
set p.oldVal=ov.Value
from tblKind k
	join #props p on p.kindId=k.intKindId
	left join (
		select
			v.ColumnName,
			v.Value
		from NodeCust nc
			cross apply (values
                {vals}
			) v (ColumnName, Value)
		where nc.NodeId=@nodeId
	) ov on ov.ColumnName=k.ColumnName");

            // Only kinds whose old and new text differ after isnull are logged, and kind code 146
            // is excluded. The tblDict template has $1 replaced by the kind name, $2 by the old
            // value and $3 by the new value, with dates and floats formatted by the Internal
            // helpers. The NodeCust update is built as dynamic SQL via FOR XML PATH: each #props
            // value is cast back to date, float, int or nvarchar(255) by kind data type, and
            // stuff() removes the leading comma.
            sb.Append($@"--log changes
insert into tblLog (lintNodeId,dteLog,liLogPersonId,lintLogKindId,txtLog,KindId)
select
    n.intNodeId, 
    getutcdate(), 
    @personId,
    4,
    replace(replace(replace(d.txtText,'$1',k.txtName),'$2',pr.OldValue),'$3',pr.NewValue),
    k.intKindId
from tblNode n
    join tblDict d on d.lintPropEditMsgId=1	
    join ClassKind ck on n.lintClassId = ck.ClassId
    join tblKind k on k.intKindId=ck.KindId and isnull(k.intKindCode,0)!=146
    join (
	    select
		    p.kindId,
		    isnull(cast(case k.KindDataTypeId
			    when 2 then Internal.fnFormatDate(cast(p.oldVal as date),default)
			    when 3 then Internal.fnFormatFloat(cast(p.oldVal as float),default)
			    when 4 then (select txtName from tblNode where intNodeId=@nodeId)
			    else p.oldVal
		    end as nvarchar),'') OldValue,
		    isnull(cast(case k.KindDataTypeId
			    when 2 then Internal.fnFormatDate(cast(p.newVal as date),default)
			    when 3 then Internal.fnFormatFloat(cast(p.newVal as float),default)
			    when 4 then (select txtName from tblNode where intNodeId=p.newVal)
			    else p.newVal
		    end as nvarchar),'') NewValue
	    from #props p
		    join tblKind k on k.intKindId=p.kindId
	    where isnull(p.oldVal,'')!=isnull(p.newVal,'')
    ) pr on pr.kindId=ck.KindId
where n.intNodeId=@nodeId

--update values
declare @sql nvarchar(max)='
update nc
set '+stuff((
    select
	    ','+'nc.'+quotename(k.ColumnName)+'=(select cast(newVal as '+
	    case k.KindDataTypeId
		    when 2 then 'date'
		    when 3 then 'float'
		    when 4 then 'int'
		    else 'nvarchar(255)'
	    end+') from #props where kindId='+cast(p.kindId as varchar(20))+')'
    from #props p
	    join tblKind k on k.intKindId=p.kindId
    for xml path('')),1,1,'')+'
from NodeCust nc
where nc.NodeId=@nodeId'

exec sp_executesql @sql, N'@nodeId int', @nodeId = @nodeId");

            // Name and child paths are recalculated only when a changed value appears in the
            // class's name template.
            if (recalcNodeName)
            {
                sb.AppendLine(@"--node name
exec spCalcNodeName @nodeId

--node path of childs
exec spRefreshNodePath @nodeId");
            }

            // Inheritance is pushed to the subtree only when a changed kind is inheritable from
            // the class template.
            if (recalcInheritance)
            {
                sb.AppendLine(@"--node inheritance
exec spUpdateNodeCust_Subtree @nodeId");
            }

            sb.AppendLine(@"--search column
declare @nodes Node
insert into @nodes select @nodeId
exec spUpdateNodeSearch @nodes");
            
            // The transaction covers the whole batch, so values, log rows and recalculations are
            // committed or rolled back together.
            using (var trans = Db.Con.BeginTransaction())
            {
                try
                {
                    using (var cmd = new SqlCommand(sb.ToString(), Db.Con, trans))
                    {
                        cmd.Parameters.Add("nodeId", SqlDbType.Int).Value = nodeId;
                        cmd.Parameters.Add("personId", SqlDbType.Int).Value = SystemPersonId;
                        cmd.ExecuteNonQuery();
                        trans.Commit();
                    }
                }
                catch (Exception ex)
                {
                    Log(ex.Message);
                    trans.Rollback();
                }
            }
        }

        /// <summary>
        /// lastFound property is same always for all objects, we does not need to update objects one by one, we can update it by one query :)
        /// </summary>
        public static void UpdateLastFoundPropertyBulk()
        {            
            // Objects are grouped by the column recorded for lastFound, and each group's update
            // writes that column.
            foreach (var group in ObjectsWithLastFound.GroupBy(x => x.PropColumnName))
            {
                // The node ids are joined into a comma list such as '5,9,12', which the SQL passes
                // to ftCommaListToTableIds.
                var items = ObjectsWithLastFound.Where(x => x.PropColumnName == group.Key);
                var where = string.Join(",", items.Select(x => x.NodeId));
                // The first object's data type stands for the whole group. If any one object needs
                // a name or inheritance recalculation, the whole group gets it.
                var dataType = items.Select(x => x.KindDataTypeId).FirstOrDefault();
                var recalcName = items.Any(x => x.RecalcName);
                var recalcInheritance = items.Any(x => x.RecalcInheritance);                

                string value;
                switch (dataType)
                {
                    // Data type 1 receives a yyyy-MM-dd text literal, and data type 2 receives an
                    // ODBC date literal. Any other type stops the whole bulk update.
                    case 1:
                        value = $"N'{DateTime.UtcNow:yyyy-MM-dd}'";
                        break;
                    case 2:
                        value = $"{{d'{DateTime.UtcNow:yyyy-MM-dd}'}}";
                        break;
                    default:
                        throw new Exception($"Can't set 'date' value for property '{group.Key}' because of its data type.");
                }

                // The capacity only pre-sizes the buffer for the longer script used when names are
                // recalculated.
                var sb = new StringBuilder(recalcName ? 2000 : 200);

                // The column name is bracket-quoted and the date is a literal, so one UPDATE
                // writes the same value into every listed node.
                sb.AppendLine($@"update nc
set nc.[{group.Key}]={value}
from NodeCust nc
	join ftCommaListToTableIds(@nodeIds) ids on ids.id=nc.NodeId");

                // After spCalcNodeNameList renames the nodes, the script rebuilds txtPath
                // breadth-first. Level 0 holds the listed nodes with a path built from their
                // parent, and each later level adds the children of the previous level with path =
                // parent path + '/' + parent name. The loop ends when a level adds no rows, and
                // only rows whose path changed are written. For node A under root R, A gets 'R'
                // and its child B gets 'R/A'.
                if (recalcName)
                {
                    sb.AppendLine("exec spCalcNodeNameList @nodeIds");

                    sb.AppendLine(@"if object_id('tempdb..#path') is not null drop table #path
create table #path (id int primary key, name nvarchar(255), newPath nvarchar(1024), wasChanged bit not null, lvl int)

declare @lvl int=0
insert #path (id,name,newPath,wasChanged,lvl)
select
	id,
	name,
	newPath,
	case when txtPath=newPath then 0 else 1 end,
	lvl
from (
	select
		n.intNodeId id,
		isnull(n.txtName,'') name,
		n.txtPath,
		case when isnull(p.txtPath,'')!='' then p.txtPath+'/' else '' end + isnull(p.txtName,'') newPath,
		@lvl lvl
	from tblNode n
        join ftCommaListToTableIds(@nodeIds) ids on ids.id=n.intNodeId
		left join tblNode p on p.intNodeId=n.lintParentId
	) t

while exists(select 1 from #path where lvl=@lvl)
begin
	insert #path (id,name,newPath,wasChanged,lvl)
	select
		id,
		name,
		newPath,
		case when txtPath=newPath then 0 else 1 end,
		lvl
	from (
		select
			n.intNodeId id,
			isnull(n.txtName,'') name,
			n.txtPath,
			case when ids.newPath!='' then ids.newPath+'/' else '' end+ids.name newPath,
			@lvl+1 lvl
		from #path ids
			join tblNode n on n.lintParentId=ids.id
		where ids.lvl=@lvl
		) t

	set @lvl+=1
end

delete ids
from #path ids
where ids.wasChanged=0

update n
set n.txtPath=ids.newPath
from tblNode n
	join #path ids on n.intNodeId=ids.id
option (maxdop 1)");
                }

                // Inheritance is refreshed for the whole list in one call, only when at least one
                // object needs it.
                if (recalcInheritance)
                {
                    sb.AppendLine("exec spUpdateNodeCust_Nodes @nodeIds");
                }

                // The search data is refreshed for every listed node, whether or not names
                // changed.
                sb.AppendLine(@"declare @nodes Node
insert @nodes 
select id from ftCommaListToTableIds(@nodeIds)
exec spUpdateNodeSearch @nodes");

                using (var cmd = new SqlCommand(sb.ToString(), Con))
                {
                    // NVarChar without a size lets the whole comma list be sent, however long.
                    cmd.Parameters.Add("nodeIds", SqlDbType.NVarChar).Value = where;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Creates a node of the given class under parentId through spCreateNodeFromTemplate and
        /// returns the new node id, with the class id actually used in classId. Computers use the
        /// configured default computer class. When a template computer of that class exists under a
        /// computer set in the Templates tree, a set is first created from that template and the
        /// computer is placed inside it.
        /// </summary>
        public static int CreateObject(AM.Class amClass, string name, int parentId, out int classId)
        {
            // Computers take the configured default class; any other enum value is used directly
            // as its integer class id.
            classId = (amClass == AM.Class.Computer ? DefaultComputerClassCached : (int)amClass);

            using (SqlCommand cmd = new SqlCommand("", Con))
            {
                //search for preferred computer template
                int templateId = 0;
                if (amClass == AM.Class.Computer)
                {
                    // min(s.intNodeId) picks the lowest-id computer set that is the direct parent
                    // of a computer of this class and that has a Templates-class node among the
                    // computer's ancestors in tblNodeParent. With no match the scalar is NULL, and
                    // templateId stays 0.
                    cmd.CommandText = @"select min(s.intNodeId)
from tblNode pc
    join tblNodeParent np on np.lintNodeId=pc.intNodeId
    join tblNode t on t.intNodeId=np.lintParentNodeId and t.lintClassId=@tclass
    join tblNode s on s.intNodeId=pc.lintParentId and s.lintClassId=@sclass
where pc.lintClassId=@class";
                    cmd.Parameters.Add("tclass", SqlDbType.Int).Value = AM.Class.Templates;
                    cmd.Parameters.Add("sclass", SqlDbType.Int).Value = AM.Class.ComputerSet;
                    cmd.Parameters.Add("class", SqlDbType.Int).Value = classId;

                    templateId = (cmd.ExecuteScalar() as int?) ?? 0;
                }

                //spCreateNodeFromTemplate
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "spCreateNodeFromTemplate";

                int setId = 0;
                // Without a template set, the object is created directly under parentId.
                if (templateId>0)
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("name", SqlDbType.NVarChar, 255).Value = name;
                    cmd.Parameters.Add("templateClass", SqlDbType.Int).Value = AM.Class.ComputerSet;
                    cmd.Parameters.Add("target", SqlDbType.Int).Value = parentId;
                    cmd.Parameters.AddWithValue("skipGenerateFromSequence", true);
                    cmd.Parameters.Add("computerSetId", SqlDbType.Int).Value = templateId;
                    // spCreateNodeFromTemplate reports the created node id through its return
                    // value, read via a ReturnValue parameter; a null return reads as 0.
                    var setNodeIdOut = cmd.Parameters.Add("RETURN_VALUE", SqlDbType.Int);
                    setNodeIdOut.Direction = ParameterDirection.ReturnValue;
                    cmd.ExecuteNonQuery();

                    setId = (setNodeIdOut.Value as int?) ?? 0;
                }

                Log("Creating object, name: {0}, classId: {1}, parentId: {2}", name, classId, (setId > 0 ? setId : parentId));
                
                cmd.Parameters.Clear();
                cmd.Parameters.Add("name", SqlDbType.NVarChar, 255).Value = name;
                cmd.Parameters.Add("templateClass", SqlDbType.Int).Value = classId;
                cmd.Parameters.Add("target", SqlDbType.Int).Value = (setId > 0 ? setId : parentId);
                // skipGenerateFromSequence is true in both calls. UpdateObjectPropertyValues fills
                // sequence values for new nodes when it is called with isNewObject.
                cmd.Parameters.AddWithValue("skipGenerateFromSequence", true);

                var newNodeIdOut=cmd.Parameters.Add("RETURN_VALUE", SqlDbType.Int);
                newNodeIdOut.Direction = ParameterDirection.ReturnValue;
                cmd.ExecuteNonQuery();

                var newNodeId = (newNodeIdOut.Value as int?) ?? 0;
                // Runs after the node exists; for a class seen for the first time in this run, it
                // attaches the AdGuid kind.
                CheckAndAddAdGuidPropToTemplateCached(classId);

                //isActive - node is outside of base context - minus 2
                cmd.CommandType = CommandType.Text;
                // Clearing bit 2 turns, for example, intState 6 into 4, and leaves a state without
                // that bit unchanged.
                cmd.CommandText = "update tblNode set intState=intState&(~2) where intNodeId=@nodeId";
                cmd.Parameters.Clear();
                cmd.Parameters.Add("nodeId", SqlDbType.Int).Value = newNodeId;
                cmd.ExecuteNonQuery();

                return newNodeId;
            }
        }

        /// <summary>
        /// Find user in database
        /// </summary>
        /// <param name="classId">AM.Class</param>
        /// <returns>true if user is found</returns>
        internal static bool FindAmUserId(AdObject de, out int nodeId, out int classId)
        {
            // Runs the 'user' lookup query from AM.GetQuery with the GUID in plain and braced
            // form, an optional key kind id and the lowercased key value, and reads only the first
            // row. nodeId and classId come from that row whatever its priority, but the method
            // returns true only for priority 2. With no row, both stay 0 and it returns false.
            nodeId = 0;
            classId = 0;

            using (var comm = new SqlCommand (AM.GetQuery("user"), Con))
            {
                comm.Parameters.Add("guid", SqlDbType.NVarChar, 255).Value = de.Guid.ToString();
                comm.Parameters.Add("guid2", SqlDbType.NVarChar, 255).Value = "{" + de.Guid.ToString() + "}";

                //KindId is not set for full entry (for example for static class LAPS), only for custom columns
                int kindId = AdMap.GetKeyKindId("user");
                if (kindId > 0)
                {
                    comm.Parameters.Add("kindId", SqlDbType.Int).Value = kindId;
                }

                string adAttr = AdMap.GetKeyAttr("user");

                // For sAMAccountNameWithDomain, the value is domain\account, the same shape
                // UpdateNodeProps writes, lowercased here.
                if (adAttr == "sAMAccountNameWithDomain")
                {
                    comm.Parameters.Add("value", SqlDbType.NVarChar, 255).Value =
                        AD.GetNetbiosDomainName(de).ToLower() + @"\" + de.Properties["sAMaccountName"].Value.ToString()
                            .ToLower();
                }
                else if (de.Properties.Contains(adAttr)) 
                {
                    comm.Parameters.Add("value", SqlDbType.NVarChar, 255).Value =
                        de.Properties[adAttr].Value.ToString().ToLower();
                }
                else 
                {
                    Log($"Imported user doesn't have value in key attribute {adAttr}, KindId:{kindId}. Using empty value.");
                    comm.Parameters.Add("value", SqlDbType.NVarChar, 255).Value = string.Empty;
                }

                Log($"Searching user NodeId based on priority: GUID, KindId:{kindId}=AD:{adAttr}");

                bool found=false;
                using (var rd = comm.ExecuteReader())
                {
                    if (rd.Read())
                    {
                        nodeId = (rd["intNodeId"] as int?) ?? 0;
                        classId = (rd["lintClassId"] as int?) ?? 0;
                        var prio= (rd["Prio"] as int?) ?? 0;
                        found = (prio == 2);    //0=mimerex class (it won't be returned since we filter query by classId); 1=same AD class (new attribute); 2=same AD guid; 3=same guid+change AD class(path)
                        Log($"Found user by priority: {prio}");
                    }
                }

                return found;
            }
        }

        /// <summary>
        /// Find computer in database
        /// </summary>
        /// <param name="classId">AM.Class</param>
        /// <returns>true if computer is found</returns>
        internal static bool FindAmComputerNodeId(AdObject de, out int nodeId, out int classId)
        {
            // Same lookup as FindAmUserId for computers: first row only, ids filled for any
            // priority, true only for priority 2.
            nodeId = 0;
            classId = 0;
            string guid=de.Guid.ToString();
            using (var comm = new SqlCommand(AM.GetQuery("computer"), Con))
            {
                comm.Parameters.Add("guid", SqlDbType.NVarChar, 255).Value = guid;
                comm.Parameters.Add("guid2", SqlDbType.NVarChar, 255).Value = "{" + guid + "}";

                //KindId is not set for full entry (for example for static class LAPS), only for custom columns
                int kindId = AdMap.GetKeyKindId("computer");
                if (kindId>0)
                {
                    comm.Parameters.Add("kindId", SqlDbType.Int).Value = kindId;
                }

                string adAttr = AdMap.GetKeyAttr("computer");
                if (adAttr == "Mimerex.computerName")     // computerName is not bebind directly to AD attribute
                {
                    string value = de.Properties["cn"].Value.ToString().ToLower();
                    // This must build the same value as the Mimerex.computerName branch of
                    // UpdateNodeProps, or existing computers are not found again.
                    if (CreateNewComputersWithFqdnCached)
                    {
                        value = $"{value}.{AD.GetFQDN(de).ToLower()}";
                    }
                    comm.Parameters.Add("value", SqlDbType.NVarChar, 255).Value = value;
                }
                else if (de.Properties.Contains(adAttr))
                {
                    comm.Parameters.Add("value", SqlDbType.NVarChar, 255).Value = de.Properties[adAttr].Value.ToString().ToLower();
                }
                else 
                {
                    Log($"Imported computer doesn't have value in key attribute {adAttr}, KindId:{kindId}. Using empty value.");
                    comm.Parameters.Add("value", SqlDbType.NVarChar, 255).Value = string.Empty;
                }

                Log($"Searching computer NodeId based on priority: GUID, KindId:{kindId}=AD:{adAttr}");

                bool found = false;
                using (var rd = comm.ExecuteReader())
                {
                    if (rd.Read())
                    {
                        nodeId = (rd["intNodeId"] as int?) ?? 0;
                        classId= (rd["lintClassId"] as int?) ?? 0;
                        var prio = (rd["Prio"] as int?) ?? 0;
                        found = (prio == 2);    //0=mimerex class (it won't be returned since we filter query by classId); 1=same AD class (new attribute); 2=same AD guid; 3=same guid+change AD class(path)
                        Log($"Found computer by priority: {prio}");
                    }
                }

                return found;
            }
        }

        /// <summary>
        /// Find organizationalUnit in database
        /// </summary>
        /// <param name="classId">AM.Class</param>
        /// <returns>true if OU is found</returns>
        internal static bool FindAmOuId(DirectoryEntry de, out int nodeId, out int classId)
        {
            // Takes a DirectoryEntry rather than an AdObject and has no special key attributes:
            // the key value is the mapped attribute lowercased, or an empty string. Like the user
            // and computer lookups, it returns true only for priority 2.
            nodeId = 0;
            classId = 0;
            string guid = de.Guid.ToString();
            int kindId = AdMap.GetKeyKindId("organizationalUnit");
            using (SqlCommand cmd = new SqlCommand(AM.GetQuery("organizationalUnit"), Con))
            {
                cmd.Parameters.Add("guid", SqlDbType.NVarChar, 255).Value = guid;
                cmd.Parameters.Add("guid2", SqlDbType.NVarChar, 255).Value = "{" + guid + "}";

                //KindId is not set for full entry (for example for static class LAPS), only for custom columns
                if (kindId > 0)
                {
                    cmd.Parameters.Add("kindId", SqlDbType.Int).Value = kindId;
                }

                string adAttr = AdMap.GetKeyAttr("organizationalUnit");
                if (de.Properties.Contains(adAttr)) //recognitionKey
                {
                    cmd.Parameters.Add("value", SqlDbType.NVarChar, 255).Value = de.Properties[adAttr].Value.ToString().ToLower();
                }
                else
                {
                    Log($"Imported OU doesn't have value in key attribute {adAttr}, KindId:{kindId}. Using empty value.");
                    cmd.Parameters.Add("value", SqlDbType.NVarChar, 255).Value = string.Empty;
                }

                Log($"Searching OU NodeId based on priority: GUID, KindId:{kindId}=AD:{adAttr}");

                bool found=false;
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    if (rd.Read())
                    {
                        nodeId = (rd["intNodeId"] as int?)??0;
                        classId= (rd["lintClassId"] as int?)??0;
                        var prio = (rd["Prio"] as int?)??0;
                        found = (prio==2);    //0=mimerex class (it won't be returned since we filter query by classId); 1=same AD class (new attribute); 2=same AD guid; 3=same guid+change AD class(path)
                        Log($"Found OU by priority: {prio}");
                    }
                }

                return found;
            }
        }

        /// <summary>
        /// Load Kind-AD attribute map, has unique kindKey (Mimerex.kind) for each AD class (AD.objectClass)
        /// </summary>
        internal static void LoadAdMap(out Dictionary<string, string> MapKeyAdClass2AdAttr, out Dictionary<string, int> MapKeyAdClass2ClassId, out Dictionary<string, int> MapKeyAdClass2KindId)
        {
            // Reads tblADMap and keeps only key rows (bolKey true), filling three dictionaries
            // keyed by AD class name with the key attribute, kind id and class id. A second key
            // row for the same AD class throws, so each AD class has at most one key attribute.
            // NULL class or kind ids read as 0.
            Log("Entered");

            MapKeyAdClass2AdAttr = new Dictionary<string, string>();
            MapKeyAdClass2KindId = new Dictionary<string, int>();
            MapKeyAdClass2ClassId = new Dictionary<string, int>();

            using (SqlCommand cmd = new SqlCommand("select * from tblADMap", Con))
            {
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int classId = (reader["lintClassId"] as int?) ?? 0;
                        int kindId = (reader["lintKindId"] as int?) ?? 0;
                        string adClass = reader["txtADClass"].ToString();
                        string adAttr = reader["txtADAttr"].ToString();

                        // The pattern test treats a NULL or non-bit bolKey as not a key.
                        if (reader["bolKey"] is bool isKeyAttr && isKeyAttr)
                        {
                            if (MapKeyAdClass2AdAttr.ContainsKey(adClass))
                            {
                                throw new Exception(string.Format("AdMap: duplicit key attribute for AD class '{0}'.", adClass));
                            }

                            MapKeyAdClass2AdAttr[adClass] = adAttr;
                            MapKeyAdClass2KindId[adClass] = kindId;
                            MapKeyAdClass2ClassId[adClass] = classId;
                        }
                    }
                }
            }

            Log("Return");
        }

        /// <summary>
        /// Set manager to person
        /// </summary>
        /// <param name="Managers">Key = PersonId; Value = manager's distingusihed name</param>
        internal static void SetPersonManagers(Dictionary<int, string> Managers)
        {
            // Sets tPerson.liPersonManagerPersonId from the managers' distinguished names in one
            // script. Each person id and manager path goes into #man, the update joins each path
            // to sPersonAdPath, and afterwards people whose manager path matches nobody are
            // reported. A null DN clears the manager. A DN for which AD.DNtoPath returns an empty
            // string is skipped and leaves that person's manager unchanged.
            Log("Entered");

            if (Managers.Count == 0)
            {
                Log("0 managers found, returning...");
                return;
            }

            Log("Setting {0} managers...", Managers.Count);

            using (SqlCommand comm = new SqlCommand("", Con))
            {
                int counter = 0;
                // set nocount on keeps the #man inserts out of the affected-row count, so
                // ExecuteNonQuery reports only the rows changed by the final update. collate
                // database_default lets the path compare with tPerson.sPersonAdPath despite
                // tempdb's own collation.
                string sql = "set nocount on\r\n"
                    + "create table #man (PerId int primary key, ManagerAdPath nvarchar(1024) collate database_default)";

                foreach (int perId in Managers.Keys)
                {
                    if (counter == 0)
                    {
                        sql += "\r\ninsert #man values ";
                    }

                    // A null DN inserts a NULL path, which matches no manager, so the update sets
                    // that person's link to NULL.
                    if (Managers[perId] == null)
                    {
                        sql += $"({perId},NULL),";
                    }
                    else
                    {
                        string manPath = AD.DNtoPath(Managers[perId]);
                        if (manPath.Length==0)
                        {
                            //skip bad record
                            if (counter == 0)
                            {
                                // When the skipped record would have opened a new INSERT, the
                                // header just added is cut off again so no empty VALUES clause
                                // remains.
                                sql = sql.Substring(0, sql.Length - "\r\ninsert #man values ".Length);
                            }
                            continue;
                        }

                        // Quotes in the path are doubled inside the N'...' literal, so a path
                        // containing it's is sent as it''s.
                        sql += $"({perId},N'{manPath.Replace("'", "''")}'),";   // replace escape '-> ''
                    }

                    // A statement closes once counter reaches MaxSqlValuesPerInsert, so each
                    // INSERT holds 801 rows; skipped records do not count.
                    if (counter >= MaxSqlValuesPerInsert)
                    {
                        counter = 0;
                        sql = sql.TrimEnd(',');
                    }
                    else
                    {
                        counter++;
                    }
                }

                sql = sql.TrimEnd(',');
                sql += "\r\nset nocount off\r\n" +
                    @"update p 
set p.liPersonManagerPersonId=man.iPersonId
from tPerson p
	join #man m on m.PerId=p.iPersonId
	left join tPerson man on man.sPersonAdPath=m.ManagerAdPath
where isnull(p.liPersonManagerPersonId,0)!=isnull(man.iPersonId,0)";

                comm.CommandText = sql;

                int rowsAffected = comm.ExecuteNonQuery();
                Log("{0} managers set", rowsAffected);

                #region Report unknown managers

                Log("Reporting unknown managers...");

                // Runs on the same connection, so #man from the previous command still exists. The
                // report lists people whose non-null manager path matched no person.
                comm.CommandText = @"select
	m.PerId	
from #man m
	left join tPerson man on man.sPersonAdPath=m.ManagerAdPath
where m.ManagerAdPath is not null
	and man.iPersonId is null";

                using (SqlDataReader rd = comm.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        // Managers[personId] is the original DN, so the warning shows the DN
                        // rather than the converted path.
                        int personId= (rd["PerId"] as int?) ?? 0;

                        if (personId != 0)
                        {
                            Log($"Warning: Manager '{Managers[personId]}' not found in database");
                            Program.WriteYellowLine($"Warning: Manager '{Managers[personId]}' not found in database");
                        }
                    }
                }

                comm.CommandText = "drop table #man";
                comm.ExecuteNonQuery();

                #endregion
            }

            Log("Return");
        }

        /// <summary>
        /// Read classes for objects and its mandatory kinds from database
        /// </summary>
        /// <param name="MandatoryProperties">Key = ClassId; Value = Kind Id's that are mandatory for the class</param>
        internal static void MapMandatoryProperties(out Dictionary<int, List<int>> MandatoryProperties)
        {
            // Collects, for each class that has at least one node, the kinds required for it:
            // kinds of the class flagged RequiredForAllClasses or listed in RequiredClassKind for
            // that class. DISTINCT removes the repetition caused by joining every node, so each
            // kind appears once per class.
            Log("Entered");

            MandatoryProperties = new Dictionary<int, List<int>>();

            //ClassId, MandatoryProperty (kindId)
            using (SqlCommand cmd = new SqlCommand(@"select distinct 
                                                        n.lintClassId, 
                                                        k.intKindId
                                                    from tblNode n 
                                                        join ClassKind ck on n.lintClassId = ck.ClassId
                                                        join tblKind k on k.intKindId = ck.KindId 
                                                        left join RequiredClassKind rck on rck.KindId = k.intKindId 
                                                            and rck.ClassId = n.lintClassId where(k.RequiredForAllClasses = 1 or rck.ClassId is not null)", Con))
            {
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int classId = (reader["lintClassId"] as int?) ?? 0;
                        int kindId = (reader["intKindId"] as int?) ?? 0;

                        if (!MandatoryProperties.ContainsKey(classId))
                        {
                            MandatoryProperties.Add(classId, new List<int>());
                        }
                        MandatoryProperties[classId].Add(kindId);
                    }
                }
            }

            Log("Return");
        }

        /// <summary>
        /// Cache for the ImportAD.DontSetPersonManagers setting. It can also be set from outside,
        /// which skips the database read.
        /// </summary>
        internal static bool? DontSetPersonManagersPropertyValue {get; set;}

        /// <summary>
        /// Returns true unless the setting is stored as true; a missing row or NULL counts as false
        /// and enables manager setting. The result is cached after the first read.
        /// </summary>
        internal static bool IsSetPersonManagersSettingsEnabled()
        {
            if (!DontSetPersonManagersPropertyValue.HasValue)
            {
                using (SqlCommand comm = new SqlCommand("select bPropertyValue from tProperty where sProperty='ImportAD.DontSetPersonManagers'", Con))
                {
                    object oVal = comm.ExecuteScalar();
                    if (oVal==null || oVal==DBNull.Value || !((bool)oVal))
                    {
                        DontSetPersonManagersPropertyValue = false;
                    }
                    else
                    {
                        DontSetPersonManagersPropertyValue = true;
                    }
                }
            }

            return !DontSetPersonManagersPropertyValue.Value;
        }

        /// <summary>
        /// Deletes roles that carry an AD GUID but were not processed in this run, one role at a
        /// time, along with its nested-role links and person memberships. An empty dictionary
        /// returns before any deletion. A role whose delete fails is reported as a warning, and the
        /// remaining roles continue.
        /// </summary>
        internal static void RemoveOldAdGroups(Dictionary<string, int> processedGroups)
        {
            Log("Entered");

            if (processedGroups.Count==0)
            {
                return;
            }

            // #roles is dropped first in case an earlier call left it on the connection.
            string sql = "if object_id('tempdb..#roles') is not null drop table #roles\r\n" +
                "create table #roles (id int primary key)\r\n";
            int counter = 0;
            string idList = null;
            // Values are taken 800 at a time with Skip and Take, and the loop stops when a slice
            // is empty; 1700 ids produce inserts of 800, 800 and 100.
            do
            {
                var ids = processedGroups.Values.Skip(counter).Take(MaxSqlValuesPerInsert);
                if (ids.Any())
                {
                    idList = string.Join(",", ids.Select(i => $"({i})"));
                    sql += "insert #roles values " + idList + "\r\n";
                    counter += ids.Count();
                }
                else break;
            } while (idList.Length > 0);

            sql += "\r\n" +
                @"select
	r.iRoleId [id],
    r.sRole [Name]
from tRole r
	left join #roles fr on fr.id=r.iRoleId
where r.sRoleAdGuid is not null
	and fr.id is null";

            // All candidates are read into a DataTable before deleting, so no reader is open on
            // the shared connection while the delete commands run.
            DataTable workingCopyTable = new DataTable();
            using (var comm = new SqlCommand(sql, Con))
            using (var da = new SqlDataAdapter(comm))
            {
                da.Fill(workingCopyTable);
                Log($"Deleting {workingCopyTable.Rows.Count} groups.");

                int deletedGroupsCount = 0;

                foreach (DataRow row in workingCopyTable.Rows)
                {
                    int roleId = (row["id"] as int?) ?? 0;

                    if (roleId != 0)
                    {
                        // The role's links as parent in tRoleRole and its person memberships are
                        // deleted before the role row itself.
                        sql = @"delete tRoleRole where liRoleRoleRoleId=@roleId
delete tRolePerson where liRolePersonRoleId=@roleId
delete tRole where iRoleId=@roleId";

                        using (var deleteComm = new SqlCommand(sql, Con))
                        {
                            deleteComm.Parameters.Add("@roleId", SqlDbType.Int).Value = roleId;
                            try
                            {
                                deleteComm.ExecuteNonQuery();
                                deletedGroupsCount++;
                            }
                            catch (Exception)
                            {
                                string roleName = row["Name"].ToString();
                                string warn = $"Warning: Group '{roleName}' was not deleted because it's linked to other records in the DB";
                                Log(warn);
                                Program.WriteYellowLine(warn);
                            }
                        }
                    }
                }
                Log($"{deletedGroupsCount} groups were deleted.");
            }
            Log("End");
        }
    }
}
