/*
 * Wraps a RestSharp client for the agent REST API and offers four operations: reading the
 * published agent version, polling for the next scheduled scan, downloading the installer MSI into
 * the update folder, and posting scan results. Each operation gets its client through
 * GetRestApiClient. That method compares the configured base URL and a string signature of the
 * local proxy settings with the values used for the last build, and disposes and rebuilds the
 * client when either differs. An options OnChange callback registered in the constructor runs the
 * same check, so currentBaseUrl, currentProxySignature and restClient are shared between request
 * paths and that callback. Failures are logged and turned into fallback results ("0.0.0", null or
 * false) instead of being thrown to callers.
 */
using Mimerex.AgentService.Models;
using Mimerex.AgentService.Models.Options;
using Mimerex.AgentService.Models.RestApiModels;
using Mimerex.AgentService.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using RestSharp;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Mimerex.AgentService.Services.Implementations;

/// <summary>
/// Central API client responsible for communication with the Agent REST API.
///
/// Key responsibilities:
/// - Manage REST client lifecycle (single instance, recreated only when required)
/// - Handle proxy configuration (including authentication types)
/// - Monitor configuration changes (Options Monitor for RestApiOptions)
/// - Execute core API operations (version check, installer download, scan retrieval, scan submission)
///
/// Design principles:
/// - Lazy recreation of RestClient (only when effective configuration changes)
/// - Safe reuse of HttpClient (avoid connection pool exhaustion)
/// - Centralized error handling for proxy-related scenarios
///
/// Reliability:
/// - RestApiClient is designed to behave as a singleton within the Agent service
/// - Prevents socket exhaustion caused by repeated HttpClient creation
/// - Proxy changes are applied atomically via full client recreation
/// - Future REST operations automatically use updated configuration
///  
/// Proxy handling:
/// - Proxy settings are resolved from AgentDataService (local state, not API)
/// - Proxy configuration includes address, port, and authentication method
/// - Proxy is applied during RestClient initialization
///
/// Supported proxy authentication types:
/// - Windows: Uses current Windows identity (Kerberos/NTLM via Negotiate)
/// - UserPass: Uses username, password, and domain (NTLM style)
/// - Anonymous: No authentication
///
/// Important:
/// - Proxy configuration changes require client recreation
/// - Existing HttpClient and connections are disposed during recreation
/// - Fresh client instance is created with updated proxy settings
/// </summary>
public class RestApiClient : IRestApiClient
{
    /// <summary>
    /// Source of the agent state, which supplies the proxy settings used to build the client and
    /// the authentication code attached to requests.
    /// </summary>
    private readonly IAgentDataService agentDataService;
    protected readonly ILogger<RestApiClient> logger;
    /// <summary>
    /// Supplies the base URL. CurrentValue is reread on every client check, so updated options are
    /// seen without restarting.
    /// </summary>
    private readonly IOptionsMonitor<RestApiOptions> restApiOptionsMonitor;

    /// <summary>
    /// Base URL and proxy signature that the current restClient was built with. Both start null, so
    /// the first non-console call to GetRestApiClient always builds a client.
    /// </summary>
    private string? currentBaseUrl;
    private string? currentProxySignature;
    /// <summary>
    /// Replaced rather than modified on each rebuild; the previous instance is disposed before the
    /// new one is assigned.
    /// </summary>
    private RestClient restClient;

    private const string MimerexApiVersion = "v1";

    /// <summary>
    /// Counts builds so that the very first construction is never logged as a recreation.
    /// </summary>
    int recreateCount = 0;
    readonly string RestClientRecreatedMessage = "RestApiClient recreated";

    public RestApiClient(ILogger<RestApiClient> logger,
                         IOptionsMonitor<RestApiOptions> restApiOptionsMonitor,
                         IAgentDataService agentDataService)
    {
        this.logger = logger;
        this.restApiOptionsMonitor = restApiOptionsMonitor;
        this.agentDataService = agentDataService;

        // Built eagerly with logRecreateEvent false, so the initial build is not reported as a
        // recreation.
        restClient = GetRestApiClient(logRecreateEvent: false);

        // The callback ignores the options value it is handed; RecreateClient rereads CurrentValue
        // itself.
        restApiOptionsMonitor.OnChange(call =>
        {
            RecreateClient();
        });

        logger.LogTrace("RestApiClient created");
    }

    /// <summary>
    /// Recreates REST client only if Base URL changed
    /// </summary>
    private void RecreateClient()
    {
        try
        {
            // Only a base URL change gets past this check. Proxy-only changes are picked up lazily
            // by the next request, because GetRestApiClient also compares the proxy signature.
            var newBaseUrl = restApiOptionsMonitor.CurrentValue.Url;

            if (!string.Equals(currentBaseUrl, newBaseUrl, StringComparison.OrdinalIgnoreCase))
            {
                // The returned client is discarded because GetRestApiClient stores the new
                // instance in restClient itself. Its own logging is suppressed since the two
                // messages below report the change.
                GetRestApiClient(logRecreateEvent: false);
                logger.LogInformation("RestApiClient base URL updated to {url}", newBaseUrl);
                logger.LogInformation("{RestClientRecreatedMessage}", RestClientRecreatedMessage);
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to apply updated RestApiClient base URL.");
        }
    }

    /// <summary>
    /// Returns the REST client, recreating it when the base URL or proxy settings changed.
    /// </summary>
    private RestClient GetRestApiClient(bool logRecreateEvent = true)
    {
        // In console mode no agent state is read and no build happens, so whatever is held in
        // restClient is returned unchanged.
        if (!CmdLine.RunningFromConsole())
        {
            AgentStateModel agentState = agentDataService.GetState();

            var newBaseUrl = restApiOptionsMonitor.CurrentValue.Url;
            var newProxySignature = CreateProxySignature(agentState.ProxySettings);

            // Rebuild when no URL has been recorded yet, when the URL differs ignoring case, or
            // when the proxy signature differs in any character. For example, changing only the
            // proxy username from "a" to "A" rebuilds, while changing only the letter case of the
            // URL does not.
            var shouldRecreate =
                string.IsNullOrWhiteSpace(currentBaseUrl) ||
                !string.Equals(currentBaseUrl, newBaseUrl, StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(currentProxySignature, newProxySignature, StringComparison.Ordinal);

            if (shouldRecreate)
            {
                // Null-conditional because nothing has been assigned to the field before the first
                // build.
                restClient?.Dispose();

                currentBaseUrl = newBaseUrl;
                currentProxySignature = newProxySignature;

                var restClientOptions = new RestClientOptions(currentBaseUrl);

                // When the proxy is disabled, Proxy is set to null explicitly. When it is enabled
                // but SetProxy rejects the address, Proxy is left unassigned.
                if (agentState.ProxySettings.Enabled)
                {
                    SetProxy(agentState.ProxySettings, restClientOptions);
                }
                else
                {
                    restClientOptions.Proxy = null;
                }

                restClient = new RestClient(restClientOptions);

                // recreateCount is 0 only on the first build, so that build is never logged. Later
                // builds log only when the caller did not suppress it.
                if (recreateCount != 0 && logRecreateEvent)
                    logger.LogInformation("{RestClientRecreatedMessage}", RestClientRecreatedMessage);

                recreateCount++;
            }
        }

        return restClient;
    }

    /// <summary>
    /// Fetches the agent resource and returns its Version string. Every failure path (non-200
    /// status, missing body, null deserialization, proxy error or exception) ends at the "0.0.0"
    /// fallback.
    /// </summary>
    public async Task<string> GetAgentVersionAsync(CancellationToken cancellationToken)
    {
        logger.LogTrace("");

        string result;

        try
        {
            var request = new RestRequest("/v1/agent", Method.Get);

            // ExecuteAsync<Agent> already deserializes, but the code below reads Content and
            // deserializes it again with Newtonsoft, so only the raw body matters.
            var restResponse = await GetRestApiClient().ExecuteAsync<Agent>(request, cancellationToken);

            // Only a 200 with a non-null body counts as success; other 2xx codes such as 204 go to
            // the generic error branch.
            if (restResponse?.Content != null && restResponse?.StatusCode == HttpStatusCode.OK)
            {
                var data = JsonConvert.DeserializeObject<Agent>(restResponse.Content);
                if (data is not null)
                {
                    return data.Version;
                }
                else
                {
                    logger.LogError("{GetAgentVersion} - Could not deserialize data from REST API.", nameof(GetAgentVersionAsync));
                }
            }
            else if (restResponse?.StatusCode == HttpStatusCode.ProxyAuthenticationRequired || IsProxyResponse(restResponse?.ErrorException))
            {
                // Reached on a 407 status, or when the transport error is an HttpRequestException
                // flagged as a proxy tunnel failure (see IsProxyResponse).
                logger.LogError(restResponse?.ErrorException, "{GetAgentVersion} - Could not load Agent version - Proxy authentication is required but not configured correctly.", nameof(GetAgentVersionAsync));

            }
            else
            {
                // Appends the response body after RestSharp's error message, separated by a blank
                // line, so error text sent by the server also reaches the log.
                string message = restResponse?.ErrorMessage;
                if (!string.IsNullOrEmpty(restResponse?.Content))
                {
                    message += "\n\n" + restResponse?.Content;
                }

                logger.LogError(restResponse?.ErrorException,
                    "{GetAgentVersion} - Response from the REST API ends with status code: {statusCode} and message: {message}",
                    nameof(GetAgentVersionAsync), restResponse?.StatusCode, message);
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "{GetAgentVersion} - Could not load Agent version.", nameof(GetAgentVersionAsync));
        }

        // Fallback for every path that did not return above; callers receive this value instead of
        // an exception.
        result = "0.0.0";

        return result;
    }

    /// <summary>
    /// Asks the API whether a scan is due for this device. The ScanSettings are returned only for a
    /// 200 response whose JSON holds a numeric scanId and the keys scanType, swInclude, swExclude
    /// and swFull, and whose deserialized ScanId is non-zero. Every other outcome is logged and
    /// returns null.
    /// </summary>
    public async Task<ScanSettings?> IsScanRequestedAsync(AgentData agentData, CancellationToken cancellationToken)
    {
        logger.LogTrace("{MimerexAgentDeviceId} {BiosSerialNumber} {ChassisTypeId} {Hostname} {MacAddresses} {Model} {AgentVersion}",
            agentData.MimerexAgentDeviceId, agentData.BiosSerialNumber, agentData.ChassisTypeId, agentData.Hostname,
            agentData.MacAddresses, agentData.Model, agentData.AgentVersion);

        ScanSettings? result = null;

        try
        {
            var request = new RestRequest("/v1/agent/nextScheduledScan", Method.Get);

            // The auth key is written into the caller's AgentData instance before serialization,
            // so that object still carries the key after this method returns.
            agentData.AuthKey = GetRestApiAuthKey();

            // The request was built with Method.Get, but ExecutePostAsync below sends it as POST
            // with this JSON body.
            request.AddJsonBody(agentData);

            // The auth code is masked as *** in the log, and the URL shown is the cached base URL
            // joined with the resource path.
            logger.LogInformation("{IsScanRequested} - Contacting REST API: " +
                "\r\n                - URL: {url}" +
                "\r\n                - AuthCode: {authCode}" +
                "\r\n                - Agent Device ID: {agentDeviceId}" +
                "\r\n                - Bios SN: {biosSn}" +
                "\r\n                - MAC addresses: {macAddresses}" +
                "\r\n                - Model: {model}" +
                "\r\n                - Chassis types ID: {chassisTypeId}", nameof(IsScanRequestedAsync),
                this.currentBaseUrl + request.Resource, "***", agentData.MimerexAgentDeviceId, agentData.BiosSerialNumber, agentData.MacAddresses, agentData.Model, agentData.ChassisTypeId);

            var restResponse = await GetRestApiClient().ExecutePostAsync<ScanSettings>(request, cancellationToken);

            if (restResponse?.Content != null && restResponse.StatusCode == HttpStatusCode.OK)
            {
                var data = JsonConvert.DeserializeObject<ScanSettings>(restResponse.Content);
                if (data is not null)
                {
                    // The body is parsed again as a JObject to check which keys are present. The
                    // typed object cannot show this, because missing keys just leave default
                    // values.
                    var parsedRestResponse = JObject.Parse(restResponse.Content);

                    // Descendants walks the whole JSON tree, so a scanId nested at any depth
                    // satisfies the check; the first match in document order is used.
                    JProperty? scanIdProperty = parsedRestResponse.Descendants().OfType<JProperty>().FirstOrDefault(p => p.Name == "scanId");
                    if (scanIdProperty is null)
                    {
                        logger.LogError("{IsScanRequested} - Returned data doesn't have scanId key.", nameof(IsScanRequestedAsync));
                        return null;
                    }
                    else
                    {
                        // The value is checked through its string form, so 42 and "42" pass while
                        // "abc", 4.5 or a JSON null fail. The parsed number only validates; the
                        // returned ScanId comes from the deserialized object.
                        if (!int.TryParse(scanIdProperty.Value.ToString(), out int scanId))
                        {
                            logger.LogError("{IsScanRequested} - Returned scanId {data} is not a number.", nameof(IsScanRequestedAsync), scanIdProperty.Value.ToString());
                            return null;
                        }
                    }

                    // Only the presence of these keys is checked, not their values, so a key
                    // present with a null value still passes.
                    bool swScanTypeWork = parsedRestResponse.Descendants().OfType<JProperty>().Any(p => p.Name == "scanType");

                    bool swIncValue = parsedRestResponse.Descendants().OfType<JProperty>().Any(p => p.Name == "swInclude");
                    bool swExcValue = parsedRestResponse.Descendants().OfType<JProperty>().Any(p => p.Name == "swExclude");
                    bool swFullValue = parsedRestResponse.Descendants().OfType<JProperty>().Any(p => p.Name == "swFull");

                    if (!swScanTypeWork || !swIncValue || !swExcValue || !swFullValue)
                    {
                        logger.LogError("{IsScanRequested} - Scan data in the request are corrupted.", nameof(IsScanRequestedAsync));
                        return null;
                    }

                    // A ScanId of 0 is treated as no scan scheduled. It returns null just like the
                    // error paths, so callers cannot tell the two apart from the return value.
                    if (data.ScanId == 0)
                    {
                        logger.LogInformation("{IsScanRequested} - No scan requested at now.", nameof(IsScanRequestedAsync));
                        return null;
                    }
                    else
                    {
                        result = data;
                        logger.LogInformation("{IsScanRequested} - Returned scan ID: {scanId}", nameof(IsScanRequestedAsync), data.ScanId);
                    }
                }
                else
                {
                    logger.LogError("{IsScanRequested} - Could not deserialize data from REST API.", nameof(IsScanRequestedAsync));
                    return null;
                }
            }

            else if (restResponse?.StatusCode == HttpStatusCode.ProxyAuthenticationRequired || IsProxyResponse(restResponse?.ErrorException))
            {
                logger.LogError(restResponse?.ErrorException, "{IsScanRequested} - Could not get scan data - Proxy authentication is required but not configured correctly.", nameof(IsScanRequestedAsync));
                return null;
            }
            else
            {
                // For failed responses the log prefers a message property found anywhere in a JSON
                // body. A body that is not JSON is logged raw, and with no body RestSharp's error
                // message is logged.
                if (restResponse?.Content != null)
                {
                    try
                    {
                        var parsedRestResponse = JObject.Parse(restResponse.Content);

                        var messageProperty = parsedRestResponse?.Descendants()?.OfType<JProperty>()?.FirstOrDefault(p => p.Name == "message");
                        string? messageValue = messageProperty?.Value?.ToString();

                        // If the body is valid JSON but has no message property, nothing is logged
                        // for this failure before returning null.
                        if (messageValue != null)
                        {
                            logger.LogError(
                                "{IsScanRequested} - Response from the REST API ends with status code: {statusCode} and message: {message}",
                                nameof(IsScanRequestedAsync),
                                restResponse?.StatusCode,
                                messageValue);
                        }
                    }
                    catch (JsonReaderException)
                    {
                        logger.LogError(
                            "{IsScanRequested} - Response from the REST API ends with status code: {statusCode} and message: {message}",
                            nameof(IsScanRequestedAsync), restResponse?.StatusCode, restResponse?.Content);
                    }
                }
                else
                {
                    logger.LogError(
                        "{IsScanRequested} - Response from the REST API ends with status code: {statusCode} and message: {message}",
                        nameof(IsScanRequestedAsync), restResponse?.StatusCode, restResponse?.ErrorMessage);
                }

                return null;
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "{IsScanRequested} - GetNextScheduledScan call ends with an error.", nameof(IsScanRequestedAsync));
            return null;
        }

        // Reached only on the success path with a non-zero ScanId, because every other branch has
        // already returned null.
        return result;
    }

    /// <summary>
    /// Downloads the installer as base64 text inside JSON, decodes it and writes it to the MSI path
    /// given by FileSystemUtils.GetUpdateFolder, creating the folder first if needed. Returns true
    /// only when the file was written.
    /// </summary>
    public async Task<bool> GetInstallerAsync(CancellationToken cancellationToken)
    {
        logger.LogTrace("");

        try
        {
            var request = new RestRequest("/v1/agent/installer", Method.Get);

            var restResponse = await GetRestApiClient().ExecuteAsync<AgentInstaller>(request, cancellationToken);

            if (restResponse?.Content != null && restResponse.StatusCode == HttpStatusCode.OK)
            {
                var data = JsonConvert.DeserializeObject<AgentInstaller>(restResponse.Content);
                if (data is null)
                {
                    logger.LogError("{GetInstaller} - Could not deserialize data from REST API.", nameof(GetInstallerAsync));
                    return false;
                }
                else
                {
                    // An empty or missing contentBytes is rejected before anything touches the
                    // file system.
                    if (string.IsNullOrEmpty(data.ContentBytes))
                    {
                        logger.LogError("{GetInstaller} - Problem in received data, contentBytes not found.", nameof(GetInstallerAsync));
                        return false;
                    }

                    FileSystemUtils.GetUpdateFolder(out string folderMimerexUpdate, out string fileMsiAgentSetup);

                    // An empty folder path is treated as the failure signal from GetUpdateFolder.
                    // The folder is created if absent, and the file path is used exactly as
                    // returned.
                    if (folderMimerexUpdate == string.Empty)
                    {
                        logger.LogError("{GetInstaller} - Could not find update folder.", nameof(GetInstallerAsync));
                        return false;
                    }

                    if (!Directory.Exists(folderMimerexUpdate))
                        Directory.CreateDirectory(folderMimerexUpdate);

                    try
                    {
                        // Convert.FromBase64String throws FormatException on invalid base64, which
                        // is caught here along with I/O errors. WriteAllBytes replaces any
                        // installer file already at that path.
                        File.WriteAllBytes(fileMsiAgentSetup, Convert.FromBase64String(data.ContentBytes));
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "{GetInstaller} - Problem in writing MSI to Update folder.", nameof(GetInstallerAsync));
                        return false;
                    }
                }
            }
            else
            {
                // Unlike the version and scan-request calls, proxy failures are not singled out
                // here and are logged with the generic status message.
                logger.LogError(restResponse?.ErrorException,
                    "{GetInstaller} - Response from the REST API ends with status code: {statusCode}",
                    nameof(GetInstallerAsync), restResponse?.StatusCode);
                return false;
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "{GetInstaller} - Ends with an error.", nameof(GetInstallerAsync));
            return false;
        }

        logger.LogInformation("{GetInstaller} - Download finished.", nameof(GetInstallerAsync));

        return true;
    }

    /// <summary>
    /// Posts a scan result and reports success only on HTTP 204. Any other status, including 200,
    /// falls through to the generic failure log and returns false.
    /// </summary>
    public async Task<bool> SendScanAsync(string hostName, int scanId, string encodedData, CancellationToken cancellationToken)
    {
        logger.LogTrace("{HostName} {ScanId}", hostName, scanId);

        try
        {
            var request = new RestRequest("/v1/agent/scan", Method.Get);

            // The body carries the auth key read fresh from agent state, along with the scan ID,
            // the host name and the encoded payload passed through unchanged.
            request.AddJsonBody(CreateAgentScanData(hostName, scanId, encodedData));

            var restResponse = await GetRestApiClient().ExecutePostAsync<ODataResponse>(request, cancellationToken);

            if (restResponse != null && restResponse.StatusCode == HttpStatusCode.NoContent)
            {
                logger.LogInformation("{SendScan} - Scan data sent successfully.", nameof(SendScanAsync));
                return true;
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "{SendScan} - Could not send Agent scan data.", nameof(SendScanAsync));
            return false;
        }

        logger.LogError("{SendScan} - Scan data sending failed.", nameof(SendScanAsync));
        return false;
    }

    private AgentScan CreateAgentScanData(string hostName, int scanId, string encodedData)
    {
        AgentScan scanData = new AgentScan()
        {
            AuthKey = GetRestApiAuthKey(),
            ScanId = scanId,
            ContentBytes = encodedData,
            Hostname = hostName
        };

        return scanData;
    }

    /// <summary>
    /// Read from agent state on every call, so a changed authentication code takes effect on the
    /// next request without rebuilding the client.
    /// </summary>
    private string GetRestApiAuthKey()
    {
        return agentDataService.GetState().AuthenticationCode;
    }

    /// <summary>
    /// Flattens every proxy setting that affects the connection or authentication into one
    /// pipe-separated string, so GetRestApiClient can detect changes with a single comparison; null
    /// settings give the empty string. For example, if GetProxyAddress returns proxy.local:8080,
    /// enabled UserPass settings with user u, domain d and password p give
    /// 1|UserPass|proxy.local:8080|u|d|p.
    /// </summary>
    private string CreateProxySignature(ProxySettings? proxy)
    {
        if (proxy == null)
        {
            return string.Empty;
        }

        var address = proxy.GetProxyAddress()?.Trim() ?? string.Empty;
        var authType = proxy.AuthenticationType.ToString();
        var enabled = proxy.Enabled ? "1" : "0";

        // Include auth-relevant settings so changes trigger client recreation
        var username = proxy.Username?.Trim() ?? string.Empty;
        var domain = proxy.Domain?.Trim() ?? string.Empty;
        var password = proxy.Password?.Trim() ?? string.Empty;

        // Values are trimmed first, so edits that only add or remove surrounding whitespace do not
        // trigger a rebuild.
        return string.Join("|", enabled, authType, address, username, domain, password);
    }

    /// <summary>
    /// Sets options.Proxy from the settings. When the address is blank or is not a valid absolute
    /// URI after normalization, it logs a warning and leaves options.Proxy untouched.
    /// </summary>
    private void SetProxy(ProxySettings proxyOptions, RestClientOptions options)
    {
        string? address = proxyOptions.GetProxyAddress();

        if (string.IsNullOrWhiteSpace(address))
        {
            logger.LogWarning("{SetProxy} - Proxy address format is incorrect, either address or port is not set.", nameof(SetProxy));
            return;
        }

        // Normalize absolute URI
        if (!address.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
            !address.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            address = "http://" + address;
        }

        if (!Uri.TryCreate(address.Trim(), UriKind.Absolute, out var proxyUri))
        {
            logger.LogWarning("{SetProxy} - Provided proxy address '{proxy}' is not a valid URI after normalization.", nameof(SetProxy), address);
            return;
        }

        // UserPass builds a NetworkCredential from trimmed values and passes null for blank parts.
        // Windows uses the process's default credentials. Any other type, including Anonymous,
        // sets the proxy with no credentials.
        if (proxyOptions.AuthenticationType == ProxyAuthenticationType.UserPass)
        {
            try
            {
                var creds = new NetworkCredential(
                    string.IsNullOrWhiteSpace(proxyOptions.Username) ? null : proxyOptions.Username.Trim(),
                    string.IsNullOrWhiteSpace(proxyOptions.Password) ? null : proxyOptions.Password.Trim(),
                    string.IsNullOrWhiteSpace(proxyOptions.Domain) ? null : proxyOptions.Domain.Trim());

                options.Proxy = new WebProxy(proxyUri) { Credentials = creds };
                logger.LogInformation("{SetProxy} - Using configured proxy {proxy} for authentication type {auth}.", nameof(SetProxy), proxyUri, ProxyAuthenticationType.UserPass);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "{SetProxy} - Failed to configure proxy {proxy}", nameof(SetProxy), address);
            }
        }
        else if (proxyOptions.AuthenticationType == ProxyAuthenticationType.Windows)
        {
            try
            {
                options.Proxy = new WebProxy(proxyUri) { Credentials = CredentialCache.DefaultCredentials };
                logger.LogInformation("{SetProxy} - Using configured proxy {proxy} for authentication type {auth}.", nameof(SetProxy), proxyUri, ProxyAuthenticationType.Windows);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "{SetProxy} - Failed to configure proxy {proxy}", nameof(SetProxy), address);
            }
        }
        else
        {
            try
            {
                options.Proxy = new WebProxy(proxyUri);
                logger.LogInformation("{SetProxy} - Using configured proxy {proxy} for authentication type {auth}", nameof(SetProxy), proxyUri, ProxyAuthenticationType.Anonymous);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "{SetProxy} - Failed to configure proxy {proxy}", nameof(SetProxy), address);
            }
        }
    }

    /// <summary>
    /// Treats a transport exception as a proxy failure only when it is an HttpRequestException
    /// whose HttpRequestError is ProxyTunnelError; null and every other exception type give false.
    /// </summary>
    private bool IsProxyResponse(Exception? ex)
    {
        if (ex is null)
        {
            return false;
        }

        if (ex is HttpRequestException httpEx)
        {
            return httpEx.HttpRequestError == HttpRequestError.ProxyTunnelError;
        }

        return false;
    }
}
