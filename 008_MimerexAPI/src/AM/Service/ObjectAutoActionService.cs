/*
 * Forwards object property changes and object moves to a remote custom-apps web service, and
 * reports whether a named interface is active. Each event hook checks that its required ids are
 * non-zero. If they are not, it skips the remote call, and the "-ing" hooks return null instead of
 * a result. The activation check combines a local module-key test with a cached remote lookup. The
 * message builder is meant to be called repeatedly with an increasing counter, each time receiving
 * the text returned by the previous call.
 */
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using ObjectPropertyEventArgs = Mimerex.Apps.API.ObjectPropertyEventArgs;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;
using Mimerex.API.Resources;
using Mimerex.API.Utils;

namespace Mimerex.API.AM.Service
{
    internal class ObjectAutoActionService : ServiceBase, IObjectAutoActionService
    {
		private readonly IWebServiceContext webServiceContext;
		private readonly IActivationKeyService activationKeyService;

        public ObjectAutoActionService(IWebServiceContext webServiceContext, IActivationKeyService activationKeyService)
        {
            this.webServiceContext = webServiceContext;
            this.activationKeyService = activationKeyService;
        }

        public bool IsInterfaceActivated(string interfaceName)
        {
            Log.Trace("{InterfaceName}", interfaceName);
            // The && short-circuits, so when the module key is not activated neither the cache nor
            // the web service is consulted. Otherwise the remote answer is cached under the
            // interface name as key.
            return activationKeyService.IsModuleActivated(3348) && CacheUtil.GetOrCreateCachedItem(interfaceName, () =>
               {
                   return webServiceContext.DirectCall<bool>((ICustomAppsClientService WS) => WS.IsInterfaceActivated(new IsInterfaceActivatedRequest() { Name = interfaceName }));
               }, 1);
        }

        public ObjectPropertyModifyResult OnObjectPropertyModifying(ObjectPropertyEventArgs e)
        {
            Log.Trace("{E}", e.ToString());
			// A zero id counts as missing, so no request is sent and callers get null rather than
			// a modify result.
			if (e.ObjectId != 0 && e.PropertyKindId != 0 && e.PersonId != 0)
			{
				return webServiceContext.DirectCall<ObjectPropertyModifyResult>((ICustomAppsClientService WS) => WS.IObjectPropertyAutoAction_OnObjectPropertyModifying(new OnObjectPropertyModifyingRequest(e.ObjectId, e.PropertyKindId, e.PersonId, e.NewValue)));
			}
            return null;
        }

        public void OnObjectPropertyModified(ObjectPropertyEventArgs e)
        {
            Log.Trace("{E}", e.ToString());
            if (e.ObjectId != 0 && e.PropertyKindId != 0 && e.PersonId != 0)
            {
                webServiceContext.DirectCall((ICustomAppsClientService WS) => WS.IObjectPropertyAutoAction_OnObjectPropertyModified(new OnObjectPropertyModifiedRequest(e.ObjectId, e.PropertyKindId, e.PersonId, e.NewValue)));
            }
        }

        public ObjectMoveResult OnObjectMoving(int objectId, int newParentObjectId, int personId)
        {
            Log.Trace("{ObjectId} {NewParentObjectId} {PersonId}", objectId, newParentObjectId, personId);
			// Only the object and person ids are checked, so a zero newParentObjectId is still
			// forwarded to the service.
			if (objectId != 0 && personId != 0)
			{
				return webServiceContext.DirectCall<ObjectMoveResult>((ICustomAppsClientService WS) => WS.IObjectMoveAutoAction_OnObjectMoving(new OnObjectMovingRequest() { ObjectId = objectId, NewParentObjectId = newParentObjectId, PersonId = personId }));
			}
            return null;
        }

        public void OnObjectMoved(int objectId, int oldParentObjectId, int personId)
        {
            Log.Trace("{ObjectId} {OldParentObjectId} {PersonId}", objectId, oldParentObjectId, personId);
            // Unlike the property hooks, this passes the old parent id; it is forwarded even when
            // zero.
            if (objectId != 0 && personId != 0)
            {
                webServiceContext.DirectCall((ICustomAppsClientService WS) => WS.IObjectMoveAutoAction_OnObjectMoved(new OnObjectMovedRequest() { ObjectId = objectId, OldParentObjectId = oldParentObjectId, PersonId = personId }));
            }
        }

        /// <summary>
        /// Worked sequence for a bulk action: call 1 appends the header line and then the first
        /// object's line. Calls 2 to 10 each append one "object – message" line. Call 11 appends
        /// the footer, and later calls return the text unchanged. Without bulk, the result is just
        /// autoActionMessage.
        /// </summary>
        public string CreateObjectPropertyAutoActionMessage(string errorMessage, int counter, bool bulkAction, string propName, string objectName, string autoActionMessage)
        {
            Log.Trace("{ErrorMessage} {Counter} {BulkAction} {PropName} {ObjectName} {AutoActionMessage}", errorMessage, counter, bulkAction, propName, objectName, autoActionMessage);
            if (counter == 1 & bulkAction)
                errorMessage = errorMessage + string.Format(Localization.ObjectPropertyAutoActionMessageHeader, propName) + "\r\n";
            // This runs after the header step, so a non-bulk call discards whatever errorMessage
            // held.
            if (!bulkAction)
                errorMessage = autoActionMessage;
            else if (counter < 11)
                errorMessage = errorMessage + objectName + " – " + autoActionMessage + "\r\n";
            else if (counter == 11)
                errorMessage += Localization.ObjectPropertyAutoActionMessageFooter;
            return errorMessage;
        }
    }
}
