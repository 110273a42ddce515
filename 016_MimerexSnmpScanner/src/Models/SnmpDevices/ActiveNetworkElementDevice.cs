/*
 * ActiveNetworkElementDevice extends UnknownDevice with RAM capacity: LoadData passes its
 * SnmpProperty list to SnmpGet after the base load, and the property methods add each entry's
 * Value to the base results. GetAllProperties also appends the manageable type kind.
 */
using Mimerex.Snmp.Scanner.Models.Options;
using Mimerex.Snmp.Scanner.Services;
using static Mimerex.Snmp.Scanner.Models.Kind;
using Lextm.SharpSnmpLib;
using System.Net;

namespace Mimerex.Snmp.Scanner.Models.SnmpDevices
{
    public class ActiveNetworkElementDevice : UnknownDevice
    {
        /// <summary>
        /// SNMP scalars read for this device; each converter returns null for anything that is not
        /// a numeric type.
        /// </summary>
        private readonly List<SnmpProperty> SnmpSimpleProperties = new()
        {
            new SnmpProperty(new Variable(new ObjectIdentifier("1.3.6.1.2.1.25.2.2.0")), KindCode.RAMCapacityInGB, (data) =>
            {
                if (data is int || data is double || data is long || data is float || data is decimal || data is short || data is byte || data is uint || data is ulong || data is ushort || data is sbyte)
                {
                    // Divides by 1048576 (1024 × 1024) and keeps three decimals, so 4000000 gives
                    // 3.815.
                    return Math.Round(Convert.ToDouble(data) / 1048576, 3); // convert kilobytes to Gigabytes
                }

                return null;
            }),
        };


        public override ObjectProperties GetAllProperties(IEnumerable<PropertyKind>? allProperties)
        {
            var props = base.GetAllProperties(allProperties);

            if (allProperties != null && allProperties.Any()) // add manageable type property
            {
                // First throws when the list is non-empty but has no ManageableType kind; the
                // added entry carries a name and kind id but no value.
                var manageableTypePropertyKind = allProperties.First(p => p.KindCode == (int)KindCode.ManageableType);
                
                props.Value?.Add(new UpdateProperty() { Name = manageableTypePropertyKind.Name, KindId = manageableTypePropertyKind.Id });
            }

            return props;
        }

        public override List<UpdateProperty> GetChangedProperties(Object? o)
        {
            var updateProperties = base.GetChangedProperties(o);

            if (o == null) // object wasn't created yet
                return updateProperties;

            // Reached only for an existing object; each RAM entry is passed with logChange true
            // and isUnique false.
            foreach (var p in SnmpSimpleProperties)
            {
                AddPropertyIfChanged(updateProperties, o, p.KindCode, p.Value, logChange: true, isUnique: false);
            }

            return updateProperties;
        }

        public override List<PropertyKindBase> GetPropertiesWithValue(IEnumerable<PropertyKind> propertyKinds)
        {
            var props = base.GetPropertiesWithValue(propertyKinds);

            foreach (var p in SnmpSimpleProperties)
            {
                AddPropertyIfValue(props, propertyKinds, p.KindCode, p.Value);
            }

            return props;
        }

        public override void LoadData(ISnmpService snmpService, IPEndPoint endpoint, CredentialOptions credentialOptions)
        {
            base.LoadData(snmpService, endpoint, credentialOptions);

            // Queries every entry of SnmpSimpleProperties in one call, after the base data has
            // been loaded.
            snmpService.SnmpGet(endpoint, credentialOptions, SnmpSimpleProperties);
        }
    }
}
