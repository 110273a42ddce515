/*
 * SnmpTable names a table column OID to walk and the property kind it feeds; TotalCount holds the
 * walk's count and stays null until assigned.
 */
using Mimerex.Snmp.Scanner.Models.Options;
using static Mimerex.Snmp.Scanner.Models.Kind;
using Lextm.SharpSnmpLib;

namespace Mimerex.Snmp.Scanner.Models
{
    public class SnmpTable
    {
        public ObjectIdentifier ObjectIdentifier { get; set; }
        public KindCode KindCode { get; set; }
        public int? TotalCount { get; set; }

        public SnmpTable(ObjectIdentifier objectIdentifier, KindCode kindCode)
        {
            ObjectIdentifier = objectIdentifier;
            KindCode = kindCode;
        }
    }
}
