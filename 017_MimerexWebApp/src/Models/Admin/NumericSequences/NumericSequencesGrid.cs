/*
 * Admin grid of numeric sequences read from wIdSeq. Construction declares the columns and then
 * loads saved state under PROFILE_NAME, and the nested response supplies the select query for
 * callbacks. Two cells are rendered from row data rather than shown raw. Status shows a red icon
 * only for disabled sequences. Usage shows a localized name for the sequence kind, mapped from
 * IdSeqTypeId.
 */
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using System.Data;
namespace Mimerex.WebApp.Models.Admin.NumericSequences;

public class NumericSequencesGrid : WebGrid
{
    public const string PROFILE_NAME = ADMIN_GRIDSTATE_CN + "\\" + "NumericSequencesList";

    public enum ColumnIds
    {
        /// <summary>id sekvence</summary>
        [ColumnId("intIdSeqId")]
        intIdSeqId,
        [ColumnId("bUse")]
        bUse,
        [ColumnId("sName")]
        sName,
        [ColumnId("txtPrefix")]
        txtPrefix,
        [ColumnId("NextNumber")]
        NextNumber,
        [ColumnId("txtSuffix")]
        txtSuffix,

        /// <summary> textový název užití sekvence (vlastní událost, alokace assetu, ...) </summary>
        [ColumnId("sKindName")]
        sKindName,
        /// <summary> identifikace užití sekvence </summary>
        [ColumnId("IdSeqType")]
        IdSeqType,
        /// <summary> checkbox </summary>
        [ColumnId(WebGrid.CHECKBOX_SELECT)]
        CheckBoxSelect
    }


    public override bool CountTotalItems => true;

    public NumericSequencesGrid() : base(PROFILE_NAME)
    {
        this.AllowHighlight = true;

        this.DeclareColumns();

        this.LoadState();
    }

    /// <summary>
    /// Extra data is ignored, so this behaves like the parameterless constructor.
    /// </summary>
    public NumericSequencesGrid(Dictionary<string, string> additionalData) : this()
    {

    }

    public class NumericSequenceResponse : SelectCallbackResponse
    {
        public NumericSequenceResponse(WebGrid grid) : base(grid) { }
        public NumericSequenceResponse(CallbackModel model, WebGrid grid) : base(model, grid) { }

        protected override void FormatQuery()
        {
            // intIdSeqId is aliased to id to match the id data column. IdSeqTypeId is selected so
            // the Usage cell can be localized.
            _query = @"
                select
                    intIdSeqId [id],
                    bUse,
                    sName,
                    txtPrefix,
                    NextNumber,
                    txtSuffix,
                    IdSeqType,
                    IdSeqTypeId,
                    sKindName
                from wIdSeq";
        }
    }

    public override void DeclareColumns()
    {
        // The three AddColumn calls set Index explicitly: 8 for the checkbox, 1 for Status and 7
        // for Usage. The AddDbColumn columns do not set it.
        this.AddColumn("", "", SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/CheckboxCell.cshtml",
            ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox).Index = 8;

        this.AddColumn(Localization.Status, ColumnIds.bUse.DatabaseName, SqlDbType.Bit, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml",
            flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft).Index = 1;

        this.AddDbColumn(Localization.Name, ColumnIds.sName, SqlDbType.NVarChar);
        this.AddDbColumn(Localization.Prefix, ColumnIds.txtPrefix, SqlDbType.NVarChar);
        this.AddDbColumn(Localization.NextNumber, ColumnIds.NextNumber, SqlDbType.NVarChar);

        // Usage is declared on IdSeqType, but its text is computed from IdSeqTypeId in
        // CustomViewParameters.
        this.AddColumn(Localization.Usage, ColumnIds.IdSeqType.DatabaseName, SqlDbType.VarChar, "~/Views/Shared/Grid/Cells/StringCell.cshtml",
            ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft).Index = 7;

        this.AddDbColumn(Localization.Suffix, ColumnIds.txtSuffix, SqlDbType.NVarChar);
        this.AddDbColumn(Localization.Property, ColumnIds.sKindName, SqlDbType.NVarChar);

        this.AddDataColumn("id", true);
        // IdSeqTypeId travels as a data column because the Usage cell reads it from rowData.
        this.AddDataColumn(nameof(IdSeqType.IdSeqTypeId));
    }

    /// <summary>
    /// Values outside the three listed kinds show the Unknown label plus the value. For example, an
    /// undefined value such as 9 appears as Unknown: 9, since enum formatting falls back to the
    /// number.
    /// </summary>
    private string LocalizeDbValue(IdSeqType.IdSeqTypeId databaseType)
    => databaseType switch
    {
        IdSeqType.IdSeqTypeId.System => Localization.System,
        IdSeqType.IdSeqTypeId.Properties => Localization.ObjectProperty,
        IdSeqType.IdSeqTypeId.HandoverProtocols => Localization.HandoverProtocol,
        _ => $"{Localization.Unknown}: {databaseType}"
    };

    public override string DefaultSortExpression()
    => $"[{ColumnIds.sName.DatabaseName}] ASC";

    public override Dictionary<string, object> CustomViewParameters(string DbColumn, IDictionary<string, object> rowData)
    {
        if (DbColumn == ColumnIds.bUse.DatabaseName)
        {
            var result = new Dictionary<string, object>();

            var icons = new List<Tuple<string, string, string>>();
            // bUse is unboxed straight to bool, so the column must hold a non-null bit for every
            // row.
            bool bActive = (bool)rowData["bUse"];
            // Active sequences get an empty icon list. Only disabled ones show the red prohibited
            // icon labelled Disabled.
            if (!bActive)
            {
                icons.Add(new("prohibited_20_regular", "fabric-icon__red", Localization.Disabled));
            }

            result.Add("icons", icons);

            return result;
        }
        else if (DbColumn == ColumnIds.IdSeqType.DatabaseName)
        {
            // The unboxing cast requires IdSeqTypeId to arrive boxed as the enum's underlying
            // integer type.
            var idSeqTypeId = (IdSeqType.IdSeqTypeId)rowData[nameof(IdSeqType.IdSeqTypeId)];
            return new() { ["value"] = LocalizeDbValue(idSeqTypeId) };
        }

        // Other columns fall back to the base CustomViewParameters.
        return base.CustomViewParameters(DbColumn, rowData);
    }

    public override bool EmptyInitialSelect() => true;

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel? model)
    {
        // A null callback model builds the response from the grid alone. Otherwise the model is
        // passed along too.
        return (model is null
            ? new NumericSequenceResponse(this)
            : new NumericSequenceResponse(model, this));
    }

    public override string GetInitialProfileValue() => Localization.Admin_NumericSequence_StateString;
}
