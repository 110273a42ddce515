/*
 * Sends extension hooks to an external CustomApps web service over HTTP and turns its replies into
 * results for the SD and AM modules. Each public hook hands its request to PostRequest, which
 * serializes it to JSON, posts it to the configured base URL plus a product prefix and the hook's
 * own method name, adds person and authorization headers, and may log a performance record.
 * PostRequest logs every exception and returns null, so the hooks treat an empty reply as failure
 * and return a fixed fallback such as false, true, an empty list or an error result. A separate
 * health check sends a GET request through its own named client.
 */
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Context;
using static Mimerex.API.Setting.ProviderSetting;
using Mimerex.Global.Performance;
using Newtonsoft.Json;
using System.Net;
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.Common.Service
{
    internal class CustomAppsClientService : ServiceBase,
        ICustomAppsClientService,
        IAMCustomAppsClientService,
        ISDCustomAppsClientService,
        ICommonCustomAppsClientService,
        IInternalCustomAppsClientService
    {
        private readonly IPropertyRepository propertyRepository;
        private readonly ICurrentPersonService currentPersonService;
        private readonly IMSEntraTenantRepository entraTenantRepository;
        private readonly IPerformanceService performanceService;
        private readonly IHttpClientFactory httpClientFactory;

        private Uri CustomAppsWSUrl
        {
            get
            {
                string url = propertyRepository.CustomAppsWebServiceUrl.Value;

                if (string.IsNullOrEmpty(url))
                {
                    throw new CustomAppsWebServiceNotAvailableException("CustomApps WebService URL is not set. Check URL in 'CustomAppsWebService.Url' property in tProperty table.");
                }

                if (!url.EndsWith('/'))
                {
                    url = url + "/";
                }

                return new Uri(url);
            }
        }

        /// <summary>
        /// Names of the HttpClient instances requested from the factory; the main client serves the
        /// hooks and the health check client serves PerformHealthCheckAsync.
        /// </summary>
        internal const string CustomAppsHttpClientName = "CustomAppsClient";
        internal const int CustomAppsHttpClientTimeoutMinutes = 20;
        internal const string CustomAppsHealthCheckHttpClientName = "CustomAppsHealthCheckClient";
        internal const int CustomAppsHealthCheckHttpClientTimeoutSeconds = 10;
        /// <summary>
        /// First path segment after the base URL, chosen per hook; Common is used by the hooks
        /// shared by both modules.
        /// </summary>
        private const string SDPathPrefix = "SD";
        private const string AMPathPrefix = "AM";
        private const string CommonPathPrefix = "Common";
        /// <summary>
        /// Used both as the log message when a call fails and as the message in fallback results.
        /// </summary>
        private readonly string ErrorMsg = "CustomApps WebService encountered error or is not available";

        public CustomAppsClientService(IPropertyRepository propertyRepository, ICurrentPersonService currentPersonService, IMSEntraTenantRepository entraTenantRepository, IPerformanceService performanceService, IHttpClientFactory httpClientFactory)
        {
            this.propertyRepository = propertyRepository;
            this.currentPersonService = currentPersonService;
            this.entraTenantRepository = entraTenantRepository;
            this.performanceService = performanceService;
            this.httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// The existing Authorization header is removed first so the header is never added twice to
        /// a client. The tenant id comes from the first stored Entra tenant and is null when there
        /// is none; if the provider is null or yields an empty value, the request goes out without
        /// authorization.
        /// </summary>
        private void AddAuthHeader(HttpClient client)
        {
            const string authHeaderName = "Authorization";
            client.DefaultRequestHeaders.Remove(authHeaderName);

            var entraTenant = entraTenantRepository.GetAll().FirstOrDefault();
            var azureTenantId = entraTenant?.AzureTenantId;

            var authHeaderValue = WebServiceAuthenticationProvider?.GetAuthorizationHeaderValue(
                scope: null,
                applicationType: IWebServiceAuthenticationProvider.ApplicationType.Default,
                tenantId: azureTenantId);

            if (!string.IsNullOrEmpty(authHeaderValue))
            {
                client.DefaultRequestHeaders.TryAddWithoutValidation(authHeaderName, authHeaderValue);
            }
        }

        // SD - IActAutoAction
        public void IActAutoAction_OnActChanged(OnActChangedRequest onActChangedRequest)
        {
            // Fire-and-forget hook: the reply is ignored, and any failure has already been logged
            // and swallowed inside PostRequest.
            PostRequest(onActChangedRequest, SDPathPrefix, nameof(IActAutoAction_OnActChanged));
        }

        // SD - IActAutoAction
        public void IActAutoAction_OnActCreated(OnActCreatedRequest onActCreatedRequest)
        {
            PostRequest(onActCreatedRequest, SDPathPrefix, nameof(IActAutoAction_OnActCreated));
        }

        // SD - IActAutoAction
        public void IActAutoAction_OnActRemoved(OnActRemovedRequest onActRemovedRequest)
        {
            PostRequest(onActRemovedRequest, SDPathPrefix, nameof(IActAutoAction_OnActRemoved));
        }

        // SD - ITicketApprovalAutoAction
        public void ITicketApprovalAutoAction_OnApproved(OnApprovedRequest onApprovedRequest)
        {
            PostRequest(onApprovedRequest, SDPathPrefix, nameof(ITicketApprovalAutoAction_OnApproved));
        }

        // SD - ITicketApprovalAutoAction
        public void ITicketApprovalAutoAction_OnApproverAdded(OnApproverAddedRequest onApproverAddedRequest)
        {
            PostRequest(onApproverAddedRequest, SDPathPrefix, nameof(ITicketApprovalAutoAction_OnApproverAdded));
        }

        // SD - ITicketApprovalAutoAction
        public void ITicketApprovalAutoAction_OnApproverCanceled(OnApproverCanceledRequest onApproverCanceledRequest)
        {
            PostRequest(onApproverCanceledRequest, SDPathPrefix, nameof(ITicketApprovalAutoAction_OnApproverCanceled));
        }
        
        // SD - ITicketApprovalAutoAction
        public void ITicketApprovalAutoAction_OnRejected(OnRejectedRequest onRejectedRequest)
        {
            PostRequest(onRejectedRequest, SDPathPrefix, nameof(ITicketApprovalAutoAction_OnRejected));
        }

        // SD - ITicketAutoAction
        public void ITicketAutoAction_OnTicketChanged(OnTicketChangedRequest onTicketChangedRequest)
        {
            PostRequest(onTicketChangedRequest, SDPathPrefix, nameof(ITicketAutoAction_OnTicketChanged));
        }

        // SD - ITicketAutoAction
        public void ITicketAutoAction_OnTicketCreated(OnTicketCreatedRequest onTicketCreatedRequest)
        {
            PostRequest(onTicketCreatedRequest, SDPathPrefix, nameof(ITicketAutoAction_OnTicketCreated));
        }

        // SD - IMailMessageAutoAction
        public bool IMailMessageAutoAction_OnMessageReceived(OnMessageReceivedRequest onMessageReceivedRequest)
        {
            // bool.TryParse accepts "true" or "false" in any case, so a JSON-quoted "\"true\"" or
            // an empty reply yields null, and this hook then falls back to true.
            return StringToBool(PostRequest(onMessageReceivedRequest, SDPathPrefix, nameof(IMailMessageAutoAction_OnMessageReceived))) ?? true;
        }

        // SD,AM - IPeriodicAction
        public void IPeriodicAction_OnPeriod()
        {
            // No request body: the null model serializes to the JSON text "null". The call is
            // posted under the SD prefix.
            PostRequest(null, SDPathPrefix, nameof(IPeriodicAction_OnPeriod));
        }

        // AM - IInterfaceScope
        public bool IsInterfaceActivated(IsInterfaceActivatedRequest request)
        {
            // Falls back to false when the reply is missing or not a boolean.
            return StringToBool(PostRequest(request, AMPathPrefix, nameof(IsInterfaceActivated))) ?? false;
        }

        // AM - IObjectPropertyAutoAction
        public ObjectPropertyModifyResult IObjectPropertyAutoAction_OnObjectPropertyModifying(OnObjectPropertyModifyingRequest request)
        {
            // An empty reply, which includes every logged failure, gives a result built from false
            // and ErrorMsg rather than a deserialized one.
            string response = PostRequest(request, AMPathPrefix, nameof(IObjectPropertyAutoAction_OnObjectPropertyModifying));

            if (string.IsNullOrEmpty(response))
            {
                return new ObjectPropertyModifyResult(false, ErrorMsg);
            }

            return Deserialize<ObjectPropertyModifyResult>(response);
        }

        // AM - IObjectPropertyAutoAction
        public void IObjectPropertyAutoAction_OnObjectPropertyModified(OnObjectPropertyModifiedRequest request)
        {
            PostRequest(request, AMPathPrefix, nameof(IObjectPropertyAutoAction_OnObjectPropertyModified));
        }

        // AM - IObjectMoveAutoAction
        public ObjectMoveResult IObjectMoveAutoAction_OnObjectMoving(OnObjectMovingRequest request)
        {
            string response = PostRequest(request, AMPathPrefix, nameof(IObjectMoveAutoAction_OnObjectMoving));

            if (string.IsNullOrEmpty(response))
            {
                return new ObjectMoveResult(false, ErrorMsg);
            }

            return Deserialize<ObjectMoveResult>(response);
        }

        // AM - IObjectMoveAutoAction
        public void IObjectMoveAutoAction_OnObjectMoved(OnObjectMovedRequest request)
        {
            PostRequest(request, AMPathPrefix, nameof(IObjectMoveAutoAction_OnObjectMoved));
        }

        // SD - ICustomViewScope
        public List<CustomViewDesc> IView_Show(GetCustomTicketViewRequest request)
        {
            // Failures show up as an empty list of views, so the caller cannot tell an error from
            // having no views.
            string response = PostRequest(request, SDPathPrefix, nameof(IView_Show));

            if (string.IsNullOrEmpty(response))
            {
                return new List<CustomViewDesc>();
            }

            return Deserialize<List<CustomViewDesc>>(response);
        }

        // SD - ICustomCommandScope
        public List<CommandDesc> ICommand_Show(GetCustomTicketCommandsRequest request)
        {
            string response = PostRequest(request, SDPathPrefix, nameof(ICommand_Show));

            if (string.IsNullOrEmpty(response))
            {
                return new List<CommandDesc>();
            }

            return Deserialize<List<CommandDesc>>(response);
        }

        // SD - ICustomCommandScope
        public CommandResult ICommand_Run(RunCustomTicketCommandRequest request)
        {
            string response = PostRequest(request, SDPathPrefix, nameof(ICommand_Run));

            if (string.IsNullOrEmpty(response))
            {
                // Failure becomes an Error-type CommandResult that carries ErrorMsg and no further
                // data.
                return new CommandResult(MessageType.Error, ErrorMsg, null);
            }

            return Deserialize<CommandResult>(response);
        }

        // SD - ICustomCommandScope
        public CommandDesc GetCommand(GetCommandRequest request)
        {
            string response = PostRequest(request, SDPathPrefix, nameof(GetCommand));

            if (string.IsNullOrEmpty(response))
            {
                // A default CommandDesc is returned on failure instead of null.
                return new CommandDesc();
            }

            return Deserialize<CommandDesc>(response);
        }

        // SD - ICustomGeneralCommandScope
        public List<CommandDesc> IGeneralCommand_Show(CustomGeneralCommandsRequest request)
        {
            string response = PostRequest(request, SDPathPrefix, nameof(IGeneralCommand_Show));

            if (string.IsNullOrEmpty(response))
            {
                return new List<CommandDesc>();
            }

            return Deserialize<List<CommandDesc>>(response);
        }

        // SD - ICustomGeneralCommandScope
        public CommandResult IGeneralCommand_Run(RunCustomGeneralCommandRequest request)
        {
            string response = PostRequest(request, SDPathPrefix, nameof(IGeneralCommand_Run));

            if (string.IsNullOrEmpty(response))
            {
                return new CommandResult(MessageType.Error, ErrorMsg, null);
            }

            return Deserialize<CommandResult>(response);
        }

        // SD - ICustomGeneralCommandScope
        public CommandDesc GetGeneralCommand(GetGeneralCommandRequest request)
        {
            string response = PostRequest(request, SDPathPrefix, nameof(GetGeneralCommand));

            if (string.IsNullOrEmpty(response))
            {
                return new CommandDesc();
            }

            return Deserialize<CommandDesc>(response);
        }

        // SD, AM - ICustomEntityTabScope
        public List<EntityTabShowResult> IEntityTab_Show(GetCustomEntityTabRequest request)
        {
            // The entity tab and entity command hooks post under the Common prefix, not under SD
            // or AM.
            string response = PostRequest(request, CommonPathPrefix, nameof(IEntityTab_Show));

            if (string.IsNullOrEmpty(response))
            {
                return new List<EntityTabShowResult>();
            }

            return Deserialize<List<EntityTabShowResult>>(response);
        }

        // SD, AM - ICustomEntityCommand
        public List<EntityCommandShowResult> IEntityCommand_Show(GetCustomEntityCommandRequest request)
        {
            string response = PostRequest(request, CommonPathPrefix, nameof(IEntityCommand_Show));

            if (string.IsNullOrEmpty(response))
            {
                return new List<EntityCommandShowResult>();
            }

            return Deserialize<List<EntityCommandShowResult>>(response);
        }

        // SD, AM - ICustomEntityCommand
        public CommandResult IEntityCommand_Run(RunCustomEntityCommandRequest request)
        {
            string response = PostRequest(request, CommonPathPrefix, nameof(IEntityCommand_Run));

            if (string.IsNullOrEmpty(response))
            {
                return new CommandResult(MessageType.Error, ErrorMsg, null);
            }

            return Deserialize<CommandResult>(response);
        }

        /// <summary>
        /// A JSON reply of "null" gives a new instance from the parameterless constructor instead
        /// of null. Malformed JSON makes JsonConvert throw, and because callers run this outside
        /// PostRequest's try block, that exception reaches them.
        /// </summary>
        public T Deserialize<T>(string serializedObject) where T : class
        {
            var model = JsonConvert.DeserializeObject<T>(serializedObject);

            if (model == null)
            {
                return Activator.CreateInstance<T>();
            }

            return model;
        }

        /// <summary>
        /// Returns null instead of false for unparseable input, so each caller picks its own
        /// default with the ?? operator.
        /// </summary>
        private bool? StringToBool(string input)
        {
            if (bool.TryParse(input, out bool result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// The body is sent as UTF-8 JSON with the application/json content type.
        /// </summary>
        private StringContent Serialize(BaseRequest model)
        {
            return new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Runs synchronously by blocking on the async HTTP calls with .Result. Any exception,
        /// including a missing URL, a timeout, a bad response header or a non-success status, is
        /// caught below and turned into a null return.
        /// </summary>
        private string PostRequest(BaseRequest model, string productPathPrefix, string appsOperationName)
        {
            try
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                
                using (StringContent stringContent = Serialize(model))
                {
                    // The person id header is added only when a current person resolves; a null id
                    // also turns off the performance record below.
                    var personId = currentPersonService?.Get()?.iPersonId;
                    if (personId != null)
                    {
                        stringContent?.Headers?.Add("X-Mimerex-CAPersonId", personId.ToString());
                    }
                    
                    Uri customAppsUrl = new Uri(CustomAppsWSUrl, $"{productPathPrefix}/{appsOperationName}");

                    var client = httpClientFactory.CreateClient(CustomAppsHttpClientName);
                    using (client)
                    {
                        // Authorization is set on each newly created client just before the call,
                        // using the current tenant lookup.
                        AddAuthHeader(client);
                        
                        // PostAsync buffers the whole body by default, so the stopwatch stopped
                        // next covers serialization, header setup and the full round trip.
                        HttpResponseMessage responseMessage = client.PostAsync(customAppsUrl, stringContent).Result;
                    
                        stopwatch.Stop();
                        
                        // The record is written before the status check, so failed calls are
                        // recorded as well.
                        if (personId != null && performanceService.ShouldWriteRecord(appsOperationName))
                        {
                            var customAppsOperation = Performance.Instance.AppOperations.GetOperationByType(Global.Performance.Models.AppOperation.OperationType.CustomAppsCall);

                            IEnumerable<string> serverDurationValues = new List<string>();
                            int serverDurationMs = 0;
                            // The service may report its own duration in milliseconds; if the
                            // header is missing, 0 is kept. A non-integer value makes int.Parse
                            // throw, and the catch then turns the whole call into a null result.
                            if (responseMessage.Headers.TryGetValues("X-Mimerex-CAServerDurationMs", out serverDurationValues))
                            {
                                serverDurationMs = int.Parse(serverDurationValues.First());
                            }

                            // Milliseconds become seconds as floats, e.g. 1500 ms gives 1.5;
                            // OperationStart is taken after the call has finished.
                            var appOperationRecord = new Global.Performance.Models.AppOperationRecord()
                            {
                                AppOperation = customAppsOperation,
                                ServerDurationSeconds = ((float)serverDurationMs) / 1000,
                                OperationStart = DateTime.UtcNow,
                                ClientDurationSeconds = ((float)stopwatch.ElapsedMilliseconds) / 1000,
                                UserPersonId = (int)personId,
                                AppOperationData = new Global.Performance.Models.AppOperationData[]
                                {
                                    new Global.Performance.Models.AppOperationData()
                                    {
                                        // Underscores become dots, so "ICommand_Run" is recorded
                                        // as "ICommand.Run".
                                        DataName = "AppsOperation",
                                        TextDataValue = appsOperationName.Replace("_", ".")
                                    }
                                }
                            };
                            
                            Performance.Instance.Data.Add(appOperationRecord);
                        }

                        // The error body is read into the message, and the exception is thrown
                        // only to be caught and logged below, so callers see null.
                        if (!responseMessage.IsSuccessStatusCode)
                        {
                            throw new CustomAppsWebServiceNotAvailableException($"CustomApps WebService encountered error or is not available at '{CustomAppsWSUrl.OriginalString}'. Check URL in 'CustomAppsWebService.Url' property in tProperty table and whether service is running. Detailed error: {responseMessage.Content.ReadAsStringAsync().Result}");
                        }

                        // A successful call with an empty body returns "", which the callers treat
                        // the same as a failure.
                        return responseMessage.Content.ReadAsStringAsync().Result;
                    }
                }
            }
            catch(Exception e)
            {
                Log.Error(e, ErrorMsg);
                return null;
            }
        }

        /// <summary>
        /// A non-blank url overrides the stored property and gets the same trailing-slash rule; a
        /// blank one falls back to CustomAppsWSUrl, which throws here when the property is unset,
        /// since nothing in this method catches it.
        /// </summary>
        public async Task<HttpResponseMessage> CheckHealthStatus(string url, CancellationToken cancellationToken)
        {
            Uri baseUri;
            if (!string.IsNullOrWhiteSpace(url))
            {
                if (!url.EndsWith('/'))
                {
                    url += "/";
                }

                baseUri = new Uri(url);
            }
            else
            {
                baseUri = CustomAppsWSUrl;
            }

            var entraTenant = entraTenantRepository.GetAll().FirstOrDefault();
            var tenantId = entraTenant?.AzureTenantId;

            return await PerformHealthCheckAsync(baseUri, tenantId, httpClientFactory, cancellationToken);
        }

        /// <summary>
        /// Performs the actual health check HTTP request with proper authentication.
        /// This method is static and does not depend on database service state.
        /// </summary>
        internal static async Task<HttpResponseMessage> PerformHealthCheckAsync(
            Uri baseUri,
            string tenantId,
            IHttpClientFactory httpClientFactory,
            CancellationToken cancellationToken)
        {
            // Uses the health check client instead of the main client, and sets the authorization
            // header the same way AddAuthHeader does.
            var client = httpClientFactory.CreateClient(CustomAppsHealthCheckHttpClientName);
            using (client)
            {
                var authHeaderValue = WebServiceAuthenticationProvider?.GetAuthorizationHeaderValue(
                    scope: null,
                    applicationType: IWebServiceAuthenticationProvider.ApplicationType.Default,
                    tenantId: tenantId);

                if (!string.IsNullOrEmpty(authHeaderValue))
                {
                    client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", authHeaderValue);
                }

                Uri healthStatusUrl = new Uri(baseUri, "healthStatus");
                // The response is returned whatever its status, so the caller has to check it;
                // exceptions and cancellation propagate to the caller.
                return await client.GetAsync(healthStatusUrl, cancellationToken);
            }
        }
    }
}
