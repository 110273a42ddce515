/*
 * Wraps an HTTP REST API that the scanner uses to read object types, SNMP object types, property
 * kinds and settings, to look up existing device objects by hostname, IP address or MAC addresses,
 * and to create and update device objects. The constructor builds one RestClient with a base URL
 * and an authenticator taken from options, and every method sends its request through that shared
 * client until Dispose releases it. Most methods follow the same pattern: build a relative
 * request, execute it, check for one expected status code, then parse the raw body with
 * Newtonsoft. In the request methods, errors and exceptions are logged and turned into null, false
 * or an empty list rather than being thrown. GetFoundNetworkDevicesFolderId ties several methods
 * together: it searches for a folder object, and if none is found it creates one with CreateDevice
 * and names it through GetObjectProperties and UpdateDevice.
 */
using Mimerex.Snmp.Scanner.Infrastructure;
using Mimerex.Snmp.Scanner.Models;
using Mimerex.Snmp.Scanner.Models.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using System.Net;
using Object = Mimerex.Snmp.Scanner.Models.Object;
using ObjectType = Mimerex.Snmp.Scanner.Models.ObjectType;

namespace Mimerex.Snmp.Scanner.Services.Implementation
{
    /// <summary>
    /// Holds no per-request state, so all calls share the same configured client.
    /// </summary>
    public class RestApiClient : IRestApiClient, IDisposable
    {
        protected readonly ILogger<RestApiClient> logger;

        private readonly RestApiOptions restApiOptions;

        /// <summary>
        /// Created once in the constructor with the base URL from options, so every request path
        /// below is relative to that URL; this instance owns the client and disposes it.
        /// </summary>
        private readonly IRestClient restClient;

        /// <summary>
        /// Only the search, GetDevice and UpdateDevice paths use this constant; the other methods
        /// hard-code "/V1", so changing it does not move those requests.
        /// </summary>
        private const string MimerexApiVersion = "V1";

        public RestApiClient(ILogger<RestApiClient> logger, IOptions<RestApiOptions> restApiOptions)
        {
            this.logger = logger;

            // Options are read once here, so later changes to RestApiOptions do not affect a
            // client that has already been built.
            this.restApiOptions = restApiOptions.Value;
            var restClientOptions = new RestClientOptions(this.restApiOptions.Url);
            // Authentication precedence: a non-empty client id wins even when a user name and
            // password are also set. Basic authentication needs both values to be non-null, but
            // empty strings still pass. Otherwise requests go out with no authenticator.
            if (!string.IsNullOrEmpty(this.restApiOptions.RestApiClientId))
            {
                logger.LogTrace("Using MS Entra authentication for Rest API.");
                restClientOptions.Authenticator = new AadAuthenticator(this.restApiOptions.RestApiClientId);
            }
            else if (this.restApiOptions.UserName != null && this.restApiOptions.Password != null)
            {
                logger.LogTrace("Using Basic authentication for Rest API.");
                restClientOptions.Authenticator = new HttpBasicAuthenticator(this.restApiOptions.UserName, this.restApiOptions.Password);
            }
            else
            {
                logger.LogTrace("Using no authentication for Rest API.");
            }
            // The authenticator is attached to the client options before the client is built, so
            // it applies to every request made by this instance.
            this.restClient = new RestClient(restClientOptions);
            logger.LogTrace("RestApiClient created");
        }

        public void Dispose()
        {
            logger.LogTrace("Disposing RestApiClient");
            // The null-conditional guards the case where the constructor threw before the client
            // was assigned.
            restClient?.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns null, not an empty list, when the status is not 200, the body or its Value is
        /// missing, or an exception occurs, so callers must check for null. $top=9999 caps the
        /// result, and any types beyond that count are not returned.
        /// </summary>
        public async Task<List<ObjectType>> GetObjectTypes(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            try
            {
                var request = new RestRequest($"/V1/objectTypes?$top=9999");
                // The typed Data of the response is not used; the raw Content string is parsed
                // again with Newtonsoft below.
                var response = await restClient.ExecuteAsync<ODataResponse<ObjectType>>(request, cancellationToken);
                if (response?.Content != null && response.StatusCode == HttpStatusCode.OK)
                {
                    var content = JsonConvert.DeserializeObject<ODataResponse<ObjectType>>(response.Content);
                    if (content?.Value != null)
                    {
                        return content.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Could not load object types.");
            }
            return null;
        }

        /// <summary>
        /// Works the same way as GetObjectTypes, including the null result on failure and the
        /// 9999-item cap.
        /// </summary>
        public async Task<List<SnmpObjectType>> GetSnmpObjectTypes(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            try
            {
                var request = new RestRequest($"/V1/snmpObjectTypes?$top=9999");
                var response = await restClient.ExecuteAsync<ODataResponse<SnmpObjectType>>(request, cancellationToken);
                if (response?.Content != null && response.StatusCode == HttpStatusCode.OK)
                {
                    var content = JsonConvert.DeserializeObject<ODataResponse<SnmpObjectType>>(response.Content);
                    if (content?.Value != null)
                    {
                        return content.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Could not load SNMP object types.");
            }
            return null;
        }

        /// <summary>
        /// Find-or-create: it first returns the Id of the first active object with kindId 29. A 200
        /// response with an empty list, or any other status, falls through to creating the folder
        /// from the template of object type 29. Returns null if neither step yields an Id.
        /// </summary>
        public async Task<int?> GetFoundNetworkDevicesFolderId(List<ObjectType> objectTypes, CancellationToken cancellationToken)
        {
            logger.LogTrace("{ObjectTypes}", objectTypes);
            try
            {
                var request = new RestRequest($"/V1/objects?top=1&$filter=isActive eq true and kindId eq 29");
                var response = await restClient.ExecuteAsync<ODataResponse<Object>>(request, cancellationToken);
                if (response?.Content != null && response.StatusCode == HttpStatusCode.OK)
                {
                    var content = JsonConvert.DeserializeObject<ODataResponse<Object>>(response.Content);
                    if (content?.Value != null && content.Value.Any())
                    {
                        return content.Value.FirstOrDefault()?.Id;
                    }
                }

                // objectTypes is only used here; a null list makes FirstOrDefault throw, which the
                // catch below logs before returning null.
                var objectType = objectTypes.FirstOrDefault(t => t.Id == 29);
                if (objectType?.DefaultTemplateObjectId != null)
                {
                    // Created with no parent and no excluded property kinds; CreateDevice returns
                    // null on failure, which the checks below handle.
                    var folderObject = await CreateDevice((int)objectType.DefaultTemplateObjectId, null, null, cancellationToken);
                    if (folderObject?.Id != null && !string.IsNullOrEmpty(objectType.Name))
                    {
                        var objectProperties = await GetObjectProperties(cancellationToken);
                        // Uses the name of the first property kind whose KindCode is 0 as the
                        // property to set; if there is none, the folder keeps its template name
                        // but its Id is still returned.
                        var nameProperty = objectProperties?.FirstOrDefault(p => p.KindCode == 0)?.Name;
                        if (!string.IsNullOrEmpty(nameProperty))
                        {
                            // The bool result is ignored, so the new folder's Id is returned even
                            // if the rename failed.
                            await UpdateDevice((int)folderObject.Id, new ObjectProperties
                            {
                                Value =
                                [
                                    new UpdateProperty
                                    {
                                        Name = nameProperty,
                                        Value = objectType.Name
                                    }
                                ]
                            }, cancellationToken);
                        }
                    }
                    return folderObject?.Id;
                }
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Could not find or create folder Found network devices.");
            }
            // Also reached when there is no object type 29 or it has no DefaultTemplateObjectId.
            return null;
        }

        /// <summary>
        /// Unlike the other methods, this path has no version prefix. It returns null both on a
        /// non-200 status and when an exception occurs.
        /// </summary>
        public async Task<IEnumerable<PropertyKind>?> GetObjectProperties(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            try
            {
                var request = new RestRequest($"/webhooks/suggestallobjectproperties");
                var response = await restClient.ExecuteAsync<IEnumerable<PropertyKind>>(request, cancellationToken);
                if (response?.Content != null && response.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<IEnumerable<PropertyKind>>(response.Content);
                }
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Could not load all object properties.");
            }
            return null;
        }

        public async Task<AssetSettings?> GetSettings(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            try
            {
                var request = new RestRequest($"/V1/assetSettings");
                var response = await restClient.ExecuteAsync<AssetSettings>(request, cancellationToken);
                if (response?.Content != null && response.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<AssetSettings>(response.Content);
                }
                // Reached on a non-200 status or an empty body; the status and raw body are logged
                // so the server's reply is visible.
                logger.LogError("Could not load Asset Management Settings. Response from REST API: {StatusCode} {Content}.", response?.StatusCode, response?.Content?.ToString());
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Could not load Asset Management Settings.");
            }
            return null;
        }

        public async Task<SystemSettings?> GetSystemSettings(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            try
            {
                var request = new RestRequest($"/V1/systemSettings");
                var response = await restClient.ExecuteAsync<SystemSettings>(request, cancellationToken);
                if (response?.Content != null && response.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<SystemSettings>(response.Content);
                }
                // Same failure logging as GetSettings: status and body are logged, then null is
                // returned.
                logger.LogError("Could not load System settings. Response from REST API: {StatusCode} {Content}.", response?.StatusCode, response?.Content?.ToString());
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Could not load System settings.");
            }
            return null;
        }

        /// <summary>
        /// Matches active objects whose hostname or IP property equals the given value and whose
        /// MAC property is null, so devices that already have MACs are left to
        /// FindDevicesByMacAddresses.
        /// </summary>
        public async Task<List<int>> FindDevicesByHostnameOrIpWithoutMacAddresses(string hostname, string ipAddress, string hostnamePropertyName, string ipAddressPropertyName, string macAddressesPropName, CancellationToken cancellationToken)
        {
            logger.LogTrace("{Hostname}, {IPAddress}, {HostnamePropertyName}, {IPAddressPropertyName}, {MacAddressesPropName}",
                hostname,
                ipAddress,
                hostnamePropertyName,
                ipAddressPropertyName,
                macAddressesPropName);
            var object_ids = new List<int>();
            try
            {
                // Single quotes in values are doubled. For example, hostname lab's-sw becomes
                // 'lab''s-sw'. A null hostname or IP interpolates as an empty string, giving eq
                // ''. Property names go through EscapeForRequest.
                var filter = $"filter=isActive eq 1 and ({hostnamePropertyName.EscapeForRequest()} eq '{hostname?.Replace("'", "''")}' or {ipAddressPropertyName.EscapeForRequest()} eq '{ipAddress?.Replace("'", "''")}') and {macAddressesPropName.EscapeForRequest()} eq null";
                var s2 = "select=Id";
                var s3 = "orderBy=Id asc";
                // In the interpolated string, "?${filter}" emits a literal $ before each part,
                // giving ?$filter=...&$select=Id&$orderBy=Id asc.
                var request = new RestRequest($"/{MimerexApiVersion}/objects?${filter}&${s2}&${s3}");
                var response = await restClient.ExecuteAsync<ODataResponse<Object>>(request, cancellationToken);
                if (response?.Content != null && response.StatusCode == HttpStatusCode.OK)
                {
                    var content = JsonConvert.DeserializeObject<ODataResponse<Object>>(response.Content);
                    if (content?.Value != null)
                    {
                        // Skips null entries and objects without an Id; the orderBy keeps the Ids
                        // in ascending order.
                        object_ids.AddRange(content.Value.Where(o => o != null && o.Id.HasValue).Select(o => o.Id.Value));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error while searching device by hostname '{Hostname}' or IP '{IpAddress}'", hostname, ipAddress);
            }

            // Returns an empty list, never null, on any failure, so callers cannot tell "no match"
            // apart from "request failed".
            return object_ids;
        }

        public async Task<List<int>> FindDevicesByMacAddresses(List<string> macAddresses, string macAddressesPropName, CancellationToken cancellationToken)
        {
            logger.LogTrace("{MacAddressesPropName}", macAddressesPropName);
            var object_ids = new List<int>();
            // A null or empty MAC list sends no request and returns an empty list.
            if (macAddresses != null && macAddresses.Count != 0)
            {
                try
                {
                    // Each MAC becomes one contains() term joined by "or". For example,
                    // ["aa","bb"] gives isActive eq 1 and (contains(P,'aa') or contains(P,'bb')),
                    // where P is the escaped property name; MAC values are inserted as given.
                    var filter = $"filter=isActive eq 1 and (" + string.Join(" or ", macAddresses.Select(mac => $"contains({macAddressesPropName.EscapeForRequest()},'{mac}')").ToArray()) + ")";
                    logger.LogDebug("Searching device with filter: {Filter}.", filter);
                    var s2 = "select=Id";
                    var s3 = "orderBy=Id asc";
                    var request = new RestRequest($"/{MimerexApiVersion}/objects?${filter}&${s2}&${s3}");
                    var response = await restClient.ExecuteAsync<ODataResponse<Object>>(request, cancellationToken);
                    if (response?.Content != null && response.StatusCode == HttpStatusCode.OK)
                    {
                        var content = JsonConvert.DeserializeObject<ODataResponse<Object>>(response.Content);
                        if (content?.Value != null)
                        {
                            object_ids.AddRange(content.Value.Where(obj => obj != null && obj.Id.HasValue).Select(obj => obj.Id.Value));
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Error while searching device by MAC: {MacAddresses}", string.Join(';', macAddresses.ToArray()));
                }
            }

            return object_ids;
        }

        /// <summary>
        /// Loads one object with its properties expanded. Returns null and logs a warning when the
        /// status is not 200, the body is empty, or the parsed object has no Id.
        /// </summary>
        public async Task<Object> GetDevice(int objectId, CancellationToken cancellationToken)
        {
            logger.LogTrace("{ObjectId}", objectId);
            try
            {
                var expand = $"$expand=properties";
                var request = new RestRequest($"/{MimerexApiVersion}/objects/{objectId}?{expand}");
                var response = await restClient.ExecuteAsync<Object>(request, cancellationToken);
                if (response?.Content != null && response.StatusCode == HttpStatusCode.OK)
                {
                    var deviceObject = JsonConvert.DeserializeObject<Object>(response.Content);
                    if (deviceObject != null && deviceObject.Id != null)
                    {
                        return deviceObject;
                    }
                }
                logger.LogWarning("Device with ID = {ObjectId} was not found.", objectId);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Error while getting device with id: {ObjectId}.", objectId);
            }
            return null;
        }

        /// <summary>
        /// Sends a JSON body with the template, optional parent and excluded property kinds. Only
        /// 201 Created counts as success; any other status, including 200, is logged and yields
        /// null.
        /// </summary>
        public async Task<Object> CreateDevice(int templateObjectId, int? parentObjectId, IEnumerable<PropertyKindBase> excludeGeneratingPropertyKindIds, CancellationToken cancellationToken)
        {
            logger.LogTrace("{TemplateObjectId} {ParentObjectId}", templateObjectId, parentObjectId);
            try
            {
                var request = new RestRequest($"/V1/objects");
                var createObjectRequest = new CreateObjectRequest
                {
                    TemplateObjectId = templateObjectId,
                    ParentObjectId = parentObjectId,
                    ExcludeGeneratingPropertyKindIds = excludeGeneratingPropertyKindIds
                };
                request.AddJsonBody(createObjectRequest);
                var response = await restClient.ExecutePostAsync<Object>(request, cancellationToken);
                if (response?.Content != null && response.StatusCode == HttpStatusCode.Created)
                {
                    return JsonConvert.DeserializeObject<Object>(response.Content);
                }
                else
                {
                    logger.LogError("Device was not created by template: {TemplateObjectId}. {Message}", templateObjectId, response?.Content);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error while creating device by template: {TemplateObjectId}.", templateObjectId);
            }
            return null;
        }

        /// <summary>
        /// Sends the property values as a JSON body. Success is only 204 No Content; a null
        /// response also fails the check and returns false. The ODataResponse type argument is not
        /// read, since no body is parsed.
        /// </summary>
        public async Task<bool> UpdateDevice(int objectId, ObjectProperties objectProperties, CancellationToken cancellationToken)
        {
            logger.LogTrace("{ObjectId}, {ObjectProperties}", objectId, objectProperties);
            try
            {
                var request = new RestRequest($"/{MimerexApiVersion}/objects/{objectId}/properties");
                request.AddJsonBody(objectProperties);
                var response = await restClient.ExecutePostAsync<ODataResponse<Object>>(request, cancellationToken);
                if (response?.StatusCode != HttpStatusCode.NoContent)
                {
                    logger.LogError("Object properties were not updated. Object ID: {ObjectId}. {Message}", objectId, response?.Content);
                    return false;
                }
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Error while updating device with ID {ObjectId}", objectId);
                return false;
            }
            return true;
        }
    }
}
