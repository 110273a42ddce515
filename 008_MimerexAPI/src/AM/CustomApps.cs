using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.AM
{
    /// <summary>
    /// Supports operations communication with customapps.
    /// </summary>
    public static class CustomApps
    {
        /// <summary>
        /// Test if customapps interfaces is still configured to be used.
        /// </summary>
        /// <param name="request">Request with interface ID</param>
        /// <returns><c>true</c> is configured to be used in operations. <c>false</c> not configured for use.</returns>
        public static bool IsInterfaceActivated(IsInterfaceActivatedRequest request)
            => ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.IsInterfaceActivated(request));

        /// <summary>
        /// Handle <c>OnObjectMoved</c> method for <c>IObjectMoveAutoAction</c> interface.
        /// </summary>
        /// <param name="request">Request with necessary information for scripts.</param>
        public static void OnObjectMoved(OnObjectMovedRequest request)
            => ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.IObjectMoveAutoAction_OnObjectMoved(request));

        /// <summary>
        /// Handle <c>OnObjectMoving</c> method for <c>IObjectMoveAutoAction</c> interface.
        /// </summary>
        /// <param name="request">Request with necessary information for scripts.</param>
        /// <returns>Value indicate if object can be moved.</returns>
        public static ObjectMoveResult OnObjectMoving(OnObjectMovingRequest request)
            => ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.IObjectMoveAutoAction_OnObjectMoving(request));

        /// <summary>
        /// Handle <c>OnObjectPropertyModified</c> method for <c>IObjectPropertyAutoAction</c> interface.
        /// </summary>
        /// <param name="request">Request with necessary information for scripts.</param>
        public static void OnObjectPropertyModified(OnObjectPropertyModifiedRequest request)
            => ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.IObjectPropertyAutoAction_OnObjectPropertyModified(request));

        /// <summary>
        /// Handle <c>OnObjectPropertyModifying</c> method for <c>IObjectPropertyAutoAction</c> interface.
        /// </summary>
        /// <param name="request">Request with necessary information for scripts.</param>
        /// <returns>Value indicate if object is allowed to change.</returns>
        public static ObjectPropertyModifyResult OnObjectPropertyModifying(OnObjectPropertyModifyingRequest request)
            => ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.IObjectPropertyAutoAction_OnObjectPropertyModifying(request));
    }
}
