/*
 * Extends a directory entry with lazily computed values that are cached per instance: the SID
 * string built from objectSid bytes, the distinguished name, a locale ID taken from
 * preferredLanguage or CountryCode, a portrait photo, and a display name assembled from a name
 * pattern. The constructor parses the host and port out of the LDAP path and turns on SSL
 * authentication for port 636. Parent wraps the base parent in a new AdObject bound with AD's
 * credentials. Only the name pattern is static, so every instance shares it.
 */
using System.DirectoryServices;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Mimerex.ImportAD
{
    public class AdObject : DirectoryEntry
    {
        #region nastaveni
        const int LdapSslPort = 636;
        /// <summary>
        /// Loaded from Db on first use and then shared by all instances for the life of the
        /// process.
        /// </summary>
        static string[] _PersonNamePattern;
        #endregion
        #region data

        string _SID;
        string _DN;
        /// <summary>
        /// -1 marks the locale ID as not yet computed, and any value of 0 or above is served from
        /// the cache.
        /// </summary>
        int _Lcid = -1;
        /// <summary>
        /// PreferredLanguage and CountryCode are filled only as a side effect of reading LCID.
        /// </summary>
        public string	PreferredLanguage;
        public object	CountryCode;
        Person  _Portrait = new Person();
        bool    _portraitTried = false;
        #endregion
        /// <summary>
        /// The host and port must be parsed first, because the SSL switch depends on Port.
        /// </summary>
        public AdObject(string path, string username, string password) : base(path, username, password)
        {
            DecodeHostnameAndPort(path);
            if (Port == LdapSslPort)
                AuthenticationType = AuthenticationTypes.SecureSocketsLayer;
        }

        private void DecodeHostnameAndPort(string path)
        {
            var regex = new Regex(@"LDAP://(?<hostname>[^:/]*)[:]*(?<port>[0-9]*)/");
            Match match = regex.Match(path);
            if (match.Success)
            {
                Hostname = match.Groups["hostname"].Value;
                int port;
                if (int.TryParse(match.Groups["port"].Value, out port))
                    Port = port;
            }
        }

        public string Hostname { get; set; }

        public int? Port { get; set; }

        /// <summary>
        /// Returns null without a hostname, "host" without a port, and "host:636" with one.
        /// </summary>
        public string HostnameWithPort
        {
            get
            {
                if (Hostname == null) return null;
                else
                {
                    if (!Port.HasValue) return Hostname;
                    else return $"{Hostname}:{Port}";
                }
            }
        }

        public AdClass Class
        {
            get
            {
                // Matching ignores case, and any schema class not listed here maps to Unknown.
                switch (SchemaClassName.ToLower())
                {
                    case "user": return AdClass.User;
                    case "group": return AdClass.Group;
                    case "foreignsecurityprincipal": return AdClass.ForeignSecurityPrincipal;
                    case "organizationalunit": return AdClass.OrganizationalUnit;
                    case "computer": return AdClass.Computer;
                    case "container": return AdClass.Container;
                    default: return AdClass.Unknown; //podminka
                }
            }
        }

        /// <summary>
        /// The text after the last dash of the SID is parsed, so "S-1-5-21-1-2-3-1105" gives 1105.
        /// Text that fails to parse as an int gives 0.
        /// </summary>
        public int RID
        {
            get
            {
                int value = 0;
                int.TryParse(SID.Substring(SID.LastIndexOf('-') + 1), out value);
                return value;
            }
        }

        public string[] PersonNamePattern
        {
            get
            {
                if (_PersonNamePattern == null) _PersonNamePattern = Db.GetPersonNamePattern();
                return _PersonNamePattern;
            }
        }

        public string SID
        {
            get
            {
                if (_SID == null) _SID = SidToString(Properties["objectSid"].Value);
                return _SID;
            }
        }
        public string DistinguishedName
        {
            get
            {
                if (_DN == null) _DN = Properties["distinguishedName"].Value.ToString();
                return _DN;
            }
        }

        /// <summary>        /// 
        /// Zjisteni, zda je adresar platny
        /// </summary>
        /// <returns></returns>
        public bool IsResolvableObject
        {
            // Requires the "S-1-5-21-" prefix and exactly seven dashes, as in
            // "S-1-5-21-1-2-3-500". Well-known SIDs such as "S-1-5-32-544" fail the prefix test.
            get
            {
                if(!SID.StartsWith("S-1-5-21-")) return false;
                int chCount = 0;
                string SIDText = SID;
                for (int i = 0; i < SIDText.Length; i++)
                    if (SIDText[i] == '-') chCount++;

                if (chCount != 7)
                    return false;
                return true;
            }
        }

        public bool AccountIsDisabled
        {
            get
            {
                bool accountDisabled = false;
                try
                {
                    // A missing attribute or a non-int value throws, and the account is then
                    // reported as enabled.
                    accountDisabled = ((int)Properties["userAccountControl"].Value & 0x2) == 0x2;
                }
                catch (System.Exception)
                {
                    Log("Getting userAccountControl value failed.");
                }
                Log($"accountDisabled={accountDisabled}");
                return accountDisabled;
            }
        }

        /// <summary>
        /// The base parent is disposed once its Path has been read. Each call therefore builds a
        /// new AdObject, which the caller owns.
        /// </summary>
        public AdObject Parent
        {
            get
            {
                using (DirectoryEntry parent = base.Parent)
                {
                    return parent == null ? null : 
                        new AdObject(parent.Path, AD.UserName, AD.UserPswd);
                }
            }
        }

        /// <summary>
        /// Computed once and cached, and a result of 0 is cached too. Any exception from the
        /// language branch falls through to the CountryCode branch. For example, a null
        /// PreferredLanguage reaching the default case makes CultureInfo throw
        /// ArgumentNullException, which the outer catch handles.
        /// </summary>
        public int LCID
        {
            get
            {
                if (_Lcid >= 0) return _Lcid;
                CountryCode = AD.ParamIntOrNull(this, "CountryCode");

                try
                {
                    PreferredLanguage = AD.GetInfoEx(this, "preferredLanguage");
                    switch (PreferredLanguage)
                    {
                        case "bg": _Lcid = 1026; break;
                        case "cs": _Lcid = 1029; break;
                        case "de": _Lcid = 1031; break;
                        case "en": _Lcid = 1033; break;
                        case "es": _Lcid = 1034; break;
                        case "fr": _Lcid = 1036; break;
                        case "hu": _Lcid = 1038; break;
                        case "it": _Lcid = 1040; break;
                        case "nl": _Lcid = 1043; break;
                        case "pl": _Lcid = 1045; break;
                        case "ro": _Lcid = 1048; break;
                        case "ru": _Lcid = 1049; break;
                        case "hr": _Lcid = 1050; break;
                        case "sk": _Lcid = 1051; break;
                        case "pt": _Lcid = 2070; break;
                        case "sr": _Lcid = 9242; break;
                        default:
                            // Add new culture mapping based on the AM languages, which are not covered by the case above. 
                            _Lcid = TryGetLcidFromCulture();
                            break;
                    }

                    Log("GetInfoEx succeded...");
                }
                catch (System.Exception)
                {
                    Log("GetInfoEx failed, trying CountryCode...");
                    // neni atribut preferredLanguage, zkusim CountryCode.
                    if (CountryCode as int? != null)
                    {
                        switch ((int)CountryCode) //http://support.microsoft.com/kb/193689
                        {
                            case 100: _Lcid = 1026; break; // bulgarian
                            case 203: _Lcid = 1029; break; // czech
                            case 276: _Lcid = 1031; break; // german
                            case 840: _Lcid = 1033; break; // english united states
                            case 826: _Lcid = 1033; break; // english united kingdom
                            case 724: _Lcid = 1034; break; // spanish
                            case 250: _Lcid = 1036; break; // french
                            case 348: _Lcid = 1038; break; // hungarian
                            case 380: _Lcid = 1040; break; // italian - MSFT nesprávně uvádí Itálii (486) jako italštinu, ale je to Francie
                            case 528: _Lcid = 1043; break; // dutch
                            case 616: _Lcid = 1045; break; // polish
                            case 642: _Lcid = 1048; break; // romanian
                            case 643: _Lcid = 1049; break; // russian
                            case 191: _Lcid = 1050; break; // croatian
                            case 703: _Lcid = 1051; break; // slovak
                            case 620: _Lcid = 2070; break; // portuguese
                            case 688: _Lcid = 9242; break; // serbian (latin)
                            default: _Lcid = 0 /*0x409*/; break;
                        }
                    }
                    else _Lcid = 0 /*0x409*/;
                }
                Log($"_Lcid={_Lcid}");
                return _Lcid;
            }
        }
        /// <summary>
        /// Tries to get LCID from culture info using PreferredLanguage (value returned from LDAP).
        /// </summary>
        /// <returns>LCID value if culture was found otherwise 0</returns>
        private int TryGetLcidFromCulture()
        {
            try
            {
                CultureInfo culture = new CultureInfo(PreferredLanguage);
                return culture.LCID == 4096 /* LOCALE_CUSTOM_UNSPECIFIED */ ? 0 : culture.LCID;
            }
            catch (CultureNotFoundException)
            {
                return 0;
            }
        }

        public byte[] Portrait
        {
            get
            {
                // The flag caches a null result as well, so an object without a photo is read only
                // once.
                if (_portraitTried == true) return _Portrait.Portrait;
                try
                {
                    // thumbnailPhoto takes precedence over jpegPhoto. Indexing an empty value
                    // collection throws, and that counts as no photo.
                    _Portrait.Portrait = Properties["thumbnailPhoto"][0] as byte[];
                }
                catch (System.Exception)
                {
                    _Portrait.Portrait = null;
                }
                if (_Portrait.Portrait == null)
                {
                    try
                    {
                        _Portrait.Portrait = Properties["jpegPhoto"][0] as byte[];
                    }
                    catch (System.Exception)
                    {
                        _Portrait.Portrait = null;
                    }
                }
                _portraitTried = true;
                return _Portrait.Portrait;
            }
        }
        public string PortraitHash
        {
            get
            {
                // Does not load the portrait itself, and the Portrait getter is the only place
                // here that fills _Portrait.
                return _Portrait?.Hash; 
            }
        }

        public string PersonName
        {
            get
            {
                string value = string.Empty;
                // Attribute values are joined with single spaces, and missing attributes are
                // skipped. With the pattern ["givenName","sn"] and values "X" and "Y", the result
                // is "X Y". If givenName is missing, the result is "Y".
                foreach (string name in PersonNamePattern)
                {
                    try
                    {
                        string namePart = Properties[name].Value.ToString();
                        if (value.Length > 0) value += " "; //mezera
                        value += namePart;
                    }
                    catch (System.Exception)
                    {
                    }
                }
                return value;
            }
        }

        #region methods
        /// <summary>
        /// Byte 0 is the revision, and bytes 2–7 form a big-endian authority. Each later 4-byte
        /// group is a little-endian subauthority. The loop runs to the end of the array and does
        /// not read the count in byte 1.
        /// </summary>
        static string SidToString(object obj)
        {
            byte[] octets;
            string result = "";

            octets = (byte[])obj;
            
            // Add 'S' prefix and revision number to the string.
            result = "S-" + octets[0].ToString();

            // Bytes 2-7 are the authority -- can just copy
            long MAXVALUE = 256;
            long value = 0;

            for (int i = 2; i <= 7; i++)
            {
                value = value * MAXVALUE + octets[i];
            }
            result += "-" + value.ToString();


            // Byte 1 is the number of sub authorities.
            // Each authority is four bytes long.
            for (int i = 8; i < octets.Length; i += 4)
            {
                value = 0;
                // The bytes are read from highest to lowest index, so the group 15 00 00 00 gives
                // 21.
                for (int j = 3; j >= 0; j--)
                {
                    value = value * MAXVALUE + octets[i + j];
                }
                result += "-" + value.ToString();
            }
            return result;
        }

        static void Log(string text, params object[] args)
        {
            Program.Log(text, args);
        }

        static void Log(string text)
        {
            Program.Log(text);
        }

        #endregion

        /// <summary>
        /// These values are separate from the numbering of AM.Class, and Class maps schema names
        /// onto them.
        /// </summary>
        public enum AdClass
        {
            User = 0,
            Group = 1,
            ForeignSecurityPrincipal = 2,
            Container = 3,
            OrganizationalUnit = 4,
            Computer = 5,
            Unknown = 6
        }
    }   
}
