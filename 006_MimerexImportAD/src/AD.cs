/*
 * Reads Active Directory objects over LDAP and turns their attribute values into strings, numbers,
 * dates or DBNull for the import. Every connection opened here passes the static UserName and
 * UserPswd, so those must be set before any lookup. The server used is the object's
 * HostnameWithPort when present, otherwise the DNS domain name built from its DC= components.
 * ParamStringOrNull picks a conversion from the attribute's schema syntax, which
 * GetAttributeMSyntax fetches from the schema naming context and caches per attribute name;
 * NetBIOS names are cached the same way for one domain at a time. GetGroupMembers and
 * SearchObjects return ADsPath strings that callers reopen as AdObject.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
namespace Mimerex.ImportAD
{
    class AD
    {
        public enum ImportType { Group = 0, Ou = 1, Dc = 2, User = 3, Computer = 4, Invalid = 5};
        /// <summary>
        /// Values equal the schema's oMSyntax numbers, so the integer read from an attributeSchema
        /// entry casts straight into this enum; numbers not listed become Unknown.
        /// ParamStringOrNull gives only OctetString and LargeInteger special handling, and every
        /// other member converts like Unknown.
        /// </summary>
        private enum MSyntax
        {
            Unknown = 0,
            OctetString = 4,
            UtcTimeString = 23,
            GeneralizedTimeString = 24,
            UnicodeString = 64,
            LargeInteger = 65,
            DistinguishedName = 127
        };
        /// <summary>
        /// Credentials for every AdObject this class opens itself (RootDSE, partitions, schema);
        /// they are read at call time, so they must be set before the first lookup.
        /// </summary>
        public static string UserName = null;
        public static string UserPswd = null;
        public static string DateTimeFormat = null;
        /// <summary>
        /// Starts as Invalid; Admin compares it with Ou to decide whether group members outside the
        /// imported OU are filtered out.
        /// </summary>
        public static ImportType SelectedPathType = ImportType.Invalid;

        /// <summary>
        /// Single-entry cache pairing a DNS domain name (Item1) with its NetBIOS name (Item2); a
        /// lookup for another domain replaces it, and failed lookups leave it unchanged.
        /// </summary>
        private static Tuple<string, string> NetBiosNameCache = new Tuple<string, string>(string.Empty, string.Empty);
        /// <summary>
        /// Turns a distinguished name into canonical form: DC= values joined with dots in their
        /// original order, then CN= and OU= values each prepended as "/value", which reverses their
        /// order. For "CN=Srv1,OU=Servers,DC=a,DC=b" the result is "a.b/Servers/Srv1". Parts
        /// shorter than three characters and any other attribute type are dropped.
        /// </summary>
        public static string DNtoPath(string DN)
        {
            var res = "";
            var suffixRes = "";
            // An escaped comma is swapped for U+FFFF so Split does not break the value apart, and
            // is turned back into a plain comma at the end, so the result carries "," without its
            // backslash.
            var parts = DN.Replace(@"\,", "\uFFFF")
                          .Split(',');
            foreach (var p in parts)
            {
                if (p.Trim().Length < 3)
                    continue;

                // The prefix test ignores case, while the value after it keeps its original case.
                var b = p.Trim().ToLower().Substring(0, 3);
                if (b == "dc=")
                {
                    if (res.Length > 0)
                    {
                        res += "." + p.Trim().Substring(3);    
                    }
                    else
                    {
                        res = p.Trim().Substring(3);
                    }
                }
                else if (b == "cn=")
                {
                    suffixRes = "/" + p.Trim().Substring(3) + suffixRes;
                }
                else if (b == "ou=")
                {
                    suffixRes = "/" + p.Trim().Substring(3) + suffixRes;
                }

            }
            // Domain goes first, then the container chain from the top down.
            res += suffixRes;

            res = res.Replace("\uFFFF", ",");
            return res;
        }

        /// <summary>
        /// Builds the textual SID from its binary form: byte 0 is the revision, bytes 2 to 7 the
        /// identifier authority, and each following 4-byte group a sub-authority. Byte 1, the
        /// sub-authority count, is not read; the array length alone decides how many groups are
        /// printed, so it must be 8 plus a multiple of four. Bytes 1,1,0,0,0,0,0,5,32,0,0,0 give
        /// "S-1-5-32". The cast throws if the value is not a byte array.
        /// </summary>
        public static string SidToString(object obj)
        {
            var arrbyte = (byte[])obj;
            var strSID = "";

            /* parse the bits */
            strSID = "S-" + arrbyte[0].ToString();

            Int64 ia = 0;
            // The six authority bytes are accumulated most significant first, so 0,0,0,0,0,5 gives
            // 5.
            for (int i = 2; i <= 7; i++) {
                ia *= 256;
                ia += arrbyte[i];
            }
            strSID += "-" + ia.ToString();

            //------ sub authority entries (32-bit integers)
            for (int i = 8; i < arrbyte.Length; i += 4) {
                ia = 0;
                // Each sub-authority is read little-endian by walking from the highest index down:
                // bytes 32,0,0,0 give 32 and 0,1,0,0 give 256.
                for (int ii = 3; ii >= 0; ii += -1) {
                    ia *= 256;
                    ia += arrbyte[i + ii];
                }
                strSID += "-" + ia.ToString();
            }
            return strSID;
        }

        public static string CorrectLdapString(string str)
        {
            return str.Replace("/", @"\/");
        }

        /// <summary>
        /// Resolves the NetBIOS name of the object's DNS domain: reads configurationNamingContext
        /// from RootDSE, opens the Partitions container beneath it, and searches one level for the
        /// crossRef whose dnsRoot equals the DNS name and which has a netBIOSName. Returns the
        /// cached value when the DNS name matches it, and an empty string when no crossRef is
        /// found; only successful lookups are cached.
        /// </summary>
        public static string GetNetbiosDomainName(AdObject de)
        {
            string domainCanonFormat = GetFQDN(de);
            if (domainCanonFormat == NetBiosNameCache.Item1)
            {
                return NetBiosNameCache.Item2;
            }
            Log("DnsDomainName = {0}", domainCanonFormat);

            Log("Connecting to RootDSE");
            string netbiosDomainName = string.Empty;
            // A known host and port take precedence; otherwise the DNS domain name itself is the
            // server to bind to.
            var domainHost = de.HostnameWithPort != null ? de.HostnameWithPort : domainCanonFormat;
            AdObject rootDSE = new AdObject("LDAP://" + domainHost + "/RootDSE", UserName, UserPswd);
            Log("Connected to RootDSE");
            string configurationNamingContext = rootDSE.Properties["configurationNamingContext"][0].ToString();
            Log("ConfigurationNamingContext={0}", configurationNamingContext);
            AdObject configNC = new AdObject(
                "LDAP://" + domainHost +
                "/cn=Partitions," + configurationNamingContext,
                UserName, UserPswd);
            Log("Connected to Partitions, starting DS...");
            DirectorySearcher cfgSearcher = new DirectorySearcher(configNC);
            cfgSearcher.SearchScope = SearchScope.OneLevel;
            cfgSearcher.PropertiesToLoad.Add("netbiosname");
            cfgSearcher.Filter = string.Format("(&(objectcategory=Crossref)(dnsRoot={0})(netBIOSName=*))", domainCanonFormat);
            Log("Executing DS");
            var res = cfgSearcher.FindOne();
            if (res != null)
            {
                Log("DS result: {0}", res);
                netbiosDomainName = res.Properties["netbiosname"][0].ToString();
                Log("NetBiosDomainName = {0}", netbiosDomainName);
                if (domainCanonFormat != NetBiosNameCache.Item1)
                {
                    NetBiosNameCache = new Tuple<string, string>(domainCanonFormat, netbiosDomainName);
                }
            }
            else
            {
                Log("DS result: NULL");
            }
            return netbiosDomainName;
        }

        public static string GetFQDN(System.DirectoryServices.DirectoryEntry de, bool onlyLastLevel)
        {
            string dn = de.Path.ToLower().Contains("dc=") ? de.Path : de.Properties["DistinguishedName"].Value.ToString();
            string fqdn = "";
            foreach (string part in dn.Split(new char[] { ',', '/' }))
            {
                if (part.Length > 2 && part.ToLower().StartsWith("dc="))
                {
                    if (fqdn.Length > 0)
                    {
                        if (!onlyLastLevel)
                        {
                            fqdn += ".";
                        }
                        else
                            return fqdn;
                    }
                    fqdn += part.ToLower().Substring(3);
                }
            }
            return fqdn;
        }

        /// <summary>
        /// Full dotted name, used by the lookups here to name the domain and, when no host is
        /// known, the server.
        /// </summary>
        public static string GetFQDN(AdObject de)
        {
            return GetFQDN(de, false);
        }

        /// <summary>
        /// Returns the attribute as a string of at most 255 characters, or DBNull.Value when it is
        /// absent or null, choosing the conversion from the attribute's schema syntax via
        /// GetAttributeMSyntax. A NullReferenceException anywhere inside also yields DBNull; any
        /// other exception is rethrown wrapped, with the original as inner exception.
        /// </summary>
        public static object ParamStringOrNull(AdObject de, string paramName)
        {
            string retVal = "";

            try
            {
                // Check if instance contains the specified property (Attribute name + value pair)
                if (de.Properties[paramName] == null)
                {
                    Log("Attribute '{0}' not found in collection, returning NULL", paramName);
                    return DBNull.Value;
                }
                
                // Declared dynamic so the same value can be enumerated as bytes, passed to
                // SidToString or tested for object[] without a cast per case.
                dynamic pval = de.Properties[paramName].Value;

                Log("Attr. value: {0}", pval != null ? (object)pval : "NULL");

                if (pval == null)
                    return DBNull.Value;

                MSyntax msx = GetAttributeMSyntax(de, paramName);

                switch (msx)
                {
                    case MSyntax.OctetString:
                        // objectSid is matched case-sensitively and objectGuid case-insensitively;
                        // the GUID text comes from the object's Guid property, not from pval.
                        if (paramName == "objectSid")
                        {
                            retVal = SidToString(pval);
                        }
                        else if (paramName.ToLower() == "objectguid")
                        {
                            System.Guid guid = de.Guid;
                            retVal = guid.ToString();
                        }
                        else
                        {
                            // Other binary values become comma-separated hex without zero padding,
                            // e.g. bytes 10,255 give "0xA,0xFF".
                            foreach (var b in pval)
                            {
                                retVal += string.Format("0x{0:X},", b);
                            }
                            retVal = retVal.TrimEnd(',');
                        }
                        break;
                    case MSyntax.LargeInteger:
                        // Large integers are read as FILETIME timestamps; when that gives DBNull,
                        // its ToString is an empty string, so zero or negative values come back as
                        // "" rather than DBNull.
                        retVal = ParamDateTimeOrNullLargeInteger(de, paramName).ToString();
                        break;
                    default:
                        // Multi-valued attributes arrive as object[] and are joined with "; ";
                        // TrimEnd then strips the trailing separator, so {"a","b"} gives "a; b".
                        if (pval is object[])
                        {
                            string separedValue = "";
                            foreach (var item in pval)
                            {
                                separedValue += $"{item}; ";
                            }
                            separedValue = separedValue.TrimEnd(';', ' ');
                            retVal = separedValue;
                        }
                        else
                        {
                            retVal = pval.ToString();
                        }
                        break;
                }

                // The cap applies after conversion, so long multi-value lists and hex dumps are
                // cut mid-value.
                if (retVal != null && retVal.Length > 255)
                {
                    Log("String truncated to 255 chars");
                    retVal = retVal.Substring(0, 255);
                }

                Log("return");
                return retVal;
            }
            catch (NullReferenceException)
            {
                Log("Error geting value of param '" + paramName + "'");
                return DBNull.Value;
            }
            catch (Exception ex)
            {
                throw new Exception("Error getting AD prop syntax", ex);
            }
        }

        /// <summary>
        /// Caches schema syntax per attribute display name for the whole process, whatever domain
        /// or host the object came from. Lookups that fail with an error are not stored and are
        /// retried on the next call; a number outside MSyntax is stored as Unknown.
        /// </summary>
        private static readonly Dictionary<string, MSyntax> MsyntaxMap = new Dictionary<string, MSyntax>();
        /// <summary>
        /// Finds the attribute's oMSyntax: reads schemaNamingContext from RootDSE, then searches
        /// one level under the schema container for the attributeSchema entry whose lDAPDisplayName
        /// equals paramName. Returns Unknown when RootDSE cannot be read, no entry matches or the
        /// value is not an integer.
        /// </summary>
        private static MSyntax GetAttributeMSyntax(AdObject adObject, string paramName)
        {
            if (MsyntaxMap.TryGetValue(paramName, out MSyntax oMSyntax))
            {
                return oMSyntax;
            }
            var domainCanonFormat = GetFQDN(adObject);
            var domainHost = adObject.HostnameWithPort != null ? adObject.HostnameWithPort : domainCanonFormat;
            var rootdse = "LDAP://" + domainHost + "/RootDSE";
            string schemaPath = string.Empty;
            try
            {
                using (var rootDSE = new AdObject(rootdse, UserName, UserPswd))
                {
                    schemaPath = rootDSE.Properties["schemaNamingContext"][0].ToString();
                }
            }
            catch (DirectoryServicesCOMException ex)
            {
                Log("Error - cant't get naming context for path: " + rootdse + ". Error: " + ex.Message);
                return MSyntax.Unknown;
            }
            
            var schemaFinderDn = "LDAP://" + domainHost + "/" + schemaPath;
            Log("Trying to find schema for '" + paramName + "' in: " + schemaFinderDn);
            AdObject schemaFinder = new AdObject(schemaFinderDn, UserName, UserPswd);
            try
            { 
           
                Log("Starting DS");
                DirectorySearcher dsAdSchema = new DirectorySearcher(schemaFinder);
                try
                {
                    dsAdSchema.SearchScope = SearchScope.OneLevel;
                    dsAdSchema.PropertiesToLoad.Add("oMSyntax");
                    dsAdSchema.Filter = "(&(objectClass=attributeSchema)(lDAPDisplayName=" + paramName + "))";
                    SearchResult schemaSR = dsAdSchema.FindOne();
                    if (schemaSR == null)
                    {
                        Log("DS returned NULL");
                        return MSyntax.Unknown;
                    }
                    Log("DS returned path: " + schemaSR.Path);
                    var s = schemaSR.Properties["oMSyntax"][0].ToString();
                    int i;
                    if (!int.TryParse(s, out i))
                    {
                        Log("Error - cant't convert oMSyntax='" + s + "' to INT");
                        return MSyntax.Unknown;
                    }
                    Log($"oMSyntax['{paramName}'] => {i}");
                    MSyntax res;
                    // Undefined numbers map to Unknown, so the cached value and the logged name
                    // are always a listed member.
                    if (!Enum.IsDefined(typeof(MSyntax), i))
                    {
                        res = MSyntax.Unknown;
                    }
                    else
                        res = (MSyntax)i;
                    Log("Translated msx: " + Enum.GetName(typeof(MSyntax), res));
                    MsyntaxMap[paramName] = res;
                    return res;
                }
                finally
                {
                    // Searcher and schema container are disposed on every exit, including the
                    // early Unknown returns.
                    dsAdSchema?.Dispose();
                }
            }
            finally
            {
                schemaFinder?.Dispose();
            }
        }

        /// <summary>
        /// Same conversion as ParamStringOrNull with DBNull turned into an empty string; exceptions
        /// other than NullReferenceException still propagate.
        /// </summary>
        public static string ParamStringOrEmpty(AdObject de, string paramName)
        {
            object val = ParamStringOrNull(de, paramName);
            if (val != DBNull.Value)
                return val.ToString();
            else
                return "";
        }

        /// <summary>
        /// Parses the property's Value text as an int with the current culture; a missing property,
        /// a null value or unparseable text all give DBNull.Value through the catch.
        /// </summary>
        public static object ParamIntOrNull(DirectoryEntry de, string paramName)
        {
            try
            {
                return int.Parse(de.Properties[paramName].Value.ToString());
            }
            catch (Exception)
            {
                return DBNull.Value;
            }
        }

        /// <summary>
        /// Same pattern for double, parsed with the current culture, so the decimal separator
        /// depends on machine settings.
        /// </summary>
        public static object ParamFloatOrNull(DirectoryEntry de, string paramName)
        {
            try
            {
                return Double.Parse(de.Properties[paramName].Value.ToString());
            }
            catch (Exception)
            {
                return DBNull.Value;
            }
        }

        /// <summary>
        /// Accepts only integer text 0 or 1, giving false or true; other numbers such as 2, text
        /// like "TRUE", and missing values give DBNull.Value.
        /// </summary>
        public static object ParamBoolOrNull(DirectoryEntry de, string paramName)
        {
            int val = 0;
            
            try
            {
                val = int.Parse(de.Properties[paramName].Value.ToString());

                if (val == 1 || val == 0)
                    return val == 1;
                else
                    return DBNull.Value;
            }
            catch (Exception)
            {
                return DBNull.Value;
            }
        }

        /// <summary>
        /// With a format the text must match it exactly under the invariant culture; without one
        /// DateTime.Parse uses the current culture. Any failure, including a missing value, gives
        /// DBNull.Value.
        /// </summary>
        public static object ParamDateTimeOrNull(DirectoryEntry de, string paramName, string dateTimeFormat = null)
        {
            try
            {
                if (dateTimeFormat != null)
                {
                    return DateTime.ParseExact(de.Properties[paramName].Value.ToString(), dateTimeFormat, CultureInfo.InvariantCulture);
                }
                else
                {
                    return DateTime.Parse(de.Properties[paramName].Value.ToString());
                }
            }
            catch (Exception)
            {
                return DBNull.Value;
            }
        }

        /// <summary>
        /// Returns a formatted date string, not a DateTime: the text is parsed with the current
        /// culture in both branches and printed with dateFormat, or with the culture's short date
        /// pattern "d" when none is given.
        /// </summary>
        public static object ParamDateOrNull(DirectoryEntry de, string paramName, string dateFormat = null)
        {
            try
            {
                if (dateFormat != null)
                {
                    DateTime dt = DateTime.Parse(de.Properties[paramName].Value.ToString());
                    return dt.ToString(dateFormat);
                }
                else
                {
                    DateTime dt = DateTime.Parse(de.Properties[paramName].Value.ToString());
                    return dt.ToString("d");
                }
            }
            catch (Exception)
            {
                return DBNull.Value;
            }
        }

        /// <summary>
        /// Reads the large integer as a FILETIME count of 100-nanosecond ticks since 1601 UTC and
        /// returns a UTC DateTime. Zero and negative values give DBNull.Value, and values past
        /// DateTime.MaxValue make FromFileTimeUtc throw, which the catch also turns into
        /// DBNull.Value.
        /// </summary>
        public static object ParamDateTimeOrNullLargeInteger(DirectoryEntry de, string paramName)
        {
            try
            {
                
                var lintValue = ConvertADSLargeIntegerToInt64(de.Properties[paramName].Value);

                if (lintValue > 0)
                {
                    return DateTime.FromFileTimeUtc(lintValue);
                }
                else
                {
                    return DBNull.Value;
                }
            }
            catch (Exception)
            {
                return DBNull.Value;
            }
        }

        /// <summary>
        /// Combines the HighPart and LowPart of a COM large integer object. LowPart is treated as
        /// unsigned, so a negative low part does not lower the result; for example high 1 with
        /// low -1 gives 8589934591.
        /// </summary>
        public static long ConvertADSLargeIntegerToInt64(object adsLargeInteger)
        {
            // Both halves are read as late-bound properties through reflection; an object without
            // HighPart or LowPart throws, which ParamDateTimeOrNullLargeInteger catches.
            Int32 HighPart = (Int32)adsLargeInteger.GetType().InvokeMember(
                "HighPart",
                System.Reflection.BindingFlags.GetProperty,
                null,
                adsLargeInteger,
                null);

            Int32 LowPart = (Int32)adsLargeInteger.GetType().InvokeMember(
                "LowPart",
                System.Reflection.BindingFlags.GetProperty,
                null,
                adsLargeInteger,
                null);

            return ((Int64)HighPart << 32) + (UInt32)LowPart;
        }

        /// <summary>
        /// Returns the first value as a byte array, null when that value has another type, and
        /// DBNull.Value when reading it throws.
        /// </summary>
        public static object ParamImgOrNull(DirectoryEntry de, string paramName)
        {
            try
            {
                return de.Properties[paramName][0] as byte[];
            }
            catch (Exception)
            {

                return DBNull.Value;
            }
        }

        /// <summary>
        /// Calls the ADSI GetInfoEx method to load just this attribute into the object's property
        /// cache, then Get to read it back as text. Throws if the attribute has no value.
        /// </summary>
        public static string GetInfoEx(DirectoryEntry de, string attribute)
        {
            de.Invoke("GetInfoEx", new object[] { new object[] { attribute }, 0 });
            return de.Invoke("Get", new object[] { attribute }).ToString();
        }

        public static int GetSinkLevel(DirectoryEntry de)
        {
            int retValue = 0;
            while (!de.Path.Substring(de.Path.LastIndexOf('/') + 1).ToLower().StartsWith("dc="))
            {
                retValue++;
                de = de.Parent;
            }
            return retValue;
        }

        /// <summary>
        /// Drops the final '-' component, e.g. "S-1-5-21-1-2-3-1105" gives "S-1-5-21-1-2-3". The
        /// input must contain at least one '-'.
        /// </summary>
        public static string DomainSidFromObjectSid(string sid)
        {
            return sid.Substring(0, sid.LastIndexOf('-'));
        }

        /// <summary>
        /// Walks up through Parent until the distinguishedName starts with "dc=", the first
        /// ancestor whose leading component is a domain component, and returns its path. Parents
        /// are read through ParamStringOrEmpty, which runs the schema-syntax lookup for
        /// distinguishedName once and then uses the cache. Admin uses the result as the search base
        /// for primary-group members.
        /// </summary>
        public static string GetAdRootPath(AdObject obj)
        {
            AdObject adObj = obj;
            string distinguishedName = obj.Properties["distinguishedName"].Value.ToString();
            while (!distinguishedName.ToLower().StartsWith("dc="))
            {
                adObj = adObj.Parent;
                distinguishedName = ParamStringOrEmpty(adObj, "distinguishedName");
            }
            return adObj.Path;
        }

        /// <summary>
        /// Same walk as GetAdRootPath, but returns the object and reads each parent's
        /// distinguishedName directly, without the schema lookup.
        /// </summary>
        public static AdObject GetAdRoot(AdObject obj)
        {
            AdObject adObj = obj;
            string distinguishedName = obj.Properties["distinguishedName"].Value.ToString();
            while (!distinguishedName.ToLower().StartsWith("dc="))
            {
                adObj = adObj.Parent;
                distinguishedName = adObj.Properties["distinguishedName"].Value.ToString();
            }
            return adObj;
        }

        public static List<string> SearchObjects(AdObject adObj, string filter)
        {
            List<string> retList = new List<string>();
            using (DirectorySearcher ds = new DirectorySearcher(adObj, filter))
            {
                // Setting a page size turns on paged search, so result sets larger than the
                // server's per-query limit still come back in full, in pages of up to 1000.
                ds.PageSize = 1000;
                Log("Starting directory searcher...");
                foreach (SearchResult sr in ds.FindAll())
                {
                    // Only each result's ADsPath is kept; callers reopen the objects they need.
                    retList.Add(sr.Path);
                }
            }
            return retList;
        }

        public static List<string> GetGroupMembers(AdObject group)
        {
            List<string> retList = new List<string>();
            using (DirectorySearcher ds = new DirectorySearcher(group))
            {
                ds.Filter = "(objectClass=*)";
                uint itemCount = 1000;
                uint rangeLow = 0;
                uint rangeHigh = (itemCount - 1) + rangeLow;
                bool rangeUpperWildcard = false;
                bool finished = false;
                Log("Starting directory searcher (DS)...");
                do
                {
                    string propertyQuery;
                    if (!rangeUpperWildcard)
                    {
                        propertyQuery = string.Format("member;range={0}-{1}", rangeLow, rangeHigh);
                    }
                    else
                    {
                        propertyQuery = string.Format("member;range={0}-*", rangeLow);
                    }

                    ds.PropertiesToLoad.Clear();
                    ds.PropertiesToLoad.Add(propertyQuery);
                    var res0 = ds.FindOne();

                    // The loop advances while each exact "low-high" name comes back. When it does
                    // not, the same low bound is requested again as "low-*"; a hit ends the loop
                    // after its values are added, and a second miss ends it with nothing more. If
                    // the server labels a group's last chunk "1000-*", requests go 0-999,
                    // 1000-1999 (miss), 1000-*; for an empty group, 0-999 and 0-* both miss.
                    if (res0.Properties.Contains(propertyQuery))
                    {
                        foreach (var item in res0.Properties[propertyQuery])
                        {
                            string fullPath = "";
                            if (group.HostnameWithPort == null)
                                fullPath = "LDAP://" + CorrectLdapString(item.ToString());
                            else
                                fullPath = "LDAP://" + group.HostnameWithPort + "/" + CorrectLdapString(item.ToString());
                            Log(string.Format("DS found member: {0}", fullPath));
                            retList.Add(fullPath);
                        }
                        if (rangeUpperWildcard)
                        {
                            finished = true;
                        }
                    }
                    else
                    {
                        if (rangeUpperWildcard)
                        {
                            finished = true;
                        }
                        rangeUpperWildcard = true;
                    }
                    // The range moves forward only while requests are still bounded; once switched
                    // to "low-*", the low bound stays, so the open-ended request repeats the
                    // missed chunk.
                    if (!rangeUpperWildcard)
                    {
                        rangeLow = rangeHigh + 1;
                        rangeHigh = (itemCount - 1) + rangeLow;
                    }

                } while (!finished);
            }
            return retList;
        }

        private static void Log(string text, params object[] args)
        {
            Program.Log(text, args);
        }

        private static void Log(string text)
        {
            Program.Log(text);
        }

    }
}
