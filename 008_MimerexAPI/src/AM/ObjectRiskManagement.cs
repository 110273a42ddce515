using Mimerex.API.AM.Model;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.AM
{
    /// <summary>
    /// Static facade over IObjectRiskManagementService. No argument is checked or altered before it
    /// reaches the service.
    /// </summary>
    public static class ObjectRiskManagement
    {
        /// <summary>
        /// Uprav seznamy chybějících a navíc dodaných DP
        /// </summary>
        /// <param name="personId">Person, který zadal změnu dokumentů. Pokud je personId == 0, nerozlišuje se, který person dokumenty zadal.</param>
        public static void UpdateRiskManagementRelations(int personId)
        {
            ActionInvoker<IObjectRiskManagementService>.InvokeAction(service => service.UpdateRiskManagementRelations(personId));
        }

        /// <summary>
        /// Zjisti, zda je daný relační link definován jako relace typu Risk management.
        /// Nebo zda je daný relační link definován jako maska relací typu Risk management, na základě toho je identifikována relační link parovaným.
        /// </summary>
        public static bool IsRiskManagementRelation(int relationId)
        {
            return ActionInvoker<IObjectRiskManagementService>.InvokeAction(service => service.IsRiskManagementRelation(relationId));
        }

        /// <summary>
        /// Zjisti, zda je modifikován některý z dokumentů související s risk managementem a případně změnu zaznamenej
        /// </summary>
        /// <param name="personId">Person, který provedl nějakou změnu</param>
        /// <param name="relationId">Relace, u které byla odstraněna vazba</param>
        /// <param name="prop">Property relace, které byla změněna</param>
        /// <returns>True v případě změny rel. dat DP, jinak false</returns>
        public static bool IsRiskManagementRelatedDataUpdated(int personId, int? relationId, Property prop = null)
        {
            return ActionInvoker<IObjectRiskManagementService>.InvokeAction(service => service.IsRiskManagementRelatedDataUpdated(personId, relationId, prop));
        }
    }
}
