// Stand-in for Lextm.SharpSnmpLib (not served here): the one-call SNMP operations the scanner
// uses: get and walk (GETNEXT) over v1/v2c; the v3 entry points fail with a clear message.
using System.Net;
using Lextm.SharpSnmpLib.Security;

namespace Lextm.SharpSnmpLib.Messaging
{
    public static class Messenger
    {
        private static int messageId;

        /// <summary>When false, request ids stay positive; when true, they use the whole int range.</summary>
        public static bool UseFullRange { get; set; } = true;

        /// <summary>Largest UDP payload received.</summary>
        public static int MaxMessageSize => 65507;

        public static int NextMessageId => Interlocked.Increment(ref messageId) & int.MaxValue;

        public static int NextRequestId => UseFullRange ? Random.Shared.Next(int.MinValue, int.MaxValue) : Random.Shared.Next(1, int.MaxValue);

        /// <summary>usmStatsNotInTimeWindows (RFC 3414): the report an SNMP v3 agent sends after discovery.</summary>
        public static readonly ObjectIdentifier NotInTimeWindow = new("1.3.6.1.6.3.15.1.1.2.0");

        private static readonly Dictionary<string, string> ReportErrors = new()
        {
            ["1.3.6.1.6.3.15.1.1.1.0"] = "Unsupported security level.",
            ["1.3.6.1.6.3.15.1.1.2.0"] = "Not in time window.",
            ["1.3.6.1.6.3.15.1.1.3.0"] = "Unknown user name.",
            ["1.3.6.1.6.3.15.1.1.4.0"] = "Unknown engine ID.",
            ["1.3.6.1.6.3.15.1.1.5.0"] = "Wrong digest.",
            ["1.3.6.1.6.3.15.1.1.6.0"] = "Decryption error.",
        };

        private static readonly string[] ErrorNames =
        [
            "noError", "tooBig", "noSuchName", "badValue", "readOnly", "genErr", "noAccess", "wrongType", "wrongLength",
            "wrongEncoding", "wrongValue", "noCreation", "inconsistentValue", "resourceUnavailable", "commitFailed",
            "undoFailed", "authorizationError", "notWritable", "inconsistentName",
        ];

        /// <summary>Text for an SNMP v3 report's variable.</summary>
        public static string GetErrorMessage(ObjectIdentifier id) =>
            ReportErrors.TryGetValue(id.ToString(), out var text) ? text : $"Unknown report: {id}.";

        /// <summary>Reads the given variables; throws <see cref="ErrorException"/> when the agent
        /// answers with an error status and <see cref="TimeoutException"/> when it does not answer.</summary>
        public static IList<Variable> Get(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
        {
            var response = new GetRequestMessage(version, NextRequestId, community, variables).GetResponse(timeout, endpoint);
            var pdu = response.Pdu();
            if (pdu.ErrorStatus != Integer32.Zero)
            {
                throw ErrorOf(pdu, endpoint);
            }
            return pdu.Variables;
        }

        /// <summary>Walks from table with GETNEXT requests, appending each variable to list.
        /// Returns the number of variables appended.</summary>
        public static int Walk(VersionCode version, IPEndPoint endpoint, OctetString community, ObjectIdentifier table, IList<Variable> list, int timeout, WalkMode mode)
        {
            var count = 0;
            var next = table;
            while (true)
            {
                var request = new Pdu(SnmpType.GetNextRequestPdu, NextRequestId, 0, 0, [new Variable(next)]);
                var pdu = Transport.Exchange(version, community, request, timeout, endpoint).Pdu();
                // A v1 agent marks the end of its MIB view with noSuchName.
                if (version == VersionCode.V1 && pdu.ErrorStatus.ToInt32() == 2)
                {
                    break;
                }
                if (pdu.ErrorStatus != Integer32.Zero)
                {
                    throw ErrorOf(pdu, endpoint);
                }

                var variable = pdu.Variables.FirstOrDefault();
                if (variable == null || variable.Data.TypeCode == SnmpType.EndOfMibView
                    || (mode == WalkMode.WithinSubtree && !variable.Id.IsUnder(table))
                    || variable.Id == next)
                {
                    break;
                }

                list.Add(variable);
                count++;
                next = variable.Id;
            }
            return count;
        }

        /// <summary>SNMP v3 walk with GETBULK. Not supported by this replacement.</summary>
        public static int BulkWalk(VersionCode version, IPEndPoint endpoint, OctetString community, OctetString contextName, ObjectIdentifier table,
            IList<Variable> list, int timeout, int maxRepetitions, WalkMode mode, IPrivacyProvider privacy, ISnmpMessage report) =>
            throw new NotSupportedException("SNMP v3 is not supported by this SharpSnmpLib replacement: use v1 or v2c (VersionCode V1 or V2).");

        /// <summary>The SNMP v3 engine discovery for a request of the given type.</summary>
        public static Discovery GetNextDiscovery(SnmpType type) => new(type);

        private static ErrorException ErrorOf(ISnmpPdu pdu, IPEndPoint endpoint)
        {
            var status = pdu.ErrorStatus.ToInt32();
            var name = status >= 0 && status < ErrorNames.Length ? ErrorNames[status] : status.ToString();
            return new ErrorException($"Agent {endpoint} answered with error {name} at index {pdu.ErrorIndex}.", pdu);
        }
    }
}
