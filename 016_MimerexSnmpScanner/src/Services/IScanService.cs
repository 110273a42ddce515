/*
 * Declares the single asynchronous entry point that runs a scan.
 */
using Mimerex.Snmp.Scanner.Models;
using Mimerex.Snmp.Scanner.Models.SnmpDevices;
using Mimerex.Snmp.Scanner.Models.Options;
using Mimerex.Snmp.Scanner.Providers;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NLog;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Snmp.Scanner.Services
{
    public interface IScanService
    {
        /// <summary>
        /// Takes its IpRangeOptions on each call, so separate calls can cover different ranges, and
        /// the token can cancel the run.
        /// </summary>
        Task RunScan(IpRangeOptions options, CancellationToken cancellationToken);
    }
}
