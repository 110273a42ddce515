namespace Mimerex.ImportAD
{
    /// <summary>
    /// A domain met through a foreign security principal: its DNS name, the host to ask (the
    /// domain name unless AdTrustedDomain names another) and whether its members are skipped.
    /// </summary>
    public class KnownDomain
    {
        public string FQDN;
        public string Hostname;
        public bool Skip;

        public KnownDomain(string fqdn)
        {
            FQDN = fqdn;
            Hostname = fqdn;
        }
    }
}
