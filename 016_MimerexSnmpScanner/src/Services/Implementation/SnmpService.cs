/*
 * Wraps SharpSnmpLib to read SNMP values from one network device at a time, for SNMP v1, v2c and
 * v3. GetDeviceData picks a device model from the object type and passes this service to it along
 * with the endpoint and credentials. SnmpGet matches each returned variable to the SnmpProperty
 * with the same OID, converts it, and stores it in that property's Value. SnmpWalk appends a
 * table's rows to a caller-owned list. Both methods catch network and protocol exceptions, log
 * them, and report failure through their return value (false or null) rather than throwing.
 */
using System.Net;
using System.Net.Sockets;
using Mimerex.Snmp.Scanner.Models;
using Mimerex.Snmp.Scanner.Models.Options;
using Mimerex.Snmp.Scanner.Models.SnmpDevices;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;

namespace Mimerex.Snmp.Scanner.Services.Implementation
{
    /// <summary>
    /// Service wrapper for Simple Network Monitoring Protocol (SNMP)
    /// </summary>
    public class SnmpService : ServiceBase, ISnmpService
    {
        private readonly IConfiguration configuration;
        /// <summary>
        /// Timeout in milliseconds, applied to every discovery, get and walk exchange below, so a
        /// silent device costs about one second per round trip.
        /// </summary>
        private readonly int CommunicationTimeout = 1_000;

        /// <summary>
        /// Initializes a <see cref="SnmpService"/> class instance.
        /// </summary>
        /// <param name="logger"><see cref="ILogger{TCategoryName}"/></param>
        public SnmpService(ILogger<SnmpService> logger, IConfiguration configuration)
            : base(logger)
        {
            // Messenger is static, so this setting applies to all SharpSnmpLib messaging in the
            // process, not only to this instance.
            Messenger.UseFullRange = false;
            this.configuration = configuration;
        }

        /// <summary>
        /// Returns an instance of <see cref="UnknownDevice"/> which contains corresponding device data.
        /// </summary>
        /// <param name="endpoint">Device network endpoint.</param>
        /// <param name="credentialOptions">SNMP credential options.</param>
        /// <param name="objectType">Device object type.</param>
        /// <returns>An instance of <see cref="UnknownDevice"/>.</returns>
        public UnknownDevice GetDeviceData(IPEndPoint endpoint, CredentialOptions credentialOptions, ObjectType objectType)
        {
            logger.LogTrace("{Endpoint}, {CredentialOptions}, {ObjectType}", endpoint, credentialOptions, objectType);

            // A null objectType is allowed here and yields a plain UnknownDevice.
            var device = GetDeviceFromType(objectType);
            device.IPAddress = endpoint.Address.ToString();
            // The device receives this service instance along with the endpoint and credentials,
            // and loads its data from them.
            device.LoadData(this, endpoint, credentialOptions);

            return device;
        }

        /// <summary>
        /// Returns an instance of <see cref="UnknownDevice"/> based on object type.
        /// </summary>
        /// <param name="objectType"><see cref="ObjectType"/>.</param>
        /// <returns>An instance of <see cref="UnknownDevice"/>.</returns>
        public UnknownDevice GetDeviceFromType(ObjectType objectType)
        {
            logger.LogTrace("{ObjectType}", objectType);
            UnknownDevice newDevice;
            // Comparing with true keeps a null objectType or a null IsComputer out of this branch.
            if (objectType?.IsComputer == true)
            {
                newDevice = new ComputerDevice();
            }
            else
            {
                // Ids 21 and 59 select the printer and active-network-element models. Any other
                // id, or a null objectType, gives the base UnknownDevice.
                switch (objectType?.Id)
                {
                    case 21:
                        newDevice = new PrinterDevice();
                        break;
                    case 59:
                        newDevice = new ActiveNetworkElementDevice();
                        break;
                    default:
                        newDevice = new UnknownDevice();
                        break;
                }
            }

            return newDevice;
        }

        /// <summary>
        /// Gets the device description by SNMP.
        /// </summary>
        /// <param name="endpoint">Device network endpoint.</param>
        /// <param name="credentialOptions"><see cref="CredentialOptions"/></param>
        /// <returns>Device SNMP description.</returns>
        public string GetDescription(IPEndPoint endpoint, CredentialOptions credentialOptions)
        {
            logger.LogTrace("{Endpoint}, {CredentialOptions}", endpoint, credentialOptions);
            // A bare UnknownDevice is used only as a carrier, so the description is loaded without
            // choosing a device type.
            var device = new UnknownDevice();
            device.LoadDescritpiton(this, endpoint, credentialOptions);
            return device.Description;
        }

        /// <summary>
        /// Performs a SNMP Get request.
        /// </summary>
        /// <param name="endpoint">Endpoint of the host which responses to the query.</param>
        /// <param name="snmpProperties">SNMP Get query data</param>
        /// <param name="credentialOptions"><see cref="CredentialOptions"/></param>
        /// <returns></returns>
        public bool SnmpGet(IPEndPoint endpoint, CredentialOptions credentialOptions, IEnumerable<SnmpProperty> snmpProperties)
        {
            logger.LogTrace("{Endpoint}, {CredentialOptions}, {SnmpProperties}", endpoint, credentialOptions, snmpProperties);
            // A missing credential object or community name returns false before any network
            // traffic, so property values stay unchanged.
            if (credentialOptions?.CommunityName == null)
            {
                return false;
            }

            try
            {
                // Prepare variables to get.
                var variables = snmpProperties.Select(v => v.SnmpVariable).ToList();

                // VersionCode orders V1 before V2, so this branch covers both v1 and v2c. Those
                // versions authenticate with the community string alone.
                if (credentialOptions.VersionCode <= VersionCode.V2) // SNMP v1 or v2c.
                {
                    // Get variables.
                    foreach (var variableResult in Messenger.Get(credentialOptions.VersionCode, endpoint, new OctetString(credentialOptions.CommunityName), variables, CommunicationTimeout))
                    {
                        // Single throws if no property, or more than one property, has the
                        // returned OID. For example, two properties that request the same OID end
                        // in the general catch below, and the method returns false.
                        var property = snmpProperties.Single(v => v.SnmpVariable.Id == variableResult.Id);
                        // Func receives the converted value, which is null for types that
                        // GetVariableValue does not handle, so each Func must accept null.
                        property.Value = property.Func != null ? property.Func.Invoke(GetVariableValue(variableResult.Data)) : GetVariableValue(variableResult.Data);
                    }
                }
                else if (credentialOptions.VersionCode == VersionCode.V3) // SNMP v3.
                {
                    // A v3 request without a privacy provider throws here. The general catch logs
                    // it and returns false.
                    var privacy = credentialOptions.PrivacyProvider ?? throw new Exception("Credentials encryption key not set.");

                    // Create discovery message.
                    var discovery = Messenger.GetNextDiscovery(SnmpType.GetRequestPdu);

                    // Send discovery message and wait for a response.
                    var report = discovery.GetResponse(CommunicationTimeout, endpoint);
                    // For v3, the community name is sent as the user name and the context name is
                    // empty. The discovery report carries the engine data that the agent needs to
                    // accept the request.
                    var request = new GetRequestMessage(
                                                credentialOptions.VersionCode,
                                                Messenger.NextMessageId,
                                                Messenger.NextRequestId,
                                                new OctetString(credentialOptions.CommunityName),
                                                new OctetString(string.Empty),
                                                variables,
                                                privacy,
                                                Messenger.MaxMessageSize,
                                                report);

                    // The agent can still answer with a report instead of a response, for example
                    // when its time window has moved since discovery.
                    var response = request.GetResponse(CommunicationTimeout, endpoint);

                    // Check for SNMP report message.
                    if (response is ReportMessage)
                    {
                        if (response.Pdu().Variables.Count == 0)
                        {
                            logger.LogWarning("Wrong report message received. No variables found.");
                        }

                        // Not-in-time-window is the expected resynchronisation case and is not
                        // logged. Any other report OID is logged with its text, but the request is
                        // still retried.
                        ObjectIdentifier id = response.Pdu().Variables[0].Id;
                        if (id != Messenger.NotInTimeWindow)
                        {
                            var message = Messenger.GetErrorMessage(id);
                            logger.LogWarning("Wrong report message received. {Message}", message);
                        }

                        // The request is rebuilt with the agent's latest report as the engine data
                        // and sent one more time. A second report is not handled specially and
                        // falls through to the status check.
                        request = new GetRequestMessage(
                                                credentialOptions.VersionCode,
                                                Messenger.NextMessageId,
                                                Messenger.NextRequestId,
                                                new OctetString(credentialOptions.CommunityName),
                                                new OctetString(string.Empty),
                                                variables,
                                                privacy,
                                                Messenger.MaxMessageSize,
                                                response);

                        response = request.GetResponse(CommunicationTimeout, endpoint);
                    }

                    // With a non-zero error status, no values are assigned but the method still
                    // returns true, because only exceptions produce false.
                    if (response.Pdu().ErrorStatus == Integer32.Zero)
                    {
                        foreach (var variableResult in response.Pdu().Variables)
                        {
                            var property = snmpProperties.Single(v => v.SnmpVariable.Id == variableResult.Id);
                            property.Value = property.Func != null ? property.Func.Invoke(GetVariableValue(variableResult.Data)) : GetVariableValue(variableResult.Data);
                        }
                    }
                }
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException e)
            {
                // Timeouts are logged at debug level only, because unresponsive devices are common
                // during a scan.
                logger.LogDebug(e, "Error while getting variables. Device ({Endpoint}) is not responding.", endpoint);
                return false;
            }
            catch (Exception e)
            {
                // Socket errors are logged as information unless the configuration key
                // LogSocketExceptionsAsErrors is set to true. The key defaults to false.
                if (e is SocketException && !configuration.GetValue<bool>("LogSocketExceptionsAsErrors", false))
                {
                    logger.LogInformation(e, "Network error occured while getting variables for device ({Endpoint}).", endpoint);
                }
                else
                {
                    logger.LogError(e, "Error while getting variables for device ({Endpoint}).", endpoint);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the data from <see cref="ISnmpData"/>.
        /// </summary>
        /// <param name="data"><see cref="ISnmpData"/> value.</param>
        /// <returns>The data from <see cref="ISnmpData"/>.</returns>
        private static object GetVariableValue(ISnmpData data)
        {
            object value = null;
            // The value is chosen by SNMP type. An Integer32 holding 42 is rendered as "42" and
            // parsed back to the int 42. An OctetString becomes its text, and every other type,
            // such as counters or time ticks, becomes null.
            switch (data.TypeCode)
            {
                case SnmpType.Integer32:
                    if (int.TryParse(data.ToString(), out int intValue))
                    {
                        value = intValue;
                    }
                    break;
                case SnmpType.OctetString:
                    value = data.ToString();
                    break;
                default:
                    break;
            }

            return value;
        }

        /// <summary>
        /// Performs a SNMP Walk over the table and fills the variables.
        /// </summary>
        /// <param name="endpoint">Endpoint of the host which responses to the query.</param>
        /// <param name="credentialOptions"><see cref="CredentialOptions"/>.</param>
        /// <param name="tableIdentifier">Table identifier</param>
        /// <returns>Number of retrieved variables, or null on failure.</returns>
        public int? SnmpWalk(IPEndPoint endpoint, CredentialOptions credentialOptions, ObjectIdentifier tableIdentifier, List<Variable> variables)
        {
            // Returning null rather than 0 lets callers tell a failure apart from a table with no
            // rows.
            if (credentialOptions?.CommunityName == null)
            {
                return null;
            }

            try
            {
                if (credentialOptions.VersionCode <= VersionCode.V2) // SNMP v1 or v2c.
                {
                    // Walk appends rows to the caller's list and returns how many variables it
                    // retrieved. WithinSubtree stops the walk at the first OID outside the table.
                    return Messenger.Walk(credentialOptions.VersionCode, endpoint, new OctetString(credentialOptions.CommunityName), tableIdentifier, variables, CommunicationTimeout, WalkMode.WithinSubtree);
                }
                else // SNMP v3.
                {
                    // Create discovery message.
                    var discovery = Messenger.GetNextDiscovery(SnmpType.GetBulkRequestPdu);

                    // Send discovery message and wait for a response.
                    var report = discovery.GetResponse(CommunicationTimeout, endpoint);

                    // For v3, a GetBulk discovery supplies the report, and BulkWalk fetches up to
                    // 3 rows per request, using the same user name, empty context and privacy
                    // provider as in SnmpGet.
                    return Messenger.BulkWalk(credentialOptions.VersionCode, endpoint, new OctetString(credentialOptions.CommunityName), OctetString.Empty, tableIdentifier, variables, CommunicationTimeout, 3, WalkMode.WithinSubtree, credentialOptions.PrivacyProvider, report);
                }
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException e)
            {
                logger.LogDebug(e, "Error while walking through table. Device ({Endpoint}) is not responding.", endpoint);
            }
            catch (Exception e)
            {
                if (e is SocketException && !configuration.GetValue<bool>("LogSocketExceptionsAsErrors", false))
                {
                    logger.LogInformation(e, "Network error occured while getting variables for device ({Endpoint}).", endpoint);
                }
                else
                {
                    logger.LogError(e, "Error while getting variables for device ({Endpoint}).", endpoint);
                }
            }

            // Reached only after one of the catches above, so null always means an exception
            // occurred.
            return null;
        }
    }
}
