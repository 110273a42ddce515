/*
 * ComputerDevice extends UnknownDevice with operating system, RAM, logical processor count and
 * total fixed-disk capacity. LoadData runs the base load, maps Description to an OS name, reads
 * the RAM scalar with SnmpGet, sums disk sizes from a walk of the storage table and stores the
 * count returned for each counted table. GetAllProperties announces the kinds this device
 * supplies, while GetChangedProperties and GetPropertiesWithValue pass the loaded values, turned
 * into strings where needed, to the base helpers. These values stay null until LoadData assigns
 * them.
 */
using Mimerex.Snmp.Scanner.Models.Options;
using Mimerex.Snmp.Scanner.Services;
using static Mimerex.Snmp.Scanner.Models.Kind;
using Lextm.SharpSnmpLib;
using System.Net;
using System.Text.RegularExpressions;

namespace Mimerex.Snmp.Scanner.Models.SnmpDevices
{
    public class ComputerDevice : UnknownDevice
    {
        /// <summary>
        /// Sum of fixed-disk capacities in whole gigabytes; null when no fixed disk reported a
        /// size, and 0 when there is no community name.
        /// </summary>
        public double? TotalStorageCapacityGB { get; set; }
        public string? OperatingSystem { get; set; }

        /// <summary>
        /// Walked as a whole; rows are matched by OID suffix, and StorageFixedDisk is compared
        /// against the storage type column.
        /// </summary>
        private readonly ObjectIdentifier StorageTable = new("1.3.6.1.2.1.25.2.3");
        private readonly ObjectIdentifier StorageFixedDisk = new("1.3.6.1.2.1.25.2.1.4");

        private readonly List<SnmpProperty> SnmpSimpleProperties = new()
        {
            new SnmpProperty(new Variable(new ObjectIdentifier("1.3.6.1.2.1.25.2.2.0")), KindCode.RAMCapacityInGB, (data) =>
            {
                if (data is int || data is double || data is long || data is float || data is decimal || data is short || data is byte || data is uint || data is ulong || data is ushort || data is sbyte)
                {
                    // Rounds to whole gigabytes after dividing by 1048576: 4000000 kilobytes is
                    // 3.81…, stored as 4.
                    return Math.Round(Convert.ToDouble(data) / 1048576, 0); // convert kilobytes to Gigabytes
                }

                return null;
            }),
        };

        /// <summary>
        /// hrProcessorFrwID, the first column of hrProcessorTable (one row per processor). The count
        /// returned by its walk is stored as the number of logical processors.
        /// </summary>
        private readonly List<SnmpTable> SnmpTableCountProperties = new()
        {
            new SnmpTable(new ObjectIdentifier("1.3.6.1.2.1.25.3.3.1.1"), KindCode.NumberOfLogicalProcessors),
        };


        public override ObjectProperties GetAllProperties(IEnumerable<PropertyKind>? allProperties)
        {
            var props = base.GetAllProperties(allProperties);

            if (allProperties != null && allProperties.Any())
            {
                var propCodes = new List<int>()
                {
                    (int)KindCode.TotalStorageSpaceInGB,
                    (int)KindCode.OperatingSystem,
                };
                // Adds the kind codes of the scalar and table lists so every kind this class
                // reports is also announced here.
                propCodes.AddRange(SnmpSimpleProperties.Select(p => (int)p.KindCode).ToList());
                propCodes.AddRange(SnmpTableCountProperties.Select(p => (int)p.KindCode).ToList());

                // Kinds whose code is not in propCodes are skipped, so a kind missing from
                // allProperties adds nothing rather than failing.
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

            // Numbers are sent as strings; a null capacity stays null rather than becoming an
            // empty string.
            AddPropertyIfChanged(updateProperties, o, KindCode.TotalStorageSpaceInGB, TotalStorageCapacityGB?.ToString(), logChange: true, isUnique: false);
            AddPropertyIfChanged(updateProperties, o, KindCode.OperatingSystem, OperatingSystem, logChange: true, isUnique: false);

            foreach (var p in SnmpSimpleProperties)
            {
                AddPropertyIfChanged(updateProperties, o, p.KindCode, p.Value, logChange: true, isUnique: false);
            }

            foreach (var p in SnmpTableCountProperties)
            {
                AddPropertyIfChanged(updateProperties, o, p.KindCode, p.TotalCount?.ToString(), logChange: true, isUnique: false);
            }

            return updateProperties;
        }

        public override List<PropertyKindBase> GetPropertiesWithValue(IEnumerable<PropertyKind> propertyKinds)
        {
            var props = base.GetPropertiesWithValue(propertyKinds);

            AddPropertyIfValue(props, propertyKinds, KindCode.TotalStorageSpaceInGB, TotalStorageCapacityGB?.ToString());
            AddPropertyIfValue(props, propertyKinds, KindCode.OperatingSystem, OperatingSystem);

            foreach (var p in SnmpSimpleProperties)
            {
                AddPropertyIfValue(props, propertyKinds, p.KindCode, p.Value);
            }

            foreach (var p in SnmpTableCountProperties)
            {
                AddPropertyIfValue(props, propertyKinds, p.KindCode, p.TotalCount?.ToString());
            }

            return props;
        }

        public override void LoadData(ISnmpService snmpService, IPEndPoint endpoint, CredentialOptions credentialOptions)
        {
            base.LoadData(snmpService, endpoint, credentialOptions);

            // OS
            if (!String.IsNullOrWhiteSpace(Description))
            {
                // Takes the first of the three names found anywhere in Description, keeping its
                // casing as written, so a description containing "linux" gives "linux". Any other
                // text gives Unknown, and a blank Description leaves OperatingSystem as it was.
                Match match = Regex.Match(Description, @"Windows|Linux|Darwin", RegexOptions.IgnoreCase);

                if (match.Success)
                {
                    OperatingSystem = match.Value;
                }
                else
                {
                    OperatingSystem = "Unknown";
                }
            }

            // Simple props
            snmpService.SnmpGet(endpoint, credentialOptions, SnmpSimpleProperties);

            // Storage
            TotalStorageCapacityGB = GetStoragesCapacity(snmpService, endpoint, credentialOptions);

            // Table counts
            foreach (var p in SnmpTableCountProperties)
            {
                var result = new List<Variable>();
                // Stores the walk's return as the count; the rows collected in result are not
                // read.
                p.TotalCount = snmpService.SnmpWalk(endpoint, credentialOptions, p.ObjectIdentifier, result);
            }
        }

        private double? GetStoragesCapacity(ISnmpService snmpService, IPEndPoint endpoint, CredentialOptions credentialOptions)
        {
            // Without a community name the capacity is 0 and no walk is made.
            if(credentialOptions?.CommunityName == null)
                return 0;

            double? totalStorageSpace = null;

            List<Variable> result = new();
            int? snmpResult = snmpService.SnmpWalk(endpoint, credentialOptions, StorageTable, result);

            // A null or non-positive count, or an empty result list, leaves the total null.
            if (snmpResult > 0 && result.Count != 0)
            {
                // Rows 1 through the returned count are looked up by OID suffix, so column 2 of
                // row i ends with ".2.i".
                for (int i = 1; i <= snmpResult; i++)
                {
                    var strogeType = result.FirstOrDefault(v => v.Id.ToString().EndsWith($".2.{i}"))?.Data?.ToString();

                    if (strogeType == StorageFixedDisk.ToString()) // is fixedDisk storage
                    {
                        // Allocation unit size from column 4; missing or unparsable data counts as
                        // 0 and skips the row.
                        long allocUnits = (long.TryParse(result.FirstOrDefault(v => v.Id.ToString().EndsWith($".4.{i}"))?.Data?.ToString() ?? "0", out long parcedAllocUnits)) ? parcedAllocUnits : 0;

                        if (allocUnits != 0)
                        {
                            long size = (long.TryParse(result.FirstOrDefault(v => v.Id.ToString().EndsWith($".5.{i}"))?.Data?.ToString() ?? "0", out long parcedsize)) ? parcedsize : 0; // Total Storage

                            if (size != 0)
                            {
                                // The total becomes non-null only once a fixed disk reports a
                                // non-zero size.
                                totalStorageSpace ??= 0; // create value if is null

                                // Column 5 holds the size in allocation units. The long product is
                                // divided by 1073741824 and the remainder is dropped per disk, so
                                // 26214400 units × 4096 = 107374182400 bytes gives 100.
                                totalStorageSpace += (size * allocUnits) / (1024 * 1024 * 1024); // convert bytes to Gigabytes
                            }
                        }
                    }
                }
            }

            return totalStorageSpace;
        }
    }
}
