/*
 * Gives the snmpd test collection an SNMP agent on the loopback port. The constructor first probes
 * with an SNMPv2c get of sysDescr under community public and reuses any agent that answers.
 * Otherwise it launches snmpd in the foreground with the snmpd.conf copied beside the test
 * binaries and polls until the agent replies. SkipReason is set, instead of throwing, only when
 * neither install path holds snmpd.
 */
using System.Diagnostics;
using System.Net;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Xunit;

namespace Mimerex.Snmp.Tests;

/// <summary>
/// Net-SNMP's snmpd on 127.0.0.1:1161 with snmpd.conf of this folder, started here when nothing
/// answers there yet. SkipReason is set only when snmpd is not installed.
/// </summary>
public sealed class SnmpdFixture : IDisposable
{
    public const int Port = 1161;
    public const string SysName = "mimerex-snmp-test";
    public const string SysDescr = "Linux mimerex-snmp-test 6.1.0 x86_64 (Mimerex SNMP scanner test agent)";

    private readonly Process? started;

    public string? SkipReason { get; }

    public SnmpdFixture()
    {
        if (Answers())
        {
            return;
        }

        var snmpd = new[] { "/usr/sbin/snmpd", "/usr/local/sbin/snmpd" }.FirstOrDefault(File.Exists);
        if (snmpd == null)
        {
            SkipReason = "snmpd is not installed (apt-get install -y snmpd).";
            return;
        }

        var config = Path.Combine(AppContext.BaseDirectory, "snmpd.conf");
        started = Process.Start(new ProcessStartInfo(snmpd, $"-f -Lo -C -c {config} udp:127.0.0.1:{Port}")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        started!.BeginOutputReadLine();
        started.BeginErrorReadLine();
        // Up to 50 probes with 100 ms sleeps between them, each probe itself waiting up to 300 ms,
        // so a slow start gets roughly 20 seconds before the check below throws.
        for (var i = 0; i < 50 && !Answers(); i++)
        {
            Thread.Sleep(100);
        }
        if (!Answers())
        {
            throw new InvalidOperationException($"snmpd started with {config} does not answer on 127.0.0.1:{Port}.");
        }
    }

    private static bool Answers()
    {
        try
        {
            Messenger.Get(VersionCode.V2, new IPEndPoint(IPAddress.Loopback, Port), new OctetString("public"),
                [new Variable(new ObjectIdentifier("1.3.6.1.2.1.1.1.0"))], 300);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public void Dispose()
    {
        // started is null when an agent already answered, so an agent this fixture did not launch
        // is left running.
        if (started is { HasExited: false })
        {
            started.Kill();
            started.WaitForExit();
        }
    }
}

[CollectionDefinition("snmpd")]
public class SnmpdCollection : ICollectionFixture<SnmpdFixture>
{
}
