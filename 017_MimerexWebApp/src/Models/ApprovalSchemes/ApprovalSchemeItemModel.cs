/*
 * Keeps the items of an approval scheme in the database through Dapper, and each call opens its
 * own ConnectionScope. Items carry an order number within their scheme, starting at 1. Creating an
 * item appends it after the last one, deleting closes the gaps the removed items leave, and moving
 * swaps an item with its neighbour. Deleting also removes the ticket approval records that point
 * at the items, and ApprovalItemsHaveHistory reports whether such records exist. Alongside these
 * sit a lookup of the ticket states that use a scheme and a small set of list display flags.
 */
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models.ApprovalSchemes;

public class ApprovalItemModel : tApprovalSchemaItem
{
    public static tApprovalSchemaItem GetItem(int itemId, int schemeId)
    {
        var item = tApprovalSchemaItem.GetApprovalItem(itemId);
        // A loaded item with scheme id 0 takes the scheme id passed in, while a nonzero stored id
        // wins over the argument.
        item.liApprovalSchemaItemApprovalSchemaId = item.liApprovalSchemaItemApprovalSchemaId == 0 ? schemeId : item.liApprovalSchemaItemApprovalSchemaId;

        return item;
    }

    public static bool CreateOrUpdate(tApprovalSchemaItem model)
    {
        model.SetByApprovalItemType();
        // Items that are neither group nor custom keep no authority role, requester-or-manager
        // limit, custom text or requester auto-approval, so these are reset before saving; the
        // check reads the flags after SetByApprovalItemType has run.
        if (!model.IsGroupItem && !model.IsCustomItem)
        {
            model.liApprovalSchemaItemAuthorityRoleId = null;
            model.OnlyRequesterOrHisManager = false;
            model.sCustom = string.Empty;
            model.AutoApproveByRequester = false;
        }

        using (var scope = ConnectionScope.Get())
        {
            // A nonzero id means an existing row, which is updated in place and keeps its current
            // order.
            if (model.iApprovalSchemaItemId != 0)
            {
                scope.Connection.Update(model, scope.Transaction);
            }
            else
            {
                var itemsCount = scope.Connection.Query<int>(@"select COUNT(iApprovalSchemaItemId) from tApprovalSchemaItem where liApprovalSchemaItemApprovalSchemaId = @schemaId", new { schemaId = model.liApprovalSchemaItemApprovalSchemaId }, scope.Transaction).FirstOrDefault();
                // New items go to the end: with 3 items already in the scheme the count is 3 and
                // the new order is 4.
                model.iApprovalSchemaItemOrder = itemsCount + 1;
                scope.Connection.Insert(model, scope.Transaction);
            }
            // Returns true whenever no exception is thrown.
            return true;
        }
    }

    public static void DeleteItems(string ids, string orders)
    {
        var idsList = ids.ToIntList();
        if (idsList.Count() == 0)
        {
            return;
        }
		
        using (var scope = ConnectionScope.Get())
        {
            // The scheme is read from the first id only, so all ids are expected to belong to one
            // scheme, and the renumbering below touches just that scheme.
            var biapprovalSchemaId = scope.Connection.ExecuteScalar<int>(@"select liApprovalSchemaItemApprovalSchemaId from tApprovalSchemaItem where iApprovalSchemaItemId=@itemId",   new { itemId = idsList.First() }, scope.Transaction);
            // Rows are removed from the most dependent table upward: the display rows of affected
            // ticket approval items, then those ticket approval items, then the scheme items
            // themselves.
            scope.Connection.Execute(@"delete from PersonEventDisplay where TicketApprovalItemId in 
                                        (SELECT iHdTicketApprovalItemId from tHdTicketApprovalItem WHERE liHdTicketApprovalItemApprovalSchemaItemId in @itemIds)",   new { itemIds = idsList }, scope.Transaction);
            scope.Connection.Execute(@"delete from tHdTicketApprovalItem where liHdTicketApprovalItemApprovalSchemaItemId in @itemIds",   new { itemIds = idsList }, scope.Transaction);
            scope.Connection.Execute(@"delete from tApprovalSchemaItem where iApprovalSchemaItemId in @itemIds", new { itemIds = idsList }, scope.Transaction);

            // Each deleted order shifts every later item in the scheme down by one, and the orders
            // are taken from the last listed, which suits an ascending list. For orders "2,5",
            // order 5 goes first so 6 becomes 5, then order 2 so 3 becomes 2 and the former 6
            // becomes 4. Taken in ascending order, the former 6 would become 5 on the first pass
            // and then stay there.
            foreach (var order in orders.Split(',').Reverse())
            {
                scope.Connection.Execute(@"update tApprovalSchemaItem set iApprovalSchemaItemOrder = iApprovalSchemaItemOrder - 1 where iApprovalSchemaItemOrder > @order and liApprovalSchemaItemApprovalSchemaId=@schemaId", new { order = order, schemaId = biapprovalSchemaId }, scope.Transaction);
            }
        }
    }

    public static void MoveItems(bool down, string ids)
    {
        using (var scope = ConnectionScope.Get())
        {
            scope.BeginTransaction();

            // Each id swaps places with its neighbour in the same scheme: the neighbour's order
            // moves one step toward the item, then the item's order moves one step the other way.
            if (down)
            {
                // Moving down takes the ids from the last listed so the lower item makes room
                // first. For items at 2 and 3 listed in that order, the item at 3 swaps with 4,
                // then the item at 2 swaps with the former 4, which leaves the former 4 at 2 and
                // the moved items at 3 and 4.
                foreach (var itemId in ids.Split(',').Reverse())
                {
                    scope.Connection.Query(@"
    Update tApprovalSchemaItem
        Set iApprovalSchemaItemOrder=iApprovalSchemaItemOrder-1
            Where iApprovalSchemaItemOrder=(Select iApprovalSchemaItemOrder+1 From tApprovalSchemaItem where iApprovalSchemaItemId=@itemId) 
            and liApprovalSchemaItemApprovalSchemaId = (select liApprovalSchemaItemApprovalSchemaId from tApprovalSchemaItem where iApprovalSchemaItemId=@itemId)
    Update tApprovalSchemaItem
        Set iApprovalSchemaItemOrder=iApprovalSchemaItemOrder+1
            Where iApprovalSchemaItemId=@itemId
    ", new { itemId = itemId }, scope.Transaction);
                }
            }
            else
            {
                // Moving up takes the ids in the listed order, so with an ascending list the item
                // with the lowest order moves first and the next one swaps into the place it left.
                foreach (var itemId in ids.Split(','))
                {
                    scope.Connection.Query(@"
    Update tApprovalSchemaItem
        Set iApprovalSchemaItemOrder=iApprovalSchemaItemOrder+1
            Where iApprovalSchemaItemOrder=(Select iApprovalSchemaItemOrder-1 From tApprovalSchemaItem where iApprovalSchemaItemId=@itemId)
            and liApprovalSchemaItemApprovalSchemaId = (select liApprovalSchemaItemApprovalSchemaId from tApprovalSchemaItem where iApprovalSchemaItemId=@itemId)
    Update tApprovalSchemaItem
        Set iApprovalSchemaItemOrder=iApprovalSchemaItemOrder-1
            Where iApprovalSchemaItemId=@itemId
    ", new { itemId = itemId }, scope.Transaction);
                }
            }

            // All swaps are committed together after the loop.
            scope.CommitTransaction();
        }
    }

    public static bool ApprovalItemsHaveHistory(string approvalItemIds)
    {
        var idsList = approvalItemIds.ToIntList();
        using (var scope = ConnectionScope.Get())
        {
            // Yields true as soon as one ticket approval item points at any of the given scheme
            // items, and false when none does.
            return scope.Connection.Query<bool>("SELECT CAST(CASE WHEN COUNT(*) > 0 THEN 1 ELSE 0 END AS bit) from tHdTicketApprovalItem where liHdTicketApprovalItemApprovalSchemaItemId in @itemIds", new { itemIds = idsList }, scope.Transaction).FirstOrDefault();
        }
    }
}

public class ApprovalItemsHelper
{
    public int ApprovalSchemeId { get; set; }
    public bool ShowEdit { get; set; }
    public bool ShowUpArrow { get; set; }
    public bool ShowDownArrow { get; set; }
    public int SelectedCount { get; set; }
}

public class ApprovalSchemeUsedInProcesses
{
    public string Process { get; set; }
    public string State { get; set; }
    /// <summary>
    /// Lists the ticket type and state names of each approval state that uses the scheme and is not
    /// removed; the left join keeps a state whose ticket type row is absent, with a null Process.
    /// </summary>
    public static System.Collections.Generic.ICollection<ApprovalSchemeUsedInProcesses> GetProcessesSchemaIsUsedIn(int schemaId)
    {
        using (var scope = ConnectionScope.Get())
        {
            return scope.Connection.Query<ApprovalSchemeUsedInProcesses>(
                @"SELECT TT.TicketType Process, TicketState State
FROM  TicketState TS
left join TicketType TT on TS.TicketTypeId = TT.id
WHERE ApprovalSchemaId IS NOT NULL and TS.ApprovalSchemaId = @schemaId and TS.Removed is null and TS.IsApprovalState = 1
", new { schemaId }, scope.Transaction).ToList();
        }
    }

    public override string ToString()
    {
        // Renders as "Process/State", for example "Change/Approval".
        return $"{Process}/{State}";
    }

}
