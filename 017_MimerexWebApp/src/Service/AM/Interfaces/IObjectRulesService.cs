/*
 * Most members return a Task, covering rule reads, ordering, enabling, removal and logging.
 * Variable lists for dropdowns are built synchronously.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Admin.ObjectRules;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface IObjectRulesService
    {
        Task<ObjectRuleModel> GetObjectRule(int id);
        /// <summary>
        /// Takes the rule together with its mappings and returns an int.
        /// </summary>
        Task<int> UpdateOrInsert(ObjectRule dbModel, List<ObjectRuleMapping> mappings);
        /// <summary>
        /// Unlike the other async members, this one takes a cancellation token, and the token has
        /// no default.
        /// </summary>
        Task<int> GetCountForTemplateAsync(int objectId, System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// destinationObjectId and destinationTypeId default to 0 when omitted.
        /// </summary>
        List<NestedDropdownListItem> GetVariables(List<int> typesIds, int destinationType, int destinationObjectId = 0, int destinationTypeId = 0);
        /// <summary>
        /// MoveUp and MoveDown take only the rule id.
        /// </summary>
        Task MoveUp(int id);
        Task MoveDown(int id);
        Task Disable(int id);
        Task Enable(int id);
        Task Remove(int id);
        Task InsertLog(ObjectRuleLog log);
        Task<ObjectRuleLog> GetLog(int id);
        /// <summary>
        /// isDestination is the only input, while the specific variant below also narrows by type
        /// ids.
        /// </summary>
        List<NestedDropdownListItem> GetNameTemplateAllVariables(bool isDestination);
        List<NestedDropdownListItem> GetNameTemplateSpecificVariables(IEnumerable<int> typeIds, bool isDestination);
    }
}
