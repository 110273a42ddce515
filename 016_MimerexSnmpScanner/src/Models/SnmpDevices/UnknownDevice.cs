using Mimerex.Snmp.Scanner.Models.Options;
using Mimerex.Snmp.Scanner.Services;
using Lextm.SharpSnmpLib;
using System.Net;
using static Mimerex.Snmp.Scanner.Models.Kind;

namespace Mimerex.Snmp.Scanner.Models.SnmpDevices
{
    /// <summary>
    /// A device found by SNMP, with the data every device gives (description, host name, MAC
    /// addresses). The device classes add what their kind gives, and each maps its data to the
    /// object's properties in the REST API.
    /// </summary>
    public class UnknownDevice
    {
        /// <summary>
        /// sysDescr, sysName and the ifPhysAddress column of ifTable (MIB-II).
        /// </summary>
        private static readonly ObjectIdentifier SysDescr = new("1.3.6.1.2.1.1.1.0");
        private static readonly ObjectIdentifier SysName = new("1.3.6.1.2.1.1.5.0");
        private static readonly ObjectIdentifier IfPhysAddress = new("1.3.6.1.2.1.2.2.1.6");

        /// <summary>
        /// Property kinds every device fills.
        /// </summary>
        private static readonly KindCode[] BaseKindCodes =
        [
            KindCode.HostName,
            KindCode.Description,
            KindCode.IPAddress,
            KindCode.MACAddresses,
            KindCode.SnmpScan,
            KindCode.SnmpLastScan,
        ];

        public string? Description { get; set; }
        public string? IPAddress { get; set; }
        public string? HostName { get; set; }
        /// <summary>
        /// MAC addresses as "AA:BB:CC:DD:EE:FF", one for each interface that has one.
        /// </summary>
        public List<string> MacAddresses { get; set; } = new();
        public DateTime? LastScan { get; set; }

        /// <summary>
        /// Name the object gets: the host name, else the IP address.
        /// </summary>
        public string? Name => string.IsNullOrWhiteSpace(HostName) ? IPAddress : HostName;

        /// <summary>
        /// Value of the snmpScan property that lets the scanner manage an object.
        /// </summary>
        public static string GetSnmpScanYesPropertyValue()
        {
            return "Yes";
        }

        /// <summary>
        /// Reads sysDescr into Description; Description stays null when the device doesn't answer.
        /// </summary>
        public void LoadDescritpiton(ISnmpService snmpService, IPEndPoint endpoint, CredentialOptions credentialOptions)
        {
            var properties = new List<SnmpProperty> { new(new Variable(SysDescr), KindCode.Description) };
            snmpService.SnmpGet(endpoint, credentialOptions, properties);
            Description = properties[0].Value?.ToString();
        }

        public virtual void LoadData(ISnmpService snmpService, IPEndPoint endpoint, CredentialOptions credentialOptions)
        {
            LastScan = DateTime.Now;

            if (Description == null)
            {
                LoadDescritpiton(snmpService, endpoint, credentialOptions);
            }

            var properties = new List<SnmpProperty> { new(new Variable(SysName), KindCode.HostName) };
            snmpService.SnmpGet(endpoint, credentialOptions, properties);
            HostName = properties[0].Value?.ToString();

            // Interfaces without a hardware address (loopback, tunnels) give an empty or all-zero
            // value and are skipped.
            var interfaces = new List<Variable>();
            snmpService.SnmpWalk(endpoint, credentialOptions, IfPhysAddress, interfaces);
            MacAddresses = interfaces
                .Select(v => (v.Data as OctetString)?.GetRaw())
                .Where(raw => raw != null && raw.Length == 6 && raw.Any(b => b != 0))
                .Select(raw => string.Join(":", raw!.Select(b => b.ToString("X2"))))
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// The properties the device fills, without values (snmpScan with its yes value), so those
        /// an object lacks can be added to it.
        /// </summary>
        public virtual ObjectProperties GetAllProperties(IEnumerable<PropertyKind>? allProperties)
        {
            var props = new ObjectProperties { Value = new List<UpdateProperty>() };

            if (allProperties != null)
            {
                props.Value.AddRange(allProperties
                    .Where(p => BaseKindCodes.Contains((KindCode)p.KindCode))
                    .Select(p => new UpdateProperty
                    {
                        Name = p.Name,
                        KindId = p.Id,
                        Value = p.KindCode == (int)KindCode.SnmpScan ? GetSnmpScanYesPropertyValue() : null,
                    }));
            }

            return props;
        }

        /// <summary>
        /// The properties of object o whose value differs from the device's. The name is given only
        /// to an object that has none.
        /// </summary>
        public virtual List<UpdateProperty> GetChangedProperties(Object? o)
        {
            var updateProperties = new List<UpdateProperty>();

            if (o == null) // object wasn't created yet
                return updateProperties;

            if (string.IsNullOrEmpty(o.Name))
            {
                AddPropertyIfChanged(updateProperties, o, KindCode.Name, Name, logChange: true, isUnique: false);
            }
            AddPropertyIfChanged(updateProperties, o, KindCode.HostName, HostName, logChange: true, isUnique: false);
            AddPropertyIfChanged(updateProperties, o, KindCode.Description, Description, logChange: true, isUnique: false);
            AddPropertyIfChanged(updateProperties, o, KindCode.IPAddress, IPAddress, logChange: true, isUnique: false);
            AddPropertyIfChanged(updateProperties, o, KindCode.MACAddresses, MacAddresses.Count != 0 ? string.Join(";", MacAddresses) : null, logChange: true, isUnique: false);
            AddPropertyIfChanged(updateProperties, o, KindCode.SnmpScan, GetSnmpScanYesPropertyValue(), logChange: false, isUnique: false);
            AddPropertyIfChanged(updateProperties, o, KindCode.SnmpLastScan, LastScan, logChange: false, isUnique: false);

            return updateProperties;
        }

        /// <summary>
        /// Kinds of the properties the device has a value for; a new object is created without
        /// generating these, as the scanner fills them.
        /// </summary>
        public virtual List<PropertyKindBase> GetPropertiesWithValue(IEnumerable<PropertyKind> propertyKinds)
        {
            var props = new List<PropertyKindBase>();

            AddPropertyIfValue(props, propertyKinds, KindCode.Name, Name);
            AddPropertyIfValue(props, propertyKinds, KindCode.HostName, HostName);
            AddPropertyIfValue(props, propertyKinds, KindCode.Description, Description);
            AddPropertyIfValue(props, propertyKinds, KindCode.IPAddress, IPAddress);
            AddPropertyIfValue(props, propertyKinds, KindCode.MACAddresses, MacAddresses.Count != 0 ? string.Join(";", MacAddresses) : null);
            AddPropertyIfValue(props, propertyKinds, KindCode.SnmpScan, GetSnmpScanYesPropertyValue());
            AddPropertyIfValue(props, propertyKinds, KindCode.SnmpLastScan, LastScan);

            return props;
        }

        /// <summary>
        /// Adds the object's property of kindCode with the new value when the value was read (not
        /// null) and its text differs from the property's. A property the object lacks is skipped.
        /// </summary>
        protected void AddPropertyIfChanged(List<UpdateProperty> updateProperties, Object o, KindCode kindCode, object? value, bool logChange, bool isUnique)
        {
            if (value == null)
                return;

            var property = o.Properties?.FirstOrDefault(p => p.KindCode == kindCode);
            if (property == null || property.Value?.ToString() == value.ToString())
                return;

            updateProperties.Add(new UpdateProperty
            {
                Name = property.Name,
                KindId = property.KindId,
                Value = value,
                LogChange = logChange,
                IsUnique = isUnique,
            });
        }

        /// <summary>
        /// Adds the kind of kindCode when value is set (not null or empty) and the kind exists.
        /// </summary>
        protected void AddPropertyIfValue(List<PropertyKindBase> props, IEnumerable<PropertyKind> propertyKinds, KindCode kindCode, object? value)
        {
            if (value == null || (value is string text && text.Length == 0))
                return;

            var kind = propertyKinds?.FirstOrDefault(k => k.KindCode == (int)kindCode);
            if (kind != null)
            {
                props.Add(new PropertyKindBase { Id = kind.Id });
            }
        }
    }
}
