/*
 * ObjectPropertyBase holds a property's name, value and kind id, and ObjectProperties wraps a list
 * of UpdateProperty entries that can be pruned against properties an object already has.
 */
using System.Runtime.Serialization;

namespace Mimerex.Snmp.Scanner.Models
{
    public class ObjectPropertyBase
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "value")]
        public object Value { get; set; }

        [DataMember(Name = "kindId")]
        public int? KindId { get; set; }

        public override string ToString()
        {
            return $"Name: {Name}, Value: {Value}";
        }
    }

    public class ObjectProperties
    {
        public List<UpdateProperty> Value { get; set; }

        public override string ToString()
        {
            return $"ObjectProperties: {Value}";
        }

        public void RemovePropertiesFromValue(IEnumerable<ObjectProperty> objectProperties)
        {
            // Drops each pending update whose KindId equals the KindId of any given property, with
            // null matching null; nothing happens when Value is null.
            Value?.RemoveAll(rp => objectProperties.Any(p => p.KindId == rp.KindId)); // remove props from UpdatedProperties by existing props on object
        }
    }
}
