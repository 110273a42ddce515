/*
 * Declares operations on object rules: loading a rule, saving it with its mappings, moving it up
 * or down, enabling, disabling or removing it by id, logging, and building nested dropdown lists
 * of variables.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Admin.ObjectRules;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM
{
    public interface IObjectRuleService
    {
        Task<ObjectRuleModel> GetObjectRule(int id);
        Task<int> UpdateOrInsert(ObjectRule dbModel, List<ObjectRuleMapping> mappings);
        int GetCountForTemplate(int objectId);
        /// <summary>
        /// The destination object id and destination type id default to 0 when a caller leaves them
        /// out.
        /// </summary>
        List<NestedDropdownListItem> GetVariables(List<int> typesIds, int destinationType, int destinationObjectId = 0, int destinationTypeId = 0);
        Task MoveUp(int id);
        Task MoveDown(int id);
        Task Disable(int id);
        Task Enable(int id);
        Task Remove(int id);
        Task InsertLog(ObjectRuleLog log);
        Task<ObjectRuleLog> GetLog(int id);
        List<NestedDropdownListItem> GetNameTemplateAllVariables(bool isDestination);
        List<NestedDropdownListItem> GetNameTemplateSpecificVariables(IEnumerable<int> typeIds, bool isDestination);
    }
}
