/*
 * Forwards object property-change and object-move events to the web service through
 * webServiceContext.DirectCall, and reports whether a named interface is activated. The
 * "modifying" and "moving" hooks return the service's result, or null when a required id is zero.
 * The "modified" and "moved" hooks only notify the service. CreateObjectPropertyAutoActionMessage
 * builds a user-facing message; in bulk mode it accumulates entries when the caller passes the
 * returned text back in with a rising counter.
 */
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Context;
using Mimerex.API.Resources;

namespace Mimerex.API.AM.Service.Implementation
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
            // The module check runs first, so when it fails neither the cache lookup nor the
            // web-service call happens. The service call is handed to GetOrCreateCachedItem as a
            // factory, keyed only by the interface name.
            return activationKeyService.IsModuleActivated(3348) &&
                Mimerex.API.Utils.CacheUtil.GetOrCreateCachedItem(interfaceName, () => webServiceContext.DirectCall(WS => 
                    WS.IsInterfaceActivated(new IsInterfaceActivatedRequest{ Name = interfaceName })));
        }

        public ObjectPropertyModifyResult OnObjectPropertyModifying(ObjectPropertyEventArgs e)
        {
            Log.Trace("{E}", e.ToString());
            // If the object, property kind or person id is zero, the call is skipped and null is
            // returned, so callers must handle a null result.
            if (e.ObjectId != 0 && e.PropertyKindId != 0 && e.PersonId != 0)
            {
                return webServiceContext.DirectCall(WS => WS.IObjectPropertyAutoAction_OnObjectPropertyModifying(new OnObjectPropertyModifyingRequest(e.ObjectId, e.PropertyKindId, e.PersonId, e.NewValue)));
            }
            return null;
        }

        public void OnObjectPropertyModified(ObjectPropertyEventArgs e)
        {
            Log.Trace("{E}", e.ToString());
            // This uses the same id guard as the modifying hook; with any zero id the notification
            // is dropped without error.
            if (e.ObjectId != 0 && e.PropertyKindId != 0 && e.PersonId != 0)
            {
                webServiceContext.DirectCall(WS => WS.IObjectPropertyAutoAction_OnObjectPropertyModified(new OnObjectPropertyModifiedRequest(e.ObjectId, e.PropertyKindId, e.PersonId, e.NewValue)));
            }
        }

        public ObjectMoveResult OnObjectMoving(int objectId, int newParentObjectId, int personId)
        {
            Log.Trace("{ObjectId} {NewParentObjectId} {PersonId}", objectId, newParentObjectId, personId);
            // newParentObjectId is not checked, so a zero value is passed through to the service.
            if (objectId != 0 && personId != 0)
            {
                return webServiceContext.DirectCall(WS => WS.IObjectMoveAutoAction_OnObjectMoving(new OnObjectMovingRequest { ObjectId = objectId, NewParentObjectId = newParentObjectId, PersonId = personId }));
            }
            return null;
        }

        public void OnObjectMoved(int objectId, int oldParentObjectId, int personId)
        {
            Log.Trace("{ObjectId} {OldParentObjectId} {PersonId}", objectId, oldParentObjectId, personId);
            // oldParentObjectId is likewise unchecked, so only the object and person ids must be
            // non-zero.
            if (objectId != 0 && personId != 0)
            {
                webServiceContext.DirectCall(WS => WS.IObjectMoveAutoAction_OnObjectMoved(new OnObjectMovedRequest { ObjectId = objectId, OldParentObjectId = oldParentObjectId, PersonId = personId }));
            }
        }

        /// <summary>
        /// Callers pass the returned text back in as errorMessage, with counter increasing from 1.
        /// </summary>
        public string CreateObjectPropertyAutoActionMessage(string errorMessage, int counter, bool bulkAction, string propName, string objectName, string autoActionMessage)
        {
            Log.Trace("{ErrorMessage} {Counter} {BulkAction} {PropName} {ObjectName} {AutoActionMessage}", errorMessage, counter, bulkAction, propName, objectName, autoActionMessage);
            // In a bulk run, counter 1 adds the header and the first "name – message" line, and
            // counters 2 to 10 each add one more line. Counter 11 adds only the footer, and from
            // counter 12 on the text is returned unchanged.
            if (counter == 1 && bulkAction)
            {
                errorMessage += string.Format(Localization.ObjectPropertyAutoActionMessageHeader, propName) + "\r\n";
            }

            if (!bulkAction)
            {
                // Outside bulk mode, any earlier text is discarded and only this message is
                // returned.
                errorMessage = autoActionMessage;
            }
            else if (counter < 11)
            {
                errorMessage += objectName + " – " + autoActionMessage + "\r\n";
            }
            else if (counter == 11)
            {
                errorMessage += Localization.ObjectPropertyAutoActionMessageFooter;
            }

            return errorMessage;
        }
    }
}
