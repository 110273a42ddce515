using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.WebApp.Infrastructure.Data;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// A step of an approval scheme (008's table class) with the reads the approval-scheme editor
    /// does and the authority columns its step type sets.
    /// </summary>
    [Table("dbo.tApprovalSchemaItem")]
    public class tApprovalSchemaItem : API.Common.Model.Database.tApprovalSchemaItem
    {
        /// <summary>The requester's immediate superior approves.</summary>
        public virtual bool bApprovalSchemaItemAuthorityManagerOfUser { get; set; }

        /// <summary>The requester's top manager approves.</summary>
        public virtual bool bApprovalSchemaItemAuthorityRootManagerOfUser { get; set; }

        /// <summary>
        /// The step, or a new one (id 0, no scheme yet) for id 0 or an unknown id.
        /// </summary>
        public static tApprovalSchemaItem GetApprovalItem(int itemId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tApprovalSchemaItem>("SELECT * FROM tApprovalSchemaItem WHERE iApprovalSchemaItemId = @itemId",
                    new { itemId }, scope.Transaction).FirstOrDefault() ?? new tApprovalSchemaItem();
            }
        }

        /// <summary>
        /// The scheme's steps in their order.
        /// </summary>
        public static IEnumerable<tApprovalSchemaItem> GetItemsForSchema(int schemaId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tApprovalSchemaItem>(@"
SELECT * FROM tApprovalSchemaItem
WHERE liApprovalSchemaItemApprovalSchemaId = @schemaId
ORDER BY iApprovalSchemaItemOrder", new { schemaId }, scope.Transaction).ToList();
            }
        }

        /// <summary>
        /// Sets the authority flags from ApprovalItemType, the step type the editor posts
        /// ("Group", "Custom", "ImmediateSuperiorOfRequester", "TopManager", "Requester"): the
        /// flag of that type is set and the others are cleared.
        /// </summary>
        public void SetByApprovalItemType()
        {
            IsGroupItem = ApprovalItemType == "Group";
            IsCustomItem = ApprovalItemType == "Custom";
            bApprovalSchemaItemAuthorityManagerOfUser = ApprovalItemType == "ImmediateSuperiorOfRequester";
            bApprovalSchemaItemAuthorityRootManagerOfUser = ApprovalItemType == "TopManager";
            AuthorityRequester = ApprovalItemType == "Requester";
        }
    }
}
