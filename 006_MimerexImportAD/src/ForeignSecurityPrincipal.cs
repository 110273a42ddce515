using System.Collections.Generic;
using System.DirectoryServices;

namespace Mimerex.ImportAD
{
    /// <summary>
    /// Resolves a foreign security principal (a group member from a trusted domain, named by its
    /// SID) to the object it stands for in its own domain.
    /// </summary>
    public static class ForeignSecurityPrincipal
    {
        public enum ResolveResult { Resolved, Skipped, NotFound, Ignored, UnknownDomain }

        /// <summary>
        /// Domains found so far, by domain SID; null for a SID no trust names.
        /// </summary>
        static readonly Dictionary<string, KnownDomain> KnownDomains = new Dictionary<string, KnownDomain>();

        public static ResolveResult Resolve(AdObject fsp, out AdObject member)
        {
            member = null;

            // Well-known principals (Everyone, Authenticated Users, ...) belong to no domain.
            if (!fsp.IsResolvableObject)
                return ResolveResult.Ignored;

            string domainSid = AD.DomainSidFromObjectSid(fsp.SID);
            if (!KnownDomains.TryGetValue(domainSid, out KnownDomain domain))
            {
                domain = FindTrustedDomain(fsp, domainSid);
                if (domain != null)
                    Db.GetTrustedDomainInfo(domain);
                KnownDomains[domainSid] = domain;
            }

            if (domain == null)
                return ResolveResult.UnknownDomain;
            if (domain.Skip)
                return ResolveResult.Skipped;

            try
            {
                var bySid = new AdObject($"LDAP://{domain.Hostname}/<SID={fsp.SID}>", AD.UserName, AD.UserPswd);
                member = new AdObject($"LDAP://{domain.Hostname}/{AD.CorrectLdapString(bySid.DistinguishedName)}", AD.UserName, AD.UserPswd);
                return ResolveResult.Resolved;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Log("FSP {0} not found: {1}", fsp.SID, ex.Message);
                member = null;
                return ResolveResult.NotFound;
            }
        }

        /// <summary>
        /// Looks the domain SID up among the trusted domains (CN=System) of the FSP's own domain.
        /// </summary>
        static KnownDomain FindTrustedDomain(AdObject fsp, string domainSid)
        {
            var system = new AdObject(AD.GetAdRootPath(fsp).Replace("/DC=", "/CN=System,DC=").Replace("/dc=", "/CN=System,dc="), AD.UserName, AD.UserPswd);
            using (var ds = new DirectorySearcher(system, "(objectClass=trustedDomain)", new[] { "securityIdentifier", "trustPartner" }, SearchScope.OneLevel))
            {
                foreach (SearchResult trust in ds.FindAll())
                {
                    if (trust.Properties["securityIdentifier"].Count > 0
                        && AD.SidToString(trust.Properties["securityIdentifier"][0]) == domainSid)
                    {
                        Log("Domain SID {0} is trusted domain {1}", domainSid, trust.Properties["trustPartner"][0]);
                        return new KnownDomain(trust.Properties["trustPartner"][0].ToString());
                    }
                }
            }
            Log("Domain SID {0} is no trusted domain", domainSid);
            return null;
        }

        private static void Log(string text, params object[] args)
        {
            Program.Log(text, args);
        }
    }
}
