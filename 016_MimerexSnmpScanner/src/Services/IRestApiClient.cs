/*
 * Declares the asynchronous calls made to a REST API that holds device objects. They read object
 * types, SNMP object types, property kinds and settings, find devices by MAC addresses or by
 * hostname and IP, and create, read and update single objects. Every method takes a
 * CancellationToken.
 */
using Mimerex.Snmp.Scanner.Models;
using Mimerex.Snmp.Scanner.Models.SnmpDevices;
using Mimerex.Snmp.Scanner.Providers;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Identity.Client;
using Microsoft.Identity.Web;
using NCrontab;
using NLog;
using NLog.Extensions.Logging;
using RestSharp;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Snmp.Scanner.Services
{
    public interface IRestApiClient
    {
        /// <summary>
        /// Builds a device from a template object. parentObjectId may be null, and the exclusion
        /// argument is a sequence of PropertyKindBase values rather than bare ints.
        /// </summary>
        Task<Models.Object> CreateDevice(int templateObjectId, int? parentObjectId, IEnumerable<Models.PropertyKindBase> excludeGeneratingPropertyKindIds, CancellationToken cancellationToken);
        /// <summary>
        /// The property names arrive as strings, so this signature does not fix which properties
        /// hold the hostname, the IP and the MAC addresses.
        /// </summary>
        Task<List<int>> FindDevicesByHostnameOrIpWithoutMacAddresses(string hostname, string ipAddress, string hostnamePropertyName, string ipAddressPropertyName, string macAddressesPropName, CancellationToken cancellationToken);
        Task<List<int>> FindDevicesByMacAddresses(List<string> macAddresses, string macAddressesPropName, CancellationToken cancellationToken);
        Task<Models.Object> GetDevice(int objectId, CancellationToken cancellationToken);
        /// <summary>
        /// Takes an object type list, such as the one GetObjectTypes returns, and its int? result
        /// allows null.
        /// </summary>
        Task<int?> GetFoundNetworkDevicesFolderId(List<Models.ObjectType> objectTypes, CancellationToken cancellationToken);
        Task<List<Models.ObjectType>> GetObjectTypes(CancellationToken cancellationToken);
        Task<IEnumerable<Models.PropertyKind>> GetObjectProperties(CancellationToken cancellationToken);
        Task<List<Models.SnmpObjectType>> GetSnmpObjectTypes(CancellationToken cancellationToken);
        Task<bool> UpdateDevice(int objectId, Models.ObjectProperties objectProperties, CancellationToken cancellationToken);
        Task<Models.AssetSettings> GetSettings(CancellationToken cancellationToken);
        Task<Models.SystemSettings> GetSystemSettings(CancellationToken cancellationToken);
    }
}
