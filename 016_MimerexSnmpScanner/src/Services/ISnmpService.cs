/*
 * Declares synchronous SNMP operations against an IPEndPoint with CredentialOptions: reading a
 * description, collecting device data for an object type, and getting or walking variables.
 */
using Mimerex.Snmp.Scanner.Models;
using Mimerex.Snmp.Scanner.Models.SnmpDevices;
using Mimerex.Snmp.Scanner.Models.Options;
using Microsoft.Extensions.Options;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using NLog;

namespace Mimerex.Snmp.Scanner.Services
{
    public interface ISnmpService
    {
        string GetDescription(IPEndPoint endpoint, CredentialOptions credentialOptions);
        UnknownDevice GetDeviceData(IPEndPoint endpoint, CredentialOptions credentialOptions, Models.ObjectType objectType);
        /// <summary>
        /// Unlike GetDeviceData, it takes no endpoint or credentials, only the object type.
        /// </summary>
        UnknownDevice GetDeviceFromType(Models.ObjectType objectType);
        bool SnmpGet(IPEndPoint endpoint, CredentialOptions credentialOptions, IEnumerable<SnmpProperty> snmpProperties);
        /// <summary>
        /// The caller supplies the List&lt;Variable&gt;, and the int? result allows null.
        /// </summary>
        int? SnmpWalk(IPEndPoint endpoint, CredentialOptions credentialOptions, ObjectIdentifier tableIdentifier, List<Variable> variables);
    }
}
