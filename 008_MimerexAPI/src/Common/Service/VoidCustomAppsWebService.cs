/*
 * Provides a do-nothing implementation of several custom-apps client interfaces: show and get
 * calls return empty lists or blank objects, run calls return empty CommandResults, event hooks do
 * nothing, and the pre-change hooks and the mail hook report success so the host operation goes
 * ahead. CheckHealthStatus is the one member that does real work: it uses the two injected fields
 * to normalize the URL, read a tenant id and hand the probe to
 * CustomAppsClientService.PerformHealthCheckAsync.
 */
using System.Net.Http;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;


namespace Mimerex.API.Common.Service
{
    internal class VoidCustomAppsWebService : ICustomAppsClientService, IAMCustomAppsClientService, ISDCustomAppsClientService, ICommonCustomAppsClientService, IInternalCustomAppsClientService
    {
        /// <summary>
        /// Both fields are read only by CheckHealthStatus.
        /// </summary>
        private readonly IMSEntraTenantRepository entraTenantRepository;
        private readonly IHttpClientFactory httpClientFactory;

        internal VoidCustomAppsWebService(IMSEntraTenantRepository entraTenantRepository, IHttpClientFactory httpClientFactory)
        {
            this.entraTenantRepository = entraTenantRepository;
            this.httpClientFactory = httpClientFactory;
        }

        #region Supported interfaces

        /// <summary>
        /// Each call builds a new empty list, so no state is shared between calls or callers.
        /// </summary>
        public List<CommandDesc> IGeneralCommand_Show(CustomGeneralCommandsRequest request)
        {
            return new List<CommandDesc>();
        }
        public CommandDesc GetCommand(GetCommandRequest request)
        {
            return new CommandDesc();
        }
        public List<EntityCommandShowResult> IEntityCommand_Show(GetCustomEntityCommandRequest request)
        {
            return new List<EntityCommandShowResult>();
        }
        public List<EntityTabShowResult> IEntityTab_Show(GetCustomEntityTabRequest request)
        {
            return new List<EntityTabShowResult>();
        }
        public CommandDesc GetGeneralCommand(GetGeneralCommandRequest request)
        {
            return new CommandDesc();
        }
        public List<CustomViewDesc> IView_Show(GetCustomTicketViewRequest request)
        {
            return new List<CustomViewDesc>();
        }

        /// <summary>
        /// Returns false whatever the request holds, so every interface reads as not activated.
        /// </summary>
        public bool IsInterfaceActivated(IsInterfaceActivatedRequest request)
        {
            return false;
        }

        #endregion Supported interfaces

        #region Unsupported interfaces

        public void IActAutoAction_OnActChanged(OnActChangedRequest onActChangedRequest)
        {

        }
        public void IActAutoAction_OnActCreated(OnActCreatedRequest onActCreatedRequest)
        {
        }

        public void IActAutoAction_OnActRemoved(OnActRemovedRequest request)
        {
        }

        public void ITicketApprovalAutoAction_OnApproved(OnApprovedRequest request)
        {
        }

        public void ITicketApprovalAutoAction_OnApproverAdded(OnApproverAddedRequest request)
        {
        }

        public void ITicketApprovalAutoAction_OnApproverCanceled(OnApproverCanceledRequest request)
        {
        }

        public bool IMailMessageAutoAction_OnMessageReceived(OnMessageReceivedRequest onMessageReceivedRequest)
        {
            return true; //The verdict is to store the email request, when not rejected
        }

        public void IObjectMoveAutoAction_OnObjectMoved(OnObjectMovedRequest request)
        {

        }

        public ObjectMoveResult IObjectMoveAutoAction_OnObjectMoving(OnObjectMovingRequest request)
        {
            // Object can be moved
            return new ObjectMoveResult
            {
                Success = true
            };
        }

        public void IObjectPropertyAutoAction_OnObjectPropertyModified(OnObjectPropertyModifiedRequest request)
        {
            // Do nothing
        }

        public ObjectPropertyModifyResult IObjectPropertyAutoAction_OnObjectPropertyModifying(OnObjectPropertyModifyingRequest request)
        {
            // Object property can be modified
            return new ObjectPropertyModifyResult
            {
                Success = true
            };
        }

        public void ITicketApprovalAutoAction_OnRejected(OnRejectedRequest request)
        {
        }

        public void ITicketAutoAction_OnTicketChanged(OnTicketChangedRequest request)
        {
        }

        public void ITicketAutoAction_OnTicketCreated(OnTicketCreatedRequest request)
        {
        }

        public CommandResult IGeneralCommand_Run(RunCustomGeneralCommandRequest request)
        {
            return new CommandResult();
        }

        public CommandResult IEntityCommand_Run(RunCustomEntityCommandRequest request)
        {
            return new CommandResult();
        }

        public void IPeriodicAction_OnPeriod()
        {

        }

        #endregion Unsupported interfaces

        /// <summary>
        /// Ticket commands follow the same pattern as the other run and show calls, giving an empty
        /// result for every request.
        /// </summary>
        public CommandResult ICommand_Run(RunCustomTicketCommandRequest request)
        {
            return new CommandResult();
        }

        public List<CommandDesc> ICommand_Show(GetCustomTicketCommandsRequest request)
        {
            return new List<CommandDesc>();
        }

        public async Task<HttpResponseMessage?> CheckHealthStatus(string url, CancellationToken cancellationToken)
        {
            // A null, empty or whitespace URL yields null instead of a response, so callers must
            // handle a null result.
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }

            // A missing trailing slash is appended, so a URL ending in /app becomes one ending in
            // /app/, while a URL that already ends in a slash is left as it is.
            if (!url.EndsWith('/')) url += "/";

            // Only the first tenant record is used; when there are no records, tenantId is null
            // and is passed on as null.
            string tenantId = entraTenantRepository.GetAll().FirstOrDefault()?.AzureTenantId;

            // The Uri constructor throws UriFormatException for a string that is not an absolute
            // URI, so such input fails here rather than returning null.
            return await CustomAppsClientService.PerformHealthCheckAsync(new Uri(url), tenantId, httpClientFactory, cancellationToken);
        }
    }
}
