/*
 * Adds two flags to a name, value and kind property: LogChange, sent as logChange, and IsUnique.
 */
using System.Runtime.Serialization;

namespace Mimerex.Snmp.Scanner.Models
{
    public class UpdateProperty : ObjectPropertyBase
    {
        [DataMember(Name = "logChange")]
        public bool LogChange { get; set; }

        public bool IsUnique { get; set; } // can contain only one value
    }
}
