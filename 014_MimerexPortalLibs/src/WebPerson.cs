/*
 * Authenticates portal people against tPerson and returns their person ID, with UserNotAuthorized
 * (0) meaning failure. App accounts are checked by login, SHA-1 password hash and password age.
 * Other users are resolved from a domain login through ftPersonFromLogin. AD-backed accounts are
 * verified by binding to LDAP with the supplied credentials. Every database method runs on the
 * caller's connection and transaction, and the static constructor must register code pages before
 * CalculateSha1 can encode with code page 1250.
 */
using System;
using System.Linq;
using System.Text;
using System.DirectoryServices;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Mimerex.Global;
using Microsoft.Data.SqlClient;

namespace Mimerex.PortalLibs
{
    public class WebPerson : Person
    {
        public const int UserNotAuthorized = 0;
        public const int UserHasToChangePassword = -1;

        // .NET serves code page 1250 (CalculateSha1) only once the code-pages provider is registered.
        static WebPerson()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Returns the person ID only when an active app account matches the login
        /// case-insensitively, its password hash matches, and its password has not expired. Any
        /// failed step yields UserNotAuthorized, and only the first matching row is considered.
        /// </summary>
        public static int AuthorizeApp(SqlConnection con, SqlTransaction trans, string login, string password)
        {
            string sql = "SELECT iPersonId from tPerson where LOWER(sPersonLogin) = LOWER(@login) and App = 1 and bPersonAccountDisabled = 0 and dPersonRemoved is null";
            using (SqlCommand cmd = new SqlCommand(sql, con, trans))
            {
                cmd.Parameters.Add("@login", System.Data.SqlDbType.NVarChar, 255).Value = login;
                using (SqlDataReader drd = cmd.ExecuteReader())
                {
                    if (drd.Read())
                    {
                        // The "as int?" pattern turns DBNull into null instead of throwing.
                        int? PersonId = drd["iPersonId"] as int?;
                        // Closed before CheckPassword and IsPasswordExpired send commands on the
                        // same connection, which a connection without multiple active result sets
                        // rejects while a reader is still open.
                        drd.Close();
                        if (PersonId != null)
                        {
                            if (CheckPassword(PersonId.Value, password, con, trans))
                            {
                                if (!IsPasswordExpired(PersonId.Value, con, trans))
                                    return PersonId.Value;
                            }
                        }
                    }
                    return UserNotAuthorized;
                }
            }
        }

        /// <summary>
        /// Excludes disabled, guest and app accounts. Zero rows give UserNotAuthorized with AdUser
        /// false, and exactly one row gives its id, with AdUser true when it has an AD GUID. Two or
        /// more rows also give UserNotAuthorized, but AdUser keeps the value set from the first
        /// row.
        /// </summary>
        public static int AuthorizeUser(SqlConnection con, SqlTransaction trans, string nameWithDomain, out bool AdUser)
        {
            string sql = @"
SELECT PFL.id, PFL.AdGuid
FROM dbo.ftPersonFromLogin(@UserWithLogin) PFL
JOIN tPerson p on PFL.id = p.iPersonId
WHERE ISNULL(PFL.AccountDisabled,0) = 0
AND ISNULL(PFL.Guest,0) = 0 AND p.App = 0";
            using (SqlCommand cmd = new SqlCommand(sql, con, trans))
            {
                // The login is lowercased here before it reaches the SQL function, and it is cut
                // to the 255-character parameter size.
                cmd.Parameters.Add("@UserWithLogin", System.Data.SqlDbType.NVarChar, 255).Value = nameWithDomain.ToLower();
                using (SqlDataReader drd = cmd.ExecuteReader())
                {
                    int personId = UserNotAuthorized;
                    AdUser = false;
                    if (drd.Read())
                    {
                        personId = (int)drd["id"];
                        AdUser = drd["AdGuid"] != DBNull.Value;
                    }
                    if (drd.Read())//sme case insesitive, viac zaznamov je znamienko/chyba 
                        return UserNotAuthorized;
                    return personId;
                }
            }
        }

        /// <summary>
        /// Hashes the password and counts rows with that id, hash and no AD GUID, so AD-backed
        /// accounts never pass here. It returns true only for exactly one match. A null password is
        /// sent as NULL, and under SQL Server's default ANSI_NULLS setting "= NULL" matches no row.
        /// </summary>
        public static bool CheckPassword(int personId, string password, SqlConnection con, SqlTransaction trans)
        {
            string sql = @"
                SELECT count(iPersonId) cnt
                FROM tPerson
                WHERE iPersonId = @id 
                AND sPersonPswd = @UserPassword 
                AND sPersonAdGuid IS NULL";
            using (SqlCommand cmd = new SqlCommand(sql, con, trans))
            {
                cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = personId;
                SqlParameter p = cmd.Parameters.Add("@UserPassword", System.Data.SqlDbType.NVarChar, 255);
                if (password == null)
                    p.Value = DBNull.Value;
                else
                    p.Value = CalculateSha1(password);
                object o = cmd.ExecuteScalar();
                if (o is int)
                    return (int)o == 1;
            }
            return false;
        }

        /// <summary>
        /// A missing PasswordMaximumAgeDays row, a NULL value or 0 disables expiry. Otherwise only
        /// the newest history row counts: with 90, the password is expired once the UTC now is past
        /// SinceDate plus 90 days. A person with no history rows gets a null scalar and is reported
        /// as not expired.
        /// </summary>
        public static bool IsPasswordExpired(int personId, SqlConnection con, SqlTransaction trans)
        {
            int maxAge = 0;
            using (SqlCommand cmd = new SqlCommand("SELECT ISNULL(iPropertyValue, 0) FROM tProperty WHERE sProperty='PasswordMaximumAgeDays'", con, trans))
            {
                // A missing row makes ExecuteScalar return null, and a non-int result also becomes
                // null; both fall back to 0.
                maxAge = cmd.ExecuteScalar() as int? ?? 0;
            }
            if (maxAge > 0)
            {
                string sql = @"select top 1 case when GETUTCDATE() > dateadd(day, @maxAge, SinceDate) then 1 else 0 end expired 
                        from PersonPasswordHistory where PersonId = @personId order by SinceDate desc";
                using (SqlCommand cmd = new SqlCommand(sql, con, trans))
                {
                    cmd.Parameters.Add("@maxAge", System.Data.SqlDbType.Int).Value = maxAge;
                    cmd.Parameters.Add("@personId", System.Data.SqlDbType.Int).Value = personId;
                    return cmd.ExecuteScalar() as int? == 1;
                }
            }

            return false;
        }

        /// <summary>
        /// Encodes the text with code page 1250, hashes it with SHA-1, and drops the dashes from
        /// BitConverter's output. A result like "AB-CD-…" becomes 40 uppercase hex characters, the
        /// form compared against sPersonPswd.
        /// </summary>
        public static string CalculateSha1(string text)
        {
            // SQL Server uses WI1250 Latin charset, not UTF-8,	so that it can handle special EU language characters (ä,á,č,ď,ľ... )
            // (http://www.microsoft.com/en-us/download/details.aspx?id=23420)
            var textAsByteArray = Encoding.GetEncoding(1250).GetBytes(text);
            return BitConverter.ToString(SHA1.Create().ComputeHash(textAsByteArray)).Replace("-", "");
        }

        //Verifies the password of the user against AD, returns false if authentication failed
        public static bool AuthenticateWithAD(int PersonId, string password, SqlConnection connection, SqlTransaction transaction)
        {
            string connectionPath = "";

            string userPrincipalName;
            string samAccountName;

            using (SqlCommand cmd = new SqlCommand("SELECT sPersonAdPath, sPersonLogin, SamAccountName FROM tPerson WHERE iPersonId = @PersonId", connection, transaction))
            {
                cmd.Parameters.AddWithValue("@PersonId", PersonId);
                using (SqlDataReader sqlReader = cmd.ExecuteReader())
                {
                    if (sqlReader.Read())
                    {
                        if (sqlReader["sPersonAdPath"] != DBNull.Value)
                        {
                            connectionPath = (string)sqlReader["sPersonAdPath"];
                        }

                        userPrincipalName = sqlReader["sPersonLogin"] == DBNull.Value ? null : sqlReader["sPersonLogin"].ToString();
                        samAccountName = sqlReader["SamAccountName"] == DBNull.Value ? null : sqlReader["SamAccountName"].ToString();
                    }
                    else
                        throw new Exception("User " + PersonId.ToString() + " not found i DB.");
                }
            }

            string LoginWithDomain = "";
            // idx > 0 takes the text before the first '/', so a path starting with '/' or having
            // no slash adds no DC components and the LdapServer value is used as it stands.
            int idx = connectionPath.IndexOf('/');
            if (idx > 0)//user has (AC) domain in path
            {
                LoginWithDomain = connectionPath.Substring(0, idx);
            }

            string[] DcS = LoginWithDomain.Split('.');

            string LdapServer = "";
            using (SqlCommand cmd = new SqlCommand("SELECT ISNULL((SELECT TOP 1 sPropertyValue FROM tProperty WHERE sProperty='Authentication.LdapServer'), 'LDAP://')", connection, transaction))
            {
                LdapServer = (string)cmd.ExecuteScalar();
            }
            StringBuilder DCpath = new StringBuilder();
            bool first = true;

            if (!string.IsNullOrEmpty(LdapServer))
            {
                if (LoginWithDomain.Length > 0)//prefix will be domain path, otherwise will be LdapServer
                {
                    foreach (var dc in DcS)
                    {
                        if (!first)
                            DCpath.Append(",DC=");
                        else
                            DCpath.Append("DC=");
                        DCpath.Append(dc);

                        first = false;
                    }
                    if (LdapServer[LdapServer.Length - 1] != '/')
                        LdapServer += "/";
                    LdapServer += DCpath.ToString();
                }
                try //domain exists
                {
                    using DirectoryEntry searchRoot = new DirectoryEntry(LdapServer, userPrincipalName ?? samAccountName, password);
                    // DirectoryEntry binds lazily, so reading NativeObject forces the bind now.
                    // Bad credentials then surface as a COMException, which the catch below turns
                    // into false.
                    _ = searchRoot.NativeObject; //tests authentization when connecting on LdapServer
                    using var searcher = new DirectorySearcher(searchRoot);

                    // The filter is built from the same identity used for the bind: the UPN when
                    // present, otherwise the SAM name without any "DOMAIN\" prefix, both escaped
                    // before concatenation.
                    if (string.IsNullOrEmpty(userPrincipalName))
                    {
                        searcher.Filter = "(sAMAccountName=" + EscapeLdapFilterValue(StripDomain(samAccountName)) + ")";
                    }
                    else
                    {
                        searcher.Filter = "(userPrincipalName=" + EscapeLdapFilterValue(userPrincipalName) + ")";
                    }
                    searcher.PropertiesToLoad.Add("cn");
                    // True only when the bound session can find a matching account entry.
                    return searcher.FindOne() != null;
                }
                catch (COMException) //wrong user or password 
                { }
            }
            return false;
        }

        protected static string StripDomain(string LoginWDomain)
        {
            if (string.IsNullOrWhiteSpace(LoginWDomain))
                return LoginWDomain;
            int adDomainIdx = LoginWDomain.IndexOf('\\');
            if (adDomainIdx < 0)
                return LoginWDomain;
            return LoginWDomain.Substring(adDomainIdx + 1);
        }

        /// <summary>
        /// Replaces the five special filter characters with a backslash and their two-digit hex
        /// code, so "a*b" becomes "a\2ab". Null or empty input is returned as is.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }
    }
}
