// Stand-in for Lextm.SharpSnmpLib (not served here): SNMP messages and PDUs, their BER encoding,
// and the UDP exchange of a request with its response (v1 and v2c; v3 is not supported here).
using System.Net;
using System.Net.Sockets;
using Lextm.SharpSnmpLib.Security;

namespace Lextm.SharpSnmpLib.Messaging
{
    /// <summary>How far a walk goes.</summary>
    public enum WalkMode
    {
        /// <summary>On to the end of the agent's MIB view.</summary>
        Default,
        /// <summary>Stops at the first variable outside the walked subtree.</summary>
        WithinSubtree,
    }

    public interface ISnmpPdu
    {
        SnmpType TypeCode { get; }
        Integer32 RequestId { get; }
        Integer32 ErrorStatus { get; }
        Integer32 ErrorIndex { get; }
        IList<Variable> Variables { get; }
    }

    public interface ISnmpMessage
    {
        VersionCode Version { get; }
        ISnmpPdu Pdu();
    }

    internal sealed class Pdu : ISnmpPdu
    {
        public Pdu(SnmpType typeCode, int requestId, int errorStatus, int errorIndex, IList<Variable> variables)
        {
            TypeCode = typeCode;
            RequestId = new Integer32(requestId);
            ErrorStatus = new Integer32(errorStatus);
            ErrorIndex = new Integer32(errorIndex);
            Variables = variables;
        }

        public SnmpType TypeCode { get; }
        public Integer32 RequestId { get; }
        public Integer32 ErrorStatus { get; }
        public Integer32 ErrorIndex { get; }
        public IList<Variable> Variables { get; }

        public byte[] ToBytes() => Ber.Sequence((byte)TypeCode,
        [
            RequestId.ToBytes(),
            ErrorStatus.ToBytes(),
            ErrorIndex.ToBytes(),
            Ber.Sequence((byte)SnmpType.Sequence, Variables.Select(v => v.ToBytes())),
        ]);

        public static Pdu Parse(byte tag, byte[] content)
        {
            var parts = Ber.Children(content);
            if (parts.Count != 4)
            {
                throw new InvalidDataException("Malformed SNMP PDU.");
            }
            var variables = Ber.Children(parts[3].Content)
                .Select(binding => Ber.Children(binding.Content))
                .Select(pair => new Variable(ObjectIdentifier.FromBer(pair[0].Content), Ber.ToData(pair[1].Tag, pair[1].Content)))
                .ToList();
            return new Pdu((SnmpType)tag, (int)Ber.DecodeSigned(parts[0].Content), (int)Ber.DecodeSigned(parts[1].Content),
                (int)Ber.DecodeSigned(parts[2].Content), variables);
        }
    }

    /// <summary>A v1/v2c message: version, community and one PDU.</summary>
    public sealed class ResponseMessage : ISnmpMessage
    {
        private readonly ISnmpPdu pdu;

        internal ResponseMessage(VersionCode version, OctetString community, ISnmpPdu pdu)
        {
            Version = version;
            Community = community;
            this.pdu = pdu;
        }

        public VersionCode Version { get; }

        public OctetString Community { get; }

        public ISnmpPdu Pdu() => pdu;
    }

    /// <summary>An SNMP v3 report. This replacement never receives one: it speaks v1/v2c only.</summary>
    public sealed class ReportMessage : ISnmpMessage
    {
        private readonly ISnmpPdu pdu;

        internal ReportMessage(ISnmpPdu pdu) => this.pdu = pdu;

        public VersionCode Version => VersionCode.V3;

        public ISnmpPdu Pdu() => pdu;
    }

    /// <summary>A get request: for v1/v2c the user name is sent as the community.</summary>
    public sealed class GetRequestMessage : ISnmpMessage
    {
        private readonly Pdu pdu;
        private readonly OctetString community;

        public GetRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, OctetString contextName,
            IList<Variable> variables, IPrivacyProvider privacy, int maxMessageSize, ISnmpMessage report)
        {
            Version = version;
            community = userName;
            pdu = new Pdu(SnmpType.GetRequestPdu, requestId, 0, 0, variables);
        }

        internal GetRequestMessage(VersionCode version, int requestId, OctetString community, IList<Variable> variables)
        {
            Version = version;
            this.community = community;
            pdu = new Pdu(SnmpType.GetRequestPdu, requestId, 0, 0, variables);
        }

        public VersionCode Version { get; }

        public ISnmpPdu Pdu() => pdu;

        /// <summary>Sends the request and waits up to timeout milliseconds for its response.</summary>
        public ISnmpMessage GetResponse(int timeout, IPEndPoint receiver) => Transport.Exchange(Version, community, pdu, timeout, receiver);
    }

    /// <summary>The SNMP v3 engine discovery. Not supported by this replacement (v1/v2c only).</summary>
    public sealed class Discovery
    {
        internal Discovery(SnmpType type) => Type = type;

        public SnmpType Type { get; }

        public ReportMessage GetResponse(int timeout, IPEndPoint receiver) =>
            throw new NotSupportedException("SNMP v3 is not supported by this SharpSnmpLib replacement: use v1 or v2c (VersionCode V1 or V2).");
    }

    internal static class Transport
    {
        public static ISnmpMessage Exchange(VersionCode version, OctetString community, Pdu request, int timeout, IPEndPoint receiver)
        {
            if (version == VersionCode.V3)
            {
                throw new NotSupportedException("SNMP v3 is not supported by this SharpSnmpLib replacement: use v1 or v2c (VersionCode V1 or V2).");
            }

            var message = Ber.Sequence((byte)SnmpType.Sequence,
            [
                new Integer32((int)version).ToBytes(),
                community.ToBytes(),
                request.ToBytes(),
            ]);

            using var socket = new Socket(receiver.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            // Connected, so an ICMP "port unreachable" from a host without an agent ends the wait
            // at once with a SocketException instead of a timeout.
            socket.Connect(receiver);
            socket.Send(message);

            var buffer = new byte[Messenger.MaxMessageSize];
            var deadline = Environment.TickCount64 + timeout;
            while (true)
            {
                var left = deadline - Environment.TickCount64;
                if (left <= 0)
                {
                    throw new TimeoutException($"Request timed out after {timeout} ms ({receiver}).");
                }

                int received;
                socket.ReceiveTimeout = (int)left;
                try
                {
                    received = socket.Receive(buffer);
                }
                catch (SocketException exception) when (exception.SocketErrorCode is SocketError.TimedOut or SocketError.WouldBlock)
                {
                    throw new TimeoutException($"Request timed out after {timeout} ms ({receiver}).");
                }
                var position = 0;
                var (_, content) = Ber.Read(buffer.AsSpan(0, received).ToArray(), ref position);
                var parts = Ber.Children(content);
                if (parts.Count != 3)
                {
                    continue;
                }
                var pdu = Pdu.Parse(parts[2].Tag, parts[2].Content);
                // An answer to an earlier request that arrived late is skipped.
                if (pdu.RequestId != request.RequestId)
                {
                    continue;
                }
                return new ResponseMessage((VersionCode)Ber.DecodeSigned(parts[0].Content), new OctetString(parts[1].Content), pdu);
            }
        }
    }
}
