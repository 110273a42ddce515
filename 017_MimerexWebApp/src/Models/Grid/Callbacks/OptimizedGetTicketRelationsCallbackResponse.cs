/*
 * Builds the query that lists tickets related to one ticket. It is used for browsing relations
 * level by level. FormatQuery reads the ticket, parent and level parameters and fills the inner
 * select through the base-class helpers. It then binds the named parameters that the relation
 * joins and where clauses use. Column filters are switched off, the order is fixed and view
 * settings are not updated. The JSON reply adds the active view's RelationsBrowsing flag.
 */
using Mimerex.API.Utils.SqlBuilder;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Newtonsoft.Json;
using System.Data;

namespace Mimerex.WebApp.Models.Grid.Callbacks;

public class OptimizedGetTicketRelationsCallbackResponse : OptimizedTicketRelationsSelectCallback
{
    public OptimizedGetTicketRelationsCallbackResponse(WebGrid grid) : base(grid) { }
    public OptimizedGetTicketRelationsCallbackResponse(CallbackModel model, WebGrid grid) : base(model, grid) { }

    protected override bool UpdateSettings => false;

    protected override void FormatQuery()
    {
        // A parameter that is missing keeps its default: an empty parent GUID or 0 for the numeric
        // ids and level.
        var parentGuid = "";
        TryGetParameter("__parentGuid", out parentGuid);

        var ticketId = 0;
        TryGetParameter("__ticketId", out ticketId);

        var parentTicketId = 0;
        TryGetParameter("__parentTicketId", out parentTicketId);

        var relationLevel = 0;
        TryGetParameter("__relationLevel", out relationLevel);

        AddTables();
        // The names "@parentGuid" and "@relationLevel" are only placeholders here. They get their
        // values from the parameters added below.
        AddTicketRelations(ticketId, "@parentGuid", "@relationLevel");
        AddColumnExpressions();
        AddCustomColumns(_innerSelect);
        SetWhere();

        SetWhereParameters();

        var person = PersonPrincipal.CurrentPerson;
        _whereParameters.Add("parentGuid", parentGuid, DbType.String);
        _whereParameters.Add("iHdTicketId", ticketId, DbType.Int32);
        _whereParameters.Add("parentTicketId", parentTicketId, DbType.Int32);
        // The bound level is one deeper than the one requested: a request for level 0 queries with
        // 1.
        _whereParameters.Add("relationLevel", relationLevel + 1, DbType.Int32);
        _whereParameters.Add("iLoginPersonId", person.iPersonId, DbType.Int32);
    }

    /// <summary>
    /// Left empty so no view column filter reaches the relations query.
    /// </summary>
    protected override void AddWhere(SelectBuilder builder, string? skipColumnName = null)
    {
    }

    protected override void SetWhere()
    {
        if (!_grid.ShowRemoved)
        {
            _innerSelect.Where("HDT.[dHdTicketRemoved] IS NULL");
        }
        // The parent ticket is always excluded from its own relation list. Removed tickets are
        // excluded too unless the grid shows them.
        _innerSelect.Where("HDT.[iHdTicketId] <> @parentTicketId");
    }

    protected override void SetOrderBy(SelectBuilder builder)
    {
        builder.OrderBy("RelationName")
                .OrderBy("iHdTicketId");
    }

    public override string GetJson()
    {
        return JsonConvert.SerializeObject(new
        {
            ViewTypeData = RequestedView,
            RowCount,
            Html,
            HtmlRowsList,
            Archive,
            Uid = StateString,
            ViewRestored,
            ViewNewNotSaved,
            AdditionalParameters,
            RelationsBrowsing = _grid.ActiveView.RelationsBrowsing,
            Callback
        });
    }
}
