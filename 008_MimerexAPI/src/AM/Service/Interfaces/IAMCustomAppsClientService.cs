/*
 * Exposes custom app hooks as request/response calls, with one request type per hook. Each paired
 * "-ing" member returns a result object for the caller to act on, while each "-ed" member returns
 * nothing.
 */
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;

namespace Mimerex.API.AM.Service.Interfaces
{
    public interface IAMCustomAppsClientService
    {
        bool IsInterfaceActivated(IsInterfaceActivatedRequest request);
        ObjectPropertyModifyResult IObjectPropertyAutoAction_OnObjectPropertyModifying(OnObjectPropertyModifyingRequest request);
        void IObjectPropertyAutoAction_OnObjectPropertyModified(OnObjectPropertyModifiedRequest request);
        ObjectMoveResult IObjectMoveAutoAction_OnObjectMoving(OnObjectMovingRequest request);
        void IObjectMoveAutoAction_OnObjectMoved(OnObjectMovedRequest request);
    }
}
