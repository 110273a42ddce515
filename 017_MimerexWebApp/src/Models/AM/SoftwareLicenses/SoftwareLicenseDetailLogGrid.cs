/*
 * Shows the log entries of one software license, read from the vLicHistLog view and sorted by
 * LogDate by default. The constructor stores the license id, declares six visible columns plus a
 * LicHistId data column, then loads state. The id round-trips through the "softwareLicenseId"
 * callback parameter, so the dictionary constructor can rebuild the grid. The nested select
 * response filters the view by that id.
 */
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Models.AM.SoftwareLicenses;

public class SoftwareLicenseDetailLogGrid : WebGrid
{
    public const string PROFILE_NAME = "Console\\CLicHistLogListPP.State";

    public int SoftwareLicenseId { get; set; }

    public SoftwareLicenseDetailLogGrid(int softwareLicenseId) : base(PROFILE_NAME)
    {
        // The id is set before LoadState. DeclareColumns in this class does not read it.
        SoftwareLicenseId = softwareLicenseId;
        AllowHighlight = true;
        ProfileType = GridProfileType.AM;
        DeclareColumns();

        LoadState();
    }

    /// <summary>
    /// Throws if "softwareLicenseId" is missing or not an integer. The key matches the one
    /// OnInitialSelect writes.
    /// </summary>
    public SoftwareLicenseDetailLogGrid(Dictionary<string, string> additionalData) : this(int.Parse(additionalData["softwareLicenseId"]))
    {
    }

    /// <summary>
    /// Vrati pociatocnu hodnotu profilu v pripade, ze nie je ulozeny v databaze
    /// </summary>
    public override string GetInitialProfileValue()
    {
        return Resources.Localization.Asset_SoftwareLicenseLogGrid_StateString;
    }

    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        // The id is sent as text, for example 42 as "42", and parsed back by the dictionary
        // constructor.
        response.AdditionalParameters["softwareLicenseId"] = SoftwareLicenseId.ToString();
    }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        // Both branches bind this grid, so FormatQuery can cast _grid back and read
        // SoftwareLicenseId.
        return model == null
                ? new SoftwareLicenseDetailLogGridSelectResponse(this)
                : new SoftwareLicenseDetailLogGridSelectResponse(model, this);
    }

    public override void DeclareColumns()
    {
        // Column keys come from ColumnIds names. They must equal the column names selected from
        // vLicHistLog, or cells would not find their data.
        AddDbColumn(Resources.Localization.Date, ColumnIds.LogDate, type: SqlDbType.DateTime, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.Title, ColumnIds.LogKind, type: SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.Message, ColumnIds.Message, type: SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.AuthorOfChange, ColumnIds.Author, type: SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.ObjectKind, ColumnIds.ObjKind, type: SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.NodeName, ColumnIds.ObjName, type: SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

        // This data column is fed by the LicHistId that the query selects alongside the displayed
        // columns.
        AddDataColumn("LicHistId", true);
    }

    public override bool EmptyInitialSelect()
    {
        return true;
    }

    public override string DefaultSortExpression()
    {
        // This literal must stay equal to the name of ColumnIds.LogDate and to the view's column
        // name.
        return "LogDate";
    }

    public enum ColumnIds
    {
        LogDate = 0,
        LogKind = 1,
        Message = 2,
        Author = 3,
        ObjKind = 4,
        ObjName = 5,
    }

    public class SoftwareLicenseDetailLogGridSelectResponse : SelectCallbackResponse
    {
        public SoftwareLicenseDetailLogGridSelectResponse(SoftwareLicenseDetailLogGrid grid)
            : base(grid)
        {
        }

        public SoftwareLicenseDetailLogGridSelectResponse(CallbackModel model, SoftwareLicenseDetailLogGrid grid)
            : base(model, grid)
        {
        }

        protected override void FormatQuery()
        {
            // Selects the six displayed columns plus LicHistId, and only the bound license id
            // filters the rows.
            _query = "select LicHistId,LogDate,LogKind,Message,Author,ObjKind,ObjName from vLicHistLog where LicHistId=@softwareLicenseId";
            _whereParameters.Add("softwareLicenseId", ((SoftwareLicenseDetailLogGrid)_grid).SoftwareLicenseId);
        }
    }
}
