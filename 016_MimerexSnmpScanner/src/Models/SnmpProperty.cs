/*
 * SnmpProperty pairs an SNMP variable with the property kind it feeds, the converted Value and an
 * optional Func that turns raw SNMP data into that value.
 */
using Mimerex.Snmp.Scanner.Models.Options;
using static Mimerex.Snmp.Scanner.Models.Kind;
using Lextm.SharpSnmpLib;

namespace Mimerex.Snmp.Scanner.Models
{
    public class SnmpProperty
    {
        public Variable SnmpVariable { get; set; }
        public KindCode KindCode { get; set; }
        public object? Value { get; set; }
        public Func<object, object>? Func { get; set; }


        public SnmpProperty(Variable snmpVariable, KindCode kindCode, Func<object, object>? func = null)
        {
            SnmpVariable = snmpVariable;
            KindCode = kindCode;
            Func = func;
        }
    }
}
