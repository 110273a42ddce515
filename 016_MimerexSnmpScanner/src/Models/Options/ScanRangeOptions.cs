namespace Mimerex.Snmp.Scanner.Models.Options
{
    /// <summary>
    /// Settings of the "ScanRanges" section: the address ranges to scan.
    /// </summary>
    public class ScanRangeOptions : List<IpRangeOptions>
    {
    }

    /// <summary>
    /// One address range and when it is scanned.
    /// </summary>
    public class IpRangeOptions
    {
        /// <summary>
        /// First IPv4 address of the range.
        /// </summary>
        public string FromIpAddress { get; set; }

        /// <summary>
        /// Last IPv4 address of the range (included); empty scans FromIpAddress alone.
        /// </summary>
        public string? ToIpAddress { get; set; }

        /// <summary>
        /// Cron expression (minute hour day month weekday) of the range's scans; empty scans the
        /// range on every pass of the scan task.
        /// </summary>
        public string? Cron { get; set; }

        /// <summary>
        /// When the range is due; MinValue scans it on the first pass. Set after each scan from
        /// Cron.
        /// </summary>
        public DateTime NextRun { get; set; } = DateTime.MinValue;

        public override string ToString()
        {
            return $"{FromIpAddress} - {ToIpAddress}";
        }
    }
}
