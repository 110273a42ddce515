/*
 * Holds view models and static data operations for approval schemes and their steps.
 * ApprovalSchemeModel gathers a scheme, its items and the processes that use it. Its static
 * methods insert or update a scheme, mark schemes removed by date, copy schemes along with their
 * items, and swap a scheme in ticket states for a fresh copy. They also test whether any ticket
 * approval references the scheme. Each method opens a ConnectionScope and passes its transaction
 * to every query. ReplaceScheme calls CopySchemes and then DeleteSchemes in that order.
 */
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models.ApprovalSchemes;

public class ApprovalSchemesModel
{
    public ApprovalSchemesGrid Grid { get; set; }

    public ApprovalSchemesModel()
    {
        Grid = new ApprovalSchemesGrid();
    }
}

public class ApprovalSchemeModel
{
    public tApprovalSchema General { get; set; }

    public IEnumerable<tApprovalSchemaItem> SchemeItems { get; set; }

    public ICollection<ApprovalSchemeUsedInProcesses> UsedInProcesses {  get; set; }

    public ApprovalSchemeModel()
    {
        // The default General is a placeholder with id 0, named with the localized "Removed" text.
        General = new() { iApprovalSchemaId = 0, sApprovalSchema = Localization.Removed_1 };
    }

    public static ApprovalSchemeModel GetApprovalScheme(int id)
    {
        ApprovalSchemeModel model = new()
        {
            General = tApprovalSchema.GetSchemaById(id),
            SchemeItems = tApprovalSchemaItem.GetItemsForSchema(id),
            UsedInProcesses = ApprovalSchemeUsedInProcesses.GetProcessesSchemaIsUsedIn(id),
        };

        return model;
    }

    public static tApprovalSchema GetGeneralApprovalScheme(int id)
    {
        return tApprovalSchema.GetSchemaById(id);
    }

    public static bool CreateOrUpdateGeneral(tApprovalSchema model)
    {
        using var scope = ConnectionScope.Get();

        // An id of 0 marks a new scheme: it is inserted with a UTC creation time. Any other id
        // updates the existing row. Both paths return true.
        if (model.iApprovalSchemaId != 0)
        {
            scope.Connection.Update(model, scope.Transaction);
        }
        else
        {
            model.dApprovalSchemaCreated = DateTime.UtcNow;
            scope.Connection.Insert(model, scope.Transaction);
        }

        return true;
    }

    public static void DeleteSchemes(string ids)
    {
        var idList = ids.ToIntList();
        // An empty id list returns before any connection is opened.
        if (idList.Count() == 0)
            return;

        using var scope = ConnectionScope.Get();
        // Schemes are not deleted. They only get a removed date, and the schemes grid hides rows
        // that have one. Dapper expands the id list for the IN clause.
        scope.Connection.Query("update tApprovalSchema set dApprovalSchemaRemoved = @date where iApprovalSchemaId in @schemeIds", new { date = DateTime.UtcNow, schemeIds = idList }, scope.Transaction);
    }

    public static void ReplaceScheme(string id)
    {
        using var scope = ConnectionScope.Get();

        if (string.IsNullOrEmpty(id))
            return;

        // Makes a copy of the scheme and takes its new id.
        var newSchemeId = CopySchemes(id).FirstOrDefault();

        // Points every ticket state that used the old scheme at the copy. The old scheme is then
        // marked removed. For example, id "5" copied to 9 moves all states from 5 to 9 and dates
        // scheme 5 as removed.
        scope.Connection.Query("update TicketState set ApprovalSchemaId = @newSchemeId where ApprovalSchemaId = @id", new { newSchemeId, id }, scope.Transaction);

        DeleteSchemes(id);
    }

    public static IEnumerable<int> CopySchemes(string ids)
    {
        using var scope = ConnectionScope.Get();

        List<int> ret = new();

        if (string.IsNullOrEmpty(ids))
            return ret;

        // Each comma-separated id produces its own copy. The returned list keeps the same order as
        // the input ids.
        foreach(var id in ids.Split(','))
        {
            var original = scope.Connection.Query<tApprovalSchema>("select * from tApprovalSchema where iApprovalSchemaId = @id", new { id }, scope.Transaction).SingleOrDefault();
            // The key is reset so that Insert adds a new row. The following lines then read
            // iApprovalSchemaId again, relying on Insert writing the generated key back onto the
            // object.
            original.iApprovalSchemaId = 0;
            // The name gets the lowercased localized "Copy" word as a prefix, e.g. "copy
            // Standard".
            original.sApprovalSchema = $"{Localization.Copy.ToLower()} {original.sApprovalSchema}";

            scope.Connection.Insert(original, scope.Transaction);

            // Copies all steps of the source scheme in a single insert-select, keeping their
            // order, authorities, expiration and URL but attaching them to the new scheme id.
            scope.Connection.Query<int>(@"insert into tApprovalSchemaItem (liApprovalSchemaItemApprovalSchemaId,
									     iApprovalSchemaItemOrder,liApprovalSchemaItemAuthorityRoleId,
										 bApprovalSchemaItemAuthorityManagerOfUser,bApprovalSchemaItemAuthorityRootManagerOfUser,
										 nExpirationHours,sCustom,
										 sApprovalSchemaItemCustomUrl,AutoApproveByRequester,AuthorityRequester,
										 OnlyRequesterOrHisManager)  select @newSchemeId,
									     iApprovalSchemaItemOrder,liApprovalSchemaItemAuthorityRoleId,
										 bApprovalSchemaItemAuthorityManagerOfUser,bApprovalSchemaItemAuthorityRootManagerOfUser,
										 nExpirationHours,sCustom,
										 sApprovalSchemaItemCustomUrl,AutoApproveByRequester,AuthorityRequester,
										 OnlyRequesterOrHisManager from tApprovalSchemaItem where liApprovalSchemaItemApprovalSchemaId = @id
                ", new { newSchemeId = original.iApprovalSchemaId, id }, scope.Transaction);
            ret.Add(original.iApprovalSchemaId);
        }

        return ret;
    }

    public static bool CanBeEditedOrDeleted(int id)
    {
        using var scope = ConnectionScope.Get();

        // Id 0, as in the default placeholder, is reported as not editable without running the
        // query.
        if (id == 0)
            return false;

        // Returns true only when no ticket approval item references a step of this scheme. This is
        // the inverse of LockedForEditing in the schemes grid.
        return scope.Connection.ExecuteScalar<bool>(@"
                    select case when exists(select TOP 1 0 result from tHdTicket t
                    right join tHdTicketApproval ta on t.ApprovalId=ta.iHdTicketApprovalId
                    right join tHdTicketApprovalItem ai on ta.iHdTicketApprovalId=ai.liHdTicketApprovalItemHdTicketApprovalId
                    right join tApprovalSchemaItem si on ai.liHdTicketApprovalItemApprovalSchemaItemId=si.iApprovalSchemaItemId
                    where si.liApprovalSchemaItemApprovalSchemaId = @id and (ta.iHdTicketApprovalId is not null and ai.iHdTicketApprovalItemId is not null )) then 0 else 1 end", new { id }, scope.Transaction);

    }
}

public class ApprovalItemsModel
{
    public int ApprovalSchemeId { get; set; }
    public ApprovalItemsGrid Grid { get; set; }
    public string Name { get; set; }

    public ApprovalItemsModel(int id, string name)
    {
        Grid = new ApprovalItemsGrid(id);
        ApprovalSchemeId = id;
        Name = name;
    }

    public ApprovalItemsModel(Dictionary<string, string> additionalData)
    {
        Grid = new ApprovalItemsGrid(additionalData);
        // This path sets only Grid, so ApprovalSchemeId and Name keep their defaults. LoadState is
        // called here because the grid's dictionary constructor does not call it.
        Grid.LoadState();
    }
}
