// Stand-in for Lextm.SharpSnmpLib (not served here): the SNMP v3 privacy (encryption) provider a
// scanner credential may carry. This replacement speaks v1/v2c only, so the type has no members.
namespace Lextm.SharpSnmpLib.Security
{
    public interface IPrivacyProvider
    {
    }
}
