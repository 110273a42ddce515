/*
 * Lists every approval scheme that has no removed date. Each row shows the scheme's description,
 * the ticket types whose states reference it, and whether any ticket approval item already points
 * at one of its steps. Both constructors set the grid flags, declare columns and load saved state;
 * the dictionary overload ignores its argument. ApprovalSchemesSelectResponse supplies one fixed
 * query with no parameters. In that query, CanBeDeleted is derived from whether UsedInProcesses is
 * null.
 */
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using System.Collections.Generic;
using System.Data;

using static Mimerex.WebApp.Models.Grid.ColumnDefinition;

namespace Mimerex.WebApp.Models.ApprovalSchemes;


[AccessAuthorize(Roles = "Administrator,SettingsManager")]
public class ApprovalSchemesGrid : WebGrid
{
    public enum ColumnIds
    {
        Scheme,
        Description,
        UsedInProcesses,
        LockedForEditing,
        AutoApproveStepsSameApprover,

        cCheckBoxSelect,
    }

    public const string PROFILE_NAME = "Hd\\ApprovalSchemesListCtrl";

    /// <summary>
    /// Asks the grid to compute a total row count in addition to the displayed page.
    /// </summary>
    public override bool CountTotalItems => true;

    public ApprovalSchemesGrid() : base(PROFILE_NAME)
    {
        AllowHighlight = true;
        AllowClickToUrl = true;
        DeclareColumns();
        LoadState();
    }

    /// <summary>
    /// The callback data is not used; construction is identical to the parameterless form.
    /// </summary>
    public ApprovalSchemesGrid(Dictionary<string, string> additionalData) : this()
    {
    }

    public override bool EmptyInitialSelect()
    {
        return true;
    }

    public override string GetInitialProfileValue()
    {
        return Localization.Admin_ApprovalSchemes_StateString;
    }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        if (model == null)
            return new ApprovalSchemesSelectResponse(this);
        else
            return new ApprovalSchemesSelectResponse(model, this);
    }

    public override void DeclareColumns()
    {
        AddCheckboxColumn(ColumnIds.cCheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);
        AddDbColumn(Localization.Scheme, ColumnIds.Scheme, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.Description, ColumnIds.Description, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.UsedInProcesses, ColumnIds.UsedInProcesses, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.LockedForEditing, ColumnIds.LockedForEditing, SqlDbType.Bit, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.StepsApprovedAutomatically, ColumnIds.AutoApproveStepsSameApprover, SqlDbType.Bit, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

        // LockedForEditing is both a visible column and a data column, so its value is also
        // available as row data, as are the id and the CanBeDeleted flag.
        AddDataColumn("ApprovalSchemeId", true);
        AddDataColumn("ApprovalSchemeCreated");
        AddDataColumn("CanBeDeleted");
        AddDataColumn("LockedForEditing");
    }

    public override string DefaultSortExpression()
    {
        return "Scheme ASC";
    }

    public class ApprovalSchemesSelectResponse : SelectCallbackResponse
    {
        public ApprovalSchemesSelectResponse(ApprovalSchemesGrid grid) : base(grid) { }
        public ApprovalSchemesSelectResponse(CallbackModel model, ApprovalSchemesGrid grid) : base(model, grid) { }

        protected override void FormatQuery()
        {
            // LockedForEditing is 1 when at least one tHdTicketApprovalItem references a step of
            // this scheme. Although the joins are right joins, the WHERE clause requires non-null
            // approval and item ids, so steps that nothing references do not count. The same test,
            // inverted, is used by ApprovalSchemeModel.CanBeEditedOrDeleted. UsedInProcesses joins
            // the TicketType values of non-removed states that reference the scheme, using FOR XML
            // PATH. STUFF then strips the leading comma: types A and B give ",A,B", which becomes
            // "A,B". A scheme with no such states gets null, and therefore CanBeDeleted = 1.
            _query = @"
SELECT tas.iApprovalSchemaId as ApprovalSchemeId,
        sApprovalSchema AS Scheme,
        AutoApproveStepsSameApprover,
        mApprovalSchemaDescription AS Description,
    	CASE WHEN EXISTS (
			SELECT TOP 1 0 FROM tHdTicket t
                 right join tHdTicketApproval ta on t.ApprovalId=ta.iHdTicketApprovalId
                 right join tHdTicketApprovalItem ai on ta.iHdTicketApprovalId=ai.liHdTicketApprovalItemHdTicketApprovalId
                 right join tApprovalSchemaItem si on ai.liHdTicketApprovalItemApprovalSchemaItemId=si.iApprovalSchemaItemId
                 where si.liApprovalSchemaItemApprovalSchemaId = tas.iApprovalSchemaId and (ta.iHdTicketApprovalId is not null and ai.iHdTicketApprovalItemId is not null )
		) THEN CAST(1 AS bit) ELSE CAST(0 AS bit) end AS LockedForEditing,
       dApprovalSchemaCreated AS ApprovalSchemeCreated,
	   dApprovalSchemaRemoved AS ApprovalSchemeRemoved,
       p.UsedInProcesses,
	   CASE WHEN p.UsedInProcesses IS NULL THEN 1 ELSE 0 END CanBeDeleted
FROM tApprovalSchema tas
LEFT JOIN
  (SELECT t2.ApprovalSchemaId,
          STUFF(
                  (SELECT ',' + CAST(TicketType AS varchar)
                   FROM
                     (SELECT TicketType, ApprovalSchemaId
                      FROM TicketState TS
                      LEFT JOIN TicketType TT ON TS.TicketTypeId = TT.id
                      WHERE (ApprovalSchemaId IS NOT NULL and Removed is null) ) t1
                   WHERE t1.ApprovalSchemaId =t2.ApprovalSchemaId
                     FOR XML PATH('')), 1, 1, '') AS UsedInProcesses  
   FROM
     (SELECT TicketType,
             ApprovalSchemaId
      FROM TicketState TS
      LEFT JOIN TicketType TT ON TS.TicketTypeId = TT.id
      WHERE (ApprovalSchemaId IS NOT NULL and Removed is null) ) t2
   GROUP BY t2.ApprovalSchemaId) p ON tas.iApprovalSchemaId = p.ApprovalSchemaId
  Where dApprovalSchemaRemoved is null 
";
        }
    }
}
