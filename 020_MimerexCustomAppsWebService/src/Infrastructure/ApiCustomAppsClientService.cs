/*
 * Serves custom-app calls that start inside another custom app by calling this service's own AM
 * and SD controllers in process. InitAPI registers one instance as the library's
 * CustomAppsClientService, so every nested call made through it shares both controller fields.
 * Methods that return a value unwrap the controller's JsonResult with ExtractResult and copy it
 * into the API model type. Event methods with no return value forward the request and drop
 * whatever the controller returns. The mail, view, command and entity tab members throw
 * NotImplementedException.
 */
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.CustomApps.WebService.Controllers;

namespace Mimerex.CustomApps.WebService.Infrastructure
{
    public class ApiCustomAppsClientService : ICustomAppsClientService, IAMCustomAppsClientService, ISDCustomAppsClientService, ICommonCustomAppsClientService
    {
        /// <summary>
        /// Both controllers are created with NestedCallMode on and live as long as this service
        /// instance.
        /// </summary>
        private readonly SDCustomAppsController sdCustomAppsController = new() { NestedCallMode = true };
        private readonly AMCustomAppsController amCustomAppsController = new() { NestedCallMode = true };

        private const string NotImplementedReason = "Calling this type of custom app from custom app is not supported.";

        public bool IsInterfaceActivated(IsInterfaceActivatedRequest request)
        {
            // If the controller returns anything other than a JsonResult, ExtractResult gives
            // default, so the answer is false.
            return amCustomAppsController.IsInterfaceActivated(request).ExtractResult<bool>();
        }

        public ObjectMoveResult IObjectMoveAutoAction_OnObjectMoving(OnObjectMovingRequest request)
        {
            var result = amCustomAppsController.IObjectMoveAutoAction_OnObjectMoving(request).ExtractResult<Apps.API.ObjectMoveResult>();
            // Converts the controller's Apps.API result into the API model; a null result becomes
            // Success false with a null Message.
            return new ObjectMoveResult() { Message = result?.Message, Success = result?.Success ?? false };
        }

        public ObjectPropertyModifyResult IObjectPropertyAutoAction_OnObjectPropertyModifying(OnObjectPropertyModifyingRequest request)
        {
            var result = amCustomAppsController.IObjectPropertyAutoAction_OnObjectPropertyModifying(request).ExtractResult<Apps.API.ObjectPropertyModifyResult>();
            // Same conversion as for object moves: a missing result reports the modification as
            // not successful.
            return new ObjectPropertyModifyResult() { Message = result?.Message, Success = result?.Success ?? false };
        }

        /// <summary>
        /// The controller's return value is discarded, so the caller only sees exceptions, not
        /// results.
        /// </summary>
        public void IActAutoAction_OnActChanged(OnActChangedRequest onActChangedRequest) => sdCustomAppsController.IActAutoAction_OnActChanged(onActChangedRequest);

        public void IActAutoAction_OnActCreated(OnActCreatedRequest onActCreatedRequest) => sdCustomAppsController.IActAutoAction_OnActCreated(onActCreatedRequest);

        public void IActAutoAction_OnActRemoved(OnActRemovedRequest request) => sdCustomAppsController.IActAutoAction_OnActRemoved(request);

        public void IObjectMoveAutoAction_OnObjectMoved(OnObjectMovedRequest request) => amCustomAppsController.IObjectMoveAutoAction_OnObjectMoved(request);

        public void IObjectPropertyAutoAction_OnObjectPropertyModified(OnObjectPropertyModifiedRequest request) => amCustomAppsController.IObjectPropertyAutoAction_OnObjectPropertyModified(request);
        public void IPeriodicAction_OnPeriod() => sdCustomAppsController.IPeriodicAction_OnPeriod();

        public void ITicketApprovalAutoAction_OnApproved(OnApprovedRequest request) => sdCustomAppsController.ITicketApprovalAutoAction_OnApproved(request);

        public void ITicketApprovalAutoAction_OnApproverAdded(OnApproverAddedRequest request) => sdCustomAppsController.ITicketApprovalAutoAction_OnApproverAdded(request);

        public void ITicketApprovalAutoAction_OnApproverCanceled(OnApproverCanceledRequest request) => sdCustomAppsController.ITicketApprovalAutoAction_OnApproverCanceled(request);

        public void ITicketApprovalAutoAction_OnRejected(OnRejectedRequest request) => sdCustomAppsController.ITicketApprovalAutoAction_OnRejected(request);

        public void ITicketAutoAction_OnTicketChanged(OnTicketChangedRequest request) => sdCustomAppsController.ITicketAutoAction_OnTicketChanged(request);

        public void ITicketAutoAction_OnTicketCreated(OnTicketCreatedRequest request) => sdCustomAppsController.ITicketAutoAction_OnTicketCreated(request);

        /// <summary>
        /// Every member from here on throws with the same NotImplementedReason message, so callers
        /// get an exception rather than an empty result.
        /// </summary>
        public bool IMailMessageAutoAction_OnMessageReceived(OnMessageReceivedRequest onMessageReceivedRequest) => throw new NotImplementedException(NotImplementedReason);

        public List<CustomViewDesc> IView_Show(GetCustomTicketViewRequest request) => throw new NotImplementedException(NotImplementedReason);

        public CommandDesc GetCommand(GetCommandRequest request) => throw new NotImplementedException(NotImplementedReason);

        public CommandDesc GetGeneralCommand(GetGeneralCommandRequest request) => throw new NotImplementedException(NotImplementedReason);

        public CommandResult ICommand_Run(RunCustomTicketCommandRequest request) => throw new NotImplementedException(NotImplementedReason);

        public List<CommandDesc> ICommand_Show(GetCustomTicketCommandsRequest request) => throw new NotImplementedException(NotImplementedReason);

        public CommandResult IEntityCommand_Run(RunCustomEntityCommandRequest request) => throw new NotImplementedException(NotImplementedReason);

        public List<EntityCommandShowResult> IEntityCommand_Show(GetCustomEntityCommandRequest request) => throw new NotImplementedException(NotImplementedReason);

        public List<EntityTabShowResult> IEntityTab_Show(GetCustomEntityTabRequest request) => throw new NotImplementedException(NotImplementedReason);

        public CommandResult IGeneralCommand_Run(RunCustomGeneralCommandRequest request) => throw new NotImplementedException(NotImplementedReason);

        public List<CommandDesc> IGeneralCommand_Show(CustomGeneralCommandsRequest request) => throw new NotImplementedException(NotImplementedReason);
    }
}
