/*
 * Forwards ticket, approval, mail, asset and command events to a separate CustomApps web service
 * as JSON POST requests and turns its replies into typed results. Every public operation calls
 * PostRequest with a path prefix and an operation name. PostRequest builds the URL from the
 * configured base, attaches the current person id and an authorization header, and blocks on the
 * response. It may also record timing statistics, and it returns the body text or null on any
 * failure. The wrappers then map null or empty text to a default result, parse booleans with a
 * fallback, or deserialize JSON. A separate health check issues a GET with its own short-lived
 * client.
 */
using Mimerex.API.AM.Service;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service.Interface;
using Mimerex.API.Context;
using Mimerex.API.SD.Service;
using Mimerex.API.Setting;
using Mimerex.Global.Performance;
using Mimerex.Global.Performance.Models;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.Common.Service.Implementation
{
    /// <summary>
    /// Implements the AM, SD, common and internal client interfaces in one class, so all those
    /// callers share the same request path and configuration.
    /// </summary>
    internal class CustomAppsClientService : ServiceBase, ICustomAppsClientService, IAMCustomAppsClientService, ISDCustomAppsClientService, ICommonCustomAppsClientService, IInternalCustomAppsClientService
    {
        private readonly IPropertyRepository propertyRepository;
        private readonly ICurrentPersonService currentPersonService;
        private readonly IMSEntraTenantRepository entraTenantRepository;
        private readonly IPerformanceService performanceService;

        //path segment of CustomApps WebAPI controllers. AM - Assets and Users, SD - Service Desk, Common - controllers common for ITHD and FMS
        private const string SDPathPrefix = "SD";
        private const string AMPathPrefix = "AM";
        private const string CommonPathPrefix = "Common";

        /// <summary>
        /// Builds a new client on each access, with default credentials, the 20-minute timeout and
        /// a freshly computed auth header. Callers must dispose it, as PostRequest does with using.
        /// </summary>
        private HttpClient Client
        {
            get
            {
                HttpClient client = new HttpClient(new HttpClientHandler() { UseDefaultCredentials = true });
                client.Timeout = TimeSpan.FromMinutes(TimeoutMinutes);
                AddAuthHeader(client);

                return client;
            }
        }

        /// <summary>
        /// Reads the base URL from the property repository on every access and throws
        /// CustomAppsWebServiceNotAvailableException when it is null or empty.
        /// </summary>
        private Uri CustomAppsWSUrl
        {
            get
            {
                string customAppsWSUrl = propertyRepository.CustomAppsWebServiceUrl.Value;
                if (string.IsNullOrEmpty(customAppsWSUrl))
                {
                    throw new CustomAppsWebServiceNotAvailableException("CustomApps WebService URL is not set. Check URL in 'CustomAppsWebService.Url' property in tProperty table.");
                }

                    //base URL needs to end with a '/' character
                if (!customAppsWSUrl.EndsWith('/'))
                {
                    customAppsWSUrl += "/";
                }

                return new Uri(customAppsWSUrl);
            }
        }

        /// <summary>
        /// Logged on every failure in PostRequest, and used as the message text in the default
        /// results returned when the service gives no reply.
        /// </summary>
        private readonly string ErrorMsg = "CustomApps WebService encountered error or is not available";

        //don't wait longer than 20 minutes for response from CA web service - long request timeout is set automatically.
        //Since CA web service might call Tapi queries that take a long time to finish in custom apps that run
        //on background thread like periodic actions; if our HttpClient fails after 60 seconds it will leave Tapi query hanging!
        //Executing long CA script without monitoring (which could happen if this timeout was longer than CA script run timeout and user has configured no monitoring) is extremely undesirable, since it could then try to Insert/Edit/Delete while Ticket App is locked by CA script execution, thus corrupting data.
        private readonly int TimeoutMinutes = 20;

        public CustomAppsClientService(IPropertyRepository propertyRepository, ICurrentPersonService currentPersonService, IMSEntraTenantRepository entraTenantRepository, IPerformanceService performanceService)
        {
            this.propertyRepository = propertyRepository;
            this.currentPersonService = currentPersonService;
            this.entraTenantRepository = entraTenantRepository;
            this.performanceService = performanceService;
        }

        private void AddAuthHeader(HttpClient client)
        {
            //In DEV environments AuthProvider might not be set properly
            const string AUTH_HEADER = "Authorization";
            // Removing first keeps at most one Authorization header, even when this runs on a
            // client that already has one.
            client.DefaultRequestHeaders.Remove(AUTH_HEADER);

            // Only the first Entra tenant row is used. With no rows the tenant id is null and is
            // passed on as such.
            string tenantId = entraTenantRepository.GetAll().FirstOrDefault()?.AzureTenantId;
            string authorization = ProviderSetting.WebServiceAuthenticationProvider?.GetAuthorizationHeaderValue(default, IWebServiceAuthenticationProvider.ApplicationType.Default, tenantId);
            // When no authentication provider is set or it returns an empty value, the request
            // goes out without an Authorization header, relying on default credentials alone.
            if (!string.IsNullOrEmpty(authorization))
            {
                // TryAddWithoutValidation adds the provider's value as given, without the format
                // parsing that Add would apply.
                client.DefaultRequestHeaders.TryAddWithoutValidation(AUTH_HEADER, authorization);
            }
        }

        public void IActAutoAction_OnActChanged(OnActChangedRequest onActChangedRequest)
        {
            // Event notifications ignore the response. A failed call is only logged inside
            // PostRequest and never reaches the caller.
            PostRequest(onActChangedRequest, SDPathPrefix, "IActAutoAction_OnActChanged");
        }

        public void IActAutoAction_OnActCreated(OnActCreatedRequest onActCreatedRequest)
        {
            PostRequest(onActCreatedRequest, SDPathPrefix, "IActAutoAction_OnActCreated");
        }

        public void IActAutoAction_OnActRemoved(OnActRemovedRequest onActRemovedRequest)
        {
            PostRequest(onActRemovedRequest, SDPathPrefix, "IActAutoAction_OnActRemoved");
        }

        public void ITicketApprovalAutoAction_OnApproved(OnApprovedRequest onApprovedRequest)
        {
            PostRequest(onApprovedRequest, SDPathPrefix, "ITicketApprovalAutoAction_OnApproved");
        }

        public void ITicketApprovalAutoAction_OnApproverAdded(OnApproverAddedRequest onApproverAddedRequest)
        {
            PostRequest(onApproverAddedRequest, SDPathPrefix, "ITicketApprovalAutoAction_OnApproverAdded");
        }

        public void ITicketApprovalAutoAction_OnApproverCanceled(OnApproverCanceledRequest onApproverCanceledRequest)
        {
            PostRequest(onApproverCanceledRequest, SDPathPrefix, "ITicketApprovalAutoAction_OnApproverCanceled");
        }

        public void ITicketApprovalAutoAction_OnRejected(OnRejectedRequest onRejectedRequest)
        {
            PostRequest(onRejectedRequest, SDPathPrefix, "ITicketApprovalAutoAction_OnRejected");
        }

        public void ITicketAutoAction_OnTicketChanged(OnTicketChangedRequest onTicketChangedRequest)
        {
            PostRequest(onTicketChangedRequest, SDPathPrefix, "ITicketAutoAction_OnTicketChanged");
        }

        public void ITicketAutoAction_OnTicketCreated(OnTicketCreatedRequest onTicketCreatedRequest)
        {
            PostRequest(onTicketCreatedRequest, SDPathPrefix, "ITicketAutoAction_OnTicketCreated");
        }

        //method returns true if message should be saved in DB, and false if message should be ignored
        public bool IMailMessageAutoAction_OnMessageReceived(OnMessageReceivedRequest onMessageReceivedRequest)
        {
            // Any failure, empty reply or text that bool.TryParse rejects yields true, so the
            // message is kept. bool.TryParse accepts true or false in any letter case.
            return StringToBool(PostRequest(onMessageReceivedRequest, SDPathPrefix, "IMailMessageAutoAction_OnMessageReceived")) ?? true;
        }

        public void IPeriodicAction_OnPeriod()
        {
            // No request model is sent. JsonConvert serializes null as the JSON literal null,
            // which becomes the request body.
            PostRequest(null, SDPathPrefix, "IPeriodicAction_OnPeriod");
        }

        public bool IsInterfaceActivated(IsInterfaceActivatedRequest request)
        {
            // The opposite fallback to the mail hook: a failed call or an unparsable reply reports
            // the interface as not activated.
            return StringToBool(PostRequest(request, AMPathPrefix, "IsInterfaceActivated")) ?? false;
        }

        public ObjectPropertyModifyResult IObjectPropertyAutoAction_OnObjectPropertyModifying(OnObjectPropertyModifyingRequest request)
        {
            string response = PostRequest(request, AMPathPrefix, "IObjectPropertyAutoAction_OnObjectPropertyModifying");
            // A null or empty reply, which PostRequest returns after any failure, becomes a result
            // built with false and the shared error message.
            if (!string.IsNullOrEmpty(response))
            {
                return Deserialize<ObjectPropertyModifyResult>(response);
            }
            else
            {
                return new ObjectPropertyModifyResult(false, ErrorMsg);
            }
        }

        public void IObjectPropertyAutoAction_OnObjectPropertyModified(OnObjectPropertyModifiedRequest request)
        {
            PostRequest(request, AMPathPrefix, "IObjectPropertyAutoAction_OnObjectPropertyModified");
        }

        public ObjectMoveResult IObjectMoveAutoAction_OnObjectMoving(OnObjectMovingRequest request)
        {
            string response = PostRequest(request, AMPathPrefix, "IObjectMoveAutoAction_OnObjectMoving");
            if (!string.IsNullOrEmpty(response))
            {
                return Deserialize<ObjectMoveResult>(response);
            }
            else
            {
                // Same fallback as the property hook: no reply gives a result built with false and
                // the shared error message.
                return new ObjectMoveResult(false, ErrorMsg);
            }
        }

        public void IObjectMoveAutoAction_OnObjectMoved(OnObjectMovedRequest request)
        {
            PostRequest(request, AMPathPrefix, "IObjectMoveAutoAction_OnObjectMoved");
        }

        public List<CustomViewDesc> IView_Show(GetCustomTicketViewRequest request)
        {
            string response = PostRequest(request, SDPathPrefix, "IView_Show");

            // List-returning operations give an empty list when there is no reply, so callers can
            // iterate without a null check.
            if (string.IsNullOrEmpty(response))
            {
                return new List<CustomViewDesc>();
            }
            else
            {
                return Deserialize<List<CustomViewDesc>>(response);
            }
        }

        public List<CommandDesc> ICommand_Show(GetCustomTicketCommandsRequest request)
        {
            string response = PostRequest(request, SDPathPrefix, "ICommand_Show");

            if (string.IsNullOrEmpty(response))
            {
                return new List<CommandDesc>();
            }
            else
            {
                return Deserialize<List<CommandDesc>>(response);
            }
        }

        public CommandResult ICommand_Run(RunCustomTicketCommandRequest request)
        {
            string response = PostRequest(request, SDPathPrefix, "ICommand_Run");

            // Run operations report a missing reply as an error-type CommandResult carrying the
            // shared message instead of throwing.
            if (string.IsNullOrEmpty(response))
            {
                return new CommandResult(MessageType.Error, ErrorMsg, null);
            }
            else
            {
                return Deserialize<CommandResult>(response);
            }
        }

        public CommandDesc GetCommand(GetCommandRequest request)
        {
            string response = PostRequest(request, SDPathPrefix, "GetCommand");

            if (string.IsNullOrEmpty(response))
            {
                // With no reply, the result is a CommandDesc made by its parameterless
                // constructor.
                return new CommandDesc();
            }
            else
            {
                return Deserialize<CommandDesc>(response);
            }
        }

        public List<CommandDesc> IGeneralCommand_Show(CustomGeneralCommandsRequest request)
        {
            string response = PostRequest(request, SDPathPrefix, "IGeneralCommand_Show");

            if (string.IsNullOrEmpty(response))
            {
                return new List<CommandDesc>();
            }
            else
            {
                return Deserialize<List<CommandDesc>>(response);
            }
        }

        public CommandResult IGeneralCommand_Run(RunCustomGeneralCommandRequest request)
        {
            string response = PostRequest(request, SDPathPrefix, "IGeneralCommand_Run");

            if (string.IsNullOrEmpty(response))
            {
                return new CommandResult(MessageType.Error, ErrorMsg, null);
            }
            else
            {
                return Deserialize<CommandResult>(response);
            }
        }

        public CommandDesc GetGeneralCommand(GetGeneralCommandRequest request)
        {
            string response = PostRequest(request, SDPathPrefix, "GetGeneralCommand");

            if (string.IsNullOrEmpty(response))
            {
                return new CommandDesc();
            }
            else
            {
                return Deserialize<CommandDesc>(response);
            }
        }

        public List<EntityTabShowResult> IEntityTab_Show(GetCustomEntityTabRequest request)
        {
            // Entity tab and entity command operations post under the Common prefix rather than
            // SD.
            string response = PostRequest(request, CommonPathPrefix, "IEntityTab_Show");

            if (string.IsNullOrEmpty(response))
            {
                return new List<EntityTabShowResult>();
            }
            else
            {
                return Deserialize<List<EntityTabShowResult>>(response);
            }
        }

        public List<EntityCommandShowResult> IEntityCommand_Show(GetCustomEntityCommandRequest request)
        {
            string response = PostRequest(request, CommonPathPrefix, "IEntityCommand_Show");

            if (string.IsNullOrEmpty(response))
            {
                return new List<EntityCommandShowResult>();
            }
            else
            {
                return Deserialize<List<EntityCommandShowResult>>(response);
            }
        }

        public CommandResult IEntityCommand_Run(RunCustomEntityCommandRequest request)
        {
            string response = PostRequest(request, CommonPathPrefix, "IEntityCommand_Run");

            if (string.IsNullOrEmpty(response))
            {
                return new CommandResult(MessageType.Error, ErrorMsg, null);
            }
            else
            {
                return Deserialize<CommandResult>(response);
            }
        }

      
        /// <summary>
        /// JSON parse errors are not caught here, because this runs outside PostRequest's try
        /// block, so they reach the caller. A reply of the literal null deserializes to null and is
        /// replaced by a new T, which needs a public parameterless constructor.
        /// </summary>
        public T Deserialize<T>(string serializedObject) where T : class
        { 
            return JsonConvert.DeserializeObject<T>(serializedObject) ?? Activator.CreateInstance<T>();
        }

        private bool? StringToBool(string input)
        {
            // Returns null instead of false for text that is not a boolean, so each caller can
            // choose its own default.
            return bool.TryParse(input, out bool value) ? value : null;
        }

        private StringContent Serialize(BaseRequest model)
        {
            return new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
        }

        //returns the response of the post request as a JSON-formatted string, or null in case of failure
        private string PostRequest(BaseRequest model, string productPathPrefix, string appsOperationName)
        {
            // Catches every exception below, logs it and returns null. This covers the
            // CustomAppsWebServiceNotAvailableException thrown for a missing URL or an
            // unsuccessful status, and errors surfaced through .Result such as timeouts or refused
            // connections.
            try
            {

                // Timing starts before serialization and the person lookup, so the client duration
                // covers them as well as the network call.
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();

                using (StringContent serializedModel = Serialize(model))
                {

                    // The null-conditional calls mean a missing current person just omits the
                    // header and later skips the statistics record.
                    int? currentPersonId = currentPersonService?.Get()?.iPersonId;
                    if (currentPersonId.HasValue)
                    {
                        // The person id travels as a content header of the request body.
                        serializedModel?.Headers?.Add("X-Mimerex-CAPersonId", currentPersonId.ToString());
                    }

                    Uri requestUri = new Uri(CustomAppsWSUrl, $"{productPathPrefix}/{appsOperationName}");
                    using HttpClient client = Client;
                    using HttpResponseMessage response = client.PostAsync(requestUri, serializedModel).Result;

                    // Stopped after the POST, which blocks the calling thread through .Result, so
                    // the client duration includes the wait for the remote method to finish.
                    stopwatch.Stop();

                    //handle performance statistics for CustomApps method calls
                    if (currentPersonId.HasValue && performanceService.ShouldWriteRecord(appsOperationName))
                    {
                        // Statistics are written only when a person is known and the performance
                        // service selects this operation name. They are recorded before the status
                        // check, so failed calls are counted too.
                        AppOperation appOperation = Performance.Instance.AppOperations.GetOperationByType(AppOperation.OperationType.CALL_APPS_METHOD);

                        IEnumerable<string> headers = new List<string>();
                        // The server reports its own duration in milliseconds, and without the
                        // header it stays 0. A value of 1500 becomes 1.5 seconds; a non-integer
                        // value makes int.Parse throw, which the outer catch turns into a null
                        // result.
                        int serverDuration = 0;
                        if(response.Headers.TryGetValues("X-Mimerex-CAServerDurationMs", out headers))
                        {
                            serverDuration = int.Parse(headers.First());
                        }

                        // The operation name is stored with underscores turned into dots, so
                        // ICommand_Run is recorded as ICommand.Run.
                        AppOperationRecord appOperationRecord = new AppOperationRecord
                        {
                            AppOperation = appOperation,
                            ServerDurationSeconds = serverDuration / 1000.0f,
                            OperationStart = DateTime.UtcNow,
                            ClientDurationSeconds = stopwatch.ElapsedMilliseconds / 1000.0f,
                            UserPersonId = currentPersonId.Value,
                            AppOperationData = new AppOperationData[]
                            {
                                new AppOperationData(){ DataName = "AppsOperation", TextDataValue = appsOperationName.Replace("_", ".") }
                            }
                        };
                        Performance.Instance.Data.Add(appOperationRecord);
                    }

                    // The error body is read into the exception message, and the exception is then
                    // caught below like any other failure.
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new CustomAppsWebServiceNotAvailableException($"CustomApps WebService encountered error or is not available at '{CustomAppsWSUrl.OriginalString}'. Check URL in 'CustomAppsWebService.Url' property in tProperty table and whether service is running. Detailed error: {response.Content.ReadAsStringAsync().Result}");
                    }

                    // On success the raw body is returned without checking that it is JSON; each
                    // caller decides how to read it.
                    return response.Content.ReadAsStringAsync().Result;
                }
            }
            catch(Exception exception)
            {
                // Returning null here is what lets the public wrappers treat null as the single
                // failure signal.
                Log.Error(exception, ErrorMsg);
                return null;
            }
        }

        public async Task<HttpResponseMessage> CheckHealthStatus(string url, CancellationToken cancellationToken)
        {
            Uri uri;
            // A blank or whitespace URL falls back to the configured base, which throws if that
            // property is empty. That exception is not caught in this method.
            if (!string.IsNullOrWhiteSpace(url))
            {
                // Future-proof: ensure trailing slash exists
                if (!url.EndsWith('/'))
                {
                    url += "/";
                }
                
                uri = new Uri(url);
            }
            else
            {
                uri = CustomAppsWSUrl;
            }
            
            // The tenant is resolved the same way as in AddAuthHeader: the first Entra tenant row,
            // or null.
            string tenantId = entraTenantRepository.GetAll().FirstOrDefault()?.AzureTenantId;
            
            // Use safe static method with using blocks - no instance fields involved
            return await PerformHealthCheckAsync(uri, tenantId, cancellationToken);
        }
        
        /// <summary>
        /// Static, so it depends only on its arguments and ProviderSetting. Unlike PostRequest it
        /// has no try/catch, so timeouts and connection errors propagate to the caller.
        /// </summary>
        internal static async Task<HttpResponseMessage> PerformHealthCheckAsync(Uri baseUri, string tenantId, CancellationToken cancellationToken)
        {
            // Create fresh handler and client with proper using blocks for guaranteed disposal
            using var handler = new HttpClientHandler { UseDefaultCredentials = true };
            // With disposeHandler false, the handler is left to its own using declaration. Both
            // are disposed when the method returns, the client first, after the response has
            // arrived.
            using var client = new HttpClient(handler, disposeHandler: false);
            
            // Configure timeout per-request to avoid static state
            client.Timeout = TimeSpan.FromSeconds(10);
            
            // Add auth header locally (don't touch shared client)
            string authorization = ProviderSetting.WebServiceAuthenticationProvider?.GetAuthorizationHeaderValue(default, IWebServiceAuthenticationProvider.ApplicationType.Default, tenantId);
            // With no provider or an empty value, the health request is sent with default
            // credentials only.
            if (!string.IsNullOrEmpty(authorization))
            {
                client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", authorization);
            }
            
            // Resolved relative to the base, so the base must end with a slash to keep its last
            // segment; both CustomAppsWSUrl and CheckHealthStatus ensure this.
            Uri finalUri = new Uri(baseUri, "healthStatus");
            
            // Return the response object - caller will dispose it
            // client and handler disposed when this method exits (using blocks above)
            return await client.GetAsync(finalUri, cancellationToken);
        }
    }
}
