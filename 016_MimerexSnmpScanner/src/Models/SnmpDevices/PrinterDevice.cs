/*
 * PrinterDevice extends UnknownDevice with a model name and toner levels taken from two table
 * walks. LoadData fills Model and TonerLevel after the base load, GetAllProperties announces their
 * kinds, and the change and value methods pass them to the base helpers. Both stay null until
 * LoadData finds data.
 */
using Mimerex.Snmp.Scanner.Models.Options;
using Mimerex.Snmp.Scanner.Services;
using static Mimerex.Snmp.Scanner.Models.Kind;
using Lextm.SharpSnmpLib;
using System.Net;

namespace Mimerex.Snmp.Scanner.Models.SnmpDevices
{
    public class PrinterDevice : UnknownDevice
    {
        public string? Model { get; set; }
        public string? TonerLevel { get; set; }

        /// <summary>
        /// Tables are walked whole and then filtered by the string prefix of the column OIDs below.
        /// </summary>
        private readonly ObjectIdentifier DeviceTable = new("1.3.6.1.2.1.25.3.2");
        private readonly ObjectIdentifier DeviceDescr = new("1.3.6.1.2.1.25.3.2.1.3");
        private readonly ObjectIdentifier MarkerSuppliesTable = new("1.3.6.1.2.1.43.11.1");
        private readonly ObjectIdentifier MarkerSuppliesLevel = new("1.3.6.1.2.1.43.11.1.1.9");



        public override ObjectProperties GetAllProperties(IEnumerable<PropertyKind>? allProperties)
        {
            var props = base.GetAllProperties(allProperties);

            // Only the Model and TonerLevel kinds are added; either one is skipped if absent from
            // allProperties.
            if (allProperties != null && allProperties.Any())
            {
                var propCodes = new List<int>()
                {
                    (int)KindCode.Model,
                    (int)KindCode.TonerLevel,
                };

                var updateProperties = allProperties
                    .Where(p => propCodes.Contains(p.KindCode))
                    .Select(p =>
                        new UpdateProperty()
                        {
                            Name = p.Name,
                            KindId = p.Id,
                        });

                props.Value?.AddRange(updateProperties);
            }

            return props;
        }

        public override List<UpdateProperty> GetChangedProperties(Object? o)
        {
            var updateProperties = base.GetChangedProperties(o);

            if (o == null) // object wasn't created yet
                return updateProperties;

            AddPropertyIfChanged(updateProperties, o, KindCode.Model, Model, logChange: true, isUnique: false);
            AddPropertyIfChanged(updateProperties, o, KindCode.TonerLevel, TonerLevel, logChange: true, isUnique: false);

            return updateProperties;
        }

        public override List<PropertyKindBase> GetPropertiesWithValue(IEnumerable<PropertyKind> propertyKinds)
        {
            var props = base.GetPropertiesWithValue(propertyKinds);

            AddPropertyIfValue(props, propertyKinds, KindCode.Model, Model);
            AddPropertyIfValue(props, propertyKinds, KindCode.TonerLevel, TonerLevel);

            return props;
        }

        public override void LoadData(ISnmpService snmpService, IPEndPoint endpoint, CredentialOptions credentialOptions)
        {
            base.LoadData(snmpService, endpoint, credentialOptions);

            // Get Model
            var deviceResult = new List<Variable>();
            // The walk's return value is ignored; only the rows added to deviceResult are read.
            snmpService.SnmpWalk(endpoint, credentialOptions, DeviceTable, deviceResult);
            // Keeps rows of the description column and discards the other columns of the same
            // table.
            var deviceDescriptions = deviceResult.Where(v => v.Id.ToString().StartsWith($"{DeviceDescr}"));

            if (deviceDescriptions.Count() > 0)
            {
                // Uses the first description row only; with no such rows Model keeps its earlier
                // value.
                Model = deviceDescriptions.First().Data?.ToString();
            }

            // Get Toner Level
            var markerSuppliesResult = new List<Variable>();
            snmpService.SnmpWalk(endpoint, credentialOptions, MarkerSuppliesTable, markerSuppliesResult);
            // Collects every marker supply level in walk order.
            var markerSuppliesLevels = markerSuppliesResult.Where(v => v.Id.ToString().StartsWith($"{MarkerSuppliesLevel}")).Select(v => v.Data.ToString());

            // With no level rows TonerLevel keeps its previous value; otherwise several supplies
            // join into one string such as "80, 45, 60, 12".
            if (markerSuppliesLevels.Any())
            {
                TonerLevel = string.Join(", ", markerSuppliesLevels);
            }
        }
    }
}
