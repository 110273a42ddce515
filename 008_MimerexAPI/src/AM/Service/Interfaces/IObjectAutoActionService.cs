/*
 * Internal auto-action hooks for property changes and moves. They take the Mimerex.Apps.API event
 * args through an alias and return the same result types as the custom apps client service.
 */
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using ObjectPropertyEventArgs = Mimerex.Apps.API.ObjectPropertyEventArgs;

namespace Mimerex.API.AM.Service.Interfaces
{
    internal interface IObjectAutoActionService
    {
        bool IsInterfaceActivated(string interfaceName);
        ObjectPropertyModifyResult OnObjectPropertyModifying(ObjectPropertyEventArgs e);
        void OnObjectPropertyModified(ObjectPropertyEventArgs e);
        /// <summary>
        /// OnObjectMoving takes the new parent and returns a result, while OnObjectMoved takes the
        /// old parent and returns nothing.
        /// </summary>
        ObjectMoveResult OnObjectMoving(int objectId, int newParentObjectId, int personId);
        void OnObjectMoved(int objectId, int oldParentObjectId, int personId);
        /// <summary>
        /// Builds a message string from six parameters, with counter and bulkAction placed between
        /// the error text and the names.
        /// </summary>
        string CreateObjectPropertyAutoActionMessage(string errorMessage, int counter, bool bulkAction, string propName, string objectName, string autoActionMessage);
    }
}
