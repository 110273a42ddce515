using Microsoft.Data.SqlClient;

namespace Mimerex.Apps.API
{
    /// <summary>
    /// Invoked after the property setter is called, but before the change is saved to the database.
    /// Returns a result indicating whether invocation succeeded. If it fails the invokation is aborted
    /// </summary>
    public interface IObjectPropertyAutoAction : ICustomWS
    {
        /// <summary>
        /// Called when changes to the property are being saved. 
        /// 
        /// <return>Result of the modification</return>
        /// </summary>
        ObjectPropertyModifyResult OnObjectPropertyModifying(ObjectPropertyEventArgs e);

        /// <summary>
        /// Returns nothing, so unlike OnObjectPropertyModifying it cannot report failure through a
        /// result.
        /// </summary>
        void OnObjectPropertyModified(ObjectPropertyEventArgs e);
    }
}
